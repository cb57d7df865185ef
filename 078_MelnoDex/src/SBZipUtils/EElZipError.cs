using SBUtils;

namespace SBZipUtils
{
	/// <summary>A ZIP archive operation failed; the user may be asked whether to go on.</summary>
	public class EElZipError : ESecureBlackboxError
	{
		public EElZipError(string AMessage) : base(AMessage)
		{
		}

		public EElZipError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
		}
	}
}
