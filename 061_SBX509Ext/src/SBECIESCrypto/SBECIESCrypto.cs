/*
 * Holds the shared settings for the ECIES crypto code. SYMMETRIC_BLOCK_SIZE is a fixed chunk size,
 * and three public arrays list the numeric algorithm identifiers accepted for encryption, hashing
 * and MAC. The internal strings are message templates; those with {0} take one argument, such as
 * the rejected algorithm's identifier. Unit only inherits these members and adds nothing.
 */
using SBUtils;
using SBTypes;
using SBConstants;
using SBStrUtils;
using SBSymmetricCrypto;
using SBCryptoProv;
using SBASN1;
using SBASN1Tree;
using SBCustomCertStorage;
using SBHMAC;
using SBRandom;
using SBStreams;

namespace SBECIESCrypto
{
    public class __Global
    {

        internal const int SYMMETRIC_BLOCK_SIZE = 16384;

        public static readonly int[] SB_ENC_ALGORITHMS = { 28675, 28677, 28678, 28679 };

        public static readonly int[] SB_HASH_ALGORITHMS = { 28929, 28932, 28933, 28934, 28935 };

        public static readonly int[] SB_MAC_ALGORITHMS = { 29441, 29442, 29443, 29444, 29445, 29447 };

        internal const string SOutputBufferTooSmall = "Output buffer too small";
        internal const string SUnsupportedEncAlgorithm = "Unsupported encryption algorithm {0}";
        internal const string SUnsupportedHashAlgorithm = "Unsupported hash algorithm {0}";
        internal const string SUnsupportedMACAlgorithm = "Unsupported MAC algorithm {0}";
        internal const string SCryptoProviderError = "Crypto provider error {0}";
        internal const string SCryptoAlreadyInitialized = "Symmetric crypto is already initialized";
        internal const string SInternalException = "Internal exception";
        internal const string SInvalidKeyFormat = "Invalid key format";
        internal const string SKeyMaterialIsNotSet = "Key material is not set";
        internal const string SWrongIVLength = "Wrong IV length";
        internal const string SWrongMAC = "Wrong MAC value";

        public __Global()
        {
        }

    }

    public class Unit : __Global
    {
        public Unit()
        {
        }
    }
}
