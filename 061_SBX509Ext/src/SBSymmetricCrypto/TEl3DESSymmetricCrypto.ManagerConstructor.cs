namespace SBSymmetricCrypto
{
	public partial class TEl3DESSymmetricCrypto
	{
		/// <summary>
		/// With no provider given, the one the manager picks for the algorithm.
		/// </summary>
		public TEl3DESSymmetricCrypto(int AlgID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov)
			: this(AlgID, Mode, Prov ?? ((Manager != null) ? Manager.GetSuitableProvider(AlgID, 0) : null))
		{
		}
	}
}
