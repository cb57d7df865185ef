namespace SBHashFunction {
using SBCryptoProv;

public partial class TElHashFunction {
    /// <summary>
    /// An HMAC over the key's own provider, unless a provider is given.
    /// </summary>
    public TElHashFunction(int Algorithm, TElHMACKeyMaterial Key, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
        : this(CryptoProvider ?? Key.CryptoProvider) {
        FKey = Key;
        FContext = FCryptoProvider.HashInit(Algorithm, FKey.FKey, null, null, null);
    }
}
}
