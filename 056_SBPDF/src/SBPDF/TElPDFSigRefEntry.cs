using System;
using SBUtils;
using SBStringList;
using SBPDFCore;

namespace SBPDF
{
	/// <summary>
	/// One signature reference dictionary (/Type /SigRef): which transform the signature applies
	/// (DocMDP, FieldMDP, UR...), its digest method, and the transform parameters (P for DocMDP,
	/// Action and Fields for FieldMDP).
	/// </summary>
	public class TElPDFSigRefEntry : TSBDisposableBase
	{
		internal int FTransformMethod = __Global.tmUnknown;
		internal int FDigestMethod = __Global.dmSHA1;
		internal int FP = 2;
		internal short FAction = 255;
		internal TElStringList FFields = new TElStringList();
		internal TElPDFObject FData;

		static readonly string[] TransformNames = { "", "DocMDP", "UR", "FieldMDP", "Identity", "UR3" };

		/// <summary>
		/// Reads a reference dictionary; unknown names keep their Unknown value.
		/// </summary>
		public void LoadFromDictionary(TElPDFDictionary Dict)
		{
			string t = SBPDFCore.__Global.GetNameObjectFromDictionary(Dict, "TransformMethod", "", false);
			FTransformMethod = Math.Max(Array.IndexOf(TransformNames, t), 0);
			if (FTransformMethod == 0)
				FTransformMethod = __Global.tmUnknown;
			string d = SBPDFCore.__Global.GetNameObjectFromDictionary(Dict, "DigestMethod", "MD5", false);
			FDigestMethod = d == "MD5" ? __Global.dmMD5 : (d == "SHA1" ? __Global.dmSHA1 : __Global.dmUnknown);
			FData = Dict.GetItemByName("Data");
			TElPDFDictionary Params = SBPDFCore.__Global.GetDictionaryObjectFromDictionary(Dict, "TransformParams", false);
			if (Params == null)
				return;
			FP = SBPDFCore.__Global.GetIntObjectFromDictionary(Params, "P", 2, false);
			string a = SBPDFCore.__Global.GetNameObjectFromDictionary(Params, "Action", "", false);
			FAction = a == "All" ? (short)__Global.fmaAll : a == "Include" ? (short)__Global.fmaInclude : a == "Exclude" ? (short)__Global.fmaExclude : (short)255;
			FFields.Clear();
			TElPDFArray Fields = SBPDFCore.__Global.GetArrayObjectFromDictionary(Params, "Fields", false);
			for (long i = 0; Fields != null && i < Fields.Count; i++)
				if (Fields[i] is TElPDFString)
					FFields.Add(SBPDFCore.__Global.DecodeTextString(SBUtils.__Global.BytesOfString((Fields[i] as TElPDFString).Str)));
		}

		/// <summary>
		/// The reference dictionary of this entry, for the signature dictionary of Doc.
		/// </summary>
		public TElPDFDictionary CreateDict(TElPDFDocument Doc)
		{
			TElPDFDictionary Dict = new TElPDFDictionary(Doc.FPDFFile);
			SBPDFCore.__Global.AddNameObjectToDictionary(Dict, "Type", "SigRef");
			if (FTransformMethod > 0 && FTransformMethod < TransformNames.Length)
				SBPDFCore.__Global.AddNameObjectToDictionary(Dict, "TransformMethod", TransformNames[FTransformMethod]);
			SBPDFCore.__Global.AddNameObjectToDictionary(Dict, "DigestMethod", FDigestMethod == __Global.dmMD5 ? "MD5" : "SHA1");
			TElPDFDictionary Params = new TElPDFDictionary(Doc.FPDFFile);
			SBPDFCore.__Global.AddNameObjectToDictionary(Params, "Type", "TransformParams");
			if (FTransformMethod == __Global.tmDocMDP)
				SBPDFCore.__Global.AddIntObjectToDictionary(Params, "P", FP);
			else if (FTransformMethod == __Global.tmFieldMDP)
			{
				__Global.AddFieldMDPActionToDictionary(Params, FAction);
				if (FAction != __Global.fmaAll)
					__Global.AddFieldMDPFieldsToDictionary(Doc, Params, FFields);
			}
			SBPDFCore.__Global.AddNameObjectToDictionary(Params, "V", "1.2");
			Dict.Add("TransformParams", Params);
			if (FData != null)
				Dict.Add("Data", FData.CreateCopy());
			Dict.Render = true;
			return Dict;
		}

		public int TransformMethod
		{
			get { return FTransformMethod; }
		}

		public int DigestMethod
		{
			get { return FDigestMethod; }
		}

		public short FieldMDPAction
		{
			get { return FAction; }
		}

		public TElStringList FieldMDPFields
		{
			get { return FFields; }
		}
	}
}
