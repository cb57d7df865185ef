/*
 * Reads a single-member gzip archive (RFC 1952). Open or Open(Stream) parses the header and the
 * 8-byte trailer into an attributes object, and records where the compressed body starts and how
 * long it is. Extract or CheckArchive then decompresses that body in blocks of up to 64 KiB
 * through one decompressing unit and compares the unit's CRC32 with the CRC32 from the trailer.
 * Output goes to a caller stream, to a file created through the file system adapter, or to a
 * stream supplied by the extraction-stream event; only a file created here is closed by the
 * reader. Errors, existing files and CRC mismatches go through the user-action event, whose
 * returned code chooses retry, skip or abort.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.IO;
using SBUtils;
using SBTypes;
using SBArcBase;

namespace SBArcGZip
{
	/// <summary>
	/// An object that allows reading the commonly used .gz (GZIP) archives (RFC 1952).
	/// </summary>
	/// <remarks>Use this class to work with GZip archives. GZip is an open format that compresses one file. The files are usually supplied with .gz extension.</remarks> 
	[ToolboxItem(true)]
	[PopulateAsyncMethods(true)] public class TElGZipReader : TElBaseArchive
	{
		/// <summary>
		/// When set, both Extract overloads throw before doing any work.
		/// </summary>
		protected internal Boolean FNewArchive;
		/// <summary>
		/// Stream offset of the first compressed byte, just past the last optional header field;
		/// each extraction attempt seeks here.
		/// </summary>
		protected internal Int64 FBodyPos;
		/// <summary>
		/// Body length computed in InternalOpen as the stream length minus the header end minus the
		/// 8 trailer bytes.
		/// </summary>
		protected internal Int64 FCompressedSize;
		protected internal TElGZipFileAttributes FAttributes;
		protected internal Byte[] FBuffer;
		/// <summary>
		/// Count of compressed bytes fed to the decompressor so far; the extraction loop stops once
		/// it reaches FCompressedSize.
		/// </summary>
		protected internal UInt64 FProcessed;
		protected internal TSBDisposableObjectList FProcessingUnits;
		protected internal Boolean FDiscardOutput;
		protected internal Boolean FIgnoreArchiveErrors;
		/// <summary>
		/// True only when CreateExtractionFile opened the output stream; the extraction cleanup
		/// closes and frees the stream only in that case.
		/// </summary>
		protected internal Boolean FOwnExtractionStream;
		protected internal string FExtractionPath;
		protected internal Stream FExtractionStream;
		protected internal UInt32 FExtractionCRC;
		/// <summary>
		/// Set when the user chose to skip a file that exists or cannot be created; InternalExtract
		/// then ends without decompressing.
		/// </summary>
		protected internal Boolean FEndExtract;
		protected internal Boolean FArchiveCheckFailed;
		/// <summary>
		/// Set by CheckArchive so that a CRC mismatch sets FArchiveCheckFailed instead of raising
		/// the user-action event.
		/// </summary>
		protected internal Boolean FCheckingArchive;
		protected internal string FFilenamesCharset;
		protected internal SBChSConv.TPlConverter FFilenameToArchiveConverter;
		protected internal SBChSConv.TPlConverter FFilenameFromArchiveConverter;
		protected internal SBCustomFSAdapter.TElCustomFileSystemAdapter FDefaultFSAdapter;
		protected internal SBCustomFSAdapter.TElCustomFileSystemAdapter FFileSystemAdapter;
		protected internal TSBGZipProgressEvent FOnProgress;
		protected internal TSBGZipExtractionStreamNeededEvent FOnExtractionStreamNeeded;
		protected internal TSBGZipUserActionNeededEvent FOnUserActionNeeded;
		protected internal TSBGZipArchiveErrorEvent FOnArchiveError;

		/// <summary>
		/// A null or empty value is ignored, so the previous charset and converter settings stay in
		/// place.
		/// </summary>
		protected internal void SetFilenamesCharset(string Value)
		{
			{
				if (((Value == null) ? 0 : Value.Length) > 0)
				{
					FFilenamesCharset = Value;
					// The two converters are kept as mirror images: one maps Unicode to the
					// archive charset for writing names, the other maps the archive charset back
					// to Unicode.
					FFilenameToArchiveConverter.SrcCharsetName = "unicode";
					FFilenameToArchiveConverter.DstCharsetName = Value;
					FFilenameFromArchiveConverter.SrcCharsetName = Value;
					FFilenameFromArchiveConverter.DstCharsetName = "unicode";
				}
			}
		}

		/// <summary>
		/// Encodes the name as UTF-16 and passes those bytes through the Unicode-to-archive-charset
		/// converter; null or empty input gives an empty array.
		/// </summary>
		protected internal Byte[] FilenameToBytes(string Filename)
		{
			Byte[] Result;
			Byte[] Work;
			Byte[] Work2 = null;

			if (((Filename == null) ? 0 : Filename.Length) == 0)
			{
				Result = SBUtils.__Global.EmptyArray();
				return Result;
			}
			Work = new System.Text.UnicodeEncoding().GetBytes(Filename);
			FFilenameToArchiveConverter.Convert(Work, ref Work2, 0);
			Result = SBUtils.__Global.BytesOfAnsiString(Work2);
			SBUtils.__Global.ReleaseString(ref Work2);
			SBUtils.__Global.ReleaseString(ref Work);
			return Result;
		}

		/// <summary>
		/// Runs the stored bytes through the archive-charset-to-Unicode converter and decodes the
		/// result as UTF-16; null or empty input gives "". InternalOpen also uses this for the
		/// header comment.
		/// </summary>
		protected internal string FilenameFromBytes(Byte[] Filename)
		{
			string Result;
			Byte[] Work = null;
			Byte[] UniBytes;
			Byte[] Work2 = null;
			string Temp;
			int Temp2;

			if (((Filename == null) ? 0 : Filename.Length) == 0)
			{
				Result = "";
				return Result;
			}
			FFilenameFromArchiveConverter.Convert(SBUtils.__Global.AnsiStringOfBytes(Filename), ref Work2, 0);
			UniBytes = SBUtils.__Global.BytesOfAnsiString(Work2);
			Temp2 = 0;
			int Length = ((Work2 == null) ? 0 : Work2.Length);
			if (Length > 0)
			{
				Temp = new System.Text.UnicodeEncoding().GetString(UniBytes, Temp2, Length);
			}
			else
			{
				Temp = "";
			}
			Result = Temp;
			SBUtils.__Global.ReleaseString(ref Work2);
			SBUtils.__Global.ReleaseString(ref Work);
			return Result;
		}

		/// <summary>
		/// If a handler is attached, it alone decides TryContinue; otherwise TryContinue becomes
		/// the IgnoreArchiveErrors setting, which the constructor sets to true.
		/// </summary>
		protected internal void GZipArchiveError(Object Sender, int ErrorCode, string ErrorMessage, ref Boolean TryContinue)
		{
			if (FOnArchiveError != null)
			{
				FOnArchiveError(Sender, ErrorCode, ErrorMessage, ref TryContinue);
			}
			else
			{
				TryContinue = FIgnoreArchiveErrors;
			}
		}

		protected internal void InternalOpen()
		{
			Byte[] Work = null;

			//Check signature
			FWorkStream.Position = 0;
			SBUtils.__Global.SetLength(ref Work, 4);

			FWorkStream.Read(Work, 0, 4);
			// The first two bytes must be the gzip magic values 31 and 139. Byte 2, the
			// compression method, is read but not checked, and byte 3 is the flag byte that drives
			// the optional fields below.
			if (Work[0] != 31 || Work[1] != 139)
			{
				throw new EElGZipFatalError("Invalid gzip header");
			}
			FAttributes = new TElGZipFileAttributes();
			FAttributes.Flag = Work[3];
			FWorkStream.Read(Work, 0, 4);
			// The 4 bytes after the flags are the modification time, read as Unix seconds.
			FAttributes.ModifyTime = SBUtils.__Global.UnixTimeToDateTime(__Global.BytesToDec(__Global.TruncArray(Work)));
			SBUtils.__Global.SetLength(ref Work, 2);

			FWorkStream.Read(Work, 0, 2);
			FAttributes.ExtraFlag = Work[0];
			FAttributes.FileSystemCode = Work[1];
			// The optional fields follow in the order RFC 1952 fixes: extra field, name, comment,
			// header CRC. Each is read only if its flag bit is set, so the stream position stays
			// aligned.
			if (FAttributes.HasExtra)
			{
				SBUtils.__Global.SetLength(ref Work, 2);

				FWorkStream.Read(Work, 0, 2);
				// The extra field starts with a 2-byte length, and exactly that many bytes follow.
				Int64 Temp = __Global.BytesToDec(__Global.TruncArray(Work));
				SBUtils.__Global.SetLength(ref Work, (int)(Temp));

				FWorkStream.Read(Work, 0, (int)(Temp));
				FAttributes.ExtraField = SBUtils.__Global.CloneArray(Work);
			}
			if (FAttributes.HasName)
			{
				SBUtils.__Global.SetLength(ref Work, 0);

				// The name is zero-terminated, so it is read one byte at a time, growing the array
				// until the byte just read is 0.
				do
				{
					SBUtils.__Global.SetLength(ref Work, (((Work == null) ? 0 : Work.Length) + 1));
					FWorkStream.Read(Work, (((Work == null) ? 0 : Work.Length) - 1), 1);
				}
				while ( !(Work[((Work == null) ? 0 : Work.Length) - 1] == 0) );
				// The name bytes are decoded with the configured filename charset, "Windows-1251"
				// by default.
				FAttributes.FileName = FilenameFromBytes(__Global.TruncArray(Work));
			}
			if (FAttributes.HasComment)
			{
				SBUtils.__Global.SetLength(ref Work, 0);

				do
				{
					SBUtils.__Global.SetLength(ref Work, (((Work == null) ? 0 : Work.Length) + 1));
					FWorkStream.Read(Work, (((Work == null) ? 0 : Work.Length) - 1), 1);
				}
				while ( !(Work[((Work == null) ? 0 : Work.Length) - 1] == 0) );
				// The comment is decoded with the same filename converter as the name.
				FAttributes.Comment = FilenameFromBytes(__Global.TruncArray(Work));
			}
			if (FAttributes.HasCRC)
			{
				SBUtils.__Global.SetLength(ref Work, 2);

				FWorkStream.Read(Work, 0, 2);
				FAttributes.CRC16 = (UInt32)(__Global.BytesToDec(__Global.TruncArray(Work)));
			}
			//Position (at the start of compressed data)
			FBodyPos = FWorkStream.Position;
			//Size of compressed data
			FCompressedSize = FWorkStream.Length - FWorkStream.Position - 8;
			// The trailer holds the CRC32 of the uncompressed data, then the uncompressed size.
			// For example, a 1000-byte file with a plain 10-byte header gives a body position of
			// 10 and a compressed size of 1000 - 10 - 8 = 982.
			FWorkStream.Seek(-8, SeekOrigin.End);
			SBUtils.__Global.SetLength(ref Work, 4);

			FWorkStream.Read(Work, 0, 4);
			FAttributes.CRC32 = (UInt32)(__Global.BytesToDec(__Global.TruncArray(Work)));
			FWorkStream.Read(Work, 0, 4);
			FAttributes.FileSize = __Global.BytesToDec(__Global.TruncArray(Work));
			// Rewinds so the stream is left at its start; extraction seeks to FBodyPos itself.
			FWorkStream.Position = 0;
		}

		protected internal void ClearProcessingUnits()
		{
			FProcessingUnits.Clear();
		}

		/// <summary>
		/// Builds a list of one decompressing unit that writes to FExtractionStream.
		/// InitializeProcessing must run before the first ProcessBlock call.
		/// </summary>
		protected internal void CreateExtractionProcessingUnits()
		{
			ClearProcessingUnits();
			FProcessingUnits.Add(null);
			FProcessingUnits[0] = new TElGZipDecompressingUnit();
			(FProcessingUnits[0] as TElGZipDecompressingUnit).OutputStream = FExtractionStream;
			{
				int I = 0;
				int LastIndex = FProcessingUnits.Count - 1;
				while (I <= LastIndex)
				{
					(FProcessingUnits[I] as TElGZipDecompressingUnit).InitializeProcessing();
					I++;
				}
			}
		}

		/// <summary>
		/// Gets the output stream unless Discard is set, positions the work stream at the body and
		/// resets the progress counter. It returns early, with no units built, if the user chose to
		/// skip the file.
		/// </summary>
		protected internal void InternalBeginExtraction(Boolean Discard)
		{
			if (!Discard)
			{
				DoExtractionStreamNeeded(ref FExtractionStream);
				if (FEndExtract)
				{
					return;
				}
				// No path, no caller stream and no stream from the event leaves nothing to write
				// to, so this is an error.
				if (FExtractionStream == null)
				{
					throw new EElGZipError("No output stream");
				}
			}
			FWorkStream.Position = FBodyPos;
			CreateExtractionProcessingUnits();
			if (Discard)
			{
				(FProcessingUnits[FProcessingUnits.Count - 1] as TElGZipDecompressingUnit).OutputStream = null;
			}
			FProcessed = 0;
			SBUtils.__Global.SetLength(ref FBuffer, 65536);
		}

		/// <summary>
		/// Feeds one block of at most 64 KiB, capped at the bytes still left in the body. For
		/// example, with 100000 compressed bytes and 65536 already processed, the next read asks
		/// for 34464.
		/// </summary>
		protected internal void InternalUpdateExtraction()
		{
			int AmountOfProcessed;
			Boolean Cancel = false;

			AmountOfProcessed = 65536;
			if ((FCompressedSize - (Int64)FProcessed) < AmountOfProcessed)
			{
				AmountOfProcessed = (int)(FCompressedSize - (Int64)FProcessed);
			}
			// The actual byte count from Read replaces the requested one, so a short read only
			// advances progress by what arrived.
			AmountOfProcessed = FWorkStream.Read(FBuffer, 0, AmountOfProcessed);
			try
			{
				(FProcessingUnits[0] as TElGZipDecompressingUnit).ProcessBlock(FBuffer, 0, ref AmountOfProcessed);
			}
			catch (Exception)
			{
				throw;
			}
			// Progress counts the value left in AmountOfProcessed after ProcessBlock, which
			// receives it by reference.
			FProcessed = (UInt64)((Int64)FProcessed + AmountOfProcessed);
			DoProgress(FProcessed, (UInt64)FCompressedSize, ref Cancel);
			if (Cancel)
			{
				// A progress handler that sets Cancel aborts extraction with an exception that
				// InternalExtract passes on without offering a retry.
				throw new EElGZipOperationCancelledError("Synchronous operation has been cancelled");
			}
		}

		/// <summary>
		/// Flushes every unit and takes the CRC32 from the last one, the unit that wrote the
		/// output.
		/// </summary>
		protected internal void InternalFinishExtraction()
		{
			int I;

			{
				int Index = 0;
				int LastIndex = FProcessingUnits.Count - 1;
				while (Index <= LastIndex)
				{
					(FProcessingUnits[Index] as TElGZipDecompressingUnit).FinalizeProcessing();
					Index++;
				}
			}
			I = FProcessingUnits.Count - 1;
			FExtractionCRC = (FProcessingUnits[I] as TElGZipDecompressingUnit).CRC32;
		}

		/// <summary>
		/// Runs begin/update/finish and repeats the whole attempt while TryAgain stays true. The
		/// user-action event decides whether an attempt is repeated after a failure or a CRC
		/// mismatch.
		/// </summary>
		protected internal void InternalExtract()
		{
			Boolean TryAgain;
			int UserAction = 0;
			string TempMessage;
			Int64 OutputStart = -1;

			FEndExtract = false;
			// Once a check run has failed, further calls return at once.
			if (FCheckingArchive && FArchiveCheckFailed)
			{
				return;
			}
			do
			{
				try
				{
					TryAgain = true;
					try
					{
						InternalBeginExtraction(FDiscardOutput);
						if (FEndExtract)
						{
							break;
						}
						// A stream that is not owned is kept across attempts, so a retry rewinds it
						// to where the first attempt began writing.
						if (!FOwnExtractionStream && FExtractionStream != null && FExtractionStream.CanSeek)
						{
							if (OutputStart < 0)
							{
								OutputStart = FExtractionStream.Position;
							}
							else
							{
								FExtractionStream.Position = OutputStart;
							}
						}
						// A negative FCompressedSize, which a truncated stream shorter than the
						// header plus trailer produces, skips decompression entirely.
						while (FCompressedSize >= 0 && FProcessed < (UInt64)FCompressedSize)
						{
							InternalUpdateExtraction();
						}
						InternalFinishExtraction();
					}
					finally
					{
						// Units are cleared and an owned output file is closed even on failure. A
						// retry then starts from a fresh unit and, for a path, recreates the file
						// through DoExtractionStreamNeeded.
						ClearProcessingUnits();
						if (FOwnExtractionStream && FExtractionStream != null)
						{
							FExtractionStream.Close();
							{
								object Temp = FExtractionStream;
								SBUtils.__Global.FreeAndNil(ref Temp);
								FExtractionStream = Temp as Stream;
							}
						}
					}
					TryAgain = false;
					// The CRC comparison runs only after a complete attempt. When no handler is
					// attached the default action 4098 is neither 4099 nor 4097, so a mismatch
					// throws a fatal error.
					if (FExtractionCRC != FAttributes.CRC32)
					{
						if (FCheckingArchive)
						{
							FArchiveCheckFailed = true;
							break;
						}
						else
						{
							DoUserActionNeeded(4102, "CRC mismatch", ref UserAction);
							// Action 4099 repeats the extraction and 4097 accepts the mismatched
							// output.
							if (UserAction == 4099)
							{
								TryAgain = true;
							}
							else
							{
								if (UserAction != 4097)
								{
									throw new EElGZipFatalError("CRC mismatch");
								}
							}
						}
					}
				}
				catch(EElGZipOperationCancelledError)
				{
					throw;
				}
				catch(EElGZipFatalError)
				{
					throw;
				}
				catch(Exception E)
				{
					TempMessage = E.Message;
					// Exceptions that DefaultExceptionHandler claims are rethrown without asking
					// the user.
					if (SBUtils.__Global.DefaultExceptionHandler(E))
					{
						throw;
					}
					// The same codes apply here: 4099 retries and 4097 gives up quietly. Anything
					// else, including the default 4098 when no handler is set, rethrows the
					// original exception.
					DoUserActionNeeded(4097, TempMessage, ref UserAction);
					if (UserAction == 4099)
					{
						TryAgain = true;
					}
					else
					{
						if (UserAction == 4097)
						{
							TryAgain = false;
						}
						else
						{
							throw;
						}
					}
				}
			}
			while ( !(!TryAgain) );
		}

		/// <summary>
		/// Opens the output file through the current adapter and asks the user first if it exists.
		/// It returns null with FEndExtract set when the user chooses to skip.
		/// </summary>
		protected internal Stream CreateExtractionFile(string Path)
		{
			Stream Result;
			Boolean TryAgain;
			int UserAction = 0;
			int Err;
			Stream Stream;
			SBCustomFSAdapter.TElCustomFileSystemAdapter Adapter;

			Adapter = CurrentFSAdapter();
			if (Adapter.FileExists(Path))
			{
				DoUserActionNeeded(4098, "File already exists", ref UserAction);
				// With no handler the action stays at the default 4098, so an existing file
				// cancels the operation. 4097 or 4100 skips the file, 4099 goes on to open it, and
				// any other code is a fatal error.
				if (UserAction == 4098)
				{
					throw new EElGZipOperationCancelledError("File already exists");
				}
				else
				{
					if (UserAction == 4097 || UserAction == 4100)
					{
						Result = null;
						FEndExtract = true;
						return Result;
					}
					else
					{
						if (UserAction != 4099)
						{
							throw new EElGZipFatalError("Invalid action requested");
						}
					}
				}
			}
			Stream = null;
			TryAgain = false;
			do
			{
				try
				{
					// The open mode 0x4 and fsmNone sharing are passed to the adapter as they
					// stand.
					Err = Adapter.GetFileStream(Path, 0x4, SBCustomFSAdapter.TSBFileShareMode.fsmNone, ref Stream);
					if (Err != 0)
					{
						SBCustomFSAdapter.__Global.RaiseVFSAdapterError(Err, Path);
					}
				}
				catch (Exception E)
				{
					if (SBUtils.__Global.DefaultExceptionHandler(E))
					{
						throw;
					}
					DoUserActionNeeded(4099, "Cannot create file", ref UserAction);
					// The loop continues while there is no stream and TryAgain is false. Action
					// 4099 leaves TryAgain false and so attempts the open again, while 4098, also
					// the default, sets TryAgain, leaves the loop with no stream and leads to the
					// "Cannot create file" error below.
					if (UserAction == 4098)
					{
						TryAgain = true;
					}
					else
					{
						if (UserAction == 4097 || UserAction == 4100)
						{
							Stream = null;
							FEndExtract = true;
							Result = Stream;
							return Result;
						}
						else
						{
							if (UserAction != 4099)
							{
								throw new EElGZipFatalError("Invalid action requested");
							}
						}
					}
				}
			}
			while ( !((Stream != null) || TryAgain) );
			if (Stream == null)
			{
				throw new EElGZipFatalError("Cannot create file");
			}
			Result = Stream;
			return Result;
		}

		/// <summary>
		/// Chooses the output source in priority order: an already assigned stream, kept as not
		/// owned; then the extraction path, owned; then the event handler, not owned. Nothing
		/// happens when output is discarded.
		/// </summary>
		protected internal void DoExtractionStreamNeeded(ref Stream Stream)
		{
			if (FDiscardOutput)
			{
				return;
			}
			if (FExtractionStream != null)
			{
				FOwnExtractionStream = false;
			}
			else
			{
				// Clears the ref argument so the handler starts from null, and a missing handler
				// leaves FExtractionStream null.
				Stream = null;
				string Path = FExtractionPath;
				int PathLength = ((Path == null) ? 0 : Path.Length);
				if (PathLength > 0)
				{
					FExtractionStream = CreateExtractionFile(FExtractionPath);
					if (FEndExtract)
					{
						return;
					}
					FOwnExtractionStream = true;
				}
				else
				{
					if (FOnExtractionStreamNeeded != null)
					{
						FOwnExtractionStream = false;
						FOnExtractionStreamNeeded(this, ref Stream);
						FExtractionStream = Stream;
					}
				}
			}
		}

		/// <summary>
		/// Cancel is reset first so a missing handler never cancels.
		/// </summary>
		protected internal void DoProgress(UInt64 Processed, UInt64 Total, ref Boolean Cancel)
		{
			Cancel = false;
			if (FOnProgress != null)
			{
				FOnProgress(this, Processed, Total, ref Cancel);
			}
		}

		/// <summary>
		/// 4098 is preset so that, without a handler, every caller takes the branch it uses for
		/// 4098. With several handlers, each sees the value set by the one before.
		/// </summary>
		protected internal void DoUserActionNeeded(int ForEvent, string Description, ref int UserAction)
		{
			UserAction = 4098;
			if (FOnUserActionNeeded != null)
			{
				FOnUserActionNeeded(this, ForEvent, Description, ref UserAction);
			}
		}

		/// <summary>
		/// A caller-supplied adapter wins; otherwise the disk adapter made in the constructor is
		/// used.
		/// </summary>
		protected internal SBCustomFSAdapter.TElCustomFileSystemAdapter CurrentFSAdapter()
		{
			SBCustomFSAdapter.TElCustomFileSystemAdapter Result;

			if (FFileSystemAdapter == null)
			{
				Result = FDefaultFSAdapter;
			}
			else
			{
				Result = FFileSystemAdapter;
			}
			return Result;
		}

		protected internal void SetFileSystemAdapter(SBCustomFSAdapter.TElCustomFileSystemAdapter Value)
		{
			FFileSystemAdapter = Value;
		}

		/// <summary>
		/// Resolves both paths and checks that the file path starts with the folder plus a trailing
		/// separator. The separator keeps "C:\out" from matching "C:\outside\a"; the comparison
		/// ignores case.
		/// </summary>
		private static bool IsWithinFolder(string Folder, string FilePath)
		{
			string BaseFolder = System.IO.Path.GetFullPath(Folder);
			if (!BaseFolder.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) && !BaseFolder.EndsWith(System.IO.Path.AltDirectorySeparatorChar.ToString()))
			{
				BaseFolder += System.IO.Path.DirectorySeparatorChar;
			}
			string FullPath = System.IO.Path.GetFullPath(FilePath);
			return FullPath.StartsWith(BaseFolder, StringComparison.OrdinalIgnoreCase);
		}

		public TElGZipReader(TSBComponentBase AOwner) : base(AOwner)
		{
			FFileSystemAdapter = null;
			FWorkStream = null;
			FDiscardOutput = false;
			FOwnStream = false;
			FOpened = false;
			FIsReadOnly = false;
			FOnProgress = null;
			FProcessingUnits = new TSBDisposableObjectList();
			FDefaultFSAdapter = new SBDiskFSAdapter.TElDiskFileSystemAdapter();
			FAttributes = null;
			FCompressedSize = 0;
			// Archive errors are ignored by default when no OnArchiveError handler is attached.
			FIgnoreArchiveErrors = true;
			FExtractionPath = "";
			FExtractionStream = null;
			FOnExtractionStreamNeeded = null;
			FOnUserActionNeeded = null;
			FCheckingArchive = false;
			FArchiveCheckFailed = false;
			FFilenameToArchiveConverter = new SBChSConv.TPlConverter();
			FFilenameFromArchiveConverter = new SBChSConv.TPlConverter();
			// Goes through the property setter so both converters are set up, not just the field.
			FilenamesCharset = "Windows-1251";
		}

		public TElGZipReader() : this(null)
		{
		}

		/// <summary>
		/// Closes an open archive and frees the objects the reader created. A caller-supplied file
		/// system adapter and extraction stream are only detached, not freed.
		/// </summary>
		public override void Destroy()
		{
			if (this.Opened)
			{
				Close();
			}
			{
				object Temp = FProcessingUnits;
				SBUtils.__Global.FreeAndNil(ref Temp);
				FProcessingUnits = Temp as TSBDisposableObjectList;
			}
			{
				object Temp = FDefaultFSAdapter;
				SBUtils.__Global.FreeAndNil(ref Temp);
				FDefaultFSAdapter = Temp as SBCustomFSAdapter.TElCustomFileSystemAdapter;
			}
			{
				object Temp = FFilenameToArchiveConverter;
				SBUtils.__Global.FreeAndNil(ref Temp);
				FFilenameToArchiveConverter = Temp as SBChSConv.TPlConverter;
			}
			{
				object Temp = FFilenameFromArchiveConverter;
				SBUtils.__Global.FreeAndNil(ref Temp);
				FFilenameFromArchiveConverter = Temp as SBChSConv.TPlConverter;
			}
			SBUtils.__Global.ReleaseString(ref FFilenamesCharset);
			SBUtils.__Global.ReleaseArray(ref FBuffer);
			SBUtils.__Global.ReleaseString(ref FExtractionPath);
			FFileSystemAdapter = null;
			FExtractionStream = null;
			base.Destroy();
		}

		public override void Open(string FileName, bool ReadOnly)
		{
			int Err;
			SBCustomFSAdapter.TElCustomFileSystemAdapter Adapter = null;

			{
				// The license check runs before any stream is opened.
				SBUtils.__Global.CheckLicenseKey(11);
				if ((!(SBUtils.__Global.SwSPackageIncluded(6))))
				{
					throw new EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
				}
				if (SBUtils.__Global.GetTimeLen() != 1)
				{
					SBArcBase.__Global.TickCounter();
				}
			}
			Adapter = CurrentFSAdapter();
			// Read-only opens use mode 0x01 and allow others to read and write; otherwise mode
			// 0x03 is used with no sharing.
			if (ReadOnly)
			{
				Err = Adapter.GetFileStream(FileName, 0x01, SBCustomFSAdapter.TSBFileShareMode.fsmReadWrite, ref FWorkStream);
				if (Err != 0)
				{
					SBCustomFSAdapter.__Global.RaiseVFSAdapterError(Err, FileName);
				}
			}
			else
			{
				Err = Adapter.GetFileStream(FileName, 0x03, SBCustomFSAdapter.TSBFileShareMode.fsmNone, ref FWorkStream);
				if (Err != 0)
				{
					SBCustomFSAdapter.__Global.RaiseVFSAdapterError(Err, FileName);
				}
			}
			FIsReadOnly = ReadOnly;
			// The stream came from the adapter, so Close must close it.
			FOwnStream = true;
			try
			{
				InternalOpen();
				FOpened = true;
			}
			catch (Exception)
			{
				// If header parsing fails, the stream just opened is closed and freed and FOpened
				// stays false, then the exception propagates.
				FWorkStream.Close();
				{
					object Temp = FWorkStream;
					SBUtils.__Global.FreeAndNil(ref Temp);
					FWorkStream = Temp as Stream;
				}
				throw;
			}
		}

		/// <summary>
		/// The caller keeps ownership of the stream: Close will not close it. If InternalOpen
		/// throws, FOpened stays false but FWorkStream keeps the reference.
		/// </summary>
		public override void Open(Stream Stream)
		{
			{
				SBUtils.__Global.CheckLicenseKey(11);
				if ((!(SBUtils.__Global.SwSPackageIncluded(6))))
				{
					throw new EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
				}
				if (SBUtils.__Global.GetTimeLen() != 1)
				{
					SBArcBase.__Global.TickCounter();
				}
			}
			FWorkStream = Stream;
			FIsReadOnly = false;
			FOwnStream = false;
			InternalOpen();
			FOpened = true;
		}

		public override void Close()
		{
			if (!FOpened)
			{
				return;
			}
			// Only an owned work stream is closed; the attributes are freed in either case, so
			// Attributes returns null after Close.
			if (FOwnStream)
			{
				FWorkStream.Close();
				FWorkStream = null;
				FOwnStream = false;
			}
			{
				object Temp = FAttributes;
				SBUtils.__Global.FreeAndNil(ref Temp);
				FAttributes = Temp as TElGZipFileAttributes;
			}
			FOpened = false;
			// Also asks the adapter to close any files it still tracks, including ones created for
			// extraction.
			CurrentFSAdapter().CloseAllFiles();
		}

		/// <summary>
		/// Extracts contents of an archive.
		/// </summary>
		/// <param name="OutputPath">The path to extract contents to. In case this parameter is omitted, the OutputFile parameter should contain the full path of the extraction file.</param> 
		/// <param name="OutputFile">a filename of an extracted file.</param> 
		/// <remarks>
		/// <para>Use this method to extract contents of an archive.</para>
		/// </remarks>
		public void Extract(string OutputPath="", string OutputFile="")
		{
			{
				SBUtils.__Global.CheckLicenseKey(11);
				if ((!(SBUtils.__Global.SwSPackageIncluded(6))))
				{
					throw new EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
				}
			}
			if (FNewArchive)
			{
				throw new EElGZipError("Can't extract from new archive");
			}
			// Cleared so DoExtractionStreamNeeded does not reuse a stream left over from an
			// earlier Extract(Stream) call, and uses the path or event instead.
			FExtractionStream = null;
			if (((OutputPath == null) ? 0 : OutputPath.Length) > 0)
			{
				if (((OutputFile == null) ? 0 : OutputFile.Length) > 0)
				{
					FExtractionPath = SBStrUtils.__Global.PathConcatenate(OutputPath, OutputFile);
				}
				else
				{
					// The stored name comes from the archive header, so a value such as "..\x"
					// that resolves outside OutputPath is refused.
					FExtractionPath = SBStrUtils.__Global.PathConcatenate(OutputPath, FAttributes.FileName);
					if (!IsWithinFolder(OutputPath, FExtractionPath))
					{
						throw new EElGZipFatalError("Invalid file name in archive");
					}
				}
				// A target that names an existing directory cannot be written as a file.
				if (SBStrUtils.__Global.PathIsDirectory(FExtractionPath))
				{
					throw new EElGZipFatalError("Not correctly set output file");
				}
			}
			else
			{
				if (((OutputFile == null) ? 0 : OutputFile.Length) > 0)
				{
					FExtractionPath = OutputFile;
					if (SBStrUtils.__Global.PathIsDirectory(FExtractionPath))
					{
						throw new EElGZipFatalError("Not correctly set output file");
					}
				}
				else
				{
					// An empty path makes DoExtractionStreamNeeded fall through to the
					// OnExtractionStreamNeeded event.
					FExtractionPath = "";
				}
			}
			InternalExtract();
		}

		public void Extract(Stream Stream)
		{
			{
				SBUtils.__Global.CheckLicenseKey(11);
				if ((!(SBUtils.__Global.SwSPackageIncluded(6))))
				{
					throw new EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
				}
			}
			if (FNewArchive)
			{
				throw new EElGZipError("Can't extract from new archive");
			}
			// A stream passed here is never closed by the reader, and a retry rewinds it to its
			// starting position.
			FExtractionStream = Stream;
			FExtractionPath = "";
			InternalExtract();
		}

		/// <summary>
		/// Performs a test of an archive.
		/// </summary>
		/// <returns>True, if the archive has been checked and is recognized as proper archive.</returns> 
		/// <remarks>Use this method to perform a test of an archive.</remarks>
		public Boolean CheckArchive()
		{
			Boolean Result;
			Boolean DiscardOutput;

			FCheckingArchive = true;
			FArchiveCheckFailed = false;
			DiscardOutput = FDiscardOutput;
			FDiscardOutput = true;
			try
			{
				Extract("", "");
				Result = !FArchiveCheckFailed;
			}
			catch (Exception E)
			{
				// Exceptions not claimed by DefaultExceptionHandler count as a failed check rather
				// than propagating.
				if (SBUtils.__Global.DefaultExceptionHandler(E))
				{
					throw;
				}
				Result = false;
			}
			FCheckingArchive = false;
			FDiscardOutput = DiscardOutput;
			return Result;
		}

		/// <summary>
		/// Indicates the total size of all packed data in the archive.
		/// </summary>
		/// <remarks>Read this property to discover the total size of all packed data in the archive.</remarks>
		public Int64 CompressedSize
		{
			// Negative for a stream shorter than the header plus the 8-byte trailer.
			get
			{
				return FCompressedSize;
			}
		}

		/// <summary>
		/// Indicates the attributes of the archive.
		/// </summary>
		/// <remarks>Read this property to retrieve the attributes of the archive.</remarks>
		public TElGZipFileAttributes Attributes
		{
			get
			{
				return FAttributes;
			}
		}

		/// <summary>
		/// Indicates whether the component should process archive errors silently.
		/// </summary>
		/// <remarks>Set this property to True to silently ignore archive errors (e.g. to enable recovery from broken archive).</remarks>
		public Boolean IgnoreArchiveErrors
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

		/// <summary>
		/// Indicates the default charset used to work with filenames within the archive.
		/// </summary>
		/// <remarks>Set this property to define a charset used for filenames within the archive. Path provided to methods of this class must be in unicode.</remarks>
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
		/// Indicates the file system adapter that will be used to work with archive contents.
		/// </summary>
		/// <remarks>Set this property to use a custom file system to store archive contents.</remarks>
		public SBCustomFSAdapter.TElCustomFileSystemAdapter FileSystemAdapter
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
		/// Occurs when a new stream to the extraction file is needed.
		/// </summary>
		/// <remarks>The component raises this event when a new stream to the output file is needed.</remarks>
		public event TSBGZipExtractionStreamNeededEvent OnExtractionStreamNeeded
		{
			add
			{
				// Handlers are combined as a multicast delegate. For the ref stream argument, the
				// stream left by the last handler is the one used.
				FOnExtractionStreamNeeded = Delegate.Combine(FOnExtractionStreamNeeded, value) as TSBGZipExtractionStreamNeededEvent;
			}
			remove
			{
				FOnExtractionStreamNeeded = Delegate.Remove(FOnExtractionStreamNeeded, value) as TSBGZipExtractionStreamNeededEvent;
			}
		}

		/// <summary>
		/// Occurs when the component processes a portion of data.
		/// </summary>
		/// <remarks>The component raises this event each time it processes a portion of data to report of the progress.</remarks>
		public event TSBGZipProgressEvent OnProgress
		{
			add
			{
				FOnProgress = Delegate.Combine(FOnProgress, value) as TSBGZipProgressEvent;
			}
			remove
			{
				FOnProgress = Delegate.Remove(FOnProgress, value) as TSBGZipProgressEvent;
			}
		}

		/// <summary>
		/// Occurs in some cases when it is user's turn to decide what to do next.
		/// </summary>
		/// <remarks>The component raises this event when it is user's turn to decide what to do next.</remarks>
		public event TSBGZipUserActionNeededEvent OnUserActionNeeded
		{
			add
			{
				FOnUserActionNeeded = Delegate.Combine(FOnUserActionNeeded, value) as TSBGZipUserActionNeededEvent;
			}
			remove
			{
				FOnUserActionNeeded = Delegate.Remove(FOnUserActionNeeded, value) as TSBGZipUserActionNeededEvent;
			}
		}

		/// <summary>
		/// Occurs when an archive error occurs.
		/// </summary>
		/// <remarks>The component raises this event if an archive error occurs.</remarks>
		public event TSBGZipArchiveErrorEvent OnArchiveError
		{
			add
			{
				FOnArchiveError = Delegate.Combine(FOnArchiveError, value) as TSBGZipArchiveErrorEvent;
			}
			remove
			{
				FOnArchiveError = Delegate.Remove(FOnArchiveError, value) as TSBGZipArchiveErrorEvent;
			}
		}

		/// <summary>
		/// Returns the shared MetaClass instance so base-class code can create readers without
		/// naming this type.
		/// </summary>
		public override TElBaseArchive.MetaClass GetMetaClass()
		{
			return MetaClass.fInstance;
		}

		
		public new class MetaClass : TElBaseArchive.MetaClass
		{
			public MetaClass() : base()
			{
			}
			
			public static MetaClass Instance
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
					return typeof(TElGZipReader);
				}
			}
			/// <summary>
			/// One shared instance, created when the type is first used and returned by both
			/// Instance and GetMetaClass.
			/// </summary>
			internal new static readonly MetaClass fInstance = new MetaClass();
			public override Object @new(TSBComponentBase AOwner)
			{
				return new TElGZipReader( @AOwner );
			}
			public new Object @new()
			{
				return new TElGZipReader();
			}
		}

	}
}
