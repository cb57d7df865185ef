namespace SBCryptoProvManager
{
	/// <summary>
	/// The process-wide crypto-provider manager that providers fall back on.
	/// </summary>
	public sealed partial class __Global
	{
		static TElCryptoProviderManager FManager;

		public static TElCryptoProviderManager DefaultCryptoProviderManager()
		{
			lock (typeof(TElCryptoProviderManager))
			{
				if (FManager == null)
				{
					FManager = new TElCryptoProviderManager();
					SBUtils.__Global.RegisterGlobalObject(FManager);
				}
				return FManager;
			}
		}

		public static TElCryptoProviderManager CryptoProviderManager()
		{
			return DefaultCryptoProviderManager();
		}
	}
}
