namespace SBPublicKeyCrypto
{
	public partial class TElDSAKeyMaterial
	{
		/// <summary>
		/// With no provider given, the one the manager picks for DSA.
		/// </summary>
		public TElDSAKeyMaterial(SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov)
			: this(Prov ?? ((Manager != null) ? Manager.GetSuitableProvider(0x7402, 0) : null))
		{
		}
	}
}
