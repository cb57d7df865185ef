/*
 * Adapts a SolFS storage object to the generic file-system adapter interface. Most operations
 * first check IsAccessible, map the caller's path through AdjustPath, call the storage, and turn
 * ESolFSError codes into adapter error numbers with __Global.SolFSErrorToVFSError. Open files are
 * TElSolFSFileStream objects passed around as untyped handles, and the read, write, seek and size
 * methods act only on SolFSStream handles. Directory listings and entry lookups run
 * FindFirst/FindNext/FindClose over a StorageSearch record and copy its fields into
 * TElVFSEntryInformation through CopyEntryInfo. File tags are kept either as native storage tags
 * or, when too large, as a named stream beside the file, with tag names escaped by EncodeTagName.
 */
using System;
using _TSBFileShareMode = SBCustomFSAdapter.TSBFileShareMode;
using _TElCustomFileSystemAdapter = SBCustomFSAdapter.TElCustomFileSystemAdapter;
using _TElVFSEntryInformation = SBCustomFSAdapter.TElVFSEntryInformation;
using _TSBFileSeekOrigin = SBCustomFSAdapter.TSBFileSeekOrigin;
namespace SBSolFSAdapter
{

	using System.Collections;
	using System.ComponentModel;
	using System.Text;
	using System.Text.RegularExpressions;

	using SBCustomFSAdapter;
	using CBFS_Storage;
	using System.IO;
    using SBStringList;
	using SBUtils;

	/// <summary>
	/// Represents the SolFS adapter.
	/// </summary>
	[ToolboxItem(true)]
	public class TElSolidFileSystemAdapter : TElCustomFileSystemAdapter
	{
		/// <summary>
		/// The storage every operation works on; it is set through the Storage property so that
		/// PathSeparator follows it, and Clone shares the same instance.
		/// </summary>
		protected internal CBFS_Storage.SolFSStorage FStorage;
		/// <summary>
		/// Copies one search result into EntryInfo and translates storage attribute bits to entry
		/// bits: 64 to 1, 128 to 32, 256 to 2, 512 to 4 and 32 to 64, so storage attributes 64|512
		/// give Attributes 5. Storage bit 2 selects ftDirectory and anything else selects ftFile.
		/// AccessMode and OwnerName are always reset to 0 and empty, and FullName is left for the
		/// caller to set.
		/// </summary>
		protected internal void CopyEntryInfo(StorageSearch SearchRec, TElVFSEntryInformation EntryInfo)
		{
			EntryInfo.Name = SearchRec.FileName;
			EntryInfo.Size = (long)SearchRec.FileSize;
			uint Attr = SearchRec.Attributes;
			EntryInfo.Attributes = 0;
			if ((Attr & 64u) != 0)
			{
				EntryInfo.Attributes |= 1;
			}
			if ((Attr & 128u) != 0)
			{
				EntryInfo.Attributes |= 32;
			}
			if ((Attr & 256u) != 0)
			{
				EntryInfo.Attributes |= 2;
			}
			if ((Attr & 512u) != 0)
			{
				EntryInfo.Attributes |= 4;
			}
			if ((Attr & 32u) != 0)
			{
				EntryInfo.Attributes |= 64;
			}
			if ((SearchRec.Attributes & 2u) != 0)
			{
				EntryInfo.FileType = TSBFileType.ftDirectory;
			}
			else
			{
				EntryInfo.FileType = TSBFileType.ftFile;
			}
			EntryInfo.DateAccessed = SearchRec.LastAccess;
			EntryInfo.DateCreated = SearchRec.Creation;
			EntryInfo.DateModified = SearchRec.Modification;
			EntryInfo.AccessMode = 0;
			EntryInfo.OwnerName = "";
		}
		/// <summary>
		/// Appends matching entries under Path to List, with FullName relative to the starting
		/// directory. With a regex, a single '*.*' pass filters names through it; otherwise one
		/// pass runs per mask in MaskList, so an entry matching two masks is added twice. Recursion
		/// descends into every subdirectory regardless of the masks. Example with separator '/':
		/// Path '/docs' lists 'a.txt' as 'a.txt', then recurses with Path '/docs/x' and SubPath
		/// 'x', which gives 'x/b.txt'. The method returns true.
		/// </summary>
		protected internal override bool CollectDirectoryEntries(string Path, string SubPath, string RegexValue, TElStringList MaskList, bool Recursive, ArrayList List)
		{
			bool result = true;

			StorageSearch SearchRec = new StorageSearch();
			Regex R = null;
			TElVFSEntryInformation EntryInfo;

			int i;
			int L = 0;
			string S = null;
			string RealPath = null;
			string NewSubPath;
			string FN;

			if (!SBStrUtils.__Global.StringIsEmpty(RegexValue))
			{
				R = new Regex(RegexValue);
				S = "*.*";
				L = 1;
			}
			else
			{
				L = MaskList.Count;
			}
			// The walk starts at the base-adjusted path (no trailing separator but the root's); the
			// recursive calls pass paths already adjusted.
			if (SBStrUtils.__Global.StringIsEmpty(SubPath))
			{
				Path = SBStrUtils.__Global.PathTrim(AdjustPath(Path));
			}

			i = 0;
			while (i != (L))
			{
				if (SBStrUtils.__Global.StringIsEmpty(RegexValue))
				{
					S = (string)MaskList[i];
				}
				if (Path == new String(PathSeparator, 1) || PathSeparator2 != 0 && Path == new string(PathSeparator2, 1))
				{
					RealPath = Path;
				}
				else
				{
					RealPath = Path + new String(PathSeparator, 1);
				}
				// The all-bits mask matches the one GetEntryInformation uses, unlike mask 2 for
				// subdirectories; FindClose follows the FindNext loop only when FindFirst
				// succeeded.
				if (FStorage.FindFirst(RealPath + S, 0xFFFFFFFFu, SearchRec))
				{
					do
					{
						FN = SearchRec.FileName;
						// '.' and '..' never enter the list; without a regex, every name the mask
						// returned is accepted.
						if ((SBStrUtils.__Global.StringIsEmpty(RegexValue) || R.IsMatch(SearchRec.FileName)) && FN != "." && FN != "..")
						{
							EntryInfo = new TElVFSEntryInformation();
							CopyEntryInfo(SearchRec, EntryInfo);
							List.Add(EntryInfo);
							if (!SBStrUtils.__Global.StringIsEmpty(SubPath))
							{
								EntryInfo.FullName = SubPath + new String(PathSeparator, 1) + EntryInfo.Name;
							}
							else
							{
								EntryInfo.FullName = EntryInfo.Name;
							}
						}
					}
					while (FStorage.FindNext(SearchRec));
					FStorage.FindClose(SearchRec);
				}
				i++;
			}

			// Subdirectories are found with attribute mask 2, the bit CopyEntryInfo reads as a
			// directory, using the separator-terminated RealPath left by the last mask iteration.
			if (Recursive && FStorage.FindFirst(RealPath + "*.*", 2u, SearchRec))
			{
				do
				{
					FN = SearchRec.FileName;
					if (FN != "." && FN != "..")
					{
						if (!SBStrUtils.__Global.StringIsEmpty(SubPath))
						{
							NewSubPath = SubPath + new String(PathSeparator, 1) + FN;
						}
						else
						{
							NewSubPath = FN;
						}
						// The non-empty SubPath keeps the recursive call from running AdjustPath
						// again on a path that is already adjusted.
						CollectDirectoryEntries(RealPath + FN, NewSubPath, RegexValue, MaskList, true, List);
					}
				}
				while (FStorage.FindNext(SearchRec));
				FStorage.FindClose(SearchRec);
			}
			return result;
		}
		/// <summary>
		/// Open-mode bits are checked in priority order 16 (with 4: created), 8, 4, then the 1/2 read-write
		/// combinations. A value with none of these bits set leaves FileMode and FileAccess at 0.
		/// </summary>
		protected internal override int DoOpenFile(string Path, uint OpenMode, _TSBFileShareMode ShareMode, ref object FileHandle)
		{
			string RealName;
			System.IO.FileMode FileMode = 0;
            System.IO.FileAccess FileAccess = 0;
			System.IO.FileShare FileShare = 0;
			if (FStorage == null)
			{
				// With no storage set, this returns 104536, the same code the other methods return
				// when IsAccessible fails.
				return 104536;
			}
			RealName = AdjustPath(Path);
			if ((OpenMode & 16u) != 0)
			{
				FileMode = (OpenMode & 4u) != 0 ? System.IO.FileMode.Create : System.IO.FileMode.Truncate;
				FileAccess = System.IO.FileAccess.Write;
			}
			else if ((OpenMode & 8u) != 0)
			{
				FileMode = System.IO.FileMode.Append;
				FileAccess = System.IO.FileAccess.Write;
			}
			else if ((OpenMode & 4u) != 0)
			{
				FileMode = System.IO.FileMode.Create;
				FileAccess = System.IO.FileAccess.Write;
			}
			else if ((OpenMode & 1u) != 0 && (OpenMode & 2u) == 0)
			{
				FileMode = System.IO.FileMode.Open;
				FileAccess = System.IO.FileAccess.Read;
			}
			else if ((OpenMode & 1u) == 0 && (OpenMode & 2u) != 0)
			{
				// The write bit alone opens for writing and creates the file when it is missing,
				// without truncating an existing one.
				FileMode = System.IO.FileMode.OpenOrCreate;
				FileAccess = System.IO.FileAccess.Write;
			}
			else if ((OpenMode & 1u) != 0 && (OpenMode & 2u) != 0)
			{
				FileMode = System.IO.FileMode.Open;
				FileAccess = System.IO.FileAccess.ReadWrite;
			}
			// An unmatched share mode leaves FileShare at None; deny-write is the same mode as allow-read.
			switch (ShareMode)
			{
				case _TSBFileShareMode.smDenyAll:
                    FileShare = System.IO.FileShare.None;
					break;
				case _TSBFileShareMode.smAllowRead:
                    FileShare = System.IO.FileShare.Read;
					break;
				case _TSBFileShareMode.smAllowAll:
                    FileShare = System.IO.FileShare.ReadWrite;
					break;
			}
			try
			{
                // The stream itself is the handle: GetFileStream casts it back and DoCloseFile
                // closes it. ESolFSError from the constructor becomes an adapter code, while other
                // exceptions propagate.
                FileHandle = new TElSolFSFileStream(FStorage, RealName, FileMode, FileAccess, FileShare);
				return 0;
			}
			catch (ESolFSError E)
			{
				return __Global.SolFSErrorToVFSError(E.ErrorCode);
			}
		}
		/// <summary>
		/// Closes the handle as a SolFSStream; for a TElSolFSFileStream, Close also calls the
		/// adapter's ReleaseHandle when that stream has an adapter set.
		/// </summary>
		protected internal override void DoCloseFile(object FileHandle)
		{
			if (FileHandle != null)
			{
				(FileHandle as SolFSStream).Close();
			}
		}
		/// <summary>
		/// Takes the storage's own separator so AdjustPath and the root checks agree with it; a
		/// null storage leaves the previous separator in place and makes IsAccessible false.
		/// </summary>
		protected internal void SetStorage(CBFS_Storage.SolFSStorage Value)
		{
			FStorage = Value;
			if (FStorage != null)
			{
				PathSeparator = FStorage.PathSeparator;
			}
		}
		protected internal override void ReleaseHandle(object FileHandle)
		{
			base.ReleaseHandle(FileHandle);
		}
		/// <summary>
		/// Builds a new adapter with the same settings that shares this storage. Storage is
		/// assigned last, so when it is non-null, PathSeparator ends up as the storage's separator
		/// and overrides the copied value.
		/// </summary>
		public override TElCustomFileSystemAdapter Clone()
		{
			TElSolidFileSystemAdapter Result = new TElSolidFileSystemAdapter();
			Result.BasePath = FBasePath;
			Result.CaseSensitive = FCaseSensitive;
			Result.PathSeparator = FPathSeparator;
			Result.PathSeparator2 = FPathSeparator2;
			Result.Storage = FStorage;
			return Result;
		}
		/// <summary>
		/// Opens through the inherited FileOpen and exposes the handle as a Stream; a non-zero
		/// result, or a handle that is not a TElSolFSFileStream, leaves FileStream null while the
		/// result code is still returned.
		/// </summary>
		public override int GetFileStream(string Path, uint OpenMode, TSBFileShareMode ShareMode, ref System.IO.Stream FileStream)
		{
			object FileHandle = null;
			int Result = FileOpen(Path, OpenMode, ShareMode, ref FileHandle);
			if (Result == 0 && FileHandle != null)
			{
				FileStream = FileHandle as TElSolFSFileStream;
			}
			else
			{
				FileStream = null;
			}
			return Result;
		}
		public override bool FileExists(string Path)
		{
			bool result;

			if (!IsAccessible())
			{
				return false;
			}

			try
			{
				result = FStorage.FileExists(AdjustPath(Path));
                return result;
			}
			catch (Exception E)
			{
				// DefaultExceptionHandler decides the outcome: true rethrows, and false turns any
				// failure into a plain false.
				if (SBUtils.__Global.DefaultExceptionHandler(E))
					throw;
				result = false;
				return result;
			}
		}
		/// <summary>
		/// The bare root separator counts as existing without a storage lookup; other paths are
		/// looked up with directory mask 2, and errors that DefaultExceptionHandler does not
		/// rethrow give false.
		/// </summary>
		public override bool DirectoryExists(string Path)
		{
			StorageSearch SearchRec = new StorageSearch();
			bool result;
			if (!IsAccessible())
			{
				return false;
			}

			if (Path == new String(PathSeparator, 1) || PathSeparator2 != 0 && Path == new string(PathSeparator2, 1))
			{
				result = true;
			}
			else
			{
				result = false;
				try
				{
					if (FStorage.FindFirst(AdjustPath(Path), 2u, SearchRec))
					{
						result = true;
						FStorage.FindClose(SearchRec);
					}
				}
				catch(Exception E)
				{
					if (SBUtils.__Global.DefaultExceptionHandler(E))
						throw;
				}
			}
			return result;
		}
		public override int FileDelete(string Path)
		{
			string RealName;

			if (!IsAccessible())
			{
				return 104536;
			}

			RealName = AdjustPath(Path);

			try
			{
				FStorage.DeleteFile(RealName);
				return 0;
			}
			catch(CBFS_Storage.ESolFSError E)
			{
				return __Global.SolFSErrorToVFSError(E.ErrorCode);
			}
		}
		public override int FileMove(string FromName, string ToName)
		{
			if (!IsAccessible())
			{
				return 104536;
			}

			try
			{
				FStorage.MoveFile(AdjustPath(FromName), AdjustPath(ToName));
				return 0;
			}
			catch(CBFS_Storage.ESolFSError E)
			{
				return __Global.SolFSErrorToVFSError(E.ErrorCode);
			}
		}
		public override int DirectoryRemove(string Path)
		{
			string RealName;

			if (!IsAccessible())
			{
				return 104536;
			}

			RealName = AdjustPath(Path);

			// DirectoryExists adjusts the path itself, so the raw path is passed here; a missing
			// directory gives 103427, the code SolFSErrorToVFSError returns for storage error -9.
			if (!DirectoryExists(Path))
			{
				return 103427;
			}

			try
			{
				FStorage.DeleteDirectory(RealName);
				return 0;
			}
			catch(CBFS_Storage.ESolFSError E)
			{
				return __Global.SolFSErrorToVFSError(E.ErrorCode);
			}
		}
		public override int DirectoryMake(string Path)
		{
			if (!IsAccessible())
			{
				return 104536;
			}

			// An existing directory counts as success, so repeated calls return 0.
			if (DirectoryExists(Path))
			{
				return 0;
			}

			try
			{
				FStorage.ForceCreateDirectories(AdjustPath(Path));
				return 0;
			}
			catch(CBFS_Storage.ESolFSError E)
			{
				return __Global.SolFSErrorToVFSError(E.ErrorCode);
			}
		}
		/// <summary>
		/// Returns the byte count from the stream's Read and reports failure through ErrorCode; a
		/// non-stream handle or a swallowed exception sets 103454 and returns 0.
		/// </summary>
		public override int FileRead(object FileHandle, byte[] Buffer, int Index, int Size, ref int ErrorCode)
		{
			ErrorCode = 0;
			if (!IsAccessible())
			{
				ErrorCode = 104536;
				return 0;
			}
			try
			{
				if (FileHandle is CBFS_Storage.SolFSStream)
				{
					return (FileHandle as CBFS_Storage.SolFSStream).Read(Buffer, Index, Size);
				}
				else
				{
					ErrorCode = 103454;
					return 0;
				}
			}
			catch (Exception E)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(E))
					throw;
				ErrorCode = 103454;
				return 0;
			}
		}
		/// <summary>
		/// A non-stream handle and both the inner and the outer catch set 103455 and return 0,
		/// unless DefaultExceptionHandler rethrows.
		/// </summary>
		public override int FileWrite(object FileHandle, byte[] Buffer, int Index, int Size, ref int ErrorCode)
		{
			ErrorCode = 0;
			if (!IsAccessible())
			{
				ErrorCode = 104536;
				return 0;
			}
			try
			{
				if (FileHandle is CBFS_Storage.SolFSStream)
				{
					try
					{
						(FileHandle as CBFS_Storage.SolFSStream).Write(Buffer, Index, Size);
						// A Write that does not throw is reported as writing all Size bytes.
						return Size;
					}
					catch(Exception E)
					{
						if (SBUtils.__Global.DefaultExceptionHandler(E))
							throw;
						ErrorCode = 103455;
						return 0;
					}
				}
				else
				{
					ErrorCode = 103455;
					return 0;
				}
			}
			catch (Exception E)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(E))
					throw;
				ErrorCode = 103455;
				return 0;
			}
		}
		/// <summary>
		/// Maps the origin, where any value other than current or end means begin, and returns the
		/// stream's new position. An inaccessible storage returns 104536; a non-stream handle or a
		/// swallowed exception returns 0.
		/// </summary>
		public override long FileSeek(object FileHandle, long Position, _TSBFileSeekOrigin Origin)
		{
			System.IO.SeekOrigin FileOrigin;
			if (!IsAccessible())
			{
				return 104536;
			}
			try
			{
				if (FileHandle is CBFS_Storage.SolFSStream)
				{
					switch (Origin)
					{
						case _TSBFileSeekOrigin.fsoFromCurrent:
                            FileOrigin = System.IO.SeekOrigin.Current;
							break;
						case _TSBFileSeekOrigin.fsoFromEnd:
                            FileOrigin = System.IO.SeekOrigin.End;
							break;
						default:
                            FileOrigin = System.IO.SeekOrigin.Begin;
							break;
					}
					return (FileHandle as CBFS_Storage.SolFSStream).Seek(Position, FileOrigin);
				}
				else
				{
					return 0;
				}
			}
			catch (Exception E)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(E))
					throw;
				return 0;
			}
		}
		/// <summary>
		/// An inaccessible storage or a handle that is not a SolFSStream is ignored without any
		/// signal.
		/// </summary>
		public override void FileSetSize(object FileHandle, long NewSize)
		{
			if (!IsAccessible())
			{
				return;
			}
			try
			{
				if (FileHandle is CBFS_Storage.SolFSStream)
				{
					(FileHandle as CBFS_Storage.SolFSStream).SetLength(NewSize);
				}
			}
			catch (Exception E)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(E))
					throw;
			}
		}
		/// <summary>
		/// -1 marks an inaccessible storage or a non-stream handle; FileGetPosition follows the
		/// same convention.
		/// </summary>
		public override long FileGetSize(object FileHandle)
		{
			if (!IsAccessible())
			{
				return -1;
			}
			if (FileHandle is CBFS_Storage.SolFSStream)
			{
				return (FileHandle as CBFS_Storage.SolFSStream).Length;
			}
			else
			{
				return -1;
			}
		}
		public override long FileGetPosition(object FileHandle)
		{
			if (!IsAccessible())
			{
				return -1;
			}
			if (FileHandle is CBFS_Storage.SolFSStream)
			{
				return (FileHandle as CBFS_Storage.SolFSStream).Position;
			}
			else
			{
				return -1;
			}
		}
		/// <summary>
		/// Looks up the exact adjusted path with the all-bits mask and fills EntryInfo; FullName is
		/// only the entry's own name, not a path. A miss gives 103426, the code
		/// SolFSErrorToVFSError uses for -8.
		/// </summary>
		public override int GetEntryInformation(string Path, TElVFSEntryInformation EntryInfo)
		{
			StorageSearch SearchRec = new StorageSearch();
			if (!IsAccessible())
			{
				return 104536;
			}

			try
			{
				if (FStorage.FindFirst(AdjustPath(Path), 0xFFFFFFFFu, SearchRec))
				{
					CopyEntryInfo(SearchRec, EntryInfo);
					EntryInfo.FullName = EntryInfo.Name;
					FStorage.FindClose(SearchRec);
					return 0;

				}
				else
				{
					return 103426;
				}

			}
			catch (ESolFSError E)
			{
				return __Global.SolFSErrorToVFSError(E.ErrorCode);
			}
		}
		/// <summary>
		/// Reads the current attributes first so that bits other than 64, 128, 256 and 512 survive,
		/// then applies the groups selected by InfoFlags in this order: 1 attributes, 2
		/// modification time, 8 access time, 4 creation time. A failure stops the remaining groups
		/// and returns its code, leaving earlier changes in place. Entry bit 64, which
		/// CopyEntryInfo reads from storage bit 32, is not written back.
		/// </summary>
		public override int SetEntryInformation(string Path, TElVFSEntryInformation EntryInfo, int InfoFlags)
		{
			string RealName;
			uint FileAttrs;
			StorageSearch SearchRec = new StorageSearch();
			int Result;
			if (!IsAccessible())
			{
				return 104536;
			}

			RealName = AdjustPath(Path);

			Result = 0;
			if (FStorage.FindFirst(RealName, 0xFFFFFFFFu, SearchRec))
			{
				FileAttrs = SearchRec.Attributes;
				// Clears only the four bits the entry attributes map onto; stored attributes 2|64
				// become 2 before the requested bits are added back.
				FileAttrs &= ~(64u | 128u | 256u | 512u);
				FStorage.FindClose(SearchRec);
			}
			else
			{
				Result = 103426;
				return Result;
			}

			if ((InfoFlags & 1) != 0)
			{
				if ((EntryInfo.Attributes & 1) != 0)
				{
					FileAttrs |= 64u;
				}
				if ((EntryInfo.Attributes & 32) != 0)
				{
					FileAttrs |= 128u;
				}
				if ((EntryInfo.Attributes & 2) != 0)
				{
					FileAttrs |= 256u;
				}
				if ((EntryInfo.Attributes & 4) != 0)
				{
					FileAttrs |= 512u;
				}

				try
				{
					FStorage.SetFileAttributes(RealName, FileAttrs);
				}
				catch(CBFS_Storage.ESolFSError E)
				{
					Result = __Global.SolFSErrorToVFSError(E.ErrorCode);
					return Result;
				}
			}

			if ((InfoFlags & 2) != 0)
			{
				try
				{
					FStorage.SetFileModificationTime(RealName, EntryInfo.DateModified);
					Result = 0;
				}
				catch(CBFS_Storage.ESolFSError E)
				{
					Result = __Global.SolFSErrorToVFSError(E.ErrorCode);
					return Result;
				}
			}
			if ((InfoFlags & 8) != 0)
			{
				try
				{
					FStorage.SetFileLastAccessTime(RealName, EntryInfo.DateAccessed);
					Result = 0;
				}
				catch(CBFS_Storage.ESolFSError E)
				{
					Result = __Global.SolFSErrorToVFSError(E.ErrorCode);
					return Result;
				}
			}
			if ((InfoFlags & 4) != 0)
			{
				try
				{
					FStorage.SetFileCreationTime(RealName, EntryInfo.DateCreated);
					Result = 0;
				}
				catch(CBFS_Storage.ESolFSError E)
				{
					Result = __Global.SolFSErrorToVFSError(E.ErrorCode);
				}
			}
			return Result;
		}
		/// <summary>
		/// Stores a tag either as a native string tag or, when it is large, as the content of the
		/// named stream path + ':' + encoded name; the other form is deleted first so that only one
		/// is left for that name.
		/// </summary>
		public override int WriteFileTag(string Path, string TagName, string TagValue)
		{
			string TagStreamName;
			string RealName;
			byte[] Buffer;
			CBFS_Storage.SolFSStream Stream;
			if (!IsAccessible())
			{
				return 104536;
			}

			TagStreamName = __Global.EncodeTagName(TagName);
			RealName = AdjustPath(Path);

			try
			{
				// Characters are counted at two bytes each, the size Encoding.Unicode writes. A
				// value and encoded name totalling 32765 chars give 65530 and go to a stream; a
				// total of 32764 gives 65528 and stays a tag.
				if (((TagValue != null ? TagValue.Length : 0) + TagStreamName.Length) * 2 > 65529)
				// tag is too big for simple storage in file tags - use alternative stream instead
				{
					if (FStorage.FileTagExists(RealName, TagStreamName))
					{
						FStorage.DeleteFileTag(RealName, TagStreamName);
					}
					// FileMode.Create replaces any earlier stream content, and Close runs in
					// finally so the stream is released even when Write throws.
					Stream = new CBFS_Storage.SolFSStream(FStorage, RealName + ":" + TagStreamName, FileMode.Create, FileAccess.Write, FileShare.Read);

					try
					{
						if (!SBStrUtils.__Global.StringIsEmpty(TagValue))
						{
							Buffer = Encoding.Unicode.GetBytes(TagValue);
							Stream.Write(Buffer, 0, Buffer.Length);
						}
					}
					finally
					{
						Stream.Close();
					}
				}
				else
				// tag value is small - can store in file tags directly
				{
					// Removes a stream left by an earlier large value; ReadFileTag checks the
					// stream first and would otherwise return that stale value.
					if (FStorage.FileExists(RealName + ":" + TagStreamName))
					{
						FStorage.DeleteFile(RealName + ":" + TagStreamName);
					}
					FStorage.SetFileTagAsString(RealName, TagStreamName, TagValue);
				}
				return 0;
			}
			catch (CBFS_Storage.ESolFSError E)
			{
				return __Global.SolFSErrorToVFSError(E.ErrorCode);
			}
		}
		/// <summary>
		/// Prefers the named stream when it exists and falls back to the native tag; the stream's
		/// bytes are read whole and decoded with Encoding.Unicode, matching WriteFileTag.
		/// </summary>
		public override int ReadFileTag(string Path, string TagName, ref string TagValue)
		{
			string TagStreamName;
			string RealName;
			byte[] Buffer = null;
			CBFS_Storage.SolFSStream Stream;
			if (!IsAccessible())
			{
				return 104536;
			}

			TagStreamName = __Global.EncodeTagName(TagName);
			RealName = AdjustPath(Path);

			try
			{
				if (FStorage.FileExists(RealName + ":" + TagStreamName))
				// large tag value is stored in alternative file stream
				{
					Stream = new CBFS_Storage.SolFSStream(FStorage, RealName + ":" + TagStreamName, FileMode.Open, FileAccess.Read, FileShare.Read);
					try
					{
						SBUtils.__Global.SetLength(ref Buffer, (int)Stream.Length);
						Stream.Read(Buffer, 0, (int)Stream.Length);
						TagValue = Encoding.Unicode.GetString(Buffer);
					}
					finally
					{
						Stream.Close();
					}
				}
				else
				// small tag value is stored in file tags directly
				{
					TagValue = FStorage.GetFileTagAsString(RealName, TagStreamName);
				}
				return 0;
			}
			catch (CBFS_Storage.ESolFSError E)
			{
				return __Global.SolFSErrorToVFSError(E.ErrorCode);
			}
		}
		/// <summary>
		/// Removes both storage forms of the tag and skips any that is absent, so a tag that never
		/// existed still returns 0.
		/// </summary>
		public override int DeleteFileTag(string Path, string TagName)
		{
			string TagStreamName;
			string RealName;
			if (!IsAccessible())
			{
				return 104536;
			}

			TagStreamName = __Global.EncodeTagName(TagName);
			RealName = AdjustPath(Path);

			try
			{
				if (FStorage.FileExists(RealName + ":" + TagStreamName))
				{
					FStorage.DeleteFile(RealName + ":" + TagStreamName);
				}

				if (FStorage.FileTagExists(RealName, TagStreamName))
				{
					FStorage.DeleteFileTag(RealName, TagStreamName);
				}

				return 0;
			}
			catch (CBFS_Storage.ESolFSError E)
			{
				return __Global.SolFSErrorToVFSError(E.ErrorCode);
			}
		}
		/// <summary>
		/// Most public operations check this first; a storage that is set but not Active counts as
		/// inaccessible.
		/// </summary>
		public override bool IsAccessible()
		{
			return FStorage != null && FStorage.Active;
		}
		/// <summary>
		/// Returns the name unchanged, without AdjustPath or BasePath.
		/// </summary>
		public override string GetFullPath(string FileName)
		{
			return FileName;
		}
		public CBFS_Storage.SolFSStorage Storage
		{
			get
			{
				return FStorage;
			}
			set
			{
				SetStorage(value);
			}
		}
	}
	/// <summary>
	/// Helpers used by the adapter for error translation and tag-name escaping.
	/// </summary>
	public static class __Global
	{
		/// <summary>
		/// Maps a few storage error codes to fixed adapter codes, with -16 and -31 sharing one. Any
		/// other code becomes 104448 minus the code, so -5 gives 104453 and -100 gives 104548.
		/// </summary>
		internal static int SolFSErrorToVFSError(int ErrorCode)
		{
			int result;
			switch (ErrorCode)
			{
				case -3:
					result = 103447;
					break;
				case -8:
					result = 103426;
					break;
				case -9:
					result = 103427;
					break;
				case -15:
					result = 104536;
					break;
				case -16:
				case -31:
					result = 103429;
					break;
				case -17:
					result = 103443;
					break;
				default:
					result = 104448 - ErrorCode;
					break;
			}
			return result;
		}
		/// <summary>
		/// Escapes a tag name so it holds only ASCII letters and digits: every other character
		/// becomes '%' followed by IntToHex of its code padded to 2 digits, so a space (code 32)
		/// gives '%' plus IntToHex(32, 2). A null or empty name yields an empty string.
		/// </summary>
		internal static string EncodeTagName(string Value)
		{
			int i;
			StringBuilder Result = new StringBuilder("");
			int l = (Value != null ? Value.Length : 0);
			i = 0;
			while (i != (l))
			{
				if ((Value[i] >= 0x41 && (Value[i] <= 0x5A)) || (Value[i] >= 0x61 && (Value[i] <= 0x7A)) || (Value[i] >= 0x30 && (Value[i] <= 0x39)))
				{
					Result.Append(Value[i]);
				}
				else
				{
					Result.Append('%');
					Result.Append(SBUtils.__Global.IntToHex((Int32)(Value[i]), 2));
				}

				i++;
			}
			return Result.ToString();
		}
	}
}
