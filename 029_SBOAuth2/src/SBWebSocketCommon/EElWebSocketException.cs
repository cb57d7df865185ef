using System;
using SBUtils;

namespace SBWebSocketCommon
{
	public class EElWebSocketException : ESecureBlackboxError
	{
		public EElWebSocketException(string AMessage) : base(AMessage) { }
		public EElWebSocketException(int AErrorCode, string AMessage) : base(AErrorCode, AMessage) { }
	}
}
