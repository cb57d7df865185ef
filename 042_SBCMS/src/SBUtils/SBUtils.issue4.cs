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

		// The digest helpers below stand in SBUtils.cs of the core as well; the copy here goes
		// once the core's lands.
		public static byte[] DigestToBinary128(TMessageDigest128 Digest) { return Digest.Value; }
		public static byte[] DigestToBinary160(TMessageDigest160 Digest) { return Digest.Value; }
		public static byte[] DigestToByteArray128(TMessageDigest128 Digest) { return Digest.Value; }
		public static byte[] DigestToByteArray160(TMessageDigest160 Digest) { return Digest.Value; }
		public static byte[] StructureToByteArray(TMessageDigest128 Digest) { return Digest.Value; }
		public static byte[] StructureToByteArray(TMessageDigest160 Digest) { return Digest.Value; }
		public static byte[] StructureToByteArray(TMessageDigest224 Digest) { return Digest.Value; }
		public static byte[] StructureToByteArray(TMessageDigest256 Digest) { return Digest.Value; }
		public static byte[] StructureToByteArray(TMessageDigest384 Digest) { return Digest.Value; }
		public static byte[] StructureToByteArray(TMessageDigest512 Digest) { return Digest.Value; }

		public static bool CompareMD128(TMessageDigest128 D1, TMessageDigest128 D2)
		{
			return CompareContent(D1.Value, D2.Value);
		}

		public static bool CompareMD160(TMessageDigest160 D1, TMessageDigest160 D2)
		{
			return CompareContent(D1.Value, D2.Value);
		}

		public static void BinaryToDigest(byte[] Buffer, ref TMessageDigest160 Digest)
		{
			Digest = new TMessageDigest160(Buffer);
		}
	}
}
