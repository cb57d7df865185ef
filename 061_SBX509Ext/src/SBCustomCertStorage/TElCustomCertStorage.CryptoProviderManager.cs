namespace SBCustomCertStorage
{
	public partial class TElCustomCertStorage
	{
		private SBCryptoProv.TElCustomCryptoProviderManager FCryptoProviderManager;

		public SBCryptoProv.TElCustomCryptoProviderManager CryptoProviderManager
		{
			get { return FCryptoProviderManager; }
			set { FCryptoProviderManager = value; }
		}
	}
}
