using System;
using SBUtils;

namespace SBSSLServer
{
	/// <summary>An error of the SSL/TLS server's use (not of the peer's protocol).</summary>
	public class EElSecureServerError : ESecureBlackboxError
	{
		public EElSecureServerError(string AMessage) : base(AMessage) { }
		public EElSecureServerError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage) { }
	}
}
