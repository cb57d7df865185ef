using SBArcBase;
using SBBzip2;

namespace SBArcBZip2
{
	/// <summary>Decompresses a bzip2 stream and passes the data on.</summary>
	public class TElBZip2DecompressingUnit : TElArcProcessingUnit
	{
		protected TBzip2Context FBZip2Ctx;
		protected uint FVerbosity;
		protected bool FSmall;

		protected bool DecomprOutput(byte[] Buffer, int StartIndex, int Size, object Param)
		{
			DoOutputData(Buffer, StartIndex, Size);
			return true;
		}

		public override void InitializeProcessing()
		{
			base.InitializeProcessing();
			SBBzip2.__Global.InitializeDecompression(ref FBZip2Ctx, (int)FVerbosity, FSmall);
		}

		public override void ProcessBlock(byte[] Buffer, int Index, ref int Size)
		{
			if (Size > 0)
				SBBzip2.__Global.Decompress(ref FBZip2Ctx, Buffer, Index, (uint)Size, new TSBBzip2OutputFunc(DecomprOutput), null);
		}

		public override void FinalizeProcessing()
		{
			SBBzip2.__Global.FinalizeDecompression(ref FBZip2Ctx, new TSBBzip2OutputFunc(DecomprOutput), null);
			base.FinalizeProcessing();
		}

		public uint Verbosity { get { return FVerbosity; } set { FVerbosity = value; } }

		public bool Small { get { return FSmall; } set { FSmall = value; } }
	}
}
