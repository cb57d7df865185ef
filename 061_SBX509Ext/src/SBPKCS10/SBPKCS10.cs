/*
 * Constants for PKCS#10 request handling: format codes for unknown, DER and PEM data, option
 * flags, and internal exception messages.
 */
using SBUtils;
using SBPEM;

using SBX509;
using SBCustomCertStorage;
using SBConstants;

namespace SBPKCS10
{
    public class __Global
    {
        public const int crfUnknown = 0;
        public const int crfDER = 1;
        public const int crfPEM = 2;
        /// <summary>
        /// The option flags use the distinct bit values 1, 2 and 4, so they can be combined with
        /// bitwise OR.
        /// </summary>
        public const short croGenerateKeyIdentifier = 1;
        public const short croUseMSExtensionIdentifier = 2;
        public const short croAutoAdjustTagTypes = 4;

        internal const string SExceptionInvalidFormat = "Invalid PKCS10 data";

        internal const string SExceptionInvalidAlgorithm = "Invalid public key algorithm";

        internal const string SExceptionInvalidSignatureAlgorithm = "Invalid signature algorithm";
        internal const string SExceptionInvalidPEMData = "Invalid PEM data";

        internal const string SExceptionPrivateKeyNotAvailable = "Private key is not available";
        
    }

    /// <summary>
    /// Unit adds nothing; deriving from __Global makes the same constants reachable through Unit.
    /// </summary>
    public class Unit : __Global
    {
    }

}
