/*
 * Decompresses a single bzip2 source into an output file or a caller's stream, or throws the
 * output away when FDiscardOutput is set. Open attaches the source, either a file opened through
 * the file-system adapter or a caller's stream, and records its length. Extract picks the
 * destination and calls InternalExtract, which runs InternalBeginExtraction, then
 * InternalUpdateExtraction once per 64 KiB chunk, then InternalFinishExtraction, all through one
 * decompressing unit. Any failure other than a cancel or a fatal error goes to OnUserActionNeeded,
 * and its answer decides whether the whole pass is retried, ended quietly or rethrown.
 */
using System;
using System.IO;

using SBUtils;
using SBArcBase;
using SBStrUtils;
using System.ComponentModel;
using SBCustomFSAdapter;
using SBDiskFSAdapter;
using SBTypes;

namespace SBArcBZip2
{
	/// <summary>
	/// The handler may assign the stream that receives decompressed output. If it leaves it null,
	/// InternalBeginExtraction throws "No output stream".
	/// </summary>
	public delegate void TSBBZip2ExtractionStreamNeededEvent(object Sender, ref Stream Stream);
	[PopulateAsyncMethods(true)]
	[ToolboxItem(true)]
	public class TElBZip2Reader : TElBaseArchive
	{

		/// <summary>
		/// Holds the decompressing unit for the current pass. CreateExtractionProcessingUnits fills
		/// it with exactly one unit, and it is cleared again after every attempt.
		/// </summary>
		protected internal TSBDisposableObjectList FProcessingUnits;
		/// <summary>
		/// When set, both Extract overloads throw before doing any work.
		/// </summary>
		protected internal bool FNewArchive;
		protected internal bool FDiscardOutput;
		protected internal bool FIgnoreArchiveErrors;
		/// <summary>
		/// True only when this reader created the output file from FExtractionPath. It then closes
		/// and frees that file after every attempt. Caller and event streams are left open.
		/// </summary>
		protected internal bool FOwnExtractionStream;
		protected internal string FExtractionPath;
		protected internal Stream FExtractionStream;
		/// <summary>
		/// Taken from the source's Length at Open. Each pass reads exactly this many bytes,
		/// starting from position 0.
		/// </summary>
		protected internal long FCompressedSize;
		/// <summary>
		/// Set by CreateExtractionFile when the user chooses to stop. It ends the extraction
		/// without raising an error.
		/// </summary>
		protected internal bool FEndExtract;
		protected internal bool FArchiveCheckFailed;
		protected internal bool FCheckingArchive;
		protected internal uint FVerbosity;
		protected internal bool FSmall;
		protected internal byte[] FBuffer;
		/// <summary>
		/// Counts the compressed bytes consumed in the current pass. It is reset to 0 at the start
		/// of each attempt.
		/// </summary>
		protected internal ulong FProcessed;
		protected internal TSBBZip2ExtractionStreamNeededEvent FOnExtractionStreamNeeded;
		protected internal TSBBzip2ProgressEvent FOnProgress;
		protected internal TSBBzip2UserActionNeededEvent FOnUserActionNeeded;
		protected internal TSBBZip2ArchiveErrorEvent FOnArchiveError;
		protected internal TElCustomFileSystemAdapter FDefaultFSAdapter;
		protected internal TElCustomFileSystemAdapter FFileSystemAdapter;

		/// <summary>
		/// The default disk adapter is used until FileSystemAdapter is assigned.
		/// IgnoreArchiveErrors starts as true.
		/// </summary>
		public TElBZip2Reader(TSBComponentBase AOwner) : base(AOwner)
		{
			
			this.FFileSystemAdapter = null;
			this.FWorkStream = null;
			this.FDiscardOutput = false;
			this.FOwnStream = false;
			this.FOpened = false;
			this.FIsReadOnly = false;
			this.FOnProgress = null;
			this.FProcessingUnits = new TSBDisposableObjectList();
			this.FDefaultFSAdapter = new TElDiskFileSystemAdapter();
			this.FCompressedSize = 0;
			this.FVerbosity = 0;
			this.FSmall = false;
			this.FIgnoreArchiveErrors = true;
			this.FExtractionPath = "";
			this.FExtractionStream = null;
			this.FOnExtractionStreamNeeded = null;
			this.FOnUserActionNeeded = null;	
			this.FCheckingArchive = false;
			this.FArchiveCheckFailed = false;
		}

		public TElBZip2Reader() : this(null)
		{
		}
		
		public override void Destroy()
		{
			// Closing comes first so that an owned source stream is released before the adapter
			// that opened it is freed.
			if (Opened)
				Close();
			
			object TempObject = FProcessingUnits;
			SBUtils.__Global.FreeAndNil(ref TempObject);
			FProcessingUnits = (TSBDisposableObjectList) TempObject;
			
			TempObject = FDefaultFSAdapter;
			SBUtils.__Global.FreeAndNil(ref TempObject);
			FDefaultFSAdapter = (TElCustomFileSystemAdapter) TempObject;
			
			SBUtils.__Global.ReleaseArray(ref FBuffer);
			SBUtils.__Global.ReleaseString(ref FExtractionPath);
			
			// The adapter assigned through FileSystemAdapter belongs to the caller and is only
			// released from this reader here.
			FFileSystemAdapter = null;

			FExtractionStream = null;
			base.Destroy();
		}
		
		public override void Open(string FileName, bool ReadOnly)
		{
			SBUtils.__Global.CheckLicenseKey(11);
			if (!SBUtils.__Global.SwSPackageIncluded(6)) {
				throw new EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			}
			if (!0.Equals((int) (SBUtils.__Global.GetTimeLen() - 1)))
			{
				SBArcBase.__Global.TickCounter();
			}
			
			int TempError;
			TElCustomFileSystemAdapter VFSAdapter = CurrentFSAdapter();
			// ReadOnly selects the access and share modes passed to the adapter. A nonzero error
			// code is raised as an adapter error that names the file.
			if (ReadOnly)
			{
				TempError = VFSAdapter.GetFileStream(FileName, 1u, (TSBFileShareMode) 2, ref FWorkStream);
				if (TempError != 0)
				{
					SBCustomFSAdapter.__Global.RaiseVFSAdapterError(TempError, FileName);
				}
			}
			else
			{
				TempError = VFSAdapter.GetFileStream(FileName, 3u, (TSBFileShareMode) 0, ref FWorkStream);
				if (TempError != 0)
				{
					SBCustomFSAdapter.__Global.RaiseVFSAdapterError(TempError, FileName);
				}
			}
			// Length is read once here. Extraction reads this many bytes even if the file changes
			// later.
			FCompressedSize = FWorkStream.Length;
			FIsReadOnly = ReadOnly;
			FOwnStream = true;
			FOpened = true;
		}
		
		/// <summary>
		/// The caller keeps ownership, so Close leaves this stream open. Extraction rewinds it to 0
		/// and reads Length bytes, so it must be seekable and hold only the bzip2 data.
		/// </summary>
		public override void Open(Stream Stream)
		{
			SBUtils.__Global.CheckLicenseKey(11);
			if (!SBUtils.__Global.SwSPackageIncluded(6)) {
				throw new EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			}
			if (!0.Equals((int) (SBUtils.__Global.GetTimeLen() - 1)))
			{
				SBArcBase.__Global.TickCounter();
			}
			FWorkStream = Stream;
			FCompressedSize = FWorkStream.Length;
			FIsReadOnly = false;
			FOwnStream = false;
			FOpened = true;
		}
		
		public override void Close()
		{
			if (!FOpened)
				return;
			
			if (FOwnStream)
			{
				FWorkStream.Close();
				FWorkStream = null;
				FOwnStream = false;
			}
			FOpened = false;
			// CloseAllFiles runs on whichever adapter is current at close time, which may differ
			// from the one that opened the source.
			CurrentFSAdapter().CloseAllFiles();
		}
		
		/// <summary>
		/// The user's handler decides TryContinue. Without a handler, IgnoreArchiveErrors decides
		/// it.
		/// </summary>
		protected internal void Bzip2ArchiveError(object Sender, int ErrorCode, string ErrorMessage, ref bool TryContinue)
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
		
		protected internal void ClearProcessingUnits()
		{
			FProcessingUnits.Clear();
		}
		
		/// <summary>
		/// Reads FExtractionStream, FVerbosity and FSmall, so it must run after the output stream
		/// is settled. Setting changes later have no effect on the current pass.
		/// </summary>
		protected internal void CreateExtractionProcessingUnits()
		{
			ClearProcessingUnits();
			FProcessingUnits.Add(null);
			FProcessingUnits[0] = new TElBZip2DecompressingUnit();
			(FProcessingUnits[0] as TElBZip2DecompressingUnit).OutputStream = FExtractionStream;
			(FProcessingUnits[0] as TElBZip2DecompressingUnit).Verbosity = FVerbosity;
			(FProcessingUnits[0] as TElBZip2DecompressingUnit).Small = FSmall;
			for (int i = 0; i <= FProcessingUnits.Count - 1; i ++) {
				(FProcessingUnits[i] as TElBZip2DecompressingUnit).InitializeProcessing();
			}
		}
		
		protected internal void InternalBeginExtraction(bool Discard)
		{
			// The output is resolved before any unit is built. If the user stops at the
			// file-exists prompt, nothing has been created yet.
			if (!Discard)
			{
				DoExtractionStreamNeeded(ref FExtractionStream);
				if (FEndExtract)
					return;
				if (FExtractionStream == null)
				{
					throw new EElBZip2Error("No output stream");
				}
			}
			
			// Rewinding lets a retry decompress again from the first compressed byte.
			FWorkStream.Position = 0;
			
			CreateExtractionProcessingUnits();
			
			// In discard mode the unit is first wired to whatever FExtractionStream holds, then
			// its output is cleared so nothing is written.
			if (Discard)
			{
				(FProcessingUnits[FProcessingUnits.Count - 1] as TElBZip2DecompressingUnit).OutputStream = null;
			}
			
			FProcessed = 0;
			
			SBUtils.__Global.SetLength(ref FBuffer, 65536);
		}
		
		protected internal void InternalUpdateExtraction()
		{
			bool Cancel;
			int n;
			Cancel = false;
			n = 65536;
			// Caps the read at the bytes left. For example, with CompressedSize 150000 the reads
			// are 65536, 65536 and then 18928.
			if ((long) n > FCompressedSize - (long) FProcessed)
				n = (int) (FCompressedSize - (long) FProcessed);
			n = FWorkStream.Read(FBuffer, 0, n);
			try{
				(FProcessingUnits[0] as TElBZip2DecompressingUnit).ProcessBlock(FBuffer, 0, ref n);
			} catch (Exception){
				throw;
			}
			// Advances by n as ProcessBlock left it. This counter is what ends the loop in
			// InternalExtract.
			FProcessed += (ulong) n;
			DoProgress(FProcessed, (ulong) FCompressedSize, ref Cancel);
			// Progress handlers can stop extraction. The cancel error then passes straight through
			// InternalExtract without a prompt.
			if (Cancel)
			{
				throw new EElBZip2OperationCancelledError("Synchronous operation has been cancelled");
			}
		}
		
		protected internal void InternalFinishExtraction()
		{
			// Called only after all CompressedSize bytes have been fed, so each unit can complete
			// its work.
			for (int i = 0; i <= FProcessingUnits.Count - 1; i ++) {
				(FProcessingUnits[i] as TElBZip2DecompressingUnit).FinalizeProcessing();
			}
		}
		
		protected internal void InternalExtract()
		{
			int Action = 0;
			long OutputStart = -1;
			FEndExtract = false;
			
			// Once an archive check has failed, later extractions during that check do nothing.
			if ((FCheckingArchive) && FArchiveCheckFailed)
			{
				return;
			}
			
			
            bool _loop = true;
            while (_loop)
			{
				try
				{
					try
					{
						InternalBeginExtraction(FDiscardOutput);
						//  Note: this can happen! (e.g. cannot create file on disk)
						if (FEndExtract)
							break;
						// A stream that is not owned is kept across attempts, so a retry rewinds it
						// to where the first attempt began writing.
						if (!FOwnExtractionStream && (FExtractionStream != null) && FExtractionStream.CanSeek)
						{
							if (OutputStart < 0)
								OutputStart = FExtractionStream.Position;
							else
								FExtractionStream.Position = OutputStart;
						}
						while (FProcessed < (ulong) FCompressedSize)
						{
							InternalUpdateExtraction();
						}
						InternalFinishExtraction();
					}
					finally
					{
						// Runs on success, on failure and on the FEndExtract break. An owned
						// output file is closed and set to null, so a retry recreates it through
						// DoExtractionStreamNeeded and meets the file-exists prompt again.
						ClearProcessingUnits();
						if (FOwnExtractionStream && (FExtractionStream != null))
						{
							FExtractionStream.Close();
							
							object TempObject = FExtractionStream;
							SBUtils.__Global.FreeAndNil(ref TempObject);
							FExtractionStream = (Stream) TempObject;
						}
					}
					_loop = false;
				}
				catch (EElBZip2OperationCancelledError)
				{
					throw;
				}
				catch (EElBZip2FatalError)
				{
					throw;
				}
				catch (Exception E)
				{
					if (SBUtils.__Global.DefaultExceptionHandler(E))
						throw;
					
					// The default answer, 4098, rethrows. 4099 repeats the whole pass from the
					// start of the source. 4097 ends quietly and keeps any output already written.
					// Any other value rethrows.
					DoUserActionNeeded(4097, E.Message, ref Action);
					if (Action == 4099)
					{
						_loop = true;
					}
					else if (Action == 4097)
					{
						_loop = false;
					}
					else
					{
						throw;
					}
				}
			}
		}
		
		protected internal Stream CreateExtractionFile(string Path)
		{
			int Action = 0;
			bool _loop;
            TElCustomFileSystemAdapter VFSAdapter = CurrentFSAdapter();
			// For an existing file: the default 4098 throws a cancel error, 4097 or 4100 sets
			// FEndExtract and returns null, and 4099 goes on to open the file. Any other value is
			// fatal.
			if (VFSAdapter.FileExists(Path))
			{
				DoUserActionNeeded(4098, "File already exists", ref Action);
				if (Action == 4098)
				{
					throw new EElBZip2OperationCancelledError("File already exists");
				}
				else if (Action == 4097 || Action == 4100)
				{
					Stream fitResult = default(Stream);
					FEndExtract = true;
					return fitResult;
				}
				if (Action != 4099)
				{
					throw new EElBZip2FatalError("Invalid action requested");
				}
			}
			
			Stream Stream = default(Stream);
			_loop = false;
			// The loop repeats only while the stream is null and _loop is false. Answer 4099
			// leaves _loop false, so the open is tried again. The default 4098 sets _loop, which
			// ends the loop, and the null stream then raises "Cannot create file".
			do
			{
				try
				{
					int TempError = VFSAdapter.GetFileStream(Path, 4u, (TSBFileShareMode) 0, ref Stream);
					if (TempError != 0)
					{
						SBCustomFSAdapter.__Global.RaiseVFSAdapterError(TempError, Path);
					}
				}
				catch (Exception E)
				{
					if (SBUtils.__Global.DefaultExceptionHandler(E))
						throw;
					
					DoUserActionNeeded(4099, "Cannot create file", ref Action);
					if (Action == 4098)
					{
						_loop = true;
					}
					else if (Action == 4097 || Action == 4100)
					{
						FEndExtract = true;
						return null;
					}
					else if (Action != 4099)
					{
						throw new EElBZip2FatalError("Invalid action requested");
					}
				}
			} while (!(Stream != null || _loop));
			
			if (Stream == null)
			{
				throw new EElBZip2FatalError("Cannot create file");
			}
			
			return Stream;

		}
		
		/// <summary>
		/// InternalBeginExtraction passes FExtractionStream by ref, so Stream aliases that field.
		/// The order is a preset stream, then FExtractionPath, then the event. If none applies, the
		/// field stays null.
		/// </summary>
		protected internal void DoExtractionStreamNeeded(ref Stream Stream)
		{
			if (FDiscardOutput)
				return;
			if (FExtractionStream != null)
				FOwnExtractionStream = false;
			else
			{
				// Because of the alias, this also clears FExtractionStream before the path or the
				// event supplies a new one.
				Stream = null;
				if ((FExtractionPath ?? "").Length > 0)
				{
					FExtractionStream = CreateExtractionFile(FExtractionPath);
					if (FEndExtract)
						return;
					FOwnExtractionStream = true;
				}
				else if (FOnExtractionStreamNeeded != null)
				{
					FOwnExtractionStream = false;
					FOnExtractionStreamNeeded(this, ref Stream);
					FExtractionStream = Stream;
				}
			}
		}
		
		protected internal void DoProgress(ulong Processed, ulong Total, ref bool Cancel)
		{
			Cancel = false;
			if (FOnProgress != null)
				FOnProgress(this, Processed, Total, ref Cancel);
		}
		
		protected internal void DoUserActionNeeded(int ForEvent, string Description, ref int UserAction)
		{
			// Preset to 4098, so with no handler every prompt takes that answer.
			UserAction = 4098;
			if (FOnUserActionNeeded != null)
				FOnUserActionNeeded(this, ForEvent, Description, ref UserAction);
		}
		
		/// <summary>
		/// Every file operation goes through this method. An assigned adapter wins over the default
		/// disk adapter.
		/// </summary>
		protected internal TElCustomFileSystemAdapter CurrentFSAdapter()
		{
			TElCustomFileSystemAdapter result;
			if (FFileSystemAdapter == null)
			{
				result = FDefaultFSAdapter;
			}
			else
			{
				result = FFileSystemAdapter;
			}
			return result;
		}
		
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
		
		protected internal void SetFileSystemAdapter(TElCustomFileSystemAdapter Value)
		{
			// Only the reference is stored. Files already opened through the previous adapter are
			// not closed here.
			FFileSystemAdapter = Value;
		}
		
		public event TSBBZip2ExtractionStreamNeededEvent OnExtractionStreamNeeded {
			add {
				FOnExtractionStreamNeeded = (TSBBZip2ExtractionStreamNeededEvent) System.Delegate.Combine(FOnExtractionStreamNeeded, value);
			}
			remove {
				FOnExtractionStreamNeeded = (TSBBZip2ExtractionStreamNeededEvent) System.Delegate.Remove(FOnExtractionStreamNeeded, value);
			}
		}
		
		public event TSBBzip2ProgressEvent OnProgress {
			add {
				FOnProgress = (TSBBzip2ProgressEvent) System.Delegate.Combine(FOnProgress, value);
			}
			remove {
				FOnProgress = (TSBBzip2ProgressEvent) System.Delegate.Remove(FOnProgress, value);
			}
		}
		
		public event TSBBzip2UserActionNeededEvent OnUserActionNeeded {
			add {
				FOnUserActionNeeded = (TSBBzip2UserActionNeededEvent) System.Delegate.Combine(FOnUserActionNeeded, value);
			}
			remove {
				FOnUserActionNeeded = (TSBBzip2UserActionNeededEvent) System.Delegate.Remove(FOnUserActionNeeded, value);
			}
		}
		
		public event TSBBZip2ArchiveErrorEvent OnArchiveError {
			add {
				FOnArchiveError = (TSBBZip2ArchiveErrorEvent) System.Delegate.Combine(FOnArchiveError, value);
			}
			remove {
				FOnArchiveError = (TSBBZip2ArchiveErrorEvent) System.Delegate.Remove(FOnArchiveError, value);
			}
		}
		
		public void Extract(string OutputFile = "")
		{
			SBUtils.__Global.CheckLicenseKey(11);
			if (!SBUtils.__Global.SwSPackageIncluded(6)) {
				throw new EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			}
			if (FNewArchive)
			{
				throw new EElBZip2Error("Can't extract from new archive");
			}
			
			// Clearing the stream makes DoExtractionStreamNeeded use the path, or the event when
			// the path is empty.
			FExtractionStream = null;
			if ((OutputFile ?? "").Length > 0)
			{
				FExtractionPath = OutputFile;
				// A directory path is rejected before any decompression starts.
				if (SBStrUtils.__Global.PathIsDirectory(FExtractionPath))
				{
					throw new EElBZip2FatalError("Not correctly set output file");
				}
			}
			else
			{
				FExtractionPath = "";
			}
			InternalExtract();
		}
		
		public void Extract(Stream Stream)
		{
			SBUtils.__Global.CheckLicenseKey(11);
			if (!SBUtils.__Global.SwSPackageIncluded(6)) {
				throw new EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			}
			if (FNewArchive)
			{
				throw new EElBZip2Error("Can't extract from new archive");
			}
			// A null Stream here also falls through to OnExtractionStreamNeeded. A non-null one
			// stays unowned and is left open afterwards.
			FExtractionStream = Stream;
			FExtractionPath = "";
			InternalExtract();
		}
		
		/// <summary>
		/// Stays 0 until Open records the source length.
		/// </summary>
		public long CompressedSize
		{
			get
			{
				return FCompressedSize;
			}
		}
		
		/// <summary>
		/// Copied into the decompressing unit at the start of each pass, so a change applies to the
		/// next extraction.
		/// </summary>
		public bool Small
		{
			get
			{
				return FSmall;
			}
			set
			{
				FSmall = value;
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
		
		public override TElBaseArchive.MetaClass GetMetaClass() 
		{
			return TElBZip2Reader.MetaClass.Instance;
		}

		public new class MetaClass : TElBaseArchive.MetaClass 
		{
			internal readonly static MetaClass fInstance;
			
			public MetaClass() {
			}
			public static TElBZip2Reader.MetaClass Instance 
			{
				get { return fInstance; } 
			}
			public override Type ActualType {
				get {return typeof(TElBZip2Reader);}
			}

			static MetaClass() {
				fInstance = new MetaClass();
			}
			
			public override object @new(TSBComponentBase AOwner)
			{
				return new TElBZip2Reader(AOwner);
			}
			
			public object @new()
			{
				return new TElBZip2Reader();
			}
		}

	}
}
