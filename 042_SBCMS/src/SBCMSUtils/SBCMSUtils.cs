/*
 * Declares an event whose handler can supply a certificate for a lookup.
 */
using SBCustomCertStorage;
using SBX509;

namespace SBCMSUtils
{
	public delegate void TSBCMSCertificateNeededEvent(object Sender, TElCertificateLookup Lookup, ref TElX509Certificate Cert);
}
