using System;
using SBUtils;
using SBPublicKeyCrypto;

namespace SBSSLCommon
{
	public static partial class __Global
	{
		/// <summary>The SB digest of a TLS 1.2 HashAlgorithm number (RFC 5246 7.4.1.4.1).</summary>
		public static int TLS1HashByCode(int Code)
		{
			switch (Code)
			{
				case 1: return SBConstants.__Global.SB_ALGORITHM_DGST_MD5;
				case 2: return SBConstants.__Global.SB_ALGORITHM_DGST_SHA1;
				case 5: return SBConstants.__Global.SB_ALGORITHM_DGST_SHA384;
				case 6: return SBConstants.__Global.SB_ALGORITHM_DGST_SHA512;
				default: return SBConstants.__Global.SB_ALGORITHM_DGST_SHA256;
			}
		}

		/// <summary>
		/// The signature crypto object for a certificate key: certificate algorithm 0 RSA, 21 EC,
		/// others DSA.
		/// </summary>
		static TElPublicKeyCrypto TLS1CreateSigner(TElPublicKeyMaterial Key, int CertAlgorithm, int HashAlg, bool Legacy)
		{
			TElPublicKeyCrypto C;
			if (CertAlgorithm == 0)
			{
				TElRSAPublicKeyCrypto R = new TElRSAPublicKeyCrypto();
				R.CryptoType = TSBRSAPublicKeyCryptoType.rsapktPKCS1;
				R.UseAlgorithmPrefix = !Legacy;
				C = R;
			}
			else if (CertAlgorithm == 21)
				C = new TElECDSAPublicKeyCrypto();
			else
				C = new TElDSAPublicKeyCrypto();
			C.KeyMaterial = Key;
			C.InputIsHash = true;
			if (!Legacy)
				C.HashAlgorithm = HashAlg;
			return C;
		}

		/// <summary>
		/// The digest a TLS signature covers: with a TLS 1.2 hash number that hash of Data; before
		/// TLS 1.2 (HashCode -1) MD5 and SHA-1 side by side for RSA, SHA-1 for DSA and ECDSA.
		/// </summary>
		static byte[] TLS1SignedDigest(int CertAlgorithm, int HashCode, byte[] Data)
		{
			if (HashCode >= 0)
				using (var h = TLS1CreateHash(TLS1HashByCode(HashCode)))
					return h.ComputeHash(Data);
			using (var s = System.Security.Cryptography.SHA1.Create())
			{
				if (CertAlgorithm != 0)
					return s.ComputeHash(Data);
				using (var m = System.Security.Cryptography.MD5.Create())
					return SBUtils.__Global.SBConcatArrays(m.ComputeHash(Data), s.ComputeHash(Data));
			}
		}

		/// <summary>Signs Data as TLS does (see TLS1SignedDigest) with the private key of Key.</summary>
		public static byte[] TLS1Sign(TElPublicKeyMaterial Key, int CertAlgorithm, int HashCode, byte[] Data)
		{
			TElPublicKeyCrypto C = TLS1CreateSigner(Key, CertAlgorithm, HashCode < 0 ? 0 : TLS1HashByCode(HashCode), HashCode < 0);
			byte[] D = TLS1SignedDigest(CertAlgorithm, HashCode, Data);
			byte[] Sig = null;
			int Size = 0;
			C.SignDetached(D, 0, D.Length, ref Sig, 0, ref Size);
			Sig = new byte[Size];
			C.SignDetached(D, 0, D.Length, ref Sig, 0, ref Size);
			Array.Resize(ref Sig, Size);
			return Sig;
		}

		/// <summary>
		/// Checks a TLS signature over Data by the public key of Key; in TLS 1.2 (HashCode at
		/// least 0) SigCode names the algorithm (1 RSA, 2 DSA, 3 ECDSA), which must match the key.
		/// </summary>
		public static bool TLS1VerifySignature(TElPublicKeyMaterial Key, int CertAlgorithm, int HashCode, int SigCode, byte[] Data, byte[] Signature)
		{
			if (HashCode >= 0 && SigCode != (CertAlgorithm == 0 ? 1 : CertAlgorithm == 21 ? 3 : 2))
				return false;
			try
			{
				TElPublicKeyCrypto C = TLS1CreateSigner(Key, CertAlgorithm, HashCode < 0 ? 0 : TLS1HashByCode(HashCode), HashCode < 0);
				byte[] D = TLS1SignedDigest(CertAlgorithm, HashCode, Data);
				return C.VerifyDetached(D, 0, D.Length, Signature, 0, Signature.Length) == TSBPublicKeyVerificationResult.pkvrSuccess;
			}
			catch (Exception E)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(E))
					throw;
				return false;
			}
		}

		/// <summary>
		/// Checks a signature over a ready digest (SSL 3.0 CertificateVerify): RSA without
		/// DigestInfo, DSA and ECDSA as they are.
		/// </summary>
		public static bool TLS1VerifyDigest(TElPublicKeyMaterial Key, int CertAlgorithm, byte[] Digest, byte[] Signature)
		{
			try
			{
				TElPublicKeyCrypto C = TLS1CreateSigner(Key, CertAlgorithm, 0, true);
				return C.VerifyDetached(Digest, 0, Digest.Length, Signature, 0, Signature.Length) == TSBPublicKeyVerificationResult.pkvrSuccess;
			}
			catch (Exception E)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(E))
					throw;
				return false;
			}
		}

		/// <summary>
		/// The key exchange as a certificate-type handler names it: DHE by the suite's signature
		/// (DHE_RSA, DHE_DSS), the others as they are.
		/// </summary>
		public static TSBKeyExchangeAlgorithm TLS1CertTypeExchange(TSBKeyExchangeAlgorithm K, TSBSignatureAlgorithm S)
		{
			return K != TSBKeyExchangeAlgorithm.kaDHE ? K : S == TSBSignatureAlgorithm.saDSA ? TSBKeyExchangeAlgorithm.DHE_DSS : TSBKeyExchangeAlgorithm.DHE_RSA;
		}

		/// <summary>
		/// The Certificate message of a negotiated certificate type other than X.509 (RFC 5081
		/// 3.3): the handler's key for the suite (descriptor 2, 3-byte length), empty when none fits.
		/// </summary>
		public static byte[] TLS1CertTypeCertificate(TElSSLCertificateTypeHandler H, int Suite, TSBKeyExchangeAlgorithm K, TSBSignatureAlgorithm S)
		{
			byte[] Data = null;
			if (H.GetDataForRemote(Suite, TLS1CertTypeExchange(K, S), ref Data, 0) < 0)
				Data = SBUtils.__Global.EmptyArray();
			return SBUtils.__Global.SBConcatArrays((byte)2, TLS1Prefixed(Data, 3));
		}

		/// <summary>
		/// Reads such a Certificate message, a key fingerprint (descriptor 1) or a key (2): the
		/// handler validates it and hands its key material and certificate-algorithm code (0 RSA,
		/// 4 DSA). False when malformed or not valid; true with a null Key when it holds no key.
		/// </summary>
		public static bool TLS1ReadCertTypeCertificate(TElSSLCertificateTypeHandler H, byte[] Body, out TElPublicKeyMaterial Key, out int Algorithm)
		{
			Key = null;
			Algorithm = -1;
			int Len = 0, PKType = -1, KeyAlg = -1;
			if (H == null || SBUtils.__Global.Length(Body) < 2 || Body[0] < 1 || Body[0] > 2)
				return false;
			byte[] Data;
			try
			{
				Data = ReadLengthPrefixedArray(Body, 1, Body.Length - 1, Body[0] == 1 ? 1 : 3, ref Len);
			}
			catch (ESecureBlackboxError)
			{
				return false;
			}
			if (Data.Length == 0)
				return true;
			SBCustomCrypto.TElKeyMaterial KM = null;
			if (!H.ValidateRemoteCert(Data, Body[0] - 1))
				return false;
			H.GetRemoteKeyMaterial(Data, Body[0] - 1, ref PKType, ref KeyAlg, ref KM);
			Key = KM as TElPublicKeyMaterial;
			Algorithm = PKType == 29698 ? 4 : 0; // SB_ALGORITHM_PK_DSA, else RSA
			return Key != null;
		}

		/// <summary>PKCS#1 v1.5 encryption of Data to the RSA key of Key (the RSA premaster secret).</summary>
		public static byte[] TLS1RSAEncrypt(TElPublicKeyMaterial Key, byte[] Data)
		{
			TElRSAPublicKeyCrypto C = new TElRSAPublicKeyCrypto();
			C.CryptoType = TSBRSAPublicKeyCryptoType.rsapktPKCS1;
			C.KeyMaterial = Key;
			byte[] R = null;
			int Size = 0;
			C.Encrypt(Data, 0, Data.Length, ref R, 0, ref Size);
			R = new byte[Size];
			C.Encrypt(Data, 0, Data.Length, ref R, 0, ref Size);
			Array.Resize(ref R, Size);
			return R;
		}

		/// <summary>PKCS#1 v1.5 decryption with the private RSA key of Key; null when it fails.</summary>
		public static byte[] TLS1RSADecrypt(TElPublicKeyMaterial Key, byte[] Data)
		{
			try
			{
				TElRSAPublicKeyCrypto C = new TElRSAPublicKeyCrypto();
				C.CryptoType = TSBRSAPublicKeyCryptoType.rsapktPKCS1;
				C.KeyMaterial = Key;
				byte[] R = null;
				int Size = 0;
				C.Decrypt(Data, 0, Data.Length, ref R, 0, ref Size);
				R = new byte[Math.Max(Size, Data.Length)];
				Size = R.Length;
				C.Decrypt(Data, 0, Data.Length, ref R, 0, ref Size);
				Array.Resize(ref R, Size);
				return R;
			}
			catch (Exception E)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(E))
					throw;
				return null;
			}
		}
	}
}
