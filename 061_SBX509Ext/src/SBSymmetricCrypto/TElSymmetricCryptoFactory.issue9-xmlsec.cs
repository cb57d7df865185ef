namespace SBSymmetricCrypto
{
	public partial class TElSymmetricCryptoFactory
	{
		private SBCryptoProv.TElCustomCryptoProviderManager FCryptoProviderManager;

		public SBCryptoProv.TElCustomCryptoProviderManager CryptoProviderManager
		{
			get { return FCryptoProviderManager; }
			set { FCryptoProviderManager = value; }
		}
	}
}
