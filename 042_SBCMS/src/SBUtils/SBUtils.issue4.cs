using System;
using System.Runtime.InteropServices;

namespace SBUtils
{
	public static partial class __Global
	{
		/// <summary>
		/// Pascal's Move between arrays of other element types: Count bytes, as they lie in
		/// memory (a DES schedule copied into words).
		/// </summary>
		public static void Move(byte[,] Src, int SrcIndex, uint[] Dest, int DestIndex, int Count)
		{
			if (Count > 0)
				Buffer.BlockCopy(Src, SrcIndex, Dest, DestIndex, Count);
		}

		public static void BinaryToDigest(byte[] Buffer, ref TMessageDigest160 Digest)
		{
			Digest = new TMessageDigest160(Buffer);
		}
	}
}
