using System;
using System.Numerics;
using System.Security.Cryptography;

namespace SBMath
{
	public class __Global
	{
		/// <summary>
		/// Digits a TLInt holds from its creation; callers write digits past Length directly.
		/// </summary>
		public const int MAXDIGIT = 1152;

		static readonly RandomNumberGenerator FRandom = RandomNumberGenerator.Create();

		static readonly int[] FSmallPrimes = MakeSmallPrimes(2000);

		static int[] MakeSmallPrimes(int Limit)
		{
			bool[] Composite = new bool[Limit];
			System.Collections.Generic.List<int> Result = new System.Collections.Generic.List<int>();
			for (int i = 2; i < Limit; i++)
			{
				if (Composite[i])
					continue;
				Result.Add(i);
				for (int j = i * i; j < Limit; j += i)
					Composite[j] = true;
			}
			return Result.ToArray();
		}

		internal static BigInteger ToBig(TLInt A)
		{
			byte[] Buf = new byte[A.Length * 4 + 1];
			for (int i = 0; i < A.Length; i++)
			{
				uint D = A.Digits[i];
				Buf[i * 4] = (byte)D;
				Buf[i * 4 + 1] = (byte)(D >> 8);
				Buf[i * 4 + 2] = (byte)(D >> 16);
				Buf[i * 4 + 3] = (byte)(D >> 24);
			}
			BigInteger Result = new BigInteger(Buf);
			return A.Sign ? Result : -Result;
		}

		internal static void FromBig(BigInteger Value, ref TLInt A)
		{
			if (A == null)
				LCreate(out A);
			A.Sign = Value.Sign >= 0;
			byte[] Buf = BigInteger.Abs(Value).ToByteArray();
			int Count = (Buf.Length + 3) >> 2;
			if (Count > A.Digits.Length)
				Array.Resize(ref A.Digits, Count + MAXDIGIT);
			Array.Clear(A.Digits, 0, Math.Max(Count, Math.Min(A.Length, A.Digits.Length)));
			for (int i = 0; i < Buf.Length; i++)
				A.Digits[i >> 2] |= (uint)Buf[i] << ((i & 3) << 3);
			while ((Count > 1) && (A.Digits[Count - 1] == 0))
				Count--;
			A.Length = Math.Max(Count, 1);
		}

		static BigInteger NonNegativeMod(BigInteger A, BigInteger B)
		{
			BigInteger Result = BigInteger.Remainder(A, B);
			if (Result.Sign < 0)
				Result += BigInteger.Abs(B);
			return Result;
		}

		/// <summary>
		/// Creates a TLInt holding 1.
		/// </summary>
		public static void LCreate(out TLInt A)
		{
			A = new TLInt();
			A.Digits = new uint[MAXDIGIT];
			A.Digits[0] = 1;
			A.Length = 1;
			A.Sign = true;
		}

		public static void LDestroy(ref TLInt A)
		{
			A = null;
		}

		/// <summary>
		/// P := Q.
		/// </summary>
		public static void LCopy(ref TLInt P, TLInt Q)
		{
			if (P == null)
				LCreate(out P);
			LCopy2(P, Q);
		}

		public static void LCopy2(TLInt P, TLInt Q)
		{
			if (P == Q)
				return;
			if (Q.Length > P.Digits.Length)
				Array.Resize(ref P.Digits, Q.Length + MAXDIGIT);
			Array.Copy(Q.Digits, P.Digits, Q.Length);
			P.Length = Q.Length;
			P.Sign = Q.Sign;
		}

		public static void LZero(ref TLInt A)
		{
			if (A == null)
				LCreate(out A);
			A.Digits[0] = 0;
			A.Length = 1;
			A.Sign = true;
		}

		public static bool LNull(TLInt A)
		{
			for (int i = 0; i < A.Length; i++)
				if (A.Digits[i] != 0)
					return false;
			return true;
		}

		public static bool LEqual(TLInt A, TLInt B)
		{
			return ToBig(A) == ToBig(B);
		}

		public static bool LGreater(TLInt A, TLInt B)
		{
			return ToBig(A) > ToBig(B);
		}

		/// <summary>
		/// Strips leading zero digits, keeping at least one.
		/// </summary>
		public static void LTrim(ref TLInt A)
		{
			while ((A.Length > 1) && (A.Digits[A.Length - 1] == 0))
				A.Length--;
		}

		public static void LAdd(TLInt A, TLInt B, ref TLInt C)
		{
			FromBig(ToBig(A) + ToBig(B), ref C);
		}

		/// <summary>
		/// C := A - B.
		/// </summary>
		public static void LSub(TLInt A, TLInt B, ref TLInt C)
		{
			FromBig(ToBig(A) - ToBig(B), ref C);
		}

		public static void LMult(TLInt A, TLInt B, ref TLInt C)
		{
			FromBig(ToBig(A) * ToBig(B), ref C);
		}

		/// <summary>
		/// C := A mod B, from 0 to B - 1.
		/// </summary>
		public static void LMod(TLInt A, TLInt B, ref TLInt C)
		{
			FromBig(NonNegativeMod(ToBig(A), ToBig(B)), ref C);
		}

		public static void LModEx(TLInt A, TLInt B, ref TLInt C)
		{
			LMod(A, B, ref C);
		}

		/// <summary>
		/// C := A div B and D := A mod B.
		/// </summary>
		public static void LDiv(TLInt A, TLInt B, ref TLInt C, ref TLInt D)
		{
			BigInteger Rest;
			BigInteger Quot = BigInteger.DivRem(ToBig(A), ToBig(B), out Rest);
			FromBig(Quot, ref C);
			FromBig(Rest, ref D);
		}

		/// <summary>
		/// Divides by a single digit: C := A div B and D := A mod B.
		/// </summary>
		public static void LDivSh(TLInt A, uint B, TLInt C, TLInt D)
		{
			BigInteger Rest;
			BigInteger Quot = BigInteger.DivRem(ToBig(A), B, out Rest);
			FromBig(Quot, ref C);
			FromBig(Rest, ref D);
		}

		public static void LInc(ref TLInt A)
		{
			FromBig(ToBig(A) + 1, ref A);
		}

		public static void LDec(ref TLInt A)
		{
			FromBig(ToBig(A) - 1, ref A);
		}

		/// <summary>
		/// Shifts A left by one bit.
		/// </summary>
		public static void LShl(ref TLInt A)
		{
			FromBig(ToBig(A) << 1, ref A);
		}

		/// <summary>
		/// Shifts A right by one bit.
		/// </summary>
		public static void LShr(ref TLInt A)
		{
			FromBig(ToBig(A) >> 1, ref A);
		}

		/// <summary>
		/// B := A shifted left by Bits bits.
		/// </summary>
		public static void LShlNum(TLInt A, TLInt B, int Bits)
		{
			FromBig(ToBig(A) << Bits, ref B);
		}

		/// <summary>
		/// B := A shifted right by Bits bits.
		/// </summary>
		public static void LShrNum(TLInt A, ref TLInt B, uint Bits)
		{
			FromBig(ToBig(A) >> (int)Bits, ref B);
		}

		/// <summary>
		/// Shifts A left by Count whole digits.
		/// </summary>
		public static void LShiftLeft(ref TLInt A, int Count)
		{
			FromBig(ToBig(A) << (Count << 5), ref A);
		}

		public static uint LBitCount(TLInt A)
		{
			int i = A.Length - 1;
			while ((i > 0) && (A.Digits[i] == 0))
				i--;
			uint D = A.Digits[i];
			uint Result = (uint)(i << 5);
			while (D != 0)
			{
				Result++;
				D >>= 1;
			}
			return Result;
		}

		/// <summary>
		/// Tells whether bit Index (0 for the lowest) is set.
		/// </summary>
		public static bool LBitSet(TLInt A, int Index)
		{
			if ((Index < 0) || ((Index >> 5) >= A.Length))
				return false;
			return ((A.Digits[Index >> 5] >> (Index & 31)) & 1) != 0;
		}

		/// <summary>
		/// Sets A from hexadecimal text, e.g. "00010001" gives 65537.
		/// </summary>
		public static void LInit(ref TLInt A, string Num)
		{
			BigInteger Result = BigInteger.Zero;
			if (Num != null)
			{
				for (int i = 0; i < Num.Length; i++)
				{
					int D = HexToDecDigit(Num[i]);
					if (D < 0)
						throw new EElMathException("Invalid hexadecimal number");
					Result = (Result << 4) + D;
				}
			}
			FromBig(Result, ref A);
		}

		/// <summary>
		/// A in hexadecimal, upper case, without leading zeroes ("0" for zero).
		/// </summary>
		public static string LToStr(TLInt A)
		{
			System.Text.StringBuilder Result = new System.Text.StringBuilder();
			for (int i = A.Length - 1; i >= 0; i--)
				Result.Append(A.Digits[i].ToString("X8"));
			string S = Result.ToString().TrimStart('0');
			return (S.Length == 0) ? "0" : S;
		}

		/// <summary>
		/// The value of a hexadecimal digit, or -1 if C is none.
		/// </summary>
		public static int HexToDecDigit(char C)
		{
			if ((C >= '0') && (C <= '9'))
				return C - '0';
			if ((C >= 'A') && (C <= 'F'))
				return C - 'A' + 10;
			if ((C >= 'a') && (C <= 'f'))
				return C - 'a' + 10;
			return -1;
		}

		/// <summary>
		/// C := gcd(A, B); D := the inverse of A modulo B when C is 1, else zero.
		/// </summary>
		public static void LGCD(TLInt A, TLInt B, ref TLInt C, ref TLInt D)
		{
			BigInteger M = ToBig(B);
			BigInteger R0 = M, R1 = NonNegativeMod(ToBig(A), M);
			BigInteger T0 = BigInteger.Zero, T1 = BigInteger.One;
			while (!R1.IsZero)
			{
				BigInteger Q = BigInteger.Divide(R0, R1);
				BigInteger Tmp = R0 - Q * R1;
				R0 = R1;
				R1 = Tmp;
				Tmp = T0 - Q * T1;
				T0 = T1;
				T1 = Tmp;
			}
			FromBig(R0, ref C);
			FromBig(R0.IsOne ? NonNegativeMod(T0, M) : BigInteger.Zero, ref D);
		}

		/// <summary>
		/// True when ProgressFunc asks to stop.
		/// </summary>
		public static bool MathOperationCanceled(TSBMathProgressFunc ProgressFunc, object Data)
		{
			return (ProgressFunc != null) && !ProgressFunc(Data);
		}

		static bool Canceled(TSBMathProgressFunc ProgressFunc, object Data, bool RaiseExceptionOnCancel)
		{
			if (!MathOperationCanceled(ProgressFunc, Data))
				return false;
			if (RaiseExceptionOnCancel)
				throw new EElMathException("Mathematical operation canceled");
			return true;
		}

		/// <summary>
		/// C := A ^ E mod N.
		/// </summary>
		public static void LModPower(TLInt A, TLInt E, TLInt N, ref TLInt C)
		{
			FromBig(BigInteger.ModPow(NonNegativeMod(ToBig(A), ToBig(N)), ToBig(E), ToBig(N)), ref C);
		}

		/// <summary>
		/// C := A ^ E mod N, asking ProgressFunc between 32-bit pieces of the exponent; false when
		/// canceled (or EElMathException when RaiseExceptionOnCancel is set).
		/// </summary>
		public static bool LMModPower(TLInt A, TLInt E, TLInt N, ref TLInt C, TSBMathProgressFunc ProgressFunc, object Data, bool RaiseExceptionOnCancel)
		{
			BigInteger Mod = ToBig(N);
			BigInteger Base = NonNegativeMod(ToBig(A), Mod);
			if (ProgressFunc == null)
			{
				FromBig(BigInteger.ModPow(Base, ToBig(E), Mod), ref C);
				return true;
			}
			BigInteger Result = BigInteger.One % Mod;
			BigInteger Shift = BigInteger.One << 32;
			for (int i = E.Length - 1; i >= 0; i--)
			{
				if (Canceled(ProgressFunc, Data, RaiseExceptionOnCancel))
					return false;
				Result = BigInteger.ModPow(Result, Shift, Mod) * BigInteger.ModPow(Base, E.Digits[i], Mod) % Mod;
			}
			FromBig(Result, ref C);
			return true;
		}

		static BigInteger RandomBelow(BigInteger Limit)
		{
			byte[] Buf = new byte[Limit.ToByteArray().Length + 8];
			FRandom.GetBytes(Buf);
			Buf[Buf.Length - 1] = 0;
			return new BigInteger(Buf) % Limit;
		}

		/// <summary>
		/// Miller-Rabin test after trial division by the primes below 2000.
		/// </summary>
		public static bool LIsPrime(TLInt A, TSBMathProgressFunc ProgressFunc, object Data, bool RaiseExceptionOnCancel)
		{
			BigInteger N = ToBig(A);
			if (N < 2)
				return false;
			foreach (int P in FSmallPrimes)
			{
				if (N == P)
					return true;
				if ((N % P).IsZero)
					return false;
			}
			BigInteger NMinus1 = N - 1;
			BigInteger D = NMinus1;
			int S = 0;
			while (D.IsEven)
			{
				D >>= 1;
				S++;
			}
			uint Bits = LBitCount(A);
			int Rounds = (Bits >= 1024) ? 8 : (Bits >= 512) ? 16 : 32;
			for (int Round = 0; Round < Rounds; Round++)
			{
				if (Canceled(ProgressFunc, Data, RaiseExceptionOnCancel))
					return false;
				BigInteger X = BigInteger.ModPow(RandomBelow(N - 3) + 2, D, N);
				if (X.IsOne || (X == NMinus1))
					continue;
				int i = 1;
				for (; i < S; i++)
				{
					X = BigInteger.ModPow(X, 2, N);
					if (X == NMinus1)
						break;
				}
				if (i >= S)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Makes A a random prime of Len digits with its top bit set; RSAPrime sets the two top
		/// bits, so that the product of two such primes has 2 * Len digits.
		/// </summary>
		public static bool LGenPrime(TLInt A, int Len, bool RSAPrime, TSBMathProgressFunc ProgressFunc, object Data, bool RaiseExceptionOnCancel)
		{
			if (Len < 1)
				Len = 1;
			for (;;)
			{
				if (Canceled(ProgressFunc, Data, RaiseExceptionOnCancel))
					return false;
				LGenerate(ref A, Len);
				A.Digits[Len - 1] |= RSAPrime ? 0xC0000000u : 0x80000000u;
				A.Digits[0] |= 1;
				if (LIsPrime(A, ProgressFunc, Data, RaiseExceptionOnCancel))
					return true;
			}
		}

		/// <summary>
		/// Fills A with Len random digits.
		/// </summary>
		public static void LGenerate(ref TLInt A, int Len)
		{
			if (A == null)
				LCreate(out A);
			if (Len > A.Digits.Length)
				Array.Resize(ref A.Digits, Len + MAXDIGIT);
			byte[] Buf = new byte[Len * 4];
			FRandom.GetBytes(Buf);
			Buffer.BlockCopy(Buf, 0, A.Digits, 0, Buf.Length);
			A.Length = Math.Max(Len, 1);
			A.Sign = true;
		}

		/// <summary>
		/// Keys the RC4 stream of Ctx with 32 bytes from the system's random source.
		/// </summary>
		public static void LRC4Init(ref TRC4RandomContext Ctx)
		{
			byte[] Key = new byte[32];
			FRandom.GetBytes(Key);
			Ctx.S = new byte[256];
			for (int i = 0; i < 256; i++)
				Ctx.S[i] = (byte)i;
			int j = 0;
			for (int i = 0; i < 256; i++)
			{
				j = (j + Ctx.S[i] + Key[i % Key.Length]) & 0xFF;
				byte T = Ctx.S[i];
				Ctx.S[i] = Ctx.S[j];
				Ctx.S[j] = T;
			}
			Ctx.I = 0;
			Ctx.J = 0;
			// The first bytes of the stream are the weakest and are dropped.
			for (int i = 0; i < 768; i++)
				RC4Next(ref Ctx);
		}

		static byte RC4Next(ref TRC4RandomContext Ctx)
		{
			Ctx.I = (byte)(Ctx.I + 1);
			Ctx.J = (byte)(Ctx.J + Ctx.S[Ctx.I]);
			byte T = Ctx.S[Ctx.I];
			Ctx.S[Ctx.I] = Ctx.S[Ctx.J];
			Ctx.S[Ctx.J] = T;
			return Ctx.S[(byte)(Ctx.S[Ctx.I] + Ctx.S[Ctx.J])];
		}

		/// <summary>
		/// Makes A a random number of Bytes bytes from the RC4 stream of Ctx.
		/// </summary>
		public static void LRandom(ref TRC4RandomContext Ctx, TLInt A, int Bytes)
		{
			if (Ctx.S == null)
				LRC4Init(ref Ctx);
			if (Bytes < 1)
				Bytes = 1;
			byte[] Buf = new byte[Bytes + 1];
			for (int i = 0; i < Bytes; i++)
				Buf[i] = RC4Next(ref Ctx);
			FromBig(new BigInteger(Buf), ref A);
		}
	}
}
