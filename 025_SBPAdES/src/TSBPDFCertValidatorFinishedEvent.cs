namespace SBPAdES
{
	/// <summary>
	/// Reports the result of validating Cert.
	/// </summary>
	public delegate void TSBPDFCertValidatorFinishedEvent(object Sender, SBCertValidator.TElX509CertificateValidator CertValidator, SBX509.TElX509Certificate Cert, SBX509.TSBCertificateValidity Validity, int Reason);
}
