using System;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using SBMath;

namespace SBSRP
{
	/// <summary>
	/// SRP-6a as RFC 5054 uses it (SHA-1): k = H(N | PAD(g)), x = H(s | H(I ":" P)), v = g^x,
	/// B = k*v + g^b, A = g^a, u = H(PAD(A) | PAD(B)); the client's secret is
	/// (B - k*g^x)^(a + u*x), the server's (A * v^u)^b, both mod N.
	/// </summary>
	public class __Global
	{
		protected __Global()
		{
		}

		static readonly RandomNumberGenerator FRandom = RandomNumberGenerator.Create();

		static BigInteger Big(TLInt A)
		{
			return SBMath.__Global.ToBig(A);
		}

		static void Set(TLInt A, BigInteger V)
		{
			SBMath.__Global.FromBig(V, ref A);
		}

		static byte[] Bytes(BigInteger V)
		{
			byte[] B = V.ToByteArray();
			Array.Reverse(B);
			int i = 0;
			while ((i < B.Length - 1) && (B[i] == 0)) i++;
			return SBUtils.__Global.CloneBuffer(B, i, B.Length - i);
		}

		/// <summary>
		/// The value left-padded with zeros to the length of N.
		/// </summary>
		static byte[] Pad(BigInteger V, BigInteger N)
		{
			byte[] B = Bytes(V);
			int Len = Bytes(N).Length;
			if (B.Length >= Len) return B;
			byte[] Result = new byte[Len];
			Array.Copy(B, 0, Result, Len - B.Length, B.Length);
			return Result;
		}

		static BigInteger FromBytes(byte[] B)
		{
			byte[] R = new byte[B.Length + 1];
			for (int i = 0; i < B.Length; i++) R[i] = B[B.Length - 1 - i];
			return new BigInteger(R);
		}

		static BigInteger Hash(params byte[][] Parts)
		{
			using (SHA1 H = SHA1.Create())
			{
				foreach (byte[] P in Parts) H.TransformBlock(P, 0, P.Length, null, 0);
				H.TransformFinalBlock(new byte[0], 0, 0);
				return FromBytes(H.Hash);
			}
		}

		static BigInteger Mod(BigInteger A, BigInteger N)
		{
			BigInteger R = BigInteger.Remainder(A, N);
			return R.Sign < 0 ? R + N : R;
		}

		static BigInteger RandomSecret(BigInteger N)
		{
			byte[] B = new byte[Math.Max(32, Bytes(N).Length)];
			FRandom.GetBytes(B);
			return Mod(FromBytes(B), N - 1) + 1;
		}

		/// <summary>
		/// Loads an unsigned big-endian value into A (an empty buffer gives zero).
		/// </summary>
		public static void LInitBytes(TLInt A, byte[] Value)
		{
			Set(A, Value == null ? BigInteger.Zero : FromBytes(Value));
		}

		/// <summary>
		/// A as an unsigned big-endian value without leading zeros.
		/// </summary>
		public static byte[] LIntToBytes(TLInt A)
		{
			return A == null ? SBUtils.__Global.EmptyBuffer : Bytes(Big(A));
		}

		public static void SrpInitContext(ref TSRPContext Ctx)
		{
			SBMath.__Global.LCreate(out Ctx.Salt);
			SBMath.__Global.LCreate(out Ctx.A);
			SBMath.__Global.LCreate(out Ctx.A_Small);
			SBMath.__Global.LCreate(out Ctx.B);
			SBMath.__Global.LCreate(out Ctx.B_Small);
			SBMath.__Global.LCreate(out Ctx.V);
			SBMath.__Global.LCreate(out Ctx.U);
			SBMath.__Global.LCreate(out Ctx.N);
			SBMath.__Global.LCreate(out Ctx.K);
			SBMath.__Global.LCreate(out Ctx.G);
			SBMath.__Global.LCreate(out Ctx.X);
			SBMath.__Global.LCreate(out Ctx.S);
			Ctx.Initialized = true;
		}

		static void SetK(ref TSRPContext Ctx)
		{
			BigInteger N = Big(Ctx.N);
			Set(Ctx.K, Hash(Bytes(N), Pad(Big(Ctx.G), N)));
		}

		/// <summary>
		/// Server side, with N, G, Salt and V set: picks b and computes k and B.
		/// </summary>
		public static void SrpServerInit(ref TSRPContext Ctx)
		{
			BigInteger N = Big(Ctx.N);
			SetK(ref Ctx);
			BigInteger b = RandomSecret(N);
			Set(Ctx.B_Small, b);
			Set(Ctx.B, Mod(Big(Ctx.K) * Big(Ctx.V) + BigInteger.ModPow(Big(Ctx.G), b, N), N));
		}

		/// <summary>
		/// Server side, once the client's A is in the context: u and the shared secret S.
		/// </summary>
		public static void SrpGetServerKey(ref TSRPContext Ctx)
		{
			BigInteger N = Big(Ctx.N);
			BigInteger A = Big(Ctx.A);
			if (Mod(A, N).IsZero) throw new SBUtils.ESecureBlackboxError("Invalid SRP parameter A");
			BigInteger u = Hash(Pad(A, N), Pad(Big(Ctx.B), N));
			Set(Ctx.U, u);
			Set(Ctx.S, BigInteger.ModPow(Mod(A * BigInteger.ModPow(Big(Ctx.V), u, N), N), Big(Ctx.B_Small), N));
		}

		/// <summary>
		/// Client side, with N, G and Salt set: x from the user name and password, a and A.
		/// </summary>
		public static void SrpGetA(string UserName, string UserPassword, ref TSRPContext Ctx)
		{
			BigInteger N = Big(Ctx.N);
			SetK(ref Ctx);
			byte[] Inner;
			using (SHA1 H = SHA1.Create())
				Inner = H.ComputeHash(Encoding.UTF8.GetBytes(UserName + ":" + UserPassword));
			Set(Ctx.X, Hash(Bytes(Big(Ctx.Salt)), Inner));
			BigInteger a = RandomSecret(N);
			Set(Ctx.A_Small, a);
			Set(Ctx.A, BigInteger.ModPow(Big(Ctx.G), a, N));
		}

		/// <summary>
		/// Client side, once the server's B is in the context: u and the shared secret S.
		/// </summary>
		public static void SrpGetClientKey(ref TSRPContext Ctx)
		{
			BigInteger N = Big(Ctx.N);
			BigInteger B = Big(Ctx.B);
			if (Mod(B, N).IsZero) throw new SBUtils.ESecureBlackboxError("Invalid SRP parameter B");
			BigInteger u = Hash(Pad(Big(Ctx.A), N), Pad(B, N));
			Set(Ctx.U, u);
			BigInteger x = Big(Ctx.X);
			BigInteger Base = Mod(B - Big(Ctx.K) * BigInteger.ModPow(Big(Ctx.G), x, N), N);
			Set(Ctx.S, BigInteger.ModPow(Base, Big(Ctx.A_Small) + u * x, N));
		}
	}
}
