namespace SBPublicKeyCrypto
{
	/// <summary>
	/// How a secret key is stored: raw key blob or PKCS#8.
	/// </summary>
	public enum TSBKeyStoreFormat
	{
		ksfRaw,
		ksfPKCS8
	}
}
