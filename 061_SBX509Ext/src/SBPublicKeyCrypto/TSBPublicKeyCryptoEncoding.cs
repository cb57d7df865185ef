namespace SBPublicKeyCrypto
{
	/// <summary>
	/// Encoding of the input or output of a public key crypto object.
	/// </summary>
	public enum TSBPublicKeyCryptoEncoding
	{
		pkeBinary,
		pkeBase64
	}
}
