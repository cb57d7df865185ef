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
using SBGSSAPIExt;
namespace SBFileDataStorage
{
    /// <summary>
    /// Static holder for a single int shared by the whole process. The condition value is kept as a
    /// plain int, not as a typed enum.
    /// </summary>
    internal static class TSBFileDataStorageCondition
    {
        public static int Value;
    }

    /// <summary>
    /// Same pattern for the plural form; a change to Value affects every user of this class.
    /// </summary>
    internal static class TSBFileDataStorageConditions
    {
        public static int Value;
    }
}
