namespace SBJWCrypto
{
	/// <summary>
	/// The kind of a JOSE compact serialization, by its number of parts: a signed object (JWS)
	/// has three, an encrypted one (JWE) five.
	/// </summary>
	public enum TJWCompactSerialization
	{
		cstNone = 0,
		cstSigned = 3,
		cstEncrypted = 5
	}
}
