namespace SBCAdES
{
	/// <summary>
	/// What TElCAdESSignatureProcessor.Validate finds: the signature verifies over the content with
	/// its signer's key, the signature or the content was changed, the signer's certificate is not
	/// at hand, or the signature could not be checked at all.
	/// </summary>
	public enum TSBCAdESSignatureValidity
	{
		cadesSigValid,
		cadesSigCorrupted,
		cadesSigSignerNotFound,
		cadesSigFailure
	}
}
