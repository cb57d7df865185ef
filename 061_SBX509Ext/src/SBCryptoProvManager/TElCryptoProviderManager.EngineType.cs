namespace SBCryptoProvManager
{
	/// <summary>
	/// The kind of crypto engine the providers form: the default one, or a FIPS-validated one.
	/// </summary>
	public enum TSBCryptoEngineType
	{
		cetDefault,
		cetFIPS
	}

	public partial class TElCryptoProviderManager
	{
		/// <summary>
		/// The engine of the providers; no FIPS-validated provider is among them here.
		/// </summary>
		public TSBCryptoEngineType EngineType
		{
			get { return TSBCryptoEngineType.cetDefault; }
		}
	}
}
