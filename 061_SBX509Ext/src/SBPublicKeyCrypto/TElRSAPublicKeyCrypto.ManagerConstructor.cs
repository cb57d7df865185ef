namespace SBPublicKeyCrypto
{
	public partial class TElRSAPublicKeyCrypto
	{
		/// <summary>
		/// With no provider given, the one the manager picks for RSA.
		/// </summary>
		public TElRSAPublicKeyCrypto(SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov)
			: this(Prov ?? ((Manager != null) ? Manager.GetSuitableProvider(0x7401, 0) : null))
		{
		}
	}
}
