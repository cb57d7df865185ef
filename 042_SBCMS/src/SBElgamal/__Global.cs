using System;
using System.Numerics;
using SBMath;

namespace SBElgamal
{
	/// <summary>
	/// Elgamal over Z*p: key generation, encryption (A = G^k, B = M * Y^k mod P), decryption
	/// (M = B * A^-X mod P), signatures (A = G^k mod P, B = (M - X*A) * k^-1 mod (P-1)) and their
	/// check (Y^A * A^B = G^M mod P), and the DER form of a result pair (SEQUENCE of two
	/// INTEGERs).
	/// </summary>
	public class __Global
	{
		protected __Global()
		{
		}

		static readonly System.Security.Cryptography.RandomNumberGenerator FRandom = System.Security.Cryptography.RandomNumberGenerator.Create();

		static BigInteger Big(TLInt A)
		{
			return SBMath.__Global.ToBig(A);
		}

		static void Set(BigInteger V, TLInt A)
		{
			SBMath.__Global.FromBig(V, ref A);
		}

		/// <summary>
		/// A random value in [2, Limit - 1].
		/// </summary>
		static BigInteger RandomBelow(BigInteger Limit)
		{
			byte[] b = Limit.ToByteArray();
			BigInteger r;
			do
			{
				FRandom.GetBytes(b);
				b[b.Length - 1] &= 0x7F;
				r = new BigInteger(b) % Limit;
			}
			while (r < 2);
			return r;
		}

		/// <summary>
		/// A random k in [2, P-2] prime to P-1.
		/// </summary>
		static BigInteger RandomK(BigInteger P1)
		{
			BigInteger k;
			do
				k = RandomBelow(P1);
			while (BigInteger.GreatestCommonDivisor(k, P1) != BigInteger.One);
			return k;
		}

		static BigInteger Inverse(BigInteger A, BigInteger M)
		{
			BigInteger r0 = M, r1 = ((A % M) + M) % M, t0 = 0, t1 = 1;
			while (!r1.IsZero)
			{
				BigInteger q = BigInteger.Divide(r0, r1);
				BigInteger t = r0 - q * r1; r0 = r1; r1 = t;
				t = t0 - q * t1; t0 = t1; t1 = t;
			}
			return ((t0 % M) + M) % M;
		}

		/// <summary>
		/// A key of Bits bits: the prime P, a generator G, the secret X and Y = G^X mod P. False
		/// when ProgressFunc cancels.
		/// </summary>
		public static bool Generate(int Bits, TLInt P, TLInt G, TLInt X, TLInt Y, TSBMathProgressFunc ProgressFunc, object Data)
		{
			TLInt p = P;
			if (!SBMath.__Global.LGenPrime(p, Math.Max(Bits >> 5, 2), false, ProgressFunc, Data, false))
				return false;
			BigInteger bp = Big(P);
			BigInteger g = RandomBelow(bp - 1);
			BigInteger x = RandomBelow(bp - 1);
			Set(g, G);
			Set(x, X);
			Set(BigInteger.ModPow(g, x, bp), Y);
			return true;
		}

		public static void Encrypt(TLInt Src, TLInt P, TLInt G, TLInt Y, TLInt A, TLInt B)
		{
			BigInteger bp = Big(P);
			BigInteger k = RandomK(bp - 1);
			Set(BigInteger.ModPow(Big(G), k, bp), A);
			Set((Big(Src) % bp) * BigInteger.ModPow(Big(Y), k, bp) % bp, B);
		}

		public static void Decrypt(TLInt P, TLInt G, TLInt X, TLInt A, TLInt B, TLInt Dest)
		{
			BigInteger bp = Big(P);
			BigInteger s = BigInteger.ModPow(Big(A), Big(X), bp);
			Set(Big(B) * Inverse(s, bp) % bp, Dest);
		}

		public static void Sign(TLInt Src, TLInt P, TLInt G, TLInt X, TLInt A, TLInt B)
		{
			BigInteger bp = Big(P), p1 = bp - 1;
			BigInteger k = RandomK(p1);
			BigInteger a = BigInteger.ModPow(Big(G), k, bp);
			BigInteger b = (((Big(Src) - Big(X) * a) % p1) + p1) % p1 * Inverse(k, p1) % p1;
			Set(a, A);
			Set(b, B);
		}

		public static bool Verify(TLInt Src, TLInt P, TLInt G, TLInt Y, TLInt A, TLInt B)
		{
			BigInteger bp = Big(P), a = Big(A), b = Big(B);
			if (a <= 0 || a >= bp || b <= 0 || b >= bp - 1)
				return false;
			BigInteger l = BigInteger.ModPow(Big(Y), a, bp) * BigInteger.ModPow(a, b, bp) % bp;
			return l == BigInteger.ModPow(Big(G), Big(Src) % (bp - 1), bp);
		}

		/// <summary>
		/// SEQUENCE { INTEGER A, INTEGER B } of the big-endian values A and B. With Blob too short,
		/// Size is set to the size needed and false comes back.
		/// </summary>
		public static bool EncodeResult(byte[] A, byte[] B, ref byte[] Blob, ref int Size)
		{
			byte[] enc = SBASN1.__Global.WriteSequence(new byte[][] { SBASN1.__Global.WriteInteger(A ?? new byte[0], 2), SBASN1.__Global.WriteInteger(B ?? new byte[0], 2) });
			if (Blob == null || Blob.Length < enc.Length || Size < enc.Length)
			{
				Size = enc.Length;
				return false;
			}
			Array.Copy(enc, 0, Blob, 0, enc.Length);
			Size = enc.Length;
			return true;
		}

		/// <summary>
		/// The two INTEGERs of a result pair. With A or B too short, ASize and BSize are set to the
		/// sizes needed and false comes back; false too for a malformed Blob (sizes 0).
		/// </summary>
		public static bool DecodeResult(byte[] Blob, ref byte[] A, ref int ASize, ref byte[] B, ref int BSize)
		{
			byte[] a, b;
			if (!ReadPair(Blob, out a, out b))
			{
				ASize = 0;
				BSize = 0;
				return false;
			}
			if (A == null || B == null || A.Length < a.Length || B.Length < b.Length || ASize < a.Length || BSize < b.Length)
			{
				ASize = a.Length;
				BSize = b.Length;
				return false;
			}
			Array.Copy(a, 0, A, 0, a.Length);
			Array.Copy(b, 0, B, 0, b.Length);
			ASize = a.Length;
			BSize = b.Length;
			return true;
		}

		static bool ReadPair(byte[] Blob, out byte[] A, out byte[] B)
		{
			A = null;
			B = null;
			if (Blob == null || Blob.Length < 2)
				return false;
			SBASN1Tree.TElASN1ConstrainedTag tag = new SBASN1Tree.TElASN1ConstrainedTag();
			try
			{
				if (!tag.LoadFromBuffer(Blob, 0, Blob.Length) || tag.Count != 1 || !tag.GetField(0).IsConstrained)
					return false;
				SBASN1Tree.TElASN1ConstrainedTag seq = (SBASN1Tree.TElASN1ConstrainedTag)tag.GetField(0);
				if (seq.Count != 2 || seq.GetField(0).IsConstrained || seq.GetField(1).IsConstrained)
					return false;
				A = StripZero(((SBASN1Tree.TElASN1SimpleTag)seq.GetField(0)).Content);
				B = StripZero(((SBASN1Tree.TElASN1SimpleTag)seq.GetField(1)).Content);
				return true;
			}
			finally
			{
				tag.Dispose();
			}
		}

		static byte[] StripZero(byte[] V)
		{
			if (V != null && V.Length > 1 && V[0] == 0)
				return SBUtils.__Global.CloneBuffer(V, 1, V.Length - 1);
			return V ?? new byte[0];
		}
	}
}
