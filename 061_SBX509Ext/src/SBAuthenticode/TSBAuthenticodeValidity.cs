namespace SBAuthenticode
{
	/// <summary>
	/// The outcome of checking an Authenticode signature.
	/// </summary>
	public enum TSBAuthenticodeValidity
	{
		acvValid,
		acvUnknown,
		acvCorrupted,
		acvNoSigner,
		acvInvalid,
		acvFileChanged
	}
}
