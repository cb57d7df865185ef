/*
 * Serves the SFTP protocol over a byte channel the host supplies. DataAvailable pulls one
 * length-prefixed packet through OnReceive into FInBuffer, and DispatchDataPacket picks a parser
 * by its type byte. Each parser decodes its fields, hands the real file work to an On... event,
 * then builds a reply at offset 4 of FOutBuffer, which SendReply prefixes with its length and
 * passes to OnSend. Open must run first and the INIT packet must come before any other, because it
 * fixes FServerVersion, which every parser and reply builder consults for field layout and string
 * encoding. Open files and listings are slots in FHandles, sent to clients as 4-byte big-endian
 * indexes carrying the host's own object, and handlers report failure through the shared
 * FErrorCode and FComment fields, which parsers turn into status replies.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Text;
using SBChSConv;
using SBConstants;
using SBRandom;
using SBSharedResource;
using SBSSHCommon;
using SBSSHUtils;
using SBStringList;
using SBSftpCommon;
using SBUtils;

namespace SBSftpServer {
	[ToolboxItem(true)]
	public partial class TElSFTPServer : TSBControlBase {
		/// <summary>
		/// Every event below stores its handlers in a matching protected field through
		/// Delegate.Combine and Delegate.Remove; the Do... methods invoke that field only when it
		/// is non-null, so an event with no handler leaves ErrorCode and Comment as they were.
		/// </summary>
		public event TElSFTPServerBlockEvent OnBlock {
			add {
				FOnBlock = (TElSFTPServerBlockEvent)Delegate.Combine(FOnBlock, value);
			}
			remove {
				FOnBlock = (TElSFTPServerBlockEvent)Delegate.Remove(FOnBlock, value);
			}
		}

		public event TElSFTPServerUnblockEvent OnUnblock {
			add {
				FOnUnblock = (TElSFTPServerUnblockEvent)Delegate.Combine(FOnUnblock, value);
			}
			remove {
				FOnUnblock = (TElSFTPServerUnblockEvent)Delegate.Remove(FOnUnblock, value);
			}
		}

		/// <summary>
		/// Raised by Close, and also when version negotiation in sftpSendFxpVersion finds no common
		/// version.
		/// </summary>
		public event TNotifyEvent OnClose {
			add {
				FOnClose = (TNotifyEvent)Delegate.Combine(FOnClose, value);
			}
			remove {
				FOnClose = (TNotifyEvent)Delegate.Remove(FOnClose, value);
			}
		}

		public event TElSFTPServerCloseHandleEvent OnCloseHandle {
			add {
				FOnCloseHandle = (TElSFTPServerCloseHandleEvent)Delegate.Combine(FOnCloseHandle, value);
			}
			remove {
				FOnCloseHandle = (TElSFTPServerCloseHandleEvent)Delegate.Remove(FOnCloseHandle, value);
			}
		}

		public event TElSFTPServerCreateDirectoryEvent OnCreateDirectory {
			add {
				FOnCreateDirectory = (TElSFTPServerCreateDirectoryEvent)Delegate.Combine(FOnCreateDirectory, value);
			}
			remove {
				FOnCreateDirectory = (TElSFTPServerCreateDirectoryEvent)Delegate.Remove(FOnCreateDirectory, value);
			}
		}

		public event TElSFTPServerCreateHardLinkEvent OnCreateHardLink {
			add {
				FOnCreateHardLink = (TElSFTPServerCreateHardLinkEvent)Delegate.Combine(FOnCreateHardLink, value);
			}
			remove {
				FOnCreateHardLink = (TElSFTPServerCreateHardLinkEvent)Delegate.Remove(FOnCreateHardLink, value);
			}
		}

		public event TElSFTPServerCreateSymLinkEvent OnCreateSymLink {
			add {
				FOnCreateSymLink = (TElSFTPServerCreateSymLinkEvent)Delegate.Combine(FOnCreateSymLink, value);
			}
			remove {
				FOnCreateSymLink = (TElSFTPServerCreateSymLinkEvent)Delegate.Remove(FOnCreateSymLink, value);
			}
		}

		public event TSBSftpErrorEvent OnError {
			add {
				FOnError = (TSBSftpErrorEvent)Delegate.Combine(FOnError, value);
			}
			remove {
				FOnError = (TSBSftpErrorEvent)Delegate.Remove(FOnError, value);
			}
		}

		public event TElSFTPServerFindCloseEvent OnFindClose {
			add {
				FOnFindClose = (TElSFTPServerFindCloseEvent)Delegate.Combine(FOnFindClose, value);
			}
			remove {
				FOnFindClose = (TElSFTPServerFindCloseEvent)Delegate.Remove(FOnFindClose, value);
			}
		}

		/// <summary>
		/// The handler opens a listing, stores its own state object in the Data argument and fills
		/// the first entry; reporting error code 1 yields an open but empty listing rather than a
		/// failure.
		/// </summary>
		public event TElSFTPServerFindFirstEvent OnFindFirst {
			add {
				FOnFindFirst = (TElSFTPServerFindFirstEvent)Delegate.Combine(FOnFindFirst, value);
			}
			remove {
				FOnFindFirst = (TElSFTPServerFindFirstEvent)Delegate.Remove(FOnFindFirst, value);
			}
		}

		/// <summary>
		/// Called once per entry; any non-zero error code ends the listing and marks the handle as
		/// at end.
		/// </summary>
		public event TElSFTPServerFindNextEvent OnFindNext {
			add {
				FOnFindNext = (TElSFTPServerFindNextEvent)Delegate.Combine(FOnFindNext, value);
			}
			remove {
				FOnFindNext = (TElSFTPServerFindNextEvent)Delegate.Remove(FOnFindNext, value);
			}
		}

		/// <summary>
		/// Raised after the version reply has been sent, so handlers already see the negotiated
		/// version.
		/// </summary>
		public event TNotifyEvent OnOpen {
			add {
				FOnOpen = (TNotifyEvent)Delegate.Combine(FOnOpen, value);
			}
			remove {
				FOnOpen = (TNotifyEvent)Delegate.Remove(FOnOpen, value);
			}
		}

		/// <summary>
		/// The handler gets the open flags already translated into one bit layout whatever the
		/// protocol version, plus the raw access mask, which is non-zero only from version 5; the
		/// object it returns in Data becomes the handle's payload.
		/// </summary>
		public event TElSFTPServerOpenFileEvent OnOpenFile {
			add {
				FOnOpenFile = (TElSFTPServerOpenFileEvent)Delegate.Combine(FOnOpenFile, value);
			}
			remove {
				FOnOpenFile = (TElSFTPServerOpenFileEvent)Delegate.Remove(FOnOpenFile, value);
			}
		}

		/// <summary>
		/// The handler writes into the buffer at the given offset, reports the byte count through
		/// Read, and receives a Count of at most 32768.
		/// </summary>
		public event TElSFTPServerReadEvent OnReadFile {
			add {
				FOnReadFile = (TElSFTPServerReadEvent)Delegate.Combine(FOnReadFile, value);
			}
			remove {
				FOnReadFile = (TElSFTPServerReadEvent)Delegate.Remove(FOnReadFile, value);
			}
		}

		public event TElSFTPServerReadSymLinkEvent OnReadSymLink {
			add {
				FOnReadSymLink = (TElSFTPServerReadSymLinkEvent)Delegate.Combine(FOnReadSymLink, value);
			}
			remove {
				FOnReadSymLink = (TElSFTPServerReadSymLinkEvent)Delegate.Remove(FOnReadSymLink, value);
			}
		}

		/// <summary>
		/// The only inbound path: GetDataPacket calls it twice per packet, first for the 4-byte
		/// length and then for the body, and treats a short count as a framing error.
		/// </summary>
		public event TElSFTPServerReceiveEvent OnReceive {
			add {
				FOnReceive = (TElSFTPServerReceiveEvent)Delegate.Combine(FOnReceive, value);
			}
			remove {
				FOnReceive = (TElSFTPServerReceiveEvent)Delegate.Remove(FOnReceive, value);
			}
		}

		/// <summary>
		/// Serves both file removal and directory removal requests, so the handler sees only the
		/// path.
		/// </summary>
		public event TElSFTPServerRemoveEvent OnRemove {
			add {
				FOnRemove = (TElSFTPServerRemoveEvent)Delegate.Combine(FOnRemove, value);
			}
			remove {
				FOnRemove = (TElSFTPServerRemoveEvent)Delegate.Remove(FOnRemove, value);
			}
		}

		public event TElSFTPServerRenameFileEvent OnRenameFile {
			add {
				FOnRenameFile = (TElSFTPServerRenameFileEvent)Delegate.Combine(FOnRenameFile, value);
			}
			remove {
				FOnRenameFile = (TElSFTPServerRenameFileEvent)Delegate.Remove(FOnRenameFile, value);
			}
		}

		/// <summary>
		/// The handler receives the realpath control value and, from version 6, the compose-path
		/// list, and returns the resolved path through AbsolutePath.
		/// </summary>
		public event TElSFTPServerRequestAbsolutePathEvent OnRequestAbsolutePath {
			add {
				FOnRequestAbsolutePath = (TElSFTPServerRequestAbsolutePathEvent)Delegate.Combine(FOnRequestAbsolutePath, value);
			}
			remove {
				FOnRequestAbsolutePath = (TElSFTPServerRequestAbsolutePathEvent)Delegate.Remove(FOnRequestAbsolutePath, value);
			}
		}

		/// <summary>
		/// OnRequestAttributes works on a path; OnRequestAttributes2 works on the Data object of an
		/// open handle.
		/// </summary>
		public event TElSFTPServerRequestAttributesEvent OnRequestAttributes {
			add {
				FOnRequestAttributes = (TElSFTPServerRequestAttributesEvent)Delegate.Combine(FOnRequestAttributes, value);
			}
			remove {
				FOnRequestAttributes = (TElSFTPServerRequestAttributesEvent)Delegate.Remove(FOnRequestAttributes, value);
			}
		}

		public event TElSFTPServerRequestAttributes2Event OnRequestAttributes2 {
			add {
				FOnRequestAttributes2 = (TElSFTPServerRequestAttributes2Event)Delegate.Combine(FOnRequestAttributes2, value);
			}
			remove {
				FOnRequestAttributes2 = (TElSFTPServerRequestAttributes2Event)Delegate.Remove(FOnRequestAttributes2, value);
			}
		}

		/// <summary>
		/// Every reply reaches the host here as one framed buffer: the 4-byte length followed by
		/// the payload, taken from FOutBuffer.
		/// </summary>
		public event TElSFTPServerSendEvent OnSend {
			add {
				FOnSend = (TElSFTPServerSendEvent)Delegate.Combine(FOnSend, value);
			}
			remove {
				FOnSend = (TElSFTPServerSendEvent)Delegate.Remove(FOnSend, value);
			}
		}

		/// <summary>
		/// OnSetAttributes works on a path; OnSetAttributes2 works on the Data object of an open
		/// handle.
		/// </summary>
		public event TElSFTPServerSetAttributesEvent OnSetAttributes {
			add {
				FOnSetAttributes = (TElSFTPServerSetAttributesEvent)Delegate.Combine(FOnSetAttributes, value);
			}
			remove {
				FOnSetAttributes = (TElSFTPServerSetAttributesEvent)Delegate.Remove(FOnSetAttributes, value);
			}
		}

		public event TElSFTPServerSetAttributes2Event OnSetAttributes2 {
			add {
				FOnSetAttributes2 = (TElSFTPServerSetAttributes2Event)Delegate.Combine(FOnSetAttributes2, value);
			}
			remove {
				FOnSetAttributes2 = (TElSFTPServerSetAttributes2Event)Delegate.Remove(FOnSetAttributes2, value);
			}
		}

		public event TElSFTPServerTextSeekEvent OnTextSeek {
			add {
				FOnTextSeek = (TElSFTPServerTextSeekEvent)Delegate.Combine(FOnTextSeek, value);
			}
			remove {
				FOnTextSeek = (TElSFTPServerTextSeekEvent)Delegate.Remove(FOnTextSeek, value);
			}
		}

		public event TElSFTPServerWriteEvent OnWriteFile {
			add {
				FOnWriteFile = (TElSFTPServerWriteEvent)Delegate.Combine(FOnWriteFile, value);
			}
			remove {
				FOnWriteFile = (TElSFTPServerWriteEvent)Delegate.Remove(FOnWriteFile, value);
			}
		}

		/// <summary>
		/// Receives any extended request that no built-in parser answered; the handler writes the
		/// reply payload to the stream it is given and must clear the preset error to have it sent.
		/// </summary>
		public event TElSFTPServerExtendedRequestEvent OnExtendedRequest {
			add {
				FOnExtendedRequest = (TElSFTPServerExtendedRequestEvent)Delegate.Combine(FOnExtendedRequest, value);
			}
			remove {
				FOnExtendedRequest = (TElSFTPServerExtendedRequestEvent)Delegate.Remove(FOnExtendedRequest, value);
			}
		}

		/// <summary>
		/// Raised after a version-select request is accepted and acknowledged, with the new version
		/// bit.
		/// </summary>
		public event TElSftpServerVersionChangeEvent OnVersionChange {
			add {
				FOnVersionChange = (TElSftpServerVersionChangeEvent)Delegate.Combine(FOnVersionChange, value);
			}
			remove {
				FOnVersionChange = (TElSftpServerVersionChangeEvent)Delegate.Remove(FOnVersionChange, value);
			}
		}

		/// <summary>
		/// A handler can fill the server's vendor-ID extension and decides through its out flag
		/// whether sftpSendFxpVersion appends it; with no handler it is always appended.
		/// </summary>
		public event TElSFTPServerSendVendorIDEvent OnSendVendorID {
			add {
				FOnSendVendorID = (TElSFTPServerSendVendorIDEvent)Delegate.Combine(FOnSendVendorID, value);
			}
			remove {
				FOnSendVendorID = (TElSFTPServerSendVendorIDEvent)Delegate.Remove(FOnSendVendorID, value);
			}
		}

		/// <summary>
		/// OnRequestFileHash serves check-file requests that name a path; OnRequestFileHashByHandle
		/// serves those that carry an open, non-directory handle.
		/// </summary>
		public event TElSFTPServerRequestFileHashEvent OnRequestFileHash {
			add {
				FOnRequestFileHash = (TElSFTPServerRequestFileHashEvent)Delegate.Combine(FOnRequestFileHash, value);
			}
			remove {
				FOnRequestFileHash = (TElSFTPServerRequestFileHashEvent)Delegate.Remove(FOnRequestFileHash, value);
			}
		}

		public event TElSFTPServerRequestFileHashByHandleEvent OnRequestFileHashByHandle {
			add {
				FOnRequestFileHashByHandle = (TElSFTPServerRequestFileHashByHandleEvent)Delegate.Combine(FOnRequestFileHashByHandle, value);
			}
			remove {
				FOnRequestFileHashByHandle = (TElSFTPServerRequestFileHashByHandleEvent)Delegate.Remove(FOnRequestFileHashByHandle, value);
			}
		}

		public event TElSFTPServerRequestAvailableSpaceEvent OnRequestAvailableSpace {
			add {
				FOnRequestAvailableSpace = (TElSFTPServerRequestAvailableSpaceEvent)Delegate.Combine(FOnRequestAvailableSpace, value);
			}
			remove {
				FOnRequestAvailableSpace = (TElSFTPServerRequestAvailableSpaceEvent)Delegate.Remove(FOnRequestAvailableSpace, value);
			}
		}

		public event TElSFTPServerRequestHomeDirectoryEvent OnRequestHomeDirectory {
			add {
				FOnRequestHomeDirectory = (TElSFTPServerRequestHomeDirectoryEvent)Delegate.Combine(FOnRequestHomeDirectory, value);
			}
			remove {
				FOnRequestHomeDirectory = (TElSFTPServerRequestHomeDirectoryEvent)Delegate.Remove(FOnRequestHomeDirectory, value);
			}
		}

		/// <summary>
		/// The handler list for this event lives in FonRequestStatVFS, which sftpParseStatVFS reads
		/// directly.
		/// </summary>
		public event TElSFTPServerRequestStatVFSEvent OnRequestStatVFS {
			add {
				FonRequestStatVFS = (TElSFTPServerRequestStatVFSEvent)Delegate.Combine(FonRequestStatVFS, value);
			}
			remove {
				FonRequestStatVFS = (TElSFTPServerRequestStatVFSEvent)Delegate.Remove(FonRequestStatVFS, value);
			}
		}

		public event TElSFTPServerCopyRemoteFileEvent OnCopyRemoteFile {
			add {
				FOnCopyRemoteFile = (TElSFTPServerCopyRemoteFileEvent)Delegate.Combine(FOnCopyRemoteFile, value);
			}
			remove {
				FOnCopyRemoteFile = (TElSFTPServerCopyRemoteFileEvent)Delegate.Remove(FOnCopyRemoteFile, value);
			}
		}

		public event TElSFTPServerCopyRemoteDataEvent OnCopyRemoteData {
			add {
				FOnCopyRemoteData = (TElSFTPServerCopyRemoteDataEvent)Delegate.Combine(FOnCopyRemoteData, value);
			}
			remove {
				FOnCopyRemoteData = (TElSFTPServerCopyRemoteDataEvent)Delegate.Remove(FOnCopyRemoteData, value);
			}
		}

		/// <summary>
		/// Both temp-folder events share one delegate type; sftpParseFxpExtended invokes them
		/// directly and answers with a single-name reply holding the returned path.
		/// </summary>
		public event TElSFTPServerReturnPathEvent OnMakeTempFolder {
			add {
				FOnMakeTempFolder = (TElSFTPServerReturnPathEvent)Delegate.Combine(FOnMakeTempFolder, value);
			}
			remove {
				FOnMakeTempFolder = (TElSFTPServerReturnPathEvent)Delegate.Remove(FOnMakeTempFolder, value);
			}
		}

		public event TElSFTPServerReturnPathEvent OnRequestTempFolder {
			add {
				FOnRequestTempFolder = (TElSFTPServerReturnPathEvent)Delegate.Combine(FOnRequestTempFolder, value);
			}
			remove {
				FOnRequestTempFolder = (TElSFTPServerReturnPathEvent)Delegate.Remove(FOnRequestTempFolder, value);
			}
		}

		/// <summary>
		/// Receives framing and negotiation errors through DoError; unlike request failures, these
		/// are not answered with a status reply.
		/// </summary>
		private TSBSftpErrorEvent FOnError;

		/// <summary>
		/// Holds one inbound packet without its length prefix: byte 0 is the type, bytes 1 to 4 the
		/// request id, and the payload starts at offset 5. It is 132072 bytes long, the largest
		/// length GetDataPacket accepts.
		/// </summary>
		protected byte[] FInBuffer;

		/// <summary>
		/// Reply assembly area: bytes 0 to 3 are reserved for the length that SendReply writes,
		/// every builder places its payload from offset 4, and payloads are capped at 132068 bytes
		/// so the frame fits the 132072-byte array.
		/// </summary>
		protected byte[] FOutBuffer;

		/// <summary>
		/// Taken for writing by Open and Close; packet handling itself does not take it.
		/// </summary>
		protected TElSharedResource FSharedResource;

		/// <summary>
		/// Bit for each protocol version, indexed by version number: version 0 maps to 1 and
		/// version 6 to 64. FVersions and FVersion are masks over these bits.
		/// </summary>
		private static readonly short[] VersionBits = new short[] { 1, 2, 4, 8, 16, 32, 64 };

		/// <summary>
		/// Slots of TSBSftpHandle; a client handle is an index into this list, and only slots
		/// marked allocated are accepted.
		/// </summary>
		protected ArrayList FHandles;

		protected int FInBufferIndex;

		protected bool FActive;

		/// <summary>
		/// Set when the version reply advertised the versions extension (version 3 and up); a
		/// version-select request is accepted only while it is set.
		/// </summary>
		protected bool FVersionSelect;

		/// <summary>
		/// Set when the version reply announced a filename charset other than utf8;
		/// filename-translation-control requests are refused while it is clear.
		/// </summary>
		protected bool FFTranslationControl;

		protected TElSftpSupportedExtension FSupported;

		/// <summary>
		/// Newline bytes advertised in the newline extension of the version reply; CRLF by default.
		/// </summary>
		protected byte[] FNewLineConvention;

		/// <summary>
		/// The charset the host configures; it is announced for version 6 and becomes the
		/// negotiated charset when translation control turns translation off.
		/// </summary>
		protected string FFilenameCharset;

		/// <summary>
		/// The charset the session uses after the version reply and any later translation-control
		/// request.
		/// </summary>
		protected string FNegotiatedCharset;

		protected bool FFilenameTranslation;

		protected TNotifyEvent FOnClose;

		/// <summary>
		/// Single bit of the negotiated version, taken from VersionBits or from a version-select
		/// request.
		/// </summary>
		protected short FVersion;

		/// <summary>
		/// Mask of versions this server accepts; the default 127 covers versions 0 to 6.
		/// </summary>
		protected short FVersions;

		/// <summary>
		/// Vendor ID last sent by the client; this object owns it and frees it when it is replaced
		/// or in Destroy.
		/// </summary>
		protected TElSftpVendorIDExtension FClientVendorID;

		protected TElSFTPServerBlockEvent FOnBlock;

		protected TElSFTPServerUnblockEvent FOnUnblock;

		protected TElSFTPServerCloseHandleEvent FOnCloseHandle;

		protected TElSFTPServerCreateDirectoryEvent FOnCreateDirectory;

		protected TElSFTPServerCreateSymLinkEvent FOnCreateSymLink;

		protected TElSFTPServerCreateHardLinkEvent FOnCreateHardLink;

		protected TElSFTPServerFindCloseEvent FOnFindClose;

		protected TElSFTPServerFindFirstEvent FOnFindFirst;

		protected TElSFTPServerFindNextEvent FOnFindNext;

		protected TNotifyEvent FOnOpen;

		protected TElSFTPServerOpenFileEvent FOnOpenFile;

		protected TElSFTPServerReadEvent FOnReadFile;

		protected TElSFTPServerReadSymLinkEvent FOnReadSymLink;

		protected TElSFTPServerReceiveEvent FOnReceive;

		protected TElSFTPServerRemoveEvent FOnRemove;

		protected TElSFTPServerRenameFileEvent FOnRenameFile;

		protected TElSFTPServerRequestAbsolutePathEvent FOnRequestAbsolutePath;

		protected TElSFTPServerRequestAttributesEvent FOnRequestAttributes;

		protected TElSFTPServerRequestAttributes2Event FOnRequestAttributes2;

		protected TElSFTPServerSendEvent FOnSend;

		protected TElSFTPServerSetAttributesEvent FOnSetAttributes;

		protected TElSFTPServerSetAttributes2Event FOnSetAttributes2;

		protected TElSFTPServerTextSeekEvent FOnTextSeek;

		protected TElSftpServerVersionChangeEvent FOnVersionChange;

		protected TElSFTPServerWriteEvent FOnWriteFile;

		protected TElSFTPServerExtendedRequestEvent FOnExtendedRequest;

		protected TElSFTPServerSendVendorIDEvent FOnSendVendorID;

		protected TElSFTPServerRequestFileHashEvent FOnRequestFileHash;

		protected TElSFTPServerRequestFileHashByHandleEvent FOnRequestFileHashByHandle;

		protected TElSFTPServerRequestAvailableSpaceEvent FOnRequestAvailableSpace;

		protected TElSFTPServerRequestStatVFSEvent FonRequestStatVFS;

		protected TElSFTPServerRequestHomeDirectoryEvent FOnRequestHomeDirectory;

		protected TElSFTPServerCopyRemoteFileEvent FOnCopyRemoteFile;

		protected TElSFTPServerCopyRemoteDataEvent FOnCopyRemoteData;

		protected TElSFTPServerReturnPathEvent FOnMakeTempFolder;

		protected TElSFTPServerReturnPathEvent FOnRequestTempFolder;

		/// <summary>
		/// Scratch list of 64 file infos reused by directory reads and handle stats; its count caps
		/// the entries in one name reply.
		/// </summary>
		protected ArrayList FFileInfos;

		/// <summary>
		/// Version number from the INIT packet; it also decides whether a name reply gets the
		/// trailing end-of-list byte.
		/// </summary>
		protected int FClientVersion;

		/// <summary>
		/// Negotiated version number that governs packet layouts, attribute blocks and whether long
		/// names are sent.
		/// </summary>
		protected int FServerVersion;

		/// <summary>
		/// Language tag sent in status replies when the caller passes none; empty means an empty
		/// tag string.
		/// </summary>
		protected string FLangTag;

		/// <summary>
		/// Shared result slot handed by reference to event handlers. A parser sends its success
		/// reply only if it is zero after the call; otherwise it sends a status with this code and
		/// FComment.
		/// </summary>
		protected int FErrorCode;

		protected string FComment;

		/// <summary>
		/// Picks the string codec for EncodeString and DecodeString; version negotiation overwrites
		/// it.
		/// </summary>
		protected bool FUseUTF8;

		/// <summary>
		/// Makes versions 3 and below use UTF-8 as well when the version reply is built.
		/// </summary>
		protected bool FUseUTF8OnSFTP3;

		protected Encoding FCustomEncoding;

		protected string FRemoteCharset;

		/// <summary>
		/// Converter pair built by SetRemoteCharset: remote charset to Unicode for decoding and
		/// Unicode to remote charset for encoding; both exist together or neither does.
		/// </summary>
		protected TPlConverter FRemoteEncodingToLocal;

		protected TPlConverter FRemoteEncodingFromLocal;

		/// <summary>
		/// Turns a string into wire bytes with the current session settings, so the result changes
		/// once negotiation or a translation-control request switches FUseUTF8.
		/// </summary>
		protected byte[] EncodeString(string S)
		{
			return SBSSHCommon.__Global.SSHEncodeString(S, FUseUTF8, FCustomEncoding, FRemoteEncodingFromLocal);
		}

		/// <summary>
		/// Inverse of EncodeString, used for names and paths taken from request packets.
		/// </summary>
		protected string DecodeString(byte[] Buf)
		{
			return SBSSHCommon.__Global.SSHDecodeString(Buf, FUseUTF8, FCustomEncoding, FRemoteEncodingToLocal);
		}

		protected virtual void DoClose()
		{
			if (FOnClose != null)
			{
				FOnClose(this);
			}
		}

		/// <summary>
		/// Raised for closing a file handle; directory handles go to DoFindClose instead.
		/// </summary>
		protected virtual void DoCloseHandle(object Data, ref int ErrorCode, ref string Comment)
		{
			if (FOnCloseHandle != null)
			{
				FOnCloseHandle(this, Data, ref ErrorCode, ref Comment);
			}
		}

		protected virtual void DoBlock(object Data, long Offset, long Length, int LockMask, ref int ErrorCode, ref string Comment)
		{
			if (FOnBlock != null)
			{
				FOnBlock(this, Data, Offset, Length, LockMask, ref ErrorCode, ref Comment);
			}
		}

		protected void DoUnblock(object Data, long Offset, long Length, ref int ErrorCode, ref string Comment)
		{
			if (FOnUnblock != null)
			{
				FOnUnblock(this, Data, Offset, Length, ref ErrorCode, ref Comment);
			}
		}

		protected virtual void DoCreateDirectory(string Path, TElSftpFileAttributes Attributes, ref int ErrorCode, ref string Comment)
		{
			if (FOnCreateDirectory != null)
			{
				FOnCreateDirectory(this, Path, Attributes, ref ErrorCode, ref Comment);
			}
		}

		protected virtual void DoCreateHardLink(string NewLinkPath, string ExistingPath, ref int ErrorCode, ref string Comment)
		{
			if (FOnCreateHardLink != null)
			{
				FOnCreateHardLink(this, NewLinkPath, ExistingPath, ref ErrorCode, ref Comment);
			}
		}

		protected virtual void DoCreateSymLink(string LinkPath, string TargetPath, ref int ErrorCode, ref string Comment)
		{
			if (FOnCreateSymLink != null)
			{
				FOnCreateSymLink(this, LinkPath, TargetPath, ref ErrorCode, ref Comment);
			}
		}

		protected virtual void DoFindClose(object Data, ref int ErrorCode, ref string Comment)
		{
			if (FOnFindClose != null)
			{
				FOnFindClose(this, Data, ref ErrorCode, ref Comment);
			}
		}

		protected virtual void DoFindFirst(string Path, ref object Data, TElSftpFileInfo Info, ref int ErrorCode, ref string Comment)
		{
			if (FOnFindFirst != null)
			{
				FOnFindFirst(this, Path, ref Data, Info, ref ErrorCode, ref Comment);
			}
		}

		protected virtual void DoFindNext(object Data, TElSftpFileInfo Info, ref int ErrorCode, ref string Comment)
		{
			if (FOnFindNext != null)
			{
				FOnFindNext(this, Data, Info, ref ErrorCode, ref Comment);
			}
		}

		protected virtual void DoOpen()
		{
			if (FOnOpen != null)
			{
				FOnOpen(this);
			}
		}

		/// <summary>
		/// Modes carries the translated open bits, Access the extra bits from version 5 flags, and
		/// DesiredAccess the raw access mask; a handler stores its file object in Data.
		/// </summary>
		protected virtual void DoOpenFile(string Path, int Modes, int Access, uint DesiredAccess, TElSftpFileAttributes Attributes, ref object Data, ref int ErrorCode, ref string Comment)
		{
			if (FOnOpenFile != null)
			{
				FOnOpenFile(this, Path, Modes, Access, DesiredAccess, Attributes, ref Data, ref ErrorCode, ref Comment);
			}
		}

		/// <summary>
		/// Buffer is passed by reference, and sftpParseFxpRead passes FOutBuffer, so a replacement
		/// array supplied by the handler becomes the new FOutBuffer.
		/// </summary>
		protected virtual void DoReadFile(object Data, long Offset, ref byte[] Buffer, int BufferOffset, int Count, ref int Read, ref int ErrorCode, ref string Comment)
		{
			if (FOnReadFile != null)
			{
				FOnReadFile(this, Data, Offset, ref Buffer, BufferOffset, Count, ref Read, ref ErrorCode, ref Comment);
			}
		}

		protected virtual void DoReadSymLink(string Path, TElSftpFileInfo Info, ref int ErrorCode, ref string Comment)
		{
			if (FOnReadSymLink != null)
			{
				FOnReadSymLink(this, Path, Info, ref ErrorCode, ref Comment);
			}
		}

		/// <summary>
		/// With no OnReceive handler, Written stays as given, so GetDataPacket sees a count of zero
		/// and reports a packet-size error.
		/// </summary>
		protected virtual void DoReceive(ref byte[] Buffer, int MaxSize, ref int Written)
		{
			if (FOnReceive != null)
			{
				FOnReceive(this, ref Buffer, MaxSize, ref Written);
			}
		}

		protected virtual void DoRemove(string Path, ref int ErrorCode, ref string Comment)
		{
			if (FOnRemove != null)
			{
				FOnRemove(this, Path, ref ErrorCode, ref Comment);
			}
		}

		protected virtual void DoRenameFile(string OldPath, string NewPath, int Flags, ref int ErrorCode, ref string Comment)
		{
			if (FOnRenameFile != null)
			{
				FOnRenameFile(this, OldPath, NewPath, Flags, ref ErrorCode, ref Comment);
			}
		}

		protected virtual void DoRequestAbsolutePath(string Path, ref string AbsolutePath, TSBSftpRealpathControl Control, TElStringList ComposePath, ref int ErrorCode, ref string Comment)
		{
			if (FOnRequestAbsolutePath != null)
			{
				FOnRequestAbsolutePath(this, Path, ref AbsolutePath, Control, ComposePath, ref ErrorCode, ref Comment);
			}
		}

		protected virtual void DoRequestAttributes(string Path, bool FollowSymLinks, TElSftpFileAttributes Attributes, ref int ErrorCode, ref string Comment)
		{
			if (FOnRequestAttributes != null)
			{
				FOnRequestAttributes(this, Path, FollowSymLinks, Attributes, ref ErrorCode, ref Comment);
			}
		}

		protected virtual void DoRequestAttributes2(object Data, TElSftpFileAttributes Attributes, ref int ErrorCode, ref string Comment)
		{
			if (FOnRequestAttributes2 != null)
			{
				FOnRequestAttributes2(this, Data, Attributes, ref ErrorCode, ref Comment);
			}
		}

		/// <summary>
		/// With no OnSend handler, replies are dropped without notice.
		/// </summary>
		protected virtual void DoSend(byte[] Buffer, int Offset, int Size)
		{
			if (FOnSend != null)
			{
				FOnSend(this, Buffer, Offset, Size);
			}
		}

		protected virtual void DoSetAttributes(string Path, TElSftpFileAttributes Attributes, ref int ErrorCode, ref string Comment)
		{
			if (FOnSetAttributes != null)
			{
				FOnSetAttributes(this, Path, Attributes, ref ErrorCode, ref Comment);
			}
		}

		protected virtual void DoSetAttributes2(object Data, TElSftpFileAttributes Attributes, ref int ErrorCode, ref string Comment)
		{
			if (FOnSetAttributes2 != null)
			{
				FOnSetAttributes2(this, Data, Attributes, ref ErrorCode, ref Comment);
			}
		}

		protected virtual void DoTextSeek(object Data, long LineNumber, ref int ErrorCode, ref string Comment)
		{
			if (FOnTextSeek != null)
			{
				FOnTextSeek(this, Data, LineNumber, ref ErrorCode, ref Comment);
			}
		}

		protected void DoVersionChange(short Version)
		{
			if (FOnVersionChange != null)
			{
				FOnVersionChange(this, Version);
			}
		}

		protected virtual void DoWriteFile(object Data, long Offset, byte[] Buffer, int BufferOffset, int Count, ref int ErrorCode, ref string Comment)
		{
			if (FOnWriteFile != null)
			{
				FOnWriteFile(this, Data, Offset, Buffer, BufferOffset, Count, ref ErrorCode, ref Comment);
			}
		}

		/// <summary>
		/// Buffer and BufferOffset point at the extension data inside FInBuffer, and Size is its
		/// length in bytes.
		/// </summary>
		protected void DoExtendedRequest(string Request, byte[] Buffer, int BufferOffset, int Size, Stream Response, ref int ErrorCode, ref string Comment)
		{
			if (FOnExtendedRequest != null)
			{
				FOnExtendedRequest(this, Request, Buffer, BufferOffset, Size, Response, ref ErrorCode, ref Comment);
			}
		}

		/// <summary>
		/// Resizes FHandles to exactly Count slots. New slots get fresh handle objects, and slots
		/// past Count are freed before the list is cut, so shrinking to 0, as Destroy does,
		/// releases all of them without any close event.
		/// </summary>
		protected void AllocateHandles(int Count)
		{
			while (FHandles.Count < Count)
			{
				FHandles.Add(new TSBSftpHandle());
			}
			if (FHandles.Count > Count)
			{
				int num = FHandles.Count - 1;
				// Frees each surplus handle object before the list is trimmed.
				for (int i = Count; i <= num; i++)
				{
					object tSBSftpHandle = FHandles[i] as TSBSftpHandle;
					SBUtils.__Global.FreeAndNil(ref tSBSftpHandle);
				}
				SBUtils.__Global.SetArrayListSize(FHandles, Count);
			}
		}

		/// <summary>
		/// Returns the first slot not marked allocated. When all are taken and fewer than 128
		/// exist, it grows the list by 16 (capped at 128) and returns the first new index. Example:
		/// 16 slots all in use grow to 32 and 16 is returned; with 128 in use the result is -1. The
		/// slot is not marked allocated here, so the caller must do that.
		/// </summary>
		protected int GetNextFreeHandle()
		{
			int result = -1;
			int num = FHandles.Count - 1;
			for (int i = 0; i <= num; i++)
			{
				if (!(FHandles[i] as TSBSftpHandle).Allocated)
				{
					return i;
				}
			}
			// result is still -1 here whenever the loop found nothing.
			if (result == -1 && FHandles.Count < 128)
			{
				result = FHandles.Count;
				AllocateHandles((int)SBUtils.__Global.Min((long)(FHandles.Count + 16), 128L));
			}
			return result;
		}

		/// <summary>
		/// Encodes a slot index as the 4-byte big-endian handle string sent to clients; index 5
		/// becomes 00 00 00 05.
		/// </summary>
		protected byte[] HandleToString(int Handle)
		{
			byte[] result = default(byte[]);
			SBUtils.__Global.SetLength(ref result, 4);
			result[0] = (byte)((uint)Handle >> 24);
			result[1] = (byte)((uint)(Handle >> 16) & 0xFFu);
			result[2] = (byte)((uint)(Handle >> 8) & 0xFFu);
			result[3] = (byte)((uint)Handle & 0xFFu);
			return result;
		}

		/// <summary>
		/// The handle number of a handle string made by HandleToString; -1 for any other string.
		/// </summary>
		protected int StringToHandle(byte[] Handle)
		{
			if (Handle == null || Handle.Length != 4)
				return -1;
			// Byte 0 shifts into the sign bit, so a first byte of 0x80 or more yields a negative
			// number, which IsValidHandle rejects.
			return (Handle[0] << 24) | (Handle[1] << 16) | (Handle[2] << 8) | Handle[3];
		}

		/// <summary>
		/// Reads one request through OnReceive and answers it through OnSend.
		/// </summary>
		public void DataAvailable()
		{
			// Nothing is read while the server is inactive, so the host must call Open before
			// feeding data; a framing failure skips dispatch.
			int Size = 0;
			if (FActive && GetDataPacket(ref FInBuffer, ref Size))
				DispatchDataPacket(Size);
		}

		/// <summary>
		/// A handle counts only when the index is in range and the slot is allocated; closed slots
		/// are rejected even though their object still exists.
		/// </summary>
		protected bool IsValidHandle(int Handle)
		{
			if (Handle >= 0 && Handle < FHandles.Count)
			{
				return (FHandles[Handle] as TSBSftpHandle).FAllocated;
			}
			return false;
		}

		/// <summary>
		/// Returns null for an out-of-range index rather than throwing; the indexer passes this
		/// through.
		/// </summary>
		protected TSBSftpHandle GetHandle(int Index)
		{
			TSBSftpHandle result;
			if (Index < 0 || Index >= FHandles.Count)
			{
				result = null;
			}
			else
			{
				result = FHandles[Index] as TSBSftpHandle;
			}
			return result;
		}

		/// <summary>
		/// Resets the fields a find or stat handler fills, so a reused info object does not carry
		/// the previous entry's name, attribute mask or type.
		/// </summary>
		protected void ClearFileInfo(TElSftpFileInfo Info)
		{
			Info.Name = "";
			Info.LongName = "";
			Info.Attributes.IncludedAttributes = 0;
			Info.Attributes.FileType = TSBSftpFileType.sbftUnknown;
		}

		/// <summary>
		/// Returns a slot to its unused state and drops its reference to the host's Data object
		/// without raising any close event.
		/// </summary>
		protected void ClearHandleInfo(TSBSftpHandle Handle)
		{
			Handle.FAllocated = false;
			Handle.FName = "";
			ClearFileInfo(Handle.FInfo);
			Handle.FInfoUsed = false;
			Handle.FEof = false;
			Handle.FData = null;
			Handle.FDirectory = false;
		}

		/// <summary>
		/// Builds an attribute block that announces no fields: 4 zero bytes up to version 3 and 5
		/// from version 4, matching the longer block of later versions. sftpSendFxpName0 uses it
		/// when only a name is known.
		/// </summary>
		protected virtual byte[] FakeAttrs()
		{
			int num;
			if (FServerVersion > 3)
			{
				num = 5;
			}
			else
			{
				num = 4;
			}
			byte[] array = new byte[num];
			int num2 = num - 1;
			for (int i = 0; i <= num2; i++)
			{
				array[0 + i] = 0;
			}
			return array;
		}

		/// <summary>
		/// Serialises attributes in the layout of the negotiated version.
		/// </summary>
		protected virtual byte[] MakeAttrs(TElSftpFileInfo f)
		{
			return f.Attributes.SaveToBuffer(FServerVersion);
		}

		/// <summary>
		/// Copies the request's tail into a scratch array and parses it as an attribute block for
		/// the negotiated version; the copy is released even if parsing throws.
		/// </summary>
		protected virtual void LoadAttrs(byte[] Buffer, int Offset, int Size, TElSftpFileAttributes Attrs)
		{
			byte[] array = null;
			SBUtils.__Global.SetLength(ref array, Size);
			SBUtils.__Global.SBMove(Buffer, Offset, array, 0, Size - Offset);
			try
			{
				Attrs.LoadFromBuffer(array, Size - Offset, FServerVersion);
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref array);
			}
		}

		/// <summary>
		/// Reads one frame through OnReceive: first the 4-byte length, then exactly that many bytes
		/// into FInBuffer. It returns false and raises error 101 when the length read is short, the
		/// length lies outside 1 to 132072, or the body comes back short. Example: a length of 9
		/// requires the second call to report 9 bytes, after which Size is 9.
		/// </summary>
		protected virtual bool GetDataPacket(ref byte[] Buffer, ref int Size)
		{
			int num = 0;
			byte[] array = null;
			bool result = true;
			SBUtils.__Global.SetLength(ref array, 4);
			try
			{
				DoReceive(ref array, 4, ref num);
				// The length is decoded before the count is checked; the next check discards it
				// when fewer than 4 bytes arrived.
				int num2 = (int)SBSSHUtils.__Global.ReadLength(array, 0, 4);
				if (num != 4)
				{
					DoError(101, "Invalid packet size");
					result = false;
					return result;
				}
				// The upper bound equals the length of FInBuffer, so the body always fits.
				if (num2 < 1 || num2 > 132072)
				{
					DoError(101, "Invalid packet size");
					result = false;
					return result;
				}
				DoReceive(ref FInBuffer, num2, ref num);
				if (num != num2)
				{
					DoError(101, "Invalid packet size");
					result = false;
					return result;
				}
				Size = num2;
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref array);
			}
			return result;
		}

		/// <summary>
		/// Routes a packet by its type byte. INIT (type 1) is handled first because it carries a
		/// version in place of a request id; every other type has its id read from bytes 1 to 4,
		/// and that id tags the reply. Unknown types get status 8, and an exception from any parser
		/// is answered with status 5 using the id read so far, or 0 if reading it failed.
		/// </summary>
		protected virtual void DispatchDataPacket(int Size)
		{
			uint num = 0u;
			try
			{
				if (FInBuffer[0] == 1)
				{
					sftpParseFxpInit(Size - 1);
					return;
				}
				num = SBSSHUtils.__Global.ReadLength(FInBuffer, 1, Size);
				switch (FInBuffer[0])
				{
				case 14:
					sftpParseFxpMkDir(num, Size);
					break;
				case 15:
					sftpParseFxpRmDir(num, Size);
					break;
				case 16:
					sftpParseFxpRealPath(num, Size);
					break;
				case 11:
					sftpParseFxpOpenDir(num, Size);
					break;
				case 12:
					sftpParseFxpReadDir(num, Size);
					break;
				case 4:
					sftpParseFxpClose(num, Size);
					break;
				case 17:
					// Type 17 follows symbolic links and type 7 does not; both share one parser.
					sftpParseFxpStat(num, Size, true);
					break;
				case 7:
					sftpParseFxpStat(num, Size, false);
					break;
				case 8:
					sftpParseFxpFStat(num, Size);
					break;
				case 9:
					sftpParseFxpSetStat(num, Size);
					break;
				case 10:
					sftpParseFxpFSetStat(num, Size);
					break;
				case 18:
					sftpParseFxpRename(num, Size);
					break;
				case 13:
					sftpParseFxpRemove(num, Size);
					break;
				case 3:
					sftpParseFxpOpen(num, Size);
					break;
				case 5:
					sftpParseFxpRead(num, Size);
					break;
				case 6:
					sftpParseFxpWrite(num, Size);
					break;
				case 19:
					sftpParseFxpReadLink(num, Size);
					break;
				case 20:
					sftpParseFxpSymLink(num, Size);
					break;
				case 21:
					sftpParseFxpLink(num, Size);
					break;
				case 22:
					sftpParseFxpBlock(num, Size);
					break;
				case 23:
					sftpParseFxpUnblock(num, Size);
					break;
				case 200:
					sftpParseFxpExtended(num, Size);
					break;
				default:
					sftpSendFxpStatus(num, 8u, "Unsupported packet type", "");
					break;
				}
			}
			catch (Exception e) when (!SBUtils.__Global.DefaultExceptionHandler(e))
			{
				// The filter calls DefaultExceptionHandler first; only exceptions for which it
				// returns false are answered here, and the rest propagate to the caller.
				sftpSendFxpStatus(num, 5u, "Invalid packet", "");
			}
		}

		/// <summary>
		/// Frames the reply built at FOutBuffer offset 4: writes the 4-byte length of Size into
		/// bytes 0 to 3 and sends Size + 4 bytes. Example: a 13-byte status payload goes out as 17
		/// bytes.
		/// </summary>
		protected virtual void SendReply(int Size)
		{
			byte[] array = SBUtils.__Global.GetBytes32((uint)Size);
			try
			{
				SBUtils.__Global.SBMove(array, 0, FOutBuffer, 0, ((array != null) ? ((Array)array).Length : 0));
				DoSend(FOutBuffer, 0, Size + ((array != null) ? ((Array)array).Length : 0));
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref array);
			}
		}

		protected virtual void DoError(int ErrorCode, string Comment)
		{
			if (FOnError != null)
			{
				FOnError(this, ErrorCode, Comment);
			}
		}

		/// <summary>
		/// Reads the client's version from bytes 1 to 4 and answers straight away with the version
		/// reply.
		/// </summary>
		protected virtual void sftpParseFxpInit(int Size)
		{
			if (Size != 4)
			{
				DoError(101, "Invalid packet size");
			}
			FClientVersion = (int)SBSSHUtils.__Global.ReadLength(FInBuffer, 1, Size + 1);
			sftpSendFxpVersion();
		}

		/// <summary>
		/// Resolves a path through OnRequestAbsolutePath. From version 6 the packet may add a
		/// control byte and compose-path strings; without them the control defaults to 1, and
		/// before version 6 it is 0. For the two controls that ask about the result, attributes are
		/// fetched through OnRequestAttributes: on success a full name entry is sent, and when stat
		/// fails one control still gets the bare name while the other gets the stat error.
		/// </summary>
		protected virtual void sftpParseFxpRealPath(uint id, int Size)
		{
			byte[] buffer = null;
			string text = null;
			string text2 = null;
			string text3 = null;
			int error = 0;
			string comment = null;
			int num;
			try
			{
				buffer = SBSSHUtils.__Global.ReadBuffer(FInBuffer, 5, Size);
				text = DecodeString(buffer);
				// num is the offset just past the path: 5 for type and id, 4 for the length
				// prefix, plus the string. A 10-byte path puts num at 19.
				num = ((buffer != null) ? ((Array)buffer).Length : 0) + 9;
				byte b;
				TElStringList composePath;
				if (FServerVersion > 5)
				{
					b = 1;
					composePath = new TElStringList();
					// Any bytes after the path mean the control byte is present; every string
					// after it is a compose-path element.
					if (num < Size)
					{
						b = FInBuffer[num];
						num++;
						while (num < Size)
						{
							buffer = SBSSHUtils.__Global.ReadBuffer(FInBuffer, num, Size);
							text2 = DecodeString(buffer);
							int num2 = (buffer != null) ? ((Array)buffer).Length : 0;
							composePath.Add(text2);
							// Advances past the element and its 4-byte length prefix.
							num += num2 + 4;
						}
					}
				}
				else
				{
					b = 0;
					composePath = null;
				}
				try
				{
					TSBSftpRealpathControl tSBSftpRealpathControl = SBSftpCommon.__Global.ByteToRealPathControl(b);
					DoRequestAbsolutePath(text, ref text3, tSBSftpRealpathControl, composePath, ref FErrorCode, ref FComment);
					// Only these two controls need the path's attributes; the others reply with
					// just the name.
					if (FErrorCode == 0 && (tSBSftpRealpathControl == TSBSftpRealpathControl.sbsrcObtainResultPath || tSBSftpRealpathControl == TSBSftpRealpathControl.sbsrcCheckPathIsDirectory))
					{
						TElSftpFileInfo tElSftpFileInfo = new TElSftpFileInfo();
						try
						{
							// Uses local error and comment slots so a stat failure does not
							// overwrite FErrorCode until the branch below decides to report it.
							DoRequestAttributes(text3, true, tElSftpFileInfo.Attributes, ref error, ref comment);
							if (error == 0)
							{
								FErrorCode = error;
								FComment = comment;
								tElSftpFileInfo.Name = text3;
								sftpSendFxpName(id, tElSftpFileInfo);
							}
							else if (tSBSftpRealpathControl == TSBSftpRealpathControl.sbsrcObtainResultPath)
							{
								// A failed stat is not an error for this control, since the client
								// only asks for the resolved name.
								sftpSendFxpName0(id, text3);
							}
							else
							{
								FErrorCode = error;
								FComment = comment;
								sftpSendFxpStatus(id, (uint)FErrorCode, FComment, "");
							}
							return;
						}
						finally
						{
							object obj = tElSftpFileInfo;
							SBUtils.__Global.FreeAndNil(ref obj);
							tElSftpFileInfo = (TElSftpFileInfo)obj;
						}
					}
					if (FErrorCode != 0)
					{
						sftpSendFxpStatus(id, (uint)FErrorCode, FComment, "");
					}
					else
					{
						sftpSendFxpName0(id, text3);
					}
				}
				finally
				{
					if (composePath != null)
					{
						object obj = composePath;
						SBUtils.__Global.FreeAndNil(ref obj);
						composePath = (TElStringList)obj;
					}
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref buffer);
				SBUtils.__Global.ReleaseString(ref text);
				SBUtils.__Global.ReleaseString(ref text2);
				SBUtils.__Global.ReleaseString(ref text3);
				SBUtils.__Global.ReleaseString(ref comment);
			}
		}

		/// <summary>
		/// Stats a path through OnRequestAttributes into a fresh file info and replies with an
		/// attributes packet, or with a status carrying the handler's error; the info is freed
		/// either way.
		/// </summary>
		protected virtual void sftpParseFxpStat(uint id, int Size, bool followsym)
		{
			byte[] buffer = null;
			string text = null;
			try
			{
				buffer = SBSSHUtils.__Global.ReadBuffer(FInBuffer, 5, Size);
				text = DecodeString(buffer);
				TElSftpFileInfo tElSftpFileInfo = new TElSftpFileInfo();
				try
				{
					DoRequestAttributes(text, followsym, tElSftpFileInfo.Attributes, ref FErrorCode, ref FComment);
					if (FErrorCode == 0)
					{
						sftpSendFxpAttrs(id, tElSftpFileInfo);
					}
					else
					{
						sftpSendFxpStatus(id, (uint)FErrorCode, FComment, "");
					}
				}
				finally
				{
					object obj = tElSftpFileInfo;
					SBUtils.__Global.FreeAndNil(ref obj);
					tElSftpFileInfo = (TElSftpFileInfo)obj;
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref buffer);
				SBUtils.__Global.ReleaseString(ref text);
			}
		}

		/// <summary>
		/// Stats an open handle through OnRequestAttributes2, passing the Data object stored at
		/// open time. It fills the shared FFileInfos[0], cleared first so leftover attributes from
		/// an earlier listing are not sent.
		/// </summary>
		protected virtual void sftpParseFxpFStat(uint id, int Size)
		{
			byte[] buffer = null;
			try
			{
				buffer = SBSSHUtils.__Global.ReadBuffer(FInBuffer, 5, Size);
				int num = StringToHandle(buffer);
				if (IsValidHandle(num))
				{
					ClearFileInfo(FFileInfos[0] as TElSftpFileInfo);
					TSBSftpHandle tSBSftpHandle = this[num];
					DoRequestAttributes2(tSBSftpHandle.Data, (FFileInfos[0] as TElSftpFileInfo).Attributes, ref FErrorCode, ref FComment);
					if (FErrorCode == 0)
					{
						sftpSendFxpAttrs(id, FFileInfos[0] as TElSftpFileInfo);
					}
					else
					{
						sftpSendFxpStatus(id, (uint)FErrorCode, FComment, "");
					}
				}
				else
				{
					sftpSendFxpStatus(id, 9u, FComment, "");
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref buffer);
			}
		}

		/// <summary>
		/// Opens a directory listing: takes a free slot and calls OnFindFirst, which fills the
		/// slot's Info with the first entry and returns the host's listing object in Data. The
		/// first entry is stashed, not sent, and sftpParseFxpReadDir emits it with the next batch.
		/// </summary>
		protected virtual void sftpParseFxpOpenDir(uint id, int Size)
		{
			byte[] buffer = null;
			string text = null;
			try
			{
				buffer = SBSSHUtils.__Global.ReadBuffer(FInBuffer, 5, Size);
				text = DecodeString(buffer);
				int nextFreeHandle = GetNextFreeHandle();
				if (nextFreeHandle != -1)
				{
					TSBSftpHandle tSBSftpHandle = this[nextFreeHandle];
					// Clears the slot before the handler runs, so FindFirst starts with an empty
					// Info.
					ClearHandleInfo(tSBSftpHandle);
					object Data = null;
					DoFindFirst(text, ref Data, tSBSftpHandle.FInfo, ref FErrorCode, ref FComment);
					// Error 1 from FindFirst means an empty directory: the listing is still
					// opened, marked at end, and the error is cleared so the client gets a handle.
					if (FErrorCode == 1)
					{
						tSBSftpHandle.Eof = true;
						tSBSftpHandle.InfoUsed = false;
						FErrorCode = 0;
						FComment = "";
					}
					if (FErrorCode == 0)
					{
						tSBSftpHandle.InfoUsed = true;
						// The slot is claimed only after the handler succeeds, so a failed open
						// leaves it free.
						tSBSftpHandle.Allocated = true;
						tSBSftpHandle.Data = Data;
						tSBSftpHandle.Directory = true;
						sftpSendFxpHandle(id, HandleToString(nextFreeHandle));
					}
					else
					{
						sftpSendFxpStatus(id, (uint)FErrorCode, FComment, "");
					}
				}
				else
				{
					// All 128 slots are in use.
					sftpSendFxpStatus(id, 4u, "No more file handles available", "");
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref buffer);
				SBUtils.__Global.ReleaseString(ref text);
			}
		}

		/// <summary>
		/// Returns the next batch of entries for an open listing. It starts with the entry stashed
		/// by the open if not yet sent, then calls OnFindNext for each remaining FFileInfos slot
		/// until the handler reports an error, 64 entries are collected, or the size estimate
		/// passes 123880 bytes. A handler error marks the listing at end but the entries gathered
		/// are still sent; only an empty batch turns the error into a status reply.
		/// </summary>
		protected virtual void sftpParseFxpReadDir(uint id, int Size)
		{
			byte[] buffer = null;
			try
			{
				buffer = SBSSHUtils.__Global.ReadBuffer(FInBuffer, 5, Size);
				int num = StringToHandle(buffer);
				if (IsValidHandle(num))
				{
					TSBSftpHandle tSBSftpHandle = this[num];
					if (!tSBSftpHandle.Eof)
					{
						int num2;
						// The stashed first entry goes into slot 0 and is marked used so it is
						// sent once.
						if (tSBSftpHandle.InfoUsed)
						{
							tSBSftpHandle.Info.CopyTo(FFileInfos[0] as TElSftpFileInfo);
							num2 = 1;
							tSBSftpHandle.InfoUsed = false;
						}
						else
						{
							num2 = 0;
						}
						int num3 = 0;
						while (num2 < FFileInfos.Count)
						{
							DoFindNext(tSBSftpHandle.Data, FFileInfos[num2] as TElSftpFileInfo, ref FErrorCode, ref FComment);
							if (FErrorCode != 0)
							{
								tSBSftpHandle.Eof = true;
								break;
							}
							byte[] attrs = MakeAttrs(FFileInfos[num2] as TElSftpFileInfo);
							// Estimate per entry: attribute bytes plus the character counts of
							// Name and LongName plus a fixed 64. Example: 30 attribute bytes, a
							// 10-character name and a 50-character long name add 154.
							num3 += ((attrs != null) ? ((Array)attrs).Length : 0) + (((FFileInfos[num2] as TElSftpFileInfo).Name != null) ? (FFileInfos[num2] as TElSftpFileInfo).Name.Length : 0) + (((FFileInfos[num2] as TElSftpFileInfo).LongName != null) ? (FFileInfos[num2] as TElSftpFileInfo).LongName.Length : 0) + 64;
							num2++;
							// The check runs after the entry is counted, so the last entry that
							// crosses the mark is still sent.
							if (num3 > 123880)
							{
								break;
							}
						}
						if (num2 > 0)
						{
							sftpSendFxpNames(id, FFileInfos, num2, tSBSftpHandle.Eof);
						}
						else
						{
							sftpSendFxpStatus(id, (uint)FErrorCode, FComment, "");
						}
					}
					else
					{
						// A listing already at end answers with status 1 and the message "No
						// files".
						sftpSendFxpStatus(id, 1u, "No files", "");
					}
				}
				else
				{
					sftpSendFxpStatus(id, 9u, "Invalid handle", "");
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref buffer);
			}
		}

		/// <summary>
		/// Creates a directory through OnCreateDirectory; any attributes in the request are not
		/// parsed and null is passed.
		/// </summary>
		protected virtual void sftpParseFxpMkDir(uint id, int Size)
		{
			byte[] buffer = null;
			string text = null;
			try
			{
				buffer = SBSSHUtils.__Global.ReadBuffer(FInBuffer, 5, Size);
				text = DecodeString(buffer);
				DoCreateDirectory(text, null, ref FErrorCode, ref FComment);
				if (FErrorCode == 0)
				{
					sftpSendFxpStatus(id, 0u, "", "");
				}
				else
				{
					sftpSendFxpStatus(id, (uint)FErrorCode, FComment, "");
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref buffer);
				SBUtils.__Global.ReleaseString(ref text);
			}
		}

		/// <summary>
		/// Directory removal goes to the same OnRemove handler as file removal.
		/// </summary>
		protected virtual void sftpParseFxpRmDir(uint id, int Size)
		{
			byte[] buffer = null;
			string text = null;
			try
			{
				buffer = SBSSHUtils.__Global.ReadBuffer(FInBuffer, 5, Size);
				text = DecodeString(buffer);
				DoRemove(text, ref FErrorCode, ref FComment);
				if (FErrorCode == 0)
				{
					sftpSendFxpStatus(id, 0u, "", "");
				}
				else
				{
					sftpSendFxpStatus(id, (uint)FErrorCode, FComment, "");
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref buffer);
				SBUtils.__Global.ReleaseString(ref text);
			}
		}

		/// <summary>
		/// Closes a handle: file handles raise OnCloseHandle and listings raise OnFindClose. The
		/// slot is freed after the reply whatever the handler returned, so a failed close still
		/// invalidates the handle.
		/// </summary>
		protected virtual void sftpParseFxpClose(uint id, int Size)
		{
			byte[] buffer = null;
			try
			{
				buffer = SBSSHUtils.__Global.ReadBuffer(FInBuffer, 5, Size);
				int num = StringToHandle(buffer);
				if (IsValidHandle(num))
				{
					TSBSftpHandle tSBSftpHandle = this[num];
					if (!tSBSftpHandle.Directory)
					{
						DoCloseHandle(tSBSftpHandle.Data, ref FErrorCode, ref FComment);
					}
					else
					{
						DoFindClose(tSBSftpHandle.Data, ref FErrorCode, ref FComment);
					}
					if (FErrorCode == 0)
					{
						sftpSendFxpStatus(id, 0u, "", "");
					}
					else
					{
						sftpSendFxpStatus(id, (uint)FErrorCode, FComment, "");
					}
					tSBSftpHandle.Allocated = false;
				}
				else
				{
					sftpSendFxpStatus(id, 9u, "Invalid handle", "");
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref buffer);
			}
		}

		/// <summary>
		/// Parses an open request and translates its flags into one layout for OnOpenFile. Before
		/// version 5 the packet holds one flags word after the path; from version 5 it holds an
		/// access mask and then a flags word. Only after the handler succeeds is a free slot
		/// sought; if none is left, status 4 goes back.
		/// </summary>
		protected virtual void sftpParseFxpOpen(uint id, int Size)
		{
			if (1u - SBUtils.__Global.GetTimeLen() != 0u && !__Global.TickCounter())
			{
				sftpSendFxpStatus(id, 4u, "No more files can not be opened due to evaluation version restrictions.", "");
				return;
			}
			byte[] buffer = null;
			try
			{
				buffer = SBSSHUtils.__Global.ReadBuffer(FInBuffer, 5, Size);
				string text = DecodeString(buffer);
				// val counts payload bytes after the id: the path with its 4-byte prefix, then
				// each word read; 5 + val is the next field's offset.
				int val = ((buffer != null) ? ((Array)buffer).Length : 0) + 4;
				int num = (int)SBSSHUtils.__Global.ReadLength(FInBuffer, 5 + val, Size);
				val += 4;
				uint num2;
				int num3;
				int num5;
				if (FServerVersion < 5)
				{
					num2 = 0u;
					num5 = 0;
					num3 = 0;
					// Below version 5, each of the seven low bits maps to the same bit, so Modes
					// equals the flags ANDed with 0x7F. Example: flags 0x1A give Modes 0x1A.
					if ((num & VersionBits[6]) != 0)
					{
						num3 |= 0x40;
					}
					if ((num & VersionBits[2]) != 0)
					{
						num3 |= 4;
					}
					if ((num & VersionBits[3]) != 0)
					{
						num3 |= 8;
					}
					if ((num & VersionBits[4]) != 0)
					{
						num3 |= 0x10;
					}
					if ((num & VersionBits[5]) != 0)
					{
						num3 |= 0x20;
					}
					if ((num & VersionBits[0]) != 0)
					{
						num3 |= 1;
					}
					if ((num & VersionBits[1]) != 0)
					{
						num3 |= 2;
					}
				}
				else
				{
					// From version 5 the first word is the access mask, passed through unchanged
					// as DesiredAccess.
					num2 = (uint)num;
					uint num4 = SBSSHUtils.__Global.ReadLength(FInBuffer, 5 + val, Size);
					val += 4;
					num3 = 0;
					num5 = 0;
					// The low three bits of the flags word select one of five cases, each mapped
					// to fixed Modes bits; values 5 to 7 are refused with status 8. Example: flags
					// 0x21 with access mask 3 give 0x18 from case 1, plus 0x40 from bit 0x20, plus
					// 1 and 2 from the mask, so Modes is 0x5B.
					switch (num4 & 7u)
					{
					case 0u:
						num3 |= 8;
						break;
					case 1u:
						num3 = num3 | 8 | 0x10;
						break;
					case 2u:
						break;
					case 3u:
						num3 |= 0x80;
						break;
					case 4u:
						num3 |= 0x10;
						break;
					default:
						sftpSendFxpStatus(id, 8u, "Unsupported value", "");
						return;
					}
					// The three low access-mask bits carry over to the same Modes bits.
					if ((num2 & 1u) != 0)
					{
						num3 |= 1;
					}
					if ((num2 & 2u) != 0)
					{
						num3 |= 2;
					}
					if ((num2 & 4u) != 0)
					{
						num3 |= 4;
					}
					// Flag 0x8 sets the same Modes bit as access bit 4, so either source can set
					// it.
					if ((num4 & 8) != 0)
					{
						num3 |= 4;
					}
					if ((num4 & 0x10) != 0)
					{
						num3 |= 0x100;
					}
					if ((num4 & 0x20) != 0)
					{
						num3 |= 0x40;
					}
					if ((num4 & 0x400) != 0)
					{
						num3 |= 0x200;
					}
					if ((num4 & 0x800) != 0)
					{
						num3 |= 0x400;
					}
					// Flags 0x40 through 0x200 map in order to Access bits 1, 2, 4 and 8.
					if ((num4 & 0x40) != 0)
					{
						num5 |= 1;
					}
					if ((num4 & 0x80) != 0)
					{
						num5 |= 2;
					}
					if ((num4 & 0x100) != 0)
					{
						num5 |= 4;
					}
					if ((num4 & 0x200) != 0)
					{
						num5 |= 8;
					}
				}
				object Data = null;
				TElSftpFileAttributes tElSftpFileAttributes = new TElSftpFileAttributes();
				try
				{
					// Attributes start right after the flag words; they are freed once the handler
					// returns, so the handler must not keep the object.
					LoadAttrs(FInBuffer, 5 + val, Size, tElSftpFileAttributes);
					DoOpenFile(text, num3, num5, num2, tElSftpFileAttributes, ref Data, ref FErrorCode, ref FComment);
				}
				finally
				{
					object obj = tElSftpFileAttributes;
					SBUtils.__Global.FreeAndNil(ref obj);
					tElSftpFileAttributes = (TElSftpFileAttributes)obj;
				}
				if (FErrorCode == 0)
				{
					int nextFreeHandle = GetNextFreeHandle();
					if (nextFreeHandle != -1)
					{
						TSBSftpHandle tSBSftpHandle = this[nextFreeHandle];
						ClearHandleInfo(tSBSftpHandle);
						tSBSftpHandle.Allocated = true;
						tSBSftpHandle.Name = text;
						tSBSftpHandle.Data = Data;
						sftpSendFxpHandle(id, HandleToString(nextFreeHandle));
					}
					else
					{
						sftpSendFxpStatus(id, 4u, "No more file handles available", "");
					}
				}
				else
				{
					sftpSendFxpStatus(id, (uint)FErrorCode, FComment, "");
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref buffer);
			}
		}

		/// <summary>
		/// Reads from an open handle through OnReadFile straight into FOutBuffer, with the
		/// requested count capped at 32768. The handler writes at offset 13, past the 4-byte frame
		/// length and the 9-byte data header; the header is then rebuilt with the actual count and
		/// placed at offset 4. Example: reading 100 bytes gives SendReply(109), a 113-byte frame.
		/// </summary>
		protected virtual void sftpParseFxpRead(uint id, int Size)
		{
			byte[] buffer = null;
			byte[] value = null;
			int num = 0;
			try
			{
				buffer = SBSSHUtils.__Global.ReadBuffer(FInBuffer, 5, Size);
				int num2 = 4 + ((buffer != null) ? ((Array)buffer).Length : 0);
				// The 8-byte file offset and then the 4-byte count follow the handle string.
				long num3 = (long)SBSSHUtils.__Global.ReadUINT64(FInBuffer, 5 + num2, Size);
				int num4 = (int)SBSSHUtils.__Global.ReadLength(FInBuffer, 5 + num2 + 8, Size);
				if (num4 > 32768)
				{
					num4 = 32768;
				}
				int num5 = StringToHandle(buffer);
				if (IsValidHandle(num5))
				{
					byte[] bytes = SBUtils.__Global.GetBytes32(id);
					byte[] bytes2 = SBUtils.__Global.GetBytes32((uint)num4);
					value = SBUtils.__Global.SBConcatArrays((byte)103, bytes, bytes2);
					SBUtils.__Global.ReleaseArray(ref bytes);
					SBUtils.__Global.ReleaseArray(ref bytes2);
					// value here is a provisional 9-byte header, built only to know its length for
					// the data offset.
					DoReadFile(this[num5].Data, num3, ref FOutBuffer, ((value != null) ? ((Array)value).Length : 0) + 4, num4, ref num, ref FErrorCode, ref FComment);
					if (FErrorCode == 0)
					{
						bytes = SBUtils.__Global.GetBytes32(id);
						bytes2 = SBUtils.__Global.GetBytes32((uint)num);
						value = SBUtils.__Global.SBConcatArrays((byte)103, bytes, bytes2);
						SBUtils.__Global.ReleaseArray(ref bytes);
						SBUtils.__Global.ReleaseArray(ref bytes2);
						int num6 = (value != null) ? ((Array)value).Length : 0;
						SBUtils.__Global.SBMove(value, 0, FOutBuffer, 4, num6);
						SendReply(num6 + num);
					}
					else
					{
						sftpSendFxpStatus(id, (uint)FErrorCode, FComment, "");
					}
				}
				else
				{
					sftpSendFxpStatus(id, 9u, "Invalid handle", "");
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref buffer);
				SBUtils.__Global.ReleaseArray(ref value);
			}
		}

		/// <summary>
		/// Writes request data to an open handle through OnWriteFile, passing FInBuffer itself so
		/// no copy is made. The stated count is first checked against the bytes left in the packet,
		/// and a negative or oversized count gets status 5.
		/// </summary>
		protected virtual void sftpParseFxpWrite(uint id, int Size)
		{
			byte[] buffer = null;
			try
			{
				buffer = SBSSHUtils.__Global.ReadBuffer(FInBuffer, 5, Size);
				int num = 4 + ((buffer != null) ? ((Array)buffer).Length : 0);
				long num2 = (long)SBSSHUtils.__Global.ReadUINT64(FInBuffer, 5 + num, Size);
				int num3 = (int)SBSSHUtils.__Global.ReadLength(FInBuffer, 5 + num + 8, Size);
				int num4 = StringToHandle(buffer);
				if (IsValidHandle(num4))
				{
					// num now covers the handle with its prefix, the 8-byte offset and the 4-byte
					// count, so the data starts at 5 + num.
					num += 12;
					// Example: a packet of Size 100 with a 4-byte handle has its data at 25, so
					// the count may be at most 75.
					if (num3 < 0 || (long)num3 > (long)Size - (long)(5 + num))
					{
						sftpSendFxpStatus(id, 5u, "Invalid packet", "");
						return;
					}
					DoWriteFile(this[num4].Data, num2, FInBuffer, 5 + num, num3, ref FErrorCode, ref FComment);
					if (FErrorCode == 0)
					{
						sftpSendFxpStatus(id, 0u, "", "");
					}
					else
					{
						sftpSendFxpStatus(id, (uint)FErrorCode, FComment, "");
					}
				}
				else
				{
					sftpSendFxpStatus(id, 9u, "Invalid handle", "");
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref buffer);
			}
		}

		/// <summary>
		/// Reads the old and new paths; a flags word follows only from version 6, and otherwise 0
		/// is converted to rename flags.
		/// </summary>
		protected virtual void sftpParseFxpRename(uint id, int Size)
		{
			byte[] buffer = null;
			string text = null;
			string text2 = null;
			try
			{
				buffer = SBSSHUtils.__Global.ReadBuffer(FInBuffer, 5, Size);
				int num = 4 + ((buffer != null) ? ((Array)buffer).Length : 0);
				text = DecodeString(buffer);
				buffer = SBSSHUtils.__Global.ReadBuffer(FInBuffer, 5 + num, Size);
				// num now covers both strings with their prefixes, so 5 + num points past the new
				// path.
				num += 4 + ((buffer != null) ? ((Array)buffer).Length : 0);
				text2 = DecodeString(buffer);
				uint num2;
				if (FServerVersion > 5)
				{
					num2 = SBSSHUtils.__Global.ReadLength(FInBuffer, 5 + num, Size);
				}
				else
				{
					num2 = 0u;
				}
				DoRenameFile(text, text2, SBSftpCommon.__Global.UInt32ToRenameFlags(num2), ref FErrorCode, ref FComment);
				if (FErrorCode == 0)
				{
					sftpSendFxpStatus(id, 0u, "", "");
				}
				else
				{
					sftpSendFxpStatus(id, (uint)FErrorCode, FComment, "");
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref buffer);
				SBUtils.__Global.ReleaseString(ref text);
				SBUtils.__Global.ReleaseString(ref text2);
			}
		}

		protected virtual void sftpParseFxpRemove(uint id, int Size)
		{
			byte[] buffer = null;
			string text = null;
			try
			{
				buffer = SBSSHUtils.__Global.ReadBuffer(FInBuffer, 5, Size);
				text = DecodeString(buffer);
				DoRemove(text, ref FErrorCode, ref FComment);
				if (FErrorCode == 0)
				{
					sftpSendFxpStatus(id, 0u, "", "");
				}
				else
				{
					sftpSendFxpStatus(id, (uint)FErrorCode, FComment, "");
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref buffer);
				SBUtils.__Global.ReleaseString(ref text);
			}
		}

		/// <summary>
		/// Applies attributes to a path; the attribute block starts right after the path string and
		/// is freed once the handler returns.
		/// </summary>
		protected virtual void sftpParseFxpSetStat(uint id, int Size)
		{
			byte[] buffer = null;
			try
			{
				buffer = SBSSHUtils.__Global.ReadBuffer(FInBuffer, 5, Size);
				string text = DecodeString(buffer);
				int num = 4 + ((buffer != null) ? ((Array)buffer).Length : 0);
				TElSftpFileAttributes tElSftpFileAttributes = new TElSftpFileAttributes();
				try
				{
					LoadAttrs(FInBuffer, 5 + num, Size, tElSftpFileAttributes);
					DoSetAttributes(text, tElSftpFileAttributes, ref FErrorCode, ref FComment);
				}
				finally
				{
					object obj = tElSftpFileAttributes;
					SBUtils.__Global.FreeAndNil(ref obj);
					tElSftpFileAttributes = (TElSftpFileAttributes)obj;
				}
				if (FErrorCode == 0)
				{
					sftpSendFxpStatus(id, 0u, "", "");
				}
				else
				{
					sftpSendFxpStatus(id, (uint)FErrorCode, FComment, "");
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref buffer);
			}
		}

		/// <summary>
		/// Applies attributes to an open handle's Data. The block is parsed before the handle is
		/// checked, so a malformed block is answered with status 5 through the dispatcher's catch,
		/// whatever the handle.
		/// </summary>
		protected virtual void sftpParseFxpFSetStat(uint id, int Size)
		{
			byte[] buffer = null;
			try
			{
				buffer = SBSSHUtils.__Global.ReadBuffer(FInBuffer, 5, Size);
				int num = 4 + ((buffer != null) ? ((Array)buffer).Length : 0);
				TElSftpFileAttributes tElSftpFileAttributes = new TElSftpFileAttributes();
				try
				{
					LoadAttrs(FInBuffer, 5 + num, Size, tElSftpFileAttributes);
					int num2 = StringToHandle(buffer);
					if (IsValidHandle(num2))
					{
						DoSetAttributes2(this[num2].Data, tElSftpFileAttributes, ref FErrorCode, ref FComment);
						if (FErrorCode == 0)
						{
							sftpSendFxpStatus(id, 0u, "", "");
						}
						else
						{
							sftpSendFxpStatus(id, (uint)FErrorCode, FComment, "");
						}
					}
					else
					{
						sftpSendFxpStatus(id, 9u, "Invalid handle", "");
					}
				}
				finally
				{
					object obj = tElSftpFileAttributes;
					SBUtils.__Global.FreeAndNil(ref obj);
					tElSftpFileAttributes = (TElSftpFileAttributes)obj;
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref buffer);
			}
		}

		/// <summary>
		/// Resolves a link target through OnReadSymLink and returns it as a single name entry with
		/// its attributes.
		/// </summary>
		protected virtual void sftpParseFxpReadLink(uint id, int Size)
		{
			byte[] buffer = null;
			string text = null;
			try
			{
				buffer = SBSSHUtils.__Global.ReadBuffer(FInBuffer, 5, Size);
				text = DecodeString(buffer);
				TElSftpFileInfo tElSftpFileInfo = new TElSftpFileInfo();
				try
				{
					DoReadSymLink(text, tElSftpFileInfo, ref FErrorCode, ref FComment);
					if (FErrorCode == 0)
					{
						sftpSendFxpName(id, tElSftpFileInfo);
					}
					else
					{
						sftpSendFxpStatus(id, (uint)FErrorCode, FComment, "");
					}
				}
				finally
				{
					object obj = tElSftpFileInfo;
					SBUtils.__Global.FreeAndNil(ref obj);
					tElSftpFileInfo = (TElSftpFileInfo)obj;
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref buffer);
				SBUtils.__Global.ReleaseString(ref text);
			}
		}

		/// <summary>
		/// The first string goes to the handler as LinkPath and the second as TargetPath, in packet
		/// order.
		/// </summary>
		protected virtual void sftpParseFxpSymLink(uint id, int Size)
		{
			string text = null;
			string text2 = null;
			byte[] buffer = null;
			try
			{
				buffer = SBSSHUtils.__Global.ReadBuffer(FInBuffer, 5, Size);
				text = DecodeString(buffer);
				int num = ((buffer != null) ? ((Array)buffer).Length : 0) + 4;
				buffer = SBSSHUtils.__Global.ReadBuffer(FInBuffer, 5 + num, Size);
				text2 = DecodeString(buffer);
				DoCreateSymLink(text, text2, ref FErrorCode, ref FComment);
				if (FErrorCode == 0)
				{
					sftpSendFxpStatus(id, 0u, "Success", "");
				}
				else
				{
					sftpSendFxpStatus(id, (uint)FErrorCode, FComment, "");
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseString(ref text);
				SBUtils.__Global.ReleaseString(ref text2);
				SBUtils.__Global.ReleaseArray(ref buffer);
			}
		}

		/// <summary>
		/// The request ends with a boolean: true routes to OnCreateSymLink and false to
		/// OnCreateHardLink, both given the two paths in packet order.
		/// </summary>
		protected virtual void sftpParseFxpLink(uint id, int Size)
		{
			byte[] buffer = null;
			string text = null;
			string text2 = null;
			try
			{
				buffer = SBSSHUtils.__Global.ReadBuffer(FInBuffer, 5, Size);
				int num = 4 + ((buffer != null) ? ((Array)buffer).Length : 0);
				text = DecodeString(buffer);
				buffer = SBSSHUtils.__Global.ReadBuffer(FInBuffer, 5 + num, Size);
				num += 4 + ((buffer != null) ? ((Array)buffer).Length : 0);
				text2 = DecodeString(buffer);
				bool flag = SBSSHUtils.__Global.ReadBoolean(FInBuffer, 5 + num, Size);
				if (flag)
				{
					DoCreateSymLink(text, text2, ref FErrorCode, ref FComment);
				}
				else
				{
					DoCreateHardLink(text, text2, ref FErrorCode, ref FComment);
				}
				if (FErrorCode == 0)
				{
					sftpSendFxpStatus(id, 0u, "Success", "");
				}
				else
				{
					sftpSendFxpStatus(id, (uint)FErrorCode, FComment, "");
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref buffer);
				SBUtils.__Global.ReleaseString(ref text);
				SBUtils.__Global.ReleaseString(ref text2);
			}
		}

		/// <summary>
		/// A lock request carries an 8-byte offset, an 8-byte length and a 4-byte mask after the
		/// handle; the mask is converted to access-flag form before OnBlock sees it.
		/// </summary>
		protected virtual void sftpParseFxpBlock(uint id, int Size)
		{
			byte[] buffer = null;
			try
			{
				buffer = SBSSHUtils.__Global.ReadBuffer(FInBuffer, 5, Size);
				int num = 4 + ((buffer != null) ? ((Array)buffer).Length : 0);
				long offset = (long)SBSSHUtils.__Global.ReadUINT64(FInBuffer, 5 + num, Size);
				long length = (long)SBSSHUtils.__Global.ReadUINT64(FInBuffer, 5 + num + 8, Size);
				uint mask = SBSSHUtils.__Global.ReadLength(FInBuffer, 5 + num + 16, Size);
				int num2 = StringToHandle(buffer);
				if (IsValidHandle(num2))
				{
					TSBSftpHandle tSBSftpHandle = this[num2];
					DoBlock(tSBSftpHandle.Data, offset, length, SBSftpCommon.__Global.UInt32ToFileOpenAccess(mask), ref FErrorCode, ref FComment);
					if (FErrorCode == 0)
					{
						sftpSendFxpStatus(id, 0u, "", "");
					}
					else
					{
						sftpSendFxpStatus(id, (uint)FErrorCode, FComment, "");
					}
				}
				else
				{
					sftpSendFxpStatus(id, 9u, FComment, "");
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref buffer);
			}
		}

		/// <summary>
		/// Same layout as the lock request, without the mask.
		/// </summary>
		protected virtual void sftpParseFxpUnblock(uint id, int Size)
		{
			byte[] buffer = null;
			try
			{
				buffer = SBSSHUtils.__Global.ReadBuffer(FInBuffer, 5, Size);
				int num = 4 + ((buffer != null) ? ((Array)buffer).Length : 0);
				long offset = (long)SBSSHUtils.__Global.ReadUINT64(FInBuffer, 5 + num, Size);
				long length = (long)SBSSHUtils.__Global.ReadUINT64(FInBuffer, 5 + num + 8, Size);
				int num2 = StringToHandle(buffer);
				if (IsValidHandle(num2))
				{
					TSBSftpHandle tSBSftpHandle = this[num2];
					DoUnblock(tSBSftpHandle.Data, offset, length, ref FErrorCode, ref FComment);
					if (FErrorCode == 0)
					{
						sftpSendFxpStatus(id, 0u, "", "");
					}
					else
					{
						sftpSendFxpStatus(id, (uint)FErrorCode, FComment, "");
					}
				}
				else
				{
					sftpSendFxpStatus(id, 9u, FComment, "");
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref buffer);
			}
		}

		/// <summary>
		/// Handles type 200 by extension name. Names known here go to built-in parsers, each of
		/// which sets Cont true when it has no event handler, sending the request on to the generic
		/// OnExtendedRequest path below; temp-folder requests with no handler fall through the same
		/// way. The generic path presets error 8 "Unsupported extension", so a request nobody
		/// handles is refused, and otherwise the stream the handler filled becomes the extended
		/// reply.
		/// </summary>
		protected virtual void sftpParseFxpExtended(uint id, int Size)
		{
			byte[] buffer = null;
			byte[] array = null;
			MemoryStream memoryStream = null;
			byte[] value = null;
			bool Cont;
			string text = null;
			try
			{
				buffer = SBSSHUtils.__Global.ReadBuffer(FInBuffer, 5, Size);
				// num is the offset of the extension data: 9 for type, id and the name's prefix,
				// plus the name length.
				int num = (int)(9u + SBSSHUtils.__Global.ReadLength(FInBuffer, 5, Size));
				SBUtils.__Global.SetLength(ref array, Size - num + 5);
				SBUtils.__Global.SBMove(FInBuffer, num, array, 0, Size - num + 5);
				if (SBUtils.__Global.CompareContent(buffer, SBSftpCommon.__Global.SSH_EXT_TEXTSEEK))
				{
					// Text seek re-reads the whole packet itself, so it gets the packet size
					// rather than the copied data.
					sftpParseFxpTextSeek(id, Size);
					return;
				}
				if (SBUtils.__Global.CompareContent(buffer, SBSftpCommon.__Global.SSH_EXT_VERSION_SELECT))
				{
					// Each built-in parser clears Cont first; returning here means it has already
					// replied.
					Cont = false;
					sftpParseVersionSelect(id, buffer, array, ref Cont);
					if (!Cont)
					{
						return;
					}
				}
				else if (SBUtils.__Global.CompareContent(buffer, SBSftpCommon.__Global.SSH_EXT_FILENAME_TRANSLATION_CONTROL))
				{
					Cont = false;
					sftpParseFilenameTranslationControl(id, buffer, array, ref Cont);
					if (!Cont)
					{
						return;
					}
				}
				else if (SBUtils.__Global.CompareContent(buffer, SBSftpCommon.__Global.SSH_EXT_VENDOR_ID))
				{
					Cont = false;
					sftpParseVendorID(id, buffer, array, ref Cont);
					if (!Cont)
					{
						return;
					}
				}
				else if (SBUtils.__Global.CompareContent(buffer, SBSftpCommon.__Global.SSH_EXT_CHECK_FILE_NAME) || SBUtils.__Global.CompareContent(buffer, SBSftpCommon.__Global.SSH_EXT_CHECK_FILE_HANDLE))
				{
					Cont = false;
					sftpParseCheckFile(id, buffer, array, ref Cont);
					if (!Cont)
					{
						return;
					}
				}
				else if (SBUtils.__Global.CompareContent(buffer, SBSftpCommon.__Global.SSH_EXT_SPACE_AVAILABLE))
				{
					Cont = false;
					sftpParseSpaceAvailable(id, buffer, array, ref Cont);
					if (!Cont)
					{
						return;
					}
				}
				else if (SBUtils.__Global.CompareContent(buffer, SBSftpCommon.__Global.SSH_EXT_STATVFS))
				{
					Cont = false;
					sftpParseStatVFS(id, buffer, array, ref Cont);
					if (!Cont)
					{
						return;
					}
				}
				else if (SBUtils.__Global.CompareContent(buffer, SBSftpCommon.__Global.SSH_EXT_COPY_FILE))
				{
					Cont = false;
					sftpParseCopyRemoteFile(id, buffer, array, ref Cont);
					if (!Cont)
					{
						return;
					}
				}
				else if (SBUtils.__Global.CompareContent(buffer, SBSftpCommon.__Global.SSH_EXT_COPY_DATA))
				{
					Cont = false;
					sftpParseCopyRemoteData(id, buffer, array, ref Cont);
					if (!Cont)
					{
						return;
					}
				}
				else if (SBUtils.__Global.CompareContent(buffer, SBSftpCommon.__Global.SSH_EXT_HOME_DIRECTORY))
				{
					Cont = false;
					sftpParseHomeDirectory(id, buffer, array, ref Cont);
					if (!Cont)
					{
						return;
					}
				}
				else if (SBUtils.__Global.CompareContent(buffer, SBSftpCommon.__Global.SSH_EXT_GET_TEMP_FOLDER))
				{
					// With no handler this branch ends without a reply, and the request falls
					// through to the generic path.
					if (FOnRequestTempFolder != null)
					{
						FOnRequestTempFolder(this, ref text, ref FErrorCode, ref FComment);
						if (FErrorCode == 0)
						{
							sftpSendFxpName0(id, text);
						}
						else
						{
							sftpSendFxpStatus(id, (uint)FErrorCode, FComment, "");
						}
						return;
					}
				}
				else if (SBUtils.__Global.CompareContent(buffer, SBSftpCommon.__Global.SSH_EXT_MAKE_TEMP_FOLDER) && FOnMakeTempFolder != null)
				{
					FOnMakeTempFolder(this, ref text, ref FErrorCode, ref FComment);
					if (FErrorCode == 0)
					{
						sftpSendFxpName0(id, text);
					}
					else
					{
						sftpSendFxpStatus(id, (uint)FErrorCode, FComment, "");
					}
					return;
				}
				// num2 is the data offset, and Size shrinks by the name and its prefix so that
				// Size - 5 is the data length. Example: a 10-byte name in a 40-byte packet gives
				// offset 19 and length 21.
				int num2 = 9 + ((buffer != null) ? ((Array)buffer).Length : 0);
				Size -= 4 + ((buffer != null) ? ((Array)buffer).Length : 0);
				memoryStream = new MemoryStream();
				try
				{
					FErrorCode = 8;
					FComment = "Unsupported extension";
					DoExtendedRequest(SBUtils.__Global.StringOfBytes(buffer), FInBuffer, num2, Size - 5, memoryStream, ref FErrorCode, ref FComment);
					if (FErrorCode != 0)
					{
						sftpSendFxpStatus(id, (uint)FErrorCode, FComment, "");
						return;
					}
					// The handler's stream is copied whole into value; sftpSendFxpExtendedReply
					// cuts it to what fits in FOutBuffer.
					SBUtils.__Global.SetLength(ref value, (int)memoryStream.Length);
					memoryStream.Position = 0L;
					memoryStream.Read(value, 0, (value != null) ? ((Array)value).Length : 0);
					sftpSendFxpExtendedReply(id, value, 0, (value != null) ? ((Array)value).Length : 0);
				}
				finally
				{
					object obj = memoryStream;
					SBUtils.__Global.FreeAndNil(ref obj);
					memoryStream = (MemoryStream)obj;
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref buffer);
				SBUtils.__Global.ReleaseArray(ref array);
				SBUtils.__Global.ReleaseArray(ref value);
			}
		}

		/// <summary>
		/// Negotiates the version and sends the version reply. The chosen version is the highest
		/// one not above the client's (and at most 6) whose bit is in FVersions. From version 3 the
		/// reply carries newline, supported, versions and vendor-ID extensions, and for version 6 a
		/// filename-charset extension when a charset other than utf8 is set. Failed negotiation
		/// raises error 100 and OnClose without any reply.
		/// </summary>
		protected virtual void sftpSendFxpVersion()
		{
			byte[] array = null;
			try
			{
				int num = FClientVersion;
				if (num > VersionBits.Length - 1)
				{
					num = VersionBits.Length - 1;
				}
				// Example: client version 6 with FVersions 0x1F checks bit 64, then 32, then finds
				// 16, so version 4 is used.
				while (num >= 0 && (FVersions & VersionBits[num]) == 0)
				{
					num--;
				}
				if (num < 0)
				{
					DoError(100, "Unsupported version");
					DoClose();
					return;
				}
				// Stored as a version number, while FVersion keeps its bit.
				FServerVersion = num;
				FVersion = VersionBits[FServerVersion];
				byte[] bytes = SBUtils.__Global.GetBytes32((uint)FServerVersion);
				array = SBUtils.__Global.SBConcatArrays((byte)2, bytes);
				SBUtils.__Global.ReleaseArray(ref bytes);
				if (FServerVersion >= 3)
				{
					TElSftpNewlineExtension tElSftpNewlineExtension = new TElSftpNewlineExtension();
					tElSftpNewlineExtension.Newline = FNewLineConvention;
					bytes = array;
					byte[] array2 = tElSftpNewlineExtension.Write();
					array = SBUtils.__Global.SBConcatArrays(bytes, array2);
					SBUtils.__Global.ReleaseArray(ref bytes);
					SBUtils.__Global.ReleaseArray(ref array2);
					object obj = tElSftpNewlineExtension;
					SBUtils.__Global.FreeAndNil(ref obj);
					tElSftpNewlineExtension = (TElSftpNewlineExtension)obj;
				}
				if (FServerVersion >= 3)
				{
					// The supported extension's own layout follows the protocol: 1 below version
					// 5, 2 from version 5.
					if (FServerVersion < 5)
					{
						FSupported.Version = 1;
					}
					else
					{
						FSupported.Version = 2;
					}
					bytes = array;
					byte[] array3 = FSupported.Write();
					array = SBUtils.__Global.SBConcatArrays(bytes, array3);
					SBUtils.__Global.ReleaseArray(ref bytes);
					SBUtils.__Global.ReleaseArray(ref array3);
				}
				FVersionSelect = false;
				if (FServerVersion >= 3)
				{
					TElSftpVersionsExtension tElSftpVersionsExtension = new TElSftpVersionsExtension();
					tElSftpVersionsExtension.Versions = FVersions;
					bytes = array;
					byte[] array4 = tElSftpVersionsExtension.Write();
					array = SBUtils.__Global.SBConcatArrays(bytes, array4);
					SBUtils.__Global.ReleaseArray(ref bytes);
					SBUtils.__Global.ReleaseArray(ref array4);
					object obj2 = tElSftpVersionsExtension;
					SBUtils.__Global.FreeAndNil(ref obj2);
					tElSftpVersionsExtension = (TElSftpVersionsExtension)obj2;
					// Only a reply that listed the versions lets a later version-select request
					// through.
					FVersionSelect = true;
				}
				FFTranslationControl = false;
				// Versions 3 and below use the legacy codec unless UseUTF8OnSFTP3 is set, and
				// later versions use UTF-8; this overwrites any UseUTF8 value the host set before
				// the INIT.
				if (FServerVersion <= 3 && !FUseUTF8OnSFTP3)
				{
					FNegotiatedCharset = "";
					FUseUTF8 = false;
				}
				else
				{
					FNegotiatedCharset = "utf8";
					FUseUTF8 = true;
				}
				bool num2;
				if (FServerVersion >= 6)
				{
					string fFilenameCharset = FFilenameCharset;
					int num3;
					if (fFilenameCharset != null)
					{
						num3 = fFilenameCharset.Length;
					}
					else
					{
						num3 = 0;
					}
					num2 = num3 > 0;
				}
				else
				{
					num2 = false;
				}
				// Announcing a non-UTF-8 filename charset is what enables filename-translation
				// control.
				if (num2 && FFilenameCharset != "utf8")
				{
					TElSftpFilenameCharsetExtension tElSftpFilenameCharsetExtension = new TElSftpFilenameCharsetExtension();
					try
					{
						tElSftpFilenameCharsetExtension.Charset = FFilenameCharset;
						bytes = array;
						byte[] array5 = tElSftpFilenameCharsetExtension.Write();
						array = SBUtils.__Global.SBConcatArrays(bytes, array5);
						SBUtils.__Global.ReleaseArray(ref bytes);
						SBUtils.__Global.ReleaseArray(ref array5);
					}
					finally
					{
						object obj3 = tElSftpFilenameCharsetExtension;
						SBUtils.__Global.FreeAndNil(ref obj3);
						tElSftpFilenameCharsetExtension = (TElSftpFilenameCharsetExtension)obj3;
					}
					FFTranslationControl = true;
				}
				if (FServerVersion >= 3)
				{
					TElSftpVendorIDExtension tElSftpVendorIDExtension = new TElSftpVendorIDExtension();
					// The vendor ID is encoded with the codec chosen just above.
					tElSftpVendorIDExtension.UseUTF8 = FUseUTF8;
					bool Sending;
					if (FOnSendVendorID != null)
					{
						FOnSendVendorID(this, tElSftpVendorIDExtension, out Sending);
					}
					else
					{
						Sending = true;
					}
					if (Sending)
					{
						bytes = array;
						byte[] array6 = tElSftpVendorIDExtension.Write();
						array = SBUtils.__Global.SBConcatArrays(bytes, array6);
						SBUtils.__Global.ReleaseArray(ref bytes);
						SBUtils.__Global.ReleaseArray(ref array6);
					}
					object obj4 = tElSftpVendorIDExtension;
					SBUtils.__Global.FreeAndNil(ref obj4);
					tElSftpVendorIDExtension = (TElSftpVendorIDExtension)obj4;
				}
				// The reply goes out before OnOpen, so OnOpen handlers see the negotiated state.
				SBUtils.__Global.SBMove(array, 0, FOutBuffer, 4, (array != null) ? ((Array)array).Length : 0);
				SendReply((array != null) ? ((Array)array).Length : 0);
				DoOpen();
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref array);
			}
		}

		/// <summary>
		/// Sends a one-entry name reply holding just a name and an empty attribute block. Before
		/// version 4 each entry has a long-name field, and the name bytes are written twice to fill
		/// it.
		/// </summary>
		protected virtual void sftpSendFxpName0(uint id, string name)
		{
			byte[] array = EncodeString(name);
			byte[] byteArrayFromByte = SBUtils.__Global.GetByteArrayFromByte(104);
			byte[] bytes = SBUtils.__Global.GetBytes32(id);
			byte[] bytes2 = SBUtils.__Global.GetBytes32(1u);
			byte[] value = SBSSHUtils.__Global.WriteString(array, false);
			byte[] value2 = FakeAttrs();
			byte[] array2;
			if (FServerVersion < 4)
			{
				array2 = SBUtils.__Global.SBConcatMultipleArrays(new byte[][] { byteArrayFromByte, bytes, bytes2, value, value, value2 });
			}
			else
			{
				array2 = SBUtils.__Global.SBConcatMultipleArrays(new byte[][] { byteArrayFromByte, bytes, bytes2, value, value2 });
			}
			SBUtils.__Global.ReleaseArray(ref byteArrayFromByte);
			SBUtils.__Global.ReleaseArray(ref bytes);
			SBUtils.__Global.ReleaseArray(ref bytes2);
			SBUtils.__Global.ReleaseArray(ref value);
			SBUtils.__Global.ReleaseArray(ref value2);
			// Caps the payload at 132068 bytes so the frame fits FOutBuffer; a longer reply is
			// cut, not split.
			int num = (int)SBUtils.__Global.Min((long)((array2 != null) ? ((Array)array2).Length : 0), 132068L);
			SBUtils.__Global.SBMove(array2, 0, FOutBuffer, 4, num);
			SBUtils.__Global.ReleaseArray(ref array2);
			SBUtils.__Global.ReleaseArray(ref array);
			SendReply(num);
		}

		/// <summary>
		/// Sends one full name entry, with the long name before version 4 and the entry's
		/// attributes.
		/// </summary>
		protected virtual void sftpSendFxpName(uint id, TElSftpFileInfo name)
		{
			byte[] array = null;
			byte[] array2 = EncodeString(name.Name);
			byte[] byteArrayFromByte = SBUtils.__Global.GetByteArrayFromByte(104);
			byte[] bytes = SBUtils.__Global.GetBytes32(id);
			byte[] bytes2 = SBUtils.__Global.GetBytes32(1u);
			byte[] value = SBSSHUtils.__Global.WriteString(array2, false);
			if (FServerVersion < 4)
			{
				array2 = EncodeString(name.LongName);
				array = SBSSHUtils.__Global.WriteString(array2, false);
			}
			byte[] value2 = MakeAttrs(name);
			byte[] array3;
			if (FServerVersion < 4)
			{
				array3 = SBUtils.__Global.SBConcatMultipleArrays(new byte[][] { byteArrayFromByte, bytes, bytes2, value, array, value2 });
				SBUtils.__Global.ReleaseArray(ref array);
			}
			else
			{
				array3 = SBUtils.__Global.SBConcatMultipleArrays(new byte[][] { byteArrayFromByte, bytes, bytes2, value, value2 });
			}
			SBUtils.__Global.ReleaseArray(ref byteArrayFromByte);
			SBUtils.__Global.ReleaseArray(ref bytes);
			SBUtils.__Global.ReleaseArray(ref bytes2);
			SBUtils.__Global.ReleaseArray(ref value);
			SBUtils.__Global.ReleaseArray(ref value2);
			int num = (int)SBUtils.__Global.Min((long)((array3 != null) ? ((Array)array3).Length : 0), 132068L);
			SBUtils.__Global.SBMove(array3, 0, FOutBuffer, 4, (array3 != null) ? ((Array)array3).Length : 0);
			SBUtils.__Global.ReleaseArray(ref array3);
			SBUtils.__Global.ReleaseArray(ref array2);
			SendReply(num);
		}

		/// <summary>
		/// Builds a name reply from the first Count entries of names, growing one array entry by
		/// entry. Before version 4 each entry carries the long name too. For a version 6 client one
		/// more byte follows the entries: 1 when the listing has ended and 0 otherwise.
		/// </summary>
		protected virtual void sftpSendFxpNames(uint id, ArrayList names, int Count, bool LastNames)
		{
			byte[] array = null;
			byte[] array2 = SBUtils.__Global.GetBytes32(id);
			byte[] bytes = SBUtils.__Global.GetBytes32((uint)Count);
			array = SBUtils.__Global.SBConcatArrays((byte)104, array2, bytes);
			SBUtils.__Global.ReleaseArray(ref array2);
			SBUtils.__Global.ReleaseArray(ref bytes);
			int num = Count - 1;
			for (int i = 0; i <= num; i++)
			{
				TElSftpFileInfo tElSftpFileInfo = names[i] as TElSftpFileInfo;
				byte[] array3 = EncodeString(tElSftpFileInfo.Name);
				byte[] value = array;
				byte[] value2 = SBSSHUtils.__Global.WriteString(array3, false);
				SBUtils.__Global.ReleaseArray(ref array3);
				array = SBUtils.__Global.SBConcatArrays(value, value2);
				SBUtils.__Global.ReleaseArray(ref value);
				SBUtils.__Global.ReleaseArray(ref value2);
				if (FServerVersion < 4)
				{
					array3 = EncodeString(tElSftpFileInfo.LongName);
					value = array;
					value2 = SBSSHUtils.__Global.WriteString(array3, false);
					SBUtils.__Global.ReleaseArray(ref array3);
					array = SBUtils.__Global.SBConcatArrays(value, value2);
					SBUtils.__Global.ReleaseArray(ref value);
					SBUtils.__Global.ReleaseArray(ref value2);
				}
				value = array;
				value2 = MakeAttrs(tElSftpFileInfo);
				array = SBUtils.__Global.SBConcatArrays(value, value2);
				SBUtils.__Global.ReleaseArray(ref value);
				SBUtils.__Global.ReleaseArray(ref value2);
			}
			int num2 = (int)SBUtils.__Global.Min((long)((array != null) ? ((Array)array).Length : 0), 132068L);
			SBUtils.__Global.SBMove(array, 0, FOutBuffer, 4, num2);
			// This tests the client's requested version, not the negotiated one.
			if (FClientVersion == 6)
			{
				if (LastNames)
				{
					FOutBuffer[4 + num2] = 1;
				}
				else
				{
					FOutBuffer[4 + num2] = 0;
				}
				num2++;
			}
			SendReply(num2);
		}

		/// <summary>
		/// Attribute reply: type 105, the id, then the attribute block.
		/// </summary>
		protected virtual void sftpSendFxpAttrs(uint id, TElSftpFileInfo inf)
		{
			byte[] array = null;
			byte[] bytes = SBUtils.__Global.GetBytes32(id);
			byte[] value = MakeAttrs(inf);
			array = SBUtils.__Global.SBConcatArrays((byte)105, bytes, value);
			SBUtils.__Global.ReleaseArray(ref bytes);
			SBUtils.__Global.ReleaseArray(ref value);
			int num = (int)SBUtils.__Global.Min((long)((array != null) ? ((Array)array).Length : 0), 132068L);
			SBUtils.__Global.SBMove(array, 0, FOutBuffer, 4, num);
			SBUtils.__Global.ReleaseArray(ref array);
			SendReply(num);
		}

		/// <summary>
		/// Status reply: type 101, id, code, message string and language string. An empty lng falls
		/// back to FLangTag, and an empty tag gives an empty string, so both string fields are
		/// always present.
		/// </summary>
		protected virtual void sftpSendFxpStatus(uint id, uint code, string msg, string lng)
		{
			byte[] array;
			byte[] byteArrayFromByte = SBUtils.__Global.GetByteArrayFromByte(101);
			byte[] bytes = SBUtils.__Global.GetBytes32(id);
			byte[] bytes2 = SBUtils.__Global.GetBytes32(code);
			string text = msg;
			if (((text != null) ? text.Length : 0) > 0)
			{
				array = EncodeString(msg);
			}
			else
			{
				array = SBUtils.__Global.EmptyArray();
			}
			byte[] array2 = SBSSHUtils.__Global.WriteString(array, false);
			string text2 = lng;
			byte[] array5;
			if (((text2 != null) ? text2.Length : 0) == 0)
			{
				string lANG_TAG = FLangTag;
				int num;
				if (lANG_TAG != null)
				{
					num = lANG_TAG.Length;
				}
				else
				{
					num = 0;
				}
				if (num <= 0)
				{
					array5 = SBUtils.__Global.EmptyArray();
				}
				else
				{
					array5 = EncodeString(FLangTag);
				}
			}
			else
			{
				string text3 = lng;
				int num;
				if (text3 != null)
				{
					num = text3.Length;
				}
				else
				{
					num = 0;
				}
				if (num <= 0)
				{
					array5 = SBUtils.__Global.EmptyArray();
				}
				else
				{
					array5 = EncodeString(lng);
				}
			}
			byte[] array3 = SBSSHUtils.__Global.WriteString(array5, false);
			byte[] array4 = SBUtils.__Global.SBConcatMultipleArrays(new byte[][] { byteArrayFromByte, bytes, bytes2, array2, array3 });
			SBUtils.__Global.ReleaseArray(ref byteArrayFromByte);
			SBUtils.__Global.ReleaseArray(ref bytes);
			SBUtils.__Global.ReleaseArray(ref bytes2);
			SBUtils.__Global.ReleaseArray(ref array);
			SBUtils.__Global.ReleaseArray(ref array2);
			SBUtils.__Global.ReleaseArray(ref array5);
			SBUtils.__Global.ReleaseArray(ref array3);
			int num2 = (int)SBUtils.__Global.Min((long)((array4 != null) ? ((Array)array4).Length : 0), 132068L);
			SBUtils.__Global.SBMove(array4, 0, FOutBuffer, 4, num2);
			SBUtils.__Global.ReleaseArray(ref array4);
			SendReply(num2);
		}

		/// <summary>
		/// Handle reply: type 102, the id, then the handle bytes as a length-prefixed string.
		/// </summary>
		protected virtual void sftpSendFxpHandle(uint id, byte[] handle)
		{
			byte[] array = null;
			byte[] bytes = SBUtils.__Global.GetBytes32(id);
			byte[] value = SBSSHUtils.__Global.WriteString(handle, false);
			array = SBUtils.__Global.SBConcatArrays((byte)102, bytes, value);
			SBUtils.__Global.ReleaseArray(ref bytes);
			SBUtils.__Global.ReleaseArray(ref value);
			int num = (array != null) ? ((Array)array).Length : 0;
			SBUtils.__Global.SBMove(array, 0, FOutBuffer, 4, num);
			SBUtils.__Global.ReleaseArray(ref array);
			SendReply(num);
		}

		/// <summary>
		/// Extended reply: type 201 and the id, followed by raw payload bytes with no length
		/// prefix; the payload is cut to 132068 bytes less the 5-byte header.
		/// </summary>
		protected virtual void sftpSendFxpExtendedReply(uint id, byte[] Buffer, int Offset, int Size)
		{
			byte[] array = null;
			byte[] bytes = SBUtils.__Global.GetBytes32(id);
			array = SBUtils.__Global.SBConcatArrays((byte)201, bytes);
			SBUtils.__Global.ReleaseArray(ref bytes);
			int num = (array != null) ? ((Array)array).Length : 0;
			SBUtils.__Global.SBMove(array, 0, FOutBuffer, 4, num);
			SBUtils.__Global.ReleaseArray(ref array);
			int num2 = (int)SBUtils.__Global.Min((long)Size, (long)(132068 - num));
			SBUtils.__Global.SBMove(Buffer, Offset, FOutBuffer, 4 + num, num2);
			SendReply(num + num2);
		}

		/// <summary>
		/// Text seek re-reads the extension name, then a handle string and an 8-byte line number
		/// after it; directory handles get status 3 without calling the handler.
		/// </summary>
		protected virtual void sftpParseFxpTextSeek(uint id, int Size)
		{
			byte[] buffer = null;
			byte[] value = null;
			try
			{
				buffer = SBSSHUtils.__Global.ReadBuffer(FInBuffer, 5, Size);
				if (SBUtils.__Global.CompareContent(buffer, SBSftpCommon.__Global.SSH_EXT_TEXTSEEK))
				{
					// Offset 9 plus the name length points at the handle string.
					int num = 9 + ((buffer != null) ? ((Array)buffer).Length : 0);
					value = SBSSHUtils.__Global.ReadBuffer(FInBuffer, num, Size);
					num += 4 + ((value != null) ? ((Array)value).Length : 0);
					long lineNumber = (long)SBSSHUtils.__Global.ReadUINT64(FInBuffer, num, Size);
					int num2 = StringToHandle(value);
					if (IsValidHandle(num2))
					{
						TSBSftpHandle tSBSftpHandle = this[num2];
						if (!tSBSftpHandle.Directory)
						{
							DoTextSeek(tSBSftpHandle.FData, lineNumber, ref FErrorCode, ref FComment);
						}
						else
						{
							FErrorCode = 3;
							FComment = "Cannot seek directory";
						}
						if (FErrorCode == 0)
						{
							sftpSendFxpStatus(id, 0u, "", "");
						}
						else
						{
							sftpSendFxpStatus(id, (uint)FErrorCode, FComment, "");
						}
					}
					else
					{
						sftpSendFxpStatus(id, 9u, "Invalid handle", "");
					}
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref buffer);
				SBUtils.__Global.ReleaseArray(ref value);
			}
		}

		/// <summary>
		/// Accepts a version-select request only after a version reply that listed versions. A
		/// version whose bit is in FVersions becomes current and is acknowledged before
		/// OnVersionChange fires; an unsupported version, malformed data or an unexpected request
		/// gets an error status followed by Close, which ends the session. Cont stays false, so no
		/// generic handling follows.
		/// </summary>
		protected virtual void sftpParseVersionSelect(uint id, byte[] ExtName, byte[] ExtData, ref bool Cont)
		{
			Cont = false;
			if (FVersionSelect)
			{
				TElSftpVersionSelectExtension tElSftpVersionSelectExtension = new TElSftpVersionSelectExtension();
				tElSftpVersionSelectExtension.ExtType = ExtName;
				tElSftpVersionSelectExtension.ExtData = ExtData;
				try
				{
					bool flag = tElSftpVersionSelectExtension.LoadFromBuffer();
					if (flag)
					{
						if ((tElSftpVersionSelectExtension.Version & FVersions) != 0)
						{
							FVersion = tElSftpVersionSelectExtension.Version;
							// The extension supplies both the bit and the number, so FVersion and
							// FServerVersion change together.
							FServerVersion = tElSftpVersionSelectExtension.VersionInt;
							sftpSendFxpStatus(id, 0u, "", "");
							DoVersionChange(FVersion);
						}
						else
						{
							FErrorCode = 100;
							FComment = "Unsupported version";
							sftpSendFxpStatus(id, (uint)FErrorCode, FComment, "");
							Close();
						}
					}
					else
					{
						FErrorCode = 101;
						FComment = "Invalid packet";
						sftpSendFxpStatus(id, (uint)FErrorCode, FComment, "");
						Close();
					}
				}
				finally
				{
					object obj = tElSftpVersionSelectExtension;
					SBUtils.__Global.FreeAndNil(ref obj);
					tElSftpVersionSelectExtension = (TElSftpVersionSelectExtension)obj;
				}
			}
			else
			{
				FErrorCode = 101;
				FComment = "Invalid packet";
				sftpSendFxpStatus(id, (uint)FErrorCode, FComment, "");
				Close();
			}
		}

		/// <summary>
		/// Switches the filename codec when allowed: a request to translate selects UTF-8,
		/// otherwise the configured filename charset is used with the legacy codec. The status is
		/// sent before the switch, so it is still encoded the old way.
		/// </summary>
		protected virtual void sftpParseFilenameTranslationControl(uint id, byte[] ExtName, byte[] ExtData, ref bool Cont)
		{
			Cont = false;
			if (!FFTranslationControl)
			{
				FErrorCode = 8;
				FComment = "Unsupported extension";
				sftpSendFxpStatus(id, (uint)FErrorCode, FComment, "");
				return;
			}
			TElSftpFilenameTranslationExtension tElSftpFilenameTranslationExtension = new TElSftpFilenameTranslationExtension();
			tElSftpFilenameTranslationExtension.ExtType = ExtName;
			tElSftpFilenameTranslationExtension.ExtData = ExtData;
			try
			{
				bool flag = tElSftpFilenameTranslationExtension.LoadFromBuffer();
				if (flag)
				{
					sftpSendFxpStatus(id, 0u, "", "");
					if (tElSftpFilenameTranslationExtension.DoTranslate)
					{
						FNegotiatedCharset = "utf8";
						FUseUTF8 = true;
					}
					else
					{
						FNegotiatedCharset = FFilenameCharset;
						FUseUTF8 = false;
					}
				}
				else
				{
					FErrorCode = 101;
					FComment = "Invalid packet";
					sftpSendFxpStatus(id, (uint)FErrorCode, FComment, "");
					Close();
				}
			}
			finally
			{
				object obj = tElSftpFilenameTranslationExtension;
				SBUtils.__Global.FreeAndNil(ref obj);
				tElSftpFilenameTranslationExtension = (TElSftpFilenameTranslationExtension)obj;
			}
		}

		/// <summary>
		/// Stores the client's vendor ID. On success the parsed object replaces and frees any
		/// earlier one and belongs to this server from then on; a parse failure gets status 101,
		/// the object is freed and the session stays open.
		/// </summary>
		protected virtual void sftpParseVendorID(uint id, byte[] ExtName, byte[] ExtData, ref bool Cont)
		{
			Cont = false;
			TElSftpVendorIDExtension tElSftpVendorIDExtension = new TElSftpVendorIDExtension();
			tElSftpVendorIDExtension.UseUTF8 = FUseUTF8;
			tElSftpVendorIDExtension.ExtType = ExtName;
			tElSftpVendorIDExtension.ExtData = ExtData;
			try
			{
				if (!tElSftpVendorIDExtension.LoadFromBuffer())
				{
					FErrorCode = 101;
					FComment = "Invalid packet";
					sftpSendFxpStatus(id, (uint)FErrorCode, FComment, "");
					object obj = tElSftpVendorIDExtension;
					SBUtils.__Global.FreeAndNil(ref obj);
					tElSftpVendorIDExtension = (TElSftpVendorIDExtension)obj;
				}
				else
				{
					if (FClientVendorID != null)
					{
						object obj = FClientVendorID;
						SBUtils.__Global.FreeAndNil(ref obj);
						FClientVendorID = (TElSftpVendorIDExtension)obj;
					}
					FClientVendorID = tElSftpVendorIDExtension;
					sftpSendFxpStatus(id, 0u, "", "");
				}
			}
			catch (Exception e) when (!SBUtils.__Global.DefaultExceptionHandler(e))
			{
				object obj2 = tElSftpVendorIDExtension;
				SBUtils.__Global.FreeAndNil(ref obj2);
				tElSftpVendorIDExtension = (TElSftpVendorIDExtension)obj2;
			}
		}

		/// <summary>
		/// Answers a check-file request by name or by handle. A name with an OnRequestFileHash
		/// handler goes there; otherwise a non-empty handle with an OnRequestFileHashByHandle
		/// handler is checked and passed on with the host's Data. With neither, Cont is set so the
		/// generic path answers. A malformed request closes the session, and a handler that leaves
		/// the reply empty gets status 4.
		/// </summary>
		protected virtual void sftpParseCheckFile(uint id, byte[] ExtName, byte[] ExtData, ref bool Cont)
		{
			Cont = false;
			TElSftpCheckFileExtension tElSftpCheckFileExtension = new TElSftpCheckFileExtension();
			tElSftpCheckFileExtension.UseUTF8 = FUseUTF8;
			tElSftpCheckFileExtension.ExtType = ExtName;
			tElSftpCheckFileExtension.ExtData = ExtData;
			TElSftpCheckFileReply tElSftpCheckFileReply = new TElSftpCheckFileReply();
			Cont = false;
			try
			{
				if (!tElSftpCheckFileExtension.LoadFromBuffer())
				{
					FErrorCode = 101;
					FComment = "Invalid packet";
					sftpSendFxpStatus(id, (uint)FErrorCode, FComment, "");
					Close();
					return;
				}
				string name = tElSftpCheckFileExtension.Name;
				int num;
				if (name != null)
				{
					num = name.Length;
				}
				else
				{
					num = 0;
				}
				if (num > 0 && FOnRequestFileHash != null)
				{
					FOnRequestFileHash(this, tElSftpCheckFileExtension, tElSftpCheckFileReply, ref FErrorCode, ref FComment);
				}
				else
				{
					byte[] handle = tElSftpCheckFileExtension.Handle;
					int num2;
					if (handle != null)
					{
						num2 = ((Array)handle).Length;
					}
					else
					{
						num2 = 0;
					}
					if (num2 <= 0 || FOnRequestFileHashByHandle == null)
					{
						Cont = true;
						return;
					}
					if (!IsValidHandle(StringToHandle(tElSftpCheckFileExtension.Handle)))
					{
						FErrorCode = 9;
						FComment = "Invalid handle";
					}
					else
					{
						// Directory handles are refused with status 24 before the handler runs.
						TSBSftpHandle tSBSftpHandle = this[StringToHandle(tElSftpCheckFileExtension.Handle)];
						if (tSBSftpHandle == null)
						{
							FErrorCode = 9;
							FComment = "Invalid handle";
						}
						else if (tSBSftpHandle.Directory)
						{
							FErrorCode = 24;
							FComment = "Invalid handle";
						}
						else
						{
							FOnRequestFileHashByHandle(this, tSBSftpHandle.Data, tElSftpCheckFileExtension, tElSftpCheckFileReply, ref FErrorCode, ref FComment);
						}
					}
				}
				if (FErrorCode != 0)
				{
					sftpSendFxpStatus(id, (uint)FErrorCode, FComment, "");
					return;
				}
				tElSftpCheckFileReply.SaveToBuffer();
				byte[] replyData = tElSftpCheckFileReply.ReplyData;
				int num3;
				if (replyData != null)
				{
					num3 = ((Array)replyData).Length;
				}
				else
				{
					num3 = 0;
				}
				if (num3 == 0)
				{
					FErrorCode = 4;
					FComment = "Unsupported value";
					sftpSendFxpStatus(id, (uint)FErrorCode, FComment, "");
				}
				else
				{
					sftpSendFxpExtendedReply(id, tElSftpCheckFileReply.ReplyData, 0, (tElSftpCheckFileReply.ReplyData != null) ? ((Array)tElSftpCheckFileReply.ReplyData).Length : 0);
				}
			}
			finally
			{
				object obj = tElSftpCheckFileExtension;
				SBUtils.__Global.FreeAndNil(ref obj);
				tElSftpCheckFileExtension = (TElSftpCheckFileExtension)obj;
				obj = tElSftpCheckFileReply;
				SBUtils.__Global.FreeAndNil(ref obj);
				tElSftpCheckFileReply = (TElSftpCheckFileReply)obj;
			}
		}

		/// <summary>
		/// Reads a path string from the extension data, treating a parse failure as an empty path,
		/// which is answered with status 101. With no OnRequestAvailableSpace handler, Cont sends
		/// the request on to the generic path; on success the filled reply is serialised and sent
		/// as an extended reply.
		/// </summary>
		protected virtual void sftpParseSpaceAvailable(uint id, byte[] ExtName, byte[] ExtData, ref bool Cont)
		{
			byte[] array = null;
			Cont = false;
			string Path = null;
			try
			{
				try
				{
					array = SBSSHUtils.__Global.ReadBuffer(ExtData, 0, (ExtData != null) ? ((Array)ExtData).Length : 0);
					Path = DecodeString(array);
				}
				catch (Exception e) when (!SBUtils.__Global.DefaultExceptionHandler(e))
				{
					Path = "";
				}
				TElSftpSpaceAvailableReply reply = new TElSftpSpaceAvailableReply();
				try
				{
					string text4 = Path;
					int num;
					if (text4 != null)
					{
						num = text4.Length;
					}
					else
					{
						num = 0;
					}
					if (num <= 0)
					{
						FErrorCode = 101;
						FComment = "Invalid packet";
					}
					else
					{
						if (FOnRequestAvailableSpace == null)
						{
							Cont = true;
							return;
						}
						FOnRequestAvailableSpace(this, Path, reply, ref FErrorCode, ref FComment);
					}
					if (FErrorCode == 0)
					{
						reply.SaveToBuffer();
						sftpSendFxpExtendedReply(id, reply.ReplyData, 0, (reply.ReplyData != null) ? ((Array)reply.ReplyData).Length : 0);
					}
					else
					{
						sftpSendFxpStatus(id, (uint)FErrorCode, FComment, "");
					}
				}
				finally
				{
					object obj = reply;
					SBUtils.__Global.FreeAndNil(ref obj);
					reply = (TElSftpSpaceAvailableReply)obj;
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref array);
				SBUtils.__Global.ReleaseString(ref Path);
			}
		}

		/// <summary>
		/// Same flow as the space-available request, served by the StatVFS event.
		/// </summary>
		protected virtual void sftpParseStatVFS(uint id, byte[] ExtName, byte[] ExtData, ref bool Cont)
		{
			byte[] array = null;
			Cont = false;
			string Path = null;
			try
			{
				try
				{
					array = SBSSHUtils.__Global.ReadBuffer(ExtData, 0, (ExtData != null) ? ((Array)ExtData).Length : 0);
					Path = DecodeString(array);
				}
				catch (Exception e) when (!SBUtils.__Global.DefaultExceptionHandler(e))
				{
					Path = "";
				}
				TElSftpStatVFSReply reply = new TElSftpStatVFSReply();
				try
				{
					string text4 = Path;
					int num;
					if (text4 != null)
					{
						num = text4.Length;
					}
					else
					{
						num = 0;
					}
					if (num <= 0)
					{
						FErrorCode = 101;
						FComment = "Invalid packet";
					}
					else
					{
						if (FonRequestStatVFS == null)
						{
							Cont = true;
							return;
						}
						FonRequestStatVFS(this, Path, reply, ref FErrorCode, ref FComment);
					}
					if (FErrorCode == 0)
					{
						reply.SaveToBuffer();
						sftpSendFxpExtendedReply(id, reply.ReplyData, 0, (reply.ReplyData != null) ? ((Array)reply.ReplyData).Length : 0);
					}
					else
					{
						sftpSendFxpStatus(id, (uint)FErrorCode, FComment, "");
					}
				}
				finally
				{
					object obj = reply;
					SBUtils.__Global.FreeAndNil(ref obj);
					reply = (TElSftpStatVFSReply)obj;
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref array);
				SBUtils.__Global.ReleaseString(ref Path);
			}
		}

		/// <summary>
		/// Reads a user name and asks OnRequestHomeDirectory for the path, which is answered as a
		/// single name entry. An empty or unreadable name gets status 101, and with no handler the
		/// generic path answers.
		/// </summary>
		protected virtual void sftpParseHomeDirectory(uint id, byte[] ExtName, byte[] ExtData, ref bool Cont)
		{
			byte[] array = null;
			string username = null;
			string Path = null;
			Cont = false;
			try
			{
				try
				{
					array = SBSSHUtils.__Global.ReadBuffer(ExtData, 0, (ExtData != null) ? ((Array)ExtData).Length : 0);
					username = DecodeString(array);
				}
				catch (Exception e) when (!SBUtils.__Global.DefaultExceptionHandler(e))
				{
					username = "";
				}
				string pathOrEmpty = username;
				int num;
				if (pathOrEmpty != null)
				{
					num = pathOrEmpty.Length;
				}
				else
				{
					num = 0;
				}
				if (num <= 0)
				{
					FErrorCode = 101;
					FComment = "Invalid packet";
				}
				else
				{
					if (FOnRequestHomeDirectory == null)
					{
						Cont = true;
						return;
					}
					FOnRequestHomeDirectory(this, username, ref Path, ref FErrorCode, ref FComment);
				}
				if (FErrorCode == 0)
				{
					sftpSendFxpName0(id, Path);
				}
				else
				{
					sftpSendFxpStatus(id, (uint)FErrorCode, FComment, "");
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseString(ref username);
				SBUtils.__Global.ReleaseArray(ref array);
			}
		}

		/// <summary>
		/// A copy-file request names a source, a destination and an overwrite flag; with no
		/// handler, Cont is set so the generic path answers.
		/// </summary>
		protected virtual void sftpParseCopyRemoteFile(uint id, byte[] ExtName, byte[] ExtData, ref bool Cont)
		{
			Cont = false;
			TElSftpCopyFileExtension tElSftpCopyFileExtension = new TElSftpCopyFileExtension();
			tElSftpCopyFileExtension.UseUTF8 = FUseUTF8;
			tElSftpCopyFileExtension.ExtType = ExtName;
			tElSftpCopyFileExtension.ExtData = ExtData;
			try
			{
				if (!tElSftpCopyFileExtension.LoadFromBuffer())
				{
					FErrorCode = 101;
					FComment = "Invalid packet";
					sftpSendFxpStatus(id, (uint)FErrorCode, FComment, "");
				}
				else if (FOnCopyRemoteFile != null)
				{
					FOnCopyRemoteFile(this, tElSftpCopyFileExtension.Source, tElSftpCopyFileExtension.Destination, tElSftpCopyFileExtension.Overwrite, ref FErrorCode, ref FComment);
					if (FErrorCode == 0)
					{
						sftpSendFxpStatus(id, 0u, "", "");
					}
					else
					{
						sftpSendFxpStatus(id, (uint)FErrorCode, FComment, "");
					}
				}
				else
				{
					Cont = true;
				}
			}
			finally
			{
				object obj = tElSftpCopyFileExtension;
				SBUtils.__Global.FreeAndNil(ref obj);
				tElSftpCopyFileExtension = (TElSftpCopyFileExtension)obj;
			}
		}

		/// <summary>
		/// A copy-data request names a read handle and a write handle with offsets and a length;
		/// both must be open slots before OnCopyRemoteData gets their Data objects.
		/// </summary>
		protected virtual void sftpParseCopyRemoteData(uint id, byte[] ExtName, byte[] ExtData, ref bool Cont)
		{
			Cont = false;
			TElSftpCopyDataExtension tElSftpCopyDataExtension = new TElSftpCopyDataExtension();
			tElSftpCopyDataExtension.ExtType = ExtName;
			tElSftpCopyDataExtension.ExtData = ExtData;
			try
			{
				if (!tElSftpCopyDataExtension.LoadFromBuffer())
				{
					FErrorCode = 101;
					FComment = "Invalid packet";
					sftpSendFxpStatus(id, (uint)FErrorCode, FComment, "");
				}
				else if (FOnCopyRemoteData != null)
				{
					int num = StringToHandle(tElSftpCopyDataExtension.ReadHandle);
					int num2 = StringToHandle(tElSftpCopyDataExtension.WriteHandle);
					// The indexer returns null for out-of-range indexes, so looking up before the
					// validity check cannot throw.
					TSBSftpHandle tSBSftpHandle = this[num];
					TSBSftpHandle tSBSftpHandle2 = this[num2];
					if (!IsValidHandle(num) || !IsValidHandle(num2) || tSBSftpHandle == null || tSBSftpHandle2 == null)
					{
						FErrorCode = 9;
						FComment = "Invalid handle";
						sftpSendFxpStatus(id, (uint)FErrorCode, FComment, "");
					}
					else
					{
						FOnCopyRemoteData(this, tSBSftpHandle.Data, tElSftpCopyDataExtension.ReadOffset, tSBSftpHandle2.Data, tElSftpCopyDataExtension.WriteOffset, tElSftpCopyDataExtension.DataLength, ref FErrorCode, ref FComment);
						if (FErrorCode == 0)
						{
							sftpSendFxpStatus(id, 0u, "", "");
						}
						else
						{
							sftpSendFxpStatus(id, (uint)FErrorCode, FComment, "");
						}
					}
				}
				else
				{
					Cont = true;
				}
			}
			finally
			{
				object obj = tElSftpCopyDataExtension;
				SBUtils.__Global.FreeAndNil(ref obj);
				tElSftpCopyDataExtension = (TElSftpCopyDataExtension)obj;
			}
		}

		/// <summary>
		/// Allocates the fixed 132072-byte buffers, 16 handle slots and 64 file-info slots, and
		/// defaults to accepting versions 0 to 6, CRLF newlines and UTF-8 names; no session starts
		/// until Open is called.
		/// </summary>
		public TElSFTPServer(Component AOwner)
		{
			FHandles = new ArrayList();
			FInBuffer = new byte[132072];
			FOutBuffer = new byte[132072];
			FNewLineConvention = (byte[])SBConstants.__Global.CRLFByteArray;
			FFilenameCharset = "";
			FNegotiatedCharset = "";
			AllocateHandles(16);
			FFileInfos = new ArrayList();
			for (int i = 0; i <= 63; i++)
			{
				FFileInfos.Add(new TElSftpFileInfo());
			}
			// 127 sets the bits for versions 0 through 6 in VersionBits.
			FVersions = 127;
			FInBufferIndex = 0;
			FLangTag = "";
			FVersionSelect = false;
			FSupported = new TElSftpSupportedExtension();
			FSupported.FillDefault();
			FClientVendorID = null;
			FUseUTF8 = true;
			FUseUTF8OnSFTP3 = false;
			FCustomEncoding = null;
			FRemoteCharset = "";
			FRemoteEncodingToLocal = null;
			FRemoteEncodingFromLocal = null;
			FSharedResource = new TElSharedResource();
		}

		public TElSFTPServer()
			: this(null)
		{
		}

		/// <summary>
		/// Releases everything the constructor and the session created. AllocateHandles(0) frees
		/// all handle objects without raising close events, so Close must run first for host
		/// objects to get them.
		/// </summary>
		public override void Destroy()
		{
			AllocateHandles(0);
			object obj = FHandles;
			SBUtils.__Global.FreeAndNil(ref obj);
			FHandles = (ArrayList)obj;
			int num = FFileInfos.Count - 1;
			for (int i = 0; i <= num; i++)
			{
				TElSftpFileInfo tElSftpFileInfo = FFileInfos[i] as TElSftpFileInfo;
				obj = tElSftpFileInfo;
				SBUtils.__Global.FreeAndNil(ref obj);
				tElSftpFileInfo = (TElSftpFileInfo)obj;
			}
			obj = FSharedResource;
			SBUtils.__Global.FreeAndNil(ref obj);
			FSharedResource = (TElSharedResource)obj;
			obj = FFileInfos;
			SBUtils.__Global.FreeAndNil(ref obj);
			FFileInfos = (ArrayList)obj;
			obj = FSupported;
			SBUtils.__Global.FreeAndNil(ref obj);
			FSupported = (TElSftpSupportedExtension)obj;
			if (FClientVendorID != null)
			{
				obj = FClientVendorID;
				SBUtils.__Global.FreeAndNil(ref obj);
				FClientVendorID = (TElSftpVendorIDExtension)obj;
			}
			// The two converters are created and freed as a pair, so one null check covers both.
			if (FRemoteEncodingToLocal != null)
			{
				obj = FRemoteEncodingToLocal;
				SBUtils.__Global.FreeAndNil(ref obj);
				FRemoteEncodingToLocal = (TPlConverter)obj;
				obj = FRemoteEncodingFromLocal;
				SBUtils.__Global.FreeAndNil(ref obj);
				FRemoteEncodingFromLocal = (TPlConverter)obj;
			}
			SBUtils.__Global.ReleaseArray(ref FInBuffer);
			SBUtils.__Global.ReleaseArray(ref FOutBuffer);
			SBUtils.__Global.ReleaseArray(ref FNewLineConvention);
			SBUtils.__Global.ReleaseString(ref FFilenameCharset);
			SBUtils.__Global.ReleaseString(ref FNegotiatedCharset);
			base.Destroy();
		}

		/// <summary>
		/// Ends the session under the shared lock: every allocated handle gets its close or
		/// find-close event with errors ignored, then OnClose fires and the server becomes
		/// inactive, so DataAvailable reads nothing more. A later Open starts a fresh session with
		/// the handle slots kept.
		/// </summary>
		public void Close()
		{
			int errorCode = 0;
			string comment = null;
			FSharedResource.WaitToWrite();
			try
			{
				int num = FHandles.Count - 1;
				for (int i = 0; i <= num; i++)
				{
					TSBSftpHandle tSBSftpHandle = this[i];
					if (tSBSftpHandle.Allocated)
					{
						if (!tSBSftpHandle.Directory)
						{
							DoCloseHandle(tSBSftpHandle.Data, ref errorCode, ref comment);
						}
						else
						{
							DoFindClose(tSBSftpHandle.Data, ref errorCode, ref comment);
						}
						tSBSftpHandle.Allocated = false;
					}
				}
				DoClose();
				FInBufferIndex = 0;
				FActive = false;
			}
			finally
			{
				FSharedResource.Done();
			}
		}

		public virtual void Open()
		{
			SBUtils.__Global.CheckLicenseKey(3);
			if (!SBUtils.__Global.SwSPackageIncluded(16))
			{
				throw new EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			}
			InternalOpen();
		}

		/// <summary>Open past its licence check.</summary>
		internal void InternalOpen()
		{
			SBRandom.__Global.SBRndSeed(SBUtils.__Global.EmptyArray());
			// Activation takes the same lock Close uses, so the two cannot interleave.
			FSharedResource.WaitToWrite();
			try
			{
				FInBufferIndex = 0;
				FActive = true;
			}
			finally
			{
				FSharedResource.Done();
			}
		}

		protected string LangTag
		{
			get
			{
				return FLangTag;
			}
			set
			{
				FLangTag = value;
			}
		}

		/// <summary>
		/// Exposed under the name Handles; every parser reaches slots through it.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("Handles")]
		protected TSBSftpHandle this[int Index]
		{
			get
			{
				return GetHandle(Index);
			}
		}

		public bool Active
		{
			get
			{
				return FActive;
			}
		}

		/// <summary>
		/// Setting this directly changes the layouts used by replies and attribute parsing; a later
		/// INIT or version select overwrites it.
		/// </summary>
		public int ServerVersion
		{
			get
			{
				return FServerVersion;
			}
			set
			{
				FServerVersion = value;
			}
		}

		public byte[] NewLineConvention
		{
			get
			{
				return FNewLineConvention;
			}
			set
			{
				FNewLineConvention = value;
			}
		}

		public string NegotiatedCharset => FNegotiatedCharset;

		public short Version => FVersion;

		/// <summary>
		/// A value set here lasts only until the next INIT, which sets it from the negotiated
		/// version.
		/// </summary>
		public bool UseUTF8
		{
			get
			{
				return FUseUTF8;
			}
			set
			{
				FUseUTF8 = value;
			}
		}

		public bool UseUTF8OnSFTP3
		{
			get
			{
				return FUseUTF8OnSFTP3;
			}
			set
			{
				FUseUTF8OnSFTP3 = value;
			}
		}

		public Encoding CustomEncoding
		{
			get
			{
				return FCustomEncoding;
			}
			set
			{
				FCustomEncoding = value;
			}
		}

		public string RemoteCharset
		{
			get
			{
				return FRemoteCharset;
			}
			set
			{
				// The setter goes through SetRemoteCharset so the converter pair stays in step
				// with the name.
				SetRemoteCharset(value);
			}
		}

		public TElSftpSupportedExtension Supported => FSupported;

		public TElSftpVendorIDExtension ClientVendorID => FClientVendorID;

		public string FilenameCharset
		{
			get
			{
				return FFilenameCharset;
			}
			set
			{
				FFilenameCharset = value;
			}
		}

		/// <summary>
		/// Bit mask over VersionBits; it must share a bit with the client's range for INIT to
		/// succeed.
		/// </summary>
		public short Versions
		{
			get
			{
				return FVersions;
			}
			set
			{
				FVersions = value;
			}
		}

		/// <summary>
		/// Empty or null clears the remote charset and frees both converters, so EncodeString and
		/// DecodeString run without them. Any other name creates the pair on first use, each
		/// converting between Unicode and the named charset, and later calls only change the
		/// charset name on the existing pair.
		/// </summary>
		protected void SetRemoteCharset(string Value)
		{
			string text = Value;
			int num;
			if (Value != null)
			{
				num = text.Length;
			}
			else
			{
				num = 0;
			}
			if (num == 0)
			{
				if (FRemoteEncodingToLocal != null)
				{
					object obj = FRemoteEncodingToLocal;
					SBUtils.__Global.FreeAndNil(ref obj);
					FRemoteEncodingToLocal = (TPlConverter)obj;
					obj = FRemoteEncodingFromLocal;
					SBUtils.__Global.FreeAndNil(ref obj);
					FRemoteEncodingFromLocal = (TPlConverter)obj;
				}
				FRemoteCharset = "";
				return;
			}
			if (FRemoteEncodingToLocal == null)
			{
				FRemoteEncodingToLocal = new TPlConverter();
				FRemoteEncodingFromLocal = new TPlConverter();
				FRemoteEncodingToLocal.DstCharsetName = "unicode";
				FRemoteEncodingFromLocal.SrcCharsetName = "unicode";
			}
			FRemoteCharset = Value;
			FRemoteEncodingToLocal.SrcCharsetName = Value;
			FRemoteEncodingFromLocal.DstCharsetName = Value;
		}
	}
}
