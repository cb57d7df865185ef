/*
 * Declares the callback delegates and small enums that SAML client and server components share,
 * for HTTP credential challenges, state changes, binding and HTTPS object hooks, prepared or
 * received requests, responses and metadata, and resource reading. Several delegates take ref
 * parameters so a handler can pass values back, such as an Accept flag or a new status code. Two
 * internal static classes each hold one shared short Value.
 */
using SBStringList;
using SBXMLSAMLBind;
using SBXMLSAMLMetadata;
using SBXMLSAMLProtocol;

namespace SBXMLSAMLCommon
{
	internal static class TSBSAMLClientProfiles
	{
		public static short Value;
	}

	internal static class TSBSAMLClientState
	{
		public static short Value;
	}

	public delegate void TSBHTTPSAMLCredentialsChallenge(object Sender, string URL, byte[] Body, ref string TargetURL, TElStringList Fields);
	public delegate void TSBHTTPSAMLStateChanged(object Sender, short State);

	public enum TSBSAMLAccessLevel
	{
		salDomain,
		salExactURL
	}

	public delegate void TSBSAMLBeforeBindingUseEvent(object Sender, TElSAMLBinding Binding);
	public delegate void TSBSAMLBeforeHTTPSClientUseEvent(object Sender, object HTTPSClient);
	public delegate void TSBSAMLBeforeHTTPSServerUseEvent(object Sender, object HTTPSServer);
	public delegate void TSBSAMLMetadataPreparedEvent(object Sender, TElSAMLMetadata Metadata);
	public delegate void TSBSAMLRequestPreparedEvent(object Sender, TElSAMLRequestAbstractType Request);
	/// <summary>
	/// Accept is passed by ref so the handler's choice reaches the caller after the event returns.
	/// </summary>
	public delegate void TSBSAMLRequestReceivedEvent(object Sender, TElSAMLRequestAbstractType Request, ref bool Accept);
	public delegate void TSBSAMLResourceCloseEvent(object Sender, object Handle);
	public delegate void TSBSAMLResourceOpenEvent(object Sender, string URL, ref object Handle);
	/// <summary>
	/// Buf and Size are both by ref, so a handler can hand back a new buffer together with its byte
	/// count.
	/// </summary>
	public delegate void TSBSAMLResourceReadEvent(object Sender, object Handle, ref byte[] Buf, ref int Size);
	public delegate void TSBSAMLResponderErrorEvent(object Sender, TElSAMLStatusElement Status, ref int StatusCode, ref string RedirectLocation);
	public delegate void TSBSAMLResponsePreparedEvent(object Sender, TElSAMLStatusResponseType Request);
	public delegate void TSBSAMLResponseReceivedEvent(object Sender, TElSAMLStatusResponseType Response, ref bool Accept);
	public delegate void TSBSAMLResponseStatusCodeEvent(object Sender, ref int StatusCode, ref string ErrorMessage, ref bool DestroySession);
}
