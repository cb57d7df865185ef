using System;
using SBUtils;

namespace SBHTTPSCommon
{
	/// <summary>
	/// The base of the HTTP client's and server's errors.
	/// </summary>
	public class EElHTTPSError : ESecureBlackboxError
	{
		public EElHTTPSError(string AMessage) : base(AMessage) {}
		public EElHTTPSError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage) {}
		public EElHTTPSError(int AErrorCode, int ASupplErrorCode, string AMessage) : base(AErrorCode, ASupplErrorCode, AMessage) {}
		public EElHTTPSError(int AErrorCode, string AMessage, Exception InnerException) : base(AErrorCode, AMessage, InnerException) {}
		public EElHTTPSError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage) {}
		public EElHTTPSError(int AErrorCode, string AMessageFormat, params object[] Args) : base(AErrorCode, AMessageFormat, Args) {}
		public EElHTTPSError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, params object[] Args) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Args) {}
	}
}
