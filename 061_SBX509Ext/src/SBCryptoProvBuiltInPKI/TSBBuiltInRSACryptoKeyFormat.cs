namespace SBCryptoProvBuiltInPKI
{
	/// <summary>
	/// The RSA scheme of a built-in RSA key.
	/// </summary>
	public enum TSBBuiltInRSACryptoKeyFormat
	{
		rsaPKCS1,
		rsaOAEP,
		rsaPSS
	}
}
