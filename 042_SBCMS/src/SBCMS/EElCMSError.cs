using System;
using SBUtils;

namespace SBCMS
{
	/// <summary>
	/// Raised by the CMS message classes; ErrorCode tells the cause (9221.. for message errors,
	/// 131073.. for signature-level ones, 131075 for a remote-signing error whose code is the
	/// supplementary code).
	/// </summary>
	public class EElCMSError : ESecureBlackboxError
	{
		public EElCMSError(string Message) : base(Message)
		{
		}

		public EElCMSError(int ErrorCode, string Message) : base(ErrorCode, Message)
		{
		}

		public EElCMSError(int ErrorCode, string Message, int SupplErrorCode) : base(ErrorCode, SupplErrorCode, Message)
		{
		}
	}
}
