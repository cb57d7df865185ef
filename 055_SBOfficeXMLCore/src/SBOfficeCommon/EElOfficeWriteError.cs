using System;
using SBUtils;

namespace SBOfficeCommon
{
	/// <summary>
	/// A binary record could not be written.
	/// </summary>
	public class EElOfficeWriteError : EElOfficeError
	{
		public EElOfficeWriteError(string Message) : base(Message) { }

		public EElOfficeWriteError(int ErrorCode, string Message) : base(ErrorCode, Message) { }

		public EElOfficeWriteError(int ErrorCode, string MessageFormat, params object[] Args) : base(ErrorCode, MessageFormat, Args) { }
	}
}
