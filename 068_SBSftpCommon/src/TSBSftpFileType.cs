namespace SBSftpCommon
{
	/// <summary>
	/// File types of SFTP version 4 and later; the wire byte is the value plus one.
	/// </summary>
	public enum TSBSftpFileType
	{
		ftRegular,
		ftDirectory,
		ftSymbolicLink,
		ftSpecial,
		ftUnknown,
		ftSocket,
		ftCharDevice,
		ftBlockDevice,
		ftFIFO,
		sbftUnknown = ftUnknown
	}

	/// <summary>
	/// The control byte of a version 6 realpath request: no check, stat if the path exists, or
	/// stat always (the request fails when the path is missing).
	/// </summary>
	public enum TSBSftpRealpathControl
	{
		sbsrcNoCheck,
		sbsrcObtainResultPath,
		sbsrcCheckPathIsDirectory
	}

	/// <summary>
	/// The operation that a multi-file transfer reports in its events.
	/// </summary>
	public enum TSBSftpFileOperation
	{
		sfoDownloadFile,
		sfoUploadFile,
		sfoDeleteFile,
		sfoMakeDirectory
	}
}
