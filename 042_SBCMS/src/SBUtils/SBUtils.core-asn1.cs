using System;
using System.Security.Cryptography;
using SBMath;

namespace SBUtils
{
	public static partial class __Global
	{
		/// <summary>
		/// Sets A from the Size big-endian bytes of P that start at Start.
		/// </summary>
		public static void PointerToLInt(ref TLInt A, byte[] P, int Start, int Size)
		{
			if (A == null)
				SBMath.__Global.LCreate(out A);
			if (P == null)
				Size = 0;
			byte[] Buf = new byte[Size + 1];
			for (int i = 0; i < Size; i++)
				Buf[i] = P[Start + Size - 1 - i];
			SBMath.__Global.FromBig(new System.Numerics.BigInteger(Buf), ref A);
		}

		public static void PointerToLInt(ref TLInt A, byte[] P, int Size)
		{
			PointerToLInt(ref A, P, 0, Size);
		}

		public static void PointerToLInt(ref TLInt A, byte[] P)
		{
			PointerToLInt(ref A, P, 0, (P != null) ? P.Length : 0);
		}

		/// <summary>
		/// The magnitude of A in big-endian bytes without leading zeroes (one byte for zero).
		/// </summary>
		static byte[] LIntBytes(TLInt A)
		{
			int Count = A.Length * 4;
			byte[] Result = new byte[Count];
			for (int i = 0; i < A.Length; i++)
			{
				uint D = A.Digits[i];
				Result[Count - 1 - i * 4] = (byte)D;
				Result[Count - 2 - i * 4] = (byte)(D >> 8);
				Result[Count - 3 - i * 4] = (byte)(D >> 16);
				Result[Count - 4 - i * 4] = (byte)(D >> 24);
			}
			int Skip = 0;
			while ((Skip < Count - 1) && (Result[Skip] == 0))
				Skip++;
			if (Skip == 0)
				return Result;
			byte[] Trimmed = new byte[Count - Skip];
			Array.Copy(Result, Skip, Trimmed, 0, Trimmed.Length);
			return Trimmed;
		}

		/// <summary>
		/// Writes A big-endian at P[Start] and sets Size to the bytes written; when Size is too
		/// small, only sets Size to the bytes needed.
		/// </summary>
		public static void LIntToPointer(TLInt A, ref byte[] P, int Start, ref int Size)
		{
			byte[] Buf = LIntBytes(A);
			if (Size < Buf.Length)
			{
				Size = Buf.Length;
				return;
			}
			if ((P == null) || (P.Length < Start + Buf.Length))
				Array.Resize(ref P, Start + Buf.Length);
			Array.Copy(Buf, 0, P, Start, Buf.Length);
			Size = Buf.Length;
		}

		public static void LIntToPointer(TLInt A, ref byte[] P, ref int Size)
		{
			LIntToPointer(A, ref P, 0, ref Size);
		}

		/// <summary>
		/// P becomes A in big-endian bytes.
		/// </summary>
		public static void LIntToPointer(TLInt A, ref byte[] P)
		{
			P = LIntBytes(A);
		}

		/// <summary>
		/// Like LIntToPointer, but a value longer than Size keeps only its Size lowest bytes.
		/// </summary>
		public static void LIntToPointerTrunc(TLInt A, ref byte[] P, ref int Size)
		{
			byte[] Buf = LIntBytes(A);
			int Count = Math.Min(Size, Buf.Length);
			if ((P == null) || (P.Length < Count))
				Array.Resize(ref P, Count);
			Array.Copy(Buf, Buf.Length - Count, P, 0, Count);
			Size = Count;
		}

		/// <summary>
		/// Makes A a random number of Bytes bytes.
		/// </summary>
		public static void SBRndGenerateLInt(TLInt A, int Bytes)
		{
			byte[] Buf = new byte[Math.Max(Bytes, 0)];
			using (RandomNumberGenerator Rng = RandomNumberGenerator.Create())
				Rng.GetBytes(Buf);
			PointerToLInt(ref A, Buf);
		}
	}
}
