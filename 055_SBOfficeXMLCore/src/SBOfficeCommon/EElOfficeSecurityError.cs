using System;
using SBUtils;

namespace SBOfficeCommon
{
	/// <summary>
	/// Signing, verifying, encrypting or decrypting a document failed.
	/// </summary>
	public class EElOfficeSecurityError : EElOfficeError
	{
		public EElOfficeSecurityError(string Message) : base(Message) { }

		public EElOfficeSecurityError(int ErrorCode, string Message) : base(ErrorCode, Message) { }

		public EElOfficeSecurityError(int ErrorCode, string MessageFormat, params object[] Args) : base(ErrorCode, MessageFormat, Args) { }
	}
}
