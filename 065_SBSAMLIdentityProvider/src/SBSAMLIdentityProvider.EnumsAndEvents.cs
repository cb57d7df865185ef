using System;
using SBXMLSAMLCore;
using SBXMLSAMLProtocol;
using SBHTTPSServer;
namespace SBSAMLIdentityProvider
{
    /// <summary>
    /// Internal static holder with no instances; its one field is shared process-wide by every
    /// caller in this assembly.
    /// </summary>
    internal static class TSBSAMLIDPCompatibilityOption
    {
		/// <summary>
		/// Starts at 0 and is neither const nor readonly, so any code in this assembly can reassign
		/// it at run time. A write affects all users at once, and nothing here synchronizes access
		/// across threads.
		/// </summary>
		internal static int		Value = 0;
    }
    /// <summary>
    /// Separate holder from the class above; its field is independent, and changing one never
    /// changes the other.
    /// </summary>
    internal static class TSBSAMLIDPCompatibilityOptions
    {
		/// <summary>
		/// Also starts at 0 and can be reassigned from anywhere in this assembly. Being a plain
		/// static int, reads and writes are unsynchronized, so concurrent updates from several
		/// threads can overwrite one another.
		/// </summary>
		internal static int		Value = 0;
    }
    /// <summary>
    /// Describes TSBSAMLBeforeHTTPSServerUseEvent delegate.
    /// </summary>
    public delegate void TSBSAMLBeforeHTTPSServerUseEvent(object Sender, TElHTTPSServer HTTPSServer);
    /// <summary>
    /// Describes TSBSAMLChangeIDPSessionStageEvent delegate.
    /// </summary>
    public delegate void TSBSAMLChangeIDPSessionStageEvent(object Sender, TElSAMLIDPSession Session, TSBSAMLIDPStage Stage);
    /// <summary>
    /// Describes TSBSAMLChooseAuthnContext delegate.
    /// </summary>
    public delegate void TSBSAMLChooseAuthnContext(object Sender, TElSAMLAuthnRequestElement Request, ref string AuthnContextClassRef);
    /// <summary>
    /// Describes TSBSAMLChooseNameIDPolicyFormatEvent delegate.
    /// </summary>
    public delegate void TSBSAMLChooseNameIDPolicyFormatEvent(object Sender, TElSAMLIDPSession Session, ref string NameIDPolicy);
    /// <summary>
    /// Describes TSBSAMLIDPGetAttributeEvent delegate.
    /// </summary>
    public delegate void TSBSAMLIDPGetAttributeEvent(object Sender, string ID, string Format, TElSAMLAttributeElement Attribute, TElSAMLAttributeElement Res);
    /// <summary>
    /// Describes TSBSAMLIDPSetAttributeEvent delegate.
    /// </summary>
    public delegate void TSBSAMLIDPSetAttributeEvent(object Sender, string ID, string Format, TElSAMLAttributeElement Attribute, ref bool Res);
    /// <summary>
    /// Describes TSBSAMLIDPStage enumeration.
    /// </summary>
    public enum TSBSAMLIDPStage
    {
      /// <summary>
      /// The idpsStart constant.
      /// </summary>
      idpsStart = 0,
      /// <summary>
      /// The idpsIdPSSORecv constant.
      /// </summary>
      idpsIdPSSORecv = 1,
      /// <summary>
      /// The idpsAuthnRequestRecv constant.
      /// </summary>
      idpsAuthnRequestRecv = 2,
      /// <summary>
      /// The idpsChallengeSent constant.
      /// </summary>
      idpsChallengeSent = 3,
      /// <summary>
      /// The idpsCredentialsRecv constant.
      /// </summary>
      idpsCredentialsRecv = 4,
      /// <summary>
      /// The idpsResponseSent constant.
      /// </summary>
      idpsResponseSent = 5,
      /// <summary>
      /// The idpsLoggedIn constant.
      /// </summary>
      idpsLoggedIn = 6,
      /// <summary>
      /// The idpsLogoutRequestRecv constant.
      /// </summary>
      idpsLogoutRequestRecv = 7,
      /// <summary>
      /// The idpsLogoutResponseSent constant.
      /// </summary>
      idpsLogoutResponseSent = 8,
      /// <summary>
      /// The idpsArtifactResolveRecv constant.
      /// </summary>
      idpsArtifactResolveRecv = 9,
      /// <summary>
      /// The idpsArtifactResponseSent constant.
      /// </summary>
      idpsArtifactResponseSent = 10,
      /// <summary>
      /// The idpsAttributeQueryRecv constant.
      /// </summary>
      idpsAttributeQueryRecv = 11,
      /// <summary>
      /// The idpsAttributeResponseSent constant.
      /// </summary>
      idpsAttributeResponseSent = 12
    }
    /// <summary>
    /// Describes TSBSAMLLogoutEvent delegate.
    /// </summary>
    public delegate void TSBSAMLLogoutEvent(object Sender, TElSAMLIDPSession Session, TElHTTPServerResponseParams ResponseParams);
    /// <summary>
    /// Describes TSBSAMLPageContentEvent delegate.
    /// </summary>
    public delegate void TSBSAMLPageContentEvent(object Sender, TElHTTPServerRequestParams Request, TElHTTPServerResponseParams Response, ref byte[] Content, ref int Size);
    /// <summary>
    /// Describes TSBSAMLSessionEvent delegate.
    /// </summary>
    public delegate void TSBSAMLSessionEvent(object Sender, TElSAMLIDPSession Session);
}
