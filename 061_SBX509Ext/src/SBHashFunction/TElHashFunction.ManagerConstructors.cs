namespace SBHashFunction {
using SBCryptoProv;

public partial class TElHashFunction {
    /// <summary>A hash over the manager's provider for the algorithm (the office handlers' form).</summary>
    public TElHashFunction(int Algorithm, TElCPParameters Params, TElCustomCryptoProviderManager Manager)
        : this(Algorithm, Params, Manager, null) {
    }

    /// <summary>An HMAC with Key (the office handlers' form).</summary>
    public TElHashFunction(int Algorithm, TElHMACKeyMaterial Key, TElCustomCryptoProviderManager Manager)
        : this(Algorithm, Key, Manager, null) {
    }
}
}
