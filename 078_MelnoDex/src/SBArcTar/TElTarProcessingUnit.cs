using SBArcBase;

namespace SBArcTar
{
	/// <summary>Copies an entry's data unchanged (TAR stores data as it is); WrittenData counts it.</summary>
	public class TElTarProcessingUnit : TElArcProcessingUnit
	{
		protected TElTarArchiveDirectoryEntry FProcessingEntry;
		protected ulong FWrittenData;

		public override void InitializeProcessing()
		{
			base.InitializeProcessing();
			FWrittenData = 0;
		}

		protected override void DoOutputData(byte[] Buffer, int Index, int Size)
		{
			FWrittenData += (ulong)(Size > 0 ? Size : 0);
			base.DoOutputData(Buffer, Index, Size);
		}

		public TElTarArchiveDirectoryEntry ProcessingEntry
		{
			get { return FProcessingEntry; }
			set { FProcessingEntry = value; }
		}

		public ulong WrittenData
		{
			get { return FWrittenData; }
		}
	}
}
