using SBUtils;

namespace SBUsers
{
	/// <summary>
	/// An error of a user storage.
	/// </summary>
	public class EElUserStorageError : ESecureBlackboxError
	{
		public EElUserStorageError(int ErrorCode, string Message) : base(ErrorCode, Message)
		{
		}
	}
}
