using SBUtils;

namespace SBArcBZip2
{
	public class EElBZip2Error : ESecureBlackboxError
	{
		public EElBZip2Error(string AMessage) : base(AMessage)
		{
		}

		public EElBZip2Error(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
		}
	}
}
