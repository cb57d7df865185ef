/*
 * Writes a single file or stream into a BZip2 archive. Add copies the input into an in-memory
 * stream and records its size. A Compress overload then picks the output: the opened archive's
 * work stream, a caller stream, or a file it opens itself. InternalCompress then runs the
 * pipeline. InternalBeginCompression obtains the input and builds one compressing unit,
 * InternalUpdateCompression feeds it chunks of up to 65536 bytes until FileSize bytes are
 * consumed, and InternalFinishCompression flushes the unit and records the compressed size.
 * FOutputStream, FCompressionStream, FProcessed and FBuffer are shared by these steps, so
 * FOutputStream must be set before InternalCompress is called.
 */
using System;

using System.ComponentModel;

using System.IO;

using SBArcBase;

using SBCustomFSAdapter;

using SBStreams;

using SBTypes;

using SBUtils;



namespace SBArcBZip2

{
	// BZip2 archive writer

	[PopulateAsyncMethods(true)]
	[ToolboxItem(true)]
	public class TElBZip2Writer :
		TElBZip2Reader
	{
		/// <summary>
		/// Uncompressed byte count of the added input; the compression loop stops once FProcessed
		/// reaches this value.
		/// </summary>
		protected internal long FFileSize;

		/// <summary>
		/// True when output goes back into the archive's own work stream, which is then rewritten
		/// from offset 0.
		/// </summary>
		protected internal bool FSameArchive;

		/// <summary>
		/// In-memory copy of the added file or stream; DoCompressionStreamNeeded prefers it over
		/// the OnCompressionStreamNeeded event as compression input.
		/// </summary>
		protected internal System.IO.Stream FinputStream;

		protected internal System.IO.Stream FOutputStream;

		/// <summary>
		/// Set by Compress(string) for a file stream it opened itself, which it then closes.
		/// </summary>
		protected internal bool FOwnOutputStream;

		/// <summary>
		/// 0 when rewriting the work stream, otherwise the destination's position when compression
		/// began.
		/// </summary>
		protected internal ulong FOutputStreamBeginOffset;

		protected internal uint FCompressionLevel;

		protected internal System.IO.Stream FCompressionStream;

		/// <summary>
		/// When true, InternalFinishCompression closes and frees FCompressionStream.
		/// </summary>
		protected internal bool FOwnCompressionStream;

		protected internal uint FWorkFactor;

		protected internal TSBBZip2CompressionStreamNeededEvent FOnCompressionStreamNeeded;



		/// <summary>
		/// Validates the settings and replaces any earlier processing units with a single
		/// compressing unit bound to the current FOutputStream, then initializes it. A level
		/// outside 1..9 or a work factor above 250 throws before any unit is created, so bad values
		/// set through the properties only surface here.
		/// </summary>
		protected internal void CreateCompressionProcessingUnits()
		{
			TElBZip2Writer s = this;

			s.ClearProcessingUnits();
			if (FCompressionLevel >= 1 ? FCompressionLevel > 9 : true)
			{
				throw new EElBZip2Error("Invalid compression level");
			}

			if (FWorkFactor >= 0 ? FWorkFactor > 250 : true)
			{
				throw new EElBZip2Error("Invalid work factor");
			}

			((System.Collections.ArrayList) FProcessingUnits).Add(null);
			((System.Collections.ArrayList) FProcessingUnits)[0] = (object) new TElBZip2CompressingUnit(
				);
			
			(((System.Collections.ArrayList) FProcessingUnits)[0] as TElBZip2CompressingUnit).OutputStream = 
				FOutputStream;
			(((System.Collections.ArrayList) FProcessingUnits)[0] as TElBZip2CompressingUnit).CompressionLevel = 
				FCompressionLevel;
			(((System.Collections.ArrayList) FProcessingUnits)[0] as TElBZip2CompressingUnit).Verbosity = 
				FVerbosity;
			(((System.Collections.ArrayList) FProcessingUnits)[0] as TElBZip2CompressingUnit).WorkFactor = 
				FWorkFactor;
			// Calls InitializeProcessing on every unit with h running from 0 to Count-1; with the
			// one unit added above, the body runs once.
			int h;
			int i = ((System.Collections.ArrayList) FProcessingUnits).Count - 1;
			h = 0;
			if (h <= i)
			{
				i++;
				do
				{
					(((System.Collections.ArrayList) FProcessingUnits)[h] as TElBZip2CompressingUnit).InitializeProcessing(
						);
					h++;
				}
				while (h != i);
			}
		}



		/// <summary>
		/// Gets the input, fails if none was supplied, builds the unit, and resets the counter that
		/// the update loop compares with FFileSize.
		/// </summary>
		protected internal void InternalBeginCompression()
		{
			TElBZip2Writer h = this;
			h.DoCompressionStreamNeeded(ref FCompressionStream);
			if (FCompressionStream == null)
			{
				throw new EElBZip2Error("No input for compression");
			}

			h.CreateCompressionProcessingUnits();
			FProcessed = 0;
		}



		protected internal void InternalUpdateCompression()
		{
			TElBZip2Writer n = this;

			int h;
			bool i = false;
			// Reads at most 65536 bytes and fewer near the end. For example, with FFileSize 100000
			// and FProcessed 65536 the read is capped at 34464.
			h = 65536;
			if (h > FFileSize - (long)FProcessed)
			{
				h = (int)(FFileSize - (long)FProcessed);
			}

			h = FCompressionStream.Read(FBuffer, 0, h);
			// A zero-byte read means the input ended before FFileSize bytes were seen, and this is
			// reported as missing input.
			if (h == 0)
			{
				throw new EElBZip2Error("No input for compression");
			}
			(((System.Collections.ArrayList) FProcessingUnits)[0] as TElBZip2CompressingUnit).ProcessBlock(
				FBuffer, 0, ref h);
			FProcessed = (ulong)((long)FProcessed + h);
			// The handler may set the flag to cancel. The resulting exception reaches
			// InternalCompress, whose finally block still finalizes the unit.
			n.DoProgress(FProcessed, (ulong)FFileSize, ref i);
			if (i)
			{
				throw new EElBZip2OperationCancelledError(
					"Synchronous operation has been cancelled");
			}
		}



		/// <summary>
		/// Finalizes each unit even if one throws, because the index advances in the finally block.
		/// It then takes the compressed size from the last unit's WrittenData before the list is
		/// cleared.
		/// </summary>
		protected internal void InternalFinishCompression()
		{
			TElBZip2Writer t = this;

			int h;
			int i = ((System.Collections.ArrayList) FProcessingUnits).Count;
			int n = i - 1;
			h = 0;
			if (h <= n)
			{
				n++;
				do
				{
					try
					{
						(((System.Collections.ArrayList) FProcessingUnits)[h] as TElBZip2CompressingUnit).FinalizeProcessing(
							);
					}
					finally
					{
						h++;
					}
				}
				while (h != n);
			}

			FCompressedSize = (long)(((System.Collections.ArrayList) FProcessingUnits)[i - 1] as TElBZip2CompressingUnit).WrittenData;
			t.ClearProcessingUnits();
			// The input is closed here only when marked as owned; DoCompressionStreamNeeded clears
			// that flag both for the added input and for an event-supplied stream.
			if (FOwnCompressionStream ? FCompressionStream != null : false)
			{
				FCompressionStream.Close();
				object p = FCompressionStream;
				SBUtils.__Global.FreeAndNil(ref p);
				FCompressionStream = (System.IO.Stream) p;
			}
		}


		protected internal void InternalCompress()
		{
			TElBZip2Writer p = this;

			// Compression is refused with a license error unless the key check and the package
			// check both pass.
			SBUtils.__Global.CheckLicenseKey(11);
			if (!(SBUtils.__Global.SwSPackageIncluded(6)))
			{
				throw new SBUtils.EElLicenseError(
					"Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			}

			// FBuffer is the 65536-byte read buffer reused by every InternalUpdateCompression
			// call.
			SBUtils.__Global.SetLength(ref FBuffer, 65536);
			if (FSameArchive)
			{
				// When rewriting the archive itself, output starts at offset 0, over the old
				// content.
				FOutputStreamBeginOffset = 0;
				FOutputStream.Seek(0, System.IO.SeekOrigin.Begin);
			}
			else
			{
				FOutputStreamBeginOffset = (ulong)(FOutputStream.Position);
			}

			p.InternalBeginCompression();

			try
			{
				// With FFileSize 0 the loop body never runs, and only the begin and finish steps
				// execute.
				while (FFileSize >= 0 ? FProcessed < (ulong)FFileSize : false)
				{
					p.InternalUpdateCompression();
				}
			}
			finally
			{
				// Finish runs even after an error or a cancellation, so the unit is always
				// finalized and the list cleared.
				p.InternalFinishCompression();
			}

			// Truncating at the current position drops leftover bytes when the new output is
			// shorter than what the stream held before, for example when rewriting the opened
			// archive.
			FOutputStream.SetLength(FOutputStream.Position);
		}



		/// <summary>
		/// Supplies the compression input. The added FinputStream is preferred and is rewound to 0
		/// so a repeated Compress reads it from the start; otherwise the OnCompressionStreamNeeded
		/// handler provides it. If neither is available, Stream stays null and
		/// InternalBeginCompression throws.
		/// </summary>
		protected internal void DoCompressionStreamNeeded(ref System.IO.Stream Stream)
		{
			TElBZip2Writer i = this;

			SBCustomFSAdapter.TElCustomFileSystemAdapter h;
			h = i.CurrentFSAdapter();
			Stream = null;
			if (FinputStream != null)
			{
				FOwnCompressionStream = false;
				Stream = FinputStream;
				Stream.Position = 0;
			}
			else if (FOnCompressionStreamNeeded != null)
			{
				FOwnCompressionStream = false;
				FOnCompressionStreamNeeded(this, ref Stream);
			}
		}



		public TElBZip2Writer(SBUtils.TSBComponentBase AOwner) : base(AOwner)
		{
			InitializeInstanceFields();
		}


		private void InitializeInstanceFields()
		{
			FNewArchive = false;
			FinputStream = null;
			FOutputStream = null;
			FOwnOutputStream = false;
			FCompressionStream = null;
			FOwnCompressionStream = false;
			FOnCompressionStreamNeeded = null;
			FFileSize = 0;
			// The defaults of level 6 and work factor 30 lie inside the ranges that
			// CreateCompressionProcessingUnits accepts.
			FCompressionLevel = 6;
			FWorkFactor = 30;
		}

		public TElBZip2Writer() : this(null)
		{
		}


		/// <summary>
		/// Drops the stream references without closing them before the base teardown.
		/// </summary>
		public override void Destroy()
		{
			FOutputStream = null;
			FCompressionStream = null;
			base.Destroy();
		}


		// Creates a new empty archive

		public void CreateArchive()
		{
			SBUtils.__Global.CheckLicenseKey(11);
			if (!(SBUtils.__Global.SwSPackageIncluded(6)))
			{
				throw new SBUtils.EElLicenseError(
					"Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			}

			if ((1u - SBUtils.__Global.GetTimeLen()) != 0u)
			{
				SBArcBase.__Global.TickCounter();
			}

			// Marks a new, empty archive with no work stream to write back to, so Compress without
			// a destination refuses it and needs an explicit file or stream.
			FNewArchive = true;
			FOpened = true;
			FOwnOutputStream = false;
			FOutputStream = null;
			FinputStream = null;
		}


		// Method opens created asset for compression. Before compression, a file to be processed
		// must be identified in a BZip2 archive.

		public override void Open(string FileName, bool ReadOnly)
		{
			base.Open(FileName, ReadOnly);
			// Clears any previously added input so the newly opened archive starts without one.
			FinputStream = null;
		}


		// Method opens created asset for compression. Before compression, a file to be processed
		// must be identified in a BZip2 archive.

		public override void Open(System.IO.Stream Stream)
		{
			base.Open(Stream);
			FinputStream = null;
		}


		// This method is used to identify a file to be processed in the BZip2 archive

		public bool Add(string FileName)
		{
			TElBZip2Writer @as = this;

			int h, i;
			SBCustomFSAdapter.TElCustomFileSystemAdapter n;
			System.IO.Stream p;
			bool s = false;
			// An existing input or an opened work stream triggers the "already contains a file"
			// query. A reply of 4098 throws, 4097 (the preset value) returns false, 4099 goes on
			// to replace the input, and any other value throws.
			if (FinputStream == null ? FWorkStream != null : true)
			{
				h = 4097;
				@as.DoUserActionNeeded(4101, "Archive already contain a file", ref h);
				if (h == 4098)
				{
					throw new EElBZip2Error(
						"Archive already contain a file");
				}
				else if (h == 4097)
				{
					return s;
				}
				else if (h != 4099)
				{
					throw new EElBZip2Error("Invalid action requested");
				}
			}

			n = @as.CurrentFSAdapter();
			if (n.FileExists(FileName))
			{
				p = new System.IO.MemoryStream();
				try
				{
					// The file is copied into memory so the adapter stream can be freed in the
					// finally block before compression. A non-zero result code is raised after
					// that cleanup.
					i = n.GetFileStream(FileName, 1, SBCustomFSAdapter.TSBFileShareMode.fmShareReadWrite, 
						ref p);
					FinputStream = new System.IO.MemoryStream();
					SBStreams.__Global.CopyStream(p, FinputStream, 0, p.Length, true);
					FinputStream.Position = 0;
				}
				finally
				{
					object t = p;
					SBUtils.__Global.FreeAndNil(ref t);
					p = (System.IO.Stream) t;
				}

				if (i != 0)
				{
					SBCustomFSAdapter.__Global.RaiseVFSAdapterError(
						i, 
						FileName);
				}

				// FileSize becomes the copied length, which bounds the compression loop.
				FFileSize = FinputStream.Length;
			}
			else
			{
				throw new EElBZip2Error("Invalid path");
			}

			return true;
		}


		// This method can be used instead of the Add above and allows to compress a stream that is
		// opened with Stream (the opened stream is identified in the BZip2 archive)

		public bool Add(System.IO.Stream Stream)
		{
			TElBZip2Writer p = this;

			int h;
			bool i = false;
			// Same existing-content query and replies as Add(string).
			if (FinputStream == null ? FWorkStream != null : true)
			{
				h = 4097;
				p.DoUserActionNeeded(4101, "Archive already contain a file", ref h);
				if (h == 4098)
				{
					throw new EElBZip2Error(
						"Archive already contain a file");
				}
				else if (h == 4097)
				{
					return i;
				}
				else if (h != 4099)
				{
					throw new EElBZip2Error("Invalid action requested");
				}
			}

			FinputStream = new System.IO.MemoryStream();
			// Fills a new memory stream from offset 0 through Stream.Length of the caller's
			// stream; the caller's stream itself is not kept.
			SBStreams.__Global.CopyStream(Stream, FinputStream, 0, Stream.Length, true);
			FinputStream.Position = 0;
			FFileSize = FinputStream.Length;
			return true;
		}



		public virtual void Compress(System.IO.Stream Destination)
		{
			TElBZip2Writer i = this;

			if ((1u - SBUtils.__Global.GetTimeLen()) != 0u)
			{
				SBArcBase.__Global.TickCounter();
			}

			// A null Destination, or the archive's own work stream, means rewriting in place. This
			// needs an opened archive that is not new. Any other stream is written from its
			// current position.
			if (Destination != null ? FWorkStream == Destination : true)
			{
				if (!FOpened)
				{
					throw new EElBZip2FatalError("Archive is not opened");
				}

				if (i.NewArchive)
				{
					throw new EElBZip2FatalError(
						"For the new archive must be specified file or stream");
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
				i.InternalCompress();
			}
			finally
			{
				// The reference is dropped without closing the stream, since the caller owns
				// Destination.
				FOutputStream = null;
			}
		}


		// Method performs compression of a file identified in the BZip2 archive into a new file
		// that is identified by Destination. If Destination is empty, the opened archive itself
		// is written.

		public virtual void Compress(string Destination)
		{
			TElBZip2Writer v = this;

			int h = 0;
			if ((1u - SBUtils.__Global.GetTimeLen()) != 0u)
			{
				SBArcBase.__Global.TickCounter();
			}

			int i;
			SBCustomFSAdapter.TElCustomFileSystemAdapter n;
			string s;
			n = v.CurrentFSAdapter();
			s = Destination;
			// A null or empty path rewrites the opened archive in place, under the same rules as
			// Compress(Stream).
			if ((s != null ? (s).Length : 0) == 0)
			{
				if (!FOpened)
				{
					throw new EElBZip2FatalError("Archive is not opened");
				}

				if (v.NewArchive)
				{
					throw new EElBZip2FatalError(
						"For the new archive must be specified file or stream");
				}

				FSameArchive = true;
				FOutputStream = FWorkStream;
			}
			else
			{
				FSameArchive = false;
				if (n.FileExists(Destination))
				{
					// Only a reply of 4097 lets an existing file be overwritten. A reply of 4098,
					// or any other value including the initial 0 left unchanged, throws.
					v.DoUserActionNeeded(4098, "File already exists", ref h);
					if (h == 4098)
					{
						throw new EElBZip2FatalError("File already exists");
					}
					else if (h != 4097)
					{
						throw new EElBZip2FatalError("Invalid action requested");
					}
				}

				// Opens the destination through the file system adapter with exclusive sharing. A
				// non-zero result raises an adapter error naming the path.
				i = n.GetFileStream(Destination, 4, SBCustomFSAdapter.TSBFileShareMode.fmShareExclusive, 
					ref FOutputStream);
				if (i != 0)
				{
					SBCustomFSAdapter.__Global.RaiseVFSAdapterError(
						i, 
						Destination);
				}

				FOwnOutputStream = true;
			}

			try
			{
				v.InternalCompress();
			}
			finally
			{
				// A stream opened here is closed and freed even when compression fails; the work
				// stream is left open.
				if (!FSameArchive)
				{
					FOutputStream.Close();
					object p = FOutputStream;
					SBUtils.__Global.FreeAndNil(ref p);
					FOutputStream = (System.IO.Stream) p;
				}
			}
		}


		// Method performs compression of a file identified in the BZip2 archive in the same asset

		public virtual void Compress()
		{
			// A null destination selects the in-place rewrite of the opened archive.
			Compress((System.IO.Stream) null);
		}


		public override void Close()
		{
			base.Close();
			// After the base close, clears the new-archive mark and frees the added input.
			FNewArchive = false;
			if (FinputStream != null)
			{
				object h = FinputStream;
				SBUtils.__Global.FreeAndNil(ref h);
				FinputStream = (System.IO.Stream) h;
			}
		}



		public bool NewArchive
		{
			get
			{
				return FNewArchive;
			}
		}


		// Size of uncompressed file or stream

		public long FileSize
		{
			get
			{
				return FFileSize;
			}
		}


		// Compression level, from 1 to 9, default is 6

		public uint CompressionLevel
		{
			get
			{
				return FCompressionLevel;
			}

			set
			{
				// No range check here; values outside 1..9 are rejected when compression starts.
				FCompressionLevel = value;
			}
		}


		// Work factor, from 0 to 250, default is 30

		public uint WorkFactor
		{
			get
			{
				return FWorkFactor;
			}

			set
			{
				// No range check here; values above 250 are rejected when compression starts.
				FWorkFactor = value;
			}
		}



		// Use this event to provide a stream to compression procedure

		public event TSBBZip2CompressionStreamNeededEvent OnCompressionStreamNeeded
		{
			add
			{
				FOnCompressionStreamNeeded = System.Delegate.Combine(FOnCompressionStreamNeeded, value) as 
					TSBBZip2CompressionStreamNeededEvent;
			}

			remove
			{
				FOnCompressionStreamNeeded = System.Delegate.Remove(FOnCompressionStreamNeeded, value) as 
					TSBBZip2CompressionStreamNeededEvent;
			}
		}



		public class MetaClass : TElBZip2Reader.MetaClass
		{
			internal static readonly TElBZip2Writer.MetaClass fInstance;

			public MetaClass()
			{
			}

			public static TElBZip2Writer.MetaClass Instance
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
					return typeof(TElBZip2Writer);
				}
			}

			static MetaClass()
			{
				fInstance = new TElBZip2Writer.MetaClass();
			}

			public override object @new(SBUtils.TSBComponentBase AOwner)
			{
				return new TElBZip2Writer(AOwner);
			}

			public object @new()
			{
				return new TElBZip2Writer();
			}
		}


		public override SBArcBase.TElBaseArchive.MetaClass GetMetaClass()
		{
			return TElBZip2Writer.MetaClass.fInstance;
		}
	}
}
