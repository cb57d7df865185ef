namespace SBCryptoProvCard
{
	/// <summary>
	/// The operation a smart card crypto context was started for.
	/// </summary>
	public enum TSBSmartCardCryptoContextOperation
	{
		sccoEncrypt,
		sccoDecrypt,
		sccoSignDetached,
		sccoVerifyDetached,
		sccoHash
	}
}
