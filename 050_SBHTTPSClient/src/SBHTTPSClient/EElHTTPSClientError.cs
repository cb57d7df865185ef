using System;
using SBHTTPSCommon;

namespace SBHTTPSClient
{
	public class EElHTTPSClientError : EElHTTPSError
	{
		public EElHTTPSClientError(string AMessage) : base(AMessage) {}
		public EElHTTPSClientError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage) {}
		public EElHTTPSClientError(int AErrorCode, int ASupplErrorCode, string AMessage) : base(AErrorCode, ASupplErrorCode, AMessage) {}
		public EElHTTPSClientError(int AErrorCode, string AMessage, Exception InnerException) : base(AErrorCode, AMessage, InnerException) {}
		public EElHTTPSClientError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage) {}
		public EElHTTPSClientError(int AErrorCode, string AMessageFormat, params object[] Args) : base(AErrorCode, AMessageFormat, Args) {}
		public EElHTTPSClientError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, params object[] Args) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Args) {}
	}
}
