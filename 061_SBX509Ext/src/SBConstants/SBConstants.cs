using System;
using SBUtils;

namespace SBConstants
{
	/// <summary>
	/// The SBConstants unit: algorithm identifiers (SB_ALGORITHM_*: 0x70xx symmetric, 0x71xx
	/// digests, 0x73xx MACs, 0x74xx public key), certificate algorithm codes (small numbers:
	/// 0 RSA, 4 DSA, 21 EC, the signature algorithms between), OIDs in DER content form, and the
	/// lookups between them.
	/// </summary>
	public static partial class __Global
	{
		public const int SB_ALGORITHM_UNKNOWN = 0x7FFF;
		public const int SB_NOT_ASSIGNED = -1;

		public const int SB_ALGORITHM_CNT_RC4 = 0x7001;
		public const int SB_ALGORITHM_CNT_DES = 0x7002;
		public const int SB_ALGORITHM_CNT_3DES = 0x7003;
		public const int SB_ALGORITHM_CNT_RC2 = 0x7004;
		public const int SB_ALGORITHM_CNT_AES128 = 0x7005;
		public const int SB_ALGORITHM_CNT_AES192 = 0x7006;
		public const int SB_ALGORITHM_CNT_AES256 = 0x7007;
		const int SB_ALGORITHM_CNT_IDENTITY = 0x700A;
		const int SB_ALGORITHM_CNT_BLOWFISH = 0x7010;
		const int SB_ALGORITHM_CNT_CAST128 = 0x7013;
		const int SB_ALGORITHM_CNT_CAMELLIA128 = 0x7019;
		const int SB_ALGORITHM_CNT_CAMELLIA192 = 0x701A;
		const int SB_ALGORITHM_CNT_CAMELLIA256 = 0x701B;
		const int SB_ALGORITHM_CNT_SERPENT128 = 0x701C;
		const int SB_ALGORITHM_CNT_SERPENT192 = 0x701D;
		const int SB_ALGORITHM_CNT_SERPENT256 = 0x701E;

		public const int SB_ALGORITHM_DGST_SHA1 = 0x7101;
		public const int SB_ALGORITHM_HSH_SHA1 = SB_ALGORITHM_DGST_SHA1;
		public const int SB_ALGORITHM_DGST_MD5 = 0x7102;
		const int SB_ALGORITHM_DGST_MD2 = 0x7103;
		public const int SB_ALGORITHM_DGST_SHA256 = 0x7104;
		public const int SB_ALGORITHM_DGST_SHA384 = 0x7105;
		public const int SB_ALGORITHM_DGST_SHA512 = 0x7106;
		public const int SB_ALGORITHM_DGST_SHA224 = 0x7107;
		const int SB_ALGORITHM_DGST_MD4 = 0x7108;
		public const int SB_ALGORITHM_DGST_RIPEMD160 = 0x7109;
		const int SB_ALGORITHM_DGST_GOST_R3411_1994 = 0x710C;
		const int SB_ALGORITHM_DGST_WHIRLPOOL = 0x710D;
		const int SB_ALGORITHM_DGST_SHA3_224 = 0x710F;
		const int SB_ALGORITHM_DGST_SHA3_384 = 0x7110;
		const int SB_ALGORITHM_DGST_SHA3_512 = 0x7111;
		const int SB_ALGORITHM_DGST_SHA3_256 = 0x7112;

		const int SB_ALGORITHM_KDF_PBKDF2 = 0x7252;

		const int SB_ALGORITHM_MAC_HMACSHA1 = 0x7301;
		const int SB_ALGORITHM_MAC_HMACSHA224 = 0x7302;
		const int SB_ALGORITHM_MAC_HMACSHA256 = 0x7303;
		const int SB_ALGORITHM_MAC_HMACSHA384 = 0x7304;
		const int SB_ALGORITHM_MAC_HMACSHA512 = 0x7305;
		const int SB_ALGORITHM_MAC_HMACMD5 = 0x7306;
		const int SB_ALGORITHM_MAC_HMACRIPEMD160 = 0x7307;

		const int SB_ALGORITHM_PK_RSA = 0x7401;
		const int SB_ALGORITHM_PK_DSA = 0x7402;
		const int SB_ALGORITHM_PK_ELGAMAL = 0x7403;
		const int SB_ALGORITHM_PK_ECDSA = 0x7405;
		const int SB_ALGORITHM_PK_DH = 0x7407;

		// certificate algorithm codes
		public const int SB_CERT_ALGORITHM_UNKNOWN = 0x7FFF;
		const int SB_CERT_ALGORITHM_ID_RSA_ENCRYPTION = 0;
		const int SB_CERT_ALGORITHM_MD2_RSA_ENCRYPTION = 1;
		const int SB_CERT_ALGORITHM_MD5_RSA_ENCRYPTION = 2;
		const int SB_CERT_ALGORITHM_SHA1_RSA_ENCRYPTION = 3;
		const int SB_CERT_ALGORITHM_ID_DSA = 4;
		const int SB_CERT_ALGORITHM_ID_DSA_SHA1 = 5;
		const int SB_CERT_ALGORITHM_DH_PUBLIC = 6;
		const int SB_CERT_ALGORITHM_SHA224_RSA_ENCRYPTION = 7;
		const int SB_CERT_ALGORITHM_SHA256_RSA_ENCRYPTION = 8;
		const int SB_CERT_ALGORITHM_SHA384_RSA_ENCRYPTION = 9;
		const int SB_CERT_ALGORITHM_SHA512_RSA_ENCRYPTION = 10;
		const int SB_CERT_ALGORITHM_ID_RSAPSS = 11;
		const int SB_CERT_ALGORITHM_ID_RSAOAEP = 12;
		const int SB_CERT_ALGORITHM_RSASIGNATURE_RIPEMD160 = 13;
		const int SB_CERT_ALGORITHM_SHA1_ECDSA = 15;
		const int SB_CERT_ALGORITHM_SHA224_ECDSA = 16;
		const int SB_CERT_ALGORITHM_SHA256_ECDSA = 17;
		const int SB_CERT_ALGORITHM_SHA384_ECDSA = 18;
		const int SB_CERT_ALGORITHM_SHA512_ECDSA = 19;
		const int SB_CERT_ALGORITHM_EC = 21;

		/// <summary>NIST P-256 (secp256r1) in the curve codes of the EC key material.</summary>
		public const int SB_EC_SECP256R1 = 25101;

		public static readonly byte[] CRByteArray = { 13 };
		public static readonly byte[] LFByteArray = { 10 };
		public static readonly byte[] CRLFByteArray = { 13, 10 };
		public static readonly byte[] LFLFByteArray = { 10, 10 };
		public static readonly byte[] CRLFCRLFByteArray = { 13, 10, 13, 10 };

		/// <summary>Indexed by Ord(Boolean).</summary>
		public static readonly string[] BooleanStrings = { "false", "true" };

		#region OIDs (DER content bytes)

		/// <summary>1.2.840.113549.1.1.1</summary>
		public static readonly TBufferTypeConst SB_OID_RSAENCRYPTION = "\u002A\u0086H\u0086\u00F7\u000D\u0001\u0001\u0001";
		/// <summary>1.2.840.113549.1.1.2</summary>
		public static readonly TBufferTypeConst SB_OID_MD2_RSAENCRYPTION = "\u002A\u0086H\u0086\u00F7\u000D\u0001\u0001\u0002";
		/// <summary>1.2.840.113549.1.1.3</summary>
		public static readonly TBufferTypeConst SB_OID_MD4_RSAENCRYPTION = "\u002A\u0086H\u0086\u00F7\u000D\u0001\u0001\u0003";
		/// <summary>1.2.840.113549.1.1.4</summary>
		public static readonly TBufferTypeConst SB_OID_MD5_RSAENCRYPTION = "\u002A\u0086H\u0086\u00F7\u000D\u0001\u0001\u0004";
		/// <summary>1.2.840.113549.1.1.5</summary>
		public static readonly TBufferTypeConst SB_OID_SHA1_RSAENCRYPTION = "\u002A\u0086H\u0086\u00F7\u000D\u0001\u0001\u0005";
		/// <summary>1.2.840.113549.1.1.7</summary>
		public static readonly TBufferTypeConst SB_OID_RSAOAEP = "\u002A\u0086H\u0086\u00F7\u000D\u0001\u0001\u0007";
		/// <summary>1.2.840.113549.1.1.8</summary>
		public static readonly TBufferTypeConst SB_OID_MGF1 = "\u002A\u0086H\u0086\u00F7\u000D\u0001\u0001\u0008";
		/// <summary>1.2.840.113549.1.1.9</summary>
		public static readonly TBufferTypeConst SB_OID_OAEP_SRC_SPECIFIED = "\u002A\u0086H\u0086\u00F7\u000D\u0001\u0001\u0009";
		/// <summary>1.2.840.113549.1.1.10</summary>
		public static readonly TBufferTypeConst SB_OID_RSAPSS = "\u002A\u0086H\u0086\u00F7\u000D\u0001\u0001\u000A";
		/// <summary>1.2.840.113549.1.1.11</summary>
		public static readonly TBufferTypeConst SB_OID_SHA256_RSAENCRYPTION = "\u002A\u0086H\u0086\u00F7\u000D\u0001\u0001\u000B";
		/// <summary>1.2.840.113549.1.1.12</summary>
		public static readonly TBufferTypeConst SB_OID_SHA384_RSAENCRYPTION = "\u002A\u0086H\u0086\u00F7\u000D\u0001\u0001\u000C";
		/// <summary>1.2.840.113549.1.1.13</summary>
		public static readonly TBufferTypeConst SB_OID_SHA512_RSAENCRYPTION = "\u002A\u0086H\u0086\u00F7\u000D\u0001\u0001\u000D";
		/// <summary>1.2.840.113549.1.1.14</summary>
		public static readonly TBufferTypeConst SB_OID_SHA224_RSAENCRYPTION = "\u002A\u0086H\u0086\u00F7\u000D\u0001\u0001\u000E";
		/// <summary>1.3.14.3.2.29</summary>
		public static readonly TBufferTypeConst SB_OID_SHA1_RSA = "\u002B\u000E\u0003\u0002\u001D";
		/// <summary>1.3.36.3.3.1.2</summary>
		public static readonly TBufferTypeConst SB_OID_RSASIGNATURE_RIPEMD160 = "\u002B\u0024\u0003\u0003\u0001\u0002";
		/// <summary>2.16.840.1.101.3.4.3.13</summary>
		public static readonly TBufferTypeConst SB_OID_SHA3_224_RSAENCRYPTION_INT = "\u0060\u0086H\u0001e\u0003\u0004\u0003\u000D";
		/// <summary>2.16.840.1.101.3.4.3.14</summary>
		public static readonly TBufferTypeConst SB_OID_SHA3_256_RSAENCRYPTION_INT = "\u0060\u0086H\u0001e\u0003\u0004\u0003\u000E";
		/// <summary>2.16.840.1.101.3.4.3.15</summary>
		public static readonly TBufferTypeConst SB_OID_SHA3_384_RSAENCRYPTION_INT = "\u0060\u0086H\u0001e\u0003\u0004\u0003\u000F";
		/// <summary>2.16.840.1.101.3.4.3.16</summary>
		public static readonly TBufferTypeConst SB_OID_SHA3_512_RSAENCRYPTION_INT = "\u0060\u0086H\u0001e\u0003\u0004\u0003\u0010";
		/// <summary>1.2.840.10040.4.1</summary>
		public static readonly TBufferTypeConst SB_OID_DSA = "\u002A\u0086H\u00CE8\u0004\u0001";
		/// <summary>1.2.840.10040.4.3</summary>
		public static readonly TBufferTypeConst SB_OID_DSA_SHA1 = "\u002A\u0086H\u00CE8\u0004\u0003";
		/// <summary>1.2.840.10046.2.1</summary>
		public static readonly TBufferTypeConst SB_OID_DH = "\u002A\u0086H\u00CE\u003E\u0002\u0001";
		/// <summary>1.2.840.113549.2.2</summary>
		public static readonly TBufferTypeConst SB_OID_MD2 = "\u002A\u0086H\u0086\u00F7\u000D\u0002\u0002";
		/// <summary>1.2.840.113549.2.5</summary>
		public static readonly TBufferTypeConst SB_OID_MD5 = "\u002A\u0086H\u0086\u00F7\u000D\u0002\u0005";
		/// <summary>1.3.14.3.2.26</summary>
		public static readonly TBufferTypeConst SB_OID_SHA1 = "\u002B\u000E\u0003\u0002\u001A";
		/// <summary>1.3.36.3.2.1</summary>
		public static readonly TBufferTypeConst SB_OID_RIPEMD160 = "\u002B\u0024\u0003\u0002\u0001";
		/// <summary>2.16.840.1.101.3.4.2.1</summary>
		public static readonly TBufferTypeConst SB_OID_SHA256 = "\u0060\u0086H\u0001e\u0003\u0004\u0002\u0001";
		/// <summary>2.16.840.1.101.3.4.2.2</summary>
		public static readonly TBufferTypeConst SB_OID_SHA384 = "\u0060\u0086H\u0001e\u0003\u0004\u0002\u0002";
		/// <summary>2.16.840.1.101.3.4.2.3</summary>
		public static readonly TBufferTypeConst SB_OID_SHA512 = "\u0060\u0086H\u0001e\u0003\u0004\u0002\u0003";
		/// <summary>2.16.840.1.101.3.4.2.4</summary>
		public static readonly TBufferTypeConst SB_OID_SHA224 = "\u0060\u0086H\u0001e\u0003\u0004\u0002\u0004";
		/// <summary>2.16.840.1.101.3.4.2.7</summary>
		public static readonly TBufferTypeConst SB_OID_SHA3_224 = "\u0060\u0086H\u0001e\u0003\u0004\u0002\u0007";
		/// <summary>2.16.840.1.101.3.4.2.8</summary>
		public static readonly TBufferTypeConst SB_OID_SHA3_256 = "\u0060\u0086H\u0001e\u0003\u0004\u0002\u0008";
		/// <summary>2.16.840.1.101.3.4.2.9</summary>
		public static readonly TBufferTypeConst SB_OID_SHA3_384 = "\u0060\u0086H\u0001e\u0003\u0004\u0002\u0009";
		/// <summary>2.16.840.1.101.3.4.2.10</summary>
		public static readonly TBufferTypeConst SB_OID_SHA3_512 = "\u0060\u0086H\u0001e\u0003\u0004\u0002\u000A";
		/// <summary>1.2.840.113549.2.7</summary>
		public static readonly TBufferTypeConst SB_OID_RSA_HMACSHA1 = "\u002A\u0086H\u0086\u00F7\u000D\u0002\u0007";
		/// <summary>1.2.840.113549.3.2</summary>
		public static readonly TBufferTypeConst SB_OID_RC2_CBC = "\u002A\u0086H\u0086\u00F7\u000D\u0003\u0002";
		/// <summary>1.2.840.113549.3.4</summary>
		public static readonly TBufferTypeConst SB_OID_RC4 = "\u002A\u0086H\u0086\u00F7\u000D\u0003\u0004";
		/// <summary>1.2.840.113549.3.7</summary>
		public static readonly TBufferTypeConst SB_OID_DES_EDE3_CBC = "\u002A\u0086H\u0086\u00F7\u000D\u0003\u0007";
		/// <summary>1.3.14.3.2.7</summary>
		public static readonly TBufferTypeConst SB_OID_DES_CBC = "\u002B\u000E\u0003\u0002\u0007";
		/// <summary>2.16.840.1.101.3.4.1.2</summary>
		public static readonly TBufferTypeConst SB_OID_AES128_CBC = "\u0060\u0086H\u0001e\u0003\u0004\u0001\u0002";
		/// <summary>2.16.840.1.101.3.4.1.22</summary>
		public static readonly TBufferTypeConst SB_OID_AES192_CBC = "\u0060\u0086H\u0001e\u0003\u0004\u0001\u0016";
		/// <summary>2.16.840.1.101.3.4.1.42</summary>
		public static readonly TBufferTypeConst SB_OID_AES256_CBC = "\u0060\u0086H\u0001e\u0003\u0004\u0001\u002A";
		/// <summary>1.3.6.1.4.1.11591.13.2.2</summary>
		public static readonly TBufferTypeConst SB_OID_SERPENT128_CBC = "\u002B\u0006\u0001\u0004\u0001\u00DAG\u000D\u0002\u0002";
		/// <summary>1.3.6.1.4.1.11591.13.2.22</summary>
		public static readonly TBufferTypeConst SB_OID_SERPENT192_CBC = "\u002B\u0006\u0001\u0004\u0001\u00DAG\u000D\u0002\u0016";
		/// <summary>1.3.6.1.4.1.11591.13.2.42</summary>
		public static readonly TBufferTypeConst SB_OID_SERPENT256_CBC = "\u002B\u0006\u0001\u0004\u0001\u00DAG\u000D\u0002\u002A";
		/// <summary>1.2.392.200011.61.1.1.1.2</summary>
		public static readonly TBufferTypeConst SB_OID_CAMELLIA128_CBC = "\u002A\u0083\u0008\u008C\u009AK\u003D\u0001\u0001\u0001\u0002";
		/// <summary>1.2.392.200011.61.1.1.1.3</summary>
		public static readonly TBufferTypeConst SB_OID_CAMELLIA192_CBC = "\u002A\u0083\u0008\u008C\u009AK\u003D\u0001\u0001\u0001\u0003";
		/// <summary>1.2.392.200011.61.1.1.1.4</summary>
		public static readonly TBufferTypeConst SB_OID_CAMELLIA256_CBC = "\u002A\u0083\u0008\u008C\u009AK\u003D\u0001\u0001\u0001\u0004";
		/// <summary>1.2.410.200004.1.4</summary>
		public static readonly TBufferTypeConst SB_OID_SEED = "\u002A\u0083\u001A\u008C\u009AD\u0001\u0004";
		/// <summary>1.2.840.113533.7.66.10</summary>
		public static readonly TBufferTypeConst SB_OID_CAST5_CBC = "\u002A\u0086H\u0086\u00F6\u007D\u0007B\u000A";
		/// <summary>1.3.6.1.4.1.3029.1.1.2</summary>
		public static readonly TBufferTypeConst SB_OID_BLOWFISH_CBC = "\u002B\u0006\u0001\u0004\u0001\u0097U\u0001\u0001\u0002";
		/// <summary>1.2.840.113549.1.5.12</summary>
		public static readonly TBufferTypeConst SB_OID_PBKDF2 = "\u002A\u0086H\u0086\u00F7\u000D\u0001\u0005\u000C";
		/// <summary>1.2.840.113549.1.7.1</summary>
		public static readonly TBufferTypeConst SB_OID_PKCS7_DATA = "\u002A\u0086H\u0086\u00F7\u000D\u0001\u0007\u0001";
		/// <summary>1.2.840.113549.1.9.14</summary>
		public static readonly TBufferTypeConst SB_OID_CERT_EXTENSIONS = "\u002A\u0086H\u0086\u00F7\u000D\u0001\u0009\u000E";
		/// <summary>1.2.840.113549.1.9.3</summary>
		public static readonly TBufferTypeConst SB_OID_CONTENT_TYPE = "\u002A\u0086H\u0086\u00F7\u000D\u0001\u0009\u0003";
		/// <summary>1.2.840.113549.1.9.4</summary>
		public static readonly TBufferTypeConst SB_OID_MESSAGE_DIGEST = "\u002A\u0086H\u0086\u00F7\u000D\u0001\u0009\u0004";
		/// <summary>1.2.840.113549.1.9.5</summary>
		public static readonly TBufferTypeConst SB_OID_SIGNING_TIME = "\u002A\u0086H\u0086\u00F7\u000D\u0001\u0009\u0005";
		/// <summary>1.2.840.113549.1.9.6</summary>
		public static readonly TBufferTypeConst SB_OID_COUNTER_SIGNATURE = "\u002A\u0086H\u0086\u00F7\u000D\u0001\u0009\u0006";
		/// <summary>1.2.840.113549.1.9.15</summary>
		public static readonly TBufferTypeConst SB_OID_SMIME_CAPABILITIES = "\u002A\u0086H\u0086\u00F7\u000D\u0001\u0009\u000F";
		/// <summary>1.2.840.113549.1.9.16.1.4</summary>
		public static readonly TBufferTypeConst SB_OID_TSTINFO = "\u002A\u0086H\u0086\u00F7\u000D\u0001\u0009\u0010\u0001\u0004";
		/// <summary>1.2.840.113549.1.9.16.2.4</summary>
		public static readonly TBufferTypeConst SB_OID_CONTENT_HINTS = "\u002A\u0086H\u0086\u00F7\u000D\u0001\u0009\u0010\u0002\u0004";
		/// <summary>1.2.840.113549.1.9.16.2.7</summary>
		public static readonly TBufferTypeConst SB_OID_CONTENT_IDENTIFIER = "\u002A\u0086H\u0086\u00F7\u000D\u0001\u0009\u0010\u0002\u0007";
		/// <summary>1.2.840.113549.1.9.16.2.10</summary>
		public static readonly TBufferTypeConst SB_OID_CONTENT_REFERENCE = "\u002A\u0086H\u0086\u00F7\u000D\u0001\u0009\u0010\u0002\u000A";
		/// <summary>1.2.840.113549.1.9.16.2.12</summary>
		public static readonly TBufferTypeConst SB_OID_SIGNING_CERTIFICATE = "\u002A\u0086H\u0086\u00F7\u000D\u0001\u0009\u0010\u0002\u000C";
		/// <summary>1.2.840.113549.1.9.16.2.14</summary>
		public static readonly TBufferTypeConst SB_OID_TIMESTAMP_TOKEN = "\u002A\u0086H\u0086\u00F7\u000D\u0001\u0009\u0010\u0002\u000E";
		/// <summary>1.2.840.113549.1.9.16.2.15</summary>
		public static readonly TBufferTypeConst SB_OID_SIGNATURE_POLICY = "\u002A\u0086H\u0086\u00F7\u000D\u0001\u0009\u0010\u0002\u000F";
		/// <summary>1.2.840.113549.1.9.16.2.16</summary>
		public static readonly TBufferTypeConst SB_OID_COMMITMENT_TYPE = "\u002A\u0086H\u0086\u00F7\u000D\u0001\u0009\u0010\u0002\u0010";
		/// <summary>1.2.840.113549.1.9.16.2.17</summary>
		public static readonly TBufferTypeConst SB_OID_SIGNER_LOCATION = "\u002A\u0086H\u0086\u00F7\u000D\u0001\u0009\u0010\u0002\u0011";
		/// <summary>1.2.840.113549.1.9.16.2.18</summary>
		public static readonly TBufferTypeConst SB_OID_SIGNER_ATTRIBUTES = "\u002A\u0086H\u0086\u00F7\u000D\u0001\u0009\u0010\u0002\u0012";
		/// <summary>1.2.840.113549.1.9.16.2.21</summary>
		public static readonly TBufferTypeConst SB_OID_CERTIFICATE_REFS = "\u002A\u0086H\u0086\u00F7\u000D\u0001\u0009\u0010\u0002\u0015";
		/// <summary>1.2.840.113549.1.9.16.2.22</summary>
		public static readonly TBufferTypeConst SB_OID_REVOCATION_REFS = "\u002A\u0086H\u0086\u00F7\u000D\u0001\u0009\u0010\u0002\u0016";
		/// <summary>1.2.840.113549.1.9.16.2.23</summary>
		public static readonly TBufferTypeConst SB_OID_CERTIFICATE_VALUES = "\u002A\u0086H\u0086\u00F7\u000D\u0001\u0009\u0010\u0002\u0017";
		/// <summary>1.2.840.113549.1.9.16.2.24</summary>
		public static readonly TBufferTypeConst SB_OID_REVOCATION_VALUES = "\u002A\u0086H\u0086\u00F7\u000D\u0001\u0009\u0010\u0002\u0018";
		/// <summary>1.2.840.113549.1.9.16.2.25</summary>
		public static readonly TBufferTypeConst SB_OID_ESCTIMESTAMP = "\u002A\u0086H\u0086\u00F7\u000D\u0001\u0009\u0010\u0002\u0019";
		/// <summary>1.2.840.113549.1.9.16.2.26</summary>
		public static readonly TBufferTypeConst SB_OID_CERTCRLTIMESTAMP = "\u002A\u0086H\u0086\u00F7\u000D\u0001\u0009\u0010\u0002\u001A";
		/// <summary>1.2.840.113549.1.9.16.2.27</summary>
		public static readonly TBufferTypeConst SB_OID_ARCHIVETIMESTAMP = "\u002A\u0086H\u0086\u00F7\u000D\u0001\u0009\u0010\u0002\u001B";
		/// <summary>1.2.840.113549.1.9.16.6.1</summary>
		public static readonly TBufferTypeConst SB_OID_CTI_PROOF_OF_ORIGIN = "\u002A\u0086H\u0086\u00F7\u000D\u0001\u0009\u0010\u0006\u0001";
		/// <summary>1.2.840.113549.1.9.16.6.2</summary>
		public static readonly TBufferTypeConst SB_OID_CTI_PROOF_OF_RECEIPT = "\u002A\u0086H\u0086\u00F7\u000D\u0001\u0009\u0010\u0006\u0002";
		/// <summary>1.2.840.113549.1.9.16.6.3</summary>
		public static readonly TBufferTypeConst SB_OID_CTI_PROOF_OF_DELIVERY = "\u002A\u0086H\u0086\u00F7\u000D\u0001\u0009\u0010\u0006\u0003";
		/// <summary>1.2.840.113549.1.9.16.6.4</summary>
		public static readonly TBufferTypeConst SB_OID_CTI_PROOF_OF_SENDER = "\u002A\u0086H\u0086\u00F7\u000D\u0001\u0009\u0010\u0006\u0004";
		/// <summary>1.2.840.113549.1.9.16.6.5</summary>
		public static readonly TBufferTypeConst SB_OID_CTI_PROOF_OF_APPROVAL = "\u002A\u0086H\u0086\u00F7\u000D\u0001\u0009\u0010\u0006\u0005";
		/// <summary>1.2.840.113549.1.9.16.6.6</summary>
		public static readonly TBufferTypeConst SB_OID_CTI_PROOF_OF_CREATION = "\u002A\u0086H\u0086\u00F7\u000D\u0001\u0009\u0010\u0006\u0006";
		/// <summary>0.4.0.19122.1.1</summary>
		public static readonly TBufferTypeConst SB_OID_SIGNER_ATTRIBUTESV2 = "\u0004\u0000\u0081\u00952\u0001\u0001";
		/// <summary>0.4.0.19122.1.5</summary>
		public static readonly TBufferTypeConst SB_OID_SIGNATURE_POLICY_STORE = "\u0004\u0000\u0081\u00952\u0001\u0005";
		/// <summary>2.5.29.18</summary>
		public static readonly TBufferTypeConst SB_OID_EXT_ISSUERALTERNATIVENAME = "U\u001D\u0012";
		/// <summary>2.5.29.20</summary>
		public static readonly TBufferTypeConst SB_OID_EXT_CRLNUMBER = "U\u001D\u0014";
		/// <summary>2.5.29.27</summary>
		public static readonly TBufferTypeConst SB_OID_EXT_DELTACRLINDICATOR = "U\u001D\u001B";
		/// <summary>2.5.29.35</summary>
		public static readonly TBufferTypeConst SB_OID_EXT_AUTHORITYKEYIDENTIFIER = "U\u001D\u0023";
		/// <summary>1.3.6.1.5.5.7.3.1</summary>
		public static readonly TBufferTypeConst SB_OID_SERVER_AUTH = "\u002B\u0006\u0001\u0005\u0005\u0007\u0003\u0001";
		/// <summary>1.3.6.1.5.5.7.3.2</summary>
		public static readonly TBufferTypeConst SB_OID_CLIENT_AUTH = "\u002B\u0006\u0001\u0005\u0005\u0007\u0003\u0002";
		/// <summary>1.3.6.1.5.5.7.3.3</summary>
		public static readonly TBufferTypeConst SB_OID_CODE_SIGNING = "\u002B\u0006\u0001\u0005\u0005\u0007\u0003\u0003";
		/// <summary>1.3.6.1.5.5.7.3.4</summary>
		public static readonly TBufferTypeConst SB_OID_EMAIL_PROT = "\u002B\u0006\u0001\u0005\u0005\u0007\u0003\u0004";
		/// <summary>1.3.6.1.5.5.7.3.8</summary>
		public static readonly TBufferTypeConst SB_OID_TIME_STAMPING = "\u002B\u0006\u0001\u0005\u0005\u0007\u0003\u0008";
		/// <summary>1.3.6.1.5.5.7.3.9</summary>
		public static readonly TBufferTypeConst SB_OID_OCSP_SIGNING = "\u002B\u0006\u0001\u0005\u0005\u0007\u0003\u0009";
		/// <summary>1.3.6.1.5.5.7.2.1</summary>
		public static readonly TBufferTypeConst SB_OID_QT_CPS = "\u002B\u0006\u0001\u0005\u0005\u0007\u0002\u0001";
		/// <summary>1.3.6.1.5.5.7.2.2</summary>
		public static readonly TBufferTypeConst SB_OID_QT_UNOTICE = "\u002B\u0006\u0001\u0005\u0005\u0007\u0002\u0002";
		/// <summary>2.5.4.3</summary>
		public static readonly TBufferTypeConst SB_CERT_OID_COMMON_NAME = "U\u0004\u0003";
		/// <summary>2.5.4.6</summary>
		public static readonly TBufferTypeConst SB_CERT_OID_COUNTRY = "U\u0004\u0006";
		/// <summary>2.5.4.7</summary>
		public static readonly TBufferTypeConst SB_CERT_OID_LOCALITY = "U\u0004\u0007";
		/// <summary>2.5.4.8</summary>
		public static readonly TBufferTypeConst SB_CERT_OID_STATE_OR_PROVINCE = "U\u0004\u0008";
		/// <summary>2.5.4.9</summary>
		public static readonly TBufferTypeConst SB_CERT_OID_STREET_ADDRESS = "U\u0004\u0009";
		/// <summary>2.5.4.10</summary>
		public static readonly TBufferTypeConst SB_CERT_OID_ORGANIZATION = "U\u0004\u000A";
		/// <summary>2.5.4.11</summary>
		public static readonly TBufferTypeConst SB_CERT_OID_ORGANIZATION_UNIT = "U\u0004\u000B";
		/// <summary>1.2.840.113549.1.9.1</summary>
		public static readonly TBufferTypeConst SB_CERT_OID_EMAIL = "\u002A\u0086H\u0086\u00F7\u000D\u0001\u0009\u0001";
		/// <summary>0.9.2342.19200300.100.1.1</summary>
		public static readonly TBufferTypeConst SB_CERT_OID_USER_ID = "\u0009\u0092\u0026\u0089\u0093\u00F2\u002Cd\u0001\u0001";
		/// <summary>0.9.2342.19200300.100.1.25</summary>
		public static readonly TBufferTypeConst SB_CERT_OID_DOMAIN_COMPONENT = "\u0009\u0092\u0026\u0089\u0093\u00F2\u002Cd\u0001\u0019";
		/// <summary>1.3.6.1.5.5.7.2.1</summary>
		public static readonly TBufferTypeConst SB_CERT_OID_CPS = "\u002B\u0006\u0001\u0005\u0005\u0007\u0002\u0001";
		/// <summary>1.3.6.1.5.5.7.2.2</summary>
		public static readonly TBufferTypeConst SB_CERT_OID_UNOTICE = "\u002B\u0006\u0001\u0005\u0005\u0007\u0002\u0002";
		/// <summary>1.3.6.1.5.5.7.1.1</summary>
		public static readonly TBufferTypeConst SB_CERT_OID_AUTHORITY_INFO_ACCESS = "\u002B\u0006\u0001\u0005\u0005\u0007\u0001\u0001";
		/// <summary>1.3.6.1.5.5.7.8.3 (RFC 4043)</summary>
		public static readonly TBufferTypeConst SB_CERT_OID_PERMANENT_IDENTIFIER = "\u002B\u0006\u0001\u0005\u0005\u0007\u0008\u0003";
		/// <summary>2.5.29.30</summary>
		public static readonly TBufferTypeConst SB_CERT_OID_NAME_CONSTRAINTS = "U\u001D\u001E";
		/// <summary>2.5.29.35</summary>
		public static readonly TBufferTypeConst SB_CERT_OID_AUTHORITY_KEY_IDENTIFIER = "U\u001D\u0023";
		/// <summary>2.5.29.36</summary>
		public static readonly TBufferTypeConst SB_CERT_OID_POLICY_CONSTRAINTS = "U\u001D\u0024";
		/// <summary>1.3.6.1.4.1.311.2.1.4</summary>
		public static readonly TBufferTypeConst SB_OID_SPC_INDIRECT_DATA = "\u002B\u0006\u0001\u0004\u0001\u00827\u0002\u0001\u0004";
		/// <summary>1.3.6.1.4.1.311.2.1.11</summary>
		public static readonly TBufferTypeConst SB_OID_SPC_STATEMENT_TYPE = "\u002B\u0006\u0001\u0004\u0001\u00827\u0002\u0001\u000B";
		/// <summary>1.3.6.1.4.1.311.2.1.12</summary>
		public static readonly TBufferTypeConst SB_OID_SPC_SP_OPUS_INFO = "\u002B\u0006\u0001\u0004\u0001\u00827\u0002\u0001\u000C";
		/// <summary>1.3.6.1.4.1.311.2.1.14</summary>
		public static readonly TBufferTypeConst SB_OID_CERT_EXTENSIONS_MS = "\u002B\u0006\u0001\u0004\u0001\u00827\u0002\u0001\u000E";
		/// <summary>1.3.6.1.4.1.311.2.1.15</summary>
		public static readonly TBufferTypeConst SB_OID_SPC_PE_IMAGE_DATA = "\u002B\u0006\u0001\u0004\u0001\u00827\u0002\u0001\u000F";
		/// <summary>1.3.6.1.4.1.311.2.1.21</summary>
		public static readonly TBufferTypeConst SB_OID_SPC_INDIVIDUAL_SP_KEY_PURPOSE = "\u002B\u0006\u0001\u0004\u0001\u00827\u0002\u0001\u0015";
		/// <summary>1.3.6.1.4.1.311.2.1.22</summary>
		public static readonly TBufferTypeConst SB_OID_SPC_COMMERCIAL_SP_KEY_PURPOSE = "\u002B\u0006\u0001\u0004\u0001\u00827\u0002\u0001\u0016";
		/// <summary>1.3.6.1.4.1.311.2.4.1</summary>
		public static readonly TBufferTypeConst SB_OID_SPC_NESTED_SIGNATURE = "\u002B\u0006\u0001\u0004\u0001\u00827\u0002\u0004\u0001";
		/// <summary>1.3.6.1.4.1.311.3.2.1</summary>
		public static readonly TBufferTypeConst SB_OID_SPC_TIMESTAMP_REQUEST = "\u002B\u0006\u0001\u0004\u0001\u00827\u0003\u0002\u0001";
		/// <summary>1.3.6.1.4.1.311.3.3.1</summary>
		public static readonly TBufferTypeConst SB_OID_SPC_RFC3161_TIMESTAMP = "\u002B\u0006\u0001\u0004\u0001\u00827\u0003\u0003\u0001";
		/// <summary>1.3.6.1.5.5.7.7.1</summary>
		public static readonly TBufferTypeConst SB_CMC_OID_STATUS_INFO = "\u002B\u0006\u0001\u0005\u0005\u0007\u0007\u0001";
		/// <summary>1.3.6.1.5.5.7.7.2</summary>
		public static readonly TBufferTypeConst SB_CMC_OID_IDENTIFICATION = "\u002B\u0006\u0001\u0005\u0005\u0007\u0007\u0002";
		/// <summary>1.3.6.1.5.5.7.7.3</summary>
		public static readonly TBufferTypeConst SB_CMC_OID_IDENTITY_PROOF = "\u002B\u0006\u0001\u0005\u0005\u0007\u0007\u0003";
		/// <summary>1.3.6.1.5.5.7.7.4</summary>
		public static readonly TBufferTypeConst SB_CMC_OID_DATA_RETURN = "\u002B\u0006\u0001\u0005\u0005\u0007\u0007\u0004";
		/// <summary>1.3.6.1.5.5.7.7.5</summary>
		public static readonly TBufferTypeConst SB_CMC_OID_TRANSACTION_ID = "\u002B\u0006\u0001\u0005\u0005\u0007\u0007\u0005";
		/// <summary>1.3.6.1.5.5.7.7.6</summary>
		public static readonly TBufferTypeConst SB_CMC_OID_SENDER_NONCE = "\u002B\u0006\u0001\u0005\u0005\u0007\u0007\u0006";
		/// <summary>1.3.6.1.5.5.7.7.7</summary>
		public static readonly TBufferTypeConst SB_CMC_OID_RECIPIENT_NONCE = "\u002B\u0006\u0001\u0005\u0005\u0007\u0007\u0007";
		/// <summary>1.3.6.1.5.5.7.7.8</summary>
		public static readonly TBufferTypeConst SB_CMC_OID_ADD_EXTENSIONS = "\u002B\u0006\u0001\u0005\u0005\u0007\u0007\u0008";
		/// <summary>1.3.6.1.5.5.7.7.9</summary>
		public static readonly TBufferTypeConst SB_CMC_OID_ENCRYPTED_POP = "\u002B\u0006\u0001\u0005\u0005\u0007\u0007\u0009";
		/// <summary>1.3.6.1.5.5.7.7.10</summary>
		public static readonly TBufferTypeConst SB_CMC_OID_DECRYPTED_POP = "\u002B\u0006\u0001\u0005\u0005\u0007\u0007\u000A";
		/// <summary>1.3.6.1.5.5.7.7.11</summary>
		public static readonly TBufferTypeConst SB_CMC_OID_LRA_POP_WITNESS = "\u002B\u0006\u0001\u0005\u0005\u0007\u0007\u000B";
		/// <summary>1.3.6.1.5.5.7.7.15</summary>
		public static readonly TBufferTypeConst SB_CMC_OID_GET_CERT = "\u002B\u0006\u0001\u0005\u0005\u0007\u0007\u000F";
		/// <summary>1.3.6.1.5.5.7.7.16</summary>
		public static readonly TBufferTypeConst SB_CMC_OID_GET_CRL = "\u002B\u0006\u0001\u0005\u0005\u0007\u0007\u0010";
		/// <summary>1.3.6.1.5.5.7.7.17</summary>
		public static readonly TBufferTypeConst SB_CMC_OID_REVOKE_REQUEST = "\u002B\u0006\u0001\u0005\u0005\u0007\u0007\u0011";
		/// <summary>1.3.6.1.5.5.7.7.18</summary>
		public static readonly TBufferTypeConst SB_CMC_OID_REG_INFO = "\u002B\u0006\u0001\u0005\u0005\u0007\u0007\u0012";
		/// <summary>1.3.6.1.5.5.7.7.19</summary>
		public static readonly TBufferTypeConst SB_CMC_OID_RESPONSE_INFO = "\u002B\u0006\u0001\u0005\u0005\u0007\u0007\u0013";
		/// <summary>1.3.6.1.5.5.7.7.21</summary>
		public static readonly TBufferTypeConst SB_CMC_OID_QUERY_PENDING = "\u002B\u0006\u0001\u0005\u0005\u0007\u0007\u0015";
		/// <summary>1.3.6.1.5.5.7.7.22</summary>
		public static readonly TBufferTypeConst SB_CMC_OID_POP_LINK_RANDOM = "\u002B\u0006\u0001\u0005\u0005\u0007\u0007\u0016";
		/// <summary>1.3.6.1.5.5.7.7.23</summary>
		public static readonly TBufferTypeConst SB_CMC_OID_POP_LINK_WITNESS = "\u002B\u0006\u0001\u0005\u0005\u0007\u0007\u0017";
		/// <summary>1.3.6.1.5.5.7.7.24</summary>
		public static readonly TBufferTypeConst SB_CMC_OID_CONFIRM_CERT_ACCEPTANCE = "\u002B\u0006\u0001\u0005\u0005\u0007\u0007\u0018";
		/// <summary>1.3.6.1.5.5.7.7.25</summary>
		public static readonly TBufferTypeConst SB_CMC_OID_STATUS_INFO_V2 = "\u002B\u0006\u0001\u0005\u0005\u0007\u0007\u0019";
		/// <summary>1.3.6.1.5.5.7.7.26</summary>
		public static readonly TBufferTypeConst SB_CMC_OID_TRUSTED_ANCHORS = "\u002B\u0006\u0001\u0005\u0005\u0007\u0007\u001A";
		/// <summary>1.3.6.1.5.5.7.7.27</summary>
		public static readonly TBufferTypeConst SB_CMC_OID_AUTH_DATA = "\u002B\u0006\u0001\u0005\u0005\u0007\u0007\u001B";
		/// <summary>1.3.6.1.5.5.7.7.28</summary>
		public static readonly TBufferTypeConst SB_CMC_OID_BATCH_REQUESTS = "\u002B\u0006\u0001\u0005\u0005\u0007\u0007\u001C";
		/// <summary>1.3.6.1.5.5.7.7.29</summary>
		public static readonly TBufferTypeConst SB_CMC_OID_BATCH_RESPONSES = "\u002B\u0006\u0001\u0005\u0005\u0007\u0007\u001D";
		/// <summary>1.3.6.1.5.5.7.7.30</summary>
		public static readonly TBufferTypeConst SB_CMC_OID_PUBLISH_CERT = "\u002B\u0006\u0001\u0005\u0005\u0007\u0007\u001E";
		/// <summary>1.3.6.1.5.5.7.7.32</summary>
		public static readonly TBufferTypeConst SB_CMC_OID_CONTROL_PROCESSED = "\u002B\u0006\u0001\u0005\u0005\u0007\u0007\u0020";
		/// <summary>1.3.6.1.5.5.7.7.33</summary>
		public static readonly TBufferTypeConst SB_CMC_OID_POP_LINK_WITNESS_V2 = "\u002B\u0006\u0001\u0005\u0005\u0007\u0007\u0021";
		/// <summary>1.3.6.1.5.5.7.7.34</summary>
		public static readonly TBufferTypeConst SB_CMC_OID_IDENTITY_PROOF_V2 = "\u002B\u0006\u0001\u0005\u0005\u0007\u0007\u0022";
		/// <summary>1.3.6.1.5.5.7.12.3</summary>
		/// <summary>1.3.6.1.5.5.7.12.2</summary>
		public static readonly TBufferTypeConst SB_CMC_OID_PKI_DATA = "\u002B\u0006\u0001\u0005\u0005\u0007\u000C\u0002";
		public static readonly TBufferTypeConst SB_CMC_OID_PKI_RESPONSE = "\u002B\u0006\u0001\u0005\u0005\u0007\u000C\u0003";

		// No standard names these; each is a UUID-based OID (2.25, ITU-T X.667) of this library.
		/// <summary>2.25.186841139657780006985386685813827931038</summary>
		public static readonly TBufferTypeConst SB_OID_SSL3 = "i\u0082\u0099\u0090\u00A5\u00DA\u00A0\u009E\u00A2\u0087\u00FB\u0087\u00C5\u00CA\u0092\u00DE\u00C3\u00A6\u0097\u001E";
		/// <summary>2.25.265627267442509928118678992219138257226</summary>
		public static readonly TBufferTypeConst SB_OID_IDENTITY = "i\u0083\u008F\u00D5\u00F9\u00DA\u00CA\u00E5\u00D2\u0091\u00D5\u00B9\u0087\u00C2\u00BD\u00A0\u00A0\u00D5\u00E2J";
		/// <summary>2.25.198097871672841750798356098053447905491</summary>
		public static readonly TBufferTypeConst SB_OID_BLAKE2S_128_RSAENCRYPTION_INT = "i\u0082\u00AA\u0088\u00A1\u00C9\u00BD\u00C5\u0082\u00BB\u00FD\u009F\u00C5\u00E4\u0096\u009A\u00C3\u00C1\u00E1S";
		/// <summary>2.25.151901622688943665354822079102319992456</summary>
		public static readonly TBufferTypeConst SB_OID_BLAKE2S_160_RSAENCRYPTION_INT = "i\u0081\u00E4\u00C7\u0098\u008E\u00A8\u00B5\u00BA\u00BB\u00AB\u0096\u00B0\u00DD\u00DA\u0085\u00DF\u00D8\u00BD\u0008";
		/// <summary>2.25.19094196810039161678185054407031349576</summary>
		public static readonly TBufferTypeConst SB_OID_BLAKE2S_224_RSAENCRYPTION_INT = "i\u009C\u00DD\u00B4\u00A5\u00C2\u00CA\u0082\u008B\u0083\u0094\u00F2\u00BD\u00EB\u00D9\u00FD\u00C5\u00C2H";
		/// <summary>2.25.320955137279204312743505640360524651096</summary>
		public static readonly TBufferTypeConst SB_OID_BLAKE2S_256_RSAENCRYPTION_INT = "i\u0083\u00E2\u00F5\u00DB\u0080\u00C2\u00A0\u00EA\u00BF\u0089\u00BD\u00B9\u0091\u00C6\u00C2\u009B\u00A0\u00B4X";
		/// <summary>2.25.48358418758101592002059352956452643918</summary>
		public static readonly TBufferTypeConst SB_OID_BLAKE2B_160_RSAENCRYPTION_INT = "i\u00C8\u00E1\u00BF\u0087\u00FE\u009F\u00B2\u00B1\u00F1\u00B2\u00B4\u0093\u00B7\u00D2\u009C\u008A\u00C8N";
		/// <summary>2.25.31182822365979638464546030006980336264</summary>
		public static readonly TBufferTypeConst SB_OID_BLAKE2B_256_RSAENCRYPTION_INT = "i\u00AE\u00F5\u00CB\u00F5\u00F5\u009D\u00FA\u00A8\u0081\u00BA\u00D8\u00E3\u00BE\u0092\u00EE\u0091\u00B5\u0008";
		/// <summary>2.25.174261759022202141531317477362059557768</summary>
		public static readonly TBufferTypeConst SB_OID_BLAKE2B_384_RSAENCRYPTION_INT = "i\u0082\u0086\u0099\u00CC\u0083\u00EF\u00B8\u00CA\u008E\u00E3\u00B9\u00F2\u00E7\u009D\u00D1\u00D2\u00D6\u00F7\u0008";
		/// <summary>2.25.335769767170818693515138786952919688465</summary>
		public static readonly TBufferTypeConst SB_OID_BLAKE2B_512_RSAENCRYPTION_INT = "i\u0083\u00F9\u009A\u00F3\u00E9\u00F3\u00E9\u00CA\u00A8\u0081\u00B8\u00A6\u009B\u00B3\u00B3\u00DC\u00A2\u00CA\u0011";

		// OIDs the lookups below need besides the named ones.
		static readonly TBufferTypeConst OID_MD4 = "\u002A\u0086H\u0086\u00F7\u000D\u0002\u0004";
		static readonly TBufferTypeConst OID_WHIRLPOOL = "\u0028\u00CF\u0006\u0003\u0000\u0037";
		static readonly TBufferTypeConst OID_HMAC_SHA224 = "\u002A\u0086H\u0086\u00F7\u000D\u0002\u0008";
		static readonly TBufferTypeConst OID_HMAC_SHA256 = "\u002A\u0086H\u0086\u00F7\u000D\u0002\u0009";
		static readonly TBufferTypeConst OID_HMAC_SHA384 = "\u002A\u0086H\u0086\u00F7\u000D\u0002\u000A";
		static readonly TBufferTypeConst OID_HMAC_SHA512 = "\u002A\u0086H\u0086\u00F7\u000D\u0002\u000B";
		static readonly TBufferTypeConst OID_EC_PUBLIC_KEY = "\u002A\u0086H\u00CE\u003D\u0002\u0001";
		static readonly TBufferTypeConst OID_ECDSA_SHA1 = "\u002A\u0086H\u00CE\u003D\u0004\u0001";
		static readonly TBufferTypeConst OID_ECDSA_SHA224 = "\u002A\u0086H\u00CE\u003D\u0004\u0003\u0001";
		static readonly TBufferTypeConst OID_ECDSA_SHA256 = "\u002A\u0086H\u00CE\u003D\u0004\u0003\u0002";
		static readonly TBufferTypeConst OID_ECDSA_SHA384 = "\u002A\u0086H\u00CE\u003D\u0004\u0003\u0003";
		static readonly TBufferTypeConst OID_ECDSA_SHA512 = "\u002A\u0086H\u00CE\u003D\u0004\u0003\u0004";
		static readonly TBufferTypeConst OID_ELGAMAL = "\u002B\u000E\u0007\u0002\u0001\u0001";

		#endregion
	}
}
