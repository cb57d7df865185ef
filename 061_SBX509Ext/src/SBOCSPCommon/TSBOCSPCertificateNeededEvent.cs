namespace SBOCSPCommon
{
	/// <summary>
	/// Asks the host for the certificate to sign or check with when none is at hand.
	/// </summary>
	public delegate void TSBOCSPCertificateNeededEvent(object Sender, ref SBX509.TElX509Certificate Certificate);
}
