using System;
using SBArcBase;
using SBCRC;
using SBZlib;

namespace SBArcGZip
{
	/// <summary>
	/// Deflates data for a GZIP member; CRC32 is taken over the input and WrittenData counts the
	/// compressed bytes.
	/// </summary>
	public class TElGZipCompressingUnit : TElArcProcessingUnit
	{
		protected TZlibContext FZLibCtx;
		protected uint FCompressionLevel = 6;
		protected uint FCRC32;
		protected ulong FWrittenData;

		public override void InitializeProcessing()
		{
			base.InitializeProcessing();
			FCRC32 = 0xFFFFFFFF;
			FWrittenData = 0;
			SBZlib.__Global.InitializeCompressionEx(ref FZLibCtx, (int)FCompressionLevel, 15);
		}

		protected override void DoOutputData(byte[] Buffer, int Index, int Size)
		{
			FWrittenData += (ulong)(Size > 0 ? Size : 0);
			base.DoOutputData(Buffer, Index, Size);
		}

		public override void ProcessBlock(byte[] Buffer, int Index, ref int Size)
		{
			if (Size <= 0)
				return;
			byte[] Input = Buffer;
			if (Index > 0)
			{
				Input = new byte[Size];
				Array.Copy(Buffer, Index, Input, 0, Size);
			}
			FCRC32 = SBCRC.__Global.CRC32(Input, 0, Size, FCRC32);
			byte[] Output = null;
			uint OutSize = 0;
			SBZlib.__Global.CompressEx(ref FZLibCtx, Input, (uint)Size, ref Output, ref OutSize, false);
			DoOutputData(Output, 0, (int)OutSize);
		}

		public override void FinalizeProcessing()
		{
			byte[] Output = null;
			uint OutSize = 0;
			SBZlib.__Global.FinalizeCompressionEx(ref FZLibCtx, ref Output, ref OutSize);
			DoOutputData(Output, 0, (int)OutSize);
			FCRC32 ^= 0xFFFFFFFF;
			base.FinalizeProcessing();
		}

		public uint CompressionLevel { get { return FCompressionLevel; } set { FCompressionLevel = value; } }

		public uint CRC32 { get { return FCRC32; } }

		public ulong WrittenData { get { return FWrittenData; } }
	}
}
