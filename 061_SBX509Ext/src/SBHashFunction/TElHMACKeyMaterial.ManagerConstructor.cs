namespace SBHashFunction
{
	public partial class TElHMACKeyMaterial
	{
		/// <summary>
		/// With no provider given, the one the manager picks for HMAC keys.
		/// </summary>
		public TElHMACKeyMaterial(SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov)
			: this(Prov ?? ((Manager != null) ? Manager.GetSuitableProvider(29448, 0) : null))
		{
		}
	}
}
