/*
 * Declares two internal static holders whose only member is a public static int named Value.
 * Neither field has an initializer, so each reads as zero until some code assigns it, and that one
 * value is shared by all code in the assembly.
 */
using System.Security;
using System.Security.Permissions;
using SBCustomCertStorage;
using SBUtils;
using SBX509;
using SBASN1;
using SBConstants;
using SBCryptoProv;
using SBCryptoProvUtils;
using SBSharedResource;
using SBStrUtils;
using SBX509Ext;
using SBPublicKeyCrypto;
using SBPKCS12;
using SBTypes;
using SBHashFunction;
using SBASN1Tree;
using SBAES;
using SBDSA;
using SBEncoding;
using SBHTTPSClient;
using SBRC2;
using SBRSA;
using SBRandom;
using SBSocket;
using SBSymmetricCrypto;
using SBTwofish;
using SBJSON;
using SBDataStorage;
using SBDataStorageUtils;
namespace SBFileDataStorage
{
    internal static class TSBFileDataStorageCondition
    {
        public static int Value;
    }

    internal static class TSBFileDataStorageConditions
    {
        public static int Value;
    }
}
