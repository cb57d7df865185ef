namespace SBCustomFSAdapter
{
	/// <summary>
	/// Open-mode bits of FileOpen and GetFileStream: 1 read, 2 write, 4 create (truncating),
	/// 8 append, 16 truncate an existing file.
	/// </summary>
	public enum TSBFileOpenMode
	{
		foRead = 1,
		foWrite = 2,
		foCreate = 4,
		foAppend = 8,
		foTruncate = 16
	}
}
