namespace SBPublicKeyCrypto
{
	/// <summary>
	/// The RSA scheme a key is marked for.
	/// </summary>
	public enum TSBRSAKeyFormat
	{
		rsaPKCS1,
		rsaOAEP,
		rsaPSS
	}
}
