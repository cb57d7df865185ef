/*
 * Keeps one lazily created, process-wide crypto provider whose class comes from a stored
 * metaclass, which is the built-in provider by default. DefaultCryptoProvider builds the provider
 * on its first call, and SetDefaultCryptoProviderType swaps the metaclass and drops the cached
 * provider.
 */
using System.Runtime.InteropServices;
using SBRSA;
using SBDSA;
using SBSHA;
using SBRIPEMD;
using SBUtils;
using SBRC2;
using SBRC4;
using SBDES;
using SBConstants;
using SBCryptoProv;
using SBCryptoProvBuiltIn;

namespace SBCryptoProvDefault
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public sealed class __Global
    {
        private __Global() {}

        internal static TElCustomCryptoProvider DefCryptoProv = null;
        internal static TElCustomCryptoProvider.MetaClass DefCryptoProvType = TElBuiltInCryptoProvider.MetaClass.Instance;

        public static TElCustomCryptoProvider DefaultCryptoProvider() {
            if (DefCryptoProv == null)
                DefCryptoProv = (TElCustomCryptoProvider)(DefCryptoProvType.@new());
            return DefCryptoProv;
        }

        public static TElCustomCryptoProvider CreateDefaultCryptoProviderInstance() {
            // Unlike DefaultCryptoProvider, this ignores both the configured type and the cache
            // and returns a new built-in provider on each call.
            return new TElBuiltInCryptoProvider();
        }

        // Sets the crypto provider's type used in calls to DefaultCryptoProvider
        public static void SetDefaultCryptoProviderType(TElCustomCryptoProvider.MetaClass Value) {
            DefCryptoProvType = Value;
            // Clearing the cache makes the new type take effect, because without it the next call
            // would return the old instance.
            DefCryptoProv = null;
        }
    }
}
