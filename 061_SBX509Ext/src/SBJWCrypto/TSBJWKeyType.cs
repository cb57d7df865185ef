namespace SBJWCrypto
{
	/// <summary>
	/// The type of a JSON Web Key (the kty member).
	/// </summary>
	public enum TSBJWKeyType
	{
		jwkUnknown,
		jwkEllipticCurve,
		jwkRSA,
		jwkOctetSequence
	}
}
