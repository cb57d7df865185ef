/*
 * Constants and string helpers for an OAuth2 client that works over HTTP. Error codes are built as
 * facility plus flag plus index. Message templates carry printf-style placeholders. Protocol
 * field, header and content-type names sit alongside small parsers that pull a URL fragment or
 * query, one query parameter, a header line or a header parameter. Further namespaces add cookie
 * attribute flags with a domain-matching routine, and enums and delegates for HTTP and WebSocket
 * handling.
 */
using System;


namespace SBOAuth2
{
public static class __Global
{

/// <summary>
/// Shared base for every OAuth2 error code below; a category flag and an index are added to it.
/// </summary>
public const int ERROR_FACILITY_OAUTH2 = 0x2A000;


/// <summary>
/// Client-side errors: 0x2A000 + 0x800 + 1..8 gives 0x2A801 to 0x2A808.
/// </summary>
public const int ERROR_OAUTH2_ERROR_FLAG = 0x800;
public const int SB_OAUTH2_ERROR_INVALID_HTTP_CODE = (int)( ERROR_FACILITY_OAUTH2 + ERROR_OAUTH2_ERROR_FLAG + 1 );
public const int SB_OAUTH2_ERROR_INVALID_RESPONSE_FORMAT = (int)( ERROR_FACILITY_OAUTH2 + 
    ERROR_OAUTH2_ERROR_FLAG + 2 );
public const int SB_OAUTH2_ERROR_INVALID_STATE_PARAMETER = (int)( ERROR_FACILITY_OAUTH2 + 
    ERROR_OAUTH2_ERROR_FLAG + 3 );
public const int SB_OAUTH2_ERROR_NO_CODE_RECEIVED = (int)( ERROR_FACILITY_OAUTH2 + 
    ERROR_OAUTH2_ERROR_FLAG + 4 );
public const int SB_OAUTH2_ERROR_NO_REFRESH_TOKEN = (int)( ERROR_FACILITY_OAUTH2 + 
    ERROR_OAUTH2_ERROR_FLAG + 5 );
public const int SB_OAUTH2_ERROR_INVALID_PARAMETER = (int)( ERROR_FACILITY_OAUTH2 + ERROR_OAUTH2_ERROR_FLAG + 6 
    );
public const int SB_OAUTH2_ERROR_INVALID_HTTP_HEADER = (int)( ERROR_FACILITY_OAUTH2 + 
    ERROR_OAUTH2_ERROR_FLAG + 7 );
public const int SB_OAUTH2_ERROR_SOCKET_ERROR = (int)( ERROR_FACILITY_OAUTH2 + 
    ERROR_OAUTH2_ERROR_FLAG + 8 );

/// <summary>
/// Server-reported errors run from 0x2A900 (unknown) to 0x2A90A; this range sits 0x100 above the
/// client flag, so the two ranges stay apart while client indexes stay below 0x100.
/// </summary>
public const int ERROR_OAUTH2_SERVER_ERROR_FLAG = 0x900;
public const int SB_OAUTH2_SERVER_ERROR_UNKNOWN = (int)( ERROR_FACILITY_OAUTH2 + 
    ERROR_OAUTH2_SERVER_ERROR_FLAG + 0 );
public const int SB_OAUTH2_SERVER_ERROR_ACCESS_DENIED = (int)( ERROR_FACILITY_OAUTH2 + 
    ERROR_OAUTH2_SERVER_ERROR_FLAG + 1 );
public const int SB_OAUTH2_SERVER_ERROR_INVALID_CLIENT = (int)( ERROR_FACILITY_OAUTH2 + 
    ERROR_OAUTH2_SERVER_ERROR_FLAG + 2 );
public const int SB_OAUTH2_SERVER_ERROR_INVALID_GRANT = (int)( ERROR_FACILITY_OAUTH2 + 
    ERROR_OAUTH2_SERVER_ERROR_FLAG + 3 );
public const int SB_OAUTH2_SERVER_ERROR_INVALID_REQUEST = (int)( ERROR_FACILITY_OAUTH2 + 
    ERROR_OAUTH2_SERVER_ERROR_FLAG + 4 );
public const int SB_OAUTH2_SERVER_ERROR_INVALID_SCOPE = (int)( ERROR_FACILITY_OAUTH2 + 
    ERROR_OAUTH2_SERVER_ERROR_FLAG + 5 );
public const int SB_OAUTH2_SERVER_ERROR_SERVER_FAILURE = (int)( ERROR_FACILITY_OAUTH2 + 
    ERROR_OAUTH2_SERVER_ERROR_FLAG + 6 );
public const int SB_OAUTH2_SERVER_ERROR_TEMPORARILY = (int)( ERROR_FACILITY_OAUTH2 + ERROR_OAUTH2_SERVER_ERROR_FLAG + 7 
    );
public const int SB_OAUTH2_SERVER_ERROR_UNAUTH_CLIENT = (int)( ERROR_FACILITY_OAUTH2 + 
    ERROR_OAUTH2_SERVER_ERROR_FLAG + 8 );
public const int SB_OAUTH2_SERVER_ERROR_UNSUPPORTED_GRANT = (int)( ERROR_FACILITY_OAUTH2 + 
    ERROR_OAUTH2_SERVER_ERROR_FLAG + 9 );
public const int SB_OAUTH2_SERVER_ERROR_UNSUPPORTED_RESPONSE = (int)( ERROR_FACILITY_OAUTH2 + 
    ERROR_OAUTH2_SERVER_ERROR_FLAG + 10 );


#region String Constants Definition

/// <summary>
/// Fixed messages for missing or wrongly typed fields in headers, JSON token responses and redirect
/// results.
/// </summary>
internal const string SNoLocationField = "No Location field in the response";
internal const string SNoContentTypeField = "No Content-Type field in the response";
internal const string SInvalidStateParameter = "Invalid state parameter value";
internal const string SNoContentType = "No content type specified in the response header";
internal const string SNoAccessToken = "No access token returned by authorization server";
internal const string SNoRefreshToken = "No refresh token returned by authorization server";
internal const string SInvalidAccessToken = "Invalid access token value type";
internal const string SNoTokenType = "No token type returned by authorization server";
internal const string SInvalidTokenType = "Invalid token type value type";
internal const string SInvalidExpiresType = "Invalid expires value type";
internal const string SInvalidRefreshToken = "Invalid refresh token value type";
internal const string SInvalidScope = "Invalid scope value type";
internal const string SInvalidJsonRoot = "JSON root entity must be an object";
internal const string SNoQueryOrFragmentUrlPart = "No authorization result data";
internal const string SNoErrorSpecifier = "No error specifier received";
internal const string SInvalidErrorSpecifier = "Invalid error specified value type";
internal const string SInvalidErrorDescription = "Invalid error description value type";
internal const string SInvalidErrorUri = "Invalid error URI value type";


/// <summary>
/// Readable names for server errors, listed in the same order as the server error codes 1 to 10 and
/// the protocol strings further down.
/// </summary>
internal const string SErrorAccessDenied = "Access Denied";
internal const string SErrorInvalidClient = "Invalid Client";
internal const string SErrorInvalidGrant = "Invalid Grant";
internal const string SErrorInvalidRequest = "Invalid Request";
internal const string SErrorInvalidScope = "Invalid Scope";
internal const string SErrorServerFailure = "Server Failure";
internal const string SErrorTemporaryUnavailable = "Temporarily Unavailable";
internal const string SErrorUnauthorizedClient = "Unauthorized Client";
internal const string SErrorUnsupportedGrantType = "Unsupported Grant Type";
internal const string SErrorUnsupportedResponseType = "Unsupported Response Type";


internal const string SRedirectReceiverNotActive = "Redirect receiver is not active; call an Activate() method first";
internal const string SIncompleteHttpHeader = "Incomplete HTTP header received";
internal const string SEmptyCustomParamName = "Name of custom parameter must not be empty";
/// <summary>
/// These templates use %d and %s placeholders, so callers must pass arguments of matching type in
/// placeholder order; SServerError takes three strings.
/// </summary>
internal const string SInvalidHttpCode = "Invalid HTTP response code received (%d) while %d expected";
internal const string SServerError = "Server reports: %s\r\nDescription: %s\r\nURI: %s\r\n";
internal const string SInvalidResponseFormat = "Invalid OAuth response format: %s";
internal const string SInvalidContentType = "Invalid response content type: %s";
internal const string SRedirectReceiverCannotBind = "Redirect receiver cannot bind to %s:%d. Error: %d";
internal const string SRedirectReceiverCannotListen = "Redirect receiver cannot listen on %s:%d. Error: %d";
internal const string SRedirectReceiverCannotReceive = "Redirect receiver cannot receive data. Error: %d";
internal const string SRedirectReceiverCannotAccept = "Redirect receiver cannot accept incoming connection. Error: %d";
internal const string SRedirectReceiverCannotSend = "Redirect receiver cannot sent the response page. Error: %d";
internal const string STooLongHeaderLine = "Too long HTTP header line received. Maximum allowed length is %d bytes";

#endregion // String constants

/// <summary>
/// HTTP header names, and the charset parameter name read from a Content-Type value.
/// </summary>
internal const string CAuthorization = "Authorization";
internal const string CContentLength = "Content-Length";
internal const string CContentType = "Content-Type";
internal const string CCharset = "charset";
internal const string CLocation = "Location";

internal const string CUTF8 = "utf-8";

/// <summary>
/// OAuth2 request and response field names; CPassword and CGrantTypePassword share the same text
/// but one names a field and the other a grant_type value.
/// </summary>
internal const string CAccessToken = "access_token";
internal const string CClientId = "client_id";
internal const string CClientSecret = "client_secret";
internal const string CCode = "code";
internal const string CError = "error";
internal const string CErrorDescription = "error_description";
internal const string CErrorUri = "error_uri";
internal const string CExpiresIn = "expires_in";
internal const string CGrantType = "grant_type";
internal const string CPassword = "password";
internal const string CRedirectUri = "redirect_uri";
internal const string CRefreshToken = "refresh_token";
internal const string CResponseType = "response_type";
internal const string CScope = "scope";
internal const string CState = "state";
internal const string CTokenType = "token_type";
internal const string CUserName = "username";

internal const string CAuthorizationBasic = "Basic";
internal const string CAuthorizationBearer = "Bearer";

/// <summary>
/// The first five are JSON or script media types, and CUrlEncoded is the form body type.
/// </summary>
internal const string CApplicationJs = "application/js";
internal const string CApplicationJson = "application/json";
internal const string CApplicationJavaScript = "application/javascript";
internal const string CApplicationXJavaScript = "application/x-javascript";
internal const string CTextJavaScript = "text/javascript";
internal const string CUrlEncoded = "application/x-www-form-urlencoded";


/// <summary>
/// Values of the "error" field, in the same order as the readable names above.
/// </summary>
internal const string CErrorAccessDenied = "access_denied";
internal const string CErrorInvalidClient = "invalid_client";
internal const string CErrorInvalidGrant = "invalid_grant";
internal const string CErrorInvalidRequest = "invalid_request";
internal const string CErrorInvalidScope = "invalid_scope";
internal const string CErrorServerFailure = "server_error";
internal const string CErrorTemporaryUnavailable = "temporarily_unavailable";
internal const string CErrorUnauthorizedClient = "unauthorized_client";
internal const string CErrorUnsupportedGrantType = "unsupported_grant_type";
internal const string CErrorUnsupportedResponseType = "unsupported_response_type";


internal const string CGrantTypeAuthorizationCode = "authorization_code";
internal const string CGrantTypeClientCredentials = "client_credentials";
internal const string CGrantTypePassword = "password";
internal const string CGrantTypeRefreshToken = "refresh_token";


internal const string CResponseTypeCode = "code";
internal const string CResponseTypeToken = "token";


/// <summary>
/// Runs StrToUTF8 on the text and wraps the result with StringOfBytes; UTF8Decode applies the
/// inverse pair in the opposite order.
/// </summary>
internal static string UTF8Encode(string S)
{
	return SBUtils.__Global.StringOfBytes(SBStrUtils.__Global.StrToUTF8(S));
}


internal static string UTF8Decode(string S)
{
	return SBStrUtils.__Global.UTF8ToStr(SBUtils.__Global.BytesOfString(S));
}


/// <summary>
/// ParseURL fills many out-parameters; only the one in the fragment position is kept, and the
/// others go to throwaway temporaries.
/// </summary>
internal static string GetFragmentFromURL(string URL)
{
	string Fragment = SBStrUtils.__Global.EmptyString;
	string TmpStr1 = SBStrUtils.__Global.EmptyString, TmpStr2 = SBStrUtils.__Global.EmptyString, TmpStr3 = SBStrUtils.__Global.EmptyString, TmpStr4 = SBStrUtils.__Global.EmptyString, TmpStr5 = SBStrUtils.__Global.EmptyString, TmpStr6 = SBStrUtils.__Global.EmptyString;
	ushort Port = 0;

	SBStrUtils.__Global.ParseURL(URL, true, ref TmpStr1, ref TmpStr2, ref TmpStr3, ref TmpStr4, ref Port, ref TmpStr5, ref Fragment, ref TmpStr6, "");
	return Fragment;
}


/// <summary>
/// Same call as GetFragmentFromURL, but it keeps the eighth reference slot, the query, instead of
/// the seventh.
/// </summary>
internal static string GetQueryFromURL(string URL)
{
	string Query = SBStrUtils.__Global.EmptyString;
	string TmpStr1 = SBStrUtils.__Global.EmptyString, TmpStr2 = SBStrUtils.__Global.EmptyString, TmpStr3 = SBStrUtils.__Global.EmptyString, TmpStr4 = SBStrUtils.__Global.EmptyString, TmpStr5 = SBStrUtils.__Global.EmptyString, TmpStr6 = SBStrUtils.__Global.EmptyString;
	ushort Port = 0;

	SBStrUtils.__Global.ParseURL(URL, true, ref TmpStr1, ref TmpStr2, ref TmpStr3, ref TmpStr4, ref Port, ref TmpStr5, ref TmpStr6, ref Query, "");
	return Query;
}


internal static string GetQueryParam(string Query, string ParamName)
{
	string Result = "";
	
	string TmpQuery = SBStrUtils.__Global.StringToLowerInvariant(Query);
	string TmpParamName = SBStrUtils.__Global.StringToLowerInvariant(ParamName) + "=";

	int I = 0;

	while (true) 
	{
		// The search resumes from I, so the I++ at the loop end steps past a rejected hit and the
		// loop cannot repeat it.
		I = SBStrUtils.__Global.StringIndexOf(TmpQuery, TmpParamName, I);

		// An absent parameter returns "", the same as a present one with an empty value such as
		// "a=&b".
		if (I < 0)
		    return Result;
		
		// A hit at index 0 has no preceding character to check and is always accepted.
		if (I == 0)
		    break;
		
		// A hit must follow '&' or '?', so "xstate=1" does not match "state".
		if ((Query[I - 1] == '&') || (Query[I - 1] == '?'))
			break;

		I++;
	}
	
	I += TmpParamName != null ? TmpParamName.Length : 0;
	int J = SBStrUtils.__Global.StringIndexOf(TmpQuery, '&', I);

	if (J >= 0)
		Result = SBStrUtils.__Global.StringSubstring(Query, I, J - I);
	else
		Result = SBStrUtils.__Global.StringSubstring(Query, I);

	return Result;
}


/// <summary>
/// Each entry is expected to look like "Name: value". The first entry that starts with Name
/// followed directly by ':' wins. The length check ensures S[N] exists. Example: "Content-Type:
/// text/html" with "Content-Type" yields "text/html", with leading spaces trimmed. Returns "" when
/// no entry matches.
/// </summary>
internal static string GetHeaderByName(SBStringList.TElStringList Headers, string Name)
{
	int I,
	    Last,
	    N;
	string S;

	string Result = "";

   	for (I = 0, Last = Headers.Count - 1; I <= Last; I++) 
   	{
    	S = (string)Headers[I];
    	N = Name != null ? Name.Length : 0;
    	
    	if ((S != null ? S.Length : 0) > N && SBStrUtils.__Global.StringStartsWith(S, Name) && (S[0 + N] == ':'))
    	{
     		Result = SBStrUtils.__Global.StringTrimStart(SBStrUtils.__Global.StringSubstring(S, 0 + (N + 1)));
	  		return Result;
    	}
   	}
   	
   	return Result;
}


/// <summary>
/// Replaces the first matching entry in place, which keeps its position, and leaves any later
/// duplicates untouched. It appends "Name: Value" at the end only when nothing matches.
/// </summary>
internal static void SetHeaderByName(SBStringList.TElStringList Headers, string Name, string Value)
{
	int I,
	    Last,
	    N;
	string S;

   	for (I = 0, Last = Headers.Count - 1; I <= Last; I++) 
   	{
    	S = (string)Headers[I];
    	N = Name != null ? Name.Length : 0;
    	
    	if ((S != null ? S.Length : 0) > N && SBStrUtils.__Global.StringStartsWith(S, Name) && (S[0 + N] == ':')) 
    	{
    		Headers[I] = Name + ": " + Value;
      		return;
		}
   	}
   	
   	Headers.Add(Name + ": " + Value);	
}


/// <summary>
/// Reads a parameter from a header value such as a Content-Type. Values are not unquoted or trimmed
/// at the end.
/// </summary>
internal static string GetHeaderParam(string Value, string ParamName)
{
	int I,
	    J;
	string TmpValue;
	string TmpParamName;

	string Result;
	
	// With no ParamName, it returns the main value before the first ';', untrimmed; for example
	// "text/html; charset=utf-8" gives "text/html".
	if (SBStrUtils.__Global.StringIsEmpty(ParamName))
	{
		I = SBStrUtils.__Global.StringIndexOf(Value, ';');
		
		if (I < 0)
		    Result = Value;
		else
		    Result = SBStrUtils.__Global.StringSubstring(Value, 0, I);
		
		return Result;
	}

	TmpValue = SBStrUtils.__Global.StringToLowerInvariant(Value);
	TmpParamName = SBStrUtils.__Global.StringToLowerInvariant(ParamName) + "=";
	
	Result = "";

	I = 0;

	while (true) 
	{
		I = SBStrUtils.__Global.StringIndexOf(TmpValue, TmpParamName, I);

		if (I < 0)
		    return Result;
		
		if (I == 0)
		    break;
		
		// Only a name at the start, or one after a space or ';', counts, so "xcharset=" is
		// skipped.
		if ((Value[I - 1] == ' ') || (Value[I - 1] == ';'))
    		break;

		I++;
	}
	
	I += TmpParamName != null ? TmpParamName.Length : 0;
	J = SBStrUtils.__Global.StringIndexOf(TmpValue, ';', I);

	if (J >= 0)
		Result = SBStrUtils.__Global.StringSubstring(Value, I, J - I);
	else
		Result = SBStrUtils.__Global.StringSubstring(Value, I);

	return Result;
}



internal static void AddParam(System.Text.StringBuilder SB, string ParamName, string ParamValue)
{
	// '&' goes only between parameters; after a trailing '?' or in an empty builder the first
	// parameter goes in bare. Names and values are appended as given.
	if (SB.Length > 0 && SB[SB.Length - 1] != '?') SB.Append('&');
	SB.Append(ParamName);
	SB.Append('=');
	SB.Append(ParamValue);
}
}


/// <summary>
/// Grant types numbered explicitly from 0 to 3.
/// </summary>
public enum TSBOAuth2GrantType
{
oauthAuthorizationCode = 0, 
oauthImplicit = 1, 
oauthResourceOwnerPassword = 2, 
oauthClientCredentials = 3	
}



}


namespace SBCookieMgr
{

public static class __Global
{

/// <summary>
/// One bit per cookie attribute, from 0x0001 to 0x0800, so several can be combined in one short.
/// </summary>
public const short cpComment = 0x0001;
public const short cpCommentURL = 0x0002;
public const short cpExpires = 0x0004;
public const short cpDiscard = 0x0008;
public const short cpDomain = 0x0010;
public const short cpPath = 0x0020;
public const short cpPort = 0x0040;
public const short cpSecure = 0x0080;
public const short cpVersion = 0x0100;
public const short cpHostOnly = 0x0200;
public const short cpHttpOnly = 0x0400;
public const short cpFormat = 0x0800;

/// <summary>
/// Cookie format identifiers from 0 (undefined) to 4, named after the specification each one
/// follows.
/// </summary>
public const int cfUndefined = 0;
public const int cfNetscape = 1;
public const int cfRFC2109 = 2;
public const int cfRFC2965 = 3;
public const int cfRFC6265 = 4;


internal static bool DomainsMatch(string Domain, string Match, bool Strict)
{
	string Domain1;
	string Match1;
	bool Result = false;

	if ((Match != null ? Match.Length : 0) == 0)
		return Result;

	// In non-strict mode a leading dot is added, so Match counts as a parent domain for the suffix
	// test.
	if ((Match[0] != '.') && !Strict)
		Match1 = "." + Match;
	else
		Match1 = Match;
		
	// A Domain longer than two characters with no '.' between its first and last character, for
	// example "myhost", is compared as "myhost.local".
	if ((((Domain != null ? Domain.Length : 0) > 2) && 
        (SBStrUtils.__Global.StringIndexOf(SBStrUtils.__Global.StringSubstring(Domain, 1, (Domain != null ? Domain.Length : 0) - 2), '.') < 0))  
	    || 
	    (((Domain != null ? Domain.Length : 0) > 2) && 
        (SBStrUtils.__Global.StringIndexOf(SBStrUtils.__Global.StringSubstring(Domain, 1, (Domain != null ? Domain.Length : 0) - 2), '.') < 0)) 
        )
		Domain1 = Domain + ".local";
	else
		Domain1 = Domain;
		
	Result = SBStrUtils.__Global.StringToLower(Domain1) == SBStrUtils.__Global.StringToLower(Match);

    if (Result || ((Match[0] != '.') && Strict))
    	return Result;
	// The suffix test runs in "." + Domain1, so a host equal to Match without its leading dot matches too.
	if (SBStrUtils.__Global.StringEndsWith(SBStrUtils.__Global.StringToUpper("." + Domain1), SBStrUtils.__Global.StringToUpper(Match1)))
		Result = true;			

	Domain1 = "";
	Match1 = "";
	return Result;
}


}

}



namespace SBHTTPSCommon
{
/// <summary>
/// Progress marks for reading a gzip header; the values rise in the order those fields appear in
/// the header, ending at gzAll.
/// </summary>
public enum TGZHeaderSkipped
{
gzNone = 0, 
gzMagic = 1, 
gzMethod = 2, 
gzFlags = 3, 
gzTimeXFlagsOSCode = 4, 
gzExtra = 5, 
gzFileName = 6, 
gzFileComment = 7, 
gzCRC = 8, 
gzAll = 9
}
/// <summary>
/// Values start at 0 with hamUnknown and follow the order listed.
/// </summary>
public enum TSBHTTPAuthMechanism
{
hamUnknown, 
hamBasic, 
hamDigest, 
hamOAuth2	
}
/// <summary>
/// Explicitly numbered states for reading chunked transfer encoding.
/// </summary>
public enum TSBHTTPChunkState
{
chSize = 0, 
chLineFeed = 1, 
chData = 2, 
chHeader = 3
}
/// <summary>
/// Handlers receive the header lines as a string list.
/// </summary>
public delegate void TSBHTTPHeadersEvent(object Sender, SBStringList.TElStringList Headers);
public enum TSBHTTPMethod
{
/// <summary>
/// hmCustom comes last, after the standard method names.
/// </summary>
hmGet, hmPost, hmHead, hmOptions, hmDelete, hmTrace, hmPut, hmConnect, hmCustom	
}
/// <summary>
/// Explicitly numbered multipart modes from 0 to 2.
/// </summary>
public enum TSBHTTPMultipartMode
{
hmpFormData = 0, 
hmpRelated = 1, 
hmpCustom = 2	
}
}

namespace SBWebSocketCommon
{
public enum TSBMsgType
{
/// <summary>
/// wmtNone is 0, and the binary and text types follow it.
/// </summary>
wmtNone = 0, 
wmtBinary = 1, 
wmtText = 2	
}
public delegate void TSBWSBeforeMsgSendEvent(object Sender, TElWebSocketMessage Msg);
/// <summary>
/// Buffer carries a piece of a message, and Last marks the final piece; the text event uses the
/// same pattern.
/// </summary>
public delegate void TSBWSBinaryDataEvent(object Sender, byte[] Buffer, bool Last);
/// <summary>
/// Remote and an integer close description come with the event.
/// </summary>
public delegate void TSBWSCloseConnectionEvent(object Sender, bool Remote, int CloseDescription);
public delegate void TSBWSMsgReceivedEvent(object Sender, TElWebSocketMessage Msg);
public delegate void TSBWSPongEvent(object Sender);
public delegate void TSBWSTextDataEvent(object Sender, string Text, bool Last);
}
