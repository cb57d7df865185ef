namespace SBCustomFSAdapter
{
	/// <summary>Results of the adapter's file operations: 0 is success, else an SB_VFS_ERROR_* code.</summary>
	public static class TSBFileSystemResult
	{
		public const int fsrSuccess = 0;
	}
}
