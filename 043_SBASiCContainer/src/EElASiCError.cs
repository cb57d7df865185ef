using SBUtils;
#pragma warning disable 1591
namespace SBASiCContainer
{
	public class EElASiCError : ESecureBlackboxError
	{
		public EElASiCError(int ErrorCode, string Message) : base(ErrorCode, Message) {}
	}
}
