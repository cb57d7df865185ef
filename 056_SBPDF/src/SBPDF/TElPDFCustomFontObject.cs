using SBUtils;
using SBPDFCore;

namespace SBPDF
{
	/// <summary>
	/// A font-related object that a signature appearance writes into the document as an indirect
	/// object (a font, its descriptor, encoding or system info). FObjNum stays 0 until
	/// AddToDocument has added it; each kind fills its own dictionary entries.
	/// </summary>
	public class TElPDFCustomFontObject : TSBDisposableBase
	{
		internal int FObjNum;
		internal int FGenNum;

		/// <summary>
		/// Puts the entries of this object into Dict; objects it refers to are added first.
		/// </summary>
		protected internal virtual void FillDictionary(TElPDFDocument Doc, TElPDFDictionary Dict)
		{
		}

		/// <summary>
		/// The object a reference to this one points at, added on first use.
		/// </summary>
		protected internal TElPDFRef GetReference(TElPDFDocument Doc)
		{
			if (FObjNum == 0)
				AddToDocument(Doc);
			return Doc.CreateReference(FObjNum, FGenNum);
		}

		protected internal virtual TElPDFObject CreateObject(TElPDFDocument Doc)
		{
			TElPDFDictionary Dict = new TElPDFDictionary(Doc.FPDFFile);
			FillDictionary(Doc, Dict);
			Dict.Render = true;
			return Dict;
		}

		public TElPDFIndirect AddToDocument(TElPDFDocument Doc)
		{
			return Doc.CreateIndirectObject(CreateObject(Doc), ref FObjNum, ref FGenNum);
		}

		internal static void AddName(TElPDFDictionary Dict, string Key, string Value)
		{
			if (!string.IsNullOrEmpty(Value))
				SBPDFCore.__Global.AddNameObjectToDictionary(Dict, Key, Value);
		}

		internal static TElPDFStream CreateDataStream(TElPDFDocument Doc, byte[] Data)
		{
			TElPDFStream s = SBPDFCore.__Global.CreateStream(Doc.FPDFFile);
			s.Stream = Data ?? SBUtils.__Global.EmptyArray();
			SBPDFCore.__Global.CompressStream(s, false);
			return s;
		}
	}
}
