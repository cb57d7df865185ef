namespace SBOfficeCommon
{
	/// <summary>
	/// The binary (compound-file) document types.
	/// </summary>
	public enum TSBOfficeBinaryDocumentType
	{
		Document,
		Spreadsheet,
		Presentation
	}
}
