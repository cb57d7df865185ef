namespace SBCryptoProvWin32
{
	/// <summary>
	/// The operation a CryptoAPI crypto context was started for.
	/// </summary>
	public enum TSBWin32CryptoContextOperation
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
