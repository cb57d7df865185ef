namespace SBCryptoProv
{
	public partial class TElCustomCryptoProviderOptions
	{
		protected internal bool FAutoGenerateKeyIDs;

		/// <summary>
		/// Whether a key container gives a new key a random ID when the caller names none.
		/// </summary>
		public bool AutoGenerateKeyIDs { get { return FAutoGenerateKeyIDs; } set { FAutoGenerateKeyIDs = value; } }
	}
}
