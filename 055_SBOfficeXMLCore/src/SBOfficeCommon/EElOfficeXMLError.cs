using System;
using SBUtils;

namespace SBOfficeCommon
{
	/// <summary>
	/// An office XML part is missing or holds a bad value.
	/// </summary>
	public class EElOfficeXMLError : EElOfficeError
	{
		public EElOfficeXMLError(string Message) : base(Message) { }

		public EElOfficeXMLError(int ErrorCode, string Message) : base(ErrorCode, Message) { }

		public EElOfficeXMLError(int ErrorCode, string MessageFormat, params object[] Args) : base(ErrorCode, MessageFormat, Args) { }
	}
}
