using SBPDFCore;

namespace SBPDF
{
	/// <summary>
	/// A font of a signature appearance: /Type /Font with its Subtype and BaseFont, known in the
	/// appearance's resources under ResourceName, with an optional ToUnicode CMap.
	/// </summary>
	public class TElPDFCustomFont : TElPDFCustomFontObject
	{
		internal string FResourceName = "";
		internal string FBaseFont = "";
		internal string FSubtype = "";
		internal byte[] FToUnicode;

		protected internal override void FillDictionary(TElPDFDocument Doc, TElPDFDictionary Dict)
		{
			AddName(Dict, "Type", "Font");
			AddName(Dict, "Subtype", FSubtype);
			AddName(Dict, "BaseFont", FBaseFont);
			if (FToUnicode != null && FToUnicode.Length > 0)
			{
				TElPDFStream s = CreateDataStream(Doc, FToUnicode);
				int n = 0, g = 0;
				Doc.CreateIndirectObject(s, ref n, ref g);
				SBPDFCore.__Global.AddReferenceToDictionary(Dict, "ToUnicode", Doc.CreateReference(n, g));
			}
		}

		public string ResourceName { get { return FResourceName; } set { FResourceName = value; } }
		public string BaseFont { get { return FBaseFont; } set { FBaseFont = value; } }
		public string Subtype { get { return FSubtype; } set { FSubtype = value; } }
		public byte[] ToUnicode { get { return FToUnicode; } set { FToUnicode = value; } }
	}
}
