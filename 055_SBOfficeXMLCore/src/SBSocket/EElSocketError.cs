using SBUtils;

namespace SBSocket
{
	/// <summary>
	/// Raised for a socket failure; ErrorCode is the socket error.
	/// </summary>
	public partial class EElSocketError : ESecureBlackboxError
	{
		public EElSocketError(int ErrorCode, string Message) : base(ErrorCode, Message) {}
	}
}
