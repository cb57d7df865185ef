using System;
using SBHTTPSCommon;
using SBSSLServer;
#if !CLR17
using System.Runtime.CompilerServices;
#endif
using System.Security.Cryptography;
#if CLR17
using System.Security.Cryptography.X509Certificates;
#endif
using SBUtils;
using SBX509;
using SBSSLCommon;
using SBSocket;

namespace SBHTTPSServer
{
	// Event raised whenever a new session is created by some incoming request.
	public delegate void TSBHTTPSessionCreateEvent(object Sender, TElHTTPServerRequestParams RequestInfo, TElHTTPSession Session, string Cookie);

	public delegate void TSBHTTPSessionEvent(object Sender, TElHTTPServerRequestParams RequestInfo, TElHTTPSession Session);

	public delegate void TSBHTTPAfterAuthorizationEvent(object Sender, TElHTTPServerRequestParams RequestInfo, ref bool Accepted);

	public delegate void TSBHTTPBeforeWebSocketServerUsedEvent(object Sender, SBWebSocketServer.TElWebSocketServer WSServer);

	public delegate void TSBHTTPWebSocketConnectionEstablishedEvent(object Sender, SBWebSocketServer.TElWebSocketServer WSServer);

	public delegate void TSBGetUserDigestAuthInfoEvent(object Sender, TElHTTPServerRequestParams ReqParams, /*String*/ 
		string Username, /*Boolean*/ bool PasswordExpected, ref string AuthInfo, ref bool Accept);

	public delegate void TSBOnGetUserPasswordEvent(object Sender, TElHTTPServerRequestParams ReqParams, /*String*/ ref string Password, ref bool Accept);

	public delegate void TSBVerifyUserAuthInfoEvent(object Sender, TElHTTPServerRequestParams ReqParams, SBHTTPSCommon.TSBHTTPAuthMechanism AuthMechanism, 
		/*String*/ string Username, /*String*/ string AuthInfo, ref bool Accept);

    // OAuth2 error reporting mechanism.
    public enum TSBOAUTH2ErrorReportType : int
    {
        oerNone = 0, // No specific mechanism; error is reported in status line.
        oerParam = 1, // Report error in URL params.
        oerFragment = 2 // Report error in URL fragment.
    }

    public delegate void TSBOAuth2GrantTypeRequestedEvent(object Sender, /*String*/ string ID, /*String*/ string Scope, ref bool Allow);
} // namespace
