// Stand-in for the container-file storage library that 071_SBSolFSAdapter is written against (namespace
// CBFS_Storage), which can't be had here. A "storage" is a folder of the local disk: its files and folders
// are the stored entries, a name "file:stream" is a side stream of the file, and file tags are small files
// under the folder ".tags" of the storage. Only the members that the adapter calls, plus the constructor.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace CBFS_Storage
{
	public enum SolFSEncryption { etNone, etAES128, etAES256 }

	public enum SolFSCompression { ctNone, ctDefault, ctZLib }

	/// <summary>
	/// A storage error; ErrorCode is the storage's negative code (-8 file not found, -9 path not
	/// found, -15 storage not open, -16 access denied, -17 the entry exists).
	/// </summary>
	public class ESolFSError : Exception
	{
		public ESolFSError(int Code, string Message) : base(Message) { ErrorCode = Code; }
		public int ErrorCode { get; }
	}

	/// <summary>
	/// One entry found by FindFirst/FindNext. Attributes: 2 directory, 64 read-only.
	/// </summary>
	public class StorageSearch
	{
		internal Queue<string> Pending;
		public string FileName { get; internal set; }
		public long FileSize { get; internal set; }
		public uint Attributes { get; internal set; }
		public DateTime Creation { get; internal set; }
		public DateTime Modification { get; internal set; }
		public DateTime LastAccess { get; internal set; }
	}

	public class SolFSStorage
	{
		readonly string FRoot;

		/// <summary>
		/// Opens the storage kept in the folder Root (made when missing).
		/// </summary>
		public SolFSStorage(string Root)
		{
			FRoot = Directory.CreateDirectory(Root).FullName;
			Active = true;
		}

		public bool Active { get; set; }

		public char PathSeparator => '/';

		internal string Local(string Name)
		{
			if (!Active)
				throw new ESolFSError(-15, "Storage is not open");
			string Rel = (Name ?? "").Replace('\\', '/').Trim('/');
			if (Rel.Split('/').Length > 0 && Array.IndexOf(Rel.Split('/'), "..") >= 0)
				throw new ESolFSError(-16, "Access denied");
			return Rel.Length == 0 ? FRoot : Path.Combine(FRoot, Rel);
		}

		string TagFile(string Name, string Tag) => Path.Combine(FRoot, ".tags", (Name ?? "").Replace('\\', '/').Trim('/').Replace('/', '%') + "%" + Tag);

		static void Fill(StorageSearch S, string LocalName)
		{
			S.FileName = Path.GetFileName(LocalName);
			bool Dir = Directory.Exists(LocalName);
			FileSystemInfo I = Dir ? (FileSystemInfo)new DirectoryInfo(LocalName) : new FileInfo(LocalName);
			S.FileSize = Dir ? 0 : ((FileInfo)I).Length;
			S.Attributes = (Dir ? 2u : 0u) | ((I.Attributes & FileAttributes.ReadOnly) != 0 ? 64u : 0u);
			S.Creation = I.CreationTimeUtc;
			S.Modification = I.LastWriteTimeUtc;
			S.LastAccess = I.LastAccessTimeUtc;
		}

		/// <summary>
		/// Finds the entries that Mask names (its last part may hold * and ?); Attributes 2 asks
		/// for folders only. Side streams and the tag folder are not listed.
		/// </summary>
		public bool FindFirst(string Mask, uint Attributes, StorageSearch Search)
		{
			string Full = Local(Mask);
			string Dir = Path.GetDirectoryName(Full), Pattern = Path.GetFileName(Full);
			var Found = new Queue<string>();
			if (Directory.Exists(Dir))
			{
				var R = new Regex("^" + Regex.Escape(Pattern == "*.*" ? "*" : Pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$");
				foreach (string E in Directory.GetFileSystemEntries(Dir))
				{
					string N = Path.GetFileName(E);
					if (N.Contains(":") || (N == ".tags" && Dir == FRoot) || !R.IsMatch(N))
						continue;
					if (Attributes == 2 && !Directory.Exists(E))
						continue;
					Found.Enqueue(E);
				}
			}
			Search.Pending = Found;
			return FindNext(Search);
		}

		public bool FindNext(StorageSearch Search)
		{
			if (Search.Pending == null || Search.Pending.Count == 0)
				return false;
			Fill(Search, Search.Pending.Dequeue());
			return true;
		}

		public void FindClose(StorageSearch Search) => Search.Pending = null;

		public bool FileExists(string Name) => File.Exists(Local(Name));

		public void DeleteFile(string Name)
		{
			string L = Local(Name);
			if (!File.Exists(L))
				throw new ESolFSError(-8, "File not found");
			File.Delete(L);
		}

		public void MoveFile(string From, string To)
		{
			string F = Local(From), T = Local(To);
			if (File.Exists(T) || Directory.Exists(T))
				throw new ESolFSError(-17, "File exists");
			if (Directory.Exists(F))
				Directory.Move(F, T);
			else if (File.Exists(F))
				File.Move(F, T);
			else
				throw new ESolFSError(-8, "File not found");
		}

		public void DeleteDirectory(string Name)
		{
			string L = Local(Name);
			if (!Directory.Exists(L))
				throw new ESolFSError(-9, "Path not found");
			Directory.Delete(L);
		}

		public void ForceCreateDirectories(string Name) => Directory.CreateDirectory(Local(Name));

		public void SetFileAttributes(string Name, uint Attributes)
		{
			var I = new FileInfo(Local(Name));
			I.IsReadOnly = (Attributes & 64) != 0;
		}

		public void SetFileModificationTime(string Name, DateTime Time) => File.SetLastWriteTimeUtc(Local(Name), Time);

		public void SetFileLastAccessTime(string Name, DateTime Time) => File.SetLastAccessTimeUtc(Local(Name), Time);

		public void SetFileCreationTime(string Name, DateTime Time) => File.SetCreationTimeUtc(Local(Name), Time);

		public bool FileTagExists(string Name, string Tag) => File.Exists(TagFile(Name, Tag));

		public void DeleteFileTag(string Name, string Tag) => File.Delete(TagFile(Name, Tag));

		public void SetFileTagAsString(string Name, string Tag, string Value)
		{
			if (!File.Exists(Local(Name)) && !Directory.Exists(Local(Name)))
				throw new ESolFSError(-8, "File not found");
			Directory.CreateDirectory(Path.Combine(FRoot, ".tags"));
			File.WriteAllText(TagFile(Name, Tag), Value);
		}

		public string GetFileTagAsString(string Name, string Tag)
		{
			if (!File.Exists(TagFile(Name, Tag)))
				throw new ESolFSError(-8, "Tag not found");
			return File.ReadAllText(TagFile(Name, Tag));
		}
	}

	/// <summary>
	/// A stream over a stored file (or a side stream "file:stream"). Encryption and compression
	/// are not kept by the stand-in: the folder stores plain bytes.
	/// </summary>
	public class SolFSStream : Stream
	{
		readonly FileStream FFile;

		public SolFSStream(SolFSStorage storage, string fileName, FileMode mode, FileAccess access = FileAccess.ReadWrite, FileShare share = FileShare.Read)
		{
			string L = storage.Local(fileName);
			if (!Directory.Exists(Path.GetDirectoryName(L)))
				throw new ESolFSError(-9, "Path not found");
			if ((mode == FileMode.Open || mode == FileMode.Truncate || mode == FileMode.Append) && !File.Exists(L) && mode != FileMode.Append)
				throw new ESolFSError(-8, "File not found");
			try
			{
				FFile = new FileStream(L, mode, access, share);
			}
			catch (UnauthorizedAccessException E)
			{
				throw new ESolFSError(-16, E.Message);
			}
		}

		public SolFSStream(SolFSStorage storage, string fileName, FileMode mode, FileAccess access, FileShare share, SolFSEncryption encryption, string password = "", SolFSCompression compression = SolFSCompression.ctNone, int compressionLevel = 0, int pagesPerCluster = 0)
			: this(storage, fileName, mode, access, share)
		{
		}

		public SolFSStream(SolFSStorage storage, string fileName, bool createNew, bool readEnabled, bool writeEnabled, bool shareDenyRead, bool shareDenyWrite, SolFSEncryption encryption = SolFSEncryption.etNone, string password = "", SolFSCompression compression = SolFSCompression.ctNone, int compressionLevel = 0, int pagesPerCluster = 0)
			: this(storage, fileName, createNew ? FileMode.Create : FileMode.Open,
				  readEnabled && writeEnabled ? FileAccess.ReadWrite : writeEnabled ? FileAccess.Write : FileAccess.Read,
				  shareDenyRead ? FileShare.None : shareDenyWrite ? FileShare.Read : FileShare.ReadWrite)
		{
		}

		public override bool CanRead => FFile.CanRead;
		public override bool CanSeek => FFile.CanSeek;
		public override bool CanWrite => FFile.CanWrite;
		public override long Length => FFile.Length;
		public override long Position { get => FFile.Position; set => FFile.Position = value; }
		public override void Flush() => FFile.Flush();
		public override int Read(byte[] buffer, int offset, int count) => FFile.Read(buffer, offset, count);
		public override long Seek(long offset, SeekOrigin origin) => FFile.Seek(offset, origin);
		public override void SetLength(long value) => FFile.SetLength(value);
		public override void Write(byte[] buffer, int offset, int count) => FFile.Write(buffer, offset, count);
		public override void Close() { FFile.Close(); base.Close(); }
	}
}
