namespace SBUtils
{
	/// <summary>
	/// The line break put into encoded text: none, or CRLF.
	/// </summary>
	public enum TSBEOLMarker
	{
		emNone,
		emCRLF
	}
}
