/*
 * Holds running state for MD5 and MD2 digests; the array fields stay null until Initialize
 * allocates them, so call it before use.
 */
using System;
using System.Security.Cryptography;

namespace SBMD
{
	public struct TMD5Context
	{
		public long Size;
		public Byte[] Buffer;
		public uint BufSize;
		public uint A;
		public uint B;
		public uint C;
		public uint D;

		public void Initialize()
		{
			// 64 bytes is one MD5 input block.
			Buffer = new byte[64];
		}
	}

	public struct TMD2Context
	{
		public long Size;
		public Byte[] Checksum;
		public Byte[] Buffer;
		public int BufSize;
		public Byte[] State;
		public void Initialize()
		{
			Checksum = new byte[16];
			Buffer = new byte[16];
			State = new byte[16];
		}
	}

	public class Unit : __Global
	{
		public Unit()
		{
		}
	}

}
