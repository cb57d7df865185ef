namespace SBJWCrypto
{
	/// <summary>
	/// The use of a JSON Web Key (the use member).
	/// </summary>
	public enum TSBJWKeyUse
	{
		jwuseUnknown,
		jwuseSignature,
		jwuseEncryption
	}
}
