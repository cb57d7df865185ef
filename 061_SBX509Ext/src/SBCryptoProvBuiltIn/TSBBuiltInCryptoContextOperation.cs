namespace SBCryptoProvBuiltIn
{
	/// <summary>
	/// The operation a built-in crypto context was started for.
	/// </summary>
	public enum TSBBuiltInCryptoContextOperation
	{
		ccoUndefined,
		ccoEncrypt,
		ccoDecrypt,
		ccoSign,
		ccoSignDetached,
		ccoVerify,
		ccoVerifyDetached,
		ccoHash
	}
}
