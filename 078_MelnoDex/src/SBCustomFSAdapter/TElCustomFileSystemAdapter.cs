using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Text.RegularExpressions;
using SBUtils;
using SBStringList;

namespace SBCustomFSAdapter
{
	/// <summary>
	/// Base of the file-system adapters through which archives, stores and servers reach files.
	/// Descendants open and close handles (DoOpenFile/DoCloseFile) and answer the file operations;
	/// the base keeps the handles it opened so that CloseAllFiles can close them, lists folders by
	/// mask and joins the base path. Results are 0 or a VFS error code (SB_VFS_ERROR_*).
	/// </summary>
	[ToolboxItem(false)]
	public abstract class TElCustomFileSystemAdapter : TSBComponentBase
	{
		protected internal string FBasePath = "";
		protected internal bool FCaseSensitive;
		protected internal char FPathSeparator = System.IO.Path.DirectorySeparatorChar;
		protected internal char FPathSeparator2 = System.IO.Path.DirectorySeparatorChar == '/' ? '\\' : '/';
		protected internal ArrayList FOpenedFiles = new ArrayList();

		public TElCustomFileSystemAdapter() : base()
		{
		}

		public TElCustomFileSystemAdapter(IContainer AOwner) : this()
		{
		}

		public override void Destroy()
		{
			CloseAllFiles();
			base.Destroy();
		}

		protected internal abstract int DoOpenFile(string Path, uint OpenMode, TSBFileShareMode ShareMode, ref object FileHandle);

		protected internal abstract void DoCloseFile(object FileHandle);

		/// <summary>Forgets a handle without closing it.</summary>
		protected internal virtual void ReleaseHandle(object FileHandle)
		{
			lock (FOpenedFiles)
				FOpenedFiles.Remove(FileHandle);
		}

		/// <summary>
		/// Adds to List an entry for each name in Path that matches one of MaskList (or the regular
		/// expression, when given); FullName is relative to the folder where the walk started.
		/// </summary>
		protected internal abstract bool CollectDirectoryEntries(string Path, string SubPath, string RegexValue, TElStringList MaskList, bool Recursive, ArrayList List);

		/// <summary>Joins BasePath and a path given with either separator.</summary>
		public virtual string AdjustPath(string Path)
		{
			string Result = Path == null ? "" : Path;
			if (FPathSeparator2 != 0)
				Result = Result.Replace(FPathSeparator2, FPathSeparator);
			if (!string.IsNullOrEmpty(FBasePath))
			{
				string B = FBasePath.Replace(FPathSeparator2, FPathSeparator).TrimEnd(FPathSeparator);
				Result = B + FPathSeparator + Result.TrimStart(FPathSeparator);
			}
			return Result;
		}

		public abstract TElCustomFileSystemAdapter Clone();

		public int FileOpen(string Path, uint OpenMode, TSBFileShareMode ShareMode, ref object FileHandle)
		{
			FileHandle = null;
			int Result = DoOpenFile(Path, OpenMode, ShareMode, ref FileHandle);
			if (Result == 0 && FileHandle != null)
				lock (FOpenedFiles)
					FOpenedFiles.Add(FileHandle);
			return Result;
		}

		public void FileClose(object FileHandle)
		{
			if (FileHandle == null)
				return;
			ReleaseHandle(FileHandle);
			DoCloseFile(FileHandle);
		}

		/// <summary>Closes every handle this adapter opened and did not close yet.</summary>
		public void CloseAllFiles()
		{
			object[] Handles;
			lock (FOpenedFiles)
			{
				Handles = FOpenedFiles.ToArray();
				FOpenedFiles.Clear();
			}
			foreach (object H in Handles)
			{
				try
				{
					DoCloseFile(H);
				}
				catch (ObjectDisposedException)
				{
				}
			}
		}

		/// <summary>Opens the file and hands back a stream over it; the caller closes the stream.</summary>
		public abstract int GetFileStream(string Path, uint OpenMode, TSBFileShareMode ShareMode, ref Stream FileStream);

		public abstract bool FileExists(string Path);

		public abstract bool DirectoryExists(string Path);

		public abstract int FileDelete(string Path);

		public abstract int FileMove(string FromName, string ToName);

		public virtual int FileCopy(string FromName, string ToName)
		{
			Stream Src = null, Dst = null;
			int Result = GetFileStream(FromName, (uint)TSBFileOpenMode.foRead, TSBFileShareMode.fsmRead, ref Src);
			if (Result != 0)
				return Result;
			try
			{
				Result = GetFileStream(ToName, (uint)TSBFileOpenMode.foCreate, TSBFileShareMode.fsmNone, ref Dst);
				if (Result != 0)
					return Result;
				try
				{
					Src.CopyTo(Dst);
				}
				finally
				{
					Dst.Close();
				}
			}
			finally
			{
				Src.Close();
			}
			return 0;
		}

		public abstract int DirectoryRemove(string Path);

		public abstract int DirectoryMake(string Path);

		/// <summary>Reads up to Size bytes; on failure returns 0 and sets ErrorCode.</summary>
		public abstract int FileRead(object FileHandle, byte[] Buffer, int Index, int Size, ref int ErrorCode);

		public abstract int FileWrite(object FileHandle, byte[] Buffer, int Index, int Size, ref int ErrorCode);

		public abstract long FileSeek(object FileHandle, long Position, TSBFileSeekOrigin Origin);

		public abstract void FileSetSize(object FileHandle, long NewSize);

		public abstract long FileGetSize(object FileHandle);

		public abstract long FileGetPosition(object FileHandle);

		public abstract int GetEntryInformation(string Path, TElVFSEntryInformation EntryInfo);

		/// <summary>InfoFlags: 1 attributes, 2 modification time, 4 creation time, 8 access time.</summary>
		public abstract int SetEntryInformation(string Path, TElVFSEntryInformation EntryInfo, int InfoFlags);

		public virtual int WriteFileTag(string Path, string TagName, string TagValue)
		{
			return __Global.SB_VFS_ERROR_NOT_SUPPORTED;
		}

		public virtual int ReadFileTag(string Path, string TagName, ref string TagValue)
		{
			return __Global.SB_VFS_ERROR_NOT_SUPPORTED;
		}

		public virtual int DeleteFileTag(string Path, string TagName)
		{
			return __Global.SB_VFS_ERROR_NOT_SUPPORTED;
		}

		public virtual bool IsAccessible()
		{
			return true;
		}

		public abstract string GetFullPath(string FileName);

		public virtual string GetDirectoryName(string Path)
		{
			if (string.IsNullOrEmpty(Path))
				return "";
			int I = Path.LastIndexOf(FPathSeparator);
			if (FPathSeparator2 != 0)
				I = Math.Max(I, Path.LastIndexOf(FPathSeparator2));
			return I < 0 ? "" : Path.Substring(0, I);
		}

		public int FileGetTimes(string Path, ref DateTime CreationTime, ref DateTime ModificationTime, ref DateTime LastAccessTime)
		{
			TElVFSEntryInformation Info = new TElVFSEntryInformation();
			int Result = GetEntryInformation(Path, Info);
			if (Result == 0)
			{
				CreationTime = Info.DateCreated;
				ModificationTime = Info.DateModified;
				LastAccessTime = Info.DateAccessed;
			}
			return Result;
		}

		public int FileSetTimes(string Path, DateTime CreationTime, DateTime ModificationTime, DateTime LastAccessTime)
		{
			TElVFSEntryInformation Info = new TElVFSEntryInformation();
			Info.DateCreated = CreationTime;
			Info.DateModified = ModificationTime;
			Info.DateAccessed = LastAccessTime;
			return SetEntryInformation(Path, Info, 2 | 4 | 8);
		}

		/// <summary>
		/// Lists Path: Mask holds one or more masks separated by ';' ('*' and '?'); a mask that
		/// starts with "regex:" is a regular expression.
		/// </summary>
		public int EnumDirectoryEntries(string Path, string Mask, bool Recursive, out TElVFSEntryInformationList List)
		{
			List = new TElVFSEntryInformationList();
			if (!IsAccessible())
				return __Global.SB_VFS_ERROR_NOT_ACCESSIBLE;
			if (!DirectoryExists(Path))
				return __Global.SB_VFS_ERROR_PATH_NOT_FOUND;
			string RegexValue = "";
			TElStringList Masks = new TElStringList();
			if (Mask != null && Mask.StartsWith("regex:"))
				RegexValue = Mask.Substring(6);
			else
				foreach (string M in (string.IsNullOrEmpty(Mask) ? "*" : Mask).Split(';'))
					if (M.Length > 0)
						Masks.Add(M);
			ArrayList Found = new ArrayList();
			if (!CollectDirectoryEntries(Path, "", RegexValue, Masks, Recursive, Found))
				return __Global.SB_VFS_ERROR_GENERAL;
			List.AddRange(Found);
			return 0;
		}

		/// <summary>True if Name matches Mask ('*' any run, '?' one character; ';' separates masks).</summary>
		public bool NameMatchesMask(string Name, string Mask)
		{
			if (string.IsNullOrEmpty(Mask))
				return true;
			foreach (string M in Mask.Split(';'))
			{
				if (M.Length == 0)
					continue;
				if (M == "*" || M == "*.*")
					return true;
				string Pattern = "^" + Regex.Escape(M).Replace("\\*", ".*").Replace("\\?", ".") + "$";
				if (Regex.IsMatch(Name == null ? "" : Name, Pattern, FCaseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase))
					return true;
			}
			return false;
		}

		public string BasePath { get { return FBasePath; } set { FBasePath = value == null ? "" : value; } }

		public bool CaseSensitive { get { return FCaseSensitive; } set { FCaseSensitive = value; } }

		public char PathSeparator { get { return FPathSeparator; } set { FPathSeparator = value; } }

		public char PathSeparator2 { get { return FPathSeparator2; } set { FPathSeparator2 = value; } }
	}
}
