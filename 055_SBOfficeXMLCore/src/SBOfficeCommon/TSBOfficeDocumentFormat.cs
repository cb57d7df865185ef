namespace SBOfficeCommon
{
	/// <summary>
	/// The kinds of office document a security handler serves.
	/// </summary>
	public enum TSBOfficeDocumentFormat
	{
		Binary,
		OpenXML,
		OpenXPS,
		OpenDocument
	}
}
