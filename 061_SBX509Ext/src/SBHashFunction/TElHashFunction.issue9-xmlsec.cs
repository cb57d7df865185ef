namespace SBHashFunction {
using SBCryptoProv;
using System;
using System.IO;

public partial class TElHashFunction {
    /// <summary>
    /// A provider given wins; else the manager picks one that hashes Algorithm; else the default.
    /// </summary>
    public TElHashFunction(int Algorithm, TElCPParameters Params, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
        : this(CryptoProvider ?? ((Manager != null) ? Manager.GetSuitableProvider(7, Algorithm, 0, null, Params) : null)) {
        FKey = null;
        FContext = FCryptoProvider.HashInit(Algorithm, (TElCustomCryptoKey)null, Params, null, null);
    }

    /// <summary>
    /// An HMAC over the key's own provider, unless a provider is given.
    /// </summary>
    public TElHashFunction(int Algorithm, TElHMACKeyMaterial Key, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
        : this(CryptoProvider ?? Key.CryptoProvider) {
        FKey = Key;
        FContext = FCryptoProvider.HashInit(Algorithm, FKey.FKey, null, null, null);
    }

    public void UpdateStream(Stream Stream, long Count) {
        Update(Stream, Count);
    }

    public static byte[] Hash(int Algorithm, byte[] Buffer, int StartIndex, int Count) {
        using (TElHashFunction HashFunction = new TElHashFunction(Algorithm, (TElCustomCryptoProvider)null)) {
            HashFunction.Update(Buffer, StartIndex, Count);
            return HashFunction.Finish();
        }
    }
}
}
