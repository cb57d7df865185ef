namespace SBPublicKeyCrypto
{
	/// <summary>
	/// The Diffie-Hellman key format.
	/// </summary>
	public enum TSBDHKeyFormat
	{
		dhRaw
	}
}
