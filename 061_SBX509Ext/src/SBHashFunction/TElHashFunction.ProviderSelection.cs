namespace SBHashFunction {
using SBCryptoProv;
using System.IO;

/// <summary>
/// The members of TElHashFunction that the PDF and DC units call.
/// </summary>
public partial class TElHashFunction {
    /// <summary>
    /// The provider given wins; else the manager's provider for the algorithm; else the default.
    /// </summary>
    public TElHashFunction(int Algorithm, TElCPParameters Params, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) {
        if (CryptoProvider != null)
            FCryptoProvider = CryptoProvider;
        else if (Manager != null)
            FCryptoProvider = Manager.GetSuitableProvider(Algorithm, 0);
        else
            FCryptoProvider = SBCryptoProvDefault.__Global.DefaultCryptoProvider();
        FKey = null;
        FContext = FCryptoProvider.HashInit(Algorithm, (TElCustomCryptoKey)null, Params, null, null);
        FDisposed = false;
    }

    public void UpdateStream(Stream Stream, long Count) {
        Update(Stream, Count);
    }

    public static int GetDigestSizeBits(int Algorithm, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) {
        if (CryptoProvider == null && Manager != null)
            CryptoProvider = Manager.GetSuitableProvider(Algorithm, 0);
        return GetDigestSizeBits(Algorithm, CryptoProvider);
    }
}
}
