namespace SBCryptoProvCard
{
	/// <summary>
	/// What a smart card crypto context wraps.
	/// </summary>
	public enum TSBSmartCardCryptoContextType
	{
		scctUndefined,
		scctSymCrypto,
		scctPKICrypto,
		scctHash,
		scctHMAC
	}
}
