namespace SBPublicKeyCrypto
{
	/// <summary>
	/// The Diffie-Hellman scheme.
	/// </summary>
	public enum TSBDHPublicKeyCryptoType
	{
		dhpktRaw
	}
}
