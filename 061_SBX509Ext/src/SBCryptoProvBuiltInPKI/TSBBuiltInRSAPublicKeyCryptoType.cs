namespace SBCryptoProvBuiltInPKI
{
	/// <summary>
	/// RSA scheme of the built-in RSA crypto: PKCS#1 v1.5, OAEP, PSS, or SSL3 (the MD5 and SHA-1
	/// hashes signed with no algorithm prefix).
	/// </summary>
	public enum TSBBuiltInRSAPublicKeyCryptoType
	{
		rsapktPKCS1,
		rsapktOAEP,
		rsapktPSS,
		rsapktSSL3
	}
}
