namespace SBSftpCommon
{
	/// <summary>
	/// Raised by the SFTP client and server for protocol errors; ErrorCode holds the SFTP status.
	/// </summary>
	public class EElSFTPError : SBUtils.ESecureBlackboxError
	{
		public EElSFTPError(string Message) : base(Message)
		{
		}

		public EElSFTPError(int Code, string Message) : base(Code, Message)
		{
		}
	}
}

namespace SBSftpCommon
{
	public delegate void TSBSftpErrorEvent(object Sender, int ErrorCode, string Comment);
}
