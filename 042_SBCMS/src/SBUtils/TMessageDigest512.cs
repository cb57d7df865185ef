using System.Runtime.InteropServices;

namespace SBUtils
{
	/// <summary>
	/// A 512-bit message digest. The words hold the digest bytes in memory order, so the
	/// structure's bytes are the digest itself.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct TMessageDigest512
	{
		public ulong A;
		public ulong B;
		public ulong C;
		public ulong D;
		public ulong E;
		public ulong F;
		public ulong G;
		public ulong H;
	}
}
