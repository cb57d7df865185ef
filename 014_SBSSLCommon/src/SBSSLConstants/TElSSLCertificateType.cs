namespace SBSSLConstants
{
	/// <summary>
	/// Certificate types of the TLS certificate-type extensions (RFC 6091, RFC 7250); ctUnknown:
	/// none agreed.
	/// </summary>
	public enum TElSSLCertificateType
	{
		ctX509 = 0,
		ctOpenPGPCertificate = 1,
		ctRawKey = 2,
		ctUnknown = 255
	}

	/// <summary>
	/// Which certificate-type extension a connection uses: none, the one of RFC 6091 (type 9) or
	/// the client and server ones of RFC 7250 (types 19 and 20).
	/// </summary>
	public enum TSBCertificateTypeExtension
	{
		cteNone,
		cteCertType,
		cteClientServerCertType
	}
}
