using SBUtils;

namespace SBArcBZip2
{
	public class EElBZip2FatalError : EElBZip2Error
	{
		public EElBZip2FatalError(string AMessage) : base(AMessage)
		{
		}

		public EElBZip2FatalError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
		}
	}
}
