using System.IO;
using SBUtils;

namespace SBArcBase
{
	/// <summary>
	/// One stage of an archive's data pipeline (compress, decompress, encrypt, hash...).
	/// ProcessBlock takes input; what the stage produces goes through DoOutputData to OutputStream
	/// or, without one, to OutputEvent.
	/// </summary>
	public class TElArcProcessingUnit : TSBDisposableBase
	{
		protected Stream FOutputStream;
		protected TSBArcWriteEvent FOutputEvent;
		protected bool FInitialized;

		public TElArcProcessingUnit() : base()
		{
		}

		public override void Destroy()
		{
			FOutputStream = null;
			FOutputEvent = null;
			base.Destroy();
		}

		public virtual void InitializeProcessing()
		{
			FInitialized = true;
		}

		/// <summary>Processes Size bytes of Buffer from Index; Size tells back how many were taken.</summary>
		public virtual void ProcessBlock(byte[] Buffer, int Index, ref int Size)
		{
			DoOutputData(Buffer, Index, Size);
		}

		public virtual void FinalizeProcessing()
		{
			FInitialized = false;
		}

		protected virtual void DoOutputData(byte[] Buffer, int Index, int Size)
		{
			if (Size <= 0)
				return;
			if (FOutputStream != null)
				FOutputStream.Write(Buffer, Index, Size);
			else if (FOutputEvent != null)
				FOutputEvent(this, Buffer, Index, Size);
		}

		public Stream OutputStream
		{
			get { return FOutputStream; }
			set { FOutputStream = value; }
		}

		public TSBArcWriteEvent OutputEvent
		{
			get { return FOutputEvent; }
			set { FOutputEvent = value; }
		}
	}
}
