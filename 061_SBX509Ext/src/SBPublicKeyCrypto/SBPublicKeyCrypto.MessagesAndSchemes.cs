/*
 * Holds the shared error-message texts and algorithm-scheme identifiers for the public-key crypto
 * code. The class has a private constructor, so it is never instantiated and serves only as a
 * static container.
 */
using SBSharedResource;
using SBTypes;
using SBUtils;

namespace SBPublicKeyCrypto
{
    /// <summary>
    /// Static-only container; the private constructor prevents instances.
    /// </summary>
    public sealed class __Global
    {
        internal const string SUnsupportedOperation = "Unsupported operation";
        internal const string SBufferTooSmall = "Output buffer is too small";
        internal const string SInternalError = "Internal error";
        /// <summary>
        /// Format templates with a single placeholder; pass one argument, such as an algorithm name
        /// or number.
        /// </summary>
        internal const string SUnsupportedAlgorithm = "Unsupported algorithm: {0}";
        internal const string SUnsupportedAlgorithmInt = "Unsupported algorithm: {0}";
        internal const string SNotASigningAlgorithm = "Algorithm does not support signing";
        internal const string SInvalidPEM = "Invalid PEM data";
        internal const string SPEMWriteError = "PEM write error";
        internal const string SInvalidKeyMaterialType = "Invalid key material type";
        internal const string SInvalidPassphrase = "Invalid passphrase";
        internal const string SInputTooLong = "Input is too long";
        internal const string SPublicKeyNotFound = "Public key not found";
        internal const string SSecretKeyNotFound = "Secret key not found";
        internal const string SBadKeyMaterial = "Bad key material";
        internal const string SOnlyDetachedSigningSupported = "Only detached signatures are supported";
        internal const string SInvalidBase64Encoding = "Invalid Base64 encoding";
        internal const string SUnsupportedKeyMaterial = "Unsupported key material";
        internal const string SAsyncOperationFailed = "Async operation failed";
        internal const string SAsyncOperationPending = "Async operation pending";
        internal const string SNoAsyncOperationPending = "No async operation pending";
        internal const string SIncorrectFunctionCall = "Incorrect function call";
        /// <summary>
        /// Scheme identifiers as byte buffers. Their texts match the pkcs#1, oaep and pss values
        /// documented for the ALGORITHM_SCHEME context property.
        /// </summary>
        internal static readonly TBufferTypeConst SB_ALGSCHEME_PKCS1 = (TBufferTypeConst)"pkcs#1";
        internal static readonly TBufferTypeConst SB_ALGSCHEME_OAEP = (TBufferTypeConst)"oaep";
        internal static readonly TBufferTypeConst SB_ALGSCHEME_PSS = (TBufferTypeConst)"pss";

        private __Global()
        {
        }
    }
}
