using System;
using SBUtils;

namespace SBSHA2
{
	/// <summary>
	/// SHA-224, SHA-256, SHA-384 and SHA-512 (FIPS 180-4) over explicit contexts.
	/// </summary>
	public class __Global
	{
		private static readonly uint[] K256 = new uint[] {
			0x428a2f98, 0x71374491, 0xb5c0fbcf, 0xe9b5dba5, 0x3956c25b, 0x59f111f1, 0x923f82a4, 0xab1c5ed5,
			0xd807aa98, 0x12835b01, 0x243185be, 0x550c7dc3, 0x72be5d74, 0x80deb1fe, 0x9bdc06a7, 0xc19bf174,
			0xe49b69c1, 0xefbe4786, 0x0fc19dc6, 0x240ca1cc, 0x2de92c6f, 0x4a7484aa, 0x5cb0a9dc, 0x76f988da,
			0x983e5152, 0xa831c66d, 0xb00327c8, 0xbf597fc7, 0xc6e00bf3, 0xd5a79147, 0x06ca6351, 0x14292967,
			0x27b70a85, 0x2e1b2138, 0x4d2c6dfc, 0x53380d13, 0x650a7354, 0x766a0abb, 0x81c2c92e, 0x92722c85,
			0xa2bfe8a1, 0xa81a664b, 0xc24b8b70, 0xc76c51a3, 0xd192e819, 0xd6990624, 0xf40e3585, 0x106aa070,
			0x19a4c116, 0x1e376c08, 0x2748774c, 0x34b0bcb5, 0x391c0cb3, 0x4ed8aa4a, 0x5b9cca4f, 0x682e6ff3,
			0x748f82ee, 0x78a5636f, 0x84c87814, 0x8cc70208, 0x90befffa, 0xa4506ceb, 0xbef9a3f7, 0xc67178f2 };

		private static readonly ulong[] K512 = new ulong[] {
			0x428a2f98d728ae22, 0x7137449123ef65cd, 0xb5c0fbcfec4d3b2f, 0xe9b5dba58189dbbc, 0x3956c25bf348b538, 0x59f111f1b605d019,
			0x923f82a4af194f9b, 0xab1c5ed5da6d8118, 0xd807aa98a3030242, 0x12835b0145706fbe, 0x243185be4ee4b28c, 0x550c7dc3d5ffb4e2,
			0x72be5d74f27b896f, 0x80deb1fe3b1696b1, 0x9bdc06a725c71235, 0xc19bf174cf692694, 0xe49b69c19ef14ad2, 0xefbe4786384f25e3,
			0x0fc19dc68b8cd5b5, 0x240ca1cc77ac9c65, 0x2de92c6f592b0275, 0x4a7484aa6ea6e483, 0x5cb0a9dcbd41fbd4, 0x76f988da831153b5,
			0x983e5152ee66dfab, 0xa831c66d2db43210, 0xb00327c898fb213f, 0xbf597fc7beef0ee4, 0xc6e00bf33da88fc2, 0xd5a79147930aa725,
			0x06ca6351e003826f, 0x142929670a0e6e70, 0x27b70a8546d22ffc, 0x2e1b21385c26c926, 0x4d2c6dfc5ac42aed, 0x53380d139d95b3df,
			0x650a73548baf63de, 0x766a0abb3c77b2a8, 0x81c2c92e47edaee6, 0x92722c851482353b, 0xa2bfe8a14cf10364, 0xa81a664bbc423001,
			0xc24b8b70d0f89791, 0xc76c51a30654be30, 0xd192e819d6ef5218, 0xd69906245565a910, 0xf40e35855771202a, 0x106aa07032bbd1b8,
			0x19a4c116b8d2d0c8, 0x1e376c085141ab53, 0x2748774cdf8eeb99, 0x34b0bcb5e19b48a8, 0x391c0cb3c5c95a63, 0x4ed8aa4ae3418acb,
			0x5b9cca4f7763e373, 0x682e6ff3d6b2b8a3, 0x748f82ee5defb2fc, 0x78a5636f43172f60, 0x84c87814a1f0ab72, 0x8cc702081a6439ec,
			0x90befffa23631e28, 0xa4506cebde82bde9, 0xbef9a3f7b2c67915, 0xc67178f2e372532b, 0xca273eceea26619c, 0xd186b8c721c0c207,
			0xeada7dd6cde0eb1e, 0xf57d4f7fee6ed178, 0x06f067aa72176fba, 0x0a637dc5a2c898a6, 0x113f9804bef90dae, 0x1b710b35131c471b,
			0x28db77f523047d84, 0x32caab7b40c72493, 0x3c9ebe0a15c9bebc, 0x431d67c49c100d4c, 0x4cc5d4becb3e42b6, 0x597f299cfc657e2a,
			0x5fcb6fab3ad6faec, 0x6c44198c4a475817 };

		// SHA-224 and SHA-256

		private static void Init256(ref TSHA256Context Context, uint[] IV)
		{
			Context.Initialize();
			Context.Size = 0;
			Context.BufSize = 0;
			Context.A = IV[0]; Context.B = IV[1]; Context.C = IV[2]; Context.D = IV[3];
			Context.E = IV[4]; Context.F = IV[5]; Context.G = IV[6]; Context.H = IV[7];
		}

		public static void InitializeSHA256(ref TSHA256Context Context)
		{
			Init256(ref Context, new uint[] { 0x6a09e667, 0xbb67ae85, 0x3c6ef372, 0xa54ff53a, 0x510e527f, 0x9b05688c, 0x1f83d9ab, 0x5be0cd19 });
		}

		public static void InitializeSHA224(ref TSHA256Context Context)
		{
			Init256(ref Context, new uint[] { 0xc1059ed8, 0x367cd507, 0x3070dd17, 0xf70e5939, 0xffc00b31, 0x68581511, 0x64f98fa7, 0xbefa4fa4 });
		}

		private static uint Ror(uint X, int N)
		{
			return (X >> N) | (X << (32 - N));
		}

		private static void Compress256(ref TSHA256Context Context, byte[] Block, int Offset)
		{
			uint[] W = new uint[64];
			for (int i = 0; i < 16; i++)
				W[i] = ((uint)Block[Offset + i * 4] << 24) | ((uint)Block[Offset + i * 4 + 1] << 16) | ((uint)Block[Offset + i * 4 + 2] << 8) | Block[Offset + i * 4 + 3];
			for (int i = 16; i < 64; i++)
				W[i] = (Ror(W[i - 2], 17) ^ Ror(W[i - 2], 19) ^ (W[i - 2] >> 10)) + W[i - 7] + (Ror(W[i - 15], 7) ^ Ror(W[i - 15], 18) ^ (W[i - 15] >> 3)) + W[i - 16];
			uint a = Context.A, b = Context.B, c = Context.C, d = Context.D, e = Context.E, f = Context.F, g = Context.G, h = Context.H;
			for (int i = 0; i < 64; i++)
			{
				uint T1 = h + (Ror(e, 6) ^ Ror(e, 11) ^ Ror(e, 25)) + ((e & f) ^ (~e & g)) + K256[i] + W[i];
				uint T2 = (Ror(a, 2) ^ Ror(a, 13) ^ Ror(a, 22)) + ((a & b) ^ (a & c) ^ (b & c));
				h = g; g = f; f = e; e = d + T1; d = c; c = b; b = a; a = T1 + T2;
			}
			Context.A += a; Context.B += b; Context.C += c; Context.D += d;
			Context.E += e; Context.F += f; Context.G += g; Context.H += h;
		}

		public static void HashSHA256(ref TSHA256Context Context, byte[] Chunk, int StartIndex, uint Size)
		{
			if (Context.Buffer == null)
				Context.Initialize();
			int Index = StartIndex;
			int Left = (int)Size;
			Context.Size += Left;
			while (Left > 0)
			{
				int N = Math.Min(64 - (int)Context.BufSize, Left);
				Array.Copy(Chunk, Index, Context.Buffer, (int)Context.BufSize, N);
				Context.BufSize += (uint)N;
				Index += N;
				Left -= N;
				if (Context.BufSize == 64)
				{
					Compress256(ref Context, Context.Buffer, 0);
					Context.BufSize = 0;
				}
			}
		}

		public static void HashSHA224(ref TSHA256Context Context, byte[] Chunk, int StartIndex, uint Size)
		{
			HashSHA256(ref Context, Chunk, StartIndex, Size);
		}

		private static byte[] Final256(ref TSHA256Context Context, int Words)
		{
			long Bits = Context.Size * 8;
			byte[] Pad = new byte[(Context.BufSize < 56) ? 64 - Context.BufSize : 128 - Context.BufSize];
			Pad[0] = 0x80;
			for (int i = 0; i < 8; i++)
				Pad[Pad.Length - 1 - i] = (byte)(Bits >> (8 * i));
			long Saved = Context.Size;
			HashSHA256(ref Context, Pad, 0, (uint)Pad.Length);
			Context.Size = Saved;
			uint[] H = new uint[] { Context.A, Context.B, Context.C, Context.D, Context.E, Context.F, Context.G, Context.H };
			byte[] Result = new byte[Words * 4];
			for (int i = 0; i < Result.Length; i++)
				Result[i] = (byte)(H[i >> 2] >> (24 - 8 * (i & 3)));
			return Result;
		}

		public static TMessageDigest256 FinalizeSHA256(ref TSHA256Context Context)
		{
			return SBUtils.__Global.ByteArrayToStructure<TMessageDigest256>(Final256(ref Context, 8));
		}

		public static TMessageDigest224 FinalizeSHA224(ref TSHA256Context Context)
		{
			return SBUtils.__Global.ByteArrayToStructure<TMessageDigest224>(Final256(ref Context, 7));
		}

		public static TMessageDigest256 HashSHA256(byte[] Buffer, int StartIndex, uint Size)
		{
			TSHA256Context Context = new TSHA256Context();
			InitializeSHA256(ref Context);
			HashSHA256(ref Context, Buffer, StartIndex, Size);
			return FinalizeSHA256(ref Context);
		}

		public static TMessageDigest224 HashSHA224(byte[] Buffer, int StartIndex, uint Size)
		{
			TSHA256Context Context = new TSHA256Context();
			InitializeSHA224(ref Context);
			HashSHA256(ref Context, Buffer, StartIndex, Size);
			return FinalizeSHA224(ref Context);
		}

		// SHA-384 and SHA-512

		private static void Init512(ref TSHA512Context Context, ulong[] IV)
		{
			Context.Initialize();
			Context.Size = 0;
			Context.BufSize = 0;
			Context.A = IV[0]; Context.B = IV[1]; Context.C = IV[2]; Context.D = IV[3];
			Context.E = IV[4]; Context.F = IV[5]; Context.G = IV[6]; Context.H = IV[7];
		}

		public static void InitializeSHA512(ref TSHA512Context Context)
		{
			Init512(ref Context, new ulong[] { 0x6a09e667f3bcc908, 0xbb67ae8584caa73b, 0x3c6ef372fe94f82b, 0xa54ff53a5f1d36f1, 0x510e527fade682d1, 0x9b05688c2b3e6c1f, 0x1f83d9abfb41bd6b, 0x5be0cd19137e2179 });
		}

		public static void InitializeSHA384(ref TSHA512Context Context)
		{
			Init512(ref Context, new ulong[] { 0xcbbb9d5dc1059ed8, 0x629a292a367cd507, 0x9159015a3070dd17, 0x152fecd8f70e5939, 0x67332667ffc00b31, 0x8eb44a8768581511, 0xdb0c2e0d64f98fa7, 0x47b5481dbefa4fa4 });
		}

		private static ulong Ror64(ulong X, int N)
		{
			return (X >> N) | (X << (64 - N));
		}

		private static void Compress512(ref TSHA512Context Context, byte[] Block, int Offset)
		{
			ulong[] W = new ulong[80];
			for (int i = 0; i < 16; i++)
			{
				ulong V = 0;
				for (int j = 0; j < 8; j++)
					V = (V << 8) | Block[Offset + i * 8 + j];
				W[i] = V;
			}
			for (int i = 16; i < 80; i++)
				W[i] = (Ror64(W[i - 2], 19) ^ Ror64(W[i - 2], 61) ^ (W[i - 2] >> 6)) + W[i - 7] + (Ror64(W[i - 15], 1) ^ Ror64(W[i - 15], 8) ^ (W[i - 15] >> 7)) + W[i - 16];
			ulong a = Context.A, b = Context.B, c = Context.C, d = Context.D, e = Context.E, f = Context.F, g = Context.G, h = Context.H;
			for (int i = 0; i < 80; i++)
			{
				ulong T1 = h + (Ror64(e, 14) ^ Ror64(e, 18) ^ Ror64(e, 41)) + ((e & f) ^ (~e & g)) + K512[i] + W[i];
				ulong T2 = (Ror64(a, 28) ^ Ror64(a, 34) ^ Ror64(a, 39)) + ((a & b) ^ (a & c) ^ (b & c));
				h = g; g = f; f = e; e = d + T1; d = c; c = b; b = a; a = T1 + T2;
			}
			Context.A += a; Context.B += b; Context.C += c; Context.D += d;
			Context.E += e; Context.F += f; Context.G += g; Context.H += h;
		}

		public static void HashSHA512(ref TSHA512Context Context, byte[] Chunk, int StartIndex, uint Size)
		{
			if (Context.Buffer == null)
				Context.Initialize();
			int Index = StartIndex;
			int Left = (int)Size;
			Context.Size += Left;
			while (Left > 0)
			{
				int N = Math.Min(128 - (int)Context.BufSize, Left);
				Array.Copy(Chunk, Index, Context.Buffer, (int)Context.BufSize, N);
				Context.BufSize += (uint)N;
				Index += N;
				Left -= N;
				if (Context.BufSize == 128)
				{
					Compress512(ref Context, Context.Buffer, 0);
					Context.BufSize = 0;
				}
			}
		}

		public static void HashSHA384(ref TSHA512Context Context, byte[] Chunk, int StartIndex, uint Size)
		{
			HashSHA512(ref Context, Chunk, StartIndex, Size);
		}

		private static byte[] Final512(ref TSHA512Context Context, int Words)
		{
			long Bits = Context.Size * 8;
			byte[] Pad = new byte[(Context.BufSize < 112) ? 128 - Context.BufSize : 256 - Context.BufSize];
			Pad[0] = 0x80;
			for (int i = 0; i < 8; i++)
				Pad[Pad.Length - 1 - i] = (byte)(Bits >> (8 * i));
			long Saved = Context.Size;
			HashSHA512(ref Context, Pad, 0, (uint)Pad.Length);
			Context.Size = Saved;
			ulong[] H = new ulong[] { Context.A, Context.B, Context.C, Context.D, Context.E, Context.F, Context.G, Context.H };
			byte[] Result = new byte[Words * 8];
			for (int i = 0; i < Result.Length; i++)
				Result[i] = (byte)(H[i >> 3] >> (56 - 8 * (i & 7)));
			return Result;
		}

		public static TMessageDigest512 FinalizeSHA512(ref TSHA512Context Context)
		{
			return SBUtils.__Global.ByteArrayToStructure<TMessageDigest512>(Final512(ref Context, 8));
		}

		public static TMessageDigest384 FinalizeSHA384(ref TSHA512Context Context)
		{
			return SBUtils.__Global.ByteArrayToStructure<TMessageDigest384>(Final512(ref Context, 6));
		}

		public static TMessageDigest512 HashSHA512(byte[] Buffer, int StartIndex, uint Size)
		{
			TSHA512Context Context = new TSHA512Context();
			InitializeSHA512(ref Context);
			HashSHA512(ref Context, Buffer, StartIndex, Size);
			return FinalizeSHA512(ref Context);
		}

		public static TMessageDigest384 HashSHA384(byte[] Buffer, int StartIndex, uint Size)
		{
			TSHA512Context Context = new TSHA512Context();
			InitializeSHA384(ref Context);
			HashSHA512(ref Context, Buffer, StartIndex, Size);
			return FinalizeSHA384(ref Context);
		}
	}
}
