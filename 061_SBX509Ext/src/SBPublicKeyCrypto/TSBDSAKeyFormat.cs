namespace SBPublicKeyCrypto
{
	/// <summary>
	/// The DSA key format.
	/// </summary>
	public enum TSBDSAKeyFormat
	{
		dsaFIPS
	}
}
