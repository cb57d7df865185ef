/*
 * Declares an event letting a handler change validity, reason and whether processing continues.
 */
using SBX509;

namespace SBCertValidator
{
	public delegate void TSBAfterCertificateProcessingEvent(object Sender, TElX509Certificate Certificate, ref TSBCertificateValidity Validity, ref int Reason, ref bool DoContinue);
}
