using System.Globalization;
using SBPDFCore;

namespace SBPDF
{
	/// <summary>
	/// A font descriptor (/Type /FontDescriptor): metrics, flags and the embedded font program
	/// (FontFile: Type 1, FontFile2: TrueType, FontFile3: compact).
	/// </summary>
	public class TElPDFFontDescriptor : TElPDFCustomFontObject
	{
		internal string FFontName = "", FFontFamily = "", FFontStretch = "", FCharSet = "";
		internal int FFlags = 32, FFontWeight, FItalicAngle, FAscent, FDescent, FLeading, FCapHeight, FXHeight, FStemV, FStemH, FAvgWidth, FMaxWidth, FMissingWidth;
		internal int FFontBBoxX1, FFontBBoxY1, FFontBBoxX2, FFontBBoxY2;
		internal byte[] FFontFile, FFontFile2, FFontFile3;

		void AddFile(TElPDFDocument Doc, TElPDFDictionary Dict, string Key, byte[] Data, string Subtype)
		{
			if (Data == null || Data.Length == 0)
				return;
			TElPDFStream s = CreateDataStream(Doc, Data);
			if (Subtype != null)
				AddName(s.Dict, "Subtype", Subtype);
			else if (Key == "FontFile2")
				SBPDFCore.__Global.AddIntObjectToDictionary(s.Dict, "Length1", Data.Length);
			int n = 0, g = 0;
			Doc.CreateIndirectObject(s, ref n, ref g);
			SBPDFCore.__Global.AddReferenceToDictionary(Dict, Key, Doc.CreateReference(n, g));
		}

		protected internal override void FillDictionary(TElPDFDocument Doc, TElPDFDictionary Dict)
		{
			AddName(Dict, "Type", "FontDescriptor");
			AddName(Dict, "FontName", FFontName);
			if (!string.IsNullOrEmpty(FFontFamily))
				SBPDFCore.__Global.AddStringObjectToDictionary(Dict, "FontFamily", SBUtils.__Global.BytesOfString(FFontFamily), TPDFStringEncoding.seBinary);
			AddName(Dict, "FontStretch", FFontStretch);
			if (FFontWeight != 0)
				SBPDFCore.__Global.AddIntObjectToDictionary(Dict, "FontWeight", FFontWeight);
			SBPDFCore.__Global.AddIntObjectToDictionary(Dict, "Flags", FFlags);
			SBPDFCore.__Global.AddRectangleObjectToDictionary(Dict, "FontBBox", FFontBBoxX1, FFontBBoxY1, FFontBBoxX2, FFontBBoxY2);
			SBPDFCore.__Global.AddIntObjectToDictionary(Dict, "ItalicAngle", FItalicAngle);
			SBPDFCore.__Global.AddIntObjectToDictionary(Dict, "Ascent", FAscent);
			SBPDFCore.__Global.AddIntObjectToDictionary(Dict, "Descent", FDescent);
			if (FLeading != 0) SBPDFCore.__Global.AddIntObjectToDictionary(Dict, "Leading", FLeading);
			SBPDFCore.__Global.AddIntObjectToDictionary(Dict, "CapHeight", FCapHeight);
			if (FXHeight != 0) SBPDFCore.__Global.AddIntObjectToDictionary(Dict, "XHeight", FXHeight);
			SBPDFCore.__Global.AddIntObjectToDictionary(Dict, "StemV", FStemV);
			if (FStemH != 0) SBPDFCore.__Global.AddIntObjectToDictionary(Dict, "StemH", FStemH);
			if (FAvgWidth != 0) SBPDFCore.__Global.AddIntObjectToDictionary(Dict, "AvgWidth", FAvgWidth);
			if (FMaxWidth != 0) SBPDFCore.__Global.AddIntObjectToDictionary(Dict, "MaxWidth", FMaxWidth);
			if (FMissingWidth != 0) SBPDFCore.__Global.AddIntObjectToDictionary(Dict, "MissingWidth", FMissingWidth);
			if (!string.IsNullOrEmpty(FCharSet))
				SBPDFCore.__Global.AddStringObjectToDictionary(Dict, "CharSet", SBUtils.__Global.BytesOfString(FCharSet), TPDFStringEncoding.seBinary);
			AddFile(Doc, Dict, "FontFile", FFontFile, null);
			AddFile(Doc, Dict, "FontFile2", FFontFile2, null);
			AddFile(Doc, Dict, "FontFile3", FFontFile3, "Type1C");
		}

		public string FontName { get { return FFontName; } set { FFontName = value; } }
		public string FontFamily { get { return FFontFamily; } set { FFontFamily = value; } }
		public string FontStretch { get { return FFontStretch; } set { FFontStretch = value; } }
		public string CharSet { get { return FCharSet; } set { FCharSet = value; } }
		public int Flags { get { return FFlags; } set { FFlags = value; } }
		public int FontWeight { get { return FFontWeight; } set { FFontWeight = value; } }
		public int ItalicAngle { get { return FItalicAngle; } set { FItalicAngle = value; } }
		public int Ascent { get { return FAscent; } set { FAscent = value; } }
		public int Descent { get { return FDescent; } set { FDescent = value; } }
		public int Leading { get { return FLeading; } set { FLeading = value; } }
		public int CapHeight { get { return FCapHeight; } set { FCapHeight = value; } }
		public int XHeight { get { return FXHeight; } set { FXHeight = value; } }
		public int StemV { get { return FStemV; } set { FStemV = value; } }
		public int StemH { get { return FStemH; } set { FStemH = value; } }
		public int AvgWidth { get { return FAvgWidth; } set { FAvgWidth = value; } }
		public int MaxWidth { get { return FMaxWidth; } set { FMaxWidth = value; } }
		public int MissingWidth { get { return FMissingWidth; } set { FMissingWidth = value; } }
		public int FontBBoxX1 { get { return FFontBBoxX1; } set { FFontBBoxX1 = value; } }
		public int FontBBoxY1 { get { return FFontBBoxY1; } set { FFontBBoxY1 = value; } }
		public int FontBBoxX2 { get { return FFontBBoxX2; } set { FFontBBoxX2 = value; } }
		public int FontBBoxY2 { get { return FFontBBoxY2; } set { FFontBBoxY2 = value; } }
		public byte[] FontFile { get { return FFontFile; } set { FFontFile = value; } }
		public byte[] FontFile2 { get { return FFontFile2; } set { FFontFile2 = value; } }
		public byte[] FontFile3 { get { return FFontFile3; } set { FFontFile3 = value; } }
	}
}
