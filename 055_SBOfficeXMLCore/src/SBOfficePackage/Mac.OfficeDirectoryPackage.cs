/*
 * Manages an Office package that is stored as a plain directory on disk rather than as a zip
 * archive. Part streams are opened as FileStreams and tracked in FStreamList, one entry per path,
 * so a repeated request for the same path returns the stream that is already open. CloseStream,
 * Flush and Close free these entries. Open must be called first: it checks that the directory
 * exists, sets read-only mode and extracts package info, and closes again if that fails.
 * GetZipPackageStream packs the directory into a cached temporary zip stream, which
 * CloseZipPackageStream or Close releases.
 */
using System;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Collections;
using System.IO;
using SBUtils;
using SBTypes;
using SBOfficeCommon;
using MelnoDex;

namespace SBOfficePackage {
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]	[PopulateAsyncMethods(true)]
public class TElOfficeDirectoryPackage : TElOfficePackage {
	/// <summary>
	/// Holds TElOfficeDirectoryStreamInfo entries, each pairing a path with its open stream and
	/// whether that stream was opened read-only.
	/// </summary>
	protected internal ArrayList FStreamList;

	protected internal string FDirectoryPath;

	protected internal Stream FZipPackageStream;
	/// <summary>
	/// Passed to DoCloseTemporaryStream together with the stream so that it knows whether this
	/// package owns the stream.
	/// </summary>
	protected internal bool FOwnZipPackageStream;
	/// <summary>
	/// Fails if any tracked entry already has this path; otherwise FileMode.Create creates or
	/// truncates the file, opens it for reading and writing while other handles may only read, and
	/// registers it as writable.
	/// </summary>
	protected internal override Stream CreateStream(string Path, ulong ExpectedStreamSize) {
		if (FIsReadOnly) {
			throw new EElOfficePackageError
				("Failed to create part stream (package is read-only)");
		}
		TElOfficeDirectoryStreamInfo info;
		{
int last = FStreamList.Count - 1; for (int i = 0; i <= last; i++){
			if ((FStreamList[i] as TElOfficeDirectoryStreamInfo).Path == Path) {
				throw new EElOfficePackageError	(string.Format("The stream already exists ({0})", Path));
			}
		}
}

		var stream = new FileStream(Path, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
		info = new TElOfficeDirectoryStreamInfo();
		info.Stream = stream;
		info.Path = Path;
		info.IsReadOnly = false;
		FStreamList.Add(info);
		return stream;
	}

	/// <summary>
	/// A tracked stream is reused and rewound to 0. If it was opened read-only and write access is
	/// now requested, it is disposed and reopened read-write in the same entry.
	/// </summary>
	protected internal override Stream GetStream(string Path, bool ReadOnly) {
		if (FIsReadOnly && !ReadOnly) {
			throw new EElOfficePackageError("Failed to open part stream for writing");
		}
		TElOfficeDirectoryStreamInfo info;
		Stream stream = null;
		{
int last = FStreamList.Count - 1; for (int i = 0; i <= last; i++){
			if ((FStreamList[i] as TElOfficeDirectoryStreamInfo).Path == Path) {
				info = FStreamList[i] as TElOfficeDirectoryStreamInfo;
				if (!ReadOnly && info.IsReadOnly) {
					info.Stream.Dispose();
					info.Stream = null;
					info.Stream = new FileStream(Path, FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
					info.IsReadOnly = false;
				}
				stream = info.Stream;
				stream.Position = 0;
				return stream;
			}
		}
}

		// An untracked existing file is opened and tracked. A missing path returns null, unless a
		// directory has that name, which raises an error instead.
		if (File.Exists(Path)) {
			if (ReadOnly) {
				stream = new FileStream(Path, FileMode.Open, FileAccess.Read, FileShare.Read);
			} else {
				stream = new FileStream(Path, FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
			}
			info = new TElOfficeDirectoryStreamInfo();
			info.Stream = stream;
			info.Path = Path;
			info.IsReadOnly = ReadOnly;
			FStreamList.Add(info);
		} else {
			if (Directory.Exists(Path)) {
				throw new EElOfficePackageError("Failed to get interleaved part stream");
			}
		}
		if (stream != null) {
			stream.Position = 0;
		}
		return stream;
	}

	protected internal override void CloseStream(Stream Stream) {
		if (Stream == null) {
			return;
		}
		{
int last = FStreamList.Count - 1; for (int i = 0; i <= last; i++){
			// Matching is by reference, so only the exact stream that was handed out is freed. The
			// loop breaks right after RemoveAt, so the shifted indexes are never read.
			if ((object)((FStreamList[i] as TElOfficeDirectoryStreamInfo).Stream) == (object)Stream) {
				(FStreamList[i] as TElOfficeDirectoryStreamInfo).Free();
				FStreamList.RemoveAt(i);
				break;
			}
		}
}

	}

	protected internal override void CloseStream(string Path) {
		{
int last = FStreamList.Count - 1; for (int i = 0; i <= last; i++){
			if ((FStreamList[i] as TElOfficeDirectoryStreamInfo).Path == Path) {
				(FStreamList[i] as TElOfficeDirectoryStreamInfo).Free();
				FStreamList.RemoveAt(i);
				break;
			}
		}
}

	}

	protected internal override void DeleteStream(string Path) {
		if (FIsReadOnly) {
			throw new EElOfficePackageError
				("Failed to delete part stream (package is read-only)");
		}
		// Frees any tracked stream first so that the file is not held open when it is deleted.
		CloseStream(Path);
		File.Delete(Path);
	}

	protected internal override string GetPathFromURI(string URI) {
		return default(string);
	}

	protected internal override string GetRelationshipsPath(string PartPath) {
		return default(string);
	}

	protected internal override void ReadParts() {
	}

	public TElOfficeDirectoryPackage() : base() {
		FStreamList = new ArrayList();
	}

	public override void Destroy() {
		if (FOpened) {
			Close();
		}
		object listRef = FStreamList;
		SBUtils.__Global.FreeAndNil(ref listRef);
		FStreamList = (ArrayList)listRef;
		base.Destroy();
	}

	public void Open(string DirPath, bool ReadOnly) {
		// Any package opened before is closed first, so one instance serves one directory at a
		// time.
		Close();
		if (!Directory.Exists(DirPath)) {
			throw new EElOfficePackageError("The package directory does not exists");
		}
		FDirectoryPath = DirPath;
		FIsReadOnly = ReadOnly;
		// FOpened is set before ExtractPackageInfo so that the Close in the catch block does its
		// cleanup instead of returning early.
		FOpened = true;
		try {
			ExtractPackageInfo();
		} catch (Exception) {
			Close();
			throw;
		}
	}

	public override void Flush() {
		if (IsReadOnly) {
			return;
		}
		{
// Frees and forgets every tracked stream; later GetStream calls reopen the files from disk.
int last = FStreamList.Count - 1; for (int i = 0; i <= last; i++){
			(FStreamList[i] as TElOfficeDirectoryStreamInfo).Free();
			FStreamList[i] = null;
		}
}

		FStreamList.Clear();
	}

	public override void Close() {
		if (!FOpened) {
			return;
		}
		// base.Close runs before the part streams are freed.
		base.Close();
		{
int last = FStreamList.Count - 1; for (int i = 0; i <= last; i++){
			(FStreamList[i] as TElOfficeDirectoryStreamInfo).Free();
			FStreamList[i] = null;
		}
}

		FStreamList.Clear();
		CloseZipPackageStream();
		FDirectoryPath = "";
	}

	public override Stream GetZipPackageStream() {
		// The archive is built once and cached until CloseZipPackageStream; later calls return the
		// same stream.
		if (FZipPackageStream != null) {
			return FZipPackageStream;
		}
		DoCreateTemporaryStream(1000000, ref FZipPackageStream, ref FOwnZipPackageStream);
		TElZipWriter zw;
		zw = new TElZipWriter(null);
		
		try {
			zw.CreateArchive();
			zw.CompressionAlgorithm = 8;
			zw.CompressionLevel = 6;
			// Package metadata is written to disk before the directory is added, so the archive
			// holds the current core properties, relationships and content types.
			FlushCoreProperties();
			FlushRelationships();
			FlushPackageRelationships();
			FlushContentTypes();
			zw.Add(FDirectoryPath);
			FZipPackageStream.Position = 0;
			zw.Compress(FZipPackageStream);
			// Truncating at the write position drops leftover bytes when the temporary stream was
			// longer than the new archive.
			FZipPackageStream.SetLength(FZipPackageStream.Position);
		} catch (Exception) {
			// A half-written stream is released, so the next call rebuilds the archive from
			// scratch.
			CloseZipPackageStream();
			throw;
		} finally {
			object writerRef = zw;
SBUtils.__Global.FreeAndNil(ref writerRef);
		zw = (TElZipWriter)writerRef;
		}
		FZipPackageStream.Position = 0;
		return FZipPackageStream;
	}

	public override void CloseZipPackageStream() {
		if (FZipPackageStream == null) {
			return;
		}
		try {
			DoCloseTemporaryStream(FZipPackageStream, FOwnZipPackageStream);
		} finally {
			// Cleared in finally, so a failed close still leaves no stale reference.
			FZipPackageStream = null;
		}
	}

	public override TElOfficePackage.MetaClass GetMetaClass() {
		return TElOfficeDirectoryPackage.MetaClass.fInstance;
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]	public new class MetaClass : TElOfficePackage.MetaClass {
		internal static readonly TElOfficeDirectoryPackage.MetaClass fInstance;

		public MetaClass() : base() {
		}

		public new static TElOfficeDirectoryPackage.MetaClass Instance {
			get {
				return fInstance;
			}
		}

		public override Type ActualType {
			get {
				return typeof(TElOfficeDirectoryPackage);
			}
		}

		static MetaClass() {
			fInstance = new TElOfficeDirectoryPackage.MetaClass();
		}

		public override object @new() {
			return new TElOfficeDirectoryPackage();
		}
	}

}

}
