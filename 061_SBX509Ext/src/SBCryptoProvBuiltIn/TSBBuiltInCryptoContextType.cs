namespace SBCryptoProvBuiltIn
{
	/// <summary>
	/// What a built-in crypto context wraps.
	/// </summary>
	public enum TSBBuiltInCryptoContextType
	{
		cctUndefined,
		cctSymCrypto,
		cctHash,
		cctPKICrypto
	}
}
