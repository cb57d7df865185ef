using SBUtils;

namespace SBArcBZip2
{
	public class EElBZip2OperationCancelledError : EElBZip2Error
	{
		public EElBZip2OperationCancelledError(string AMessage) : base(AMessage)
		{
		}

		public EElBZip2OperationCancelledError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
		}
	}
}
