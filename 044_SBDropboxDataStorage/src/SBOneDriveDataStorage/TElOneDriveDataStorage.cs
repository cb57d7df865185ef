/*
 * Exposes Microsoft Graph drives as a data storage. OAuth2 sign-in yields an access token,
 * RefreshDrives builds the drive list, and list, read, write, copy, move and delete requests are
 * composed as Graph URLs and sent through one shared HTTPS client. Most Graph calls go through the
 * Perform helpers, which redirect the URL to ServiceURL, make the client write into the class's
 * own memory buffer, renew an expired token and then parse that buffer as JSON. An HTTPClient must
 * be assigned first, then StartAuthorization runs, followed by CompleteAuthorization whenever it
 * returned a sign-in URL. Uploads choose between a single PUT and a resumable chunked session by
 * size, and the proxy fields hold the progress state of one transfer at a time.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using SBXMLDefs;
using SBJSON;
using SBXMLParser;
using SBUtils;
using SBConstants;
using SBHTTPSCommon;
using SBHTTPSClient;
using SBOAuth2;
using SBStrUtils;
using SBStringList;
using SBEncoding;
using SBDataStorage;
using SBDataStorageUtils;
using SBHTTPSConstants;
using SBSimpleSSL;
using SBCustomCertStorage;
using SBStreams;
using SBX509;
using SBTypes;

namespace SBOneDriveDataStorage {
	/// <summary>
	/// Data storage over the drives reachable through Graph. Drive objects are held in FDrives, and
	/// the folders and files it creates are constructed with this instance and call back into its
	/// protected helpers for listing, loading and uploading.
	/// </summary>
	[PopulateAsyncMethods(true)]
	[ToolboxItem(true)]
	public class TElOneDriveDataStorage : TElCustomDataStorage {
		/// <summary>
		/// Codes carried by the thrown errors; OPERATION_INTERRUPTED also tells ChunkedUpload to
		/// delete its upload session.
		/// </summary>
		private const int SB_ERROR_ONEDRIVE_DSTOR_CANNOT_PROTECT_OBJECT = 129026;
		private const int SB_ERROR_ONEDRIVE_DSTOR_DOWNLOAD_FAILED = 129029;
		private const int SB_ERROR_ONEDRIVE_DSTOR_BAD_PARAMETERS = 129030;
		private const int SB_ERROR_ONEDRIVE_DSTOR_DELETE_FAILED = 129038;
		private const int SB_ERROR_ONEDRIVE_DSTOR_NO_HTTP_TRANSPORT = 129039;
		private const int SB_ERROR_ONEDRIVE_DSTOR_OPERATION_INTERRUPTED = 129042;
		private const int SB_ERROR_ONEDRIVE_DSTOR_AUTHORIZATION_FAILED = 129052;
		private const int SB_ERROR_ONEDRIVE_DSTOR_AUTHORIZATION_NOT_STARTED = 129056;
		private const int SB_ERROR_ONEDRIVE_DSTOR_EMPTY_AUTHORIZATION_CODE = 129058;
		private const int SB_ERROR_ONEDRIVE_DSTOR_UNSUPPORTED_OPERATION = 129067;
		private const int SB_ERROR_ONEDRIVE_DSTOR_INVALID_SERVER_RESPONSE = 129069;
		private const int SB_ERROR_ONEDRIVE_DSTOR_SERVER_ERROR = 129072;
		private const int SB_ERROR_ONEDRIVE_DSTOR_WRONG_OBJECT_TYPE = 129074;
		private const int SB_ERROR_ONEDRIVE_DSTOR_CHUNK_UPLOAD_FAILED = 129075;
		private const int SB_ERROR_ONEDRIVE_DSTOR_CANNOT_REFRESH_ACCESS_TOKEN = 129085;

		/// <summary>
		/// Bearer token placed in the client's Password with UseOAuth2 on; empty means there is no
		/// session, and StartAuthorization only does work while it is empty.
		/// </summary>
		protected internal string FAccessToken;
		/// <summary>
		/// Expiry taken from the OAuth client; the empty date makes CheckAccessToken skip renewal
		/// entirely.
		/// </summary>
		protected internal DateTime FAccessTokenExpiresAt;
		/// <summary>
		/// Largest total size still sent as one PUT; the setter caps it at 4194304.
		/// </summary>
		protected internal long FChunkedUploadThreshold;
		/// <summary>
		/// Bytes per chunk PUT; the setter keeps it a multiple of 327680 between 327680 and
		/// 62914560.
		/// </summary>
		protected internal long FChunkedUploadChunkSize;
		protected internal string FClientId;
		protected internal string FClientSecret;
		/// <summary>
		/// Points at one of the drives in FDrives, or null; requests with an empty drive ID use it.
		/// </summary>
		protected internal TElOneDriveDrive FDefaultDrive;
		/// <summary>
		/// Drive IDs as strings with their TElOneDriveDrive as attached objects; FindDrive and
		/// LoadDrive look drives up by the ID string.
		/// </summary>
		protected internal TElStringList FDrives;
		/// <summary>
		/// Assigned from outside through HTTPClient and never freed here; every request reuses it,
		/// so headers, content type, range and output stream are reset after each use.
		/// </summary>
		protected internal TElHTTPSClient FHttpClient;
		/// <summary>
		/// Buffer owned by this class and attached as the client's output stream; responses are
		/// parsed from it.
		/// </summary>
		protected internal MemoryStream FHttpOutput;
		/// <summary>
		/// Exists only between a StartAuthorization that returned a sign-in URL and
		/// CompleteAuthorization, which checks for it.
		/// </summary>
		protected internal TElOAuth2Client FOAuth;
		/// <summary>
		/// Progress state of the current transfer, read by the proxy-stream handlers; a second
		/// transfer started at the same time would overwrite it.
		/// </summary>
		protected internal long FProxyProcessed;
		protected internal long FProxyTotal;
		protected internal TSBDataStorageProgressFunc FProxyProgressFunc;
		protected internal bool FReadOnly;
		protected internal string FRedirectUrl;
		/// <summary>
		/// Survives CloseSession, so a later StartAuthorization can renew silently; cleared when
		/// the server answers invalid_grant.
		/// </summary>
		protected internal string FRefreshToken;
		protected internal string FServiceURL = "";
		/// <summary>
		/// Read by RefreshDrives per owner kind: oduNone skips that kind, oduDefault loads only the
		/// owner's default drive, any other value loads all of the owner's drives.
		/// </summary>
		protected internal TSBOneDriveDrivesUsage FUseCompanyDrives;
		protected internal TSBOneDriveDrivesUsage FUseGroupsDrives;
		protected internal TSBOneDriveDrivesUsage FUseUserDrives;

		/// <summary>
		/// Bridges to the library FreeAndNil, which takes an object reference: the value passes
		/// through an object local and the typed field receives whatever the library leaves there.
		/// </summary>
		private static void FreeAndNil<T>(ref T Obj) where T : class {
			object o = Obj;
			SBUtils.__Global.FreeAndNil(ref o);
			Obj = (T)o;
		}

		/// <summary>
		/// Only defaults are set and no HTTP client is created, so HTTPClient must be assigned
		/// before StartAuthorization or any request, else CheckTransport throws. User drives
		/// default to the default drive only; company and group drives are off.
		/// </summary>
		public TElOneDriveDataStorage() : base() {
			FAccessToken = SBStrUtils.__Global.EmptyString;
			FAccessTokenExpiresAt = SBUtils.__Global.EmptyDateTime();
			FChunkedUploadChunkSize = 3276800L;
			FChunkedUploadThreshold = 4194304L;
			FClientId = SBStrUtils.__Global.EmptyString;
			FClientSecret = SBStrUtils.__Global.EmptyString;
			FDrives = new TElStringList();
			FEmbeddedMetadataMode = true;
			FHttpClient = null;
			FHttpOutput = null;
			FOAuth = null;
			FOverwrite = true;
			FReadOnly = false;
			FRedirectUrl = SBStrUtils.__Global.EmptyString;
			FRefreshToken = SBStrUtils.__Global.EmptyString;
			FUseCompanyDrives = TSBOneDriveDrivesUsage.oduNone;
			FUseGroupsDrives = TSBOneDriveDrivesUsage.oduNone;
			FUseUserDrives = TSBOneDriveDrivesUsage.oduDefault;
		}

		/// <summary>
		/// The session is closed first; the output stream is detached from the client, which
		/// belongs to the caller and stays alive, before the buffer it points at is freed.
		/// </summary>
		public override void Destroy() {
			CloseSession();
			if (FHttpClient != null) {
				FHttpClient.OutputStream = null;
			}
			FreeAndNil(ref FHttpOutput);
			FreeAndNil(ref FOAuth);
			FreeAndNil(ref FDrives);
			SBUtils.__Global.ReleaseString(ref FAccessToken);
			SBUtils.__Global.ReleaseString(ref FClientId);
			SBUtils.__Global.ReleaseString(ref FClientSecret);
			base.Destroy();
		}

		/// <summary>
		/// Returns an empty string when a session already exists or a stored refresh token yields a
		/// new access token; otherwise it returns the sign-in URL the user must open and keeps
		/// FOAuth for CompleteAuthorization. On success the token goes into the client's Password
		/// with UseOAuth2 on and the drive list is reloaded. A refresh answered with invalid_grant
		/// drops the refresh token and falls through to the interactive URL; other OAuth errors
		/// propagate.
		/// </summary>
		public string StartAuthorization() {
			string result = SBStrUtils.__Global.EmptyString;
			TElOAuth2Request req = null;
			// A previous half-finished sign-in is discarded, so calling this twice restarts the
			// flow.
			FreeAndNil(ref FOAuth);
			// An existing token short-circuits; CheckAccessToken clears the token before calling
			// here so that renewal is not skipped.
			if (!SBStrUtils.__Global.StringIsEmpty(FAccessToken)) {
				return result;
			}
			// CloseSession frees the response buffer and CheckTransport attaches a fresh one, so
			// the token exchange reads only its own response.
			CloseSession();
			CheckTransport();
			FHttpClient.UseCompression = false;
			FHttpClient.UseOAuth2 = false;
			FHttpClient.RequestParameters.Password = SBStrUtils.__Global.EmptyString;
			FHttpClient.MaxRedirections = 3;
			FHttpClient.KeepAlivePolicy = TSBHTTPKeepAlivePolicy.kapStatefulConnection;
			FHttpClient.HTTPVersion = TSBHTTPVersion.hvHTTP11;
			FOAuth = CreateOAuthClient();
			// With a refresh token, a refresh request is posted and its answer handed back to the
			// OAuth client's Process.
			if (!SBStrUtils.__Global.StringIsEmpty(FRefreshToken)) {
				FOAuth.FRefreshToken = FRefreshToken;
				req = FOAuth.Refresh();
				try {
					FHttpClient.RequestParameters.CustomHeaders.Assign(req.Header);
					SBStreams.__Global.StreamClear(FHttpOutput);
					try {
						FHttpClient.Post(req.URL, req.Body);
					} finally {
						FHttpClient.RequestParameters.CustomHeaders.Clear();
					}
					byte[] body = SBStreams.__Global.StreamReadAll(FHttpOutput);
					SBStreams.__Global.StreamClear(FHttpOutput);
					try {
						FreeAndNil(ref req);
						req = FOAuth.Process(FHttpClient.ResponseHeaders, body);
						// A null follow-up request means the OAuth client accepted the response
						// and now holds the new tokens.
						if (req == null) {
							FAccessToken = FOAuth.AccessToken;
							FAccessTokenExpiresAt = FOAuth.ExpiresAt;
							// When the response carries no new refresh token, the old one is kept.
							if (!SBStrUtils.__Global.StringIsEmpty(FOAuth.RefreshToken)) {
								FRefreshToken = FOAuth.RefreshToken;
							}
							FHttpClient.RequestParameters.Password = FAccessToken;
							FHttpClient.UseOAuth2 = true;
							FHttpClient.RequestParameters.CustomHeaders.Clear();
							FreeAndNil(ref FOAuth);
							// The drive list is reloaded through PerformGet, which now sends the
							// new token.
							RefreshDrives();
							return result;
						}
					} catch (EElOAuth2ServerError e) {
						// Only invalid_grant is absorbed; the method then continues to build the
						// interactive URL below.
						if (e.Error != "invalid_grant") {
							throw;
						}
						SBUtils.__Global.ReleaseString(ref FRefreshToken);
					}
				} finally {
					FreeAndNil(ref req);
				}
			}
			// Also reached when the refresh attempt ended with a non-null follow-up request rather
			// than tokens.
			req = FOAuth.Start();
			try {
				result = req.URL;
			} finally {
				FreeAndNil(ref req);
			}
			return result;
		}

		/// <summary>
		/// Completes the interactive flow. The code the user obtained is wrapped in a 'GET /?code='
		/// request line, the form of the redirect request, so that the OAuth client's Process
		/// builds the token request. That request is posted, the response is fed back to Process,
		/// and any non-null follow-up counts as failure. FOAuth must come from a StartAuthorization
		/// that returned a URL; after a silent refresh FOAuth is freed and this throws.
		/// </summary>
		public void CompleteAuthorization(string AuthorizationCode) {
			byte[] resp = null;
			TElOAuth2Request req;
			if (FOAuth == null) {
				throw new EElOneDriveDataStorageError(SB_ERROR_ONEDRIVE_DSTOR_AUTHORIZATION_NOT_STARTED, "Authorization not started; call StartAuthorization() method first");
			}
			if (SBStrUtils.__Global.StringIsEmpty(AuthorizationCode)) {
				throw new EElOneDriveDataStorageError(SB_ERROR_ONEDRIVE_DSTOR_EMPTY_AUTHORIZATION_CODE, "Authorization code could not be empty");
			}
			req = new TElOAuth2Request();
			try {
				TElStringList reqSt = new TElStringList();
				try {
					// The code is URL-encoded so that characters such as '&' or spaces cannot
					// break the query string.
					reqSt.Add("GET /?code=" + SBEncoding.__Global.URLEncode(AuthorizationCode) + " HTTP/1.1");
					FreeAndNil(ref req);
					// An empty body stands for the redirect request carrying no content.
					req = FOAuth.Process(reqSt, SBUtils.__Global.EmptyArray());
				} finally {
					FreeAndNil(ref reqSt);
				}
				FHttpClient.RequestParameters.CustomHeaders.Assign(req.Header);
				SBStreams.__Global.StreamClear(FHttpOutput);
				try {
					FHttpClient.Post(req.URL, req.Body);
				} finally {
					FHttpClient.RequestParameters.CustomHeaders.Clear();
				}
				// The whole response buffer is copied into resp; an empty response leaves resp
				// empty and Process sees no body.
				SBUtils.__Global.SetLength(ref resp, (int)SBStreams.__Global.StreamSize(FHttpOutput));
				if ((resp?.Length ?? 0) > 0) {
					FHttpOutput.Position = 0;
					SBStreams.__Global.StreamRead(FHttpOutput, ref resp, 0, resp?.Length ?? 0);
					SBStreams.__Global.StreamClear(FHttpOutput);
				}
				FreeAndNil(ref req);
				req = FOAuth.Process(FHttpClient.ResponseHeaders, resp);
				if (req != null) {
					throw new EElOneDriveDataStorageError(SB_ERROR_ONEDRIVE_DSTOR_AUTHORIZATION_FAILED, "Authorization failed");
				}
				SBUtils.__Global.ReleaseArray(ref resp);
			} finally {
				FreeAndNil(ref req);
			}
			// Unlike the refresh path, the refresh token is overwritten even when the response
			// carried none.
			FAccessToken = FOAuth.AccessToken;
			FAccessTokenExpiresAt = FOAuth.ExpiresAt;
			FRefreshToken = FOAuth.RefreshToken;
			FHttpClient.RequestParameters.Password = FAccessToken;
			FHttpClient.UseOAuth2 = true;
			FreeAndNil(ref FOAuth);
			RefreshDrives();
		}

		/// <summary>
		/// Forgets the drives, the access token and its expiry and any pending sign-in, and closes
		/// the client's connection. The refresh token, client ID and secret stay, so a new session
		/// can start from them. The output stream is detached before its buffer is freed.
		/// </summary>
		public void CloseSession() {
			ClearDrives();
			if (FHttpClient != null) {
				FHttpClient.OutputStream = null;
				FHttpClient.Close(false);
			}
			FreeAndNil(ref FOAuth);
			FreeAndNil(ref FHttpOutput);
			FAccessToken = SBStrUtils.__Global.EmptyString;
			FAccessTokenExpiresAt = SBUtils.__Global.EmptyDateTime();
		}

		/// <summary>
		/// Rebuilds the drive list in up to three stages, stopping once a stage is useful: the
		/// user's drives, then the drives reached from /drive, then the drives of each group
		/// returned by memberOf. A stage is useful when LoadDrives added a business drive, or, in
		/// the /drive stage, met a personal default drive. Drives gather in a local list that
		/// replaces FDrives only after every request succeeded, so a failure leaves the old list in
		/// place.
		/// </summary>
		public void RefreshDrives() {
			bool useful;
			String s;
			TElJsonObject json, node;
			TElJsonArray items;
			String defaultDrive = SBStrUtils.__Global.EmptyString;
			TElStringList locDrivesList = new TElStringList();
			try {
				if (FUseUserDrives != TSBOneDriveDrivesUsage.oduNone) {
					useful = LoadDrives("me", FUseUserDrives, false, locDrivesList, ref defaultDrive);
				} else {
					useful = false;
				}
				if (!useful && FUseCompanyDrives != TSBOneDriveDrivesUsage.oduNone) {
					useful = LoadDrives(SBStrUtils.__Global.EmptyString, FUseCompanyDrives, true, locDrivesList, ref defaultDrive);
				}
				if (!useful && FUseGroupsDrives != TSBOneDriveDrivesUsage.oduNone) {
					try {
						// A 404 from memberOf is treated as having no groups; other server errors
						// propagate.
						json = PerformGet("https://graph.microsoft.com/v1.0/me/memberOf", 200, false);
					} catch (EElOneDriveServerError e) {
						if (e.SupplErrorCode != 404) {
							throw;
						}
						json = null;
					}
					if (json != null) {
						try {
							// Only entries whose @odata.type is a group are followed, and each
							// group's ID becomes the owner in the groups URLs.
							CheckODataContext(json, "https://graph.microsoft.com/v1.0/$metadata#directoryObjects");
							items = json.GetArrayIfExists("value");
							if ((items != null) && (items.Length != 0)) {
								for (int i = 0, loopTo = items.Length - 1; i <= loopTo; i++) {
									node = items.GetObjectIfExists(i);
									if (node == null) {
										continue;
									}
									if (!CheckODataType(node, "#microsoft.graph.group")) {
										continue;
									}
									s = node.GetStringValue("id", SBStrUtils.__Global.EmptyString);
									if (SBStrUtils.__Global.StringIsEmpty(s)) {
										continue;
									}
									// The result is ignored here, so every group is loaded whether
									// or not an earlier group had a business drive.
									LoadDrives(s, FUseGroupsDrives, true, locDrivesList, ref defaultDrive);
								}
							}
						} finally {
							FreeAndNil(ref json);
						}
					}
				}
			} catch {
				// FreeNewDrives frees the list entries whose IDs are not in FDrives before the
				// error is rethrown.
				FreeNewDrives(locDrivesList);
				FreeAndNil(ref locDrivesList);
				throw;
			}
			// Reused drives already had their slot in the old list cleared by LoadDrive, so the
			// new list takes them over.
			FreeAndNil(ref FDrives);
			FDrives = locDrivesList;
			locDrivesList = null;
			// The default drive is kept if its ID is still listed; otherwise the first
			// default-drive ID reported by LoadDrives is used, and failing that, the first drive
			// in the list. Example: old default d1 gone and reported ID d2 loaded gives d2.
			if ((FDefaultDrive == null) || (FindDrive(FDefaultDrive.ID) == null)) {
				FDefaultDrive = FindDrive(defaultDrive);
				if ((FDefaultDrive == null) && (FDrives.Count != 0)) {
					FDefaultDrive = FDrives.get_Objects(0) as TElOneDriveDrive;
				}
			}
		}

		/// <summary>
		/// Set only by the authorization paths and cleared by CloseSession; empty means no session.
		/// </summary>
		[Browsable(false)]
		public string AccessToken {
			get {
				return FAccessToken;
			}
		}

		/// <summary>
		/// The empty date means no expiry is known, and CheckAccessToken then never renews.
		/// </summary>
		[Browsable(false)]
		public DateTime AccessTokenExpiration {
			get {
				return FAccessTokenExpiresAt;
			}
		}

		/// <summary>
		/// Chosen by RefreshDrives; null until drives are loaded.
		/// </summary>
		[Browsable(false)]
		public TElOneDriveDrive DefaultDrive {
			get {
				return FDefaultDrive;
			}
		}

		public int DriveCount {
			get {
				return GetDriveCount();
			}
		}

		/// <summary>
		/// Assignments go through SetChunkedUploadChunkSize, so the stored value can differ from
		/// the one assigned.
		/// </summary>
		[DefaultValue(3276800)]
		public long ChunkedUploadChunkSize {
			get {
				return FChunkedUploadChunkSize;
			}
			set {
				SetChunkedUploadChunkSize(value);
			}
		}

		/// <summary>
		/// Assignments above 4194304 are stored as 4194304 and negative ones are ignored.
		/// </summary>
		[DefaultValue(4194304)]
		public long ChunkedUploadThreshold {
			get {
				return FChunkedUploadThreshold;
			}
			set {
				SetChunkedUploadThreshold(value);
			}
		}

		/// <summary>
		/// Read when CreateOAuthClient builds the OAuth client, so a change takes effect at the
		/// next StartAuthorization.
		/// </summary>
		public string ClientID {
			get {
				return FClientId;
			}
			set {
				FClientId = value;
			}
		}

		/// <summary>
		/// Left out of token requests when the redirect URL is the out-of-band one.
		/// </summary>
		public string ClientSecret {
			get {
				return FClientSecret;
			}
			set {
				FClientSecret = value;
			}
		}

		/// <summary>
		/// Not owned: Destroy and SetHttpClient detach the internal buffer from it but never free
		/// it.
		/// </summary>
		public TElHTTPSClient HTTPClient {
			get {
				return FHttpClient;
			}
			set {
				SetHttpClient(value);
			}
		}

		public override bool Overwrite {
			get {
				return FOverwrite;
			}
			set {
				FOverwrite = value;
			}
		}

		public override bool PassthroughMode {
			get {
				return FPassthroughMode;
			}
			set {
				FPassthroughMode = value;
			}
		}

		/// <summary>
		/// In this class it only selects the requested scope, fixed when StartAuthorization builds
		/// the OAuth client.
		/// </summary>
		public bool ReadOnly {
			get {
				return FReadOnly;
			}
			set {
				FReadOnly = value;
			}
		}

		/// <summary>
		/// Empty selects the out-of-band redirect in CreateOAuthClient.
		/// </summary>
		public string RedirectURL {
			get {
				return FRedirectUrl;
			}
			set {
				FRedirectUrl = value;
			}
		}

		/// <summary>
		/// Setting this before StartAuthorization lets it renew the session without user
		/// interaction; it is updated after each successful grant.
		/// </summary>
		public string RefreshToken {
			get {
				return FRefreshToken;
			}
			set {
				FRefreshToken = value;
			}
		}

		/// <summary>
		/// Empty for the service's own hosts; else the scheme and host, such as
		/// "http://127.0.0.1:8080", that every API and sign-in request goes to instead.
		/// </summary>
		public string ServiceURL {
			get {
				return FServiceURL;
			}
			set {
				// A null assignment is stored as the empty string.
				FServiceURL = value ?? "";
			}
		}

		/// <summary>
		/// The request URL with its scheme and host replaced by ServiceURL when that is set (a
		/// local stand-in of the service); else the URL as given.
		/// </summary>
		protected internal string ToServiceURL(string Url) {
			return RedirectToServiceURL(FServiceURL, Url);
		}

		/// <summary>
		/// Consulted by RefreshDrives only when the user stage found nothing useful.
		/// </summary>
		[DefaultValue(TSBOneDriveDrivesUsage.oduNone)]
		public TSBOneDriveDrivesUsage UseCompanyDrives {
			get {
				return FUseCompanyDrives;
			}
			set {
				FUseCompanyDrives = value;
			}
		}

		/// <summary>
		/// Any value but oduNone also adds directory.read.all to the scope requested at the next
		/// sign-in; consulted only when earlier stages found nothing useful.
		/// </summary>
		[DefaultValue(TSBOneDriveDrivesUsage.oduNone)]
		public TSBOneDriveDrivesUsage UseGroupsDrives {
			get {
				return FUseGroupsDrives;
			}
			set {
				FUseGroupsDrives = value;
			}
		}

		[DefaultValue(TSBOneDriveDrivesUsage.oduDefault)]
		public TSBOneDriveDrivesUsage UseUserDrives {
			get {
				return FUseUserDrives;
			}
			set {
				FUseUserDrives = value;
			}
		}

		/// <summary>
		/// Index runs from 0 to DriveCount - 1 in the order RefreshDrives added the drives.
		/// </summary>
		public TElOneDriveDrive GetDrive(int Index) {
			return FDrives.get_Objects(Index) as TElOneDriveDrive;
		}

		/// <summary>
		/// Looks up a child of Parent by name, appending ':/Name' after the parent item, and
		/// returns a new folder or file, or null when the JSON is neither. The object is loaded
		/// before it is returned and freed if loading fails; the caller owns the result.
		/// </summary>
		protected internal TElOneDriveDataStorageObject AcquireObject(TElOneDriveFolder Parent, string Name) {
			string url;
			string s;
			s = (SBStrUtils.__Global.StringStartsWith(Name, "/")) ? (":" + Name) : (":/" + Name);
			url = DriveItemComposeUrl(Parent.DriveID, Parent.ID, s);
			SBUtils.__Global.ReleaseString(ref s);
			DSStartOperation(TSBDataStorageOperation.dsoReadInfo);
			TElJsonObject json = PerformGet(url, 200, false);
			TElOneDriveDataStorageObject obj;
			try {
				DSFinishOperation(TSBDataStorageOperation.dsoReadInfo);
				SBUtils.__Global.ReleaseString(ref url);
				obj = CreateDataObject(Parent.DriveID, json);
				if (obj == null) {
					return obj;
				}
				try {
					obj.Load(json, false);
				} catch (Exception) {
					FreeAndNil(ref obj);
					throw;
				}
			} finally {
				FreeAndNil(ref json);
			}
			return obj;
		}

		/// <summary>
		/// Uses the default drive when one is loaded, else an empty drive ID, which addresses
		/// /me/drive. An ObjectIDorPath starting with '/' is a path from the root; anything else is
		/// an item ID.
		/// </summary>
		public TElOneDriveDataStorageObject AcquireObject(string ObjectIDorPath) {
			TElOneDriveOperationParams val = new TElOneDriveOperationParams((FDefaultDrive == null) ? SBStrUtils.__Global.EmptyString : FDefaultDrive.ID, ObjectIDorPath);
			try {
				return DSAcquireObject(val) as TElOneDriveDataStorageObject;
			} finally {
				FreeAndNil(ref val);
			}
		}

		/// <summary>
		/// An empty DriveID falls back to the default drive inside DSAcquireObject.
		/// </summary>
		public TElOneDriveDataStorageObject AcquireObject(string DriveID, string ObjectIDorPath) {
			TElOneDriveOperationParams val = new TElOneDriveOperationParams(DriveID, ObjectIDorPath);
			try {
				return DSAcquireObject(val) as TElOneDriveDataStorageObject;
			} finally {
				FreeAndNil(ref val);
			}
		}

		/// <summary>
		/// Deletes the pending upload session, ignoring a server error from the DELETE, then clears
		/// the stored session URL so the next write starts a new session.
		/// </summary>
		protected internal void CancelUpload(TElOneDriveFile Obj) {
			try {
				PerformDelete(Obj.FUploadSessionUrl, 204);
			} catch (EElOneDriveServerError) {
			}
			SBUtils.__Global.ReleaseString(ref Obj.FUploadSessionUrl);
		}

		/// <summary>
		/// Renews only when an expiry is known and the current UTC time is past it. Renewal reuses
		/// StartAuthorization with the refresh token: an empty result means success, while a
		/// sign-in URL means the refresh was not accepted and throws.
		/// </summary>
		protected internal void CheckAccessToken() {
			if (SBUtils.__Global.IsEmptyDateTime(FAccessTokenExpiresAt) || !SBUtils.__Global.DateTimeAfter(SBUtils.__Global.DateTimeUtcNow(), FAccessTokenExpiresAt)) {
				return;
			}
			if (SBStrUtils.__Global.StringIsEmpty(FRefreshToken)) {
				throw new EElOneDriveDataStorageError(SB_ERROR_ONEDRIVE_DSTOR_CANNOT_REFRESH_ACCESS_TOKEN, "No refresh token available to renew the access token as it has expired at {0}", SBUtils.__Global.DateTimeToString(FAccessTokenExpiresAt));
			}
			// StartAuthorization returns at once while a token is present, so the token is cleared
			// first.
			SBUtils.__Global.ReleaseString(ref FAccessToken);
			string newURL;
			newURL = StartAuthorization();
			if (!SBStrUtils.__Global.StringIsEmpty(newURL)) {
				throw new EElOneDriveDataStorageError(SB_ERROR_ONEDRIVE_DSTOR_CANNOT_REFRESH_ACCESS_TOKEN, "Failed to refresh the access token as it has expired at {0}", SBUtils.__Global.DateTimeToString(FAccessTokenExpiresAt));
			}
			SBUtils.__Global.ReleaseString(ref newURL);
		}

		protected internal void CheckODataContext(TElJsonObject Data, string ExpectedContext) {
			string actual = Data.GetStringValue("@odata.context");
			if (!(SBStrUtils.__Global.StringIsEmpty(actual) || SBStrUtils.__Global.StringEquals(actual, ExpectedContext, true))) {
				throw new EElOneDriveDataStorageError(SB_ERROR_ONEDRIVE_DSTOR_INVALID_SERVER_RESPONSE, "Invalid context specified for the object: {0} (expected: {1})", actual, ExpectedContext);
			}
		}

		protected internal bool CheckODataType(TElJsonObject Data, string ExpectedType) {
			string actual = Data.GetStringValue("@odata.type");
			return SBStrUtils.__Global.StringEquals(actual, ExpectedType, true);
		}

		/// <summary>
		/// Throws when no client is assigned. Otherwise makes sure responses land in the class
		/// buffer: a client with no output stream gets the buffer, created on first use, and the
		/// buffer is emptied when it is already attached. A different stream, such as the one
		/// DSRawReadBlock sets for a download, is left untouched.
		/// </summary>
		protected internal void CheckTransport() {
			if (FHttpClient == null) {
				throw new EElOneDriveDataStorageError(SB_ERROR_ONEDRIVE_DSTOR_NO_HTTP_TRANSPORT, "The property TElOneDriveDataStorage.HTTPClient does not point to a transport component");
			}
			if (FHttpClient.OutputStream == null) {
				if (FHttpOutput == null) {
					FHttpOutput = new MemoryStream();
				}
				FHttpClient.OutputStream = FHttpOutput;
			} else if (FHttpClient.OutputStream == FHttpOutput) {
				SBStreams.__Global.StreamClear(FHttpOutput);
			}
		}

		/// <summary>
		/// Sends Data from offset Uploaded up to Total through an upload session, opening one when
		/// Obj has none and otherwise seeking Data to Uploaded to resume. Each chunk carries a
		/// Content-Range of Uploaded to Uploaded+count-1 of Total, and the last chunk's response is
		/// loaded into Obj. Example with 3276800-byte chunks and Total 8000000: ranges 0-3276799
		/// and 3276800-6553599, then 6553600-7999999 with count 1446400 as the last.
		/// </summary>
		protected internal void ChunkedUpload(TElOneDriveFile Obj, Stream Data, long Uploaded, long Total, TSBDataStorageProgressFunc ProgressFunc) {
			string url, path;
			TElJsonObject json;
			bool isLast;
			long count;
			TElProxyStream st;
			int resultCode;
			if (SBStrUtils.__Global.StringIsEmpty(Obj.FUploadSessionUrl)) {
				// The session is requested under the parent folder, addressed by the item's name.
				path = string.Format(":/{0}:/createUploadSession", Obj.Name);
				url = DriveItemComposeUrl(Obj.DriveID, Obj.ParentID, path);
				SBUtils.__Global.ReleaseString(ref path);
				json = PerformPost(url, null, 200, false);
				try {
					SBUtils.__Global.ReleaseString(ref url);
					// Stored on the object so that a failed upload can later be resumed or
					// cancelled.
					Obj.FUploadSessionUrl = json.GetStringValue("uploadUrl");
				} finally {
					FreeAndNil(ref json);
				}
			} else {
				SBStreams.__Global.SetStreamPosition(Data, Uploaded);
			}
			FProxyProcessed = Uploaded;
			FProxyTotal = Total;
			isLast = false;
			try {
				// Chunk PUTs go to the session URL without the bearer token; OAuth is restored in
				// the finally block.
				FHttpClient.UseOAuth2 = false;
				FHttpClient.RequestParameters.Password = SBStrUtils.__Global.EmptyString;
				try {
					// Upload loop
					do {
						// A remainder exactly equal to the chunk size is also sent as the last
						// chunk.
						if ((Total - Uploaded) > FChunkedUploadChunkSize) {
							count = FChunkedUploadChunkSize;
						} else {
							count = Total - Uploaded;
							isLast = true;
						}
						// Empties the response buffer before each chunk, so after the loop the
						// buffer holds only the last chunk's answer.
						CheckTransport();
						FHttpClient.RequestParameters.ContentRangeStart = Uploaded;
						FHttpClient.RequestParameters.ContentRangeEnd = Uploaded + count - 1L;
						FHttpClient.RequestParameters.ContentRangeFullSize = Total;
						// The proxy reads count bytes starting at Uploaded and reports progress
						// through HandleProxyAfterRead.
						st = CreateProxyStream(Data, Uploaded, count, true, ProgressFunc);
						try {
							resultCode = FHttpClient.Put(Obj.FUploadSessionUrl, st, false);
							// Any of 200, 201 or 202 is accepted for each chunk; another status
							// aborts the upload with the offset in the message.
							if (((resultCode != 202) && (resultCode != 200)) && (resultCode != 201)) {
								throw new EElOneDriveDataStorageError(SB_ERROR_ONEDRIVE_DSTOR_CHUNK_UPLOAD_FAILED, resultCode, "Failed to upload a chunk at offset {0}", (int)Uploaded);
							}
							Uploaded += count;
						} finally {
							FreeAndNil(ref st);
						}
					} while (!(isLast));
					// Done; parse last response
					json = ParseServerResponse(true);
					SBUtils.__Global.ReleaseString(ref Obj.FUploadSessionUrl);
					Obj.Load(json, true);
				} finally {
					FHttpClient.RequestParameters.Password = FAccessToken;
					FHttpClient.UseOAuth2 = true;
					// The range belongs to the chunk PUTs only, not to the requests that follow.
					FHttpClient.RequestParameters.ContentRangeStart = -1L;
				}
			} catch (EElOneDriveDataStorageError e) {
				// Only a cancel from the progress callback deletes the session; for other errors
				// the session URL stays on Obj and the next write resumes through ResumeUpload.
				if (e.ErrorCode == SB_ERROR_ONEDRIVE_DSTOR_OPERATION_INTERRUPTED) {
					url = Obj.FUploadSessionUrl;
					Obj.FUploadSessionUrl = SBStrUtils.__Global.EmptyString;
					PerformDelete(url, 204);
				}
				throw;
			}
		}

		/// <summary>
		/// The default drive pointer is dropped first because it refers into this list; each slot
		/// is emptied before its drive is freed, and then the list is cleared.
		/// </summary>
		protected internal void ClearDrives() {
			FDefaultDrive = null;
			for (int i = 0, loopTo = FDrives.Count - 1; i <= loopTo; i++) {
				TElOneDriveDrive o = FDrives.get_Objects(i) as TElOneDriveDrive;
				FDrives.set_Objects(i, null);
				FreeAndNil(ref o);
			}
			FDrives.Clear();
		}

		/// <summary>
		/// Goes through the base DSCopyObject with no security handler; a null destination gives
		/// empty drive and folder IDs.
		/// </summary>
		protected internal void CopyObject(TElOneDriveDataStorageObject Obj, TElOneDriveFolder Destination, string NewName) {
			TElOneDriveCopyParams par;
			if (Destination == null) {
				par = new TElOneDriveCopyParams(SBStrUtils.__Global.EmptyString, SBStrUtils.__Global.EmptyString, NewName);
			} else {
				par = new TElOneDriveCopyParams(Destination.DriveID, Destination.ID, NewName);
			}
			try {
				TElCustomDataStorageSecurityHandler sh = null;
				DSCopyObject(Obj, par, ref sh,
					null);
			} finally {
				FreeAndNil(ref par);
			}
		}

		/// <summary>
		/// Picks the class from the facets in the JSON: a 'folder' or 'root' object makes a folder,
		/// a 'file' object a file, and anything else, or null data, gives null. The object is not
		/// loaded here; callers do that.
		/// </summary>
		protected internal TElOneDriveDataStorageObject CreateDataObject(string DriveId, TElJsonObject Data) {
			TElOneDriveDataStorageObject obj;
			obj = null;
			if (Data == null) {
				return obj;
			}
			if ((Data.GetObjectIfExists("folder") != null) || (Data.GetObjectIfExists("root") != null)) {
				obj = new TElOneDriveFolder(this, DriveId);
			} else if (Data.GetObjectIfExists("file") != null) {
				obj = new TElOneDriveFile(this, DriveId);
			}
			return obj;
		}

		/// <summary>
		/// Builds the authorization-code client from the current settings. Example: no redirect
		/// URL, ReadOnly false and group drives off give the out-of-band redirect, no client secret
		/// and the scope 'files.readwrite.all offline_access'. Both endpoints pass through
		/// ToServiceURL.
		/// </summary>
		protected internal TElOAuth2Client CreateOAuthClient() {
			TElOAuth2Client cli = new TElOAuth2Client();
			cli.AuthURL = ToServiceURL("https://login.microsoftonline.com/common/oauth2/v2.0/authorize");
			cli.ClientID = FClientId;
			cli.ClientSecret = FClientSecret;
			cli.GrantType = TSBOAuth2GrantType.oauthAuthorizationCode;
			if (SBStrUtils.__Global.StringIsEmpty(FRedirectUrl)) {
				cli.RedirectURL = "urn:ietf:wg:oauth:2.0:oob";
			} else {
				cli.RedirectURL = FRedirectUrl;
			}
			// Also matches a caller-supplied out-of-band URL written in any letter case.
			if (SBStrUtils.__Global.StringEquals(cli.RedirectURL, "urn:ietf:wg:oauth:2.0:oob", true)) {
				cli.ClientSecret = SBStrUtils.__Global.EmptyString;
			}
			// directory.read.all is requested only when group drives are enabled, the only case in
			// which RefreshDrives reads memberOf.
			if (FUseGroupsDrives == TSBOneDriveDrivesUsage.oduNone) {
				if (FReadOnly) {
					cli.Scope = "files.read.all offline_access";
				} else {
					cli.Scope = "files.readwrite.all offline_access";
				}
			} else if (FReadOnly) {
				cli.Scope = "files.read.all offline_access directory.read.all";
			} else {
				cli.Scope = "files.readwrite.all offline_access directory.read.all";
			}
			cli.TokenURL = ToServiceURL("https://login.microsoftonline.com/common/oauth2/v2.0/token");
			cli.UseClientParams = false;
			return cli;
		}

		/// <summary>
		/// Creates an empty file named Name in Parent, or in the root of /me/drive when Parent is
		/// null, by writing an empty stream through DSWriteObject with ObjectExpected set. Returns
		/// the created file, which is null if the response could not be loaded. An empty Name
		/// throws.
		/// </summary>
		protected internal TElOneDriveFile CreateObject(TElOneDriveFolder Parent, string Name, TElCustomDataStorageSecurityHandler Handler) {
			TElOneDriveCreateParams par;
			if (SBStrUtils.__Global.StringIsEmpty(Name)) {
				throw new EElOneDriveDataStorageError(SB_ERROR_ONEDRIVE_DSTOR_BAD_PARAMETERS, "Bad parameters");
			}
			if (Parent == null) {
				par = new TElOneDriveCreateParams(SBStrUtils.__Global.EmptyString, SBStrUtils.__Global.EmptyString, Name, true);
			} else {
				par = new TElOneDriveCreateParams(Parent.DriveID, Parent.ID, Name, true);
			}
			Stream data = new MemoryStream();
			TElOneDriveFile val = null;
			try {
				DSWriteObject(data, 0L, val, par, Handler);
				val = par.CreatedObject;
			} finally {
				FreeAndNil(ref data);
				FreeAndNil(ref par);
			}
			return val;
		}

		/// <summary>
		/// Wraps BaseStream so that each read during an upload, or each write during a download,
		/// raises the matching progress handler. It also replaces FProxyProgressFunc, so callers
		/// set FProxyTotal and FProxyProcessed themselves.
		/// </summary>
		protected internal TElProxyStream CreateProxyStream(Stream BaseStream, long StartOffset, long TotalBytes, bool UploadMode, TSBDataStorageProgressFunc ProgressFunc) {
			// Only an upload reads from StartOffset; a download writes at the destination's own position.
			TElProxyStream res = new TElProxyStream(BaseStream, StartOffset, TotalBytes, UploadMode);
			if (UploadMode) {
				res.OnAfterRead += new TSBProxyStreamReadWriteEvent(HandleProxyAfterRead);
			} else {
				res.OnAfterWrite += new TSBProxyStreamReadWriteEvent(HandleProxyAfterWrite);
			}
			FProxyProgressFunc = ProgressFunc;
			return res;
		}

		/// <summary>
		/// Returns null for an empty ID or an ID not present in FDrives.
		/// </summary>
		protected internal TElOneDriveDrive FindDrive(string DriveId) {
			int idx;
			TElOneDriveDrive res = null;
			if (SBStrUtils.__Global.StringIsEmpty(DriveId)) {
				return res;
			}
			idx = FDrives.IndexOf(DriveId);
			if (idx < 0) {
				return res;
			}
			return FDrives.get_Objects(idx) as TElOneDriveDrive;
		}

		/// <summary>
		/// Sends the whole stream in one PUT to the item's /content, requiring 200 with a JSON
		/// body, and reloads Obj from the answer. Progress uses the stream size as its total and
		/// starts at zero.
		/// </summary>
		protected internal void FullUpload(TElOneDriveFile Obj, Stream Data, TSBDataStorageProgressFunc ProgressFunc) {
			string url;
			TElJsonObject json;
			TElProxyStream st;
			FProxyTotal = SBStreams.__Global.StreamSize(Data);
			FProxyProcessed = 0L;
			FProxyProgressFunc = ProgressFunc;
			url = DriveItemComposeUrl(Obj.DriveID, Obj.ID, "/content");
			st = new TElProxyStream(Data);
			try {
				st.OnAfterRead += new TSBProxyStreamReadWriteEvent(HandleProxyAfterRead);
				json = PerformPut(url, st, 200, false);
				try {
					Obj.Load(json, true);
				} finally {
					FreeAndNil(ref json);
				}
			} finally {
				FreeAndNil(ref st);
				SBUtils.__Global.ReleaseString(ref url);
			}
		}

		/// <summary>
		/// Called when RefreshDrives fails: frees each entry of NewList whose ID is not in FDrives,
		/// clearing its slot first, and leaves the other entries alone.
		/// </summary>
		protected internal void FreeNewDrives(TElStringList NewList) {
			if ((NewList == null) || (NewList.Count == 0)) {
				return;
			}
			for (int i = 0, loopTo = NewList.Count - 1; i <= loopTo; i++) {
				TElOneDriveDrive item = NewList.get_Objects(i) as TElOneDriveDrive;
				if (FDrives.IndexOf(item.ID) < 0) {
					NewList.set_Objects(i, null);
					FreeAndNil(ref item);
				}
			}
		}

		protected internal int GetDriveCount() {
			return FDrives.Count;
		}

		/// <summary>
		/// Reports before adding Count, so each report shows the bytes sent up to the previous
		/// read. Example: a total of 100 read as 40 then 60 reports 0, then 40. A cancel thrown by
		/// ReportProgress propagates out of the stream read.
		/// </summary>
		protected internal void HandleProxyAfterRead(object Sender, long Count) {
			ReportProgress(FProxyProgressFunc, TSBDataStorageOperation.dsoWrite, FProxyTotal, FProxyProcessed);
			FProxyProcessed += Count;
		}

		/// <summary>
		/// A total of -1 means the size was unknown, as for whole-object reads; it is taken from
		/// the response's content length on the first write, and a progress of 0 is reported once.
		/// Each write then reports the running count after adding Count.
		/// </summary>
		protected internal void HandleProxyAfterWrite(object Sender, long Count) {
			if (FProxyTotal == -1L) {
				FProxyTotal = FHttpClient.ContentLength;
				if (FProxyProcessed == 0L) {
					ReportProgress(FProxyProgressFunc, TSBDataStorageOperation.dsoRead, FProxyTotal, 0L);
				}
			}
			FProxyProcessed += Count;
			ReportProgress(FProxyProgressFunc, TSBDataStorageOperation.dsoRead, FProxyTotal, FProxyProcessed);
		}

		/// <summary>
		/// Only root folders can be retained, and only while drives are loaded; the drive makes the
		/// final decision.
		/// </summary>
		protected internal bool IsRetainedFolder(TElOneDriveFolder Folder) {
			if (((Folder == null) || !Folder.FRoot) || (FDrives.Count == 0)) {
				return false;
			}
			TElOneDriveDrive d = Folder.Drive;
			if (d == null) {
				return false;
			}
			return d.IsRetainedlFolder(Folder);
		}

		/// <summary>
		/// A null folder lists through the base List method; otherwise all children are listed
		/// without a filter.
		/// </summary>
		protected internal void ListAll(TElOneDriveFolder Folder, TElDataStorageObjectList Objects) {
			if (Folder == null) {
				List(Objects);
				return;
			}
			TElOneDriveListParams par = new TElOneDriveListParams(Folder.DriveID, Folder.ID, SBStrUtils.__Global.EmptyString);
			try {
				DSList(par, Objects);
			} finally {
				FreeAndNil(ref par);
			}
		}

		/// <summary>
		/// Like ListAll, but the filter 'folder ne null' keeps only folders; a null folder still
		/// lists everything through List.
		/// </summary>
		protected internal void ListFolders(TElOneDriveFolder Folder, TElDataStorageObjectList Objects) {
			if (Folder == null) {
				List(Objects);
				return;
			}
			TElOneDriveListParams par = new TElOneDriveListParams(Folder.DriveID, Folder.ID, "folder ne null");
			try {
				DSList(par, Objects);
			} finally {
				FreeAndNil(ref par);
			}
		}

		/// <summary>
		/// Finds the drive by the JSON 'id' in FDrives. An existing drive is reloaded in place and,
		/// with RemoveFromList, its slot is cleared so the caller's list takes it over. Otherwise a
		/// new drive is created, loaded and added to FDrives, and freed if loading fails.
		/// </summary>
		protected internal TElOneDriveDrive LoadDrive(TElJsonObject Data, bool RemoveFromList) {
			int idx = FDrives.IndexOf(Data.GetStringValue("id"));
			TElOneDriveDrive item;
			if (idx >= 0) {
				item = FDrives.get_Objects(idx) as TElOneDriveDrive;
				item.Load(Data, false);
				if (RemoveFromList) {
					FDrives.set_Objects(idx, null);
				}
			} else {
				item = new TElOneDriveDrive(this);
				try {
					item.Load(Data, false);
					FDrives.AddObject(item.ID, item);
				} catch (Exception) {
					FreeAndNil(ref item);
					throw;
				}
			}
			return item;
		}

		/// <summary>
		/// Fetches the owner's default drive (empty OwnerId gives /drive, 'me' gives /me/drive,
		/// otherwise a group) and adds it to List; with a usage other than oduDefault it adds all
		/// of the owner's drives instead. Returns true when a business drive was added. With
		/// SkipPersonal, a personal default drive returns true at once without adding anything.
		/// NewDefaultDriveId is filled from the first default drive seen.
		/// </summary>
		protected internal bool LoadDrives(string OwnerId, TSBOneDriveDrivesUsage UseDrives, bool SkipPersonal, TElStringList List, ref string NewDefaultDriveId) {
			string driveType;
			string url;
			TElJsonObject json, node;
			TElJsonArray arr;
			TElOneDriveDrive drv;
			int i;
			bool result = false;
			if (UseDrives == TSBOneDriveDrivesUsage.oduNone) {
				return result;
			}
			url = DriveComposeUrlForDefaultDrive(OwnerId);
			json = PerformGet(url, 200, false);
			try {
				SBUtils.__Global.ReleaseString(ref url);
				CheckODataContext(json, "https://graph.microsoft.com/v1.0/$metadata#drives/$entity");
				if (SkipPersonal) {
					driveType = json.GetStringValue("driveType");
					result = SBStrUtils.__Global.StringEquals(driveType, "personal");
					if (result) {
						return result;
					}
				}
				if (SBStrUtils.__Global.StringIsEmpty(NewDefaultDriveId)) {
					NewDefaultDriveId = json.GetStringValue("id");
				}
				if (UseDrives == TSBOneDriveDrivesUsage.oduDefault) {
					drv = LoadDrive(json, true);
					List.AddObject(drv.ID, drv);
					result = result || (drv.DriveType == TSBOneDriveDriveType.sbddtBusiness);
				} else {
					// The default-drive JSON served only for its ID and the personal check; it is
					// freed before the list of all drives is fetched.
					FreeAndNil(ref json);
					url = DriveComposeUrlForAllDrives(OwnerId);
					json = PerformGet(url, 200, false);
					SBUtils.__Global.ReleaseString(ref url);
					CheckODataContext(json, "https://graph.microsoft.com/v1.0/$metadata#drives");
					arr = json.GetArrayIfExists("value");
					if ((arr != null) && (arr.Length != 0)) {
						for (i = 0; i <= arr.Length - 1; i++) {
							node = arr.GetObjectIfExists(i);
							if (node == null) {
								continue;
							}
							drv = LoadDrive(node, true);
							List.AddObject(drv.ID, drv);
							result = result || (drv.DriveType == TSBOneDriveDriveType.sbddtBusiness);
						}
					}
				}
			} finally {
				FreeAndNil(ref json);
			}
			return result;
		}

		/// <summary>
		/// Adds each entry of 'value' as a folder or file, skipping null entries and entries with
		/// neither facet; a missing array adds nothing. A load error is rethrown when
		/// DefaultExceptionHandler says so; otherwise that item is dropped and the others continue.
		/// </summary>
		protected internal void LoadItems(string DriveId, TElJsonObject Data, TElDataStorageObjectList List) {
			TElJsonArray arr = Data.GetArrayIfExists("value");
			if (arr == null) {
				return;
			}
			TElJsonObject node;
			TElOneDriveDataStorageObject obj;
			for (int i = 0, loopTo = arr.Length - 1; i <= loopTo; i++) {
				node = arr.GetObjectIfExists(i);
				if (node == null) {
					continue;
				}
				obj = CreateDataObject(DriveId, node);
				if (obj != null) {
					try {
						obj.Load(node, false);
					} catch (Exception e) {
						if (SBUtils.__Global.DefaultExceptionHandler(e)) {
							throw;
						}
						FreeAndNil(ref obj);
						continue;
					}
					obj.AddToList(List);
				}
			}
		}

		/// <summary>
		/// Parses the whole response buffer as JSON. With RaiseOnError false, an empty buffer,
		/// unparseable bytes or a top-level value that is not an object give null. With it true
		/// these cases throw INVALID_SERVER_RESPONSE, except exceptions that
		/// DefaultExceptionHandler tells it to rethrow unchanged.
		/// </summary>
		protected internal TElJsonObject ParseServerResponse(bool RaiseOnError) {
			byte[] bytes = null;
			TElJsonEntity e;
			TElJsonObject result = null;
			if (SBStreams.__Global.StreamSize(FHttpOutput) == 0L) {
				if (RaiseOnError) {
					throw new EElOneDriveDataStorageError(SB_ERROR_ONEDRIVE_DSTOR_INVALID_SERVER_RESPONSE, "Empty server response");
				}
				return result;
			}
			try {
				bytes = SBStreams.__Global.StreamReadAll(FHttpOutput);
				e = TElJsonEntity.Read(bytes);
				SBUtils.__Global.ReleaseArray(ref bytes);
			} catch (Exception er) {
				SBUtils.__Global.ReleaseArray(ref bytes);
				if (!RaiseOnError) {
					return result;
				}
				if (SBUtils.__Global.DefaultExceptionHandler(er)) {
					throw;
				}
				throw new EElOneDriveDataStorageError(SB_ERROR_ONEDRIVE_DSTOR_INVALID_SERVER_RESPONSE, "Invalid server response\r\n" + er.Message);
			}
			if ((e == null) || !(e is TElJsonObject)) {
				FreeAndNil(ref e);
				if (RaiseOnError) {
					throw new EElOneDriveDataStorageError(SB_ERROR_ONEDRIVE_DSTOR_INVALID_SERVER_RESPONSE, "Invalid server response");
				}
			}
			return e as TElJsonObject;
		}

		/// <summary>
		/// Never returns: it throws a server error carrying the status and the 'error' object, or
		/// an invalid-response error when the body or its 'error' member is missing. Response is
		/// freed and set to null on every path, so the caller must not use it afterwards.
		/// </summary>
		protected internal void RaiseServerError(int ResponseCode, ref TElJsonObject Response) {
			if (Response == null) {
				throw new EElOneDriveDataStorageError(SB_ERROR_ONEDRIVE_DSTOR_INVALID_SERVER_RESPONSE, "Invalid server response");
			}
			try {
				TElJsonEntity err = Response.GetValueIfExists("error");
				if ((err == null) || !(err is TElJsonObject)) {
					throw new EElOneDriveDataStorageError(SB_ERROR_ONEDRIVE_DSTOR_INVALID_SERVER_RESPONSE, "Invalid server response");
				}
				throw new EElOneDriveServerError(SB_ERROR_ONEDRIVE_DSTOR_SERVER_ERROR, ResponseCode, err as TElJsonObject);
			} finally {
				FreeAndNil(ref Response);
			}
		}

		/// <summary>
		/// Reloads Obj from a fresh GET of its item; null does nothing.
		/// </summary>
		protected internal void RefreshObject(TElOneDriveDataStorageObject Obj) {
			if (Obj == null) {
				return;
			}
			TElJsonObject json = DriveItemGet(Obj.DriveID, Obj.ID);
			try {
				Obj.Load(json, true);
			} finally {
				FreeAndNil(ref json);
			}
		}

		/// <summary>
		/// A callback that sets cancel becomes OPERATION_INTERRUPTED, thrown from inside the stream
		/// handlers; ChunkedUpload recognises this code and deletes its session.
		/// </summary>
		protected internal void ReportProgress(TSBDataStorageProgressFunc ProgressFunc, TSBDataStorageOperation Operation, long Total, long Current) {
			bool cancel = false;
			if (ProgressFunc != null) {
				ProgressFunc(Operation, Total, Current, null, ref cancel);
				if (cancel) {
					throw new EElOneDriveDataStorageError(SB_ERROR_ONEDRIVE_DSTOR_OPERATION_INTERRUPTED, "Operation interrupted by user");
				}
			}
		}

		/// <summary>
		/// Asks the session for nextExpectedRanges and returns the lowest start offset; for example
		/// ['655360-983039', '1310720-'] gives 655360. A server error clears the session URL and
		/// returns 0. A missing or empty list returns 0 and keeps the session. If entries exist but
		/// none parses, the session is cancelled and 0 returned.
		/// </summary>
		protected internal long ResumeUpload(TElOneDriveFile Obj) {
			long res = 0L;
			TElJsonObject json = null;
			try {
				json = PerformGet(Obj.FUploadSessionUrl, 200, false);
			} catch (EElOneDriveServerError) {
				SBUtils.__Global.ReleaseString(ref Obj.FUploadSessionUrl);
				return res;
			}
			try {
				TElJsonArray ranges = json.GetArrayIfExists("nextExpectedRanges");
				if ((ranges == null) || (ranges.Length == 0)) {
					return res;
				}
				res = long.MaxValue;
				for (int i = 0, loopTo = ranges.Length - 1; i <= loopTo; i++) {
					string s = ranges.GetStringValue(i, SBStrUtils.__Global.EmptyString);
					if (SBStrUtils.__Global.StringIsEmpty(s)) {
						continue;
					}
					int ofs = SBStrUtils.__Global.StringIndexOf(s, '-');
					if (ofs < 0) {
						continue;
					}
					// Keeps the text before '-', which is the start of the range.
					s = SBStrUtils.__Global.StringSubstring(s, 0, ofs - 0);
					long offset;
					if (!SBStrUtils.__Global.TryStrToInt64(s, out offset)) {
						continue;
					}
					SBUtils.__Global.ReleaseString(ref s);
					if (offset < res) {
						res = offset;
					}
				}
			} finally {
				FreeAndNil(ref json);
			}
			if (res != long.MaxValue) {
				return res;
			}
			CancelUpload(Obj);
			return 0L;
		}

		/// <summary>
		/// Negative values are ignored and values above 62914560 become 62914560; the rest are
		/// rounded down to a multiple of 327680, with 327680 as the minimum. Example: 1000000 %
		/// 327680 = 16960, giving 983040; 100000 rounds down to 0 and becomes 327680.
		/// </summary>
		protected internal void SetChunkedUploadChunkSize(long Value) {
			long trunc;
			if (Value < 0L) {
				return;
			}
			if (Value > 62914560L) {
				FChunkedUploadChunkSize = 62914560L;
				return;
			}
			trunc = Value % 327680L;
			if (trunc == 0L) {
				FChunkedUploadChunkSize = Value;
			} else {
				FChunkedUploadChunkSize = Value - trunc;
			}
			if (FChunkedUploadChunkSize == 0L) {
				FChunkedUploadChunkSize = 327680L;
			}
		}

		/// <summary>
		/// Example: 10000000 is stored as 4194304, while 0 sends every non-empty stream through the
		/// chunked path.
		/// </summary>
		protected internal void SetChunkedUploadThreshold(long Value) {
			if (Value < 0L) {
				return;
			}
			if (Value > 4194304L) {
				FChunkedUploadThreshold = 4194304L;
			} else {
				FChunkedUploadThreshold = Value;
			}
		}

		/// <summary>
		/// Detaches the class buffer from the old client and frees it before switching, so it never
		/// stays attached to a client the class no longer tracks. The new client gets a buffer
		/// lazily from CheckTransport, and the old client is not freed.
		/// </summary>
		protected internal void SetHttpClient(TElHTTPSClient Value) {
			if (FHttpClient != null) {
				if (FHttpClient.OutputStream == FHttpOutput) {
					FHttpClient.OutputStream = null;
				}
				FreeAndNil(ref FHttpOutput);
			}
			FHttpClient = Value;
		}

		/// <summary>
		/// Follows the order every Perform helper uses: redirect to ServiceURL, prepare the
		/// transport, renew an expired token, then send. A status other than ExpectedStatus (0
		/// disables the check) throws a server error carrying that status, which RefreshDrives and
		/// ResumeUpload catch by type. An empty body returns null only when AllowEmptyResponse is
		/// set.
		/// </summary>
		protected internal TElJsonObject PerformGet(string Url, int ExpectedStatus, bool AllowEmptyResponse) {
			Url = ToServiceURL(Url);
			TElJsonObject result = null;
			CheckTransport();
			CheckAccessToken();
			FHttpClient.Get(Url);
			if (((ExpectedStatus != 0) && (ExpectedStatus != FHttpClient.ServerStatusCode))) {
				try {
					// The error body is parsed without raising, so a body that is not JSON still
					// yields the exception carrying the status.
					result = ParseServerResponse(false);
					throw new EElOneDriveServerError(SB_ERROR_ONEDRIVE_DSTOR_INVALID_SERVER_RESPONSE, FHttpClient.ServerStatusCode, result);
				} finally {
					FreeAndNil(ref result);
				}
			}
			if (SBStreams.__Global.StreamSize(FHttpClient.OutputStream) == 0L) {
				if (AllowEmptyResponse) {
					return result;
				}
				throw new EElOneDriveDataStorageError(SB_ERROR_ONEDRIVE_DSTOR_INVALID_SERVER_RESPONSE, "Empty server response");
			}
			return ParseServerResponse(true);
		}

		/// <summary>
		/// Only the status is checked; the response body is not read.
		/// </summary>
		protected internal void PerformDelete(string Url, int ExpectedStatus) {
			Url = ToServiceURL(Url);
			CheckTransport();
			CheckAccessToken();
			FHttpClient.Delete(Url);
			if (FHttpClient.ServerStatusCode != ExpectedStatus) {
				throw new EElOneDriveServerError(SB_ERROR_ONEDRIVE_DSTOR_DELETE_FAILED, FHttpClient.ServerStatusCode, "HTTP request to OneDriver server failed. Status: {0}. Message: {1}.", FHttpClient.ServerStatusCode, FHttpClient.ServerReasonPhrase);
			}
		}

		/// <summary>
		/// Sends Data serialised as JSON. The body is parsed before the status is checked so that
		/// RaiseServerError can report the server's error object. The content type is cleared on
		/// every path so later requests do not inherit it.
		/// </summary>
		protected internal TElJsonObject PerformPatch(string Url, TElJsonObject Data, int ExpectedStatus, bool AllowEmptyResponse) {
			Url = ToServiceURL(Url);
			CheckTransport();
			CheckAccessToken();
			MemoryStream mem = new MemoryStream();
			try {
				Data.Write(mem);
				SBStreams.__Global.SetStreamPosition(mem, 0L);
				FHttpClient.RequestParameters.ContentType = "application/json";
				FHttpClient.CustomRequest(Url, "PATCH", mem, false);
			} finally {
				FHttpClient.RequestParameters.ContentType = SBStrUtils.__Global.EmptyString;
				FreeAndNil(ref mem);
			}
			TElJsonObject res = ParseServerResponse(false);
			if ((ExpectedStatus != 0) && (FHttpClient.ServerStatusCode != ExpectedStatus)) {
				RaiseServerError(FHttpClient.ServerStatusCode, ref res);
			}
			if ((res == null) && !AllowEmptyResponse) {
				throw new EElOneDriveDataStorageError(SB_ERROR_ONEDRIVE_DSTOR_INVALID_SERVER_RESPONSE, "Empty server response");
			}
			return res;
		}

		/// <summary>
		/// With null Data an empty body is posted with an explicit 'Content-Length: 0' header, and
		/// afterwards all custom headers are cleared, not only that one. Otherwise Data is
		/// serialised as JSON. The response is handled as in PerformPatch.
		/// </summary>
		protected internal TElJsonObject PerformPost(string Url, TElJsonObject Data, int ExpectedStatus, bool AllowEmptyResponse) {
			Url = ToServiceURL(Url);
			CheckTransport();
			CheckAccessToken();
			if (Data == null) {
				FHttpClient.RequestParameters.CustomHeaders.Add("Content-Length: 0");
				FHttpClient.RequestParameters.ContentType = "application/json";
				try {
					FHttpClient.Post(Url, "");
				} finally {
					FHttpClient.RequestParameters.ContentType = SBStrUtils.__Global.EmptyString;
					FHttpClient.RequestParameters.CustomHeaders.Clear();
				}
			} else {
				MemoryStream mem = new MemoryStream();
				try {
					Data.Write(mem);
					SBStreams.__Global.SetStreamPosition(mem, 0L);
					FHttpClient.RequestParameters.ContentType = "application/json";
					FHttpClient.Post(Url, mem, false);
				} finally {
					FHttpClient.RequestParameters.ContentType = SBStrUtils.__Global.EmptyString;
					FreeAndNil(ref mem);
				}
			}
			TElJsonObject res = ParseServerResponse(false);
			if ((ExpectedStatus != 0) && (FHttpClient.ServerStatusCode != ExpectedStatus)) {
				RaiseServerError(FHttpClient.ServerStatusCode, ref res);
			}
			if ((res == null) && !AllowEmptyResponse) {
				throw new EElOneDriveDataStorageError(SB_ERROR_ONEDRIVE_DSTOR_INVALID_SERVER_RESPONSE, "Empty server response");
			}
			return res;
		}

		/// <summary>
		/// Sends Stream as application/octet-stream; the response is handled as in PerformPatch.
		/// </summary>
		protected internal TElJsonObject PerformPut(string Url, Stream Stream, int ExpectedStatus, bool AllowEmptyResponse) {
			Url = ToServiceURL(Url);
			CheckTransport();
			CheckAccessToken();
			FHttpClient.RequestParameters.ContentType = "application/octet-stream";
			try {
				FHttpClient.Put(Url, Stream, false);
			} finally {
				FHttpClient.RequestParameters.ContentType = SBStrUtils.__Global.EmptyString;
			}
			TElJsonObject res = ParseServerResponse(false);
			if ((ExpectedStatus != 0) && (FHttpClient.ServerStatusCode != ExpectedStatus)) {
				RaiseServerError(FHttpClient.ServerStatusCode, ref res);
			}
			if ((res == null) && !AllowEmptyResponse) {
				throw new EElOneDriveDataStorageError(SB_ERROR_ONEDRIVE_DSTOR_INVALID_SERVER_RESPONSE, "Empty server response");
			}
			return res;
		}

		protected internal string DriveComposeUrl(string DriveId, string AdditionalPath) {
			string result;
			result = (SBStrUtils.__Global.StringIsEmpty(DriveId)) ? "https://graph.microsoft.com/v1.0/me/drive" : string.Format("https://graph.microsoft.com/v1.0/drives/{0}", DriveId);
			if (!SBStrUtils.__Global.StringIsEmpty(AdditionalPath)) {
				if (SBStrUtils.__Global.StringStartsWith(AdditionalPath, "/")) {
					result += AdditionalPath;
				} else {
					result = result + "/" + AdditionalPath;
				}
			}
			return result;
		}

		/// <summary>
		/// An empty owner gives /drives, 'me' in any letter case gives /me/drives, and any other
		/// value gives /groups/{owner}/drives.
		/// </summary>
		protected internal string DriveComposeUrlForAllDrives(string OwnerId) {
			string result;
			result = (SBStrUtils.__Global.StringIsEmpty(OwnerId)) ? "https://graph.microsoft.com/v1.0/drives" : ((SBStrUtils.__Global.StringEquals(OwnerId, "me", true)) ? "https://graph.microsoft.com/v1.0/me/drives" : string.Format("https://graph.microsoft.com/v1.0/groups/{0}/drives", OwnerId));
			return result;
		}

		/// <summary>
		/// The same three cases for the single default drive: /drive, /me/drive and
		/// /groups/{owner}/drive.
		/// </summary>
		protected internal string DriveComposeUrlForDefaultDrive(string OwnerId) {
			string result;
			result = (SBStrUtils.__Global.StringIsEmpty(OwnerId)) ? "https://graph.microsoft.com/v1.0/drive" : ((SBStrUtils.__Global.StringEquals(OwnerId, "me", true)) ? "https://graph.microsoft.com/v1.0/me/drive" : string.Format("https://graph.microsoft.com/v1.0/groups/{0}/drive", OwnerId));
			return result;
		}

		protected internal TElJsonObject DriveGet(string DriveId) {
			string url = DriveComposeUrl(DriveId, SBStrUtils.__Global.EmptyString);
			TElJsonObject res = PerformGet(url, 200, false);
			SBUtils.__Global.ReleaseString(ref url);
			return res;
		}

		protected internal TElJsonObject DriveGetRoot(string DriveId) {
			string url = DriveComposeUrl(DriveId, "/root");
			TElJsonObject res = PerformGet(url, 200, false);
			SBUtils.__Global.ReleaseString(ref url);
			return res;
		}

		/// <summary>
		/// SpecialName is inserted as given, without encoding.
		/// </summary>
		protected internal TElJsonObject DriveGetSpecial(string DriveId, string SpecialName) {
			string url;
			string s = string.Format("/special/{0}", SpecialName);
			url = DriveComposeUrl(DriveId, s);
			TElJsonObject res = PerformGet(url, 200, false);
			SBUtils.__Global.ReleaseString(ref url);
			return res;
		}

		/// <summary>
		/// Builds the item part, then adds the drive prefix through DriveComposeUrl. An empty or
		/// '/' ObjectId gives /root with AdditionalPath appended unencoded. An ObjectId starting
		/// with '/' is a path, '/root:{path}', followed by ':' and the encoded AdditionalPath. Any
		/// other value is an item ID, '/items/{id}', followed by the encoded AdditionalPath.
		/// Example: drive d1 and ObjectId '/Docs' with no extra path give .../drives/d1/root:/Docs.
		/// </summary>
		protected internal string DriveItemComposeUrl(string DriveId, string ObjectId, string AdditionalPath) {
			string url, part;
			if (SBStrUtils.__Global.StringIsEmpty(ObjectId) || SBStrUtils.__Global.StringEquals(ObjectId, "/")) {
				url = "/root" + AdditionalPath;
			} else if (SBStrUtils.__Global.StringStartsWith(ObjectId, "/")) {
				url = string.Format("/root:{0}", ObjectId);
				if (!SBStrUtils.__Global.StringIsEmpty(AdditionalPath)) {
					part = SBEncoding.__Global.URLEncode(AdditionalPath);
					url = url + ":" + part;
					SBUtils.__Global.ReleaseString(ref part);
				}
			} else {
				url = string.Format("/items/{0}", ObjectId);
				if (!SBStrUtils.__Global.StringIsEmpty(AdditionalPath)) {
					part = SBEncoding.__Global.URLEncode(AdditionalPath);
					url += part;
					SBUtils.__Global.ReleaseString(ref part);
				}
			}
			string res = DriveComposeUrl(DriveId, url);
			SBUtils.__Global.ReleaseString(ref url);
			return res;
		}

		/// <summary>
		/// Posts to /copy, accepting 202 with or without a body, and discards the answer; the
		/// method returns once the request is accepted and does no polling. The target goes as a
		/// path when TargetFolderId starts with '/', for example '/drive/root:/Backup' when no
		/// target drive is given, and otherwise as driveId and id.
		/// </summary>
		protected internal void DriveItemCopy(string DriveId, string ObjectId, string TargetDriveId, string TargetFolderId, string NewName) {
			string url = DriveItemComposeUrl(DriveId, ObjectId, "/copy");
			string path;
			TElJsonObject req = new TElJsonObject();
			try {
				if (!SBStrUtils.__Global.StringIsEmpty(NewName)) {
					req.SetStringValue("name", NewName);
				}
				TElJsonObject parentRef = new TElJsonObject();
				req.set_Value("parentReference", parentRef);
				if (SBStrUtils.__Global.StringStartsWith(TargetFolderId, "/")) {
					path = (SBStrUtils.__Global.StringIsEmpty(TargetDriveId)) ? string.Format("/drive/root:{0}", TargetFolderId) : string.Format("/drives/{0}/root:{1}", TargetDriveId, TargetFolderId);
					parentRef.SetStringValue("path", path);
				} else {
					if (!SBStrUtils.__Global.StringIsEmpty(TargetDriveId)) {
						parentRef.SetStringValue("driveId", TargetDriveId);
					}
					parentRef.SetStringValue("id", TargetFolderId);
				}
				parentRef = PerformPost(url, req, 202, true);
				FreeAndNil(ref parentRef);
			} finally {
				FreeAndNil(ref req);
				SBUtils.__Global.ReleaseString(ref url);
			}
		}

		/// <summary>
		/// Creates a folder, which the empty 'folder' object in the body marks as such; 201 is
		/// required, and the new item's JSON is returned for the caller to free.
		/// </summary>
		protected internal TElJsonObject DriveItemCreate(string DriveId, string FolderId, string Name, string Description) {
			string url = DriveItemComposeUrl(DriveId, FolderId, "/children");
			TElJsonObject req = new TElJsonObject();
			try {
				req.SetStringValue("name", Name);
				if (!SBStrUtils.__Global.StringIsEmpty(Description)) {
					req.SetStringValue("description", Description);
				}
				req.set_Value("folder", new TElJsonObject());
				return PerformPost(url, req, 201, false);
			} finally {
				FreeAndNil(ref req);
			}
		}

		protected internal void DriveItemDelete(string DriveId, string ObjectId) {
			string url = DriveItemComposeUrl(DriveId, ObjectId, SBStrUtils.__Global.EmptyString);
			PerformDelete(url, 204);
			SBUtils.__Global.ReleaseString(ref url);
		}

		protected internal TElJsonObject DriveItemGet(string DriveId, string ObjectId) {
			string url = DriveItemComposeUrl(DriveId, ObjectId, SBStrUtils.__Global.EmptyString);
			TElJsonObject res = PerformGet(url, 200, false);
			SBUtils.__Global.ReleaseString(ref url);
			return res;
		}

		/// <summary>
		/// Moves or renames by PATCHing the item with the same parentReference shapes as
		/// DriveItemCopy; 200 is required and the updated item is returned.
		/// </summary>
		protected internal TElJsonObject DriveItemMove(string DriveId, string ObjectId, string TargetDriveId, string TargetFolderId, string NewName) {
			string url = DriveItemComposeUrl(DriveId, ObjectId, SBStrUtils.__Global.EmptyString);
			string path;
			TElJsonObject req = new TElJsonObject();
			try {
				if (!SBStrUtils.__Global.StringIsEmpty(NewName)) {
					req.SetStringValue("name", NewName);
				}
				TElJsonObject parentRef = new TElJsonObject();
				req.set_Value("parentReference", parentRef);
				if (SBStrUtils.__Global.StringStartsWith(TargetFolderId, "/")) {
					path = (SBStrUtils.__Global.StringIsEmpty(TargetDriveId)) ? string.Format("/drive/root:{0}", TargetFolderId) : string.Format("/drives/{0}/root:{1}", TargetDriveId, TargetFolderId);
					parentRef.SetStringValue("path", path);
				} else {
					if (!SBStrUtils.__Global.StringIsEmpty(TargetDriveId)) {
						parentRef.SetStringValue("driveId", TargetDriveId);
					}
					parentRef.SetStringValue("id", TargetFolderId);
				}
				return PerformPatch(url, req, 200, false);
			} finally {
				FreeAndNil(ref req);
				SBUtils.__Global.ReleaseString(ref url);
			}
		}

		/// <summary>
		/// Changes holds only the members to alter; the updated item's JSON is returned for the
		/// caller to free.
		/// </summary>
		protected internal TElJsonObject DriveItemUpdate(string DriveId, string ObjectId, TElJsonObject Changes) {
			string url = DriveItemComposeUrl(DriveId, ObjectId, SBStrUtils.__Global.EmptyString);
			TElJsonObject data = PerformPatch(url, Changes, 200, false);
			SBUtils.__Global.ReleaseString(ref url);
			return data;
		}

		/// <summary>
		/// Params must be a TElOneDriveOperationParams or null; null addresses the root of the
		/// default drive, or of /me/drive when none is loaded. An empty drive ID uses the default
		/// drive for the URL. Returns null when the item is neither a folder nor a file; the caller
		/// owns the result.
		/// </summary>
		protected internal override TElCustomDataStorageObject DSAcquireObject(object Params) {
			string objId = null;
			string driveId = null;
			if (Params != null) {
				if (Params is TElOneDriveOperationParams) {
					driveId = (Params as TElOneDriveOperationParams).DriveID;
					objId = (Params as TElOneDriveOperationParams).ObjectID;
				} else {
					throw new EElOneDriveDataStorageError(SB_ERROR_ONEDRIVE_DSTOR_BAD_PARAMETERS, "Bad parameters");
				}
			}
			string url;
			if (SBStrUtils.__Global.StringIsEmpty(driveId) && (FDefaultDrive != null)) {
				url = DriveItemComposeUrl(FDefaultDrive.ID, objId, SBStrUtils.__Global.EmptyString);
			} else {
				url = DriveItemComposeUrl(driveId, objId, SBStrUtils.__Global.EmptyString);
			}
			DSStartOperation(TSBDataStorageOperation.dsoReadInfo);
			TElJsonObject json = PerformGet(url, 200, false);
			TElCustomDataStorageObject obj;
			try {
				DSFinishOperation(TSBDataStorageOperation.dsoReadInfo);
				SBUtils.__Global.ReleaseString(ref url);
				obj = CreateDataObject(driveId, json);
				if (obj == null) {
					return obj;
				}
				try {
					(obj as TElOneDriveDataStorageObject).Load(json, false);
				} catch (Exception) {
					FreeAndNil(ref obj);
					throw;
				}
			} finally {
				FreeAndNil(ref json);
			}
			return obj;
		}

		/// <summary>
		/// The item is deleted on the server (204 required) before anything local changes. A
		/// deleted folder is also removed from its drive's special folders, and then the base class
		/// finishes with Obj.
		/// </summary>
		protected internal override void DSDeleteObject(ref TElCustomDataStorageObject Obj, object Params) {
			if (Obj == null) {
				return;
			}
			if (!(Obj is TElOneDriveDataStorageObject)) {
				throw new EElOneDriveDataStorageError(SB_ERROR_ONEDRIVE_DSTOR_BAD_PARAMETERS, "Bad parameters");
			}
			DSStartOperation(TSBDataStorageOperation.dsoDelete);
			DriveItemDelete((Obj as TElOneDriveDataStorageObject).DriveID, (Obj as TElOneDriveDataStorageObject).ID);
			DSFinishOperation(TSBDataStorageOperation.dsoDelete);
			if (Obj is TElOneDriveFolder) {
				TElOneDriveDrive d = (Obj as TElOneDriveFolder).Drive;
				if (d != null) {
					d.RemoveSpecialFolder(Obj as TElOneDriveFolder);
				}
			}
			base.DSDeleteObject(ref Obj, Params);
		}

		protected internal override bool DSGetSecMetadata(TElCustomDataStorageObject Obj, object Params, ref byte[] Metadata) {
			throw new EElOneDriveDataStorageError(SB_ERROR_ONEDRIVE_DSTOR_UNSUPPORTED_OPERATION, "Unsupported operation");
		}

		/// <summary>
		/// Only object read and write, metadata get and set, copy and delete are reported as
		/// supported.
		/// </summary>
		protected internal override bool DSIsFeatureSupported(TSBDSDataStorageFeature Feature) {
			switch (Feature) {
				case TSBDSDataStorageFeature.dsfObjectRead:
				case TSBDSDataStorageFeature.dsfObjectWrite:
				case TSBDSDataStorageFeature.dsfMetadataGet:
				case TSBDSDataStorageFeature.dsfMetadataSet:
				case TSBDSDataStorageFeature.dsfCopy:
				case TSBDSDataStorageFeature.dsfDelete: {
						return true;
					}
				default: {
						return false;
					}
			}
		}

		protected internal override void DSList(object Params, TElDataStorageObjectList Objects) {
			string objId = null;
			string driveId = null;
			string filter = null;
			if (Params != null) {
				if (Params is TElOneDriveListParams) {
					driveId = (Params as TElOneDriveListParams).DriveID;
					objId = (Params as TElOneDriveListParams).ObjectID;
					filter = (Params as TElOneDriveListParams).Filter;
				} else {
					throw new EElOneDriveDataStorageError(SB_ERROR_ONEDRIVE_DSTOR_BAD_PARAMETERS, "Bad parameters");
				}
			}
			DSStartOperation(TSBDataStorageOperation.dsoList);
			string url;
			if (SBStrUtils.__Global.StringIsEmpty(driveId) && (FDefaultDrive != null)) {
				url = DriveItemComposeUrl(FDefaultDrive.ID, objId, "/children");
			} else {
				url = DriveItemComposeUrl(driveId, objId, "/children");
			}
			if (!SBStrUtils.__Global.StringIsEmpty(filter)) {
				url = url + "?$filter=" + SBEncoding.__Global.URLEncode(filter);
			}
			do {
				TElJsonObject json = PerformGet(url, 200, false);
				try {
					SBUtils.__Global.ReleaseString(ref url);
					LoadItems(driveId, json, Objects);
					url = json.GetStringValue("@odata.nextLink", SBStrUtils.__Global.EmptyString);
				} finally {
					FreeAndNil(ref json);
				}
			} while (!(SBStrUtils.__Global.StringIsEmpty(url)));
			DSFinishOperation(TSBDataStorageOperation.dsoList);
		}

		/// <summary>
		/// Returns null because the copy runs on the server and no object for it is built here.
		/// </summary>
		protected internal override TElCustomDataStorageObject DSRawCopyObject(TElCustomDataStorageObject Obj, object Params, byte[] SecMetadata, bool PreserveMetadata, TSBDataStorageProgressFunc ProgressFunc) {
			if (!(Obj is TElOneDriveDataStorageObject)) {
				throw new EElOneDriveDataStorageError(SB_ERROR_ONEDRIVE_DSTOR_BAD_PARAMETERS, "Bad parameters");
			}
			if ((Params != null) && !(Params is TElOneDriveCopyParams)) {
				throw new EElOneDriveDataStorageError(SB_ERROR_ONEDRIVE_DSTOR_BAD_PARAMETERS, "Bad parameters");
			}
			DSStartOperation(TSBDataStorageOperation.dsoCopy);
			DriveItemCopy((Obj as TElOneDriveDataStorageObject).DriveID, (Obj as TElOneDriveDataStorageObject).ID, (Params as TElOneDriveCopyParams).DriveID, (Params as TElOneDriveCopyParams).ObjectID, (Params as TElOneDriveCopyParams).NewName);
			DSFinishOperation(TSBDataStorageOperation.dsoCopy);
			return null;
		}

		/// <summary>
		/// Downloads from the file's FDownloadUrl into Stream, optionally limited by a Range
		/// header. Examples: Offset 100 with Size 50 gives 'bytes=100-149', Offset 100 with Size -1
		/// gives 'bytes=100-', and Offset -1 with Size 50 gives 'bytes=0-49'. When both are
		/// negative, no Range is sent and the whole file is read. Size 0 returns at once with Read
		/// 0.
		/// </summary>
		protected internal override void DSRawReadBlock(long Offset, long Size, Stream Stream, ref long Read, TElCustomDataStorageObject Obj, object Params, TSBDataStorageProgressFunc ProgressFunc) {
			Read = 0L;
			if (!(Obj is TElOneDriveFile)) {
				throw new EElOneDriveDataStorageError(SB_ERROR_ONEDRIVE_DSTOR_BAD_PARAMETERS, "Bad parameters");
			}
			if (Size == 0L) {
				return;
			}
			CheckTransport();
			CheckAccessToken();
			string url = (Obj as TElOneDriveFile).FDownloadUrl;
			string s;
			int cntRange;
			bool proxy = ProgressFunc != null;
			cntRange = -1;
			if ((Offset >= 0L) || (Size > 0L)) {
				if (Offset < 0L) {
					Offset = 0L;
				}
				s = "Range: bytes=" + SBStrUtils.__Global.IntToStr(Offset) + "-";
				if (Size > 0L) {
					s = s + SBStrUtils.__Global.IntToStr((Offset + Size) - 1L);
				}
				// The header's index is kept so that exactly this header is removed in the finally
				// block.
				cntRange = FHttpClient.RequestParameters.CustomHeaders.Add(s);
			}
			// With a progress callback the client writes through a proxy so that each block is
			// reported; a Size of -1 here is resolved from the content length in
			// HandleProxyAfterWrite.
			if (proxy) {
				FProxyTotal = Size;
				FProxyProcessed = 0L;
				FHttpClient.OutputStream = CreateProxyStream(Stream, 0L, Size, false, ProgressFunc);
			} else {
				FHttpClient.OutputStream = Stream;
			}
			if (proxy) {
				DSStartOperation(TSBDataStorageOperation.dsoRead);
			}
			try {
				// Unlike the Perform helpers, the download URL is used as stored, without
				// ToServiceURL.
				FHttpClient.Get(url);
				if ((FHttpClient.ServerStatusCode != 200) && (FHttpClient.ServerStatusCode != 206)) {
					throw new EElOneDriveDataStorageError(SB_ERROR_ONEDRIVE_DSTOR_DOWNLOAD_FAILED, FHttpClient.ServerStatusCode, "HTTP request to OneDriver server failed. Status: {0}. Message: {1}.", FHttpClient.ServerStatusCode, FHttpClient.ServerReasonPhrase);
				}
				// An empty body causes no proxy write, so the 0-of-0 progress is reported here.
				if (proxy && (FHttpClient.ContentLength == 0L)) {
					ReportProgress(ProgressFunc, TSBDataStorageOperation.dsoRead, 0L, 0L);
				}
				// Read is the destination stream's whole length, which includes any data the
				// stream held before the call.
				Read = Stream.Length;
				if (proxy) {
					DSFinishOperation(TSBDataStorageOperation.dsoRead);
				}
			} finally {
				if (cntRange >= 0) {
					FHttpClient.RequestParameters.CustomHeaders.RemoveAt(cntRange);
				}
				// Only a proxy attached above is freed; the caller's Stream is just detached. The
				// client is left without an output stream until the next CheckTransport reattaches
				// the buffer.
				if (FHttpClient.OutputStream == Stream) {
					FHttpClient.OutputStream = null;
				} else {
					Stream = FHttpClient.OutputStream;
					FHttpClient.OutputStream = null;
					FreeAndNil(ref Stream);
				}
			}
		}

		/// <summary>
		/// Offset and size of -1 make DSRawReadBlock fetch the whole file without a Range header.
		/// </summary>
		protected internal override void DSRawReadObject(Stream Stream, TElCustomDataStorageObject Obj, object Params, TSBDataStorageProgressFunc ProgressFunc) {
			long dummy = 0L;
			DSRawReadBlock(-1L, -1L, Stream, ref dummy, Obj, Params, ProgressFunc);
		}

		protected internal override void DSRawWriteBlock(Stream Stream, long Count, long Offset, byte[] Metadata, bool OverwriteMetadata, ref long Written, TElCustomDataStorageObject Obj, object Params, TSBDataStorageProgressFunc ProgressFunc) {
			throw new EElOneDriveDataStorageError(SB_ERROR_ONEDRIVE_DSTOR_UNSUPPORTED_OPERATION, "Unsupported operation");
		}

		/// <summary>
		/// Any Metadata is refused. With a null Obj, Params must be TElOneDriveCreateParams and the
		/// data is PUT to '{parent}:/Name:/content', accepting 200 or 201; with ObjectExpected the
		/// new file goes into CreatedObject, and a load failure leaves it unset. For an existing
		/// file, a pending session is resumed first, and the total is the stream size capped by a
		/// positive Count. Example with threshold 4194304: 5000000 bytes go chunked, 4000000 bytes
		/// in one PUT unless a session is pending.
		/// </summary>
		protected internal override void DSRawWriteObject(Stream Stream, long Count, byte[] Metadata, TElCustomDataStorageObject Obj, object Params, TSBDataStorageProgressFunc ProgressFunc) {
			if ((Metadata?.Length ?? 0) != 0) {
				throw new EElOneDriveDataStorageError(SB_ERROR_ONEDRIVE_DSTOR_BAD_PARAMETERS, "Bad parameters");
			}
			string s;
			string url;
			TElJsonObject json;
			if (Obj == null) {
				if ((Params == null) || !(Params is TElOneDriveCreateParams)) {
					throw new EElOneDriveDataStorageError(SB_ERROR_ONEDRIVE_DSTOR_BAD_PARAMETERS, "Bad parameters");
				}
				s = string.Format(":/{0}:/content", (Params as TElOneDriveCreateParams).Name);
				url = DriveItemComposeUrl((Params as TElOneDriveCreateParams).DriveID, (Params as TElOneDriveCreateParams).ObjectID, s);
				SBUtils.__Global.ReleaseString(ref s);
				json = PerformPut(url, Stream, 0, false);
				try {
					if ((FHttpClient.ServerStatusCode != 200) && (FHttpClient.ServerStatusCode != 201)) {
						RaiseServerError(FHttpClient.ServerStatusCode, ref json);
					}
					if ((Params as TElOneDriveCreateParams).ObjectExpected) {
						Obj = new TElOneDriveFile(this, SBStrUtils.__Global.EmptyString);
						try {
							(Obj as TElOneDriveFile).Load(json, false);
							(Params as TElOneDriveCreateParams).CreatedObject = Obj as TElOneDriveFile;
							Obj = null;
						} catch (Exception) {
							FreeAndNil(ref Obj);
						}
					}
				} finally {
					FreeAndNil(ref json);
				}
				return;
			}
			if (Stream == null) {
				return;
			}
			if (!(Obj is TElOneDriveFile)) {
				throw new EElOneDriveDataStorageError(SB_ERROR_ONEDRIVE_DSTOR_WRONG_OBJECT_TYPE, "Wrong object type");
			}
			// ResumeUpload may clear the session, in which case the size test below decides the
			// path again.
			long uploaded = SBStrUtils.__Global.StringIsEmpty((Obj as TElOneDriveFile).FUploadSessionUrl) ? 0L : ResumeUpload(Obj as TElOneDriveFile);
			long total = SBDataStorageUtils.__Global.TryGetStreamSize(Stream);
			if ((Count > 0L) && (total > Count)) {
				total = Count;
			}
			DSStartOperation(TSBDataStorageOperation.dsoWrite);
			if (SBStrUtils.__Global.StringIsEmpty((Obj as TElOneDriveFile).FUploadSessionUrl) && (total <= FChunkedUploadThreshold)) {
				FullUpload(Obj as TElOneDriveFile, Stream, ProgressFunc);
			} else {
				if (Stream is TElProtectedObjectUploadStream) {
					throw new EElOneDriveDataStorageError(SB_ERROR_ONEDRIVE_DSTOR_CANNOT_PROTECT_OBJECT, "Cannot write protected objects in chunked mode.");
				}
				ChunkedUpload(Obj as TElOneDriveFile, Stream, uploaded, total, ProgressFunc);
			}
			DSFinishOperation(TSBDataStorageOperation.dsoWrite);
		}

		/// <summary>
		/// Retained root folders belong to their drive and are not released here.
		/// </summary>
		protected internal override void DSReleaseObject(ref TElCustomDataStorageObject Obj, object Params) {
			if ((Obj is TElOneDriveFolder) && IsRetainedFolder(Obj as TElOneDriveFolder)) {
				return;
			}
			base.DSReleaseObject(ref Obj, Params);
		}

		protected internal override void DSSetSecMetadata(byte[] Metadata, TElCustomDataStorageObject Obj, object Params) {
			throw new EElOneDriveDataStorageError(SB_ERROR_ONEDRIVE_DSTOR_UNSUPPORTED_OPERATION, "Unsupported operation");
		}
	}
}
