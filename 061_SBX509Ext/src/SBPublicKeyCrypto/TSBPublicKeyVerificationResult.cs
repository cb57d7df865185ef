namespace SBPublicKeyCrypto
{
	/// <summary>
	/// Outcome of a signature check, in the order of the providers' SB_VR_ codes.
	/// </summary>
	public enum TSBPublicKeyVerificationResult
	{
		pkvrSuccess,
		pkvrInvalidSignature,
		pkvrKeyNotFound,
		pkvrFailure
	}
}
