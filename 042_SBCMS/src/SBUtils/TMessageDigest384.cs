using System.Runtime.InteropServices;

namespace SBUtils
{
	/// <summary>
	/// A 384-bit message digest. The words hold the digest bytes in memory order, so the
	/// structure's bytes are the digest itself.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct TMessageDigest384
	{
		public ulong A;
		public ulong B;
		public ulong C;
		public ulong D;
		public ulong E;
		public ulong F;
	}
}
