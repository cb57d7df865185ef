using System.Security;
using System.Security.Permissions;
using Org.Mentalis.Security.SSL;
using Org.Mentalis.Security;
using Org.Mentalis.Security.SSL.Trust;
using Org.Mentalis.Security.Certificates;
using Org.Mentalis.Security.Cryptography;
using SBAlgorithmicUtils;
using SBArrayUtils;
using SBCustomCertStorage;
using SBProgressPIE;
using SBUtils;
using SBCert;
using SBX509;
using SBASN1;
using SBConstants;
using SBCryptoProv;
using SBHTTPSProxy;
using SBCertUtils;
using SBCryptoProvUtils;
using SBTrustServiceProvider;
using SBCertValidation;
using SBSharedResource;
using SBPKCS1;
using SBUtilsCore;
using SBRTLTypes;
using SBStrUtils;
using SBPKCS15;
using SBmod;
using SBX509Ext;
using SBX509Utils;
using SBTestCertificateProvider;
using SBPublicKeyCertStorage;
using SBPublicKeyCrypto;
using SBPKCS11;
using SBPKCS12;
using SBTypes;
using SBPEM;
using SBHashFunction;
using SBGSS;
using SBGSSAPI;
using SBGSSAPIConstants;
using SBASN1Tree;
using SBSASLConstants;
using SBSASLUtils;
using SBAES;
using SBBlockCipher;
using SBCAPI;
using SBDataAccess;
using SBDH;
using SBDSA;
using SBECC;
using SBEncoding;
using SBEncodingConstants;
using SBEncodingUtils;
using SBGOST28147;
using SBHTTPCommon;
using SBHTTPClient;
using SBHTTPSClient;
using SBRC2;
using SBRC5;
using SBRetroMac;
using SBRSA;
using SBRSAKeyStorage;
using SBMD4;
using SBUTCTime;
using SBBigInteger;
using SBRandom;
using SBUnicode;
using SBSocket;
using SBSocketSet;
using SBSymmetricCryptoConstants;
using SBSymmetricCrypto;
using SBTwofish;
using SBWinsock;
using SBWinsockConstants;
using SBSSLSocketServer;
using SBGOST34102001;
using SBGOST34112012;
using SBJSON;
using SBGOST34112012Streebog;
using SBJWT;
using SBDataStorage;
using SBDataStorageUtils;
using SBDataStorageMetadataProperty;
using SBHTTPValueUtils;
using SBHTTPConsts;
using SBXMLCore;
using SBSASL;
using SBSALSLDefs;
using SBGSSAPIExt;
namespace SBDropboxDataStorage
{
    /// <summary>
    /// Static holder that wraps one TElSet in a Value field shared by every storage instance in the
    /// process. A change made through it is seen everywhere.
    /// </summary>
    internal static class TSBDropboxSharedFileActions
    {
        public static TElSet Value;
    }

    /// <summary>
    /// Same pattern as TSBDropboxSharedFileActions, for shared folder actions.
    /// </summary>
    internal static class TSBDropboxSharedFolderActions
    {
        public static TElSet Value;
    }

    /// <summary>
    /// Same pattern again, for user actions; one set for the whole process.
    /// </summary>
    internal static class TSBDropboxUserActions
    {
        public static TElSet Value;
    }
}
