/*
 * Holds server-side HTTP state: a session record with login, OAuth2 token and expiry data,
 * per-request parameters that decide whether a request counts as authenticated, and OAuth2 client
 * application records. Two base classes define list operations for application records and
 * sessions, and each of their members throws EElHTTPSServerError until a subclass overrides it.
 * The memory variants keep entries in an ArrayList guarded by a TElSharedResource. Each of their
 * public operations takes a re-entrant Lock and releases it in a finally block, so a caller can
 * wrap several operations in its own Lock/Unlock pair. The stores free their entries on Clear and
 * Destroy, while Remove hands an entry back without freeing it.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using SBUtils;
using SBStrUtils;
using SBRandom;
using SBOAuth2;
using SBHTTPSConstants;
using SBHTTPSCommon;
using SBStringList;
using SBSharedResource;

namespace SBHTTPSServer {
/// <summary>
/// Every constructor passes its arguments unchanged to the matching ESecureBlackboxError
/// constructor; the overloads only let callers choose integer or string format parameters and an
/// optional supplementary error code.
/// </summary>
public class EElHTTPSServerError : ESecureBlackboxError {
	
	public EElHTTPSServerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {
	}
	
	public EElHTTPSServerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {
	}
	
	public EElHTTPSServerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {
	}
	
	public EElHTTPSServerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) {
	}
	
	public EElHTTPSServerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) {
	}
	
	public EElHTTPSServerError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4) {
	}
	
	public EElHTTPSServerError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3) {
	}
	
	public EElHTTPSServerError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3) {
	}
	
	public EElHTTPSServerError(int AErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {
	}
	
	public EElHTTPSServerError(int AErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {
	}
	
	public EElHTTPSServerError(int AErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {
	}
	
	public EElHTTPSServerError(int AErrorCode, string AMessageFormat, string Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {
	}
	
	public EElHTTPSServerError(int AErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, AMessageFormat, Param1) {
	}
	
	public EElHTTPSServerError(int AErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, AMessageFormat, Param1) {
	}
	
	public EElHTTPSServerError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage) {
	}
	
	public EElHTTPSServerError(int AErrorCode, string AMessage, Exception InnerException) : base(AErrorCode, AMessage, InnerException) {
	}
	
	public EElHTTPSServerError(int AErrorCode, int ASupplErrorCode, string AMessage) : base(AErrorCode, ASupplErrorCode, AMessage) {
	}
	
	public EElHTTPSServerError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage) {
	}
	
	public EElHTTPSServerError(string AMessage) : base(AMessage) {
	}
} // class EElHTTPSServerError

/// <summary>
/// Keeps one client session: an identifier with an expiry time, password-login state, and an OAuth2
/// block (authorization code, tokens, state, grant type) that ResetOAuth2 can clear without ending
/// the session.
/// </summary>
public class TElHTTPSession : TSBDisposableBase {
	protected internal string FSessionID;
	protected internal string FUsername;
	/// <summary>
	/// An empty date here means the session never expires; IsExpired checks for the empty date
	/// before it compares times.
	/// </summary>
	protected internal DateTime FExpires;
	protected internal bool FAuthenticated;
	protected internal bool FOAuth2Authenticated;
	protected internal string FRedirectURL;
	protected internal string FAuthCode;
	protected internal string FAccessToken;
	protected internal string FRefreshToken;
	/// <summary>
	/// Same convention as FExpires: an empty date means the access token has no expiry, and
	/// IsAccessTokenExpired then returns false.
	/// </summary>
	protected internal DateTime FTokenExpires;
	protected internal string FState;
	protected internal TSBOAuth2GrantType FGrantType;
	/// <summary>
	/// Arbitrary caller data; while FOwnTag is true, which is the default, Destroy frees it, so set
	/// OwnTag to false before storing an object that something else also frees.
	/// </summary>
	protected internal object FTag;
	protected internal bool FOwnTag;
	protected internal string FConfirmPostfix;
	protected internal string FCSRFValue;
	/// <summary>
	/// Read and written only through AuthAttempts; nothing in this class changes it after the
	/// constructor sets it to zero.
	/// </summary>
	protected internal int FAuthAttempts;
	
	/// <summary>
	/// Starts with empty strings and empty dates, so a new session has no ID and never expires
	/// until Generate is called.
	/// </summary>
	public TElHTTPSession() {
		FSessionID = SBStrUtils.__Global.EmptyString;
		FUsername = SBStrUtils.__Global.EmptyString;
		FRedirectURL = SBStrUtils.__Global.EmptyString;
		FAuthCode = SBStrUtils.__Global.EmptyString;
		FAccessToken = SBStrUtils.__Global.EmptyString;
		FState = SBStrUtils.__Global.EmptyString;
		FRefreshToken = SBStrUtils.__Global.EmptyString;
		FConfirmPostfix = SBStrUtils.__Global.EmptyString;
		FCSRFValue = SBStrUtils.__Global.EmptyString;
		FExpires = SBUtils.__Global.EmptyDateTime();
		FTokenExpires = SBUtils.__Global.EmptyDateTime();
		FAuthenticated = false;
		FOAuth2Authenticated = false;
		FGrantType = default(TSBOAuth2GrantType);
		FTag = null;
		FOwnTag = true;
		FAuthAttempts = 0;
	} // TElHTTPSession.TElHTTPSession
	
	public override void Destroy() {
		// The tag is freed only when the session owns it; FreeAndNil takes an object reference, so
		// the tag is copied to a local and the nil result is written back to FTag.
		if (FOwnTag && FTag != null) {
			object TempObj = FTag;
			SBUtils.__Global.FreeAndNil(ref TempObj);
			FTag = TempObj;
		}

		SBUtils.__Global.ReleaseString(ref FSessionID);
		SBUtils.__Global.ReleaseString(ref FUsername);
		SBUtils.__Global.ReleaseString(ref FRedirectURL);
		SBUtils.__Global.ReleaseString(ref FAuthCode);
		SBUtils.__Global.ReleaseString(ref FAccessToken);
		SBUtils.__Global.ReleaseString(ref FState);
		SBUtils.__Global.ReleaseString(ref FConfirmPostfix);
		SBUtils.__Global.ReleaseString(ref FCSRFValue);

		base.Destroy();
	} // TElHTTPSession.Destroy
	
	/// <summary>
	/// Gives the session a fresh random ID from SBRndString(32) and sets the expiry TTL
	/// milliseconds after the current UTC time; for example, TTL = 600000 gives an expiry ten
	/// minutes from now. Calling it again replaces the ID, so a store lookup by the old ID no
	/// longer finds this session.
	/// </summary>
	public void Generate(int TTL) {
		FSessionID = SBRandom.__Global.SBRndString(32);
		FExpires = SBUtils.__Global.DateTimeAddMillis(SBUtils.__Global.UTCNow(), TTL);
	} // TElHTTPSession.Generate
	
	/// <summary>
	/// Clears everything tied to one OAuth2 exchange, including the redirect URL, confirm postfix
	/// and CSRF value. It leaves the session ID, expiry, username, password-login flag, grant type,
	/// tag and attempt counter as they are, so the same session can start a new OAuth2 flow.
	/// </summary>
	public void ResetOAuth2() {
		FAuthCode = SBStrUtils.__Global.EmptyString;
		FAccessToken = SBStrUtils.__Global.EmptyString;
		FState = SBStrUtils.__Global.EmptyString;
		FRefreshToken = SBStrUtils.__Global.EmptyString;
		FTokenExpires = SBUtils.__Global.EmptyDateTime();
		FOAuth2Authenticated = false;
		FRedirectURL = SBStrUtils.__Global.EmptyString;
		FConfirmPostfix = SBStrUtils.__Global.EmptyString;
		FCSRFValue = SBStrUtils.__Global.EmptyString;
	} // TElHTTPSession.ResetOAuth2
	
	/// <summary>
	/// Returns true only when an expiry is set and lies before the current UTC time; with FExpires
	/// empty the result is false, so a session on which Generate was never called never counts as
	/// expired.
	/// </summary>
	public bool IsExpired() {
		return !SBUtils.__Global.IsEmptyDateTime(FExpires) && SBUtils.__Global.DateTimeBefore(FExpires, SBUtils.__Global.UTCNow());
	} // TElHTTPSession.IsExpired
	
	public bool IsAccessTokenExpired() {
		return !SBUtils.__Global.IsEmptyDateTime(FTokenExpires) && SBUtils.__Global.DateTimeBefore(FTokenExpires, SBUtils.__Global.UTCNow());
	} // TElHTTPSession.IsAccessTokenExpired
	
	public string SessionID {
		get { return FSessionID; }
		set { FSessionID = value; }
	} // TElHTTPSession.get_SessionID
	
	public string Username {
		get { return FUsername; }
		set { FUsername = value; }
	} // TElHTTPSession.get_Username
	
	/// <summary>
	/// Read-only: the expiry changes only through Generate.
	/// </summary>
	public DateTime Expires {
		get { return FExpires; }
	} // TElHTTPSession.get_Expires
	
	public bool Authenticated {
		get { return FAuthenticated; }
		set { FAuthenticated = value; }
	} // TElHTTPSession.get_Authenticated
	
	public bool OAuth2Authenticated {
		get { return FOAuth2Authenticated; }
		set { FOAuth2Authenticated = value; }
	} // TElHTTPSession.get_OAuth2Authenticated
	
	public string RedirectURL {
		get { return FRedirectURL; }
		set { FRedirectURL = value; }
	} // TElHTTPSession.get_RedirectURL
	
	public object Tag {
		get { return FTag; }
		set { FTag = value; }
	} // TElHTTPSession.get_Tag
	
	public bool OwnTag {
		get { return FOwnTag; }
		set { FOwnTag = value; }
	} // TElHTTPSession.get_OwnTag
	
	public string AuthCode {
		get { return FAuthCode; }
		set { FAuthCode = value; }
	} // TElHTTPSession.get_AuthCode
	
	public string AccessToken {
		get { return FAccessToken; }
		set { FAccessToken = value; }
	} // TElHTTPSession.get_AccessToken
	
	public string RefreshToken {
		get { return FRefreshToken; }
		set { FRefreshToken = value; }
	} // TElHTTPSession.get_RefreshToken
	
	public DateTime TokenExpires {
		get { return FTokenExpires; }
		set { FTokenExpires = value; }
	} // TElHTTPSession.get_TokenExpires
	
	public string State {
		get { return FState; }
		set { FState = value; }
	} // TElHTTPSession.get_State
	
	public TSBOAuth2GrantType GrantType {
		get { return FGrantType; }
		set { FGrantType = value; }
	} // TElHTTPSession.get_GrantType
	
	public string ConfirmPostfix {
		get { return FConfirmPostfix; }
		set { FConfirmPostfix = value; }
	} // TElHTTPSession.get_ConfirmPostfix
	
	public string CSRFValue {
		get { return FCSRFValue; }
		set { FCSRFValue = value; }
	} // TElHTTPSession.get_CSRFValue
	
	public int AuthAttempts {
		get { return FAuthAttempts; }
		set { FAuthAttempts = value; }
	} // TElHTTPSession.get_AuthAttempts
} // class TElHTTPSession

/// <summary>
/// Carries what the server parsed from one request plus the authentication rules applied to it;
/// IsAuthenticated combines SkipAuth, RequireAuth, RequireOAuth2 and the attached session.
/// </summary>
public class TElHTTPServerRequestParams : TElHTTPCustomRequestParams {
	protected internal string FAuthMethod;
	protected internal TSBHTTPVersion FHTTPVersion;
	protected internal TSBHTTPMethod FMethod;
	protected internal string FMethodStr;
	protected internal string FCustomMethod;
	protected internal string FURL;
	protected internal long FContentReceived;
	/// <summary>
	/// The transfer- and content-encoding flags below have getters only, so they can be set only
	/// through these protected internal fields.
	/// </summary>
	protected internal bool FTransferEncSet;
	protected internal bool FInvalidTransferEnc;
	protected internal bool FChunked;
	protected internal bool FCompressed;
	protected internal bool FGZipped;
	protected internal bool FDeflated;
	protected internal bool FIdentity;
	protected internal bool FAcceptCompression;
	protected internal bool FAcceptChunked;
	protected internal bool FAcceptGZip;
	protected internal bool FAcceptDeflate;
	protected internal bool FPreferGzip;
	protected internal bool FAcceptIdentity;
	protected internal bool FExpects100Continue;
	protected internal bool FKeepAlive;
	protected internal bool FRequireAuth;
	protected internal bool FSkipAuth;
	protected internal bool FWebSocketRequest;
	/// <summary>
	/// A reference to a session held elsewhere: Destroy does not free it and Assign does not copy
	/// it.
	/// </summary>
	protected internal TElHTTPSession FSession;
	protected internal bool FRequireOAuth2;
	
	public TElHTTPServerRequestParams() {
		FURL = SBStrUtils.__Global.EmptyString;
		FCustomMethod = SBStrUtils.__Global.EmptyString;
		FWebSocketRequest = false;
		FSession = null;
		FRequireOAuth2 = false;
		FSkipAuth = false;
	} // TElHTTPServerRequestParams.TElHTTPServerRequestParams
	
	/// <summary>
	/// Only the URL and custom method strings are reset; FSession is left untouched, so destroying
	/// the params never frees the session they point to.
	/// </summary>
	public override void Destroy() {
		FURL = SBStrUtils.__Global.EmptyString;
		FCustomMethod = SBStrUtils.__Global.EmptyString;
		base.Destroy();
	} // TElHTTPServerRequestParams.Destroy
	
	/// <summary>
	/// Copies the base fields first. When Source is a TElHTTPServerRequestParams it then copies
	/// only the version, method, custom method, URL and WebSocket flag; Session, RequireAuth,
	/// RequireOAuth2, SkipAuth and the encoding flags keep the target's values.
	/// </summary>
	public void Assign(object Source) {
		TElHTTPServerRequestParams o = this;
		base.Assign(Source);
		if (Source is TElHTTPServerRequestParams) {
			o.HTTPVersion = (Source as TElHTTPServerRequestParams).HTTPVersion;
			o.Method = (Source as TElHTTPServerRequestParams).Method;
			o.CustomMethod = (Source as TElHTTPServerRequestParams).CustomMethod;
			o.URL = (Source as TElHTTPServerRequestParams).URL;
			FWebSocketRequest = (Source as TElHTTPServerRequestParams).WebSocketRequest;
		} // if
	} // TElHTTPServerRequestParams.Assign
	
	/// <summary>
	/// Because Assign skips the session and the auth flags, a clone starts with no session, and
	/// RequireAuth, RequireOAuth2 and SkipAuth are false.
	/// </summary>
	public override object Clone() {
		TElHTTPServerRequestParams Result = new TElHTTPServerRequestParams();
		Result.Assign(this);
		return Result;
	} // TElHTTPServerRequestParams.Clone
	
	/// <summary>
	/// Decides access in three steps. SkipAuth alone grants access. Otherwise RequireAuth demands
	/// an attached, authenticated session, and with RequireAuth false the first result is true.
	/// Finally, RequireOAuth2 also demands that the session be OAuth2-authenticated. Example:
	/// RequireAuth false, RequireOAuth2 true and no session gives true, then false, so OAuth2 is
	/// enforced even when plain login is not required.
	/// </summary>
	public bool IsAuthenticated() {
		TElHTTPServerRequestParams o = this;
		if (FSkipAuth) {
			return FSkipAuth;
		} // if
		// With RequireAuth true and a null or unauthenticated session this gives false; the null
		// test comes before Authenticated, so a missing session is never dereferenced.
		bool Result = (o.RequireAuth && FSession != null && FSession.Authenticated) ? true : (!o.RequireAuth);
		if (Result && FRequireOAuth2) {
			Result = Result && FSession != null && FSession.OAuth2Authenticated;
		} // if
		return Result;
	} // TElHTTPServerRequestParams.IsAuthenticated
	
	public string CustomMethod {
		get { return FCustomMethod; }
		set { FCustomMethod = value; }
	} // TElHTTPServerRequestParams.get_CustomMethod
	
	public bool Expects100Continue {
		get { return FExpects100Continue; }
		set { FExpects100Continue = value; }
	} // TElHTTPServerRequestParams.get_Expects100Continue
	
	public TSBHTTPVersion HTTPVersion {
		get { return FHTTPVersion; }
		set { FHTTPVersion = value; }
	} // TElHTTPServerRequestParams.get_HTTPVersion
	
	public bool KeepAlive {
		get { return FKeepAlive; }
		set { FKeepAlive = value; }
	} // TElHTTPServerRequestParams.get_KeepAlive
	
	public TSBHTTPMethod Method {
		get { return FMethod; }
		set { FMethod = value; }
	} // TElHTTPServerRequestParams.get_Method
	
	public string URL {
		get { return FURL; }
		set { FURL = value; }
	} // TElHTTPServerRequestParams.get_URL
	
	public bool Chunked {
		get { return FChunked; }
	} // TElHTTPServerRequestParams.get_Chunked
	
	public bool PreferGzip {
		get { return FPreferGzip; }
	} // TElHTTPServerRequestParams.get_PreferGzip
	
	public bool AcceptGZip {
		get { return FAcceptGZip; }
	} // TElHTTPServerRequestParams.get_AcceptGZip
	
	public bool AcceptDeflate {
		get { return FAcceptDeflate; }
	} // TElHTTPServerRequestParams.get_AcceptDeflate
	
	public bool AcceptChunked {
		get { return FAcceptChunked; }
	} // TElHTTPServerRequestParams.get_AcceptChunked
	
	public bool AcceptIdentity {
		get { return FAcceptIdentity; }
	} // TElHTTPServerRequestParams.get_AcceptIdentity
	
	public string AuthMethod {
		get { return FAuthMethod; }
	} // TElHTTPServerRequestParams.get_AuthMethod
	
	public bool RequireAuth {
		get { return FRequireAuth; }
		set { FRequireAuth = value; }
	} // TElHTTPServerRequestParams.get_RequireAuth
	
	public bool WebSocketRequest {
		get { return FWebSocketRequest; }
	} // TElHTTPServerRequestParams.get_WebSocketRequest
	
	public TElHTTPSession Session {
		get { return FSession; }
		set { FSession = value; }
	} // TElHTTPServerRequestParams.get_Session
	
	public bool RequireOAuth2 {
		get { return FRequireOAuth2; }
		set { FRequireOAuth2 = value; }
	} // TElHTTPServerRequestParams.get_RequireOAuth2
	
	public bool SkipAuth {
		get { return FSkipAuth; }
		set { FSkipAuth = value; }
	} // TElHTTPServerRequestParams.get_SkipAuth
} // class TElHTTPServerRequestParams

/// <summary>
/// Describes one OAuth2 client: ID and secret, display name, redirect URI and a scope list that the
/// object owns and frees in Destroy.
/// </summary>
public class TElHTTPOAuth2ApplicationInfo : TSBDisposableBase {
	protected internal string FClientID;
	protected internal string FClientSecret;
	protected internal string FName;
	protected internal string FRedirectURI;
	protected internal SBStringList.TElStringList FScopes;
	
	public TElHTTPOAuth2ApplicationInfo() {
		FClientID = SBStrUtils.__Global.EmptyString;
		FClientSecret = SBStrUtils.__Global.EmptyString;
		FName = SBStrUtils.__Global.EmptyString;
		FRedirectURI = SBStrUtils.__Global.EmptyString;
		FScopes = new SBStringList.TElStringList();
	} // TElHTTPOAuth2ApplicationInfo.TElHTTPOAuth2ApplicationInfo
	
	/// <summary>
	/// The ID and secret stay empty until Generate or the setters fill them.
	/// </summary>
	public TElHTTPOAuth2ApplicationInfo(string Name, string RedirectURI) {
		FClientID = SBStrUtils.__Global.EmptyString;
		FClientSecret = SBStrUtils.__Global.EmptyString;
		FName = Name;
		FRedirectURI = RedirectURI;
		FScopes = new SBStringList.TElStringList();
	} // TElHTTPOAuth2ApplicationInfo.TElHTTPOAuth2ApplicationInfo
	
	public override void Destroy() {
		SBUtils.__Global.ReleaseString(ref FClientID);
		SBUtils.__Global.ReleaseString(ref FClientSecret);
		SBUtils.__Global.ReleaseString(ref FName);
		SBUtils.__Global.ReleaseString(ref FRedirectURI);
		object TempObj = FScopes;
		SBUtils.__Global.FreeAndNil(ref TempObj);
		FScopes = (SBStringList.TElStringList)(TempObj);

		base.Destroy();
	} // TElHTTPOAuth2ApplicationInfo.Destroy
	
	/// <summary>
	/// Uses the default lengths of 32 for the ID and 48 for the secret, passed to the two-argument
	/// overload.
	/// </summary>
	public void Generate() {
		TElHTTPOAuth2ApplicationInfo o = this;
		o.Generate(32, 48);
	} // TElHTTPOAuth2ApplicationInfo.Generate
	
	/// <summary>
	/// Overwrites any existing ID and secret with new random strings, so a storage Find on the old
	/// ID no longer returns this record.
	/// </summary>
	public void Generate(int IDLen, int SecretLen) {
		FClientID = SBRandom.__Global.SBRndString(IDLen);
		FClientSecret = SBRandom.__Global.SBRndString(SecretLen);
	} // TElHTTPOAuth2ApplicationInfo.Generate
	
	public string ClientID {
		get { return FClientID; }
		set { FClientID = value; }
	} // TElHTTPOAuth2ApplicationInfo.get_ClientID
	
	public string ClientSecret {
		get { return FClientSecret; }
		set { FClientSecret = value; }
	} // TElHTTPOAuth2ApplicationInfo.get_ClientSecret
	
	public string Name {
		get { return FName; }
		set { FName = value; }
	} // TElHTTPOAuth2ApplicationInfo.get_Name
	
	public string RedirectURI {
		get { return FRedirectURI; }
		set { FRedirectURI = value; }
	} // TElHTTPOAuth2ApplicationInfo.get_RedirectURI
	
	/// <summary>
	/// Getter only: callers edit the owned list in place rather than replace it.
	/// </summary>
	public SBStringList.TElStringList Scopes {
		get { return FScopes; }
	} // TElHTTPOAuth2ApplicationInfo.get_Scopes
} // class TElHTTPOAuth2ApplicationInfo

/// <summary>
/// Base contract for application stores. Every operation throws EElHTTPSServerError until a
/// subclass overrides it, and Count and the indexer go through the overridable GetCount and
/// GetApplicationInfo.
/// </summary>
public class TElHTTPOAuth2CustomApplicationStorage : TSBDisposableBase {
	/// <summary>
	/// Set by subclasses while a thread holds the lock; the memory storage reads it together with
	/// the owner thread ID to detect nested calls.
	/// </summary>
	protected internal bool FLocked;
	
	protected virtual int GetCount() {
		throw new EElHTTPSServerError("Not implemented");
	} // TElHTTPOAuth2CustomApplicationStorage.GetCount
	
	protected virtual TElHTTPOAuth2ApplicationInfo GetApplicationInfo(int Index) {
		throw new EElHTTPSServerError("Not implemented");
	} // TElHTTPOAuth2CustomApplicationStorage.GetApplicationInfo
	
	public TElHTTPOAuth2CustomApplicationStorage() {
		// do nothing
	} // TElHTTPOAuth2CustomApplicationStorage.TElHTTPOAuth2CustomApplicationStorage
	
	public override void Destroy() {
		base.Destroy();
	} // TElHTTPOAuth2CustomApplicationStorage.Destroy
	
	public virtual void Lock() {
		throw new EElHTTPSServerError("Not implemented");
	} // TElHTTPOAuth2CustomApplicationStorage.Lock
	
	public virtual void Unlock() {
		throw new EElHTTPSServerError("Not implemented");
	} // TElHTTPOAuth2CustomApplicationStorage.Unlock
	
	public virtual void Clear() {
		throw new EElHTTPSServerError("Not implemented");
	} // TElHTTPOAuth2CustomApplicationStorage.Clear
	
	public virtual int Add(TElHTTPOAuth2ApplicationInfo Info) {
		throw new EElHTTPSServerError("Not implemented");
	} // TElHTTPOAuth2CustomApplicationStorage.Add
	
	public virtual TElHTTPOAuth2ApplicationInfo Remove(int Index) {
		throw new EElHTTPSServerError("Not implemented");
	} // TElHTTPOAuth2CustomApplicationStorage.Remove
	
	public virtual TElHTTPOAuth2ApplicationInfo Find(string ClientID) {
		throw new EElHTTPSServerError("Not implemented");
	} // TElHTTPOAuth2CustomApplicationStorage.Find
	
	/// <summary>
	/// Read through GetCount, so in the memory storage each read takes and releases the lock.
	/// </summary>
	public int Count {
		get { return GetCount(); }
	} // TElHTTPOAuth2CustomApplicationStorage.get_Count
	
	/// <summary>
	/// IndexerName exposes this indexer as a property named Applications to .NET languages that do
	/// not use C# indexer syntax.
	/// </summary>
	[IndexerName("Applications")]
	public TElHTTPOAuth2ApplicationInfo this[int Index] {
		get { return GetApplicationInfo(Index); }
	}
} // class TElHTTPOAuth2CustomApplicationStorage

/// <summary>
/// Keeps application records in an ArrayList in insertion order. Reads and writes alike take the
/// shared resource in write mode, and records added here are freed by Clear and Destroy.
/// </summary>
public class TElHTTPOAuth2MemoryApplicationStorage : TElHTTPOAuth2CustomApplicationStorage {
	protected internal SBSharedResource.TElSharedResource FMtx;
	protected internal ArrayList FInfos;
	/// <summary>
	/// The thread that holds the lock and how many unmatched Lock calls it has made; both change
	/// only while FMtx is held.
	/// </summary>
	private int FOwnerThread = 0;
	private int FLockDepth = 0;
	
	protected override int GetCount() {
		Lock();
		try {
			return FInfos.Count;
		} finally {
			Unlock();
		}
	} // TElHTTPOAuth2MemoryApplicationStorage.GetCount
	
	/// <summary>
	/// Index must lie in 0..Count-1; otherwise ArrayList throws, and the finally block still
	/// releases the lock.
	/// </summary>
	protected override TElHTTPOAuth2ApplicationInfo GetApplicationInfo(int Index) {
		Lock();
		try {
			return FInfos[Index] as TElHTTPOAuth2ApplicationInfo;
		} finally {
			Unlock();
		}
	} // TElHTTPOAuth2MemoryApplicationStorage.GetApplicationInfo
	
	public TElHTTPOAuth2MemoryApplicationStorage() {
		FMtx = new SBSharedResource.TElSharedResource();
		FInfos = new ArrayList();
	} // TElHTTPOAuth2MemoryApplicationStorage.TElHTTPOAuth2MemoryApplicationStorage
	
	/// <summary>
	/// Takes the resource, frees every record and then the list, and frees the resource itself in
	/// the finally block, so the store must not be used after Destroy.
	/// </summary>
	public override void Destroy() {
		FMtx.WaitToWrite();
		try {
			TElHTTPOAuth2ApplicationInfo Info;
			for (int Cnt_ = 0; Cnt_ <= FInfos.Count - 1; Cnt_++) {
				Info = FInfos[Cnt_] as TElHTTPOAuth2ApplicationInfo;
				object TempObj = Info;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				Info = (TElHTTPOAuth2ApplicationInfo)TempObj;
			}
			object TempObj__ = FInfos;
			SBUtils.__Global.FreeAndNil(ref TempObj__);
			FInfos = (ArrayList)TempObj__;
		} finally {
			object TempObj___ = FMtx;
			SBUtils.__Global.FreeAndNil(ref TempObj___);
			FMtx = (SBSharedResource.TElSharedResource)TempObj___;
		}

		base.Destroy();
	} // TElHTTPOAuth2MemoryApplicationStorage.Destroy
	
	public override void Lock() {
		// A nested Lock call from the thread that already holds the lock only increases the
		// depth; any other thread waits in WaitToWrite until the resource is released.
		int CurThread = System.Threading.Thread.CurrentThread.ManagedThreadId;
		if (FLocked && FOwnerThread == CurThread) {
			// Example: a caller's Lock sets depth 1, a Find inside it raises the depth to 2, and
			// Find's Unlock drops it back to 1, so the store stays locked until the caller's own
			// Unlock reaches 0.
			FLockDepth++;
		} else {
			FMtx.WaitToWrite();
			FOwnerThread = CurThread;
			FLockDepth = 1;
			FLocked = true;
		} // if
	} // TElHTTPOAuth2MemoryApplicationStorage.Lock
	
	public override void Unlock() {
		// Unlock only calls Done when the owning thread leaves its outermost Lock, so an extra
		// Unlock without a matching Lock does nothing instead of releasing the shared resource twice.
		if (FLocked && FOwnerThread == System.Threading.Thread.CurrentThread.ManagedThreadId) {
			FLockDepth--;
			if (FLockDepth == 0) {
				FOwnerThread = 0;
				FLocked = false;
				FMtx.Done();
			} // if
		} // if
	} // TElHTTPOAuth2MemoryApplicationStorage.Unlock
	
	/// <summary>
	/// Frees each record and then empties the list; any reference obtained earlier through Find or
	/// the indexer then points to a destroyed object.
	/// </summary>
	public override void Clear() {
		Lock();
		try {
			TElHTTPOAuth2ApplicationInfo Info;
			for (int Cnt_ = 0; Cnt_ <= FInfos.Count - 1; Cnt_++) {
				Info = FInfos[Cnt_] as TElHTTPOAuth2ApplicationInfo;
				object TempObj = Info;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				Info = (TElHTTPOAuth2ApplicationInfo)TempObj;
			}
			FInfos.Clear();
		} finally {
			Unlock();
		}
	} // TElHTTPOAuth2MemoryApplicationStorage.Clear
	
	/// <summary>
	/// Returns the new record's index from ArrayList.Add, which equals Count before the call.
	/// Duplicate objects or ClientIDs are not rejected, and the store takes over freeing the
	/// record.
	/// </summary>
	public override int Add(TElHTTPOAuth2ApplicationInfo Info) {
		Lock();
		try {
			return FInfos.Add(Info);
		} finally {
			Unlock();
		}
	} // TElHTTPOAuth2MemoryApplicationStorage.Add
	
	/// <summary>
	/// Takes the record out without freeing it, so the caller becomes responsible for it; later
	/// records shift down one index.
	/// </summary>
	public override TElHTTPOAuth2ApplicationInfo Remove(int Index) {
		Lock();
		TElHTTPOAuth2ApplicationInfo Result;
		try {
			Result = FInfos[Index] as TElHTTPOAuth2ApplicationInfo;
			FInfos.RemoveAt(Index);
		} finally {
			Unlock();
		}
		return Result;
	} // TElHTTPOAuth2MemoryApplicationStorage.Remove
	
	/// <summary>
	/// Scans the records in order with StringEquals. The first record whose ClientID matches is
	/// returned, so with duplicate IDs the earliest one added wins, and null comes back when none
	/// match. The return inside try still runs Unlock through finally.
	/// </summary>
	public override TElHTTPOAuth2ApplicationInfo Find(string ClientID) {
		int i;
		TElHTTPOAuth2ApplicationInfo Result = null;
		Lock();
		try {
			for (int Cnt_ = 0; Cnt_ <= FInfos.Count - 1; Cnt_++) {
				i = Cnt_;
				if (SBStrUtils.__Global.StringEquals(ClientID, (FInfos[i] as TElHTTPOAuth2ApplicationInfo).ClientID)) {
					Result = FInfos[i] as TElHTTPOAuth2ApplicationInfo;
					return Result;
				} // if
			}
		} finally {
			Unlock();
		}
		return Result;
	} // TElHTTPOAuth2MemoryApplicationStorage.Find
} // class TElHTTPOAuth2MemoryApplicationStorage

/// <summary>
/// Base contract for session stores, with lookups by session ID, authorization code, access token
/// and refresh token; each operation throws EElHTTPSServerError until a subclass overrides it.
/// </summary>
public class TElHTTPCustomSessionManager : TSBDisposableBase {
	protected internal bool FLocked;
	
	protected virtual int GetCount() {
		throw new EElHTTPSServerError("Not implemented");
	} // TElHTTPCustomSessionManager.GetCount
	
	protected virtual TElHTTPSession GetSession(int Index) {
		throw new EElHTTPSServerError("Not implemented");
	} // TElHTTPCustomSessionManager.GetSession
	
	public TElHTTPCustomSessionManager() {
		// do nothing
	} // TElHTTPCustomSessionManager.TElHTTPCustomSessionManager
	
	public override void Destroy() {
		base.Destroy();
	} // TElHTTPCustomSessionManager.Destroy
	
	public virtual void Lock() {
		throw new EElHTTPSServerError("Not implemented");
	} // TElHTTPCustomSessionManager.Lock
	
	public virtual void Unlock() {
		throw new EElHTTPSServerError("Not implemented");
	} // TElHTTPCustomSessionManager.Unlock
	
	public virtual void Clear() {
		throw new EElHTTPSServerError("Not implemented");
	} // TElHTTPCustomSessionManager.Clear
	
	public virtual int Add(TElHTTPSession Session) {
		throw new EElHTTPSServerError("Not implemented");
	} // TElHTTPCustomSessionManager.Add
	
	/// <summary>
	/// There are three Remove overloads: by index returns the removed session, by ID returns it or
	/// null, and by object reports success as a bool.
	/// </summary>
	public virtual TElHTTPSession Remove(int Index) {
		throw new EElHTTPSServerError("Not implemented");
	} // TElHTTPCustomSessionManager.Remove
	
	public virtual TElHTTPSession Remove(string SessionID) {
		throw new EElHTTPSServerError("Not implemented");
	} // TElHTTPCustomSessionManager.Remove
	
	public virtual bool Remove(TElHTTPSession Session) {
		throw new EElHTTPSServerError("Not implemented");
	} // TElHTTPCustomSessionManager.Remove
	
	public virtual TElHTTPSession FindBySessionID(string SessionID) {
		throw new EElHTTPSServerError("Not implemented");
	} // TElHTTPCustomSessionManager.FindBySessionID
	
	public virtual TElHTTPSession FindByAuthCode(string AuthCode) {
		throw new EElHTTPSServerError("Not implemented");
	} // TElHTTPCustomSessionManager.FindByAuthCode
	
	public virtual TElHTTPSession FindByAccessToken(string Token) {
		throw new EElHTTPSServerError("Not implemented");
	} // TElHTTPCustomSessionManager.FindByAccessToken
	
	public virtual TElHTTPSession FindByRefreshToken(string Token) {
		throw new EElHTTPSServerError("Not implemented");
	} // TElHTTPCustomSessionManager.FindByRefreshToken
	
	public int Count {
		get { return GetCount(); }
	} // TElHTTPCustomSessionManager.get_Count
	
	/// <summary>
	/// Exposed as a property named Sessions to .NET languages without indexer syntax; reads go
	/// through GetSession.
	/// </summary>
	[IndexerName("Sessions")]
	public TElHTTPSession this[int Index] {
		get { return GetSession(Index); }
	}
} // class TElHTTPCustomSessionManager

/// <summary>
/// Keeps sessions in an ArrayList under the same re-entrant lock scheme as the memory application
/// storage; Clear and Destroy free the sessions, while each Remove overload only detaches one.
/// </summary>
public class TElHTTPMemorySessionManager : TElHTTPCustomSessionManager {
	protected internal SBSharedResource.TElSharedResource FMtx;
	protected internal ArrayList FSessions;
	private int FOwnerThread = 0;
	private int FLockDepth = 0;
	
	protected override int GetCount() {
		Lock();
		try {
			return FSessions.Count;
		} finally {
			Unlock();
		}
	} // TElHTTPMemorySessionManager.GetCount
	
	/// <summary>
	/// Index must lie in 0..Count-1; an out-of-range index makes ArrayList throw, and Unlock still
	/// runs in the finally block.
	/// </summary>
	protected override TElHTTPSession GetSession(int Index) {
		Lock();
		try {
			return FSessions[Index] as TElHTTPSession;
		} finally {
			Unlock();
		}
	} // TElHTTPMemorySessionManager.GetSession
	
	public TElHTTPMemorySessionManager() {
		FMtx = new SBSharedResource.TElSharedResource();
		FSessions = new ArrayList();
	} // TElHTTPMemorySessionManager.TElHTTPMemorySessionManager
	
	/// <summary>
	/// Sessions still in the list are freed here, so references handed out by the Find methods must
	/// not outlive the manager.
	/// </summary>
	public override void Destroy() {
		FMtx.WaitToWrite();
		try {
			TElHTTPSession Session;
			for (int Cnt_ = 0; Cnt_ <= FSessions.Count - 1; Cnt_++) {
				Session = FSessions[Cnt_] as TElHTTPSession;
				object TempObj = Session;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				Session = (TElHTTPSession)TempObj;
			}
			object TempObj__ = FSessions;
			SBUtils.__Global.FreeAndNil(ref TempObj__);
			FSessions = (ArrayList)TempObj__;
		} finally {
			object TempObj___ = FMtx;
			SBUtils.__Global.FreeAndNil(ref TempObj___);
			FMtx = (SBSharedResource.TElSharedResource)TempObj___;
		}

		base.Destroy();
	} // TElHTTPMemorySessionManager.Destroy
	
	public override void Lock() {
		// Same rule as the application storage: a nested Lock from the owning thread only
		// increases the depth, and other threads wait until the resource is released.
		int CurThread = System.Threading.Thread.CurrentThread.ManagedThreadId;
		if (FLocked && FOwnerThread == CurThread) {
			FLockDepth++;
		} else {
			FMtx.WaitToWrite();
			FOwnerThread = CurThread;
			FLockDepth = 1;
			FLocked = true;
		} // if
	} // TElHTTPMemorySessionManager.Lock
	
	public override void Unlock() {
		// A thread that does not own the lock, or an Unlock after the depth has reached 0, leaves
		// the state unchanged.
		if (FLocked && FOwnerThread == System.Threading.Thread.CurrentThread.ManagedThreadId) {
			FLockDepth--;
			if (FLockDepth == 0) {
				FOwnerThread = 0;
				FLocked = false;
				FMtx.Done();
			} // if
		} // if
	} // TElHTTPMemorySessionManager.Unlock
	
	/// <summary>
	/// Empties the store and frees each session; sessions removed earlier are not freed here, since
	/// they are no longer in the list.
	/// </summary>
	public override void Clear() {
		Lock();
		try {
			TElHTTPSession Session;
			for (int Cnt_ = 0; Cnt_ <= FSessions.Count - 1; Cnt_++) {
				Session = FSessions[Cnt_] as TElHTTPSession;
				object TempObj = Session;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				Session = (TElHTTPSession)TempObj;
			}
			FSessions.Clear();
		} finally {
			Unlock();
		}
	} // TElHTTPMemorySessionManager.Clear
	
	/// <summary>
	/// Session IDs are not checked for uniqueness, so after two sessions with the same ID are
	/// added, FindBySessionID and Remove(string) reach only the first.
	/// </summary>
	public override int Add(TElHTTPSession Session) {
		Lock();
		try {
			return FSessions.Add(Session);
		} finally {
			Unlock();
		}
	} // TElHTTPMemorySessionManager.Add
	
	/// <summary>
	/// Detaches the session without freeing it, so the caller becomes its owner; later sessions
	/// shift down one index.
	/// </summary>
	public override TElHTTPSession Remove(int Index) {
		Lock();
		TElHTTPSession Result;
		try {
			Result = FSessions[Index] as TElHTTPSession;
			FSessions.RemoveAt(Index);
		} finally {
			Unlock();
		}
		return Result;
	} // TElHTTPMemorySessionManager.Remove
	
	/// <summary>
	/// Session must not be null, since its SessionID is read directly. The match is by ID, not by
	/// reference, so this removes the first stored session with that ID, which can be a different
	/// object, and the removed session is not freed.
	/// </summary>
	public override bool Remove(TElHTTPSession Session) {
		return Remove(Session.SessionID) != null;
	} // TElHTTPMemorySessionManager.Remove
	
	/// <summary>
	/// Removes and returns the first session whose ID matches, or null when none does; expiry is
	/// not checked, so expired sessions are removed like any other.
	/// </summary>
	public override TElHTTPSession Remove(string SessionID) {
		int i;
		TElHTTPSession Result = default(TElHTTPSession);
		Lock();
		try {
			for (int Cnt_ = 0; Cnt_ <= FSessions.Count - 1; Cnt_++) {
				i = Cnt_;
				if (SBStrUtils.__Global.StringEquals(SessionID, (FSessions[i] as TElHTTPSession).SessionID)) {
					Result = FSessions[i] as TElHTTPSession;
					FSessions.RemoveAt(i);
					return Result;
				} // if
			}
		} finally {
			Unlock();
		}
		return Result;
	} // TElHTTPMemorySessionManager.Remove
	
	/// <summary>
	/// Returns the first session with this ID without calling IsExpired, so testing the expiry is
	/// left to the caller.
	/// </summary>
	public override TElHTTPSession FindBySessionID(string SessionID) {
		int i;
		TElHTTPSession Result = default(TElHTTPSession);
		Lock();
		try {
			for (int Cnt_ = 0; Cnt_ <= FSessions.Count - 1; Cnt_++) {
				i = Cnt_;
				if (SBStrUtils.__Global.StringEquals(SessionID, (FSessions[i] as TElHTTPSession).SessionID)) {
					Result = FSessions[i] as TElHTTPSession;
					return Result;
				} // if
			}
		} finally {
			Unlock();
		}
		return Result;
	} // TElHTTPMemorySessionManager.FindBySessionID
	
	/// <summary>
	/// Same first-match scan over AuthCode; neither OAuth2Authenticated nor any expiry is checked.
	/// </summary>
	public override TElHTTPSession FindByAuthCode(string AuthCode) {
		int i;
		TElHTTPSession Result = default(TElHTTPSession);
		Lock();
		try {
			for (int Cnt_ = 0; Cnt_ <= FSessions.Count - 1; Cnt_++) {
				i = Cnt_;
				if (SBStrUtils.__Global.StringEquals(AuthCode, (FSessions[i] as TElHTTPSession).AuthCode)) {
					Result = FSessions[i] as TElHTTPSession;
					return Result;
				} // if
			}
		} finally {
			Unlock();
		}
		return Result;
	} // TElHTTPMemorySessionManager.FindByAuthCode
	
	/// <summary>
	/// Looks up a session by its access token; token expiry is not checked here, and
	/// IsAccessTokenExpired on the result is left to the caller.
	/// </summary>
	public override TElHTTPSession FindByAccessToken(string Token) {
		int i;
		TElHTTPSession Result = default(TElHTTPSession);
		Lock();
		try {
			for (int Cnt_ = 0; Cnt_ <= FSessions.Count - 1; Cnt_++) {
				i = Cnt_;
				if (SBStrUtils.__Global.StringEquals(Token, (FSessions[i] as TElHTTPSession).AccessToken)) {
					Result = FSessions[i] as TElHTTPSession;
					return Result;
				} // if
			}
		} finally {
			Unlock();
		}
		return Result;
	} // TElHTTPMemorySessionManager.FindByAccessToken
	
	/// <summary>
	/// First match on RefreshToken; as with the other lookups, the returned session stays in the
	/// store, which still owns it.
	/// </summary>
	public override TElHTTPSession FindByRefreshToken(string Token) {
		int i;
		TElHTTPSession Result = default(TElHTTPSession);
		Lock();
		try {
			for (int Cnt_ = 0; Cnt_ <= FSessions.Count - 1; Cnt_++) {
				i = Cnt_;
				if (SBStrUtils.__Global.StringEquals(Token, (FSessions[i] as TElHTTPSession).RefreshToken)) {
					Result = FSessions[i] as TElHTTPSession;
					return Result;
				} // if
			}
		} finally {
			Unlock();
		}
		return Result;
	} // TElHTTPMemorySessionManager.FindByRefreshToken
} // class TElHTTPMemorySessionManager

} // namespace SBHTTPSServer
