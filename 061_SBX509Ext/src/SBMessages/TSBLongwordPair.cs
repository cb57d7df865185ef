using System;
using System.Runtime.InteropServices;

namespace SBMessages
{
	/// <summary>
	/// A pair of 32-bit words: an algorithm and its key length in bits, as the encryptor's
	/// algorithm tables list them (SMIMECapabilities of each recipient).
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct TSBLongwordPair
	{
		public uint A;
		public uint B;

		public TSBLongwordPair(uint A, uint B)
		{
			this.A = A;
			this.B = B;
		}
	}
}
