using System;
using SBUtils;

namespace SBOfficeCommon
{
	/// <summary>
	/// Base of the office units' errors.
	/// </summary>
	public class EElOfficeError : ESecureBlackboxError
	{
		public EElOfficeError(string Message) : base(Message) { }

		public EElOfficeError(int ErrorCode, string Message) : base(ErrorCode, Message) { }

		public EElOfficeError(int ErrorCode, string MessageFormat, params object[] Args) : base(ErrorCode, MessageFormat, Args) { }
	}
}
