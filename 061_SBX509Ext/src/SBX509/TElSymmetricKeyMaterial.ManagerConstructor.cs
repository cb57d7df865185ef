namespace SBSymmetricCrypto
{
	public partial class TElSymmetricKeyMaterial
	{
		/// <summary>
		/// A key made by Prov or, with none, by the symmetric-key provider of Manager.
		/// </summary>
		public TElSymmetricKeyMaterial(SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov)
			: this(Prov ?? ((Manager as SBCryptoProvManager.TElCryptoProviderManager) != null ? ((SBCryptoProvManager.TElCryptoProviderManager)Manager).SymmetricKeyCryptoProvider : null))
		{
		}
	}
}
