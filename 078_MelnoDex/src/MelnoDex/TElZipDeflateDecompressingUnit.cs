using SBZlib;

namespace MelnoDex
{
	/// <summary>Inflates Deflate (method 8) or Deflate64 (method 9) data; the CRC-32 is taken over what comes out.</summary>
	public class TElZipDeflateDecompressingUnit : TElZipProcessingUnit
	{
		protected TZlibContext FZLibCtx;
		protected bool FDeflate64;

		protected bool DecomprOutput(byte[] Buffer, int Size, object Param)
		{
			UpdateCRC32(Buffer, 0, Size);
			DoOutputData(Buffer, 0, Size);
			return true;
		}

		public override void InitializeProcessing()
		{
			base.InitializeProcessing();
			if (FDeflate64)
				SBZlib.__Global.InitializeDecompressionEx64(ref FZLibCtx, false);
			else
				SBZlib.__Global.InitializeDecompressionEx(ref FZLibCtx, false);
		}

		public override void ProcessBlock(byte[] Buffer, int Index, ref int Size)
		{
			if (Size > 0)
				SBZlib.__Global.DecompressEx(ref FZLibCtx, Index == 0 ? Buffer : SBUtils.__Global.Copy(Buffer, Index, Size), (uint)Size, new TSBZLibOutputFunc(DecomprOutput), null);
		}

		public override void FinalizeProcessing()
		{
			SBZlib.__Global.FinalizeDecompressionEx(ref FZLibCtx);
			base.FinalizeProcessing();
		}

		public bool Deflate64 { get { return FDeflate64; } set { FDeflate64 = value; } }
	}
}
