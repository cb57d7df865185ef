namespace SBSftpCommon
{
	/// <summary>
	/// Extension names of the SFTP drafts and OpenSSH, and the conversions of request fields.
	/// </summary>
	public static class __Global
	{
		static byte[] B(string S) => SBUtils.__Global.BytesOfString(S);

		public static readonly byte[] SSH_EXT_NEWLINE = B("newline");
		public static readonly byte[] SSH_EXT_SUPPORTED = B("supported");
		public static readonly byte[] SSH_EXT_SUPPORTED2 = B("supported2");
		public static readonly byte[] SSH_EXT_VERSIONS = B("versions");
		public static readonly byte[] SSH_EXT_VERSION_SELECT = B("version-select");
		public static readonly byte[] SSH_EXT_FILENAME_CHARSET = B("filename-charset");
		public static readonly byte[] SSH_EXT_FILENAME_TRANSLATION_CONTROL = B("filename-translation-control");
		public static readonly byte[] SSH_EXT_VENDOR_ID = B("vendor-id");
		public static readonly byte[] SSH_EXT_TEXTSEEK = B("text-seek");
		public static readonly byte[] SSH_EXT_CHECK_FILE_NAME = B("check-file-name");
		public static readonly byte[] SSH_EXT_CHECK_FILE_HANDLE = B("check-file-handle");
		public static readonly byte[] SSH_EXT_SPACE_AVAILABLE = B("space-available");
		public static readonly byte[] SSH_EXT_STATVFS = B("statvfs@openssh.com");
		public static readonly byte[] SSH_EXT_COPY_FILE = B("copy-file");
		public static readonly byte[] SSH_EXT_COPY_DATA = B("copy-data");
		public static readonly byte[] SSH_EXT_HOME_DIRECTORY = B("home-directory");
		public static readonly byte[] SSH_EXT_GET_TEMP_FOLDER = B("get-temp-folder");
		public static readonly byte[] SSH_EXT_MAKE_TEMP_FOLDER = B("make-temp-folder");

		/// <summary>
		/// The realpath control byte of version 6 (1 no check, 2 stat if present, 3 stat always);
		/// 0, sent by earlier versions, asks for no check.
		/// </summary>
		public static TSBSftpRealpathControl ByteToRealPathControl(byte Value)
		{
			switch (Value)
			{
				case 2: return TSBSftpRealpathControl.sbsrcObtainResultPath;
				case 3: return TSBSftpRealpathControl.sbsrcCheckPathIsDirectory;
				default: return TSBSftpRealpathControl.sbsrcNoCheck;
			}
		}

		/// <summary>
		/// Rename flags of version 5 and later: 1 overwrite, 2 atomic, 4 native.
		/// </summary>
		public static int UInt32ToRenameFlags(uint Value) => (int)(Value & 7);

		/// <summary>
		/// The lock mask of a block request, passed on as the access bits it names.
		/// </summary>
		public static int UInt32ToFileOpenAccess(uint Value) => (int)Value;
	}
}
