namespace SBJWCrypto
{
	/// <summary>
	/// A key management algorithm of JSON Web Encryption.
	/// </summary>
	public enum TSBJWKeyAlgorithm
	{
		jwkalUnknown,
		jwkalRSA_OAEP,
		jwkalA128KW,
		jwkalA192KW,
		jwkalA256KW,
		jwkalECDH_ES_A128KW,
		jwkalECDH_ES_A192KW,
		jwkalECDH_ES_A256KW
	}
}
