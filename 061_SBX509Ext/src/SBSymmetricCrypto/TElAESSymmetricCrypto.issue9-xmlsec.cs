namespace SBSymmetricCrypto
{
	public partial class TElAESSymmetricCrypto
	{
		/// <summary>
		/// With no provider given, the one the manager picks for the algorithm.
		/// </summary>
		public TElAESSymmetricCrypto(int AlgID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov)
			: this(AlgID, Mode, Prov ?? ((Manager != null) ? Manager.GetSuitableProvider(AlgID, 0) : null))
		{
		}
	}
}
