namespace SBXMLUtils
{
	/// <summary>
	/// Text forms of DateTimeToXMLString. The later names are those other units give to the same
	/// forms: xs:dateTime in seconds with its zone.
	/// </summary>
	public enum TSBXMLDateTimeFormat
	{
		/// <summary>YYYY-MM-DDThh:mm:ss.fffTZD</summary>
		dfDateTimeDefault,
		/// <summary>YYYY-MM-DDThh:mm:ss.fTZD</summary>
		dfDateTimeMillisec1,
		/// <summary>YYYY-MM-DD</summary>
		dfDate,
		/// <summary>YYYY</summary>
		dfYear,
		/// <summary>YYYY-MM</summary>
		dfYearMonth,
		/// <summary>YYYY-MM-DDThh:mmTZD</summary>
		dfDateTimeExtMin,
		/// <summary>YYYY-MM-DDThh:mm:ssTZD</summary>
		dfDateTimeExt,
		dfUTCZ = dfDateTimeExt,
		dfXSDateTimeZ = dfDateTimeExt,
		sbxdtfDateTimeZ = dfDateTimeExt,
		dtfXMLXSDDateTime = dfDateTimeExt,
		xdf7 = dfDateTimeExt
	}
}
