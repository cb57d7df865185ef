using System;
using System.IO;
using System.Collections;

using SBDataStorage;
using SBJSON;
using SBOAuth2;

namespace SBDropboxDataStorage
{
    using SBUtils = global::SBUtils.__Global;
    using SBStrUtils = global::SBStrUtils.__Global;
    using SBEncoding = global::SBEncoding.__Global;
    using SBStreams = global::SBStreams.__Global;

    public partial class TElDropboxDataStorage : TElCustomDataStorage
    {
        private static void FreeObject<T>(ref T Obj) where T : class
        {
            // FreeAndNil takes a ref object, so the reference passes through a local and back.
            // Afterwards Obj is null, for any reference type T.
            object o = Obj;
            SBUtils.FreeAndNil(ref o);
            Obj = (T) o;
        }

        /// <summary>
        /// Tells whether a path names a separately stored metadata file. In embedded mode no such
        /// file exists, so the answer is always false. An unknown location value throws.
        /// </summary>
        protected internal bool IsMetadataObject(string Path)
        {
            string buf;

            if (FEmbeddedMetadataMode)
            {
                return false;
            }

            switch (FMetadataLocation)
            {
                case TSBDropboxMetadataLocation.dmlSameDir:
                    // In same-directory mode metadata files are recognised by extension alone. The
                    // extension of Path, with its dot, must equal "." plus FMetadataExtension.
                    return SBUtils.CompareStr(SBStrUtils.SBExtractFileExt(Path), "." + FMetadataExtension) == 0;

                case TSBDropboxMetadataLocation.dmlMetadataSubdir:
                    // The parent folder is canonicalized, its last character (the trailing
                    // separator) is dropped, and its last component is compared with
                    // FMetadataDirName. For example, a canonical folder '/docs/meta/' becomes
                    // '/docs/meta' and then 'meta'.
                    buf = CanonicalizeFolderPath(SBStrUtils.SBExtractFilePath(Path));
                    SBUtils.SetLength(ref buf, (((buf != null) ? buf.Length : 0) - 1));
                    buf = SBStrUtils.SBExtractFileName(buf);
                    return SBUtils.CompareStr(buf, FMetadataDirName) == 0;

                case TSBDropboxMetadataLocation.dmlMetadataDir:
                    // Only paths under the top-level metadata folder match, because the prefix
                    // must sit at index 0. A folder of the same name deeper down does not count.
                    buf = "/" + FMetadataDirName + "/";
                    return SBStrUtils.StringIndexOf(Path, buf) == 0;

                default:
                    throw new EElDropboxDataStorageError("Unsupported metadata location");
            }
        }

        /// <summary>
        /// Tells whether a folder path is a metadata folder. In subdirectory mode any folder whose
        /// last component is FMetadataDirName matches, at any depth. In top-level mode the folder
        /// itself and everything under it match. Same-directory and embedded modes never match.
        /// </summary>
        protected internal bool IsMetadataDirectory(string Path)
        {
            string s, r, t;
            bool res;

            if (FEmbeddedMetadataMode)
                return false;

            if (FMetadataLocation == TSBDropboxMetadataLocation.dmlMetadataSubdir)
            {
                s = CanonicalizeFolderPath(Path);
                r = "/" + FMetadataDirName + "/";

                // A path shorter than the "/name/" suffix cannot end with it. t is left empty,
                // which never equals r.
                if (((r != null) ? r.Length : 0) > ((s != null) ? s.Length : 0))
                {
                    t = "";
                }
                else
                {
                    // Takes the tail of s as long as r. For example, s = '/docs/meta/' (11 chars)
                    // and r = '/meta/' (6 chars) give the tail from index 5, '/meta/', which
                    // matches.
                    t = SBStrUtils.StringSubstring(s, (((s != null) ? s.Length : 0) - ((r != null) ? r.Length : 0)) + 0);
                }

                return SBUtils.CompareStr(r, t) == 0;
            }
            else if (FMetadataLocation == TSBDropboxMetadataLocation.dmlMetadataDir)
            {
                s = CanonicalizeFolderPath(Path);
                r = "/" + FMetadataDirName + "/";

                res = SBStrUtils.StringStartsWith(s, r);
                SBUtils.ReleaseString(ref s);
                SBUtils.ReleaseString(ref r);
                return res;
            }

            return false;
        }

        /// <summary>
        /// Sets FSecured on each listed file or deleted entry whose metadata file, at the path from
        /// ConstructMetadataPath, is present. It also hides metadata objects when
        /// FHideMetadataObjects is set. Passthrough and embedded modes leave the list untouched. A
        /// null MDObjList also returns early, even in same-directory mode, where that list is never
        /// read.
        /// </summary>
        protected internal void CombineObjectsWithMetadata(
            TElDataStorageObjectList ObjList,
            TElDataStorageObjectList MDObjList)
        {
            int i, j, n, m;
            bool hasMetadataFile;
            string p, metadataPath, metadataFilePath;
            ArrayList metadataObjList;

            if (FPassthroughMode || FEmbeddedMetadataMode)
            {
                return;
            }

            if (MDObjList == null)
            {
                return;
            }

            // metadataObjList only borrows items from ObjList and MDObjList. Only the list itself
            // is released.
            metadataObjList = new ArrayList();
            try
            {
                // In same-directory mode the metadata files come from ObjList itself. Each is
                // recorded before it may be hidden, so matching below still sees it.
                if (FMetadataLocation == TSBDropboxMetadataLocation.dmlSameDir)
                {
                    i = 0;
                    while (i < ObjList.Count)
                    {
                        if ((ObjList[i] is TElDropboxDataStorageFile) &&
                            (((TElDropboxDataStorageFile) ObjList[i]).IsMetadataObject()))
                        {
                            metadataObjList.Add(ObjList[i]);
                            // i is not advanced after HideInList. That call must take the item out
                            // of ObjList, or this loop never ends.
                            if (FHideMetadataObjects)
                            {
                                ((TElDropboxDataStorageFile) ObjList[i]).HideInList(ObjList);
                            }
                            else
                            {
                                i++;
                            }
                        }
                        else
                        {
                            i++;
                        }
                    }
                }
                else if (((FMetadataLocation == TSBDropboxMetadataLocation.dmlMetadataSubdir) ||
                          (FMetadataLocation == TSBDropboxMetadataLocation.dmlMetadataDir)) && FHideMetadataObjects)
                {
                    if (FHideMetadataObjects)
                    {
                        i = 0;
                        // Same rule as above: the index stays put after a folder is hidden.
                        while (i < ObjList.Count)
                        {
                            if ((ObjList[i] is TElDropboxDataStorageFolder) &&
                                ((TElDropboxDataStorageFolder) ObjList[i]).IsMetadataDirectory())
                            {
                                ((TElDropboxDataStorageFolder) ObjList[i]).HideInList(ObjList);
                            }
                            else
                            {
                                i++;
                            }
                        }
                    }

                    // Files and deleted entries from MDObjList become candidates, and folders are
                    // skipped. Matching is by path alone, so a deleted entry at the metadata path
                    // also counts.
                    j = MDObjList.Count - 1;
                    for (i = 0; i <= j; i++)
                    {
                        if ((MDObjList[i] is TElDropboxDataStorageFile) ||
                            (MDObjList[i] is TElDropboxDataStorageDeletedObject))
                        {
                            metadataObjList.Add(MDObjList[i]);
                        }
                    }
                }

                // The count is taken after hiding, so hidden objects keep their FSecured as it
                // was. Every remaining item has FSecured overwritten, folders always with false.
                // Every item must be a TElDropboxDataStorageObject or the cast throws.
                n = ObjList.Count - 1;
                for (i = 0; i <= n; i++)
                {
                    hasMetadataFile = false;

                    if ((ObjList[i] is TElDropboxDataStorageFile) ||
                        (ObjList[i] is TElDropboxDataStorageDeletedObject))
                    {
                        if (ObjList[i] is TElDropboxDataStorageFile)
                        {
                            p = ((TElDropboxDataStorageFile) ObjList[i]).PathLower;
                        }
                        else if (ObjList[i] is TElDropboxDataStorageDeletedObject)
                        {
                            p = ((TElDropboxDataStorageDeletedObject) ObjList[i]).PathLower;
                        }
                        else
                        {
                            p = "";
                        }

                        // The comparison is exact against PathLower, so a match needs
                        // ConstructMetadataPath to keep the lowercase form of p. The search is
                        // linear, giving items times candidates comparisons.
                        metadataPath = ConstructMetadataPath(p);

                        m = metadataObjList.Count - 1;
                        for (j = 0; j <= m; j++)
                        {
                            if (metadataObjList[j] is TElDropboxDataStorageFile)
                            {
                                metadataFilePath = ((TElDropboxDataStorageFile) metadataObjList[j]).PathLower;
                            }
                            else if (metadataObjList[j] is TElDropboxDataStorageDeletedObject)
                            {
                                metadataFilePath = ((TElDropboxDataStorageDeletedObject) metadataObjList[j]).PathLower;
                            }
                            else
                            {
                                metadataFilePath = "";
                            }

                            if (SBUtils.CompareStr(metadataFilePath, metadataPath) == 0)
                            {
                                hasMetadataFile = true;
                                break;
                            }
                        }
                    }

                    ((TElDropboxDataStorageObject) ObjList[i]).FSecured = hasMetadataFile;
                }
            }
            finally
            {
                FreeObject(ref metadataObjList);
            }
        }

        public TElDropboxDataStorage()
        {
            // Metadata is embedded by default, so the separate-file checks return false until this
            // is changed.
            EmbeddedMetadataMode = true;
            FAccessToken = SBStrUtils.EmptyString;
            FAccessTokenExpiresAt = SBUtils.EmptyDateTime();
            FAccountInfo = null;
            FClientID = SBStrUtils.EmptyString;
            FClientSecret = SBStrUtils.EmptyString;
            FHttpClient = null;
            FHttpOutput = null;
            FRedirectUrl = SBStrUtils.EmptyString;
            FSpaceAllocated = 0;
            FSpaceUsed = 0;
            FSpaceUsedByTeam = 0;

            // Chunked upload uses a threshold of 150 MiB (150 × 1,048,576 = 157,286,400 bytes) and
            // a chunk size of 4 MiB (4 × 1,048,576 = 4,194,304 bytes).
            FChunkedUploadThreshold = 157286400;
            FChunkedUploadChunkSize = 4194304;
            FAsyncOperationTimeout = 60000;
            FPickMetadataOnList = true;
            FHideMetadataObjects = true;
            FOverwrite = true;
        }

        public override void Destroy()
        {
            // CloseSession still uses FHttpClient, so it must run before the client reference is
            // dropped.
            CloseSession();
            SBUtils.ReleaseString(ref FClientID);
            SBUtils.ReleaseString(ref FClientSecret);
            FHttpClient = null;
            SBUtils.ReleaseString(ref FRedirectUrl);

            base.Destroy();
        }

        /// <summary>
        /// Starts OAuth2 authorization.
        /// </summary>
        /// <returns>URL to be queried by used using external browser window</returns>
        public string StartAuthorization()
        {
            TElOAuth2Request request;
            string res = SBStrUtils.EmptyString;

            // Any flow left from an earlier call is discarded, so its code can no longer be
            // completed.
            FreeObject(ref FOAuth);
            CheckTransport();
            FHttpClient.MaxRedirections = 3;
            FHttpClient.KeepAlivePolicy = SBHTTPSClient.TSBHTTPKeepAlivePolicy.kapPreferKeepAlive;
            FHttpClient.HTTPVersion = SBHTTPSConstants.TSBHTTPVersion.hvHTTP11;
            // A stored token is reused when it is non-empty and either has no expiry recorded or
            // has not yet expired. RefreshSpaceUsage doubles as a live check of it. On success the
            // empty string is returned, meaning no browser step is needed.
            if ((!SBStrUtils.StringIsEmpty(FAccessToken)) &&
                (SBUtils.IsEmptyDateTime(FAccessTokenExpiresAt) ||
                 SBUtils.DateTimeBefore(SBUtils.DateTimeUtcNow(), FAccessTokenExpiresAt)))
            {
                FHttpClient.RequestParameters.Password = FAccessToken;
                FHttpClient.UseOAuth2 = true;
                try
                {
                    RefreshSpaceUsage();
                    return res;
                }
                catch (EElDropboxServerError)
                {
                    SBUtils.ReleaseString(ref FAccessToken);
                    FAccessTokenExpiresAt = SBUtils.EmptyDateTime();
                }
            }

            // The bearer token is cleared so the authorization flow runs without stale
            // credentials.
            FHttpClient.UseOAuth2 = false;
            FHttpClient.RequestParameters.Password = SBStrUtils.EmptyString;

            FOAuth = new TElOAuth2Client();
            FOAuth.AuthURL = "https://www.dropbox.com/oauth2/authorize";
            FOAuth.ClientID = FClientID;
            FOAuth.ClientSecret = FClientSecret;
            FOAuth.GrantType = TSBOAuth2GrantType.oauthAuthorizationCode;
            if (SBStrUtils.StringIsEmpty(FRedirectUrl))
            {
                // Without a configured redirect URL, the service's own redirect receiver is used.
                FOAuth.RedirectURL = "https://www.dropbox.com/1/oauth2/redirect_receiver";
            }
            else
            {
                FOAuth.RedirectURL = FRedirectUrl;
            }
            FOAuth.TokenURL = "https://api.dropboxapi.com/oauth2/token";
            FOAuth.UseClientParams = false;
            request = FOAuth.Start();
            res = request.URL;
            // Only the URL string is kept; the request object is freed here.
            FreeObject(ref request);

            return res;
        }

        /// <summary>
        /// Completes OAuth2 authorization.
        /// </summary>
        /// <param name="AuthorizationCode">Authorization code received by redirect URL</param>
        public void CompleteAuthorization(string AuthorizationCode)
        {
            SBStringList.TElStringList headers;
            TElOAuth2Request request = null;
            byte[] body = null;

            // Only StartAuthorization creates FOAuth, and it skips that step when a stored token
            // still works and it returns an empty URL. Calling this method after such a return
            // throws here.
            if (FOAuth == null)
            {
                throw new EElDropboxDataStorageError(129056,
                    "Authorization has not been started; call StartAuthorization method first");
            }

            if (SBStrUtils.StringIsEmpty(AuthorizationCode))
            {
                throw new EElDropboxDataStorageError(129058,
                    "Authorization code could not be empty");
            }

            CheckTransport();
            try
            {
                headers = new SBStringList.TElStringList();
                try
                {
                    // The browser redirect is replayed to the OAuth2 client as a GET request line
                    // with the code in the query, as if the browser had reached the redirect URL.
                    // The code is URL-encoded so characters such as '&' or spaces cannot break the
                    // query.
                    headers.Add("GET /?code=" + SBEncoding.URLEncode(AuthorizationCode) + " HTTP/1.1");
                    request = FOAuth.Process(headers, SBUtils.EmptyArray());
                }
                finally
                {
                    FreeObject(ref headers);
                }

                // The token request's headers apply only to this POST and are cleared after it so
                // they are not sent with later requests.
                FHttpClient.RequestParameters.CustomHeaders.Assign(request.Header);
                FHttpClient.Post(request.URL, request.Body);
                FHttpClient.RequestParameters.CustomHeaders.Clear();

                if (FHttpClient.ServerStatusCode != 200)
                {
                    throw new EElDropboxDataStorageError(129029,
                        "HTTP request failed with code {0}, message is {1}", FHttpClient.ServerStatusCode,
                        FHttpClient.ServerReasonPhrase);
                }

                // The response body is copied out of the shared output stream, which is then
                // cleared so the next request starts with it empty.
                SBUtils.SetLength(ref body, (int) SBStreams.StreamSize(FHttpOutput));
                if (((body != null) ? body.Length : 0) > 0)
                {
                    FHttpOutput.Position = 0;
                    SBStreams.StreamRead(FHttpOutput, ref body, 0, ((body != null) ? body.Length : 0));
                    SBStreams.StreamClear(FHttpOutput);
                }

                FreeObject(ref request);
                // The token response is fed back to the OAuth2 client. A null result means the
                // exchange has finished and the token is set. Any further request it asks for is
                // treated as failure.
                request = FOAuth.Process(FHttpClient.ResponseHeaders, body);
                if (request != null)
                {
                    throw new EElDropboxDataStorageError(129052, "Authorization failed");
                }

                SBUtils.ReleaseArray(ref body);
            }
            finally
            {
                FreeObject(ref request);
            }

            // Token and expiry are taken before FOAuth is freed. RefreshSpaceUsage then confirms
            // the token and loads the usage figures.
            FAccessToken = FOAuth.AccessToken;
            FAccessTokenExpiresAt = FOAuth.ExpiresAt;
            FHttpClient.RequestParameters.Password = FAccessToken;
            FHttpClient.UseOAuth2 = true;
            FreeObject(ref FOAuth);
            RefreshSpaceUsage();
        }

        /// <summary>
        /// Cancels the authorisation process of the current session.
        /// </summary>
        public void CancelAuthorization()
        {
            // The token is revoked on the server only if one is held. CloseSession runs whether or
            // not a token was held.
            if (!SBStrUtils.StringIsEmpty(FAccessToken))
            {
                PerformPost("https://api.dropboxapi.com/2/auth/token/revoke", null, SBStrUtils.EmptyString, 0, true);
                SBUtils.ReleaseString(ref FAccessToken);
                FAccessTokenExpiresAt = SBUtils.EmptyDateTime();
            }

            CloseSession();
        }

        /// <summary>
        /// Closes the current session terminating all the currently running operations.
        /// </summary>
        public void CloseSession()
        {
            if (FHttpClient != null)
            {
                // OutputStream is detached before FHttpOutput is freed below, so the client never
                // holds a freed stream.
                FHttpClient.OutputStream = null;
                FHttpClient.Close(false);
            }

            // The access token is kept, so a later StartAuthorization can reuse it without a
            // browser step.
            FreeObject(ref FOAuth);
            FreeObject(ref FHttpOutput);
            FreeObject(ref FAccountInfo);
            // Usage figures read 0 until the next RefreshSpaceUsage.
            FSpaceAllocated = 0;
            FSpaceUsed = 0;
            FSpaceUsedByTeam = 0;
        }

        /// <summary>
        /// Retrieves the account information for a given account.
        /// </summary>
        /// <param name="AccountID">Account identifier to request the information for</param>
        public TElDropboxAccountInfo RequestAccountInfo(string AccountID)
        {
            return UsersGetAccount(AccountID, null);
        }

        /// <summary>
        /// Retrieves information about multiple user accounts.
        /// </summary>
        /// <param name="AccountIDs">IDs to request the information for</param>
        /// <param name="AccountInfos">Requested account infos</param>
        public void RequestAccountInfos(SBStringList.TElStringList AccountIDs, ArrayList AccountInfos)
        {
            UsersGetAccountBatch(AccountIDs, AccountInfos);
        }

        /// <summary>
        /// Updates the space usage parameters from the server.
        /// </summary>
        public void RefreshSpaceUsage()
        {
            TElJsonEntity resp = PerformPost("https://api.dropboxapi.com/2/users/get_space_usage", null, SBStrUtils.EmptyString,
                200, false);
            TElJsonObject alloc;

            if (!(resp is TElJsonObject))
            {
                throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
            }

            try
            {
                FSpaceUsed = ((TElJsonObject) resp).GetIntegerValue("used");
                alloc = ((TElJsonObject) resp).GetObject("allocation");
                FSpaceAllocated = alloc.GetIntegerValue("allocated");
                // The team figure defaults to 0 when the allocation has no "used" field. The other
                // two values are read without a default.
                FSpaceUsedByTeam = alloc.GetIntegerValue("used", 0);
            }
            finally
            {
                // Only resp is freed. alloc is reached through it and is not freed on its own.
                FreeObject(ref resp);
            }
        }

        /// <summary>
        /// Acquires an object (file or folder) of a given path.
        /// </summary>
        /// <param name="Path">Object path</param>
        public TElDropboxDataStorageFileSystemObject AcquireObject(string Path)
        {
            return AcquireObject(Path, TSBDropboxDataStorageIdentifierType.ditPath, false, false, false);
        }

        /// <summary>
        /// Acquires an object (file only) of a given path at a given revision,
        /// or a folder if revision is not specified.
        /// </summary>
        /// <param name="Path">Object path if <paramref name="Rev"/> is empty
        /// or a file path if <paramref name="Rev"/> is not empty</param>
        /// <param name="Rev">Revision number or empty</param>
        public TElDropboxDataStorageFileSystemObject AcquireObject(string Path, string Rev)
        {
            // A non-empty Rev takes precedence and Path is then ignored. A null Rev counts as
            // empty.
            if (((Rev != null) ? Rev.Length : 0) > 0)
            {
                return AcquireObject(Rev, TSBDropboxDataStorageIdentifierType.ditRevision, false, false, false);
            }
            else
            {
                return AcquireObject(Path, TSBDropboxDataStorageIdentifierType.ditPath, false, false, false);
            }
        }

        /// <summary>
        /// This operation retrieves all the meta-data for a file or folder .
        /// </summary>
        /// <param name="Identifier">String value of the appropriate field for <paramref name="IdentifierType"/> 
        /// to identify the file or folder object to retrieve</param>
        /// <param name="IdentifierType">Type of identifier the value in <paramref name="Identifier"/> holds</param>
        /// <param name="IncludeMediaInfo">If true, FileMetadata.media_info is set for photo and video</param>
        /// <param name="IncludeDeleted">If true, DeletedMetadata will be returned for deleted file or folder</param>
        /// <param name="IncludeHasExplicitSharedMembers">If true, the results will include a flag for each file 
        /// indicating whether or not that file has any explicit members</param>
        public TElDropboxDataStorageFileSystemObject AcquireObject(string Identifier,
            TSBDropboxDataStorageIdentifierType IdentifierType,
            bool IncludeMediaInfo, bool IncludeDeleted, bool IncludeHasExplicitSharedMembers)
        {
            TElDropboxAcquireParams acquirePars = new TElDropboxAcquireParams(
                Identifier, IdentifierType,
                IncludeMediaInfo, IncludeDeleted, IncludeHasExplicitSharedMembers,
                null);
            try
            {
                // The caller owns the returned object. The parameter block is freed either way.
                return (TElDropboxDataStorageFileSystemObject) DSAcquireObject(acquirePars);
            }
            finally
            {
                FreeObject(ref acquirePars);
            }
        }

        /// <summary>
        /// Enumerates all the object in a specific directory.
        /// </summary>
        /// <param name="Path">Directory path</param>
        /// <param name="Objects">Objects populated by this method</param>
        public void List(string Path, TElDataStorageObjectList Objects)
        {
            TElDropboxListParams listPars = new TElDropboxListParams(Path, TSBDropboxDataStorageIdentifierType.ditPath,
                false, -1, false, false, false, null);
            try
            {
                DSList(listPars, Objects);
            }
            finally
            {
                FreeObject(ref listPars);
            }
        }

        /// <summary>
        /// Enumerates all the object in a specific directory.
        /// </summary>
        /// <param name="Dir">Directory object</param>
        /// <param name="Objects">Objects populated by this method</param>
        public void List(TElDropboxDataStorageFolder Dir, TElDataStorageObjectList Objects)
        {
            List(Dir.FPathLower, Objects);
        }

        /// <summary>
        /// Creates a file at a given Path.
        /// </summary>
        public TElDropboxDataStorageFileSystemObject CreateObject(string Path)
        {
            return CreateObject(Path, null);
        }

        /// <summary>
        /// Creates a file or folder at a given Path.
        /// </summary>
        public TElDropboxDataStorageFileSystemObject CreateObject(string Path, bool Folder, bool AutoRename)
        {
            if (Folder)
            {
                return FilesCreateFolder(Path, AutoRename);
            }
            else
            {
                return CreateObject(Path, null);
            }
        }

        /// <summary>
        /// Creates a file at a given Path uploading file contents using a security handler if applicable.
        /// </summary>
        /// <param name="Path">File path in the cloud</param>
        /// <param name="Handler">Security handler that will receive the object meta attributes
        /// and be able to either modify object's contents before uploading it or return alternative 
        /// streams to read object data from and write object data to</param>
        public TElDropboxDataStorageFileSystemObject CreateObject(string Path, TElCustomDataStorageSecurityHandler Handler)
        {
            // The file is created by uploading an empty stream and is then read back to return its
            // wrapper. With Overwrite set, which is the default, an existing file at Path is
            // replaced by empty content.
            MemoryStream buf = new MemoryStream();
            try
            {
                WriteObject(Path, buf, Handler);
                return AcquireObject(Path);
            }
            finally
            {
                FreeObject(ref buf);
            }
        }

        /// <summary>
        /// Creates a folder at a given path.
        /// </summary>
        /// <param name="Path">Folder path</param>
        public TElDropboxDataStorageFolder CreateFolder(string Path)
        {
            return (TElDropboxDataStorageFolder) CreateObject(Path, true, false);
        }

        /// <summary>
        /// Creates a folder at a given path.
        /// </summary>
        /// <param name="Path">Folder path</param>
        public TElDropboxDataStorageFolder CreateFolder(string Path, bool AutoRename)
        {
            return (TElDropboxDataStorageFolder) CreateObject(Path, true, AutoRename);
        }

        /// <summary>
        /// Deletes an object of a given path.
        /// (It can be later recovered from the Dropbox backup).
        /// </summary>
        /// <param name="Path">Object path</param>
        public void DeleteObject(string Path)
        {
            TElDropboxDataStorageFileSystemObject md = FilesDelete(Path);
            FreeObject(ref md);
        }

        /// <summary>
        /// Deletes a specified object including all its children.
        /// Sets TElDropboxDataStorageFileSystemObject to nil. (It can be later recovered from the Dropbox backup).
        /// </summary>
        /// <param name="Obj">Object to delete</param>
        public new void DeleteObject(ref TElDropboxDataStorageFileSystemObject Obj)
        {
            string path;

            // A null Obj matches no branch and throws. Obj is freed and set to null only after the
            // delete succeeds. If the delete throws, Obj stays as it was.
            if (Obj is TElDropboxDataStorageFolder)
            {
                path = ((TElDropboxDataStorageFolder) Obj).PathLower;
            }
            else if (Obj is TElDropboxDataStorageFile)
            {
                path = ((TElDropboxDataStorageFile) Obj).PathLower;
            }
            else if (Obj is TElDropboxDataStorageDeletedObject)
            {
                path = ((TElDropboxDataStorageDeletedObject) Obj).PathLower;
            }
            else
            {
                throw new EElDropboxDataStorageError(129047, "Unsupported operation");
            }

            DeleteObject(path);
            FreeObject(ref Obj);
        }

        /// <summary>
        /// Delete multiple files or folders in one operation.
        /// The deletion runs as an asynchronous job whose identifier is returned in AsyncJobID.
        /// </summary>
        /// <param name="Paths">Paths to delete</param>
        public void DeleteObjects(SBStringList.TElStringList Paths, ref string AsyncJobID)
        {
            // This only starts the job. Poll DeleteObjectsCompleted with the returned ID to learn
            // when it ends.
            AsyncJobID = FilesDeleteBatch(Paths);
        }

        /// <summary>
        /// Polling to get the status of an asynchronous job for
        /// deletion of a batch of files or folders.
        /// </summary>
        /// <param name="AsyncJobID">Async job identifier</param>
        /// <returns>
        /// True if the operation has completed, false if the operation is still in progress.
        /// </returns>
        public bool DeleteObjectsCompleted(string AsyncJobID)
        {
            return FilesDeleteBatchCheck(AsyncJobID);
        }

        /// <summary>
        /// Deletes an object of a given path permanently
        /// (as if it was deleted and then deleted from the recovery folder).
        /// </summary>
        /// <param name="Path">Object path</param>
        public void DeleteObjectPermanently(string Path)
        {
            TElDropboxDataStorageFileSystemObject md = FilesPermanentlyDelete(Path);
            FreeObject(ref md);
        }

        /// <summary>
        /// Deletes a specified object including all its children permanently
        /// (as if it was deleted and then deleted from the recovery folder).
        /// Sets TElDropboxDataStorageFileSystemObject to nil.
        /// </summary>
        /// <param name="Obj">Object to delete</param>
        public void DeleteObjectPermanently(ref TElDropboxDataStorageFileSystemObject Obj)
        {
            string path;

            // Same rules as DeleteObject: null throws, and Obj is freed only after a successful
            // delete.
            if (Obj is TElDropboxDataStorageFolder)
            {
                path = ((TElDropboxDataStorageFolder) Obj).PathLower;
            }
            else if (Obj is TElDropboxDataStorageFile)
            {
                path = ((TElDropboxDataStorageFile) Obj).PathLower;
            }
            else if (Obj is TElDropboxDataStorageDeletedObject)
            {
                path = ((TElDropboxDataStorageDeletedObject) Obj).PathLower;
            }
            else
            {
                throw new EElDropboxDataStorageError(129047, "Unsupported operation");
            }

            DeleteObjectPermanently(path);
            FreeObject(ref Obj);
        }

        /// <summary>
        /// Checks whether an object of a given path exists.
        /// </summary>
        /// <param name="Path">Object path to check</param>
        public bool ObjectExists(string Path)
        {
            return ObjectExists(Path, TSBDropboxDataStorageIdentifierType.ditPath, false, false, false);
        }

        /// <summary>
        /// Checks whether an object of a given path, creation time (revision) exists.
        /// </summary>
        /// <param name="Path">Object path to check</param>
        /// <param name="Rev">Object revision to check or empty</param>
        public bool ObjectExists(string Path, string Rev)
        {
            if (((Rev != null) ? Rev.Length : 0) > 0)
            {
                return ObjectExists(Rev, TSBDropboxDataStorageIdentifierType.ditRevision, false, false, false);
            }
            else
            {
                return ObjectExists(Path, TSBDropboxDataStorageIdentifierType.ditPath, false, false, false);
            }
        }

        /// <summary>
        /// Checks whether a specific object wrapper still exists in the cloud.
        /// </summary>
        /// <param name="Obj">Object to check</param>
        public bool ObjectExists(TElDropboxDataStorageFileSystemObject Obj)
        {
            // A file is checked at its own revision when it has one, and folders and deleted
            // entries by path only. A null or other object gives false without a server call.
            if (Obj is TElDropboxDataStorageFile)
            {
                return ObjectExists(((TElDropboxDataStorageFile) Obj).FPathLower,
                    ((TElDropboxDataStorageFile) Obj).FRevision);
            }
            else if (Obj is TElDropboxDataStorageFolder)
            {
                return ObjectExists(((TElDropboxDataStorageFolder) Obj).FPathLower, "");
            }
            else if (Obj is TElDropboxDataStorageDeletedObject)
            {
                return ObjectExists(((TElDropboxDataStorageDeletedObject) Obj).FPathLower, "");
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Checks whether an object of a given identifier of a given type exists.
        /// </summary>
        /// <param name="Identifier">String value of the appropriate field for <paramref name="IdentifierType"/> 
        /// to identify the file or folder object to check</param>
        /// <param name="IdentifierType">Type of identifier the value in <paramref name="Identifier"/> holds</param>
        /// <param name="IncludeMediaInfo">If true, FileMetadata.media_info is set for photo and video</param>
        /// <param name="IncludeDeleted">If true, DeletedMetadata will be returned for deleted file or folder</param>
        /// <param name="IncludeHasExplicitSharedMembers">If true, the results will include a flag for each file 
        /// indicating whether or not that file has any explicit members</param>
        public bool ObjectExists(string Identifier, TSBDropboxDataStorageIdentifierType IdentifierType,
            bool IncludeMediaInfo, bool IncludeDeleted, bool IncludeHasExplicitSharedMembers)
        {
            try
            {
                TElDropboxDataStorageFileSystemObject fso = AcquireObject(
                    Identifier, IdentifierType,
                    IncludeMediaInfo, IncludeDeleted, IncludeHasExplicitSharedMembers);
                try
                {
                    return (fso != null);
                }
                finally
                {
                    FreeObject(ref fso);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Updates the information about a given object from the cloud.
        /// </summary>
        /// <param name="Obj">Object to refresh</param>
        public void RefreshObject(TElDropboxDataStorageFileSystemObject Obj)
        {
            string p;
            TSBDropboxDataStorageIdentifierType t;

            if (Obj is TElDropboxDataStorageFile)
            {
                // A file with a revision is refreshed by revision, otherwise by path. Obj is
                // updated in place with all three include flags set. A null Obj throws.
                if (((((TElDropboxDataStorageFile) Obj).Revision != null) ? (((TElDropboxDataStorageFile) Obj).Revision).Length : 0) > 0)
                {
                    p = ((TElDropboxDataStorageFile) Obj).Revision;
                    t = TSBDropboxDataStorageIdentifierType.ditRevision;
                }
                else
                {
                    p = ((TElDropboxDataStorageFile) Obj).PathLower;
                    t = TSBDropboxDataStorageIdentifierType.ditPath;
                }
            }
            else if (Obj is TElDropboxDataStorageFolder)
            {
                p = ((TElDropboxDataStorageFolder) Obj).PathLower;
                t = TSBDropboxDataStorageIdentifierType.ditPath;
            }
            else if (Obj is TElDropboxDataStorageDeletedObject)
            {
                p = ((TElDropboxDataStorageDeletedObject) Obj).PathLower;
                t = TSBDropboxDataStorageIdentifierType.ditPath;
            }
            else
            {
                throw new EElDropboxDataStorageError(129047, "Unsupported operation");
            }

            FilesGetMetadata(p, t, true, true, true, Obj);
        }

        /// <summary>
        /// Reads data from a given stream to an existing DropBox object of a given path.
        /// </summary>
        /// <param name="Path">Object path</param>
        /// <param name="Data">Stream to read data from</param>
        /// <param name="Handler">Security handler that will receive the object meta attributes
        /// and be able to either modify object's contents before uploading it or return alternative 
        /// streams to read object data from and write object data to</param>
        public void WriteObject(string Path, Stream Data, TElCustomDataStorageSecurityHandler Handler)
        {
            TSBDropboxDataStorageWriteMode wm;

            if (Overwrite)
            {
                wm = TSBDropboxDataStorageWriteMode.wmOverwrite;
            }
            else
            {
                wm = TSBDropboxDataStorageWriteMode.wmAdd;
            }

            // The client modification time is the current UTC time.
            WriteObject(Path, "", wm, "", false, SBUtils.UTCNow(), false, Data, Handler);
        }

        /// <summary>
        /// Writes data from a given stream to an existing DropBox file.
        /// </summary>
        /// <param name="Obj">File object</param>
        /// <param name="Data">Stream to read data from</param>
        /// <param name="Handler">Security handler that will receive the object meta attributes
        /// and be able to either modify object's contents before uploading it or return alternative 
        /// streams to read object data from and write object data to</param>
        public void WriteObject(TElDropboxDataStorageFileSystemObject Obj, Stream Data,
            TElCustomDataStorageSecurityHandler Handler)
        {
            TSBDropboxDataStorageWriteMode m;
            string r;

            if (!(Obj is TElDropboxDataStorageFile))
            {
                throw new EElDropboxDataStorageError(129067, "Invalid object kind");
            }

            // A file with a revision is written in update mode against that revision, whatever
            // Overwrite says. Only a file without a revision falls back to Overwrite.
            if (((((TElDropboxDataStorageFile) Obj).Revision != null) ? (((TElDropboxDataStorageFile) Obj).Revision).Length : 0) > 0)
            {
                m = TSBDropboxDataStorageWriteMode.wmUpdate;
                r = ((TElDropboxDataStorageFile) Obj).Revision;
            }
            else if (Overwrite)
            {
                m = TSBDropboxDataStorageWriteMode.wmOverwrite;
                r = "";
            }
            else
            {
                m = TSBDropboxDataStorageWriteMode.wmAdd;
                r = "";
            }

            WriteObject(((TElDropboxDataStorageFile) Obj).PathLower, "", m, r, false, SBUtils.UTCNow(), false, Data,
                Handler);
        }

        /// <summary>
        /// Writes file contents to the cloud.
        /// </summary>
        /// <param name="Path">File path</param>
        /// <param name="ContentType">Data content type by MIME</param>
        /// <param name="WriteMode">Write mode to use</param>
        /// <param name="Rev">Revision identifier to use if <paramref name="WriteMode"/> is
        /// <see cref="SBDropboxDataStorage.TSBDropboxDataStorageWriteMode.wmUpdate">wmUpdate</see>
        /// or empty</param>
        /// <param name="AutoRename">Rename automatically if there's already a file or folder with the same name</param>
        /// <param name="ClientModified">Client modification date/time to use or 0</param>
        /// <param name="Mute">Do not notify clients about the changes</param>
        /// <param name="Data">Stream to read data from</param>
        /// <param name="Handler">Security handler that will receive the object meta attributes
        /// and be able to either modify object's contents before uploading it or return alternative 
        /// streams to read object data from and write object data to</param>
        public void WriteObject(
            string Path, string ContentType, TSBDropboxDataStorageWriteMode WriteMode, string Rev,
            bool AutoRename, DateTime ClientModified, bool Mute,
            Stream Data, TElCustomDataStorageSecurityHandler Handler)
        {
            string p;
            TElDropboxObjectWriteParams writePars;

            // A leading '/' is added when missing, so 'docs/a.txt' becomes '/docs/a.txt'. An empty
            // Path throws IndexOutOfRangeException and a null Path throws NullReferenceException.
            if (Path[0] != '/')
            {
                p = "/" + Path;
            }
            else
            {
                p = Path;
            }

            writePars = new TElDropboxObjectWriteParams(
                p, TSBDropboxDataStorageIdentifierType.ditPath, ContentType,
                WriteMode, Rev,
                AutoRename, ClientModified, Mute,
                null);
            try
            {
                DSWriteObject(Data, 0, null, writePars, Handler);
            }
            finally
            {
                FreeObject(ref writePars);
            }
        }

        /// <summary>
        /// Reads an object from the cloud by path and stores its contents to the given stream.
        /// </summary>
        /// <param name="Path">Object path</param>
        /// <param name="Strm">Stream to read data to</param>
        public void ReadObject(string Path, Stream Strm)
        {
            ReadObject(Path, TSBDropboxDataStorageIdentifierType.ditPath, Strm);
        }

        /// <summary>
        /// Reads an object from the cloud by identifier of a given type
        /// and stores its contents to the given stream.
        /// </summary>
        /// <param name="Identifier">String value of the appropriate field for <paramref name="IdentifierType"/> 
        /// to identify the file or folder object to read</param>
        /// <param name="IdentifierType">Type of identifier the value in <paramref name="Identifier"/> holds</param>
        /// <param name="Strm">Stream to read data to</param>
        public void ReadObject(string Identifier, TSBDropboxDataStorageIdentifierType IdentifierType,
            Stream Strm)
        {
            TElDropboxObjectReadParams readPars = new TElDropboxObjectReadParams(
                Identifier, IdentifierType,
                null, true);
            try
            {
                TElCustomDataStorageSecurityHandler ssh = null;
                DSReadObject(Strm, null, readPars, ref ssh);
                // Any security handler produced by the read belongs to this method and is freed
                // here.
                if (ssh != null)
                {
                    FreeObject(ref ssh);
                }
            }
            finally
            {
                FreeObject(ref readPars);
            }
        }

        /// <summary>
        /// Reads an object from the cloud by path and stores its contents to the given stream.
        /// </summary>
        /// <param name="Obj">Object to download</param>
        /// <param name="Strm">Stream to read data to</param>
        public void ReadObject(TElDropboxDataStorageFileSystemObject Obj, Stream Strm)
        {
            ReadObject(Obj, SBStrUtils.EmptyString, Strm);
        }
    }
}
