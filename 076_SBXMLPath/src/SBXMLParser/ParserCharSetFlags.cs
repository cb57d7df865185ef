namespace SBXMLParser
{
	/// <summary>
	/// Character sets of TElXMLParser.GetWhile (the chars to take) and GetUntil (the chars that
	/// stop the read).
	/// </summary>
	public static class ParserCharSetFlags
	{
		/// <summary>blanks: space, tab, CR, LF</summary>
		public const int hCSF_WS = 1;
		/// <summary>decimal digits</summary>
		public const int hCSF_NUMBER = 2;
		/// <summary>hexadecimal digits</summary>
		public const int hCSF_HEX = 4;
		/// <summary>text content: stops at '&lt;' and '&amp;'</summary>
		public const int hCSF_TEXT = 131072;
		/// <summary>attribute value in double quotes: stops at '"', '&lt;' and '&amp;'</summary>
		public const int hCSF_ATTR_DQ = 262144;
		/// <summary>attribute value in single quotes: stops at "'", '&lt;' and '&amp;'</summary>
		public const int hCSF_ATTR_SQ = 524288;
	}
}
