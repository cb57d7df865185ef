using SBPDFCore;

namespace SBPDF
{
	/// <summary>
	/// The character collection of a CID font: Registry, Ordering and Supplement.
	/// </summary>
	public class TElPDFCIDSystemInfo : TElPDFCustomFontObject
	{
		internal string FRegistry = "Adobe";
		internal string FOrdering = "Identity";
		internal int FSupplement;

		protected internal override void FillDictionary(TElPDFDocument Doc, TElPDFDictionary Dict)
		{
			SBPDFCore.__Global.AddStringObjectToDictionary(Dict, "Registry", SBUtils.__Global.BytesOfString(FRegistry), TPDFStringEncoding.seBinary);
			SBPDFCore.__Global.AddStringObjectToDictionary(Dict, "Ordering", SBUtils.__Global.BytesOfString(FOrdering), TPDFStringEncoding.seBinary);
			SBPDFCore.__Global.AddIntObjectToDictionary(Dict, "Supplement", FSupplement);
		}

		public string Registry { get { return FRegistry; } set { FRegistry = value; } }
		public string Ordering { get { return FOrdering; } set { FOrdering = value; } }
		public int Supplement { get { return FSupplement; } set { FSupplement = value; } }
	}
}
