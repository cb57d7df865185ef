/*
 * Holds SHA-1 running state; Initialize allocates both arrays before use.
 */
using System;
using System.Security.Cryptography;

/*
* SHA-1 message digest algorithm
*/

namespace SBSHA
{
	public struct TSHA1Context
	{
		public Int64 Size;
		public Byte[] Buffer;
		public UInt32[] LChunk;
		public UInt32 BufSize;
		public UInt32 A, B, C, D, E;

		public void Initialize()
		{
			Buffer = new Byte[64];
			// Sized to SHA-1's 80 rounds, one 32-bit word each.
			LChunk = new UInt32[80];
		}
	}
}
