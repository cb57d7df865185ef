namespace SBSymmetricCrypto
{
	public partial class TElSymmetricCryptoFactory
	{
		private SBCryptoProv.TElCustomCryptoProviderManager FCryptoProviderManager;

		/// <summary>The caller's provider manager, kept with the factory; the ciphers come from CryptoProvider or the default provider.</summary>
		public SBCryptoProv.TElCustomCryptoProviderManager CryptoProviderManager
		{
			get { return FCryptoProviderManager; }
			set { FCryptoProviderManager = value; }
		}
	}
}
