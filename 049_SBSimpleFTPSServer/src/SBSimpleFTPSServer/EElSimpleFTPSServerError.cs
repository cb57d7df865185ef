using System;
using SBUtils;
using SBConstants;
using SBException;
using SBSSLSessionCache;
using SBSocket;
using SBWinsock;
using SBSSLSocket;
using SBSSLTrustLibrary;
using SBASN1Objects;
using SBSSLPKIFormats;
using SBX509;
using SBSSLExtension;
using SBSSLCommon;
using SBSMIMEUtils;
using SBCustomCertStorage;
using SBRandom;
using SBSSLPrivateKeyStorage;
using SBSSLCipher;
using SBPEMUtils;
using SBTrustStorage;
using SBCDP;
using SBPDFCrypto;
using SBRelativeSeek;
using SBECCConstants;
using SBCryptoProv;
using SBThreading;
using SBPublicKeyCrt;
using SBSHA2;
using SBSSLCertStorage;
using SBBlindSeek;
using SBUsers;
using SBFTPSServer;
using SBSSLFilePrivateKeyStorage;
using SBSSLCRLStorage;
using SBSCPKCS8Utils;
using SBSSLServer;
using SBDateTime;
using SBHTTPConstants;
using SBSMIME;
using SBHTTPSConstants;
using SBX509Utils;
using SBECCUtils;
using SBSCPublicKey;
using SBCacheDataPool;
using SBHTTPSClient;
using SBScheduledTasks;
using SBLDAPFilter;
using SBLDAPClient;
using SBOID;
using SBPublicKeyCryptography;
using SBHTTPProxyConstants;
using SBASN1Tree;
using SBPKCS7;
using SBPEM;
using SBX509Extensions;
using SBOCSPUtils;
using SBNameValue;
using SBEncoding;
using SBX509Exceptions;
using SBPKCS7Utils;
using SBHTTPConnection;
using SBInternetProxy;
using SBPKCS12;
using SBHTTPClient;
using SBHTTPServer;
using SBHTTPUtils;
using SBOCSPClient;
using SBCRLCommon;
using SBStromokAccess;
using SBLDAP;
using SBPEMKeyPair;
using SBHTTPClientUtils;
using SBHTTPCookies;
using SBRawPKI;
using SBASN1;
using SBOCSPExceptions;
using SBInputProvider;
using SBCustomCertificateStorage;
using SBCustomCertStores;
using SBLDAPStore;
using SBPublicKeyCrtExtCDP;
using SBPFX;
using SBPublicKeyCrtExtPC;
using SBPublicKeyCrtExtKU;
using SBPublicKeyCrtExtSKI;
using SBPublicKeyCrtExtAKI;
using SBPublicKeyCrtExtAIA;
using SBCrl;
using SBCrlEntryExtReasonCode;
using SBCRLStorage;
using SBLDIF;
using SBLDIFObject;
using SBLDAPConstants;
using SBLDAPObject;
using SBPrivateKeyCrt;
using SBRSAKeyMaterial;
using SBSSHKeyMaterial;
using SBSSHCommon;
using SBDSAKeyMaterial;
using SBGostKeyMaterial;
using SBDHKeyMaterial;
using SBRSASSA;
using SBRSA;
using SBECCKeyMaterial;
using SBECDSA;
using SBDSA;
using SBRijndael;
using SBGOSTCrypt;
using SBECGOST;
using SBGOST;
using SBECDH;
using SBDH;
using SBECMQVSchemeClient;
using SBECMQVSchemeCommon;
using SBGOST2012;
using SBECDHC;
using SBConnection;
using SBCustomCryptoProvider;
using SBConstantsArrays;
using SBXMLConstants;
using SBDNSUtils;
using SBRandomDRBG;
using SBSSHFileStream;
using SBMD2;
using SBSSLConstants;
using SBSASLCommon;
using SBMD5;
using SBSHA1;
using SBMD4;
using SBALERT;
using SBDNS;
using SBGOST341194;
using SBXMLUtils;
using SBDNSMessages;
using SBXMLDefs;
using SBRC4;
using SBHMAC;
using SBHashFunction;
using SBBase64;
using SBSharedResource;
using SBByteArrayOperations;
using SBCustomCertStoragePKCS11;
using SBEncoding;
using SBPKCS5v2;
using SBConstantsArrays;
using SBSimpleDFT;
using SBCipher;
using SBPKCS12Utils;
using SBASN1Tree;
using SBASN1Debug;
using SBWindowsCertStorage;
using SBPKCS11;
using SBECDHC;
using SBECDH;
using SBConstants;
using SBDSA;
using SBDH;
using SBECDSA;
using SBGOST2012;
using SBMD4;
using SBGOST341194;
using SBHMAC;
using SBHashFunction;
using SBDNSMessages;
using SBX509Extensions;
using SBPublicKeyCrtExtAIA;
using SBPublicKeyCrtExtSKI;
using SBPublicKeyCrtExtAKI;
using SBPublicKeyCrtExtCDP;
using SBPublicKeyCrtExtKU;
using SBPublicKeyCrtExtPC;
using SBX509Exceptions;
using SBCrlEntryExtReasonCode;
using SBCrl;
using SBECGOST;
using SBGOSTCrypt;
using SBGOST;
using SBSSHKeyMaterial;
using SBSSHCommon;
using SBRijndael;
using SBRC4;
using SBPKCS5v2;
using SBSHA2;
using SBMD2;
using SBMD5;
using SBSHA1;
using SBECDSA;
using SBDSA;
using SBRSASSA;
using SBRSA;
using SBDHKeyMaterial;
using SBRawPKI;
using SBECCUtils;
using SBECCKeyMaterial;
using SBRSAKeyMaterial;
using SBDSAKeyMaterial;
using SBGostKeyMaterial;
using SBX509Utils;
using SBPKCS12Utils;
using SBOCSPExceptions;
using SBOCSPUtils;

namespace SBSimpleFTPSServer
{
	#pragma warning disable 0649

	/// <summary>
	/// Error type for the simple server. Every constructor passes its arguments unchanged to
	/// EElFTPSServerError, so code that catches the base type also catches this one.
	/// </summary>
	internal class EElSimpleFTPSServerError : SBFTPSServer.EElFTPSServerError
	{
		/// <summary>
		/// The two codes are kept as separate values. Param1 and Param2 fill the placeholders in
		/// AMessageFormat.
		/// </summary>
		public EElSimpleFTPSServerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElSimpleFTPSServerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElSimpleFTPSServerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElSimpleFTPSServerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}

		public EElSimpleFTPSServerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, String Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}

		/// <summary>
		/// The overloads without ASupplErrorCode leave the supplementary code to the base class.
		/// </summary>
		public EElSimpleFTPSServerError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
		{
		}

		public EElSimpleFTPSServerError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
		}

		public EElSimpleFTPSServerError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
		}

		public EElSimpleFTPSServerError(int AErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElSimpleFTPSServerError(int AErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElSimpleFTPSServerError(int AErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElSimpleFTPSServerError(int AErrorCode, string AMessageFormat, string Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElSimpleFTPSServerError(int AErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
		}

		public EElSimpleFTPSServerError(int AErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
		}

		/// <summary>
		/// AInsertErrorCodeToMessage is passed to the base class, which decides whether the code is
		/// written into the message text.
		/// </summary>
		public EElSimpleFTPSServerError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
		{
		}

		/// <summary>
		/// Keeps the caught exception as InnerException so the original cause is preserved when it
		/// is wrapped.
		/// </summary>
		public EElSimpleFTPSServerError(int AErrorCode, string AMessage, Exception InnerException) : base(AErrorCode, AMessage, InnerException)
		{
		}

		public EElSimpleFTPSServerError(int AErrorCode, int ASupplErrorCode, string AMessage) : base(AErrorCode, ASupplErrorCode, AMessage)
		{
		}

		public EElSimpleFTPSServerError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
		}

		public EElSimpleFTPSServerError(String AMessage) : base(AMessage)
		{
		}
	}

    #pragma warning restore 0649
}
