using System.Collections.Generic;
using SBPDFCore;

namespace SBPDF
{
	/// <summary>
	/// A font encoding dictionary: a BaseEncoding with Differences, glyph names for single codes.
	/// </summary>
	public class TElPDFEncoding : TElPDFCustomFontObject
	{
		internal string FBaseEncoding = "";
		internal SortedDictionary<int, string> FDifferences = new SortedDictionary<int, string>();

		protected internal override void FillDictionary(TElPDFDocument Doc, TElPDFDictionary Dict)
		{
			AddName(Dict, "Type", "Encoding");
			AddName(Dict, "BaseEncoding", FBaseEncoding);
			if (FDifferences.Count == 0)
				return;
			TElPDFArray Arr = new TElPDFArray(Doc.FPDFFile);
			int Next = -1;
			foreach (KeyValuePair<int, string> d in FDifferences)
			{
				// a run of consecutive codes needs its first code only
				if (d.Key != Next)
					SBPDFCore.__Global.AddIntObjectToArray(Arr, d.Key);
				SBPDFCore.__Global.AddNameObjectToArray(Arr, d.Value);
				Next = d.Key + 1;
			}
			Dict.Add("Differences", Arr);
		}

		public string get_Differences(int Code)
		{
			string Result;
			return FDifferences.TryGetValue(Code, out Result) ? Result : "";
		}

		public void set_Differences(int Code, string GlyphName)
		{
			if (string.IsNullOrEmpty(GlyphName))
				FDifferences.Remove(Code);
			else
				FDifferences[Code] = GlyphName;
		}

		public string this[int Code]
		{
			get { return get_Differences(Code); }
			set { set_Differences(Code, value); }
		}

		public string BaseEncoding { get { return FBaseEncoding; } set { FBaseEncoding = value; } }
		public bool BaseEncodingSpecified { get { return !string.IsNullOrEmpty(FBaseEncoding); } }
	}
}
