using System;
using SBUtils;

namespace SBOfficeCommon
{
	/// <summary>
	/// The document is not what its format requires.
	/// </summary>
	public class EElOfficeDocumentError : EElOfficeError
	{
		public EElOfficeDocumentError(string Message) : base(Message) { }

		public EElOfficeDocumentError(int ErrorCode, string Message) : base(ErrorCode, Message) { }

		public EElOfficeDocumentError(int ErrorCode, string MessageFormat, params object[] Args) : base(ErrorCode, MessageFormat, Args) { }
	}
}
