/*
 * Reads ZIP archives from a file or stream. Opening runs a TElZipProcessor whose callbacks build
 * the entry tree under Directory, load signing certificates and start a hash over the central
 * directory. When that directory is compressed or encrypted, they also decode it through a
 * processing-unit chain into a spool that the processor reads back. Extraction walks the tree
 * recursively. For each file it seeks to the entry data, builds a decrypt, decompress and hash
 * chain, feeds it 64 KB blocks and compares the CRC. Events let the caller supply output streams,
 * passwords and keys, and choose what happens on each error.
 */
using System;
using MelnoDex;
using SBZipEntities;
using SBCustomCertStorage;
using SBHashFunction;
using SBCryptoProv;
using SBCustomFSAdapter;
using SBChSConv;
using SBArcBase;
using SBX509;
using SBUtils;

namespace MelnoDex
{
	[System.ComponentModel.ToolboxItem(true)]
	[SBTypes.PopulateAsyncMethods(true)]
	public class TElZipReader : SBArcBase.TElBaseArchive
	{
		/// <summary>
		/// File-name part of the mask given to Extract(string, ...). It is empty otherwise, and it
		/// is reset in a finally block so later calls and size totals are not filtered.
		/// </summary>
		protected internal System.String FFileMask;
		/// <summary>
		/// Path part of that same mask. It is matched against directory paths and combined with
		/// FFileMask to match file paths.
		/// </summary>
		protected internal System.String FDirectoryMask;
		/// <summary>
		/// Created by InternalOpen and freed by Close, or at once when parsing fails. Its callbacks
		/// are the methods below whose names start with Zip.
		/// </summary>
		protected internal SBZipEntities.TElZipProcessor FZipProcessor;
		/// <summary>
		/// Becomes true on the first central header of an open, so the archive's certificate store
		/// and directory signature are read only once. Open(FileName, ...) resets it.
		/// </summary>
		protected internal System.Boolean FFirstCentralHeaderLoaded;
		protected internal System.Boolean FDirectoryCompressed;
		protected internal System.Boolean FDirectoryEncrypted;
		/// <summary>
		/// Read buffer sized to 65536 bytes by InternalBeginExtraction. InternalUpdateExtraction
		/// never asks the work stream for more than that.
		/// </summary>
		protected internal System.Byte[] FBuffer;
		protected internal System.String FExtractionPath;
		protected internal System.String FExtractionMask;
		protected internal System.Boolean FExtractingToPath;
		/// <summary>
		/// Output of the entry being extracted. After each entry it is closed and freed only when
		/// FOwnExtractionStream says this reader created it.
		/// </summary>
		protected internal System.IO.Stream FExtractionStream;
		/// <summary>
		/// CRC32 reported after finalizing by the last unit in the chain that is not a hashing
		/// unit. InternalExtract compares it with Entry.CRC32.
		/// </summary>
		protected internal System.UInt32 FExtractionCRC;
		/// <summary>
		/// Compressed bytes of the current entry fed into the chain so far. The read loops stop
		/// once it reaches Entry.CompressedSize.
		/// </summary>
		protected internal System.UInt64 FProcessed;
		/// <summary>
		/// Compressed size of the entries completed in this Extract call. DoProgress adds the
		/// current entry's count to it.
		/// </summary>
		protected internal System.UInt64 FOverallProcessed;
		/// <summary>
		/// Expected compressed total for the whole call. Entries that are declined, skipped or
		/// continued past after an error are subtracted from it.
		/// </summary>
		protected internal System.UInt64 FOverallTotal;
		protected internal System.Boolean FOwnExtractionStream;
		/// <summary>
		/// Passed to the old-style decrypting unit. It also turns processing failures on encrypted
		/// entries into a fatal "Invalid password".
		/// </summary>
		protected internal System.Boolean FIgnorePasswordCheck;
		/// <summary>
		/// Becomes TryContinue for processor errors when no OnArchiveError handler is attached.
		/// </summary>
		protected internal System.Boolean FIgnoreArchiveErrors;
		/// <summary>
		/// Set by the file-exists, create-failed and directory-exists prompts when the answer is
		/// skip. Cleared at the start of every InternalExtract call.
		/// </summary>
		protected internal System.Boolean FSkipCurrentEntry;
		protected internal System.Boolean FRestoreAttributes;
		protected internal System.String FPassword;
		protected internal System.String FArchiveComment;
		/// <summary>
		/// Passphrase most recently handed to a unit by DoPasswordNeeded. It is cleared per entry,
		/// so the same passphrase is not offered twice in a row.
		/// </summary>
		protected internal System.String FLastTriedPassword;
		/// <summary>
		/// Passphrase of the last encrypted entry, or encrypted directory, that finished without a
		/// CRC mismatch. It is tried first for the next one.
		/// </summary>
		protected internal System.String FLastSucceededPassword;
		protected internal SBCustomCertStorage.TElCustomCertStorage FSigningCertificates;
		protected internal SBCustomCertStorage.TElCustomCertStorage FEncryptingCertificates;
		/// <summary>
		/// The current unit chain. Element 0 takes raw archive bytes and each unit hands its output
		/// to the next one or to a stream.
		/// </summary>
		protected internal SBUtils.TSBDisposableObjectList FProcessingUnits;
		/// <summary>
		/// Hashes the archive extra data record and every central header while the directory is
		/// read. Its result becomes the root signature's ContentHash.
		/// </summary>
		protected internal SBHashFunction.TElHashFunction FCentralDirHashFunction;
		/// <summary>
		/// True once the central directory decoding chain has been finalized. From then on only the
		/// spool is drained.
		/// </summary>
		protected internal System.Boolean FCentralDirectoryProcessed;
		/// <summary>
		/// Decoded central-directory bytes waiting for the processor. ZipCentralDirectoryOutput
		/// appends to the end and ZipProcessCentralDirectory takes from the front.
		/// </summary>
		protected internal System.Byte[] FCentralDirectorySpool;
		/// <summary>
		/// Flat list of entries kept in step with the tree by DoEntryAdded and DoEntryRemoved.
		/// </summary>
		protected internal System.Collections.ArrayList FArchiveEntries;
		protected internal System.String FFilenamesCharset;
		/// <summary>
		/// Converts UTF-16 names to FilenamesCharset. It is configured only through
		/// SetFilenamesCharset.
		/// </summary>
		protected internal SBChSConv.TPlConverter FFilenameToArchiveConverter;
		/// <summary>
		/// Converts FilenamesCharset bytes back to UTF-16. It is used for header names that are not
		/// flagged as UTF-8.
		/// </summary>
		protected internal SBChSConv.TPlConverter FFilenameFromArchiveConverter;
		protected internal System.Boolean FCaseSensitiveFilenames;
		/// <summary>
		/// While true, no output stream is requested or created and the last unit writes nowhere.
		/// CRC and hashing still run.
		/// </summary>
		protected internal System.Boolean FDiscardOutput;
		protected internal System.Boolean FArchiveCheckFailed;
		/// <summary>
		/// Set only during CheckEntry. A CRC mismatch then marks FArchiveCheckFailed instead of
		/// prompting, and later entries return early.
		/// </summary>
		protected internal System.Boolean FCheckingArchive;
		/// <summary>
		/// Cached contents of the archive's "mimetype" entry. It stays empty until MimeType is read
		/// and such an entry exists.
		/// </summary>
		protected internal System.String FMimeType;
		protected internal TSBZipFilenameOriginPreference FFilenameOriginPreference;
		/// <summary>
		/// Disk adapter used whenever FFileSystemAdapter is null.
		/// </summary>
		protected internal SBCustomFSAdapter.TElCustomFileSystemAdapter FDefaultFSAdapter;
		protected internal SBCustomFSAdapter.TElCustomFileSystemAdapter FFileSystemAdapter;
		protected internal SBCryptoProv.TElCustomCryptoProviderManager FCryptoProviderManager;
		protected internal TSBZipExtractionStreamNeededEvent FOnExtractionStreamNeeded;
		protected internal TSBZipProgressEvent FOnProgress;
		protected internal TSBZipExtractionStartEvent FOnExtractionStart;
		protected internal TSBZipExtractionFinishedEvent FOnExtractionFinished;
		protected internal TSBZipExtractionMakeDirectoryEvent FOnExtractionMakeDirectory;
		protected internal TSBZipUserActionNeededEvent FOnUserActionNeeded;
		protected internal TSBZipPasswordNeededEvent FOnPasswordNeeded;
		protected internal TSBZipPrivateKeyNeededEvent FOnPrivateKeyNeeded;
		protected internal SBZipEntities.TSBZipArchiveErrorEvent FOnArchiveError;
		/// <summary>
		/// Share mode for read-write opens and for creating extracted files. Read-only opens always
		/// use deny-write instead.
		/// </summary>
		protected internal SBCustomFSAdapter.TSBFileShareMode FFileShareMode;

		/// <summary>
		/// Bit in GeneralBitFlag that marks the stored name as UTF-8. When set,
		/// FilenameOriginPreference is not consulted.
		/// </summary>
		private const System.UInt32 UTF8FileNameFlag = 0x0800;
		/// <summary>
		/// Extra-field type looked up for the UTF-8 path extension when the preference allows it.
		/// </summary>
		private const System.UInt32 UnicodePathExtensionType = 0x7075;
		/// <summary>
		/// Written as four bytes ahead of the archive extra data Body when that record starts the
		/// central directory hash.
		/// </summary>
		private const System.UInt32 ArchiveExtraDataSignature = 0x08064B50;
		/// <summary>
		/// Written as four bytes ahead of each central header Body fed into
		/// FCentralDirHashFunction.
		/// </summary>
		private const System.UInt32 CentralFileHeaderSignature = 0x02014B50;

		/// <summary>
		/// Mode codes passed to GetFileStream: read for read-only opens, read-write otherwise,
		/// create for output files.
		/// </summary>
		private const System.UInt32 OpenModeRead = 1;
		private const System.UInt32 OpenModeReadWrite = 3;
		private const System.UInt32 OpenModeCreate = 4;

		/// <summary>
		/// Codes passed as ForEvent to OnUserActionNeeded so the handler knows which situation it
		/// is answering.
		/// </summary>
		private const System.Int32 EventGeneralError = 4097;
		private const System.Int32 EventCRCMismatch = 4098;
		private const System.Int32 EventFileExists = 4100;
		private const System.Int32 EventCreateFileFailed = 4101;
		private const System.Int32 EventDirectoryExists = 4102;

		/// <summary>
		/// Answers a handler writes back. DoUserActionNeeded preloads ActionAbort, so with no
		/// handler every prompt aborts.
		/// </summary>
		private const System.Int32 ActionContinue = 4097;
		private const System.Int32 ActionAbort = 4098;
		private const System.Int32 ActionRetry = 4099;
		private const System.Int32 ActionSkip = 4100;

		#region Initialization

		/// <summary>
		/// Leaves the reader unopened. It starts with an empty root entry, empty in-memory
		/// certificate stores and a disk adapter as fallback. Archive errors are ignored and
		/// attributes restored by default.
		/// </summary>
		public TElZipReader(SBUtils.TSBComponentBase AOwner)
			: base(AOwner)
		{
			FFileSystemAdapter = null;
			FWorkStream = null;
			FOpened = false;
			FIsReadOnly = false;
			// The root's empty FileName is what InternalExtract and CalculateEntries use to tell
			// it apart from named directories.
			FDirectory = new TElZipArchiveDirectoryEntry(this);
			FDirectory.FileName = "";
			FDirectory.IsDirectory = true;
			FOwnStream = false;
			FExtractionPath = "";
			FExtractingToPath = false;
			FExtractionStream = null;
			FOnExtractionStreamNeeded = null;
			FOnProgress = null;
			FOnUserActionNeeded = null;
			FOnExtractionFinished = null;
			FOnPasswordNeeded = null;
			FPassword = "";
			FProcessingUnits = new SBUtils.TSBDisposableObjectList();
			FFirstCentralHeaderLoaded = false;
			FDirectoryCompressed = false;
			FDirectoryEncrypted = false;
			FLastTriedPassword = "";
			FLastSucceededPassword = "";
			FFileMask = "";
			FDirectoryMask = "";
			FMimeType = "";
			FIgnorePasswordCheck = false;
			FOnPrivateKeyNeeded = null;
			FSigningCertificates = new SBCustomCertStorage.TElMemoryCertStorage();
			FEncryptingCertificates = new SBCustomCertStorage.TElMemoryCertStorage();
			FCentralDirectoryProcessed = false;
			FCentralDirHashFunction = null;
			FArchiveEntries = new System.Collections.ArrayList();
			FDefaultFSAdapter = new SBDiskFSAdapter.TElDiskFileSystemAdapter();
			FCryptoProviderManager = null;
			FFilenameToArchiveConverter = new SBChSConv.TPlConverter();
			FFilenameFromArchiveConverter = new SBChSConv.TPlConverter();
			// Set through the property so both converters are configured from the start.
			FilenamesCharset = SBZipUtils.__Global.OEMEncodingName();
			FRestoreAttributes = true;
			FIgnoreArchiveErrors = true;
			FCaseSensitiveFilenames = false;
			FDiscardOutput = false;
			FCheckingArchive = false;
			FArchiveCheckFailed = false;
			FFilenameOriginPreference = TSBZipFilenameOriginPreference.fopHeader;
		}

		public TElZipReader()
			: this(null)
		{
			FFilenameOriginPreference = TSBZipFilenameOriginPreference.fopHeader;
		}
		#endregion

		#region Destruction

		/// <summary>
		/// Closes first, so the processor and any owned work stream are released while the fields
		/// they rely on still exist.
		/// </summary>
		public override void Destroy()
		{
			if (Opened) {
				Close();
			}
			{
				object ___fr1 = FDirectory;
				SBUtils.__Global.FreeAndNil(ref ___fr1);
				FDirectory = (SBArcBase.TElArchiveDirectoryEntry)___fr1;
			}
			{
				object ___fr2 = FProcessingUnits;
				SBUtils.__Global.FreeAndNil(ref ___fr2);
				FProcessingUnits = (SBUtils.TSBDisposableObjectList)___fr2;
			}
			{
				object ___fr3 = FEncryptingCertificates;
				SBUtils.__Global.FreeAndNil(ref ___fr3);
				FEncryptingCertificates = (SBCustomCertStorage.TElCustomCertStorage)___fr3;
			}
			{
				object ___fr4 = FSigningCertificates;
				SBUtils.__Global.FreeAndNil(ref ___fr4);
				FSigningCertificates = (SBCustomCertStorage.TElCustomCertStorage)___fr4;
			}
			if (FCentralDirHashFunction != null) {
				object ___fr5 = FCentralDirHashFunction;
				SBUtils.__Global.FreeAndNil(ref ___fr5);
				FCentralDirHashFunction = (SBHashFunction.TElHashFunction)___fr5;
			}
			{
				object ___fr6 = FDefaultFSAdapter;
				SBUtils.__Global.FreeAndNil(ref ___fr6);
				FDefaultFSAdapter = (SBCustomFSAdapter.TElCustomFileSystemAdapter)___fr6;
			}
			{
				object ___fr7 = FArchiveEntries;
				SBUtils.__Global.FreeAndNil(ref ___fr7);
				FArchiveEntries = (System.Collections.ArrayList)___fr7;
			}
			{
				object ___fr8 = FFilenameToArchiveConverter;
				SBUtils.__Global.FreeAndNil(ref ___fr8);
				FFilenameToArchiveConverter = (SBChSConv.TPlConverter)___fr8;
			}
			{
				object ___fr9 = FFilenameFromArchiveConverter;
				SBUtils.__Global.FreeAndNil(ref ___fr9);
				FFilenameFromArchiveConverter = (SBChSConv.TPlConverter)___fr9;
			}
			SBUtils.__Global.ReleaseString(ref FFileMask);
			SBUtils.__Global.ReleaseString(ref FDirectoryMask);
			SBUtils.__Global.ReleaseString(ref FExtractionPath);
			SBUtils.__Global.ReleaseString(ref FExtractionMask);
			// The three password strings, and only those, are released with the extra flag set to
			// true.
			SBUtils.__Global.ReleaseString(ref FPassword, true);
			SBUtils.__Global.ReleaseString(ref FArchiveComment);
			SBUtils.__Global.ReleaseString(ref FLastTriedPassword, true);
			SBUtils.__Global.ReleaseString(ref FLastSucceededPassword, true);
			SBUtils.__Global.ReleaseString(ref FFilenamesCharset);
			SBUtils.__Global.ReleaseArray(ref FBuffer);
			SBUtils.__Global.ReleaseArray(ref FCentralDirectorySpool);
			FExtractionStream = null;
			FSigningCertificates = null;
			FEncryptingCertificates = null;
			FCentralDirHashFunction = null;
			FCryptoProviderManager = null;
			FFileSystemAdapter = null;

			base.Destroy();
		}
		#endregion

		#region Methods

		/// <summary>
		/// Opens the file through the current adapter and parses the whole directory before
		/// returning. Failure of either step raises an exception.
		/// </summary>
		public override void Open(System.String FileName, System.Boolean ReadOnly)
		{
			SBUtils.__Global.CheckLicenseKey(11);
			if (!SBUtils.__Global.SwSPackageIncluded(6)) {
				throw new SBUtils.EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license" +
	" for the components that you are trying to use.")
				;
			}
			if (1u - SBUtils.__Global.GetTimeLen() != 0u) {
				SBArcBase.__Global.TickCounter();
			}
			System.Int32 Code;
			SBCustomFSAdapter.TElCustomFileSystemAdapter FileSystem;
			FileSystem = CurrentFSAdapter();
			if (ReadOnly) {
				// Read-only opens always deny writers, whatever FileShareMode holds.
				Code = FileSystem.GetFileStream(FileName, OpenModeRead, SBCustomFSAdapter.TSBFileShareMode.fsmDenyWrite, ref FWorkStream);
				if (Code != 0) {
					SBCustomFSAdapter.__Global.RaiseVFSAdapterErrorEx(FileSystem, Code, FileName);
				}
			}
			else {
				Code = FileSystem.GetFileStream(FileName, OpenModeReadWrite, FFileShareMode, ref FWorkStream);
				if (Code != 0) {
					SBCustomFSAdapter.__Global.RaiseVFSAdapterErrorEx(FileSystem, Code, FileName);
				}
			}
			FIsReadOnly = ReadOnly;
			// The reader owns this stream, so Close closes it.
			FOwnStream = true;
			FFirstCentralHeaderLoaded = false;
			try {
				InternalOpen();
			}
			catch (System.Exception) {
				FWorkStream.Close();
				{
					object ___fr11 = FWorkStream;
					SBUtils.__Global.FreeAndNil(ref ___fr11);
					FWorkStream = (System.IO.Stream)___fr11;
				}

				throw;
			}
		}

		/// <summary>
		/// Uses the caller's stream in place. The reader never closes it, and the stream must stay
		/// open until Close.
		/// </summary>
		public override void Open(System.IO.Stream Stream)
		{
			SBUtils.__Global.CheckLicenseKey(11);
			if (!SBUtils.__Global.SwSPackageIncluded(6)) {
				throw new SBUtils.EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license" +
	" for the components that you are trying to use.")
				;
			}
			if (1u - SBUtils.__Global.GetTimeLen() != 0u) {
				SBArcBase.__Global.TickCounter();
			}
			FWorkStream = Stream;
			FIsReadOnly = false;
			FOwnStream = false;
			InternalOpen();
		}

		/// <summary>
		/// Does nothing when no archive is open. Otherwise it frees the processor, closes an owned
		/// stream, empties the tree and clears both password memories.
		/// </summary>
		public override void Close()
		{
			if (!FOpened) {
				return ;
			}
			if (1u - SBUtils.__Global.GetTimeLen() != 0u) {
				SBArcBase.__Global.TickCounter();
			}
			SBRandom.__Global.SBRndSeed(SBUtils.__Global.EmptyArray());
			SBCustomFSAdapter.TElCustomFileSystemAdapter FileSystem;
			{
				object ___fr12 = FZipProcessor;
				SBUtils.__Global.FreeAndNil(ref ___fr12);
				FZipProcessor = (SBZipEntities.TElZipProcessor)___fr12;
			}
			if (FOwnStream) {
				FWorkStream.Close();
				FWorkStream = null;
				FOwnStream = false;
			}
			Directory.Clear();
			FArchiveEntries.Clear();
			FOpened = false;
			// Clearing these keeps passphrases from this archive from being offered first for the
			// next one.
			FLastSucceededPassword = "";
			FLastTriedPassword = "";
			FileSystem = CurrentFSAdapter();
			if (FileSystem != null) {
				FileSystem.CloseAllFiles();
			}
		}

		/// <summary>
		/// Extracts one entry, and for a directory its whole subtree. The work stream position is
		/// restored afterwards, so callers reading it are not disturbed.
		/// </summary>
		public void Extract(TElZipArchiveDirectoryEntry Entry, System.String OutputPath = "")
		{
			SBUtils.__Global.CheckLicenseKey(11);
			if (!SBUtils.__Global.SwSPackageIncluded(6)) {
				throw new SBUtils.EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license" +
	" for the components that you are trying to use.")
				;
			}
			System.Int64 Position;
			Position = 0;
			if (FWorkStream != null) {
				Position = FWorkStream.Position;
			}

			if (OutputPath != null && OutputPath.Length > 0) {
				FExtractingToPath = true;
				FExtractionPath = OutputPath;
				// The entry's ExtractionPath is built from the entry's FileName, not its full
				// Path. With OutputPath "out" and FileName "a.txt" it becomes "out" joined with
				// "a.txt". Children then build on it in InternalExtract.
				Entry.ExtractionPath = ConcatenateEntryPath(FExtractionPath, Entry.FileName);
			}

			else {
				// Without OutputPath, output falls back to the entry's own stream, an
				// ExtractionPath already stored on the entry, or OnExtractionStreamNeeded.
				FExtractingToPath = false;
			}

			FOverallProcessed = 0;
			// The total is known before the first progress event. Entries declined later are
			// subtracted from it.
			FOverallTotal = CalculateTotalExtractionSize(Entry);
			InternalExtract(Entry);
			if (FWorkStream != null) {
				FWorkStream.Seek(Position, System.IO.SeekOrigin.Begin);
			}
		}

		/// <summary>
		/// Extracts each listed entry in order. An empty list does nothing.
		/// </summary>
		public void Extract(System.Collections.ArrayList Entries, System.String OutputPath = "")
		{
			SBUtils.__Global.CheckLicenseKey(11);
			if (!SBUtils.__Global.SwSPackageIncluded(6)) {
				throw new SBUtils.EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license" +
	" for the components that you are trying to use.")
				;
			}
			if (OutputPath != null && OutputPath.Length > 0) {
				FExtractingToPath = true;
				FExtractionPath = OutputPath;
			}

			else {
				FExtractingToPath = false;
			}

			FOverallProcessed = 0;
			FOverallTotal = 0;
			System.Int32 i;
			i = 0;
			// First pass: sum every entry's size, so the overall total is known before any data is
			// processed.
			System.Int32 _to1 = Entries.Count - 1;
			if (i <= _to1) {
				_to1++;
				do {
					FOverallTotal += CalculateTotalExtractionSize((TElZipArchiveDirectoryEntry)(Entries[i]));
					i++;
				} while (i != _to1);
			}

			i = 0;
			// Second pass: give each entry its output path when one was given, then extract it.
			System.Int32 _to2 = Entries.Count - 1;
			if (i <= _to2) {
				_to2++;
				do {
					if (FExtractingToPath) {
						((TElZipArchiveDirectoryEntry)(Entries[i])).ExtractionPath = ConcatenateEntryPath(FExtractionPath, ((TElZipArchiveDirectoryEntry)(Entries[i])).FileName);
					}

					InternalExtract((TElZipArchiveDirectoryEntry)(Entries[i]));
					i++;
				} while (i != _to2);
			}
		}

		/// <summary>
		/// Extracts everything under the root whose path matches Mask. Directories are visited when
		/// they match or contain a match.
		/// </summary>
		public void Extract(System.String Mask, System.String OutputPath = "")
		{
			SBUtils.__Global.CheckLicenseKey(11);
			if (!SBUtils.__Global.SwSPackageIncluded(6)) {
				throw new SBUtils.EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license" +
	" for the components that you are trying to use.")
				;
			}
			if (OutputPath != null && OutputPath.Length > 0) {
				FExtractingToPath = true;
				FExtractionPath = OutputPath;
				// The root carries the base path so child paths are built from it in
				// InternalExtract.
				Directory.ExtractionPath = FExtractionPath;
			}

			else {
				FExtractingToPath = false;
			}

			// Mask is split into its file-name part and path part. The sizes below and the
			// extraction both filter with them.
			FFileMask = SBStrUtils.__Global.SBExtractFileName(Mask);
			FDirectoryMask = SBStrUtils.__Global.SBExtractFilePath(Mask);
			FOverallProcessed = 0;
			FOverallTotal = CalculateTotalExtractionSize(Directory);
			try {
				InternalExtract(Directory);
			}
			finally {
				FFileMask = "";
				FDirectoryMask = "";
			}
		}

		/// <summary>
		/// Returns an entry's decompressed bytes in memory. Directories are rejected.
		/// </summary>
		public byte[] ExtractContents(TElZipArchiveDirectoryEntry Entry)
		{
			SBUtils.__Global.CheckLicenseKey(11);
			if (!SBUtils.__Global.SwSPackageIncluded(6)) {
				throw new SBUtils.EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license" +
	" for the components that you are trying to use.")
				;
			}
			if (Entry.IsDirectory) {
				throw new SBZipUtils.EElZipError(124957, "Invalid parameter");
			}

			FExtractingToPath = false;
			FOverallProcessed = 0;
			FOverallTotal = CalculateTotalExtractionSize(Entry);
			System.IO.MemoryStream M;
			M = new System.IO.MemoryStream();
			// Setting ExtractionStream makes DoExtractionStreamNeeded use this stream without
			// taking ownership. The reader does not close it, and the finally block frees it after
			// the copy.
			Entry.ExtractionStream = M;
			byte[] Result = default (byte[]);
			try {
				InternalExtract(Entry);
				M.Position = 0;
				SBUtils.__Global.SetLength(ref Result, (System.Int32)(M.Length));
				M.Read(Result, 0, Result == null ? 0 : Result.Length);
			}
			finally {
				{
					object ___fr13 = M;
					SBUtils.__Global.FreeAndNil(ref ___fr13);
					M = (System.IO.MemoryStream)___fr13;
				}
			}

			return Result;
		}

		/// <summary>
		/// Checks signature SignatureIndex of an entry and returns true only when RSA verification
		/// succeeds. An index outside 0..SignatureCount-1 throws.
		/// </summary>
		public System.Boolean ValidateSignature(TElZipArchiveDirectoryEntry Entry, System.Int32 SignatureIndex)
		{
			System.Boolean Result = false;
			if (SignatureIndex < 0 || SignatureIndex >= Entry.SignatureCount) {
				throw new SBZipUtils.EElZipError(124950, "Invalid index");
			}

			TElZipStrongEncryptionSignatureInfo Info = Entry.get_Signatures(SignatureIndex);
			// When the signature carries no certificate, the first one in SigningCertificates
			// whose issuer RDN contains the recorded issuer and whose serial number matches is
			// used.
			if (Info.SigningCertificate == null) {
				for (System.Int32 i = 0; i < FSigningCertificates.Count; i++) {
					SBX509.TElX509Certificate Certificate = FSigningCertificates.get_Certificates(i);
					if (Certificate.IssuerRDN.Contains(Info.Issuer, false) && SBUtils.__Global.CompareContent(Certificate.SerialNumber, Info.SerialNumber)) {
						Info.SigningCertificate = Certificate;
						break;
					}
				}
			}

			if (Info.SigningCertificate == null) {
				throw new SBZipUtils.EElZipError(124949, "Signer certificate not found");
			}

			if (!(Info.SigningCertificate.PublicKeyAlgorithmIdentifier is SBAlgorithmIdentifier.TElRSAAlgorithmIdentifier)) {
				throw new SBZipUtils.EElZipError(124944, "Invalid certificate algorithm");
			}

			// For a file entry without a computed hash, its data is run through the full unit
			// chain with output discarded. The hashing unit then sees every byte.
			if ((Info.ContentHash == null || Info.ContentHash.Length == 0) && Entry != Directory) {
				FOverallTotal = Entry.CompressedSize;
				InternalBeginExtraction(Entry, true);
				while (FProcessed < Entry.CompressedSize) {
					InternalUpdateExtraction(Entry);
				}

				InternalFinishExtraction(Entry);
			}

			// Returns false when there is still no hash to verify, for example on a root whose
			// hash was never computed.
			if (Info.ContentHash == null || Info.ContentHash.Length == 0) {
				return Result;
			}

			System.Int32 Algorithm;
			// Maps the hash algorithm code from the signature to the value TElRSAPublicKeyCrypto
			// takes. Any other code throws.
			switch (Info.HashAlgorithm)
			{
				case 0x8004:
					Algorithm = 3;
					break;
				case 0x8003:
					Algorithm = 2;
					break;
				case 0x800C:
					Algorithm = 8;
					break;
				case 0x800D:
					Algorithm = 9;
					break;
				case 0x800E:
					Algorithm = 10;
					break;
				default:
					throw new SBZipUtils.EElZipError(124944, "Invalid hash algorithm");
			}

			SBPublicKeyCrypto.TElPublicKeyCrypto Crypto = new SBPublicKeyCrypto.TElRSAPublicKeyCrypto(Algorithm, FCryptoProviderManager, (SBCryptoProv.TElCustomCryptoProvider)null);
			try {
				Crypto.KeyMaterial = Info.SigningCertificate.KeyMaterial;
				// The stored hash is verified directly against the signature rather than being
				// hashed again.
				Crypto.InputIsHash = true;
				Result = Crypto.VerifyDetached(Info.ContentHash, 0, Info.ContentHash.Length, Info.SignatureData, 0, Info.SignatureData == null ? 0 : Info.SignatureData.Length) == SBPublicKeyCrypto.TSBPublicKeyVerificationResult.pkvrSuccess;
			}
			finally {
				object CryptoObject = Crypto;
				SBUtils.__Global.FreeAndNil(ref CryptoObject);
				Crypto = (SBPublicKeyCrypto.TElPublicKeyCrypto)CryptoObject;
			}

			return Result;
		}

		/// <summary>
		/// Checks only the root's first signature, and only if the central directory hash was
		/// finished during open. Otherwise it returns false instead of throwing.
		/// </summary>
		public System.Boolean ValidateDirectorySignature()
		{
			System.Boolean Result = false;
			if (Directory.SignatureCount > 0) {
				System.Byte[] Hash = Directory.get_Signatures(0).ContentHash;
				if (Hash != null && Hash.Length > 0) {
					Result = ValidateSignature(Directory, 0);
				}
			}

			return Result;
		}

		/// <summary>
		/// Extracts with output discarded and reports whether every CRC matched. Exceptions that
		/// DefaultExceptionHandler does not rethrow yield false.
		/// </summary>
		public System.Boolean CheckEntry(TElZipArchiveDirectoryEntry Entry)
		{
			FCheckingArchive = true;
			FArchiveCheckFailed = false;
			System.Boolean OldDiscardOutput = FDiscardOutput;
			// The caller's discard setting is saved and restored, so checking does not change
			// later extractions.
			FDiscardOutput = true;
			System.Boolean Result;
			try {
				Extract(Entry, "");
				Result = !FArchiveCheckFailed;
			}
			catch (System.Exception E) {
				if (SBUtils.__Global.DefaultExceptionHandler(E)) {
					throw;
				}

				Result = false;
			}

			FDiscardOutput = OldDiscardOutput;
			FCheckingArchive = false;
			return Result;
		}

		/// <summary>
		/// Checks the whole tree. Once one CRC fails, InternalExtract returns early for every
		/// remaining entry.
		/// </summary>
		public System.Boolean CheckArchive()
		{
			return CheckEntry(Directory);
		}
		#endregion

		#region Properties

		/// <summary>
		/// Handed to every processing unit when a chain is built, and to the RSA verifier.
		/// </summary>
		public SBCryptoProv.TElCustomCryptoProviderManager CryptoProviderManager
		{
			get
			{
				return FCryptoProviderManager;
			}

			set
			{
				SetCryptoProviderManager(value);
			}

		}

		public System.Boolean CaseSensitiveFilenames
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
		/// Filled from the processor when the central directory is found. The getter and setter are
		/// virtual so subclasses can change them.
		/// </summary>
		public System.Boolean DirectoryCompressed
		{
			get
			{
				return GetDirectoryCompressed();
			}

			set
			{
				SetDirectoryCompressed(value);
			}

		}

		public System.Boolean DirectoryEncrypted
		{
			get
			{
				return GetDirectoryEncrypted();
			}

			set
			{
				SetDirectoryEncrypted(value);
			}

		}

		/// <summary>
		/// Root of the entry tree. It is null if FDirectory is not a TElZipArchiveDirectoryEntry.
		/// </summary>
		public MelnoDex.TElZipArchiveDirectoryEntry Directory
		{
			get
			{
				return GetDirectory();
			}
		}

		/// <summary>
		/// Given to every decrypting unit as its first passphrase. DoPasswordNeeded offers it again
		/// when it was not just tried.
		/// </summary>
		public System.String Password
		{
			get
			{
				return FPassword;
			}

			set
			{
				FPassword = value;
			}

		}

		/// <summary>
		/// Read from the end-of-central-directory comment during open. Setting it only changes the
		/// field.
		/// </summary>
		public System.String ArchiveComment
		{
			get
			{
				return FArchiveComment;
			}

			set
			{
				FArchiveComment = value;
			}

		}

		/// <summary>
		/// Filled from the archive's PKCS#7 certificate store during open. Signer lookup searches
		/// it, and the caller may add certificates of their own.
		/// </summary>
		public SBCustomCertStorage.TElCustomCertStorage SigningCertificates
		{
			get
			{
				return FSigningCertificates;
			}
		}

		/// <summary>
		/// Searched by GetEncryptingCertificateByHash.
		/// </summary>
		public SBCustomCertStorage.TElCustomCertStorage EncryptingCertificates
		{
			get
			{
				return FEncryptingCertificates;
			}
		}

		public System.Boolean RestoreAttributes
		{
			get
			{
				return FRestoreAttributes;
			}

			set
			{
				FRestoreAttributes = value;
			}

		}

		/// <summary>
		/// Charset for names without the UTF-8 flag. A null or empty value is ignored by the
		/// setter.
		/// </summary>
		public System.String FilenamesCharset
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

		public System.Boolean IgnorePasswordCheck
		{
			get
			{
				return FIgnorePasswordCheck;
			}

			set
			{
				FIgnorePasswordCheck = value;
			}

		}

		public System.Boolean IgnoreArchiveErrors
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
		/// Read lazily from the "mimetype" entry. Reading it runs a full extraction of that entry.
		/// </summary>
		public System.String MimeType
		{
			get
			{
				return GetMimeType();
			}
		}

		/// <summary>
		/// Chooses where non-UTF-8 names come from: the header bytes, the UTF-8 path extension, or
		/// the extension when it is valid and the header otherwise.
		/// </summary>
		public TSBZipFilenameOriginPreference FilenameOriginPreference
		{
			get
			{
				return FFilenameOriginPreference;
			}

			set
			{
				FFilenameOriginPreference = value;
			}

		}

		/// <summary>
		/// Adapter for opening archives and creating files and directories. Null means the built-in
		/// disk adapter.
		/// </summary>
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
		#endregion

		#region Events

		/// <summary>
		/// Asked only when discard is off and the entry has no stream, no stored path and no output
		/// path. The stream returned is kept on the entry and never closed by the reader.
		/// </summary>
		public event TSBZipExtractionStreamNeededEvent OnExtractionStreamNeeded
		{
			add
			{
				FOnExtractionStreamNeeded = (TSBZipExtractionStreamNeededEvent)(global::System.Delegate.Combine(FOnExtractionStreamNeeded, value));
			}

			remove
			{
				FOnExtractionStreamNeeded = (TSBZipExtractionStreamNeededEvent)(global::System.Delegate.Remove(FOnExtractionStreamNeeded, value));
			}

		}

		/// <summary>
		/// Raised for directories only when not extracting to a path. With a path, directories are
		/// created through the adapter.
		/// </summary>
		public event TSBZipExtractionMakeDirectoryEvent OnExtractionMakeDirectory
		{
			add
			{
				FOnExtractionMakeDirectory = (TSBZipExtractionMakeDirectoryEvent)(global::System.Delegate.Combine(FOnExtractionMakeDirectory, value));
			}

			remove
			{
				FOnExtractionMakeDirectory = (TSBZipExtractionMakeDirectoryEvent)(global::System.Delegate.Remove(FOnExtractionMakeDirectory, value));
			}

		}

		/// <summary>
		/// Raised after every block with the entry's processed and total counts, then the overall
		/// ones. Setting Cancel aborts the whole call.
		/// </summary>
		public event TSBZipProgressEvent OnProgress
		{
			add
			{
				FOnProgress = (TSBZipProgressEvent)(global::System.Delegate.Combine(FOnProgress, value));
			}

			remove
			{
				FOnProgress = (TSBZipProgressEvent)(global::System.Delegate.Remove(FOnProgress, value));
			}

		}

		/// <summary>
		/// Setting DoExtract to false skips the entry. For a directory it also skips everything
		/// beneath it.
		/// </summary>
		public event TSBZipExtractionStartEvent OnExtractionStart
		{
			add
			{
				FOnExtractionStart = (TSBZipExtractionStartEvent)(global::System.Delegate.Combine(FOnExtractionStart, value));
			}

			remove
			{
				FOnExtractionStart = (TSBZipExtractionStartEvent)(global::System.Delegate.Remove(FOnExtractionStart, value));
			}

		}

		public event TSBZipExtractionFinishedEvent OnExtractionFinished
		{
			add
			{
				FOnExtractionFinished = (TSBZipExtractionFinishedEvent)(global::System.Delegate.Combine(FOnExtractionFinished, value));
			}

			remove
			{
				FOnExtractionFinished = (TSBZipExtractionFinishedEvent)(global::System.Delegate.Remove(FOnExtractionFinished, value));
			}

		}

		/// <summary>
		/// Decides retry, continue, skip or abort for the prompts coded above. Without a handler
		/// every prompt aborts.
		/// </summary>
		public event TSBZipUserActionNeededEvent OnUserActionNeeded
		{
			add
			{
				FOnUserActionNeeded = (TSBZipUserActionNeededEvent)(global::System.Delegate.Combine(FOnUserActionNeeded, value));
			}

			remove
			{
				FOnUserActionNeeded = (TSBZipUserActionNeededEvent)(global::System.Delegate.Remove(FOnUserActionNeeded, value));
			}

		}

		/// <summary>
		/// Asked only after the last successful passphrase and Password have been ruled out.
		/// </summary>
		public event TSBZipPasswordNeededEvent OnPasswordNeeded
		{
			add
			{
				FOnPasswordNeeded = (TSBZipPasswordNeededEvent)(global::System.Delegate.Combine(FOnPasswordNeeded, value));
			}

			remove
			{
				FOnPasswordNeeded = (TSBZipPasswordNeededEvent)(global::System.Delegate.Remove(FOnPasswordNeeded, value));
			}

		}

		public event TSBZipPrivateKeyNeededEvent OnPrivateKeyNeeded
		{
			add
			{
				FOnPrivateKeyNeeded = (TSBZipPrivateKeyNeededEvent)(global::System.Delegate.Combine(FOnPrivateKeyNeeded, value));
			}

			remove
			{
				FOnPrivateKeyNeeded = (TSBZipPrivateKeyNeededEvent)(global::System.Delegate.Remove(FOnPrivateKeyNeeded, value));
			}

		}

		/// <summary>
		/// Decides whether the processor continues after an archive error. When attached it
		/// replaces IgnoreArchiveErrors.
		/// </summary>
		public event SBZipEntities.TSBZipArchiveErrorEvent OnArchiveError
		{
			add
			{
				FOnArchiveError = (SBZipEntities.TSBZipArchiveErrorEvent)(global::System.Delegate.Combine(FOnArchiveError, value));
			}

			remove
			{
				FOnArchiveError = (SBZipEntities.TSBZipArchiveErrorEvent)(global::System.Delegate.Remove(FOnArchiveError, value));
			}

		}
		#endregion

		#region Protected members

		/// <summary>
		/// Points both converters at the new charset, one from UTF-16 and one back to it. Null or
		/// empty input leaves everything unchanged.
		/// </summary>
		protected internal void SetFilenamesCharset(System.String Value)
		{
			if (Value != null && Value.Length > 0) {
				FFilenamesCharset = Value;
				FFilenameToArchiveConverter.SrcCharsetName = "unicode";
				FFilenameToArchiveConverter.DstCharsetName = Value;
				FFilenameFromArchiveConverter.SrcCharsetName = Value;
				FFilenameFromArchiveConverter.DstCharsetName = "unicode";
			}
		}

		/// <summary>
		/// Encodes a name as UTF-16, converts it to the archive charset and returns those bytes. An
		/// empty or null name gives an empty array.
		/// </summary>
		protected internal System.Byte[] FilenameToBytes(System.String Filename)
		{
			if (Filename == null || Filename.Length == 0) {
				return SBUtils.__Global.EmptyArray();
			}

			System.Byte[] Bytes;
			Bytes = System.Text.Encoding.Unicode.GetBytes(Filename);
			System.Byte[] TempFilename = default (System.Byte[]);
			FFilenameToArchiveConverter.Convert(Bytes, ref TempFilename, 0);
			System.Byte[] Result;
			Result = SBUtils.__Global.BytesOfAnsiString(TempFilename);
			SBUtils.__Global.ReleaseString(ref TempFilename);
			SBUtils.__Global.ReleaseString(ref Bytes);
			return Result;
		}

		/// <summary>
		/// Converts archive-charset bytes to UTF-16 with the converter, then decodes that as
		/// Encoding.Unicode. Empty or null input gives "".
		/// </summary>
		protected internal System.String FilenameFromBytes(System.Byte[] Filename)
		{
			System.Byte[] Buf = null;
			if (Filename == null || Filename.Length == 0) {
				return "";
			}

			System.Byte[] TempFilename = default (System.Byte[]);
			FFilenameFromArchiveConverter.Convert(SBUtils.__Global.AnsiStringOfBytes(Filename), ref TempFilename, 0);
			System.String Result = System.Text.Encoding.Unicode.GetString(SBUtils.__Global.BytesOfAnsiString(TempFilename), 0, TempFilename == null ? 0 : TempFilename.Length);
			SBUtils.__Global.ReleaseString(ref TempFilename);
			SBUtils.__Global.ReleaseString(ref Buf);
			return Result;
		}

		/// <summary>
		/// Parses the whole archive from FWorkStream. It resets per-archive state, creates and
		/// wires a processor, then pumps it until it reports Processed. The processor's callbacks
		/// fill the tree.
		/// </summary>
		protected internal void InternalOpen()
		{
			Directory.Clear();
			FArchiveEntries.Clear();
			FDirectoryCompressed = false;
			FDirectoryEncrypted = false;
			FLastSucceededPassword = "";
			FLastTriedPassword = "";
			FCentralDirectoryProcessed = false;
			FZipProcessor = new SBZipEntities.TElZipProcessor();
			FZipProcessor.OnLocalFileHeaderLoaded += new SBZipEntities.TSBZipLocalFileHeaderLoadedEvent(ZipLocalFileHeaderLoaded);
			FZipProcessor.OnCentralFileHeaderLoaded += new SBZipEntities.TSBZipCentralFileHeaderLoadedEvent(ZipCentralFileHeaderLoaded);
			FZipProcessor.OnDataDescriptorLoaded += new SBZipEntities.TSBZipDataDescriptorLoadedEvent(ZipDataDescriptorLoaded);
			FZipProcessor.OnFileData += new SBZipEntities.TSBZipFileDataEvent(ZipFileData);
			FZipProcessor.OnFileHeadersLoaded += new SBUtils.TNotifyEvent(ZipFileHeadersLoaded);
			FZipProcessor.OnCentralDirectoryFound += new SBUtils.TNotifyEvent(ZipCentralDirectoryFound);
			FZipProcessor.OnProcessCentralDirectory += new SBZipEntities.TSBZipCentralDirectoryProcessEvent(ZipProcessCentralDirectory);
			FZipProcessor.OnCentralDirectoryProcessed += new SBUtils.TNotifyEvent(ZipCentralDirectoryProcessed);
			FZipProcessor.OnArchiveError += new SBZipEntities.TSBZipArchiveErrorEvent(ZipArchiveError);
			// The processor reads the central directory, so ZipCentralFileHeaderLoaded supplies
			// the entries along with names, offsets and signatures.
			FZipProcessor.UseCentralDirectory = true;
			try {
				SBRandom.__Global.SBRndSeed(SBUtils.__Global.EmptyArray());
				FZipProcessor.Process(FWorkStream);
				while (!FZipProcessor.Processed) {
					FZipProcessor.DataAvailable();
				}

				// FOpened is set only after a complete parse. Close and Destroy use it to decide
				// whether there is anything to release.
				FOpened = true;
			}
			catch (System.Exception) {
				// On failure the half-built processor and tree are discarded. Closing an owned
				// stream is left to Open(FileName, ...).
				object Processor = FZipProcessor;
				SBUtils.__Global.FreeAndNil(ref Processor);
				FZipProcessor = (SBZipEntities.TElZipProcessor)Processor;
				Directory.Clear();
				FArchiveEntries.Clear();
				throw;
			}
		}

		/// <summary>
		/// Sums CompressedSize over the files under Entry. Directories add nothing themselves. With
		/// a mask active, only files whose Path matches the directory mask joined with the file
		/// mask count. Example: files of 100 and 250 bytes with only the first matching give 100.
		/// </summary>
		protected internal System.UInt64 CalculateTotalExtractionSize(TElZipArchiveDirectoryEntry Entry)
		{
			System.UInt64 Result;
			if (Entry.IsDirectory) {
				Result = 0;
				for (System.Int32 i = 0; i < Entry.EntriesCount; i++) {
					Result += CalculateTotalExtractionSize(Entry[i]);
				}
			}
			else if (!System.String.IsNullOrEmpty(FFileMask) || !System.String.IsNullOrEmpty(FDirectoryMask)) {
				if (SBStrUtils.__Global.PathMatchesMask(Entry.Path, SBStrUtils.__Global.PathConcatenate(FDirectoryMask, FFileMask), FCaseSensitiveFilenames)) {
					Result = Entry.CompressedSize;
				}
				else {
					Result = 0;
				}
			}
			else {
				Result = Entry.CompressedSize;
			}

			return Result;
		}

		/// <summary>
		/// Counts entries whose Process flag is set. Named directories and files count one each,
		/// and the nameless root counts none. A directory with Process off hides its whole subtree.
		/// Example: root, folder "a" and two files inside give 3.
		/// </summary>
		protected internal System.UInt64 CalculateEntries(TElZipArchiveDirectoryEntry Entry)
		{
			System.UInt64 Result;
			if (!Entry.Process) {
				return 0;
			}

			if (Entry.IsDirectory) {
				if (!System.String.IsNullOrEmpty(Entry.FileName)) {
					Result = 1;
				}
				else {
					Result = 0;
				}

				for (System.Int32 i = 0; i < Entry.EntriesCount; i++) {
					Result += CalculateEntries(Entry[i]);
				}
			}
			else {
				Result = 1;
			}

			return Result;
		}

		/// <summary>
		/// Builds the chain for one file entry. The decompressor is chosen by CompressionMethod: 0
		/// stored, 8 or 9 Deflate with 9 meaning Deflate64, 12 BZip2, 14 LZMA. Any other method is
		/// fatal.
		/// </summary>
		protected internal virtual void CreateExtractionProcessingUnits(TElZipArchiveDirectoryEntry Entry)
		{
			ClearProcessingUnits();
			System.Collections.ArrayList Units = (System.Collections.ArrayList)FProcessingUnits;
			if (Entry.CompressionMethod == 0) {
				TElZipStoredProcessingUnit StoredUnit = new TElZipStoredProcessingUnit();
				Units.Add(StoredUnit);
				StoredUnit.OutputStream = FExtractionStream;
				StoredUnit.ProcessingEntry = Entry;
			}
			else if (Entry.CompressionMethod == 8 || Entry.CompressionMethod == 9) {
				TElZipDeflateDecompressingUnit DeflateUnit = new TElZipDeflateDecompressingUnit();
				Units.Add(DeflateUnit);
				DeflateUnit.OutputStream = FExtractionStream;
				DeflateUnit.ProcessingEntry = Entry;
				DeflateUnit.Deflate64 = Entry.CompressionMethod == 9;
			}
			else if (Entry.CompressionMethod == 12) {
				TElZipBZip2DecompressingUnit BZip2Unit = new TElZipBZip2DecompressingUnit();
				Units.Add(BZip2Unit);
				BZip2Unit.OutputStream = FExtractionStream;
				BZip2Unit.ProcessingEntry = Entry;
			}
			else if (Entry.CompressionMethod == 14) {
				TElZipLzmaDecompressingUnit LzmaUnit = new TElZipLzmaDecompressingUnit();
				Units.Add(LzmaUnit);
				LzmaUnit.OutputStream = FExtractionStream;
				LzmaUnit.ProcessingEntry = Entry;
			}
			else {
				throw new SBZipUtils.EElZipFatalError(124933, "Compression algorithm is not supported");
			}

			if (Entry.Encrypted) {
				// For encrypted entries the decompressor is appended a second time and slot 0 then
				// gets the decryptor. [inflate] becomes [inflate, inflate] and then [decrypt,
				// inflate].
				TElZipProcessingUnit DecompressingUnit = (TElZipProcessingUnit)Units[0];
				Units.Add(DecompressingUnit);
				if (Entry.WinZipEncryption) {
					TElZipWinZipAesDecryptingUnit WinZipUnit = new TElZipWinZipAesDecryptingUnit();
					Units[0] = WinZipUnit;
					WinZipUnit.OutputProcessingUnit = DecompressingUnit;
					WinZipUnit.ProcessingEntry = Entry;
					WinZipUnit.Password = FPassword;
					// Password requests from the unit go through DoPasswordNeeded. That tries the
					// remembered and configured passphrases before asking the caller.
					WinZipUnit.OnPasswordNeeded = new TSBZipPasswordNeededEvent(ProcessingUnitPasswordNeeded);
				}
				else if (Entry.StrongEncryption) {
					TElZipStrongEncryptionDecryptingUnit StrongUnit = new TElZipStrongEncryptionDecryptingUnit();
					Units[0] = StrongUnit;
					StrongUnit.OutputProcessingUnit = DecompressingUnit;
					StrongUnit.ProcessingEntry = Entry;
					StrongUnit.Password = FPassword;
					StrongUnit.FileCRC32 = Entry.CRC32;
					StrongUnit.FileSize = (System.Int64)Entry.FileSize;
					StrongUnit.OnPasswordNeeded = new TSBZipPasswordNeededEvent(ProcessingUnitPasswordNeeded);
					StrongUnit.OnPrivateKeyNeeded = new TSBZipPrivateKeyNeededEvent(ProcessingUnitPrivateKeyNeeded);
				}
				else {
					TElZipOldStyleDecryptingUnit OldStyleUnit = new TElZipOldStyleDecryptingUnit();
					Units[0] = OldStyleUnit;
					OldStyleUnit.OutputProcessingUnit = DecompressingUnit;
					OldStyleUnit.ProcessingEntry = Entry;
					OldStyleUnit.Password = FPassword;
					OldStyleUnit.IgnorePasswordCheck = FIgnorePasswordCheck;
					OldStyleUnit.OnPasswordNeeded = new TSBZipPasswordNeededEvent(ProcessingUnitPasswordNeeded);
				}
			}

			// For signed entries the hashing unit goes last. The former last unit stops writing to
			// the stream and feeds the hasher, which writes to the stream instead. An encrypted,
			// signed Deflate entry ends up as [decrypt, inflate, hash].
			if (Entry.Signed) {
				TElZipStrongEncryptionHashingUnit HashingUnit = new TElZipStrongEncryptionHashingUnit();
				System.Int32 Index = Units.Add(HashingUnit);
				HashingUnit.ProcessingEntry = Entry;
				((TElZipProcessingUnit)Units[Index - 1]).OutputStream = null;
				((TElZipProcessingUnit)Units[Index - 1]).OutputProcessingUnit = HashingUnit;
				HashingUnit.OutputStream = FExtractionStream;
				HashingUnit.HashAlgorithm = 0;
			}

			// Every unit gets the provider manager and is initialized in chain order before any
			// data arrives.
			for (System.Int32 i = 0; i < Units.Count; i++) {
				((TElZipProcessingUnit)Units[i]).CryptoProviderManager = FCryptoProviderManager;
				((TElZipProcessingUnit)Units[i]).InitializeProcessing();
			}
		}

		/// <summary>
		/// Builds the chain for a compressed or encrypted central directory. Settings come from the
		/// Zip64 end record, and output goes to ZipCentralDirectoryOutput, which appends to the
		/// spool. Method 0 adds no decompressor.
		/// </summary>
		protected internal void CreateCentralDirectoryProcessingUnits()
		{
			ClearProcessingUnits();
			System.Collections.ArrayList Units = (System.Collections.ArrayList)FProcessingUnits;
			System.UInt32 CompressionMethod = FZipProcessor.Zip64EndOfCentralDir.CompressionMethod;
			if (CompressionMethod == 8 || CompressionMethod == 9) {
				TElZipDeflateDecompressingUnit DeflateUnit = new TElZipDeflateDecompressingUnit();
				Units.Add(DeflateUnit);
				DeflateUnit.OutputEvent = new SBArcBase.TSBArcWriteEvent(ZipCentralDirectoryOutput);
				DeflateUnit.ProcessingEntry = null;
				DeflateUnit.Deflate64 = CompressionMethod == 9;
			}
			else if (CompressionMethod == 12) {
				TElZipBZip2DecompressingUnit BZip2Unit = new TElZipBZip2DecompressingUnit();
				Units.Add(BZip2Unit);
				BZip2Unit.OutputEvent = new SBArcBase.TSBArcWriteEvent(ZipCentralDirectoryOutput);
				BZip2Unit.ProcessingEntry = null;
			}
			else if (CompressionMethod == 14) {
				TElZipLzmaDecompressingUnit LzmaUnit = new TElZipLzmaDecompressingUnit();
				Units.Add(LzmaUnit);
				LzmaUnit.OutputEvent = new SBArcBase.TSBArcWriteEvent(ZipCentralDirectoryOutput);
				LzmaUnit.ProcessingEntry = null;
			}
			else if (CompressionMethod != 0) {
				throw new SBZipUtils.EElZipFatalError(124933, "Compression algorithm is not supported");
			}

			System.Int32 Index;
			if (FZipProcessor.Zip64EndOfCentralDir.EncryptionAlgorithm != 0) {
				// An empty slot is added at the end. If a decompressor exists, Index is 1 and the
				// decompressor moves there, so the decryptor in slot 0 can feed it. If there is
				// none, Index is 0 and the decryptor writes straight to the spool.
				Index = Units.Add(null);
				if (Index > 0) {
					Units[Index] = Units[Index - 1];
				}

				TElZipStrongEncryptionDecryptingUnit DecryptingUnit = new TElZipStrongEncryptionDecryptingUnit();
				Units[0] = DecryptingUnit;
				if (Index > 0) {
					DecryptingUnit.OutputProcessingUnit = (TElZipProcessingUnit)Units[Index];
				}
				else {
					DecryptingUnit.OutputEvent = new SBArcBase.TSBArcWriteEvent(ZipCentralDirectoryOutput);
				}

				DecryptingUnit.ProcessingEntry = null;
				DecryptingUnit.Password = FPassword;
				DecryptingUnit.OnPasswordNeeded = new TSBZipPasswordNeededEvent(ProcessingUnitPasswordNeeded);
				DecryptingUnit.OnPrivateKeyNeeded = new TSBZipPrivateKeyNeededEvent(ProcessingUnitPrivateKeyNeeded);
			}

			// A hashing unit is appended and the former last unit is redirected into it. Then only
			// the hasher writes to the spool.
			if (FZipProcessor.Zip64EndOfCentralDir.HashAlgortihm != 0) {
				TElZipStrongEncryptionHashingUnit HashingUnit = new TElZipStrongEncryptionHashingUnit();
				Index = Units.Add(HashingUnit);
				HashingUnit.ProcessingEntry = null;
				((TElZipProcessingUnit)Units[Index - 1]).OutputEvent = null;
				((TElZipProcessingUnit)Units[Index - 1]).OutputProcessingUnit = HashingUnit;
				HashingUnit.OutputEvent = new SBArcBase.TSBArcWriteEvent(ZipCentralDirectoryOutput);
			}

			for (System.Int32 i = 0; i < Units.Count; i++) {
				((TElZipProcessingUnit)Units[i]).CryptoProviderManager = FCryptoProviderManager;
				((TElZipProcessingUnit)Units[i]).InitializeProcessing();
			}
		}

		/// <summary>
		/// Empties the chain. It runs before each new chain is built and after each entry.
		/// </summary>
		protected internal void ClearProcessingUnits()
		{
			FProcessingUnits.Clear();
		}

		/// <summary>
		/// Positions FWorkStream at the start of the entry's compressed data. If only the central
		/// header is known, the local header is parsed first so the entry gets its data offset.
		/// Entries with neither header loaded are an internal error.
		/// </summary>
		protected internal void SeekToEntryData(TElZipArchiveDirectoryEntry Entry)
		{
			System.UInt64 Offset;
			if (Entry.LocalHeaderLoaded) {
				Offset = Entry.DataOffset;
			}
			else if (Entry.CentralHeaderLoaded) {
				FWorkStream.Seek((System.Int64)Entry.LocalHeaderOffset, System.IO.SeekOrigin.Begin);
				TElZipLocalFileHeader Header = new TElZipLocalFileHeader();
				try {
					if (!FZipProcessor.ProcessLocalHeader(FWorkStream, ref Header)) {
						throw new SBZipUtils.EElZipFatalError(124934, "Invalid local file header");
					}

					Entry.LoadFromLocalFileHeader(Header);
				}
				finally {
					object HeaderObject = Header;
					SBUtils.__Global.FreeAndNil(ref HeaderObject);
					Header = (TElZipLocalFileHeader)HeaderObject;
				}

				Offset = Entry.DataOffset;
			}
			else {
				throw new SBZipUtils.EElZipFatalError(124929, "Internal error");
			}

			// An offset at or past the end of the stream is rejected before seeking.
			if (Offset >= (System.UInt64)FWorkStream.Length) {
				throw new SBZipUtils.EElZipFatalError(124934, "Invalid file data offset");
			}

			FWorkStream.Seek((System.Int64)Offset, System.IO.SeekOrigin.Begin);
		}

		/// <summary>
		/// Opens Path for writing through the adapter. It returns null with FSkipCurrentEntry set
		/// when the user skips, and otherwise a stream or an exception.
		/// </summary>
		protected internal System.IO.Stream CreateExtractionFile(TElZipArchiveDirectoryEntry Entry, System.String Path)
		{
			System.Int32 Action = 0;
			System.Int32 Code;
			SBCustomFSAdapter.TElCustomFileSystemAdapter FileSystem = CurrentFSAdapter();
			// For an existing file, continue overwrites it, skip returns null and abort throws.
			// Any other answer, including retry, is rejected.
			if (FileSystem.FileExists(Path)) {
				DoUserActionNeeded(EventFileExists, "File already exists", Entry, ref Action);
				if (Action == ActionAbort) {
					throw new SBZipUtils.EElZipFatalError(124946, "File already exists");
				}

				if (Action == ActionSkip) {
					FSkipCurrentEntry = true;
					return null;
				}

				if (Action != ActionContinue) {
					throw new SBZipUtils.EElZipFatalError(124945, "Invalid action requested");
				}
			}

			System.IO.Stream Result = null;
			System.Boolean Aborted = false;
			// A failed open asks the user: retry loops, skip returns null, and abort ends the loop
			// and reaches "Cannot create file". Without a handler the answer is abort, so one
			// failure throws.
			do {
				try {
					Code = FileSystem.GetFileStream(Path, OpenModeCreate, FFileShareMode, ref Result);
					if (Code != 0) {
						SBCustomFSAdapter.__Global.RaiseVFSAdapterErrorEx(FileSystem, Code, Path);
					}
				}
				catch (System.Exception E) {
					if (SBUtils.__Global.DefaultExceptionHandler(E)) {
						throw;
					}

					DoUserActionNeeded(EventCreateFileFailed, "Cannot create file", Entry, ref Action);
					if (Action == ActionAbort) {
						Aborted = true;
					}
					else if (Action == ActionSkip) {
						FSkipCurrentEntry = true;
						return null;
					}
					else if (Action != ActionRetry) {
						throw new SBZipUtils.EElZipFatalError(124945, "Invalid action requested");
					}
				}
			} while (Result == null && !Aborted);

			if (Result == null) {
				throw new SBZipUtils.EElZipFatalError(124947, "Cannot create file");
			}

			return Result;
		}

		/// <summary>
		/// Returns the first signing certificate whose ZIP identifier equals Hash byte for byte, or
		/// null.
		/// </summary>
		protected internal SBX509.TElX509Certificate GetSigningCertificateByHash(System.Byte[] Hash)
		{
			for (System.Int32 i = 0; i < FSigningCertificates.Count; i++) {
				if (SBUtils.__Global.CompareMem(Hash, FSigningCertificates.get_Certificates(i).GetZIPCertIdentifier())) {
					return FSigningCertificates.get_Certificates(i);
				}
			}

			return null;
		}

		/// <summary>
		/// Same search over the encrypting certificates.
		/// </summary>
		protected internal SBX509.TElX509Certificate GetEncryptingCertificateByHash(System.Byte[] Hash)
		{
			for (System.Int32 i = 0; i < FEncryptingCertificates.Count; i++) {
				if (SBUtils.__Global.CompareMem(Hash, FEncryptingCertificates.get_Certificates(i).GetZIPCertIdentifier())) {
					return FEncryptingCertificates.get_Certificates(i);
				}
			}

			return null;
		}

		/// <summary>
		/// Prepares one entry for block processing: output stream, seek to the data, a fresh chain,
		/// a zero counter and the buffer. Skipping a stream request with Discard also leaves the
		/// chain's last unit with no output stream.
		/// </summary>
		protected internal void InternalBeginExtraction(TElZipArchiveDirectoryEntry Entry, System.Boolean Discard)
		{
			// Clearing this makes DoPasswordNeeded offer the last successful passphrase first for
			// every new entry.
			FLastTriedPassword = "";
			if (!Discard) {
				// FExtractionStream is passed by reference, so whatever DoExtractionStreamNeeded
				// assigns, through Stream or the field, ends up here.
				DoExtractionStreamNeeded(Entry, ref FExtractionStream);
				if (FSkipCurrentEntry) {
					return ;
				}

				if (FExtractionStream == null) {
					throw new SBZipUtils.EElZipError(124935, "No output stream");
				}
			}

			SeekToEntryData(Entry);
			CreateExtractionProcessingUnits(Entry);
			// In discard mode the last unit writes nowhere. Data is still decrypted, decompressed,
			// checksummed and hashed.
			if (Discard) {
				System.Collections.ArrayList Units = (System.Collections.ArrayList)FProcessingUnits;
				((TElZipProcessingUnit)Units[Units.Count - 1]).OutputStream = null;
			}

			FProcessed = 0;
			SBUtils.__Global.SetLength(ref FBuffer, 65536);
		}

		/// <summary>
		/// Feeds one block of at most 65536 bytes, or whatever remains of the entry, into unit 0.
		/// Example: CompressedSize 150000 with 131072 processed reads at most 18928 bytes.
		/// </summary>
		protected internal void InternalUpdateExtraction(TElZipArchiveDirectoryEntry Entry)
		{
			System.Boolean Cancel = false;
			System.Int32 Count = 65536;
			if ((System.UInt64)Count > Entry.CompressedSize - FProcessed) {
				Count = (System.Int32)(Entry.CompressedSize - FProcessed);
			}

			// A read of 0 bytes is fatal. Without this check the caller's loop would never end.
			Count = FWorkStream.Read(FBuffer, 0, Count);
			if (Count == 0) {
				throw new SBZipUtils.EElZipFatalError(124934, "Unexpected end of entry data");
			}
			try {
				System.Int32 Size = Count;
				((TElZipProcessingUnit)(((System.Collections.ArrayList)(FProcessingUnits))[0])).ProcessBlock(FBuffer, 0, ref Size);
			}
			catch (System.Exception E) {
				if (SBUtils.__Global.DefaultExceptionHandler(E)) {
					throw;
				}

				// With the password check skipped, a failure inside an encrypted entry's chain
				// becomes fatal, so InternalExtract rethrows it without prompting.
				if (Entry.Encrypted && FIgnorePasswordCheck) {
					throw new SBZipUtils.EElZipFatalError(124937, "Invalid password");
				}

				throw;
			}

			// Progress advances by the number of bytes read, not the number requested; a read of 0
			// (the archive ends inside the entry's data) has stopped above.
			FProcessed += (System.UInt64)Count;
			// Cancel surfaces as EElZipOperationCancelledError. InternalExtract always rethrows
			// that type.
			DoProgress(FProcessed, Entry.CompressedSize, ref Cancel);
			if (Cancel) {
				throw new EElZipOperationCancelledError(124968, "Synchronous operation has been cancelled");
			}
		}

		/// <summary>
		/// Finalizes every unit in chain order so buffered output is flushed. It then takes the CRC
		/// from the last unit, or from the one before it when the last is a hashing unit. For
		/// [decrypt, inflate, hash] the CRC comes from inflate.
		/// </summary>
		protected internal virtual void InternalFinishExtraction(TElZipArchiveDirectoryEntry Entry)
		{
			System.Collections.ArrayList Units = (System.Collections.ArrayList)FProcessingUnits;
			for (System.Int32 i = 0; i < Units.Count; i++) {
				((TElZipProcessingUnit)Units[i]).FinalizeProcessing();
			}

			System.Int32 Index = Units.Count - 1;
			if (Units[Index] is TElZipStrongEncryptionHashingUnit) {
				Index--;
			}

			FExtractionCRC = ((TElZipProcessingUnit)Units[Index]).CRC32;
		}

		/// <summary>
		/// Extracts one entry and, for a directory, its matching descendants, driving the start,
		/// finish and user-action events. Directories recurse into children; files run begin,
		/// update until consumed, finish, and then the CRC check.
		/// </summary>
		protected internal virtual void InternalExtract(TElZipArchiveDirectoryEntry Entry)
		{
			System.Int32 Action = 0;
			System.Boolean Repeat = false;
			FSkipCurrentEntry = false;
			// Once a check has failed, all remaining entries are skipped without events.
			if (FCheckingArchive && FArchiveCheckFailed) {
				return ;
			}

			if (Entry.IsDirectory) {
				// The nameless root gets no events and goes straight to its children. Named
				// directories are announced, and the directory is made only when it matches or
				// contains a match.
				if (!System.String.IsNullOrEmpty(Entry.FileName)) {
					do {
						try {
							DoExtractionStart(Entry, ref Repeat);
							if (!Repeat) {
								// A declined directory removes its subtree from the overall total
								// and returns. Its children are never visited.
								FOverallTotal -= CalculateTotalExtractionSize(Entry);
								return ;
							}

							// Matches when no mask is active or the directory path matches the
							// directory mask. Otherwise the directory is made only if something
							// beneath it matches. If nothing does, the return skips its children
							// too.
							System.Boolean Matches = (System.String.IsNullOrEmpty(FDirectoryMask) && System.String.IsNullOrEmpty(FFileMask)) ||
								(!System.String.IsNullOrEmpty(FDirectoryMask) && SBStrUtils.__Global.PathMatchesMask(Entry.Path, FDirectoryMask, FCaseSensitiveFilenames));
							if (Matches || SubentriesMatchingExtractionMask(Entry)) {
								DoExtractionMakeDirectory(Entry);
								if (FSkipCurrentEntry) {
									FOverallTotal -= CalculateTotalExtractionSize(Entry);
									return ;
								}

								DoExtractionFinished(Entry);
								Repeat = false;
							}
							else {
								return ;
							}
						}
						catch (EElZipOperationCancelledError) {
							throw;
						}
						catch (System.Exception E) {
							if (SBUtils.__Global.DefaultExceptionHandler(E)) {
								throw;
							}

							// On an error, retry repeats the directory step and continue moves on
							// to the children. Anything else, including the default abort,
							// rethrows.
							DoUserActionNeeded(EventGeneralError, E.Message, Entry, ref Action);
							if (Action == ActionRetry) {
								Repeat = true;
							}
							else if (Action == ActionContinue) {
								Repeat = false;
							}
							else {
								throw;
							}
						}
					} while (Repeat);
				}

				// Each child's output path is the parent's path joined with the child's FileName.
				// ConcatenateEntryPath rejects rooted names and ".." segments there.
				for (System.Int32 i = 0; i < Entry.EntriesCount; i++) {
					if (FExtractingToPath) {
						Entry[i].ExtractionPath = ConcatenateEntryPath(Entry.ExtractionPath, Entry[i].FileName);
					}

					// Subdirectories are always visited, since they may hold matches. Files are
					// visited when no file mask is set or their path matches the combined mask.
					if (Entry[i].IsDirectory || System.String.IsNullOrEmpty(FFileMask) ||
						SBStrUtils.__Global.PathMatchesMask(Entry[i].Path, SBStrUtils.__Global.PathConcatenate(FDirectoryMask, FFileMask), FCaseSensitiveFilenames)) {
						InternalExtract(Entry[i]);
					}
				}
			}
			else {
				do {
					try {
						DoExtractionStart(Entry, ref Repeat);
						// A declined or skipped file leaves the loop with its size removed from
						// the overall total, so progress can still reach 100 percent.
						if (!Repeat) {
							FOverallTotal -= Entry.CompressedSize;
							break;
						}

						try {
							InternalBeginExtraction(Entry, FDiscardOutput);
							if (FSkipCurrentEntry) {
								FOverallTotal -= Entry.CompressedSize;
								break;
							}

							while (FProcessed < Entry.CompressedSize) {
								InternalUpdateExtraction(Entry);
							}

							InternalFinishExtraction(Entry);
						}
						finally {
							ClearProcessingUnits();
							if (FOwnExtractionStream && FExtractionStream != null) {
								FExtractionStream.Close();
								object StreamObject = FExtractionStream;
								SBUtils.__Global.FreeAndNil(ref StreamObject);
								FExtractionStream = (System.IO.Stream)StreamObject;
							}
						}

						// Attributes are restored only on files written to disk.
						if (!FDiscardOutput && FExtractingToPath && FRestoreAttributes) {
							DoSetEntryAttributes(Entry);
						}

						Repeat = false;
						// The CRC is not compared for WinZip AES entries whose encryption version
						// is above 1.
						System.Boolean CheckCRC = !(Entry.WinZipEncryption && Entry.WinZipEncryptionVersion > 1);
						if (CheckCRC && FExtractionCRC != Entry.CRC32) {
							// In check mode a mismatch only records failure and stops. No prompt
							// is shown and no finished event is raised.
							if (FCheckingArchive) {
								FArchiveCheckFailed = true;
								break;
							}

							// Retry reruns the whole entry. Continue ends the loop without the
							// finished event or any addition to FOverallProcessed. Anything else
							// is fatal.
							DoUserActionNeeded(EventCRCMismatch, "CRC mismatch", Entry, ref Action);
							if (Action == ActionRetry) {
								Repeat = true;
							}
							else if (Action != ActionContinue) {
								throw new SBZipUtils.EElZipFatalError(124934, "CRC mismatch");
							}
						}
						else {
							DoExtractionFinished(Entry);
							FOverallProcessed += Entry.CompressedSize;
							if (Entry.Encrypted) {
								// FLastTriedPassword holds the passphrase DoPasswordNeeded last
								// handed out for this entry, so a verified passphrase is tried
								// first next time.
								FLastSucceededPassword = FLastTriedPassword;
							}
						}
					}
					catch (EElZipOperationCancelledError) {
						throw;
					}
					catch (SBZipUtils.EElZipFatalError) {
						throw;
					}
					catch (System.Exception E) {
						if (SBUtils.__Global.DefaultExceptionHandler(E)) {
							throw;
						}

						// Other errors ask the user: retry reruns the entry, continue drops its
						// size from the total, and anything else rethrows.
						DoUserActionNeeded(EventGeneralError, E.Message, Entry, ref Action);
						if (Action == ActionRetry) {
							Repeat = true;
						}
						else if (Action == ActionContinue) {
							FOverallTotal -= Entry.CompressedSize;
							Repeat = false;
						}
						else {
							throw;
						}
					}
				} while (Repeat);
			}
		}

		/// <summary>
		/// Adds a tree entry for each local header the processor reports. Names flagged UTF-8 are
		/// decoded directly; otherwise FilenameOriginPreference picks the source. With the
		/// extension preference, a missing or CRC-invalid UTF-8 path extension is fatal.
		/// </summary>
		protected internal void ZipLocalFileHeaderLoaded(System.Object Sender, TElZipLocalFileHeader Header)
		{
			System.String Filename = default (System.String);
			Filename = null;
			if ((Header.GeneralBitFlag & UTF8FileNameFlag) != 0) {
				Filename = SBStrUtils.__Global.UTF8ToStr(Header.FileName);
			}

			else {
				switch (FilenameOriginPreference)
				{
					case TSBZipFilenameOriginPreference.fopHeader:
					{
						Filename = FilenameFromBytes(Header.FileName);
						break;
					}

					case TSBZipFilenameOriginPreference.fopExtension:
					{
						TElZipEntityExtension ext = Header.Extensions.ExtensionByType(UnicodePathExtensionType, 0);
						if (ext != null && ((TElZipEntityUTF8FileNameExtension)ext).CRC32Valid) {
							Filename = SBStrUtils.__Global.UTF8ToStr(((TElZipEntityUTF8FileNameExtension)ext).FileName);
						}
						else {
							throw new SBZipUtils.EElZipFatalError(124934, "Invalid local file header");
						}

						break;
					}

					case TSBZipFilenameOriginPreference.fopIntelligent:
					{
						TElZipEntityExtension ext1 = Header.Extensions.ExtensionByType(UnicodePathExtensionType, 0);
						if (ext1 != null && ((TElZipEntityUTF8FileNameExtension)ext1).CRC32Valid) {
							Filename = SBStrUtils.__Global.UTF8ToStr(((TElZipEntityUTF8FileNameExtension)ext1).FileName);
						}
						else {
							Filename = FilenameFromBytes(Header.FileName);
						}

						break;
					}
				}
			}

			TElZipArchiveDirectoryEntry Entry = default (TElZipArchiveDirectoryEntry);
			// A null result from AddNewEntry is an internal error.
			Entry = Directory.AddNewEntry(Filename);
			if (Entry != null) {
				Entry.LoadFromLocalFileHeader(Header);
			}
			else {
				throw new SBZipUtils.EElZipFatalError(124929, "Internal error");
			}

			Entry.FAlreadyCompressed = true;
		}

		/// <summary>
		/// Does nothing; the entry is not updated from the data descriptor here.
		/// </summary>
		protected internal void ZipDataDescriptorLoaded(object Sender, TElZipLocalFileHeader Header)
		{
		}

		/// <summary>
		/// Adds or completes an entry from a central header, decoding the name the same way as for
		/// local headers. It also gathers signature data and feeds the directory hash.
		/// </summary>
		protected internal void ZipCentralFileHeaderLoaded(System.Object Sender, TElZipCentralFileHeader Header)
		{
			TElZipArchiveDirectoryEntry dir = default (TElZipArchiveDirectoryEntry);
			TElZipStrongEncryptionSignatureInfo info;
			System.Byte[] Buffer = default (System.Byte[]);
			System.Int32 StoreRes;
			System.String Filename = default (System.String);
			Filename = null;
			if ((Header.GeneralBitFlag & UTF8FileNameFlag) != 0) {
				Filename = SBStrUtils.__Global.UTF8ToStr(Header.FileName);
			}

			else {
				switch (FilenameOriginPreference)
				{
					case TSBZipFilenameOriginPreference.fopHeader:
					{
						Filename = FilenameFromBytes(Header.FileName);
						break;
					}

					case TSBZipFilenameOriginPreference.fopExtension:
					{
						TElZipEntityExtension ext = Header.Extensions.ExtensionByType(UnicodePathExtensionType, 0);
						if (ext != null && ((TElZipEntityUTF8FileNameExtension)ext).CRC32Valid) {
							Filename = SBStrUtils.__Global.UTF8ToStr(((TElZipEntityUTF8FileNameExtension)ext).FileName);
						}
						else {
							throw new SBZipUtils.EElZipFatalError(124934, "Invalid local file header");
						}

						break;
					}

					case TSBZipFilenameOriginPreference.fopIntelligent:
					{
						TElZipEntityExtension ext1 = Header.Extensions.ExtensionByType(UnicodePathExtensionType, 0);
						if (ext1 != null && ((TElZipEntityUTF8FileNameExtension)ext1).CRC32Valid) {
							Filename = SBStrUtils.__Global.UTF8ToStr(((TElZipEntityUTF8FileNameExtension)ext1).FileName);
						}
						else {
							Filename = FilenameFromBytes(Header.FileName);
						}

						break;
					}
				}
			}

			// An existing entry with this path is reused only if no header has been loaded into it
			// yet. Otherwise a new entry is added, so a repeated path yields a second entry.
			dir = Directory.EntryWithPath(Filename);
			if (dir == null || dir.CentralHeaderLoaded || dir.LocalHeaderLoaded) {
				dir = Directory.AddNewEntry(Filename);
			}

			if (dir != null) {
				dir.LoadFromCentralFileHeader(Header);
			}
			else {
				throw new SBZipUtils.EElZipFatalError(124929, "Internal error");
			}

			dir.FAlreadyCompressed = true;
			// load certificate store data
			if (!FFirstCentralHeaderLoaded) {
				FFirstCentralHeaderLoaded = true;
				if (Header.Extensions.CertificateStore != null) {
					Buffer = Header.Extensions.CertificateStore.StoreData;
					StoreRes = FSigningCertificates.LoadFromBufferPKCS7(Buffer);
					if (StoreRes != 0) {
						throw new SBZipUtils.EElZipError(124944, "Invalid certificate storage");
					}

				}

				// The signature becomes the root's signature, and a fresh hash function using its
				// algorithm starts for the directory.
				if (Header.Extensions.CentralDirectorySignature != null) {
					info = new TElZipStrongEncryptionSignatureInfo();
					info.FSignatureExtension.Assign(Header.Extensions.CentralDirectorySignature);
					info.LoadFromExtension();
					((System.Collections.ArrayList)(Directory.FSignatures)).Add(info);
					if (FCentralDirHashFunction != null) {
						object ___fr14 = FCentralDirHashFunction;
						SBUtils.__Global.FreeAndNil(ref ___fr14);
						FCentralDirHashFunction = (SBHashFunction.TElHashFunction)___fr14;
					}

					FCentralDirHashFunction = new SBHashFunction.TElHashFunction(SBZipUtils.__Global.ZipHashAlgorithmToSBB((System.Int32)info.HashAlgorithm), (SBCryptoProv.TElCustomCryptoProvider)null);
				}

				// For a compressed or encrypted directory, the archive extra data record can carry
				// the signature and certificates. The hash then starts with that record's
				// signature bytes and body.
				if ((FZipProcessor.CentralDirectoryCompressed || FZipProcessor.CentralDirectoryEncrypted) && FZipProcessor.ArchiveExtraData != null) {
					if (FZipProcessor.ArchiveExtraData.Extensions.CentralDirectorySignature != null) {
						info = new TElZipStrongEncryptionSignatureInfo();
						info.FSignatureExtension.Assign(FZipProcessor.ArchiveExtraData.Extensions.CentralDirectorySignature);
						info.LoadFromExtension();
						((System.Collections.ArrayList)(Directory.FSignatures)).Add(info);
						if (FCentralDirHashFunction != null) {
							object ___fr15 = FCentralDirHashFunction;
							SBUtils.__Global.FreeAndNil(ref ___fr15);
							FCentralDirHashFunction = (SBHashFunction.TElHashFunction)___fr15;
						}

						FCentralDirHashFunction = new SBHashFunction.TElHashFunction(SBZipUtils.__Global.ZipHashAlgorithmToSBB((System.Int32)info.HashAlgorithm), (SBCryptoProv.TElCustomCryptoProvider)null);
						SBUtils.__Global.SetLength(ref Buffer, 4);
						SBZipUtils.__Global.UINT32ToBuffer(ref Buffer, 0, ArchiveExtraDataSignature);
						FCentralDirHashFunction.Update(Buffer, 0, 4);
						FCentralDirHashFunction.Update(FZipProcessor.ArchiveExtraData.Body, 0, FZipProcessor.ArchiveExtraData.Body == null ? 0 : FZipProcessor.ArchiveExtraData.Body.Length);
						SBUtils.__Global.ReleaseArray(ref Buffer);
					}

					if (FZipProcessor.ArchiveExtraData.Extensions.CertificateStore != null) {
						Buffer = FZipProcessor.ArchiveExtraData.Extensions.CertificateStore.StoreData;
						StoreRes = FSigningCertificates.LoadFromBufferPKCS7(Buffer);
						if (StoreRes != 0) {
							throw new SBZipUtils.EElZipError(124944, "Invalid certificate storage");
						}

					}

				}

			}

			// Every central header, the first included, goes into the hash as its four signature
			// bytes followed by Body. The hash thus follows header order.
			if (FCentralDirHashFunction != null) {
				SBUtils.__Global.SetLength(ref Buffer, 4);
				SBZipUtils.__Global.UINT32ToBuffer(ref Buffer, 0, CentralFileHeaderSignature);
				FCentralDirHashFunction.Update(Buffer, 0, 4);
				FCentralDirHashFunction.Update(Header.Body, 0, Header.Body == null ? 0 : Header.Body.Length);
				SBUtils.__Global.ReleaseArray(ref Buffer);
			}

		}

		/// <summary>
		/// Skips over the entry's data while scanning local headers by seeking past the compressed
		/// size.
		/// </summary>
		protected internal void ZipFileData(System.Object Sender, TElZipLocalFileHeader Header)
		{
			FWorkStream.Seek((System.Int64)(Header.CompressedSize), System.IO.SeekOrigin.Current);
		}

		/// <summary>
		/// Does nothing once all file headers are read.
		/// </summary>
		protected internal void ZipFileHeadersLoaded(System.Object Sender)
		{
		}

		/// <summary>
		/// Runs when the processor reaches the end of the central directory. It takes the comment
		/// and the compressed and encrypted flags. When either flag is set, it empties the spool
		/// and builds the decoding chain before any directory bytes are handed over.
		/// </summary>
		protected internal void ZipCentralDirectoryFound(System.Object Sender)
		{
			FArchiveComment = SBUtils.__Global.StringOfBytes(FZipProcessor.EndOfCentralDir.Comment);
			DirectoryCompressed = FZipProcessor.CentralDirectoryCompressed;
			DirectoryEncrypted = FZipProcessor.CentralDirectoryEncrypted;
			if (DirectoryCompressed || DirectoryEncrypted) {
				FCentralDirectoryProcessed = false;
				SBUtils.__Global.SetLength(ref FCentralDirectorySpool, 0);
				CreateCentralDirectoryProcessingUnits();
			}

		}

		/// <summary>
		/// The processor passes raw directory bytes in Buffer and Size and collects decoded bytes
		/// in ProcessedData, up to ProcessedSize. Raw bytes go into the chain, whose output
		/// collects in the spool, and decoded bytes are served from the spool front.
		/// </summary>
		protected internal void ZipProcessCentralDirectory(System.Object Sender, System.Byte[] Buffer, System.Int32 Index, System.Int32 Size, ref System.Byte[] ProcessedData, System.Int32 ProcessedIndex, ref System.Int32 ProcessedSize)
		{
			if (!FCentralDirectoryProcessed || (FCentralDirectorySpool != null && FCentralDirectorySpool.Length > 0)) {
				if (!FCentralDirectoryProcessed) {
					((TElZipProcessingUnit)(((System.Collections.ArrayList)(FProcessingUnits))[0])).ProcessBlock(Buffer, 0, ref Size);
				}

				// When Size is 0, every unit is finalized so buffered output reaches the spool.
				// The chain is then cleared and the directory marked processed, and later calls
				// only drain the spool.
				if (Size == 0) {
					System.Int32 i;
					i = 0;
					System.Int32 _to3 = ((System.Collections.ArrayList)(FProcessingUnits)).Count - 1;
					if (i <= _to3) {
						_to3++;
						do {
							((TElZipProcessingUnit)(((System.Collections.ArrayList)(FProcessingUnits))[i])).FinalizeProcessing();
							i++;
						} while (i != _to3);
					}

					ClearProcessingUnits();
					FCentralDirectoryProcessed = true;
				}

				System.Int32 SpoolLength = FCentralDirectorySpool == null ? 0 : FCentralDirectorySpool.Length;
				System.Int32 DataToProcess;
				// At most ProcessedSize bytes leave the spool and the rest shift forward. Example:
				// 5000 spooled with room for 4096 hands over 4096 and keeps 904.
				DataToProcess = (System.Int32)(SBUtils.__Global.Min((System.Int64)ProcessedSize, (System.Int64)SpoolLength));
				ProcessedSize = DataToProcess;
				if (DataToProcess > 0) {
					SBUtils.__Global.SBMove(FCentralDirectorySpool, 0, ProcessedData, ProcessedIndex, DataToProcess);
					SBUtils.__Global.SBMove(FCentralDirectorySpool, DataToProcess, FCentralDirectorySpool, 0, SpoolLength - DataToProcess);
					SBUtils.__Global.SetLength(ref FCentralDirectorySpool, SpoolLength - DataToProcess);
				}

			}

			else {
				// Once processing is done and the spool is empty, 0 tells the processor there is
				// no more decoded data.
				ProcessedSize = 0;
			}

		}

		/// <summary>
		/// Output callback of the directory chain. Each non-empty block is appended to the spool.
		/// </summary>
		protected internal void ZipCentralDirectoryOutput(System.Object Sender, System.Byte[] Buffer, System.Int32 Index, System.Int32 Size)
		{
			if (Size > 0) {
				System.Int32 tmpIndex;
				tmpIndex = FCentralDirectorySpool == null ? 0 : FCentralDirectorySpool.Length;
				SBUtils.__Global.SetLength(ref FCentralDirectorySpool, tmpIndex + Size);
				SBUtils.__Global.SBMove(Buffer, Index, FCentralDirectorySpool, tmpIndex, Size);
			}

		}

		/// <summary>
		/// Completes the root signature once the directory is read. It stores the finished hash and
		/// the signature bytes taken in reverse order from the processor's record.
		/// </summary>
		protected internal void ZipCentralDirectoryProcessed(System.Object Sender)
		{
			if (FCentralDirHashFunction != null && Directory.Signed) {
				Directory.get_Signatures(0).ContentHash = FCentralDirHashFunction.Finish();
				{
					object ___fr16 = FCentralDirHashFunction;
					SBUtils.__Global.FreeAndNil(ref ___fr16);
					FCentralDirHashFunction = (SBHashFunction.TElHashFunction)___fr16;
				}

			}

			if (Directory.Signed && FZipProcessor.CentralDirectorySignature != null) {
				Directory.get_Signatures(0).FSignatureData = SBZipUtils.__Global.ReverseBuffer(FZipProcessor.CentralDirectorySignature.CentralSignature);
			}

			if (FZipProcessor.CentralDirectoryEncrypted) {
				// Reaching this point with an encrypted directory means its passphrase worked, so
				// it is remembered for the entries.
				FLastSucceededPassword = FLastTriedPassword;
			}

		}

		/// <summary>
		/// An attached OnArchiveError handler decides whether to continue. Without one,
		/// IgnoreArchiveErrors decides.
		/// </summary>
		protected internal void ZipArchiveError(System.Object Sender, System.Int32 ErrorCode, System.String ErrorMessage, ref System.Boolean TryContinue)
		{
			if (FOnArchiveError != null) {
				FOnArchiveError(Sender, ErrorCode, ErrorMessage, ref TryContinue);
			}
			else {
				TryContinue = FIgnoreArchiveErrors;
			}

		}

		/// <summary>
		/// Joins the output path with the entry's full Path from the root. This is used when the
		/// entry has no ExtractionPath of its own.
		/// </summary>
		protected internal System.String GetExtractionPathForEntry(TElZipArchiveDirectoryEntry Entry)
		{
			return ConcatenateEntryPath(FExtractionPath, Entry.Path);
		}

		/// <summary>
		/// Joins Name onto BasePath. It rejects names that start with a slash or backslash or are
		/// rooted by Path.IsPathRooted, and any segment that is exactly "..". Both separators are
		/// checked. "a/../b" is rejected, "a/..b" is accepted, and an empty Name skips the checks.
		/// </summary>
		private System.String ConcatenateEntryPath(System.String BasePath, System.String Name)
		{
			if (Name != null && Name.Length > 0) {
				if (Name[0] == '/' || Name[0] == '\\' || System.IO.Path.IsPathRooted(Name)) {
					throw new SBZipUtils.EElZipFatalError(124934, "Invalid file name");
				}

				foreach (System.String Part in Name.Split('/', '\\')) {
					if (Part == "..") {
						throw new SBZipUtils.EElZipFatalError(124934, "Invalid file name");
					}
				}
			}

			return SBStrUtils.__Global.PathConcatenate(BasePath, Name);
		}

		/// <summary>
		/// Depth-first search that stops at the first hit. A hit is a subdirectory matching the
		/// directory mask, something inside one that does not match, or a file matching the
		/// combined mask. A non-directory Parent gives false.
		/// </summary>
		protected internal System.Boolean SubentriesMatchingExtractionMask(TElZipArchiveDirectoryEntry Parent)
		{
			System.Boolean Result = false;
			if (Parent.IsDirectory) {
				System.Int32 i;
				i = 0;
				System.Int32 _to4 = Parent.EntriesCount - 1;
				if (i <= _to4) {
					_to4++;
					do {
						if (Parent[i].IsDirectory) {
							Result = Result || SBStrUtils.__Global.PathMatchesMask(Parent[i].Path, FDirectoryMask, FCaseSensitiveFilenames);
							if (!Result) {
								Result = Result || SubentriesMatchingExtractionMask(Parent[i]);
							}

						}

						else {
							Result = Result || SBStrUtils.__Global.PathMatchesMask(Parent[i].Path, SBStrUtils.__Global.PathConcatenate(FDirectoryMask, FFileMask), FCaseSensitiveFilenames);
						}

						if (Result) {
							return Result;
						}

						i++;
					} while (i != _to4);
				}

			}

			else {
				Result = false;
			}

			return Result;
		}

		/// <summary>
		/// Keeps FArchiveEntries in step with the tree. Close and InternalOpen clear both together.
		/// </summary>
		protected internal virtual void DoEntryAdded(TElZipArchiveDirectoryEntry Entry)
		{
			FArchiveEntries.Add(Entry);
		}

		protected internal virtual void DoEntryRemoved(TElZipArchiveDirectoryEntry Entry)
		{
			FArchiveEntries.Remove(Entry);
		}

		/// <summary>
		/// Finds the entry's output. The order is: nothing when discarding, then the entry's own
		/// stream, then its stored ExtractionPath, then the output path joined with its Path, then
		/// OnExtractionStreamNeeded. A null result makes InternalBeginExtraction fail with "No
		/// output stream".
		/// </summary>
		protected internal void DoExtractionStreamNeeded(TElZipArchiveDirectoryEntry Entry, ref System.IO.Stream Stream)
		{
			Stream = null;
			if (FDiscardOutput) {
				return ;
			}

			if (Entry.ExtractionStream != null) {
				FOwnExtractionStream = false;
				Stream = Entry.ExtractionStream;
			}
			else if (Entry.ExtractionPath != null && Entry.ExtractionPath.Length > 0) {
				// Stream is the same variable as FExtractionStream, so assigning the field here is
				// what returns the new file. Only files created here are owned and later closed.
				FExtractionStream = CreateExtractionFile(Entry, Entry.ExtractionPath);
				if (FSkipCurrentEntry) {
					return ;
				}

				FOwnExtractionStream = true;
			}
			else if (FExtractingToPath) {
				FExtractionStream = CreateExtractionFile(Entry, GetExtractionPathForEntry(Entry));
				if (FSkipCurrentEntry) {
					return ;
				}

				FOwnExtractionStream = true;
			}
			else if (FOnExtractionStreamNeeded != null) {
				FOwnExtractionStream = false;
				FOnExtractionStreamNeeded(this, Entry, ref Stream);
				// The handler's stream is kept on the entry, so a retry of the same entry reuses
				// it without asking again.
				Entry.ExtractionStream = Stream;
			}

		}

		/// <summary>
		/// Creates a directory on disk when extracting to a path, or otherwise hands it to
		/// OnExtractionMakeDirectory. Nothing happens when output is discarded.
		/// </summary>
		protected internal void DoExtractionMakeDirectory(TElZipArchiveDirectoryEntry Entry)
		{
			System.String Path = default (System.String);
			System.Int32 Action = 0;
			if (FDiscardOutput) {
				return ;
			}

			if (FExtractingToPath) {
				Path = Entry.ExtractionPath;
				if (CurrentFSAdapter().DirectoryExists(Path)) {
					// For an existing directory, skip sets FSkipCurrentEntry and InternalExtract
					// then drops the whole subtree. Continue goes on, and anything else, including
					// the default abort, is fatal.
					DoUserActionNeeded(EventDirectoryExists, "Directory already exists", Entry, ref Action);
					if (Action == ActionSkip) {
						FSkipCurrentEntry = true;
						return ;
					}
					else if (Action != ActionContinue) {
						throw new SBZipUtils.EElZipFatalError(124951, "Directory already exists");
					}

				}
				else {
					CurrentFSAdapter().DirectoryMake(Path);
					if (FRestoreAttributes) {
						DoSetEntryAttributes(Entry);
					}

				}

			}
			else if (FOnExtractionMakeDirectory != null) {
				FOnExtractionMakeDirectory(this, Entry);
			}

		}

		/// <summary>
		/// Applies the entry's attributes and times to the extracted path through the adapter. Mask
		/// selects the fields set. Times are converted from local time to UTC.
		/// </summary>
		protected internal void DoSetEntryAttributes(TElZipArchiveDirectoryEntry Entry)
		{
			var Mask = 0xF;
			if (FExtractingToPath) {
				TElVFSEntryInformation EntryInfo;
				// Compatibility 0 applies the raw attributes and uses the modification time for
				// all three times.
				if (Entry.FileAttributesCompatibility == 0) {
					EntryInfo = new TElVFSEntryInformation();
					try {
						EntryInfo.Attributes = (System.Int32)(Entry.Attributes.RawAttributes);
						EntryInfo.DateModified = SBUtils.__Global.LocalTimeToUTCTime(Entry.Attributes.ModTime);
						EntryInfo.DateAccessed = EntryInfo.DateModified;
						EntryInfo.DateCreated = EntryInfo.DateModified;
						CurrentFSAdapter().SetEntryInformation(Entry.ExtractionPath, EntryInfo, Mask);
					}
					finally {
						{
							object ___fr17 = EntryInfo;
							SBUtils.__Global.FreeAndNil(ref ___fr17);
							EntryInfo = (TElVFSEntryInformation)___fr17;
						}

					}

				}
				else if (Entry.FileAttributesCompatibility == 3) {
					EntryInfo = new TElVFSEntryInformation();
					try {
						EntryInfo.Attributes = (System.Int32)(Entry.Attributes.RawAttributes);
						EntryInfo.DateModified = SBUtils.__Global.LocalTimeToUTCTime(Entry.Attributes.ModTime);
						if (Entry.UnixAttributes.ModifyTimeAvailable) {
							EntryInfo.DateModified = SBUtils.__Global.LocalTimeToUTCTime(Entry.UnixAttributes.ModifyTime);
						}

						if (Entry.UnixAttributes.AccessTimeAvailable) {
							EntryInfo.DateAccessed = SBUtils.__Global.LocalTimeToUTCTime(Entry.UnixAttributes.AccessTime);
						}
						else {
							EntryInfo.DateAccessed = EntryInfo.DateModified;
						}

						if (Entry.UnixAttributes.CreateTimeAvailable) {
							EntryInfo.DateCreated = SBUtils.__Global.LocalTimeToUTCTime(Entry.UnixAttributes.CreateTime);
						}
						else {
							EntryInfo.DateCreated = EntryInfo.DateModified;
						}

						CurrentFSAdapter().SetEntryInformation(Entry.ExtractionPath, EntryInfo, Mask);
					}
					finally {
						{
							object ___fr18 = EntryInfo;
							SBUtils.__Global.FreeAndNil(ref ___fr18);
							EntryInfo = (TElVFSEntryInformation)___fr18;
						}

					}

				}
				else {
					// Any other compatibility leaves Attributes unset and passes Mask with its
					// lowest bit cleared, which is 0xE.
					EntryInfo = new TElVFSEntryInformation();
					try {
						EntryInfo.DateModified = SBUtils.__Global.LocalTimeToUTCTime(Entry.Attributes.ModTime);
						EntryInfo.DateAccessed = EntryInfo.DateModified;
						EntryInfo.DateCreated = EntryInfo.DateModified;
						CurrentFSAdapter().SetEntryInformation(Entry.ExtractionPath, EntryInfo, Mask & ~1);
					}
					finally {
						{
							object ___fr19 = EntryInfo;
							SBUtils.__Global.FreeAndNil(ref ___fr19);
							EntryInfo = (TElVFSEntryInformation)___fr19;
						}

					}

				}

			}

		}

		/// <summary>
		/// The overall figure is completed entries plus the current one. Example: 100 done of 400
		/// and 50 into the current entry reports 150 of 400.
		/// </summary>
		protected internal void DoProgress(System.UInt64 Processed, System.UInt64 Total, ref System.Boolean Cancel)
		{
			Cancel = false;
			if (FOnProgress != null) {
				FOnProgress(this, Processed, Total, FOverallProcessed + Processed, FOverallTotal, ref Cancel);
			}

		}

		/// <summary>
		/// Defaults to extracting, so no handler means every entry is processed.
		/// </summary>
		protected internal void DoExtractionStart(TElZipArchiveDirectoryEntry Entry, ref System.Boolean DoExtract)
		{
			DoExtract = true;
			if (FOnExtractionStart != null) {
				FOnExtractionStart(this, Entry, ref DoExtract);
			}

		}

		protected internal void DoExtractionFinished(TElZipArchiveDirectoryEntry Entry)
		{
			if (FOnExtractionFinished != null) {
				FOnExtractionFinished(this, Entry);
			}

		}

		/// <summary>
		/// Defaults to ActionAbort before the handler runs, so an unhandled prompt aborts.
		/// </summary>
		protected internal void DoUserActionNeeded(System.Int32 ForEvent, System.String Description, TElZipArchiveDirectoryEntry Param, ref System.Int32 UserAction)
		{
			UserAction = ActionAbort;
			if (FOnUserActionNeeded != null) {
				FOnUserActionNeeded(this, ForEvent, Description, Param, ref UserAction);
			}

		}

		/// <summary>
		/// Supplies a passphrase to a unit. It prefers the last successful one, then Password, each
		/// only when it was not just tried, and then the handler. With none of these it cancels.
		/// Example: with remembered "a" and Password "b", the first request gets "a" and the second
		/// gets "b".
		/// </summary>
		protected internal void DoPasswordNeeded(System.Object Param, ref System.String Passphrase, ref System.Boolean Cancel)
		{
			if (FLastSucceededPassword != null && FLastSucceededPassword.Length > 0 && SBUtils.__Global.CompareStr(FLastSucceededPassword, FLastTriedPassword) != 0) {
				Passphrase = FLastSucceededPassword;
				FLastTriedPassword = FLastSucceededPassword;
				Cancel = false;
			}

			else if (FPassword != null && FPassword.Length > 0 && SBUtils.__Global.CompareStr(FPassword, FLastTriedPassword) != 0) {
				Passphrase = FPassword;
				FLastTriedPassword = FPassword;
				Cancel = false;
			}
			else if (FOnPasswordNeeded != null) {
				FOnPasswordNeeded(this, Param, ref Passphrase, ref Cancel);
				// Whatever the handler returns is recorded, so it counts as tried for the next
				// request.
				FLastTriedPassword = Passphrase;
			}
			else {
				Passphrase = "";
				Cancel = true;
			}

		}

		protected internal void DoPrivateKeyNeeded(System.Object Param, SBX509.TElX509Certificate Certificate)
		{
			if (FOnPrivateKeyNeeded != null) {
				FOnPrivateKeyNeeded(this, Param, Certificate);
			}

		}

		/// <summary>
		/// Passes the requesting unit's entry as Param. For central directory units that entry is
		/// null.
		/// </summary>
		protected internal void ProcessingUnitPasswordNeeded(System.Object Sender, System.Object Param, ref System.String Passphrase, ref System.Boolean Cancel)
		{
			DoPasswordNeeded(((TElZipProcessingUnit)Sender).ProcessingEntry, ref Passphrase, ref Cancel);
		}

		protected internal void ProcessingUnitPrivateKeyNeeded(System.Object Sender, System.Object Param, SBX509.TElX509Certificate Certificate)
		{
			DoPrivateKeyNeeded(Param, Certificate);
		}

		protected internal SBCustomFSAdapter.TElCustomFileSystemAdapter CurrentFSAdapter()
		{
			if (FFileSystemAdapter == null) {
				return FDefaultFSAdapter;
			}

			else {
				return FFileSystemAdapter;
			}

		}

		protected internal TElZipArchiveDirectoryEntry GetDirectory()
		{
			return FDirectory as TElZipArchiveDirectoryEntry;
		}

		protected internal virtual System.Boolean GetDirectoryCompressed()
		{
			return FDirectoryCompressed;
		}

		protected internal virtual void SetDirectoryCompressed(System.Boolean Value)
		{
			FDirectoryCompressed = Value;
		}

		protected internal virtual System.Boolean GetDirectoryEncrypted()
		{
			return FDirectoryEncrypted;
		}

		protected internal virtual void SetDirectoryEncrypted(System.Boolean Value)
		{
			FDirectoryEncrypted = Value;
		}

		protected internal void SetFileSystemAdapter(SBCustomFSAdapter.TElCustomFileSystemAdapter Value)
		{
			FFileSystemAdapter = Value;
		}

		protected internal void SetCryptoProviderManager(SBCryptoProv.TElCustomCryptoProviderManager Value)
		{
			FCryptoProviderManager = Value;
		}

		/// <summary>
		/// On first use, extracts the root-level "mimetype" entry and decodes it as UTF-8. An empty
		/// or missing result is looked up again on the next read.
		/// </summary>
		protected internal System.String GetMimeType()
		{
			if (FMimeType == null || FMimeType.Length == 0) {
				TElZipArchiveDirectoryEntry item;
				item = Directory.EntryWithPath("mimetype");
				if (item != null) {
					FMimeType = SBStrUtils.__Global.UTF8ToStr(ExtractContents(item));
				}

			}

			return FMimeType;
		}
		#endregion

		#region Metaclass

		public override SBArcBase.TElBaseArchive.MetaClass GetMetaClass()
		{
			// Returns the shared MetaClass instance, which creates readers without naming the type
			// directly.
			return TElZipReader.MetaClass.fInstance;
		}

		/// <summary>
		/// Class-level factory for TElZipReader. The static constructor creates the single instance
		/// that Instance and GetMetaClass return.
		/// </summary>
		public new class MetaClass : SBArcBase.TElBaseArchive.MetaClass
		{
			internal static readonly TElZipReader.MetaClass fInstance;

			public MetaClass()
			{
			}

			static MetaClass()
			{
				fInstance = new TElZipReader.MetaClass();
			}

			public static TElZipReader.MetaClass Instance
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
					return typeof(TElZipReader);
				}
			}

			/// <summary>
			/// Creates a reader owned by AOwner, as the constructor with an owner does.
			/// </summary>
			public override object @new(SBUtils.TSBComponentBase AOwner)
			{
				return new TElZipReader(AOwner);
			}

			public object @new()
			{
				return new TElZipReader();
			}
		}
		#endregion
	}
}
