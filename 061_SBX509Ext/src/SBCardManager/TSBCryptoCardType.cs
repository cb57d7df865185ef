namespace SBCardCommon
{
	/// <summary>
	/// The kind of card found in a reader.
	/// </summary>
	public enum TSBCryptoCardType
	{
		ctUnknown,
		ctPIV
	}
}
