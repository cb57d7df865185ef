using System;
using SBUtils;

namespace SBOfficeCommon
{
	/// <summary>
	/// A binary record could not be read.
	/// </summary>
	public class EElOfficeReadError : EElOfficeError
	{
		public EElOfficeReadError(string Message) : base(Message) { }

		public EElOfficeReadError(int ErrorCode, string Message) : base(ErrorCode, Message) { }

		public EElOfficeReadError(int ErrorCode, string MessageFormat, params object[] Args) : base(ErrorCode, MessageFormat, Args) { }
	}
}
