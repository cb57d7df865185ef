/*
 * Stores named objects as files under a directory through a pluggable file-system adapter. Each
 * object's security metadata goes in a separate sibling file, unless embedded metadata mode is on.
 * The public helpers wrap a name or object in a temporary TElFileDataStorageParams, call the base
 * class's DS* entry points and free the params afterwards. The raw DS* overrides map the name to
 * paths with GetFilenames, check an optional ETag precondition and copy data in 64 KiB chunks,
 * calling ReportProgress after each chunk. ETags are composed from a file's modification time and
 * size and are recomputed after every write.
 */
namespace SBFileDataStorage {
	/// <summary>
	/// File-backed data storage: an object named "a/b" lives in the data file Directory + "a\b" +
	/// DataFileExtension, and unless embedded metadata mode is on its security metadata lives in a
	/// second file that uses MedataFileExtension instead.
	/// </summary>
	[SBTypes.PopulateAsyncMethods(true)]
	[System.ComponentModel.ToolboxItem(true)]
	public class TElFileDataStorage : SBDataStorage.TElCustomDataStorage {
		/// <summary>
		/// Suffix appended to object names to form data file paths; a leading dot is optional
		/// because GetFilenames adds one when it is missing.
		/// </summary>
		protected internal string FDataFileExtention;

		/// <summary>
		/// Root folder that GetFilenames prefixes to every object name; when it is empty, names are
		/// used without any prefix.
		/// </summary>
		protected internal string FDirectory;

		/// <summary>
		/// Disk adapter created in the constructor and freed in Destroy; it is used whenever
		/// FFileSystemAdapter is null.
		/// </summary>
		protected internal SBCustomFSAdapter.TElCustomFileSystemAdapter FDefaultFSAdapter;

		/// <summary>
		/// Adapter assigned by the user through FileSystemAdapter; while it is non-null it replaces
		/// FDefaultFSAdapter for every operation, and Destroy frees it as well.
		/// </summary>
		protected internal SBCustomFSAdapter.TElCustomFileSystemAdapter FFileSystemAdapter;

		/// <summary>
		/// Suffix for the separate metadata file, handled the same way as FDataFileExtention;
		/// GetFilenames rejects settings that make both paths equal.
		/// </summary>
		protected internal string FMedataFileExtension;

		/// <summary>
		/// Reports every feature as supported, whatever value Feat has.
		/// </summary>
		protected internal override bool DSIsFeatureSupported(SBDataStorage.TSBDSDataStorageFeature Feat) {
			return true;
		}

		/// <summary>
		/// Writes Count bytes from Stream into an existing or new file, starting at Offset. If the
		/// file is shorter than Offset, the gap is filled first. Written receives only the data
		/// bytes copied from Stream, not the gap bytes. The optional ETag precondition is checked
		/// before the file is opened. Afterwards the fresh ETag is stored on Obj and on the params,
		/// and the metadata file is replaced only when OverwriteMetadata is set.
		/// </summary>
		protected internal override void DSRawWriteBlock(System.IO.Stream Stream, long Count, long Offset, byte[] SecMetadata, bool OverwriteMetadata, ref long Written, SBDataStorage.TElCustomDataStorageObject Obj, object Data, SBDataStorage.TSBDataStorageProgressFunc ProgressFunc) {
			System.IO.Stream VFile = null;
			byte[] Buffer = null;
			int SizeOfRead;
			string ObjPath = null;
			string ObjMetPath = null;
			byte[] StatETag;
			long CntRead;
			long TotalCnt;
			string ObjName;
			int B;
			int BufLen;
			object TempObject;
			// Non-empty external metadata cannot be written while metadata is embedded, because
			// GetFilenames yields no metadata path in that mode.
			if (FEmbeddedMetadataMode && ((SecMetadata != null) ? SecMetadata.Length : 0) > 0) {
				throw new EElFileDataStorageError(129027, "An attempt to access external metadata objects was performed while in embedded metadata mode");
			}
			SBCustomFSAdapter.TElCustomFileSystemAdapter FS = CurrentFSAdapter();
			this.DSStartOperation(SBDataStorage.TSBDataStorageOperation.dsoWrite);
			// Obj takes precedence over the params for the object name; the overloads that pass an
			// object therefore give the params an empty name.
			if (Obj != null) {
				ObjName = Obj.Name;
			} else if (Data != null) {
				ObjName = ((TElFileDataStorageParams)Data).ObjName;
			} else {
				throw new EElFileDataStorageError(129030, "Bad parameters");
			}
			GetFilenames(ObjName, ref ObjPath, ref ObjMetPath);
			// An existing file is opened for writing in place so bytes outside the written range
			// survive. A missing file gets its parent folder created first, then is opened with
			// foCreate.
			if (FS.FileExists(ObjPath)) {
				// The precondition is evaluated only when params are present and either carry an
				// ETag or an object was passed. The object's cached FETag is refreshed with the
				// file's current value before the comparison.
				if ((Data != null) && (((((TElFileDataStorageParams)Data).ETag != null) ? ((TElFileDataStorageParams)Data).ETag.Length : 0) > 0 || (Obj != null))) {
					StatETag = RecalculateETag(ObjPath);
					if (Obj is TElFileDataStorageObject) {
						((TElFileDataStorageObject)Obj).FETag = StatETag;
					}
					if (!SBUtils.__Global.CompareContent(((TElFileDataStorageParams)Data).ETag, StatETag)) {
						throw new EElPreconditionFailedFileDataStorageError("Precondition failed", StatETag);
					}
				}
				CheckFileSystemAdapterError(FS.GetFileStream(ObjPath, ((uint)(SBCustomFSAdapter.TSBFileOpenMode.foWrite)), SBCustomFSAdapter.TSBFileShareMode.smReadWrite, ref VFile));
			} else {
				// GetFullPath resolves the path against the process working directory, so a
				// relative Directory still yields a concrete parent folder to create.
				string Dirs = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(ObjPath));
				if (!FS.DirectoryExists(Dirs)) {
					FS.DirectoryMake(Dirs);
				}
				CheckFileSystemAdapterError(FS.GetFileStream(ObjPath, ((uint)(SBCustomFSAdapter.TSBFileOpenMode.foCreate)), SBCustomFSAdapter.TSBFileShareMode.smReadWrite, ref VFile));
			}
			SBUtils.__Global.SetLength(ref Buffer, 65536);
			try {
				// A positive Count is clamped to the bytes left in Stream after its current
				// position. Zero or a negative value becomes -1, which means copy until
				// Stream.Read returns 0.
				if (Count > 0) {
					Count = SBUtils.__Global.Min(Count, (Stream.Length - Stream.Position));
				} else {
					Count = -1;
				}
				// TotalCnt is only the progress total. Example: the file holds 100 bytes, Offset
				// is 150 and Count is 50; then TotalCnt = 50 + 150 - 100 = 100, covering 50 gap
				// bytes plus 50 data bytes. With Count = -1 the total is the stream length, or -1
				// if the stream cannot report one.
				if (Count != -1) {
					if (VFile.Length < Offset) {
						TotalCnt = ((Count + Offset) - VFile.Length);
					} else {
						TotalCnt = Count;
					}
				} else {
					TotalCnt = TryGetStreamSize(Stream);
				}
				ReportProgress(ProgressFunc, SBDataStorage.TSBDataStorageOperation.dsoWrite, TotalCnt, 0);
				CntRead = 0;
				// Extends a short file up to Offset by writing Buffer contents in chunks of at
				// most 64 KiB from the current end. Gap bytes advance CntRead, and so the
				// progress, but not Written.
				if (VFile.Length < Offset) {
					SBUtils.__Global.FillChar(Buffer, 0, ((byte)(SBUtils.__Global.Min((Offset - VFile.Length), ((Buffer != null) ? Buffer.Length : 0)))), 0);
					VFile.Position = VFile.Length;
					while (VFile.Position < Offset) {
						B = ((int)(SBUtils.__Global.Min(((Buffer != null) ? Buffer.Length : 0), (Offset - VFile.Position))));
						VFile.Write(Buffer, 0, B);
						CntRead = (CntRead + B);
						ReportProgress(ProgressFunc, SBDataStorage.TSBDataStorageOperation.dsoWrite, TotalCnt, CntRead);
					}
				} else {
					VFile.Position = Offset;
				}
				Written = 0;
				for (;;) {
					// With a known Count each read asks for at most the remaining bytes, so the
					// loop never consumes more of Stream than requested.
					if (Count >= 0) {
						BufLen = ((int)(SBUtils.__Global.Min((Count), ((Buffer != null) ? Buffer.Length : 0))));
					} else {
						BufLen = ((Buffer != null) ? Buffer.Length : 0);
					}
					SizeOfRead = Stream.Read(Buffer, 0, BufLen);
					VFile.Write(Buffer, 0, SizeOfRead);
					if (Count >= 0) {
						Count = (Count - SizeOfRead);
					}
					Written = (Written + SizeOfRead);
					CntRead = (CntRead + SizeOfRead);
					ReportProgress(ProgressFunc, SBDataStorage.TSBDataStorageOperation.dsoWrite, TotalCnt, CntRead);
					// The loop stops when the requested count is used up or the source reports end
					// of data. A short read from a non-empty stream does not end it.
					if (Count == 0 || (SizeOfRead == 0)) {
						break;
					}
				}
			} finally {
				// The file is closed before the ETag is recomputed, so the stored size and time
				// reflect the finished write. Closing in finally also runs when ReportProgress
				// throws because the user aborted.
				TempObject = VFile;
				SBUtils.__Global.FreeAndNil(ref TempObject);
				VFile = (System.IO.Stream)TempObject;
				SBUtils.__Global.ReleaseArray(ref Buffer);
			}
			// Recomputed after the write so callers can use it as the precondition for their next
			// change. WriteObject with NewETag reads it back from the params.
			StatETag = RecalculateETag(ObjPath);
			if (Obj is TElFileDataStorageObject) {
				((TElFileDataStorageObject)Obj).FETag = StatETag;
			}
			if (Data != null) {
				((TElFileDataStorageParams)Data).FNewETag = StatETag;
			}
			// Only foCreate is passed here, while DSRawWriteObject passes foCreate | foTruncate
			// for the same metadata file.
			if (OverwriteMetadata && !FEmbeddedMetadataMode) {
				CheckFileSystemAdapterError(FS.GetFileStream(ObjMetPath, ((uint)(SBCustomFSAdapter.TSBFileOpenMode.foCreate)), SBCustomFSAdapter.TSBFileShareMode.smReadWrite, ref VFile));
				try {
					VFile.Write(SecMetadata, 0, ((SecMetadata != null) ? SecMetadata.Length : 0));
				} finally {
					TempObject = VFile;
					SBUtils.__Global.FreeAndNil(ref TempObject);
					VFile = (System.IO.Stream)TempObject;
				}
			}
			this.DSFinishOperation(SBDataStorage.TSBDataStorageOperation.dsoWrite);
		}

		/// <summary>
		/// Replaces an object's entire content with Stream. Unless Overwrite is set, it refuses to
		/// touch an object whose data or metadata file exists. Non-empty SecMetadata is written to
		/// the metadata file. An empty one removes a leftover metadata file, so DSAcquireObject and
		/// DSList report the object as unsecured.
		/// </summary>
		protected internal override void DSRawWriteObject(System.IO.Stream Stream, long Count, byte[] SecMetadata, SBDataStorage.TElCustomDataStorageObject Obj, object Data, SBDataStorage.TSBDataStorageProgressFunc ProgressFunc) {
			System.IO.Stream VFile = null;
			byte[] Buffer = null;
			int SizeOfRead;
			string ObjPath = null;
			string ObjMetPath = null;
			byte[] StatETag;
			long CntRead;
			long TotalCnt;
			string ObjName;
			int BufLen;
			object TempObject;
			if (FEmbeddedMetadataMode && ((SecMetadata != null) ? SecMetadata.Length : 0) > 0) {
				throw new EElFileDataStorageError(129027, "An attempt to access external metadata objects was performed while in embedded metadata mode");
			}
			SBCustomFSAdapter.TElCustomFileSystemAdapter FS = CurrentFSAdapter();
			this.DSStartOperation(SBDataStorage.TSBDataStorageOperation.dsoWrite);
			if (Obj != null) {
				ObjName = Obj.Name;
			} else if (Data != null) {
				ObjName = ((TElFileDataStorageParams)Data).ObjName;
			} else {
				throw new EElFileDataStorageError(129030, "Bad parameters");
			}
			GetFilenames(ObjName, ref ObjPath, ref ObjMetPath);
			// The existence check covers the metadata file too, so an orphaned metadata file also
			// blocks a write when Overwrite is off.
			if (!FOverwrite && (FS.FileExists(ObjPath) || FS.FileExists(ObjMetPath))) {
				throw new EElFileDataStorageError("Object already exists");
			}
			string Dirs;
			if (FS.FileExists(ObjPath)) {
				// Unlike DSRawWriteBlock, the comparison below runs only when the params carry a
				// non-empty ETag. Passing just an object refreshes its cached FETag without
				// enforcing a precondition.
				if ((Data != null) && (((((TElFileDataStorageParams)Data).ETag != null) && (((TElFileDataStorageParams)Data).ETag.Length > 0)) || (Obj != null))) {
					StatETag = RecalculateETag(ObjPath);
					if (Obj is TElFileDataStorageObject) {
						((TElFileDataStorageObject)Obj).FETag = StatETag;
					}
					if (((TElFileDataStorageParams)Data).ETag != null && (((TElFileDataStorageParams)Data).ETag.Length > 0) && !SBUtils.__Global.CompareContent(((TElFileDataStorageParams)Data).ETag, StatETag)) {
						throw new EElPreconditionFailedFileDataStorageError("Precondition failed", StatETag);
					}
				}
			} else {
				Dirs = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(ObjPath));
				if (!FS.DirectoryExists(Dirs)) {
					FS.DirectoryMake(Dirs);
				}
			}
			// foTruncate drops any previous content, so a shorter new object leaves no trailing
			// bytes from the old one.
			CheckFileSystemAdapterError(FS.GetFileStream(ObjPath, (((uint)(SBCustomFSAdapter.TSBFileOpenMode.foCreate)) | ((uint)(SBCustomFSAdapter.TSBFileOpenMode.foTruncate))), SBCustomFSAdapter.TSBFileShareMode.smReadWrite, ref VFile));
			SBUtils.__Global.SetLength(ref Buffer, 65536);
			try {
				// Same Count rule as in DSRawWriteBlock: zero or negative means read to the end of
				// Stream. The WriteObject overloads pass 0.
				if (Count > 0) {
					Count = SBUtils.__Global.Min(Count, (Stream.Length - Stream.Position));
				} else {
					Count = -1;
				}
				if (Count != -1) {
					TotalCnt = Count;
				} else {
					TotalCnt = TryGetStreamSize(Stream);
				}
				CntRead = 0;
				ReportProgress(ProgressFunc, SBDataStorage.TSBDataStorageOperation.dsoWrite, TotalCnt, 0);
				for (;;) {
					if (Count >= 0) {
						BufLen = ((int)(SBUtils.__Global.Min((Count), ((Buffer != null) ? Buffer.Length : 0))));
					} else {
						BufLen = ((Buffer != null) ? Buffer.Length : 0);
					}
					SizeOfRead = Stream.Read(Buffer, 0, BufLen);
					VFile.Write(Buffer, 0, SizeOfRead);
					CntRead = (CntRead + SizeOfRead);
					if (Count >= 0) {
						Count = (Count - SizeOfRead);
					}
					ReportProgress(ProgressFunc, SBDataStorage.TSBDataStorageOperation.dsoWrite, TotalCnt, CntRead);
					if (Count == 0 || (SizeOfRead == 0)) {
						break;
					}
				}
			} finally {
				TempObject = VFile;
				SBUtils.__Global.FreeAndNil(ref TempObject);
				VFile = (System.IO.Stream)TempObject;
				SBUtils.__Global.ReleaseArray(ref Buffer);
			}
			StatETag = RecalculateETag(ObjPath);
			if (Obj is TElFileDataStorageObject) {
				((TElFileDataStorageObject)Obj).FETag = StatETag;
			}
			if (Data != null) {
				((TElFileDataStorageParams)Data).FNewETag = StatETag;
			}
			// Metadata decides protection. Bytes present means the object is rewritten as secured;
			// no bytes outside embedded mode means any stale metadata file is deleted.
			if (((SecMetadata != null) ? SecMetadata.Length : 0) > 0) {
				CheckFileSystemAdapterError(FS.GetFileStream(ObjMetPath, (((uint)(SBCustomFSAdapter.TSBFileOpenMode.foCreate)) | ((uint)(SBCustomFSAdapter.TSBFileOpenMode.foTruncate))), SBCustomFSAdapter.TSBFileShareMode.smReadWrite, ref VFile));
				try {
					VFile.Write(SecMetadata, 0, ((SecMetadata != null) ? SecMetadata.Length : 0));
				} finally {
					TempObject = VFile;
					SBUtils.__Global.FreeAndNil(ref TempObject);
					VFile = (System.IO.Stream)TempObject;
				}
			} else if ((!FEmbeddedMetadataMode) && FS.FileExists(ObjMetPath)) {
				CheckFileSystemAdapterError(FS.FileDelete(ObjMetPath));
			}
			this.DSFinishOperation(SBDataStorage.TSBDataStorageOperation.dsoWrite);
		}

		/// <summary>
		/// Copies up to Size bytes of the object, starting at Offset, into Stream, and sets Read to
		/// the byte count it plans to copy. Example: with a 1000-byte file, Offset 900 and Size
		/// 500, Size is clamped to 100. With Size 0 everything from Offset to the end is copied.
		/// </summary>
		protected internal override void DSRawReadBlock(long Offset, long Size, System.IO.Stream Stream, ref long Read, SBDataStorage.TElCustomDataStorageObject Obj, object Data, SBDataStorage.TSBDataStorageProgressFunc ProgressFunc) {
			System.IO.Stream VFile = null;
			int SizeOfRead;
			byte[] Buffer = null;
			string ObjPath = null;
			string ObjMetPath = null;
			int RealSize;
			string ObjName;
			object TempObject;
			SBCustomFSAdapter.TElCustomFileSystemAdapter FS = CurrentFSAdapter();
			byte[] Result = SBUtils.__Global.EmptyArray();
			this.DSStartOperation(SBDataStorage.TSBDataStorageOperation.dsoRead);
			if (Obj != null) {
				ObjName = Obj.Name;
			} else if (Data != null) {
				ObjName = ((TElFileDataStorageParams)Data).ObjName;
			} else {
				throw new EElFileDataStorageError(129030, "Bad parameters");
			}
			GetFilenames(ObjName, ref ObjPath, ref ObjMetPath);
			// The ETag precondition is checked only if the file exists and params are present with
			// an ETag or an object. A missing file falls through to GetFileStream, whose failure
			// raises the inaccessible-storage error.
			if (FS.FileExists(ObjPath) && (Data != null) && (((((TElFileDataStorageParams)Data).ETag != null) ? ((TElFileDataStorageParams)Data).ETag.Length : 0) > 0 || (Obj != null))) {
				Result = RecalculateETag(ObjPath);
				if (Obj is TElFileDataStorageObject) {
					((TElFileDataStorageObject)Obj).FETag = Result;
				}
				if (!SBUtils.__Global.CompareContent(((TElFileDataStorageParams)Data).ETag, Result)) {
					throw new EElPreconditionFailedFileDataStorageError("Precondition failed", Result);
				}
			}
			CheckFileSystemAdapterError(FS.GetFileStream(ObjPath, ((uint)(SBCustomFSAdapter.TSBFileOpenMode.foRead)), SBCustomFSAdapter.TSBFileShareMode.smReadWrite, ref VFile));
			SBUtils.__Global.SetLength(ref Buffer, 65536);
			try {
				// A negative Offset is treated as 0. An Offset past the end makes the remaining
				// length negative, which the next steps turn into an empty read with Read = 0.
				if (Offset < 0) {
					Offset = 0;
				}
				if (Offset > 0) {
					VFile.Position = Offset;
				}
				if (Size <= 0) {
					Size = (VFile.Length - VFile.Position);
				} else {
					Size = SBUtils.__Global.Min(Size, (VFile.Length - VFile.Position));
				}
				if (Size < 0) {
					Size = 0;
				}
				Read = Size;
				// The loop counter is an int, so a single block is expected to fit in int range.
				RealSize = ((int)(Size));
				ReportProgress(ProgressFunc, SBDataStorage.TSBDataStorageOperation.dsoRead, Read, 0);
				while (RealSize > 0) {
					SizeOfRead = VFile.Read(Buffer, 0, ((int)(SBUtils.__Global.Min(((Buffer != null) ? Buffer.Length : 0), RealSize))));
					Stream.Write(Buffer, 0, SizeOfRead);
					RealSize = (RealSize - SizeOfRead);
					// Progress is reported as bytes delivered so far: Read minus what is still
					// outstanding.
					ReportProgress(ProgressFunc, SBDataStorage.TSBDataStorageOperation.dsoRead, Read, (Read - RealSize));
				}
			} finally {
				TempObject = VFile;
				SBUtils.__Global.FreeAndNil(ref TempObject);
				VFile = (System.IO.Stream)TempObject;
				SBUtils.__Global.ReleaseArray(ref Buffer);
			}
			this.DSFinishOperation(SBDataStorage.TSBDataStorageOperation.dsoRead);
		}

		/// <summary>
		/// Copies the whole data file into Stream from its start. The loop runs until the file
		/// position reaches the length, and progress is reported in file positions.
		/// </summary>
		protected internal override void DSRawReadObject(System.IO.Stream Stream, SBDataStorage.TElCustomDataStorageObject Obj, object Data, SBDataStorage.TSBDataStorageProgressFunc ProgressFunc) {
			System.IO.Stream VFile = null;
			int SizeOfRead;
			byte[] Buffer = null;
			string ObjPath = null;
			string ObjMetPath = null;
			string ObjName;
			object TempObject;
			SBCustomFSAdapter.TElCustomFileSystemAdapter FS = CurrentFSAdapter();
			byte[] Result = SBUtils.__Global.EmptyArray();
			this.DSStartOperation(SBDataStorage.TSBDataStorageOperation.dsoRead);
			if (Obj != null) {
				ObjName = Obj.Name;
			} else if (Data != null) {
				ObjName = ((TElFileDataStorageParams)Data).ObjName;
			} else {
				throw new EElFileDataStorageError(129030, "Bad parameters");
			}
			GetFilenames(ObjName, ref ObjPath, ref ObjMetPath);
			if (FS.FileExists(ObjPath) && (Data != null) && (((((TElFileDataStorageParams)Data).ETag != null) ? ((TElFileDataStorageParams)Data).ETag.Length : 0) > 0 || (Obj != null))) {
				Result = RecalculateETag(ObjPath);
				if (Obj is TElFileDataStorageObject) {
					((TElFileDataStorageObject)Obj).FETag = Result;
				}
				// Unlike DSRawReadBlock, a cached ETag is refreshed on Obj without comparison when
				// the params carry no ETag.
				if (((Data != null) && ((((TElFileDataStorageParams)Data).ETag != null) ? ((TElFileDataStorageParams)Data).ETag.Length : 0) > 0) && !SBUtils.__Global.CompareContent(((TElFileDataStorageParams)Data).ETag, Result)) {
					throw new EElPreconditionFailedFileDataStorageError("Precondition failed", Result);
				}
			}
			CheckFileSystemAdapterError(FS.GetFileStream(ObjPath, ((uint)(SBCustomFSAdapter.TSBFileOpenMode.foRead)), SBCustomFSAdapter.TSBFileShareMode.smReadWrite, ref VFile));
			SBUtils.__Global.SetLength(ref Buffer, 65536);
			try {
				ReportProgress(ProgressFunc, SBDataStorage.TSBDataStorageOperation.dsoRead, VFile.Length, 0);
				while (VFile.Position < VFile.Length) {
					SizeOfRead = VFile.Read(Buffer, 0, ((Buffer != null) ? Buffer.Length : 0));
					Stream.Write(Buffer, 0, SizeOfRead);
					ReportProgress(ProgressFunc, SBDataStorage.TSBDataStorageOperation.dsoRead, VFile.Length, VFile.Position);
				}
			} finally {
				TempObject = VFile;
				SBUtils.__Global.FreeAndNil(ref TempObject);
				VFile = (System.IO.Stream)TempObject;
				SBUtils.__Global.ReleaseArray(ref Buffer);
			}
			this.DSFinishOperation(SBDataStorage.TSBDataStorageOperation.dsoRead);
		}

		/// <summary>
		/// Copies the data file and, outside embedded mode, either carries the source metadata over
		/// or writes SecMetadata as the copy's metadata. It returns a freshly acquired object for
		/// the destination, which the caller must release.
		/// </summary>
		protected internal override SBDataStorage.TElCustomDataStorageObject DSRawCopyObject(SBDataStorage.TElCustomDataStorageObject Obj, object Data, byte[] SecMetadata, bool PreserveMetadata, SBDataStorage.TSBDataStorageProgressFunc ProgressFunc) {
			string SrcName;
			string NewName;
			string InSrcPath = null;
			string InSrcMetaPath = null;
			string InDstPath = null;
			string InDstMetaPath = null;
			bool NameIsOk;
			int Ctr;
			System.IO.Stream VFile = null;
			if (FEmbeddedMetadataMode && ((SecMetadata != null) ? SecMetadata.Length : 0) > 0) {
				throw new EElFileDataStorageError(129027, "An attempt to access external metadata objects was performed while in embedded metadata mode");
			}
			SBCustomFSAdapter.TElCustomFileSystemAdapter FS = CurrentFSAdapter();
			this.DSStartOperation(SBDataStorage.TSBDataStorageOperation.dsoCopy);
			if (Obj != null) {
				SrcName = Obj.Name;
			} else if (Data != null) {
				SrcName = ((TElFileDataStorageParams)Data).ObjName;
			} else {
				throw new EElFileDataStorageError(129030, "Bad parameters");
			}
			// Without params the destination name is generated: GetCopyName is tried with 0, 1, 2,
			// and so on until ObjectExists is false. Example: if "a.copy" already exists, the copy
			// becomes "a.copy.1".
			if (Data != null) {
				NewName = ((TElFileDataStorageParams)Data).OtherObjName;
			} else {
				NameIsOk = false;
				Ctr = 0;
				do {
					NewName = this.GetCopyName(SrcName, Ctr);
					if (!ObjectExists(NewName)) {
						NameIsOk = true;
					} else {
						Ctr++;
					}
				} while (!NameIsOk);
			}
			GetFilenames(SrcName, ref InSrcPath, ref InSrcMetaPath);
			GetFilenames(NewName, ref InDstPath, ref InDstMetaPath);
			// Any non-zero adapter code aborts the copy before metadata is handled.
			if (FS.FileCopy(InSrcPath, InDstPath) != 0) {
				throw new EElFileDataStorageError("Failed to copy object");
			}
			if (!FEmbeddedMetadataMode) {
				if (PreserveMetadata) {
					// an unprotected object has no metadata file to carry over
					if (FS.FileExists(InSrcMetaPath) && FS.FileCopy(InSrcMetaPath, InDstMetaPath) != 0) {
						throw new EElFileDataStorageError("Failed to copy object");
					}
				} else {
					// When metadata is not preserved, a metadata file is created even if
					// SecMetadata is empty.
					CheckFileSystemAdapterError(FS.GetFileStream(InDstMetaPath, ((uint)(SBCustomFSAdapter.TSBFileOpenMode.foCreate)), SBCustomFSAdapter.TSBFileShareMode.smReadWrite, ref VFile));
					object TempObject;
					try {
						VFile.Write(SecMetadata, 0, ((SecMetadata != null) ? SecMetadata.Length : 0));
					} finally {
						TempObject = VFile;
						SBUtils.__Global.FreeAndNil(ref TempObject);
						VFile = (System.IO.Stream)TempObject;
					}
				}
			}
			// AcquireObject re-reads size, time, ETag and secured state from the newly written
			// files, so the result describes the copy rather than the source.
			SBDataStorage.TElCustomDataStorageObject Result = AcquireObject(NewName);
			this.DSFinishOperation(SBDataStorage.TSBDataStorageOperation.dsoCopy);
			return Result;
		}

		/// <summary>
		/// Loads the external metadata bytes of an object. Returns false only when the data file is
		/// missing. A missing metadata file gives true with an empty array, which callers read as
		/// an unprotected object.
		/// </summary>
		protected internal override bool DSGetSecMetadata(SBDataStorage.TElCustomDataStorageObject Obj, object Data, ref byte[] SecMetadata) {
			System.IO.Stream VFile = null;
			string ObjName;
			string ObjPath = null;
			string ObjMetPath = null;
			// The check happens before the name is resolved, so even an empty request is refused
			// in embedded mode.
			if (FEmbeddedMetadataMode) {
				throw new EElFileDataStorageError(129027, "An attempt to access external metadata objects was performed while in embedded metadata mode");
			}
			SBCustomFSAdapter.TElCustomFileSystemAdapter FS = CurrentFSAdapter();
			this.DSStartOperation(SBDataStorage.TSBDataStorageOperation.dsoReadInfo);
			if (Obj != null) {
				ObjName = Obj.Name;
			} else if (Data != null) {
				ObjName = ((TElFileDataStorageParams)Data).ObjName;
			} else {
				throw new EElFileDataStorageError(129030, "Bad parameters");
			}
			bool Result = true;
			SecMetadata = SBUtils.__Global.EmptyArray();
			GetFilenames(ObjName, ref ObjPath, ref ObjMetPath);
			try {
				if (!FS.FileExists(ObjPath)) {
					Result = false;
					return Result;
				}
				if (FS.FileExists(ObjMetPath)) {
					CheckFileSystemAdapterError(FS.GetFileStream(ObjMetPath, ((uint)(SBCustomFSAdapter.TSBFileOpenMode.foRead)), SBCustomFSAdapter.TSBFileShareMode.smReadWrite, ref VFile));
					object TempObject;
					try {
						// The metadata file is read whole into an array sized from its length.
						SBUtils.__Global.SetLength(ref SecMetadata, ((int)(VFile.Length)));
						VFile.Read(SecMetadata, 0, ((SecMetadata != null) ? SecMetadata.Length : 0));
					} finally {
						TempObject = VFile;
						SBUtils.__Global.FreeAndNil(ref TempObject);
						VFile = (System.IO.Stream)TempObject;
					}
				}
			} catch (System.Exception E) {
				if (SBUtils.__Global.DefaultExceptionHandler(E)) {
					throw;
				}
				SecMetadata = SBUtils.__Global.EmptyArray();
			}
			this.DSFinishOperation(SBDataStorage.TSBDataStorageOperation.dsoReadInfo);
			return Result;
		}

		/// <summary>
		/// Writes SecMetadata as the object's metadata file, without checking that the data file
		/// exists. Adapter errors are rethrown only when DefaultExceptionHandler says so.
		/// </summary>
		protected internal override void DSSetSecMetadata(byte[] SecMetadata, SBDataStorage.TElCustomDataStorageObject Obj, object Data) {
			System.IO.Stream VFile = null;
			string ObjName;
			string ObjPath = null;
			string ObjMetPath = null;
			if (FEmbeddedMetadataMode && ((SecMetadata != null) ? SecMetadata.Length : 0) > 0) {
				throw new EElFileDataStorageError(129027, "An attempt to access external metadata objects was performed while in embedded metadata mode");
			}
			SBCustomFSAdapter.TElCustomFileSystemAdapter FS = CurrentFSAdapter();
			this.DSStartOperation(SBDataStorage.TSBDataStorageOperation.dsoWriteInfo);
			if (Obj != null) {
				ObjName = Obj.Name;
			} else if (Data != null) {
				ObjName = ((TElFileDataStorageParams)Data).ObjName;
			} else {
				throw new EElFileDataStorageError(129030, "Bad parameters");
			}
			GetFilenames(ObjName, ref ObjPath, ref ObjMetPath);
			try {
				CheckFileSystemAdapterError(FS.GetFileStream(ObjMetPath, ((uint)(SBCustomFSAdapter.TSBFileOpenMode.foCreate)), SBCustomFSAdapter.TSBFileShareMode.smReadWrite, ref VFile));
				object TempObject;
				try {
					VFile.Write(SecMetadata, 0, ((SecMetadata != null) ? SecMetadata.Length : 0));
				} finally {
					TempObject = VFile;
					SBUtils.__Global.FreeAndNil(ref TempObject);
					VFile = (System.IO.Stream)TempObject;
				}
			} catch (System.Exception E) {
				if (SBUtils.__Global.DefaultExceptionHandler(E)) {
					throw;
				}
			}
			this.DSFinishOperation(SBDataStorage.TSBDataStorageOperation.dsoWriteInfo);
		}

		/// <summary>
		/// Builds a TElFileDataStorageObject snapshot for the name in the params, or returns null
		/// when the data file does not exist. The caller owns the returned object and frees it
		/// through DSReleaseObject.
		/// </summary>
		protected internal override SBDataStorage.TElCustomDataStorageObject DSAcquireObject(object Data) {
			TElFileDataStorageObject Result;
			string ObjPath = null;
			string ObjMetPath = null;
			TElFileDataStorageParams Params;
			SBCustomFSAdapter.TElCustomFileSystemAdapter Real;
			System.DateTime CreationTime = default(System.DateTime);
			System.DateTime ModificationTime = default(System.DateTime);
			System.DateTime LastAccessTime = default(System.DateTime);
			Real = CurrentFSAdapter();
			this.DSStartOperation(SBDataStorage.TSBDataStorageOperation.dsoReadInfo);
			if (Data == null) {
				throw new EElFileDataStorageError(129030, "Bad parameters");
			}
			Params = (TElFileDataStorageParams)Data;
			SBDataStorage.TElCustomDataStorageObject AcquiredObj = null;
			GetFilenames(Params.ObjName, ref ObjPath, ref ObjMetPath);
			if (Real.FileExists(ObjPath)) {
				Result = new TElFileDataStorageObject();
				Result.FSize = GetFileSystemAdapterFileSize(ObjPath);
				Result.FName = Params.ObjName;
				Result.FSecured = false;
				// If the adapter cannot report times, the OLE Automation zero date is used
				// instead, so the ETag still depends on the size.
				if (Real.FileGetTimes(ObjPath, ref CreationTime, ref ModificationTime, ref LastAccessTime) == 0) {
					Result.FModificationTime = ModificationTime;
				} else {
					Result.FModificationTime = System.DateTime.FromOADate(0);
				}
				// Same recipe as RecalculateETag, modification time plus size, so ETags from
				// acquire, list and write can be compared with each other.
				Result.FETag = SBFileDataStorage.__Global.ComposeETag(Result.FModificationTime, Result.FSize);
				// An object counts as secured only if its metadata file exists and is non-empty;
				// an empty metadata file leaves it unsecured.
				if (!FEmbeddedMetadataMode && (Real.FileExists(ObjMetPath) && (GetFileSystemAdapterFileSize(ObjMetPath) > 0))) {
					Result.FSecured = true;
				}
				AcquiredObj = Result;
			}
			this.DSFinishOperation(SBDataStorage.TSBDataStorageOperation.dsoReadInfo);
			return AcquiredObj;
		}

		/// <summary>
		/// Frees the object and sets the caller's reference to null.
		/// </summary>
		protected internal override void DSReleaseObject(ref SBDataStorage.TElCustomDataStorageObject Obj, object Data) {
			object TempObject = Obj;
			SBUtils.__Global.FreeAndNil(ref TempObject);
			Obj = (SBDataStorage.TElCustomDataStorageObject)TempObject;
		}

		/// <summary>
		/// Deletes the data file and, outside embedded mode, the metadata file, then frees Obj. The
		/// ETag precondition applies only when the params carry a non-empty ETag; an object alone
		/// never triggers it.
		/// </summary>
		protected internal override void DSDeleteObject(ref SBDataStorage.TElCustomDataStorageObject Obj, object Data) {
			string ObjName;
			string ObjPath = null;
			string ObjMetPath = null;
			System.DateTime CreationTime = default(System.DateTime);
			System.DateTime ModificationTime = default(System.DateTime);
			System.DateTime LastAccessTime = default(System.DateTime);
			SBCustomFSAdapter.TElCustomFileSystemAdapter Real = CurrentFSAdapter();
			byte[] StatETag = SBUtils.__Global.EmptyArray();
			long StatSize;
			this.DSStartOperation(SBDataStorage.TSBDataStorageOperation.dsoDelete);
			if (Obj != null) {
				ObjName = Obj.Name;
			} else if (Data != null) {
				ObjName = ((TElFileDataStorageParams)Data).ObjName;
			} else {
				throw new EElFileDataStorageError(129030, "Bad parameters");
			}
			GetFilenames(ObjName, ref ObjPath, ref ObjMetPath);
			if (Real.FileExists(ObjPath)) {
				// The ETag is composed directly from times and size, matching what RecalculateETag
				// would produce for the file.
				if ((Data != null) && (((TElFileDataStorageParams)Data).ETag != null) && (((TElFileDataStorageParams)Data).ETag.Length > 0)) {
					Real.FileGetTimes(ObjPath, ref CreationTime, ref ModificationTime, ref LastAccessTime);
					StatSize = GetFileSystemAdapterFileSize(ObjPath);
					StatETag = SBFileDataStorage.__Global.ComposeETag(ModificationTime, StatSize);
					if (!SBUtils.__Global.CompareContent(((TElFileDataStorageParams)Data).ETag, StatETag)) {
						throw new EElPreconditionFailedFileDataStorageError("Precondition failed", StatETag);
					}
				}
			}
			// Each file is deleted only if present, so deleting a missing object does nothing
			// besides freeing Obj.
			if (Real.FileExists(ObjPath)) {
				Real.FileDelete(ObjPath);
			}
			if (!FEmbeddedMetadataMode && Real.FileExists(ObjMetPath)) {
				Real.FileDelete(ObjMetPath);
			}
			if (Obj != null) {
				object TempObject = Obj;
				SBUtils.__Global.FreeAndNil(ref TempObject);
				Obj = (SBDataStorage.TElCustomDataStorageObject)TempObject;
			}
			this.DSFinishOperation(SBDataStorage.TSBDataStorageOperation.dsoDelete);
		}

		/// <summary>
		/// Lists every "*.d" entry in Directory as an object and adds each one to ObjList. Size,
		/// ETag and secured state are read from the file system for every entry.
		/// </summary>
		protected internal override void DSList(object Data, SBDataStorage.TElDataStorageObjectList ObjList) {
			TElFileDataStorageObject TempDSO;
			string ObjPath = null;
			string ObjMetPath = null;
			string Path;
			int i;
			SBCustomFSAdapter.TElCustomFileSystemAdapter Real = CurrentFSAdapter();
			this.DSStartOperation(SBDataStorage.TSBDataStorageOperation.dsoList);
			SBCustomFSAdapter.TElVFSEntryInformationList Files = null;
			Path = FDirectory;
			CheckFileSystemAdapterError(Real.EnumDirectoryEntries(Path, "*.d", false, out Files));
			try {
				string FullName;
				int LastIndex = Files.Count - 1;
				for (i = 0; i <= LastIndex; i++) {
					// A separator is added only when Directory is non-empty and does not already
					// end with one. This matches the path building in GetFilenames.
					FullName = Path;
					if (((FullName != null) ? FullName.Length : 0) > 0 && (FullName[((FullName != null) ? FullName.Length : 0) - 1] != Real.PathSeparator)) {
						FullName = (FullName + new string(Real.PathSeparator, 1));
					}
					FullName = (FullName + Files[i].Name);
					TempDSO = new TElFileDataStorageObject();
					TempDSO.FSize = Files[i].Size;
					TempDSO.FName = Files[i].Name;
					TempDSO.FETag = RecalculateETag(FullName);
					// Two characters, the length of ".d", are trimmed from the entry name.
					// Example: "report.d" becomes the object name "report", whose metadata path is
					// then rebuilt through GetFilenames.
					TempDSO.FName = SBStrUtils.__Global.StringSubstring(TempDSO.FName, 0, (((TempDSO.FName != null) ? TempDSO.FName.Length : 0) - 2));
					GetFilenames(TempDSO.FName, ref ObjPath, ref ObjMetPath);
					TempDSO.FSecured = false;
					if (!FEmbeddedMetadataMode && (Real.FileExists(ObjMetPath) && (GetFileSystemAdapterFileSize(ObjMetPath) > 0))) {
						TempDSO.FSecured = true;
					}
					TempDSO.AddToList(ObjList);
				}
			} finally {
				// The entry list returned by the adapter belongs to this method and is freed even
				// when building an entry throws.
				object TempObject = Files;
				SBUtils.__Global.FreeAndNil(ref TempObject);
				Files = (SBCustomFSAdapter.TElVFSEntryInformationList)TempObject;
			}
			this.DSFinishOperation(SBDataStorage.TSBDataStorageOperation.dsoList);
		}

		/// <summary>
		/// Maps an object name to its data file path and metadata file path. Example: Directory
		/// "data", separator '\', name "a/b" and the default extensions give "data\a\b.d" and
		/// "data\a\b.md". Any ".." segment is rejected so names cannot climb above Directory.
		/// </summary>
		protected internal void GetFilenames(string ObjName, ref string ObjFile, ref string ObjMetadataFile) {
			string WorkingDir;
			char AdapterPathSymbol;
			SBCustomFSAdapter.TElCustomFileSystemAdapter Real = CurrentFSAdapter();
			AdapterPathSymbol = Real.PathSeparator;
			if (ObjName != null) {
				// The name is split on both slash kinds and on the adapter separator, so ".." is
				// caught whichever separator the caller used.
				string[] NameParts = ObjName.Split(new char[] { '/', '\\', AdapterPathSymbol });
				for (int j = 0; j < NameParts.Length; j++) {
					if (NameParts[j] == "..") {
						throw new EElFileDataStorageError(129030, "Invalid object name");
					}
				}
			}
			WorkingDir = FDirectory;
			if (((WorkingDir != null) ? WorkingDir.Length : 0) > 0 && (WorkingDir[((WorkingDir != null) ? WorkingDir.Length : 0) - 1] != AdapterPathSymbol)) {
				WorkingDir = (WorkingDir + new string(AdapterPathSymbol, 1));
			}
			// An empty extension uses the bare name. An extension with a leading dot is appended
			// as is; otherwise a dot is inserted, so "d" and ".d" give the same path.
			if (SBStrUtils.__Global.StringIsEmpty(FDataFileExtention)) {
				ObjFile = (WorkingDir + ObjName);
			} else if (SBStrUtils.__Global.StringStartsWith(FDataFileExtention, ".")) {
				ObjFile = (WorkingDir + ObjName + FDataFileExtention);
			} else {
				ObjFile = (WorkingDir + ObjName + "." + FDataFileExtention);
			}
			if (SBStrUtils.__Global.StringIsEmpty(FMedataFileExtension)) {
				ObjMetadataFile = (WorkingDir + ObjName);
			} else if (SBStrUtils.__Global.StringStartsWith(FMedataFileExtension, ".")) {
				ObjMetadataFile = (WorkingDir + ObjName + FMedataFileExtension);
			} else {
				ObjMetadataFile = (WorkingDir + ObjName + "." + FMedataFileExtension);
			}
			// Both slash kinds are normalised to the adapter's separator after the paths are
			// built, so object names may use either form.
			ObjFile = SBStrUtils.__Global.StringReplace(ObjFile, "/", new string(Real.PathSeparator, 1));
			ObjFile = SBStrUtils.__Global.StringReplace(ObjFile, "\\", new string(Real.PathSeparator, 1));
			ObjMetadataFile = SBStrUtils.__Global.StringReplace(ObjMetadataFile, "/", new string(Real.PathSeparator, 1));
			ObjMetadataFile = SBStrUtils.__Global.StringReplace(ObjMetadataFile, "\\", new string(Real.PathSeparator, 1));
			// In embedded mode the metadata path is blanked and the equality check is skipped.
			// Otherwise equal paths are refused because data and metadata would overwrite each
			// other.
			if (FEmbeddedMetadataMode) {
				ObjMetadataFile = "";
			} else if (SBStrUtils.__Global.StringEquals(ObjFile, ObjMetadataFile, true)) {
				throw new EElFileDataStorageError(129030, "Data file extension cannot equal metadata file extension");
			}
		}

		/// <summary>
		/// Calls the progress callback if one was given and converts a raised abort flag into an
		/// exception. That exception leaves the copy loops through their finally blocks, which
		/// close the file.
		/// </summary>
		protected internal void ReportProgress(SBDataStorage.TSBDataStorageProgressFunc ProgressFunc, SBDataStorage.TSBDataStorageOperation Operation, long Total, long Current) {
			if (ProgressFunc != null) {
				bool AbortFlag = false;
				ProgressFunc(Operation, Total, Current, null, ref AbortFlag);
				if (AbortFlag) {
					throw new EElFileDataStorageError(129042, "Operation interrupted by user");
				}
			}
		}

		/// <summary>
		/// Any non-zero adapter result becomes the same exception, so the adapter's specific code
		/// is not passed on.
		/// </summary>
		protected internal void CheckFileSystemAdapterError(int ErrCode) {
			if (ErrCode != 0) {
				throw new EElFileDataStorageError(129055, "Storage file is inaccessible");
			}
		}

		/// <summary>
		/// Opens the file only to ask its size and closes it in finally. A file that cannot be
		/// opened raises the inaccessible-storage error.
		/// </summary>
		protected internal long GetFileSystemAdapterFileSize(string Path) {
			object File = null;
			SBCustomFSAdapter.TElCustomFileSystemAdapter Real = CurrentFSAdapter();
			CheckFileSystemAdapterError(Real.FileOpen(Path, ((uint)(SBCustomFSAdapter.TSBFileOpenMode.foRead)), SBCustomFSAdapter.TSBFileShareMode.smReadWrite, ref File));
			try {
				return Real.FileGetSize(File);
			} finally {
				Real.FileClose(File);
			}
		}

		/// <summary>
		/// Returns -1 when Stream.Length throws, for example on a non-seekable stream, unless
		/// DefaultExceptionHandler asks for a rethrow. A total of -1 is passed to ReportProgress
		/// unchanged.
		/// </summary>
		protected internal long TryGetStreamSize(System.IO.Stream Stream) {
			long Result = -1;
			try {
				Result = Stream.Length;
			} catch (System.Exception E) {
				if (SBUtils.__Global.DefaultExceptionHandler(E)) {
					throw;
				}
			}
			return Result;
		}

		/// <summary>
		/// Resolved on each call, so assigning or clearing FileSystemAdapter takes effect on the
		/// next operation.
		/// </summary>
		protected internal SBCustomFSAdapter.TElCustomFileSystemAdapter CurrentFSAdapter() {
			SBCustomFSAdapter.TElCustomFileSystemAdapter Result;
			if (FFileSystemAdapter == null) {
				Result = FDefaultFSAdapter;
			} else {
				Result = FFileSystemAdapter;
			}
			return Result;
		}

		/// <summary>
		/// Reads the modification time and size through the current adapter and composes the ETag
		/// from them. It must run after the file is closed so both values are final.
		/// </summary>
		protected internal byte[] RecalculateETag(string Filename) {
			System.DateTime CreationTime = default(System.DateTime);
			System.DateTime ModificationTime = default(System.DateTime);
			System.DateTime LastAccessTime = default(System.DateTime);
			CurrentFSAdapter().FileGetTimes(Filename, ref CreationTime, ref ModificationTime, ref LastAccessTime);
			long Size = GetFileSystemAdapterFileSize(Filename);
			return SBFileDataStorage.__Global.ComposeETag(ModificationTime, Size);
		}

		protected internal void SetFileSystemAdapter(SBCustomFSAdapter.TElCustomFileSystemAdapter Value) {
			FFileSystemAdapter = Value;
		}

		/// <summary>
		/// Defaults: local-disk adapter, no directory prefix, data files ending in ".d" and
		/// metadata files ending in ".md".
		/// </summary>
		public TElFileDataStorage() {
			FDefaultFSAdapter = new SBDiskFSAdapter.TElDiskFileSystemAdapter();
			FDirectory = SBStrUtils.__Global.EmptyString;
			FDataFileExtention = ".d";
			FMedataFileExtension = ".md";
		}

		/// <summary>
		/// Frees the built-in adapter and also any adapter assigned through FileSystemAdapter, so
		/// an assigned adapter must not be freed by its owner as well.
		/// </summary>
		public override void Destroy() {
			object TempObject = FDefaultFSAdapter;
			SBUtils.__Global.FreeAndNil(ref TempObject);
			FDefaultFSAdapter = (SBCustomFSAdapter.TElCustomFileSystemAdapter)TempObject;
			TempObject = FFileSystemAdapter;
			SBUtils.__Global.FreeAndNil(ref TempObject);
			FFileSystemAdapter = (SBCustomFSAdapter.TElCustomFileSystemAdapter)TempObject;
			SBUtils.__Global.ReleaseString(ref FDirectory);
			base.Destroy();
		}

		/// <summary>
		/// Wraps the name in temporary params for DSAcquireObject. Returns null when the object
		/// does not exist; otherwise the caller owns the result.
		/// </summary>
		public TElFileDataStorageObject AcquireObject(string ObjName) {
			TElFileDataStorageParams Data = new TElFileDataStorageParams(ObjName);
			try {
				return DSAcquireObject(Data) as TElFileDataStorageObject;
			} finally {
				object TempObject = Data;
				SBUtils.__Global.FreeAndNil(ref TempObject);
				Data = (TElFileDataStorageParams)TempObject;
			}
		}

		/// <summary>
		/// Converts the string to bytes with BytesOfString and rewinds the memory stream, because
		/// reading starts at the stream's current position.
		/// </summary>
		public void WriteObject(string ObjName, string Data, SBDataStorage.TElCustomDataStorageSecurityHandler Handler) {
			System.IO.MemoryStream S = new System.IO.MemoryStream();
			try {
				byte[] B = SBUtils.__Global.BytesOfString(Data);
				S.Write(B, 0, ((B != null) ? B.Length : 0));
				S.Position = 0;
				WriteObject(ObjName, S, Handler);
			} finally {
				object TempObject = S;
				SBUtils.__Global.FreeAndNil(ref TempObject);
				S = (System.IO.MemoryStream)TempObject;
			}
		}

		/// <summary>
		/// Passes Count 0, which DSRawWriteObject treats as copy to the end of Strm.
		/// </summary>
		public void WriteObject(string ObjName, System.IO.Stream Strm, SBDataStorage.TElCustomDataStorageSecurityHandler Handler) {
			TElFileDataStorageParams Params = new TElFileDataStorageParams(ObjName);
			try {
				DSWriteObject(Strm, 0, null, Params, Handler);
			} finally {
				object TempObject = Params;
				SBUtils.__Global.FreeAndNil(ref TempObject);
				Params = (TElFileDataStorageParams)TempObject;
			}
		}

		public void WriteObject(string ObjName, System.IO.Stream Strm, byte[] ETag, SBDataStorage.TElCustomDataStorageSecurityHandler Handler) {
			TElFileDataStorageParams Params = new TElFileDataStorageParams(ObjName, "", ETag);
			try {
				DSWriteObject(Strm, 0, null, Params, Handler);
			} finally {
				object TempObject = Params;
				SBUtils.__Global.FreeAndNil(ref TempObject);
				Params = (TElFileDataStorageParams)TempObject;
			}
		}

		/// <summary>
		/// After the write, NewETag receives the ETag that DSRawWriteObject stored on the params,
		/// for use as the next precondition.
		/// </summary>
		public void WriteObject(string ObjName, System.IO.Stream Strm, byte[] ETag, SBDataStorage.TElCustomDataStorageSecurityHandler Handler, ref byte[] NewETag) {
			TElFileDataStorageParams Params = new TElFileDataStorageParams(ObjName, "", ETag);
			try {
				DSWriteObject(Strm, 0, null, Params, Handler);
				NewETag = Params.NewETag;
			} finally {
				object TempObject = Params;
				SBUtils.__Global.FreeAndNil(ref TempObject);
				Params = (TElFileDataStorageParams)TempObject;
			}
		}

		/// <summary>
		/// The params carry an empty name because the raw methods take the name from Obj when it is
		/// not null.
		/// </summary>
		public void WriteObject(TElFileDataStorageObject Obj, System.IO.Stream Strm, SBDataStorage.TElCustomDataStorageSecurityHandler Handler) {
			TElFileDataStorageParams Params = new TElFileDataStorageParams("");
			try {
				DSWriteObject(Strm, 0, Obj, Params, Handler);
			} finally {
				object TempObject = Params;
				SBUtils.__Global.FreeAndNil(ref TempObject);
				Params = (TElFileDataStorageParams)TempObject;
			}
		}

		public void WriteObject(TElFileDataStorageObject Obj, System.IO.Stream Strm, byte[] ETag, SBDataStorage.TElCustomDataStorageSecurityHandler Handler) {
			TElFileDataStorageParams Params = new TElFileDataStorageParams("", "", ETag);
			try {
				DSWriteObject(Strm, 0, Obj, Params, Handler);
			} finally {
				object TempObject = Params;
				SBUtils.__Global.FreeAndNil(ref TempObject);
				Params = (TElFileDataStorageParams)TempObject;
			}
		}

		/// <summary>
		/// Strm.Length is passed as Count, and the raw writer clamps it to the bytes left after
		/// Strm's current position.
		/// </summary>
		public void WriteBlock(string ObjName, System.IO.Stream Strm, SBDataStorage.TElCustomDataStorageSecurityHandler Handler, long Offset, ref long Written) {
			TElFileDataStorageParams Params = new TElFileDataStorageParams(ObjName);
			try {
				DSWriteBlock(Strm, Strm.Length, Offset, ref Written, null, Params, Handler);
			} finally {
				object TempObject = Params;
				SBUtils.__Global.FreeAndNil(ref TempObject);
				Params = (TElFileDataStorageParams)TempObject;
			}
		}

		/// <summary>
		/// The security handler produced by the read is not needed here, so it is freed before
		/// returning.
		/// </summary>
		public void ReadObject(string ObjName, System.IO.Stream Strm) {
			TElFileDataStorageParams Params = new TElFileDataStorageParams(ObjName);
			SBDataStorage.TElCustomDataStorageSecurityHandler TempSec;
			object TempObject;
			try {
				TempSec = null;
				DSReadObject(Strm, null, Params, ref TempSec);
				if (TempSec != null) {
					TempObject = TempSec;
					SBUtils.__Global.FreeAndNil(ref TempObject);
					TempSec = (SBDataStorage.TElCustomDataStorageSecurityHandler)TempObject;
				}
			} finally {
				TempObject = Params;
				SBUtils.__Global.FreeAndNil(ref TempObject);
				Params = (TElFileDataStorageParams)TempObject;
			}
		}

		public void ReadObject(string ObjName, System.IO.Stream Strm, byte[] ETag) {
			TElFileDataStorageParams Params = new TElFileDataStorageParams(ObjName, "", ETag);
			SBDataStorage.TElCustomDataStorageSecurityHandler TempSec;
			object TempObject;
			try {
				TempSec = null;
				DSReadObject(Strm, null, Params, ref TempSec);
				if (TempSec != null) {
					TempObject = TempSec;
					SBUtils.__Global.FreeAndNil(ref TempObject);
					TempSec = (SBDataStorage.TElCustomDataStorageSecurityHandler)TempObject;
				}
			} finally {
				TempObject = Params;
				SBUtils.__Global.FreeAndNil(ref TempObject);
				Params = (TElFileDataStorageParams)TempObject;
			}
		}

		/// <summary>
		/// Starts from the object's own handler. If the read hands back a different one, the old
		/// handler is freed and the new one is kept on Obj, so Obj always holds the latest handler.
		/// </summary>
		public void ReadObject(TElFileDataStorageObject Obj, System.IO.Stream Strm) {
			TElFileDataStorageParams Params = new TElFileDataStorageParams("");
			SBDataStorage.TElCustomDataStorageSecurityHandler TempSec;
			object TempObject;
			try {
				if (Obj.FHandler != null) {
					TempSec = Obj.FHandler;
				} else {
					TempSec = null;
				}
				DSReadObject(Strm, Obj, Params, ref TempSec);
				if ((TempSec != null) && (TempSec != Obj.FHandler)) {
					TempObject = Obj.FHandler;
					SBUtils.__Global.FreeAndNil(ref TempObject);
					Obj.FHandler = (SBDataStorage.TElCustomDataStorageSecurityHandler)TempObject;
					Obj.FHandler = TempSec;
				}
			} finally {
				TempObject = Params;
				SBUtils.__Global.FreeAndNil(ref TempObject);
				Params = (TElFileDataStorageParams)TempObject;
			}
		}

		public void ReadObject(TElFileDataStorageObject Obj, System.IO.Stream Strm, byte[] ETag) {
			TElFileDataStorageParams Params = new TElFileDataStorageParams("", "", ETag);
			SBDataStorage.TElCustomDataStorageSecurityHandler TempSec;
			object TempObject;
			try {
				TempSec = null;
				DSReadObject(Strm, Obj, Params, ref TempSec);
				if (TempSec != null) {
					TempObject = TempSec;
					SBUtils.__Global.FreeAndNil(ref TempObject);
					TempSec = (SBDataStorage.TElCustomDataStorageSecurityHandler)TempObject;
				}
			} finally {
				TempObject = Params;
				SBUtils.__Global.FreeAndNil(ref TempObject);
				Params = (TElFileDataStorageParams)TempObject;
			}
		}

		/// <summary>
		/// The copied object returned by DSCopyObject and any handler it produced are freed
		/// immediately, so this overload returns nothing.
		/// </summary>
		public void CopyObject(string SrcObjName, string DestObjName, SBDataStorage.TElCustomDataStorageSecurityHandler Handler) {
			TElFileDataStorageParams Params = new TElFileDataStorageParams(SrcObjName, DestObjName);
			SBDataStorage.TElCustomDataStorageSecurityHandler TempSec;
			SBDataStorage.TElCustomDataStorageObject TempDSO;
			object TempObject;
			try {
				TempSec = null;
				TempDSO = DSCopyObject(null, Params, ref TempSec, Handler);
				if (TempSec != null) {
					TempObject = TempSec;
					SBUtils.__Global.FreeAndNil(ref TempObject);
					TempSec = (SBDataStorage.TElCustomDataStorageSecurityHandler)TempObject;
				}
				TempObject = TempDSO;
				SBUtils.__Global.FreeAndNil(ref TempObject);
				TempDSO = (SBDataStorage.TElCustomDataStorageObject)TempObject;
			} finally {
				TempObject = Params;
				SBUtils.__Global.FreeAndNil(ref TempObject);
				Params = (TElFileDataStorageParams)TempObject;
			}
		}

		/// <summary>
		/// A null object makes the raw delete take the name from the params.
		/// </summary>
		public void DeleteObject(string ObjName) {
			TElFileDataStorageParams Params = new TElFileDataStorageParams(ObjName);
			try {
				SBDataStorage.TElCustomDataStorageObject TempDSO = null;
				DSDeleteObject(ref TempDSO, Params);
			} finally {
				object TempObject = Params;
				SBUtils.__Global.FreeAndNil(ref TempObject);
				Params = (TElFileDataStorageParams)TempObject;
			}
		}

		public void DeleteObject(string ObjName, byte[] ETag) {
			TElFileDataStorageParams Params = new TElFileDataStorageParams(ObjName, "", ETag);
			try {
				SBDataStorage.TElCustomDataStorageObject TempDSO = null;
				DSDeleteObject(ref TempDSO, Params);
			} finally {
				object TempObject = Params;
				SBUtils.__Global.FreeAndNil(ref TempObject);
				Params = (TElFileDataStorageParams)TempObject;
			}
		}

		/// <summary>
		/// Only the data file is checked; a metadata file with no data file does not count. Names
		/// containing ".." throw from GetFilenames.
		/// </summary>
		public bool ObjectExists(string ObjName) {
			string ObjPath = null;
			string ObjMetPath = null;
			SBCustomFSAdapter.TElCustomFileSystemAdapter Real = CurrentFSAdapter();
			GetFilenames(ObjName, ref ObjPath, ref ObjMetPath);
			return Real.FileExists(ObjPath);
		}

		/// <summary>
		/// Reads the metadata through the embedded or the external path depending on the mode.
		/// Throws if the object does not exist and returns null when it has no metadata. Otherwise
		/// the factory builds a handler from the bytes, which the caller owns.
		/// </summary>
		public SBDataStorage.TElCustomDataStorageSecurityHandler GetProtectionInfo(string ObjName) {
			byte[] SecMetadata = null;
			TElFileDataStorageParams Params;
			SBDataStorage.TElCustomDataStorageSecurityHandler Result = null;
			Params = new TElFileDataStorageParams(ObjName);
			try {
				if (FEmbeddedMetadataMode) {
					if (!DSGetEmbSecMetadata(null, Params, ref SecMetadata)) {
						throw new SBDataStorage.EElDataStorageError("Object does not exist");
					}
				} else if (!DSGetSecMetadata(null, Params, ref SecMetadata)) {
					throw new SBDataStorage.EElDataStorageError("Object does not exist");
				}
				if (((SecMetadata != null) ? SecMetadata.Length : 0) > 0) {
					Result = SBDataStorage.__Global.DataStorageSecurityHandlersFactory().CreateInstanceFromMetadata(SecMetadata);
				}
			} finally {
				object TempObject = Params;
				SBUtils.__Global.FreeAndNil(ref TempObject);
				Params = (TElFileDataStorageParams)TempObject;
			}
			return Result;
		}

		/// <summary>
		/// Extension with or without a leading dot; see GetFilenames for how it is joined to the
		/// name.
		/// </summary>
		public string DataFileExtension {
			get {
				return FDataFileExtention;
			}
			set {
				FDataFileExtention = value;
			}
		}

		public string Directory {
			get {
				return FDirectory;
			}
			set {
				FDirectory = value;
			}
		}

		protected internal override bool EmbeddedMetadataMode {
			get {
				return FEmbeddedMetadataMode;
			}
			set {
				FEmbeddedMetadataMode = value;
			}
		}

		/// <summary>
		/// The getter returns only a user-assigned adapter, so it is null while the built-in disk
		/// adapter is in use; CurrentFSAdapter gives the one actually used.
		/// </summary>
		public SBCustomFSAdapter.TElCustomFileSystemAdapter FileSystemAdapter {
			get {
				return FFileSystemAdapter;
			}
			set {
				SetFileSystemAdapter(value);
			}
		}

		public string MedataFileExtension {
			get {
				return FMedataFileExtension;
			}
			set {
				FMedataFileExtension = value;
			}
		}

		public override bool Overwrite {
			get {
				return FOverwrite;
			}
			set {
				FOverwrite = value;
			}
		}

		public override bool PassthroughMode {
			get {
				return FPassthroughMode;
			}
			set {
				FPassthroughMode = value;
			}
		}

		/// <summary>
		/// Index 0 gives "name.copy" and index n gives "name.copy.n", for example "a.copy.2" for
		/// index 2.
		/// </summary>
		private string GetCopyName(string OrigName, int NameIdx) {
			string Result;
			if (NameIdx == 0) {
				Result = OrigName + ".copy";
			} else {
				Result = OrigName + ".copy." + SBStrUtils.__Global.IntToStr(NameIdx);
			}
			return Result;
		}
	}
}
