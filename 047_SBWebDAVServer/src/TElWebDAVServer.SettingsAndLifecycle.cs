/*
 * Holds the lifecycle and settings side of the WebDAV server. The constructor creates an inner
 * HTTPS server and subscribes to its events. Open registers the standard properties and MIME types
 * before starting that server, and Destroy frees the objects the server owns. The event handlers
 * pass request headers and body bytes to the request pipeline, link an accepted login to an ACL
 * principal, and build 403 need-privileges error bodies. Public helpers create collections,
 * address books and calendars and store vCards through the file system adapter, tagging each new
 * resource with DAV: properties taken from the shared property list.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SBUtils;
using SBWebDAVCommon;
using SBHTTPSServer;
using SBHTTPSCommon;
using SBStrUtils;
using SBCustomFSAdapter;
using SBVCard;
using SBSSLCommon;
using SBCustomCertStorage;
using SBSessionPool;
using SBSSLConstants;
using SBX509;
using SBSSLServer;
using SBStringList;
using SBSRP;
using SBCryptoProv;
using System.IO;
using SBHashFunction;
using static SBUtils.__Global;
using static SBWebDAVServer.__Global;

namespace SBWebDAVServer
{
    public partial class TElWebDAVServer : TSBDisposableBase
    {
        /// <summary>
        /// Handler for the inner server's OnData event. It passes each received body fragment, in
        /// arrival order, to the same IntProcessBodyPart path that ProcessBody uses.
        /// </summary>
        protected internal void DoData(Object Sender, byte[] Buffer)
        {
            IntProcessBodyPart(Buffer);
        }


        /// <summary>
        /// Handler for OnRequestBodyReceived. It signals the end of the request body so the
        /// pipeline can finish the request once the last IntProcessBodyPart call has run.
        /// </summary>
        protected internal void DoRequestBodyReceived(Object Sender, TElHTTPServerRequestParams RequestInfo)
        {
            IntBodyReceived();
        }


        /// <summary>
        /// Sets the status code of the current response. When OnStatusCode is assigned, the handler
        /// gets the proposed code by reference and may change it before it is stored. For example,
        /// a handler can turn a 403 from ReportNeedPrivileges into 404. FCurrentResponse must
        /// already exist when this is called.
        /// </summary>
        protected internal void DoStatusCode(int StatusCode)
        {
            int n;
            n = StatusCode;
            if (FOnStatusCode != null)
                FOnStatusCode(this, ref n,
                    FCurrentRequest, FCurrentResponse);

            FCurrentResponse.StatusCode = n;
        }


        /// <summary>
        /// Runs once the request headers are parsed. For PUT and POST, InitProcessPutReq must
        /// succeed first; if it fails, the error response is sent at once and FSkipData is set
        /// before returning. A request with no Content-Length above zero and no chunked encoding
        /// carries no body, so it is processed and answered here instead of through DoData and
        /// DoRequestBodyReceived.
        /// </summary>
        protected internal void ProcessHeaders(TElHTTPServerRequestParams RequestInfo, ref bool Accepted)
        {
            IntProcessHeaders(RequestInfo, false, ref Accepted);
            if ((FCurrentRequest.Method == TSBHTTPMethod.hmPut || FCurrentRequest.Method == TSBHTTPMethod.hmPost))
                if (!InitProcessPutReq())
                {
                    SendResponse();
                    FSkipData = true;
                    return;
                }

            if ((FCurrentRequest.ContentLength <= 0 && !FCurrentRequest.Chunked))
            {
                ProcessRequest();
                SendResponse();
            }
        }


        /// <summary>
        /// Feeds a whole body from a stream instead of from socket events. ResponseInfo receives a
        /// clone of the current response, so changes the caller makes to it do not reach
        /// FCurrentResponse. The stream is read from its current position in chunks of
        /// FSendBufferSize bytes. A short read trims the buffer so that IntProcessBodyPart never
        /// sees stale bytes. For example, 2.5 MiB with the 1 MiB default gives chunks of 1, 1 and
        /// 0.5 MiB. An empty stream skips IntBodyReceived entirely.
        /// </summary>
        protected internal void ProcessBody(ref TElHTTPServerResponseParams ResponseInfo, Stream Strm)
        {
            byte[] buf;
            buf = null;
            ResponseInfo = FCurrentResponse.Clone() as TElHTTPServerResponseParams;
            if (Strm.Length > 0)
            {
                SetLength(ref buf, FSendBufferSize);
                try
                {
                    while (Strm.Position < Strm.Length)
                    {
                        int n;
                        n = Strm.Read(buf, 0, ((buf != null) ? buf.Length : 0));
                        if (n < ((buf != null) ? buf.Length : 0))
                            SetLength(ref buf, n);

                        IntProcessBodyPart(buf);
                    }
                }
                finally
                {
                    // The buffer is released even if IntProcessBodyPart throws; in that case
                    // IntBodyReceived is not reached.
                    ReleaseArray(ref buf);
                }

                IntBodyReceived();
            }
        }


        protected internal int GetPropertiesCount()
        {
            return FPropList.Count;
        }


        /// <summary>
        /// Handler for the inner server's OnGetUserPassword. Without a user handler nothing happens
        /// and Accept keeps the value the inner server passed in. Only an accepted login stores the
        /// username, which IsAuthorized then relies on. When ACL is active with a principal
        /// backend, the principal is also resolved by that name and used later by the privilege
        /// callbacks.
        /// </summary>
        protected internal void DoOnGetUserPassword(Object Sender, TElHTTPServerRequestParams ReqParams,
            ref string Password, ref bool Accept)
        {
            if (FOnGetUserPassword != null)
            {
                FOnGetUserPassword(Sender, ReqParams, ref Password, ref Accept);
                if (Accept)
                {
                    FUsername = ReqParams.Username;
                    if ((ACLOptions.UseACL && ACLOptions.PrincipalBackend != null))
                        FPrincipal = ACLOptions.PrincipalBackend.FindPrincipalByName(FUsername);
                }
            }
        }


        /// <summary>
        /// Returns false when ACL, the principal backend or the read-current-user-privileges
        /// callback is missing, so callers can tell that no privilege check applies from a check
        /// that ran. Otherwise the callback fills Privileges for the URL and FPrincipal, and true
        /// is returned.
        /// </summary>
        protected internal bool DoGetUserPrivileges(string URL, ref int Privileges)
        {
            if ((ACLOptions.UseACL && ACLOptions.PrincipalBackend != null &&
                ACLOptions.FOnReadCurrentUserPrivileges != null))
            {
                ACLOptions.FOnReadCurrentUserPrivileges(this, URL, FPrincipal, ref Privileges);
                return true;
            }
            else
                return false;
        }


        /// <summary>
        /// Unlike DoGetUserPrivileges, this does not need a callback. With ACL and a principal
        /// backend configured but no OnReadSupportedPrivileges handler, every privilege (wdpAll) is
        /// reported as supported.
        /// </summary>
        protected internal bool DoGetSupportedPrivileges(string URL, ref int Privileges)
        {
            if ((ACLOptions.UseACL && ACLOptions.PrincipalBackend != null))
            {
                if (ACLOptions.FOnReadSupportedPrivileges != null)
                    ACLOptions.FOnReadSupportedPrivileges(this, URL, FPrincipal, ref Privileges);
                else
                    Privileges = wdpAll;

                return true;
            }
            else
                return false;
        }


        /// <summary>
        /// Sets Language to "en" and gives a built-in English text for each known privilege
        /// constant. An unknown value leaves Description as the caller passed it. The optional
        /// OnGetPrivilegeDescription handler runs last, so it can override both the text and the
        /// language.
        /// </summary>
        protected internal void DoGetPrivilegeDescription(short Privilege, ref string Description,
            ref string Language)
        {
            Language = "en";
            if (Privilege == wdpWriteProps)
                Description = "Write properties";
            else if (Privilege == wdpWriteContent)
                Description = "Write resource content";
            else if (Privilege == wdpWriteACL)
                Description = "Write ACL";
            else if (Privilege == wdpBind)
                Description = "Bind";
            else if (Privilege == wdpUnbind)
                Description = "Unbind";
            else if (Privilege == wdpReadACL)
                Description = "Read ACL";
            else if (Privilege == wdpReadCurrUserPrivilegeSet)
                Description = "Read current user privilege set property";
            else if (Privilege == wdpUnlock)
                Description = "Unlock resource";
            else if (Privilege == wdpRead)
                Description = "Read any object";
            else if (Privilege == wdpWrite)
                Description = "Write any object";
            else if (Privilege == wdpAll)
                Description = "Any operation";

            if (ACLOptions.FOnGetPrivilegeDescription != null)
                ACLOptions.FOnGetPrivilegeDescription(this, Privilege, ref Description, ref Language);
        }


        /// <summary>
        /// Linear scan of ACLOptions.FAbstractPrivileges. A null or empty array makes every
        /// privilege non-abstract.
        /// </summary>
        protected internal bool IsPrivilegeAbstract(short Privilege)
        {
            int i;
            bool result;
            result = false;
            for (i = 0; i <= (((ACLOptions.FAbstractPrivileges != null) ? ACLOptions.FAbstractPrivileges.Length : 0) - 1); i++)
                if (ACLOptions.FAbstractPrivileges[i] == Privilege)
                {
                    result = true;
                    return result;
                }

            return result;
        }


        /// <summary>
        /// Replaces FRespXML with a DAV: error body listing one resource and the privilege it
        /// needs, then sets status 403 through DoStatusCode, so an OnStatusCode handler still sees
        /// it. The URL is inserted as given, without XML escaping here.
        /// </summary>
        protected internal void ReportNeedPrivileges(string URL, short Privilege)
        {
            FRespXML = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>" +
                       "<D:error xmlns:D=\"DAV:\">" +
                       "<D:need-privileges>" +
                       "<D:resource><D:href>" + URL + "</D:href>" +
                       "<D:privilege><D:" + PrivilegeToStr(Privilege) + "/></D:privilege>" +
                       "</D:resource>" +
                       "</D:need-privileges></D:error>";
            DoStatusCode(403);
        }


        /// <summary>
        /// Multi-resource form. URLs[i] is paired with Privileges[i], so the two arrays are
        /// expected to line up by index. A null URLs array yields an empty need-privileges element
        /// but still sets 403.
        /// </summary>
        protected internal void ReportNeedPrivileges(string[] URLs, short[] Privileges)
        {
            int i;
            FRespXML = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>" +
                       "<D:error xmlns:D=\"DAV:\">" +
                       "<D:need-privileges>";
            if (URLs != null)
                for (i = 0; i <= URLs.Length - 1; i++)
                    FRespXML += "<D:resource><D:href>" + URLs[i] + "</D:href>" +
                                "<D:privilege><D:" + PrivilegeToStr(Privileges[i]) + "/></D:privilege>" +
                                "</D:resource>";

            FRespXML = FRespXML + "</D:need-privileges></D:error>";
            DoStatusCode(403);
        }


        /// <summary>
        /// Joins the first n path segments into an absolute path with a trailing slash. For
        /// example, Dirs ["a","b","c"] with n = 2 gives "/a/b/", and n = 0 gives "/".
        /// </summary>
        protected internal string CurrentPath(string[] Dirs, int n)
        {
            int i;
            string result;
            result = SBStrUtils.__Global.EmptyString;
            for (i = 0; i <= n - 1; i++)
                result = result + "/" + Dirs[i];

            return result + "/";
        }


        /// <summary>
        /// A request passes if it does not require authentication, or if a non-empty username was
        /// stored by DoOnGetUserPassword. A null FUsername counts as length 0.
        /// </summary>
        protected internal bool IsAuthorized()
        {
            return ((FCurrentRequest.RequireAuth && (FUsername?.Length ?? 0) > 0) || !FCurrentRequest.RequireAuth);
        }


        /// <summary>
        /// The Get and Set pairs below forward directly to the inner HTTPS server, so these values
        /// are kept only there and are not copied into this object.
        /// </summary>
        protected internal bool GetActive()
        {
            return FHTTPSServer.Active;
        }


        protected internal bool GetSSLMode()
        {
            return FHTTPSServer.SSLMode;
        }


        protected internal void SetSSLMode(bool Value)
        {
            FHTTPSServer.SSLMode = Value;
        }


        protected internal short GetSSLVersions()
        {
            return FHTTPSServer.SSLVersions;
        }


        protected internal void SetSSLVersions(short Value)
        {
            FHTTPSServer.SSLVersions = Value;
        }


        protected internal bool GetClientAuthentication()
        {
            return FHTTPSServer.SSLClientAuthentication;
        }


        protected internal void SetClientAuthentication(bool Value)
        {
            FHTTPSServer.SSLClientAuthentication = Value;
        }


        protected internal void SetCertStorage(TElCustomCertStorage Value)
        {
            FHTTPSServer.CertStorage = Value;
        }


        protected internal void SetSSLSessionPool(TElSessionPool Value)
        {
            FHTTPSServer.SSLSessionPool = Value;
        }


        protected internal void SetClientCertStorage(TElCustomCertStorage Value)
        {
            FHTTPSServer.ClientCertStorage = Value;
        }


        protected internal TSBAuthenticationLevel GetAuthenticationLevel()
        {
            return FHTTPSServer.SSLAuthenticationLevel;
        }


        protected internal TElCustomCertStorage GetCertStorage()
        {
            return FHTTPSServer.CertStorage;
        }


        protected internal TElCustomCertStorage GetClientCertStorage()
        {
            return FHTTPSServer.ClientCertStorage;
        }


        protected internal bool GetForceCertificateChain()
        {
            return FHTTPSServer.SSLForceCertificateChain;
        }


        protected internal TElSRPCredentialStore GetSSLSRPCredentialStore()
        {
            return FHTTPSServer.SRPCredentialStore;
        }


        protected internal TElServerSSLExtensions GetSSLExtensions()
        {
            return FHTTPSServer.SSLExtensions;
        }


        protected internal TElCustomSSLExtensions GetSSLPeerExtensions()
        {
            return FHTTPSServer.SSLPeerExtensions;
        }


        protected internal TElSessionPool GetSSLSessionPool()
        {
            return FHTTPSServer.SSLSessionPool;
        }


        protected internal void SetAuthenticationLevel(TSBAuthenticationLevel Value)
        {
            FHTTPSServer.SSLAuthenticationLevel = Value;
        }


        protected internal void SetForceCertificateChain(bool Value)
        {
            FHTTPSServer.SSLForceCertificateChain = Value;
        }


        protected internal void SetSSLSRPCredentialStore(TElSRPCredentialStore Value)
        {
            FHTTPSServer.SRPCredentialStore = Value;
        }


        /// <summary>
        /// Only the reference is stored; Destroy closes FCurrentFile through this adapter but does
        /// not free the adapter itself.
        /// </summary>
        protected internal void SetFileSystemAdapter(TElCustomFileSystemAdapter Value)
        {
            FFSAdapter = Value;
        }


        protected internal void SetGlobalLockList(TElWebDAVCustomLockList Value)
        {
            FGlobalLockList = Value;
        }


        protected internal TElWebDAVProperty GetPropertyByIndex(int Idx)
        {
            return (FPropList[Idx] as TElWebDAVProperty);
        }


        /// <summary>
        /// Sets the defaults and wires the inner server. SendForbiddenAuto is turned off so this
        /// class decides when a 403 is sent, as ReportNeedPrivileges does. FSendBufferSize of
        /// 1048576 is 1 MiB, the chunk size used by ProcessBody. SSL starts disabled. The ACL,
        /// CardDAV and CalDAV option objects are created here and freed in Destroy.
        /// </summary>
        public TElWebDAVServer()
            : base()
        {
            FSendHeaders = true;
            FUsername = SBStrUtils.__Global.EmptyString;
            FData = new MemoryStream();
            FResponse = new MemoryStream();
            FPropList = new ArrayList();
            FHTTPSServer = new TElHTTPSServer();
            FHTTPSServer.SendForbiddenAuto = false;
            FNSMap = new TElWebDAVNamespacePrefixMap(false);
            FMIMETypesMap = new TElStringList();
            FCurrentHash = new TElHashFunction(28932, (TElCustomCryptoProvider)null);
            FSendBufferSize = 1048576;
            FDefaultLockTimeout = 4100000000;
            FAllowInfinity = false;
            FPublishExclusiveLocks = false;
            FPublishSharedLocks = true;
            FResponseContentType = "application/xml";
            FMSCompatible = true;
            FServerName = "WebDAV Server";
            // Each handler below is a method of this class, so all traffic of the inner server
            // goes through this object.
            FHTTPSServer.OnRequestHeadersReceived += DoRequestHeadersReceived;
            FHTTPSServer.OnAfterAuthorization += DoAfterAuthorization;
            FHTTPSServer.OnData += DoData;
            FHTTPSServer.OnRequestBodyReceived += DoRequestBodyReceived;
            FHTTPSServer.OnSend += DoSend;
            FHTTPSServer.OnReceive += DoReceive;
            FHTTPSServer.OnOpenConnection += DoOpenConnection;
            FHTTPSServer.OnCertificateValidate += DoCertificateValidate;
            FHTTPSServer.OnCiphersNegotiated += DoCiphersNegotiated;
            FHTTPSServer.OnSSLError += DoSSLError;
            FHTTPSServer.OnExtensionsReceived += DoExtensionsReceived;
            FHTTPSServer.OnExtensionsPrepared += DoExtensionsPrepared;
            FHTTPSServer.OnKeyNeeded += DoKeyNeeded;
            FHTTPSServer.OnCloseConnection += DoCloseConnection;
            FHTTPSServer.OnRenegotiationStart += DoRenegotiationStart;
            FHTTPSServer.OnCertificateURLs += DoCertificateURLs;
            FHTTPSServer.OnGetSrpDb += DoGetSrpDb;
            FHTTPSServer.OnGetUserPassword += DoOnGetUserPassword;
            FHTTPSServer.SSLMode = false;
            FACLOptions = new TElWebDAVACLOptions();
            FCardDAVOptions = new TElCardDAVOptions();
            FCalDAVOptions = new TElCalDAVOptions();
            FUseWellKnownURIs = true;
        }


        /// <summary>
        /// Frees every owned object through FreeAndNil, which also nulls the field. That includes
        /// every TElWebDAVProperty still in FPropList: properties passed to AddProperty are owned
        /// by the server from then on. A file still open from a request is closed through
        /// FFSAdapter, so the adapter must still be alive when this runs.
        /// </summary>
        public override void Destroy()
        {
            TElWebDAVProperty Prop;
            int i;
            object param;
            param = FHTTPSServer;
            FreeAndNil(ref param);
            FHTTPSServer = (TElHTTPSServer)param;
            param = FData;
            FreeAndNil(ref param);
            FData = (MemoryStream)param;
            param = FResponse;
            FreeAndNil(ref param);
            FResponse = (MemoryStream)param;
            param = FNSMap;
            FreeAndNil(ref param);
            FNSMap = (TElWebDAVNamespacePrefixMap)param;
            param = FMIMETypesMap;
            FreeAndNil(ref param);
            FMIMETypesMap = (TElStringList)param;
            param = FCurrentHash;
            FreeAndNil(ref param);
            FCurrentHash = (TElHashFunction)param;
            ReleaseString(ref FUsername);
            ReleaseString(ref FResponseContentType);
            ReleaseString(ref FServerName);
            ReleaseString(ref FRespXML);
            param = FACLOptions;
            FreeAndNil(ref param);
            FACLOptions = (TElWebDAVACLOptions)param;
            param = FCardDAVOptions;
            FreeAndNil(ref param);
            FCardDAVOptions = (TElCardDAVOptions)param;
            param = FCalDAVOptions;
            FreeAndNil(ref param);
            FCalDAVOptions = (TElCalDAVOptions)param;
            for (i = 0; i <= FPropList.Count - 1; i++)
            {
                Prop = FPropList[i] as TElWebDAVProperty;
                param = Prop;
                FreeAndNil(ref param);
                Prop = (TElWebDAVProperty)param;
            }

            param = FPropList;
            FreeAndNil(ref param);
            FPropList = (ArrayList)param;
            if (FCurrentFile != null)
                FFSAdapter.FileClose(FCurrentFile);

            base.Destroy();
        }


        /// <summary>
        /// The order matters: properties and MIME types are registered before the inner server
        /// starts listening, so the first request can already find them.
        /// </summary>
        public void Open()
        {
            SetupStandardProperties();
            SetupStandardMimeTypes();
            FHTTPSServer.Open();
        }


        public void DataAvailable()
        {
            FHTTPSServer.DataAvailable();
        }


        public void Close(bool Silent)
        {
            FHTTPSServer.Close(Silent);
        }


        /// <summary>
        /// Properties are unique by namespace and name; a duplicate is rejected with false and the
        /// list stays unchanged. On success the namespace is also added to FNSMap so responses can
        /// give it a prefix.
        /// </summary>
        public bool AddProperty(TElWebDAVProperty Prop)
        {
            bool result;
            if ((GetProperty(Prop.NS, Prop.Name) == null))
            {
                FPropList.Add(Prop);
                FNSMap.AddNS(Prop.NS);
                result = true;
            }
            else
                result = false;

            return result;
        }


        /// <summary>
        /// Linear search with exact, case-sensitive string comparison of both NS and Name. Returns
        /// null when no property matches.
        /// </summary>
        public TElWebDAVProperty GetProperty(string NS, string Name)
        {
            TElWebDAVProperty result;
            int i;
            result = null;
            for (i = 0; i <= FPropList.Count - 1; i++)
            {
                if ((FPropList[i] as TElWebDAVProperty).NS == NS && (FPropList[i] as TElWebDAVProperty).Name == Name)
                {
                    result = FPropList[i] as TElWebDAVProperty;
                    return result;
                }
            }

            return result;
        }


        /// <summary>
        /// Removes the property from the list but does not free it, so the caller takes back
        /// ownership; its namespace stays in FNSMap. ArrayList.Remove does not throw for an object
        /// that is not in the list, so that case still returns true.
        /// </summary>
        public bool RemoveProperty(TElWebDAVProperty Prop)
        {
            bool result;
            result = true;
            try
            {
                FPropList.Remove(Prop);
            }
            catch (Exception E)
            {
                if (DefaultExceptionHandler(E))
                    throw;
                else
                    result = false;
            }

            return result;
        }


        /// <summary>
        /// Creates every missing level of the URL like mkdir -p. For example, "/a/b" checks "/a/"
        /// and then "/a/b/". Levels that already exist are skipped untouched. Each new directory
        /// gets content type, language, a random 20-character ETag and a display name. A file
        /// system error code becomes EElWebDAVClientError, and levels created before it stay in
        /// place.
        /// </summary>
        public void CreateCollection(string URL)
        {
            string[] idx;
            TElWebDAVProperty Prop;
            bool b;
            int err;
            string path;
            int i;
            b = false;
            idx = SBStrUtils.__Global.StringSplit(URL, '/', true);
            if (idx != null)
                for (i = 0; i <= idx.Length - 1; i++)
                {
                    path = CurrentPath(idx, i + 1);
                    if (ResourceExists(path, ref b))
                        continue;

                    err = FFSAdapter.DirectoryMake(path);
                    if (err != 0)
                        throw new EElWebDAVClientError(178694, err, "File system error: %s", err);

                    // GetProperty returns null for unregistered properties, so these DAV:
                    // properties must already be in FPropList, as after Open.
                    Prop = GetProperty("DAV:", "getcontenttype");
                    Prop.Write(path, "httpd/unix-directory");
                    Prop = GetProperty("DAV:", "getcontentlanguage");
                    Prop.Write(path, "en");
                    Prop = GetProperty("DAV:", "getetag");
                    Prop.Write(path, SBWebDAVCommon.__Global.GenerateRandomStr(20));
                    Prop = GetProperty("DAV:", "displayname");
                    Prop.Write(path, SBWebDAVCommon.__Global.URLExtractResourceName(path));
                }
        }


        /// <summary>
        /// Same directory creation as CreateCollection. In addition, the final level, and only if
        /// this call created it, is handed to OnSetAsAddressBook with a trailing slash and the
        /// owner. The handler must set b to true, or the method throws. An already existing final
        /// folder is therefore not marked as an address book and gets no description.
        /// </summary>
        public void CreateAddressBook(string URL, string Description, TElWebDAVPrincipal Owner)
        {
            string[] idx;
            TElWebDAVProperty Prop;
            bool b;
            int err;
            string path;
            int i;
            b = false;
            idx = SBStrUtils.__Global.StringSplit(URL, '/', true);
            if (idx != null)
                for (i = 0; i <= idx.Length - 1; i++)
                {
                    path = CurrentPath(idx, i + 1);
                    if (ResourceExists(path, ref b))
                        continue;

                    err = FFSAdapter.DirectoryMake(path);
                    if (err != 0)
                        throw new EElWebDAVClientError(178694, err, "File system error: %s", err);

                    Prop = GetProperty("DAV:", "getcontenttype");
                    Prop.Write(path, "httpd/unix-directory");
                    Prop = GetProperty("DAV:", "getcontentlanguage");
                    Prop.Write(path, "en");
                    Prop = GetProperty("DAV:", "getetag");
                    Prop.Write(path, SBWebDAVCommon.__Global.GenerateRandomStr(20));
                    Prop = GetProperty("DAV:", "displayname");
                    Prop.Write(path, SBWebDAVCommon.__Global.URLExtractResourceName(path));
                    if ((i == ((idx != null) ? idx.Length : 0) - 1 && CardDAVOptions.FOnSetAsAddressBook != null))
                    {
                        CardDAVOptions.FOnSetAsAddressBook(this, SBWebDAVCommon.__Global.URLAddPostfixSlash(path),
                            Owner, ref b);
                        if (!b)
                            throw new EElWebDAVError(178256, "Internal error");

                        // Needs a registered CardDAV addressbook-description property, or
                        // GetProperty returns null.
                        Prop = GetProperty("urn:ietf:params:xml:ns:carddav", "addressbook-description");
                        Prop.Write(path, Description);
                    }
                }
        }


        /// <summary>
        /// Calendar form of CreateAddressBook. Only the final level this call created goes to
        /// OnSetAsCalendar and receives the calendar-description property. A handler that leaves b
        /// false makes the method throw after the directories are made.
        /// </summary>
        public void CreateCalendar(string URL, string Description, TElWebDAVPrincipal Owner)
        {
            string[] idx;
            TElWebDAVProperty Prop;
            bool b;
            int err;
            string path;
            int i;
            b = false;
            idx = SBStrUtils.__Global.StringSplit(URL, '/', true);
            if (idx != null)
                for (i = 0; i <= idx.Length - 1; i++)
                {
                    path = CurrentPath(idx, i + 1);
                    if (ResourceExists(path, ref b))
                        continue;

                    err = FFSAdapter.DirectoryMake(path);
                    if (err != 0)
                        throw new EElWebDAVClientError(178694, err, "File system error: %s", err);

                    Prop = GetProperty("DAV:", "getcontenttype");
                    Prop.Write(path, "httpd/unix-directory");
                    Prop = GetProperty("DAV:", "getcontentlanguage");
                    Prop.Write(path, "en");
                    Prop = GetProperty("DAV:", "getetag");
                    Prop.Write(path, SBWebDAVCommon.__Global.GenerateRandomStr(20));
                    Prop = GetProperty("DAV:", "displayname");
                    Prop.Write(path, SBWebDAVCommon.__Global.URLExtractResourceName(path));
                    if ((i == ((idx != null) ? idx.Length : 0) - 1 && CalDAVOptions.FOnSetAsCalendar != null))
                    {
                        CalDAVOptions.FOnSetAsCalendar(this, SBWebDAVCommon.__Global.URLAddPostfixSlash(path),
                            Owner, ref b);
                        if (!b)
                            throw new EElWebDAVError(178256, "Internal error");

                        Prop = GetProperty("urn:ietf:params:xml:ns:caldav", "calendar-description");
                        Prop.Write(path, Description);
                    }
                }
        }


        /// <summary>
        /// Stores a vCard directly, bypassing HTTP. CardDAV must be enabled. The target is rejected
        /// if it exists and is a directory or a file, and its parent must be listed in
        /// AddressBookURLs or confirmed by OnCheckIfAddressBook. The stream is copied from its
        /// current position in 2048-byte chunks. After the file is closed, content type, language,
        /// display name and a fresh ETag are written.
        /// </summary>
        public void PutVCard(string URL, Stream Strm)
        {
            string parent;
            bool b;
            bool res;
            bool ad;
            TElWebDAVProperty Prop;
            object f;
            int err;
            byte[] buf;
            int br, bw;
            buf = null;
            bw = 0;
            ad = false;
            f = null;
            if (!CardDAVOptions.UseCardDAV)
                throw new EElWebDAVError(178256, "Internal error");

            res = ResourceExists(URL, ref ad);
            // ResourceExists reports whether the resource is a directory through ad. An existing
            // directory is always rejected; an existing non-directory is rejected when
            // ResourceType says it is a file.
            if (res && (!ad ? ResourceType(URL) == TSBFileType.ftFile : true))
                throw new EElWebDAVError(178693, "Resource already exists or is protected");

            parent = SBWebDAVCommon.__Global.URLExtractParent(URL);
            // The parent is looked up as returned by URLExtractParent, so its form (for example a
            // trailing slash) must match the entries in AddressBookURLs for the list check to
            // succeed; otherwise only the callback can accept it.
            b = CardDAVOptions.AddressBookURLs.IndexOf(parent) >= 0;
            if ((!b && CardDAVOptions.FOnCheckIfAddressBook != null))
                CardDAVOptions.FOnCheckIfAddressBook(this, parent, ref b);

            ReleaseString(ref parent);
            if (!b)
                throw new EElWebDAVError(178693, "Resource already exists or is protected");

            err = FFSAdapter.FileOpen(URL, 6, TSBFileShareMode.smDenyWrite, ref f);
            if (err != 0)
                throw new EElWebDAVClientError(178694, err, "File system error: %s", err);

            try
            {
                SetLength(ref buf, 2048);
                do
                {
                    br = Strm.Read(buf, 0, ((buf != null) ? buf.Length : 0));
                    if (br > 0)
                    {
                        err = FFSAdapter.FileWrite(f, buf, 0, br, ref bw);
                        if ((err != br || bw != 0))
                            throw new EElWebDAVClientError(178694, bw,
                                "File system error: %s", bw);
                    }
                } while (br > 0);
            }
            finally
            {
                // The file is closed even if a write fails; in that case the properties below are
                // not written.
                FFSAdapter.FileClose(f);
            }

            Prop = GetProperty("DAV:", "getcontenttype");
            Prop.Write(URL, "text/vcard");
            Prop = GetProperty("DAV:", "getcontentlanguage");
            Prop.Write(URL, "en");
            Prop = GetProperty("DAV:", "displayname");
            Prop.Write(URL, SBWebDAVCommon.__Global.URLExtractResourceName(URL));
            Prop = GetProperty("DAV:", "getetag");
            Prop.Write(URL, SBWebDAVCommon.__Global.GenerateRandomStr(20));
        }


        /// <summary>
        /// Serializes the vCard into memory, rewinds so the copy starts at byte 0, and stores it
        /// through the stream overload.
        /// </summary>
        public void PutVCard(string URL, TElVCard VCard)
        {
            MemoryStream strm;
            strm = new MemoryStream();
            try
            {
                VCard.SaveToStream(strm);
                strm.Position = 0;
                PutVCard(URL, strm);
            }
            finally
            {
                object param;
                param = strm;
                FreeAndNil(ref param);
                strm = (MemoryStream)param;
            }
        }


        /// <summary>
        /// Opens the file read-only and shared for reading; a missing file raises the FileStream
        /// exception before any WebDAV check runs.
        /// </summary>
        public void PutVCard(string URL, string FileName)
        {
            FileStream strm;
            strm = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            try
            {
                PutVCard(URL, strm);
            }
            finally
            {
                object param;
                param = strm;
                FreeAndNil(ref param);
                strm = (FileStream)param;
            }
        }


        public void AddCertTypeHandler(TElSSLCertificateTypeHandler Handler)
        {
            FHTTPSServer.AddCertTypeHandler(Handler);
        }


        public void RemoveCertTypeHandler(TElSSLCertificateTypeHandler Handler)
        {
            FHTTPSServer.RemoveCertTypeHandler(Handler);
        }


        public TElSSLCertificateTypeHandler GetCertTypeHandler(TElSSLCertificateType CertType)
        {
            return FHTTPSServer.GetCertTypeHandler(CertType);
        }


        /// <summary>
        /// The returned list is the live map, not a copy; Open fills it through
        /// SetupStandardMimeTypes.
        /// </summary>
        public TElStringList MIMETypesMap
        {
            get
            {
                return FMIMETypesMap;
            }
        }


        /// <summary>
        /// Exposed under the name Properties for languages without C# indexers. The index goes
        /// straight to the ArrayList, so it must be between 0 and PropertiesCount - 1.
        /// </summary>
        [IndexerName("Properties")]
        public TElWebDAVProperty this[int Index]
        {
            get
            {
                return GetPropertyByIndex(Index);
            }
        }


        public int PropertiesCount
        {
            get
            {
                return GetPropertiesCount();
            }
        }


        public Object Tag
        {
            get
            {
                return FTag;
            }
            set
            {
                FTag = value;
            }
        }


        /// <summary>
        /// Direct access to the inner HTTPS server, for settings this class does not forward.
        /// </summary>
        public TElHTTPSServer Control
        {
            get
            {
                return FHTTPSServer;
            }
        }


        public TElWebDAVACLOptions ACLOptions
        {
            get
            {
                return FACLOptions;
            }
        }


        public TElCardDAVOptions CardDAVOptions
        {
            get
            {
                return FCardDAVOptions;
            }
        }


        public TElCalDAVOptions CalDAVOptions
        {
            get
            {
                return FCalDAVOptions;
            }
        }


        /// <summary>
        /// Read-only here; it changes only through Open and Close.
        /// </summary>
        public bool Active
        {
            get
            {
                return GetActive();
            }
        }


        public bool SSLMode
        {
            get
            {
                return GetSSLMode();
            }
            set
            {
                SetSSLMode(value);
            }
        }


        public bool SSLClientAuthentication
        {
            get
            {
                return GetClientAuthentication();
            }
            set
            {
                SetClientAuthentication(value);
            }
        }


        public TSBAuthenticationLevel SSLAuthenticationLevel
        {
            get
            {
                return GetAuthenticationLevel();
            }
            set
            {
                SetAuthenticationLevel(value);
            }
        }


        public bool SSLForceCertificateChain
        {
            get
            {
                return GetForceCertificateChain();
            }
            set
            {
                SetForceCertificateChain(value);
            }
        }


        public TElCustomCertStorage CertStorage
        {
            get
            {
                return GetCertStorage();
            }
            set
            {
                SetCertStorage(value);
            }
        }


        public TElSessionPool SSLSessionPool
        {
            get
            {
                return GetSSLSessionPool();
            }
            set
            {
                SetSSLSessionPool(value);
            }
        }


        public TElCustomCertStorage ClientCertStorage
        {
            get
            {
                return GetClientCertStorage();
            }
            set
            {
                SetClientCertStorage(value);
            }
        }


        public short SSLVersions
        {
            get
            {
                return GetSSLVersions();
            }
            set
            {
                SetSSLVersions(value);
            }
        }


        /// <summary>
        /// The extension objects belong to the inner HTTPS server; only the getter is forwarded.
        /// </summary>
        public TElServerSSLExtensions SSLExtensions
        {
            get
            {
                return GetSSLExtensions();
            }
        }


        public TElCustomSSLExtensions SSLPeerExtensions
        {
            get
            {
                return GetSSLPeerExtensions();
            }
        }


        public TElSRPCredentialStore SSLSRPCredentialStore
        {
            get
            {
                return GetSSLSRPCredentialStore();
            }
            set
            {
                SetSSLSRPCredentialStore(value);
            }
        }
    }
}
