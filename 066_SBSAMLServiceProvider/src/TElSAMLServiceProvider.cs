/*
 * Runs a SAML 2.0 service provider on an embedded HTTP server. ProcessHeadersLicensed resets the
 * per-request fields (FCurrentRequest, FCurrentResponse, FCurrentSession, FData, FResponse) and
 * finds or creates the session from cookies. ProcessRequest then routes by path and session stage,
 * and SendResponse writes cookies, headers and either the buffered FResponse or a resource
 * streamed through the resource events. Bodies are gathered by DoData and handled in
 * DoRequestBodyReceived. IdP endpoints and certificates come from metadata or the Add methods. All
 * request state sits in fields, so requests must be handled one at a time.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using SBCustomCertStorage;
using SBHashFunction;
using SBHTTPSClient;
using SBHTTPSCommon;
using SBHTTPSServer;
using SBSSLCommon;
using SBStringList;
using SBTypes;
using SBUtils;
using SBX509;
using SBXMLCore;
using SBXMLSAMLBind;
using SBXMLSAMLCommon;
using SBXMLSAMLCore;
using SBXMLSAMLMetadata;
using SBXMLSAMLProtocol;

namespace SBSAMLServiceProvider
{
	
	/// <summary>
	/// Holds both the provider's configuration (paths, bindings, certificates, IdP endpoint lists)
	/// and the state of the request being handled. The per-request fields are overwritten at the
	/// start of every request, so nothing read from them survives into the next one.
	/// </summary>
	[PopulateAsyncMethodsAttribute(true)]
	[ToolboxItem(true)]
	public class TElSAMLServiceProvider : TSBDisposableBase
	{
		/// <summary>
		/// Binding codes are separate bits so they can be OR-ed into FSLSBindings, FACSBindings and
		/// FARSBindings. Redirect, POST and Artifact together give 8 | 16 | 32 = 56, and testing 56
		/// &amp; 16 gives 16, which is greater than 0. UNDEFINED is what the Detect methods start
		/// from and keep when nothing matched.
		/// </summary>
		private const Int16 SAML_BINDING_UNDEFINED = 1;
		private const Int16 SAML_BINDING_SOAP = 2;
		private const Int16 SAML_BINDING_HTTP_REDIRECT = 8;
		private const Int16 SAML_BINDING_HTTP_POST = 16;
		private const Int16 SAML_BINDING_HTTP_ARTIFACT = 32;
		/// <summary>
		/// Written into outgoing LogoutRequest and ArtifactResolve messages. Incoming messages are
		/// compared with the literal "2.0" instead.
		/// </summary>
		private const String SAML_VERSION = "2.0";
		/// <summary>
		/// Used when the IdP metadata lists no NameID format, and by ChooseNameIDFormat when
		/// FIDPNameIDFormatIndex is negative.
		/// </summary>
		private const String SAML_NAMEID_FORMAT_TRANSIENT = "urn:oasis:names:tc:SAML:2.0:nameid-format:transient";
		
		/// <summary>
		/// Created in the constructor with every server event routed to a Do* handler. Open, Close
		/// and DataAvailable only forward to it, and Destroy frees it first.
		/// </summary>
		protected internal TElHTTPSServer FHTTPSServer;
		/// <summary>
		/// Copied into the Server header of each response when not empty.
		/// </summary>
		protected internal String FServerName;
		/// <summary>
		/// Request being answered. ProcessHeadersLicensed reduces its URL to the path part, and
		/// every later path comparison uses that reduced value.
		/// </summary>
		protected internal TElHTTPServerRequestParams FCurrentRequest;
		protected internal TElHTTPServerResponseParams FCurrentResponse;
		/// <summary>
		/// Body bytes of the current request, appended by DoData. The stream is cleared per
		/// request, and the Detect methods rewind it after copying it out, so later readers start
		/// at byte 0.
		/// </summary>
		protected internal MemoryStream FData;
		/// <summary>
		/// Buffered body for replies that are not a supplied resource: SOAP responses, POST forms,
		/// metadata and failure messages. SendResponse sends it only when its length is above zero
		/// and always empties it afterwards.
		/// </summary>
		protected internal MemoryStream FResponse;
		/// <summary>
		/// Chunk size for OnResourceRead. The default of 1048576 bytes is set in the constructor.
		/// </summary>
		protected internal Int32 FSendBufferSize;
		/// <summary>
		/// Binding used for outgoing AuthnRequest and LogoutRequest. Only the Redirect, POST and
		/// Artifact codes produce output. Any other value sends no message, although the session
		/// stage still advances.
		/// </summary>
		protected internal Int16 FSPToIDPBinding;
		/// <summary>
		/// Written as ProtocolBinding into every AuthnRequest. It also decides which
		/// AssertionConsumerService entry SaveMetadata marks as default.
		/// </summary>
		protected internal Int16 FPreferredIDPToSPBinding;
		/// <summary>
		/// Must be assigned before the first request, otherwise ProcessHeadersLicensed throws. It
		/// holds every session, and removal through it decides whether a logout counts as done.
		/// </summary>
		protected internal TElCustomSessionManager FSessionMgr;
		/// <summary>
		/// Optional replay guard. When it is set, ProcessResponse rejects an assertion that the
		/// cache already knows and records every new one.
		/// </summary>
		protected internal TElSAMLCustomOneTimeUseCache FAssertionsOneTimeUseCache;
		/// <summary>
		/// Session of the current request, always set after ProcessHeadersLicensed returns
		/// normally. DestroySession sets it back to null.
		/// </summary>
		protected internal TElSAMLSPSession FCurrentSession;
		/// <summary>
		/// Base URL that is prefixed to the path fields to build absolute endpoint URLs,
		/// destinations, the issuer and the entity ID. It is also stripped from decoded relay
		/// states.
		/// </summary>
		protected internal String FURL;
		/// <summary>
		/// Paths that need SAML login; a request path must equal an entry exactly.
		/// </summary>
		protected internal TElStringList FProtectedResources;
		/// <summary>
		/// When not empty, replaces FURL + FMetadataURL as the Issuer of AuthnRequest and
		/// LogoutRequest. Responses and ArtifactResolve requests always use FURL + FMetadataURL.
		/// </summary>
		protected internal String FIssuer;
		/// <summary>
		/// Each list holds TElSAMLEndpoint objects. The GetIDP* lookups return the first entry
		/// whose Binding equals the requested code.
		/// </summary>
		protected internal ArrayList FIDPSingleSignOnServices;
		protected internal ArrayList FIDPSingleLogoutServices;
		protected internal ArrayList FIDPArtifactResolutionServices;
		protected internal ArrayList FIDPAttributeQueryServices;
		/// <summary>
		/// FACS, FSLS and FARS are request paths compared exactly with the path of the current
		/// request. With FURL in front they become the absolute URLs that incoming messages must
		/// name as Destination.
		/// </summary>
		protected internal String FACS;
		protected internal String FSLS;
		protected internal String FARS;
		/// <summary>
		/// Path that serves this provider's metadata. FURL + FMetadataURL is also the entity ID,
		/// the default issuer, the artifact issuer and the input to the derived SourceID.
		/// </summary>
		protected internal String FMetadataURL;
		/// <summary>
		/// Bit sets of bindings that SaveMetadata advertises for each service. The constructor
		/// enables Redirect, POST and Artifact for both of them.
		/// </summary>
		protected internal Int16 FSLSBindings;
		protected internal Int16 FACSBindings;
		/// <summary>
		/// Set to SOAP in the constructor and exposed read-only.
		/// </summary>
		protected internal Int16 FARSBindings;
		/// <summary>
		/// Request path that starts a logout from this side, but only while the session is in the
		/// spsResourceSupplied stage.
		/// </summary>
		protected internal String FLogoutPage;
		/// <summary>
		/// Result of IsResourceProtected for the current request, computed in
		/// ProcessHeadersLicensed.
		/// </summary>
		protected internal Boolean FProtected;
		protected internal String FSessionCookieName;
		protected internal String FSAMLSessionCookieName;
		/// <summary>
		/// Verifies signatures on incoming requests, responses and artifact responses.
		/// ConfigureFromMetadata fills it from signing key descriptors, or from key descriptors
		/// that name no use.
		/// </summary>
		protected internal TElX509Certificate FIDPSigningCertificate;
		/// <summary>Set only past the licence checks (tests): the response's signature handler calls the XML verifier at its checked entries.</summary>
		internal bool FLicensedHandlers;
		protected internal TElX509Certificate FIDPEncryptionCertificate;
		/// <summary>
		/// When set, LoadMetadata attaches a signature handler with this certificate before
		/// parsing.
		/// </summary>
		protected internal TElX509Certificate FIDPMetaSigningCertificate;
		/// <summary>
		/// Formats taken from IdP metadata. FIDPNameIDFormatIndex selects the one sent in
		/// NameIDPolicy, and a negative index falls back to the transient format.
		/// </summary>
		protected internal TElStringList FIDPNameIDFormats;
		protected internal Int32 FIDPNameIDFormatIndex;
		protected internal String FIDPPreferredNameIDFormat;
		/// <summary>
		/// salDomain scopes the SAML session cookie to "/". Any other value scopes it to the URL
		/// where the session started. salExactURL also makes SupplyResource demand that the
		/// requested path equals the Path value read from the cookies.
		/// </summary>
		protected internal TSBSAMLAccessLevel FAccessLevel;
		/// <summary>
		/// Passed to Session.Generate for new sessions. When it is above zero, both cookies carry
		/// an Expires attribute taken from the session's Expires.
		/// </summary>
		protected internal Int32 FSessionTTL;
		/// <summary>
		/// Upper bound on the absolute difference between a message's IssueInstant and the current
		/// time, both converted with DateTimeToUnixTime. The comparison is strict: with 30000, a
		/// difference of exactly 30000 passes and 30001 fails.
		/// </summary>
		protected internal Int32 FMaxIssueInstantTimeDiff;
		protected internal Boolean FSignAuthnRequests;
		protected internal Boolean FSignLogoutRequests;
		protected internal Boolean FSignArtifactResolveRequests;
		/// <summary>
		/// IdP metadata loaded by LoadMetadata. The component owns it and frees it in Destroy.
		/// </summary>
		protected internal TElSAMLMetadata FMetadata;
		protected internal TElCustomCertStorage FCertStorage;
		/// <summary>
		/// Signs outgoing requests when the matching Sign flag is set, and always signs SOAP
		/// responses built by CreateResponse. SaveMetadata also publishes it as the signing key.
		/// </summary>
		protected internal TElX509Certificate FSigningCertificate;
		/// <summary>
		/// Decrypts encrypted assertions in ProcessResponse. SaveMetadata also publishes it as the
		/// encryption key.
		/// </summary>
		protected internal TElX509Certificate FEncryptionCertificate;
		protected internal TElX509Certificate FMetaSigningCertificate;
		/// <summary>
		/// Set by SupplyResource and cleared per request. It switches SendResponse from sending
		/// FResponse to serving a resource or redirecting to one.
		/// </summary>
		protected internal Boolean FSupplyResource;
		/// <summary>
		/// When true, the first delivery after login is a 301 redirect to the relay state or the
		/// request URL, and the resource is served on the next request. The session's Redirected
		/// flag records that this step is done.
		/// </summary>
		protected internal Boolean FRedirectToSuppliedResource;
		/// <summary>
		/// RelayState read from the incoming response by LoadResponse. It is reset per request and
		/// is used to pick the resource or redirect target.
		/// </summary>
		protected internal String FRelayState;
		protected internal Boolean FIDPAllowCreateIdentifier;
		protected internal String FRedirectOnLogoutPage;
		protected internal String FRequireAuthnContextClass;
		protected internal Byte[] FIDPSourceID;
		protected internal Boolean FAutoIDPSourceID;
		/// <summary>
		/// Must be assigned for the Artifact binding. Outgoing messages are stored under their
		/// artifact's message handle, and ArtifactResolve requests read them back.
		/// </summary>
		protected internal TElCustomArtifactStorage FArtifactStorage;
		/// <summary>
		/// When set at SendResponse time, the session is destroyed before the headers go out.
		/// SetResponseStatus overwrites it on every call, so the last status set decides.
		/// </summary>
		protected internal Boolean FDestroySession;
		/// <summary>
		/// Stored XML fetched for an incoming ArtifactResolve. CreateResponse parses it into the
		/// ArtifactResponse.
		/// </summary>
		protected internal String FArtifact;
		/// <summary>
		/// This provider's artifact source ID. While it is empty, GetSourceID derives one by
		/// hashing FURL + FMetadataURL.
		/// </summary>
		protected internal Byte[] FSourceID;
		protected internal Boolean FSignMetadata;
		protected internal String FIDPEntityID;
		/// <summary>
		/// Filled by OnResponderError when the IdP reports a failure status. When it is not empty,
		/// SendResponse sends a 301 to it and destroys the session.
		/// </summary>
		protected internal String FErrorRedirectLocation;
		/// <summary>
		/// Value of a "Path" pair found in the request cookies. It is only read by the salExactURL
		/// check in SupplyResource.
		/// </summary>
		protected internal String FRequestedPath;
		/// <summary>
		/// SendResponse calls OnResourceRead and OnResourceClose without a null check once
		/// OnResourceOpen has returned an object, so assigning Open requires assigning the other
		/// two as well.
		/// </summary>
		protected internal TSBSAMLResourceOpenEvent FOnResourceOpen;
		protected internal TSBSAMLResourceReadEvent FOnResourceRead;
		protected internal TSBSAMLResourceCloseEvent FOnResourceClose;
		protected internal TSBSendEvent FOnSend;
		protected internal TSBReceiveEvent FOnReceive;
		protected internal TSBOpenConnectionEvent FOnOpenConnection;
		protected internal TSBErrorEvent FOnSSLError;
		protected internal TSBCloseConnectionEvent FOnCloseConnection;
		protected internal TSBSAMLSessionEvent FOnSessionCreate;
		protected internal TSBSAMLSessionEvent FOnSessionDestroy;
		protected internal TSBSAMLBeforeHTTPSServerUseEvent FOnBeforeHTTPSServerUse;
		protected internal TSBSAMLBeforeHTTPSClientUseEvent FOnBeforeHTTPSClientUse;
		protected internal TSBSAMLRequestPreparedEvent FOnRequestPrepared;
		protected internal TSBSAMLResponsePreparedEvent FOnResponsePrepared;
		protected internal TSBSAMLResponseReceivedEvent FOnResponseReceived;
		protected internal TSBSAMLRequestReceivedEvent FOnRequestReceived;
		protected internal TSBSAMLLogoutEvent FOnLogout;
		protected internal TSBSAMLChangeSPSessionStageEvent FOnChangeSessionStage;
		protected internal TSBSAMLMetadataPreparedEvent FOnMetadataPrepared;
		protected internal TSBSAMLChooseMetadataDescriptorEvent FOnChooseMetadataIDPDescriptor;
		protected internal TSBSAMLBindingXMLPreparedEvent FOnBindingXMLPreparedEvent;
		protected internal TSBSAMLBeforeBindingUseEvent FOnBeforeBindingUse;
		protected internal TSBSAMLChooseNameIDPolicyEvent FOnChooseNameIDPolicy;
		/// <summary>
		/// Raised when an incoming response carries a non-Success status. It may set the HTTP
		/// status and an error redirect location.
		/// </summary>
		protected internal TSBSAMLResponderErrorEvent FOnResponderError;
		/// <summary>
		/// Raised by SetResponseStatus and can change the status code, the failure message and
		/// whether the request counts as failed.
		/// </summary>
		protected internal TSBSAMLResponseStatusCodeEvent FOnResponseStatusCode;


		/// <summary>
		/// Walks an EntitiesDescriptor depth first, asking OnChooseMetadataIDPDescriptor about each
		/// EntityDescriptor and recursing into nested groups. It stops at the first accepted entity
		/// at this level, and throws when a child is neither kind. Res stays unchanged when nothing
		/// is accepted, so callers pass in null and test it afterwards.
		/// </summary>
		private void ChooseIDPDescriptor(System.Object Sender, TElSAMLEntitiesDescriptorElement Root, ref TElSAMLEntityDescriptorElement Res)
		{
			
			Boolean Accepted = false;
			Int32 i;
			for (i = 0; i <= Root.Entities.Count - 1; i++)
			{
				if (Root.Entities[i] is TElSAMLEntityDescriptorElement)
				{
					FOnChooseMetadataIDPDescriptor(Sender, Root.Entities[i] as TElSAMLEntityDescriptorElement, ref Accepted);
					if (Accepted)
					{
						Res = Root.Entities[i] as TElSAMLEntityDescriptorElement;
						return ;
					}
				}
				else
				if (Root.Entities[i] is TElSAMLEntitiesDescriptorElement)
					ChooseIDPDescriptor(Sender, Root.Entities[i] as TElSAMLEntitiesDescriptorElement, ref Res);
				else
					throw new EElSAMLSPError("Metadata is incomplete");
			}
		}

		/// <summary>
		/// Removes the current session from the manager, sends both cookies back already expired,
		/// and raises OnSessionDestroy. It then frees the session and clears FCurrentSession. It
		/// returns false, with nothing else done, when the manager no longer holds the session. A
		/// non-null FCurrentSession is required.
		/// </summary>
		protected internal Boolean DestroySession()
		{
			Boolean Result = true;
			TElSAMLSession Session;
			Object T;
			String s;
			String s1;
			DateTime dt;
			
			Session = FSessionMgr.Remove(FCurrentSession.Session);
			if (Session == null)
			{
				Result = false;
				return Result;
			}
			
			// Unix time 0 is used as a date long past, so the browser drops both cookies on
			// receipt.
			dt = SBUtils.__Global.UnixTimeToDateTime(0);
			s = FSessionCookieName + "=" + FCurrentSession.Session + "; Path=/; Expires=" + TElHTTPUtils.DateTimeToHTTPTime(dt);
			FCurrentResponse.Cookies.Add(s);
			s1 = FSAMLSessionCookieName + "=" + FCurrentSession.SAMLSession + "; Path=/; Expires=" + TElHTTPUtils.DateTimeToHTTPTime(dt);
			FCurrentResponse.Cookies.Add(s1);
			SBUtils.__Global.ReleaseString(ref s);
			SBUtils.__Global.ReleaseString(ref s1);
			
			if (FOnSessionDestroy != null)
				FOnSessionDestroy(this, Session as TElSAMLSPSession);
			
			// FCurrentSession is cleared before the object is freed, so later code sees no session
			// rather than a freed one.
			FCurrentSession = null;
			T = Session;
			SBUtils.__Global.FreeAndNil(ref T);
			Session = (TElSAMLSession)T;
			return Result;
		}

		/// <summary>
		/// Builds a signed SOAP StatusResponse to the request stored in FCurrentSession.Request and
		/// writes it to FResponse with status 200. It then frees that request and its parsed
		/// document (held in Tag). The stored request is therefore used up, and nothing may touch
		/// it after this call.
		/// </summary>
		protected internal void CreateResponse(String StatusCode, String SubStatusCode)
		{
			
			Object T;
			TElSAMLRequestAbstractType Request;
			TElSAMLStatusResponseType Response;
			TElXMLDOMDocument Doc;
			TElXMLDOMElement Elem;
			TElSAMLSignatureHandler Handler = default(TElSAMLSignatureHandler);
			TElSAMLBinding Binding;
			String S;
			Byte[] B;

			// Any status other than Success marks the session for destruction. A later
			// SetResponseStatus call still overwrites that mark.
			Boolean WillFail = !(
				(SBStrUtils.__Global.StringEquals(StatusCode, "urn:oasis:names:tc:SAML:2.0:status:Success"))
				);
			if (WillFail)
				FDestroySession = true;
			

			// The concrete response class is chosen from the request, which is why the
			// ArtifactResponse check below can add a payload.
			Response = TElSAMLStatusResponseType.CreateByRequest(FCurrentSession.Request);
			
			
			try
			{
				Response.Version = "2.0";
				Response.ID = SBXMLSAMLCore.__Global.GenerateID();
				// InResponseTo ties the answer to the request ID. For an ArtifactResolve that is
				// the ID the IdP will match.
				Response.InResponseTo = FCurrentSession.Request.ID;
				Response.IssueInstant = SBXMLSAMLCore.__Global.CurrentDateTime();
				Response.Issuer = new TElSAMLIssuerElement();
				// Responses always name FURL + FMetadataURL as issuer, even when FIssuer is set.
				Response.Issuer.Value = FURL + FMetadataURL;
				Response.Status = new TElSAMLStatusElement();
				Response.Status.StatusCode = new TElSAMLStatusCodeElement();
				Response.Status.StatusCode.Value = StatusCode;
				Response.Status.StatusCode.SubValue = SubStatusCode;

				Handler = new TElSAMLSignatureHandler();
				
				// Responses are always signed with FSigningCertificate. The handler is freed in
				// the finally block once the XML has been produced.
				Response.Signed = true;
				Response.Handler = (TElSAMLSecurityHandler)Handler;
				((TElSAMLSignatureHandler)Response.Handler).Certificate = FSigningCertificate;

				if (FOnResponsePrepared != null)
					FOnResponsePrepared(this, Response);

				
				Doc = new TElXMLDOMDocument();
				try
				{
					// For an ArtifactResponse, the stored message in FArtifact is parsed into the
					// same document and carried as the optional payload.
					if (Response is TElSAMLArtifactResponseElement)
					{
						Elem = SBXMLUtils.__Global.ParseElementFromXMLString(FArtifact, Doc);
						((TElSAMLArtifactResponseElement)Response).Optional = Elem;
					}
					
					Elem = Response.SaveToXML(Doc);
					Doc.AppendChild(Elem);
					
					// The reply always goes back over SOAP, the only binding LoadRequest accepts.
					Binding = new TElSAMLSOAPBinding();
					try
					{
						Binding.OnXMLPrepared += FOnBindingXMLPreparedEvent;
						
						if (FOnBeforeBindingUse != null)
							FOnBeforeBindingUse(this, Binding);
						
						S = Binding.SaveResponse(Doc);
						
						B = SBStrUtils.__Global.StrToUTF8(S);
						FResponse.Write(B, 0, (B != null) ? B.Length : 0);
						
						// The no-cache headers keep intermediaries from storing a SAML message.
						FCurrentResponse.CustomHeaders.Add("Cache-Control: no-cache, no-store, must-revalidate, private");
						FCurrentResponse.CustomHeaders.Add("Pragma: no-cache");
						FCurrentResponse.ContentType = "application/soap+xml; charset=utf-8";
						// The HTTP status is 200 even for a failed SAML status; the failure is
						// carried in the SOAP body instead.
						SetResponseStatus(200);
					}
					finally
					{
						Binding.Dispose();
					}
					SBUtils.__Global.ReleaseString(ref S);
					SBUtils.__Global.ReleaseArray(ref B);
				}
				finally
				{
					Doc.Dispose();
				}
			}
			finally
			{
				// Frees the signature handler, the response and its document. It then frees the
				// session's stored request with the document attached to it by LoadRequest, so the
				// request is released even when building the response threw.
				if (Response.Handler != null)
				{
					T = Handler;
					SBUtils.__Global.FreeAndNil(ref T);
					Handler = (TElSAMLSignatureHandler)T;
				}
				
				if (Response.Tag != null)
				{
					T = Response.Tag;
					SBUtils.__Global.FreeAndNil(ref T);
				}
				Response.Dispose();
				
				Request = FCurrentSession.Request;
				
				if (Request.Tag != null)
				{
					T = Request.Tag;
					SBUtils.__Global.FreeAndNil(ref T);
				}
				Request.Dispose();
			}
		}

		/// <summary>
		/// Shorthand for a status with an empty sub-status.
		/// </summary>
		protected internal void CreateResponse(String StatusCode)
		{
			
			CreateResponse(StatusCode, SBStrUtils.__Global.EmptyString);
		}

		/// <summary>
		/// Finishes the request. It chooses between an error redirect, a served resource, a
		/// redirect to the resource, or the buffered FResponse, and sets session cookies on the
		/// way. The finally block always empties FResponse and tells the server the response is
		/// complete, so a throw still ends the exchange.
		/// </summary>
		protected internal void SendResponse()
		{
			
			Object Response = null;
			String s, s1, Loc = null;
			Int32 i;
			Byte[] p = null;

			if (!String.IsNullOrEmpty(FServerName))
				FCurrentResponse.Server = FServerName;

			// An error redirect from OnResponderError wins over everything else: it sends a 301
			// with no body and drops the session.
			if (!String.IsNullOrEmpty(FErrorRedirectLocation))
			{
				
				FCurrentResponse.Location = FErrorRedirectLocation;
				SetResponseStatus(301);
				DestroySession();
			
				FHTTPSServer.SendResponseHeaders(FCurrentRequest, FCurrentResponse);
				
				return;
			}

			// Cookies are only set for a session that is being kept.
			if (!FDestroySession && FCurrentSession != null)
			{
				

				// CookieSet stops the session cookie from being re-sent on every response of the
				// same session.
				if (!FCurrentSession.CookieSet)
				{
					FCurrentSession.CookieSet = true;
					
					if (!String.IsNullOrEmpty(FCurrentSession.Session))
					{
					
						s = FSessionCookieName + "=" + FCurrentSession.Session + "; Path=/";

						// Without a positive TTL the cookie has no Expires attribute.
						if (FSessionTTL > 0)
						{
							
							s1 = TElHTTPUtils.DateTimeToHTTPTime(FCurrentSession.Expires);
							s = s + "; Expires=" + s1;
							SBUtils.__Global.ReleaseString(ref s1);
						}
						
						FCurrentResponse.Cookies.Add(s);
						SBUtils.__Global.ReleaseString(ref s);
					}
				}
				

				// The SAML session cookie is only issued once the IdP response has been accepted
				// (stage spsResourceSupplied), and only once per session.
				if (FCurrentSession.Stage == TSBSAMLSPStage.spsResourceSupplied && !FCurrentSession.SAMLCookieSet && !String.IsNullOrEmpty(FCurrentSession.SAMLSession))
				{
					
					FCurrentSession.SAMLCookieSet = true;

					s = FSAMLSessionCookieName + "=" + FCurrentSession.SAMLSession;

					if (FAccessLevel == TSBSAMLAccessLevel.salDomain)
						s = s + "; Path=/";
					else
						s = s + "; Path=" + FCurrentSession.URL;

					if (FSessionTTL > 0)
					{
						s1 = TElHTTPUtils.DateTimeToHTTPTime(FCurrentSession.Expires);
						s = s + "; Expires=" + s1;
						SBUtils.__Global.ReleaseString(ref s1);
					}
					
					FCurrentResponse.Cookies.Add(s);
					SBUtils.__Global.ReleaseString(ref s);
				}
			}
			
			try
			{
				
				// FSupplyResource is set only by SupplyResource, after login succeeded or for a
				// path that needs no login.
				if (FSupplyResource)
				{
					
					// Serve now when redirecting is off or the redirect has already happened;
					// otherwise send the 301 first.
					if (!FRedirectToSuppliedResource || FCurrentSession.Redirected)
					{

						if (FOnResourceOpen != null)
						{
							
							// The resource key is the decoded relay state or request URL, with
							// FURL stripped.
							Loc = GetRequestedResourceURL();
							
							FOnResourceOpen(this, Loc, ref Response);
							
							// A null handle from OnResourceOpen means the resource was not found.
							if (Response == null)
								SetResponseStatus(404);
							else
								SetResponseStatus(200);
							
							// Destroys the session when it is flagged, or when the status is
							// neither 200, 404 nor in the 300 to 599 range. For example 302 / 300
							// = 1 keeps it, 100 / 300 = 0 drops it, and 500 / 300 = 1 keeps it
							// unless SetResponseStatus flagged it.
							if (FDestroySession || FCurrentResponse.StatusCode != 200 && (FCurrentResponse.StatusCode / 300 != 1) && FCurrentResponse.StatusCode != 404)
							{
								DestroySession();
							}
							
							
							// Chunked transfer is used because the resource length is not known
							// before reading.
							FCurrentResponse.UseChunkedTransfer = true;
							FHTTPSServer.SendResponseHeaders(FCurrentRequest, FCurrentResponse);
							
							if (Response == null)
								return ;
							
							// One buffer of FSendBufferSize bytes is reused for every chunk.
							SBUtils.__Global.SetLength(ref p, FSendBufferSize);
							try
							{
								do
								{
									
									i = FSendBufferSize;
									
									// The handler sets i to the number of bytes written into p. A
									// value of 0 ends the loop, so a handler that never returns 0
									// never ends the response.
									FOnResourceRead(this, Response, ref p, ref i);
									if (i > 0)
										FHTTPSServer.SendResponseData(p, 0, i);
									
								}
								while (i != 0);
							}
							finally
							{
								
								FOnResourceClose(this, Response);
								SBUtils.__Global.ReleaseArray(ref p);
							}
						}
						else
						{
							
							// Without OnResourceOpen there is nothing to serve, so the answer is
							// an empty 404.
							SetResponseStatus(404);
							FCurrentResponse.ContentLength = 0;
							
							if (FDestroySession || FCurrentResponse.StatusCode != 200 && (FCurrentResponse.StatusCode / 300 != 1) && FCurrentResponse.StatusCode != 404)
							{
								DestroySession();
							
							}
							
							
							FHTTPSServer.SendResponseHeaders(FCurrentRequest, FCurrentResponse);
						}
					}
					else
					{
					
						// The relay state is only used as a redirect target when its decoded form
						// passes IsLocalLocation. Otherwise the redirect goes back to the current
						// request URL.
						if (!String.IsNullOrEmpty(FRelayState) && IsLocalLocation(SBEncoding.__Global.URLDecode(FRelayState, false)))
							Loc = FRelayState;
						else
							Loc = FCurrentRequest.URL;

						SetResponseStatus(301);
						FCurrentResponse.Location = SBEncoding.__Global.URLDecode(Loc, false);
						// The next request for this session will be served directly.
						FCurrentSession.Redirected = true;
						
						if (FDestroySession || FCurrentResponse.StatusCode != 200 && (FCurrentResponse.StatusCode / 300 != 1) && FCurrentResponse.StatusCode != 404)
						{
							DestroySession();
						}
					
					
						FHTTPSServer.SendResponseHeaders(FCurrentRequest, FCurrentResponse);
					}
				}
				else
				{
				
					// Buffered replies are sent with an exact Content-Length.
					FResponse.Position = 0;
					FCurrentResponse.ContentLength = FResponse.Length;
					
					if (FDestroySession || (FCurrentResponse.StatusCode != 200) && (FCurrentResponse.StatusCode / 300 != 1) && FCurrentResponse.StatusCode != 404)
					{
						DestroySession();
					}
				
				
					
					FHTTPSServer.SendResponseHeaders(FCurrentRequest, FCurrentResponse);
						
					// The body is sent only when FResponse holds bytes.
					if ((FCurrentResponse.ContentLength > 0))
						FHTTPSServer.SendResponseData(FResponse);
				
				}
				
			}
			finally
			{
				// Runs on every exit so that the next request starts with an empty buffer and the
				// server is released.
				SBUtils.__Global.ReleaseString(ref Loc);
				FResponse.SetLength(0);
				FHTTPSServer.ResponseComplete();
			}
		}

		/// <summary>
		/// Routes one request. Unprotected, non-special paths are served directly and the metadata
		/// path gets metadata. Everything else is decided by the session stage: start of login, IdP
		/// requests over SOAP, answer to a pending AuthnRequest, logout start, or answer to a
		/// pending LogoutRequest. Results go into FCurrentResponse and FResponse for SendResponse
		/// to send.
		/// </summary>
		protected internal void ProcessRequest()
		{
			
			
			Object T;
			TElXMLDOMDocument Doc;
			TElXMLDOMElement Root;
			TElSAMLRequestAbstractType Request;
			TElSAMLLogoutRequestElement LR;
			TElSAMLStatusResponseType LRR;
			TElSAMLLogoutResponseElement LResp;
			TElSAMLArtifactResolveElement AR;
			TElSAMLArtifact Artifact;
			TElSAMLNameIDElement NID;
			TElSAMLBinding Binding;
			TElSAMLSignatureHandler SignatureHandler = null;
			TElSAMLSession Session;
			TElSAMLEndpoint Destination;
			String SID, Str;
			String[] Strs = null;
			Byte[] B = null;
			Int32 i;
			
			Int32 StatusCode = 0;
			
			
			// A path that is neither protected nor one of the SAML endpoints needs no login.
			if (!(FProtected || IsResourceSpecial(FCurrentRequest.URL)))
			{
				SupplyResource();
				return ;
			}

			
			// Metadata is served in any session stage.
			if (SBStrUtils.__Global.StringEquals(FMetadataURL, FCurrentRequest.URL))
			{
				SupplyMetadata();
				return ;
			}

			
			switch (FCurrentSession.Stage)
			{
				case TSBSAMLSPStage.spsStart :
					
					// In the start stage a POST to the ACS is handled as an IdP response even
					// though no AuthnRequest was sent.
					if (SBStrUtils.__Global.StringEquals(FACS, FCurrentRequest.URL))
					{
						ProcessResponse();
					}
					else
					if (SBStrUtils.__Global.StringEquals(FARS, FCurrentRequest.URL))
					{
						
						// An ArtifactResolve can only be answered from stored messages, so the
						// storage is required.
						if (FArtifactStorage == null)
							throw new EElSAMLSPError("ArtifactStorage property is not assigned");
						
						
						SBUtils.__Global.SetLength(ref Strs, 1);
						
						// The only Destination accepted for the incoming request is the absolute
						// ARS URL.
						Strs[0] = FURL + FARS;
						
						// A null result means the request was refused. StatusCode is set when no
						// SOAP reply was written, and 400 covers the remaining cases.
						Request = LoadRequest(Strs, ref StatusCode);
						
						if (Request == null)
						{
							if (StatusCode > 0)
							{
								SetResponseStatus(StatusCode);
							}
							else
							SetResponseStatus(400);
							
							return ;
						}
						
						try
						{
							
							
							if (!(Request is TElSAMLArtifactResolveElement))
							{
								SetResponseStatus(400);
								return ;
							}
							
							
							// The stage change raises OnChangeSessionStage before the artifact is
							// looked at.
							ChangeSessionStage(TSBSAMLSPStage.spsArtifactResolveRecv);
							
							AR = (TElSAMLArtifactResolveElement)Request;
							Artifact = new TElSAMLArtifact();
							
							try
							{
								
								// The artifact string is turned into raw bytes to read its source
								// ID and message handle.
								B = SBUtils.__Global.BytesOfString(AR.Artifact);
								Artifact.LoadFromBuffer(B);
								SBUtils.__Global.ReleaseArray(ref B);
								
								// An artifact issued under another source ID cannot be ours, so
								// the answer is a Requester / UnknownPrincipal status.
								if (!SBUtils.__Global.CompareContent(Artifact.SourceID, SourceID))
								{
									CreateResponse("urn:oasis:names:tc:SAML:2.0:status:Requester", "urn:oasis:names:tc:SAML:2.0:status:UnknownPrincipal");
									return ;
								}
								
								
								// The stored message XML for this handle becomes the payload
								// CreateResponse embeds.
								FArtifact = FArtifactStorage.Get(Artifact.MessageHandle);
							}
							finally
							{
								Artifact.Dispose();
							}
							
							
							CreateResponse("urn:oasis:names:tc:SAML:2.0:status:Success");
							
							ChangeSessionStage(TSBSAMLSPStage.spsArtifactResponseSent);
						}
						finally
						{
							// The request's signature handler, attached by LoadRequest, is freed
							// here.
							SignatureHandler = Request.Handler as TElSAMLSignatureHandler;
							if (SignatureHandler != null)
							{
								T = SignatureHandler;
								SBUtils.__Global.FreeAndNil(ref T);
								SignatureHandler = (TElSAMLSignatureHandler)T;
							}
						}
					}
					else
					if (SBStrUtils.__Global.StringEquals(FSLS, FCurrentRequest.URL))
					{
						
						// Logout request from the IdP: it must arrive over SOAP at the SLS path.
						SBUtils.__Global.SetLength(ref Strs, 1);
						
						Strs[0] = FURL + FSLS;
						
						Request = LoadRequest(Strs, ref StatusCode);
						
						if (Request == null)
						{
							if (StatusCode > 0)
							{
								SetResponseStatus(StatusCode);
							}
							else
							SetResponseStatus(400);
							
							return ;
						}
						
						try
						{
							
							if (!(Request is TElSAMLLogoutRequestElement))
							{
								SetResponseStatus(400);
								return ;
							}
							
							
							ChangeSessionStage(TSBSAMLSPStage.spsLogoutRequestRecv);
							
							
							// StatusCode is reused as a counter of sessions removed. With 3
							// indexes of which 2 are found, 2 < 3 gives Responder / PartialLogout.
							// With no indexes, 0 == 0 gives Success.
							LR = (TElSAMLLogoutRequestElement)Request;
							StatusCode = 0;
							for (i = 0; i <= LR.SessionIndexes.Count - 1; i++)
							{
								Session = FSessionMgr.Remove(LR.SessionIndexes.get_Strings(i));
								if (Session != null)
								{
									T = Session;
									SBUtils.__Global.FreeAndNil(ref T);
									Session = (TElSAMLSession)T;
									StatusCode++;
								}
							}

							if (StatusCode == LR.SessionIndexes.Count)
								CreateResponse("urn:oasis:names:tc:SAML:2.0:status:Success");
							else
							if (StatusCode < LR.SessionIndexes.Count)
								CreateResponse("urn:oasis:names:tc:SAML:2.0:status:Responder", "urn:oasis:names:tc:SAML:2.0:status:PartialLogout");
							
							
							ChangeSessionStage(TSBSAMLSPStage.spsLogoutResponseSent);
						}
						finally
						{
							SignatureHandler = Request.Handler as TElSAMLSignatureHandler;
							if (SignatureHandler != null)
							{
								T = SignatureHandler;
								SBUtils.__Global.FreeAndNil(ref T);
								SignatureHandler = (TElSAMLSignatureHandler)T;
							}
						}
					}
					else
					{
						
						// Any other path in the start stage begins login with an AuthnRequest to
						// the IdP.
						SendAuthnRequest();
					}
					break;
				case TSBSAMLSPStage.spsAuthnRequestSent :
					
					// A protected path while a request is pending means the user came back without
					// an answer, so a fresh AuthnRequest replaces the old one. Any other path is
					// treated as the IdP's response.
					if (FProtected)
					{
						
						SendAuthnRequest();
					}
					else
					{
						ProcessResponse();
					}
					break;
				case TSBSAMLSPStage.spsResourceSupplied :
					
					// Logged-in users start logout by visiting FLogoutPage; any other path is
					// served normally.
					if (SBStrUtils.__Global.StringEquals(FLogoutPage, FCurrentRequest.URL))
					{
						// Without an IdP logout endpoint for the chosen binding the answer is 500.
						Destination = GetIDPSLO(FSPToIDPBinding);
						
						if (Destination == null)
						{
							SetResponseStatus(500);
							return ;
						}
						
						LR = new TElSAMLLogoutRequestElement();
						
						try
						{
							
							// The ID is kept in the session so the logout response can be matched
							// by InResponseTo.
							FCurrentSession.LogoutRequestID = SBXMLSAMLCore.__Global.GenerateID();

							
							LR.Version = SAML_VERSION;
							LR.ID = FCurrentSession.LogoutRequestID;
							LR.IssueInstant = SBXMLSAMLCore.__Global.CurrentDateTime();
							LR.Destination = Destination.Location;
							LR.Issuer = new TElSAMLIssuerElement();
							
							if (!String.IsNullOrEmpty(FIssuer))
								LR.Issuer.Value = FIssuer;
							else
								LR.Issuer.Value = FURL + FMetadataURL;
							
							// A copy of the NameID and the session indexes from login tell the IdP
							// which session to end.
							if (FCurrentSession.NameID is TElSAMLNameIDElement)
							{
								NID = new TElSAMLNameIDElement();
								NID.Assign(FCurrentSession.NameID);
								LR.NameID = NID;
							}
							
							
							for (i = 0; i <= FCurrentSession.SessionIndexes.Count - 1; i++)
							{
								LR.SessionIndexes.Add(FCurrentSession.SessionIndexes.get_Strings(i));
							}

							if (FSignLogoutRequests)
							{
								SignatureHandler = new TElSAMLSignatureHandler();
								
								SignatureHandler.Certificate = FSigningCertificate;
								SignatureHandler.CertStorage = FCertStorage;
								
								LR.Handler = (TElSAMLSecurityHandler)SignatureHandler;
								LR.Signed = true;
							}

							if (FOnRequestPrepared != null)
								FOnRequestPrepared(this, LR);
							
							Doc = new TElXMLDOMDocument();
							try
							{
								Root = LR.SaveToXML(Doc);
								Doc.AppendChild(Root);
								
								Str = null;
								// Redirect: the request travels in the URL of a 302 to the IdP.
								if (FSPToIDPBinding == SAML_BINDING_HTTP_REDIRECT)
								{
									Binding = new TElSAMLRedirectBinding();
									try
									{
										Binding.OnXMLPrepared += FOnBindingXMLPreparedEvent;
										((TElSAMLRedirectBinding)Binding).URL = Destination.Location;
										
										if (FOnBeforeBindingUse != null)
											FOnBeforeBindingUse(this, Binding);
										
										Str = Binding.SaveRequest(Doc);
										SetResponseStatus(302);
										FCurrentResponse.Location = Str;
									}
									finally
									{
										Binding.Dispose();
									}
								}
								else
								if (FSPToIDPBinding == SAML_BINDING_HTTP_POST)
								{
									Binding = new TElSAMLPOSTBinding();
									try
									{
										Binding.OnXMLPrepared += FOnBindingXMLPreparedEvent;
										((TElSAMLPOSTBinding)Binding).URL = Destination.Location;
										((TElSAMLPOSTBinding)Binding).Mode = TSBSAMLPOSTBindingMode.spmClient;
										
										if (FOnBeforeBindingUse != null)
											FOnBeforeBindingUse(this, Binding);
										
										// POST: the binding renders an HTML form that the browser
										// submits to the IdP.
										Str = Binding.SaveRequest(Doc);
										
										B = SBStrUtils.__Global.StrToUTF8(Str);
										FResponse.Write(B, 0, (B != null) ? B.Length : 0);
										FCurrentResponse.ContentType = "text/html";
										SetResponseStatus(200);
									}
									finally
									{
										Binding.Dispose();
									}
								}
								else
								if (FSPToIDPBinding == SAML_BINDING_HTTP_ARTIFACT)
								{
									
									// Artifact: the request XML is stored under the artifact's
									// message handle and only the artifact goes out. The IdP later
									// fetches the XML through the ARS path.
									if (FArtifactStorage == null)
										throw new EElSAMLSPError("ArtifactStorage property is not assigned");
									
									Artifact = new TElSAMLArtifact();
									
									try
									{
										Artifact.Initialize(FURL + FMetadataURL);
										Artifact.EndPointIndex = 1;
										
										Int32 Index = 0;
										
										B = SBUtils.__Global.EmptyArray();
										// The first call with an empty buffer only reports the
										// needed size in Index; the buffer is then sized and the
										// second call fills it.
										Artifact.SaveToBuffer(ref B, ref Index);
										
										SBUtils.__Global.SetLength(ref B, Index);
										Artifact.SaveToBuffer(ref B, ref Index);
										
										Binding = new TElSAMLRedirectBinding();
										
										try
										{
											Binding.OnXMLPrepared += FOnBindingXMLPreparedEvent;
											
											((TElSAMLRedirectBinding)Binding).URL = Destination.Location;
											((TElSAMLRedirectBinding)Binding).RelayState = FURL + FCurrentRequest.URL;

											if (FOnBeforeBindingUse != null)
												FOnBeforeBindingUse(this, Binding);
											
											Str = Binding.SaveArtifact(B);
											
											SBUtils.__Global.ReleaseArray(ref B);
											FArtifactStorage.Add(Artifact.MessageHandle, SBXMLSAMLCommon.__Global.XMLDocToStr(Doc));
											SetResponseStatus(302);
											FCurrentResponse.Location = Str;
										}
										finally
										{
											Binding.Dispose();
										}
									}
									finally
									{
										Artifact.Dispose();
									}
								}
								
								SBUtils.__Global.ReleaseString(ref Str);
								SBUtils.__Global.ReleaseArray(ref B);
							}
							finally
							{
								Doc.Dispose();
							}
						}
						finally
						{
							// The handler only exists when signing was requested; it is freed
							// whether or not sending succeeded.
							if (LR.Handler != null)
							{
								T = SignatureHandler;
								SBUtils.__Global.FreeAndNil(ref T);
								SignatureHandler = (TElSAMLSignatureHandler)T;
							}
							LR.Dispose();
						}
						
						ChangeSessionStage(TSBSAMLSPStage.spsLogoutRequestSent);
					}
					else
					{
						SupplyResource();
					}
					break;
				// Only a response at the SLS path, with the query string removed, is accepted
				// while a logout is pending.
				case TSBSAMLSPStage.spsLogoutRequestSent :
					
					SID = FCurrentRequest.URL;
					Int32 QPos = SBStrUtils.__Global.StringIndexOf(SID, '?');
					if (QPos >= 0)
					{
						SID = SBStrUtils.__Global.StringSubstring(SID, 0, QPos - 0);
					}
					if (!SBStrUtils.__Global.StringEquals(FSLS, SID))
					{
						SetResponseStatus(400);
						return ;
					}
					
					ChangeSessionStage(TSBSAMLSPStage.spsLogoutResponseReceived);
					
					// The response must answer the stored LogoutRequestID and be a LogoutResponse;
					// otherwise it gets the status from LoadResponse, or 400.
					LRR = LoadResponse(FCurrentSession.LogoutRequestID, FURL + FSLS, ref StatusCode);
					
					if ((LRR == null) || (!(LRR is TElSAMLLogoutResponseElement)))
					{
						if (StatusCode > 0)
						{
							SetResponseStatus(StatusCode);
						}
						else
						SetResponseStatus(400);
						
						return ;
					}
					
					LResp = (TElSAMLLogoutResponseElement)LRR;
					try
					{
						
						// OnResponseReceived can veto the response by setting ValidStatus to
						// false.
						Boolean ValidStatus = true;
						if (FOnResponseReceived != null)
							FOnResponseReceived(this, LResp, ref ValidStatus);
						
						if (!ValidStatus)
						{
							SetResponseStatus(400);
							return ;
						}
					}
					finally
					{
						LResp.Dispose();
					}
					
					// After logout the user either gets a plain 200 or is redirected to
					// FRedirectOnLogoutPage.
					if (String.IsNullOrEmpty(FRedirectOnLogoutPage))
					{
						SetResponseStatus(200);
					}
					else
					{
						FCurrentResponse.Location = FRedirectOnLogoutPage;
						SetResponseStatus(302);
					}
					
					// OnLogout sees the response before the session is removed, so it can still
					// read the session.
					if (FOnLogout != null)
						FOnLogout(this, FCurrentSession, FCurrentResponse);
					
					
					if (FOnSessionDestroy != null)
						FOnSessionDestroy(this, FCurrentSession);
						
					// A session the manager no longer holds gets a 500.
					Session = FSessionMgr.Remove(FCurrentSession.Session);
					if (Session == null)
					{
						SetResponseStatus(500);
						return ;
					}
					// FreeAndNil clears FCurrentSession, so SendResponse sets no cookies for it.
					T = FCurrentSession;
					SBUtils.__Global.FreeAndNil(ref T);
					FCurrentSession = (TElSAMLSPSession)T;
					break;
				// Stages with no handling here, such as spsResponseReceived, answer 400.
				default:
					SetResponseStatus(400);
					return ;
			}
		}
		
		/// <summary>
		/// Handles the IdP's answer to an AuthnRequest at the ACS path. It checks and parses the
		/// response through LoadResponse. With exactly one assertion it decrypts it if needed,
		/// checks it against the replay cache, and stores the NameID and session indexes in the
		/// session. It then moves to spsResourceSupplied and calls SupplyResource.
		/// </summary>
		protected internal void ProcessResponse()
		{
			
			
			Int32 StatusCode = 0;
			Int32 QPos = SBStrUtils.__Global.StringIndexOf(FCurrentRequest.URL, '?');
			Int32 i;
			String s = null;
			Object T;
			TElSAMLStatusResponseType Response;
			TElSAMLResponseElement Resp;
			TElSAMLAssertionElement Assertion;
			TElSAMLAuthnStatementElement AuthnStatement;
			TElSAMLEncryptedAssertionElement EncAssertion;
			TElSAMLEncryptionHandler EncryptionHandler = null;
			TElSAMLNameIDElement NID;
			// The query string is cut off because Redirect and Artifact responses carry their data
			// there.
			if (QPos >= 0)
			{
				s = SBStrUtils.__Global.StringSubstring(FCurrentRequest.URL, 0, QPos - 0);
			}
			else
				s = FCurrentRequest.URL;
			
			if (!SBStrUtils.__Global.StringEquals(FACS, s))
			{
				SetResponseStatus(400);
				return ;
			}
			
			
			ChangeSessionStage(TSBSAMLSPStage.spsResponseReceived);
			
			// The response must answer the stored AuthnRequestID and name the absolute ACS URL
			// when it names a destination.
			Response = LoadResponse(FCurrentSession.AuthnRequestID, FURL + FACS, ref StatusCode);
			
			if ((Response == null) ||
				(!(Response is TElSAMLResponseElement)))
			{
				if (StatusCode > 0)
				{
					SetResponseStatus(StatusCode);
				}
				else
				SetResponseStatus(400);
				
				return ;
			}
			
			Resp = (TElSAMLResponseElement)Response;
			try
			{
				// A response without assertions cannot establish a login.
				if (Resp.AssertionCount == 0)
				{
					SetResponseStatus(400);
					return ;
				}


				// Assertion details are only taken when there is exactly one; with several, only
				// the event check below runs.
				if (Resp.AssertionCount == 1)
				{
					
					if (Resp[0] is TElSAMLEncryptedAssertionElement)
					{
						EncAssertion = (TElSAMLEncryptedAssertionElement)Resp[0];
						
						EncryptionHandler = new TElSAMLEncryptionHandler();
						
						try
						{
							EncryptionHandler.Certificate = FEncryptionCertificate;
							EncAssertion.Handler = EncryptionHandler;
							
							// Decryption uses FEncryptionCertificate. The handler is detached and
							// freed in the finally block, so the assertion does not keep it.
							EncAssertion.Decrypt();
							
							if (EncAssertion.Decrypted)
							{
								Assertion = EncAssertion;
							}
							else
								throw new EElSAMLSPError("Decryption error {0}");
						}
						finally
						{
							T = EncryptionHandler;
							SBUtils.__Global.FreeAndNil(ref T);
							EncryptionHandler = (TElSAMLEncryptionHandler)T;
							EncAssertion.Handler = null;
						}
					}
					else
						Assertion = Resp[0] as TElSAMLAssertionElement;
					
					// The same assertion seen twice means a replay, which is answered 400. New
					// assertions are recorded before the session uses them.
					if (FAssertionsOneTimeUseCache != null)
					{
						
						if (FAssertionsOneTimeUseCache.Find(Assertion))
						{
							SetResponseStatus(400);
							return ;
						}
						else
							FAssertionsOneTimeUseCache.Add(Assertion);
					}
					
					
					// A copy of the NameID is kept for a later LogoutRequest.
					if (Assertion.Subject.ID is TElSAMLNameIDElement)
					{
						NID = new TElSAMLNameIDElement();
						NID.Assign(Assertion.Subject.ID);
						FCurrentSession.NameID = NID;
					}
					
					// Every AuthnStatement's SessionIndex is collected, because logout sends them
					// all back.
					for (i = 0; i <= Assertion.StatementCount - 1; i++)
						if (Assertion[i] is TElSAMLAuthnStatementElement)
						{
							AuthnStatement = (TElSAMLAuthnStatementElement)Assertion[i];
							FCurrentSession.SessionIndexes.Add(AuthnStatement.SessionIndex);
						}
				}
				
				Boolean ValidStatus = true;
				if (FOnResponseReceived != null)
					FOnResponseReceived(this, Resp, ref ValidStatus);
				
				if (!ValidStatus)
				{
					SetResponseStatus(400);
					return ;
				}
			}
			finally
			{
				// Tag holds the parsed document from LoadResponse; it is freed together with the
				// response.
				if (Resp.Tag != null)
				{
					T = Resp.Tag;
					SBUtils.__Global.FreeAndNil(ref T);
				}
				Resp.Dispose();
			}
			
			
			// The stage advances only when every check above passed; each early return leaves it
			// at spsResponseReceived.
			ChangeSessionStage(TSBSAMLSPStage.spsResourceSupplied);

			SupplyResource();
		}
		
		/// <summary>
		/// Builds an AuthnRequest to the IdP's SSO endpoint for FSPToIDPBinding and puts it into
		/// the current response as a redirect, a POST form or an artifact redirect. It then moves
		/// the session to spsAuthnRequestSent. Its ID is kept in the session so LoadResponse can
		/// check InResponseTo.
		/// </summary>
		protected internal void SendAuthnRequest()
		{
			
			Object T;
			TElXMLDOMDocument Doc;
			TElXMLDOMElement Root;
			TElSAMLAuthnRequestElement AR;
			TElSAMLBinding Binding;
			TElSAMLSignatureHandler SignatureHandler = null;
			TElSAMLArtifact Artifact;
			
			TElSAMLEndpoint Destination;
			String Str = null;
			String Str1;
			Byte[] B = null;

			// With no SSO endpoint for the binding the answer is 500 and the stage is unchanged.
			Destination = GetIDPSSO(FSPToIDPBinding);
			
			if (Destination == null)
			{
				SetResponseStatus(500);
				return ;
			}
			
			AR = new TElSAMLAuthnRequestElement();
			
			
			try
			{
				FCurrentSession.AuthnRequestID = SBXMLSAMLCore.__Global.GenerateID();
				
				AR.ID = FCurrentSession.AuthnRequestID;
				AR.IssueInstant = SBXMLSAMLCore.__Global.CurrentDateTime();
				
				AR.Destination = Destination.Location;
			
				// The IdP is asked to answer at the absolute ACS URL with the preferred binding.
				AR.AssertionConsumerServiceURL = FURL + FACS;
				
				AR.ProtocolBinding = TElSAMLBinding.BindingToStr(FPreferredIDPToSPBinding);
				
				AR.Issuer = new TElSAMLIssuerElement();
				
				if (!String.IsNullOrEmpty(FIssuer))
					AR.Issuer.Value = FIssuer;
				else
					AR.Issuer.Value = FURL + FMetadataURL;
				
				// NameIDPolicy carries AllowCreate explicitly; its format comes from
				// ChooseNameIDFormat, which the event can still change.
				AR.NameIDPolicy = new TElSAMLNameIDPolicyElement();
				AR.NameIDPolicy.AllowCreate = FIDPAllowCreateIdentifier;
				AR.NameIDPolicy.UseAllowCreate = true;
				
				ChooseNameIDFormat(AR.NameIDPolicy);
				
				if (!String.IsNullOrEmpty(FRequireAuthnContextClass))
				{
					AR.RequestedAuthnContext = new TElSAMLRequestedAuthnContextElement();
					AR.RequestedAuthnContext.RefType = 1;
					AR.RequestedAuthnContext.Comparison = 1;
					AR.RequestedAuthnContext.List.Add(FRequireAuthnContextClass);
				}
				
				// Signing is optional and uses FSigningCertificate with FCertStorage.
				if (FSignAuthnRequests)
				{
					SignatureHandler = new TElSAMLSignatureHandler();
					
					SignatureHandler.Certificate = FSigningCertificate;
					SignatureHandler.CertStorage = FCertStorage;
					
					AR.Handler = (TElSAMLSecurityHandler)SignatureHandler;
					AR.Signed = true;
				}
				
				if (FOnRequestPrepared != null)
					FOnRequestPrepared(this, AR);
				
				Doc = new TElXMLDOMDocument();
				try
				{
					Root = AR.SaveToXML(Doc);
					Doc.AppendChild(Root);

					if (FSPToIDPBinding == SAML_BINDING_HTTP_REDIRECT)
					{
						Binding = new TElSAMLRedirectBinding();
						try
						{
							Binding.OnXMLPrepared += FOnBindingXMLPreparedEvent;

							((TElSAMLRedirectBinding)Binding).URL = Destination.Location;
							((TElSAMLRedirectBinding)Binding).RelayState = FURL + FCurrentRequest.URL;

							if (FOnBeforeBindingUse != null)
								FOnBeforeBindingUse(this, Binding);
							
							// The binding returns the full redirect URL that goes into Location
							// with a 302.
							Str = Binding.SaveRequest(Doc);
							SetResponseStatus(302);
							FCurrentResponse.Location = Str;
						}
						finally
						{
							Binding.Dispose();
						}
					}
					else
					if (FSPToIDPBinding == SAML_BINDING_HTTP_POST)
					{
						Binding = new TElSAMLPOSTBinding();
						try
						{
							Binding.OnXMLPrepared += FOnBindingXMLPreparedEvent;

							((TElSAMLPOSTBinding)Binding).URL = Destination.Location;
							((TElSAMLPOSTBinding)Binding).Mode = TSBSAMLPOSTBindingMode.spmClient;
							((TElSAMLPOSTBinding)Binding).RelayState = FURL + FCurrentRequest.URL;
							
							if (FOnBeforeBindingUse != null)
								FOnBeforeBindingUse(this, Binding);

							Str = Binding.SaveRequest(Doc);
							
							// The POST binding returns a page, which is written to FResponse as
							// HTML with a 200.
							B = SBStrUtils.__Global.StrToUTF8(Str);
							FResponse.Write(B, 0, (B != null) ? B.Length : 0);
							FCurrentResponse.ContentType = "text/html";
							SetResponseStatus(200);
						}
						finally
						{
							Binding.Dispose();
						}
					}
					else
					if (FSPToIDPBinding == SAML_BINDING_HTTP_ARTIFACT)
					{
						if (FArtifactStorage == null)
							throw new EElSAMLSPError("ArtifactStorage property is not assigned");
						
						Artifact = new TElSAMLArtifact();
						
						try
						{
							Artifact.Initialize(FURL + FMetadataURL);
							Artifact.EndPointIndex = 1;
							
							// A configured SourceID replaces the artifact's own one.
							if (FSourceID != null && FSourceID.Length > 0)
								Artifact.SourceID = FSourceID;

							Int32 Index = 0;
							
							B = SBUtils.__Global.EmptyArray();
							Artifact.SaveToBuffer(ref B, ref Index);
							
							SBUtils.__Global.SetLength(ref B, Index);
							Artifact.SaveToBuffer(ref B, ref Index);
							
							
							Binding = new TElSAMLRedirectBinding();
							
							try
							{
								Binding.OnXMLPrepared += FOnBindingXMLPreparedEvent;
								
								((TElSAMLRedirectBinding)Binding).URL = Destination.Location;
								((TElSAMLRedirectBinding)Binding).RelayState = FURL + FCurrentRequest.URL;
								
								if (FOnBeforeBindingUse != null)
									FOnBeforeBindingUse(this, Binding);
								
								Str = Binding.SaveArtifact(B);
								
								SBUtils.__Global.ReleaseArray(ref B);
								// The whole request XML is stored under the message handle for the
								// IdP to fetch through ArtifactResolve.
								Str1 = SBXMLSAMLCommon.__Global.XMLDocToStr(Doc);
								FArtifactStorage.Add(Artifact.MessageHandle, Str1);
								SBUtils.__Global.ReleaseString(ref Str1);
								SetResponseStatus(302);
								FCurrentResponse.Location = Str;
							}
							finally
							{
								Binding.Dispose();
							}
						}
						finally
						{
							Artifact.Dispose();
						}
					}
					
					SBUtils.__Global.ReleaseString(ref Str);
					SBUtils.__Global.ReleaseArray(ref B);
				}
				finally
				{
					Doc.Dispose();
				}
			}
			finally
			{
				if (AR.Handler != null)
				{
					T = SignatureHandler;
					SBUtils.__Global.FreeAndNil(ref T);
					SignatureHandler = (TElSAMLSignatureHandler)T;
				}
				AR.Dispose();
			}

			ChangeSessionStage(TSBSAMLSPStage.spsAuthnRequestSent);
		}

		/// <summary>
		/// The server calls this once headers are parsed; it only forwards to ProcessHeaders.
		/// </summary>
		protected internal void DoRequestHeadersReceived(System.Object Sender, TElHTTPServerRequestParams RequestInfo, ref Boolean Accepted)
		{
			
			ProcessHeaders(RequestInfo, ref Accepted);
		}
		
		/// <summary>
		/// Written defaults to 0 so that, with no OnReceive handler, nothing is reported as
		/// received.
		/// </summary>
		protected internal void DoReceive(System.Object Sender, ref Byte[] Buffer, Int32 MaxSize, out Int32 Written)
		{
			
			Written = 0;
			if (FOnReceive != null)
				FOnReceive(this, ref Buffer, MaxSize, out Written);
		}

		protected internal void DoSend(System.Object Sender, Byte[] Buffer)
		{
			
			if (FOnSend != null)
				FOnSend(this, Buffer);
		}

		protected internal virtual void DoSSLError(System.Object Sender, Int32 ErrorCode, Boolean Fatal, Boolean Remote)
		{
			
			if (FOnSSLError != null)
				FOnSSLError(this, ErrorCode, Fatal, Remote);
		}

		protected internal void DoOpenConnection(System.Object Sender)
		{
			
			if (FOnOpenConnection != null)
				FOnOpenConnection(this);
		}

		protected internal void DoCloseConnection(System.Object Sender, TSBCloseReason CloseDescription)
		{
			
			if (FOnCloseConnection != null)
				FOnCloseConnection(this, CloseDescription);
		}
		
		/// <summary>
		/// Appends each body chunk to FData; a null chunk appends nothing.
		/// </summary>
		protected internal void DoData(System.Object Sender, Byte[] Buffer)
		{
			
			FData.Write(Buffer, 0, (Buffer != null) ? Buffer.Length : 0);
		}
		
		/// <summary>
		/// Runs once the whole body is in FData and handles the request from its first byte.
		/// </summary>
		protected internal void DoRequestBodyReceived(System.Object Sender, TElHTTPServerRequestParams RequestInfo)
		{
			// a request without a body was answered in ProcessHeaders already
			if (FCurrentRequest == null || FCurrentRequest.ContentLength <= 0)
				return;
			FData.Position = 0;
			ProcessRequest();
			
			SendResponse();
		}

		protected internal void DoCertificateValidate(object Sender, TElX509Certificate X509Certificate, ref TSBCertificateValidity Validity, ref Int32 Reason)
		{
			// the validity computed by the HTTPS client is kept as it is
		}
		
		/// <summary>
		/// Checks the licence key and package flag before handling a request. A failed check throws
		/// EElLicenseError and nothing else runs.
		/// </summary>
		protected internal void ProcessHeaders(TElHTTPServerRequestParams RequestInfo, ref Boolean Accepted)
		{
			SBUtils.__Global.CheckLicenseKey(1);
			if (!SBUtils.__Global.SwSPackageIncluded(25))
				throw new EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			ProcessHeadersLicensed(RequestInfo, ref Accepted);
		}

		/// <summary>What ProcessHeaders does once the licence is checked.</summary>
		internal void ProcessHeadersLicensed(TElHTTPServerRequestParams RequestInfo, ref Boolean Accepted)
		{
			// A session manager is required before any request can be handled.
			if (FSessionMgr == null)
				throw new EElSAMLSPError("SessionManager property is not assigned");


			FCurrentRequest = RequestInfo;
			FCurrentResponse = new TElHTTPServerResponseParams();
			// Only the path is kept, and all endpoint comparisons work on it.
			FCurrentRequest.URL = SBSAMLIdentityProvider.__Global.URLExtractPath(FCurrentRequest.URL);
			FCurrentResponse.ContentLength = 0;
			FCurrentResponse.UseChunkedTransfer = false;
			
			// Both buffers are cleared so nothing from the previous request leaks into this one.
			FData.SetLength(0);
			FResponse.SetLength(0);
			
			Accepted = true;
			// The status starts at 500, so a path that never sets a status reports an error.
			FCurrentResponse.StatusCode = 500;
			
			FProtected = IsResourceProtected(FCurrentRequest.URL);
			FSupplyResource = false;
			FRelayState = SBStrUtils.__Global.EmptyString;
			FErrorRedirectLocation = SBStrUtils.__Global.EmptyString;

			Int32 I;
			TElSAMLSPSession Session;
			
			String S, S1;
			
			// Reads the session id, the SAML session id and the Path value from the request
			// cookies.
			ProcessCookies(out S, out S1, out FRequestedPath);

			FCurrentSession = null;
			FDestroySession = false;
			
			// A SAML session cookie takes priority. The plain session cookie is consulted only
			// when no session matches it.
			I = -1;
			if (!String.IsNullOrEmpty(S1))
			{
				I = FindBySAMLSession(S1);
				
				if (I >= 0)
				{
					
					FCurrentSession = FSessionMgr[I] as TElSAMLSPSession;
				}
			}
			
			if (I < 0 && !String.IsNullOrEmpty(S))
				FCurrentSession = FSessionMgr.Find(S) as TElSAMLSPSession;
			
			// An expired session is destroyed, so the check below creates a new one in its place.
			if ((FCurrentSession != null) && (SBUtils.__Global.DateTimeCompare(SBUtils.__Global.UTCNow(), FCurrentSession.Expires) > 0))
			{
				
				DestroySession();
			}
			
			// New sessions get their expiry from FSessionTTL and remember the URL where they
			// started; SendResponse uses that URL for the SAML cookie path.
			if (FCurrentSession == null)
			{	
				Session = new TElSAMLSPSession();
				Session.Generate(FSessionTTL);
				Session.URL = FCurrentRequest.URL;

				FSessionMgr.Add(Session);
				FCurrentSession = Session;
				
				
				if (FOnSessionCreate != null)
					FOnSessionCreate(this, Session);
				
				
			}
			
			
			// With no body the request is handled now; otherwise DoRequestBodyReceived handles it
			// after DoData has collected the body.
			if (FCurrentRequest.ContentLength <= 0)
			{
				ProcessRequest();
				SendResponse();
			}
		}
		
		/// <summary>
		/// Compares the current request path exactly with each entry of FProtectedResources and
		/// returns true at the first match.
		/// </summary>
		protected internal Boolean IsResourceProtected(String URL)
		{
			
			Int32 i;
			Boolean Result = false;

			
			for (i = 0; i <= FProtectedResources.Count - 1; i++)
			{
				if (SBStrUtils.__Global.StringEquals(FCurrentRequest.URL, FProtectedResources.get_Strings(i)))
				{
					Result = true;
					return Result;
				}
			}

			return Result;
		}
		
		/// <summary>
		/// Strips the query string and reports whether the path is one of the SAML endpoints or the
		/// logout page. Those paths are handled even when they are not listed as protected.
		/// </summary>
		protected internal Boolean IsResourceSpecial(String URL)
		{
			Int32 QPos = SBStrUtils.__Global.StringIndexOf(URL, '?');
			if (QPos >= 0)
			{
				URL = SBStrUtils.__Global.StringSubstring(URL, 0, QPos - 0);
			}
			return (SBStrUtils.__Global.StringEndsWith(FLogoutPage, URL) || SBStrUtils.__Global.StringEquals(FACS, URL) || SBStrUtils.__Global.StringEquals(FSLS, URL) || SBStrUtils.__Global.StringEquals(FMetadataURL, URL) || SBStrUtils.__Global.StringEquals(FARS, URL));
		}
		
		/// <summary>
		/// Splits every Cookie header on ";" and "," and then each pair on "=". The headers are
		/// read in order and a later match overwrites an earlier one. For example "SBBSESSION=a1;
		/// SBBSAMLSESSION=b2; Path=/" gives Session "a1", SAMLSession "b2" and Path "/". A pair
		/// only counts when both a name and a value are read.
		/// </summary>
		protected internal void ProcessCookies(out String Session, out String SAMLSession, out String Path)
		{
			
			
			TElStringTokenizer Tokenizer;
			TElStringTokenizer SubTokenizer;
			TElStringList L;
			String S = null, P = null;
			Object T;
			Int32 i, j;
			
			
			Session = SBStrUtils.__Global.EmptyString;
			SAMLSession = SBStrUtils.__Global.EmptyString;
			Path = SBStrUtils.__Global.EmptyString;

			Tokenizer = new TElStringTokenizer();
			try
			{
				Tokenizer.Delimiters = ";,";
				// Quotes are kept at this level, so a ";" inside a quoted value does not split it.
				// The inner tokenizer then trims the quotes.
				Tokenizer.OpeningQuote = '"';
				Tokenizer.ClosingQuote = '"';
				Tokenizer.TrimQuotes = false;
				Tokenizer.TrimSpaces = true;
				Tokenizer.ReturnEmptyTokens = false;
				
				SubTokenizer = new TElStringTokenizer();
				try
				{
					SubTokenizer.Delimiters = "=";
					SubTokenizer.TrimQuotes = true;
					SubTokenizer.ReturnEmptyTokens = true;

					
					for (i = 0; i <= FCurrentRequest.Cookies.Count - 1; i++)
					{
						Tokenizer.SourceString = FCurrentRequest.Cookies.get_Strings(i);
						
						L = Tokenizer.GetAll();
						try
						{
							
							for (j = 0; j <= L.Count - 1; j++)
							{
								SubTokenizer.SourceString = L.get_Strings(j);
								
								if (SubTokenizer.GetNext(ref S) && SubTokenizer.GetNext(ref P))
								{
									if (SBStrUtils.__Global.StringEquals(FSessionCookieName, S))
									{
										Session = P;
									}
									else
									if (SBStrUtils.__Global.StringEquals(FSAMLSessionCookieName, S))
									{
										SAMLSession = P;
									}
									else
									if (SBStrUtils.__Global.StringEquals("Path", S))
									{
										Path = P;
									}
								}
							}
						}
						finally
						{
							T = L;
							SBUtils.__Global.FreeAndNil(ref T);
							L = (TElStringList)T;
						}
					}
				}
				finally
				{
					T = SubTokenizer;
					SBUtils.__Global.FreeAndNil(ref T);
					SubTokenizer = (TElStringTokenizer)T;
				}
			}
			finally
			{
				T = Tokenizer;
				SBUtils.__Global.FreeAndNil(ref T);
				Tokenizer = (TElStringTokenizer)T;
			}
		}
		
		/// <summary>
		/// Scans all sessions under the manager's lock for the one whose SAMLSession equals S. It
		/// returns its index, or -1 when none matches, and the lock is released on every exit.
		/// </summary>
		protected internal Int32 FindBySAMLSession(String S)
		{
			
			Int32 i, Count;
			
			Int32 Result = -1;
			
			FSessionMgr.Lock();
			try
			{
				
				Count = FSessionMgr.Count;
				
				for (i = 0; i <= Count - 1; i++)
				{
					if (SBStrUtils.__Global.StringEquals(S, (FSessionMgr[i] as TElSAMLSPSession).SAMLSession))
					{
						Result = i;
						return Result;
					}
				}

				return Result;
			}
			finally
			{
				FSessionMgr.Unlock();
			}
		}

		/// <summary>
		/// Accepts a location that starts with FURL, compared without case, where the next
		/// character is the end, "/", "?" or "#" (or FURL itself ends with "/"). It also accepts a
		/// path that starts with one "/" but not with "//" or "/\". So "/docs" passes and "//docs"
		/// does not. Empty input is rejected.
		/// </summary>
		private Boolean IsLocalLocation(String Location)
		{
			if (String.IsNullOrEmpty(Location))
				return false;

			if (!String.IsNullOrEmpty(FURL) && Location.StartsWith(FURL, StringComparison.OrdinalIgnoreCase))
			{
				if (Location.Length == FURL.Length || FURL.EndsWith("/"))
					return true;
				Char C = Location[FURL.Length];
				return C == '/' || C == '?' || C == '#';
			}

			return Location.StartsWith("/") && !Location.StartsWith("//") && !Location.StartsWith("/\\");
		}

		/// <summary>
		/// Picks the relay state when there is one and otherwise the request path. The result is
		/// URL-decoded and FURL is removed from the front. For example FURL + "/a%20b" becomes "/a
		/// b".
		/// </summary>
		protected internal String GetRequestedResourceURL()
		{
			
			String Result;
			
			
			if (!String.IsNullOrEmpty(FRelayState))
				Result = FRelayState;
			else
				Result = FCurrentRequest.URL;

			Result = SBEncoding.__Global.URLDecode(Result, false);
			if (SBStrUtils.__Global.StringStartsWith(Result, FURL))
			{
				
				Result = SBStrUtils.__Global.StringSubstring(Result, FURL.Length - 0);
			}
			
			return Result;
		}
		
		/// <summary>
		/// Parses an incoming IdP request, which is accepted over SOAP only. It checks the version,
		/// the IssueInstant window, the Destination and OnRequestReceived. On a check failure it
		/// writes a SOAP error reply through CreateResponse and returns null. Otherwise it returns
		/// the request, with its document in Tag and stored as FCurrentSession.Request. StatusCode
		/// is non-zero only when no reply was written.
		/// </summary>
		protected internal TElSAMLRequestAbstractType LoadRequest(String[] Destinations, ref Int32 StatusCode)
		{
			
			
			Int16 BindingType;
			Object T;
			TElXMLDOMDocument Doc;
			MemoryStream S;
			Byte[] B;
			TElSAMLBinding Binding;
			String Str, Str1;
			Boolean IsValid;
			Int32 I;
			Int64 TimeDif;
			Boolean Processed;
			TElSAMLRequestAbstractType Result = null;

			
			StatusCode = 0;
			
			IsValid = true;

			BindingType = DetectRequestBindingType();
			
			// Redirect and POST requests are recognised by DetectRequestBindingType but not parsed
			// here, so they end with 400.
			if (BindingType == SAML_BINDING_SOAP)
			{
				Binding = new TElSAMLSOAPBinding();
				try
				{
					Binding.OnXMLPrepared += FOnBindingXMLPreparedEvent;
					
					if (FOnBeforeBindingUse != null)
						FOnBeforeBindingUse(this, Binding);
					
					Str = SBXMLSAMLCore.__Global.StreamToStr(FData);
					Str1 = Binding.LoadRequest(Str);
					
					SBUtils.__Global.ReleaseString(ref Str);
				}
				finally
				{
					Binding.Dispose();
				}
			}
			else
			{
				StatusCode = 400;
				return Result;

			}
			
			Doc = new TElXMLDOMDocument();
			try
			{
				S = new MemoryStream();
				try
				{
					B = SBUtils.__Global.BytesOfString(Str1);
					S.Write(B, 0, (B != null) ? B.Length : 0);
					S.Position = 0;
					SBUtils.__Global.ReleaseArray(ref B);
					Doc.LoadFromStream(S);
				}
				finally
				{
					S.Dispose();
				}
				
				Result = TElSAMLRequestAbstractType.GetInstance(Doc);
				
				if (Result == null)
				{
					StatusCode = 400;
					return Result;
				}
				
				// The document must outlive this method because the request elements point into
				// it; it is freed with the request.
				Result.Tag = Doc;
				// CreateResponse answers whatever request is stored here, so it has to be set
				// before the first check that may reply.
				FCurrentSession.Request = Result;
				try
				{
					
					// Signatures are checked against the IdP signing certificate, including the
					// references.
					Result.Handler = new TElSAMLSignatureHandler();
					
					((TElSAMLSignatureHandler)Result.Handler).Certificate = FIDPSigningCertificate;
					((TElSAMLSignatureHandler)Result.Handler).ValidateReferences = true;
					
					Result.LoadFromXML(Doc.DocumentElement);
					
					if (!SBStrUtils.__Global.StringEquals(Result.Version, "2.0"))
					{
						CreateResponse("urn:oasis:names:tc:SAML:2.0:status:Responder", "urn:oasis:names:tc:SAML:2.0:status:VersionMismatch");
						
						return null;
					}
					
					
					// Worked case: with the limit at 30000, an IssueInstant 40000 behind the clock
					// gives TimeDif -40000 and |-40000| > 30000, so the request is denied.
					TimeDif = SBUtils.__Global.DateTimeToUnixTime(Result.IssueInstant) - SBUtils.__Global.DateTimeToUnixTime(SBXMLSAMLCore.__Global.CurrentDateTime());
					if (Math.Abs(TimeDif) > FMaxIssueInstantTimeDiff)
					{
						CreateResponse("urn:oasis:names:tc:SAML:2.0:status:Responder", "urn:oasis:names:tc:SAML:2.0:status:RequestDenied");
						return null;
					}
					
					// An empty Destination is accepted; a non-empty one must equal one of the
					// given URLs.
					Processed = String.IsNullOrEmpty(Result.Destination);
					
					if (!Processed && Destinations != null)
					{
						
						for (I = 0; I < Destinations.Length; I++)
							if (SBStrUtils.__Global.StringEquals(Result.Destination, Destinations[I]))
							{
								Processed = true;
								break;
							}
					}
					
					
					if (!Processed)
					{
						CreateResponse("urn:oasis:names:tc:SAML:2.0:status:Responder", "urn:oasis:names:tc:SAML:2.0:status:RequestDenied");
						return null;
					}

					Boolean Accepted = true;
					if (FOnRequestReceived != null)
						FOnRequestReceived(this, Result, ref Accepted);

					if (!Accepted)
					{
						CreateResponse("urn:oasis:names:tc:SAML:2.0:status:Responder", "urn:oasis:names:tc:SAML:2.0:status:RequestDenied");
						return null;
					}

					// IsValid is cleared only on full success. Every earlier exit keeps it true,
					// so the finally block disposes the request.
					IsValid = false;
					
				}
				finally
				{
					if (IsValid)
					{
						Result.Dispose();
						Result = null;
					}
				}
			}
			catch (Exception)
			{
				T = Doc;
				SBUtils.__Global.FreeAndNil(ref T);
				Doc = (TElXMLDOMDocument)T;
				throw;
			}
			
			return Result;
		}

		/// <summary>
		/// Reads a response delivered by Artifact (URL), POST (body) or Redirect (URL), storing its
		/// RelayState in FRelayState. It checks the version, the IssueInstant window, InResponseTo
		/// against RequestID and Destination against the given URL. It returns the response with
		/// its document in Tag, or null with StatusCode set. A non-Success status is still
		/// returned, with StatusCode taken from OnResponderError, or 0 when no handler is assigned.
		/// </summary>
		protected internal TElSAMLStatusResponseType LoadResponse(String RequestID, String Destination, ref Int32 StatusCode)
		{
			

			Object T;
			TElXMLDOMDocument Doc;
			MemoryStream S;
			Byte[] B;
			TElSAMLBinding Binding;
			Int16 BindingType;
			String S1, Str, Str1;
			Byte[] ArtBytes;
			TElSAMLArtifact Artifact;
			Boolean IsValid;
			Int64 TimeDif;
			Int32 ErrorStatusCode = 0;
			TElSAMLStatusResponseType Result = null;

			
			StatusCode = 0;
			
			IsValid = true;
			
			BindingType = DetectResponseBindingType();
			
			if (BindingType == SAML_BINDING_HTTP_ARTIFACT)
			{
				Binding = new TElSAMLRedirectBinding();
				try
				{
					Binding.OnXMLPrepared += FOnBindingXMLPreparedEvent;
					
					if (FOnBeforeBindingUse != null)
						FOnBeforeBindingUse(this, Binding);
					
					// The artifact and relay state come from the query string of the redirect.
					ArtBytes = ((TElSAMLRedirectBinding)Binding).LoadArtifact(FCurrentRequest.URL);
					FRelayState = ((TElSAMLRedirectBinding)Binding).RelayState;
				}
				finally
				{
					Binding.Dispose();
				}
				
				Artifact = new TElSAMLArtifact();
				try
				{
					Artifact.LoadFromBuffer(ArtBytes);
					
					// The IdP source ID may be derived from the IdP entity ID just before it is
					// needed; an artifact from another source gets 500.
					CalculateIDPSourceID();
					
					if (!SBUtils.__Global.CompareMem(Artifact.SourceID, IDPSourceID))
					{
						StatusCode = 500;
						return Result;
					}
				}
				finally
				{
					Artifact.Dispose();
				}
				
				S1 = SBUtils.__Global.StringOfBytes(ArtBytes);
				// The artifact is exchanged over SOAP for the real response XML. An empty result
				// fails to parse and ends in an exception.
				Str = ResolveArtifact(S1);
				SBUtils.__Global.ReleaseString(ref S1);
				SBUtils.__Global.ReleaseArray(ref ArtBytes);
			}
			else
			if (BindingType == SAML_BINDING_HTTP_POST)
			{
				Binding = new TElSAMLPOSTBinding();
				try
				{
					Binding.OnXMLPrepared += FOnBindingXMLPreparedEvent;
					((TElSAMLPOSTBinding)Binding).Mode = TSBSAMLPOSTBindingMode.spmClient;
					
					if (FOnBeforeBindingUse != null)
						FOnBeforeBindingUse(this, Binding);
					
					// FData was rewound by DetectResponseBindingType, so the whole body is read.
					Str1 = SBXMLSAMLCore.__Global.StreamToStr(FData);
					Str = ((TElSAMLPOSTBinding)Binding).LoadResponse(Str1);
					
					SBUtils.__Global.ReleaseString(ref Str1);
					
					FRelayState = ((TElSAMLPOSTBinding)Binding).RelayState;
				}
				finally
				{
					Binding.Dispose();
				}
			}
			else
			if (BindingType == SAML_BINDING_HTTP_REDIRECT)
			{
				Binding = new TElSAMLRedirectBinding();
				try
				{
					if (FOnBeforeBindingUse != null)
						FOnBeforeBindingUse(this, Binding);
					
					Binding.OnXMLPrepared += FOnBindingXMLPreparedEvent;
					Str = ((TElSAMLRedirectBinding)Binding).LoadResponse(FCurrentRequest.URL);
					FRelayState = ((TElSAMLRedirectBinding)Binding).RelayState;
				}
				finally
				{
					Binding.Dispose();
				}
			}
			else
			{
				StatusCode = 400;
				return Result;
			}
			
			Doc = new TElXMLDOMDocument();
			try
			{
				S = new MemoryStream();
				try
				{
					B = SBUtils.__Global.BytesOfString(Str);
					S.Write(B, 0, (B != null) ? B.Length : 0);
					S.Position = 0;
					SBUtils.__Global.ReleaseArray(ref B);
					Doc.LoadFromStream(S);
				}
				finally
				{
					S.Dispose();
				}
				
				// The concrete response type comes from the document's root element.
				Result = TElSAMLResponseElement.GetInstance(Doc);
				
				if (Result == null)
				{
					StatusCode = 400;
					return Result;
				}
				
				try
				{
					Result.Tag = Doc;
					Result.Handler = new TElSAMLSignatureHandler();
					((TElSAMLSignatureHandler)Result.Handler).Certificate = FIDPSigningCertificate;
					((TElSAMLSignatureHandler)Result.Handler).ValidateReferences = true;
					Result.Handler.FLicensed = FLicensedHandlers;
					Result.LoadFromXML(Doc.DocumentElement);
					
					
					if (!SBStrUtils.__Global.StringEquals(Result.Version, "2.0"))
					{
						StatusCode = 400;
						
						return null;
					}
					
					
					
					TimeDif = SBUtils.__Global.DateTimeToUnixTime(Result.IssueInstant) - SBUtils.__Global.DateTimeToUnixTime(SBXMLSAMLCore.__Global.CurrentDateTime());
					
					if (Math.Abs(TimeDif) > FMaxIssueInstantTimeDiff)
					{
						StatusCode = 400;
						
						return null;
					}

					// An empty InResponseTo is allowed, as in an unsolicited response; a present
					// one must equal the ID this side sent.
					if (!String.IsNullOrEmpty(Result.InResponseTo) && !SBStrUtils.__Global.StringEquals(Result.InResponseTo, RequestID))
					{
						StatusCode = 400;
						
						return null;
					}
					
					
					if (!String.IsNullOrEmpty(Result.Destination) && !SBStrUtils.__Global.StringEquals(Result.Destination, Destination))
					{
						StatusCode = 400;
						
						return null;
					}

					// A failure status is reported through OnResponderError. The handler starts
					// from 400 and an empty redirect location and may change both.
					if (!SBStrUtils.__Global.StringEquals(Result.Status.StatusCode.Value, "urn:oasis:names:tc:SAML:2.0:status:Success"))
					{
						if (FOnResponderError != null)
						{
							ErrorStatusCode = 400;
							FErrorRedirectLocation = SBStrUtils.__Global.EmptyString;
							FOnResponderError(this, Result.Status, ref ErrorStatusCode, ref FErrorRedirectLocation);
						}
						
						StatusCode = ErrorStatusCode;
					}
					

					// Reached only after every check passed, so only then is the response kept for
					// the caller.
					IsValid = false;
				}
				finally
				{
					if (IsValid)
					{
						Result.Dispose();
						Result = null;
					}
				}
			}
			catch (Exception)
			{
				T = Doc;
				SBUtils.__Global.FreeAndNil(ref T);
				Doc = (TElXMLDOMDocument)T;
				throw;
			}
			
			return Result;
		}
		
		/// <summary>
		/// Looks at the URL first, for a Redirect response or an artifact, and then at the body,
		/// for a POST response. It throws EElSAMLSPError when neither matches, so callers never see
		/// UNDEFINED.
		/// </summary>
		protected internal Int16 DetectResponseBindingType()
		{
			
			String S;
			Byte[] B;
			TSBSAMLDataType DataType;
			Int16 Result = SAML_BINDING_UNDEFINED;
			
			
			DataType = TElSAMLRedirectBinding.Detect(FCurrentRequest.URL, out S);
			if (DataType == TSBSAMLDataType.sdtResponse)
			{
				Result = SAML_BINDING_HTTP_REDIRECT;
				return Result;
			}
			
			if (DataType == TSBSAMLDataType.sdtArtifact)
			{
				Result = SAML_BINDING_HTTP_ARTIFACT;
				return Result;
			}
			
			
			B = SBXMLSAMLCore.__Global.StreamToArray(FData);
			try
			{
				// FData is rewound after copying so the binding that parses it starts at byte 0.
				FData.Position = 0;
				if (TElSAMLPOSTBinding.Detect(B, out S) == TSBSAMLDataType.sdtResponse)
				{
					Result = SAML_BINDING_HTTP_POST;
					
					return Result;
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref B);
			}
			
			if (Result == SAML_BINDING_UNDEFINED)
				throw new EElSAMLSPError("Wrong binding type");

			return Result;
		}
		
		/// <summary>
		/// Checks the URL for a Redirect request, then the body for a POST request, then the same
		/// body as SOAP, in that order. It throws when none matches.
		/// </summary>
		protected internal Int16 DetectRequestBindingType()
		{
			
			String S, Str;
			Byte[] B;
			Int16 Result = SAML_BINDING_UNDEFINED;
			
			
			if (TElSAMLRedirectBinding.Detect(FCurrentRequest.URL, out Str) == TSBSAMLDataType.sdtRequest)
			{
				Result = SAML_BINDING_HTTP_REDIRECT;
			}
			else
			{
				
				B = SBXMLSAMLCore.__Global.StreamToArray(FData);
				try
				{
					FData.Position = 0;
					if (TElSAMLPOSTBinding.Detect(B, out Str) == TSBSAMLDataType.sdtRequest)
					{
						Result = SAML_BINDING_HTTP_POST;
					}
					else
					{
						S = SBUtils.__Global.StringOfBytes(B);
						if (TElSAMLSOAPBinding.Detect(S, out Str) == TSBSAMLDataType.sdtRequest)
						{
							Result = SAML_BINDING_SOAP;
						}
						SBUtils.__Global.ReleaseString(ref S);
					}
				}
				finally
				{
					SBUtils.__Global.ReleaseArray(ref B);
				}
			}
			
			if (Result == SAML_BINDING_UNDEFINED)
				throw new EElSAMLSPError("Wrong binding type");
			
			return Result;
		}

		/// <summary>
		/// Every stage change goes through here so that OnChangeSessionStage sees each one, after
		/// the new stage is stored.
		/// </summary>
		protected internal void ChangeSessionStage(TSBSAMLSPStage Stage)
		{
			FCurrentSession.Stage = Stage;

			if (FOnChangeSessionStage != null)
				FOnChangeSessionStage(this, FCurrentSession, Stage);
		}

		/// <summary>
		/// Marks the resource for SendResponse to serve. With salExactURL, the requested path must
		/// equal the Path value read from the cookies, otherwise the answer is 403 and nothing is
		/// marked.
		/// </summary>
		protected internal void SupplyResource()
		{
			String Path;
			if (FAccessLevel == TSBSAMLAccessLevel.salExactURL)
			{
				Path = GetRequestedResourceURL();
				try
				{
					if (!SBStrUtils.__Global.StringEquals(Path, FRequestedPath))
					{
						SetResponseStatus(403);
						return ;
					}
				}
				finally
				{
					SBUtils.__Global.ReleaseString(ref Path);
				}
			}
			FSupplyResource = true;
		}
		
		/// <summary>
		/// Writes this provider's metadata into FResponse as XML with status 200.
		/// </summary>
		protected internal void SupplyMetadata()
		{
			

			SaveMetadata(FResponse);
			FCurrentResponse.ContentType = "application/xml";
			SetResponseStatus(200);
		}
		
		/// <summary>
		/// Fills the IdP settings from the loaded metadata. It picks the entity, using
		/// OnChooseMetadataIDPDescriptor when there are several. It takes the last IDPSSO and
		/// AttributeAuthority descriptors, checks ValidUntil and loads the key certificates. It
		/// then rebuilds the endpoint lists and NameID formats. It throws when the metadata lacks
		/// an entity, an IDPSSO descriptor or usable keys.
		/// </summary>
		protected internal void ConfigureFromMetadata()
		{
			
			
			Int32 i, SSOIndex, AAIndex;
			TElSAMLIDPSSODescriptorElement SSO;
			TElSAMLAttributeAuthorityDescriptorElement AQ;
			TElSAMLKeyDescriptorElement Key;
			TElMemoryCertStorage CertStorage;
			TElSAMLSingleLogoutServiceElement SLS;
			TElSAMLSingleSignOnServiceElement SSS;
			TElSAMLArtifactResolutionServiceElement ARS;
			TElSAMLAttributeServiceElement AS;
			TElSAMLEntityDescriptorElement Entity = null;
			TElSAMLEndpoint Endpoint;
			
			SSOIndex = -1;
			AAIndex = -1;

			if (FMetadata.RootElement is TElSAMLEntityDescriptorElement)
			{
				
				Entity = (TElSAMLEntityDescriptorElement)FMetadata.RootElement;
			}
			else
			if (FMetadata.RootElement is TElSAMLEntitiesDescriptorElement)
			{
				
				if (FOnChooseMetadataIDPDescriptor == null)
					throw new EElSAMLSPError("Multiple descriptors are stored in metadata file. Please assign OnChooseMetadataIDPDescriptor event handler to choose the one to use.");
				
				ChooseIDPDescriptor(this, (TElSAMLEntitiesDescriptorElement)FMetadata.RootElement, ref Entity);
				if (Entity == null)
					throw new EElSAMLSPError("Multiple descriptors are stored in metadata file. Please assign OnChooseMetadataIDPDescriptor event handler to choose the one to use.");
			}
			else
				throw new EElSAMLSPError("Metadata is incomplete");
			

			
			
			FIDPEntityID = Entity.EntityID;
			
			Object T;
			// No break is used, so with descriptors [IDPSSO, AA, IDPSSO] SSOIndex ends at 2.
			for (i = 0; i <= Entity.Descriptors.Count - 1; i++)
			{
				T = Entity.Descriptors[i];
				if (T is TElSAMLIDPSSODescriptorElement)
				{
					SSOIndex = i;
				}
				else
				if (T is TElSAMLAttributeAuthorityDescriptorElement)
				{
					
					AAIndex = i;
				}
			}
			
			if (SSOIndex == -1)
				throw new EElSAMLSPError("Metadata is incomplete");
			
			
			
			SSO = Entity.Descriptors[SSOIndex] as TElSAMLIDPSSODescriptorElement;
			
			// An empty ValidUntil means no expiry; otherwise metadata whose ValidUntil has passed
			// is refused.
			if (!SBUtils.__Global.DateTimeEquals(SSO.ValidUntil, SBUtils.__Global.EmptyDateTime()) && SBUtils.__Global.DateTimeAfter(SBXMLSAMLCore.__Global.CurrentDateTime(), SSO.ValidUntil))
			{
				
				throw new EElSAMLSPError("Matadata expired");
			}
			
			// Only the first certificate of each key descriptor is used. A descriptor without a
			// certificate, or with an unknown use, makes the metadata invalid.
			for (i = 0; i <= SSO.KeyDescriptors.Count - 1; i++)
			{
				Key = SSO.KeyDescriptors[i] as TElSAMLKeyDescriptorElement;
				
				CertStorage = new TElMemoryCertStorage();
				try
				{
					Key.KeyInfo.ExtractAllCertificates(CertStorage);
					
					if (CertStorage.Count == 0)
						throw new EElSAMLSPError("Metadata: wrong KeyDescriptor element");
					
					if (Key.Use == TSBSAMLKeyUse.skuEncryption)
						SetIDPEncryptionCertificate(CertStorage.get_Certificates(0));
					else
					if (Key.Use == TSBSAMLKeyUse.skuSigning)
						SetIDPSigningCertificate(CertStorage.get_Certificates(0));
					else
					if (Key.Use == TSBSAMLKeyUse.skuNone)
					{
						SetIDPEncryptionCertificate(CertStorage.get_Certificates(0));
						SetIDPSigningCertificate(CertStorage.get_Certificates(0));
					}
					else
						throw new EElSAMLSPError("Metadata: wrong KeyDescriptor element");
				}
				finally
				{
					T = CertStorage;
					SBUtils.__Global.FreeAndNil(ref T);
					CertStorage = (TElMemoryCertStorage)T;
				}
			}
			
			// Each endpoint list is cleared before refilling, so endpoints added by hand are
			// replaced.
			FIDPSingleLogoutServices.Clear();
			for (i = 0; i <= SSO.SingleLogoutServices.Count - 1; i++)
			{
				SLS = SSO.SingleLogoutServices[i] as TElSAMLSingleLogoutServiceElement;
				
				Endpoint = new TElSAMLEndpoint();
				
				Endpoint.Binding = TElSAMLBinding.StrToBinding(SLS.Binding);
				Endpoint.Location = SLS.Location;
				
				FIDPSingleLogoutServices.Add(Endpoint);
			}
			
			FIDPSingleSignOnServices.Clear();
			for (i = 0; i <= SSO.SingleSignOnServices.Count - 1; i++)
			{
				SSS = SSO.SingleSignOnServices[i] as TElSAMLSingleSignOnServiceElement;
				
				Endpoint = new TElSAMLEndpoint();
				
				Endpoint.Binding = TElSAMLBinding.StrToBinding(SSS.Binding);
				Endpoint.Location = SSS.Location;
				
				FIDPSingleSignOnServices.Add(Endpoint);
			}
			
			FIDPArtifactResolutionServices.Clear();
			for (i = 0; i <= SSO.ArtifactResolutionServices.Count - 1; i++)
			{
				ARS = SSO.ArtifactResolutionServices[i] as TElSAMLArtifactResolutionServiceElement;
				
				Endpoint = new TElSAMLEndpoint();
				
				Endpoint.Binding = TElSAMLBinding.StrToBinding(ARS.Binding);
				Endpoint.Location = ARS.Location;
				
				FIDPArtifactResolutionServices.Add(Endpoint);
			}
			
			FIDPNameIDFormats.Clear();
			for (i = 0; i <= SSO.NameIDFormats.Count - 1; i++)
			{
				FIDPNameIDFormats.Add(SSO.NameIDFormats.get_Strings(i));
			}
			
			// Metadata without formats falls back to transient. Otherwise the preferred format's
			// position is looked up, and a missing one gives -1, which ChooseNameIDFormat treats
			// as transient.
			if (FIDPNameIDFormats.Count == 0)
			{
				FIDPNameIDFormats.Add(SAML_NAMEID_FORMAT_TRANSIENT);
				
				FIDPNameIDFormatIndex = 0;
				FIDPPreferredNameIDFormat = SAML_NAMEID_FORMAT_TRANSIENT;
			}
			else
			{
				if (!String.IsNullOrEmpty(FIDPPreferredNameIDFormat))
				{
					FIDPNameIDFormatIndex = FIDPNameIDFormats.IndexOf(FIDPPreferredNameIDFormat);
				}
			}
			
			// Attribute query endpoints are only replaced when the metadata has an
			// AttributeAuthority descriptor.
			if (AAIndex < 0)
				return ;
			
			AQ = Entity.Descriptors[AAIndex] as TElSAMLAttributeAuthorityDescriptorElement;
			
			FIDPAttributeQueryServices.Clear();
			for (i = 0; i <= AQ.AttributeServices.Count - 1; i++)
			{
				AS = AQ.AttributeServices[i] as TElSAMLAttributeServiceElement;
				
				Endpoint = new TElSAMLEndpoint();
				
				Endpoint.Binding = TElSAMLBinding.StrToBinding(AS.Binding);
				Endpoint.Location = AS.Location;
				
				FIDPAttributeQueryServices.Add(Endpoint);
			}
		}
		
		/// <summary>
		/// Sets the NameIDPolicy format from the selected IdP format, or transient when the list is
		/// empty or the index is negative. OnChooseNameIDPolicy may then override it.
		/// </summary>
		protected internal void ChooseNameIDFormat(TElSAMLNameIDPolicyElement NameIDPolicy)
		{
			
			
			if ((FIDPNameIDFormats.Count > 0) && (FIDPNameIDFormatIndex >= 0))
			{

				NameIDPolicy.Format = FIDPNameIDFormats.get_Strings(FIDPNameIDFormatIndex);
			}
			else
			{
				//  if not found, assume SAML_NAMEID_FORMAT_TRANSIENT
				NameIDPolicy.Format = SAML_NAMEID_FORMAT_TRANSIENT;
			}
			
			if (FOnChooseNameIDPolicy != null)
				FOnChooseNameIDPolicy(this, FCurrentSession, NameIDPolicy);
		}
		
		/// <summary>
		/// Builds an ArtifactResolve for the given artifact and IdP location, signed when
		/// FSignArtifactResolveRequests is set. The caller owns the result and its handler.
		/// </summary>
		protected internal TElSAMLArtifactResolveElement CreateArtifactResolveRequest(String Artifact, String Location)
		{
			
			TElSAMLSignatureHandler SignatureHandler;
			TElSAMLArtifactResolveElement Result = new TElSAMLArtifactResolveElement();

			
			Result.Version = SAML_VERSION;
			Result.ID = SBXMLSAMLCore.__Global.GenerateID();
			Result.IssueInstant = SBXMLSAMLCore.__Global.CurrentDateTime();
			Result.Destination = Location;
			
			Result.Issuer = new TElSAMLIssuerElement();
			Result.Issuer.Value = FURL + FMetadataURL;
			
			Result.Artifact = Artifact;

			if (FSignArtifactResolveRequests)
			{
				SignatureHandler = new TElSAMLSignatureHandler();
				
				SignatureHandler.Certificate = FSigningCertificate;
				SignatureHandler.CertStorage = FCertStorage;
				SignatureHandler.CanonicalizationMethod = 3;
				Result.Handler = (TElSAMLSecurityHandler)SignatureHandler;
				Result.Signed = true;
			}

			return Result;
		}
		
		/// <summary>
		/// Exchanges an artifact for the message it stands for. It posts a SOAP ArtifactResolve to
		/// the IdP's SOAP ARS endpoint, then checks the ArtifactResponse's version, time window,
		/// InResponseTo and status. It returns the payload's XML, or an empty string on any
		/// refusal.
		/// </summary>
		protected internal String ResolveArtifact(String Artifact)
		{
			
			Object T;
			TElHTTPSClient HTTP;
			TElSAMLBinding Binding;
			TElSAMLArtifactResolveElement AR;
			TElSAMLArtifactResponseElement Response;
			TElSAMLSecurityHandler Handler;
			TElSAMLEndpoint Destination;
			Int32 StatusCode;
			String S, S1, Message = null;
			TElXMLDOMDocument Doc;
			MemoryStream S2;
			Byte[] B;
			String Str;
			Int32 ErrorStatusCode1;
			String S3;
			Int64 TimeDif;
			String Result = SBStrUtils.__Global.EmptyString;
			

			Destination = GetIDPARS(SAML_BINDING_SOAP);
			
			if (Destination == null)
				return Result;
			

			AR = CreateArtifactResolveRequest(Artifact, Destination.Location);
			try
			{
				// The request ID is copied before the request is disposed, for the InResponseTo
				// check later.
				Message = SBStrUtils.__Global.StringSubstring(AR.ID, 0);
				
				if (FOnRequestPrepared != null)
					FOnRequestPrepared(this, AR);
				
				Doc = new TElXMLDOMDocument();
				try
				{
					Doc.AppendChild(AR.SaveToXML(Doc));
					
					Binding = new TElSAMLSOAPBinding();
					try
					{
						Binding.OnXMLPrepared += FOnBindingXMLPreparedEvent;
						
						if (FOnBeforeBindingUse != null)
							FOnBeforeBindingUse(this, Binding);
						
						S1 = Binding.SaveRequest(Doc);
					}
					finally
					{
						Binding.Dispose();
					}
				}
				finally
				{
					Doc.Dispose();
				}
			}
			finally
			{
				if (AR.Handler != null)
				{
					Handler = AR.Handler;
					T = Handler;
					SBUtils.__Global.FreeAndNil(ref T);
					Handler = (TElSAMLSecurityHandler)T;
				}
				AR.Dispose();
			}
			
			
			HTTP = new TElHTTPSClient();
			try
			{
				S2 = new MemoryStream();
				try
				{
					HTTP.OnCertificateValidate += DoCertificateValidate;
					HTTP.OutputStream = S2;
					// SOAP headers and no-cache headers go with the POST; OnBeforeHTTPSClientUse
					// can still change the client.
					HTTP.RequestHeaders.Add("SOAPAction: http://www.oasis-open.org/committees/security");
					HTTP.RequestHeaders.Add("Cache-Control: no-cache, no-store");
					HTTP.RequestHeaders.Add("Pragma: no-cache");
					HTTP.RequestParameters.ContentType = "application/soap+xml; charset=utf-8";
					
					if (FOnBeforeHTTPSClientUse != null)
						FOnBeforeHTTPSClientUse(this, HTTP);
					
					StatusCode = HTTP.Post(Destination.Location, S1);
					SBUtils.__Global.ReleaseString(ref S1);
					
					// Integer division accepts 200 to 399: 204 / 200 = 1 passes, while 400 / 200 =
					// 2 and 199 / 200 = 0 fail.
					if (StatusCode / 200 != 1)
						return Result;
					
					Binding = new TElSAMLSOAPBinding();
					try
					{
						Binding.OnXMLPrepared += FOnBindingXMLPreparedEvent;
						
						if (FOnBeforeBindingUse != null)
							FOnBeforeBindingUse(this, Binding);
						
						S2.Position = 0;
						
						S = SBXMLSAMLCore.__Global.StreamToStr(S2);
						Str = Binding.LoadRequest(S);
						SBUtils.__Global.ReleaseString(ref S);
					}
					finally
					{
						Binding.Dispose();
					}
				}
				finally
				{
					S2.Dispose();
				}
			}
			finally
			{
				T = HTTP;
				SBUtils.__Global.FreeAndNil(ref T);
				HTTP = (TElHTTPSClient)T;
			}
			
			Doc = new TElXMLDOMDocument();
			try
			{
				S2 = new MemoryStream();
				try
				{
					B = SBUtils.__Global.BytesOfString(Str);
					S2.Write(B, 0, (B != null) ? B.Length : 0);
					S2.Position = 0;
					SBUtils.__Global.ReleaseArray(ref B);
					SBUtils.__Global.ReleaseString(ref Str);
					Doc.LoadFromStream(S2);
					
					
					Response = new TElSAMLArtifactResponseElement();
					
					try
					{
						// The signature is only checked when an IdP signing certificate is known.
						if (FIDPSigningCertificate != null)
						{
							Response.Handler = new TElSAMLSignatureHandler();
							((TElSAMLSignatureHandler)Response.Handler).Certificate = FIDPSigningCertificate;
							((TElSAMLSignatureHandler)Response.Handler).ValidateReferences = true;
						}
						
						Response.LoadFromXML(Doc.DocumentElement);
						
						if (!SBStrUtils.__Global.StringEquals(Response.Version, "2.0"))
							return Result;
						
						
						TimeDif = SBUtils.__Global.DateTimeToUnixTime(Response.IssueInstant) - SBUtils.__Global.DateTimeToUnixTime(SBXMLSAMLCore.__Global.CurrentDateTime());
						
						if (Math.Abs(TimeDif) > FMaxIssueInstantTimeDiff)
							return Result;
						
						// A present InResponseTo must equal the ID of the ArtifactResolve just
						// sent.
						if (!String.IsNullOrEmpty(Response.InResponseTo) && !SBStrUtils.__Global.StringEquals(Response.InResponseTo, Message))
							return Result;
						
						// A failure status is reported to OnResponderError, but anything it sets
						// is discarded and the result stays empty.
						if (!SBStrUtils.__Global.StringEquals(Response.Status.StatusCode.Value, "urn:oasis:names:tc:SAML:2.0:status:Success"))
						{
							if (FOnResponderError != null)
							{
								ErrorStatusCode1 = 0;
								S3 = SBStrUtils.__Global.EmptyString;
								FOnResponderError(this, Response.Status, ref ErrorStatusCode1, ref S3);
							}
							
							return Result;
						}
						
						Result = Response.Optional.OuterXML;
					}
					finally
					{
						Response.Dispose();
					}
				}
				finally
				{
					S2.Dispose();
				}
			}
			finally
			{
				Doc.Dispose();
				SBUtils.__Global.ReleaseString(ref Message);
			}
			
			return Result;
		}

		/// <summary>
		/// Returns the configured SourceID, or, when none is set, the hash of FURL + FMetadataURL
		/// in UTF-8. The derived value is recomputed on every call and never stored.
		/// </summary>
		protected internal Byte[] GetSourceID()
		{
			
			Byte[] S;
			Byte[] Result;
			
			if (FSourceID == null || FSourceID.Length == 0)
			{
				S = SBStrUtils.__Global.StrToUTF8(FURL + FMetadataURL);
				Result = TElHashFunction.Hash(28929, S, 0, (S != null) ? S.Length : 0);
				
				SBUtils.__Global.ReleaseArray(ref S);
			}
			else
				Result = FSourceID;
			return Result;
		}
		
		protected internal void SetSourceID(Byte[] Value)
		{
			
			FSourceID = SBStrUtils.__Global.SBCopy(Value);
		}

		/// <summary>
		/// Derives FIDPSourceID from the IdP entity ID, with the same hash as GetSourceID, only
		/// when AutoIDPSourceID is on and no value is set. Once filled it is not recomputed when
		/// FIDPEntityID changes.
		/// </summary>
		protected internal void CalculateIDPSourceID()
		{
			
			Byte[] S;
			
			
			if (FAutoIDPSourceID && (FIDPSourceID == null || FIDPSourceID.Length == 0))
			{
				S = SBStrUtils.__Global.StrToUTF8(FIDPEntityID);
				FIDPSourceID = TElHashFunction.Hash(28929, S, 0, (S != null) ? S.Length : 0);
				SBUtils.__Global.ReleaseArray(ref S);
			}
		}
		
		/// <summary>
		/// Returns the first SSO endpoint with the given binding code, or null.
		/// </summary>
		protected internal TElSAMLEndpoint GetIDPSSO(Int16 Binding)
		{
			
			Int32 i;
			TElSAMLEndpoint Result = null;
			

			for (i = 0; i <= FIDPSingleSignOnServices.Count - 1; i++)
			{
				if ((FIDPSingleSignOnServices[i] as TElSAMLEndpoint).Binding == Binding)
				{
					Result = FIDPSingleSignOnServices[i] as TElSAMLEndpoint;
					return Result;
				}
			}
			
			return Result;
		}
		
		/// <summary>
		/// Returns the first logout endpoint with the given binding code, or null.
		/// </summary>
		protected internal TElSAMLEndpoint GetIDPSLO(Int16 Binding)
		{
			
			Int32 i;
			TElSAMLEndpoint Result = null;


			for (i = 0; i <= FIDPSingleLogoutServices.Count - 1; i++)
			{
				if ((FIDPSingleLogoutServices[i] as TElSAMLEndpoint).Binding == Binding)
				{
					Result = FIDPSingleLogoutServices[i] as TElSAMLEndpoint;
					return Result;
				}
			}

			return Result;
		}
		
		/// <summary>
		/// Returns the first artifact resolution endpoint with the given binding code, or null.
		/// </summary>
		protected internal TElSAMLEndpoint GetIDPARS(Int16 Binding)
		{
			
			Int32 i;
			TElSAMLEndpoint Result = null;


			for (i = 0; i <= FIDPArtifactResolutionServices.Count - 1; i++)
			{
				if ((FIDPArtifactResolutionServices[i] as TElSAMLEndpoint).Binding == Binding)
				{
					Result = FIDPArtifactResolutionServices[i] as TElSAMLEndpoint;
					return Result;
				}
			}

			return Result;
		}
		
		/// <summary>
		/// Returns the first attribute query endpoint with the given binding code, or null.
		/// </summary>
		protected internal TElSAMLEndpoint GetIDPAQS(Int16 Binding)
		{
			
			Int32 i;
			TElSAMLEndpoint Result = null;


			for (i = 0; i <= FIDPAttributeQueryServices.Count - 1; i++)
			{
				if ((FIDPAttributeQueryServices[i] as TElSAMLEndpoint).Binding == Binding)
				{
					Result = FIDPAttributeQueryServices[i] as TElSAMLEndpoint;
					return Result;
				}
			}

			return Result;
		}
		
		/// <summary>
		/// Index access returns null outside 0..Count-1 instead of throwing.
		/// </summary>
		protected internal TElSAMLEndpoint GetIDPSingleSignOnService(Int32 Index)
		{
			
			TElSAMLEndpoint Result;
			
			if ((Index >= 0) && (Index < FIDPSingleSignOnServices.Count))
				Result = FIDPSingleSignOnServices[Index] as TElSAMLEndpoint;
			else
				Result = null;
			
			return Result;
		}
		
		protected internal TElSAMLEndpoint GetIDPSingleLogoutService(Int32 Index)
		{
			
			TElSAMLEndpoint Result = null;

			
			if ((Index >= 0) && (Index < FIDPSingleLogoutServices.Count))
				Result = FIDPSingleLogoutServices[Index] as TElSAMLEndpoint;
			
			return Result;
		}
		
		protected internal TElSAMLEndpoint GetIDPArtifactResolutionService(Int32 Index)
		{
			
			TElSAMLEndpoint Result;
			
			if ((Index >= 0) && (Index < FIDPArtifactResolutionServices.Count))
				Result = FIDPArtifactResolutionServices[Index] as TElSAMLEndpoint;
			else
				Result = null;
			
			return Result;
		}
		
		protected internal TElSAMLEndpoint GetIDPAttributeQueryService(Int32 Index)
		{
			
			TElSAMLEndpoint Result;
			
			if ((Index >= 0) && (Index < FIDPAttributeQueryServices.Count))
				Result = FIDPAttributeQueryServices[Index] as TElSAMLEndpoint;
			else
				Result = null;
			
			return Result;
		}

		protected internal Int32 GetIDPSingleLogoutServiceCount()
		{
			
			return FIDPSingleLogoutServices.Count;
		}
		
		protected internal Int32 GetIDPSingleSignOnServiceCount()
		{
			
			return FIDPSingleSignOnServices.Count;
		}
		
		protected internal Int32 GetIDPArtifactResolutionServiceCount()
		{
			
			return FIDPArtifactResolutionServices.Count;
		}
		
		protected internal Int32 GetIDPAttributeQueryServiceCount()
		{
			
			return FIDPAttributeQueryServices.Count;
		}
		
		/// <summary>
		/// Frees the held certificate and stores a clone of the new one, or null. The caller keeps
		/// its own object and may free it. The other certificate setters follow the same pattern.
		/// </summary>
		protected internal void SetIDPSigningCertificate(TElX509Certificate Cert)
		{
			Object T;
			if (FIDPSigningCertificate != null)
			{
				T = FIDPSigningCertificate;
				SBUtils.__Global.FreeAndNil(ref T);
				FIDPSigningCertificate = (TElX509Certificate)T;
			}
			
			if (Cert != null)
			{
				FIDPSigningCertificate = new TElX509Certificate();
				Cert.Clone(FIDPSigningCertificate, true);
			}
			else
				FIDPSigningCertificate = null;
		}
		
		protected internal void SetIDPEncryptionCertificate(TElX509Certificate Cert)
		{
			Object T;
			if (FIDPEncryptionCertificate != null)
			{
				T = FIDPEncryptionCertificate;
				SBUtils.__Global.FreeAndNil(ref T);
				FIDPEncryptionCertificate = (TElX509Certificate)T;
			}
			
			if (Cert != null)
			{
				FIDPEncryptionCertificate = new TElX509Certificate();
				Cert.Clone(FIDPEncryptionCertificate, true);
			}
			else
				FIDPEncryptionCertificate = null;
		}
		
		protected internal void SetIDPMetaSigningCertificate(TElX509Certificate Cert)
		{
			Object T;
			if (FIDPMetaSigningCertificate != null)
			{
				T = FIDPMetaSigningCertificate;
				SBUtils.__Global.FreeAndNil(ref T);
				FIDPMetaSigningCertificate = (TElX509Certificate)T;
			}
			
			if (Cert != null)
			{
				FIDPMetaSigningCertificate = new TElX509Certificate();
				Cert.Clone(FIDPMetaSigningCertificate, true);
			}
			else
				FIDPMetaSigningCertificate = null;
		}
		
		protected internal void SetSigningCertificate(TElX509Certificate Cert)
		{
			Object T;
			if (FSigningCertificate != null)
			{
				T = FSigningCertificate;
				SBUtils.__Global.FreeAndNil(ref T);
				FSigningCertificate = (TElX509Certificate)T;
			}
			
			if (Cert != null)
			{
				FSigningCertificate = new TElX509Certificate();
				Cert.Clone(FSigningCertificate, true);
			}
			else
				FSigningCertificate = null;
		}
		
		protected internal void SetEncryptionCertificate(TElX509Certificate Cert)
		{
			Object T;
			if (FEncryptionCertificate != null)
			{
				T = FEncryptionCertificate;
				SBUtils.__Global.FreeAndNil(ref T);
				FEncryptionCertificate = (TElX509Certificate)T;
			}
			
			if (Cert != null)
			{
				FEncryptionCertificate = new TElX509Certificate();
				Cert.Clone(FEncryptionCertificate, true);
			}
			else
				FEncryptionCertificate = null;
		}
		
		protected internal void SetMetaSigningCertificate(TElX509Certificate Cert)
		{
			Object T;
			if (FMetaSigningCertificate != null)
			{
				T = FMetaSigningCertificate;
				SBUtils.__Global.FreeAndNil(ref T);
				FMetaSigningCertificate = (TElX509Certificate)T;
			}
			
			if (Cert != null)
			{
				FMetaSigningCertificate = new TElX509Certificate();
				Cert.Clone(FMetaSigningCertificate, true);
			}
			else
				FMetaSigningCertificate = null;
		}
		
		/// <summary>
		/// Stores a copy, so later changes to the caller's array do not affect it.
		/// </summary>
		protected internal void SetIDPSourceID(Byte[] Value)
		{
			
			FIDPSourceID = SBStrUtils.__Global.SBCopy(Value);
		}
		
		/// <summary>
		/// Records the HTTP status for the current response. 400 and 500 count as failures, and a
		/// failure writes the message (default "Internal error") into FResponse.
		/// OnResponseStatusCode may change the code, the message or the failure flag. The flag is
		/// then copied to FDestroySession, replacing any earlier value.
		/// </summary>
		protected internal void SetResponseStatus(Int32 Value)
		{
			
			Int32 StatusCode;
			Byte[] B;
			Boolean WillFail;
			String Message;
			
			
			WillFail = (Value == 400) || (Value == 500);
			StatusCode = Value;
			Message = "Internal error";
			
			if (FOnResponseStatusCode != null)
				FOnResponseStatusCode(this, ref StatusCode, ref Message, ref WillFail);
			
			if (WillFail && !String.IsNullOrEmpty(Message))
			{
				B = SBStrUtils.__Global.StrToUTF8(Message);
				FResponse.Write(B, 0, (B != null) ? B.Length : 0);
				SBUtils.__Global.ReleaseArray(ref B);
				SBUtils.__Global.ReleaseString(ref Message);
			}
			
			FCurrentResponse.StatusCode = StatusCode;
			FDestroySession = WillFail;
		}
		
		/// <summary>
		/// Reflects whether the embedded server is active.
		/// </summary>
		protected internal Boolean GetActive()
		{
			
			return FHTTPSServer.Active;
		}
		
		/// <summary>
		/// Creates the server and buffers, wires the server events and sets defaults. The defaults
		/// are plain HTTP, the /sp/... endpoint paths, Redirect for outgoing requests, POST as the
		/// preferred reply binding, and a transient NameID format.
		/// </summary>
		public TElSAMLServiceProvider() : base()
		{
				FData = new MemoryStream();
				FResponse = new MemoryStream();
				FHTTPSServer = new TElHTTPSServer();
				// Off, so the server does not send its own forbidden replies and every request
				// reaches this component.
				FHTTPSServer.SendForbiddenAuto = false;
				FSendBufferSize = 1048576;
				FServerName = "SecureBlackbox SAML SP";
				
				FHTTPSServer.OnRequestHeadersReceived += DoRequestHeadersReceived;
				FHTTPSServer.OnData += DoData;
				FHTTPSServer.OnRequestBodyReceived += DoRequestBodyReceived;
				FHTTPSServer.OnSend += DoSend;
				FHTTPSServer.OnReceive += DoReceive;
				FHTTPSServer.OnOpenConnection += DoOpenConnection;
				FHTTPSServer.OnSSLError += DoSSLError;
				FHTTPSServer.OnCloseConnection += DoCloseConnection;
				FHTTPSServer.SSLMode = false;
				
				FProtectedResources = new TElStringList();
				
				FIDPSingleSignOnServices = new ArrayList();
				FIDPSingleLogoutServices = new ArrayList();
				FIDPArtifactResolutionServices = new ArrayList();
				FIDPAttributeQueryServices = new ArrayList();
				FACS = "/sp/AssertionConsumerService";
				FSLS = "/sp/SingleLogoutService";
				FARS = "/sp/ArtifactResolutionService";
				FLogoutPage = "/sp/logout";
				FMetadataURL = "/sp/metadata";
				FRedirectOnLogoutPage = SBStrUtils.__Global.EmptyString;
				FIDPSourceID = SBUtils.__Global.EmptyArray();
				FArtifact = SBStrUtils.__Global.EmptyString;
				FSourceID = SBUtils.__Global.EmptyArray();
				FRequestedPath = SBStrUtils.__Global.EmptyString;
				FAutoIDPSourceID = true;
				FRedirectToSuppliedResource = true;
				
				FURL = SBStrUtils.__Global.EmptyString;
				FSessionCookieName = "SBBSESSION";
				FSAMLSessionCookieName = "SBBSAMLSESSION";
				FIDPNameIDFormats = new TElStringList();
				FIDPNameIDFormats.Add(SAML_NAMEID_FORMAT_TRANSIENT);
				
				FIDPNameIDFormatIndex = 0;
				FIDPPreferredNameIDFormat = SAML_NAMEID_FORMAT_TRANSIENT;
				
				FSPToIDPBinding = SAML_BINDING_HTTP_REDIRECT;
				FPreferredIDPToSPBinding = SAML_BINDING_HTTP_POST;
				FAccessLevel = TSBSAMLAccessLevel.salDomain;
				// The session TTL is 2 * 60 * 60 * 1000 = 7,200,000, in whatever unit
				// Session.Generate uses.
				FSessionTTL = 2 * 60 * 60 * 1000;
				// The IssueInstant tolerance is 30 * 1000 = 30000, compared with differences of
				// DateTimeToUnixTime values.
				FMaxIssueInstantTimeDiff = 30 * 1000;
				
				FSLSBindings = SAML_BINDING_HTTP_REDIRECT | SAML_BINDING_HTTP_POST | SAML_BINDING_HTTP_ARTIFACT;
				FACSBindings = SAML_BINDING_HTTP_REDIRECT | SAML_BINDING_HTTP_POST | SAML_BINDING_HTTP_ARTIFACT;
				FARSBindings = SAML_BINDING_SOAP;
				FRequireAuthnContextClass = SBStrUtils.__Global.EmptyString;
				
				FSignMetadata = false;
				FSignAuthnRequests = false;
				FSignLogoutRequests = false;
				FSignArtifactResolveRequests = false;
				FIDPAllowCreateIdentifier = true;
		}
		
		/// <summary>
		/// Frees everything the component owns: server, buffers, lists, metadata, stored
		/// certificates and endpoint objects. The session manager, certificate storage, artifact
		/// storage and replay cache are assigned from outside and are left alone.
		/// </summary>
		public override void Destroy()
		{
			Object T;
			
			T = FHTTPSServer;
			SBUtils.__Global.FreeAndNil(ref T);
			FHTTPSServer = (TElHTTPSServer)T;
			T = FData;
			SBUtils.__Global.FreeAndNil(ref T);
			FData = (MemoryStream)T;
			T = FResponse;
			SBUtils.__Global.FreeAndNil(ref T);
			FResponse = (MemoryStream)T;
			T = FProtectedResources;
			SBUtils.__Global.FreeAndNil(ref T);
			FProtectedResources = (TElStringList)T;
			T = FMetadata;
			SBUtils.__Global.FreeAndNil(ref T);
			FMetadata = (TElSAMLMetadata)T;
			T = FIDPNameIDFormats;
			SBUtils.__Global.FreeAndNil(ref T);
			FIDPNameIDFormats = (TElStringList)T;
			
		  	SBUtils.__Global.ReleaseString(ref FURL);
		  	SBUtils.__Global.ReleaseString(ref FACS);
		  	SBUtils.__Global.ReleaseString(ref FSLS);
		  	SBUtils.__Global.ReleaseString(ref FARS);
		  	SBUtils.__Global.ReleaseString(ref FLogoutPage);
		  	SBUtils.__Global.ReleaseString(ref FSessionCookieName);
		  	SBUtils.__Global.ReleaseString(ref FSAMLSessionCookieName);
		  	SBUtils.__Global.ReleaseString(ref FRequireAuthnContextClass);
		  	SBUtils.__Global.ReleaseString(ref FArtifact);
		  	SBUtils.__Global.ReleaseString(ref FIDPPreferredNameIDFormat);
		  	SBUtils.__Global.ReleaseString(ref FRequestedPath);
		  	
			SBUtils.__Global.ReleaseArray(ref FIDPSourceID);
			SBUtils.__Global.ReleaseArray(ref FSourceID);
			
			// The endpoint objects in each list are freed before the lists themselves.
			SBXMLSAMLCore.__Global.FreeList(FIDPSingleSignOnServices);
			SBXMLSAMLCore.__Global.FreeList(FIDPSingleLogoutServices);
			SBXMLSAMLCore.__Global.FreeList(FIDPArtifactResolutionServices);
			SBXMLSAMLCore.__Global.FreeList(FIDPAttributeQueryServices);
			
			T = FIDPSingleSignOnServices;
			SBUtils.__Global.FreeAndNil(ref T);
			FIDPSingleSignOnServices = (ArrayList)T;
			T = FIDPSingleLogoutServices;
			SBUtils.__Global.FreeAndNil(ref T);
			FIDPSingleLogoutServices = (ArrayList)T;
			T = FIDPArtifactResolutionServices;
			SBUtils.__Global.FreeAndNil(ref T);
			FIDPArtifactResolutionServices = (ArrayList)T;
			T = FIDPAttributeQueryServices;
			SBUtils.__Global.FreeAndNil(ref T);
			FIDPAttributeQueryServices = (ArrayList)T;
			
			T = FIDPSigningCertificate;
			SBUtils.__Global.FreeAndNil(ref T);
			FIDPSigningCertificate = (TElX509Certificate)T;
			T = FIDPEncryptionCertificate;
			SBUtils.__Global.FreeAndNil(ref T);
			FIDPEncryptionCertificate = (TElX509Certificate)T;
			T = FIDPMetaSigningCertificate;
			SBUtils.__Global.FreeAndNil(ref T);
			FIDPMetaSigningCertificate = (TElX509Certificate)T;
			
			T = FSigningCertificate;
			SBUtils.__Global.FreeAndNil(ref T);
			FSigningCertificate = (TElX509Certificate)T;
			T = FEncryptionCertificate;
			SBUtils.__Global.FreeAndNil(ref T);
			FEncryptionCertificate = (TElX509Certificate)T;
			T = FMetaSigningCertificate;
			SBUtils.__Global.FreeAndNil(ref T);
			FMetaSigningCertificate = (TElX509Certificate)T;

			base.Destroy();
		}

		/// <summary>
		/// Loads IdP metadata from an http(s) URL, matched without case, or from a file path, then
		/// configures the IdP settings from it. If parsing or configuring fails, the new metadata
		/// object is freed and the exception passes on.
		/// </summary>
		public void LoadMetadata(String URI)
		{
			
			TElHTTPSClient HTTPS;
			Stream Strm;
			Int32 StatusCode;
			Boolean IsURL;
			String S;
			Object T;
			
			S = SBStrUtils.__Global.StringToLower(URI);
			IsURL = SBStrUtils.__Global.StringStartsWith(S, "http://") || SBStrUtils.__Global.StringStartsWith(S, "https://");
			
			if (IsURL)
			{
				HTTPS = new TElHTTPSClient();
				try
				{
					if (FOnBeforeHTTPSClientUse != null)
						FOnBeforeHTTPSClientUse(this, HTTPS);
					
					Strm = new MemoryStream();
					HTTPS.OutputStream = Strm;
					// Any status other than 200 aborts the load with an error naming the status.
					StatusCode = HTTPS.Get(URI);
					
					if (StatusCode != 200)
						throw new EElSAMLSPError("Failed to download metadata: " + SBStrUtils.__Global.IntToStr(StatusCode));
				}
				finally
				{
					T = HTTPS;
					SBUtils.__Global.FreeAndNil(ref T);
					HTTPS = (TElHTTPSClient)T;
				}
			}
			else
				Strm = new FileStream(URI, FileMode.Open, FileAccess.Read, FileShare.Read);
			
			SBUtils.__Global.ReleaseString(ref S);
			
			Strm.Position = 0;
			
			FMetadata = new TElSAMLMetadata(true);
			try
			{
				// The metadata signature is only checked when an IdP metadata signing certificate
				// is set.
				if (FIDPMetaSigningCertificate != null)
				{
					FMetadata.Handler = new TElSAMLSignatureHandler();
					((TElSAMLSignatureHandler)FMetadata.Handler).Certificate = FIDPMetaSigningCertificate;
				}

				FMetadata.LoadFromStream(Strm);
				ConfigureFromMetadata();
			}
			catch (Exception)
			{
				T = FMetadata;
				SBUtils.__Global.FreeAndNil(ref T);
				FMetadata = (TElSAMLMetadata)T;
				throw;
			}
			finally
			{
				Strm.Close();
			}
		}
		
		/// <summary>
		/// Writes this provider's metadata to Strm. It lists the signing and encryption keys, the
		/// SLS and ACS endpoints for each enabled binding bit, and the ARS when its path is set.
		/// The entity ID is FURL + FMetadataURL. OnMetadataPrepared may change the metadata before
		/// it is saved.
		/// </summary>
		public void SaveMetadata(Stream Strm)
		{
			
			Object T;
			TElSAMLMetadata Metadata;
			TElSAMLSPSSODescriptorElement SP;
			
			TElSAMLKeyDescriptorElement Key;
			TElSAMLSingleLogoutServiceElement SLS;
			TElSAMLAssertionConsumerServiceElement ACS;
			TElSAMLArtifactResolutionServiceElement ARS;
			Metadata = new TElSAMLMetadata(true);
			try
			{
				SP = new TElSAMLSPSSODescriptorElement();

				if (FSignAuthnRequests)
				{
					SP.AuthnRequestsSigned = FSignAuthnRequests;
					SP.UseAuthnRequestsSigned = true;
				}

				if (FSigningCertificate != null)
				{
					Key = new TElSAMLKeyDescriptorElement();
					Key.Use = TSBSAMLKeyUse.skuSigning;
					Key.Init(FSigningCertificate);
					SP.KeyDescriptors.Add(Key);
				}
				
				if (FEncryptionCertificate != null)
				{
					Key = new TElSAMLKeyDescriptorElement();
					Key.Use = TSBSAMLKeyUse.skuEncryption;
					Key.Init(FEncryptionCertificate);
					SP.KeyDescriptors.Add(Key);
				}
				
				
				// Logout endpoints are listed for Redirect and POST only, even when the Artifact
				// bit is set.
				if ((FSLSBindings & SAML_BINDING_HTTP_REDIRECT) > 0)
				{
					SLS = new TElSAMLSingleLogoutServiceElement();
					SLS.Location = FURL + FSLS;
					SLS.Binding = TElSAMLBinding.BindingToStr(SAML_BINDING_HTTP_REDIRECT);
					SP.SingleLogoutServices.Add(SLS);
				}
				
				if ((FSLSBindings & SAML_BINDING_HTTP_POST) > 0)
				{
					SLS = new TElSAMLSingleLogoutServiceElement();
					SLS.Location = FURL + FSLS;
					SLS.Binding = TElSAMLBinding.BindingToStr(SAML_BINDING_HTTP_POST);
					SP.SingleLogoutServices.Add(SLS);
				}
				

				
				if ((FACSBindings & SAML_BINDING_HTTP_REDIRECT) > 0)
				{
					ACS = new TElSAMLAssertionConsumerServiceElement();
					ACS.Location = FURL + FACS;
					ACS.Binding = TElSAMLBinding.BindingToStr(SAML_BINDING_HTTP_REDIRECT);
					
					// The ACS entry for FPreferredIDPToSPBinding is marked as default; with the
					// default POST setting, that is the POST entry.
					if (FPreferredIDPToSPBinding == SAML_BINDING_HTTP_REDIRECT)
					{
						ACS.IsDefault = true;
						ACS.UseDefault = true;
					}
					
					SP.AssertionConsumerServices.Add(ACS);
				}
				
				if ((FACSBindings & SAML_BINDING_HTTP_POST) > 0)
				{
					ACS = new TElSAMLAssertionConsumerServiceElement();
					ACS.Location = FURL + FACS;
					ACS.Binding = TElSAMLBinding.BindingToStr(SAML_BINDING_HTTP_POST);
					
					if (FPreferredIDPToSPBinding == SAML_BINDING_HTTP_POST)
					{
						ACS.IsDefault = true;
						ACS.UseDefault = true;
					}

					SP.AssertionConsumerServices.Add(ACS);
				}
				
				if ((FACSBindings & SAML_BINDING_HTTP_ARTIFACT) > 0)
				{
					ACS = new TElSAMLAssertionConsumerServiceElement();
					ACS.Location = FURL + FACS;
					ACS.Binding = TElSAMLBinding.BindingToStr(SAML_BINDING_HTTP_ARTIFACT);
					
					if (FPreferredIDPToSPBinding == SAML_BINDING_HTTP_ARTIFACT)
					{
						ACS.IsDefault = true;
						ACS.UseDefault = true;
					}
					
					SP.AssertionConsumerServices.Add(ACS);
				}
				
				// The ARS is always advertised over SOAP, the only binding LoadRequest accepts.
				if (!String.IsNullOrEmpty(FARS))
				{
					ARS = new TElSAMLArtifactResolutionServiceElement();
					ARS.Location = FURL + FARS;
					ARS.Binding = TElSAMLBinding.BindingToStr(SAML_BINDING_SOAP);
					
					SP.ArtifactResolutionServices.Add(ARS);
				}

				Metadata.RootElement = new TElSAMLEntityDescriptorElement();
				((TElSAMLEntityDescriptorElement)Metadata.RootElement).EntityID = FURL + FMetadataURL;
				((TElSAMLEntityDescriptorElement)Metadata.RootElement).Descriptors.Add(SP);
				
				// Metadata is signed only when signing is on and a metadata signing certificate is
				// set.
				if (FSignMetadata && (FMetaSigningCertificate != null))
				{
					
					Metadata.Handler = new TElSAMLSignatureHandler();
					((TElSAMLSignatureHandler)Metadata.Handler).Certificate = FMetaSigningCertificate;
					
					((TElSAMLEntityDescriptorElement)Metadata.RootElement).Signed = true;
				}

				if (FOnMetadataPrepared != null)
					FOnMetadataPrepared(this, Metadata);
				
				Metadata.SaveToStream(Strm);
			}
			finally
			{
				T = Metadata;
				SBUtils.__Global.FreeAndNil(ref T);
				Metadata = (TElSAMLMetadata)T;
			}
		}
		
		/// <summary>
		/// OnBeforeHTTPSServerUse can configure the server, for example its TLS settings, before it
		/// starts.
		/// </summary>
		public void Open()
		{
			
			if (FOnBeforeHTTPSServerUse != null)
				FOnBeforeHTTPSServerUse(this, FHTTPSServer);
			
			FHTTPSServer.Open();
		}
		
		public void DataAvailable()
		{
			
			FHTTPSServer.DataAvailable();
		}
		
		public void Close(Boolean Silent)
		{
			
			FHTTPSServer.Close(Silent);
		}
		
		/// <summary>
		/// Sends a caller-built request over SOAP to the IdP's SOAP attribute query endpoint and
		/// parses the reply into the matching response type. It returns null when there is no such
		/// endpoint or the HTTP status is outside 200 to 399. The result holds both the document
		/// and the response; on a parse failure both are freed and the exception passes on.
		/// </summary>
		public TElSAMLRequestResult SendRequest(TElSAMLRequestAbstractType Request)
		{
			
			Object T;
			TElHTTPSClient HTTPS;
			TElSAMLBinding Binding;
			TElSAMLStatusResponseType Resp = null;
			TElSAMLEndpoint Destination;
			Int32 StatusCode;
			String S, S1;
			TElXMLDOMDocument Doc1;
			MemoryStream S2;
			Byte[] B;
			TElSAMLRequestResult Result = null;
			
			Destination = GetIDPAQS(SAML_BINDING_SOAP);
			
			if (Destination == null)
				return Result;
			
			Doc1 = new TElXMLDOMDocument();
			try
			{
				Doc1.AppendChild(Request.SaveToXML(Doc1));
				
				Binding = new TElSAMLSOAPBinding();
				try
				{
					Binding.OnXMLPrepared += FOnBindingXMLPreparedEvent;
					
					if (FOnBeforeBindingUse != null)
						FOnBeforeBindingUse(this, Binding);
					
					S1 = Binding.SaveRequest(Doc1);
				}
				finally
				{
					Binding.Dispose();
				}
			}
			finally
			{
				Doc1.Dispose();
			}
			
			
			HTTPS = new TElHTTPSClient();
			try
			{
				S2 = new MemoryStream();
				try
				{
					HTTPS.OnCertificateValidate += DoCertificateValidate;
					HTTPS.OutputStream = S2;
					HTTPS.RequestHeaders.Add("SOAPAction: http://www.oasis-open.org/committees/security");
					HTTPS.RequestHeaders.Add("Cache-Control: no-cache, no-store");
					HTTPS.RequestHeaders.Add("Pragma: no-cache");
					HTTPS.RequestParameters.ContentType = "application/soap+xml; charset=utf-8";
					
					if (FOnBeforeHTTPSClientUse != null)
						FOnBeforeHTTPSClientUse(this, HTTPS);
					
					StatusCode = HTTPS.Post(Destination.Location, S1);
					SBUtils.__Global.ReleaseString(ref S1);
					
					if (StatusCode / 200 != 1)
						return Result;
					
					Binding = new TElSAMLSOAPBinding();
					try
					{
						Binding.OnXMLPrepared += FOnBindingXMLPreparedEvent;
						
						if (FOnBeforeBindingUse != null)
							FOnBeforeBindingUse(this, Binding);
						
						S2.Position = 0;
						
						S = SBXMLSAMLCore.__Global.StreamToStr(S2);
						S1 = Binding.LoadRequest(S);
						SBUtils.__Global.ReleaseString(ref S);
					}
					finally
					{
						Binding.Dispose();
					}
				}
				finally
				{
					S2.Dispose();
				}
			}
			finally
			{
				T = HTTPS;
				SBUtils.__Global.FreeAndNil(ref T);
				HTTPS = (TElHTTPSClient)T;
			}
			
			
			Doc1 = new TElXMLDOMDocument();
			try
			{
				S2 = new MemoryStream();
				try
				{
					B = SBUtils.__Global.BytesOfString(S1);
					S2.Write(B, 0, (B != null) ? B.Length : 0);
					S2.Position = 0;
					SBUtils.__Global.ReleaseArray(ref B);
					SBUtils.__Global.ReleaseString(ref S1);
					Doc1.LoadFromStream(S2);
					
					// The response type is chosen from the request, as CreateResponse does.
					Resp = TElSAMLStatusResponseType.CreateByRequest(Request);
					Resp.LoadFromXML(Doc1.DocumentElement);
					
					Result = new TElSAMLRequestResult(Doc1, Resp);
				}
				finally
				{
					S2.Dispose();
				}
			}
			catch (Exception)
			{
				T = Resp;
				SBUtils.__Global.FreeAndNil(ref T);
				Resp = (TElSAMLStatusResponseType)T;
				T = Doc1;
				SBUtils.__Global.FreeAndNil(ref T);
				Doc1 = (TElXMLDOMDocument)T;
				T = Result;
				SBUtils.__Global.FreeAndNil(ref T);
				Result = (TElSAMLRequestResult)T;
				throw;
			}
			
			return Result;
		}
		
		/// <summary>
		/// The endpoint is added as it is, without a copy, and freed by Destroy or replaced by
		/// ConfigureFromMetadata.
		/// </summary>
		public Int32 AddIDPSingleSignOnService(TElSAMLEndpoint Endpoint)
		{
			
			return FIDPSingleSignOnServices.Add(Endpoint);
		}
		
		public Int32 AddIDPSingleLogoutService(TElSAMLEndpoint Endpoint)
		{
			
			return FIDPSingleLogoutServices.Add(Endpoint);
		}
		
		public Int32 AddIDPArtifactResolutionService(TElSAMLEndpoint Endpoint)
		{
			
			return FIDPArtifactResolutionServices.Add(Endpoint);
		}
		
		public Int32 AddIDPAttributeQueryService(TElSAMLEndpoint Endpoint)
		{
			
			return FIDPAttributeQueryServices.Add(Endpoint);
		}
		
		/// <summary>
		/// An index out of range is ignored. The removed endpoint is not freed here.
		/// </summary>
		public void RemoveIDPSingleSignOnService(Int32 Index)
		{
			
			if ((Index >= 0) && (Index < FIDPSingleSignOnServices.Count))
				FIDPSingleSignOnServices.RemoveAt(Index);
		}
		
		public void RemoveIDPSingleLogoutService(Int32 Index)
		{
			
			if ((Index >= 0) && (Index < FIDPSingleLogoutServices.Count))
				FIDPSingleLogoutServices.RemoveAt(Index);
		}
		
		public void RemoveIDPArtifactResolutionService(Int32 Index)
		{
			
			if ((Index >= 0) && (Index < FIDPArtifactResolutionServices.Count))
				FIDPArtifactResolutionServices.RemoveAt(Index);
		}
		
		public void RemoveIDPAttributeQueryService(Int32 Index)
		{
			
			if ((Index >= 0) && (Index < FIDPAttributeQueryServices.Count))
				FIDPAttributeQueryServices.RemoveAt(Index);
		}
		
		/// <summary>
		/// Exposes the embedded server, for example to set its port or TLS before Open.
		/// </summary>
		public TElHTTPSServer Control
		{
			
			get { return FHTTPSServer; }
		}
		
		public TElStringList ProtectedResources
		{
			
			get { return FProtectedResources; }
		}
		
		/// <summary>
		/// Indexed access to the SSO endpoints; it returns null outside the valid range.
		/// </summary>
		[IndexerNameAttribute("IDPSingleSignOnServices")]
		public TElSAMLEndpoint this[Int32 Index]
		{
			get
			{
				return GetIDPSingleSignOnService(Index);
			}
		}
		
		public TElSAMLEndpoint get_IDPSingleLogoutServices(Int32 Index)
		{
			
			return GetIDPSingleLogoutService(Index);
		}
		
		public TElSAMLEndpoint get_IDPArtifactResolutionServices(Int32 Index)
		{
			
			return GetIDPArtifactResolutionService(Index);
		}
		
		public TElSAMLEndpoint get_IDPAttributeQueryServices(Int32 Index)
		{
			
			return GetIDPAttributeQueryService(Index);
		}
		
		
		public Int32 IDPSingleSignOnServiceCount
		{
			
			get { return GetIDPSingleSignOnServiceCount(); }
		}
		
		public Int32 IDPSingleLogoutServiceCount
		{
			
			get { return GetIDPSingleLogoutServiceCount(); }
		}
		
		public Int32 IDPArtifactResolutionServiceCount
		{
			
			get { return GetIDPArtifactResolutionServiceCount(); }
		}
		
		public Int32 IDPAttributeQueryServiceCount
		{
			
			get { return GetIDPAttributeQueryServiceCount(); }
		}
		
		/// <summary>
		/// Reading returns the derived value while none is set, so the getter can be non-empty
		/// while the stored field is empty.
		/// </summary>
		public Byte[] SourceID
		{
			
			get { return GetSourceID(); }
			set { SetSourceID(value); }
		}
		
		public Byte[] IDPSourceID
		{
			
			get { return FIDPSourceID; }
			set { SetIDPSourceID(value); }
		}
		
		public Boolean AutoIDPSourceID
		{
			
			get { return FAutoIDPSourceID; }
			set { FAutoIDPSourceID = value; }
		}
		
		public Boolean Active
		{
			
			get { return GetActive(); }
		}
		
		/// <summary>
		/// Valid only during request handling, and null after the session was destroyed.
		/// </summary>
		public TElSAMLSPSession CurrentSession
		{
			
			get { return FCurrentSession; }
		}
		
		public Int32 SendBufferSize
		{
			
			get { return FSendBufferSize; }
			set { FSendBufferSize = value; }
		}
		
		public String ServerName
		{
			
			get { return FServerName; }
			set { FServerName = value; }
		}
		
		/// <summary>
		/// Must be assigned before the first request arrives.
		/// </summary>
		public TElCustomSessionManager SessionManager
		{
			
			get { return FSessionMgr; }
			set { FSessionMgr = value; }
		}
		
		public TElSAMLCustomOneTimeUseCache AssertionsOneTimeUseCache
		{
			
			get { return FAssertionsOneTimeUseCache; }
			set { FAssertionsOneTimeUseCache = value; }
		}
		
		public String URL
		{
			
			get { return FURL; }
			set { FURL = value; }
		}
		
		public Int16 SPToIDPBinding
		{
			
			get { return FSPToIDPBinding; }
			set { FSPToIDPBinding = value; }
		}
		
		public Int16 PreferredIDPToSPBinding
		{
			
			get { return FPreferredIDPToSPBinding; }
			set { FPreferredIDPToSPBinding = value; }
		}
		
		public Int16 SingleLogoutServiceBindings
		{
			
			get { return FSLSBindings; }
			set { FSLSBindings = value; }
		}
		
		public Int16 AssertionConsumerServiceBindings
		{
			
			get { return FACSBindings; }
			set { FACSBindings = value; }
		}
		
		public Int16 ArtifactResolutionServiceBindings
		{
			
			get { return FARSBindings; }
		}
		
		public String MetadataURL
		{
			
			get { return FMetadataURL; }
			set { FMetadataURL = value; }
		}
		
		public String AssertionConsumerService
		{
			
			get { return FACS; }
			set { FACS = value; }
		}
		
		public String SingleLogoutService
		{
			
			get { return FSLS; }
			set { FSLS = value; }
		}
		
		public String ArtifactResolutionService
		{
			
			get { return FARS; }
			set { FARS = value; }
		}
		
		public String LogoutPage
		{
			
			get { return FLogoutPage; }
			set { FLogoutPage = value; }
		}
		
		public String Issuer
		{
			
			get { return FIssuer; }
			set { FIssuer = value; }
		}
		
		public String SessionCookieName
		{
			
			get { return FSessionCookieName; }
			set { FSessionCookieName = value; }
		}
		
		public String SAMLSessionCookieName
		{
			
			get { return FSAMLSessionCookieName; }
			set { FSAMLSessionCookieName = value; }
		}
		
		public TElX509Certificate IDPSigningCertificate
		{
			
			get { return FIDPSigningCertificate; }
			set { SetIDPSigningCertificate(value); }
		}
		
		public TElX509Certificate IDPEncryptionCertificate
		{
			
			get { return FIDPEncryptionCertificate; }
			set { SetIDPEncryptionCertificate(value); }
		}
		
		public TElX509Certificate IDPMetaSigningCertificate
		{
			
			get { return FIDPMetaSigningCertificate; }
			set { SetIDPMetaSigningCertificate(value); }
		}
		
		public Boolean IDPAllowCreateIdentifier
		{
			
			get { return FIDPAllowCreateIdentifier; }
			set { FIDPAllowCreateIdentifier = value; }
		}
		
		public TElStringList IDPNameIDFormats
		{
			
			get { return FIDPNameIDFormats; }
		}
		
		public Int32 IDPNameIDFormatIndex
		{
			
			get { return FIDPNameIDFormatIndex; }
			set { FIDPNameIDFormatIndex = value; }
		}
		
		public String IDPPreferredNameIDFormat
		{
			
			get { return FIDPPreferredNameIDFormat; }
			set { FIDPPreferredNameIDFormat = value; }
		}
		
		public TSBSAMLAccessLevel AccessLevel
		{
			
			get { return FAccessLevel; }
			set { FAccessLevel = value; }
		}
		
		public Int32 SessionTTL
		{
			
			get { return FSessionTTL; }
			set { FSessionTTL = value; }
		}
		
		public Int32 MaxIssueInstantTimeDiff
		{
			
			get { return FMaxIssueInstantTimeDiff; }
			set { FMaxIssueInstantTimeDiff = value; }
		}
		
		public Boolean SignAuthnRequests
		{
			
			get { return FSignAuthnRequests; }
			set { FSignAuthnRequests = value; }
		}
		
		public Boolean SignLogoutRequests
		{
			
			get { return FSignLogoutRequests; }
			set { FSignLogoutRequests = value; }
		}
		
		public Boolean SignArtifactResolveRequests
		{
			
			get { return FSignArtifactResolveRequests; }
			set { FSignArtifactResolveRequests = value; }
		}
		
		public TElCustomCertStorage CertStorage
		{
			
			get { return FCertStorage; }
			set { FCertStorage = value; }
		}
		
		public TElX509Certificate SigningCertificate
		{
			
			get { return FSigningCertificate; }
			set { SetSigningCertificate(value); }
		}
		
		public TElX509Certificate EncryptionCertificate
		{
			
			get { return FEncryptionCertificate; }
			set { SetEncryptionCertificate(value); }
		}
		
		public TElX509Certificate MetaSigningCertificate
		{
			
			get { return FMetaSigningCertificate; }
			set { SetMetaSigningCertificate(value); }
		}
		
		public String RedirectOnLogoutPage
		{
			
			get { return FRedirectOnLogoutPage; }
			set { FRedirectOnLogoutPage = value; }
		}
		
		public TElCustomArtifactStorage ArtifactStorage
		{
			
			get { return FArtifactStorage; }
			set { FArtifactStorage = value; }
		}
		
		public Boolean RedirectToSuppliedResource
		{
			
			get { return FRedirectToSuppliedResource; }
			set { FRedirectToSuppliedResource = value; }
		}
		
		public Boolean SignMetadata
		{
			
			get { return FSignMetadata; }
			set { FSignMetadata = value; }
		}
		
		public String IDPEntityID
		{
			
			get { return FIDPEntityID; }
			set { FIDPEntityID = value; }
		}
		
		/// <summary>
		/// Event accessors combine and remove delegates on the backing fields. The Do* methods and
		/// the request flow read those fields directly.
		/// </summary>
		public event TSBSAMLSessionEvent OnSessionCreate
		{
			
			add { FOnSessionCreate = (TSBSAMLSessionEvent)Delegate.Combine(FOnSessionCreate, value); }
			remove { FOnSessionCreate = (TSBSAMLSessionEvent)Delegate.Remove(FOnSessionCreate, value); }
		}
		
		public event TSBSAMLSessionEvent OnSessionDestroy
		{
			
			add { FOnSessionDestroy = (TSBSAMLSessionEvent)Delegate.Combine(FOnSessionDestroy, value); }
			remove { FOnSessionDestroy = (TSBSAMLSessionEvent)Delegate.Remove(FOnSessionDestroy, value); }
		}
		
		public event TSBSAMLLogoutEvent OnLogout
		{
			
			add { FOnLogout = (TSBSAMLLogoutEvent)Delegate.Combine(FOnLogout, value); }
			remove { FOnLogout = (TSBSAMLLogoutEvent)Delegate.Remove(FOnLogout, value); }
		}
		
		public event TSBSAMLBeforeHTTPSServerUseEvent OnBeforeHTTPSServerUse
		{
			
			add { FOnBeforeHTTPSServerUse = (TSBSAMLBeforeHTTPSServerUseEvent)Delegate.Combine(FOnBeforeHTTPSServerUse, value); }
			remove { FOnBeforeHTTPSServerUse = (TSBSAMLBeforeHTTPSServerUseEvent)Delegate.Remove(FOnBeforeHTTPSServerUse, value); }
		}
		
		public event TSBSAMLBeforeHTTPSClientUseEvent OnBeforeHTTPSClientUse
		{
			
			add { FOnBeforeHTTPSClientUse = (TSBSAMLBeforeHTTPSClientUseEvent)Delegate.Combine(FOnBeforeHTTPSClientUse, value); }
			remove { FOnBeforeHTTPSClientUse = (TSBSAMLBeforeHTTPSClientUseEvent)Delegate.Remove(FOnBeforeHTTPSClientUse, value); }
		}
		
		public event TSBSAMLRequestPreparedEvent OnRequestPrepared
		{
			
			add { FOnRequestPrepared = (TSBSAMLRequestPreparedEvent)Delegate.Combine(FOnRequestPrepared, value); }
			remove { FOnRequestPrepared = (TSBSAMLRequestPreparedEvent)Delegate.Remove(FOnRequestPrepared, value); }
		}
		
		public event TSBSAMLResponsePreparedEvent OnResponsePrepared
		{
			
			add { FOnResponsePrepared = (TSBSAMLResponsePreparedEvent)Delegate.Combine(FOnResponsePrepared, value); }
			remove { FOnResponsePrepared = (TSBSAMLResponsePreparedEvent)Delegate.Remove(FOnResponsePrepared, value); }
		}
		
		public event TSBSAMLResponseReceivedEvent OnResponseReceived
		{
			
			add { FOnResponseReceived = (TSBSAMLResponseReceivedEvent)Delegate.Combine(FOnResponseReceived, value); }
			remove { FOnResponseReceived = (TSBSAMLResponseReceivedEvent)Delegate.Remove(FOnResponseReceived, value); }
		}
		
		public event TSBSAMLRequestReceivedEvent OnRequestReceived
		{
			
			add { FOnRequestReceived = (TSBSAMLRequestReceivedEvent)Delegate.Combine(FOnRequestReceived, value); }
			remove { FOnRequestReceived = (TSBSAMLRequestReceivedEvent)Delegate.Remove(FOnRequestReceived, value); }
		}
		
		public event TSBSAMLChangeSPSessionStageEvent OnChangeSessionStage
		{
			
			add { FOnChangeSessionStage = (TSBSAMLChangeSPSessionStageEvent)Delegate.Combine(FOnChangeSessionStage, value); }
			remove { FOnChangeSessionStage = (TSBSAMLChangeSPSessionStageEvent)Delegate.Remove(FOnChangeSessionStage, value); }
		}
		
		public event TSBSAMLMetadataPreparedEvent OnMetadataPrepared
		{
			
			add { FOnMetadataPrepared = (TSBSAMLMetadataPreparedEvent)Delegate.Combine(FOnMetadataPrepared, value); }
			remove { FOnMetadataPrepared = (TSBSAMLMetadataPreparedEvent)Delegate.Remove(FOnMetadataPrepared, value); }
		}

		public event TSBSAMLResourceOpenEvent OnResourceOpen
		{
			
			add { FOnResourceOpen = (TSBSAMLResourceOpenEvent)Delegate.Combine(FOnResourceOpen, value); }
			remove { FOnResourceOpen = (TSBSAMLResourceOpenEvent)Delegate.Remove(FOnResourceOpen, value); }
		}
		
		public event TSBSAMLResourceReadEvent OnResourceRead
		{
			
			add { FOnResourceRead = (TSBSAMLResourceReadEvent)Delegate.Combine(FOnResourceRead, value); }
			remove { FOnResourceRead = (TSBSAMLResourceReadEvent)Delegate.Remove(FOnResourceRead, value); }
		}
		
		public event TSBSAMLResourceCloseEvent OnResourceClose
		{
			
			add { FOnResourceClose = (TSBSAMLResourceCloseEvent)Delegate.Combine(FOnResourceClose, value); }
			remove { FOnResourceClose = (TSBSAMLResourceCloseEvent)Delegate.Remove(FOnResourceClose, value); }
		}
		
		public event TSBSendEvent OnSend
		{
			
			add { FOnSend = (TSBSendEvent)Delegate.Combine(FOnSend, value); }
			remove { FOnSend = (TSBSendEvent)Delegate.Remove(FOnSend, value); }
		}
		
		public event TSBReceiveEvent OnReceive
		{
			
			add { FOnReceive = (TSBReceiveEvent)Delegate.Combine(FOnReceive, value); }
			remove { FOnReceive = (TSBReceiveEvent)Delegate.Remove(FOnReceive, value); }
		}
		
		public event TSBOpenConnectionEvent OnOpenConnection
		{
			
			add { FOnOpenConnection = (TSBOpenConnectionEvent)Delegate.Combine(FOnOpenConnection, value); }
			remove { FOnOpenConnection = (TSBOpenConnectionEvent)Delegate.Remove(FOnOpenConnection, value); }
		}
		
		public event TSBErrorEvent OnSSLError
		{
			
			add { FOnSSLError = (TSBErrorEvent)Delegate.Combine(FOnSSLError, value); }
			remove { FOnSSLError = (TSBErrorEvent)Delegate.Remove(FOnSSLError, value); }
		}
		
		public event TSBCloseConnectionEvent OnCloseConnection
		{
			
			add { FOnCloseConnection = (TSBCloseConnectionEvent)Delegate.Combine(FOnCloseConnection, value); }
			remove { FOnCloseConnection = (TSBCloseConnectionEvent)Delegate.Remove(FOnCloseConnection, value); }
		}
		
		public event TSBSAMLBindingXMLPreparedEvent OnBindingXMLPrepared
		{
			
			add { FOnBindingXMLPreparedEvent = (TSBSAMLBindingXMLPreparedEvent)Delegate.Combine(FOnBindingXMLPreparedEvent, value); }
			remove { FOnBindingXMLPreparedEvent = (TSBSAMLBindingXMLPreparedEvent)Delegate.Remove(FOnBindingXMLPreparedEvent, value); }
		}

		public event TSBSAMLBeforeBindingUseEvent OnBeforeBindingUse
		{
			
			add { FOnBeforeBindingUse = (TSBSAMLBeforeBindingUseEvent)Delegate.Combine(FOnBeforeBindingUse, value); }
			remove { FOnBeforeBindingUse = (TSBSAMLBeforeBindingUseEvent)Delegate.Remove(FOnBeforeBindingUse, value); }
		}
		
		public event TSBSAMLChooseMetadataDescriptorEvent OnChooseMetadataIDPDescriptor
		{
			
			add { FOnChooseMetadataIDPDescriptor = (TSBSAMLChooseMetadataDescriptorEvent)Delegate.Combine(FOnChooseMetadataIDPDescriptor, value); }
			remove { FOnChooseMetadataIDPDescriptor = (TSBSAMLChooseMetadataDescriptorEvent)Delegate.Remove(FOnChooseMetadataIDPDescriptor, value); }
		}
		
		public event TSBSAMLChooseNameIDPolicyEvent OnChooseNameIDPolicy
		{
			
			add { FOnChooseNameIDPolicy = (TSBSAMLChooseNameIDPolicyEvent)Delegate.Combine(FOnChooseNameIDPolicy, value); }
			remove { FOnChooseNameIDPolicy = (TSBSAMLChooseNameIDPolicyEvent)Delegate.Remove(FOnChooseNameIDPolicy, value); }
		}

		public event TSBSAMLResponderErrorEvent OnResponderError
		{
			
			add { FOnResponderError = (TSBSAMLResponderErrorEvent)Delegate.Combine(FOnResponderError, value); }
			remove { FOnResponderError = (TSBSAMLResponderErrorEvent)Delegate.Remove(FOnResponderError, value); }
		}
		
		public event TSBSAMLResponseStatusCodeEvent OnResponseStatusCode
		{
			
			add { FOnResponseStatusCode = (TSBSAMLResponseStatusCodeEvent)Delegate.Combine(FOnResponseStatusCode, value); }
			remove { FOnResponseStatusCode = (TSBSAMLResponseStatusCodeEvent)Delegate.Remove(FOnResponseStatusCode, value); }
		}
	}
}
