namespace SBSymmetricCrypto
{
	public partial class TElSymmetricKeyMaterial
	{
		/// <summary>
		/// With no provider given, the one the manager picks for symmetric keys.
		/// </summary>
		public TElSymmetricKeyMaterial(SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov)
			: this(Prov ?? ((Manager != null) ? Manager.GetSuitableProvider(28706, 0) : null))
		{
		}
	}
}
