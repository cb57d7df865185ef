using System;

namespace SBMIME
{
	/// <summary>
	/// Raised when a MIME message can't be assembled or parsed; SupplErrorCode holds the part's
	/// error code.
	/// </summary>
	public class EElMIMEError : SBUtils.ESecureBlackboxError
	{
		public EElMIMEError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, params object[] Params) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Params) {}
	}
}
