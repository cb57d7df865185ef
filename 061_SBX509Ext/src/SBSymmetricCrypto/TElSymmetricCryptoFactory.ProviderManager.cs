namespace SBSymmetricCrypto
{
	public partial class TElSymmetricCryptoFactory
	{
		/// <summary>
		/// Takes its provider from a provider manager: the manager's symmetric-key provider.
		/// </summary>
		public SBCryptoProv.TElCustomCryptoProviderManager CryptoProviderManager
		{
			get { return FCryptoProviderManager; }
			set
			{
				FCryptoProviderManager = value;
				SBCryptoProvManager.TElCryptoProviderManager m = value as SBCryptoProvManager.TElCryptoProviderManager;
				if (m != null && m.SymmetricKeyCryptoProvider != null)
					CryptoProvider = m.SymmetricKeyCryptoProvider;
			}
		}

		SBCryptoProv.TElCustomCryptoProviderManager FCryptoProviderManager;
	}
}
