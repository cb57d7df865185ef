/*
 * Decompresses deflate or deflate64 data through zlib while computing the CRC-32 of the
 * decompressed output. InitializeProcessing resets the checksum and the zlib context. ProcessBlock
 * feeds compressed blocks, whose output arrives in DecomprOutput, and FinalizeProcessing closes
 * the context and finalizes the CRC. CRC32 therefore holds the final checksum only after
 * FinalizeProcessing.
 */
using System;

using SBArcBase;

using SBCRC;

using SBUtils;

using SBZlib;

using SBStrUtils;



namespace SBArcGZip

{
	// Class for the processing of decompression

	public class TElGZipDecompressingUnit :
		SBArcBase.TElArcProcessingUnit
	{
		protected SBZlib.TZlibContext FZLibCtx;

		protected bool FDeflate64;

		protected uint FCRC32;



		protected virtual void InitializeCRC32()
		{
			// The checksum starts with all bits set and is inverted in FinalizeCRC32, the usual
			// CRC-32 pre- and post-conditioning.
			FCRC32 = 4294967295;
		}


		protected virtual void UpdateCRC32(byte[] Buffer, int Index, int Size)
		{
			FCRC32 = SBCRC.__Global.CRC32(Buffer, Index, Size, FCRC32);
		}


		protected virtual void FinalizeCRC32()
		{
			FCRC32 ^= 4294967295;
		}


		// Receives blocks of decompressed data, updates the checksum and passes them on.

		protected bool DecomprOutput(byte[] Buffer, int Size, object Param)
		{
			// Checksums the decompressed bytes before handing them to DoOutputData, and always
			// returns true.
			UpdateCRC32(Buffer, 0, Size);
			DoOutputData(Buffer, 0, Size);
			return true;
		}


		public TElGZipDecompressingUnit()
		{
			InitializeInstanceFields();
		}


		private void InitializeInstanceFields()
		{
			FDeflate64 = false;
		}



		public override void InitializeProcessing()
		{
			InitializeCRC32();
			base.InitializeProcessing();
			// FDeflate64 picks the deflate64 decoder; the constructor sets it to false.
			if (FDeflate64)
			{
				SBZlib.__Global.InitializeDecompressionEx64(ref FZLibCtx, false);
			}
			else
			{
				SBZlib.__Global.InitializeDecompressionEx(ref FZLibCtx, false);
			}
		}


		public override void ProcessBlock(byte[] Buffer, int Index, ref int Size)
		{
			if (Size > 0)
			{
				// A non-zero Index means the data does not start at the head of the array, so that
				// slice is copied to a temporary array first. A Size of 0 or less feeds nothing.
				if (Index > 0)
				{
					byte[] h = SBUtils.__Global.Copy(Buffer, Index, Size);
					SBZlib.__Global.DecompressEx(ref FZLibCtx, h, (uint)(Size), new SBZlib.TSBZLibOutputFunc(
						DecomprOutput), null);
					SBUtils.__Global.ReleaseArray(ref h);
				}
				else
				{
					SBZlib.__Global.DecompressEx(ref FZLibCtx, Buffer, (uint)(Size), new SBZlib.TSBZLibOutputFunc(
						DecomprOutput), null);
				}
			}
		}


		public override void FinalizeProcessing()
		{
			SBZlib.__Global.FinalizeDecompressionEx(ref FZLibCtx);
			FinalizeCRC32();
			base.FinalizeProcessing();
		}



		public uint CRC32
		{
			get
			{
				return FCRC32;
			}
		}
	}
}
