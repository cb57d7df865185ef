namespace SBAppleCertStorage
{
	/// <summary>
	/// Reports the verdict of a keychain trust evaluation: the readable text and the raw result.
	/// </summary>
	public delegate void TElEvaluationResultEvent(object Sender, string ResultString, SBAppleCommon.SB_SecTrustResultType Result);
}
