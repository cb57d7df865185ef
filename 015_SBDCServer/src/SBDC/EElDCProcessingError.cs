using SBUtils;

namespace SBDC
{
	/// <summary>
	/// Raised when a DC state or message can't be read or doesn't hold what is asked of it.
	/// </summary>
	public class EElDCProcessingError : ESecureBlackboxError
	{
		public EElDCProcessingError(string AMessage) : base(AMessage) { }

		public EElDCProcessingError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage) { }
	}
}
