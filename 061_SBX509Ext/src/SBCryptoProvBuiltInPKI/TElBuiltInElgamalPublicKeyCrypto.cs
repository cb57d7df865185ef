/*
 * Implements ElGamal encryption, decryption, signing and verification for the built-in public-key
 * crypto base, using big integers (TLInt) and the ElGamal routines in SBElgamal. Each operation
 * follows an Init, Update, Final order. Init checks the key and empties FSpool. Update appends
 * input to FSpool, or feeds a hash function when the input is not a ready digest. Final turns the
 * buffered bytes and key properties into TLInt values, computes, packs the two result integers
 * with EncodeResult and hands them to WriteToOutput. When the key holds a computation token,
 * encryption and signing are finished through the global async calculator instead. A nested
 * MetaClass singleton reports the name and accepted algorithms and builds instances.
 */
using System;

using SBUtils;
using SBPublicKeyCrypto;
using SBCryptoProv;
using SBCryptoProvBuiltIn;
using SBCryptoProvBuiltInHash;
using SBCryptoProvBuiltInPKI;
using SBMath;
using SBElgamal;
using SBPKIAsync;
using static SBUtils.__Global;
using static SBMath.__Global;
using static SBElgamal.__Global;
using static SBCryptoProv.__Global;
using static SBPKIAsync.__Global;
using static SBStrUtils.__Global;

namespace SBCryptoProvBuiltInPKI
{
	public class TElBuiltInElgamalPublicKeyCrypto : TElBuiltInPublicKeyCrypto
	{
		private const int ElgamalAlgorithm = 29699;
		private const int Sha1Algorithm = 28929;

		/// <summary>
		/// Holds input between Update and Final for encryption, decryption and digest-mode signing
		/// and verification; each Init empties it and each Update grows it.
		/// </summary>
		private byte[] FSpool;
		/// <summary>
		/// Exists only between SignInit or VerifyInit and the matching Final when FInputIsHash is
		/// false; Final frees it and sets it back to null.
		/// </summary>
		private TElBuiltInHashFunction FHashFunction;
		/// <summary>
		/// Private copy of the signature taken in VerifyInit, so the caller's buffer may change
		/// before VerifyFinal decodes it.
		/// </summary>
		private byte[] FSignature;
		private int FHashAlgorithm;

		protected override bool GetSupportsEncryption()
		{
			return true;
		}

		protected override bool GetSupportsSigning()
		{
			return true;
		}

		protected override void SetKeyMaterial(TElCustomCryptoKey Material)
		{
			// Material for any other algorithm throws before FKeyMaterial is replaced, so the
			// previous key stays in place.
			if (Material.Algorithm != ElgamalAlgorithm)
				throw new EElBuiltInCryptoProviderError("Bad key material");

			FKeyMaterial = Material;
		}

		protected override void WriteToOutput(byte[] Buffer, int Index, int Size)
		{
			base.WriteToOutput(Buffer, Index, Size);
		}

		protected override void Reset()
		{
			// After Reset, Update input is taken as a finished digest, and HashAlgorithm returns
			// to Sha1Algorithm, discarding any value set earlier.
			base.Reset();
			FInputIsHash = true;
			FHashAlgorithm = Sha1Algorithm;
		}

		public TElBuiltInElgamalPublicKeyCrypto(byte[] OID) : base()
		{
			// Construction fails here unless MetaClass accepts the identifier, so every instance
			// is created for ElgamalAlgorithm.
			if (!(this.GetMetaClass() as MetaClass).IsAlgorithmSupported(OID))
            {
                throw new EElBuiltInCryptoProviderError(string.Format("Unsupported algorithm ({0})", OIDToStr(OID)));
			}
			
			FHashAlgorithm = Sha1Algorithm;
		}

		public TElBuiltInElgamalPublicKeyCrypto(int Alg) : base()
		{
			if (!(this.GetMetaClass() as MetaClass).IsAlgorithmSupported(Alg))
            {
                throw new EElBuiltInCryptoProviderError(string.Format("Unsupported algorithm ({0})", Alg));
			}
			
			FHashAlgorithm = Sha1Algorithm;
		}

		public TElBuiltInElgamalPublicKeyCrypto() : this(ElgamalAlgorithm)
		{
		}

		public override void SignInit(bool Detached)
		{
			if (FKeyMaterial == null)
				throw new EElBuiltInCryptoProviderError("Bad key material");
			if (!FKeyMaterial.IsPublic)
				throw new EElBuiltInCryptoProviderError("Bad key material");
			// FInputIsHash and HashAlgorithm must already be set, because the hash function is
			// created here and later Updates depend on that choice.
			SetLength(ref FSpool, 0);
			if (!FInputIsHash)
				FHashFunction = new TElBuiltInHashFunction(FHashAlgorithm, null);
		}

		public override void SignUpdate(byte[] Buffer, int Index, int Size)
		{
			if (FInputIsHash)
			{
				// Appends to the buffer: with 10 bytes already held and Size 6, FSpool grows to 16
				// and the new bytes land at offsets 10 to 15.
				int InBufSize = FSpool != null ? FSpool.Length : 0;
				SetLength(ref FSpool, InBufSize + Size);
				Move(Buffer, Index, FSpool, InBufSize, Size);
			}
			else
				FHashFunction.Update(Buffer, Index, Size);
		}

		public override void SignFinal(ref byte[] Buffer, int StartIndex, ref int Size)
		{
			byte[] Digest = null, k, r = null, Result = null;

			// FFinished keeps the signature from being computed twice; a later call only copies
			// the output the first call produced.
			if (!FFinished)
			{
				TLInt m, q, a, x, r1, s1;
				byte[] p, g;
				if (FInputIsHash)
				{
					SetLength(ref Digest, FSpool != null ? FSpool.Length : 0);
					Move(FSpool, 0, Digest, 0, FSpool != null ? FSpool.Length : 0);
				}
				else
				{
					Digest = FHashFunction.Finish();
					object Val = FHashFunction;
					FreeAndNil(ref Val);
					FHashFunction = Val as TElBuiltInHashFunction;
				}

				LCreate(out q);
				LCreate(out a);
				LCreate(out x);
				LCreate(out r1);
				LCreate(out s1);
				LCreate(out m);

				try
				{
					// A plain key, or an ElGamal key without a token, is signed directly from P, G
					// and X; a key with a token finishes the computation that token started.
					if (!(KeyMaterial is TElBuiltInElgamalCryptoKey) || (KeyMaterial as TElBuiltInElgamalCryptoKey).FToken == null)
					{
						p = KeyMaterial.GetKeyProp(SB_KEYPROP_ELGAMAL_P, EmptyBuffer);
						k = KeyMaterial.GetKeyProp(SB_KEYPROP_ELGAMAL_X, EmptyBuffer);
						g = KeyMaterial.GetKeyProp(SB_KEYPROP_ELGAMAL_G, EmptyBuffer);

						PointerToLInt(ref m, Digest);
						PointerToLInt(ref q, p);
						PointerToLInt(ref a, g);
						PointerToLInt(ref x, k);

						// r1 and s1 receive the two signature values, which are packed together
						// below.
						SBElgamal.__Global.Sign(m, q, a, x, r1, s1);
					}
					else
					{
						k = KeyMaterial.GetKeyProp(SB_KEYPROP_ELGAMAL_X, EmptyBuffer);
						PointerToLInt(ref x, k);
						PointerToLInt(ref m, Digest, 0, Digest != null ? Digest.Length : 0);

						try
						{
							(GetGlobalAsyncCalculator() as TElPublicKeyAsyncCalculator).EndElgamalSigning((KeyMaterial as TElBuiltInElgamalCryptoKey).FToken, x, m, r1, s1);
						}
						finally
						{
							// This runs even if EndElgamalSigning throws, so a token marked
							// FReleaseToken is freed on every path; the cast cannot be null
							// because this branch is reached only for TElBuiltInElgamalCryptoKey.
							TElBuiltInElgamalCryptoKey t = KeyMaterial as TElBuiltInElgamalCryptoKey;
							if (t.FReleaseToken)
							{
								object Val = t.FToken;
								FreeAndNil(ref Val);
								t.FToken = Val as TElPublicKeyComputationToken;
							}
						}
					}

					// Buffers are sized at four bytes per unit of TLInt Length, e.g. a Length of
					// 32 gives 128 bytes.
					SetLength(ref r, r1.Length  * 4);
					SetLength(ref k, s1.Length  * 4);
					LIntToPointer(r1, ref r);
					LIntToPointer(s1, ref k);
					
					int ResultSize = 0;
					// The first call runs with Result still unallocated so that ResultSize
					// receives the needed length; Result is then sized and the second call fills
					// it.
					EncodeResult(r, k, ref Result, ref ResultSize);
					SetLength(ref Result, ResultSize);
					EncodeResult(r, k, ref Result, ref ResultSize);

					this.WriteToOutput(Result, 0, ResultSize);
				}
				finally
				{
					LDestroy(ref q);
					LDestroy(ref a);
					LDestroy(ref x);
					LDestroy(ref r1);
					LDestroy(ref s1);
					LDestroy(ref m);
				}

				FFinished = true;
			}

			// For buffer output, a null Buffer only reports the size in Size; a later call with a
			// buffer at least that large copies the signature, and a smaller Size throws.
			if (!FOutputIsStream)
				if (Buffer == null)
				{
					Size = FOutput != null ? FOutput.Length : 0;
				}
				else
				if (Size >= (FOutput != null ? FOutput.Length : 0))
				{
					Size = FOutput != null ? FOutput.Length : 0;
					Move(FOutput, 0, Buffer, StartIndex, Size);
				}
				else
					throw new EElBuiltInCryptoProviderError("Buffer too small");
		}

		public override void EncryptInit()
		{
			if (FKeyMaterial == null)
				throw new EElBuiltInCryptoProviderError("Bad key material");
			if (!FKeyMaterial.IsPublic)
				throw new EElBuiltInCryptoProviderError("Bad key material");
			// Encryption takes raw data only; there is no hashing path, so the Update calls simply
			// collect bytes.
			SetLength(ref FSpool, 0);
		}

		public override void EncryptUpdate(byte[] Buffer, int Index, int Size)
		{
			int InBufSize = FSpool != null ? FSpool.Length : 0;
			SetLength(ref FSpool, InBufSize + Size);
			Move(Buffer, Index, FSpool, InBufSize, Size);
		}

		public override void EncryptFinal()
		{
			int ResultSize;
			byte[] A = null, B = null, Result = null;
			TLInt k, p, g, r, y, k1;

			LCreate(out k);
			LCreate(out p);
			LCreate(out g);
			LCreate(out r);
			LCreate(out y);
			LCreate(out k1);

			try
			{
				// The choice between a direct computation and finishing a token works the same way
				// as in SignFinal.
				if (!(KeyMaterial is TElBuiltInElgamalCryptoKey) || (KeyMaterial as TElBuiltInElgamalCryptoKey).FToken == null)
				{
					byte[] p_, g_, y_;
					p_ = KeyMaterial.GetKeyProp(SB_KEYPROP_ELGAMAL_P, EmptyBuffer);
					g_ = KeyMaterial.GetKeyProp(SB_KEYPROP_ELGAMAL_G, EmptyBuffer);
					y_ = KeyMaterial.GetKeyProp(SB_KEYPROP_ELGAMAL_Y, EmptyBuffer);

					// All of FSpool becomes one integer, so the plaintext must fit the key;
					// EstimateOutputSize rejects encrypt input longer than Bits/8 bytes.
					PointerToLInt(ref k, FSpool);
					PointerToLInt(ref p, p_);
					PointerToLInt(ref g, g_);
					PointerToLInt(ref y, y_);

					SBElgamal.__Global.Encrypt(k, p, g, y, r, k1);
				}
				else
				{
					try
					{
						PointerToLInt(ref k, FSpool);
						(GetGlobalAsyncCalculator() as TElPublicKeyAsyncCalculator).EndElgamalEncryption((KeyMaterial as TElBuiltInElgamalCryptoKey).FToken, k, r, k1);
					}
					finally
					{
						TElBuiltInElgamalCryptoKey t = KeyMaterial as TElBuiltInElgamalCryptoKey;
						if (t.FReleaseToken)
						{
							object Val = t.FToken;
							FreeAndNil(ref Val);
							t.FToken = Val as TElPublicKeyComputationToken;
						}
					}
				}

				// r and k1 are the two ciphertext values; they are encoded with the same two-pass
				// EncodeResult pattern as a signature.
				SetLength(ref A, r.Length  * 4);
				SetLength(ref B, k1.Length  * 4);

				LIntToPointer(r, ref A);
				LIntToPointer(k1, ref B);

				ResultSize = 0;
				EncodeResult(A, B, ref Result, ref ResultSize);
				SetLength(ref Result, ResultSize);
				EncodeResult(A, B, ref Result, ref ResultSize);

				this.WriteToOutput(Result, 0, ResultSize);
			}
			finally
			{
				LDestroy(ref k);
				LDestroy(ref p);
				LDestroy(ref g);
				LDestroy(ref r);
				LDestroy(ref y);
				LDestroy(ref k1);
			}
		}

		public override void DecryptInit()
		{
			if (FKeyMaterial == null)
				throw new EElBuiltInCryptoProviderError("Bad key material");
			// Decryption needs the secret part of the key, while encryption, signing and
			// verification check only IsPublic.
			if (!FKeyMaterial.IsSecret)
				throw new EElBuiltInCryptoProviderError("Bad key material");
			SetLength(ref FSpool, 0);
		}

		public override void DecryptUpdate(byte[] Buffer, int Index, int Size)
		{
			int InBufSize = FSpool != null ? FSpool.Length : 0;
			SetLength(ref FSpool, InBufSize + Size);
			Move(Buffer, Index, FSpool, InBufSize, Size);
		}

		public override void DecryptFinal()
		{
			int L1Len, L2Len, ResultLen = 0;
			byte[] p_, g_, x_, A = null, B = null, r = null;
			TLInt k, p, g, x, x1, x2;

			LCreate(out k);
			LCreate(out p);
			LCreate(out g);
			LCreate(out x);
			LCreate(out x1);
			LCreate(out x2);
			try
			{
				p_ = KeyMaterial.GetKeyProp(SB_KEYPROP_ELGAMAL_P, EmptyBuffer);
				g_ = KeyMaterial.GetKeyProp(SB_KEYPROP_ELGAMAL_G, EmptyBuffer);
				x_ = KeyMaterial.GetKeyProp(SB_KEYPROP_ELGAMAL_X, EmptyBuffer);

				PointerToLInt(ref k, FSpool);
				PointerToLInt(ref p, p_);
				PointerToLInt(ref g, g_);
				PointerToLInt(ref x, x_);

				L1Len = L2Len = 0;
				// The first decode only measures the two parts into L1Len and L2Len; the second
				// fills the sized buffers, and a false result there means the ciphertext is not a
				// valid encoded pair.
				DecodeResult(FSpool, ref A, ref L1Len, ref B, ref L2Len);
				SetLength(ref A, L1Len);
				SetLength(ref B, L2Len);
				if (!DecodeResult(FSpool, ref A, ref L1Len, ref B, ref L2Len))
					throw new EElBuiltInCryptoProviderError("Invalid input");
				PointerToLInt(ref x1, A, L1Len);
				PointerToLInt(ref x2, B, L2Len);
				SBElgamal.__Global.Decrypt(p, g, x, x1, x2, k);

				SetLength(ref r, k.Length*4);
				// ResultLen is the number of bytes LIntToPointer actually wrote, so only that
				// prefix of r is emitted, not the whole buffer.
				LIntToPointer(k, ref r, ref ResultLen);
				this.WriteToOutput(r, 0, ResultLen);
			}
			finally
			{
				LDestroy(ref k);
				LDestroy(ref p);
				LDestroy(ref g);
				LDestroy(ref x);
				LDestroy(ref x1);
				LDestroy(ref x2);
			}
		}

		public override void VerifyInit(bool Detached, byte[] Signature, int Index, int SigSize)
		{
			if (FKeyMaterial == null)
				throw new EElBuiltInCryptoProviderError("Bad key material");
			if (!FKeyMaterial.IsPublic)
				throw new EElBuiltInCryptoProviderError("Bad key material");
			SetLength(ref FSpool, 0);
			// SigSize bytes are copied from Signature starting at Index.
			SetLength(ref FSignature, SigSize);
			Move(Signature, Index, FSignature, 0, SigSize);
			if (!FInputIsHash)
				FHashFunction = new TElBuiltInHashFunction(FHashAlgorithm, null);
		}

		public override void VerifyUpdate(byte[] Buffer, int Index, int Size)
		{
			if (FInputIsHash)
			{
				int InBufSize = FSpool != null ? FSpool.Length : 0;
				SetLength(ref FSpool, InBufSize + Size);
				Move(Buffer, Index, FSpool, InBufSize, Size);
			}
			else
				FHashFunction.Update(Buffer, Index, Size);
		}

		public override int VerifyFinal()
		{
			int L1Len, L2Len;
			byte[] A = null, B = null, Dgst = null;
			TLInt q, a, x, digest, r, s;
			byte[] p, g, y;

			// The digest comes from the hash function for raw input, or from the buffered bytes
			// when the input is already a digest.
			if (!FInputIsHash)
			{
				Dgst = FHashFunction.Finish();
				object Val = FHashFunction;
				FreeAndNil(ref Val);
				FHashFunction = Val as TElBuiltInHashFunction;
			}
			else
			{
				SetLength(ref Dgst, FSpool != null ? FSpool.Length : 0);
				Move(FSpool, 0, Dgst, 0, FSpool != null ? FSpool.Length : 0);
			}
			LCreate(out digest);
			LCreate(out q);
			LCreate(out a);
			LCreate(out x);
			LCreate(out r);
			LCreate(out s);

			try
			{
				p = KeyMaterial.GetKeyProp(SB_KEYPROP_ELGAMAL_P, EmptyBuffer);
				g = KeyMaterial.GetKeyProp(SB_KEYPROP_ELGAMAL_G, EmptyBuffer);
				y = KeyMaterial.GetKeyProp(SB_KEYPROP_ELGAMAL_Y, EmptyBuffer);

				PointerToLInt(ref digest, FSpool);
				PointerToLInt(ref q, p);
				PointerToLInt(ref a, g);
				PointerToLInt(ref x, y);

				L1Len = L2Len = 0;
				DecodeResult(FSignature, ref A, ref L1Len, ref B, ref L2Len);
				SetLength(ref A, L1Len);
				SetLength(ref B, L2Len);
				if (!DecodeResult(FSignature, ref A, ref L1Len, ref B, ref L2Len))
					return 1;
				PointerToLInt(ref r, A, L1Len);
				PointerToLInt(ref s, B, L2Len);
				PointerToLInt(ref digest, Dgst);
				if (SBElgamal.__Global.Verify(digest, q, a, x, r, s))
					return 0;
				else
					return 1;
			}
			finally
			{
				LDestroy(ref digest);
				LDestroy(ref q);
				LDestroy(ref a);
				LDestroy(ref x);
				LDestroy(ref r);
				LDestroy(ref s);
			}
		}

		public override long EstimateOutputSize(byte[] InBuffer, long InIndex, long InSize, TSBBuiltInPublicKeyOperation Operation)
		{
			const int AlgIdLen = 16;
			long InBufBits, Result;

			Result = 0;
			if (KeyMaterial.Algorithm != ElgamalAlgorithm)
				throw new EElBuiltInCryptoProviderError("Bad key material");
			InBufBits = KeyMaterial.Bits;
			// With a 1024-bit key the limit is 128 bytes; for encrypt and detached sign the
			// estimate is 128*2 + 16 = 272 bytes, for decrypt 128, and for verify 0.
			if ((Operation == TSBBuiltInPublicKeyOperation.pkoEncrypt) && (InSize > (InBufBits >> 3)))
				throw new EElBuiltInCryptoProviderError("Input too long");

			switch (Operation)
			{
				case TSBBuiltInPublicKeyOperation.pkoEncrypt:
				case TSBBuiltInPublicKeyOperation.pkoSignDetached:
					Result = ((InBufBits >> 3) << 1) + AlgIdLen;
					break;
				case TSBBuiltInPublicKeyOperation.pkoDecrypt:
					Result = InBufBits >> 3;
					break;
				case TSBBuiltInPublicKeyOperation.pkoVerify:
					Result = 0;
					break;
			}
			return Result;
		}

		public override TElBuiltInPublicKeyCrypto.MetaClass GetMetaClass()
		{
			// Every instance shares the one MetaClass object created by its static constructor.
			return (TElBuiltInElgamalPublicKeyCrypto.MetaClass)MetaClass.instance;
		}

		protected static string GetDescription()
		{
			return TElBuiltInElgamalPublicKeyCrypto.MetaClass.instance.GetDescription();
		}

		protected static string GetName()
		{
			return TElBuiltInElgamalPublicKeyCrypto.MetaClass.instance.GetName();
		}

		protected static bool IsAlgorithmSupported(byte[] OID)
		{
			return TElBuiltInElgamalPublicKeyCrypto.MetaClass.instance.IsAlgorithmSupported(OID);
		}

		protected static bool IsAlgorithmSupported(int Alg)
		{
			return TElBuiltInElgamalPublicKeyCrypto.MetaClass.instance.IsAlgorithmSupported(Alg);
		}
		
		/// <summary>
		/// Only read when SignInit or VerifyInit creates the hash function, so it must be set
		/// before them and after any Reset.
		/// </summary>
		public int HashAlgorithm
		{
			get { return FHashAlgorithm; }
			set { FHashAlgorithm = value; }
		}
		#region Nested type: MetaClass
		public new class MetaClass : TElBuiltInPublicKeyCrypto.MetaClass
		{
            internal static readonly MetaClass instance;

            protected internal MetaClass()
            {
            }

            public static MetaClass Instance
            {
                get { return instance; }
            }

			static MetaClass()	
			{
				// Runs once before first use, so Instance is never null when read.
				instance = new MetaClass();
			}
			
            public override System.Type ActualType
            {
                get { return typeof(TElBuiltInElgamalPublicKeyCrypto); }
            }
                
            public override object @new()
            {
                return new TElBuiltInElgamalPublicKeyCrypto();
            }

            public override object @new(int Alg)
            {
                return new TElBuiltInElgamalPublicKeyCrypto(Alg);
            }

            public override object @new(byte[] OID)
            {
                return new TElBuiltInElgamalPublicKeyCrypto(OID);
            }

            protected internal override string GetDescription()
            {
                return "Implements Elgamal encryption and signing functions";
            }

            protected internal override string GetName()
            {
                return "Elgamal";
            }

            protected internal override bool IsAlgorithmSupported(byte[] OID)
            {
                // No OID is accepted, so the OID constructor and @new(byte[]) throw for every
                // input.
                return false;
            }

            protected internal override bool IsAlgorithmSupported(int Alg)
            {
                // Only ElgamalAlgorithm is accepted; any other integer makes the int constructor
                // throw.
                return Alg == ElgamalAlgorithm;
            }
		}
		#endregion
	}
}
