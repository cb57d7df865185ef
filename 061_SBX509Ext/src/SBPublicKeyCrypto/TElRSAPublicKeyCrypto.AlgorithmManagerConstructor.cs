namespace SBPublicKeyCrypto
{
	/// <summary>
	/// The constructor of TElRSAPublicKeyCrypto that the PDF security handler calls: the provider
	/// given wins, else the manager's provider for RSA.
	/// </summary>
	public partial class TElRSAPublicKeyCrypto
	{
		public TElRSAPublicKeyCrypto(int Alg, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			: this(Alg, (CryptoProvider == null && Manager != null) ? Manager.GetSuitableProvider(0x7401 /* SB_ALGORITHM_PK_RSA */, 0) : CryptoProvider)
		{
		}
	}
}
