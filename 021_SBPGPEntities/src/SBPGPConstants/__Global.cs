namespace SBPGPConstants
{
	/// <summary>
	/// OpenPGP algorithm numbers (RFC 4880, 9.1-9.4) and the SSH names of PGP keys and signatures.
	/// </summary>
	public class __Global
	{
		public const int SB_PGP_ALGORITHM_PK_RSA = 1;
		public const int SB_PGP_ALGORITHM_PK_RSA_ENCRYPT = 2;
		public const int SB_PGP_ALGORITHM_PK_RSA_SIGN = 3;
		public const int SB_PGP_ALGORITHM_PK_ELGAMAL_ENCRYPT = 16;
		public const int SB_PGP_ALGORITHM_PK_DSA = 17;

		public const int SB_PGP_ALGORITHM_SK_IDEA = 1;
		public const int SB_PGP_ALGORITHM_SK_3DES = 2;
		public const int SB_PGP_ALGORITHM_SK_CAST5 = 3;
		public const int SB_PGP_ALGORITHM_SK_BLOWFISH = 4;
		public const int SB_PGP_ALGORITHM_SK_AES128 = 7;
		public const int SB_PGP_ALGORITHM_SK_AES192 = 8;
		public const int SB_PGP_ALGORITHM_SK_AES256 = 9;
		public const int SB_PGP_ALGORITHM_SK_TWOFISH256 = 10;

		public const int SB_PGP_ALGORITHM_MD_MD5 = 1;
		public const int SB_PGP_ALGORITHM_MD_SHA1 = 2;
		public const int SB_PGP_ALGORITHM_MD_RIPEMD160 = 3;
		public const int SB_PGP_ALGORITHM_MD_SHA256 = 8;
		public const int SB_PGP_ALGORITHM_MD_SHA384 = 9;
		public const int SB_PGP_ALGORITHM_MD_SHA512 = 10;
		public const int SB_PGP_ALGORITHM_MD_SHA224 = 11;

		public const int SB_PGP_ALGORITHM_ZIP_NONE = 0;
		public const int SB_PGP_ALGORITHM_ZIP_ZIP = 1;
		public const int SB_PGP_ALGORITHM_ZIP_ZLIB = 2;
		public const int SB_PGP_ALGORITHM_ZIP_BZIP2 = 3;

		/// <summary>
		/// SSH public key and signature names of PGP keys (RFC 4253, 6.6), bare and as an SSH string.
		/// </summary>
		public static readonly byte[] C_PGP_SIGN_RSA = SBUtils.__Global.BytesOfString("pgp-sign-rsa");
		public static readonly byte[] C_PGP_SIGN_DSS = SBUtils.__Global.BytesOfString("pgp-sign-dss");
		public static readonly byte[] C_PGP_SIGN_RSA_PREFIXED = SBUtils.__Global.BytesOfString("\0\0\0\u000cpgp-sign-rsa");
		public static readonly byte[] C_PGP_SIGN_DSS_PREFIXED = SBUtils.__Global.BytesOfString("\0\0\0\u000cpgp-sign-dss");
	}
}
