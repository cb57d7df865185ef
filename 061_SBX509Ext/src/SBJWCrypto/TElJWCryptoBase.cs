using SBUtils;
using SBCryptoProv;

namespace SBJWCrypto
{
	/// <summary>
	/// The common base of the JOSE classes: the crypto-provider manager their keys are made with
	/// (null for the default one).
	/// </summary>
	public class TElJWCryptoBase : TSBDisposableBase
	{
		protected internal TElCustomCryptoProviderManager FCryptoProviderManager;

		protected internal TElCustomCryptoProviderManager GetCPM()
		{
			return FCryptoProviderManager;
		}

		public TElCustomCryptoProviderManager CryptoProviderManager
		{
			get { return FCryptoProviderManager; }
			set { FCryptoProviderManager = value; }
		}
	}
}
