using System;
using SBArcBase;

namespace MelnoDex
{
	/// <summary>
	/// A stage of an entry's (or the central directory's) pipeline: compress, decompress,
	/// encrypt, decrypt or hash. What it produces goes to the next unit when one is set, else to
	/// the stream or event; it counts what it wrote and keeps the CRC-32 its kind takes.
	/// </summary>
	public class TElZipProcessingUnit : TElArcProcessingUnit
	{
		protected TElZipArchiveDirectoryEntry FProcessingEntry;
		protected TElZipProcessingUnit FOutputProcessingUnit;
		protected SBCryptoProv.TElCustomCryptoProviderManager FCryptoProviderManager;
		protected uint FCRC32Register = 0xFFFFFFFF;
		protected ulong FWrittenData;

		public override void InitializeProcessing()
		{
			base.InitializeProcessing();
			FCRC32Register = 0xFFFFFFFF;
			FWrittenData = 0;
		}

		protected void UpdateCRC32(byte[] Buffer, int Index, int Size)
		{
			if (Size > 0)
				FCRC32Register = SBCRC.__Global.CRC32(Buffer, Index, Size, FCRC32Register);
		}

		protected override void DoOutputData(byte[] Buffer, int Index, int Size)
		{
			if (Size <= 0)
				return;
			FWrittenData += (ulong)Size;
			if (FOutputProcessingUnit != null)
			{
				// the next unit reads its input from the start of the buffer
				if (Index != 0)
					Buffer = SBUtils.__Global.Copy(Buffer, Index, Size);
				FOutputProcessingUnit.ProcessBlock(Buffer, 0, ref Size);
			}
			else
				base.DoOutputData(Buffer, Index, Size);
		}

		public TElZipArchiveDirectoryEntry ProcessingEntry { get { return FProcessingEntry; } set { FProcessingEntry = value; } }

		public TElZipProcessingUnit OutputProcessingUnit { get { return FOutputProcessingUnit; } set { FOutputProcessingUnit = value; } }

		public SBCryptoProv.TElCustomCryptoProviderManager CryptoProviderManager { get { return FCryptoProviderManager; } set { FCryptoProviderManager = value; } }

		/// <summary>The CRC-32 of the data the unit has taken (packers) or given out (unpackers).</summary>
		public uint CRC32 { get { return FCRC32Register ^ 0xFFFFFFFF; } }

		/// <summary>The bytes the unit has given out.</summary>
		public ulong WrittenData { get { return FWrittenData; } }
	}
}
