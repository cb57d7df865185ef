/*
 * Provides namespace-wide helpers for the PKCS#11 provider. These are lazily created shared
 * instances of the crypto provider and of the EC parameter directory, scheme and key-format name
 * constants, and two routines that strip leading zero bytes from byte buffers.
 */
using System;
using System.Linq;
using SBPKCS7;
using SBConstants;
using SBRDN;
using SBX509;
using SBPKCS10;
using SBX509Ext;
using SBCRL;
using SBUtils;
using SBRSA;
using SBCryptoProv;

namespace SBCryptoProvPKCS11
{
    public class __Global
    {
        internal static TElCustomCryptoProvider PKCS11CryptoProv;

        internal const string SModuleNotFound = "PKCS#11 module not found";

        internal const string SSessionNotFound = "PKCS#11 session not found";

        internal const string SProviderRequiresElevatedPermissions = "TElPKCS11CryptoProvider requires elevated permissions";

        public static TElCustomCryptoProvider PKCS11CryptoProvider()
        {
            // The provider is created on the first call only and is also registered through
            // RegisterGlobalObject; later calls return the same object.
            if (PKCS11CryptoProv == null)
            {
                PKCS11CryptoProv = new TElPKCS11CryptoProvider();
                SBUtils.__Global.RegisterGlobalObject(PKCS11CryptoProv);
            }

            return PKCS11CryptoProv;
        }

        public static readonly SBConstants.TByteArrayConst SB_ALGSCHEME_PKCS1 = "pkcs#1";

        public static readonly SBConstants.TByteArrayConst SB_ALGSCHEME_OAEP = "oaep";

        public static readonly SBConstants.TByteArrayConst SB_ALGSCHEME_PSS = "pss";

        public static SBConstants.TByteArrayConst SB_KEYPROP_RSA_KEYFORMAT_PKCS1 = "pkcs#1";

        internal static TElPKCS11ECParamsDirectory G_PKCS11ECParamsDirectory;

        internal static TElPKCS11ECParamsDirectory PKCS11ECParamsDirectory()
        {
            // Uses the same lazy pattern as the provider, but this object is not passed to
            // RegisterGlobalObject.
            if (G_PKCS11ECParamsDirectory == null)
            {
                G_PKCS11ECParamsDirectory = new TElPKCS11ECParamsDirectory();
            }

            return G_PKCS11ECParamsDirectory;
        }

        /// <summary>
        /// Truncate any leading zeros from the first Size bytes of the buffer
        /// </summary>
        internal static byte[] TruncateZeros(byte[] Buffer, int Size)
        {
            int I = 0;
            while ((I <= Size - 1) && (Buffer[I] == 0))
            {
                I++;
            }

            return SBUtils.__Global.CloneArray(Buffer, I, Size - I + 0);
        }

        /// <summary>
        /// Remove leading zeros from the number
        /// </summary>
        internal static byte[] TrimParam(byte[] Par)
        {
            int I = 0;
            while ((I < SBUtils.__Global.Length(Par)) && (Par[I] == 0))
                I++;
            byte[] Result = SBUtils.__Global.Copy(Par, I, SBUtils.__Global.Length(Par) - I);
            // An all-zero input would otherwise leave nothing, so one zero byte is kept. For
            // example, [0,0,0] becomes [0] while [0,1,2] becomes [1,2]. Unlike TruncateZeros, the
            // result here is padded back to at least one byte.
            if (SBUtils.__Global.Length(Result) == 0)
            {
                SBUtils.__Global.SetLength(ref Result, 1);
                Result[0] = 0;
            }

            return Result;
        }

    };
}
