using SBPDFCore;

namespace SBPDF
{
	/// <summary>
	/// A CID font (CIDFontType2 unless Subtype says otherwise), the descendant of a composite font:
	/// its character collection, descriptor, default and single widths, and the CID-to-glyph map.
	/// </summary>
	public class TElPDFCIDFont : TElPDFCustomFont
	{
		internal TElPDFCIDSystemInfo FCIDSystemInfo;
		internal TElPDFFontDescriptor FFontDescriptor;
		internal int FDW = 1000;
		internal TElPDFCIDWidths FW = new TElPDFCIDWidths();
		internal byte[] FCIDToGIDMapData;

		public TElPDFCIDFont() : base()
		{
			FSubtype = "CIDFontType2";
		}

		protected internal override void FillDictionary(TElPDFDocument Doc, TElPDFDictionary Dict)
		{
			base.FillDictionary(Doc, Dict);
			if (FCIDSystemInfo != null)
				SBPDFCore.__Global.AddReferenceToDictionary(Dict, "CIDSystemInfo", FCIDSystemInfo.GetReference(Doc));
			if (FFontDescriptor != null)
				SBPDFCore.__Global.AddReferenceToDictionary(Dict, "FontDescriptor", FFontDescriptor.GetReference(Doc));
			SBPDFCore.__Global.AddIntObjectToDictionary(Dict, "DW", FDW);
			if (FW.Count > 0)
				Dict.Add("W", FW.ToArray(Doc.FPDFFile));
			if (FCIDToGIDMapData != null && FCIDToGIDMapData.Length > 0)
			{
				TElPDFStream s = CreateDataStream(Doc, FCIDToGIDMapData);
				int n = 0, g = 0;
				Doc.CreateIndirectObject(s, ref n, ref g);
				SBPDFCore.__Global.AddReferenceToDictionary(Dict, "CIDToGIDMap", Doc.CreateReference(n, g));
			}
			else
				AddName(Dict, "CIDToGIDMap", "Identity");
		}

		public TElPDFCIDSystemInfo CIDSystemInfo { get { return FCIDSystemInfo; } set { FCIDSystemInfo = value; } }
		public TElPDFFontDescriptor FontDescriptor { get { return FFontDescriptor; } set { FFontDescriptor = value; } }
		public int DW { get { return FDW; } set { FDW = value; } }
		public TElPDFCIDWidths W { get { return FW; } }
		public byte[] CIDToGIDMapData { get { return FCIDToGIDMapData; } set { FCIDToGIDMapData = value; } }
	}
}
