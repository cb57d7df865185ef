namespace SBSymmetricCrypto
{
	/// <summary>
	/// Padding of the last block of a symmetric cipher.
	/// </summary>
	public enum TSBSymmetricCipherPadding
	{
		cpNone,
		cpPKCS5,
		cpPKCS7
	}
}
