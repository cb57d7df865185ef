/*
 * Builds a single-member gzip stream. Add copies the source data into an in-memory input stream
 * and fills in the header attributes. Compress then picks the destination: a caller stream, a file
 * opened through the file system adapter, or the archive's own work stream rewritten from offset
 * 0. InternalCompress runs three phases in a fixed order: InternalBeginCompression gets the input,
 * builds the compressing unit and writes the header; InternalUpdateCompression is repeated to push
 * up to 64 KB at a time through that unit; InternalFinishCompression flushes the unit and writes
 * the CRC32 and size trailer. FBuffer, FProcessed, FProcessingUnits and FAttributes carry state
 * between these phases.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using SBUtils;
using SBStrUtils;
using SBConstants;
using SBEncoding;
using SBArcBase;
using SBStreams;
using SBRandom;
using SBArcGZip;

namespace SBArcGZip
{
	[SBTypes.PopulateAsyncMethods(true)]
	[ToolboxItem(true)]
	public class TElGZipWriter : TElGZipReader
	{
		/// <summary>
		/// Number of input bytes the compression loop must consume. Both Add overloads set it from
		/// the copied input's length, and it is compared against FProcessed.
		/// </summary>
		protected internal long FFileSize;

		/// <summary>
		/// File stream to be compressed.
		/// </summary>
		protected internal Stream FInputStream;
		/// <summary>
		/// True when output goes back into the archive's own work stream, which is then written
		/// from position 0 rather than from its current position.
		/// </summary>
		protected internal bool FSameArchive;
		/// <summary>
		/// Destination stream
		/// </summary>
		protected internal Stream FOutputStream;
		/// <summary>
		/// Set true only when Compress(string) opened the destination file itself; Compress(Stream)
		/// and CreateArchive reset it to false.
		/// </summary>
		protected internal bool FOwnOutputStream;
		/// <summary>
		/// Output position where the gzip data starts: 0 when rewriting the same archive, otherwise
		/// the destination's position when compression begins.
		/// </summary>
		protected internal ulong FOutputStreamBeginOffset;

		/// <summary>
		/// Compression level. 1 - minimal compression, 9 - maximal compression
		/// </summary>
		protected internal uint FCompressionLevel;

		/// <summary>
		/// Stream with the data to be compressed.
		/// </summary>
		protected internal Stream FCompressionStream;
		/// <summary>
		/// DoCompressionStreamNeeded sets this false on both of its paths; when true,
		/// InternalFinishCompression closes and frees the compression stream.
		/// </summary>
		protected internal bool FOwnCompressionStream;

		/// <summary>
		/// Work factor, from 0 to 250
		/// </summary>
		protected internal uint FWorkFactor;

		/// <summary>
		/// This event is occurring when the component is going to compress the data, and no
		/// input stream is set. Should return the stream with the data to be compressed.
		/// </summary>
		protected internal TSBGZipCompressionStreamNeededEvent FOnCompressionStreamNeeded;

		/// <summary>
		/// Replaces any existing units with exactly one compressing unit that writes to
		/// FOutputStream, so FOutputStream must be set before this runs. The level is checked here,
		/// not in the property setter, so a value such as 0 or 10 only fails once compression
		/// starts.
		/// </summary>
		protected internal void CreateCompressionProcessingUnits()
		{
			ClearProcessingUnits();
			if (FCompressionLevel < 1 || FCompressionLevel > 9)
			{
				throw new EElGZipError("Invalid compression level");
			}

			if (FWorkFactor < 0 || FWorkFactor > 250)
			{
				throw new EElGZipError("Invalid work factor");
			}

			FProcessingUnits.Add(null);
			FProcessingUnits[0] = new TElGZipCompressingUnit();
			(FProcessingUnits[0] as TElGZipCompressingUnit).OutputStream = FOutputStream;
			(FProcessingUnits[0] as TElGZipCompressingUnit).CompressionLevel = FCompressionLevel;
			// The do-while with last incremented visits indices 0 through Count-1 and is skipped
			// when the list is empty; with the single unit added above it initializes only index
			// 0.
			int index;
			int last = FProcessingUnits.Count - 1;
			index = 0;
			if (index <= last)
			{
				last++;
				do
				{
					(FProcessingUnits[index] as TElGZipCompressingUnit).InitializeProcessing();
					index++;
				} while (index != last);
			}
		}

		/// <summary>
		/// Gets the input stream and prepares the unit before the header is written in one call;
		/// FProcessed is reset only after that, so the data loop counts from the first input byte.
		/// </summary>
		protected internal void InternalBeginCompression()
		{
			byte[] header = null;
			DoCompressionStreamNeeded(ref FCompressionStream);
			if (FCompressionStream == null)
			{
				throw new EElGZipError("No input for compression");
			}

			CreateCompressionProcessingUnits();
			byte[] bytes = default;
			try
			{
				// Fixed 10-byte part: gzip identification bytes and compression method, the flag
				// byte from the attributes, a 4-byte modification time in Unix seconds, the extra
				// flags and the file system code. Optional fields follow in the order extra, name,
				// comment, header CRC, each one growing the array.
				SBUtils.__Global.SetLength(ref header, 10);
				header[0] = 31;
				header[1] = 139;
				header[2] = 8;
				header[3] = FAttributes.Flag;
				bytes = __Global.DecToBytes(SBUtils.__Global.DateTimeToUnixTime(FAttributes.ModifyTime), 4);
				SBUtils.__Global.SBMove(bytes, 0, header, 4, 4);
				header[8] = FAttributes.ExtraFlag;
				header[9] = FAttributes.FileSystemCode;
				if (FAttributes.HasExtra)
				{
					// The extra field is a 2-byte length followed by its bytes; a null ExtraField
					// writes length 0 and no data.
					SBUtils.__Global.SetLength(ref header, (header == null ? 0 : header.Length) + 2);
					bytes = __Global.DecToBytes(FAttributes.ExtraField == null ? 0 : FAttributes.ExtraField.Length
						, 2);
					header[header == null ? 0 : header.Length - 2] = bytes[0];
					header[header == null ? 0 : header.Length - 1] = bytes[1];
					SBUtils.__Global.SetLength(ref header, (header == null ? 0 : header.Length) + (FAttributes.ExtraField == null ? 0
						 : FAttributes.ExtraField.Length));
					SBUtils.__Global.SBMove(FAttributes.ExtraField, 0, header, (header == null ? 0 : header.Length) - (FAttributes
						.ExtraField == null ? 0 : FAttributes.ExtraField.Length), FAttributes.ExtraField
						 == null ? 0 : FAttributes.ExtraField.Length);
				}

				// Name and comment are each written as their encoded bytes followed by a
				// terminating zero byte.
				if (FAttributes.HasName)
				{
					bytes = FilenameToBytes(FAttributes.FileName);
					SBUtils.__Global.SetLength(ref header, (header == null ? 0 : header.Length) + (bytes == null ? 0 : bytes.Length));
					SBUtils.__Global.SBMove(bytes, 0, header, (header == null ? 0 : header.Length) - (bytes == null ? 0 : bytes.Length)
						, bytes == null ? 0 : bytes.Length);
					SBUtils.__Global.SetLength(ref header, (header == null ? 0 : header.Length) + 1);
					header[header == null ? 0 : header.Length - 1] = 0;
				}

				if (FAttributes.HasComment)
				{
					bytes = FilenameToBytes(FAttributes.Comment);
					SBUtils.__Global.SetLength(ref header, (header == null ? 0 : header.Length) + (bytes == null ? 0 : bytes.Length));
					SBUtils.__Global.SBMove(bytes, 0, header, (header == null ? 0 : header.Length) - (bytes == null ? 0 : bytes.Length)
						, bytes == null ? 0 : bytes.Length);
					SBUtils.__Global.SetLength(ref header, (header == null ? 0 : header.Length) + 1);
					header[header == null ? 0 : header.Length - 1] = 0;
				}

				// The 2-byte header CRC16 is the low half of the CRC32 computed over the header
				// bytes built here.
				if (FAttributes.HasCRC)
				{
					uint headerCrc = SBCRC.__Global.CRC32(header, 0, header == null ? 0 : header.Length);
					SBUtils.__Global.SetLength(ref header, (header == null ? 0 : header.Length) + 2);
					bytes = __Global.DecToBytes((long)(headerCrc & 0xFFFF), 2);
					SBUtils.__Global.SBMove(bytes, 0, header, (header == null ? 0 : header.Length) - 2, 2);
				}

				FOutputStream.Write(header, 0, header == null ? 0 : header.Length);
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref header);
				SBUtils.__Global.ReleaseArray(ref bytes);
			}
			FProcessed = 0L;
		}

		/// <summary>
		/// One step of the data loop. It asks for at most 64 KB and never more than the bytes still
		/// owed. For example, FFileSize 100000 gives a first request of 65536 and, if that read is
		/// full, a second request of 34464.
		/// </summary>
		protected internal void InternalUpdateCompression()
		{
			int count;
			bool cancel = false;
			count = 64 * 1024;
			if (count > FFileSize - (long)FProcessed)
			{
				count = (int)(FFileSize - (long)FProcessed);
			}

			// Read may return fewer bytes than asked for, so FProcessed advances by the count
			// actually read. A stream shorter than FFileSize returns 0 at its end, which ends the
			// compression with an error.
			count = FCompressionStream.Read(FBuffer, 0, count);
			if (count == 0)
			{
				throw new EElGZipError("No input for compression");
			}
			(FProcessingUnits[0] as TElGZipCompressingUnit).ProcessBlock(FBuffer, 0, ref count);
			FProcessed = (ulong)((long)FProcessed + count);
			// Progress is reported after every block. A handler that sets cancel aborts with
			// EElGZipOperationCancelledError, and InternalCompress still finalizes and writes the
			// trailer in its finally block.
			DoProgress(FProcessed, (ulong)FFileSize, ref cancel);
			if (cancel)
			{
				throw new EElGZipOperationCancelledError("Synchronous operation has been cancelled"
					);
			}
		}

		/// <summary>
		/// Finalizes every unit, then takes the compressed size from the last unit and the CRC32
		/// from the first; with the single unit built here both come from the same object. The
		/// trailer is the 4-byte CRC32 followed by 4 bytes of the FileSize attribute recorded by
		/// Add, not FProcessed.
		/// </summary>
		protected internal void InternalFinishCompression()
		{
			int index;
			int unitCount = FProcessingUnits.Count;
			byte[] buffer = default;
			int last = unitCount - 1;
			index = 0;
			if (index <= last)
			{
				last++;
				do
				{
					(FProcessingUnits[index] as TElGZipCompressingUnit).FinalizeProcessing();
					index++;
				} while (index != last);
			}

			FCompressedSize = (long)(FProcessingUnits[unitCount - 1] as TElGZipCompressingUnit).WrittenData;
			FAttributes.CRC32 = (FProcessingUnits[0] as TElGZipCompressingUnit).CRC32;
			try
			{
				buffer = __Global.DecToBytes((long)FAttributes.CRC32, 4);
				FOutputStream.Write(buffer, 0, buffer == null ? 0 : buffer.Length);
				buffer = __Global.DecToBytes(FAttributes.FileSize, 4);
				FOutputStream.Write(buffer, 0, buffer == null ? 0 : buffer.Length);
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref buffer);
			}
			// Units are cleared so the next compression builds fresh ones; the compression stream
			// is closed and freed only when this writer owns it.
			ClearProcessingUnits();
			if (FOwnCompressionStream && FCompressionStream != null)
			{
				FCompressionStream.Close();
				object obj = FCompressionStream;
				SBUtils.__Global.FreeAndNil(ref obj);
				FCompressionStream = (Stream)obj;
			}
		}

		/// <summary>
		/// After the package licence check, sizes the shared 64 KB buffer that
		/// InternalUpdateCompression reads into.
		/// </summary>
		protected internal void InternalCompress()
		{
			SBUtils.__Global.CheckLicenseKey(11);
			if (!SBUtils.__Global.SwSPackageIncluded(6))
			{
				throw new EElLicenseError("Your ZalreNo license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			}

			SBUtils.__Global.SetLength(ref FBuffer, 64 * 1024);
			// Rewriting the same archive starts at offset 0; any other destination keeps whatever
			// lies before its current position.
			if (FSameArchive)
			{
				FOutputStreamBeginOffset = 0;
				FOutputStream.Seek(0, SeekOrigin.Begin);
			}
			else
			{
				FOutputStreamBeginOffset = (ulong)FOutputStream.Position;
			}

			InternalBeginCompression();
			try
			{
				// Runs until FProcessed reaches FFileSize; with FFileSize 0 no block is read, so
				// empty input produces only header and trailer.
				while (FFileSize >= 0 && FProcessed < (ulong)FFileSize)
				{
					InternalUpdateCompression();
				}
			}
			finally
			{
				// Placed in finally so units are finalized and the trailer written even when a
				// read fails or progress is cancelled.
				InternalFinishCompression();
			}

			// Cuts off anything after the trailer, which matters when older, longer content is
			// overwritten in place; it does not run if an exception propagated.
			FOutputStream.SetLength(FOutputStream.Position);
		}

		/// <summary>
		/// FInputStream, rewound to 0, wins over event handlers. If neither exists, Stream stays
		/// null and InternalBeginCompression throws. Neither source is treated as owned.
		/// </summary>
		protected internal void DoCompressionStreamNeeded(ref Stream Stream)
		{
			Stream = null;
			if (FInputStream != null)
			{
				FOwnCompressionStream = false;
				Stream = FInputStream;
				Stream.Position = 0;
			}
			else
			if (FOnCompressionStreamNeeded != null)
			{
				FOwnCompressionStream = false;
				FOnCompressionStreamNeeded(this, ref Stream);
			}
		}

		/// <summary>
		/// Defaults are compression level 6, work factor 30, no streams and a size of 0.
		/// </summary>
		public TElGZipWriter(TSBComponentBase AOwner) : base(AOwner)
		{
			FNewArchive = false;
			FInputStream = null;
			FOutputStream = null;
			FOwnOutputStream = false;
			FCompressionStream = null;
			FOwnCompressionStream = false;
			FOnCompressionStreamNeeded = null;
			FFileSize = 0;
			FCompressionLevel = 6;
			FWorkFactor = 30;
		}
		public TElGZipWriter() : this(null)
		{
		}

		/// <summary>
		/// Drops the output and compression stream references without closing them, leaving
		/// disposal to their owners.
		/// </summary>
		public override void Destroy()
		{
			FOutputStream = null;
			FCompressionStream = null;
			base.Destroy();
		}


		/// <summary>
		/// This method initiates creation of new archive.
		/// </summary>
		public void CreateArchive()
		{
			SBUtils.__Global.CheckLicenseKey(11);
			if (!SBUtils.__Global.SwSPackageIncluded(6))
			{
				throw new EElLicenseError("Your ZalreNo license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			}

			if (SBUtils.__Global.GetTimeLen() != 1)
			{
				SBArcBase.__Global.TickCounter();
			}

			// A new archive is marked opened with fresh default attributes and no streams, so it
			// can only be compressed to an explicit file or stream.
			FNewArchive = true;
			FOpened = true;
			FOwnOutputStream = false;
			FInputStream = null;
			FOutputStream = null;
			FAttributes = new TElGZipFileAttributes();
		}

		/// <summary>
		/// This method open existing archive with specified filename.
		/// </summary>
		/// <param name="FileName">Filename</param>
		/// <param name="ReadOnly">Read-only flag</param>
		public override void Open(string FileName, bool ReadOnly)
		{
			base.Open(FileName, ReadOnly);
			// Drops any input left from an earlier Add; the reference is cleared, not freed.
			FInputStream = null;
		}

		/// <summary>
		/// This method open the archive specified by source stream
		/// </summary>
		/// <param name="Stream">Source stream that contains archive.</param>
		public override void Open(Stream Stream)
		{
			base.Open(Stream);
			FInputStream = null;
		}

		/// <summary>
		/// This method adds file to the archive.
		/// </summary>
		/// <param name="FileName">Virtual filename</param>
		public bool Add(string FileName)
		{
			int result, action;
			SBCustomFSAdapter.TElCustomFileSystemAdapter adapter;
			SBCustomFSAdapter.TElVFSEntryInformation info;
			Stream fileStream;
			string fileSystem;
			bool added = false;
			// An archive holds one file, so existing input or a work stream goes to the
			// user-action handler. 4097, the value it starts with, returns false; 4098 throws;
			// 4099 continues and replaces the input; any other value throws.
			if (FInputStream != null || FWorkStream != null)
			{
				action = 4097;
				DoUserActionNeeded(4101, "Archive already contain a file", ref action);
				if (action == 4098)
				{
					throw new EElGZipError("Archive already contain a file");
				}

				if (action == 4097)
				{
					return added;
				}
				else
				if (action != 4099)
				{
					throw new EElGZipError("Invalid action requested");
				}
			}

			adapter = CurrentFSAdapter();
			if (adapter.FileExists(FileName))
			{
				// The file is read through the adapter and copied into a new memory stream, so the
				// adapter's stream is freed at once and FInputStream stays readable until Close.
				fileStream = new MemoryStream();
				object obj;
				try
				{
					result = adapter.GetFileStream(FileName, 1u, SBCustomFSAdapter.TSBFileShareMode.fsmShareRead, ref fileStream);
					FInputStream = new MemoryStream();
					SBStreams.__Global.CopyStream(fileStream, FInputStream, 0, fileStream.Length, true);
					FInputStream.Position = 0;
				}
				finally
				{
					obj = fileStream;
					SBUtils.__Global.FreeAndNil(ref obj);
					fileStream = (Stream)obj;
				}
				if (result != 0)
				{
					SBCustomFSAdapter.__Global.RaiseVFSAdapterError(result, FileName);
				}

				// The modification time comes from the adapter's entry information; if that lookup
				// fails, Add throws "Invalid path".
				info = new SBCustomFSAdapter.TElVFSEntryInformation();
				try
				{
					if (adapter.GetEntryInformation(FileName, info) != 0)
					{
						throw new EElGZipError("Invalid path");
					}

					FAttributes.ModifyTime = info.DateModified;
				}
				finally
				{
					obj = info;
					SBUtils.__Global.FreeAndNil(ref obj);
					info = (SBCustomFSAdapter.TElVFSEntryInformation)obj;
				}
				// Only the last path component is stored as the gzip name; when it is empty, the
				// name and HasName are left as they were.
				if (SBStrUtils.__Global.PathLastComponent(FileName) != "")
				{
					FAttributes.FileName = SBStrUtils.__Global.PathLastComponent(FileName);
					FAttributes.HasName = true;
				}

				FAttributes.FileSize = FInputStream.Length;
				// The file system code follows the name returned for the path's first component:
				// FAT or FAT32 gives 0, NTFS gives 11, anything else 255.
				fileSystem = GetFileSystemName(SBStrUtils.__Global.ZipPathFirstComponent(FileName));
				if (fileSystem == "FAT" || fileSystem == "FAT32")
				{
					FAttributes.FileSystemCode = 0;
				}
				else
				if (fileSystem == "NTFS")
				{
					FAttributes.FileSystemCode = 11;
				}
				else
				{
					FAttributes.FileSystemCode = 255;
				}

				FFileSize = FInputStream.Length;
			}
			else
			{
				throw new EElGZipError("Invalid path");
			}

			return true;
		}

		/// <summary>
		/// This method add file stream to archive
		/// </summary>
		/// <param name="Stream">File stream</param>
		/// <param name="FileName">Filename</param>
		public bool Add(Stream Stream, string FileName = "")
		{
			int action;
			bool added = false;
			if (FInputStream != null || FWorkStream != null)
			{
				action = 4097;
				DoUserActionNeeded(4101, "Archive already contain a file"
					, ref action);
				if (action == 4098)
				{
					throw new EElGZipError("Archive already contain a file");
				}

				if (action == 4097)
				{
					return added;
				}
				else
				if (action != 4099)
				{
					throw new EElGZipError("Invalid action requested");
				}
			}

			// Copies the caller's stream into a new memory stream, so the caller keeps its own
			// stream. The modification time is left unchanged and the file system code is fixed at
			// 11.
			FInputStream = new MemoryStream();
			SBStreams.__Global.CopyStream(Stream, FInputStream, 0, Stream.Length, true);
			FInputStream.Position = 0;
			if (SBStrUtils.__Global.PathLastComponent(FileName) != "")
			{
				FAttributes.FileName = SBStrUtils.__Global.PathLastComponent(FileName);
				FAttributes.HasName = true;
			}

			FAttributes.FileSize = FInputStream.Length;
			FAttributes.FileSystemCode = 11;
			FFileSize = FInputStream.Length;
			return true;
		}

		/// <summary>
		/// This method compress file and write the result to stream 'Destination'. 
		/// </summary>
		/// <param name="Destination">Destination stream.</param>
		public virtual void Compress(Stream Destination)
		{
			if (SBUtils.__Global.GetTimeLen() != 1)
			{
				SBArcBase.__Global.TickCounter();
			}

			// A null destination, or the archive's own work stream, means rewriting in place. That
			// is allowed only for an opened archive not created by CreateArchive.
			if (Object.ReferenceEquals(Destination, null) || FWorkStream == Destination)
			{
				if (!FOpened)
				{
					throw new EElGZipFatalError("Archive is not opened");
				}

				if (NewArchive)
				{
					throw new EElGZipFatalError("For the new archive must be specified file or stream"
						);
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
				InternalCompress();
			}
			finally
			{
				// The output reference is cleared but the stream is never closed, because it
				// belongs to the caller or to the archive.
				FOutputStream = null;
			}
		}

		/// <summary>
		/// This method compress file and write the result to file named 'Destinatioin'. 
		/// </summary>
		/// <param name="Destination">Destination file</param>
		public virtual void Compress(string Destination)
		{
			int action = 0;
			if (SBUtils.__Global.GetTimeLen() != 1)
			{
				SBArcBase.__Global.TickCounter();
			}

			int result;
			SBCustomFSAdapter.TElCustomFileSystemAdapter adapter = CurrentFSAdapter();
			// A null or empty name means rewriting in place, with the same checks as the stream
			// overload.
			if ((Destination ?? "").Length == 0)
			{
				if (!FOpened)
				{
					throw new EElGZipFatalError("Archive is not opened");
				}

				if (NewArchive)
				{
					throw new EElGZipFatalError("For the new archive must be specified file or stream"
						);
				}

				FSameArchive = true;
				FOutputStream = FWorkStream;
			}
			else
			{
				FSameArchive = false;
				// An existing file goes to the handler with code 4098, and only a reply of 4097
				// continues. Because action starts at 0, a handler that leaves it unchanged leads
				// to "Invalid action requested".
				if (adapter.FileExists(Destination))
				{
					DoUserActionNeeded(4098, "File already exists", ref action);
					if (action == 4098)
					{
						throw new EElGZipFatalError("File already exists");
					}

					if (action != 4097)
					{
						throw new EElGZipFatalError("Invalid action requested");
					}
				}

				// The destination is opened exclusively through the adapter, and the writer owns
				// the resulting stream.
				result = adapter.GetFileStream(Destination, 4u, SBCustomFSAdapter.TSBFileShareMode.fsmExclusive, ref FOutputStream);
				if (result != 0)
				{
					SBCustomFSAdapter.__Global.RaiseVFSAdapterError(result, Destination);
				}

				FOwnOutputStream = true;
			}

			try
			{
				InternalCompress();
			}
			finally
			{
				// Only a file opened above is closed and freed; the archive's work stream stays
				// open.
				if (!FSameArchive)
				{
					FOutputStream.Close();
					object obj = FOutputStream;
					SBUtils.__Global.FreeAndNil(ref obj);
					FOutputStream = (Stream)obj;
				}
			}
		}

		/// <summary>
		/// This method compress file and write the result to archive.
		/// </summary>
		public virtual void Compress()
		{
			// Delegates to the stream overload with null, which selects rewriting the opened
			// archive in place.
			Compress((Stream)null);
		}

		/// <summary>
		/// This method closes the opened archive. 
		/// </summary>
		public override void Close()
		{
			base.Close();
			FNewArchive = false;
			// Frees the in-memory input made by Add, so a later Add on this writer starts without
			// the existing-file prompt from this input.
			if (FInputStream != null)
			{
				object obj = FInputStream;
				SBUtils.__Global.FreeAndNil(ref obj);
				FInputStream = (Stream)obj;
			}
		}

		public bool NewArchive
		{
			get
			{
				return FNewArchive;
			}
		}

		public long FileSize
		{
			get
			{
				return FFileSize;
			}
		}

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

		public uint WorkFactor
		{
			get
			{
				return FWorkFactor;
			}
			set
			{
				FWorkFactor = value;
			}
		}

		/// <summary>
		/// This event is occurring when the component is going to compress the data, and no
		/// input stream is set. Should return the stream with the data to be compressed.
		/// </summary>
		public event TSBGZipCompressionStreamNeededEvent OnCompressionStreamNeeded
		{
			add
			{
				FOnCompressionStreamNeeded = Delegate.Combine(FOnCompressionStreamNeeded, value)
					 as TSBGZipCompressionStreamNeededEvent;
			}
			remove
			{
				FOnCompressionStreamNeeded = Delegate.Remove(FOnCompressionStreamNeeded, value) as
					 TSBGZipCompressionStreamNeededEvent;
			}
		}

		#region TElGZipWriter.MetaClass

		new public class MetaClass : TElGZipReader.MetaClass
		{
			internal static readonly MetaClass fInstance;
			public MetaClass()
			{
			}
			
			public static MetaClass Instance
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
					return typeof(TElGZipWriter);
				}
			}
			
			static MetaClass()
			{
				fInstance = new MetaClass();
			}

			public override Object @new(TSBComponentBase AOwner)
			{
				return new TElGZipWriter(AOwner);
			}

			public new Object @new()
			{
				return new TElGZipWriter();
			}
		}

		#endregion

		#region overrides

		public override TElBaseArchive.MetaClass GetMetaClass()
		{
			return MetaClass.fInstance;
		}

		#endregion

		/// <summary>
		/// Returns "NTFS" whatever disk name is passed.
		/// </summary>
		string GetFileSystemName(string ADisk)
		{
			return "NTFS";
		}

	}

} // namespace SBArcGZip
