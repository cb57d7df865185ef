namespace SBSymmetricCrypto
{
	/// <summary>
	/// Cipher mode of a symmetric crypto object; cmDefault leaves the choice to the algorithm.
	/// </summary>
	public enum TSBSymmetricCryptoMode
	{
		cmDefault,
		cmECB,
		cmCBC,
		cmCTR,
		cmCFB8
	}
}
