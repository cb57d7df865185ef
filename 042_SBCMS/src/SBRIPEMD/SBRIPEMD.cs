/*
 * Holds RIPEMD-160 running state; Initialize must allocate Buffer before use.
 */
using System;
using System.Security.Cryptography;

namespace SBRIPEMD
{
	public struct TRMD160Context
	{
		public UInt32[] Buffer;
		public UInt32 BufSize;
		public UInt32 h1;
		public UInt32 h2;
		public UInt32 h3;
		public UInt32 h4;
		public UInt32 h5;
		public UInt32 MessageSizeLo;
		public UInt32 MessageSizeHi;

		public void Initialize()
		{
			// Sixteen 32-bit words make one 64-byte block.
			Buffer = new uint[16];
		}
	}

	public class Unit : __Global
	{
		public Unit()
		{
		}
	}

}
