using System.Runtime.InteropServices;
using SBSymmetricCrypto;
using SBUtils;
using System.Runtime.CompilerServices;
#pragma warning disable 1634, 1691
namespace SBSymmetricCrypto
{
	using System.Runtime.InteropServices;

	using SBUtils;

    /// <summary>
    /// Shared constants and conversion helpers for symmetric crypto.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class __Global
    {
		/// <summary>
		/// Size of a buffer used during stream encryption or decryption.
		/// </summary>
		internal const int SYMMETRIC_BLOCK_SIZE = 16384;

	    /// <summary>
		/// The default symmetric encryption or decryption mode.
		/// </summary>
		internal const TSBSymmetricCryptoMode SYMMETRIC_DEFAULT_MODE = TSBSymmetricCryptoMode.cmCBC;

		/// <summary>
		/// Message strings; the {0} ones are filled by String.Format.
		/// </summary>
		internal const string SOutputBufferTooSmall = "Output buffer too small";
		internal const string SUnsupportedAlgorithm = "Unsupported algorithm {0}";
        internal const string SCryptoProviderError = "Crypto provider error {0}";
	    internal const string SUseAnotherConstructor = "This constructor is pure virtual, please use another one";
        internal const string SInternalException = "Internal exception";
        internal const string SInvalidKeyFormat = "Invalid key format";

        // crypto provider mode and padding values
        private const int SB_MODE_VALUE_DEFAULT = 0;
        /// <summary>
        /// Provider-side mode numbers; the two converters below must stay inverse for the listed
        /// modes.
        /// </summary>
        private const int SB_MODE_VALUE_ECB = 1;
        private const int SB_MODE_VALUE_CBC = 2;
        private const int SB_MODE_VALUE_CFB = 3;
        private const int SB_MODE_VALUE_CTR = 4;
        /// <summary>
        /// Provider-side padding numbers; everything except PKCS5 maps to none.
        /// </summary>
        private const int SB_PADDING_VALUE_NONE = 0;
        private const int SB_PADDING_VALUE_PKCS5 = 1;

        /// <summary>
        /// Converts the symmetric crypto mode to the crypto provider one.
        /// </summary>
        /// <param name="Value">The mode to convert.</param>
        /// <returns>Converted mode.</returns>
        internal static int ConvertSymmetricCryptoMode(TSBSymmetricCryptoMode Value)
        {
            // Modes not listed map to the provider default, so the mapping loses them on the way
            // back.
            switch (Value)
            {
                case TSBSymmetricCryptoMode.cmECB:
                    return SB_MODE_VALUE_ECB;
                case TSBSymmetricCryptoMode.cmCBC:
                    return SB_MODE_VALUE_CBC;
                case TSBSymmetricCryptoMode.cmCTR:
                    return SB_MODE_VALUE_CTR;
                // CFB8 is the only CFB variant the provider value stands for.
                case TSBSymmetricCryptoMode.cmCFB8:
                    return SB_MODE_VALUE_CFB;
                default:
                    return SB_MODE_VALUE_DEFAULT;
            };
        }

        /// <summary>
        /// Converts the symmetric crypto mode from the crypto provider one.
        /// </summary>
        /// <param name="Value">The mode to convert.</param>
        /// <returns>Converted mode.</returns>
        internal static TSBSymmetricCryptoMode ConvertSymmetricCryptoMode(int Value)
        {
            // Unknown provider values become cmDefault instead of throwing.
            switch (Value)
            {
                case SB_MODE_VALUE_ECB:
                    return TSBSymmetricCryptoMode.cmECB;
                case SB_MODE_VALUE_CBC:
                    return TSBSymmetricCryptoMode.cmCBC;
                case SB_MODE_VALUE_CTR:
                    return TSBSymmetricCryptoMode.cmCTR;
                case SB_MODE_VALUE_CFB:
                    return TSBSymmetricCryptoMode.cmCFB8;
                default:
                    return TSBSymmetricCryptoMode.cmDefault;
            }
        }

        /// <summary>
        /// Converts the symmetric cipher padding to the crypto provider one.
        /// </summary>
        /// <param name="Padding">The padding to convert.</param>
        /// <returns>Converted padding.</returns>
        internal static int ConvertSymmetricCipherPadding(TSBSymmetricCipherPadding Padding)
        {
            // PKCS7 is PKCS5's padding to the cipher's block size, which the providers apply; any
            // other padding is sent as none.
            switch (Padding)
            {
                case TSBSymmetricCipherPadding.cpPKCS7:
                case TSBSymmetricCipherPadding.cpPKCS5:
                    return SB_PADDING_VALUE_PKCS5;
                default:
                    return SB_PADDING_VALUE_NONE;
            }
        }

        /// <summary>
        /// Converts the symmetric cipher padding from the crypto provider one.
        /// </summary>
        /// <param name="Padding">The padding to convert.</param>
        /// <returns>Converted padding.</returns>
        internal static TSBSymmetricCipherPadding ConvertSymmetricCipherPadding(int Padding)
        {
            // Unknown values become cpNone.
            switch (Padding)
            {
                case SB_PADDING_VALUE_PKCS5:
                    return TSBSymmetricCipherPadding.cpPKCS5;
                default:
                    return TSBSymmetricCipherPadding.cpNone;
            }
        }

		// WinCAPI constants
		internal static readonly TBufferTypeConst CALG_RSA_KEYX_ID = (TBufferTypeConst)"\x0\xa4\x0\x0";
		/// <summary>
		/// Byte-string ids kept as given; they are compared as raw buffers.
		/// </summary>
		internal static readonly TBufferTypeConst CALG_DES_ID = (TBufferTypeConst)"\x1\x66\x0\x0";
		internal static readonly TBufferTypeConst CALG_3DES_ID = (TBufferTypeConst)"\x3\x66\x0\x0";
		internal static readonly TBufferTypeConst CALG_RC2_ID = (TBufferTypeConst)"\x2\x66\x0\x0";
		internal static readonly TBufferTypeConst CALG_RC4_ID = (TBufferTypeConst)"\x1\x68\x0\x0";
        internal static readonly TBufferTypeConst CALG_AES_128_ID = (TBufferTypeConst)"\xe\x66\x0\x0";
        internal static readonly TBufferTypeConst CALG_AES_192_ID = (TBufferTypeConst)"\xf\x66\x0\x0";
        internal static readonly TBufferTypeConst CALG_AES_256_ID = (TBufferTypeConst)"\x10\x66\x0\x0";
        internal static readonly TBufferTypeConst CALG_AES_ID = (TBufferTypeConst)"\x11\x66\x0\x0";
		internal static readonly TBufferTypeConst BLOB_ID_AND_RESERVED = (TBufferTypeConst)"\x1\x2\x0\x0";
	}
}
