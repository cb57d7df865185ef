/*
 * Holds the fixed message texts used for Windows Azure storage errors, plus a helper that reads
 * the text of an XML DOM node. The messages are internal constants, and the helper is public and
 * has no state, so it can be called from anywhere in any order.
 */
using System;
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
using SBXMLUtils;
using SBXMLDefs;
using SBXMLCore;
using SBXMLParser;
namespace SBWinAzureDataStorage
{
    public static class __Global
    {
        /// <summary>
        /// Plain messages with no placeholders, used as they stand.
        /// </summary>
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
        /// Composite format string with placeholders {0} and {1}, so string.Format needs two
        /// arguments here, the code and then the message.
        /// </summary>
        internal const string SHTTPRequestFailed = "HTTP request failed with code {0}, message is {1}";
        /// <summary>
        /// Needs four format arguments, in this order: error code, message, request id and host id.
        /// </summary>
        internal const string SOperationFailed = "Operation failed. Error code: {0}, message: {1}, request id: {2}, host id: {3}.";
        
        /// <summary>
        /// Only an element node yields its TextContent; any other node type, and null as well,
        /// since a null reference fails the is test, yields the empty string instead of throwing.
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
