/*
 * Declares an event whose handler can set a CA certificate by reference.
 */
using SBX509Ext;
using SBX509;

namespace SBCertRetriever
{
	public delegate void TSBCertificateRetrievalEvent(object Sender, TElX509Certificate Certificate, TSBGeneralName NameType, string Location, ref TElX509Certificate CACertificate);
}
