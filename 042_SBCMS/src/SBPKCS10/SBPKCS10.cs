using SBCrypto;
using SBPublicKeyCrypto;
using SBConstants;
using SBRSA;
using SBDSA;
using SBX509Ext;
using SBPKCS10Ext;
using SBASN1;
using SBASN1Tree;
using SBStrUtils;
using SBCustomCryptoProvider;
using SBBlowfish;
using SBTwofish;
using SBUtils;
using SBX509;
using SBRndGenWrapper;
using SBAES;
using SBSHA1;
using SBAlgorithmIdentifier;
using SBPKCS7Utils;
using SBASN1Utils;
using SBPEM;
using SBStopwatch;
using SBBinaryTreeUtils;
using SBDateTime;
using SBASN1SequenceGeneric;
using SBNetUtils;
using SBMIME;
using SBRDNsAndExtensions;
using SBASN1Common;
using SBURI;

namespace SBPKCS10 {
    /// <summary>
    /// Single static value holders that name request types and option sets.
    /// </summary>
    internal static class ElCertificateRequest {
        public static TElCertificateRequest Value;
    }

    internal static class TSBCertificateRequestOptions {
        public static short Value;
    }

    internal static class TSBCertReqFileFormat {
        public static int Value;
    }

    internal static class TSBCertificateRequestOption {
        public static short Value;
    }
}
