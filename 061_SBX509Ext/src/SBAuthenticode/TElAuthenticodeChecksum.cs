using SBUtils;

namespace SBAuthenticode
{
	/// <summary>The PE image checksum over the bytes fed in, for the manager's passes over a file.</summary>
	public class TElAuthenticodeChecksum : TSBDisposableBase
	{
		private TChecksumContext FContext;

		public TElAuthenticodeChecksum()
		{
			__Global.InitializeChecksum(ref FContext);
		}

		public void Clear()
		{
			__Global.InitializeChecksum(ref FContext);
		}

		public void Update(byte[] Buffer, int Offset, int Size)
		{
			__Global.CalcChecksum(ref FContext, SBUtils.__Global.CloneBuffer(Buffer, Offset, Size), (uint)Size);
		}

		public void Update(byte[] Buffer)
		{
			__Global.CalcChecksum(ref FContext, Buffer, (uint)((Buffer != null) ? Buffer.Length : 0));
		}

		/// <summary>The checksum of a file of FileSize bytes; the context may go on being fed.</summary>
		public uint Finish(uint FileSize)
		{
			TChecksumContext Context = FContext;
			return __Global.FinalizeChecksum(ref Context, FileSize);
		}
	}
}
