using System.IO;
using SBStringList;
using SBSftpCommon;

namespace SBSftpServer
{
	public delegate void TElSFTPServerBlockEvent(object Sender, object Data, long Offset, long Length, int LockMask, ref int ErrorCode, ref string Comment);
	public delegate void TElSFTPServerUnblockEvent(object Sender, object Data, long Offset, long Length, ref int ErrorCode, ref string Comment);
	public delegate void TElSFTPServerCloseHandleEvent(object Sender, object Data, ref int ErrorCode, ref string Comment);
	public delegate void TElSFTPServerCreateDirectoryEvent(object Sender, string Path, TElSftpFileAttributes Attributes, ref int ErrorCode, ref string Comment);
	public delegate void TElSFTPServerCreateHardLinkEvent(object Sender, string NewLinkPath, string ExistingPath, ref int ErrorCode, ref string Comment);
	public delegate void TElSFTPServerCreateSymLinkEvent(object Sender, string LinkPath, string TargetPath, ref int ErrorCode, ref string Comment);
	public delegate void TElSFTPServerFindCloseEvent(object Sender, object Data, ref int ErrorCode, ref string Comment);
	public delegate void TElSFTPServerFindFirstEvent(object Sender, string Path, ref object Data, TElSftpFileInfo Info, ref int ErrorCode, ref string Comment);
	public delegate void TElSFTPServerFindNextEvent(object Sender, object Data, TElSftpFileInfo Info, ref int ErrorCode, ref string Comment);
	public delegate void TElSFTPServerOpenFileEvent(object Sender, string Path, int Modes, int Access, uint DesiredAccess, TElSftpFileAttributes Attributes, ref object Data, ref int ErrorCode, ref string Comment);
	public delegate void TElSFTPServerReadEvent(object Sender, object Data, long Offset, ref byte[] Buffer, int BufferOffset, int Count, ref int Read, ref int ErrorCode, ref string Comment);
	public delegate void TElSFTPServerReadSymLinkEvent(object Sender, string Path, TElSftpFileInfo Info, ref int ErrorCode, ref string Comment);
	public delegate void TElSFTPServerReceiveEvent(object Sender, ref byte[] Buffer, int MaxSize, ref int Written);
	public delegate void TElSFTPServerRemoveEvent(object Sender, string Path, ref int ErrorCode, ref string Comment);
	public delegate void TElSFTPServerRenameFileEvent(object Sender, string OldPath, string NewPath, int Flags, ref int ErrorCode, ref string Comment);
	public delegate void TElSFTPServerRequestAbsolutePathEvent(object Sender, string Path, ref string AbsolutePath, TSBSftpRealpathControl Control, TElStringList ComposePath, ref int ErrorCode, ref string Comment);
	public delegate void TElSFTPServerRequestAttributesEvent(object Sender, string Path, bool FollowSymLinks, TElSftpFileAttributes Attributes, ref int ErrorCode, ref string Comment);
	public delegate void TElSFTPServerRequestAttributes2Event(object Sender, object Data, TElSftpFileAttributes Attributes, ref int ErrorCode, ref string Comment);
	public delegate void TElSFTPServerSendEvent(object Sender, byte[] Buffer, int Offset, int Size);
	public delegate void TElSFTPServerSetAttributesEvent(object Sender, string Path, TElSftpFileAttributes Attributes, ref int ErrorCode, ref string Comment);
	public delegate void TElSFTPServerSetAttributes2Event(object Sender, object Data, TElSftpFileAttributes Attributes, ref int ErrorCode, ref string Comment);
	public delegate void TElSFTPServerTextSeekEvent(object Sender, object Data, long LineNumber, ref int ErrorCode, ref string Comment);
	public delegate void TElSftpServerVersionChangeEvent(object Sender, short Version);
	public delegate void TElSFTPServerWriteEvent(object Sender, object Data, long Offset, byte[] Buffer, int BufferOffset, int Count, ref int ErrorCode, ref string Comment);
	public delegate void TElSFTPServerExtendedRequestEvent(object Sender, string Request, byte[] Buffer, int BufferOffset, int Size, Stream Response, ref int ErrorCode, ref string Comment);
	public delegate void TElSFTPServerSendVendorIDEvent(object Sender, TElSftpVendorIDExtension VendorID, out bool Send);
	public delegate void TElSFTPServerRequestFileHashEvent(object Sender, TElSftpCheckFileExtension Extension, TElSftpCheckFileReply Reply, ref int ErrorCode, ref string Comment);
	public delegate void TElSFTPServerRequestFileHashByHandleEvent(object Sender, object Data, TElSftpCheckFileExtension Extension, TElSftpCheckFileReply Reply, ref int ErrorCode, ref string Comment);
	public delegate void TElSFTPServerRequestAvailableSpaceEvent(object Sender, string Path, TElSftpSpaceAvailableReply Reply, ref int ErrorCode, ref string Comment);
	public delegate void TElSFTPServerRequestStatVFSEvent(object Sender, string Path, TElSftpStatVFSReply Reply, ref int ErrorCode, ref string Comment);
	public delegate void TElSFTPServerRequestHomeDirectoryEvent(object Sender, string Username, ref string HomeDir, ref int ErrorCode, ref string Comment);
	public delegate void TElSFTPServerCopyRemoteFileEvent(object Sender, string Source, string Destination, bool Overwrite, ref int ErrorCode, ref string Comment);
	public delegate void TElSFTPServerCopyRemoteDataEvent(object Sender, object ReadFromData, long ReadFromOffset, object WriteToData, long WriteToOffset, long DataLength, ref int ErrorCode, ref string Comment);
	public delegate void TElSFTPServerReturnPathEvent(object Sender, ref string Path, ref int ErrorCode, ref string Comment);
}
