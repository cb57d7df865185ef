using System;
using SBUtils;

namespace SBMD
{
	/// <summary>
	/// MD5 (RFC 1321) and MD2 (RFC 1319) over explicit contexts, so a running hash can be copied
	/// field by field.
	/// </summary>
	public class __Global
	{
		private static readonly uint[] MD5T = new uint[64];
		private static readonly int[] MD5S = new int[] { 7, 12, 17, 22, 5, 9, 14, 20, 4, 11, 16, 23, 6, 10, 15, 21 };

		/// <summary>
		/// The MD2 substitution table of RFC 1319, built from the digits of pi.
		/// </summary>
		private static readonly byte[] MD2S = new byte[] {
			41, 46, 67, 201, 162, 216, 124, 1, 61, 54, 84, 161, 236, 240, 6, 19, 98, 167, 5, 243, 192, 199, 115, 140, 152, 147, 43, 217, 188, 76, 130, 202,
			30, 155, 87, 60, 253, 212, 224, 22, 103, 66, 111, 24, 138, 23, 229, 18, 190, 78, 196, 214, 218, 158, 222, 73, 160, 251, 245, 142, 187, 47, 238, 122,
			169, 104, 121, 145, 21, 178, 7, 63, 148, 194, 16, 137, 11, 34, 95, 33, 128, 127, 93, 154, 90, 144, 50, 39, 53, 62, 204, 231, 191, 247, 151, 3,
			255, 25, 48, 179, 72, 165, 181, 209, 215, 94, 146, 42, 172, 86, 170, 198, 79, 184, 56, 210, 150, 164, 125, 182, 118, 252, 107, 226, 156, 116, 4, 241,
			69, 157, 112, 89, 100, 113, 135, 32, 134, 91, 207, 101, 230, 45, 168, 2, 27, 96, 37, 173, 174, 176, 185, 246, 28, 70, 97, 105, 52, 64, 126, 15,
			85, 71, 163, 35, 221, 81, 175, 58, 195, 92, 249, 206, 186, 197, 234, 38, 44, 83, 13, 110, 133, 40, 132, 9, 211, 223, 205, 244, 65, 129, 77, 82,
			106, 220, 55, 200, 108, 193, 171, 250, 36, 225, 123, 8, 12, 189, 177, 74, 120, 136, 149, 139, 227, 99, 232, 109, 233, 203, 213, 254, 59, 0, 29, 57,
			242, 239, 183, 14, 102, 88, 208, 228, 166, 119, 114, 248, 235, 117, 75, 10, 49, 68, 80, 180, 143, 237, 31, 26, 219, 153, 141, 51, 159, 17, 131, 20 };

		static __Global()
		{
			for (int i = 0; i < 64; i++)
				MD5T[i] = (uint)(long)Math.Floor(Math.Abs(Math.Sin(i + 1)) * 4294967296.0);
		}

		// MD5

		public static void InitializeMD5(ref TMD5Context Context)
		{
			Context.Initialize();
			Context.Size = 0;
			Context.BufSize = 0;
			Context.A = 0x67452301;
			Context.B = 0xEFCDAB89;
			Context.C = 0x98BADCFE;
			Context.D = 0x10325476;
		}

		private static void CompressMD5(ref TMD5Context Context, byte[] Block, int Offset)
		{
			uint[] X = new uint[16];
			for (int i = 0; i < 16; i++)
				X[i] = Block[Offset + i * 4] | ((uint)Block[Offset + i * 4 + 1] << 8) | ((uint)Block[Offset + i * 4 + 2] << 16) | ((uint)Block[Offset + i * 4 + 3] << 24);
			uint A = Context.A, B = Context.B, C = Context.C, D = Context.D;
			for (int i = 0; i < 64; i++)
			{
				uint F;
				int G;
				if (i < 16) { F = (B & C) | (~B & D); G = i; }
				else if (i < 32) { F = (D & B) | (~D & C); G = (5 * i + 1) & 15; }
				else if (i < 48) { F = B ^ C ^ D; G = (3 * i + 5) & 15; }
				else { F = C ^ (B | ~D); G = (7 * i) & 15; }
				uint T = A + F + MD5T[i] + X[G];
				int S = MD5S[((i >> 4) << 2) | (i & 3)];
				A = D;
				D = C;
				C = B;
				B = B + ((T << S) | (T >> (32 - S)));
			}
			Context.A += A;
			Context.B += B;
			Context.C += C;
			Context.D += D;
		}

		public static void HashMD5(ref TMD5Context Context, byte[] Chunk, int StartIndex, uint Size)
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
					CompressMD5(ref Context, Context.Buffer, 0);
					Context.BufSize = 0;
				}
			}
		}

		public static void HashMD5(ref TMD5Context Context, byte[] Chunk, uint Size)
		{
			HashMD5(ref Context, Chunk, 0, Size);
		}

		public static TMessageDigest128 FinalizeMD5(ref TMD5Context Context)
		{
			long Bits = Context.Size * 8;
			byte[] Pad = new byte[(Context.BufSize < 56) ? 64 - Context.BufSize : 128 - Context.BufSize];
			Pad[0] = 0x80;
			for (int i = 0; i < 8; i++)
				Pad[Pad.Length - 8 + i] = (byte)(Bits >> (8 * i));
			long Saved = Context.Size;
			HashMD5(ref Context, Pad, 0, (uint)Pad.Length);
			Context.Size = Saved;
			TMessageDigest128 Result;
			Result.A = Context.A;
			Result.B = Context.B;
			Result.C = Context.C;
			Result.D = Context.D;
			return Result;
		}

		public static TMessageDigest128 HashMD5(byte[] Buffer, int StartIndex, uint Size)
		{
			TMD5Context Context = new TMD5Context();
			InitializeMD5(ref Context);
			HashMD5(ref Context, Buffer, StartIndex, Size);
			return FinalizeMD5(ref Context);
		}

		public static TMessageDigest128 HashMD5(byte[] Buffer, uint Size)
		{
			return HashMD5(Buffer, 0, Size);
		}

		public static TMessageDigest128 HashMD5(byte[] Buffer)
		{
			return HashMD5(Buffer, 0, (uint)((Buffer != null) ? Buffer.Length : 0));
		}

		// MD2

		public static void InitializeMD2(ref TMD2Context Context)
		{
			Context.Initialize();
			Context.Size = 0;
			Context.BufSize = 0;
		}

		private static void CompressMD2(ref TMD2Context Context, byte[] Block, int Offset)
		{
			byte[] X = new byte[48];
			for (int j = 0; j < 16; j++)
			{
				X[j] = Context.State[j];
				X[16 + j] = Block[Offset + j];
				X[32 + j] = (byte)(X[16 + j] ^ X[j]);
			}
			int T = 0;
			for (int j = 0; j < 18; j++)
			{
				for (int k = 0; k < 48; k++)
				{
					X[k] ^= MD2S[T];
					T = X[k];
				}
				T = (T + j) & 0xFF;
			}
			Array.Copy(X, 0, Context.State, 0, 16);
		}

		private static void ProcessMD2Block(ref TMD2Context Context, byte[] Block, int Offset)
		{
			byte L = Context.Checksum[15];
			for (int j = 0; j < 16; j++)
			{
				Context.Checksum[j] ^= MD2S[Block[Offset + j] ^ L];
				L = Context.Checksum[j];
			}
			CompressMD2(ref Context, Block, Offset);
		}

		public static void HashMD2(ref TMD2Context Context, byte[] Chunk, int StartIndex, int Count)
		{
			if (Context.Buffer == null)
				Context.Initialize();
			int Index = StartIndex;
			int Left = Count;
			Context.Size += Left;
			while (Left > 0)
			{
				int N = Math.Min(16 - Context.BufSize, Left);
				Array.Copy(Chunk, Index, Context.Buffer, Context.BufSize, N);
				Context.BufSize += N;
				Index += N;
				Left -= N;
				if (Context.BufSize == 16)
				{
					ProcessMD2Block(ref Context, Context.Buffer, 0);
					Context.BufSize = 0;
				}
			}
		}

		/// <summary>
		/// Pads with N bytes of value N (1 to 16), then compresses the checksum block.
		/// </summary>
		public static TMessageDigest128 FinalizeMD2(ref TMD2Context Context)
		{
			int N = 16 - Context.BufSize;
			for (int i = Context.BufSize; i < 16; i++)
				Context.Buffer[i] = (byte)N;
			ProcessMD2Block(ref Context, Context.Buffer, 0);
			Context.BufSize = 0;
			byte[] Checksum = (byte[])Context.Checksum.Clone();
			CompressMD2(ref Context, Checksum, 0);
			return SBUtils.__Global.ByteArrayToStructure<TMessageDigest128>(Context.State);
		}

		public static TMessageDigest128 HashMD2(byte[] Buffer, int StartIndex, int Count)
		{
			TMD2Context Context = new TMD2Context();
			InitializeMD2(ref Context);
			HashMD2(ref Context, Buffer, StartIndex, Count);
			return FinalizeMD2(ref Context);
		}
	}
}
