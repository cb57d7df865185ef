namespace SBOfficeCommon
{
	/// <summary>
	/// The calculation mode of a workbook (calcPr calcMode and fullCalcOnLoad).
	/// </summary>
	public enum TSBOfficeWorkbookCalculationMode
	{
		Unknown,
		Manual,
		Auto,
		AutoNoTable,
		FullCalculationOnLoad
	}
}
