namespace SBSSLCommon
{
	/// <summary>
	/// The type of a CertificateStatus message (RFC 6066): an OCSP response.
	/// </summary>
	public enum TSBCertificateStatusType
	{
		cstUnknown = 0,
		cstOCSP = 1
	}
}
