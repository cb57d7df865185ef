using SBCryptoProv;

namespace SBPublicKeyCrypto
{
	public partial class TElRSAKeyMaterial
	{
		/// <summary>
		/// With no provider given, the one the manager picks for RSA.
		/// </summary>
		public TElRSAKeyMaterial(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
			: this(Prov ?? ((Manager != null) ? Manager.GetSuitableProvider(29697, 0) : null)) // SB_ALGORITHM_PK_RSA
		{
		}
	}
}
