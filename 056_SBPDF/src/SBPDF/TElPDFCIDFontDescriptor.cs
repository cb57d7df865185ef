namespace SBPDF
{
	/// <summary>
	/// The descriptor of a CID font; it has the entries of any font descriptor.
	/// </summary>
	public class TElPDFCIDFontDescriptor : TElPDFFontDescriptor
	{
	}
}
