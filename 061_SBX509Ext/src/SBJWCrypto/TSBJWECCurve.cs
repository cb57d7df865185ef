namespace SBJWCrypto
{
	/// <summary>
	/// A curve of an elliptic curve JSON Web Key.
	/// </summary>
	public enum TSBJWECCurve
	{
		jwecUnknown,
		jwecP256,
		jwecP384,
		jwecP521
	}
}
