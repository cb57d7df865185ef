namespace SBJWCrypto
{
	/// <summary>
	/// A signature or MAC algorithm of JSON Web Signature.
	/// </summary>
	public enum TSBJWSignAlgorithm
	{
		jwsalUnknown,
		jwsalHS256,
		jwsalHS384,
		jwsalHS512,
		jwsalRS256,
		jwsalES256,
		jwsalES384,
		jwsalES512
	}
}
