using SBX509;
using SBX509Ext;
using SBCRLStorage;

namespace SBCertValidator
{
	/// <summary>
	/// Asked before a retriever fetches a CRL from Location; the handler may hand in another
	/// retriever, or null to skip the location.
	/// </summary>
	public delegate void TSBBeforeCRLRetrieverUseEvent(object Sender, TElX509Certificate Certificate, TElX509Certificate CACertificate, TSBGeneralName NameType, string Location, ref TElCustomCRLRetriever Retriever);
}
