namespace SBPublicKeyCrypto
{
	public partial class TElDSAPublicKeyCrypto
	{
		/// <summary>
		/// With no provider given, the one the manager picks for DSA.
		/// </summary>
		public TElDSAPublicKeyCrypto(int Alg, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov)
			: this(Alg, Prov ?? ((Manager != null) ? Manager.GetSuitableProvider(0x7402, 0) : null))
		{
		}
	}
}
