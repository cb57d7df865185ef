/*
 * Declares three internal static holders, one each for the shared-file, shared-folder and user
 * action sets. Each exposes a single public static TElSet field with no initializer, so it reads
 * as null until some code assigns it, and that one value is shared by all code in the assembly.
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
using SBGSSAPI;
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
using SBXMLCore;
namespace SBDropboxDataStorage
{
    internal static class TSBDropboxSharedFileActions
    {
        public static TElSet Value;
    }

    internal static class TSBDropboxSharedFolderActions
    {
        public static TElSet Value;
    }

    internal static class TSBDropboxUserActions
    {
        public static TElSet Value;
    }
}
