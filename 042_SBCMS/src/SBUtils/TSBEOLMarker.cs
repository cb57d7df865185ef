namespace SBUtils
{
	/// <summary>
	/// The line break put into encoded text: none, CRLF, CR or LF.
	/// </summary>
	public enum TSBEOLMarker
	{
		emNone,
		emCRLF,
		emCR,
		emLF
	}
}
