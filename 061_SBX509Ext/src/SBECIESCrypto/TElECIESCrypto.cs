using System;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Agreement;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Macs;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;
using SBPublicKeyCrypto;
using SBUtils;

namespace SBECIESCrypto
{
	/// <summary>
	/// ECIES (SEC 1 section 5.1) with the recipient's EC key material: an ephemeral key pair on
	/// the recipient's curve, ECDH, the ANSI X9.63 KDF with HashAlgorithm giving the cipher key
	/// and the MAC key, CBC encryption with PKCS#5 padding (EncryptionAlgorithm, IV zero unless
	/// set) and HMAC over the ciphertext. The output is R (uncompressed point) || C || T.
	/// </summary>
	public class TElECIESCrypto : TSBDisposableBase
	{
		protected internal TElECKeyMaterial FKeyMaterial;
		protected internal int FEncryptionAlgorithm = 28677;
		protected internal int FHashAlgorithm = 28929;
		protected internal int FMACAlgorithm = 29441;
		protected internal byte[] FIV = EmptyIV;

		static readonly byte[] EmptyIV = new byte[0];

		public class MetaClass
		{
			internal static readonly MetaClass instance = new MetaClass();

			protected internal MetaClass() { }

			public static MetaClass Instance { get { return instance; } }

			public virtual Type ActualType { get { return typeof(TElECIESCrypto); } }

			public virtual object @new() { return new TElECIESCrypto(); }
		}

		static void Check(int[] List, int Alg, string Message)
		{
			if (Array.IndexOf(List, Alg) < 0)
				throw new ESecureBlackboxError(String.Format(Message, Alg));
		}

		static string HashName(int Alg)
		{
			switch (Alg)
			{
				case 28929: case 29441: return "SHA-1";
				case 28932: case 29443: return "SHA-256";
				case 28933: case 29444: return "SHA-384";
				case 28934: case 29445: return "SHA-512";
				case 28935: case 29442: return "SHA-224";
				default: return "RIPEMD160";
			}
		}

		int KeyLength { get { return FEncryptionAlgorithm == 28675 ? 24 : (FEncryptionAlgorithm - 28675) * 8; } }

		int BlockLength { get { return FEncryptionAlgorithm == 28675 ? 8 : 16; } }

		IDigest MACDigest { get { return DigestUtilities.GetDigest(HashName(FMACAlgorithm)); } }

		ECDomainParameters Domain()
		{
			if ((FKeyMaterial == null) || !FKeyMaterial.PublicKey)
				throw new ESecureBlackboxError(__Global.SKeyMaterialIsNotSet);
			Check(__Global.SB_ENC_ALGORITHMS, FEncryptionAlgorithm, __Global.SUnsupportedEncAlgorithm);
			Check(__Global.SB_HASH_ALGORITHMS, FHashAlgorithm, __Global.SUnsupportedHashAlgorithm);
			Check(__Global.SB_MAC_ALGORITHMS, FMACAlgorithm, __Global.SUnsupportedMACAlgorithm);
			if ((FIV.Length != 0) && (FIV.Length != BlockLength))
				throw new ESecureBlackboxError(__Global.SWrongIVLength);
			return SBCryptoProvBuiltInPKI.TElBuiltInECCryptoKey.Domain(FKeyMaterial.Curve);
		}

		/// <summary>
		/// The cipher and the MAC, keyed from the shared secret Z by the X9.63 KDF.
		/// </summary>
		void Keys(ECDomainParameters D, BigInteger Z, bool Encrypting, out IBufferedCipher Cipher, out HMac Mac)
		{
			byte[] Shared = BigIntegers.AsUnsignedByteArray((D.Curve.FieldSize + 7) >> 3, Z);
			Mac = new HMac(MACDigest);
			byte[] K = new byte[KeyLength + Mac.GetMacSize()];
			Kdf2BytesGenerator Kdf = new Kdf2BytesGenerator(DigestUtilities.GetDigest(HashName(FHashAlgorithm)));
			Kdf.Init(new KdfParameters(Shared, null));
			Kdf.GenerateBytes(K, 0, K.Length);
			Cipher = CipherUtilities.GetCipher((FEncryptionAlgorithm == 28675 ? "DESEDE" : "AES") + "/CBC/PKCS7PADDING");
			byte[] IV = FIV.Length > 0 ? FIV : new byte[BlockLength];
			Cipher.Init(Encrypting, new ParametersWithIV(ParameterUtilities.CreateKeyParameter(FEncryptionAlgorithm == 28675 ? "DESEDE" : "AES", K, 0, KeyLength), IV));
			Mac.Init(new KeyParameter(K, KeyLength, Mac.GetMacSize()));
		}

		static void Put(byte[] Result, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			if (OutSize == 0)
			{
				OutSize = Result.Length;
				return;
			}
			if (OutSize < Result.Length)
			{
				OutSize = Result.Length;
				throw new ESecureBlackboxError(__Global.SOutputBufferTooSmall);
			}
			Buffer.BlockCopy(Result, 0, OutBuffer, OutIndex, Result.Length);
			OutSize = Result.Length;
		}

		/// <summary>
		/// Encrypts InSize bytes of InBuffer for the key material's public key. OutSize 0 asks for
		/// the size needed.
		/// </summary>
		public void Encrypt(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			ECDomainParameters D = Domain();
			if (OutSize == 0)
			{
				int Point = 1 + 2 * ((D.Curve.FieldSize + 7) >> 3);
				OutSize = Point + (InSize / BlockLength + 1) * BlockLength + MACDigest.GetDigestSize();
				return;
			}
			ECKeyPairGenerator Gen = new ECKeyPairGenerator();
			Gen.Init(new ECKeyGenerationParameters(D, new SecureRandom()));
			AsymmetricCipherKeyPair Ephemeral = Gen.GenerateKeyPair();
			ECDHBasicAgreement Agreement = new ECDHBasicAgreement();
			Agreement.Init(Ephemeral.Private);
			ECPublicKeyParameters Recipient = new ECPublicKeyParameters(D.Curve.DecodePoint(FKeyMaterial.Q), D);
			IBufferedCipher Cipher;
			HMac Mac;
			Keys(D, Agreement.CalculateAgreement(Recipient), true, out Cipher, out Mac);
			byte[] R = ((ECPublicKeyParameters)Ephemeral.Public).Q.GetEncoded(false);
			byte[] C = Cipher.DoFinal(InBuffer, InIndex, InSize);
			byte[] T = new byte[Mac.GetMacSize()];
			Mac.BlockUpdate(C, 0, C.Length);
			Mac.DoFinal(T, 0);
			Put(SBUtils.__Global.SBConcatArrays(R, C, T), ref OutBuffer, OutIndex, ref OutSize);
		}

		/// <summary>
		/// Decrypts R || C || T with the key material's secret; a changed message fails its MAC.
		/// OutSize 0 asks for the size needed (at most the ciphertext's length).
		/// </summary>
		public void Decrypt(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			ECDomainParameters D = Domain();
			if (!FKeyMaterial.SecretKey)
				throw new ESecureBlackboxError(__Global.SKeyMaterialIsNotSet);
			int Point = 1 + 2 * ((D.Curve.FieldSize + 7) >> 3), MacSize = MACDigest.GetDigestSize();
			if ((InSize < Point + MacSize + BlockLength) || (InBuffer[InIndex] != 4))
				throw new ESecureBlackboxError(__Global.SInvalidKeyFormat);
			if (OutSize == 0)
			{
				OutSize = InSize - Point - MacSize;
				return;
			}
			ECDHBasicAgreement Agreement = new ECDHBasicAgreement();
			Agreement.Init(new ECPrivateKeyParameters(new BigInteger(1, FKeyMaterial.D), D));
			ECPublicKeyParameters R;
			try
			{
				R = new ECPublicKeyParameters(D.Curve.DecodePoint(SBUtils.__Global.CloneBuffer(InBuffer, InIndex, Point)), D);
			}
			catch (ArgumentException)
			{
				throw new ESecureBlackboxError(__Global.SInvalidKeyFormat);
			}
			IBufferedCipher Cipher;
			HMac Mac;
			Keys(D, Agreement.CalculateAgreement(R), false, out Cipher, out Mac);
			int CSize = InSize - Point - MacSize;
			byte[] T = new byte[MacSize];
			Mac.BlockUpdate(InBuffer, InIndex + Point, CSize);
			Mac.DoFinal(T, 0);
			if (!Arrays.FixedTimeEquals(T, SBUtils.__Global.CloneBuffer(InBuffer, InIndex + Point + CSize, MacSize)))
				throw new ESecureBlackboxError(__Global.SWrongMAC);
			Put(Cipher.DoFinal(InBuffer, InIndex + Point, CSize), ref OutBuffer, OutIndex, ref OutSize);
		}

		public TElECKeyMaterial KeyMaterial
		{
			get { return FKeyMaterial; }
			set { FKeyMaterial = value; }
		}

		public int EncryptionAlgorithm
		{
			get { return FEncryptionAlgorithm; }
			set { FEncryptionAlgorithm = value; }
		}

		/// <summary>The hash of the key derivation function.</summary>
		public int HashAlgorithm
		{
			get { return FHashAlgorithm; }
			set { FHashAlgorithm = value; }
		}

		public int MACAlgorithm
		{
			get { return FMACAlgorithm; }
			set { FMACAlgorithm = value; }
		}

		public byte[] IV
		{
			get { return FIV; }
			set { FIV = value ?? EmptyIV; }
		}
	}
}
