using System;
using SBUtils;

namespace SBSHA
{
	/// <summary>
	/// SHA-1 (FIPS 180-4) over an explicit context, so a running hash can be copied field by field.
	/// </summary>
	public class __Global
	{
		public static void InitializeSHA1(ref TSHA1Context Context)
		{
			Context.Initialize();
			Context.Size = 0;
			Context.BufSize = 0;
			Context.A = 0x67452301;
			Context.B = 0xEFCDAB89;
			Context.C = 0x98BADCFE;
			Context.D = 0x10325476;
			Context.E = 0xC3D2E1F0;
		}

		private static uint Rol(uint X, int N)
		{
			return (X << N) | (X >> (32 - N));
		}

		private static void Compress(ref TSHA1Context Context, byte[] Block, int Offset)
		{
			uint[] W = Context.LChunk;
			for (int i = 0; i < 16; i++)
				W[i] = ((uint)Block[Offset + i * 4] << 24) | ((uint)Block[Offset + i * 4 + 1] << 16) | ((uint)Block[Offset + i * 4 + 2] << 8) | Block[Offset + i * 4 + 3];
			for (int i = 16; i < 80; i++)
				W[i] = Rol(W[i - 3] ^ W[i - 8] ^ W[i - 14] ^ W[i - 16], 1);
			uint A = Context.A, B = Context.B, C = Context.C, D = Context.D, E = Context.E, T;
			for (int i = 0; i < 80; i++)
			{
				if (i < 20)
					T = ((B & C) | (~B & D)) + 0x5A827999;
				else if (i < 40)
					T = (B ^ C ^ D) + 0x6ED9EBA1;
				else if (i < 60)
					T = ((B & C) | (B & D) | (C & D)) + 0x8F1BBCDC;
				else
					T = (B ^ C ^ D) + 0xCA62C1D6;
				T += Rol(A, 5) + E + W[i];
				E = D;
				D = C;
				C = Rol(B, 30);
				B = A;
				A = T;
			}
			Context.A += A;
			Context.B += B;
			Context.C += C;
			Context.D += D;
			Context.E += E;
		}

		public static void HashSHA1(ref TSHA1Context Context, byte[] Chunk, int StartIndex, uint Size)
		{
			if ((Context.Buffer == null) || (Context.LChunk == null))
				Context.Initialize();
			int Index = StartIndex;
			int Left = (int)Size;
			Context.Size += Left;
			while (Left > 0)
			{
				if ((Context.BufSize == 0) && (Left >= 64))
				{
					Compress(ref Context, Chunk, Index);
					Index += 64;
					Left -= 64;
					continue;
				}
				int N = Math.Min(64 - (int)Context.BufSize, Left);
				Array.Copy(Chunk, Index, Context.Buffer, (int)Context.BufSize, N);
				Context.BufSize += (uint)N;
				Index += N;
				Left -= N;
				if (Context.BufSize == 64)
				{
					Compress(ref Context, Context.Buffer, 0);
					Context.BufSize = 0;
				}
			}
		}

		public static void HashSHA1(ref TSHA1Context Context, byte[] Chunk, uint Size)
		{
			HashSHA1(ref Context, Chunk, 0, Size);
		}

		public static void HashSHA1(ref TSHA1Context Context, byte[] Chunk)
		{
			HashSHA1(ref Context, Chunk, 0, (uint)((Chunk != null) ? Chunk.Length : 0));
		}

		/// <summary>
		/// Pads the message (0x80, zeros, the bit length big-endian) and returns the digest.
		/// </summary>
		public static TMessageDigest160 FinalizeSHA1(ref TSHA1Context Context)
		{
			long Bits = Context.Size * 8;
			byte[] Pad = new byte[(Context.BufSize < 56) ? 64 - Context.BufSize : 128 - Context.BufSize];
			Pad[0] = 0x80;
			for (int i = 0; i < 8; i++)
				Pad[Pad.Length - 1 - i] = (byte)(Bits >> (8 * i));
			long Saved = Context.Size;
			HashSHA1(ref Context, Pad, 0, (uint)Pad.Length);
			Context.Size = Saved;
			uint[] H = new uint[] { Context.A, Context.B, Context.C, Context.D, Context.E };
			byte[] Digest = new byte[20];
			for (int i = 0; i < 20; i++)
				Digest[i] = (byte)(H[i >> 2] >> (24 - 8 * (i & 3)));
			return SBUtils.__Global.ByteArrayToStructure<TMessageDigest160>(Digest);
		}

		public static TMessageDigest160 HashSHA1(byte[] Buffer, int StartIndex, uint Size)
		{
			TSHA1Context Context = new TSHA1Context();
			InitializeSHA1(ref Context);
			HashSHA1(ref Context, Buffer, StartIndex, Size);
			return FinalizeSHA1(ref Context);
		}

		public static TMessageDigest160 HashSHA1(byte[] Buffer, uint Size)
		{
			return HashSHA1(Buffer, 0, Size);
		}

		public static TMessageDigest160 HashSHA1(byte[] Buffer)
		{
			return HashSHA1(Buffer, 0, (uint)((Buffer != null) ? Buffer.Length : 0));
		}
	}
}
