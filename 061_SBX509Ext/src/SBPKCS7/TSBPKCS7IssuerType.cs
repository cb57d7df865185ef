namespace SBPKCS7
{
	/// <summary>
	/// How a PKCS#7 signer or recipient names its certificate.
	/// </summary>
	public enum TSBPKCS7IssuerType
	{
		itIssuerAndSerialNumber,
		itSubjectKeyIdentifier
	}
}
