using System;
using System.IO;
using SBUtils;

namespace SBZipEntities
{
	/// <summary>
	/// Reads the structure of a ZIP archive and reports it through events. With
	/// UseCentralDirectory it finds the end records at the end of the stream, reports the central
	/// directory's place, hands a compressed or encrypted directory to OnProcessCentralDirectory
	/// to decode, then reports each central header and the directory's signature; else, or when
	/// the end record is missing, it walks the local headers from the start. Damage goes to OnArchiveError, which decides whether to
	/// go on; without a handler, reading stops with EElZipFatalError.
	/// </summary>
	public class TElZipProcessor : TSBDisposableBase
	{
		protected Stream FStream;
		protected bool FProcessed = true;
		protected bool FUseCentralDirectory;
		protected TElZipEndOfCentralDirectory FEndOfCentralDir = new TElZipEndOfCentralDirectory();
		protected TElZip64EndOfCentralDirectory FZip64EndOfCentralDir = new TElZip64EndOfCentralDirectory();
		protected TElZipArchiveExtraData FArchiveExtraData;
		protected TElZipCentralDirectorySignature FCentralDirectorySignature;
		protected TSBZipLocalFileHeaderLoadedEvent FOnLocalFileHeaderLoaded;
		protected TSBZipCentralFileHeaderLoadedEvent FOnCentralFileHeaderLoaded;
		protected TSBZipDataDescriptorLoadedEvent FOnDataDescriptorLoaded;
		protected TSBZipFileDataEvent FOnFileData;
		protected TNotifyEvent FOnFileHeadersLoaded;
		protected TNotifyEvent FOnCentralDirectoryFound;
		protected TSBZipCentralDirectoryProcessEvent FOnProcessCentralDirectory;
		protected TNotifyEvent FOnCentralDirectoryProcessed;
		protected TSBZipArchiveErrorEvent FOnArchiveError;

		public void Process(Stream Stream)
		{
			FStream = Stream;
			FProcessed = Stream == null;
		}

		/// <summary>Reads the archive's structure; Processed is set when it is done.</summary>
		public void DataAvailable()
		{
			if (FProcessed)
				return;
			try
			{
				if (FUseCentralDirectory)
					ReadCentralDirectory();
				else
					ReadLocalHeaders();
			}
			finally
			{
				FProcessed = true;
			}
		}

		/// <summary>Reads the local header at the stream's position into Header.</summary>
		public bool ProcessLocalHeader(Stream Stream, ref TElZipLocalFileHeader Header)
		{
			if (Header == null)
				Header = new TElZipLocalFileHeader();
			return Header.LoadFromStream(Stream);
		}

		void Error(int Code, string Message)
		{
			bool TryContinue = false;
			if (FOnArchiveError != null)
				FOnArchiveError(this, Code, Message, ref TryContinue);
			if (!TryContinue)
				throw new SBZipUtils.EElZipFatalError(Code, Message);
		}

		void ReadLocalHeaders()
		{
			FStream.Position = 0;
			TElZipLocalFileHeader Header = new TElZipLocalFileHeader();
			while (FStream.Position < FStream.Length && Header.LoadFromStream(FStream))
			{
				if (FOnLocalFileHeaderLoaded != null)
					FOnLocalFileHeaderLoaded(this, Header);
				FStream.Position = (long)Header.DataOffset;
				if (FOnFileData != null)
					FOnFileData(this, Header);
				else
					FStream.Position += Header.CompressedSize;
				Header = new TElZipLocalFileHeader();
			}
			if (FOnFileHeadersLoaded != null)
				FOnFileHeadersLoaded(this);
		}

		/// <summary>The end record is the last signature of its kind in the final 64 KiB plus 22 bytes.</summary>
		long FindEndOfCentralDirectory(out byte[] Tail)
		{
			long TailStart = Math.Max(0, FStream.Length - 65557);
			FStream.Position = TailStart;
			Tail = __Global.ReadBytes(FStream, (int)(FStream.Length - TailStart));
			for (int i = Tail.Length - 22; i >= 0; i--)
				if (__Global.GetUInt32(Tail, i) == __Global.SB_ZIP_END_OF_CENTRAL_DIRECTORY_SIGNATURE)
					return i;
			return -1;
		}

		void ReadCentralDirectory()
		{
			byte[] Tail;
			long EndIndex = FindEndOfCentralDirectory(out Tail);
			if (EndIndex < 0 || !FEndOfCentralDir.LoadFromBuffer(Tail, (int)EndIndex))
			{
				Error(124934, "End of central directory not found");
				ReadLocalHeaders();
				return;
			}
			long TailStart = FStream.Length - Tail.Length;
			ulong DirOffset = FEndOfCentralDir.CentralDirOffset, DirSize = FEndOfCentralDir.CentralDirSize;
			TElZip64EndOfCentralDirectoryLocator Locator = new TElZip64EndOfCentralDirectoryLocator();
			if (Locator.LoadFromBuffer(Tail, (int)EndIndex - 20))
			{
				FStream.Position = (long)Locator.Offset;
				if (!FZip64EndOfCentralDir.LoadFromStream(FStream))
					Error(124934, "Invalid Zip64 end of central directory");
				else
				{
					DirOffset = FZip64EndOfCentralDir.CentralDirOffset;
					DirSize = FZip64EndOfCentralDir.CentralDirSize;
				}
			}
			if (DirOffset + DirSize > (ulong)(TailStart + EndIndex))
			{
				Error(124934, "Invalid central directory offset");
				return;
			}
			FStream.Position = (long)DirOffset;
			if (CentralDirectoryCompressed || CentralDirectoryEncrypted)
			{
				FArchiveExtraData = new TElZipArchiveExtraData();
				if (!FArchiveExtraData.LoadFromStream(FStream))
				{
					FArchiveExtraData = null;
					FStream.Position = (long)DirOffset;
				}
				DirSize -= (ulong)(FStream.Position - (long)DirOffset);
			}
			if (FOnCentralDirectoryFound != null)
				FOnCentralDirectoryFound(this);
			byte[] Directory = CentralDirectoryCompressed || CentralDirectoryEncrypted ? DecodeCentralDirectory((long)DirSize) : __Global.ReadBytes(FStream, (int)DirSize);
			int P = 0;
			while (P < Directory.Length)
			{
				TElZipCentralFileHeader Header = new TElZipCentralFileHeader();
				int Len = Header.LoadFromBuffer(Directory, P, Directory.Length - P);
				if (Len > 0)
				{
					P += Len;
					if (FOnCentralFileHeaderLoaded != null)
						FOnCentralFileHeaderLoaded(this, Header);
					continue;
				}
				FCentralDirectorySignature = new TElZipCentralDirectorySignature();
				Len = FCentralDirectorySignature.LoadFromBuffer(Directory, P, Directory.Length - P);
				if (Len == 0)
				{
					FCentralDirectorySignature = null;
					Error(124934, "Invalid central file header");
					break;
				}
				P += Len;
			}
			if (FOnCentralDirectoryProcessed != null)
				FOnCentralDirectoryProcessed(this);
		}

		/// <summary>Feeds the stored directory to OnProcessCentralDirectory and gathers what it gives back.</summary>
		byte[] DecodeCentralDirectory(long Size)
		{
			if (FOnProcessCentralDirectory == null)
				throw new SBZipUtils.EElZipFatalError(124933, "Central directory processing is not supported");
			MemoryStream Result = new MemoryStream();
			byte[] Input = new byte[65536], Output = new byte[65536];
			while (true)
			{
				int InSize = Size > 0 ? FStream.Read(Input, 0, (int)Math.Min(Size, Input.Length)) : 0;
				if (InSize <= 0)
					Size = 0;
				Size -= InSize;
				int OutSize = Output.Length;
				FOnProcessCentralDirectory(this, Input, 0, Math.Max(0, InSize), ref Output, 0, ref OutSize);
				Result.Write(Output, 0, OutSize);
				if (InSize <= 0 && OutSize == 0)
					break;
			}
			return Result.ToArray();
		}

		public bool Processed { get { return FProcessed; } }

		public bool UseCentralDirectory { get { return FUseCentralDirectory; } set { FUseCentralDirectory = value; } }

		public TElZipEndOfCentralDirectory EndOfCentralDir { get { return FEndOfCentralDir; } }

		public TElZip64EndOfCentralDirectory Zip64EndOfCentralDir { get { return FZip64EndOfCentralDir; } }

		public TElZipArchiveExtraData ArchiveExtraData { get { return FArchiveExtraData; } }

		public TElZipCentralDirectorySignature CentralDirectorySignature { get { return FCentralDirectorySignature; } }

		public bool CentralDirectoryCompressed { get { return FZip64EndOfCentralDir.StructureVersion >= 2 && FZip64EndOfCentralDir.CompressionMethod != 0; } }

		public bool CentralDirectoryEncrypted { get { return FZip64EndOfCentralDir.StructureVersion >= 2 && FZip64EndOfCentralDir.EncryptionAlgorithm != 0; } }

		public event TSBZipLocalFileHeaderLoadedEvent OnLocalFileHeaderLoaded { add { FOnLocalFileHeaderLoaded += value; } remove { FOnLocalFileHeaderLoaded -= value; } }

		public event TSBZipCentralFileHeaderLoadedEvent OnCentralFileHeaderLoaded { add { FOnCentralFileHeaderLoaded += value; } remove { FOnCentralFileHeaderLoaded -= value; } }

		public event TSBZipDataDescriptorLoadedEvent OnDataDescriptorLoaded { add { FOnDataDescriptorLoaded += value; } remove { FOnDataDescriptorLoaded -= value; } }

		public event TSBZipFileDataEvent OnFileData { add { FOnFileData += value; } remove { FOnFileData -= value; } }

		public event TNotifyEvent OnFileHeadersLoaded { add { FOnFileHeadersLoaded += value; } remove { FOnFileHeadersLoaded -= value; } }

		public event TNotifyEvent OnCentralDirectoryFound { add { FOnCentralDirectoryFound += value; } remove { FOnCentralDirectoryFound -= value; } }

		public event TSBZipCentralDirectoryProcessEvent OnProcessCentralDirectory { add { FOnProcessCentralDirectory += value; } remove { FOnProcessCentralDirectory -= value; } }

		public event TNotifyEvent OnCentralDirectoryProcessed { add { FOnCentralDirectoryProcessed += value; } remove { FOnCentralDirectoryProcessed -= value; } }

		public event TSBZipArchiveErrorEvent OnArchiveError { add { FOnArchiveError += value; } remove { FOnArchiveError -= value; } }
	}
}
