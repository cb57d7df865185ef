using System;
using SBUtils;

namespace SBRIPEMD
{
	/// <summary>
	/// RIPEMD-160 over an explicit context. The partial block is kept as sixteen little-endian
	/// words in Context.Buffer; BufSize counts its bytes.
	/// </summary>
	public class __Global
	{
		private static readonly int[] RL = new int[] {
			0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 7, 4, 13, 1, 10, 6, 15, 3, 12, 0, 9, 5, 2, 14, 11, 8,
			3, 10, 14, 4, 9, 15, 8, 1, 2, 7, 0, 6, 13, 11, 5, 12, 1, 9, 11, 10, 0, 8, 12, 4, 13, 3, 7, 15, 14, 5, 6, 2,
			4, 0, 5, 9, 7, 12, 2, 10, 14, 1, 3, 8, 11, 6, 15, 13 };
		private static readonly int[] RR = new int[] {
			5, 14, 7, 0, 9, 2, 11, 4, 13, 6, 15, 8, 1, 10, 3, 12, 6, 11, 3, 7, 0, 13, 5, 10, 14, 15, 8, 12, 4, 9, 1, 2,
			15, 5, 1, 3, 7, 14, 6, 9, 11, 8, 12, 2, 10, 0, 4, 13, 8, 6, 4, 1, 3, 11, 15, 0, 5, 12, 2, 13, 9, 7, 10, 14,
			12, 15, 10, 4, 1, 5, 8, 7, 6, 2, 13, 14, 0, 3, 9, 11 };
		private static readonly int[] SL = new int[] {
			11, 14, 15, 12, 5, 8, 7, 9, 11, 13, 14, 15, 6, 7, 9, 8, 7, 6, 8, 13, 11, 9, 7, 15, 7, 12, 15, 9, 11, 7, 13, 12,
			11, 13, 6, 7, 14, 9, 13, 15, 14, 8, 13, 6, 5, 12, 7, 5, 11, 12, 14, 15, 14, 15, 9, 8, 9, 14, 5, 6, 8, 6, 5, 12,
			9, 15, 5, 11, 6, 8, 13, 12, 5, 12, 13, 14, 11, 8, 5, 6 };
		private static readonly int[] SR = new int[] {
			8, 9, 9, 11, 13, 15, 15, 5, 7, 7, 8, 11, 14, 14, 12, 6, 9, 13, 15, 7, 12, 8, 9, 11, 7, 7, 12, 7, 6, 15, 13, 11,
			9, 7, 15, 11, 8, 6, 6, 14, 12, 13, 5, 14, 13, 13, 7, 5, 15, 5, 8, 11, 14, 14, 6, 14, 6, 9, 12, 9, 12, 5, 15, 8,
			8, 5, 12, 9, 12, 5, 14, 6, 8, 13, 6, 5, 15, 13, 11, 11 };
		private static readonly uint[] KL = new uint[] { 0x00000000, 0x5A827999, 0x6ED9EBA1, 0x8F1BBCDC, 0xA953FD4E };
		private static readonly uint[] KR = new uint[] { 0x50A28BE6, 0x5C4DD124, 0x6D703EF3, 0x7A6D76E9, 0x00000000 };

		public static void InitializeRMD160(ref TRMD160Context Context)
		{
			Context.Initialize();
			Context.BufSize = 0;
			Context.MessageSizeLo = 0;
			Context.MessageSizeHi = 0;
			Context.h1 = 0x67452301;
			Context.h2 = 0xEFCDAB89;
			Context.h3 = 0x98BADCFE;
			Context.h4 = 0x10325476;
			Context.h5 = 0xC3D2E1F0;
		}

		private static uint Rol(uint X, int N)
		{
			return (X << N) | (X >> (32 - N));
		}

		private static uint F(int J, uint X, uint Y, uint Z)
		{
			if (J < 16) return X ^ Y ^ Z;
			if (J < 32) return (X & Y) | (~X & Z);
			if (J < 48) return (X | ~Y) ^ Z;
			if (J < 64) return (X & Z) | (Y & ~Z);
			return X ^ (Y | ~Z);
		}

		private static void Compress(ref TRMD160Context Context)
		{
			uint[] X = Context.Buffer;
			uint AL = Context.h1, BL = Context.h2, CL = Context.h3, DL = Context.h4, EL = Context.h5;
			uint AR = AL, BR = BL, CR = CL, DR = DL, ER = EL, T;
			for (int J = 0; J < 80; J++)
			{
				T = Rol(AL + F(J, BL, CL, DL) + X[RL[J]] + KL[J >> 4], SL[J]) + EL;
				AL = EL; EL = DL; DL = Rol(CL, 10); CL = BL; BL = T;
				T = Rol(AR + F(79 - J, BR, CR, DR) + X[RR[J]] + KR[J >> 4], SR[J]) + ER;
				AR = ER; ER = DR; DR = Rol(CR, 10); CR = BR; BR = T;
			}
			T = Context.h2 + CL + DR;
			Context.h2 = Context.h3 + DL + ER;
			Context.h3 = Context.h4 + EL + AR;
			Context.h4 = Context.h5 + AL + BR;
			Context.h5 = Context.h1 + BL + CR;
			Context.h1 = T;
			Array.Clear(Context.Buffer, 0, 16);
		}

		private static void AddByte(ref TRMD160Context Context, byte B)
		{
			int P = (int)Context.BufSize;
			if (P == 0)
				Array.Clear(Context.Buffer, 0, 16);
			Context.Buffer[P >> 2] |= (uint)B << (8 * (P & 3));
			Context.BufSize++;
			if (Context.BufSize == 64)
			{
				Compress(ref Context);
				Context.BufSize = 0;
			}
		}

		public static void HashRMD160(ref TRMD160Context Context, byte[] Chunk, int StartIndex, uint Size)
		{
			if (Context.Buffer == null)
				Context.Initialize();
			ulong Total = (((ulong)Context.MessageSizeHi << 32) | Context.MessageSizeLo) + Size;
			Context.MessageSizeLo = (uint)Total;
			Context.MessageSizeHi = (uint)(Total >> 32);
			for (int i = 0; i < (int)Size; i++)
				AddByte(ref Context, Chunk[StartIndex + i]);
		}

		public static void HashRMD160(ref TRMD160Context Context, byte[] Chunk, uint Size)
		{
			HashRMD160(ref Context, Chunk, 0, Size);
		}

		public static TMessageDigest160 FinalizeRMD160(ref TRMD160Context Context)
		{
			ulong Bits = (((ulong)Context.MessageSizeHi << 32) | Context.MessageSizeLo) * 8;
			AddByte(ref Context, 0x80);
			while (Context.BufSize != 56)
				AddByte(ref Context, 0);
			for (int i = 0; i < 8; i++)
				AddByte(ref Context, (byte)(Bits >> (8 * i)));
			TMessageDigest160 Result;
			Result.A = Context.h1;
			Result.B = Context.h2;
			Result.C = Context.h3;
			Result.D = Context.h4;
			Result.E = Context.h5;
			return Result;
		}

		public static TMessageDigest160 HashRMD160(byte[] Buffer, int StartIndex, uint Size)
		{
			TRMD160Context Context = new TRMD160Context();
			InitializeRMD160(ref Context);
			HashRMD160(ref Context, Buffer, StartIndex, Size);
			return FinalizeRMD160(ref Context);
		}

		public static TMessageDigest160 HashRMD160(byte[] Buffer, uint Size)
		{
			return HashRMD160(Buffer, 0, Size);
		}
	}
}
