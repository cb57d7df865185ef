/*
 * Enumerations naming why a connection closed and which digest, cipher, key-exchange and signature
 * algorithm is in use, all backed by int. Values count up from zero in declaration order unless a
 * member is set explicitly.
 */
namespace SBSSLCommon
{
        public enum TSBCloseReason : int
        {
            crError,
            crClose
        }
        
	public enum TSBDigestAlgorithm : int 
	{
		daNULL,
		daMD5,
		daSHA,
		daSHA256,
		daSHA384,
		daSHA512
	}

	public enum TSBEncryptAlgorithm : int 
	{
		eaNULL,
		eaRC4,
		eaRC2,
		eaDES,
		ea3DES,
		eaIDEA,
		eaAES128,
		eaAES256,
		eaCamellia128,
		eaCamellia256,
		eaSeed,
		eaAES128GCM,
		eaAES256GCM,
		eaChaCha20Poly1305
	}

	public enum TSBKeyExchangeAlgorithm : int 
	{
		kaNULL,
		kaRSA,
		kaDH,
		kaDHE,
		kaDHanon,
		kaPSK,
		kaDHEPSK,
		kaRSAPSK,
		kaSRP,
		kaECDH,
		kaECDHE,
		kaECDHAnon,
		kaECDHEPSK,
		kaECMQV,
		kaECMQVAnon,
		kaGOSTPSK,
		kaGOST2012_256,
		kaECDHEd25519,
		/// <summary>The key exchanges of RFC 6091's OpenPGP suites, as the PGP certificate-type handler names them.</summary>
		RSA = kaRSA,
		/// <summary>
		/// Starts just past kaECDHEd25519 (17), giving DHE_DSS 18 and DHE_RSA 19, clear of every
		/// earlier value.
		/// </summary>
		DHE_DSS = kaECDHEd25519 + 1,
		DHE_RSA
	}

	public enum TSBSignatureAlgorithm : int 
	{
		saAnonymous,
		saRSA,
		saDSA,
		saECDSA,
		saNull
	}
}
