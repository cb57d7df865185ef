/*
 * Holds the fixed strings and small integer codes for the SAML 2.0 protocol classes. They cover
 * status code URNs, consent URNs, name ID format, confirmation method, logout reason and
 * authentication context class URNs. There are also the comparison keywords, error message texts
 * and several groups of integer codes. ConsentToStr links one of those groups, the sct codes, to
 * the consent URNs.
 */
namespace SBXMLSAMLProtocol
{
    public class __Global
    {
        /// <summary>
        /// In SAML 2.0, these four status codes are the top-level codes that go in StatusCode's
        /// Value.
        /// </summary>
        public const string xmlSAMLStatusSuccess = "urn:oasis:names:tc:SAML:2.0:status:Success";
        public const string xmlSAMLStatusRequester = "urn:oasis:names:tc:SAML:2.0:status:Requester";
        public const string xmlSAMLStatusResponder = "urn:oasis:names:tc:SAML:2.0:status:Responder";
        public const string xmlSAMLStatusVersionMismatch = "urn:oasis:names:tc:SAML:2.0:status:VersionMismatch";
        public const string xmlSAMLConsentUnspecified = "urn:oasis:names:tc:SAML:2.0:consent:unspecified";
        public const string xmlSAMLConsentObtained = "urn:oasis:names:tc:SAML:2.0:consent:obtained";
        public const string xmlSAMLConsentPrior = "urn:oasis:names:tc:SAML:2.0:consent:prior";
        public const string xmlSAMLConsentImplicit = "urn:oasis:names:tc:SAML:2.0:consent:current-implicit";
        public const string xmlSAMLConsentExplicit = "urn:oasis:names:tc:SAML:2.0:consent:current-explicit";
        public const string xmlSAMLConsentUnavailable = "urn:oasis:names:tc:SAML:2.0:consent:unavailable";
        public const string xmlSAMLConsentInapplicable = "urn:oasis:names:tc:SAML:2.0:consent:inapplicable";
        /// <summary>
        /// These are second-level status codes, carried by a nested StatusCode, which the status
        /// code element holds as SubValue.
        /// </summary>
        public const string xmlSAMLStatusAuthnFailed = "urn:oasis:names:tc:SAML:2.0:status:AuthnFailed";
        public const string xmlSAMLStatusInvalidAttrNameOrValue = "urn:oasis:names:tc:SAML:2.0:status:InvalidAttrNameOrValue";
        public const string xmlSAMLStatusInvalidNameIDPolicy = "urn:oasis:names:tc:SAML:2.0:status:InvalidNameIDPolicy";
        public const string xmlSAMLStatusNoAuthnContext = "urn:oasis:names:tc:SAML:2.0:status:NoAuthnContext";
        public const string xmlSAMLStatusNoAvailableIDP = "urn:oasis:names:tc:SAML:2.0:status:NoAvailableIDP";
        public const string xmlSAMLStatusNoPassive = "urn:oasis:names:tc:SAML:2.0:status:NoPassive";
        public const string xmlSAMLStatusNoSupportedIDP = "urn:oasis:names:tc:SAML:2.0:status:NoSupportedIDP";
        public const string xmlSAMLStatusPartialLogout = "urn:oasis:names:tc:SAML:2.0:status:PartialLogout";
        public const string xmlSAMLStatusProxyCountExceeded = "urn:oasis:names:tc:SAML:2.0:status:ProxyCountExceeded";
        public const string xmlSAMLStatusRequestDenied = "urn:oasis:names:tc:SAML:2.0:status:RequestDenied";
        public const string xmlSAMLStatusRequestUnsupported = "urn:oasis:names:tc:SAML:2.0:status:RequestUnsupported";
        public const string xmlSAMLStatusRequestVersionDeprecated = "urn:oasis:names:tc:SAML:2.0:status:RequestVersionDeprecated";
        public const string xmlSAMLStatusRequestVersionTooHigh = "urn:oasis:names:tc:SAML:2.0:status:RequestVersionTooHigh";
        public const string xmlSAMLStatusRequestVersionTooLow = "urn:oasis:names:tc:SAML:2.0:status:RequestVersionTooLow";
        public const string xmlSAMLStatusResourceNotRecognized = "urn:oasis:names:tc:SAML:2.0:status:ResourceNotRecognized";
        public const string xmlSAMLStatusTooManyResponses = "urn:oasis:names:tc:SAML:2.0:status:TooManyResponses";
        public const string xmlSAMLStatusUnknownAttrProfile = "urn:oasis:names:tc:SAML:2.0:status:UnknownAttrProfile";
        public const string xmlSAMLStatusUnknownPrincipal = "urn:oasis:names:tc:SAML:2.0:status:UnknownPrincipal";
        public const string xmlSAMLStatusUnsupportedBinding = "urn:oasis:names:tc:SAML:2.0:status:UnsupportedBinding";
        /// <summary>
        /// The unspecified name ID format uses a SAML 1.1 URN, while the encrypted format uses a
        /// 2.0 URN.
        /// </summary>
        public const string xmlSAMLNameIDPolicyFormatUnspecified = "urn:oasis:names:tc:SAML:1.1:nameid-format:unspecified";
        public const string xmlSAMLNameIDPolicyFormatEncrypted = "urn:oasis:names:tc:SAML:2.0:nameid-format:encrypted";
        public const string xmlSAMLConfirmationHolderOfKey = "urn:oasis:names:tc:SAML:2.0:cm:holder-of-key";
        public const string xmlSAMLConfirmationMethodSenderVouches = "urn:oasis:names:tc:SAML:2.0:cm:sender-vouches";
        public const string xmlSAMLConfirmationMethodBearer = "urn:oasis:names:tc:SAML:2.0:cm:bearer";
        public const string xmlSAMLLogoutReasonUser = "urn:oasis:names:tc:SAML:2.0:logout:user";
        public const string xmlSAMLLogoutReasonAdmin = "urn:oasis:names:tc:SAML:2.0:logout:admin";
        public const string xmlSAMLAuthnContextClassInternetProtocol = "urn:oasis:names:tc:SAML:2.0:ac:classes:InternetProtocol";
        public const string xmlSAMLAuthnContextClassInternetProtocolPassword = "urn:oasis:names:tc:SAML:2.0:ac:classes:InternetProtocolPassword";
        public const string xmlSAMLAuthnContextClassPassword = "urn:oasis:names:tc:SAML:2.0:ac:classes:Password";
        public const string xmlSAMLAuthnContextClassPasswordProtectedTransport = "urn:oasis:names:tc:SAML:2.0:ac:classes:PasswordProtectedTransport";
        public const string xmlSAMLAuthnContextClassTLSClient = "urn:oasis:names:tc:SAML:2.0:ac:classes:TLSClient";
        public const string xmlSAMLAuthnContextClassUnspecified = "urn:oasis:names:tc:SAML:2.0:ac:classes:unspecified";
        /// <summary>
        /// These match the four values of SAML's Comparison attribute on a requested authentication
        /// context.
        /// </summary>
        public const string SExact = "exact";
        public const string SMinimum = "minimum";
        public const string SMaximum = "maximum";
        public const string SBetter = "better";
        /// <summary>
        /// Message texts for errors about unknown or wrong request and response types.
        /// </summary>
        public const string SUnknownRequestType = "Unknown request type";
        public const string SUnknownResponseType = "Unknown response type";
        public const string SWrongResponseName = "Wrong response name";
        public const string SWrongRequestType = "Wrong request type";
        public const int spoUseIssuer = 1;
        /// <summary>
        /// Consent codes from 0 to 6. ConsentToStr turns each one into its consent URN.
        /// </summary>
        public const int sctUnspecified = 0;
        public const int sctObtained = 1;
        public const int sctPrior = 2;
        public const int sctImplicit = 3;
        public const int sctExplicit = 4;
        public const int sctUnavailable = 5;
        public const int sctInapplicable = 6;
        /// <summary>
        /// Comparison codes. Zero means none, and 1 to 4 follow the order of the four comparison
        /// keywords above.
        /// </summary>
        public const int acctNone = 0;
        public const int acctExact = 1;
        public const int acctMinimum = 2;
        public const int acctMaximum = 3;
        public const int acctBetter = 4;
        /// <summary>
        /// Zero means unknown. The other two codes distinguish the class and declaration forms.
        /// </summary>
        public const int acrtUnknown = 0;
        public const int acrtClass = 1;
        public const int acrtDecl = 2;

        /// <summary>
        /// Turns a consent code into its URN through a switch over the sct constants. For example,
        /// 4 (sctExplicit) returns the current-explicit URN. Any value outside 0 to 6 falls through
        /// every case and returns EmptyString.
        /// </summary>
        internal static string ConsentToStr(short C)
        {
            // This default is what an unmatched code returns.
            string Result = SBStrUtils.__Global.EmptyString;
            switch (C)
            {
                case sctUnspecified:
                    Result = xmlSAMLConsentUnspecified;
                    break;
                case sctObtained:
                    Result = xmlSAMLConsentObtained;
                    break;
                case sctPrior:
                    Result = xmlSAMLConsentPrior;
                    break;
                case sctImplicit:
                    Result = xmlSAMLConsentImplicit;
                    break;
                case sctExplicit:
                    Result = xmlSAMLConsentExplicit;
                    break;
                case sctUnavailable:
                    Result = xmlSAMLConsentUnavailable;
                    break;
                case sctInapplicable:
                    Result = xmlSAMLConsentInapplicable;
                    break;
            }
            return Result;
        }
    }
}
