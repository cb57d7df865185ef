using SBUtils;

namespace SBTarUtils
{
	/// <summary>A TAR archive operation failed.</summary>
	public class EElTarError : ESecureBlackboxError
	{
		public EElTarError(string AMessage) : base(AMessage)
		{
		}

		public EElTarError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
		}
	}
}
