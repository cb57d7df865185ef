using SBPDFCore;

namespace SBPDF
{
	/// <summary>
	/// A composite (Type0) font: a CMap named in Encoding (Identity-H by default) or given as
	/// EncodingData, over one descendant CID font.
	/// </summary>
	public class TElPDFCompositeFont : TElPDFCustomFont
	{
		internal string FEncoding = "Identity-H";
		internal byte[] FEncodingData;
		internal TElPDFCIDFont FDescendantFonts;

		public TElPDFCompositeFont() : base()
		{
			FSubtype = "Type0";
		}

		protected internal override void FillDictionary(TElPDFDocument Doc, TElPDFDictionary Dict)
		{
			base.FillDictionary(Doc, Dict);
			if (FEncodingData != null && FEncodingData.Length > 0)
			{
				TElPDFStream s = CreateDataStream(Doc, FEncodingData);
				AddName(s.Dict, "Type", "CMap");
				int n = 0, g = 0;
				Doc.CreateIndirectObject(s, ref n, ref g);
				SBPDFCore.__Global.AddReferenceToDictionary(Dict, "Encoding", Doc.CreateReference(n, g));
			}
			else
				AddName(Dict, "Encoding", FEncoding);
			if (FDescendantFonts != null)
			{
				TElPDFArray Arr = new TElPDFArray(Doc.FPDFFile);
				Arr.Add(FDescendantFonts.GetReference(Doc));
				Arr.Render = true;
				Dict.Add("DescendantFonts", Arr);
			}
		}

		public string Encoding { get { return FEncoding; } set { FEncoding = value; } }
		public byte[] EncodingData { get { return FEncodingData; } set { FEncodingData = value; } }
		public TElPDFCIDFont DescendantFonts { get { return FDescendantFonts; } set { FDescendantFonts = value; } }
	}
}
