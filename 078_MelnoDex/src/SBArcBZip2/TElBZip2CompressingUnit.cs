using SBArcBase;
using SBBzip2;

namespace SBArcBZip2
{
	/// <summary>Compresses data into a bzip2 stream; WrittenData counts the bytes produced.</summary>
	public class TElBZip2CompressingUnit : TElArcProcessingUnit
	{
		protected TBzip2Context FBZip2Ctx;
		protected uint FCompressionLevel = 9;
		protected uint FVerbosity;
		protected uint FWorkFactor = 30;
		protected ulong FWrittenData;

		protected bool ComprOutput(byte[] Buffer, int StartIndex, int Size, object Param)
		{
			FWrittenData += (ulong)Size;
			DoOutputData(Buffer, StartIndex, Size);
			return true;
		}

		public override void InitializeProcessing()
		{
			base.InitializeProcessing();
			FWrittenData = 0;
			SBBzip2.__Global.InitializeCompression(ref FBZip2Ctx, (int)FCompressionLevel, (int)FVerbosity, (int)FWorkFactor);
		}

		public override void ProcessBlock(byte[] Buffer, int Index, ref int Size)
		{
			if (Size > 0)
				SBBzip2.__Global.Compress(ref FBZip2Ctx, Buffer, Index, (uint)Size, new TSBBzip2OutputFunc(ComprOutput), null);
		}

		public override void FinalizeProcessing()
		{
			SBBzip2.__Global.FinalizeCompression(ref FBZip2Ctx, new TSBBzip2OutputFunc(ComprOutput), null);
			base.FinalizeProcessing();
		}

		public uint CompressionLevel { get { return FCompressionLevel; } set { FCompressionLevel = value; } }

		public uint Verbosity { get { return FVerbosity; } set { FVerbosity = value; } }

		public uint WorkFactor { get { return FWorkFactor; } set { FWorkFactor = value; } }

		public ulong WrittenData { get { return FWrittenData; } }
	}
}
