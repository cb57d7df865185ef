using SBPDFCore;

namespace SBPDF
{
	/// <summary>
	/// A simple (single-byte) font, Type1 unless Subtype says otherwise: the codes FirstChar to
	/// LastChar with their Widths, a named Encoding or an EncodingObject, and an optional
	/// FontDescriptor. Without a descriptor it is one of the standard 14 fonts.
	/// </summary>
	public class TElPDFSimpleFont : TElPDFCustomFont
	{
		internal int FFirstChar;
		internal int FLastChar = -1;
		internal int[] FWidths;
		internal string FEncoding = "";
		internal TElPDFEncoding FEncodingObject;
		internal TElPDFFontDescriptor FFontDescriptor;

		public TElPDFSimpleFont() : base()
		{
			FSubtype = "Type1";
		}

		protected internal override void FillDictionary(TElPDFDocument Doc, TElPDFDictionary Dict)
		{
			base.FillDictionary(Doc, Dict);
			if (FLastChar >= FFirstChar && FWidths != null && FWidths.Length > 0)
			{
				SBPDFCore.__Global.AddIntObjectToDictionary(Dict, "FirstChar", FFirstChar);
				SBPDFCore.__Global.AddIntObjectToDictionary(Dict, "LastChar", FLastChar);
				TElPDFArray W = new TElPDFArray(Doc.FPDFFile);
				foreach (int w in FWidths)
					SBPDFCore.__Global.AddIntObjectToArray(W, w);
				Dict.Add("Widths", W);
			}
			if (FEncodingObject != null)
				SBPDFCore.__Global.AddReferenceToDictionary(Dict, "Encoding", FEncodingObject.GetReference(Doc));
			else
				AddName(Dict, "Encoding", FEncoding);
			if (FFontDescriptor != null)
				SBPDFCore.__Global.AddReferenceToDictionary(Dict, "FontDescriptor", FFontDescriptor.GetReference(Doc));
		}

		public int FirstChar { get { return FFirstChar; } set { FFirstChar = value; } }
		public int LastChar { get { return FLastChar; } set { FLastChar = value; } }
		public int[] Widths { get { return FWidths; } set { FWidths = value; } }
		public string Encoding { get { return FEncoding; } set { FEncoding = value; } }
		public TElPDFEncoding EncodingObject { get { return FEncodingObject; } set { FEncodingObject = value; } }
		public TElPDFFontDescriptor FontDescriptor { get { return FFontDescriptor; } set { FFontDescriptor = value; } }
		public string FontName { get { return FBaseFont; } set { FBaseFont = value; } }
	}
}
