namespace SBPublicKeyCrypto
{
	public partial class TElRSAPublicKeyCrypto
	{
		/// <summary>
		/// The constructor the binary office signature handler calls: the OID fixes the type, and
		/// with no provider given the manager's provider for RSA is used.
		/// </summary>
		public TElRSAPublicKeyCrypto(byte[] OID, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			: this(OID, (CryptoProvider == null && Manager != null) ? Manager.GetSuitableProvider(0x7401 /* SB_ALGORITHM_PK_RSA */, 0) : CryptoProvider)
		{
		}
	}
}
