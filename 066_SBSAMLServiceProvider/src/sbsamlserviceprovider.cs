/*
 * Declares the numbered stages of a SAML service-provider session, covering sign-in, logout and
 * artifact resolution, plus the delegate signatures for events that report a session, a stage
 * change, a name-ID policy choice or a logout.
 */
using SBXMLSAMLProtocol;
using SBXMLDefs;
using SBUtils;
using SBHTTPSServer;
namespace SBSAMLServiceProvider
{
	/// <summary>
	/// Each stage has an explicit integer from 0 to 9, so a cast value keeps its meaning.
	/// </summary>
	public enum TSBSAMLSPStage : int
	{
		spsStart = 0, 
		spsAuthnRequestSent = 1, 
		spsResponseReceived = 2, 
		spsResourceSupplied = 3, 
		spsLogoutRequestSent = 4, 
		spsLogoutResponseReceived = 5, 
		spsLogoutRequestRecv = 6, 
		spsLogoutResponseSent = 7, 
		spsArtifactResolveRecv = 8, 
		spsArtifactResponseSent = 9
	}

	public delegate void TSBSAMLSessionEvent(object Sender, TElSAMLSPSession Session);

	public delegate void TSBSAMLChangeSPSessionStageEvent(object Sender, TElSAMLSPSession Session, TSBSAMLSPStage Stage);

	public delegate void TSBSAMLChooseNameIDPolicyEvent(object Sender, TElSAMLSPSession Session, TElSAMLNameIDPolicyElement NameIDPolicy);
	public delegate void TSBSAMLLogoutEvent(object Sender, TElSAMLSPSession Session, TElHTTPServerResponseParams ResponseParams);
}
