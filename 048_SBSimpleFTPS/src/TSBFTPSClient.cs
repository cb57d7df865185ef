/*
 * Declares delegate types for callbacks on single file operations and their results, and for
 * notifications that carry an inner client.
 */
namespace SBSimpleFTPS
{
	public delegate void TElFTPFileOperationEvent(object Sender, TSBFtpFileOperation Operation,
		string RemotePath, string LocalPath, ref bool Skip, ref bool Cancel);

	public delegate void TElFTPFileOperationResultEvent(object Sender, TSBFtpFileOperation Operation,
		string RemotePath, string LocalPath, int ErrorCode, string Comment, ref bool Cancel);

	public delegate void TSBFTPSInnerClientEvent(object Sender, TElSimpleFTPSClient Client);
}
