namespace SBCryptoProvBuiltInSym
{
	/// <summary>
	/// Cipher mode of the built-in symmetric ciphers.
	/// </summary>
	public enum TSBBuiltInSymmetricCryptoMode
	{
		cmDefault,
		cmECB,
		cmCBC,
		cmCTR,
		cmCFB8
	}
}
