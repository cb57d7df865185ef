/*
 * Handlers report certificate validity and reason through the ref parameters.
 */
namespace SBX509 {
	public delegate void TSBCertificateValidateEvent(object Sender, TElX509Certificate X509Certificate, ref TSBCertificateValidity Validity, ref int Reason);
}
