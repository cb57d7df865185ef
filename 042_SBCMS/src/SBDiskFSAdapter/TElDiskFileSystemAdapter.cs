using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Text.RegularExpressions;
using SBCustomFSAdapter;
using SBStringList;

namespace SBDiskFSAdapter
{
	/// <summary>
	/// The adapter over the local disk: handles are FileStreams, paths are joined to BasePath.
	/// </summary>
	[ToolboxItem(true)]
	public class TElDiskFileSystemAdapter : TElCustomFileSystemAdapter
	{
		public TElDiskFileSystemAdapter() : base()
		{
		}

		public TElDiskFileSystemAdapter(IContainer AOwner) : base(AOwner)
		{
		}

		protected static int Guard(Action A)
		{
			try
			{
				A();
				return 0;
			}
			catch (Exception E)
			{
				if (E is IOException || E is UnauthorizedAccessException || E is NotSupportedException || E is ArgumentException || E is System.Security.SecurityException)
					return SBCustomFSAdapter.__Global.ExceptionToVFSError(E);
				throw;
			}
		}

		/// <summary>Open-mode bits are taken in the order 16, 8, 4, then the read/write pair.</summary>
		protected internal override int DoOpenFile(string Path, uint OpenMode, TSBFileShareMode ShareMode, ref object FileHandle)
		{
			bool Read = (OpenMode & 1u) != 0;
			FileMode Mode = FileMode.Open;
			FileAccess Access = FileAccess.Read;
			if ((OpenMode & 16u) != 0)
				Mode = (OpenMode & 4u) != 0 ? FileMode.Create : FileMode.Truncate;
			else if ((OpenMode & 8u) != 0)
				Mode = FileMode.Append;
			else if ((OpenMode & 4u) != 0)
				Mode = FileMode.Create;
			else if ((OpenMode & 2u) != 0 && !Read)
				Mode = FileMode.OpenOrCreate;
			if ((OpenMode & 30u) != 0)
				Access = Read && Mode != FileMode.Append ? FileAccess.ReadWrite : FileAccess.Write;
			FileShare Share = FileShare.None;
			if (((int)ShareMode & 1) != 0)
				Share |= FileShare.Read;
			if (((int)ShareMode & 2) != 0)
				Share |= FileShare.Write;
			if (((int)ShareMode & 4) != 0)
				Share |= FileShare.Delete;
			string Real = AdjustPath(Path);
			object H = null;
			int Result = Guard(() => H = new FileStream(Real, Mode, Access, Share));
			FileHandle = H;
			return Result;
		}

		protected internal override void DoCloseFile(object FileHandle)
		{
			Stream S = FileHandle as Stream;
			if (S != null)
				S.Close();
		}

		public override TElCustomFileSystemAdapter Clone()
		{
			TElDiskFileSystemAdapter Result = new TElDiskFileSystemAdapter();
			Result.BasePath = FBasePath;
			Result.CaseSensitive = FCaseSensitive;
			Result.PathSeparator = FPathSeparator;
			Result.PathSeparator2 = FPathSeparator2;
			return Result;
		}

		public override int GetFileStream(string Path, uint OpenMode, TSBFileShareMode ShareMode, ref Stream FileStream)
		{
			object H = null;
			int Result = FileOpen(Path, OpenMode, ShareMode, ref H);
			FileStream = Result == 0 ? H as Stream : null;
			return Result;
		}

		public override bool FileExists(string Path)
		{
			return File.Exists(AdjustPath(Path));
		}

		public override bool DirectoryExists(string Path)
		{
			return Directory.Exists(AdjustPath(Path));
		}

		public override int FileDelete(string Path)
		{
			string Real = AdjustPath(Path);
			if (!File.Exists(Real))
				return SBCustomFSAdapter.__Global.SB_VFS_ERROR_FILE_NOT_FOUND;
			return Guard(() => File.Delete(Real));
		}

		public override int FileMove(string FromName, string ToName)
		{
			string From = AdjustPath(FromName), To = AdjustPath(ToName);
			if (Directory.Exists(From))
				return Guard(() => Directory.Move(From, To));
			if (!File.Exists(From))
				return SBCustomFSAdapter.__Global.SB_VFS_ERROR_FILE_NOT_FOUND;
			return Guard(() => File.Move(From, To));
		}

		public override int DirectoryRemove(string Path)
		{
			string Real = AdjustPath(Path);
			if (!Directory.Exists(Real))
				return SBCustomFSAdapter.__Global.SB_VFS_ERROR_PATH_NOT_FOUND;
			if (Directory.GetFileSystemEntries(Real).Length > 0)
				return SBCustomFSAdapter.__Global.SB_VFS_ERROR_DIR_NOT_EMPTY;
			return Guard(() => Directory.Delete(Real));
		}

		public override int DirectoryMake(string Path)
		{
			string Real = AdjustPath(Path);
			if (Directory.Exists(Real) || File.Exists(Real))
				return SBCustomFSAdapter.__Global.SB_VFS_ERROR_ALREADY_EXISTS;
			return Guard(() => Directory.CreateDirectory(Real));
		}

		public override int FileRead(object FileHandle, byte[] Buffer, int Index, int Size, ref int ErrorCode)
		{
			int Read = 0;
			ErrorCode = Guard(() => Read = ((Stream)FileHandle).Read(Buffer, Index, Size));
			if (ErrorCode != 0)
				ErrorCode = SBCustomFSAdapter.__Global.SB_VFS_ERROR_READ_FAULT;
			return Read;
		}

		public override int FileWrite(object FileHandle, byte[] Buffer, int Index, int Size, ref int ErrorCode)
		{
			ErrorCode = Guard(() => ((Stream)FileHandle).Write(Buffer, Index, Size));
			if (ErrorCode != 0)
			{
				ErrorCode = SBCustomFSAdapter.__Global.SB_VFS_ERROR_WRITE_FAULT;
				return 0;
			}
			return Size;
		}

		public override long FileSeek(object FileHandle, long Position, TSBFileSeekOrigin Origin)
		{
			return ((Stream)FileHandle).Seek(Position, (SeekOrigin)(int)Origin);
		}

		public override void FileSetSize(object FileHandle, long NewSize)
		{
			((Stream)FileHandle).SetLength(NewSize);
		}

		public override long FileGetSize(object FileHandle)
		{
			return ((Stream)FileHandle).Length;
		}

		public override long FileGetPosition(object FileHandle)
		{
			return ((Stream)FileHandle).Position;
		}

		protected static void FillInfo(FileSystemInfo FI, TElVFSEntryInformation EntryInfo)
		{
			EntryInfo.Name = FI.Name;
			EntryInfo.FullName = FI.Name;
			bool IsDir = (FI.Attributes & FileAttributes.Directory) != 0;
			EntryInfo.FileType = IsDir ? TSBFileType.ftDirectory : TSBFileType.ftFile;
			EntryInfo.Size = IsDir ? 0 : ((FileInfo)FI).Length;
			EntryInfo.Attributes = (int)FI.Attributes & 0x37;
			EntryInfo.DateCreated = FI.CreationTimeUtc;
			EntryInfo.DateModified = FI.LastWriteTimeUtc;
			EntryInfo.DateAccessed = FI.LastAccessTimeUtc;
		}

		public override int GetEntryInformation(string Path, TElVFSEntryInformation EntryInfo)
		{
			string Real = AdjustPath(Path);
			FileSystemInfo FI;
			if (File.Exists(Real))
				FI = new FileInfo(Real);
			else if (Directory.Exists(Real))
				FI = new DirectoryInfo(Real);
			else
				return SBCustomFSAdapter.__Global.SB_VFS_ERROR_FILE_NOT_FOUND;
			return Guard(() => FillInfo(FI, EntryInfo));
		}

		public override int SetEntryInformation(string Path, TElVFSEntryInformation EntryInfo, int InfoFlags)
		{
			string Real = AdjustPath(Path);
			FileSystemInfo FI;
			if (File.Exists(Real))
				FI = new FileInfo(Real);
			else if (Directory.Exists(Real))
				FI = new DirectoryInfo(Real);
			else
				return SBCustomFSAdapter.__Global.SB_VFS_ERROR_FILE_NOT_FOUND;
			return Guard(() =>
			{
				if ((InfoFlags & 1) != 0 && FI is FileInfo)
					FI.Attributes = (FileAttributes)(EntryInfo.Attributes & 0x27) | (EntryInfo.Attributes == 0 ? FileAttributes.Normal : 0);
				if ((InfoFlags & 2) != 0)
					FI.LastWriteTimeUtc = EntryInfo.DateModified;
				if ((InfoFlags & 4) != 0)
					FI.CreationTimeUtc = EntryInfo.DateCreated;
				if ((InfoFlags & 8) != 0)
					FI.LastAccessTimeUtc = EntryInfo.DateAccessed;
			});
		}

		[System.Runtime.InteropServices.DllImport("libc", SetLastError = true)]
		static extern int setxattr(string path, string name, byte[] value, UIntPtr size, int flags);
		[System.Runtime.InteropServices.DllImport("libc", SetLastError = true)]
		static extern IntPtr getxattr(string path, string name, byte[] value, UIntPtr size);
		[System.Runtime.InteropServices.DllImport("libc", SetLastError = true)]
		static extern int removexattr(string path, string name);
		[System.Runtime.InteropServices.DllImport("libc", SetLastError = true)]
		static extern IntPtr listxattr(string path, byte[] list, UIntPtr size);

		/// <summary>An errno of the xattr calls as a VFS error: ENOTSUP, ENOENT, ENODATA (no such tag).</summary>
		static int XAttrError()
		{
			int E = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
			return E == 95 ? SBCustomFSAdapter.__Global.SB_VFS_ERROR_NOT_SUPPORTED : E == 2 ? SBCustomFSAdapter.__Global.SB_VFS_ERROR_PATH_NOT_FOUND :
				E == 61 ? SBCustomFSAdapter.__Global.SB_VFS_ERROR_FILE_NOT_FOUND : SBCustomFSAdapter.__Global.SB_VFS_ERROR_GENERAL_FAILURE;
		}

		/// <summary>File tags are the file's extended attributes: "user." and the tag name, the value in UTF-8.</summary>
		public override int WriteFileTag(string Path, string TagName, string TagValue)
		{
			byte[] V = System.Text.Encoding.UTF8.GetBytes(TagValue ?? "");
			return setxattr(AdjustPath(Path), "user." + TagName, V, (UIntPtr)V.Length, 0) == 0 ? 0 : XAttrError();
		}

		public override int ReadFileTag(string Path, string TagName, ref string TagValue)
		{
			string Real = AdjustPath(Path);
			long N = (long)getxattr(Real, "user." + TagName, null, UIntPtr.Zero);
			byte[] V = new byte[N < 0 ? 0 : N];
			if (N < 0 || (N = (long)getxattr(Real, "user." + TagName, V, (UIntPtr)V.Length)) < 0)
				return XAttrError();
			TagValue = System.Text.Encoding.UTF8.GetString(V, 0, (int)N);
			return 0;
		}

		public override int DeleteFileTag(string Path, string TagName)
		{
			return removexattr(AdjustPath(Path), "user." + TagName) == 0 ? 0 : XAttrError();
		}

		/// <summary>The copy takes the source's tags along, as a move keeps them (where the file system has none, the bytes alone).</summary>
		public override int FileCopy(string FromName, string ToName)
		{
			int Result = base.FileCopy(FromName, ToName);
			string From = AdjustPath(FromName), Value = null;
			long N = Result == 0 ? (long)listxattr(From, null, UIntPtr.Zero) : -1;
			byte[] L = new byte[N < 0 ? 0 : N];
			if (N > 0 && (long)listxattr(From, L, (UIntPtr)L.Length) < 0)
				return XAttrError();
			foreach (string Name in System.Text.Encoding.UTF8.GetString(L).Split('\0'))
				if (Result == 0 && Name.StartsWith("user.") && (Result = ReadFileTag(FromName, Name.Substring(5), ref Value)) == 0)
					Result = WriteFileTag(ToName, Name.Substring(5), Value);
			return Result;
		}

		public override string GetFullPath(string FileName)
		{
			return System.IO.Path.GetFullPath(AdjustPath(FileName));
		}

		protected internal override bool CollectDirectoryEntries(string Path, string SubPath, string RegexValue, TElStringList MaskList, bool Recursive, ArrayList List)
		{
			DirectoryInfo Dir = new DirectoryInfo(AdjustPath(Path));
			if (!Dir.Exists)
				return false;
			Regex R = string.IsNullOrEmpty(RegexValue) ? null : new Regex(RegexValue);
			foreach (FileSystemInfo FI in Dir.GetFileSystemInfos())
			{
				bool Match = R != null ? R.IsMatch(FI.Name) : false;
				if (R == null)
					for (int i = 0; i < MaskList.Count && !Match; i++)
						Match = NameMatchesMask(FI.Name, MaskList.get_Strings(i));
				if (Match)
				{
					TElVFSEntryInformation Info = new TElVFSEntryInformation();
					FillInfo(FI, Info);
					Info.FullName = string.IsNullOrEmpty(SubPath) ? FI.Name : SubPath + FPathSeparator + FI.Name;
					List.Add(Info);
				}
			}
			if (Recursive)
				foreach (DirectoryInfo Sub in Dir.GetDirectories())
					CollectDirectoryEntries(Path + FPathSeparator + Sub.Name, string.IsNullOrEmpty(SubPath) ? Sub.Name : SubPath + FPathSeparator + Sub.Name, RegexValue, MaskList, true, List);
			return true;
		}
	}
}
