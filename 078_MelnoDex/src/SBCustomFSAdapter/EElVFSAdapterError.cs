using SBUtils;

namespace SBCustomFSAdapter
{
	/// <summary>A file-system adapter operation failed; ErrorCode holds the VFS error code.</summary>
	public class EElVFSAdapterError : ESecureBlackboxError
	{
		public EElVFSAdapterError(int ErrorCode, string Message) : base(ErrorCode, Message)
		{
		}
	}
}
