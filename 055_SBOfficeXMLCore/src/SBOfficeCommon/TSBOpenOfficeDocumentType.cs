namespace SBOfficeCommon
{
	/// <summary>
	/// The OpenDocument types, by the package mimetype.
	/// </summary>
	public enum TSBOpenOfficeDocumentType
	{
		Text,
		TextTemplate,
		TextMaster,
		TextWeb,
		Spreadsheet,
		SpreadsheetTemplate,
		Presentation,
		PresentationTemplate,
		Drawing,
		DrawingTemplate,
		Chart,
		ChartTemplate,
		Formula,
		FormulaTemplate,
		Image,
		ImageTemplate,
		Database
	}
}
