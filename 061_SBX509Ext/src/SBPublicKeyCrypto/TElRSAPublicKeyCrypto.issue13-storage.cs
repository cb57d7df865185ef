namespace SBPublicKeyCrypto
{
	public partial class TElRSAPublicKeyCrypto
	{
		/// <summary>Alg as in the two-argument form; the key material brings its own provider, so Manager is not consulted.</summary>
		public TElRSAPublicKeyCrypto(int Alg, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : this(Alg, CryptoProvider)
		{
		}
	}
}
