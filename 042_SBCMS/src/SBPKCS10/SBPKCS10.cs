/*
 * Declares four internal static holder classes. Each has a single public static Value field,
 * shared across the process, that starts at its type's default.
 */
using SBPublicKeyCrypto;
using SBConstants;
using SBRSA;
using SBDSA;
using SBX509Ext;
using SBASN1;
using SBASN1Tree;
using SBStrUtils;
using SBBlowfish;
using SBTwofish;
using SBUtils;
using SBX509;
using SBAES;
using SBAlgorithmIdentifier;
using SBPKCS7Utils;
using SBPEM;
using SBMIME;

namespace SBPKCS10 {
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
