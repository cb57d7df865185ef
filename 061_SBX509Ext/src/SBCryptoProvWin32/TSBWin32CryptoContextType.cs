namespace SBCryptoProvWin32
{
	/// <summary>
	/// What a CryptoAPI crypto context wraps.
	/// </summary>
	public enum TSBWin32CryptoContextType
	{
		cctUndefined,
		cctSymCrypto,
		cctHash,
		cctPKICrypto
	}
}
