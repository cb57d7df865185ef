namespace SBPAdES
{
	/// <summary>
	/// Lets the owner adjust (or replace) the certificate validator before Cert is validated.
	/// </summary>
	public delegate void TSBPDFCertValidatorPreparedEvent(object Sender, ref SBCertValidator.TElX509CertificateValidator CertValidator, SBX509.TElX509Certificate Cert);
}
