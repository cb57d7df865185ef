using SBUtils;

namespace SBDCSec
{
	/// <summary>
	/// Raised when the client can't sign a request.
	/// </summary>
	public class EElDCSigningError : ESecureBlackboxError
	{
		public EElDCSigningError(string AMessage) : base(AMessage) { }

		public EElDCSigningError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage) { }
	}
}
