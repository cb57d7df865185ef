/*
 * Builds ZIP archives. Entries are first gathered into the directory tree from disk paths, streams
 * or byte buffers. Writing gives each entry a local header, runs its data through a chain of
 * processing units, and ends with a central directory and end records. Compress runs
 * InternalBeginCompression, InternalUpdateCompression and InternalFinishCompression in one call,
 * while BeginCompression, UpdateCompression and EndCompression spread those steps out, so entries
 * added in between are written on the next update. FOutputStream, FCompressionStream,
 * FProcessingUnits, FBuffer, FProcessed and the overall progress counters are shared by these
 * steps and are only meaningful while FCompressing is set. When an existing archive is rewritten,
 * entries marked as already compressed are copied byte for byte before new ones are compressed.
 */
using System;
using System.Collections;
using System.IO;

using SBArcBase;
using SBConstants;
using SBCRC;
using SBCustomFSAdapter;
using SBLzma;
using SBStrUtils;
using SBUtils;
using static SBZipConstants.__Global;
using SBZipEntities;
using SBZipUtils;
using static SBStrUtils.__Global;
using static SBUtils.__Global;
using static SBArcBase.__Global;
using static SBCRC.__Global;
using static SBCustomFSAdapter.__Global;
using static SBZipUtils.__Global;
using static SBArcTar.__Global;

namespace MelnoDex 
{
	/// <summary>
	///  The component for creating ZIP archives and compressing/adding files.
	///  
	///     The archive is created with <see cref="CreateArchive"/>, entries are added with the Add, AddDirContents
	///     and MakeDir methods, and the archive is written either by <see cref="Compress()"/> or by the
	///     BeginCompression / UpdateCompression / EndCompression sequence.
	/// 
	///     Each entry is passed through a chain of processing units: a stored, Deflate, BZip2 or LZMA
	///     compressing unit, optionally followed by a WinZip AES, strong or traditional encrypting unit.
	/// </summary>
	[System.ComponentModel.ToolboxItem(true)]
	[SBTypes.PopulateAsyncMethods(true)]
	public class TElZipWriter : TElZipReader
	{
		/// <summary>
		/// Set for the span of a compression session. Begin and Compress refuse to start while it
		/// is set, and Destroy, Close and CreateArchive call EndCompression when they find it set.
		/// </summary>
		protected internal  Boolean FCompressing;
		/// <summary>
		/// Set by CreateArchive and cleared by Close. While it is false, InternalBeginCompression
		/// first copies the already compressed entries of the opened archive into the output.
		/// SetMimeType only edits the directory while this is true.
		/// </summary>
		protected internal  Boolean FNewArchive;
		/// <summary>
		/// Read once per added file entry by SetupAddedFileEntry, so changing it later does not
		/// alter entries that are already in the directory.
		/// </summary>
		protected internal  Boolean FEncrypt;

		/// <summary>
		/// True when the output is FWorkStream itself. Writing then restarts at offset 0, and the
		/// stream is not closed at the end.
		/// </summary>
		protected internal  Boolean FSameArchive;

		/// <summary>
		/// Combined with DirectoryEncrypted, this turns on anonymised local headers and an
		/// encrypted central directory.
		/// </summary>
		protected internal  Boolean FStrongEncryption;
		/// <summary>
		/// Decides what Add does when an entry with the same name already exists under the parent.
		/// The constructor defaults it to armNever, which keeps the existing entry.
		/// </summary>
		protected internal  TSBArcReplaceMode FReplaceMode;
		protected internal  Boolean FWinZipEncryption;
		/// <summary>
		/// Copied into each entry only when WinZipEncryption is on at the time the entry is added.
		/// The constructor sets it to 128.
		/// </summary>
		protected internal  UInt32 FWinZipAesKeySize;

		protected internal  TElZipStrongEncryptionInfo FStrongEncryptionInfo;
		
		/// <summary>
		/// Receives local headers, entry data and the central directory. It is null outside a
		/// compression session.
		/// </summary>
		protected internal  Stream FOutputStream;
		/// <summary>
		/// True only when the writer opened the destination itself through the file system adapter.
		/// Only then do EndCompression and Compress(String) close and free the stream.
		/// </summary>
		protected internal  Boolean FOwnOutputStream;
		/// <summary>
		/// Position where the archive begins inside FOutputStream. Every offset stored in headers
		/// is taken relative to it, so an archive can be written after existing data. Example: a
		/// destination already at position 1000 gives the first entry LocalHeaderOffset 1000 - 1000
		/// = 0.
		/// </summary>
		protected internal  UInt64 FOutputStreamBeginOffset;

		/// <summary>
		/// Input of the entry being compressed, obtained by DoCompressionStreamNeeded. It is
		/// replaced for each entry.
		/// </summary>
		protected internal  Stream FCompressionStream;
		/// <summary>
		/// True when DoCompressionStreamNeeded created the stream (a file opened from InputPath, or
		/// a MemoryStream built from InputData). InternalFinishCompression closes the stream only
		/// in that case, and never closes streams supplied by the caller.
		/// </summary>
		protected internal  Boolean FOwnCompressionStream;

		/// <summary>
		/// Method assigned to every later added entry and used for a compressed central directory.
		/// The constructor defaults it to Deflate.
		/// </summary>
		protected internal  UInt32 FCompressionAlgorithm;
		/// <summary>
		/// Defaults to 6. The BZip2 and LZMA entry units reject values outside 1..9 when the chain
		/// is built, not when the value is set.
		/// </summary>
		protected internal  UInt32 FCompressionLevel;

		/// <summary>
		/// Reset to 0 by InternalBeginCompression. Each entry anonymised by
		/// AdjustEntryBeforeCompression takes the next value as its local file name.
		/// </summary>
		protected internal  UInt32 FEntryCounter;

		/// <summary>
		/// Counts the central directory bytes before any compression or encryption. It becomes
		/// OriginalSize in the ZIP64 end record.
		/// </summary>
		protected internal  Int64 FCentralDirUncompressedSize;

		/// <summary>
		/// Only the UseUTF8Filenames property reads or writes this field.
		/// </summary>
		protected internal  Boolean FUseUTF8Filenames;

		protected internal  TSBZipCompressionStreamNeededEvent FOnCompressionStreamNeeded;
		protected internal  TSBZipCompressionStartEvent FOnCompressionStart;
		protected internal  TSBZipCompressionFinishedEvent FOnCompressionFinished;
		#region Accessors

		protected internal virtual UInt32 GetCompressionAlgorithm()
		{
			return FCompressionAlgorithm;
		}

		protected internal virtual void SetCompressionAlgorithm(UInt32 Value)
		{
			FCompressionAlgorithm = Value;
		}

		protected internal virtual UInt32 GetCompressionLevel()
		{
			return FCompressionLevel;
		}

		protected internal virtual void SetCompressionLevel(UInt32 Value)
		{
			FCompressionLevel = Value;
		}

		protected internal virtual Boolean GetEncrypt()
		{
			return FEncrypt;
		}

		protected internal virtual void SetEncrypt(Boolean Value)
		{
			FEncrypt = Value;
		}

		protected internal virtual Boolean GetStrongEncryption()
		{
			return FStrongEncryption;
		}

		protected internal virtual void SetStrongEncryption(Boolean Value)
		{
			FStrongEncryption = Value;
		}

		protected internal virtual Boolean GetWinZipEncryption()
		{
			return FWinZipEncryption;
		}

		protected internal virtual void SetWinZipEncryption(Boolean Value)
		{
			FWinZipEncryption = Value;
		}

		protected internal override void SetDirectoryCompressed(Boolean Value)
		{
			FDirectoryCompressed = Value;
		}

		protected internal override void SetDirectoryEncrypted(Boolean Value)
		{
			FDirectoryEncrypted = Value;
		}

		protected internal void SetMimeType(String Value)
		{
			// The value is always stored. CreateArchive reads it later to add the entry when no
			// archive is open yet.
			FMimeType = Value;

			// The directory is only touched while a new archive is open. An opened existing
			// archive keeps its entries unchanged.
			if (FNewArchive && FOpened)
			{
				TElZipArchiveDirectoryEntry Entry = Directory.EntryWithName("mimetype");

				// An existing mimetype entry keeps its position, and only its content is replaced.
				if (Entry != null)
				{
					Entry.InputData = StrToUTF8(FMimeType);
				}
				else
				{
					// The mimetype entry must be the archive's first item. Once other entries
					// exist, the method throws instead of appending the entry out of order.
					if (Directory.EntriesCount > 0)
					{
						throw new EElZipError(124958, "Cannot add mimetype entry : it should be the first item in archive");
					}

					Entry = Directory.AddNewEntry("mimetype");

					Entry.IsDirectory = false;
					// Stored, so the mimetype content is written uncompressed.
					Entry.CompressionMethod = TElZipArchiveDirectoryEntry.SB_ZIP_COMPRESSION_STORED;
					Entry.InputData = StrToUTF8(FMimeType);
				}
			}
		}

		#endregion

		/// <summary>
		/// FreeAndNil takes a ref Object, so the typed reference goes through a temporary and is
		/// assigned back. The caller's variable therefore ends up holding whatever FreeAndNil left
		/// in the temporary.
		/// </summary>
		private static void FreeObject<T>(ref T Obj) where T : class
		{
			Object tmp = Obj;
			FreeAndNil(ref tmp);
			Obj = (T)tmp;
		}

		/// <summary>
		/// Sums FileSize over the non-directory entries of FArchiveEntries to seed the overall
		/// progress total. Entries that will be copied rather than compressed are included, because
		/// CopyCompressedEntries also adds their sizes to FOverallProcessed. Example: files of 100
		/// and 250 bytes plus one directory give 350.
		/// </summary>
		protected internal UInt64 CalculateTotalCompressionSize()
		{
			int i;

			UInt64 Result;


			Result = 0;

			for (i = 0; i <= FArchiveEntries.Count-1; i++)
			{
				if (!(FArchiveEntries[i] as TElZipArchiveDirectoryEntry).IsDirectory)
				{
					Result = Result + (FArchiveEntries[i] as TElZipArchiveDirectoryEntry).FileSize;
				}
			}

    				return Result;
		}

		/// <summary>
		/// Computes the CRC-32 of everything from the stream's current position to its end, reading
		/// in 64 KiB chunks. The register starts at 0xFFFFFFFF and is inverted at the end. Example:
		/// 150000 remaining bytes are read as 65536, 65536 and 18928. With SeekBack the position is
		/// restored, so the same stream can be compressed afterwards.
		/// </summary>
		protected internal UInt32 CalculateStreamCRC32(Stream Stream, Boolean SeekBack)
		{
			Byte[] Buffer;

			UInt64 StreamPos, StreamSize;
			Int32 Read;
			UInt32 Result;


			Buffer = null;

			StreamPos = (UInt64)Stream.Position;
			// Only the part after the current position counts, which matches what
			// InternalBeginCompression later measures as the entry size.
			StreamSize = (UInt64)((Stream.Length - Stream.Position));

			try
			{
				SetLength(ref Buffer, 65536);
    
				Result = 0xFFFFFFFF;

				while (StreamSize > 0)
				{
					Read = Stream.Read(Buffer, 0, 65536);
					StreamSize = StreamSize - (UInt64)Read;

					Result = CRC32(Buffer, 0, Read, Result);
				}

				Result = Result ^ 0xFFFFFFFF;

				if (SeekBack)
				{
					Stream.Seek((Int64)StreamPos, SeekOrigin.Begin);
				}
			}
			finally
			{
				// The buffer is released in finally, so it is freed even when a read throws.
				ReleaseArray(ref Buffer);
			}


			return Result;
		}		

		/// <summary>
		/// Builds the processing chain for one entry. Unit 0 compresses according to
		/// Entry.CompressionMethod, and an optional unit 1 encrypts. When both exist, unit 0 loses
		/// its output stream and feeds unit 1, so only the last unit writes to FOutputStream. All
		/// units get the crypto provider manager and are initialized at the end, after every link
		/// is in place.
		/// </summary>
		protected internal virtual void CreateCompressionProcessingUnits(TElZipArchiveDirectoryEntry Entry)
		{
			int ind;
			
			// Drops the chain left over from the previous entry or from the central directory.
			ClearProcessingUnits();


			if (Entry.CompressionMethod == TElZipArchiveDirectoryEntry.SB_ZIP_COMPRESSION_STORED)
			{
				FProcessingUnits.Add(null);
				FProcessingUnits[0] = new TElZipStoredProcessingUnit();
				(FProcessingUnits[0] as TElZipStoredProcessingUnit).OutputStream = FOutputStream;
				(FProcessingUnits[0] as TElZipStoredProcessingUnit).ProcessingEntry = Entry;
			}
			else if (Entry.CompressionMethod == TElZipArchiveDirectoryEntry.SB_ZIP_COMPRESSION_DEFLATED || Entry.CompressionMethod == TElZipArchiveDirectoryEntry.SB_ZIP_COMPRESSION_DEFLATED64)
			{
				// Deflate64 is refused with the same error as an unknown method, so only plain
				// Deflate reaches the unit below.
				if (Entry.CompressionMethod == TElZipArchiveDirectoryEntry.SB_ZIP_COMPRESSION_DEFLATED64)
				{
					throw new EElZipError(124933, "Compression algorithm is not supported");
				}

				FProcessingUnits.Add(null);

				FProcessingUnits[0] = new TElZipDeflateCompressingUnit();
				(FProcessingUnits[0] as TElZipDeflateCompressingUnit).OutputStream = FOutputStream;
				(FProcessingUnits[0] as TElZipDeflateCompressingUnit).ProcessingEntry = Entry;
				(FProcessingUnits[0] as TElZipDeflateCompressingUnit).CompressionLevel = FCompressionLevel;
				(FProcessingUnits[0] as TElZipDeflateCompressingUnit).Deflate64 = Entry.CompressionMethod == TElZipArchiveDirectoryEntry.SB_ZIP_COMPRESSION_DEFLATED64;
			}
			else if (Entry.CompressionMethod == TElZipArchiveDirectoryEntry.SB_ZIP_COMPRESSION_BZIP2)
			{
				// BZip2 accepts only levels 1..9. A level of 0 throws here, before anything for
				// the entry is written.
				if (FCompressionLevel < 1 || FCompressionLevel > 9)
				{
					throw new EElZipError(124944, "Invalid compression level");
				}

				FProcessingUnits.Add(null);
				FProcessingUnits[0] = new TElZipBZip2CompressingUnit();
				(FProcessingUnits[0] as TElZipBZip2CompressingUnit).OutputStream = FOutputStream;
				(FProcessingUnits[0] as TElZipBZip2CompressingUnit).ProcessingEntry = Entry;
				(FProcessingUnits[0] as TElZipBZip2CompressingUnit).CompressionLevel = FCompressionLevel;
			}
			else if (Entry.CompressionMethod == TElZipArchiveDirectoryEntry.SB_ZIP_COMPRESSION_LZMA)
			{
				if (FCompressionLevel < 1 || FCompressionLevel > 9)
				{
					throw new EElZipError(124944, "Invalid compression level");
				}

				FProcessingUnits.Add(null);
				FProcessingUnits[0] = new TElZipLzmaCompressingUnit();

				(FProcessingUnits[0] as TElZipLzmaCompressingUnit).DoProgress = new TSBLzmaOnProgressFunc(DoProgress);

				(FProcessingUnits[0] as TElZipLzmaCompressingUnit).InputStream = FCompressionStream;
				(FProcessingUnits[0] as TElZipLzmaCompressingUnit).OutputStream = FOutputStream;
				(FProcessingUnits[0] as TElZipLzmaCompressingUnit).ProcessingEntry = Entry;
				(FProcessingUnits[0] as TElZipLzmaCompressingUnit).CompressionLevel = FCompressionLevel;
			}
			else
			{
				throw new EElZipError(124933, "Compression algorithm is not supported");
			}

			// Entry.Encrypted is the switch. WinZip AES is checked first, then strong encryption,
			// and traditional encryption is the fallback when neither flag is set.
			if (Entry.Encrypted)
			{
				if (Entry.WinZipEncryption)
				{
					FProcessingUnits.Add(null);
					FProcessingUnits[1] = new TElZipWinZipAesEncryptingUnit();
					(FProcessingUnits[1] as TElZipWinZipAesEncryptingUnit).OutputStream = FOutputStream;
					(FProcessingUnits[1] as TElZipWinZipAesEncryptingUnit).ProcessingEntry = Entry;
					(FProcessingUnits[1] as TElZipWinZipAesEncryptingUnit).Password = FPassword;
					(FProcessingUnits[1] as TElZipWinZipAesEncryptingUnit).OnPasswordNeeded = new TSBZipPasswordNeededEvent(ProcessingUnitPasswordNeeded);
				}
				else if (Entry.StrongEncryption)
				{	
					FProcessingUnits.Add(null);
					FProcessingUnits[1] = new TElZipStrongEncryptionEncryptingUnit();
					(FProcessingUnits[1] as TElZipStrongEncryptionEncryptingUnit).OutputStream = FOutputStream;
					(FProcessingUnits[1] as TElZipStrongEncryptionEncryptingUnit).ProcessingEntry = Entry;
					(FProcessingUnits[1] as TElZipStrongEncryptionEncryptingUnit).Password = FPassword;
					(FProcessingUnits[1] as TElZipStrongEncryptionEncryptingUnit).EncryptionAlgorithm = Entry.StrongEncryptionInfo.EncryptionAlgorithm;
					(FProcessingUnits[1] as TElZipStrongEncryptionEncryptingUnit).EncryptionKeySize = Entry.StrongEncryptionInfo.KeyLength;
					(FProcessingUnits[1] as TElZipStrongEncryptionEncryptingUnit).UseTripleDES = Entry.StrongEncryptionInfo.Use3DES;
					(FProcessingUnits[1] as TElZipStrongEncryptionEncryptingUnit).OnPasswordNeeded = new TSBZipPasswordNeededEvent(ProcessingUnitPasswordNeeded);
				}
				else 
				{	
					FProcessingUnits.Add(null);
					FProcessingUnits[1] = new TElZipOldStyleEncryptingUnit();
					(FProcessingUnits[1] as TElZipOldStyleEncryptingUnit).OutputStream = FOutputStream;
					(FProcessingUnits[1] as TElZipOldStyleEncryptingUnit).ProcessingEntry = Entry;
					// The CRC is computed over the raw input up front, seeking back so compression
					// still reads from the start. It is assigned before the loop at the end runs
					// InitializeProcessing, so it is already set when the traditional unit is
					// initialized.
					Entry.CRC32 = CalculateStreamCRC32(FCompressionStream, true);
					(FProcessingUnits[1] as TElZipOldStyleEncryptingUnit).Password = FPassword;
					(FProcessingUnits[1] as TElZipOldStyleEncryptingUnit).OnPasswordNeeded = new TSBZipPasswordNeededEvent(ProcessingUnitPasswordNeeded);
				}

				(FProcessingUnits[0] as TElZipProcessingUnit).OutputStream = null;
				(FProcessingUnits[0] as TElZipProcessingUnit).OutputProcessingUnit = FProcessingUnits[1] as TElZipProcessingUnit;

			}


			// Initialization happens only after all links are made, so each unit starts with its
			// final output target.
			for (ind = 0; ind <= FProcessingUnits.Count-1; ind++)
			{
				(FProcessingUnits[ind] as TElZipProcessingUnit).CryptoProviderManager = FCryptoProviderManager;
				(FProcessingUnits[ind] as TElZipProcessingUnit).InitializeProcessing();
			}
		}

		/// <summary>
		/// Builds the chain that the central directory bytes pass through, using the writer-level
		/// settings instead of an entry's settings, with no ProcessingEntry. Either unit may be
		/// missing. With only DirectoryEncrypted, the encrypting unit ends up at index 0. With
		/// neither flag set, the chain stays empty and CentralDirectoryWrite writes directly.
		/// </summary>
		protected internal void CreateCentralDirectoryCompressingUnits()
		{
			int ind;

			ClearProcessingUnits();

			if (DirectoryCompressed)
			{
				// CompressionAlgorithm is the writer-wide setting here, not a per-entry method.
				if (CompressionAlgorithm == TElZipArchiveDirectoryEntry.SB_ZIP_COMPRESSION_DEFLATED || CompressionAlgorithm == TElZipArchiveDirectoryEntry.SB_ZIP_COMPRESSION_DEFLATED64)
				{
					if (CompressionAlgorithm == TElZipArchiveDirectoryEntry.SB_ZIP_COMPRESSION_DEFLATED64)
					{
						throw new EElZipError(124933, "Compression algorithm is not supported");
					}

					FProcessingUnits.Add(null);

					FProcessingUnits[0] = new TElZipDeflateCompressingUnit();
					(FProcessingUnits[0] as TElZipDeflateCompressingUnit).OutputStream = FOutputStream;
					(FProcessingUnits[0] as TElZipDeflateCompressingUnit).ProcessingEntry = null;
					(FProcessingUnits[0] as TElZipDeflateCompressingUnit).CompressionLevel = FCompressionLevel;
					(FProcessingUnits[0] as TElZipDeflateCompressingUnit).Deflate64 = CompressionAlgorithm == TElZipArchiveDirectoryEntry.SB_ZIP_COMPRESSION_DEFLATED64;
				}
				else if (CompressionAlgorithm == TElZipArchiveDirectoryEntry.SB_ZIP_COMPRESSION_BZIP2)
				{
					if (FCompressionLevel < 1 || FCompressionLevel > 9)
					{
						throw new EElZipError(124944, "Invalid compression level");
					}

					FProcessingUnits.Add(null);
					FProcessingUnits[0] = new TElZipBZip2CompressingUnit();
					(FProcessingUnits[0] as TElZipBZip2CompressingUnit).OutputStream = FOutputStream;
					(FProcessingUnits[0] as TElZipBZip2CompressingUnit).ProcessingEntry = null;
					(FProcessingUnits[0] as TElZipBZip2CompressingUnit).CompressionLevel = FCompressionLevel;
				}
				else if (CompressionAlgorithm == TElZipArchiveDirectoryEntry.SB_ZIP_COMPRESSION_LZMA)
				{
					if (FCompressionLevel < 0 || FCompressionLevel > 9)
					{
						throw new EElZipError(124944, "Invalid compression level");
					}

					FProcessingUnits.Add(null);
					FProcessingUnits[0] = new TElZipLzmaCompressingUnit();

					(FProcessingUnits[0] as TElZipLzmaCompressingUnit).InputStream = FCompressionStream;
					(FProcessingUnits[0] as TElZipLzmaCompressingUnit).OutputStream = FOutputStream;
					(FProcessingUnits[0] as TElZipLzmaCompressingUnit).ProcessingEntry = null;
					(FProcessingUnits[0] as TElZipLzmaCompressingUnit).CompressionLevel = FCompressionLevel;
				}
				else
				{
					throw new EElZipError(124933, "Compression algorithm is not supported");
				}
			}

			// Directory encryption is only strong encryption, and only when both flags are set.
			// DirectoryEncrypted alone adds no unit.
			if (StrongEncryption && DirectoryEncrypted)
			{
				// Add returns the new index. It is 0 when no compressing unit was created above
				// and 1 when one was.
				ind = FProcessingUnits.Add(null);

				FProcessingUnits[ind] = new TElZipStrongEncryptionEncryptingUnit();

				(FProcessingUnits[ind] as TElZipStrongEncryptionEncryptingUnit).OutputStream = FOutputStream;
				(FProcessingUnits[ind] as TElZipStrongEncryptionEncryptingUnit).ProcessingEntry = null;
				(FProcessingUnits[ind] as TElZipStrongEncryptionEncryptingUnit).Password = FPassword;
				(FProcessingUnits[ind] as TElZipStrongEncryptionEncryptingUnit).EncryptionAlgorithm = StrongEncryptionInfo.EncryptionAlgorithm;
				(FProcessingUnits[ind] as TElZipStrongEncryptionEncryptingUnit).EncryptionKeySize = StrongEncryptionInfo.KeyLength;
				(FProcessingUnits[ind] as TElZipStrongEncryptionEncryptingUnit).UseTripleDES = StrongEncryptionInfo.Use3DES;
				(FProcessingUnits[ind] as TElZipStrongEncryptionEncryptingUnit).OnPasswordNeeded = new TSBZipPasswordNeededEvent(ProcessingUnitPasswordNeeded);

				// A compressing unit exists only when ind > 0. It is then chained into the
				// encrypting unit instead of the file.
				if (ind > 0)
				{
					(FProcessingUnits[ind-1] as TElZipProcessingUnit).OutputStream = null;
					(FProcessingUnits[ind-1] as TElZipProcessingUnit).OutputProcessingUnit = FProcessingUnits[ind] as TElZipProcessingUnit;
				}
			}

			for (ind = 0; ind <= FProcessingUnits.Count-1; ind++)
			{
				(FProcessingUnits[ind] as TElZipProcessingUnit).CryptoProviderManager = FCryptoProviderManager;
				(FProcessingUnits[ind] as TElZipProcessingUnit).InitializeProcessing();
			}
		}		

		/// <summary>
		/// Appends one entry's central header. Entries that were not processed, entries whose
		/// direct parent was not processed, and directories with an empty name (such as the root)
		/// produce nothing. The header is saved through the OnWrite callback instead of a stream,
		/// so its bytes can pass through the directory processing chain.
		/// </summary>
		protected internal void InternalWriteEntryToCentralDir(TElZipArchiveDirectoryEntry Entry)
		{
			if (!Entry.Process)
			{
				return;
			}
			
			if (Entry.Parent != null && !Entry.Parent.Process)
			{
				return;
			}

			if (Entry.IsDirectory)
			{
				String FileName = Entry.FileName;
				if (!string.IsNullOrEmpty(FileName) && FileName.Length > 0)
				{
					Entry.FCentralFileHeader.OnWrite = new TSBZipWriteEvent(CentralDirectoryWrite);
					Entry.FCentralFileHeader.Save(null);
				}
			}
			else
			{
				Entry.FCentralFileHeader.OnWrite = new TSBZipWriteEvent(CentralDirectoryWrite);
				Entry.FCentralFileHeader.Save(null);
			}
		}

		/// <summary>
		/// Receives every central header chunk. It counts the raw size first, then sends the bytes
		/// either into the first unit of the directory chain or straight to FOutputStream. The
		/// Count &gt; 0 test covers the case where DirectoryEncrypted is set without
		/// StrongEncryption and no unit was created.
		/// </summary>
		protected internal void CentralDirectoryWrite(Object Sender, Object UserData, Byte[] Buffer, Int32 Index, Int32 Size)
		{
            FCentralDirUncompressedSize = FCentralDirUncompressedSize + Size;
			if ((DirectoryEncrypted || DirectoryCompressed) && FProcessingUnits.Count > 0)
			{
				(FProcessingUnits[0] as TElZipProcessingUnit).ProcessBlock(Buffer, Index, ref Size);
			}
			else
			{
				FOutputStream.Write(Buffer, Index, Size);
			}
		}

		/// <summary>
		/// Copies the writer's current compression and encryption settings into a newly added file
		/// entry. Each entry therefore keeps the settings that were in effect when it was added,
		/// not those in effect when it is compressed.
		/// </summary>
		protected internal void SetupAddedFileEntry(TElZipArchiveDirectoryEntry Entry)
		{
			Entry.CompressionMethod = FCompressionAlgorithm;
			Entry.CompressionLevel = FCompressionLevel;

			Entry.Encrypted = this.Encrypt;
			Entry.StrongEncryption = StrongEncryption;
			Entry.WinZipEncryption = WinZipEncryption;

			if (this.Encrypt && StrongEncryption)
			{				
				Entry.StrongEncryptionInfoLoaded = true;

				// Marks the writer-level info as password-based before it is assigned, so the
				// entry's copy carries password mode and no certificates.
				StrongEncryptionInfo.UsePassword = true;
				StrongEncryptionInfo.UseCertificates = false;

				Entry.StrongEncryptionInfo.Assign(FStrongEncryptionInfo);
			}
			if (WinZipEncryption)
			{
				// this is AES-encrypted entry
				Entry.WinZipEncryptionVersion = 2;
				Entry.WinZipAesKeySize = WinZipAesKeySize;
			}

			// Called last so that it sees every field set above.
			Entry.UpdateInternalFileData();
		}

		/// <summary>
		/// Only acts when strong encryption and directory encryption are both on. It sets the
		/// central directory encryption bit in the local header, strips every extension except the
		/// ZIP64 one, and replaces the local file name with FEntryCounter in hexadecimal. The real
		/// name then appears only in the encrypted central directory.
		/// </summary>
		protected internal void AdjustEntryBeforeCompression(TElZipArchiveDirectoryEntry Entry)
		{
			int tmpInt;
			int ind;
			
			Byte[] tmpStr = null;


			if (StrongEncryption && DirectoryEncrypted)
			{
				// setting the bit maintained exclusively for central directory fields encryption
				Entry.FLocalFileHeader.GeneralBitFlag = Entry.FLocalFileHeader.GeneralBitFlag | SB_ZIP_GBF_CENTRAL_DIRECTORY_ENCRYPTED;

				// deleting all entry extensions except the ZIP64 one
				tmpInt = 0;
				// The index advances only when an extension is kept, because RemoveExtension
				// shifts the following ones down. Incrementing after a removal would skip one.
				while (tmpInt < Entry.FLocalFileHeader.Extensions.ExtensionCount)
				{
					if (Entry.FLocalFileHeader.Extensions[tmpInt].ExtensionType == 1)
					{
						tmpInt++;
						continue;
					}

					Entry.FLocalFileHeader.Extensions.RemoveExtension(tmpInt);
				}

				// replacing the filename with the hexadecimal entry counter
				tmpInt = (Int32)FEntryCounter;
				ind=0;
				do
				{
					SetLength(ref tmpStr, ind + 1);

					tmpStr[ind] = HexDigits[tmpInt & 0xF];
					ind = ind +1;
					tmpInt = tmpInt >> 4;
				} while (tmpInt != 0 );

				Entry.FLocalFileHeader.FileName = ReverseBuffer(tmpStr);
				ReleaseArray(ref tmpStr);

				FEntryCounter = FEntryCounter + 1;
			}
		}

		/// <summary>
		/// FAlreadyCompressed is what makes CompressEntries, UpdateCompression and
		/// CopyCompressedEntries treat the entry as written from now on.
		/// </summary>
		protected internal void AdjustEntryAfterCompression(TElZipArchiveDirectoryEntry Entry)
		{
			Entry.FAlreadyCompressed = true;

			if (StrongEncryption && DirectoryEncrypted)
			{
				// anonymizing the local entry data
				Entry.FLocalFileHeader.CRC32 = 0;
				Entry.FLocalFileHeader.LastModFileTime = 0;
				Entry.FLocalFileHeader.LastModFileDate = 0;

				// A value of UInt32.MaxValue is the ZIP64 marker meaning the real size is in the
				// ZIP64 extension, which AdjustEntryBeforeCompression kept. It is left in place so
				// readers still look there.
				if (Entry.FLocalFileHeader.CompressedSize < UInt32.MaxValue)
				{
					Entry.FLocalFileHeader.CompressedSize = 0;
				}

				if (Entry.FLocalFileHeader.OriginalSize < UInt32.MaxValue)
				{
					Entry.FLocalFileHeader.OriginalSize = 0;
				}				
			}
		}

		/// <summary>
		/// Prepares one file entry. It obtains the input stream, measures the bytes left in it as
		/// the real FileSize, corrects the overall total by the difference from the earlier
		/// estimate, and builds the processing chain. Example: a total of 5000 with an estimate of
		/// 1000 and 1200 bytes available becomes 5000 - 1000 + 1200 = 5200.
		/// </summary>
		protected internal void InternalBeginCompression(TElZipArchiveDirectoryEntry Entry)
		{
			DoCompressionStreamNeeded(Entry, ref FCompressionStream);
			// Reached when the entry has no InputStream, InputPath or InputData and no handler
			// supplied a stream.
			if (FCompressionStream == null)
			{
				throw new EElZipError(124935, "No input for compression");
			}

			UInt64 tmpInt64 = (UInt64)(FCompressionStream.Length - FCompressionStream.Position);
			FOverallTotal = FOverallTotal - Entry.FileSize + tmpInt64;

			Entry.FileSize = tmpInt64;
			Entry.CompressedSize = 0;

			// An empty encrypted entry is turned into a stored, unencrypted one, so no encrypting
			// unit is built for it and UpdateInternalFileData refreshes it with the cleared flags.
			if (Entry.Encrypted && Entry.FileSize == 0)
			{
				Entry.CompressionMethod = TElZipArchiveDirectoryEntry.SB_ZIP_COMPRESSION_STORED;
				Entry.Encrypted = false;
				Entry.StrongEncryption = false;
				Entry.WinZipEncryption = false;
				Entry.StrongEncryptionInfoLoaded = false;
				Entry.UpdateInternalFileData();
			}			
			
			CreateCompressionProcessingUnits(Entry);

			// FProcessed drives the loop in InternalCompressEntry, which runs until it reaches
			// Entry.FileSize.
			FProcessed = 0;
		}

		/// <summary>
		/// Starts a whole compression pass. It checks the license and the compression algorithm,
		/// resets the counters, allocates the shared 64 KiB buffer and fixes the base offset. For
		/// an opened archive it also copies the entries that need no recompression.
		/// </summary>
		protected internal void InternalBeginCompression()
		{ 
			CheckLicenseKey(11);

			if (!SwSPackageIncluded(6))
			{		
				throw new EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			}	

			// Only the five listed method codes are accepted, and the check uses the writer-level
			// algorithm. Deflate64 passes here but is refused later when a chain is built.
			if (FCompressionAlgorithm != TElZipArchiveDirectoryEntry.SB_ZIP_COMPRESSION_DEFLATED && FCompressionAlgorithm != TElZipArchiveDirectoryEntry.SB_ZIP_COMPRESSION_DEFLATED64 && FCompressionAlgorithm != TElZipArchiveDirectoryEntry.SB_ZIP_COMPRESSION_STORED && FCompressionAlgorithm != TElZipArchiveDirectoryEntry.SB_ZIP_COMPRESSION_BZIP2 && FCompressionAlgorithm != TElZipArchiveDirectoryEntry.SB_ZIP_COMPRESSION_LZMA)
			{
				throw new EElZipError(124944, "Unsupported compression algorithm");
			}

			FEntryCounter = 0;

			FOverallTotal = CalculateTotalCompressionSize();
			FOverallProcessed = 0;

			// FBuffer is the chunk buffer that InternalUpdateCompression reads into for every
			// entry.
			SetLength(ref FBuffer, 1024 * 64);

			// Rewriting the opened archive in place starts from byte 0, so stored offsets are
			// absolute. A separate destination keeps whatever is already before its current
			// position.
			if (FSameArchive)
			{
				FOutputStreamBeginOffset = 0;
				FOutputStream.Seek(0, SeekOrigin.Begin);
			}
			else
			{
				FOutputStreamBeginOffset = (UInt64)FOutputStream.Position;
			}

			if (!NewArchive)
			{
				this.CopyCompressedEntries();
			}
		}

		/// <summary>
		/// Moves one chunk of at most 64 KiB from the input through the chain, then reports
		/// progress. Example: FileSize 150000 with FProcessed 131072 caps Size at 18928. A read of
		/// 0 bytes before FileSize is reached means the input is shorter than measured, and the
		/// method throws.
		/// </summary>
		protected internal void InternalUpdateCompression(TElZipArchiveDirectoryEntry Entry)
		{
			Int32 Size;
			Boolean Aborted;

			Aborted = false;
			Size = 1024 * 64;
			if (Size > (Int64)(Entry.FileSize - FProcessed))
			{
				Size = (Int32)(Entry.FileSize - FProcessed);
			}

			Size = FCompressionStream.Read(FBuffer, 0, Size);
			if (Size == 0)
			{
				throw new EElZipError(124935, "No input for compression");
			}

			(FProcessingUnits[0] as TElZipProcessingUnit).ProcessBlock(FBuffer, 0, ref Size);

			// The ref Size passed to ProcessBlock may have been changed by the unit, and the
			// updated value is what gets added.
			FProcessed = FProcessed + (UInt32)Size;

			DoProgress(FProcessed, Entry.FileSize, ref Aborted);

			// Progress handlers cancel by setting Aborted. The exception leaves the chain to
			// InternalCompressEntry's finally block.
			if (Aborted)
			{
				throw new EElZipOperationCancelledError(124968, "Synchronous operation has been cancelled");
			}
		}

		/// <summary>
		/// Compresses every entry still pending, as chosen by CompressEntries.
		/// </summary>
		protected internal void InternalUpdateCompression()
		{
			CompressEntries();
		}		

		/// <summary>
		/// Closes the chain for one entry. Units are finalized in chain order, so the compressor
		/// flushes into the encryptor before the encryptor finalizes. The CRC comes from unit 0,
		/// which saw the raw input. The compressed size comes from the last unit, so it includes
		/// any encryption overhead.
		/// </summary>
		protected internal virtual void InternalFinishCompression(TElZipArchiveDirectoryEntry Entry)
		{
			int Count;
			int ind;

			Count = FProcessingUnits.Count;
			for (ind = 0; ind <= Count-1; ind++)
			{
				(FProcessingUnits[ind] as TElZipProcessingUnit).FinalizeProcessing();
			}

			// WinZip AES version 2 entries store a zero CRC, so the value from unit 0 is
			// discarded.
			if (Entry.WinZipEncryption && Entry.WinZipEncryptionVersion > 1)
			{
				// AE-2 entry - must zero the CRC32
				Entry.CRC32 = 0;
			}
			else
			{
				Entry.CRC32 = (FProcessingUnits[0] as TElZipProcessingUnit).CRC32;
			}

			Entry.CompressedSize = (FProcessingUnits[Count-1] as TElZipProcessingUnit).WrittenData;

			ClearProcessingUnits();

			// Only streams created by DoCompressionStreamNeeded are closed, and streams supplied
			// by the caller stay open.
			if (FOwnCompressionStream && FCompressionStream != null)
			{
				FCompressionStream.Close();
				FreeObject(ref FCompressionStream);
			}
		}

		/// <summary>
		/// Writes the central directory at the current position. The stream is then truncated
		/// there, so bytes left over from a longer previous archive, when rewriting in place, are
		/// cut off.
		/// </summary>
		protected internal void InternalFinishCompression()
		{
			WriteCentralDirectory();
			FOutputStream.SetLength(FOutputStream.Position);
		}

		/// <summary>
		/// Reorders FArchiveEntries so that entries marked FAlreadyCompressed come first, sorted by
		/// the entry comparer, followed by the rest in their old order. Each marked entry's local
		/// header and data are then copied unchanged from FWorkStream to the output, and
		/// LocalHeaderOffset is updated to the new position. CompressEntries later picks up the
		/// remaining unmarked entries.
		/// </summary>
		protected internal void CopyCompressedEntries()
		{
			ArrayList CompressedEntries, CopyEntries;

			Int32 ind;

			TElZipArchiveDirectoryEntry Entry;
			TElZipLocalFileHeader Hdr;

			Int64 InputStreamPos, OutputStreamPos, Count;
			Boolean DoProcessing, Aborted;
			

			DoProcessing = false;
			Hdr = new TElZipLocalFileHeader();
			CopyEntries = new ArrayList();
			CompressedEntries = new ArrayList();
			try
			{
				for (ind = 0; ind <= FArchiveEntries.Count-1; ind++)
				{
					if ((FArchiveEntries[ind] as TElZipArchiveDirectoryEntry).FAlreadyCompressed)
					{
						CompressedEntries.Add(FArchiveEntries[ind]);
					}
					else
					{
						CopyEntries.Add(FArchiveEntries[ind]);
					}
				}

				TElZipArchiveDirectoryEntryComparer ZipArchiveDirectoryEntryComparer = new TElZipArchiveDirectoryEntryComparer();
				try
				{
					CompressedEntries.Sort(ZipArchiveDirectoryEntryComparer);
				}
				finally
				{
					FreeObject(ref ZipArchiveDirectoryEntryComparer);
				}

				// The list is rebuilt from the two partitions, so no entry is lost or duplicated
				// by the reordering.
				FArchiveEntries.Clear();

				for (ind = 0; ind <= CompressedEntries.Count-1; ind++)
				{
					FArchiveEntries.Add(CompressedEntries[ind]);
				}

				for (ind = 0; ind <= CopyEntries.Count-1; ind++)
				{
					FArchiveEntries.Add(CopyEntries[ind]);
				}
			}
			finally
			{
				FreeObject(ref CopyEntries);
				FreeObject(ref CompressedEntries);
			}

			try
			{
				for (ind = 0; ind <= FArchiveEntries.Count-1; ind++)
				{
					if ((FArchiveEntries[ind] as TElZipArchiveDirectoryEntry).FAlreadyCompressed)
					{
						Entry = FArchiveEntries[ind] as TElZipArchiveDirectoryEntry;
						
						// Entries already excluded are skipped without touching progress.
						if (!Entry.Process)
						{
							continue;
						}

						DoCompressionStart(Entry, ref DoProcessing);
						if (!DoProcessing)
						{
							// A start handler that declines excludes the entry from the central
							// directory, but its size still counts as processed so overall
							// progress can reach the total.
							Entry.Process = false;
							FOverallProcessed = FOverallProcessed + Entry.FileSize;
							continue;
						}

						// A copied entry must match its stored bytes exactly. A changed header or
						// a needed recompression cannot be handled by a raw copy.
						if (Entry.LocalHeaderChanged() || Entry.NeedsRecompression())
						{
							throw new EElZipError(124929, "Internal error");
						}					
						
						InputStreamPos = (Int64)Entry.LocalHeaderOffset;
						OutputStreamPos = FOutputStream.Position;

						FWorkStream.Seek(InputStreamPos, SeekOrigin.Begin);

						bool boolRes = FZipProcessor.ProcessLocalHeader(FWorkStream, ref Hdr);
						if (!boolRes)
						{
							throw new EElZipError(124934, "Invalid local file header");
						}
						
						// The copied span is the header body reported by ProcessLocalHeader plus
						// the compressed data.
						Count = (Int64)(Entry.CompressedSize + Hdr.BodySize);

						CopyStreamPart(FWorkStream, InputStreamPos, FOutputStream, OutputStreamPos, Count);

						if (!Entry.IsDirectory)
						{
							Aborted = false;

							DoProgress(Entry.FileSize, Entry.FileSize, ref Aborted);

							if (Aborted)
							{
								throw new EElZipOperationCancelledError(124968, "Synchronous operation has been cancelled");
							}

							FOverallProcessed = FOverallProcessed + Entry.FileSize;
						}

						// Stored relative to FOutputStreamBeginOffset, like every other offset.
						Entry.LocalHeaderOffset = (UInt64)OutputStreamPos - FOutputStreamBeginOffset;
						// Moving past the copied block leaves the output positioned at the end,
						// ready for the next entry.
						FOutputStream.Seek(OutputStreamPos + Count, SeekOrigin.Begin); // to update the output stream size

						DoCompressionFinished(Entry);
					}
				}
			}
			finally
			{
				FreeObject(ref Hdr);
			}
		}

		/// <summary>
		/// Compresses every entry not yet marked FAlreadyCompressed. During a session, only the
		/// trailing run of unmarked entries after the last marked one is considered. Example:
		/// marked flags [yes, yes, no, no] give from = 2. An unmarked entry that sits before a
		/// marked one is therefore not reached in that case.
		/// </summary>
		protected internal void CompressEntries()
		{
			Int32 ind, from;

			if (FCompressing)
			{
				from = FArchiveEntries.Count;
				while (from > 0 && !(FArchiveEntries[from-1] as TElZipArchiveDirectoryEntry).FAlreadyCompressed)
				{
					from--;
				}
			}
			else
			{
				from = 0;
			}

			for (ind = from; ind <= FArchiveEntries.Count-1; ind++)
			{
				if (!(FArchiveEntries[ind] as TElZipArchiveDirectoryEntry).FAlreadyCompressed)
				{
					InternalCompressEntry(FArchiveEntries[ind] as TElZipArchiveDirectoryEntry);
				}
			}
		}

		/// <summary>
		/// Writes the central directory and its end records at the current output position. Entry
		/// headers go through CentralDirectoryWrite, and the directory chain, if any, is finalized
		/// before the end records. The sizes and offsets in the end records come from the output
		/// positions measured around that writing.
		/// </summary>
		protected internal void WriteCentralDirectory()
		{
			UInt64 CentralDirOffset, CentralDirSize, EntryCount;
			Boolean UseZip64;
			TElZipEndOfCentralDirectory EndOfCentalDirectory;
			TElZip64EndOfCentralDirectoryLocator EndOfCentalDirectoryLocator;
			TElZip64EndOfCentralDirectory EndOfCentalDirectory64;
			Int32 ind;

			CentralDirOffset = (UInt64)FOutputStream.Position;
			FCentralDirUncompressedSize = 0;

			if (DirectoryEncrypted || DirectoryCompressed)
			{
				// The chain is built before any header is written, because CentralDirectoryWrite
				// sends bytes into it as soon as Save is called.
				CreateCentralDirectoryCompressingUnits();
			}

			for (ind = 0; ind <= FArchiveEntries.Count-1; ind++)
			{
				InternalWriteEntryToCentralDir(FArchiveEntries[ind] as TElZipArchiveDirectoryEntry);
			}

			if (DirectoryEncrypted || DirectoryCompressed)
			{
				for (ind = 0; ind <= FProcessingUnits.Count-1; ind++)
				{
					(FProcessingUnits[ind] as TElZipProcessingUnit).FinalizeProcessing();
				}

				ClearProcessingUnits();
			}

			EndOfCentalDirectory = new TElZipEndOfCentralDirectory();

			try
			{
				EntryCount = CalculateEntries(Directory);
				// The size is measured on the output after finalization, so it is the compressed
				// or encrypted size, not FCentralDirUncompressedSize.
				CentralDirSize = (UInt64)(FOutputStream.Position - (Int64)CentralDirOffset);
				// Converted to an offset relative to the archive start only after the size has
				// been taken from absolute positions.
				CentralDirOffset = CentralDirOffset - FOutputStreamBeginOffset;
				UseZip64 = false;

				EndOfCentalDirectory.DiskNumber = 0;
				EndOfCentalDirectory.CentralDirStartDisk = 0;
				
				// A compressed or encrypted directory always needs the ZIP64 end record to
				// describe its processing.
				if (DirectoryEncrypted || DirectoryCompressed)
				{
					UseZip64 = true;
				}
				
				// The classic count fields are 16 bits wide. Example: 70000 entries store 0xFFFF
				// and force the ZIP64 record to hold the real count.
				if (EntryCount >= 0xFFFF)
				{
					EndOfCentalDirectory.EntriesOnDiskCount = 0xFFFF;
					EndOfCentalDirectory.EntriesCount = 0xFFFF;
					UseZip64 = true;
				}
				else
				{
					EndOfCentalDirectory.EntriesOnDiskCount = (UInt16)(EntryCount);
					EndOfCentalDirectory.EntriesCount = (UInt16)(EntryCount);
				}
				
				// The classic size field is 32 bits wide. A size of 0xFFFFFFFF or more is
				// saturated and moves into the ZIP64 record.
				if (CentralDirSize >= 0xFFFFFFFF)
				{
					EndOfCentalDirectory.CentralDirSize = 0xFFFFFFFF;
					UseZip64 = true;
				}
				else
				{
					EndOfCentalDirectory.CentralDirSize = (UInt32)(CentralDirSize);
				}
				
				if (CentralDirOffset >= 0xFFFFFFFF)
				{
					EndOfCentalDirectory.CentralDirOffset = 0xFFFFFFFF;
					UseZip64 = true;
				}
				else
				{
					EndOfCentalDirectory.CentralDirOffset = (UInt32)(CentralDirOffset);
				}
				
				// For a processed directory, these values overwrite the counts set above, so the
				// classic record does not give the real entry count.
				if (DirectoryEncrypted || DirectoryCompressed)
				{
					EndOfCentalDirectory.EntriesCount = 0xFFFF;
					EndOfCentalDirectory.EntriesOnDiskCount = 0;
				}
				
				EndOfCentalDirectory.Comment = BytesOfString(FArchiveComment);
					
				if (UseZip64)
				{
					// The output is now positioned just after the central directory, where the
					// ZIP64 end record will go. The locator points at this offset.
					Int64 pos = FOutputStream.Position - (Int64)FOutputStreamBeginOffset;
					// the archive is qualified for a ZIP64 archive, so we have to write additional structures to it
					EndOfCentalDirectory64 = new TElZip64EndOfCentralDirectory();
					EndOfCentalDirectoryLocator = new TElZip64EndOfCentralDirectoryLocator();
					try
					{
						// Version 2 of the ZIP64 end record also describes the directory's
						// compression method, its sizes and its encryption parameters.
						if (DirectoryCompressed || DirectoryEncrypted)
						{
							EndOfCentalDirectory64.StructureVersion = 0x2;
							EndOfCentalDirectory64.VersionMadeBy = SB_ZIP_SPECIFICATION_VERSION_ZIP64_SECURITY;
							EndOfCentalDirectory64.VersionToExtract = SB_ZIP_SPECIFICATION_VERSION_ZIP64_SECURITY;
							EndOfCentalDirectory64.CompressionMethod = CompressionAlgorithm;
							EndOfCentalDirectory64.CompressedSize = CentralDirSize;
							EndOfCentalDirectory64.OriginalSize = (UInt64)FCentralDirUncompressedSize;
							EndOfCentalDirectory64.EncryptionAlgorithm = StrongEncryptionInfo.EncryptionAlgorithm;
							EndOfCentalDirectory64.KeyLength = StrongEncryptionInfo.KeyLength;
							if (StrongEncryptionInfo.Use3DES)
							{
								// The flag value written depends only on Use3DES in the strong
								// encryption settings.
								EndOfCentalDirectory64.EncryptionFlags = 1 | 0x4000;
							}
							else
							{
								EndOfCentalDirectory64.EncryptionFlags = 1;
							}
							EndOfCentalDirectory64.HashAlgortihm = 0;
						}
						else
						{
							EndOfCentalDirectory64.StructureVersion = 0x1;
							EndOfCentalDirectory64.VersionMadeBy = SB_ZIP_SPECIFICATION_VERSION_ZIP64;
							EndOfCentalDirectory64.VersionToExtract = SB_ZIP_SPECIFICATION_VERSION_ZIP64;
						}
						EndOfCentalDirectory64.DiskNumber = 0;
						EndOfCentalDirectory64.CentralDirStartDisk = 0;						
						EndOfCentalDirectory64.EntriesCount = EntryCount;
						EndOfCentalDirectory64.EntriesOnDiskCount = EntryCount;
						EndOfCentalDirectory64.CentralDirOffset = CentralDirOffset;
						EndOfCentalDirectory64.CentralDirSize = CentralDirSize;
						EndOfCentalDirectoryLocator.DiskNumber = 0;						
						EndOfCentalDirectoryLocator.Offset = (UInt64)pos;
						EndOfCentalDirectoryLocator.TotalDiskCount = 1;						

						// Write order is the ZIP64 end record, then its locator, then the classic
						// record below.
						EndOfCentalDirectory64.SaveToStream(FOutputStream, null);
						EndOfCentalDirectoryLocator.SaveToStream(FOutputStream, null);
					}
					finally
					{
						FreeObject(ref EndOfCentalDirectory64);
						FreeObject(ref EndOfCentalDirectoryLocator);
					}
				}

				// The classic end record is always written, and always last, whether or not ZIP64
				// structures were added.
				EndOfCentalDirectory.SaveToStream(FOutputStream, null);
			}
			finally
			{
				FreeObject(ref EndOfCentalDirectory);
			}
		}

		/// <summary>
		/// Runs all three phases in one call: begin (and copy existing entries), compress pending
		/// entries, and write the central directory.
		/// </summary>
		protected internal virtual void InternalCompress()
		{
			Byte[] Buffer;

			Buffer = null;
		
			SetLength(ref Buffer, 0);	

			// When GetTimeLen is not 1, any archive comment set by the caller is replaced by a
			// generated notice that includes the remaining days.
			if (1 != GetTimeLen())
			{
				ArchiveComment = String.Format("Generator: {0}. This is a TIME-LIMITED version that will expire in {1} days.", "SecureBlackbox", GetRemainingDays());			
			}

			InternalBeginCompression();
			InternalUpdateCompression();
			InternalFinishCompression();
		}

		/// <summary>
		/// Writes one entry. Directories get only a stored, zero-length local header. Files get a
		/// local header written up front, then their data, then the header is rewritten in place
		/// once the final CRC and sizes are known, and the output returns to the end.
		/// </summary>
		protected internal virtual void InternalCompressEntry(TElZipArchiveDirectoryEntry Entry)
		{
			UInt64 entryOffset, savedPos;

			Boolean doProcessing = false;


			if (!Entry.Process)
			{
				return;
			}
			
			// A child of a skipped parent is marked skipped too. This propagates exclusion
			// downward, and its size is counted as processed so progress can reach the total.
			if (Entry.Parent != null && !Entry.Parent.Process)
			{
				Entry.Process = false;

				if (!Entry.IsDirectory)
				{
					FOverallProcessed = FOverallProcessed + Entry.FileSize;
				}

				return;
			}

			if (Entry.IsDirectory)
			{
				String FileName = Entry.FileName;
				// An unnamed directory, such as the root, produces no header at all.
				if (!string.IsNullOrEmpty(FileName) && FileName.Length > 0)
				{
					Entry.UpdateInternalFileData();

					DoCompressionStart(Entry, ref doProcessing);

					if (!doProcessing)
					{
						Entry.Process = false;
						return;
					}

					Entry.CompressionMethod = TElZipArchiveDirectoryEntry.SB_ZIP_COMPRESSION_STORED;

					AdjustEntryBeforeCompression(Entry);

					Entry.CompressedSize = 0;
					Entry.FileSize = 0;
					Entry.CRC32 = 0;

					// Sizes and CRC are zeroed first, so any anonymisation applies to those final
					// values.
					AdjustEntryAfterCompression(Entry);

					Entry.LocalHeaderOffset = (UInt64)FOutputStream.Position - FOutputStreamBeginOffset;
					Entry.FLocalFileHeader.SaveToStream(FOutputStream, null);

					DoCompressionFinished(Entry);
				}
			}
			else
			{
				Entry.UpdateInternalFileData();

				DoCompressionStart(Entry, ref doProcessing);

				if (!doProcessing)
				{
					Entry.Process = false;
					FOverallProcessed = FOverallProcessed + Entry.FileSize;
					return;
				}

				try
				{
					InternalBeginCompression(Entry);

					AdjustEntryBeforeCompression(Entry);

					// The absolute position is kept for the seek back. The stored offset is
					// relative to the archive start.
					entryOffset = (UInt64)FOutputStream.Position;
					Entry.LocalHeaderOffset = entryOffset - FOutputStreamBeginOffset;
					Entry.FLocalFileHeader.SaveToStream(FOutputStream, null);

					try
					{
						// Each pass moves one chunk, and the loop ends when FProcessed reaches the
						// size measured in InternalBeginCompression. A zero-length file runs no
						// pass.
						while (FProcessed < Entry.FileSize)
						{
							InternalUpdateCompression(Entry);
						}
					}
					finally
					{
						InternalFinishCompression(Entry);
					}

					AdjustEntryAfterCompression(Entry);

					// The end position is saved so the header can be rewritten and writing can
					// resume after the data.
					savedPos = (UInt64)FOutputStream.Position;

					FOutputStream.Seek((Int64)entryOffset, SeekOrigin.Begin);

					// The header is the same length as the one written earlier, so rewriting it in
					// place does not disturb the data that follows.
					Entry.FLocalFileHeader.SaveToStream(FOutputStream, null);

					FOutputStream.Seek((Int64)savedPos, SeekOrigin.Begin);

					FOverallProcessed = FOverallProcessed + Entry.FileSize;

					DoCompressionFinished(Entry);
				}
				finally
				{
					// The entry's own input stream is freed only when the entry is flagged to own
					// it, whether compression succeeded or not.
					if (Entry.FreeInputStream && Entry.InputStream != null)
					{
						FreeObject(ref Entry.FInputStream);
					}
				}
			}
		}

		/// <summary>
		/// Chooses the input for an entry in this order: InputStream, InputPath, InputData, then
		/// the OnCompressionStreamNeeded handler. It records in FOwnCompressionStream whether the
		/// writer must close the result. When none applies, Stream stays null and the caller
		/// throws.
		/// </summary>
		protected internal void DoCompressionStreamNeeded(TElZipArchiveDirectoryEntry Entry, ref Stream Stream)
		{
			Int32 Status;

			TElCustomFileSystemAdapter FSAdapter = CurrentFSAdapter();
			
			Stream = null;

			if (Entry.InputStream != null)
			{
				FOwnCompressionStream = false;
				Stream = Entry.InputStream;
			}
			else
			{
				String tmpStr = Entry.InputPath;
				if (!string.IsNullOrEmpty(tmpStr) && tmpStr.Length > 0)
				{
					Status = FSAdapter.GetFileStream(Entry.InputPath, 1u, TSBFileShareMode.fsmRead, ref Stream);
					// Adapter failures are raised as errors through RaiseVFSAdapterErrorEx, which
					// is given the status and the path.
					if (Status != ERROR_SUCCESS)
					{
						RaiseVFSAdapterErrorEx(FSAdapter, Status, Entry.InputPath);
					}
					FOwnCompressionStream = true;
				}
				else
				{
					Byte[] tmpContent = Entry.InputData;
					if (tmpContent != null && tmpContent.Length > 0)
					{
						// The bytes are copied into a MemoryStream rewound to 0, so the length
						// measured later equals the data length.
						Stream = new MemoryStream();
						Stream.Write(Entry.InputData, 0, Entry.InputData != null ? Entry.InputData.Length : 0);
						Stream.Position = 0;
						FOwnCompressionStream = true;
					}
					else if (FOnCompressionStreamNeeded != null)
					{
						FOwnCompressionStream = false;				
						FOnCompressionStreamNeeded(this, Entry, ref Stream);
					}
				}
			}
		}

		protected internal void DoCompressionStart(TElZipArchiveDirectoryEntry Entry, ref Boolean DoCompress)
		{
			// With no handler attached, every entry is processed.
			DoCompress = true;
			if (FOnCompressionStart != null)
			{
				FOnCompressionStart(this, Entry, ref DoCompress);
			}
		}

		protected internal void DoCompressionFinished(TElZipArchiveDirectoryEntry Entry)
		{
			if (FOnCompressionFinished != null)
			{
				FOnCompressionFinished(this, Entry);
			}
		}

		protected internal override void DoEntryAdded(TElZipArchiveDirectoryEntry Entry)
		{
			base.DoEntryAdded(Entry);
		}

		protected internal override void DoEntryRemoved(TElZipArchiveDirectoryEntry Entry)
		{
			base.DoEntryRemoved(Entry);
		}

		/// <summary>
		/// Lookup table indexed by a 4-bit value. AdjustEntryBeforeCompression uses it to build the
		/// hexadecimal name.
		/// </summary>
		private static readonly Byte[] HexDigits = new Byte[]{0x30, 0x31, 0x32, 0x33, 0x34, 0x35, 0x36, 0x37, 0x38, 0x39, 0x41, 0x42, 0x43, 0x44, 0x45, 0x46};

		/// <summary>
		/// Exposes the writer's type and constructors through the archive metaclass, so instances
		/// can be created without naming the type directly.
		/// </summary>
		public class MetaClass : TElZipReader.MetaClass 
		{
			internal static readonly MetaClass fInstance = new MetaClass(); 

			public static new MetaClass Instance
			{
				get
				{ 
					return fInstance; 
				}
			}

			public override Type ActualType 
			{
				get
				{
					return typeof(TElZipWriter);
				}
			}
			public override Object @new(TSBComponentBase AOwner) 
			{ 
				return new TElZipWriter(AOwner); 
			}
			public Object @new() 
			{ 
				return new TElZipWriter(); 
			}
		}

		#region Constructor Destructor

		/// <summary>
		/// Sets the defaults: Deflate at level 6, no encryption, a 128-bit WinZip AES key size,
		/// armNever replace mode, and no output stream.
		/// </summary>
		public TElZipWriter(TSBComponentBase AOwner)
			: base(AOwner)
		{
			FNewArchive = false;
			FCompressing = false;
			FOutputStream = null;
			FOwnOutputStream = false;
			FCompressionStream = null;
			FOwnCompressionStream = false;
			FCompressionAlgorithm = TElZipArchiveDirectoryEntry.SB_ZIP_COMPRESSION_DEFLATED;
			FCompressionLevel = 6;
			FEncrypt = false;
			FStrongEncryption = false;
			FStrongEncryptionInfo = new TElZipStrongEncryptionInfo();
			FOnCompressionStreamNeeded = null;
			FOnCompressionStart = null;
			FOnCompressionFinished = null;
			FWinZipEncryption = false;
			FWinZipAesKeySize = 128;
			FEntryCounter = 0;
			FReplaceMode = TSBArcReplaceMode.armNever;
			FUseUTF8Filenames = false;
		}

		public TElZipWriter()
			: this(null)
		{ 

		}

		/// <summary>
		/// An active session is ended first, so its central directory is written before teardown.
		/// The stream fields are only cleared here and not closed.
		/// </summary>
		public override void Destroy()
		{
			if (FCompressing)
			{
				EndCompression();
			}

			FreeObject(ref FStrongEncryptionInfo);
			FOutputStream = null;
			FCompressionStream = null;
			
			base.Destroy();
		}

		#endregion

		/// <summary>
		/// Starts a new empty archive in memory. It ends any active session, marks the archive as
		/// new and open, and clears both the directory tree and the flat entry list. When a mime
		/// type is set, the mimetype entry is added first so it stays the first item. Nothing is
		/// written until a compression call.
		/// </summary>
		public virtual  void CreateArchive()
		{
			CheckLicenseKey(11);

			if (!SwSPackageIncluded(6))
			{				
				throw new EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			}	

			if (1 != GetTimeLen())
			{
				TickCounter();
			}

			if (FCompressing)
			{
				EndCompression();
			}

			FNewArchive = true;

			FOpened = true;

			Directory.Clear();
			FArchiveEntries.Clear();

			FOwnOutputStream = false;
			FOutputStream = null;

			if (!string.IsNullOrEmpty(FMimeType) && FMimeType.Length > 0)
			{
				TElZipArchiveDirectoryEntry Entry = Directory.AddNewEntry("mimetype");
				Entry.IsDirectory = false;
				Entry.CompressionMethod = TElZipArchiveDirectoryEntry.SB_ZIP_COMPRESSION_STORED;
				Entry.InputData = StrToUTF8(FMimeType);
			}
		}

		public TElZipArchiveDirectoryEntry Add(TElZipArchiveDirectoryEntry Parent, String Path)
		{
			Int16 AddResult;

			return Add(Parent, Path, out AddResult);
		}

		/// <summary>
		/// Adds a disk file or directory, or a masked set of files, under Parent. Directories are
		/// added recursively through this same method. AddResult reports the outcome: 0 when no
		/// entry of that name existed, 1 when one was replaced, 2 when one was replaced because the
		/// disk copy is newer, and 3 when the path was skipped.
		/// </summary>
		public TElZipArchiveDirectoryEntry Add(TElZipArchiveDirectoryEntry Parent, String Path, out Int16 AddResult)
		{
			String EntryName = null, EntryPath;
			Boolean HasMask;

			Int32 Status;
			Int32 tmpInt;

			SBCustomFSAdapter.TElVFSEntryInformationList DirList;
			SBCustomFSAdapter.TElVFSEntryInformation DirInfo;

			
			TElCustomFileSystemAdapter FSAdapter = CurrentFSAdapter();
			TElZipArchiveDirectoryEntry Result = null;
			AddResult = 3;

			HasMask = false;

			if (!Parent.IsDirectory)
			{
				throw new EElZipFatalError(124954, "Parent is not a directory");
			}
			
			// With a mask, the mask parts are kept in fields so the recursive calls can filter by
			// them. The directory part of Path, or "." when empty, becomes the place to enumerate.
			if (IsFileMask(Path))
			{
				FFileMask = SBExtractFileName(Path);
				FDirectoryMask = SBExtractFilePath(Path);

				EntryPath = ExtractPathFromMask(Path);

				if (string.IsNullOrEmpty(EntryPath) || EntryPath.Length == 0)
				{
					EntryPath = ".";
				}

				HasMask = true;
			}
			else
			{
				EntryPath = PathTrim(Path);
			}

			try
			{
				if (FSAdapter.DirectoryExists(EntryPath))
				{
					// Without a mask, the directory gets an entry of its own. With a mask, its
					// contents go directly under Parent, because Result is set to Parent.
					if (!HasMask)
					{
						if (!string.IsNullOrEmpty(FDirectoryMask) && FDirectoryMask.Length > 0 && !FSAdapter.NameMatchesMask(EntryPath, FDirectoryMask))
						{
							// A directory outside the directory mask adds nothing and returns
							// null.
							return Result; // nothing to do...
						}

						EntryName = PathLastComponent(EntryPath);

						Result = Parent.EntryWithName(EntryName);

						if (Result != null)
						{
							if (FReplaceMode == TSBArcReplaceMode.armAlways)
							{
								Parent.RemoveEntry(Result);
								AddResult = 1; 
							}
							else if (FReplaceMode == TSBArcReplaceMode.armNever)
							{
								// ignoring the file
								AddResult = 3;
								return Result; // nothing changed - adding will be ignored
							}
							else if (FReplaceMode == TSBArcReplaceMode.armUpdate)
							{
								// check if the disk file is newer
								DirInfo = new TElVFSEntryInformation();
								try
								{
									if (FSAdapter.GetEntryInformation(EntryPath, DirInfo) != ERROR_SUCCESS)
									{
										throw new EElZipError(124936, "Invalid path");
									}

									// The archived entry wins when its time is equal or newer, so
									// only strictly newer disk items replace it.
									if (Result.Attributes.ModTime >= DirInfo.DateModified)
									{
										// the file is not newer - skipping it
										AddResult = 3;
										return Result;
									}

								}
								finally
								{
									FreeObject(ref DirInfo);
								}

								AddResult = 2;
								Parent.RemoveEntry(Result);
							}
							else
							{
								// The handler starts from 4097. Then 4098 throws, 4097 keeps the
								// existing entry, 4099 replaces it, and any other value throws.
								Status = 4097;
								DoUserActionNeeded(4103, "File is already in archive", Result, ref Status);
								if (Status == 4098)
								{
									throw new EElZipFatalError(124953, "File is already in archive");
								}
								else if (Status == 4097)
								{
									AddResult = 3;
									return Result; // nothing to do	
								}
								else if (Status == 4099)
								{
									AddResult = 1;
									Parent.RemoveEntry(Result);
								}
								else
								{
									throw new EElZipFatalError(124945, "Invalid action requested");
								}
							}
						}
						else
						{
							AddResult = 0;
						}

						DirInfo = new TElVFSEntryInformation();
						try
						{
							if (FSAdapter.GetEntryInformation(EntryPath, DirInfo) != ERROR_SUCCESS)
							{
								throw new EElZipError(124936, "Invalid path");
							}

							Result = Parent.AddNewEntry(PathLastComponent(EntryPath));

							Result.IsDirectory = true;
							Result.CompressionMethod = TElZipArchiveDirectoryEntry.SB_ZIP_COMPRESSION_STORED;
							Result.FileAttributesCompatibility = 0;
							// Only the low byte of the disk attributes is kept.
							Result.Attributes.RawAttributes = (Byte)(DirInfo.Attributes & 0xFF);
							Result.Attributes.Directory = true;
							Result.Attributes.ModTime = DirInfo.DateModified;
						}
						finally
						{
							FreeObject(ref DirInfo);
						}
					}
					else
					{
						Result = Parent;
					}

					// HasMask is reused from here on to record whether any child was added.
					HasMask = false;

					if (FSAdapter.EnumDirectoryEntries(EntryPath, "*", false, out DirList) != ERROR_SUCCESS)
					{
						throw new EElZipError(124936, "Invalid path");
					}


					try
					{
						for (tmpInt = 0; tmpInt <= DirList.Count-1; tmpInt++)
						{
							// The file mask filters files only. Subdirectories are always recursed
							// into, so matches deeper down are still found.
							if (!string.IsNullOrEmpty(FFileMask) && FFileMask.Length > 0 && (SBCustomFSAdapter.EntryType)DirList[tmpInt].FileType == SBCustomFSAdapter.EntryType.Entry_File && !FSAdapter.NameMatchesMask(DirList[tmpInt].Name, FFileMask))
							{
								continue;
							}

							if (Add(Result, PathConcatenate(EntryPath, DirList[tmpInt].Name)) != null)
							{
								HasMask = true;						
							}
						}

					}
					finally
					{
						FreeObject(ref DirList);
					}

					// With a file mask active, a directory whose recursion added nothing is
					// removed from Parent and null is returned, so empty matched directories do
					// not appear.
					if (!string.IsNullOrEmpty(FFileMask) && FFileMask.Length > 0)
					{
						if (!HasMask)
						{
							Parent.RemoveEntry(Result);
							AddResult = 3;
							Result = null;
						}
						else
						{
							AddResult = 0;
						}
					}
				}
				else if (FSAdapter.FileExists(EntryPath))
				{
					// The file mask is tested against the full EntryPath, and the directory mask
					// against its directory part.
					if (!string.IsNullOrEmpty(FFileMask) && FFileMask.Length > 0 && !FSAdapter.NameMatchesMask(EntryPath, FFileMask))
					{
						return Result; // nothing to do...
					}

					if (!string.IsNullOrEmpty(FDirectoryMask) && FDirectoryMask.Length > 0 && !FSAdapter.NameMatchesMask(SBExtractFilePath(EntryPath), FDirectoryMask))
					{
						return Result; // nothing to do...
					}

					EntryName = PathLastComponent(EntryPath);

					Result = Parent.EntryWithName(EntryName);

					if (Result != null)
					{
						if (FReplaceMode == TSBArcReplaceMode.armNever)
						{
							// ignoring the file
							AddResult = 3;
							return Result; // nothing changed - adding will be ignored
						}
						else if (FReplaceMode == TSBArcReplaceMode.armAlways)
						{
							AddResult = 1;
							Parent.RemoveEntry(Result);
						}
						else if (FReplaceMode == TSBArcReplaceMode.armUpdate)
						{
							// check if the disk file is newer
							DirInfo = new TElVFSEntryInformation();
							try
							{
								if (FSAdapter.GetEntryInformation(EntryPath, DirInfo) != ERROR_SUCCESS)
								{
									throw new EElZipError(124936, "Invalid path");
								}

								if (Result.Attributes.ModTime >= DirInfo.DateModified)
								{
									// the file is not newer - skipping it
									AddResult = 3;
									return Result;
								}

							}
							finally
							{
								FreeObject(ref DirInfo);
							}

							AddResult = 2;
							Parent.RemoveEntry(Result);
						}
						else
						{
							Status = 4097;
							DoUserActionNeeded(4103, "File is already in archive", Result, ref Status);
							if (Status == 4098)
							{
								throw new EElZipFatalError(124953, "File is already in archive");
							}
							else if (Status == 4097)
							{
								AddResult = 3;
								return Result; // nothing to do	
							}
							else if (Status == 4099)
							{
								AddResult = 1;
								Parent.RemoveEntry(Result);
							}
							else
							{
								throw new EElZipFatalError(124945, "Invalid action requested");
							}
						}
					}
					else
					{
						AddResult = 0;
					}

					DirInfo = new TElVFSEntryInformation();
					try
					{
						if (FSAdapter.GetEntryInformation(EntryPath, DirInfo) != ERROR_SUCCESS)
						{
							throw new EElZipError(124936, "Invalid path");
						}

						Result = Parent.AddNewEntry(EntryName);

						Result.IsDirectory = false;
						Result.FileAttributesCompatibility = 0;
						Result.Attributes.RawAttributes = (Byte)(DirInfo.Attributes & 0xFF);
						Result.Attributes.Directory = false;
						Result.Attributes.ModTime = DirInfo.DateModified;
						// The size from disk is only an estimate for progress.
						// InternalBeginCompression replaces it with the length of the opened
						// stream.
						Result.FileSize = (UInt64)DirInfo.Size;
					}
					finally
					{
						FreeObject(ref DirInfo);
					}

					// Only the path is stored. The file is opened when the entry is compressed, by
					// DoCompressionStreamNeeded.
					Result.InputPath = EntryPath;

					SetupAddedFileEntry(Result);
				}
				else
				{
					throw new EElZipError(124936, "Invalid path");
				}
			}
			finally
			{
				// The masks are cleared only by the call that set them. Recursive calls see the
				// mask, but their Path holds no mask pattern, so they leave it in place.
				if (IsFileMask(Path))
				{
					FFileMask = "";
					FDirectoryMask = "";
				}

				ReleaseString(ref EntryPath);
				ReleaseString(ref EntryName);
			}
			return Result;
		}

		public TElZipArchiveDirectoryEntry Add(String Path, out Int16 AddResult)
		{
			return Add(Directory, Path, out AddResult);
		}

		public TElZipArchiveDirectoryEntry Add(String Path)
		{
			return Add(Directory, Path);
		}

		public TElZipArchiveDirectoryEntry Add(TElZipArchiveDirectoryEntry Parent, Stream Stream)
		{
			return Add(Parent, Stream, "");
		}

		public TElZipArchiveDirectoryEntry Add(Stream Stream)
		{
			return Add(Directory, Stream, "");
		}

		/// <summary>
		/// Adds an entry whose data is read from a caller-owned stream at compression time, and the
		/// writer never closes that stream. With an empty FileName, the name is "entry" followed by
		/// the parent's entry count, read after AddNewEntry. FileSize is taken from the stream
		/// length now, and is corrected later to the bytes left after the current position.
		/// </summary>
		public TElZipArchiveDirectoryEntry Add(TElZipArchiveDirectoryEntry Parent, Stream Stream, String FileName)
		{
			TElZipArchiveDirectoryEntry Result = Parent.AddNewEntry("entry");

			if (SBStrUtils.__Global.StringIsEmpty(FileName))
			{
				Result.FileName = "entry" + IntToStr(Parent.EntriesCount);
			}
			else
			{
				Result.FileName = FileName;
			}

			Result.IsDirectory = false;
			Result.CompressionMethod = CompressionAlgorithm;
			Result.FileAttributesCompatibility = 0;
			Result.Attributes.RawAttributes = 0;
			if (!SBArcBase.__Global.GetUseUTCTimeInNewEntries())
			{
				Result.Attributes.ModTime = DateTimeNow();
			}
			else
			{
				Result.Attributes.ModTime = DateTimeUtcNow();
			}
			Result.FileSize = (UInt64)(Stream.Length);

			Result.InputStream = Stream;

			SetupAddedFileEntry(Result);
			return Result;
		}

		public TElZipArchiveDirectoryEntry Add(Stream Stream, String FileName)
		{
			return Add(Directory, Stream, FileName);
		}

		/// <summary>
		/// The requested slice of Buf is copied, so the caller may reuse or change Buf before
		/// compression. FileSize is the length of the copy.
		/// </summary>
		public TElZipArchiveDirectoryEntry Add(TElZipArchiveDirectoryEntry Parent, Byte[] Buf, Int32 StartIndex, Int32 Count, String FileName)
		{
			Byte[] buffer = CloneArray(Buf, StartIndex, Count);

			TElZipArchiveDirectoryEntry Result = Parent.AddNewEntry("entry");
			
			if (SBStrUtils.__Global.StringIsEmpty(FileName))
			{
				Result.FileName = "entry" + IntToStr(Parent.EntriesCount);
			}
			else
			{
				Result.FileName = FileName;
			}

			Result.IsDirectory = false;
			Result.CompressionMethod = CompressionAlgorithm;
			Result.FileAttributesCompatibility = 0;
			Result.Attributes.RawAttributes = 0;
			if (!SBArcBase.__Global.GetUseUTCTimeInNewEntries())
			{
				Result.Attributes.ModTime = DateTimeNow();
			}
			else
			{
				Result.Attributes.ModTime = DateTimeUtcNow();
			}
			Result.FileSize = (UInt64)(buffer != null ? buffer.Length : 0);

			Result.InputData = buffer;

			SetupAddedFileEntry(Result);
			return Result;
		}

		public TElZipArchiveDirectoryEntry Add(Byte[] Buf, Int32 StartIndex, Int32 Count, String FileName)
		{
			return Add(Directory, Buf, StartIndex, Count, FileName);
		}

		public void AddDirContents(String Path)
		{
			AddDirContents(Directory, Path, "*.*");
		}

		public void AddDirContents(TElZipArchiveDirectoryEntry Parent, String Path)
		{
			AddDirContents(Parent, Path, "*.*");
		}

		public void AddDirContents(String Path, String Mask)
		{
			AddDirContents(Directory, Path, Mask);
		}

		/// <summary>
		/// Adds each item matching Mask inside an existing directory under Parent, or under the
		/// root when Parent is null. Each item goes through Add without a mask, so matching
		/// subdirectories are added with all their contents.
		/// </summary>
		public void AddDirContents(TElZipArchiveDirectoryEntry Parent, String Path, String Mask)
		{
			Int32 Status;
			Int32 ind;
			String EntryPath;
			SBCustomFSAdapter.TElVFSEntryInformationList DirList;

			TElCustomFileSystemAdapter FSAdapter = CurrentFSAdapter();

			EntryPath = PathTrim(Path); 
			try
			{
				if (!FSAdapter.DirectoryExists(EntryPath))
				{
					throw new EElZipError(124936, "Invalid path");
				}
		    
				if (Parent == null)
				{
					Parent = Directory;
				}

				// The mask applies only at this level, and the recursion inside Add enumerates
				// with "*".
				Status = FSAdapter.EnumDirectoryEntries(EntryPath, Mask, false, out DirList);
				if (Status != ERROR_SUCCESS)
				{
					throw new EElZipError(124936, "Invalid path");
				}

				try
				{
					for (ind = 0; ind <= DirList.Count-1; ind++)
					{
						Add(Parent, PathConcatenate(EntryPath, DirList[ind].FullName));
					}
				}
				finally
				{
					FreeObject(ref DirList);
				}
			}
			finally
			{
				ReleaseString(ref EntryPath);
			}
		}

		public TElZipArchiveDirectoryEntry MakeDir(String Path)
		{
			return MakeDir(Directory, Path);
		}

		/// <summary>
		/// The directory entry is created purely in the archive tree, from the trimmed path with a
		/// backslash appended, and nothing on disk is touched.
		/// </summary>
		public TElZipArchiveDirectoryEntry MakeDir(TElZipArchiveDirectoryEntry Parent, String Path) 
		{
			if (Parent == null)
			{
				Parent = Directory;
			}

			return Parent.AddEntry(PathTrim(Path) + "\\");
		}

		/// <summary>
		/// Removes every entry whose path matches Mask. The index advances only on a non-match. The
		/// loop relies on RemoveEntry taking the entry out of FArchiveEntries, so the next entry
		/// slides into the same index.
		/// </summary>
		public void Remove(String Mask)
		{
			Int32 ind;
			TElZipArchiveDirectoryEntry Entry;

			ind = 0;
	
			while (ind < FArchiveEntries.Count)
			{
				Entry = FArchiveEntries[ind] as TElZipArchiveDirectoryEntry;

				if (PathMatchesMask(Entry.Path, Mask, FCaseSensitiveFilenames))
				{
					Entry.Parent.RemoveEntry(Entry);
				}
				else
				{
					ind = ind + 1;
				}
			}
		}		

		/// <summary>
		/// Opens a session that writes to Destination, or back into the opened archive's stream
		/// when it is null. Entries already added are written immediately. FCompressing is cleared
		/// again if starting fails, so a new attempt is allowed.
		/// </summary>
		public void BeginCompression(Stream Destination)
		{
			if (FCompressing)
			{
				throw new EElZipError(124955, "Invalid method sequence");
			}

			if (Destination == null)
			{
				if (!FOpened)
				{
					throw new EElZipFatalError(124952, "Archive is not opened");
				}

				FSameArchive = true;
				FOutputStream = FWorkStream;
			}
			else
			{
				FSameArchive = false;
				FOutputStream = Destination;
				FOwnOutputStream = false;
			}
			
			try
			{
				FCompressing = true;

				InternalBeginCompression();
				InternalUpdateCompression();
			}
			catch
			{
				FCompressing = false;
				throw;
			}
		}

		/// <summary>
		/// The same as the stream overload, but the destination file is opened through the file
		/// system adapter and owned by the writer. An existing file triggers the user action
		/// handler: 4098 throws, 4097 proceeds, and anything else throws. An empty name rewrites
		/// the opened archive.
		/// </summary>
		public void BeginCompression(String Destination)
		{
			Int32 Status;
			Int32 FileStatus;
			TElCustomFileSystemAdapter FSAdapter;

			if (FCompressing)
			{
				throw new EElZipError(124955, "Invalid method sequence");
			}

			FSAdapter = CurrentFSAdapter();

			if (SBStrUtils.__Global.StringIsEmpty(Destination))
			{
				BeginCompression((Stream)null);
			}
			else
			{
				FSameArchive = false;

				if (FSAdapter.FileExists(Destination))
				{
					Status = 0;
					DoUserActionNeeded(4100, "File already exists", null, ref Status);
					if (Status == 4098)
					{
						throw new EElZipFatalError(124946, "File already exists");
					}
					else if (Status != 4097)
					{
						throw new EElZipFatalError(124945, "Invalid action requested");
					}
				}

				FileStatus = FSAdapter.GetFileStream(Destination, 4u, FFileShareMode, ref FOutputStream);
				if (FileStatus != ERROR_SUCCESS)
				{
					RaiseVFSAdapterErrorEx(FSAdapter, FileStatus, Destination);
				}
	
				FOwnOutputStream = true;

				FCompressing = true;

				InternalBeginCompression();
				InternalUpdateCompression();
			}
		}

		/// <summary>
		/// The progress total fixed at begin did not include entries added since then. Their sizes
		/// are added by walking back from the end until the last already compressed entry, and then
		/// those entries are compressed.
		/// </summary>
		public void UpdateCompression()
		{
			Int32 ind;

			if (!FCompressing)
			{
				throw new EElZipError(124955, "Invalid method sequence");
			}

			for (ind = FArchiveEntries.Count-1; ind >= 0; ind--)
			{
				if ((FArchiveEntries[ind] as TElZipArchiveDirectoryEntry).FAlreadyCompressed)
				{
					break;
				}

				if (!(FArchiveEntries[ind] as TElZipArchiveDirectoryEntry).IsDirectory)
				{
					FOverallTotal = FOverallTotal + (FArchiveEntries[ind] as TElZipArchiveDirectoryEntry).FileSize;
				}
			}

			InternalUpdateCompression();
		}

		/// <summary>
		/// Compresses anything still pending, writes the central directory, and then closes the
		/// output only when the writer opened it for a different destination.
		/// </summary>
		public void EndCompression()
		{
			if (!FCompressing)
			{
				throw new EElZipError(124955, "Invalid method sequence");
			}

			InternalUpdateCompression();
			InternalFinishCompression();

			if (FOwnOutputStream && !FSameArchive)
			{
				FOutputStream.Close();
				FreeObject(ref FOutputStream);
			}

			FOutputStream = null;
			FCompressing = false;
		}

		/// <summary>
		/// Passing FWorkStream itself is treated like null, that is, as rewriting the opened
		/// archive in place. FCompressing and FOutputStream are reset in finally, so a failed run
		/// does not block the next one.
		/// </summary>
		public virtual void Compress(Stream Destination)
		{
			if (1 != GetTimeLen())
			{
				TickCounter();
			}

			if (FCompressing)
			{
				throw new EElZipError(124955, "Invalid method sequence");
			}

			if (Destination == null || FWorkStream == Destination)
			{
				if (!FOpened)
				{
					throw new EElZipFatalError(124952, "Archive is not opened");
				}

				FSameArchive = true;
				FOutputStream = FWorkStream;
			}
			else
			{
				FSameArchive = false;
				FOutputStream = Destination;
				FOwnOutputStream = false;
			}
		
			FCompressing = true;
			try
			{
				InternalCompress();
			}
			finally
			{
				FCompressing = false;
				FOutputStream = null;
			}
		}

		/// <summary>
		/// Like the stream overload, but a named destination is opened and owned here. In the
		/// finally block, FCompressing is cleared and the output is closed even when compression
		/// fails, unless the opened archive itself was the target.
		/// </summary>
		public virtual void Compress(String Destination)
		{
			Int32 Status;
			Int32 tmpInt;

			TElCustomFileSystemAdapter FSAdapter;

			if (1 != GetTimeLen())
			{
				TickCounter();
			}		

			FSAdapter = CurrentFSAdapter();

			if (FCompressing)
			{
				throw new EElZipError(124955, "Invalid method sequence");
			}

			if (SBStrUtils.__Global.StringIsEmpty(Destination))
			{
				if (!FOpened)
				{
					throw new EElZipFatalError(124952, "Archive is not opened");
				}

				FSameArchive = true;
				FOutputStream = FWorkStream;
			}
			else
			{
				FSameArchive = false;

				if (FSAdapter.FileExists(Destination))
				{
					Status = 0;
					DoUserActionNeeded(4100, "File already exists", null, ref Status);
					if (Status == 4098)
					{
						throw new EElZipFatalError(124946, "File already exists");
					}
					else if (Status != 4097)
					{
						throw new EElZipFatalError(124945, "Invalid action requested");
					}
				}

				tmpInt = FSAdapter.GetFileStream(Destination, 4u, FFileShareMode, ref FOutputStream);
				if (tmpInt != ERROR_SUCCESS)
				{
					RaiseVFSAdapterErrorEx(FSAdapter, tmpInt, Destination);
				}
	
				FOwnOutputStream = true;
			}

			FCompressing = true;
			try
			{
				InternalCompress();
			}
			finally
			{
				FCompressing = false;
				if (!FSameArchive)
				{
					FOutputStream.Close();
					FreeObject(ref FOutputStream);
				}
			}
		}		

		public virtual void Compress()
		{
			Compress((Stream)null);
		}

		/// <summary>
		/// An active session is ended after the base close. For a new archive, the directory and
		/// the remembered passwords are also cleared, and the new-archive flag is reset.
		/// </summary>
		public override void Close()
		{
			base.Close();

			if (FCompressing)
			{
				EndCompression();
			}

			if (!FNewArchive)
			{
				return;
			}

			Directory.Clear();
			FArchiveEntries.Clear();

			FNewArchive = false;
			FLastSucceededPassword = "";
			FLastTriedPassword = "";
		}

		#region Properties
		
		public TSBArcReplaceMode ReplaceMode
		{
			get { return FReplaceMode; }
			set { FReplaceMode = value; }
		}

		public Boolean NewArchive
		{
			get { return FNewArchive; }
		}

		public UInt32 CompressionAlgorithm
		{
			get { return GetCompressionAlgorithm(); }
			set { SetCompressionAlgorithm(value); }
		}

		public UInt32 CompressionLevel
		{
			get { return GetCompressionLevel(); }
			set { SetCompressionLevel(value); }
		}

		public Boolean Encrypt
		{
			get { return GetEncrypt(); }
			set { SetEncrypt(value); }
		}

		public Boolean StrongEncryption
		{
			get { return GetStrongEncryption(); }
			set { SetStrongEncryption(value);}
		}

		public Boolean WinZipEncryption
		{
			get { return GetWinZipEncryption(); }
			set { SetWinZipEncryption(value); }
		}

		public UInt32 WinZipAesKeySize
		{
			get { return FWinZipAesKeySize; }
			set { FWinZipAesKeySize = value; }
		}

		public TElZipStrongEncryptionInfo StrongEncryptionInfo
		{
			get { return FStrongEncryptionInfo; }
		}

		public Boolean UseUTF8Filenames
		{
			get { return FUseUTF8Filenames; }
			set { FUseUTF8Filenames = value; }
		}

		public String MimeType 
		{
			get { return GetMimeType(); }
			// Setting the value may also add or update the mimetype entry (see SetMimeType).
			set { SetMimeType(value); }		
		}

		#endregion

		#region Events

		/// <summary>
		/// The handler is consulted only when an entry has no stream, path or data of its own. The
		/// stream it returns stays owned by the caller.
		/// </summary>
		public event TSBZipCompressionStreamNeededEvent OnCompressionStreamNeeded
		{
			add { FOnCompressionStreamNeeded = Delegate.Combine(FOnCompressionStreamNeeded, value) as TSBZipCompressionStreamNeededEvent; }
			remove { FOnCompressionStreamNeeded = Delegate.Remove(FOnCompressionStreamNeeded, value) as TSBZipCompressionStreamNeededEvent; }
		}

		/// <summary>
		/// Called before each entry is written, copied entries included. Setting the flag to false
		/// excludes the entry from the archive.
		/// </summary>
		public event TSBZipCompressionStartEvent OnCompressionStart
		{
			add { FOnCompressionStart = Delegate.Combine(FOnCompressionStart, value) as TSBZipCompressionStartEvent; }
			remove { FOnCompressionStart = Delegate.Remove(FOnCompressionStart, value) as TSBZipCompressionStartEvent; }
		}

		/// <summary>
		/// Raised after an entry's header and data have been written or copied, and not for skipped
		/// entries.
		/// </summary>
		public event TSBZipCompressionFinishedEvent OnCompressionFinished
		{
			add { FOnCompressionFinished = Delegate.Combine(FOnCompressionFinished, value) as TSBZipCompressionFinishedEvent; }
			remove { FOnCompressionFinished = Delegate.Remove(FOnCompressionFinished, value) as TSBZipCompressionFinishedEvent; }
		}

		#endregion

		public override SBArcBase.TElBaseArchive.MetaClass GetMetaClass() { return MetaClass.Instance; }
	}
}
