using System;
using System.Collections;
using System.Threading;
using SBUtils;
using SBMath;

namespace SBPKIAsync
{
	/// <summary>
	/// Runs public-key computations (key generation, the expensive half of Elgamal and DSA
	/// operations) on background threads. A Begin* method starts a computation and returns its
	/// token; the matching End* method waits for the token and hands out the result. Tokens
	/// still running when the calculator goes are cancelled.
	/// </summary>
	public class TElPublicKeyAsyncCalculator : TSBDisposableBase
	{
		protected ArrayList FTokens;
		protected ThreadPriority FPriority;
		protected readonly object FLock = new object();

		public TElPublicKeyAsyncCalculator()
		{
			FTokens = new ArrayList();
			FPriority = ThreadPriority.BelowNormal;
		}

		protected override void Dispose(bool Disposing)
		{
			if (!FDisposed && Disposing)
			{
				object[] tokens;
				lock (FLock)
					tokens = FTokens.ToArray();
				foreach (TElPublicKeyComputationToken t in tokens)
					t.Cancel();
				lock (FLock)
					FTokens.Clear();
			}
			base.Dispose(Disposing);
		}

		protected internal void AddTokenToList(TElPublicKeyComputationToken Token)
		{
			lock (FLock)
				FTokens.Add(Token);
		}

		protected internal void Release(TElPublicKeyComputationToken Token)
		{
			lock (FLock)
				FTokens.Remove(Token);
		}

		protected TElPublicKeyComputationToken NewToken(TSBPublicKeyComputationTokenType TokenType)
		{
			return new TElPublicKeyComputationToken(TokenType, this);
		}

		/// <summary>
		/// Waits for Token and checks that it is of TokenType and finished its work.
		/// </summary>
		protected void Finish(TElPublicKeyComputationToken Token, TSBPublicKeyComputationTokenType TokenType, string NotOfType)
		{
			if (Token == null || Token.FTokenType != TokenType)
				throw new EElPublicKeyAsyncCalculatorError(NotOfType);
			Token.Wait();
			if (!Token.FThreadFinished)
				throw new EElPublicKeyAsyncCalculatorError(__Global.SComputationCanceled);
		}

		static bool CopyBlob(byte[] KeyBlob, byte[] Blob, int StartIndex, ref int BlobSize)
		{
			int len = (KeyBlob != null) ? KeyBlob.Length : 0;
			if (Blob == null || Blob.Length - StartIndex < len || BlobSize < len)
			{
				BlobSize = len;
				return false;
			}
			if (len > 0)
				Array.Copy(KeyBlob, 0, Blob, StartIndex, len);
			BlobSize = len;
			return true;
		}

		public TElPublicKeyComputationToken BeginElgamalEncryption(TLInt P, TLInt G, TLInt Y)
		{
			TElPublicKeyComputationToken t = NewToken(TSBPublicKeyComputationTokenType.attElgamalEncrypt);
			t.BeginElgamalEncryption(P, G, Y);
			t.Start();
			return t;
		}

		/// <summary>
		/// Completes an Elgamal encryption of Src: A = G^T mod P and B = Src * Y^T mod P, the
		/// token having computed both powers of its random T.
		/// </summary>
		public void EndElgamalEncryption(TElPublicKeyComputationToken Token, TLInt Src, TLInt A, TLInt B)
		{
			Finish(Token, TSBPublicKeyComputationTokenType.attElgamalEncrypt, __Global.SNotAnElgamalEncryptionToken);
			TLInt T;
			SBMath.__Global.LCreate(out T);
			try
			{
				SBMath.__Global.LCopy(ref A, Token.FElgA);
				SBMath.__Global.LMult(Src, Token.FElgT1, ref T);
				SBMath.__Global.LModEx(T, Token.FElgP, ref B);
			}
			finally
			{
				SBMath.__Global.LDestroy(ref T);
			}
		}

		public TElPublicKeyComputationToken BeginElgamalSigning(TLInt P, TLInt G)
		{
			TElPublicKeyComputationToken t = NewToken(TSBPublicKeyComputationTokenType.attElgamalSign);
			t.BeginElgamalSigning(P, G);
			t.Start();
			return t;
		}

		/// <summary>
		/// Completes an Elgamal signature of Src with the secret X: A = G^T mod P and
		/// B = (Src - X*A) * T^-1 mod (P-1); the token left P-1 and T^-1 behind.
		/// </summary>
		public void EndElgamalSigning(TElPublicKeyComputationToken Token, TLInt X, TLInt Src, TLInt A, TLInt B)
		{
			Finish(Token, TSBPublicKeyComputationTokenType.attElgamalSign, __Global.SNotAnElgamalSigningToken);
			TLInt XA, M, D, T;
			SBMath.__Global.LCreate(out XA);
			SBMath.__Global.LCreate(out M);
			SBMath.__Global.LCreate(out D);
			SBMath.__Global.LCreate(out T);
			try
			{
				TLInt P1 = Token.FElgT2;
				SBMath.__Global.LCopy(ref A, Token.FElgA);
				SBMath.__Global.LMult(X, A, ref T);
				SBMath.__Global.LModEx(T, P1, ref XA);
				SBMath.__Global.LModEx(Src, P1, ref M);
				if (SBMath.__Global.LGreater(XA, M))
				{
					SBMath.__Global.LAdd(M, P1, ref T);
					SBMath.__Global.LSub(T, XA, ref D);
				}
				else
					SBMath.__Global.LSub(M, XA, ref D);
				SBMath.__Global.LMult(D, Token.FElgKInv, ref T);
				SBMath.__Global.LModEx(T, P1, ref B);
			}
			finally
			{
				SBMath.__Global.LDestroy(ref XA);
				SBMath.__Global.LDestroy(ref M);
				SBMath.__Global.LDestroy(ref D);
				SBMath.__Global.LDestroy(ref T);
			}
		}

		public TElPublicKeyComputationToken BeginPrimeGeneration(int Bits)
		{
			TElPublicKeyComputationToken t = NewToken(TSBPublicKeyComputationTokenType.attPrimeGeneration);
			t.BeginPrimeGeneration(Bits);
			t.Start();
			return t;
		}

		public void EndPrimeGeneration(TElPublicKeyComputationToken Token, TLInt Prime)
		{
			Finish(Token, TSBPublicKeyComputationTokenType.attPrimeGeneration, __Global.SNotAPrimeGenerationToken);
			SBMath.__Global.LCopy(ref Prime, Token.FPrime);
		}

		public TElPublicKeyComputationToken BeginDSASigning(TLInt P, TLInt Q, TLInt G)
		{
			TElPublicKeyComputationToken t = NewToken(TSBPublicKeyComputationTokenType.attDSASign);
			t.BeginDSASigning(P, Q, G);
			t.Start();
			return t;
		}

		/// <summary>
		/// Hands out the token's DSA pair: K and R = (G^K mod P) mod Q.
		/// </summary>
		public void EndDSASigning(TElPublicKeyComputationToken Token, TLInt K, TLInt R)
		{
			Finish(Token, TSBPublicKeyComputationTokenType.attDSASign, __Global.SNotADSASigningToken);
			SBMath.__Global.LCopy(ref K, Token.FDSAK);
			SBMath.__Global.LCopy(ref R, Token.FDSAR);
		}

		/// <summary>
		/// Finishes a DSA signature from the token's K and R: S = K^-1 (H + X R) mod Q, H being
		/// the leftmost bits of the hash that fit Q (FIPS 186).
		/// </summary>
		public void EndDSASigning(TElPublicKeyComputationToken Token, TLInt X, byte[] Hash, int Index, int Size, TLInt R, TLInt S)
		{
			TLInt K = null;
			SBMath.__Global.LCreate(out K);
			EndDSASigning(Token, K, R);
			System.Numerics.BigInteger Q = SBMath.__Global.ToBig(Token.FDSAQ);
			int QBytes = (Q.ToByteArray().Length * 8 - 1 + 7) / 8;
			byte[] H = new byte[Math.Min(Size, QBytes) + 1];
			for (int i = 0; i < H.Length - 1; i++) H[i] = Hash[Index + H.Length - 2 - i];
			System.Numerics.BigInteger M = new System.Numerics.BigInteger(H);
			System.Numerics.BigInteger KInv = System.Numerics.BigInteger.ModPow(SBMath.__Global.ToBig(K), Q - 2, Q);
			System.Numerics.BigInteger V = (KInv * (M + SBMath.__Global.ToBig(X) * SBMath.__Global.ToBig(R))) % Q;
			SBMath.__Global.FromBig(V, ref S);
		}

		public TElPublicKeyComputationToken BeginRSAGeneration(int Bits)
		{
			TElPublicKeyComputationToken t = NewToken(TSBPublicKeyComputationTokenType.attRSAGeneration);
			t.BeginRSAGeneration(Bits);
			t.Start();
			return t;
		}

		/// <summary>
		/// Writes the generated private key blob to Blob from StartIndex. With too small a buffer
		/// it returns false and puts the size needed in BlobSize.
		/// </summary>
		public bool EndRSAGeneration(TElPublicKeyComputationToken Token, byte[] Blob, int StartIndex, ref int BlobSize)
		{
			Finish(Token, TSBPublicKeyComputationTokenType.attRSAGeneration, __Global.SNotAnRSAGenerationToken);
			return CopyBlob(Token.FKeyBlob, Blob, StartIndex, ref BlobSize);
		}

		public TElPublicKeyComputationToken BeginDSAGeneration(int Bits)
		{
			TElPublicKeyComputationToken t = NewToken(TSBPublicKeyComputationTokenType.attDSAGeneration);
			t.BeginDSAGeneration(Bits);
			t.Start();
			return t;
		}

		public bool EndDSAGeneration(TElPublicKeyComputationToken Token, byte[] Blob, int StartIndex, ref int BlobSize)
		{
			Finish(Token, TSBPublicKeyComputationTokenType.attDSAGeneration, __Global.SNotADSAGenerationToken);
			return CopyBlob(Token.FKeyBlob, Blob, StartIndex, ref BlobSize);
		}

		public TElPublicKeyComputationToken BeginElgamalGeneration(int Bits)
		{
			TElPublicKeyComputationToken t = NewToken(TSBPublicKeyComputationTokenType.attElgamalGeneration);
			t.BeginElgamalGeneration(Bits);
			t.Start();
			return t;
		}

		/// <summary>
		/// Hands out the generated Elgamal key: P, G, the secret X and the public Y.
		/// </summary>
		public void EndElgamalGeneration(TElPublicKeyComputationToken Token, TLInt P, TLInt G, TLInt X, TLInt Y)
		{
			Finish(Token, TSBPublicKeyComputationTokenType.attElgamalGeneration, __Global.SNotAnElgamalGenerationToken);
			SBMath.__Global.LCopy(ref P, Token.FElgP);
			SBMath.__Global.LCopy(ref G, Token.FElgT1);
			SBMath.__Global.LCopy(ref X, Token.FElgT2);
			SBMath.__Global.LCopy(ref Y, Token.FElgT3);
		}

		public ThreadPriority Priority
		{
			get { return FPriority; }
			set { FPriority = value; }
		}
	}
}
