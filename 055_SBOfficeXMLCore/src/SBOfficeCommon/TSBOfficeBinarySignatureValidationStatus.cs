namespace SBOfficeCommon
{
	/// <summary>
	/// The outcome of validating a binary document signature.
	/// </summary>
	public enum TSBOfficeBinarySignatureValidationStatus
	{
		Valid,
		InvalidSignature,
		NoCertificate
	}
}
