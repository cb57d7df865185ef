namespace SBPublicKeyCrypto {

/// <summary>
/// The constructor of TElRSAKeyMaterial that the PDF security handler calls: the provider given
/// wins, else the manager's provider for RSA.
/// </summary>
public partial class TElRSAKeyMaterial
{
	public TElRSAKeyMaterial(SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov)
		: this((Prov == null && Manager != null) ? Manager.GetSuitableProvider(0x7401 /* SB_ALGORITHM_PK_RSA */, 0) : Prov)
	{
	}
}
}
