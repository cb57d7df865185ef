using System.Runtime.InteropServices;

namespace SBUtils
{
	/// <summary>
	/// A 224-bit message digest. The words hold the digest bytes in memory order, so the
	/// structure's bytes are the digest itself.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct TMessageDigest224
	{
		public uint A;
		public uint B;
		public uint C;
		public uint D;
		public uint E;
		public uint F;
		public uint G;
	}
}
