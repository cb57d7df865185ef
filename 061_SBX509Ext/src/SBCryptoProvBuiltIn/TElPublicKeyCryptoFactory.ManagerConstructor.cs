using SBCryptoProv;

namespace SBPublicKeyCrypto
{
	public partial class TElPublicKeyCryptoFactory
	{
		/// <summary>
		/// With no provider given, the one the manager picks for RSA.
		/// </summary>
		public TElPublicKeyCryptoFactory(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
			: this(CryptoProvider ?? ((Manager != null) ? Manager.GetSuitableProvider(29697, 0) : null)) // SB_ALGORITHM_PK_RSA
		{
		}
	}
}
