using SBUtils;

namespace SBAuthenticode
{
	/// <summary>Raised by the PE signing units; ErrorCode tells the cause (9217 and on).</summary>
	public class EElAuthenticodeError : ESecureBlackboxError
	{
		public EElAuthenticodeError(int ErrorCode, string Message) : base(ErrorCode, Message)
		{
		}

		public EElAuthenticodeError(int ErrorCode, string MessageFormat, params object[] Args) : base(ErrorCode, MessageFormat, Args)
		{
		}
	}
}
