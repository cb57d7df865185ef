using System;
using SBUtils;

namespace SBOfficeCommon
{
	/// <summary>
	/// An office XML element is not the one expected.
	/// </summary>
	public class EElOfficeXMLParseError : EElOfficeXMLError
	{
		public EElOfficeXMLParseError(string Message) : base(Message) { }

		public EElOfficeXMLParseError(int ErrorCode, string Message) : base(ErrorCode, Message) { }

		public EElOfficeXMLParseError(int ErrorCode, string MessageFormat, params object[] Args) : base(ErrorCode, MessageFormat, Args) { }
	}
}
