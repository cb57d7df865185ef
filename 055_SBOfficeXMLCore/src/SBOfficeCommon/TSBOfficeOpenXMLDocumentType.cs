namespace SBOfficeCommon
{
	/// <summary>
	/// The OOXML document types, by main part content type.
	/// </summary>
	public enum TSBOfficeOpenXMLDocumentType
	{
		Unknown,
		Document,
		DocumentTemplate,
		Spreadsheet,
		SpreadsheetTemplate,
		SpreadsheetAdd,
		SpreadsheetBinary,
		SpreadsheetML,
		Presentation,
		PresentationTemplate,
		PresentationShow,
		PresentationAdd,
		OOXPS
	}
}
