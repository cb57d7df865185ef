namespace SBPKICommon
{
	/// <summary>
	/// The outcome of checking a CMS signature value.
	/// </summary>
	public enum TSBCMSSignatureValidity
	{
		csvValid,
		csvInvalid,
		csvSignerNotFound,
		csvGeneralFailure,
		csvSignatureCorrupted
	}
}
