namespace SBCryptoProvBuiltInSym
{
	/// <summary>
	/// Padding of the built-in symmetric ciphers.
	/// </summary>
	public enum TSBBuiltInSymmetricCipherPadding
	{
		cpNone,
		cpPKCS5
	}
}
