using System;
using SBSftpCommon;
using SBSftpServer;
using SBSimpleSSHServer;

namespace SBSimpleSFTPServer
{
	/// <summary>
	/// The simple SSH server with an SFTP subsystem: each session
	/// (TElSimpleSFTPServerSessionThread) serves the folder SFTPBaseDir, or a user's BasePath,
	/// through FileSystemAdapter (the disk when none is set); the OnSFTP* events, when set, take
	/// a request's place in the session.
	/// </summary>
	public class TElSimpleSFTPServer : TElSimpleSSHServer
	{
		protected internal SBUtils.TNotifyEvent FOnSFTPClose;
		protected internal TElSFTPServerCloseHandleEvent FOnSFTPCloseHandle;
		protected internal TElSFTPServerCopyRemoteDataEvent FOnSFTPCopyRemoteData;
		protected internal TElSFTPServerCopyRemoteFileEvent FOnSFTPCopyRemoteFile;
		protected internal TElSFTPServerCreateDirectoryEvent FOnSFTPCreateDirectory;
		protected internal TElSFTPServerCreateHardLinkEvent FOnSFTPCreateHardLink;
		protected internal TElSFTPServerCreateSymLinkEvent FOnSFTPCreateSymLink;
		protected internal TSBSftpErrorEvent FOnSFTPError;
		protected internal TElSFTPServerFindCloseEvent FOnSFTPFindClose;
		protected internal TElSFTPServerFindFirstEvent FOnSFTPFindFirst;
		protected internal TElSFTPServerFindNextEvent FOnSFTPFindNext;
		protected internal TElSFTPServerReturnPathEvent FOnSFTPMakeTempFolder;
		protected internal SBUtils.TNotifyEvent FOnSFTPOpen;
		protected internal TElSFTPServerOpenFileEvent FOnSFTPOpenFile;
		protected internal TElSFTPServerReadEvent FOnSFTPReadFile;
		protected internal TElSFTPServerReadSymLinkEvent FOnSFTPReadSymLink;
		protected internal TElSFTPServerRemoveEvent FOnSFTPRemove;
		protected internal TElSFTPServerRenameFileEvent FOnSFTPRenameFile;
		protected internal TElSFTPServerRequestAbsolutePathEvent FOnSFTPRequestAbsolutePath;
		protected internal TElSFTPServerRequestAttributesEvent FOnSFTPRequestAttributes;
		protected internal TElSFTPServerRequestAttributes2Event FOnSFTPRequestAttributes2;
		protected internal TElSFTPServerRequestAvailableSpaceEvent FOnSFTPRequestAvailableSpace;
		protected internal TElSFTPServerRequestFileHashEvent FOnSFTPRequestFileHash;
		protected internal TElSFTPServerRequestFileHashByHandleEvent FOnSFTPRequestFileHashByHandle;
		protected internal TElSFTPServerRequestHomeDirectoryEvent FOnSFTPRequestHomeDirectory;
		protected internal TElSFTPServerRequestStatVFSEvent FOnSFTPRequestStatVFS;
		protected internal TElSFTPServerReturnPathEvent FOnSFTPRequestTempFolder;
		protected internal TElSFTPServerSendVendorIDEvent FOnSFTPSendVendorID;
		protected internal TElSFTPServerSetAttributesEvent FOnSFTPSetAttributes;
		protected internal TElSFTPServerSetAttributes2Event FOnSFTPSetAttributes2;
		protected internal TElSFTPServerTextSeekEvent FOnSFTPTextSeek;
		protected internal TElSFTPServerWriteEvent FOnSFTPWriteFile;
		protected internal TSBSimpleSFTPServerGetServerObjectEvent FOnGetServerObject;
		protected internal string FDefaultOwnerUsername = "";
		protected internal string FDefaultOwnerGroup = "";

		public TElSimpleSFTPServer(SBUtils.TSBComponentBase AOwner) : base(AOwner)
		{
		}

		protected internal override TElSimpleSSHServerSessionThread CreateSessionThread()
		{
			return new TElSimpleSFTPServerSessionThread { SFTPServer = this };
		}

		/// <summary>Whether sessions offer the "sftp" subsystem.</summary>
		public bool AllowSftp { get; set; } = true;

		/// <summary>Whether writes, removals, renames and attribute changes are refused.</summary>
		public bool ReadOnly { get; set; }

		/// <summary>The folder served to users without a BasePath of their own.</summary>
		public string SFTPBaseDir { get; set; } = "";

		/// <summary>The adapter each session clones; null: the local disk.</summary>
		public SBCustomFSAdapter.TElCustomFileSystemAdapter FileSystemAdapter { get; set; }

		/// <summary>SFTP versions offered (bits of TSBSftpVersion).</summary>
		public short Versions { get; set; } = 127;

		public string FilenameCharset { get; set; } = "";

		/// <summary>The owner and group names listings show.</summary>
		public string DefaultOwnerUsername { get { return FDefaultOwnerUsername; } set { FDefaultOwnerUsername = value; } }
		public string DefaultOwnerGroup { get { return FDefaultOwnerGroup; } set { FDefaultOwnerGroup = value; } }

		public event TSBSimpleSFTPServerGetServerObjectEvent OnGetServerObject { add { FOnGetServerObject += value; } remove { FOnGetServerObject -= value; } }
		public event SBUtils.TNotifyEvent OnSFTPClose { add { FOnSFTPClose += value; } remove { FOnSFTPClose -= value; } }
		public event TElSFTPServerCloseHandleEvent OnSFTPCloseHandle { add { FOnSFTPCloseHandle += value; } remove { FOnSFTPCloseHandle -= value; } }
		public event TElSFTPServerCopyRemoteDataEvent OnSFTPCopyRemoteData { add { FOnSFTPCopyRemoteData += value; } remove { FOnSFTPCopyRemoteData -= value; } }
		public event TElSFTPServerCopyRemoteFileEvent OnSFTPCopyRemoteFile { add { FOnSFTPCopyRemoteFile += value; } remove { FOnSFTPCopyRemoteFile -= value; } }
		public event TElSFTPServerCreateDirectoryEvent OnSFTPCreateDirectory { add { FOnSFTPCreateDirectory += value; } remove { FOnSFTPCreateDirectory -= value; } }
		public event TElSFTPServerCreateHardLinkEvent OnSFTPCreateHardLink { add { FOnSFTPCreateHardLink += value; } remove { FOnSFTPCreateHardLink -= value; } }
		public event TElSFTPServerCreateSymLinkEvent OnSFTPCreateSymLink { add { FOnSFTPCreateSymLink += value; } remove { FOnSFTPCreateSymLink -= value; } }
		public event TSBSftpErrorEvent OnSFTPError { add { FOnSFTPError += value; } remove { FOnSFTPError -= value; } }
		public event TElSFTPServerFindCloseEvent OnSFTPFindClose { add { FOnSFTPFindClose += value; } remove { FOnSFTPFindClose -= value; } }
		public event TElSFTPServerFindFirstEvent OnSFTPFindFirst { add { FOnSFTPFindFirst += value; } remove { FOnSFTPFindFirst -= value; } }
		public event TElSFTPServerFindNextEvent OnSFTPFindNext { add { FOnSFTPFindNext += value; } remove { FOnSFTPFindNext -= value; } }
		public event TElSFTPServerReturnPathEvent OnSFTPMakeTempFolder { add { FOnSFTPMakeTempFolder += value; } remove { FOnSFTPMakeTempFolder -= value; } }
		public event SBUtils.TNotifyEvent OnSFTPOpen { add { FOnSFTPOpen += value; } remove { FOnSFTPOpen -= value; } }
		public event TElSFTPServerOpenFileEvent OnSFTPOpenFile { add { FOnSFTPOpenFile += value; } remove { FOnSFTPOpenFile -= value; } }
		public event TElSFTPServerReadEvent OnSFTPReadFile { add { FOnSFTPReadFile += value; } remove { FOnSFTPReadFile -= value; } }
		public event TElSFTPServerReadSymLinkEvent OnSFTPReadSymLink { add { FOnSFTPReadSymLink += value; } remove { FOnSFTPReadSymLink -= value; } }
		public event TElSFTPServerRemoveEvent OnSFTPRemove { add { FOnSFTPRemove += value; } remove { FOnSFTPRemove -= value; } }
		public event TElSFTPServerRenameFileEvent OnSFTPRenameFile { add { FOnSFTPRenameFile += value; } remove { FOnSFTPRenameFile -= value; } }
		public event TElSFTPServerRequestAbsolutePathEvent OnSFTPRequestAbsolutePath { add { FOnSFTPRequestAbsolutePath += value; } remove { FOnSFTPRequestAbsolutePath -= value; } }
		public event TElSFTPServerRequestAttributesEvent OnSFTPRequestAttributes { add { FOnSFTPRequestAttributes += value; } remove { FOnSFTPRequestAttributes -= value; } }
		public event TElSFTPServerRequestAttributes2Event OnSFTPRequestAttributes2 { add { FOnSFTPRequestAttributes2 += value; } remove { FOnSFTPRequestAttributes2 -= value; } }
		public event TElSFTPServerRequestAvailableSpaceEvent OnSFTPRequestAvailableSpace { add { FOnSFTPRequestAvailableSpace += value; } remove { FOnSFTPRequestAvailableSpace -= value; } }
		public event TElSFTPServerRequestFileHashEvent OnSFTPRequestFileHash { add { FOnSFTPRequestFileHash += value; } remove { FOnSFTPRequestFileHash -= value; } }
		public event TElSFTPServerRequestFileHashByHandleEvent OnSFTPRequestFileHashByHandle { add { FOnSFTPRequestFileHashByHandle += value; } remove { FOnSFTPRequestFileHashByHandle -= value; } }
		public event TElSFTPServerRequestHomeDirectoryEvent OnSFTPRequestHomeDirectory { add { FOnSFTPRequestHomeDirectory += value; } remove { FOnSFTPRequestHomeDirectory -= value; } }
		public event TElSFTPServerRequestStatVFSEvent OnSFTPRequestStatVFS { add { FOnSFTPRequestStatVFS += value; } remove { FOnSFTPRequestStatVFS -= value; } }
		public event TElSFTPServerReturnPathEvent OnSFTPRequestTempFolder { add { FOnSFTPRequestTempFolder += value; } remove { FOnSFTPRequestTempFolder -= value; } }
		public event TElSFTPServerSendVendorIDEvent OnSFTPSendVendorID { add { FOnSFTPSendVendorID += value; } remove { FOnSFTPSendVendorID -= value; } }
		public event TElSFTPServerSetAttributesEvent OnSFTPSetAttributes { add { FOnSFTPSetAttributes += value; } remove { FOnSFTPSetAttributes -= value; } }
		public event TElSFTPServerSetAttributes2Event OnSFTPSetAttributes2 { add { FOnSFTPSetAttributes2 += value; } remove { FOnSFTPSetAttributes2 -= value; } }
		public event TElSFTPServerTextSeekEvent OnSFTPTextSeek { add { FOnSFTPTextSeek += value; } remove { FOnSFTPTextSeek -= value; } }
		public event TElSFTPServerWriteEvent OnSFTPWriteFile { add { FOnSFTPWriteFile += value; } remove { FOnSFTPWriteFile -= value; } }
	}
}
