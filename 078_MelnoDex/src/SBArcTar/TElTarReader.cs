/*
 * Reads a tar archive and extracts its entries to files, caller streams or a byte array. If the
 * archive is wrapped in GZip or BZip2, it is first unpacked in full into an in-memory stream. Open
 * stores the input stream and calls InternalOpen, which sets FWorkStream to either the input
 * itself or the decompressed MemoryStream. InternalOpen then runs a TElTarProcessor whose header
 * callback adds one entry per tar header to the Directory tree. The Extract overloads set the
 * output path, masks and overall byte total, then call the recursive InternalExtract. For each
 * file, InternalExtract obtains an output stream, seeks FWorkStream to the entry's data and pumps
 * it through a processing unit in 10240-byte blocks, raising progress events. Errors and conflicts
 * go to the OnUserActionNeeded handler, whose action code chooses retry, skip or abort.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using SBUtils;
using SBArcBase;
using SBTypes;
using SBChSConv;
using SBCustomFSAdapter;
using SBDiskFSAdapter;
using SBTarEntities;
using SBTarUtils;
using SBArcGZip;
using SBArcBZip2;
using SBStrUtils;
namespace SBArcTar
{
	[PopulateAsyncMethods(true)]
	[ToolboxItem(true)]
	public class TElTarReader : TElBaseArchive
	{
		/// <summary>
		/// Stream passed to Open, or opened from a file there; the tar parser reads FWorkStream,
		/// which is this stream only when CompressionMethod is cmNone.
		/// </summary>
		protected internal Stream FInputStream;
		/// <summary>
		/// File-name and directory parts of the mask given to Extract(string), reset to empty when
		/// that call ends; an empty mask applies no filtering.
		/// </summary>
		protected internal string FFileMask;
		protected internal string FDirectoryMask;
		protected internal TElTarProcessor FTarProcessor;
		/// <summary>
		/// Bytes of the current file entry already pushed through the processing unit; reset to 0
		/// by InternalBeginExtraction.
		/// </summary>
		protected internal ulong FProcessed;
		/// <summary>
		/// Overall counters for progress: FOverallTotal is computed before extraction and reduced
		/// for skipped entries, and FOverallProcessed grows by each finished file's size.
		/// </summary>
		protected internal ulong FOverallProcessed;
		protected internal ulong FOverallTotal;
		/// <summary>
		/// True when the output stream was created by CreateExtractionFile, so InternalExtract
		/// closes and frees it after the entry; streams from the entry or from the event handler
		/// are left open.
		/// </summary>
		protected internal bool FOwnExtractionStream;
		protected internal TSBDisposableObjectList FProcessingUnits;
		/// <summary>
		/// Flat list of entries kept in step with the tree through DoEntryAdded and DoEntryRemoved,
		/// and cleared together with Directory.
		/// </summary>
		protected internal ArrayList FArchiveEntries;
		/// <summary>
		/// Used only when no OnArchiveError handler is attached; it then becomes the parser's
		/// TryContinue answer. Defaults to true in the constructor.
		/// </summary>
		protected internal bool FIgnoreArchiveErrors;
		/// <summary>
		/// Set when the user chooses to skip the current file while its output is being created;
		/// InternalExtract clears it at the start of each entry.
		/// </summary>
		protected internal bool FSkipCurrentEntry;
		/// <summary>
		/// Read buffer, sized to 10240 bytes by InternalBeginExtraction and reused for every block.
		/// </summary>
		protected internal byte[] FBuffer;
		protected internal string FExtractionPath;
		protected internal string FExtractionMask;
		/// <summary>
		/// True only while extracting to a directory given to Extract; it enables path computation
		/// and the containment check of IsWithinExtractionPath.
		/// </summary>
		protected internal bool FExtractingToPath;
		protected internal Stream FExtractionStream;
		protected internal bool FCaseSensitiveFilenames;
		protected internal bool FDiscardOutput;
		/// <summary>
		/// When both of these are true, InternalExtract returns immediately for every entry.
		/// </summary>
		protected internal bool FArchiveCheckFailed;
		protected internal bool FCheckingArchive;
		protected internal string FFilenamesCharset;
		/// <summary>
		/// Converters between UTF-16 and FilenamesCharset, configured as a pair by
		/// SetFilenamesCharset.
		/// </summary>
		protected internal TPlConverter FFilenameToArchiveConverter;
		protected internal TPlConverter FFilenameFromArchiveConverter;
		/// <summary>
		/// Chosen before Open: InternalOpen reads it to decide whether to decompress, and Close
		/// reads it to decide whether FWorkStream is a separate stream to close.
		/// </summary>
		protected internal TSBTarCompressMethod FCompressionMethod;
		/// <summary>
		/// The disk adapter is created by the constructor and used whenever no adapter is assigned
		/// to FFileSystemAdapter.
		/// </summary>
		protected internal TElCustomFileSystemAdapter FDefaultFSAdapter;
		protected internal TElCustomFileSystemAdapter FFileSystemAdapter;
		protected internal TSBTarProgressEvent FOnProgress;
		protected internal TSBTarExtractionStreamNeededEvent FOnExtractionStreamNeeded;
		protected internal TSBTarExtractionStartEvent FOnExtractionStart;
		protected internal TSBTarExtractionFinishedEvent FOnExtractionFinished;
		protected internal TSBTarExtractionMakeDirectoryEvent FOnExtractionMakeDirectory;
		protected internal TSBTarUserActionNeededEvent FOnUserActionNeeded;
		protected internal TSBTarArchiveErrorEvent FOnArchiveError;
		protected internal TSBTarUnCompressionTarFromGZipStartEvent FOnUnCompressionTarFromGZipStart;
		protected internal TSBTarUnCompressionTarFromGZipFinishedEvent FOnUnCompressionTarFromGZipFinished;
		protected internal TSBTarUnCompressionTarFromBZip2StartEvent FOnUnCompressionTarFromBZip2Start;
		protected internal TSBTarUnCompressionTarFromBZip2FinishedEvent FOnUnCompressionTarFromBZip2Finished;
		
		/// <summary>
		/// Copies the reference into an object variable so the untyped FreeAndNil can take it by
		/// ref, then writes the outcome back as T, so the caller's variable ends up holding
		/// whatever FreeAndNil leaves.
		/// </summary>
		private static void FreeAndNilObject<T>(ref T Obj) where T : class
		{
			object Temp = Obj;
			SBUtils.__Global.FreeAndNil(ref Temp);
			Obj = Temp as T;
		}
		
		/// <summary>
		/// Defaults DoUnCompress to true, so without a handler the archive is always decompressed;
		/// a handler can set it to false, and UnCompressGZip then leaves FWorkStream null.
		/// </summary>
		protected internal void DoUnCompressionTarFromGZipStart(ref bool DoUnCompress)
		{
			DoUnCompress = true;
			if (FOnUnCompressionTarFromGZipStart != null)
                FOnUnCompressionTarFromGZipStart(this, ref DoUnCompress);
		}
		
		protected internal void DoUnCompressionTarFromGZipFinished()
		{
			if (FOnUnCompressionTarFromGZipFinished != null)
                FOnUnCompressionTarFromGZipFinished(this);
		}
		
		/// <summary>
		/// Same contract as the GZip start event: true by default, and a handler may veto BZip2
		/// decompression.
		/// </summary>
		protected internal void DoUnCompressionTarFromBZip2Start(ref bool DoUnCompress)
		{
			DoUnCompress = true;
			if (FOnUnCompressionTarFromBZip2Start != null)
                FOnUnCompressionTarFromBZip2Start(this, ref DoUnCompress);
		}
		
		protected internal void DoUnCompressionTarFromBZip2Finished()
		{
			if (FOnUnCompressionTarFromBZip2Finished != null)
                FOnUnCompressionTarFromBZip2Finished(this);
		}
		
		/// <summary>
		/// Forwards decompression progress to OnProgress with both overall counters set to 0,
		/// because no extraction totals exist while opening.
		/// </summary>
		protected internal void DoUnCompressProgress(object Sender, ulong Processed, ulong Total, ref bool Cancel)
		{
			if (FOnProgress != null)
			{
				Cancel = false;
                if (FOnProgress != null)
                    FOnProgress(this, Processed, Total, 0, 0, ref Cancel);
			}
		} // DoUnCompressProgress
		
		/// <summary>
		/// Decompresses the entire GZip input into a new MemoryStream that becomes FWorkStream, so
		/// the whole tar is held in memory. On failure FWorkStream is reset to null before
		/// rethrowing. The reader is freed and the finished event fires in every case, including
		/// errors.
		/// </summary>
		protected internal void UnCompressGZip()
		{
			TElGZipReader GZipReader = null;
			bool DoUnCompress = false;
			DoUnCompressionTarFromGZipStart(ref DoUnCompress);
			if (!DoUnCompress)
			{
				FWorkStream = null;
				return;
			}
			GZipReader = new TElGZipReader();
			try
			{
				 GZipReader.OnProgress += new TSBGZipProgressEvent(DoUnCompressProgress);

				GZipReader.Open(FInputStream);
				FWorkStream = new MemoryStream();
				GZipReader.Extract(FWorkStream);
				GZipReader.Close();
			}
			catch (Exception)
			{
				FWorkStream = null;
				throw;
			}
			finally
			{
				FreeAndNilObject(ref GZipReader);
				DoUnCompressionTarFromGZipFinished();
			}
		} // UnCompressGZip
		
		/// <summary>
		/// BZip2 counterpart of UnCompressGZip with the same rules: optional veto, full in-memory
		/// result in FWorkStream, null on failure, finished event always raised.
		/// </summary>
		protected internal void UnCompressBZip2()
		{
			TElBZip2Reader BZip2Reader = null;
			bool DoUnCompress = false;
			DoUnCompressionTarFromBZip2Start(ref DoUnCompress);
			if (!DoUnCompress)
			{
				FWorkStream = null;
				return;
			}
			BZip2Reader = new TElBZip2Reader();
			try
			{
				 BZip2Reader.OnProgress += new TSBBzip2ProgressEvent(DoUnCompressProgress);

				BZip2Reader.Open(FInputStream);
				FWorkStream = new MemoryStream();
				BZip2Reader.Extract(FWorkStream);
				BZip2Reader.Close();
			}
			catch (Exception)
			{
				FWorkStream = null;
				throw;
			}
			finally
			{
				FreeAndNilObject(ref BZip2Reader);
				DoUnCompressionTarFromBZip2Finished();
			}
		} // UnCompressBZip2
		
		/// <summary>
		/// A null or empty value is ignored and the previous charset stays. Otherwise one converter
		/// is set to go from "unicode" to the charset and the other from the charset back to
		/// "unicode".
		/// </summary>
		protected internal void SetFilenamesCharset(string Value)
		{
			if (((Value != null ) ? Value.Length : 0) > 0)
			{
				FFilenamesCharset = Value;
				FFilenameToArchiveConverter.SrcCharsetName = "unicode";
				FFilenameToArchiveConverter.DstCharsetName = Value;
				FFilenameFromArchiveConverter.SrcCharsetName = Value;
				FFilenameFromArchiveConverter.DstCharsetName = "unicode";
			}
		}
		
		/// <summary>
		/// Encodes the name as UTF-16 bytes, then converts them to the archive charset; an empty or
		/// null name yields an empty array without touching the converter.
		/// </summary>
		protected internal byte[] FilenameToBytes(string Filename)
		{
			byte[] RawData1 = null;
			byte[] RawData2 = null;
			byte[] Result = null;
			int Length = ((Filename != null) ? Filename.Length : 0);
			if (Length == 0)
			{
				Result = SBUtils.__Global.EmptyArray();
				return Result;
			}

			RawData1 = (new System.Text.UnicodeEncoding()).GetBytes(Filename);
			FFilenameToArchiveConverter.Convert(RawData1, ref RawData2, 0);
			Result = SBUtils.__Global.BytesOfAnsiString(RawData2);
			SBUtils.__Global.ReleaseString(ref RawData2);
			SBUtils.__Global.ReleaseString(ref RawData1);
			return Result;
		}
		
		/// <summary>
		/// Converts raw header bytes from the archive charset to UTF-16 and decodes them; the
		/// character count comes from the converter's output length. An empty or null input returns
		/// "".
		/// </summary>
		protected internal string FilenameFromBytes(byte[] Filename)
		{
			string Result = "";
			byte[] RawData1 = null;
			byte[] RawData2 = null;
			int Length = ((Filename != null) ? Filename.Length : 0);
			if (Length == 0)
			{
				Result = "";
				return Result;
			}

			FFilenameFromArchiveConverter.Convert(SBUtils.__Global.AnsiStringOfBytes(Filename), ref RawData1, 0);

			RawData2 = SBUtils.__Global.BytesOfAnsiString(RawData1);
			var UnicodeEnc = new System.Text.UnicodeEncoding();
			int rds1Len = (RawData1 != null) ? RawData1.Length : 0;
			Result = UnicodeEnc.GetString(RawData2, 0, rds1Len);

			SBUtils.__Global.ReleaseString(ref RawData1);
			SBUtils.__Global.ReleaseString(ref RawData2);
			return Result;
		}
		
		/// <summary>
		/// The steps run in order: pick or build FWorkStream, clear both entry collections, then
		/// parse. The parse calls Process once and keeps calling DataAvailable until the processor
		/// reports Processed. On any failure the processor is freed and both collections are
		/// cleared again, so no partial directory survives. After success the processor is kept
		/// until Close frees it.
		/// </summary>
		protected internal void InternalOpen()
		{
			if (FCompressionMethod == TSBTarCompressMethod.cmNone)
			{
				FWorkStream = FInputStream;
			}
			else if (FCompressionMethod == TSBTarCompressMethod.cmGZip)
			{
				UnCompressGZip();
			}
			else
			{
				UnCompressBZip2();
			}

			Directory.Clear();
			FArchiveEntries.Clear();

			FTarProcessor = new TElTarProcessor();
			FTarProcessor.OnTarFileHeaderLoaded += new TSBTarFileHeaderLoadedEvent(TarFileHeaderLoaded);
			FTarProcessor.OnArchiveError += new TSBTarArchiveErrorEvent(TarArchiveError);
			try
			{
				FTarProcessor.Process(FWorkStream);
				while (!FTarProcessor.Processed)
				{
					FTarProcessor.DataAvailable();
				}

				FOpened = true;
			}
			catch (Exception)
			{
				FreeAndNilObject(ref FTarProcessor);
				Directory.Clear();
				FArchiveEntries.Clear();
				throw;
			}
		} // InternalOpen
		
		protected internal void ClearProcessingUnits()
		{
			FProcessingUnits.Clear();
		}
		
		/// <summary>
		/// Called once per tar header during parsing. The padded name field is trimmed by
		/// TruncArray and decoded with the filename charset. A null result from AddNewEntry is
		/// treated as fatal. Setting FAlreadyCompressed marks the entry's data as living in
		/// FWorkStream at its header offset, which SeekToEntryData relies on.
		/// </summary>
		protected internal void TarFileHeaderLoaded(object Sender, TElTarFileHeader Header)
		{
			string Name = FilenameFromBytes(SBTarUtils.__Global.TruncArray(Header.Base.Name));
			TElTarArchiveDirectoryEntry Entry = Directory.AddNewEntry(Name);
			if (Entry != null)
				Entry.LoadFromTarFileHeader(Header);
			else
				throw new EElTarFatalError("Internal error");
			Entry.FAlreadyCompressed = true;
		}

        /// <summary>
        /// An attached OnArchiveError handler alone decides whether parsing continues; otherwise
        /// the answer is IgnoreArchiveErrors.
        /// </summary>
        protected internal void TarArchiveError(object Sender, int ErrorCode, string ErrorMessage, ref bool TryContinue)
        {
            if (FOnArchiveError != null)
                FOnArchiveError(Sender, ErrorCode, ErrorMessage, ref TryContinue);
            else
                TryContinue = FIgnoreArchiveErrors;
        }

        /// <summary>
        /// Keeps FArchiveEntries in step with directory changes made through the directory entries.
        /// </summary>
        protected internal virtual void DoEntryAdded(TElTarArchiveDirectoryEntry Entry)
		{
			FArchiveEntries.Add(Entry);
		}

		protected internal virtual void DoEntryRemoved(TElTarArchiveDirectoryEntry Entry)
		{
			FArchiveEntries.Remove(Entry);
		}
		
		/// <summary>
		/// For parsed entries, data starts one 512-byte tar header block after the header, so
		/// offset 1024 gives position 1536; the position must lie strictly inside FWorkStream.
		/// Entries without that flag must carry their own InputStream, which is rewound to 0.
		/// </summary>
		protected internal void SeekToEntryData(TElTarArchiveDirectoryEntry Entry)
		{
			if (Entry.FAlreadyCompressed)
			{
				long newpos =  Entry.LocalHeaderOffset + 512L;
				if (newpos < 0 || newpos >= FWorkStream.Length)
					throw new EElTarFatalError("Invalid file data position");

				long seekres = FWorkStream.Seek(newpos, SeekOrigin.Begin);
				if (seekres != newpos)
					throw new EElTarFatalError("Invalid gzip header");
			}
			else
			{
				if (Entry.InputStream == null)
					throw new EElTarFatalError("Invalid file data");
				Entry.InputStream.Position = 0;
			}
		}
		
		/// <summary>
		/// If the file exists, asks the user with event 4098: 4098 (also the default without a
		/// handler) cancels the whole operation, 4100 skips the entry, and 4097 goes on to open the
		/// file. The open is then retried until it succeeds or the user aborts. Exceptions that
		/// DefaultExceptionHandler claims are rethrown, and any other failure asks with event 4099:
		/// 4099 retries, 4097 or 4100 skip, and 4098 ends the loop and raises "Cannot create file".
		/// </summary>
		protected internal Stream CreateExtractionFile(TElTarArchiveDirectoryEntry Entry, string Path)
		{
			Stream Result = null;
			int Action = 0;
			bool Aborted = false;
			int Res = 0;
			var FSAdapter = CurrentFSAdapter();
			if (FSAdapter.FileExists(Path))
			{
				DoUserActionNeeded(4098, "File already exists", Entry, ref Action);
				switch (Action)
				{
					case 4098:
						throw new EElTarOperationCancelledError("File already exists");

					case 4100:
						Result = null;
						FSkipCurrentEntry = true;
						return Result;

					case 4097:
						break;

					default:
						throw new EElTarFatalError("Invalid action requested");
				}
			}

			Result = null;
			Aborted = false;
			do
			{
				try
				{
					Res = FSAdapter.GetFileStream(Path, 4u, TSBFileShareMode.fsmNone, ref Result);
					if (Res != 0)
						SBCustomFSAdapter.__Global.RaiseVFSAdapterError(Res, Path);
				}
				catch (Exception E)
				{
					if (SBUtils.__Global.DefaultExceptionHandler(E))
						throw;

					DoUserActionNeeded(4099, "Cannot create file", Entry, ref Action);
					switch (Action)
					{
						case 4098:
							Aborted = true;
							break;

						case 4097:
						case 4100:
							Result = null;
							FSkipCurrentEntry = true;
							return Result;

						case 4099:
							break;

						default:
							throw new EElTarFatalError("Invalid action requested");
					}
				}
			} while ((Result == null) && (!Aborted));

			if (Result == null)
				throw new EElTarFatalError("Cannot create file");

			return Result;
		}
			
		/// <summary>
		/// Builds a single processing unit writing to FExtractionStream. The null is added first so
		/// that index 0 exists before the unit is stored there.
		/// </summary>
		protected internal virtual void CreateExtractionProcessingUnits(TElTarArchiveDirectoryEntry Entry)
		{
			ClearProcessingUnits();
			FProcessingUnits.Add(null);
			FProcessingUnits[0] = new TElTarProcessingUnit();
			(FProcessingUnits[0] as TElTarProcessingUnit).OutputStream = FExtractionStream;
			(FProcessingUnits[0] as TElTarProcessingUnit).ProcessingEntry = Entry;
			foreach (TElTarProcessingUnit unit in FProcessingUnits) {
				unit.InitializeProcessing();
			} // foreach
		}
		
		/// <summary>
		/// In discard mode no output stream is requested and the unit's output is set to null, so
		/// data is still read and processed but not written. A skip chosen during stream creation
		/// returns before any seek.
		/// </summary>
		protected internal void InternalBeginExtraction(TElTarArchiveDirectoryEntry Entry, bool Discard)
		{
			if (!Discard)
			{
				DoExtractionStreamNeeded(Entry, ref FExtractionStream);
				if (FSkipCurrentEntry)
					return;

				if (FExtractionStream == null)
					throw new EElTarError("No output stream");
			}

			SeekToEntryData(Entry);
			CreateExtractionProcessingUnits(Entry);
			if (Discard)
				(FProcessingUnits[FProcessingUnits.Count - 1] as TElTarProcessingUnit).OutputStream = null;

			FProcessed = 0;
			SBUtils.__Global.SetLength(ref FBuffer, 10240);
		}
			
		/// <summary>
		/// Reads at most 10240 bytes, capped by what remains of the entry. For a 25000-byte file
		/// the calls read 10240, 10240 and 4520. ProcessBlock may change ToProcess by ref, and the
		/// value it leaves is what counts as processed. A read returning 0 leaves FProcessed
		/// unchanged, which InternalExtract treats as truncated data. Progress cancellation raises
		/// EElTarOperationCancelledError.
		/// </summary>
		protected internal void InternalUpdateExtraction(TElTarArchiveDirectoryEntry Entry)
		{
			int ToProcess = 0;
			bool Cancel = false;
			ToProcess = 10240;
			if ((ulong) ToProcess > Entry.FileSize - FProcessed)
				ToProcess = (int) (Entry.FileSize - FProcessed);

			if (Entry.FAlreadyCompressed)
			{
				ToProcess = (int) FWorkStream.Read(FBuffer, 0, ToProcess);
			}
			else
			{
				ToProcess = (int) Entry.FInputStream.Read(FBuffer, 0, ToProcess);
			}

			try
			{
				(FProcessingUnits[0] as TElTarProcessingUnit).ProcessBlock(FBuffer, 0, ref ToProcess);
			}
			catch (Exception)
			{
				throw;
			}

			FProcessed += (ulong) ToProcess;
			DoProgress(FProcessed, Entry.FileSize, ref Cancel);
			if (Cancel)
			{
				throw new EElTarOperationCancelledError("Synchronous operation has been cancelled");
			}
		}
		
		protected internal virtual void InternalFinishExtraction(TElTarArchiveDirectoryEntry Entry)
		{
			foreach (TElTarProcessingUnit unit in FProcessingUnits) {
				unit.FinalizeProcessing();
			} // foreach
		}
		
		/// <summary>
		/// Walks the entry tree recursively. The root has an empty name and gets no events of its
		/// own; only its children are visited. A named directory raises the start event and is
		/// created if there are no masks, if it matches the directory mask, or if anything beneath
		/// it matches; otherwise it returns without visiting its children. Files follow begin,
		/// update loop and finish. Declined or skipped entries have their size subtracted from
		/// FOverallTotal so overall progress can still reach the total.
		/// </summary>
		protected internal virtual void InternalExtract(TElTarArchiveDirectoryEntry Entry)
		{
			int Action = 0;
			bool ReTry = false;
			FSkipCurrentEntry = false;
			if ((FCheckingArchive && FArchiveCheckFailed))
				return;

			if (Entry.IsDirectory)
			{
				if (((Entry.FileName != null) ? Entry.FileName.Length : 0) > 0)
				{
					do
					{
						try
						{
							DoExtractionStart(Entry, ref ReTry);
							if (!ReTry)
							{
								// A declined directory removes its whole subtree's size from the
								// overall total and skips all of its children.
								FOverallTotal -= CalculateTotalExtractionSize(Entry);
								return;
							}

							if ((((FDirectoryMask != null ) ? FDirectoryMask.Length : 0) == 0) && (((FFileMask != null ) ? FFileMask.Length : 0) == 0) ||
								(((FDirectoryMask != null ) ? FDirectoryMask.Length : 0) > 0) && SBStrUtils.__Global.PathMatchesMask(Entry.Path, FDirectoryMask, FCaseSensitiveFilenames) ||
								SubentriesMatchingExtractionMask(Entry))
							{
								DoExtractionMakeDirectory(Entry);
								DoExtractionFinished(Entry);
								ReTry = false;
							}
							else
							{
								return;
							}
						}
						catch (EElTarOperationCancelledError)
						{
							throw;
						}
						catch (Exception E)
						{
							if (SBUtils.__Global.DefaultExceptionHandler(E))
								throw;

							// Directory errors ask with event 4097: 4099 retries, 4097 moves on to
							// the children, and 4100 skips the subtree. Any other action,
							// including the default 4098, rethrows.
							DoUserActionNeeded(4097, E.Message, Entry, ref Action);
							switch (Action)
							{
								case 4099:
									ReTry = true;
									break;

								case 4097:
									ReTry = false;
									break;

								case 4100:
									FOverallTotal -= CalculateTotalExtractionSize(Entry);
									return;

								default:
									throw;
							}
						}
					} while (ReTry);
				}

				// When extracting to a path, each child's ExtractionPath is derived from its
				// parent's, so paths build up level by level. Subdirectories are always visited,
				// while files are visited only if there is no file mask or their path matches the
				// directory mask joined with the file mask.
				for (int i1 = 0, stop = Entry.EntriesCount - 1; i1 <= stop; i1++)
				{
					if (FExtractingToPath)
						Entry[i1].ExtractionPath = SBStrUtils.__Global.PathConcatenate(Entry.ExtractionPath, Entry[i1].FileName);

					if ((Entry[i1].IsDirectory || ((FFileMask ?? "").Length == 0)) || ((FFileMask ?? "").Length > 0) && SBStrUtils.__Global.PathMatchesMask(Entry[i1].Path, SBStrUtils.__Global.PathConcatenate(FDirectoryMask, FFileMask), FCaseSensitiveFilenames))
						InternalExtract(Entry[i1]);
				} //for
			}
			else
			{
				do
				{
					try
					{
						DoExtractionStart(Entry, ref ReTry);
						if (!ReTry)
						{
							FOverallTotal -= Entry.FileSize;
							break;
						}

						try
						{
							InternalBeginExtraction(Entry, FDiscardOutput);
							if (FSkipCurrentEntry)
							{
								FOverallTotal -= Entry.FileSize;
								break;
							}

							// The guard stops the loop when an update makes no progress, instead
							// of spinning on a short stream.
							while (FProcessed < Entry.FileSize)
							{
								ulong ProcessedBefore = FProcessed;
								InternalUpdateExtraction(Entry);
								if (FProcessed == ProcessedBefore)
									throw new EElTarFatalError("Unexpected end of entry data");
							}

							InternalFinishExtraction(Entry);
						}
						finally
						{
							// Runs even on failure, so the unit list is emptied and an owned
							// output file is closed before any retry or rethrow.
							ClearProcessingUnits();
							if ((FOwnExtractionStream && (FExtractionStream != null)))
							{
								FExtractionStream.Close();
								FreeAndNilObject(ref FExtractionStream);
							}
						}

						ReTry = false;
						DoExtractionFinished(Entry);
						// Added only after the file completes, so DoProgress reports overall
						// progress as finished files plus the current file's FProcessed.
						FOverallProcessed += Entry.FileSize;
					}
					catch (EElTarOperationCancelledError)
					{
						throw;
					}
					catch (EElTarFatalError )
					{
						throw;
					}
					catch (Exception E)
					{
						if (SBUtils.__Global.DefaultExceptionHandler(E))
							throw;

						// File errors ask with event 4097: 4099 retries the whole entry, 4097
						// skips it and removes its size from the total, and anything else,
						// including the default 4098, rethrows.
						DoUserActionNeeded(4097, E.Message, Entry, ref Action);
						switch (Action)
						{
							case 4099:
								ReTry = true;
								break;

							case 4097:
								FOverallTotal -= Entry.FileSize;
								ReTry = false;
								break;

							default:
								throw;
						}
					}
				} while (ReTry);
			}
		}
			
		/// <summary>
		/// Sums file sizes under the entry using the same filter as extraction. With no masks, a
		/// directory holding files of 100 and 200 bytes yields 300. With any mask set, a file
		/// counts only if its path matches the directory mask joined with the file mask.
		/// </summary>
		protected internal ulong CalculateTotalExtractionSize(TElTarArchiveDirectoryEntry Entry)
		{
			ulong Result = 0;
			if (Entry.IsDirectory)
			{
				Result = 0;
				for (int i1 = 0, stop = Entry.EntriesCount - 1; i1 <= stop; i1++)
				{
					Result += CalculateTotalExtractionSize(Entry[i1]);
				}
			}
			else if ((((FFileMask != null ) ? FFileMask.Length : 0) > 0) || (((FDirectoryMask != null ) ? FDirectoryMask.Length : 0) > 0))
			{
				if (SBStrUtils.__Global.PathMatchesMask(Entry.Path, SBStrUtils.__Global.PathConcatenate(FDirectoryMask, FFileMask), FCaseSensitiveFilenames))
					Result = Entry.FileSize;
				else
					Result = 0;
			}
			else
			{
				Result = Entry.FileSize;
			}

			return Result;
		}
			
		/// <summary>
		/// Counts entries whose Process flag is set. Each named directory and each file counts 1,
		/// the unnamed root counts 0, and an unflagged entry excludes its whole subtree.
		/// </summary>
		protected internal ulong CalculateEntries(TElTarArchiveDirectoryEntry Entry)
		{
			ulong Result = 0;
			if (!Entry.Process)
			{
				Result = 0;
				return Result;
			}

			if (Entry.IsDirectory)
			{
				if (((Entry.FileName != null) ? Entry.FileName.Length : 0) > 0)
				{
					Result = 1;
				}
				else
				{
					Result = 0;
				}

				for (int i1 = 0, stop = Entry.EntriesCount - 1; i1 <= stop; i1++)
				{
					Result += CalculateEntries(Entry[i1]);
				}
			}
			else
			{
				Result = 1;
			}

			return Result;
		}
		
		/// <summary>
		/// Joins the extraction root with the entry's path inside the archive.
		/// </summary>
		protected internal string GetExtractionPathForEntry(TElTarArchiveDirectoryEntry Entry)
		{
			string Result = null;
			Result = SBStrUtils.__Global.PathConcatenate(FExtractionPath, Entry.Path);
			return Result;
		}
		
		/// <summary>
		/// Depth-first search that returns true at the first match. Subdirectories are tested
		/// against the directory mask and searched only when they do not match themselves. Files
		/// are tested against the joined mask. A non-directory returns false.
		/// </summary>
		protected internal bool SubentriesMatchingExtractionMask(TElTarArchiveDirectoryEntry Parent)
		{
			bool Result = false;
			if (Parent.IsDirectory)
			{
				Result = false;
				for (int i1 = 0, stop = Parent.EntriesCount - 1; i1 <= stop; i1++)
				{
					if (Parent[i1].IsDirectory)
					{
						Result = Result || SBStrUtils.__Global.PathMatchesMask(Parent[i1].Path, FDirectoryMask, FCaseSensitiveFilenames);
						if (!Result)
							Result = Result || SubentriesMatchingExtractionMask(Parent[i1]);
					}
					else
					{
						Result = Result || SBStrUtils.__Global.PathMatchesMask(Parent[i1].Path, SBStrUtils.__Global.PathConcatenate(FDirectoryMask, FFileMask), FCaseSensitiveFilenames);
					}

					if (Result)
						return Result;
				}
			}
			else
			{
				Result = false;
			}

			return Result;
		}
		
		/// <summary>
		/// Output is chosen in this priority order: the entry's own ExtractionStream (not owned),
		/// the entry's ExtractionPath, a path built from the extraction root, and then the
		/// OnExtractionStreamNeeded handler, whose result is stored on the entry. The two file
		/// cases are owned and are checked to lie inside the extraction root when extracting to a
		/// path. The only caller passes FExtractionStream by ref, so assigning FExtractionStream
		/// here is the same as assigning Stream.
		/// </summary>
		protected internal void DoExtractionStreamNeeded(TElTarArchiveDirectoryEntry Entry, ref Stream Stream)
		{
			Stream = null;
			if (FDiscardOutput)
				return;

			if (Entry.ExtractionStream != null)
			{
				FOwnExtractionStream = false;
				Stream = Entry.ExtractionStream;
			}
			else if (((Entry.ExtractionPath != null ) ? Entry.ExtractionPath.Length : 0) > 0)
			{
				if (FExtractingToPath && !IsWithinExtractionPath(Entry.ExtractionPath))
					throw new EElTarError("Invalid file path");

				FExtractionStream = CreateExtractionFile(Entry, Entry.ExtractionPath);
				if (FSkipCurrentEntry)
					return;

				FOwnExtractionStream = true;
			}
			else if (FExtractingToPath)
			{
				string EntryPath = GetExtractionPathForEntry(Entry);
				if (!IsWithinExtractionPath(EntryPath))
					throw new EElTarError("Invalid file path");

				FExtractionStream = CreateExtractionFile(Entry, EntryPath);
				if (FSkipCurrentEntry)
					return;

				FOwnExtractionStream = true;
			}
			else if (FOnExtractionStreamNeeded != null)
			{
				FOwnExtractionStream = false;
                if (FOnExtractionStreamNeeded != null)
                    FOnExtractionStreamNeeded(this, Entry, ref Stream);
                Entry.ExtractionStream = Stream;
			}
		}
		
		/// <summary>
		/// With a target directory, creates the folder through the file system adapter after the
		/// containment check. A folder that already exists raises a plain Exception, which
		/// InternalExtract routes to the user-action prompt. Without a target directory, creation
		/// is left to OnExtractionMakeDirectory.
		/// </summary>
		protected internal void DoExtractionMakeDirectory(TElTarArchiveDirectoryEntry Entry)
		{
			if (FDiscardOutput)
				return;

			if (FExtractingToPath)
			{
				string Path = Entry.ExtractionPath;
				if (!IsWithinExtractionPath(Path))
					throw new EElTarError("Invalid file path");
				if (CurrentFSAdapter().DirectoryExists(Path))
					throw new Exception("Directory already exists");
				CurrentFSAdapter().DirectoryMake(Path);
			}
			else if (FOnExtractionMakeDirectory != null)
			{
                if (FOnExtractionMakeDirectory != null)
                    FOnExtractionMakeDirectory(this, Entry);
            }
		}
		
		/// <summary>
		/// Resolves both paths to full form. A target equal to the base, ignoring trailing
		/// separators, is accepted. Otherwise the target must start with the base plus a separator,
		/// so base "out" accepts "out/a" but not "outside/a". Comparison is ordinal and
		/// case-insensitive.
		/// </summary>
		private bool IsWithinExtractionPath(string Target)
		{
			string Base = System.IO.Path.GetFullPath(FExtractionPath);
			string Full = System.IO.Path.GetFullPath(Target);
			char Sep = System.IO.Path.DirectorySeparatorChar;
			if (string.Equals(Full.TrimEnd(Sep), Base.TrimEnd(Sep), StringComparison.OrdinalIgnoreCase))
				return true;
			if (!Base.EndsWith(Sep.ToString()))
				Base += Sep;
			return Full.StartsWith(Base, StringComparison.OrdinalIgnoreCase);
		}
		
		/// <summary>
		/// Overall progress is FOverallProcessed + Processed against FOverallTotal; Cancel starts
		/// false so a handler must opt in.
		/// </summary>
		protected internal void DoProgress(ulong Processed, ulong Total, ref bool Cancel)
		{
			Cancel = false;
			if (FOnProgress != null)
                FOnProgress(this, Processed, Total, FOverallProcessed + Processed, FOverallTotal, ref Cancel);
		}
		
		protected internal void DoExtractionStart(TElTarArchiveDirectoryEntry Entry, ref bool DoExtract)
		{
			DoExtract = true;
			if (FOnExtractionStart != null)
                FOnExtractionStart(this,  Entry, ref DoExtract);
		}
		
		protected internal void DoExtractionFinished(TElTarArchiveDirectoryEntry Entry)
		{
			if (FOnExtractionFinished != null)
                FOnExtractionFinished(this, Entry);
		}
		
		/// <summary>
		/// The action defaults to 4098, so without a handler every prompt resolves to 4098, which
		/// callers treat as cancel, abort or rethrow.
		/// </summary>
		protected internal void DoUserActionNeeded(int ForEvent, string Description, object Param, ref int UserAction)
		{
			UserAction = 4098;
			if (FOnUserActionNeeded != null)
                FOnUserActionNeeded(this, ForEvent, Description, Param, ref UserAction);
		}
		
		/// <summary>
		/// Returns the assigned adapter if there is one, otherwise the disk adapter created by the
		/// constructor.
		/// </summary>
		protected internal TElCustomFileSystemAdapter CurrentFSAdapter()
		{
			TElCustomFileSystemAdapter Result = default(TElCustomFileSystemAdapter);
			if (FFileSystemAdapter == null)
				Result = FDefaultFSAdapter;
			else
				Result = FFileSystemAdapter;
			return Result;
		}
		
		protected internal void SetFileSystemAdapter(TElCustomFileSystemAdapter Value)
		{
			FFileSystemAdapter = Value;
		}
		
		protected internal TElTarArchiveDirectoryEntry GetDirectory()
		{
			return FDirectory as TElTarArchiveDirectoryEntry;
		}
		
		/// <summary>
		/// The root entry has an empty name and is a directory, which InternalExtract and
		/// CalculateEntries use to recognise it. The charset is set through the property so both
		/// converters get configured.
		/// </summary>
		public TElTarReader(TSBComponentBase AOwner) : base(AOwner)
		{
			FFileSystemAdapter = null;
			FInputStream = null;
			FWorkStream = null;
			FOwnStream = false;
			FOpened = false;
			FIsReadOnly = false;
			FOnProgress = null;
			FProcessingUnits = new TSBDisposableObjectList();
			FDefaultFSAdapter = new TElDiskFileSystemAdapter();
			FDirectory = new TElTarArchiveDirectoryEntry(this);
			FDirectory.FileName = "";
			FDirectory.IsDirectory = true;
			FIgnoreArchiveErrors = true;
			FFileMask = "";
			FDirectoryMask = "";
			FExtractionPath = "";
			FExtractingToPath = false;
			FExtractionStream = null;
			FOnExtractionStreamNeeded = null;
			FOnExtractionStart = null;
			FOnExtractionFinished = null;
			FOnUserActionNeeded = null;
			FCaseSensitiveFilenames = false;
			FDiscardOutput = false;
			FCheckingArchive = false;
			FArchiveCheckFailed = false;
			FArchiveEntries = new ArrayList();
			FFilenameToArchiveConverter = new TPlConverter();
			FFilenameFromArchiveConverter = new TPlConverter();
			FilenamesCharset = "Windows-1251";
            FCompressionMethod = TSBTarCompressMethod.cmNone;
		}
		
		public TElTarReader() : this(null)
		{
		}
		
		/// <summary>
		/// Closes first if open, then frees the objects this reader created. The assigned
		/// FileSystemAdapter and the extraction stream are only detached, not freed.
		/// </summary>
		public override void Destroy()
		{
			if (Opened)
				Close();

			FreeAndNilObject(ref FProcessingUnits);
			FreeAndNilObject(ref FDefaultFSAdapter);
			FreeAndNilObject(ref FFilenameToArchiveConverter);
			FreeAndNilObject(ref FFilenameFromArchiveConverter);
			FreeAndNilObject(ref FDirectory);
			FreeAndNilObject(ref FArchiveEntries);
			SBUtils.__Global.ReleaseString(ref FFileMask);
			SBUtils.__Global.ReleaseArray(ref FBuffer);
			SBUtils.__Global.ReleaseString(ref FDirectoryMask);
			SBUtils.__Global.ReleaseString(ref FExtractionPath);
			SBUtils.__Global.ReleaseString(ref FExtractionMask);
			SBUtils.__Global.ReleaseString(ref FFilenamesCharset);
			FFileSystemAdapter = null;
			FExtractionStream = null;
			base.Destroy();
		}
			
		/// <summary>
		/// Opens the file through the current adapter: read-only uses mode 1u with read sharing,
		/// otherwise mode 3u with no sharing. A non-zero result is raised as an adapter error. The
		/// stream is owned, so it is closed here if InternalOpen fails and later by Close.
		/// </summary>
		public override void Open(string FileName, bool ReadOnly)
		{
			SBUtils.__Global.CheckLicenseKey(11);
			if (!SBUtils.__Global.SwSPackageIncluded(6))
				throw new EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");

			if (1u - SBUtils.__Global.GetTimeLen() != 0u)
				SBArcBase.__Global.TickCounter();

			var FSAdapter = CurrentFSAdapter();
			if (ReadOnly)
			{
				int Res = FSAdapter.GetFileStream(FileName, 1u, TSBFileShareMode.fsmRead, ref FInputStream);
                if (Res != 0)
                {
                    SBCustomFSAdapter.__Global.RaiseVFSAdapterError(Res, FileName);
                }
			}
			else
			{
				int Res = FSAdapter.GetFileStream(FileName, 3u, TSBFileShareMode.fsmNone, ref FInputStream);
                if (Res != 0)
                {
                    SBCustomFSAdapter.__Global.RaiseVFSAdapterError(Res, FileName);
                }
            }

			FIsReadOnly = ReadOnly;
			FOwnStream = true;
			try
			{
				InternalOpen();
			}
			catch (Exception)
			{
				FInputStream.Close();
				FreeAndNilObject(ref FInputStream);
				throw;
			}
		}
		
		/// <summary>
		/// The caller's stream is not owned: Close leaves it open, and a failing InternalOpen does
		/// not close it.
		/// </summary>
		public override void Open(Stream Stream)
		{
			SBUtils.__Global.CheckLicenseKey(11);
			if (!SBUtils.__Global.SwSPackageIncluded(6))
				throw new EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");

			if (1u - SBUtils.__Global.GetTimeLen() != 0u)
				SBArcBase.__Global.TickCounter();

			FInputStream = Stream;
			FIsReadOnly = false;
			FOwnStream = false;
			InternalOpen();
		}

        /// <summary>
        /// Does nothing unless open. FWorkStream is closed only with compression, since otherwise
        /// it is the input stream itself. Clears the directory and asks the adapter to close all
        /// files it opened.
        /// </summary>
        public override void Close()
		{
			if (!FOpened)
				return;

			FreeAndNilObject(ref FTarProcessor);
			if (FOwnStream)
			{
				FInputStream.Close();
				FInputStream = null;
				FOwnStream = false;
			}

			if (FCompressionMethod != TSBTarCompressMethod.cmNone)
			{
				FWorkStream.Close();
				FWorkStream = null;
			}

			FOpened = false;
			Directory.Clear();
			FArchiveEntries.Clear();
			CurrentFSAdapter().CloseAllFiles();
		}
		
		/// <summary>
		/// With an output path, the entry's ExtractionPath becomes the path joined with the entry's
		/// own file name (not its full archive path), and descendants extend it inside
		/// InternalExtract. Without one, FExtractingToPath is false and output comes from streams
		/// or events.
		/// </summary>
		public void Extract(TElTarArchiveDirectoryEntry Entry, string OutputPath = "")
		{
			SBUtils.__Global.CheckLicenseKey(11);
			if (!SBUtils.__Global.SwSPackageIncluded(6))
				throw new EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");

			if (((OutputPath != null) ? OutputPath.Length : 0) > 0)
			{
				FExtractingToPath = true;
				FExtractionPath = OutputPath;
				Entry.ExtractionPath = SBStrUtils.__Global.PathConcatenate(FExtractionPath, Entry.FileName);
			}
			else
			{
				FExtractingToPath = false;
			}

			FOverallProcessed = 0;
			FOverallTotal = CalculateTotalExtractionSize(Entry);
			InternalExtract(Entry);
		}
			
		/// <summary>
		/// Totals for every listed entry are summed before any extraction, so overall progress
		/// spans the whole list.
		/// </summary>
		public void Extract(ArrayList Entries, string OutputPath = "")
		{
			SBUtils.__Global.CheckLicenseKey(11);
			if (!SBUtils.__Global.SwSPackageIncluded(6))
				throw new EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");

			if (((OutputPath != null) ? OutputPath.Length : 0) > 0)
			{
				FExtractingToPath = true;
				FExtractionPath = OutputPath;
			}
			else
			{
				FExtractingToPath = false;
			}

			FOverallProcessed = 0;
			FOverallTotal = 0;
			for (int i1 = 0, stop = Entries.Count - 1; i1 <= stop; i1++)
			{
				FOverallTotal += CalculateTotalExtractionSize(Entries[i1] as TElTarArchiveDirectoryEntry);
			}

			for (int i1 = 0, stop = Entries.Count - 1; i1 <= stop; i1++)
			{
				if (FExtractingToPath)
					(Entries[i1] as TElTarArchiveDirectoryEntry).ExtractionPath = SBStrUtils.__Global.PathConcatenate(FExtractionPath, (Entries[i1] as TElTarArchiveDirectoryEntry).FileName);

				InternalExtract(Entries[i1] as TElTarArchiveDirectoryEntry);
			}
		}
		
		/// <summary>
		/// Splits the mask into file-name and path parts and extracts from the root, filtering by
		/// both. The masks are reset in the finally block so later Extract calls run unfiltered.
		/// </summary>
		public void Extract(string Mask, string OutputPath = "")
		{
			SBUtils.__Global.CheckLicenseKey(11);
			if (!SBUtils.__Global.SwSPackageIncluded(6))
				throw new EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");

			if (((OutputPath != null) ? OutputPath.Length : 0) > 0)
			{
				FExtractingToPath = true;
				FExtractionPath = OutputPath;
				Directory.ExtractionPath = FExtractionPath;
			}
			else
			{
				FExtractingToPath = false;
			}

			FFileMask = SBStrUtils.__Global.SBExtractFileName(Mask);
			FDirectoryMask = SBStrUtils.__Global.SBExtractFilePath(Mask);
			FOverallProcessed = 0;
			FOverallTotal = CalculateTotalExtractionSize(Directory);
			try
			{
				InternalExtract(Directory);
			}
			finally
			{
				FFileMask = "";
				FDirectoryMask = "";
			}
		}
			
		/// <summary>
		/// Directories are rejected. The memory stream is placed on the entry so
		/// DoExtractionStreamNeeded picks it first and treats it as not owned, and its contents are
		/// then copied into the result. If the start handler declines, nothing is written and the
		/// array gets the stream's zero length.
		/// </summary>
		public byte[] ExtractContents(TElTarArchiveDirectoryEntry Entry)
		{
			byte[] Result = null;
			SBUtils.__Global.CheckLicenseKey(11);
			if (!SBUtils.__Global.SwSPackageIncluded(6))
				throw new EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");

			if (Entry.IsDirectory)
				throw new EElTarError("Invalid parameter");

			FExtractingToPath = false;
			FOverallProcessed = 0;
			FOverallTotal = CalculateTotalExtractionSize(Entry);
			MemoryStream MemoryStream = new MemoryStream();
			// The entry's previous ExtractionStream is restored before the memory stream is
			// freed.
			Stream PreviousStream = Entry.ExtractionStream;
			Entry.ExtractionStream = MemoryStream;
			try
			{
				InternalExtract(Entry);
				MemoryStream.Position = 0;
				SBUtils.__Global.SetLength(ref Result, (int) MemoryStream.Length);
				MemoryStream.Read(Result, 0, 0 + ((Result != null) ? Result.Length : 0));
			}
			finally
			{
				Entry.ExtractionStream = PreviousStream;
				FreeAndNilObject(ref MemoryStream);
			}
			return Result;
		}
		
		/// <summary>
		/// Root of the entry tree built by InternalOpen; its children mirror the archive's paths.
		/// </summary>
		public TElTarArchiveDirectoryEntry Directory
		{
			get
			{
				return GetDirectory();
			}
		}
		
		public bool IgnoreArchiveErrors
		{
			get
			{
				return FIgnoreArchiveErrors;
			}
			set
			{
				FIgnoreArchiveErrors = value;
			}
		}
		
		public bool CaseSensitiveFilenames
		{
			get
			{
				return FCaseSensitiveFilenames;
			}
			set
			{
				FCaseSensitiveFilenames = value;
			}
		}
		
		/// <summary>
		/// Setting null or empty leaves the current charset unchanged.
		/// </summary>
		public string FilenamesCharset
		{
			get
			{
				return FFilenamesCharset;
			}
			set
			{
				SetFilenamesCharset(value);
			}
		}
		
		/// <summary>
		/// Returns only an explicitly assigned adapter; it reads null while the built-in disk
		/// adapter is in use.
		/// </summary>
		public TElCustomFileSystemAdapter FileSystemAdapter
		{
			get
			{
				return FFileSystemAdapter;
			}
			set
			{
			    SetFileSystemAdapter(value);
			}
		}
		

		/// <summary>
		/// Must be set before Open. Changing it while open also changes whether Close treats
		/// FWorkStream as a separate stream.
		/// </summary>
		public TSBTarCompressMethod CompressionMethod
		{
			get
			{
				return FCompressionMethod;
			}
			set
			{
				FCompressionMethod = value;
			}
		}
		
        #region Events
        /// <summary>
        /// Every event accessor combines handlers with Delegate.Combine, so several handlers can be
        /// attached. For ref parameters, each later handler sees the value left by the earlier
        /// ones, and the last value wins.
        /// </summary>
        public event TSBTarExtractionStreamNeededEvent OnExtractionStreamNeeded
		{
			add
			{
				FOnExtractionStreamNeeded = (TSBTarExtractionStreamNeededEvent) Delegate.Combine(FOnExtractionStreamNeeded, value);
			}
			remove
			{
				FOnExtractionStreamNeeded = (TSBTarExtractionStreamNeededEvent) Delegate.Remove(FOnExtractionStreamNeeded, value);
			}
		}
        

		public event TSBTarExtractionMakeDirectoryEvent OnExtractionMakeDirectory
		{
			add
			{
				FOnExtractionMakeDirectory = (TSBTarExtractionMakeDirectoryEvent) Delegate.Combine(FOnExtractionMakeDirectory, value);
			}
			remove
			{
				FOnExtractionMakeDirectory = (TSBTarExtractionMakeDirectoryEvent) Delegate.Remove(FOnExtractionMakeDirectory, value);
			}
		}
        

        public event TSBTarProgressEvent OnProgress
		{
			add
			{
				FOnProgress = (TSBTarProgressEvent ) Delegate.Combine(FOnProgress, value);
			}
			remove
			{
				FOnProgress = (TSBTarProgressEvent ) Delegate.Remove(FOnProgress, value);
			}
		}
        

		public event TSBTarExtractionStartEvent OnExtractionStart
		{
			add
			{
				FOnExtractionStart = (TSBTarExtractionStartEvent ) Delegate.Combine(FOnExtractionStart, value);
			}
			remove
			{
				FOnExtractionStart = (TSBTarExtractionStartEvent ) Delegate.Remove(FOnExtractionStart, value);
			}
		}
        

		public event TSBTarExtractionFinishedEvent OnExtractionFinished
		{
			add
			{
				FOnExtractionFinished = (TSBTarExtractionFinishedEvent ) Delegate.Combine(FOnExtractionFinished, value);
			}
			remove
			{
				FOnExtractionFinished = (TSBTarExtractionFinishedEvent ) Delegate.Remove(FOnExtractionFinished, value);
			}
		}
        

		public event TSBTarUserActionNeededEvent OnUserActionNeeded
		{
			add
			{
				FOnUserActionNeeded = (TSBTarUserActionNeededEvent ) Delegate.Combine(FOnUserActionNeeded, value);
			}
			remove
			{
				FOnUserActionNeeded = (TSBTarUserActionNeededEvent ) Delegate.Remove(FOnUserActionNeeded, value);
			}
		}
        

        public event TSBTarArchiveErrorEvent OnArchiveError
        {
            add
            {
                FOnArchiveError = (TSBTarArchiveErrorEvent)Delegate.Combine(FOnArchiveError, value);
            }
            remove
            {
                FOnArchiveError = (TSBTarArchiveErrorEvent)Delegate.Remove(FOnArchiveError, value);
            }
        }

		public event TSBTarUnCompressionTarFromGZipStartEvent OnUnCompressionTarFromGZipStart
		{
			add
			{
				FOnUnCompressionTarFromGZipStart = (TSBTarUnCompressionTarFromGZipStartEvent ) Delegate.Combine(FOnUnCompressionTarFromGZipStart, value);
			}
			remove
			{
				FOnUnCompressionTarFromGZipStart = (TSBTarUnCompressionTarFromGZipStartEvent ) Delegate.Remove(FOnUnCompressionTarFromGZipStart, value);
			}
		}
        

		public event TSBTarUnCompressionTarFromGZipFinishedEvent OnUnCompressionTarFromGZipFinished
		{
			add
			{
				FOnUnCompressionTarFromGZipFinished = (TSBTarUnCompressionTarFromGZipFinishedEvent ) Delegate.Combine(FOnUnCompressionTarFromGZipFinished, value);
			}
			remove
			{
				FOnUnCompressionTarFromGZipFinished = (TSBTarUnCompressionTarFromGZipFinishedEvent ) Delegate.Remove(FOnUnCompressionTarFromGZipFinished, value);
			}
		}
        

		public event TSBTarUnCompressionTarFromBZip2StartEvent OnUnCompressionTarFromBZip2Start
		{
			add
			{
				FOnUnCompressionTarFromBZip2Start = (TSBTarUnCompressionTarFromBZip2StartEvent ) Delegate.Combine(FOnUnCompressionTarFromBZip2Start, value);
			}
			remove
			{
				FOnUnCompressionTarFromBZip2Start = (TSBTarUnCompressionTarFromBZip2StartEvent ) Delegate.Remove(FOnUnCompressionTarFromBZip2Start, value);
			}
		}
        

		public event TSBTarUnCompressionTarFromBZip2FinishedEvent OnUnCompressionTarFromBZip2Finished
		{
			add
			{
				FOnUnCompressionTarFromBZip2Finished = (TSBTarUnCompressionTarFromBZip2FinishedEvent ) Delegate.Combine(FOnUnCompressionTarFromBZip2Finished, value);
			}
			remove
			{
				FOnUnCompressionTarFromBZip2Finished = (TSBTarUnCompressionTarFromBZip2FinishedEvent ) Delegate.Remove(FOnUnCompressionTarFromBZip2Finished, value);
			}
		}
	#endregion
	
		
		#region TElTarReaderMetaClass
		
		/// <summary>
		/// Factory for TElTarReader instances, exposed through the single shared fInstance.
		/// </summary>
		public class MetaClass : TElBaseArchive.MetaClass
		{
			public MetaClass()
			{
			}
			internal static readonly TElTarReader.MetaClass fInstance = new TElTarReader.MetaClass();
			
			public static TElTarReader.MetaClass Instance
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
					return typeof( TElTarReader );
				}
			}
			
			public override object @new( TSBComponentBase AOwner )
			{
				return new TElTarReader( AOwner );
			}
			
			public new object @new()
			{
				return new TElTarReader();
			}
		}
		
		
		#endregion

		/// <summary>
		/// Returns the shared factory instance, not a new one.
		/// </summary>
		public override TElBaseArchive.MetaClass GetMetaClass()
		{
		    return MetaClass.fInstance;
		}
	}
}
