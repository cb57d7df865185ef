namespace SBPublicKeyCrypto
{
	/// <summary>
	/// The RSA scheme used for encryption and signing.
	/// </summary>
	public enum TSBRSAPublicKeyCryptoType
	{
		rsapktPKCS1,
		rsapktOAEP,
		rsapktPSS,
		rsapktSSL3
	}
}
