namespace SBPKICommon
{
	/// <summary>
	/// The outcome of validating an advanced (CAdES) signature with its chain, timestamps and revocation data.
	/// </summary>
	public enum TSBCMSAdvancedSignatureValidity
	{
		casvValid,
		casvUnknown,
		casvFailure,
		casvSignatureCorrupted,
		casvSignerNotFound,
		casvIncompleteChain,
		casvBadCountersignature,
		casvBadTimestamp,
		casvCertificateExpired,
		casvCertificateRevoked,
		casvCertificateCorrupted,
		casvUntrustedCA,
		casvRevInfoNotFound,
		casvTimestampInfoNotFound,
		casvChainValidationFailed,
		casvCertificateMalformed
	}
}
