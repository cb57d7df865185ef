using SBUtils;

namespace SBMessages
{
	/// <summary>
	/// Error raised by the message processors (unsupported algorithm, cancelled by the user).
	/// </summary>
	public class EElMessageException : ESecureBlackboxError
	{
		public EElMessageException(string Message) : base(Message)
		{
		}
	}
}
