/*
 * Builds tar archives, optionally wrapped in GZip or BZip2, on top of the reader's entry tree. The
 * Add overloads create entries from adapter files and directories, from streams or from byte
 * buffers, and read each file's data into a memory stream on its entry. Compress, or the
 * BeginCompression/UpdateCompression/EndCompression sequence, first builds the whole tar image in
 * one memory stream: entries already in an opened archive are copied first, then each new entry is
 * written as a 512-byte header plus zero-padded data. At the finish the image is compressed if a
 * method is set, copied to the destination at its start offset, and the destination is truncated.
 * FCompressing enforces the call order, and events let callers supply data, skip entries or skip
 * the outer compression.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using SBUtils;
using SBArcBase;
using SBStreams;
using SBConstants;
using SBTarUtils;
using SBArcGZip;
using SBArcBZip2;
using SBCustomFSAdapter;
using SBStrUtils;

namespace SBArcTar
{
	[ToolboxItem(true)][SBTypes.PopulateAsyncMethods(true)]
	public partial class TElTarWriter : TElTarReader
	{
		
	
		/// <summary>
		/// True while an incremental session (BeginCompression to EndCompression) or a one-shot
		/// Compress runs. Begin and Compress refuse to start while it is set, Update and End refuse
		/// without it, and CompressEntries uses it to resume after the last already-compressed
		/// entry.
		/// </summary>
		protected internal bool FCompressing;
		
		protected internal bool FNewArchive;
		
		/// <summary>
		/// True when output goes back into the archive's own input stream. The image then starts at
		/// offset 0 and at the finish is also copied into FWorkStream.
		/// </summary>
		protected internal bool FSameArchive;
		
		protected internal SBArcBase.TSBArcReplaceMode FReplaceMode;
		
		/// <summary>
		/// Destination of the finished image. It is either the caller's stream, a stream opened
		/// from a path, or FInputStream for in-place output.
		/// </summary>
		protected internal Stream FOutputStream;
		
		/// <summary>
		/// Memory stream holding the entire uncompressed tar image for the current pass.
		/// InternalBeginCompression creates it, CopyCompressedEntries and InternalCompressEntry
		/// fill it, and InternalFinishCompression frees it after copying it out.
		/// </summary>
		protected internal Stream FOutputTempStream;
		
		/// <summary>
		/// True only when the writer opened FOutputStream itself from a path; then Compress(string)
		/// or EndCompression closes it. Streams passed in by the caller are left open.
		/// </summary>
		protected internal bool FOwnOutputStream;
		
		/// <summary>
		/// Where the image is written in FOutputStream: 0 for in-place output, otherwise the
		/// destination's position when the pass began. Bytes the caller wrote before that position
		/// are kept.
		/// </summary>
		protected internal ulong FOutputStreamBeginOffset;
		
		/// <summary>
		/// Data source of the entry being written, chosen per entry by DoCompressionStreamNeeded
		/// and read in blocks of up to 10240 bytes.
		/// </summary>
		protected internal Stream FCompressionStream;
		
		/// <summary>
		/// The entry stream is closed and freed at entry end only when this is true;
		/// DoCompressionStreamNeeded sets it false for both of its sources.
		/// </summary>
		protected internal bool FOwnCompressionStream;
		
		/// <summary>
		/// Count of new entries written in the current pass. InternalBeginCompression resets it and
		/// InternalCompressEntry raises it once per written entry; copied entries are not counted.
		/// </summary>
		protected internal uint FEntryCounter;
		
		/// <summary>
		/// Stamped onto an added entry's UID only when nonzero, so 0 leaves the entry's own value.
		/// </summary>
		protected internal int FTarUID;
		
		/// <summary>
		/// Stamped onto an added entry's GID only when nonzero.
		/// </summary>
		protected internal int FTarGID;
		
		/// <summary>
		/// Defaults to 6. It is checked against 1..9 at the start of a pass when a compression
		/// method is set, and is handed to the GZip or BZip2 writer.
		/// </summary>
		protected internal uint FCompressionLevel;
		
		/// <summary>
		/// Backing delegate for the public event below; like the fields after it, its Do* helper
		/// invokes it only when non-null.
		/// </summary>
		protected internal TSBTarCompressionStreamNeededEvent FOnCompressionStreamNeeded;
		
		protected internal TSBTarCompressionStartEvent FOnCompressionStart;
		
		protected internal TSBTarCompressionFinishedEvent FOnCompressionFinished;
		
		protected internal TSBTarCompressionTarToGZipStartEvent FOnCompressionTarToGZipStart;
		
		protected internal TSBTarCompressionTarToGZipFinishedEvent FOnCompressionTarToGZipFinished;
		
		protected internal TSBTarCompressionTarToBZip2StartEvent FOnCompressionTarToBZip2Start;
		
		protected internal TSBTarCompressionTarToBZip2FinishedEvent FOnCompressionTarToBZip2Finished;
		
		/// <summary>
		/// Relays progress from the GZip or BZip2 writer to OnProgress, passing Processed and Total
		/// and 0 for the other two counters. Cancel is reset to false before the call so that only
		/// the handler can set it; with no handler, Cancel keeps the value the caller passed.
		/// </summary>
		protected internal void DoCompressProgress(object Sender, ulong Processed, ulong Total, ref bool Cancel)
		{
			if (FOnProgress != null)
			{
				Cancel = false;
				FOnProgress(this, Processed, Total, 0, 0, ref Cancel);
			}
		}
		
		/// <summary>
		/// Compresses the tar image in FOutputTempStream into Stream as GZip at FCompressionLevel.
		/// If the start handler declines, Stream is replaced by the uncompressed image itself, so
		/// the caller writes a plain tar and must not free it. The finished event fires only after
		/// a real compression.
		/// </summary>
		protected internal void CompressGZip(ref Stream Stream)
		{
			bool DoCompress = false;
			this.DoCompressionTarToGZipStart(ref DoCompress);
			if (!DoCompress)
			{
				Stream = FOutputTempStream;
				return;
			}
			TElGZipWriter StreamWriter = new TElGZipWriter(null);
			try
			{
				StreamWriter.OnProgress += new TSBGZipProgressEvent(this.DoCompressProgress);
				StreamWriter.CreateArchive();
				StreamWriter.Add(FOutputTempStream, "");
				StreamWriter.CompressionLevel = FCompressionLevel;
				StreamWriter.Compress(Stream);
				StreamWriter.Close();
			}
			finally
			{
				// The writer is freed even when Compress throws; in that case the finished event
				// is not raised.
				object TmpStreamWriter = StreamWriter;
				SBUtils.__Global.FreeAndNil(ref TmpStreamWriter);
				StreamWriter = (TElGZipWriter)TmpStreamWriter;
			}

			this.DoCompressionTarToGZipFinished();
		}
		
		/// <summary>
		/// Same flow as CompressGZip, but through a BZip2 writer. A declining handler again swaps
		/// in the plain image.
		/// </summary>
		protected internal void CompressBZip2(ref Stream Stream)
		{
			bool DoCompress = false;
			this.DoCompressionTarToBZip2Start(ref DoCompress);
			if (!DoCompress)
			{
				Stream = FOutputTempStream;
				return;
			}
			TElBZip2Writer StreamWriter = new TElBZip2Writer(null);
			try
			{
				StreamWriter.CreateArchive();
				StreamWriter.Add(FOutputTempStream);
				StreamWriter.OnProgress += new TSBBzip2ProgressEvent(this.DoCompressProgress);
				StreamWriter.CompressionLevel = FCompressionLevel;
				StreamWriter.Compress(Stream);
				StreamWriter.Close();
			}
			finally
			{
				object TmpStreamWriter = StreamWriter;
				SBUtils.__Global.FreeAndNil(ref TmpStreamWriter);
				StreamWriter = (TElBZip2Writer)TmpStreamWriter;
			}

			this.DoCompressionTarToBZip2Finished();
 
		}
		
		/// <summary>
		/// Totals FileSize over non-directory entries for overall progress. For example, files of
		/// 100 and 250 bytes plus one directory give 350. Entries skipped later add their size to
		/// FOverallProcessed, so processed can still reach this total.
		/// </summary>
		protected internal ulong CalculateTotalCompressionSize()
		{
			ulong Result = 0;
			for (int i = 0; i <= FArchiveEntries.Count - 1; i++)
			{
				if (!(FArchiveEntries[i] as TElTarArchiveDirectoryEntry).IsDirectory)
				{
					Result += (FArchiveEntries[i] as TElTarArchiveDirectoryEntry).FileSize;
				}
			}
			return Result;
		}
		
		/// <summary>
		/// Sets up one processing unit that writes entry data straight into FOutputTempStream, then
		/// initializes every unit in the list, which here is that one. InternalUpdateCompression
		/// feeds unit 0, and InternalFinishCompression reads WrittenData from the last unit.
		/// </summary>
		protected internal virtual void CreateCompressionProcessingUnits(TElTarArchiveDirectoryEntry Entry)
		{
			ClearProcessingUnits();
			((System.Collections.ArrayList)FProcessingUnits).Add(null);
			((System.Collections.ArrayList)FProcessingUnits)[0] = new TElTarProcessingUnit();
			((TElTarProcessingUnit)(((System.Collections.ArrayList)FProcessingUnits)[0])).OutputStream = FOutputTempStream;
			((TElTarProcessingUnit)(((System.Collections.ArrayList)FProcessingUnits)[0])).ProcessingEntry = Entry;
			for (int i = 0; i <= ((System.Collections.ArrayList)FProcessingUnits).Count - 1; i++)
			{
				((TElTarProcessingUnit)(((System.Collections.ArrayList)FProcessingUnits)[i])).InitializeProcessing();
			}
		}
		
		/// <summary>
		/// One-shot pass: prepare and copy the existing entries, write all pending new entries,
		/// then emit the image. The public Begin, Update and End methods run the same steps spread
		/// over several calls.
		/// </summary>
		protected internal virtual void InternalCompress()
		{
			this.InternalBeginCompression();
			this.InternalUpdateCompression();
			this.InternalFinishCompression();
		}
		
		/// <summary>
		/// Resets per-pass state and fixes where output starts. It must precede
		/// InternalUpdateCompression, because it creates FOutputTempStream and the 10240-byte
		/// FBuffer that the per-entry code uses.
		/// </summary>
		protected internal void InternalBeginCompression()
		{
			SBUtils.__Global.CheckLicenseKey(11);
			if (!SBUtils.__Global.SwSPackageIncluded(6))
			{
				throw new SBUtils.EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			}
			// The level is checked only when a method is chosen; 0 or 10 throws before anything is
			// written.
			if ((FCompressionMethod != 0) && (FCompressionLevel < 1 || FCompressionLevel > 9))
			{
				throw new SBTarUtils.EElTarError("Invalid compression level");
			}
			FOutputTempStream = new MemoryStream();
			FEntryCounter = 0;
			FOverallTotal = CalculateTotalCompressionSize();
			FOverallProcessed = 0;
			SBUtils.__Global.SetLength(ref FBuffer, 10 * 1024);
			// In-place output rewrites from the start of the stream; otherwise the image goes at
			// the destination's current position.
			if (FSameArchive)
			{
				FOutputStreamBeginOffset = 0;
				FOutputStream.Seek(0, SeekOrigin.Begin);
			}
			else
			{
				FOutputStreamBeginOffset = (ulong)FOutputStream.Position;
			}
			// For an opened archive, the entries already in it go into the image first, ahead of
			// the new ones.
			if (!NewArchive)
			{
				CopyCompressedEntries();
			}
		}
		
		/// <summary>
		/// Gets the entry's data stream and records its real size, which is the number of bytes
		/// left after the stream's current position. The overall total swaps the old size for the
		/// new one: a recorded 100 with 150 bytes left raises FOverallTotal by 50. This must run
		/// before the header is saved so the header carries that size. It throws when no stream is
		/// supplied.
		/// </summary>
		protected internal void InternalBeginCompression(TElTarArchiveDirectoryEntry Entry)
		{
			DoCompressionStreamNeeded(Entry, ref FCompressionStream);
			if (FCompressionStream == null)
			{
				throw new SBTarUtils.EElTarError("No input for compression");
			}
			ulong Size = (ulong)(FCompressionStream.Length - FCompressionStream.Position);
			FOverallTotal = FOverallTotal - Entry.FileSize + Size;
			Entry.FileSize = Size;
			Entry.CompressedSize = 0;
			CreateCompressionProcessingUnits(Entry);
			FProcessed = 0;
		}
		
		/// <summary>
		/// Writes every pending new entry. The overload taking an Entry moves a single block of one
		/// entry.
		/// </summary>
		protected internal void InternalUpdateCompression()
		{
			CompressEntries();
		}
		
		/// <summary>
		/// Pushes one block of at most 10240 bytes through unit 0, capped by the bytes still due:
		/// for FileSize 25000 the calls read 10240, 10240, then 4520. A read of 0 before FileSize
		/// is reached throws, so a stream shorter than its recorded size ends the pass instead of
		/// looping forever. Progress is per entry, and a handler that sets Cancel aborts with an
		/// exception.
		/// </summary>
		protected internal void InternalUpdateCompression(TElTarArchiveDirectoryEntry Entry)
		{
			bool Cancel = false;
			int Count = 10240;
			if ((ulong)Count > Entry.FileSize - FProcessed)
			{
				Count = (int)(Entry.FileSize - FProcessed);
			}
			Count = FCompressionStream.Read(FBuffer, 0, Count);
			if (Count == 0)
			{
				throw new SBTarUtils.EElTarError("No input for compression");
			}
			((TElTarProcessingUnit)(((System.Collections.ArrayList)FProcessingUnits)[0])).ProcessBlock(FBuffer, 0, ref Count);
			FProcessed += (ulong)Count;
			DoProgress(FProcessed, Entry.FileSize, ref Cancel);
			if (Cancel)
			{
				throw new SBTarUtils.EElTarOperationCancelledError("Synchronous operation has been cancelled");
			}
		}
		
		/// <summary>
		/// Emits the finished image to FOutputStream at FOutputStreamBeginOffset, after compressing
		/// it if a method is set, then frees the image and truncates the output.
		/// </summary>
		protected internal void InternalFinishCompression()
		{
			if (FCompressionMethod == TSBTarCompressMethod.cmNone)
			{
				// With no compression method, the tar image is copied to the output unchanged.
				__Global.CopyStreamPart(FOutputTempStream, 0, FOutputStream, (long)FOutputStreamBeginOffset, FOutputTempStream.Length);
			}
			else 
			{
				// Any method other than cmNone and cmGZip takes the BZip2 path. If a start handler
				// declined, TempStream now refers to FOutputTempStream, so the finally below skips
				// freeing it; it is freed further down.
				Stream TempStream = new MemoryStream();
				try
				{
					if (FCompressionMethod == TSBTarCompressMethod.cmGZip)
					{
						CompressGZip(ref TempStream);
					}
					else 
					{
						CompressBZip2(ref TempStream);
					}
					__Global.CopyStreamPart(TempStream, 0, FOutputStream, (long)FOutputStreamBeginOffset, TempStream.Length);
				}
				finally
				{
					if (TempStream != FOutputTempStream)
					{
						object TmpTempStream = TempStream;
						SBUtils.__Global.FreeAndNil(ref TmpTempStream);
						TempStream = (Stream)TmpTempStream;
					}
				}
			}
			// For in-place output, the image is also copied into FWorkStream from offset 0, and
			// that stream is cut at its position.
			if (FSameArchive)
			{
				__Global.CopyStreamPart(FOutputTempStream, 0, FWorkStream, 0, FOutputTempStream.Length);
				FWorkStream.SetLength(FWorkStream.Position);
			}
			object TmpOutputTempStream = FOutputTempStream;
			SBUtils.__Global.FreeAndNil(ref TmpOutputTempStream);
			FOutputTempStream = (Stream)TmpOutputTempStream;
			// Cutting the output at its current position drops any bytes left over from longer
			// earlier content past the new image.
			FOutputStream.SetLength(FOutputStream.Position);
		}
		
		/// <summary>
		/// Ends one entry. It finalizes every unit, takes CompressedSize from the last unit's
		/// WrittenData, clears the units, and closes the input stream only when owned.
		/// InternalCompressEntry calls it from a finally, so this cleanup also runs when a read or
		/// a cancel throws.
		/// </summary>
		protected internal virtual void InternalFinishCompression(TElTarArchiveDirectoryEntry Entry)
		{
			int Count = ((System.Collections.ArrayList)FProcessingUnits).Count;
			for (int i = 0; i <= Count - 1; i++)
			{
				((TElTarProcessingUnit)(((System.Collections.ArrayList)FProcessingUnits)[i])).FinalizeProcessing();
			}
			Entry.CompressedSize = ((TElTarProcessingUnit)(((System.Collections.ArrayList)FProcessingUnits)[Count - 1])).WrittenData;
			ClearProcessingUnits();
			if (FOwnCompressionStream && FCompressionStream != null)
			{
				FCompressionStream.Close();
				object TmpCompressionStream = FCompressionStream;
				SBUtils.__Global.FreeAndNil(ref TmpCompressionStream);
				FCompressionStream = (Stream)TmpCompressionStream;
			}
		}
		
		/// <summary>
		/// Writes one new entry into the tar image: its 512-byte header, then its data padded
		/// with zeros to whole 512-byte blocks (a directory has no data).
		/// </summary>
		protected internal virtual void InternalCompressEntry(TElTarArchiveDirectoryEntry Entry)
		{
			bool DoCompress = false;
			// If the entry or its direct parent is marked not to process, the entry is skipped. A
			// skipped file's size still counts as processed so overall progress can reach its
			// total.
			if (!Entry.Process || (Entry.Parent != null && !Entry.Parent.Process))
			{
				Entry.Process = false;
				if (!Entry.IsDirectory)
					FOverallProcessed += Entry.FileSize;
				return;
			}
			// A directory with no name writes nothing, counts nothing and raises no events.
			if (Entry.IsDirectory && string.IsNullOrEmpty(Entry.FileName))
				return;
			DoCompressionStart(Entry, ref DoCompress);
			// A declining start handler skips the entry the same way as an unprocessed one.
			if (!DoCompress)
			{
				Entry.Process = false;
				if (!Entry.IsDirectory)
					FOverallProcessed += Entry.FileSize;
				return;
			}
			if (Entry.IsDirectory)
			{
				// A directory gets a header with size 0 and no data blocks.
				Entry.FileSize = 0;
				Entry.LocalHeaderOffset = FOutputTempStream.Position;
				Entry.SaveHeaderToStream(FOutputTempStream);
			}
			else
			{
				// InternalBeginCompression fixes FileSize before the header is saved.
				// LocalHeaderOffset records where that header sits in the image, which
				// CopyCompressedEntries later uses to find the entry.
				InternalBeginCompression(Entry);
				Entry.LocalHeaderOffset = FOutputTempStream.Position;
				Entry.SaveHeaderToStream(FOutputTempStream);
				try
				{
					while (FProcessed < Entry.FileSize)
						InternalUpdateCompression(Entry);
				}
				finally
				{
					InternalFinishCompression(Entry);
				}
				// Pads the data to whole 512-byte blocks. FileSize 1000 gives 1000 % 512 = 488, so
				// 512 - 488 = 24 zero bytes; FileSize 1024 gives (512 - 0) % 512 = 0 and no
				// padding.
				int Pad = (int)((512 - (long)(Entry.FileSize % 512)) % 512);
				if (Pad > 0)
					FOutputTempStream.Write(new byte[Pad], 0, Pad);
				FOverallProcessed += Entry.FileSize;
			}
			FEntryCounter++;
			DoCompressionFinished(Entry);
		}

		/// <summary>
		/// Writes new entries in list order. During a session it starts just after the last entry
		/// flagged FAlreadyCompressed, found by walking back from the end: for flags yes, yes, no,
		/// no, FirstIndex is 2. Flagged entries inside the range are still skipped.
		/// </summary>
		protected internal void CompressEntries()
		{
			int FirstIndex;
			if (FCompressing)
			{
				FirstIndex = FArchiveEntries.Count;
				while ((FirstIndex > 0) && !(FArchiveEntries[FirstIndex-1] as TElTarArchiveDirectoryEntry).FAlreadyCompressed)
				{
					FirstIndex--;
				}
			} else {
				FirstIndex = 0;
			}
			for (int i = FirstIndex; i <= FArchiveEntries.Count - 1; i++)
			{
				if (!(FArchiveEntries[i] as TElTarArchiveDirectoryEntry).FAlreadyCompressed)
				{
					InternalCompressEntry(FArchiveEntries[i] as TElTarArchiveDirectoryEntry);
				}
			}
		}
		
		/// <summary>
		/// Reorders FArchiveEntries so that already-compressed entries come first, sorted by the
		/// comparer, followed by the rest in their old order. It then copies each kept entry byte
		/// for byte from FWorkStream into the image, so every entry written afterwards follows
		/// them.
		/// </summary>
		protected internal void CopyCompressedEntries()
		{
			int i;
			TElTarArchiveDirectoryEntry Entry;
			long NewOffset;
			long CompressedIndex;
			long OldOffset;
			bool Process = false;
			bool Cancel = false;
			ArrayList PreviousEntries = new ArrayList();
			ArrayList CompressedEntries = new ArrayList();
			try
			{
				for (i = 0; i <= FArchiveEntries.Count - 1; i++)
				{
					if ((FArchiveEntries[i] as TElTarArchiveDirectoryEntry).FAlreadyCompressed)
					{
						CompressedEntries.Add(FArchiveEntries[i]);
					}
					else 
					{
						PreviousEntries.Add(FArchiveEntries[i]);
					}
				}
				TElTarArchiveDirectoryEntryComparer Comparer = new TElTarArchiveDirectoryEntryComparer();
				try
				{
					CompressedEntries.Sort(Comparer);
				}
				finally
				{
					object TmpComparer = Comparer;
					SBUtils.__Global.FreeAndNil(ref TmpComparer);
					Comparer = (TElTarArchiveDirectoryEntryComparer)TmpComparer;
				}
				FArchiveEntries.Clear();
				for (i = 0; i <= CompressedEntries.Count - 1; i++)
				{
					FArchiveEntries.Add(CompressedEntries[i]);
				}
				for (i = 0; i <= PreviousEntries.Count - 1; i++)
				{
					FArchiveEntries.Add(PreviousEntries[i]);
				}
			}
			finally
			{
				object TmpPreviousEntries = PreviousEntries;
				SBUtils.__Global.FreeAndNil(ref TmpPreviousEntries);
				PreviousEntries = (ArrayList)TmpPreviousEntries;
				object TmpCompressedEntries = CompressedEntries;
				SBUtils.__Global.FreeAndNil(ref TmpCompressedEntries);
				CompressedEntries = (ArrayList)TmpCompressedEntries;
			}

			// A copied entry spans its 512-byte header plus its data rounded up to whole blocks.
			// FileSize 1000 gives 512 + 1024 = 1536 bytes, and a directory of size 0 gives 512.
			for (i = 0; i <= FArchiveEntries.Count - 1; i++)
			{
				if ((FArchiveEntries[i] as TElTarArchiveDirectoryEntry).FAlreadyCompressed)
				{
					Entry = (FArchiveEntries[i] as TElTarArchiveDirectoryEntry);
					// Entries marked not to process are left out of the new image without any
					// event or progress.
					if (!Entry.Process)
					{
						continue;
					}
					DoCompressionStart(Entry, ref Process);
					if (!Process)
					{
						Entry.Process = false;
						FOverallProcessed += Entry.FileSize;
					}
					else 
					{
						// LocalHeaderOffset moves to the entry's place in the new image, so later
						// copies read it from there.
						OldOffset = Entry.LocalHeaderOffset;
						NewOffset = FOutputTempStream.Position;
						FWorkStream.Seek(OldOffset, SeekOrigin.Begin);
						CompressedIndex = 512L + (long)((Entry.FileSize + 511) / 512 * 512);
						__Global.CopyStreamPart(FWorkStream, OldOffset, FOutputTempStream, NewOffset, CompressedIndex);
						if (!Entry.IsDirectory)
						{
							// Each copied file is reported as a single completed progress step.
							DoProgress(Entry.FileSize, Entry.FileSize, ref Cancel);
							if (Cancel)
							{
								throw new SBTarUtils.EElTarOperationCancelledError("Synchronous operation has been cancelled");
							}
							FOverallProcessed += Entry.FileSize;
						}
						Entry.LocalHeaderOffset = NewOffset;
						DoCompressionFinished(Entry);
					}
				}
			}
		}
		
		/// <summary>
		/// Picks the entry's data source. The entry's InputStream, which every Add overload fills,
		/// is rewound to 0 and used first; otherwise the OnCompressionStreamNeeded handler supplies
		/// it. With neither, Stream stays null and InternalBeginCompression throws. Neither source
		/// is owned by the writer.
		/// </summary>
		protected internal void DoCompressionStreamNeeded(TElTarArchiveDirectoryEntry Entry, ref Stream Stream)
		{
			SBCustomFSAdapter.TElCustomFileSystemAdapter FSAdapter = CurrentFSAdapter();
			Stream = null;
			if (Entry.InputStream != null)
			{
				FOwnCompressionStream = false;
				Stream = Entry.InputStream;
				Stream.Position = 0;
			}
			else if (FOnCompressionStreamNeeded != null)
			{
				FOwnCompressionStream = false;
				FOnCompressionStreamNeeded(this, Entry, ref Stream);
			}
		}
		
		/// <summary>
		/// Processing is the default; a handler that sets DoCompress false makes the caller mark
		/// the entry Process = false.
		/// </summary>
		protected internal void DoCompressionStart(TElTarArchiveDirectoryEntry Entry, ref bool DoCompress)
		{
			DoCompress = true;
			if (FOnCompressionStart != null)
			{
				FOnCompressionStart(this, Entry, ref DoCompress);
			}
		}
		
		protected internal void DoCompressionFinished(TElTarArchiveDirectoryEntry Entry)
		{
			if (FOnCompressionFinished != null)
			{
				FOnCompressionFinished(this, Entry);
			}
		}
		
		/// <summary>
		/// Compression is the default; a handler that returns false makes the output a plain tar.
		/// </summary>
		protected internal void DoCompressionTarToGZipStart(ref bool DoCompress)
		{
			DoCompress = true;
			if (FOnCompressionTarToGZipStart != null)
			{
				FOnCompressionTarToGZipStart(this, ref DoCompress);
			}
		}
		
		protected internal void DoCompressionTarToGZipFinished()
		{
			if (FOnCompressionTarToGZipFinished != null)
			{
				FOnCompressionTarToGZipFinished(this);
			 }
		}
		
		/// <summary>
		/// Same as the GZip start hook, but for the BZip2 path.
		/// </summary>
		protected internal void DoCompressionTarToBZip2Start(ref bool DoCompress)
		{
			DoCompress = true;
			if (FOnCompressionTarToBZip2Start != null)
			{
				FOnCompressionTarToBZip2Start(this, ref DoCompress);
			}
		}
		
		protected internal void DoCompressionTarToBZip2Finished()
		{
			if (FOnCompressionTarToBZip2Finished != null)
			{
				FOnCompressionTarToBZip2Finished(this);
			 }
		}
		
		protected internal override void DoEntryAdded(TElTarArchiveDirectoryEntry Entry)
		{
			base.DoEntryAdded(Entry);
		}
		
		protected internal override void DoEntryRemoved(TElTarArchiveDirectoryEntry Entry)
		{
			base.DoEntryRemoved(Entry);
		}
		
		
		/// <summary>
		/// Default ReplaceMode is armNever, which Add treats as replacing an existing entry of the
		/// same name. UID and GID 0 leave entry values as they are, and the level is 6.
		/// </summary>
		public TElTarWriter(SBUtils.TSBComponentBase AOwner) : base(AOwner)
		{
			FNewArchive = false;
			FCompressing = false;
			FOutputStream = null;
			FOutputTempStream = null;
			FOwnOutputStream = false;
			FCompressionStream = null;
			FOwnCompressionStream = false;
			FOnCompressionStreamNeeded = null;
			FOnCompressionStart = null;
			FOnCompressionFinished = null;
			FOnCompressionTarToGZipStart = null;
			FOnCompressionTarToGZipFinished = null;
			FOnCompressionTarToBZip2Start = null;
			FOnCompressionTarToBZip2Finished = null;
			FEntryCounter = 0;
			FReplaceMode = SBArcBase.TSBArcReplaceMode.armNever;
			FTarUID = 0;
			FTarGID = 0;
			FCompressionLevel = 6;
		}
		
		public TElTarWriter() : this(null)
		{
		
		}

		/// <summary>
		/// Finishes a running session so its data reaches the output, then drops the stream
		/// references without closing them here.
		/// </summary>
		public override void Destroy()
		{
			if (FCompressing)
			{
				EndCompression();
			}
			FOutputStream = null;
			FOutputTempStream = null;
			FCompressionStream = null;
			base.Destroy();
		}
		
		/// <summary>
		/// Starts an empty new archive. It ends any running session, marks the archive opened and
		/// new, and clears the tree and the entry list. A new archive cannot be written in place,
		/// so Compress or BeginCompression then needs a destination.
		/// </summary>
		public virtual void CreateArchive()
		{
			SBUtils.__Global.CheckLicenseKey(11);
			if (!SBUtils.__Global.SwSPackageIncluded(6))
			{
				throw new SBUtils.EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			}
			if (SBUtils.__Global.GetTimeLen() != 1)
			{
				SBArcBase.__Global.TickCounter();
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
			FOutputTempStream = null;
		}
		
		/// <summary>
		/// Adds a file or directory from the file system adapter under Parent, recursing into
		/// directories. Path may be a mask, which filters files by name and directories by path.
		/// Existing entries of the same name are handled by ReplaceMode. Returns the new or kept
		/// entry, or null when the item was filtered out.
		/// </summary>
		public TElTarArchiveDirectoryEntry Add(TElTarArchiveDirectoryEntry Parent, string Path, int Mode = 0, SBTarEntities.TElUStarTarHeader USTAR = null)
		{
			SBCustomFSAdapter.TElCustomFileSystemAdapter FSAdapter = CurrentFSAdapter();
			string ObjectName;
			string Mask = null;
			string ArcName;
			bool IsMask = false;
			int Action;
			SBCustomFSAdapter.TElVFSEntryInformation Info;
			SBCustomFSAdapter.TElVFSEntryInformationList List;
			Stream FileStream;
			TElTarArchiveDirectoryEntry Result = null;
			IsMask = false;
			if (!Parent.IsDirectory)
			{
				throw new SBTarUtils.EElTarFatalError("Parent is not a directory");
			}
			// For a mask, the file-name part goes to FFileMask and the directory part to
			// FDirectoryMask, and every nested Add call reads both. The search starts at the
			// mask's path part, or "." when there is none.
			if (SBStrUtils.__Global.IsFileMask(Path))
			{
				FFileMask = SBStrUtils.__Global.SBExtractFileName(Path);
				FDirectoryMask = SBStrUtils.__Global.SBExtractFilePath(Path);
				ObjectName = SBStrUtils.__Global.ExtractPathFromMask(Path);
				if (ObjectName == null || ObjectName.Length == 0)
				{
					ObjectName = ".";
				}
				IsMask = true;
			}
			else 
			{
				ObjectName = SBStrUtils.__Global.ZipPathTrim(Path);
			}
			try
			{
				if (FSAdapter.DirectoryExists(ObjectName))
				{
					// For a plain directory path, this checks the directory mask and replace
					// rules, then creates a directory entry. For a mask, the listed items go
					// straight into Parent.
					if (!IsMask)
					{
						if (FDirectoryMask != null && FDirectoryMask.Length > 0 && !FSAdapter.NameMatchesMask(ObjectName, FDirectoryMask))
						{
							return Result;
						}
						Mask = SBStrUtils.__Global.PathLastComponent(ObjectName);
						Result = Parent.EntryWithName(Mask);
						if (Result != null)
						{
							// For an existing entry of the same name: armNever removes it and adds
							// the new one; armAlways returns it unchanged; armOlder keeps it
							// unless the item on disk is newer; any other mode asks the
							// user-action handler.
							if (FReplaceMode == SBArcBase.TSBArcReplaceMode.armNever)
							{
								Parent.RemoveEntry(Result);
							}
							else if (FReplaceMode == SBArcBase.TSBArcReplaceMode.armAlways)
							{
								return Result;
							}
							else if (FReplaceMode == SBArcBase.TSBArcReplaceMode.armOlder)
							{
								Info = new SBCustomFSAdapter.TElVFSEntryInformation();
								try
								{
									if (FSAdapter.GetEntryInformation(ObjectName, Info) != 0)
									{
										throw new SBTarUtils.EElTarError("Invalid path");
									}
									if (Result.Attributes.ModifyTime >= Info.DateModified)
									{
										return Result;
									}
								}
								finally
								{
									object TmpInfo = Info;
									SBUtils.__Global.FreeAndNil(ref TmpInfo);
									Info = (SBCustomFSAdapter.TElVFSEntryInformation)TmpInfo;
								}
								Parent.RemoveEntry(Result);
							}
							else 
							{
								// Action starts at 4097, so a handler that changes nothing keeps
								// the existing entry. 4099 replaces it, 4098 throws, and any other
								// value also throws.
								Action = 4097;
								DoUserActionNeeded(4101, "File is already in archive", Result, ref Action);
								if (Action == 4098)
								{
									throw new SBTarUtils.EElTarFatalError("File is already in archive");
								}
								if (Action == 4097)
								{
									return Result;
								}
								else if (Action == 4099)
								{
									Parent.RemoveEntry(Result);
								}
								else 
								{
									throw new SBTarUtils.EElTarFatalError("Invalid action requested");
								}
							}
						}
						Info = new SBCustomFSAdapter.TElVFSEntryInformation();
						try
						{
							if (FSAdapter.GetEntryInformation(ObjectName, Info) != 0)
							{
								throw new SBTarUtils.EElTarError("Invalid path");
							}
							Result = Parent.AddNewEntry(SBStrUtils.__Global.PathLastComponent(ObjectName));
							Result.IsDirectory = true;
							if (FTarUID != 0)
							{
								Result.Attributes.UID = (uint)FTarUID;
							}
							if (FTarGID != 0)
							{
								Result.Attributes.GID = (uint)FTarGID;
							}
							Result.Attributes.Mode = (uint)Mode;
							Result.Attributes.ModifyTime = Info.DateModified;
							if (USTAR != null)
							{
								Result.Attributes.UName = SBStrUtils.__Global.StringTrim(SBUtils.__Global.StringOfBytes(SBTarUtils.__Global.TruncArray(USTAR.UName)));
								Result.Attributes.GName = SBStrUtils.__Global.StringTrim(SBUtils.__Global.StringOfBytes(SBTarUtils.__Global.TruncArray(USTAR.GName)));
								Result.Attributes.DevMajor = SBStrUtils.__Global.StringTrim(SBUtils.__Global.StringOfBytes(SBTarUtils.__Global.TruncArray(USTAR.DevMajor)));
								Result.Attributes.DevMinor = SBStrUtils.__Global.StringTrim(SBUtils.__Global.StringOfBytes(SBTarUtils.__Global.TruncArray(USTAR.DevMinor)));
								Result.Attributes.Prefix = SBStrUtils.__Global.StringTrim(SBUtils.__Global.StringOfBytes(SBTarUtils.__Global.TruncArray(USTAR.Prefix)));
							}
						}
						finally
						{
							object TmpInfo = Info;
							SBUtils.__Global.FreeAndNil(ref TmpInfo);
							Info = (SBCustomFSAdapter.TElVFSEntryInformation)TmpInfo;
						}
					}
					else 
					{
						Result = Parent;
					}
					// From here on, IsMask records whether any child was added.
					IsMask = false;
					if (FSAdapter.EnumDirectoryEntries(ObjectName, "*", false, out List) != 0)
					{
						throw new SBTarUtils.EElTarError("Invalid path");
					}
					try
					{
						for (int i = 0; i <= List.Count - 1; i++)
						{
							// The file mask filters only files. Subdirectories are always entered,
							// so matching files deeper down are still found.
							if ((FFileMask != null && FFileMask.Length > 0 && List[i].FileType == SBCustomFSAdapter.TSBFileType.ftFile) && !FSAdapter.NameMatchesMask(List[i].Name, FFileMask))
							{
								continue;
							}
							if (this.Add(Result, SBStrUtils.__Global.PathConcatenate(ObjectName, List[i].Name), Mode, USTAR) != null)
							{
								IsMask = true;
							}
						}
					}
					finally
					{
						object TmpList = List;
						SBUtils.__Global.FreeAndNil(ref TmpList);
						List = (SBCustomFSAdapter.TElVFSEntryInformationList)TmpList;
					}

					// With a file mask, a directory in which nothing matched is removed again and
					// null is returned.
					if (FFileMask != null && FFileMask.Length > 0 && !IsMask)
					{
						Parent.RemoveEntry(Result);
						Result = null;
					}
				}
				else if (FSAdapter.FileExists(ObjectName))
				{
					// The file mask is tested against the full name, and the directory mask
					// against the file's path part.
					if (FFileMask != null && FFileMask.Length > 0 && !FSAdapter.NameMatchesMask(ObjectName, FFileMask))
					{
						return Result;
					}
					if (FDirectoryMask != null && FDirectoryMask.Length > 0 && !FSAdapter.NameMatchesMask(SBStrUtils.__Global.SBExtractFilePath(ObjectName), FDirectoryMask))
					{
						return Result;
					}
					ArcName = SBStrUtils.__Global.PathLastComponent(ObjectName);
					Mask = ArcName;
					Result = Parent.EntryWithName(ArcName);
					if (Result != null)
					{
						if (FReplaceMode == SBArcBase.TSBArcReplaceMode.armNever)
						{
							Parent.RemoveEntry(Result);
						}
						else if (FReplaceMode == SBArcBase.TSBArcReplaceMode.armAlways)
						{
							return Result;
						}
						else if (FReplaceMode == SBArcBase.TSBArcReplaceMode.armOlder)
						{
							Info = new SBCustomFSAdapter.TElVFSEntryInformation();
							try
							{
								if (FSAdapter.GetEntryInformation(ObjectName, Info) != 0)
								{
									throw new SBTarUtils.EElTarError("Invalid path");
								}
								if (Result.Attributes.ModifyTime >= Info.DateModified)
								{
									return Result;
								}
							}
							finally
							{
								object TmpInfo = Info;
								SBUtils.__Global.FreeAndNil(ref TmpInfo);
								Info = (SBCustomFSAdapter.TElVFSEntryInformation)TmpInfo;
							}
							Parent.RemoveEntry(Result);
						}
						else 
						{
							Action = 4097;
							DoUserActionNeeded(4101, "File is already in archive", Result, ref Action);
							if (Action == 4098)
							{
								throw new SBTarUtils.EElTarFatalError("File is already in archive");
							}
							if (Action == 4097)
							{
								return Result;
							}
							else if (Action == 4099)
							{
								Parent.RemoveEntry(Result);
							}
							else 
							{
								throw new SBTarUtils.EElTarFatalError("Invalid action requested");
							}
						}
					}
					Info = new SBCustomFSAdapter.TElVFSEntryInformation();
					try
					{
						if (FSAdapter.GetEntryInformation(ObjectName, Info) != 0)
						{
							throw new SBTarUtils.EElTarError("Invalid path");
						}
						Result = Parent.AddNewEntry(ArcName);
						Result.IsDirectory = false;
						if (FTarUID != 0)
						{
							Result.Attributes.UID = (uint)FTarUID;
						}
						if (FTarGID != 0)
						{
							Result.Attributes.GID = (uint)FTarGID;
						}
						Result.Attributes.Mode = (uint)Mode;
						Result.Attributes.ModifyTime = Info.DateModified;
						Result.FileSize = (ulong)Info.Size;
						if (USTAR != null)
						{
							Result.Attributes.HasUStar = true;
							Result.Attributes.UName = SBStrUtils.__Global.StringTrim(SBUtils.__Global.StringOfBytes(SBTarUtils.__Global.TruncArray(USTAR.UName)));
							Result.Attributes.GName = SBStrUtils.__Global.StringTrim(SBUtils.__Global.StringOfBytes(SBTarUtils.__Global.TruncArray(USTAR.GName)));
							Result.Attributes.DevMajor = SBStrUtils.__Global.StringTrim(SBUtils.__Global.StringOfBytes(SBTarUtils.__Global.TruncArray(USTAR.DevMajor)));
							Result.Attributes.DevMinor = SBStrUtils.__Global.StringTrim(SBUtils.__Global.StringOfBytes(SBTarUtils.__Global.TruncArray(USTAR.DevMinor)));
							Result.Attributes.Prefix = SBStrUtils.__Global.StringTrim(SBUtils.__Global.StringOfBytes(SBTarUtils.__Global.TruncArray(USTAR.Prefix)));
						}
					}
					finally
					{
						object TmpInfo = Info;
						SBUtils.__Global.FreeAndNil(ref TmpInfo);
						Info = (SBCustomFSAdapter.TElVFSEntryInformation)TmpInfo;
					}
					// The file's contents are read into a memory stream now, so the archive holds
					// the data as it was at Add time and memory use grows with file size. The
					// adapter's result code is kept in Mode and raised after the file stream is
					// freed.
					FileStream = new MemoryStream();
					try
					{
						Mode = FSAdapter.GetFileStream(ObjectName, 1, SBCustomFSAdapter.TSBFileShareMode.smShareRead, ref FileStream);
						Result.InputStream = new MemoryStream();
						SBStreams.__Global.CopyStream(FileStream, Result.InputStream, 0, FileStream.Length, true);
						Result.InputStream.Position = 0;
					}
					finally
					{
						object TmpFileStream = FileStream;
						SBUtils.__Global.FreeAndNil(ref TmpFileStream);
						FileStream = (Stream)TmpFileStream;
					}

					if (Mode != 0)
					{
						SBCustomFSAdapter.__Global.RaiseVFSAdapterError(Mode, ObjectName);
					}
				}
				else 
				{
					throw new SBTarUtils.EElTarError("Invalid path");
				}
			}
			finally
			{
				// Only a call whose own Path was a mask clears the masks. Nested calls with plain
				// paths therefore leave them in place for their siblings.
				if (SBStrUtils.__Global.IsFileMask(Path))
				{
					FFileMask = "";
					FDirectoryMask = "";
				}
				SBUtils.__Global.ReleaseString(ref ObjectName);
				SBUtils.__Global.ReleaseString(ref Mask);
			}

			return Result;
		}
		
		/// <summary>
		/// Same as the Parent overload, under the root directory.
		/// </summary>
		public TElTarArchiveDirectoryEntry Add(string Path, int Mode = 0, SBTarEntities.TElUStarTarHeader USTAR = null)
		{
			return Add(this.Directory, Path, Mode, USTAR);
		}
		
		/// <summary>
		/// Adds a file entry from a stream. Its name is FileName, or when that is empty, "entry"
		/// plus Parent.EntriesCount as read after the new entry was created. Size is Stream.Length,
		/// and the bytes from offset 0 to Length are copied into a new memory stream on the entry.
		/// ModifyTime is now, local or UTC according to the global setting.
		/// </summary>
		public TElTarArchiveDirectoryEntry Add(TElTarArchiveDirectoryEntry Parent, Stream Stream, string FileName, int Mode = 0, SBTarEntities.TElUStarTarHeader USTAR = null)
		{
			TElTarArchiveDirectoryEntry Result = Parent.AddNewEntry("entry");
			if (SBStrUtils.__Global.StringIsEmpty(FileName))
			{
				Result.FileName = "entry" + SBStrUtils.__Global.IntToStr(Parent.EntriesCount);
			}
			else
			{
				Result.FileName = FileName;
			}
			Result.IsDirectory = false;
			if (FTarUID != 0)
			{
				Result.Attributes.UID = (uint)FTarUID;
			}
			if (FTarGID != 0)
			{
				Result.Attributes.GID = (uint)FTarGID;
			}
			Result.Attributes.Mode = (uint)Mode;
			if (!SBArcBase.__Global.GetUseUTCTimeInNewEntries())
			{
				Result.Attributes.ModifyTime = SBUtils.__Global.DateTimeNow();
			}
			else 
			{
				Result.Attributes.ModifyTime = SBUtils.__Global.DateTimeUtcNow();
			}
			Result.FileSize = (ulong)Stream.Length;
			if (USTAR != null)
			{
				Result.Attributes.HasUStar = true;
				Result.Attributes.UName = SBStrUtils.__Global.StringTrim(SBUtils.__Global.StringOfBytes(SBTarUtils.__Global.TruncArray(USTAR.UName)));
				Result.Attributes.GName = SBStrUtils.__Global.StringTrim(SBUtils.__Global.StringOfBytes(SBTarUtils.__Global.TruncArray(USTAR.GName)));
				Result.Attributes.DevMajor = SBStrUtils.__Global.StringTrim(SBUtils.__Global.StringOfBytes(SBTarUtils.__Global.TruncArray(USTAR.DevMajor)));
				Result.Attributes.DevMinor = SBStrUtils.__Global.StringTrim(SBUtils.__Global.StringOfBytes(SBTarUtils.__Global.TruncArray(USTAR.DevMinor)));
				Result.Attributes.Prefix = SBStrUtils.__Global.StringTrim(SBUtils.__Global.StringOfBytes(SBTarUtils.__Global.TruncArray(USTAR.Prefix)));
			}
			Result.InputStream = new MemoryStream();
			SBStreams.__Global.CopyStream(Stream, Result.InputStream, 0, Stream.Length, true);
			Result.InputStream.Position = 0;
			return Result;
		}
		
		public TElTarArchiveDirectoryEntry Add(TElTarArchiveDirectoryEntry Parent, Stream Stream, int Mode = 0, SBTarEntities.TElUStarTarHeader USTAR = null)
		{
			return this.Add(Parent, Stream, "", Mode, USTAR);
		}
		
		public TElTarArchiveDirectoryEntry Add(Stream Stream, int Mode = 0, SBTarEntities.TElUStarTarHeader USTAR = null)
		{
			return this.Add(this.Directory, Stream, "", Mode, USTAR);
		}
		
		public TElTarArchiveDirectoryEntry Add(Stream Stream, string FileName, int Mode = 0, SBTarEntities.TElUStarTarHeader USTAR = null)
		{
			return this.Add(this.Directory, Stream, FileName, Mode, USTAR);
		}
		
		/// <summary>
		/// Adds a file entry from Count bytes of Buf starting at StartIndex, cloned first; a null
		/// clone gives size 0. Naming and time follow the stream overload.
		/// </summary>
		public TElTarArchiveDirectoryEntry Add(TElTarArchiveDirectoryEntry Parent, byte[] Buf, int StartIndex, int Count, string FileName, int Mode = 0, SBTarEntities.TElUStarTarHeader USTAR = null)
		{
			int BufLength = 0;
			byte[] BufClone = SBUtils.__Global.CloneArray(Buf, StartIndex, Count);
			TElTarArchiveDirectoryEntry Result = Parent.AddNewEntry("entry");
			if (SBStrUtils.__Global.StringIsEmpty(FileName))
			{
				Result.FileName = "entry" + SBStrUtils.__Global.IntToStr(Parent.EntriesCount);
			}
			else
			{
				Result.FileName = FileName;
			}
			Result.IsDirectory = false;
			if (FTarUID != 0)
			{
				Result.Attributes.UID = (uint)FTarUID;
			}
			if (FTarGID != 0)
			{
				Result.Attributes.GID = (uint)FTarGID;
			}
			Result.Attributes.Mode = (uint)Mode;
			if (!SBArcBase.__Global.GetUseUTCTimeInNewEntries())
			{
				Result.Attributes.ModifyTime = SBUtils.__Global.DateTimeNow();
			}
			else 
			{
				Result.Attributes.ModifyTime = SBUtils.__Global.DateTimeUtcNow();
			}
			if (BufClone != null)
			{
				BufLength = BufClone.Length;
			}
			else
			{
				BufLength = 0;
			}
			Result.FileSize = (ulong)BufLength;
			if (USTAR != null)
			{
				Result.Attributes.HasUStar = true;
				Result.Attributes.UName = SBStrUtils.__Global.StringTrim(SBUtils.__Global.StringOfBytes(SBTarUtils.__Global.TruncArray(USTAR.UName)));
				Result.Attributes.GName = SBStrUtils.__Global.StringTrim(SBUtils.__Global.StringOfBytes(SBTarUtils.__Global.TruncArray(USTAR.GName)));
				Result.Attributes.DevMajor = SBStrUtils.__Global.StringTrim(SBUtils.__Global.StringOfBytes(SBTarUtils.__Global.TruncArray(USTAR.DevMajor)));
				Result.Attributes.DevMinor = SBStrUtils.__Global.StringTrim(SBUtils.__Global.StringOfBytes(SBTarUtils.__Global.TruncArray(USTAR.DevMinor)));
				Result.Attributes.Prefix = SBStrUtils.__Global.StringTrim(SBUtils.__Global.StringOfBytes(SBTarUtils.__Global.TruncArray(USTAR.Prefix)));
			}
			Result.InputStream = new MemoryStream();
			Result.InputStream.Position = 0;
			Result.InputStream.Write(BufClone, 0, BufLength);
			Result.InputStream.Position = 0;
			return Result;
		}
		
		public TElTarArchiveDirectoryEntry Add(byte[] Buf, int StartIndex, int Count, string FileName, int Mode = 0, SBTarEntities.TElUStarTarHeader USTAR = null)
		{
			return this.Add(this.Directory, Buf, StartIndex, Count, FileName, Mode, USTAR);
		}
		
		/// <summary>
		/// Uses the mask "*.*".
		/// </summary>
		public void AddDirContents(TElTarArchiveDirectoryEntry Parent, string Path, int Mode = 0, SBTarEntities.TElUStarTarHeader USTAR = null)
		{
			AddDirContents(Parent, Path, "*.*", Mode, USTAR);
		}
		
		public void AddDirContents(string Path, int Mode = 0, SBTarEntities.TElUStarTarHeader USTAR = null)
		{
			AddDirContents(this.Directory, Path, "*.*", Mode, USTAR);
		}
		
		/// <summary>
		/// Adds each item the adapter lists directly in Path that matches Mask. Each item goes
		/// through Add with its full path, so listed directories bring their contents. A null
		/// Parent means the root, and the method throws when Path is not a directory or cannot be
		/// listed.
		/// </summary>
		public void AddDirContents(TElTarArchiveDirectoryEntry Parent, string Path, string Mask, int Mode = 0, SBTarEntities.TElUStarTarHeader USTAR = null)
		{
			int i;
			string FullPath;
			SBCustomFSAdapter.TElVFSEntryInformationList FileList;
			SBCustomFSAdapter.TElCustomFileSystemAdapter FSAdapter = CurrentFSAdapter();
			FullPath = SBStrUtils.__Global.ZipPathTrim(Path);
			try
			{
				if (!FSAdapter.DirectoryExists(FullPath))
				{
					throw new SBTarUtils.EElTarError("Invalid path");
				}
				if (Parent == null)
				{
					Parent = this.Directory;
				}
				if (FSAdapter.EnumDirectoryEntries(FullPath, Mask, false, out FileList) != 0)
				{
					throw new SBTarUtils.EElTarError("Invalid path");
				}
				try
				{
					for (i = 0; i <= FileList.Count - 1; i++)
					{
						this.Add(Parent, SBStrUtils.__Global.PathConcatenate(FullPath, FileList[i].FullName), Mode, USTAR);
					}
				}
				finally
				{
					object TmpFileList = FileList;
					SBUtils.__Global.FreeAndNil(ref TmpFileList);
					FileList = (SBCustomFSAdapter.TElVFSEntryInformationList)TmpFileList;
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseString(ref FullPath);
			}
		}
		
		public void AddDirContents(string Path, string Mask, int Mode = 0, SBTarEntities.TElUStarTarHeader USTAR = null)
		{
			this.AddDirContents(this.Directory, Path, Mask, Mode, USTAR);
		}
		
		public TElTarArchiveDirectoryEntry MakeDir(string Path)
		{
			return this.MakeDir(this.Directory, Path);
		}
		
		public TElTarArchiveDirectoryEntry MakeDir(TElTarArchiveDirectoryEntry Parent, string Path)
		{
			if (Parent == null)
			{
				Parent = this.Directory;
			}
			// The trailing backslash marks the new entry as a directory. The folders it makes (they
			// join FArchiveEntries at its end) get mode 0755 and the time of now, as Add gives a new
			// entry; folders already there keep theirs.
			int Count = FArchiveEntries.Count;
			TElTarArchiveDirectoryEntry Result = Parent.AddEntry(SBStrUtils.__Global.ZipPathTrim(Path) + "\\");
			for (int i = Count; i < FArchiveEntries.Count; i++)
			{
				var Entry = FArchiveEntries[i] as TElTarArchiveDirectoryEntry;
				Entry.Attributes.Mode = 493;
				Entry.Attributes.ModifyTime = SBArcBase.__Global.GetUseUTCTimeInNewEntries() ? SBUtils.__Global.DateTimeUtcNow() : SBUtils.__Global.DateTimeNow();
			}
			return Result;
		}
		
		/// <summary>
		/// Removes every entry whose Path matches Mask, honoring FCaseSensitiveFilenames. The index
		/// advances only on a non-match, so after a removal the same index is examined again.
		/// </summary>
		public void Remove(string Mask)
		{
			int i = 0;
			while (i < FArchiveEntries.Count)
			{
				var Entry = FArchiveEntries[i] as TElTarArchiveDirectoryEntry;
				if (SBStrUtils.__Global.PathMatchesMask(Entry.Path, Mask, FCaseSensitiveFilenames))
				{
					Entry.Parent.RemoveEntry(Entry);
				}
				else 
				{
					i++;
				}
			}
		}
		
		/// <summary>
		/// Starts an incremental session. Existing entries and all entries added so far are written
		/// at once; UpdateCompression then writes later additions and EndCompression emits the
		/// image. A null destination rewrites the opened archive in place. A failure during setup
		/// clears FCompressing so another Begin is allowed.
		/// </summary>
		public void BeginCompression(Stream Destination)
		{
			if (FCompressing)
			{
				throw new SBTarUtils.EElTarError("Invalid method sequence");
			}
			if (Destination == null)
			{
				if (!FOpened)
				{
					throw new SBTarUtils.EElTarFatalError("Archive is not opened");
				}
				if (this.NewArchive)
				{
					throw new SBTarUtils.EElTarFatalError("For the new archive must be specified file or stream");
				}
				FSameArchive = true;
				FOutputStream = FInputStream;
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
				this.InternalBeginCompression();
				this.InternalUpdateCompression();
			}
			catch
			{
				FCompressing = false;
				throw;
			}
		}
		
		/// <summary>
		/// A path that is blank after trimming means in-place output. For an existing file, Action
		/// starts at 0, so unless the handler sets 4097 the call throws. The opened file is owned
		/// and is closed by EndCompression.
		/// </summary>
		public void BeginCompression(string Destination)
		{
			int Action = 0;
			if (FCompressing)
			{
				throw new SBTarUtils.EElTarError("Invalid method sequence");
			}
			SBCustomFSAdapter.TElCustomFileSystemAdapter FSAdapter = CurrentFSAdapter();
			string TrimmedDestination = SBStrUtils.__Global.StringTrim(Destination);
			int TrimmedLength = 0;
			if (TrimmedDestination != null)
			{
				TrimmedLength = TrimmedDestination.Length;
			}
			else
			{
				TrimmedLength = 0;
			}
			if (TrimmedLength == 0)
			{
				this.BeginCompression((Stream)null);
			}
			else 
			{
				FSameArchive = false;
				if (FSAdapter.FileExists(Destination))
				{
					this.DoUserActionNeeded(4098, "File already exists", null, ref Action);
					if (Action == 4098)
					{
						throw new SBTarUtils.EElTarFatalError("File already exists");
					}
					else if (Action != 4097)
					{
						throw new SBTarUtils.EElTarFatalError("Invalid action requested");
					}
				}
				int ErrorCode = FSAdapter.GetFileStream(Destination, 4, SBCustomFSAdapter.TSBFileShareMode.smShareNone, ref FOutputStream);
				if (ErrorCode != 0)
				{
					SBCustomFSAdapter.__Global.RaiseVFSAdapterError(ErrorCode, Destination);
				}
				FOwnOutputStream = true;
				FCompressing = true;
				this.InternalBeginCompression();
				this.InternalUpdateCompression();
			}
		}
		
		/// <summary>
		/// Adds to FOverallTotal the file sizes of entries added since the last pass, walking back
		/// from the end until an already-compressed entry. It then writes the pending entries.
		/// </summary>
		public void UpdateCompression()
		{
			if (!FCompressing)
			{
				throw new SBTarUtils.EElTarError("Invalid method sequence");
			}
			for (int i = FArchiveEntries.Count - 1; i >= 0; i--)
			{
				if ((FArchiveEntries[i] as TElTarArchiveDirectoryEntry).FAlreadyCompressed)
				{
					break;
				}
				if (!(FArchiveEntries[i] as TElTarArchiveDirectoryEntry).IsDirectory)
				{
					FOverallTotal +=  (FArchiveEntries[i] as TElTarArchiveDirectoryEntry).FileSize;
				}
			}
			this.InternalUpdateCompression();
		}
		
		/// <summary>
		/// Writes any pending entries, emits the image and ends the session. The output is closed
		/// only when the writer opened it and the output is not in place.
		/// </summary>
		public void EndCompression()
		{
			if (!FCompressing)
			{
				throw new SBTarUtils.EElTarError("Invalid method sequence");
			}
			this.InternalUpdateCompression();
			this.InternalFinishCompression();
			if (FOwnOutputStream && !FSameArchive)
			{
				FOutputStream.Close();
				object TmpOutputStream = FOutputStream;
				SBUtils.__Global.FreeAndNil(ref TmpOutputStream);
				FOutputStream = (Stream)TmpOutputStream;
			}
			FOutputStream = null;
			FCompressing = false;
		}
		
		/// <summary>
		/// One-shot write. A null destination, or the archive's own input stream, means in-place
		/// output, which needs an opened archive that is not new. The caller's stream stays open,
		/// and the state is reset in the finally even on failure.
		/// </summary>
		public virtual void Compress(Stream Destination)
		{
			if (SBUtils.__Global.GetTimeLen() != 1)
			{
				SBArcBase.__Global.TickCounter();
			}
			if (FCompressing)
			{
				throw new SBTarUtils.EElTarError("Invalid method sequence");
			}
			if (Destination == null || FInputStream == Destination)
			{
				if (!FOpened)
				{
					throw new SBTarUtils.EElTarFatalError("Archive is not opened");
				}
				if (this.NewArchive)
				{
					throw new SBTarUtils.EElTarFatalError("For the new archive must be specified file or stream");
				}
				FSameArchive = true;
				FOutputStream = FInputStream;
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
				this.InternalCompress();
			}
			finally
			{
				FCompressing = false;
				FOutputStream = null;
			}
		}
		
		/// <summary>
		/// An empty or null path means in-place output; unlike BeginCompression, the path is not
		/// trimmed first. Existing files follow the same Action rule as BeginCompression(string),
		/// and the opened file is closed in the finally.
		/// </summary>
		public virtual void Compress(string Destination)
		{
			int Action = 0;
			if (SBUtils.__Global.GetTimeLen() != 1)
			{
				SBArcBase.__Global.TickCounter();
			}
			if (FCompressing)
			{
				throw new SBTarUtils.EElTarError("Invalid method sequence");
			}
			SBCustomFSAdapter.TElCustomFileSystemAdapter FSAdapter = CurrentFSAdapter();
			if (string.IsNullOrEmpty(Destination))
			{
				this.Compress((Stream)null);
			}
			else 
			{
				FSameArchive = false;
				if (FSAdapter.FileExists(Destination))
				{
					this.DoUserActionNeeded(4098, "File already exists", null, ref Action);
					if (Action == 4098)
					{
						throw new SBTarUtils.EElTarFatalError("File already exists");
					}
					else if (Action != 4097)
					{
						throw new SBTarUtils.EElTarFatalError("Invalid action requested");
					}
				}
				int ErrorCode = FSAdapter.GetFileStream(Destination, 4, SBCustomFSAdapter.TSBFileShareMode.smShareNone, ref FOutputStream);
				if (ErrorCode != 0)
				{
					SBCustomFSAdapter.__Global.RaiseVFSAdapterError(ErrorCode, Destination);
				}
				FOwnOutputStream = true;
				FCompressing = true;
				try
				{
					this.InternalCompress();
				}
				finally
				{
					FCompressing = false;
					FOutputStream.Close();
					object TmpOutputStream = FOutputStream;
					SBUtils.__Global.FreeAndNil(ref TmpOutputStream);
					FOutputStream = (Stream)TmpOutputStream;
				}
			}
		}
		
		public virtual void Compress()
		{
			Compress((Stream)null);
		}
		
		/// <summary>
		/// Closes the base first, then ends a running session. The tree and entry list are cleared
		/// only for a new archive.
		/// </summary>
		public override void Close()
		{
			base.Close();
			if (FCompressing)
			{
				this.EndCompression();
			}
			if (!FNewArchive)
			{
				return;
			}
			Directory.Clear();
			FArchiveEntries.Clear();
			FNewArchive = false;
		}
		
		/// <summary>
		/// A value of 0 leaves each added entry's UID unchanged.
		/// </summary>
		public int UID
		{
			get
			{
				return FTarUID;
			}
			set
			{
				FTarUID = value;
			}
			
		}
		
		/// <summary>
		/// A value of 0 leaves each added entry's GID unchanged.
		/// </summary>
		public int GID
		{
			get
			{
				return FTarGID;
			}
			set
			{
				FTarGID = value;
			}
			
		}
		
		public SBArcBase.TSBArcReplaceMode ReplaceMode
		{
			get
			{
				return FReplaceMode;
			}
			set
			{
				FReplaceMode = value;
			}
			
		}
		
		public bool NewArchive
		{
			get
			{
				return FNewArchive;
			}
		}
		
		/// <summary>
		/// Not validated when set; the range 1..9 is checked when a pass begins.
		/// </summary>
		public uint CompressionLevel
		{
			get
			{
				return FCompressionLevel;
			}
			set
			{
				FCompressionLevel = value;
			}
			
		}

		
		/// <summary>
		/// Handlers are combined into one multicast delegate. Every handler runs, and for a ref
		/// parameter the value left by the last handler wins.
		/// </summary>
		public event TSBTarCompressionStreamNeededEvent OnCompressionStreamNeeded
		{
			add
			{
				FOnCompressionStreamNeeded = System.Delegate.Combine(FOnCompressionStreamNeeded, value) as TSBTarCompressionStreamNeededEvent;
			}
			remove
			{
				FOnCompressionStreamNeeded = System.Delegate.Remove(FOnCompressionStreamNeeded, value) as TSBTarCompressionStreamNeededEvent;
			}
			
		}
		
		public event TSBTarCompressionStartEvent OnCompressionStart
		{
			add
			{
				FOnCompressionStart = System.Delegate.Combine(FOnCompressionStart, value) as TSBTarCompressionStartEvent;
			}
			remove
			{
				FOnCompressionStart = System.Delegate.Remove(FOnCompressionStart, value) as TSBTarCompressionStartEvent;
			}
			
		}
		
		public event TSBTarCompressionFinishedEvent OnCompressionFinished
		{
			add
			{
				FOnCompressionFinished = System.Delegate.Combine(FOnCompressionFinished, value) as TSBTarCompressionFinishedEvent;
			}
			remove
			{
				FOnCompressionFinished = System.Delegate.Remove(FOnCompressionFinished, value) as TSBTarCompressionFinishedEvent;
			}
			
		}
		
		public event TSBTarCompressionTarToGZipStartEvent OnCompressionTarToGZipStart
		{
			add
			{
				FOnCompressionTarToGZipStart = System.Delegate.Combine(FOnCompressionTarToGZipStart, value) as TSBTarCompressionTarToGZipStartEvent;
			}
			remove
			{
				FOnCompressionTarToGZipStart = System.Delegate.Remove(FOnCompressionTarToGZipStart, value) as TSBTarCompressionTarToGZipStartEvent;
			}
			
		}
		
		public event TSBTarCompressionTarToGZipFinishedEvent OnCompressionTarToGZipFinished
		{
			add
			{
				FOnCompressionTarToGZipFinished = System.Delegate.Combine(FOnCompressionTarToGZipFinished, value) as TSBTarCompressionTarToGZipFinishedEvent;
			}
			remove
			{
				FOnCompressionTarToGZipFinished = System.Delegate.Remove(FOnCompressionTarToGZipFinished, value) as TSBTarCompressionTarToGZipFinishedEvent;
			}
			
		}
		
		public event TSBTarCompressionTarToBZip2StartEvent OnCompressionTarToBZip2Start
		{
			add
			{
				FOnCompressionTarToBZip2Start = System.Delegate.Combine(FOnCompressionTarToBZip2Start, value) as TSBTarCompressionTarToBZip2StartEvent;
			}
			remove
			{
				FOnCompressionTarToBZip2Start = System.Delegate.Remove(FOnCompressionTarToBZip2Start, value) as TSBTarCompressionTarToBZip2StartEvent;
			}
			
		}
		
		public event TSBTarCompressionTarToBZip2FinishedEvent OnCompressionTarToBZip2Finished
		{
			add
			{
				FOnCompressionTarToBZip2Finished = System.Delegate.Combine(FOnCompressionTarToBZip2Finished, value) as TSBTarCompressionTarToBZip2FinishedEvent;
			}
			remove
			{
				FOnCompressionTarToBZip2Finished = System.Delegate.Remove(FOnCompressionTarToBZip2Finished, value) as TSBTarCompressionTarToBZip2FinishedEvent;
			}
			
		}

		/// <summary>
		/// Returns the single MetaClass instance that the static constructor creates.
		/// </summary>
		public override SBArcBase.TElBaseArchive.MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}

		/// <summary>
		/// Factory descriptor for TElTarWriter. Its single instance reports the actual type and
		/// creates writers with or without an owner.
		/// </summary>
		public new class MetaClass : TElTarReader.MetaClass
		{
			internal static readonly TElTarWriter.MetaClass fInstance;

			public MetaClass()
			{
			}

			static MetaClass()
			{
				fInstance = new TElTarWriter.MetaClass();
			}

			public static TElTarWriter.MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}

			public override System.Type ActualType
			{
				get
				{
					return typeof(TElTarWriter);
				}
			}

			public override object @new(SBUtils.TSBComponentBase AOwner)
			{
				return new TElTarWriter(AOwner);
			}

			public object @new()
			{
				return new TElTarWriter();
			}
		}

	}
}
