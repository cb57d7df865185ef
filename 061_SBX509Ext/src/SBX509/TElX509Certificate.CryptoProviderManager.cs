namespace SBX509
{
	public partial class TElX509Certificate
	{
		private SBCryptoProv.TElCustomCryptoProviderManager FCryptoProviderManager;

		public SBCryptoProv.TElCustomCryptoProviderManager CryptoProviderManager
		{
			get { return FCryptoProviderManager; }
			set { FCryptoProviderManager = value; }
		}
	}
}
