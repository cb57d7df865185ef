using System;
using SBUtils;

namespace SBConstants
{
	/// <summary>
	/// Lookups between algorithm identifiers, certificate algorithm codes and OIDs.
	/// </summary>
	public static partial class __Global
	{
		/// <summary>
		/// The lookup tables, built on first use (after the OID fields they hold are set).
		/// </summary>
		static class Tables
		{
			internal static readonly (TBufferTypeConst OID, int Alg)[] SymmetricOIDs =
			{
				(SB_OID_RC4, SB_ALGORITHM_CNT_RC4), (SB_OID_DES_CBC, SB_ALGORITHM_CNT_DES), (SB_OID_DES_EDE3_CBC, SB_ALGORITHM_CNT_3DES),
				(SB_OID_RC2_CBC, SB_ALGORITHM_CNT_RC2), (SB_OID_AES128_CBC, SB_ALGORITHM_CNT_AES128), (SB_OID_AES192_CBC, SB_ALGORITHM_CNT_AES192),
				(SB_OID_AES256_CBC, SB_ALGORITHM_CNT_AES256), (SB_OID_IDENTITY, SB_ALGORITHM_CNT_IDENTITY), (SB_OID_BLOWFISH_CBC, SB_ALGORITHM_CNT_BLOWFISH),
				(SB_OID_CAST5_CBC, SB_ALGORITHM_CNT_CAST128), (SB_OID_CAMELLIA128_CBC, SB_ALGORITHM_CNT_CAMELLIA128),
				(SB_OID_CAMELLIA192_CBC, SB_ALGORITHM_CNT_CAMELLIA192), (SB_OID_CAMELLIA256_CBC, SB_ALGORITHM_CNT_CAMELLIA256),
				(SB_OID_SERPENT128_CBC, SB_ALGORITHM_CNT_SERPENT128), (SB_OID_SERPENT192_CBC, SB_ALGORITHM_CNT_SERPENT192),
				(SB_OID_SERPENT256_CBC, SB_ALGORITHM_CNT_SERPENT256), (SB_OID_PBKDF2, SB_ALGORITHM_KDF_PBKDF2)
			};

			internal static readonly (TBufferTypeConst OID, int Alg, int Bits)[] DigestOIDs =
			{
				(SB_OID_SHA1, SB_ALGORITHM_DGST_SHA1, 160), (SB_OID_MD5, SB_ALGORITHM_DGST_MD5, 128), (SB_OID_MD2, SB_ALGORITHM_DGST_MD2, 128),
				(OID_MD4, SB_ALGORITHM_DGST_MD4, 128), (SB_OID_SHA224, SB_ALGORITHM_DGST_SHA224, 224), (SB_OID_SHA256, SB_ALGORITHM_DGST_SHA256, 256),
				(SB_OID_SHA384, SB_ALGORITHM_DGST_SHA384, 384), (SB_OID_SHA512, SB_ALGORITHM_DGST_SHA512, 512),
				(SB_OID_RIPEMD160, SB_ALGORITHM_DGST_RIPEMD160, 160), (OID_WHIRLPOOL, SB_ALGORITHM_DGST_WHIRLPOOL, 512),
				(SB_OID_SHA3_224, SB_ALGORITHM_DGST_SHA3_224, 224), (SB_OID_SHA3_256, SB_ALGORITHM_DGST_SHA3_256, 256),
				(SB_OID_SHA3_384, SB_ALGORITHM_DGST_SHA3_384, 384), (SB_OID_SHA3_512, SB_ALGORITHM_DGST_SHA3_512, 512),
				(default(TBufferTypeConst), SB_ALGORITHM_DGST_GOST_R3411_1994, 256)
			};

			internal static readonly (TBufferTypeConst OID, int Alg, int Hash)[] MACOIDs =
			{
				(SB_OID_RSA_HMACSHA1, SB_ALGORITHM_MAC_HMACSHA1, SB_ALGORITHM_DGST_SHA1), (OID_HMAC_SHA224, SB_ALGORITHM_MAC_HMACSHA224, SB_ALGORITHM_DGST_SHA224),
				(OID_HMAC_SHA256, SB_ALGORITHM_MAC_HMACSHA256, SB_ALGORITHM_DGST_SHA256), (OID_HMAC_SHA384, SB_ALGORITHM_MAC_HMACSHA384, SB_ALGORITHM_DGST_SHA384),
				(OID_HMAC_SHA512, SB_ALGORITHM_MAC_HMACSHA512, SB_ALGORITHM_DGST_SHA512), (default(TBufferTypeConst), SB_ALGORITHM_MAC_HMACMD5, SB_ALGORITHM_DGST_MD5),
				(default(TBufferTypeConst), SB_ALGORITHM_MAC_HMACRIPEMD160, SB_ALGORITHM_DGST_RIPEMD160)
			};

			/// <summary>
			/// Public key algorithms: OID, certificate code, normalized identifier.
			/// </summary>
			internal static readonly (TBufferTypeConst OID, int Cert, int Alg)[] PublicKeyOIDs =
			{
				(SB_OID_RSAENCRYPTION, SB_CERT_ALGORITHM_ID_RSA_ENCRYPTION, SB_ALGORITHM_PK_RSA), (SB_OID_DSA, SB_CERT_ALGORITHM_ID_DSA, SB_ALGORITHM_PK_DSA),
				(SB_OID_DH, SB_CERT_ALGORITHM_DH_PUBLIC, SB_ALGORITHM_PK_DH), (OID_EC_PUBLIC_KEY, SB_CERT_ALGORITHM_EC, SB_ALGORITHM_PK_ECDSA),
				(SB_OID_RSAPSS, SB_CERT_ALGORITHM_ID_RSAPSS, SB_ALGORITHM_PK_RSA), (SB_OID_RSAOAEP, SB_CERT_ALGORITHM_ID_RSAOAEP, SB_ALGORITHM_PK_RSA),
				(OID_ELGAMAL, -1, SB_ALGORITHM_PK_ELGAMAL)
			};

			/// <summary>
			/// Signature algorithms: OID, certificate code, the key algorithm it normalizes to, digest.
			/// </summary>
			internal static readonly (TBufferTypeConst OID, int Cert, int PK, int Hash)[] SignatureOIDs =
			{
				(SB_OID_MD2_RSAENCRYPTION, SB_CERT_ALGORITHM_MD2_RSA_ENCRYPTION, SB_ALGORITHM_PK_RSA, SB_ALGORITHM_DGST_MD2),
				(SB_OID_MD5_RSAENCRYPTION, SB_CERT_ALGORITHM_MD5_RSA_ENCRYPTION, SB_ALGORITHM_PK_RSA, SB_ALGORITHM_DGST_MD5),
				(SB_OID_SHA1_RSAENCRYPTION, SB_CERT_ALGORITHM_SHA1_RSA_ENCRYPTION, SB_ALGORITHM_PK_RSA, SB_ALGORITHM_DGST_SHA1),
				(SB_OID_SHA1_RSA, SB_CERT_ALGORITHM_SHA1_RSA_ENCRYPTION, SB_ALGORITHM_PK_RSA, SB_ALGORITHM_DGST_SHA1),
				(SB_OID_DSA_SHA1, SB_CERT_ALGORITHM_ID_DSA_SHA1, SB_ALGORITHM_PK_DSA, SB_ALGORITHM_DGST_SHA1),
				(SB_OID_SHA224_RSAENCRYPTION, SB_CERT_ALGORITHM_SHA224_RSA_ENCRYPTION, SB_ALGORITHM_PK_RSA, SB_ALGORITHM_DGST_SHA224),
				(SB_OID_SHA256_RSAENCRYPTION, SB_CERT_ALGORITHM_SHA256_RSA_ENCRYPTION, SB_ALGORITHM_PK_RSA, SB_ALGORITHM_DGST_SHA256),
				(SB_OID_SHA384_RSAENCRYPTION, SB_CERT_ALGORITHM_SHA384_RSA_ENCRYPTION, SB_ALGORITHM_PK_RSA, SB_ALGORITHM_DGST_SHA384),
				(SB_OID_SHA512_RSAENCRYPTION, SB_CERT_ALGORITHM_SHA512_RSA_ENCRYPTION, SB_ALGORITHM_PK_RSA, SB_ALGORITHM_DGST_SHA512),
				(SB_OID_RSASIGNATURE_RIPEMD160, SB_CERT_ALGORITHM_RSASIGNATURE_RIPEMD160, SB_ALGORITHM_PK_RSA, SB_ALGORITHM_DGST_RIPEMD160),
				(SB_OID_RSAPSS, SB_CERT_ALGORITHM_ID_RSAPSS, SB_ALGORITHM_PK_RSA, SB_ALGORITHM_UNKNOWN),
				(SB_OID_RSAOAEP, SB_CERT_ALGORITHM_ID_RSAOAEP, SB_ALGORITHM_PK_RSA, SB_ALGORITHM_UNKNOWN),
				(OID_ECDSA_SHA1, SB_CERT_ALGORITHM_SHA1_ECDSA, SB_ALGORITHM_PK_ECDSA, SB_ALGORITHM_DGST_SHA1),
				(OID_ECDSA_SHA224, SB_CERT_ALGORITHM_SHA224_ECDSA, SB_ALGORITHM_PK_ECDSA, SB_ALGORITHM_DGST_SHA224),
				(OID_ECDSA_SHA256, SB_CERT_ALGORITHM_SHA256_ECDSA, SB_ALGORITHM_PK_ECDSA, SB_ALGORITHM_DGST_SHA256),
				(OID_ECDSA_SHA384, SB_CERT_ALGORITHM_SHA384_ECDSA, SB_ALGORITHM_PK_ECDSA, SB_ALGORITHM_DGST_SHA384),
				(OID_ECDSA_SHA512, SB_CERT_ALGORITHM_SHA512_ECDSA, SB_ALGORITHM_PK_ECDSA, SB_ALGORITHM_DGST_SHA512)
			};
		}

		static bool Same(TBufferTypeConst OID, byte[] Value)
		{
			return OID.Data != null && SBUtils.__Global.CompareContent(OID.Data, Value);
		}

		public static bool IsSymmetricKeyAlgorithm(int Algorithm)
		{
			return Algorithm >= 0x7001 && Algorithm <= 0x70FF;
		}

		public static bool IsHashAlgorithm(int Algorithm)
		{
			return Algorithm >= 0x7101 && Algorithm <= 0x71FF;
		}

		public static bool IsMACAlgorithm(int Algorithm)
		{
			return Algorithm >= 0x7301 && Algorithm <= 0x73FF;
		}

		public static bool IsPublicKeyAlgorithm(int Algorithm)
		{
			return Algorithm >= 0x7401 && Algorithm <= 0x74FF;
		}

		/// <summary>
		/// A certificate algorithm code as the identifier of its key algorithm (signature codes give
		/// the key algorithm they sign with); identifiers pass through.
		/// </summary>
		public static int NormalizeAlgorithmConstant(int Value)
		{
			if (Value >= 0x7000)
				return Value;
			foreach (var E in Tables.PublicKeyOIDs)
				if (E.Cert == Value)
					return E.Alg;
			foreach (var E in Tables.SignatureOIDs)
				if (E.Cert == Value)
					return E.PK;
			return SB_ALGORITHM_UNKNOWN;
		}

		/// <summary>
		/// The identifier of an OID. Signature OIDs give their certificate code; key OIDs give the
		/// certificate code too, unless UseCryptoProvConstants asks for the normalized identifier.
		/// </summary>
		public static int GetAlgorithmByOID(byte[] OID, bool UseCryptoProvConstants = false)
		{
			foreach (var E in Tables.SymmetricOIDs)
				if (Same(E.OID, OID))
					return E.Alg;
			foreach (var E in Tables.DigestOIDs)
				if (Same(E.OID, OID))
					return E.Alg;
			foreach (var E in Tables.MACOIDs)
				if (Same(E.OID, OID))
					return E.Alg;
			foreach (var E in Tables.PublicKeyOIDs)
				if (Same(E.OID, OID))
					return UseCryptoProvConstants || E.Cert < 0 ? E.Alg : E.Cert;
			foreach (var E in Tables.SignatureOIDs)
				if (Same(E.OID, OID))
					return E.Cert;
			return SB_ALGORITHM_UNKNOWN;
		}

		/// <summary>
		/// The OID of an identifier or certificate code; an empty array when none is known.
		/// </summary>
		public static byte[] GetOIDByAlgorithm(int Algorithm)
		{
			foreach (var E in Tables.SymmetricOIDs)
				if (E.Alg == Algorithm)
					return E.OID;
			byte[] Result = GetOIDByHashAlgorithm(Algorithm);
			if (Result.Length > 0)
				return Result;
			foreach (var E in Tables.MACOIDs)
				if (E.Alg == Algorithm && E.OID.Data != null)
					return E.OID;
			foreach (var E in Tables.PublicKeyOIDs)
				if (E.Alg == Algorithm || E.Cert == Algorithm)
					return E.OID;
			return GetOIDBySigAlgorithm(Algorithm);
		}

		public static int GetHashAlgorithmByOID(byte[] OID)
		{
			foreach (var E in Tables.DigestOIDs)
				if (Same(E.OID, OID))
					return E.Alg;
			return SB_ALGORITHM_UNKNOWN;
		}

		public static byte[] GetOIDByHashAlgorithm(int Algorithm)
		{
			foreach (var E in Tables.DigestOIDs)
				if (E.Alg == Algorithm && E.OID.Data != null)
					return E.OID;
			return new byte[0];
		}

		/// <summary>
		/// The certificate code of a public key OID (signature OIDs give the code of their key).
		/// </summary>
		public static int GetPKAlgorithmByOID(byte[] OID)
		{
			foreach (var E in Tables.PublicKeyOIDs)
				if (Same(E.OID, OID) && E.Cert >= 0)
					return E.Cert;
			foreach (var E in Tables.SignatureOIDs)
				if (Same(E.OID, OID))
					foreach (var K in Tables.PublicKeyOIDs)
						if (K.Alg == E.PK && K.Cert >= 0)
							return K.Cert;
			return SB_ALGORITHM_UNKNOWN;
		}

		public static byte[] GetOIDByPKAlgorithm(int Algorithm)
		{
			foreach (var E in Tables.PublicKeyOIDs)
				if (E.Cert == Algorithm || E.Alg == Algorithm)
					return E.OID;
			return new byte[0];
		}

		public static int GetSigAlgorithmByOID(byte[] OID)
		{
			foreach (var E in Tables.SignatureOIDs)
				if (Same(E.OID, OID))
					return E.Cert;
			return SB_ALGORITHM_UNKNOWN;
		}

		public static byte[] GetOIDBySigAlgorithm(int Algorithm)
		{
			foreach (var E in Tables.SignatureOIDs)
				if (E.Cert == Algorithm)
					return E.OID;
			return new byte[0];
		}

		/// <summary>
		/// The signature code for a key algorithm (a certificate code or identifier) with a digest.
		/// </summary>
		public static int GetSigAlgorithmByHashAlgorithm(int BasePKAlgorithm, int HashAlgorithm)
		{
			int PK = NormalizeAlgorithmConstant(BasePKAlgorithm);
			foreach (var E in Tables.SignatureOIDs)
				if (E.PK == PK && E.Hash == HashAlgorithm)
					return E.Cert;
			return SB_ALGORITHM_UNKNOWN;
		}

		/// <summary>
		/// The certificate algorithm of a public-key and hash pair; 65535 for a pair that has none
		/// (as the universal storage reads it).
		/// </summary>
		public static int GetCertAlgorithmFromNormalizedAlgorithms(int PublicKeyAlgorithm, int HashAlgorithm)
		{
			int Result = GetSigAlgorithmByHashAlgorithm(PublicKeyAlgorithm, HashAlgorithm);
			return Result == SB_ALGORITHM_UNKNOWN ? 65535 : Result;
		}

		/// <summary>
		/// The digest of a signature code (or of a MAC identifier).
		/// </summary>
		public static int GetHashAlgorithmBySigAlgorithm(int Algorithm)
		{
			foreach (var E in Tables.SignatureOIDs)
				if (E.Cert == Algorithm)
					return E.Hash;
			foreach (var E in Tables.MACOIDs)
				if (E.Alg == Algorithm)
					return E.Hash;
			return SB_ALGORITHM_UNKNOWN;
		}

		public static int GetHMACAlgorithmByHashAlgorithm(int Algorithm)
		{
			foreach (var E in Tables.MACOIDs)
				if (E.Hash == Algorithm)
					return E.Alg;
			return SB_ALGORITHM_UNKNOWN;
		}

		public static int GetDigestSizeBits(int Algorithm)
		{
			foreach (var E in Tables.DigestOIDs)
				if (E.Alg == Algorithm)
					return E.Bits;
			// an HMAC is as long as the digest it is built on
			foreach (var E in Tables.MACOIDs)
				if (E.Alg == Algorithm)
					return GetDigestSizeBits(E.Hash);
			return -1;
		}

		public static string GetAlgorithmNameByAlgorithm(int Algorithm)
		{
			switch (Algorithm)
			{
				case SB_ALGORITHM_CNT_RC4: return "RC4";
				case SB_ALGORITHM_CNT_DES: return "DES";
				case SB_ALGORITHM_CNT_3DES: return "3DES";
				case SB_ALGORITHM_CNT_RC2: return "RC2";
				case SB_ALGORITHM_CNT_AES128: return "AES128";
				case SB_ALGORITHM_CNT_AES192: return "AES192";
				case SB_ALGORITHM_CNT_AES256: return "AES256";
				case SB_ALGORITHM_CNT_BLOWFISH: return "Blowfish";
				case SB_ALGORITHM_CNT_CAST128: return "CAST128";
				case SB_ALGORITHM_DGST_SHA1: return "SHA1";
				case SB_ALGORITHM_DGST_MD5: return "MD5";
				case SB_ALGORITHM_DGST_MD2: return "MD2";
				case SB_ALGORITHM_DGST_SHA224: return "SHA224";
				case SB_ALGORITHM_DGST_SHA256: return "SHA256";
				case SB_ALGORITHM_DGST_SHA384: return "SHA384";
				case SB_ALGORITHM_DGST_SHA512: return "SHA512";
				case SB_ALGORITHM_DGST_RIPEMD160: return "RIPEMD160";
				case SB_ALGORITHM_PK_RSA: return "RSA";
				case SB_ALGORITHM_PK_DSA: return "DSA";
				case SB_ALGORITHM_PK_ECDSA: return "ECDSA";
				case SB_ALGORITHM_PK_DH: return "DH";
				default: return "Unknown";
			}
		}
	}
}
