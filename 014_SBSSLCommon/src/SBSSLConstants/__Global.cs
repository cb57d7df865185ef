using System;
using SBSSLCommon;

namespace SBSSLConstants
{
	/// <summary>
	/// The SBSSLConstants unit: the cipher-suite tables. A suite is known by its index in the
	/// SSL 3.0/TLS table (TLS1Suites, which SSL3Suites shares; the SSL 3.0 code reads its first 46
	/// entries, the TLS 1.2-only suites follow them) or, for SSL 2.0, by SSL2Suites; that index is
	/// what CipherSuites[] and CipherSuitePriorities[] of the SSL classes take. The column arrays
	/// run parallel to the suite arrays. Values are those of RFC 5246, 4492, 5288, 5289, 7905 and
	/// of the SSL 2.0 draft.
	/// </summary>
	public class __Global
	{
		public const short SB_SUITE_FIRST = 0;
		public const short SB_SUITE_LAST = 77;
		/// <summary>The first suite of the table that needs TLS 1.2 (SHA-256/384 MACs, AEAD).</summary>
		public const int SB_SUITE_FIRST_TLS12 = 46;

		public static readonly byte[] SB_SSL_CLNT = new byte[] { 0x43, 0x4C, 0x4E, 0x54 };
		public static readonly byte[] SB_SSL_SRVR = new byte[] { 0x53, 0x52, 0x56, 0x52 };

		public static short[] TLS1Suites, SSL3Suites, SSL2Suites;
		public static byte[] TLS1SuitesFirsts, TLS1SuitesSeconds, SSL3SuitesFirsts, SSL3SuitesSeconds;
		public static TSBKeyExchangeAlgorithm[] TLS1SuitesExchanges, SSL3SuitesExchanges;
		public static TSBSignatureAlgorithm[] TLS1SuitesSignatures, SSL3SuitesSignatures;
		public static TSBEncryptAlgorithm[] TLS1SuitesEncryptions, SSL3SuitesEncryptions, SSL2SuitesEncryptions;
		public static TSBDigestAlgorithm[] TLS1SuitesDigests, SSL3SuitesDigests, SSL2SuitesDigests;
		public static bool[] TLS1SuitesExportables, SSL3SuitesExportables, SSL2SuitesExportables;
		public static int[] TLS1SuitesHashSizes, TLS1SuitesKeySizes, TLS1SuitesIVSizes, TLS1SuitesPRFs;
		public static int[] SSL3SuitesHashSizes, SSL3SuitesKeySizes, SSL3SuitesIVSizes;
		public static byte[] SSL2SuitesFirsts, SSL2SuitesSeconds, SSL2SuitesThirds;
		public static int[] SSL2SuitesHashSizes, SSL2SuitesKeySizes, SSL2SuitesIVSizes;

		const TSBKeyExchangeAlgorithm RSA = TSBKeyExchangeAlgorithm.kaRSA, DHE = TSBKeyExchangeAlgorithm.kaDHE,
			ADH = TSBKeyExchangeAlgorithm.kaDHanon, ECDHE = TSBKeyExchangeAlgorithm.kaECDHE, AECDH = TSBKeyExchangeAlgorithm.kaECDHAnon;
		const TSBSignatureAlgorithm sRSA = TSBSignatureAlgorithm.saRSA, sDSA = TSBSignatureAlgorithm.saDSA,
			sEC = TSBSignatureAlgorithm.saECDSA, sNone = TSBSignatureAlgorithm.saAnonymous;
		const TSBEncryptAlgorithm NUL = TSBEncryptAlgorithm.eaNULL, RC4 = TSBEncryptAlgorithm.eaRC4, DES = TSBEncryptAlgorithm.eaDES,
			TDES = TSBEncryptAlgorithm.ea3DES, IDEA = TSBEncryptAlgorithm.eaIDEA, A128 = TSBEncryptAlgorithm.eaAES128,
			A256 = TSBEncryptAlgorithm.eaAES256, C128 = TSBEncryptAlgorithm.eaCamellia128, C256 = TSBEncryptAlgorithm.eaCamellia256,
			SEED = TSBEncryptAlgorithm.eaSeed, G128 = TSBEncryptAlgorithm.eaAES128GCM, G256 = TSBEncryptAlgorithm.eaAES256GCM,
			CHA = TSBEncryptAlgorithm.eaChaCha20Poly1305; // in no suite here: no ChaCha20 crypto object // no suite of the table uses it (no ChaCha20 crypto object here)
		const TSBDigestAlgorithm NoMAC = TSBDigestAlgorithm.daNULL, MD5 = TSBDigestAlgorithm.daMD5, SHA = TSBDigestAlgorithm.daSHA,
			SHA256 = TSBDigestAlgorithm.daSHA256, SHA384 = TSBDigestAlgorithm.daSHA384;

		static readonly object[] Rows = {
			0x0000, TSBKeyExchangeAlgorithm.kaNULL, sNone, NUL, NoMAC,
			0x0001, RSA, sRSA, NUL, MD5,   0x0002, RSA, sRSA, NUL, SHA,   0x0004, RSA, sRSA, RC4, MD5,
			0x0005, RSA, sRSA, RC4, SHA,   0x0007, RSA, sRSA, IDEA, SHA,  0x0009, RSA, sRSA, DES, SHA,
			0x000A, RSA, sRSA, TDES, SHA,  0x0012, DHE, sDSA, DES, SHA,   0x0013, DHE, sDSA, TDES, SHA,
			0x0015, DHE, sRSA, DES, SHA,   0x0016, DHE, sRSA, TDES, SHA,  0x0018, ADH, sNone, RC4, MD5,
			0x001A, ADH, sNone, DES, SHA,  0x001B, ADH, sNone, TDES, SHA, 0x002F, RSA, sRSA, A128, SHA,
			0x0032, DHE, sDSA, A128, SHA,  0x0033, DHE, sRSA, A128, SHA,  0x0034, ADH, sNone, A128, SHA,
			0x0035, RSA, sRSA, A256, SHA,  0x0038, DHE, sDSA, A256, SHA,  0x0039, DHE, sRSA, A256, SHA,
			0x003A, ADH, sNone, A256, SHA, 0x0041, RSA, sRSA, C128, SHA,  0x0044, DHE, sDSA, C128, SHA,
			0x0045, DHE, sRSA, C128, SHA,  0x0084, RSA, sRSA, C256, SHA,  0x0087, DHE, sDSA, C256, SHA,
			0x0088, DHE, sRSA, C256, SHA,  0x0096, RSA, sRSA, SEED, SHA,  0x009A, DHE, sRSA, SEED, SHA,
			0xC006, ECDHE, sEC, NUL, SHA,  0xC007, ECDHE, sEC, RC4, SHA,  0xC008, ECDHE, sEC, TDES, SHA,
			0xC009, ECDHE, sEC, A128, SHA, 0xC00A, ECDHE, sEC, A256, SHA, 0xC010, ECDHE, sRSA, NUL, SHA,
			0xC011, ECDHE, sRSA, RC4, SHA, 0xC012, ECDHE, sRSA, TDES, SHA, 0xC013, ECDHE, sRSA, A128, SHA,
			0xC014, ECDHE, sRSA, A256, SHA, 0xC015, AECDH, sNone, NUL, SHA, 0xC016, AECDH, sNone, RC4, SHA,
			0xC017, AECDH, sNone, TDES, SHA, 0xC018, AECDH, sNone, A128, SHA, 0xC019, AECDH, sNone, A256, SHA,
			// TLS 1.2 only
			0x003B, RSA, sRSA, NUL, SHA256, 0x003C, RSA, sRSA, A128, SHA256, 0x003D, RSA, sRSA, A256, SHA256,
			0x0040, DHE, sDSA, A128, SHA256, 0x0067, DHE, sRSA, A128, SHA256, 0x006A, DHE, sDSA, A256, SHA256,
			0x006B, DHE, sRSA, A256, SHA256, 0x006C, ADH, sNone, A128, SHA256, 0x006D, ADH, sNone, A256, SHA256,
			0x009C, RSA, sRSA, G128, SHA256, 0x009D, RSA, sRSA, G256, SHA384, 0x009E, DHE, sRSA, G128, SHA256,
			0x009F, DHE, sRSA, G256, SHA384, 0x00A2, DHE, sDSA, G128, SHA256, 0x00A3, DHE, sDSA, G256, SHA384,
			0x00A6, ADH, sNone, G128, SHA256, 0x00A7, ADH, sNone, G256, SHA384, 0xC023, ECDHE, sEC, A128, SHA256,
			0xC024, ECDHE, sEC, A256, SHA384, 0xC027, ECDHE, sRSA, A128, SHA256, 0xC028, ECDHE, sRSA, A256, SHA384,
			0xC02B, ECDHE, sEC, G128, SHA256, 0xC02C, ECDHE, sEC, G256, SHA384, 0xC02F, ECDHE, sRSA, G128, SHA256,
			0xC030, ECDHE, sRSA, G256, SHA384
		};

		static __Global()
		{
			int n = Rows.Length / 5;
			TLS1Suites = new short[n]; TLS1SuitesFirsts = new byte[n]; TLS1SuitesSeconds = new byte[n];
			TLS1SuitesExchanges = new TSBKeyExchangeAlgorithm[n]; TLS1SuitesSignatures = new TSBSignatureAlgorithm[n];
			TLS1SuitesEncryptions = new TSBEncryptAlgorithm[n]; TLS1SuitesDigests = new TSBDigestAlgorithm[n];
			TLS1SuitesExportables = new bool[n]; TLS1SuitesHashSizes = new int[n]; TLS1SuitesKeySizes = new int[n];
			TLS1SuitesIVSizes = new int[n]; TLS1SuitesPRFs = new int[n];
			for (int i = 0; i < n; i++)
			{
				int code = (int)Rows[i * 5];
				TLS1Suites[i] = (short)i;
				TLS1SuitesFirsts[i] = (byte)(code >> 8);
				TLS1SuitesSeconds[i] = (byte)code;
				TLS1SuitesExchanges[i] = (TSBKeyExchangeAlgorithm)Rows[i * 5 + 1];
				TLS1SuitesSignatures[i] = (TSBSignatureAlgorithm)Rows[i * 5 + 2];
				TLS1SuitesEncryptions[i] = (TSBEncryptAlgorithm)Rows[i * 5 + 3];
				TSBDigestAlgorithm dig = (TSBDigestAlgorithm)Rows[i * 5 + 4];
				bool aead = IsAEADCipher(TLS1SuitesEncryptions[i]);
				TLS1SuitesDigests[i] = aead ? TSBDigestAlgorithm.daNULL : dig;
				TLS1SuitesHashSizes[i] = aead ? 0 : GetDigestSize(dig);
				TLS1SuitesKeySizes[i] = GetKeySize(TLS1SuitesEncryptions[i]);
				TLS1SuitesIVSizes[i] = GetIVSize(TLS1SuitesEncryptions[i]);
				TLS1SuitesPRFs[i] = dig == TSBDigestAlgorithm.daSHA384 ? SBConstants.__Global.SB_ALGORITHM_DGST_SHA384 : SBConstants.__Global.SB_ALGORITHM_DGST_SHA256;
			}
			SSL3Suites = TLS1Suites; SSL3SuitesFirsts = TLS1SuitesFirsts; SSL3SuitesSeconds = TLS1SuitesSeconds;
			SSL3SuitesExchanges = TLS1SuitesExchanges; SSL3SuitesSignatures = TLS1SuitesSignatures;
			SSL3SuitesEncryptions = TLS1SuitesEncryptions; SSL3SuitesDigests = TLS1SuitesDigests;
			SSL3SuitesExportables = TLS1SuitesExportables; SSL3SuitesHashSizes = TLS1SuitesHashSizes;
			SSL3SuitesKeySizes = TLS1SuitesKeySizes; SSL3SuitesIVSizes = TLS1SuitesIVSizes;

			// SSL 2.0: RC4-128, RC4-40, RC2-128, RC2-40, IDEA-128, DES-64, 3DES-192, all with MD5
			SSL2Suites = new short[] { (short)n, (short)(n + 1), (short)(n + 2), (short)(n + 3), (short)(n + 4), (short)(n + 5), (short)(n + 6) };
			SSL2SuitesFirsts = new byte[] { 1, 2, 3, 4, 5, 6, 7 };
			SSL2SuitesSeconds = new byte[] { 0, 0, 0, 0, 0, 0, 0 };
			SSL2SuitesThirds = new byte[] { 0x80, 0x80, 0x80, 0x80, 0x80, 0x40, 0xC0 };
			SSL2SuitesEncryptions = new TSBEncryptAlgorithm[] { RC4, RC4, TSBEncryptAlgorithm.eaRC2, TSBEncryptAlgorithm.eaRC2, IDEA, DES, TDES };
			SSL2SuitesExportables = new bool[] { false, true, false, true, false, false, false };
			SSL2SuitesDigests = new TSBDigestAlgorithm[] { MD5, MD5, MD5, MD5, MD5, MD5, MD5 };
			SSL2SuitesHashSizes = new int[] { 16, 16, 16, 16, 16, 16, 16 };
			SSL2SuitesKeySizes = new int[] { 16, 16, 16, 16, 16, 8, 24 };
			SSL2SuitesIVSizes = new int[] { 0, 0, 8, 8, 8, 8, 8 };
		}

		public static bool IsAEADCipher(TSBEncryptAlgorithm Alg)
		{
			return Alg == TSBEncryptAlgorithm.eaAES128GCM || Alg == TSBEncryptAlgorithm.eaAES256GCM || Alg == TSBEncryptAlgorithm.eaChaCha20Poly1305;
		}

		public static int GetDigestSize(TSBDigestAlgorithm Alg)
		{
			switch (Alg)
			{
				case TSBDigestAlgorithm.daMD5: return 16;
				case TSBDigestAlgorithm.daSHA: return 20;
				case TSBDigestAlgorithm.daSHA256: return 32;
				case TSBDigestAlgorithm.daSHA384: return 48;
				case TSBDigestAlgorithm.daSHA512: return 64;
				default: return 0;
			}
		}

		public static int GetKeySize(TSBEncryptAlgorithm Alg)
		{
			switch (Alg)
			{
				case TSBEncryptAlgorithm.eaNULL: return 0;
				case TSBEncryptAlgorithm.eaDES: return 8;
				case TSBEncryptAlgorithm.ea3DES: return 24;
				case TSBEncryptAlgorithm.eaAES256: case TSBEncryptAlgorithm.eaCamellia256: case TSBEncryptAlgorithm.eaAES256GCM:
				case TSBEncryptAlgorithm.eaChaCha20Poly1305: return 32;
				default: return 16;
			}
		}

		/// <summary>
		/// The IV (and block) size of a CBC cipher; for AES-GCM the 4-byte implicit part of the
		/// nonce, for ChaCha20-Poly1305 its 12-byte IV; 0 for stream and null ciphers.
		/// </summary>
		public static int GetIVSize(TSBEncryptAlgorithm Alg)
		{
			switch (Alg)
			{
				case TSBEncryptAlgorithm.eaNULL: case TSBEncryptAlgorithm.eaRC4: return 0;
				case TSBEncryptAlgorithm.eaAES128GCM: case TSBEncryptAlgorithm.eaAES256GCM: return 4;
				case TSBEncryptAlgorithm.eaChaCha20Poly1305: return 12;
				case TSBEncryptAlgorithm.eaDES: case TSBEncryptAlgorithm.ea3DES: case TSBEncryptAlgorithm.eaIDEA:
				case TSBEncryptAlgorithm.eaRC2: return 8;
				default: return 16;
			}
		}

		/// <summary>The table index of the suite with the given wire code, or -1.</summary>
		public static int TLS1SuiteByCode(byte First, byte Second)
		{
			for (int i = 0; i < TLS1Suites.Length; i++)
				if (TLS1SuitesFirsts[i] == First && TLS1SuitesSeconds[i] == Second)
					return i;
			return -1;
		}
	}

	public class Unit : __Global
	{
	}
}
