using System.Collections.Generic;
using SBSystemCompat;
using SBXMLAdES;
using SBUtils;
using System.Collections;
using SBConstants;
using SBHTTPSConnection;
using SBX509;
using SBX509Intf;
using SBStrUtils;
using SBCustomCertStorageExImp;
using SBCustomCertStorageInt;
using SBCustomCertStorageExIntf;
using SBLDAPUtils;
using SBPKCS12;
using SBCRL;
using SBOCSPCommon;
using SBOCSPCommonExt;
using SBOCSPRequest;
using SBOCSPClient;
using SBXMLCore;
using SBXMLDefs;
using SBTSPClient;
using SBLDAPStorage;
using SBPKCS7;
using SBASN1Tree;
using SBHTTPS;
using SBBlackbox;
using SBHTTPTransportClientExIntf;
using SBHTTPTransportClientEx;
using SBHTTPURLTransportControllerIntf;
using SBHTTPURLTransportController;
using SBHTTPRequestsIntf;
using SBHTTPRequests;
using SBHTTPConstants;
using SBHTTPAuthenticatorIntf;
using SBHTTPAuthenticator;
using SBHTTPClientIntf;
using SBHTTPClient;
using SBStrUtilsCore;
using SBCRLCommon;
using SBCrypto;
using SBSHA;
using SBSHA2;


namespace SBXMLAdESIntf
{
    internal class TXMLElementSortByRelativeIndex : System.Collections.IComparer
    {
        public int Compare(object X, object Y)
        {

            // Orders elements by ascending RelativeIndex; both arguments must be TElXMLDOMElement,
            // or the cast yields null and the member access throws.
            return ((X as TElXMLDOMElement).RelativeIndex - (Y as TElXMLDOMElement).RelativeIndex);

        }
    }

}
