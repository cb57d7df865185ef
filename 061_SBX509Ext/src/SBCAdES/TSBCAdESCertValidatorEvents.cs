using SBCertValidator;
using SBX509;

namespace SBCAdES
{
	/// <summary>
	/// Raised before the signer's certificate is validated: the handler may set up or replace the
	/// validator (trust, offline mode).
	/// </summary>
	public delegate void TSBCAdESCertValidatorPreparedEvent(object Sender, ref TElX509CertificateValidator CertValidator, TElX509Certificate Cert);

	/// <summary>
	/// Raised with the validator's verdict on the signer's certificate.
	/// </summary>
	public delegate void TSBCAdESCertValidatorFinishedEvent(object Sender, TElX509CertificateValidator CertValidator, TElX509Certificate Cert, TSBCertificateValidity Validity, int Reason);
}
