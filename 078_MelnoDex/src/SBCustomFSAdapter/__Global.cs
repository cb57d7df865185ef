using System;
using System.IO;

namespace SBCustomFSAdapter
{
	public static class __Global
	{
		/// <summary>VFS error codes: the base plus the matching Win32 error number.</summary>
		public const int SB_VFS_ERROR_BASE = 103424;
		public const int SB_VFS_ERROR_FILE_NOT_FOUND = 103426;
		public const int SB_VFS_ERROR_PATH_NOT_FOUND = 103427;
		public const int SB_VFS_ERROR_ACCESS_DENIED = 103429;
		public const int SB_VFS_ERROR_WRITE_FAULT = 103453;
		public const int SB_VFS_ERROR_READ_FAULT = 103454;
		public const int SB_VFS_ERROR_GENERAL_FAILURE = 103455;
		public const int SB_VFS_ERROR_NOT_SUPPORTED = 103474;
		public const int SB_VFS_ERROR_FILE_EXISTS = 103504;
		public const int SB_VFS_ERROR_DIR_NOT_EMPTY = 103569;
		public const int SB_VFS_ERROR_ALREADY_EXISTS = 103607;
		public const int SB_VFS_ERROR_GENERAL = 104448;
		public const int SB_VFS_ERROR_NOT_ACCESSIBLE = 104536;

		/// <summary>Turns an exception of a file operation into a VFS error code.</summary>
		public static int ExceptionToVFSError(Exception E)
		{
			if (E is FileNotFoundException)
				return SB_VFS_ERROR_FILE_NOT_FOUND;
			if (E is DirectoryNotFoundException)
				return SB_VFS_ERROR_PATH_NOT_FOUND;
			if (E is UnauthorizedAccessException || E is System.Security.SecurityException)
				return SB_VFS_ERROR_ACCESS_DENIED;
			if (E is NotSupportedException)
				return SB_VFS_ERROR_NOT_SUPPORTED;
			return SB_VFS_ERROR_GENERAL_FAILURE;
		}

		public static string VFSErrorToString(int ErrorCode)
		{
			switch (ErrorCode)
			{
				case SB_VFS_ERROR_FILE_NOT_FOUND: return "File not found";
				case SB_VFS_ERROR_PATH_NOT_FOUND: return "Path not found";
				case SB_VFS_ERROR_ACCESS_DENIED: return "Access denied";
				case SB_VFS_ERROR_READ_FAULT: return "Read error";
				case SB_VFS_ERROR_WRITE_FAULT: return "Write error";
				case SB_VFS_ERROR_NOT_SUPPORTED: return "Operation not supported";
				case SB_VFS_ERROR_FILE_EXISTS:
				case SB_VFS_ERROR_ALREADY_EXISTS: return "File already exists";
				case SB_VFS_ERROR_DIR_NOT_EMPTY: return "Directory is not empty";
				case SB_VFS_ERROR_NOT_ACCESSIBLE: return "File system is not accessible";
				default: return "File system error " + ErrorCode.ToString();
			}
		}

		public static void RaiseVFSAdapterError(int ErrorCode, string Path)
		{
			if (ErrorCode != 0)
				throw new EElVFSAdapterError(ErrorCode, VFSErrorToString(ErrorCode) + ": " + Path);
		}

		public static void RaiseVFSAdapterErrorEx(TElCustomFileSystemAdapter Adapter, int ErrorCode, string Path)
		{
			RaiseVFSAdapterError(ErrorCode, Adapter != null ? Adapter.GetFullPath(Path) : Path);
		}
	}
}
