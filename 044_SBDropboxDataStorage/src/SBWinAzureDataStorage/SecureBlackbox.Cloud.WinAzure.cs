using System;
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
using SBXMLUtils;
using SBXMLDefs;
using SBXMLCore;
using SBSASL;
using SBSALSLDefs;
using SBXMLParser;
using SBGSSAPIExt;
namespace SBWinAzureDataStorage
{
    /// <summary>
    /// Message texts for Azure storage errors, plus a helper for reading XML node text.
    /// </summary>
    public static class __Global
    {
        internal const string SHTTPClientNotFound = "HTTP client not found";
        internal const string SContainerDoesNotExist = "Container does not exist";
        internal const string SAzureStorageNotFound = "Windows Azure storage component not found";
        internal const string SObjectAlreadyExists = "Object already exists";
        internal const string SCanUseCRCCheckOnlyInPassthroughMode = "CRC checking is only supported in passthrough mode";
        internal const string SBadDataLength = "Bad data length";
        internal const string SInvalidContainerName = "Invalid container name";
        internal const string SInvalidBlobName = "Invalid blob name";
        internal const string SOperationInterruptedByUser = "Operation interrupted by user";
        internal const string SInvalidContainerAccessLevel = "Invalid container access level";
        internal const string SBadExpiryTime = "Bad expiry time";
        internal const string SListingHasBeenCompleted = "Listing has been completed by previous calls";
        internal const string SCopyOperationAbortedOrFailed = "Copy operation aborted or failed";
        internal const string SCopyOperationTimedOut = "Copy operation timed out";
        internal const string SAttemptToAccessMetadataFilesInEmbMDMode = "An attempt to access external metadata objects was performed while in embedded metadata mode";
        internal const string SEmptyAccountName = "AccountName must not be empty";
        /// <summary>
        /// Format string with two placeholders, {0} for the HTTP status code and {1} for the
        /// message. For example, code 404 and message "Not Found" give "HTTP request failed with
        /// code 404, message is Not Found".
        /// </summary>
        internal const string SHTTPRequestFailed = "HTTP request failed with code {0}, message is {1}";
        /// <summary>
        /// Takes four arguments in this order: error code, message, request id, host id.
        /// </summary>
        internal const string SOperationFailed = "Operation failed. Error code: {0}, message: {1}, request id: {2}, host id: {3}.";
        
        /// <summary>
        /// Returns text content only for element nodes. Any other node type yields an empty string,
        /// and so does a null node, because the type test fails for null.
        /// </summary>
        public static string GetNodeText(TElXMLDOMNode XmlNode)
        {
            string result;
            if (XmlNode is TElXMLDOMElement)
            {
                result = (XmlNode as TElXMLDOMElement).TextContent;
            }
            else
            {
                result = SBStrUtils.__Global.EmptyString;
            }
            return result;
        }
    }
}
