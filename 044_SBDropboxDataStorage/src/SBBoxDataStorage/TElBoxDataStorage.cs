/*
 * Implements a data-storage backend for the Box cloud service on top of an HTTPS client and an
 * OAuth2 client. The public methods and the DS* overrides of the base storage class turn object
 * operations into REST calls, and the protected helpers below them build endpoint URLs, send JSON
 * or multipart requests and parse JSON replies. Metadata requests go through the Perform* helpers,
 * which share the response buffer FHttpOutput, set conditional headers and clear them again, and
 * hand any body to ParseServerResponse; a status other than the expected one goes to
 * RaiseServerError, which always throws. Content transfers swap in a progress-reporting proxy
 * stream that uses one shared set of counters. Authorization comes first: StartAuthorization
 * either refreshes a stored token or returns a URL for the user, and CompleteAuthorization
 * exchanges the code, after which the access token is the client's OAuth2 credential.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.IO;
using SBUtils;
using SBStrUtils;
using SBDataStorage;
using SBDataStorageUtils;
using SBEncoding;
using SBStringList;
using SBJSON;
using SBHTTPSCommon;
using SBHTTPSClient;
using SBHTTPSConstants;
using SBOAuth2;

#pragma warning disable 219

namespace SBBoxDataStorage
{
    /// <summary>
    /// This component allows access to storage and retrieval of data over the Box protocol.
    /// </summary>
    public class TElBoxDataStorage : TElCustomDataStorage
    {
        /// <summary>
        /// Bearer token set by a successful refresh or by CompleteAuthorization. While it is
        /// non-empty, StartAuthorization returns at once without contacting the server.
        /// CloseSession empties it.
        /// </summary>
        protected internal string FAccessToken;
        /// <summary>
        /// Expiry reported by the OAuth2 client when the current token was issued, exposed through
        /// AccessTokenExpiration and reset to the empty date by CloseSession.
        /// </summary>
        protected internal DateTime FAccessTokenExpiresAt;
        /// <summary>
        /// Application credentials copied into the OAuth2 client each time StartAuthorization
        /// builds one, so changes take effect on the next authorization.
        /// </summary>
        protected internal string FClientID;
        protected internal string FClientSecret;
        /// <summary>
        /// Group and user collections created in the constructor with this storage as their owner
        /// and freed in Destroy.
        /// </summary>
        protected internal TElBoxGroups FGroups;
        /// <summary>
        /// Transport for every request. Assign it through the HTTPClient property so SetHttpClient
        /// can detach the internal buffer from the previous client.
        /// </summary>
        protected internal TElHTTPSClient FHttpClient;
        /// <summary>
        /// Response buffer owned by this component. CheckTransport creates it on demand and
        /// installs it as the client's output, each Perform* helper clears it before sending, and
        /// ParseServerResponse reads it and empties it. Content reads temporarily replace it with a
        /// proxy stream and then put it back.
        /// </summary>
        protected internal MemoryStream FHttpOutput;
        /// <summary>
        /// OAuth2 client that exists only from StartAuthorization until a successful refresh or
        /// CompleteAuthorization. CompleteAuthorization refuses to run while it is null.
        /// </summary>
        protected internal TElOAuth2Client FOAuth;
        /// <summary>
        /// Transfer counters shared by CreateProxyStream and the two proxy handlers.
        /// CreateProxyStream resets them, so they always describe the latest transfer. A total of
        /// -1 means the size is not known yet.
        /// </summary>
        protected internal long FProxyProcessed;
        protected internal TSBDataStorageProgressFunc FProxyProgressFunc;
        protected internal long FProxyTotal;
        /// <summary>
        /// Redirect URL passed to the OAuth2 client. StartAuthorization throws instead of building
        /// an authorization URL when it is empty.
        /// </summary>
        protected internal string FRedirectURL;
        /// <summary>
        /// Refresh token. StartAuthorization tries it before falling back to the interactive flow
        /// and drops it when the server answers invalid_grant. CloseSession leaves it in place, so
        /// a later StartAuthorization can refresh.
        /// </summary>
        protected internal string FRefreshToken;
        /// <summary>
        /// When true, the write, delete and content-read paths send the caller's ETag as If-Match.
        /// PerformGet sends an ETag as If-None-Match whenever one is passed, whatever this flag
        /// says.
        /// </summary>
        protected internal bool FUseETags;
        protected internal TElBoxUsers FUsers;
        /// <summary>
        /// Backing field for ServiceURL. It is never null because the setter maps null to an empty
        /// string.
        /// </summary>
        protected internal string FServiceURL = "";
        /// <summary>
        /// The request URL with its scheme and host replaced by ServiceURL when that is set (a
        /// local stand-in of the service); else the URL as given.
        /// </summary>
        protected internal string ToServiceURL(string Url)
        {
            // Every endpoint builder and the OAuth2 token URL pass through here, so ServiceURL
            // redirects all API, upload and token traffic in one place.
            return RedirectToServiceURL(FServiceURL, Url);
        }

        /// <summary>
        /// Called first on every request path. Throws when no transport is attached. Otherwise,
        /// when the client has no output stream, it installs FHttpOutput, creating it on first use,
        /// so replies land in the buffer that the Perform* helpers and ParseServerResponse read. A
        /// client that already has an output stream of its own is left as it is.
        /// </summary>
        protected internal void CheckTransport()
        {
            if (FHttpClient == null)
                throw new EElBoxDataStorageError(129039, "The property TElBoxDataStorage.HTTPClient does not point to a transport component");
            if (FHttpClient.OutputStream == null)
            {
                if (FHttpOutput == null)
                    FHttpOutput = new MemoryStream();
                FHttpClient.OutputStream = FHttpOutput;
            }
        }

        /// <summary>
        /// Picks the wrapper class from the JSON "type" member: "folder" gives TElBoxFolder, "file"
        /// gives TElBoxFile, and any other value or a missing type gives null. DSAcquireObject
        /// rejects that null and DSList skips the entry. The new object is not populated; callers
        /// then call Load with the same JSON.
        /// </summary>
        protected internal TElBoxDataStorageObject CreateDataObject(TElJsonObject Data)
        {
            TElBoxDataStorageObject result;
            string type = Data.GetStringValue("type", SBStrUtils.__Global.EmptyString);
            if (SBStrUtils.__Global.StringEquals(type, "folder"))
                result = new TElBoxFolder(this);
            else if (SBStrUtils.__Global.StringEquals(type, "file"))
                result = new TElBoxFile(this);
            else
                result = null;
            return result;
        }

        /// <summary>
        /// Wraps the caller's stream so each chunk that passes through it reports progress. Uploads
        /// hook the read event because the HTTP client reads the request body from the proxy.
        /// Downloads hook the write event because the client writes the response body into it. The
        /// shared counters are reset here, so every transfer needs its own proxy. A TotalBytes of
        /// -1 lets HandleProxyAfterWrite take the size from the response.
        /// </summary>
        protected internal TElProxyStream CreateProxyStream(Stream Stream, long TotalBytes, bool UploadMode, TSBDataStorageProgressFunc ProgressFunc)
        {
            TElProxyStream result;
            result = new TElProxyStream(Stream);
            if (UploadMode)
                result.OnAfterRead += new TSBProxyStreamReadWriteEvent(HandleProxyAfterRead);
            else
                result.OnAfterWrite += new TSBProxyStreamReadWriteEvent(HandleProxyAfterWrite);
            FProxyProcessed = 0;
            FProxyTotal = TotalBytes;
            FProxyProgressFunc = ProgressFunc;
            return result;
        }

        /// <summary>
        /// Upload progress. It first reports the running count as a write operation, then adds the
        /// chunk just read, so each report covers the reads made before this one. An abort from the
        /// callback throws out of the read and therefore out of the upload request.
        /// </summary>
        protected internal void HandleProxyAfterRead(object Sender, long Count)
        {
            ReportProgress(FProxyProgressFunc, TSBDataStorageOperation.dsoWrite, FProxyTotal, FProxyProcessed);
            FProxyProcessed += Count;
        }

        /// <summary>
        /// Download progress. When the total was given as -1, the first write takes it from the
        /// response's content length and, if nothing has been counted yet, reports 0 first. Each
        /// write then adds its count and reports the new figure. Example: a 3000-byte body arriving
        /// in 1000-byte chunks with total -1 reports 0/3000, 1000/3000, 2000/3000 and 3000/3000. A
        /// ranged read passes its Size as the total, so the content length is not consulted.
        /// </summary>
        protected internal void HandleProxyAfterWrite(object Sender, long Count)
        {
            if (FProxyTotal == -1)
            {
                FProxyTotal = FHttpClient.ContentLength;
                if (FProxyProcessed == 0)
                    ReportProgress(FProxyProgressFunc, TSBDataStorageOperation.dsoRead, FProxyTotal, 0);
            }
            FProxyProcessed += Count;
            ReportProgress(FProxyProgressFunc, TSBDataStorageOperation.dsoRead, FProxyTotal, FProxyProcessed);
        }

        /// <summary>
        /// Turns the buffered reply into a JSON object that the caller owns and must free. The
        /// buffer is copied into an array and then emptied so the next request starts clean. The
        /// array is released whether parsing succeeds or fails. An empty buffer, unparsable text or
        /// JSON that is not an object (a top-level array, for instance) all raise the invalid or
        /// empty response error.
        /// </summary>
        protected internal TElJsonObject ParseServerResponse()
        {
            TElJsonObject result;
            byte[] resp = null;
            if (SBStreams.__Global.StreamSize(FHttpOutput) == 0)
                throw new EElBoxDataStorageError(129069, "Empty server response received");
            // The stream size is cast to int, so the whole reply is read into a single array in
            // one call.
            SBUtils.__Global.SetLength(ref resp, (int)SBStreams.__Global.StreamSize(FHttpOutput));
            TElJsonEntity Data;
            try
            {
                FHttpOutput.Position = 0;
                SBStreams.__Global.StreamRead(FHttpOutput, ref resp, 0, resp != null ? resp.Length : 0);
                SBStreams.__Global.StreamClear(FHttpOutput);
                try
                {
                    Data = TElJsonEntity.Read(resp);
                }
                catch (Exception E)
                {
                    // An exception that DefaultExceptionHandler claims is rethrown as it is. Any
                    // other parse failure is wrapped, with the parser's message appended on a new
                    // line.
                    if (SBUtils.__Global.DefaultExceptionHandler(E))
                        throw;
                    else
                        throw new EElBoxDataStorageError(129069, "Invalid server response received" + Environment.NewLine + E.Message);
                }
            }
            finally
            {
                SBUtils.__Global.ReleaseArray(ref resp);
            }
            // A parsed value of another kind is freed before raising, so nothing parsed outlives
            // the call.
            if (Data == null || !(Data is TElJsonObject))
            {
                object __tmp_12 = Data;
                SBUtils.__Global.FreeAndNil(ref __tmp_12);
                Data = (TElJsonEntity)__tmp_12;
                throw new EElBoxDataStorageError(129069, "Invalid server response received");
            }
            result = Data as TElJsonObject;
            return result;
        }

        /// <summary>
        /// Never returns normally. With no reply, or a reply whose "type" member is empty or
        /// missing, it raises the generic invalid-response error with the HTTP status attached. A
        /// reply that has a type becomes an EElBoxServerError built from that reply. In all cases
        /// the finally block frees the reply and sets the caller's variable to null through the ref
        /// parameter, so callers need no cleanup on this path.
        /// </summary>
        protected internal void RaiseServerError(int ResponseCode, ref TElJsonObject Response)
        {
            if (Response == null)
                throw new EElBoxDataStorageError(129069, ResponseCode, "Invalid server response received");
            try
            {
                if (SBStrUtils.__Global.StringIsEmpty(Response.GetStringValue("type", SBStrUtils.__Global.EmptyString)))
                    throw new EElBoxDataStorageError(129069, ResponseCode, "Invalid server response received");
                else
                    throw new EElBoxServerError(129072, ResponseCode, Response);
            }
            finally
            {
                object __tmp_13 = Response;
                SBUtils.__Global.FreeAndNil(ref __tmp_13);
                Response = (TElJsonObject)__tmp_13;
            }
        }

        /// <summary>
        /// Calls the optional callback with the operation, the total and the current byte counts.
        /// If the callback sets its abort flag, the operation is cancelled by throwing. The
        /// exception unwinds through the HTTP client and the callers' finally blocks, which restore
        /// the client state.
        /// </summary>
        protected internal void ReportProgress(TSBDataStorageProgressFunc ProgressFunc, TSBDataStorageOperation Operation, long Total, long Current)
        {
            if (ProgressFunc != null)
            {
                bool Abort = false;
                ProgressFunc(Operation, Total, Current, null, ref Abort);
                if (Abort)
                    throw new EElBoxDataStorageError(129042, "Operation interrupted by user");
            }
        }

        /// <summary>
        /// Before switching transports, detaches FHttpOutput from the old client (only if that
        /// client still writes into it) and frees the buffer. CheckTransport creates a new buffer
        /// for the next client when a request needs one. Setting null, as Destroy does, therefore
        /// also releases the buffer.
        /// </summary>
        protected internal void SetHttpClient(TElHTTPSClient Value)
        {
            if (FHttpClient != null)
            {
                if (FHttpClient.OutputStream == FHttpOutput)
                    FHttpClient.OutputStream = null;
                object __tmp_14 = FHttpOutput;
                SBUtils.__Global.FreeAndNil(ref __tmp_14);
                FHttpOutput = (MemoryStream)__tmp_14;
            }
            FHttpClient = Value;
        }

        /// <summary>
        /// Sends a DELETE and returns the HTTP status unchecked; callers compare it with the code
        /// they expect. With UseETags on, the ETag goes out as If-Match and is cleared in finally
        /// even if Delete throws, so it never leaks into the next request. An empty body returns
        /// with Response null when AllowEmptyResponse is set, which the delete callers rely on
        /// because a successful delete has no body. Otherwise the body is parsed into Response.
        /// </summary>
        protected internal int PerformDelete(string Url, string ETag, bool AllowEmptyResponse, out TElJsonObject Response)
        {
            int result;
            CheckTransport();
            Response = null;
            // The buffer is emptied first so the size test after the request sees only this reply.
            SBStreams.__Global.StreamClear(FHttpOutput);
            if (FUseETags)
                FHttpClient.RequestParameters.IfMatch = ETag;
            try
            {
                result = FHttpClient.Delete(Url);
            }
            finally
            {
                FHttpClient.RequestParameters.IfMatch = SBStrUtils.__Global.EmptyString;
            }
            if (SBStreams.__Global.StreamSize(FHttpOutput) == 0)
            {
                if (AllowEmptyResponse)
                    return result;
                else
                    throw new EElBoxDataStorageError(129069, "Empty server response received");
            }
            Response = ParseServerResponse();
            return result;
        }

        /// <summary>
        /// GET counterpart of PerformDelete. The ETag goes out as If-None-Match whenever it is
        /// non-empty, independent of UseETags, and is cleared in finally.
        /// </summary>
        protected internal int PerformGet(string Url, string ETag, bool AllowEmptyResponse, out TElJsonObject Response)
        {
            int result;
            CheckTransport();
            Response = null;
            SBStreams.__Global.StreamClear(FHttpOutput);
            if (!SBStrUtils.__Global.StringIsEmpty(ETag))
                FHttpClient.RequestParameters.IfNoneMatch = ETag;
            try
            {
                result = FHttpClient.Get(Url);
            }
            finally
            {
                FHttpClient.RequestParameters.IfNoneMatch = SBStrUtils.__Global.EmptyString;
            }
            // A 304 answer to a conditional GET returns at once with Response null and the buffer
            // left unparsed, because such a reply has no body to read.
            if (!SBStrUtils.__Global.StringIsEmpty(ETag) && result == 304)
                return result;
            if (SBStreams.__Global.StreamSize(FHttpOutput) == 0)
            {
                if (AllowEmptyResponse)
                    return result;
                else
                    throw new EElBoxDataStorageError(129069, "Empty server response received");
            }
            Response = ParseServerResponse();
            return result;
        }

        /// <summary>
        /// Posts an empty string as the body. The JSON overload falls back to this when it has no
        /// object to send.
        /// </summary>
        protected internal int PerformPost(string Url, string ETag, bool AllowEmptyResponse, out TElJsonObject Response)
        {
            int result;
            CheckTransport();
            Response = null;
            SBStreams.__Global.StreamClear(FHttpOutput);
            if (FUseETags)
                FHttpClient.RequestParameters.IfMatch = ETag;
            try
            {
                result = FHttpClient.Post(Url, "");
            }
            finally
            {
                FHttpClient.RequestParameters.IfMatch = SBStrUtils.__Global.EmptyString;
            }
            if (SBStreams.__Global.StreamSize(FHttpOutput) == 0)
            {
                if (AllowEmptyResponse)
                    return result;
                else
                    throw new EElBoxDataStorageError(129069, "Empty server response received");
            }
            Response = ParseServerResponse();
            return result;
        }

        /// <summary>
        /// Serializes Info into a temporary memory stream, rewinds it and posts it as
        /// application/json. A null Info goes to the bodiless overload instead. The content type
        /// and If-Match are cleared and the temporary stream freed in finally, whether the post
        /// succeeds or throws.
        /// </summary>
        protected internal int PerformPost(string Url, string ETag, TElJsonObject Info, bool AllowEmptyResponse, out TElJsonObject Response)
        {
            int result;
            if (Info == null)
            {
                result = PerformPost(Url, ETag, AllowEmptyResponse, out Response);
                return result;
            }
            CheckTransport();
            Response = null;
            SBStreams.__Global.StreamClear(FHttpOutput);
            MemoryStream data = new MemoryStream();
            try
            {
                Info.Write(data);
                // Rewinding is required: after Write the position is at the end, and the client
                // would otherwise send an empty body.
                SBStreams.__Global.SetStreamPosition(data, 0);
                FHttpClient.RequestParameters.ContentType = "application/json";
                if (FUseETags)
                    FHttpClient.RequestParameters.IfMatch = ETag;
                result = FHttpClient.Post(Url, data, false);
            }
            finally
            {
                FHttpClient.RequestParameters.ContentType = SBStrUtils.__Global.EmptyString;
                FHttpClient.RequestParameters.IfMatch = SBStrUtils.__Global.EmptyString;
                object __tmp_15 = data;
                SBUtils.__Global.FreeAndNil(ref __tmp_15);
                data = (MemoryStream)__tmp_15;
            }
            if (SBStreams.__Global.StreamSize(FHttpOutput) == 0)
            {
                if (AllowEmptyResponse)
                    return result;
                else
                    throw new EElBoxDataStorageError(129069, "Empty server response received");
            }
            Response = ParseServerResponse();
            return result;
        }

        /// <summary>
        /// Uploads Data as a multipart form built from the name=value lines in Form, with FileName
        /// naming the file part. Unlike the other helpers it has no AllowEmptyResponse switch, so
        /// an empty reply always raises. Data is read from its current position by the client;
        /// neither this method nor the form owns it.
        /// </summary>
        protected internal int PerformPost(string Url, string ETag, string FileName, TElStringList Form, Stream Data, out TElJsonObject Response)
        {
            int result;
            CheckTransport();
            Response = null;
            SBStreams.__Global.StreamClear(FHttpOutput);
            if (FUseETags)
                FHttpClient.RequestParameters.IfMatch = ETag;
            try
            {
                result = FHttpClient.PostWebForm(Url, Form, FileName, FileName, Data, SBStrUtils.__Global.EmptyString, false);
            }
            finally
            {
                FHttpClient.RequestParameters.IfMatch = SBStrUtils.__Global.EmptyString;
            }
            if (SBStreams.__Global.StreamSize(FHttpOutput) == 0)
                throw new EElBoxDataStorageError(129069, "Empty server response received");
            Response = ParseServerResponse();
            return result;
        }

        /// <summary>
        /// Sends Data as the PUT body. The content type defaults to application/octet-stream when
        /// DataMimeType is empty. Content type and If-Match are both reset in finally. Empty
        /// replies follow the same AllowEmptyResponse rule as the other helpers.
        /// </summary>
        protected internal int PerformPut(string Url, string ETag, Stream Data, string DataMimeType, bool AllowEmptyResponse, out TElJsonObject Response)
        {
            int result;
            CheckTransport();
            Response = null;
            SBStreams.__Global.StreamClear(FHttpOutput);
            if (SBStrUtils.__Global.StringIsEmpty(DataMimeType))
                FHttpClient.RequestParameters.ContentType = "application/octet-stream";
            else
                FHttpClient.RequestParameters.ContentType = DataMimeType;
            if (FUseETags)
                FHttpClient.RequestParameters.IfMatch = ETag;
            try
            {
                result = FHttpClient.Put(Url, Data, false);
            }
            finally
            {
                FHttpClient.RequestParameters.ContentType = SBStrUtils.__Global.EmptyString;
                FHttpClient.RequestParameters.IfMatch = SBStrUtils.__Global.EmptyString;
            }
            if (SBStreams.__Global.StreamSize(FHttpOutput) == 0)
            {
                if (AllowEmptyResponse)
                    return result;
                else
                    throw new EElBoxDataStorageError(129069, "Empty server response received");
            }
            Response = ParseServerResponse();
            return result;
        }

        /// <summary>
        /// JSON form of PerformPut. It writes Info to a temporary stream, rewinds it, sends it as
        /// application/json and frees the stream in finally after the put returns or throws. Unlike
        /// the JSON PerformPost, a null Info is not handled here: Write is called on it directly.
        /// </summary>
        protected internal int PerformPut(string Url, string ETag, TElJsonObject Info, bool AllowEmptyResponse, out TElJsonObject Response)
        {
            int result;
            MemoryStream data = new MemoryStream();
            try
            {
                Info.Write(data);
                SBStreams.__Global.SetStreamPosition(data, 0);
                result = PerformPut(Url, ETag, data, "application/json", AllowEmptyResponse, out Response);
                return result;
            }
            finally
            {
                object __tmp_16 = data;
                SBUtils.__Global.FreeAndNil(ref __tmp_16);
                data = (MemoryStream)__tmp_16;
            }
        }

        /// <summary>
        /// Builds the collaborations endpoint, adding "/" and the id when one is given. The URL
        /// always ends in "?", or in "?fields=&lt;URL-encoded list&gt;&amp;" when Fields is
        /// non-empty. That trailing separator lets callers append further parameters directly.
        /// Example: id 55 with fields "role" gives .../collaborations/55?fields=role&amp;.
        /// </summary>
        protected internal string CollaborationComposeUrl(string CollaborationId, string Fields)
        {
            string result;
            StringBuilder url = new StringBuilder(ToServiceURL("https://api.box.com/2.0/collaborations"));
            if (!SBStrUtils.__Global.StringIsEmpty(CollaborationId))
            {
                url.Append('/');
                url.Append(CollaborationId);
            }
            url.Append('?');
            if (!SBStrUtils.__Global.StringIsEmpty(Fields))
            {
                url.Append("fields");
                url.Append('=');
                url.Append(SBEncoding.__Global.URLEncode(Fields));
                url.Append('&');
            }
            result = url.ToString();
            object __tmp_17 = url;
            SBUtils.__Global.FreeAndNil(ref __tmp_17);
            url = (StringBuilder)__tmp_17;
            return result;
        }

        /// <summary>
        /// Posts Props to the collaborations collection, with notify=true or notify=false appended
        /// after the separator left by CollaborationComposeUrl. Only 201 counts as success. The
        /// created record is returned for the caller to free.
        /// </summary>
        protected internal TElJsonObject CollaborationCreate(TElJsonObject Props, bool Notify, string Fields)
        {
            TElJsonObject result;
            int op_result;
            string op;
            StringBuilder url;
            result = null;
            op = CollaborationComposeUrl(SBStrUtils.__Global.EmptyString, Fields);
            url = new StringBuilder(op);
            url.Append("notify");
            url.Append('=');
            if (Notify)
                url.Append("true");
            else
                url.Append("false");
            op = url.ToString();
            object __tmp_18 = url;
            SBUtils.__Global.FreeAndNil(ref __tmp_18);
            url = (StringBuilder)__tmp_18;
            op_result = PerformPost(op, SBStrUtils.__Global.EmptyString, Props, false, out result);
            if (op_result != 201)
                RaiseServerError(op_result, ref result);
            SBUtils.__Global.ReleaseString(ref op);
            return result;
        }

        /// <summary>
        /// Expects 204. The empty-body allowance means success leaves result null, and any body
        /// that did arrive is freed at the end.
        /// </summary>
        protected internal void CollaborationDelete(string CollaborationId, string ETag)
        {
            int op_result;
            string op;
            TElJsonObject result = null;
            op = CollaborationComposeUrl(CollaborationId, SBStrUtils.__Global.EmptyString);
            op_result = PerformDelete(op, ETag, true, out result);
            if (op_result != 204)
                RaiseServerError(op_result, ref result);
            SBUtils.__Global.ReleaseString(ref op);
            object __tmp_19 = result;
            SBUtils.__Global.FreeAndNil(ref __tmp_19);
            result = (TElJsonObject)__tmp_19;
        }

        /// <summary>
        /// On 200, when Obj is given, the reply is loaded into it and freed, so the method returns
        /// null. Without Obj, the caller receives the reply and owns it. The same rule holds for
        /// the other Get and Update helpers that take an Obj argument.
        /// </summary>
        protected internal TElJsonObject CollaborationGet(string CollaborationId, string ETag, string Fields, TElBoxCollaboration Obj)
        {
            TElJsonObject result;
            int op_result;
            string op;
            op = CollaborationComposeUrl(CollaborationId, Fields);
            op_result = PerformGet(op, SBStrUtils.__Global.EmptyString, false, out result);
            if (op_result != 200)
                RaiseServerError(op_result, ref result);
            SBUtils.__Global.ReleaseString(ref op);
            if (Obj != null)
            {
                try
                {
                    Obj.Load(result, true);
                }
                finally
                {
                    object __tmp_20 = result;
                    SBUtils.__Global.FreeAndNil(ref __tmp_20);
                    result = (TElJsonObject)__tmp_20;
                }
            }
            return result;
        }

        /// <summary>
        /// Lists collaborations from the collection endpoint itself; 200 is success and the caller
        /// frees the reply.
        /// </summary>
        protected internal TElJsonObject CollaborationList(string Fields)
        {
            TElJsonObject result;
            int op_result;
            string op;
            result = null;
            op = CollaborationComposeUrl(SBStrUtils.__Global.EmptyString, Fields);
            op_result = PerformGet(op, SBStrUtils.__Global.EmptyString, false, out result);
            if (op_result != 200)
                RaiseServerError(op_result, ref result);
            SBUtils.__Global.ReleaseString(ref op);
            return result;
        }

        /// <summary>
        /// Lists the collaborations of one folder through that folder's /collaborations sub-path
        /// rather than the collaborations endpoint.
        /// </summary>
        protected internal TElJsonObject CollaborationList(string FolderId, string Fields)
        {
            TElJsonObject result;
            int op_result;
            string op;
            result = null;
            op = FolderComposeUrl(FolderId, "/collaborations", Fields);
            op_result = PerformGet(op, SBStrUtils.__Global.EmptyString, false, out result);
            if (op_result != 200)
                RaiseServerError(op_result, ref result);
            SBUtils.__Global.ReleaseString(ref op);
            return result;
        }

        /// <summary>
        /// PUTs Changes as JSON, with the ETag sent as If-Match when UseETags is on. 200 is
        /// success. With Obj, the reply is loaded into it and freed, and null is returned.
        /// </summary>
        protected internal TElJsonObject CollaborationUpdate(string CollaborationId, string ETag, string Fields, TElJsonObject Changes, TElBoxCollaboration Obj)
        {
            TElJsonObject result;
            int op_result;
            string op;
            op = CollaborationComposeUrl(CollaborationId, Fields);
            op_result = PerformPut(op, ETag, Changes, false, out result);
            if (op_result != 200)
                RaiseServerError(op_result, ref result);
            SBUtils.__Global.ReleaseString(ref op);
            if (Obj != null)
            {
                try
                {
                    Obj.Load(result, true);
                }
                finally
                {
                    object __tmp_21 = result;
                    SBUtils.__Global.FreeAndNil(ref __tmp_21);
                    result = (TElJsonObject)__tmp_21;
                }
            }
            return result;
        }

        /// <summary>
        /// Same URL shape as CollaborationComposeUrl, for the comments endpoint: optional "/" plus
        /// the id, then "?" and an optional "fields=...&amp;".
        /// </summary>
        protected internal string CommentComposeUrl(string CommentId, string Fields)
        {
            string result;
            StringBuilder url = new StringBuilder(ToServiceURL("https://api.box.com/2.0/comments"));
            if (!SBStrUtils.__Global.StringIsEmpty(CommentId))
            {
                url.Append('/');
                url.Append(CommentId);
            }
            url.Append('?');
            if (!SBStrUtils.__Global.StringIsEmpty(Fields))
            {
                url.Append("fields");
                url.Append('=');
                url.Append(SBEncoding.__Global.URLEncode(Fields));
                url.Append('&');
            }
            result = url.ToString();
            object __tmp_22 = url;
            SBUtils.__Global.FreeAndNil(ref __tmp_22);
            url = (StringBuilder)__tmp_22;
            return result;
        }

        /// <summary>
        /// Builds a body with an "item" object holding OwnerId and a type, plus the "message" text.
        /// The type is "comment" when Reply is set and "file" otherwise, so OwnerId must be a
        /// comment id or a file id to match. A fixed field list asks for the new comment's
        /// identity, reply flag, texts, author and timestamps. The JSON body is freed in finally,
        /// and the created comment is returned on 201.
        /// </summary>
        protected internal TElJsonObject CommentAdd(string OwnerId, string Message, bool Reply)
        {
            TElJsonObject result;
            int op_result;
            string op;
            TElJsonObject Info;
            result = null;
            op = CommentComposeUrl(SBStrUtils.__Global.EmptyString, "type,id,is_reply_comment,message,created_by,created_at,modified_at,tagged_message");
            Info = new TElJsonObject();
            TElJsonObject Item;
            try
            {
                Item = new TElJsonObject();
                Info.set_Value("item", Item);
                Item.SetStringValue("id", OwnerId);
                if (Reply)
                    Item.SetStringValue("type", "comment");
                else
                    Item.SetStringValue("type", "file");
                Info.SetStringValue("message", Message);
                op_result = PerformPost(op, SBStrUtils.__Global.EmptyString, Info, false, out result);
                if (op_result != 201)
                    RaiseServerError(op_result, ref result);
            }
            finally
            {
                object __tmp_23 = Info;
                SBUtils.__Global.FreeAndNil(ref __tmp_23);
                Info = (TElJsonObject)__tmp_23;
                SBUtils.__Global.ReleaseString(ref op);
            }
            return result;
        }

        /// <summary>
        /// Deletes one comment conditionally on its ETag when UseETags is on. 204 is success and
        /// any body received is freed.
        /// </summary>
        protected internal void CommentDelete(string CommentId, string ETag)
        {
            int op_result;
            string op;
            TElJsonObject result = null;
            op = CommentComposeUrl(CommentId, SBStrUtils.__Global.EmptyString);
            op_result = PerformDelete(op, ETag, true, out result);
            if (op_result != 204)
                RaiseServerError(op_result, ref result);
            SBUtils.__Global.ReleaseString(ref op);
            object __tmp_24 = result;
            SBUtils.__Global.FreeAndNil(ref __tmp_24);
            result = (TElJsonObject)__tmp_24;
        }

        /// <summary>
        /// Reads one comment without any condition header. With Obj, the reply is loaded into it
        /// and freed, and null is returned.
        /// </summary>
        protected internal TElJsonObject CommentGet(string CommentId, string ETag, string Fields, TElBoxComment Obj)
        {
            TElJsonObject result;
            int op_result;
            string op;
            op = CommentComposeUrl(CommentId, Fields);
            op_result = PerformGet(op, SBStrUtils.__Global.EmptyString, false, out result);
            if (op_result != 200)
                RaiseServerError(op_result, ref result);
            SBUtils.__Global.ReleaseString(ref op);
            if (Obj != null)
            {
                try
                {
                    Obj.Load(result, true);
                }
                finally
                {
                    object __tmp_25 = result;
                    SBUtils.__Global.FreeAndNil(ref __tmp_25);
                    result = (TElJsonObject)__tmp_25;
                }
            }
            return result;
        }

        /// <summary>
        /// Shorthand that lists a file's comments without a field selection.
        /// </summary>
        protected internal TElJsonObject CommentList(string FileId)
        {
            TElJsonObject result;
            result = CommentList(FileId, SBStrUtils.__Global.EmptyString);
            return result;
        }

        /// <summary>
        /// Comments are listed through the file endpoint's /comments sub-path on the API host, not
        /// through the comments endpoint.
        /// </summary>
        protected internal TElJsonObject CommentList(string FileId, string Fields)
        {
            TElJsonObject result;
            int op_result;
            string op;
            result = null;
            op = FileComposeUrl(FileId, "/comments", Fields, false);
            op_result = PerformGet(op, SBStrUtils.__Global.EmptyString, false, out result);
            if (op_result != 200)
                RaiseServerError(op_result, ref result);
            SBUtils.__Global.ReleaseString(ref op);
            return result;
        }

        /// <summary>
        /// Replaces a comment's text by PUTting a body holding only "message". The JSON body and
        /// the URL are released in finally before Obj is loaded. With Obj, the reply is freed and
        /// null returned.
        /// </summary>
        protected internal TElJsonObject CommentUpdate(string CommendId, string ETag, string Fields, string Text, TElBoxComment Obj)
        {
            TElJsonObject result;
            int op_result;
            string op;
            TElJsonObject Info;
            op = CommentComposeUrl(CommendId, Fields);
            Info = new TElJsonObject();
            try
            {
                Info.SetStringValue("message", Text);
                op_result = PerformPut(op, ETag, Info, false, out result);
                if (op_result != 200)
                    RaiseServerError(op_result, ref result);
            }
            finally
            {
                object __tmp_26 = Info;
                SBUtils.__Global.FreeAndNil(ref __tmp_26);
                Info = (TElJsonObject)__tmp_26;
                SBUtils.__Global.ReleaseString(ref op);
            }
            if (Obj != null)
            {
                try
                {
                    Obj.Load(result, true);
                }
                finally
                {
                    object __tmp_27 = result;
                    SBUtils.__Global.FreeAndNil(ref __tmp_27);
                    result = (TElJsonObject)__tmp_27;
                }
            }
            return result;
        }

        /// <summary>
        /// Same shape as the other URL builders, but isUpload switches between the upload host,
        /// used for content uploads, and the API host. AdditionalPath is appended verbatim after
        /// the id, so it must start with "/". Example: id 42, path "/versions" and no fields give
        /// .../files/42/versions?.
        /// </summary>
        protected internal string FileComposeUrl(string FileId, string AdditionalPath, string Fields, bool isUpload)
        {
            string result;
            StringBuilder url;
            if (isUpload)
                url = new StringBuilder(ToServiceURL("https://upload.box.com/api/2.0/files"));
            else
                url = new StringBuilder(ToServiceURL("https://api.box.com/2.0/files"));
            if (!SBStrUtils.__Global.StringIsEmpty(FileId))
            {
                url.Append('/');
                url.Append(FileId);
            }
            if (!SBStrUtils.__Global.StringIsEmpty(AdditionalPath))
                url.Append(AdditionalPath);
            url.Append('?');
            if (!SBStrUtils.__Global.StringIsEmpty(Fields))
            {
                url.Append("fields");
                url.Append('=');
                url.Append(SBEncoding.__Global.URLEncode(Fields));
                url.Append('&');
            }
            result = url.ToString();
            object __tmp_28 = url;
            SBUtils.__Global.FreeAndNil(ref __tmp_28);
            url = (StringBuilder)__tmp_28;
            return result;
        }

        /// <summary>
        /// File form of ObjectCopy. The caller owns the returned copy.
        /// </summary>
        protected internal TElJsonObject FileCopy(string FileId, string ETag, string NewParentId, string NewName, string Fields)
        {
            TElJsonObject result;
            result = ObjectCopy(FileId, ETag, NewParentId, NewName, Fields, false);
            return result;
        }

        /// <summary>
        /// Rejects an empty id up front, because the URL would otherwise address the files
        /// collection itself. 204 is success.
        /// </summary>
        protected internal void FileDelete(string FileId, string ETag)
        {
            int op_result;
            string op;
            TElJsonObject result = null;
            if (SBStrUtils.__Global.StringIsEmpty(FileId))
                throw new EElBoxDataStorageError(129030, "Invalid operation parameter(s)");
            op = FileComposeUrl(FileId, SBStrUtils.__Global.EmptyString, SBStrUtils.__Global.EmptyString, false);
            op_result = PerformDelete(op, ETag, true, out result);
            SBUtils.__Global.ReleaseString(ref op);
            if (op_result != 204)
                RaiseServerError(op_result, ref result);
            object __tmp_29 = result;
            SBUtils.__Global.FreeAndNil(ref __tmp_29);
            result = (TElJsonObject)__tmp_29;
        }

        /// <summary>
        /// File form of ObjectGet. Trashed reads the file from the trash.
        /// </summary>
        protected internal TElJsonObject FileGet(string FileId, string ETag, string Fields, bool Trashed, TElBoxDataStorageObject Obj)
        {
            TElJsonObject result;
            result = ObjectGet(FileId, ETag, Fields, false, Trashed, Obj);
            return result;
        }

        /// <summary>
        /// Creates a file by a multipart upload to /files/content on the upload host. The form
        /// carries parent_id and filename, plus content_created_at and content_modified_at in ISO
        /// 8601 when those dates are not empty. A null Data is replaced by an empty memory stream,
        /// freed afterwards, so a zero-length file can be created. 201 is success. The callers read
        /// the reply as total_count plus an entries array.
        /// </summary>
        protected internal TElJsonObject FileInsert(string ParentId, string Name, DateTime ContentCreatedAt, DateTime ContentModifiedAt, Stream Data, string Fields)
        {
            TElJsonObject response;
            int op_result;
            string op;
            TElStringList form;
            bool DataNil;
            response = null;
            op = FileComposeUrl(SBStrUtils.__Global.EmptyString, "/content", Fields, true);
            form = new TElStringList();
            DataNil = Data == null;
            // DataNil records whether the stream was created here, so only that stream is freed in
            // finally and a caller's stream is left open.
            if (DataNil)
                Data = new MemoryStream();
            try
            {
                form.Add("parent_id=" + ParentId);
                form.Add("filename=" + Name);
                if (!SBUtils.__Global.IsEmptyDateTime(ContentCreatedAt))
                    form.Add("content_created_at=" + SBUtils.__Global.DateTimeToISO8601Time(ContentCreatedAt, false));
                if (!SBUtils.__Global.IsEmptyDateTime(ContentModifiedAt))
                    form.Add("content_modified_at=" + SBUtils.__Global.DateTimeToISO8601Time(ContentModifiedAt, false));
                op_result = PerformPost(op, SBStrUtils.__Global.EmptyString, Name, form, Data, out response);
                if (op_result != 201)
                    RaiseServerError(op_result, ref response);
            }
            finally
            {
                object __tmp_30 = form;
                SBUtils.__Global.FreeAndNil(ref __tmp_30);
                form = (TElStringList)__tmp_30;
                SBUtils.__Global.ReleaseString(ref op);
                if (DataNil)
                {
                    object __tmp_31 = Data;
                    SBUtils.__Global.FreeAndNil(ref __tmp_31);
                    Data = (Stream)__tmp_31;
                }
            }
            return response;
        }

        /// <summary>
        /// Shorthand without content timestamps. The empty dates make FileInsert leave both date
        /// fields out of the form.
        /// </summary>
        protected internal TElJsonObject FileInsert(string ParentId, string Name, Stream Data, string Fields)
        {
            TElJsonObject result;
            result = FileInsert(ParentId, Name, SBUtils.__Global.EmptyDateTime(), SBUtils.__Global.EmptyDateTime(), Data, Fields);
            return result;
        }

        /// <summary>
        /// Permanent deletion of a trashed file through ObjectPurge.
        /// </summary>
        protected internal void FilePurge(string FileId, string ETag)
        {
            ObjectPurge(FileId, ETag, false);
        }

        /// <summary>
        /// File form of ObjectRestore. Empty NewParentId and NewName restore the file in place
        /// under its old name.
        /// </summary>
        protected internal TElJsonObject FileRestore(string FileId, string NewParentId, string NewName, TElBoxDataStorageObject Obj)
        {
            TElJsonObject result;
            result = ObjectRestore(FileId, NewParentId, NewName, false, Obj);
            return result;
        }

        /// <summary>
        /// Metadata update of a file: the JSON in Data is PUT through ObjectUpdate.
        /// </summary>
        protected internal TElJsonObject FileUpdate(string FileId, string ETag, string Fields, TElJsonObject Data, TElBoxDataStorageObject Obj)
        {
            TElJsonObject result;
            result = ObjectUpdate(FileId, ETag, Fields, false, Data, Obj);
            return result;
        }

        /// <summary>
        /// Content update without a content modification date.
        /// </summary>
        protected internal TElJsonObject FileUpdate(string FileId, string ETag, string Name, Stream Data, string Fields, TElBoxFile Obj)
        {
            TElJsonObject result;
            result = FileUpdate(FileId, ETag, Name, SBUtils.__Global.EmptyDateTime(), Data, Fields, Obj);
            return result;
        }

        /// <summary>
        /// Uploads new content for an existing file to /files/{id}/content on the upload host, with
        /// If-Match when UseETags is on. 201 is success. Without Obj, the raw reply is returned
        /// unchecked.
        /// </summary>
        protected internal TElJsonObject FileUpdate(string FileId, string ETag, string Name, DateTime ContentModifiedAt, Stream Data, string Fields, TElBoxFile Obj)
        {
            TElJsonObject response;
            int op_result;
            string op;
            TElStringList form;
            TElJsonObject Item;
            response = null;
            op = FileComposeUrl(FileId, "/content", Fields, true);
            form = new TElStringList();
            try
            {
                form.Add("filename=" + Name);
                if (!SBUtils.__Global.IsEmptyDateTime(ContentModifiedAt))
                    form.Add("content_modified_at=" + SBUtils.__Global.DateTimeToISO8601Time(ContentModifiedAt, false));
                op_result = PerformPost(op, ETag, Name, form, Data, out response);
                if (op_result != 201)
                    RaiseServerError(op_result, ref response);
            }
            finally
            {
                object __tmp_32 = form;
                SBUtils.__Global.FreeAndNil(ref __tmp_32);
                form = (TElStringList)__tmp_32;
                SBUtils.__Global.ReleaseString(ref op);
            }
            // With Obj, the reply must hold exactly one entry: total_count 1 and an entries array
            // whose first element is an object. That entry is loaded into Obj and the reply freed,
            // so the method returns null. Any mismatch raises the invalid-response error after the
            // reply is freed.
            if (Obj != null)
            {
                try
                {
                    if (response.GetIntegerValue("total_count", 0) != 1)
                        throw new EElBoxDataStorageError(129069, "Invalid server response received");
                    if (response.GetArrayIfExists("entries") == null)
                        throw new EElBoxDataStorageError(129069, "Invalid server response received");
                    Item = response.GetArrayIfExists("entries").GetObjectIfExists(0);
                    if (Item == null)
                        throw new EElBoxDataStorageError(129069, "Invalid server response received");
                    Obj.Load(Item, true);
                }
                finally
                {
                    object __tmp_33 = response;
                    SBUtils.__Global.FreeAndNil(ref __tmp_33);
                    response = (TElJsonObject)__tmp_33;
                }
            }
            return response;
        }

        /// <summary>
        /// Deletes one stored version through /files/{id}/versions/{VersionId}, with If-Match when
        /// UseETags is on. 204 is success.
        /// </summary>
        protected internal void FileVersionDelete(string FileId, string VersionId, string ETag)
        {
            string op;
            int op_result;
            string __tmp_34 = "/versions/" + VersionId;
            op = FileComposeUrl(FileId, __tmp_34, SBStrUtils.__Global.EmptyString, false);
            SBUtils.__Global.ReleaseString(ref __tmp_34);
            TElJsonObject result = null;
            op_result = PerformDelete(op, ETag, true, out result);
            SBUtils.__Global.ReleaseString(ref op);
            if (op_result != 204)
                RaiseServerError(op_result, ref result);
            object __tmp_35 = result;
            SBUtils.__Global.FreeAndNil(ref __tmp_35);
            result = (TElJsonObject)__tmp_35;
        }

        /// <summary>
        /// Lists a file's versions through its /versions sub-path. The caller frees the reply.
        /// </summary>
        protected internal TElJsonObject FileVersionList(string FileId)
        {
            TElJsonObject result;
            int op_result;
            string op;
            result = null;
            op = FileComposeUrl(FileId, "/versions", SBStrUtils.__Global.EmptyString, false);
            op_result = PerformGet(op, SBStrUtils.__Global.EmptyString, false, out result);
            if (op_result != 200)
                RaiseServerError(op_result, ref result);
            SBUtils.__Global.ReleaseString(ref op);
            return result;
        }

        /// <summary>
        /// Makes an older version current by POSTing a body whose "type" is "file_version" and
        /// whose "id" is VersionId to /files/{id}/versions/current. 201 is success and the reply is
        /// returned.
        /// </summary>
        protected internal TElJsonObject FileVersionPromote(string FileId, string VersionId)
        {
            TElJsonObject result;
            int op_result;
            string op;
            string __tmp_36 = "/versions/current";
            op = FileComposeUrl(FileId, __tmp_36, SBStrUtils.__Global.EmptyString, false);
            SBUtils.__Global.ReleaseString(ref __tmp_36);
            TElJsonObject Info = new TElJsonObject();
            try
            {
                Info.SetStringValue("type", "file_version");
                Info.SetStringValue("id", VersionId);
                op_result = PerformPost(op, SBStrUtils.__Global.EmptyString, Info, false, out result);
                if (op_result != 201)
                    RaiseServerError(op_result, ref result);
            }
            finally
            {
                object __tmp_37 = Info;
                SBUtils.__Global.FreeAndNil(ref __tmp_37);
                Info = (TElJsonObject)__tmp_37;
                SBUtils.__Global.ReleaseString(ref op);
            }
            return result;
        }

        /// <summary>
        /// Folders endpoint builder with the same layout as FileComposeUrl on the API host.
        /// Example: id 0 and sub-path "/items" give .../folders/0/items? before any fields.
        /// </summary>
        protected internal string FolderComposeUrl(string FolderId, string AdditionalPath, string Fields)
        {
            string result;
            StringBuilder url = new StringBuilder(ToServiceURL("https://api.box.com/2.0/folders"));
            if (!SBStrUtils.__Global.StringIsEmpty(FolderId))
            {
                url.Append('/');
                url.Append(FolderId);
            }
            if (!SBStrUtils.__Global.StringIsEmpty(AdditionalPath))
                url.Append(AdditionalPath);
            url.Append('?');
            if (!SBStrUtils.__Global.StringIsEmpty(Fields))
            {
                url.Append("fields");
                url.Append('=');
                url.Append(SBEncoding.__Global.URLEncode(Fields));
                url.Append('&');
            }
            result = url.ToString();
            object __tmp_38 = url;
            SBUtils.__Global.FreeAndNil(ref __tmp_38);
            url = (StringBuilder)__tmp_38;
            return result;
        }

        /// <summary>
        /// Folder form of ObjectCopy.
        /// </summary>
        protected internal TElJsonObject FolderCopy(string FolderId, string ETag, string NewParentId, string NewName, string Fields)
        {
            TElJsonObject result;
            result = ObjectCopy(FolderId, ETag, NewParentId, NewName, Fields, true);
            return result;
        }

        /// <summary>
        /// Posts a body with "name" and a "parent" object holding ParentId to the folders
        /// collection. result takes the reply before the status check, but RaiseServerError throws
        /// on any status other than 201, so a reply is returned only on success.
        /// </summary>
        protected internal TElJsonObject FolderCreate(string ParentId, string Name)
        {
            TElJsonObject result;
            TElJsonObject Info = new TElJsonObject();
            TElJsonObject ParentInfo;
            string op;
            int op_result;
            TElJsonObject response;
            try
            {
                Info.SetStringValue("name", Name);
                ParentInfo = new TElJsonObject();
                ParentInfo.SetStringValue("id", ParentId);
                Info.set_Value("parent", ParentInfo);
                op = FolderComposeUrl(SBStrUtils.__Global.EmptyString, SBStrUtils.__Global.EmptyString, SBStrUtils.__Global.EmptyString);
                op_result = PerformPost(op, SBStrUtils.__Global.EmptyString, Info, false, out response);
                result = response;
                if (op_result != 201)
                    RaiseServerError(op_result, ref response);
                SBUtils.__Global.ReleaseString(ref op);
            }
            finally
            {
                object __tmp_39 = Info;
                SBUtils.__Global.FreeAndNil(ref __tmp_39);
                Info = (TElJsonObject)__tmp_39;
            }
            return result;
        }

        /// <summary>
        /// Deletes a folder, with If-Match when UseETags is on. 204 is success.
        /// </summary>
        protected internal void FolderDelete(string FolderId, string ETag, bool Recursive)
        {
            int op_result;
            string op;
            TElJsonObject result = null;
            op = FolderComposeUrl(FolderId, SBStrUtils.__Global.EmptyString, SBStrUtils.__Global.EmptyString);
            // "recursive=true" goes right after the "?" that FolderComposeUrl leaves at the end,
            // giving .../folders/{id}?recursive=true. Without Recursive no parameter is added.
            if (Recursive)
                op += "recursive" + "=" + "true";
            op_result = PerformDelete(op, ETag, true, out result);
            SBUtils.__Global.ReleaseString(ref op);
            if (op_result != 204)
                RaiseServerError(op_result, ref result);
            object __tmp_40 = result;
            SBUtils.__Global.FreeAndNil(ref __tmp_40);
            result = (TElJsonObject)__tmp_40;
        }

        protected internal TElJsonObject FolderGet(string FolderId, string ETag, string Fields, bool Trashed, TElBoxDataStorageObject Obj)
        {
            TElJsonObject result;
            result = ObjectGet(FolderId, ETag, Fields, true, Trashed, Obj);
            return result;
        }

        /// <summary>
        /// Reads one page of a folder's children from its /items sub-path. Offset and Limit are
        /// appended only when non-zero, so 0 leaves the choice to the server. Example: Offset 200
        /// and Limit 100 give .../items?fields=...&amp;offset=200&amp;limit=100.
        /// </summary>
        protected internal TElJsonObject FolderList(string FolderId, string Fields, int Offset, int Limit)
        {
            TElJsonObject result;
            int op_result;
            string op;
            StringBuilder url;
            result = null;
            op = FolderComposeUrl(FolderId, "/items", Fields);
            url = new StringBuilder(op);
            if (Offset != 0)
            {
                url.Append("offset");
                url.Append('=');
                url.Append(Offset.ToString());
                url.Append('&');
            }
            if (Limit != 0)
            {
                url.Append("limit");
                url.Append('=');
                url.Append(Limit.ToString());
            }
            op = url.ToString();
            object __tmp_41 = url;
            SBUtils.__Global.FreeAndNil(ref __tmp_41);
            url = (StringBuilder)__tmp_41;
            op_result = PerformGet(op, SBStrUtils.__Global.EmptyString, false, out result);
            if (op_result != 200)
                RaiseServerError(op_result, ref result);
            SBUtils.__Global.ReleaseString(ref op);
            return result;
        }

        /// <summary>
        /// Permanent deletion of a trashed folder through ObjectPurge.
        /// </summary>
        protected internal void FolderPurge(string FolderId, string ETag)
        {
            ObjectPurge(FolderId, ETag, true);
        }

        /// <summary>
        /// Folder form of ObjectRestore.
        /// </summary>
        protected internal TElJsonObject FolderRestore(string FolderId, string NewParentId, string NewName, TElBoxDataStorageObject Obj)
        {
            TElJsonObject result;
            result = ObjectRestore(FolderId, NewParentId, NewName, true, Obj);
            return result;
        }

        /// <summary>
        /// Folder form of ObjectUpdate.
        /// </summary>
        protected internal TElJsonObject FolderUpdate(string FolderId, string ETag, string Fields, TElJsonObject Data, TElBoxDataStorageObject Obj)
        {
            TElJsonObject result;
            result = ObjectUpdate(FolderId, ETag, Fields, true, Data, Obj);
            return result;
        }

        /// <summary>
        /// Groups endpoint builder. It follows the same id, sub-path and fields layout as the other
        /// builders, so memberships can be reached as a sub-path.
        /// </summary>
        protected internal string GroupComposeUrl(string GroupId, string AdditionalPath, string Fields)
        {
            string result;
            StringBuilder url = new StringBuilder(ToServiceURL("https://api.box.com/2.0/groups"));
            if (!SBStrUtils.__Global.StringIsEmpty(GroupId))
            {
                url.Append('/');
                url.Append(GroupId);
            }
            if (!SBStrUtils.__Global.StringIsEmpty(AdditionalPath))
                url.Append(AdditionalPath);
            url.Append('?');
            if (!SBStrUtils.__Global.StringIsEmpty(Fields))
            {
                url.Append("fields");
                url.Append('=');
                url.Append(SBEncoding.__Global.URLEncode(Fields));
                url.Append('&');
            }
            result = url.ToString();
            object __tmp_42 = url;
            SBUtils.__Global.FreeAndNil(ref __tmp_42);
            url = (StringBuilder)__tmp_42;
            return result;
        }

        /// <summary>
        /// Creates a group from Props posted as JSON. 201 is success and the caller frees the
        /// reply.
        /// </summary>
        protected internal TElJsonObject GroupCreate(TElJsonObject Props, string Fields)
        {
            TElJsonObject result;
            int op_result;
            string op;
            op = GroupComposeUrl(SBStrUtils.__Global.EmptyString, SBStrUtils.__Global.EmptyString, Fields);
            op_result = PerformPost(op, SBStrUtils.__Global.EmptyString, Props, false, out result);
            if (op_result != 201)
                RaiseServerError(op_result, ref result);
            SBUtils.__Global.ReleaseString(ref op);
            return result;
        }

        /// <summary>
        /// Deletes a group with an empty ETag; there is no conditional form. 204 is success.
        /// </summary>
        protected internal void GroupDelete(string GroupId)
        {
            int op_result;
            string op;
            TElJsonObject result = null;
            op = GroupComposeUrl(GroupId, SBStrUtils.__Global.EmptyString, SBStrUtils.__Global.EmptyString);
            op_result = PerformDelete(op, SBStrUtils.__Global.EmptyString, true, out result);
            if (op_result != 204)
                RaiseServerError(op_result, ref result);
            SBUtils.__Global.ReleaseString(ref op);
        }

        /// <summary>
        /// Reads one group. With Obj, the reply is loaded into it and freed, and null is returned.
        /// </summary>
        protected internal TElJsonObject GroupGet(string GroupId, string Fields, TElBoxGroup Obj)
        {
            TElJsonObject result;
            int op_result;
            string op;
            op = GroupComposeUrl(GroupId, SBStrUtils.__Global.EmptyString, Fields);
            op_result = PerformGet(op, SBStrUtils.__Global.EmptyString, false, out result);
            if (op_result != 200)
                RaiseServerError(op_result, ref result);
            SBUtils.__Global.ReleaseString(ref op);
            if (Obj != null)
            {
                try
                {
                    Obj.Load(result, true);
                }
                finally
                {
                    object __tmp_43 = result;
                    SBUtils.__Global.FreeAndNil(ref __tmp_43);
                    result = (TElJsonObject)__tmp_43;
                }
            }
            return result;
        }

        /// <summary>
        /// Lists groups. 200 is success and the caller frees the reply.
        /// </summary>
        protected internal TElJsonObject GroupList(string Fields)
        {
            TElJsonObject result;
            int op_result;
            string op;
            op = GroupComposeUrl(SBStrUtils.__Global.EmptyString, SBStrUtils.__Global.EmptyString, Fields);
            op_result = PerformGet(op, SBStrUtils.__Global.EmptyString, false, out result);
            if (op_result != 200)
                RaiseServerError(op_result, ref result);
            SBUtils.__Global.ReleaseString(ref op);
            return result;
        }

        /// <summary>
        /// Serializes Changes itself and uses the stream form of PerformPut with an empty ETag and
        /// an explicit JSON type. 200 is success. The stream is freed before Obj is loaded.
        /// </summary>
        protected internal TElJsonObject GroupUpdate(string GroupId, TElJsonObject Changes, TElBoxGroup Obj)
        {
            TElJsonObject result;
            int op_result;
            string op;
            MemoryStream Info;
            op = GroupComposeUrl(GroupId, SBStrUtils.__Global.EmptyString, SBStrUtils.__Global.EmptyString);
            Info = new MemoryStream();
            try
            {
                Changes.Write(Info);
                SBStreams.__Global.SetStreamPosition(Info, 0);
                op_result = PerformPut(op, SBStrUtils.__Global.EmptyString, Info, "application/json", false, out result);
                if (op_result != 200)
                    RaiseServerError(op_result, ref result);
            }
            finally
            {
                object __tmp_44 = Info;
                SBUtils.__Global.FreeAndNil(ref __tmp_44);
                Info = (MemoryStream)__tmp_44;
                SBUtils.__Global.ReleaseString(ref op);
            }
            if (Obj != null)
            {
                try
                {
                    Obj.Load(result, true);
                }
                finally
                {
                    object __tmp_45 = result;
                    SBUtils.__Global.FreeAndNil(ref __tmp_45);
                    result = (TElJsonObject)__tmp_45;
                }
            }
            return result;
        }

        /// <summary>
        /// Group memberships endpoint builder. It has no sub-path argument, because listing by
        /// group or user goes through those endpoints instead.
        /// </summary>
        protected internal string MembershipComposeUrl(string MembershipId, string Fields)
        {
            string result;
            StringBuilder url = new StringBuilder(ToServiceURL("https://api.box.com/2.0/group_memberships"));
            if (!SBStrUtils.__Global.StringIsEmpty(MembershipId))
            {
                url.Append('/');
                url.Append(MembershipId);
            }
            url.Append('?');
            if (!SBStrUtils.__Global.StringIsEmpty(Fields))
            {
                url.Append("fields");
                url.Append('=');
                url.Append(SBEncoding.__Global.URLEncode(Fields));
                url.Append('&');
            }
            result = url.ToString();
            object __tmp_46 = url;
            SBUtils.__Global.FreeAndNil(ref __tmp_46);
            url = (StringBuilder)__tmp_46;
            return result;
        }

        /// <summary>
        /// Creates a membership from Props posted as JSON. 201 is success.
        /// </summary>
        protected internal TElJsonObject MembershipCreate(TElJsonObject Props, string Fields)
        {
            TElJsonObject result;
            int op_result;
            string op;
            op = MembershipComposeUrl(SBStrUtils.__Global.EmptyString, Fields);
            op_result = PerformPost(op, SBStrUtils.__Global.EmptyString, Props, false, out result);
            if (op_result != 201)
                RaiseServerError(op_result, ref result);
            SBUtils.__Global.ReleaseString(ref op);
            return result;
        }

        /// <summary>
        /// Deletes a membership with an empty ETag. 204 is success.
        /// </summary>
        protected internal void MembershipDelete(string MembershipId)
        {
            int op_result;
            string op;
            TElJsonObject result = null;
            op = MembershipComposeUrl(MembershipId, SBStrUtils.__Global.EmptyString);
            op_result = PerformDelete(op, SBStrUtils.__Global.EmptyString, true, out result);
            if (op_result != 204)
                RaiseServerError(op_result, ref result);
            SBUtils.__Global.ReleaseString(ref op);
        }

        /// <summary>
        /// Reads one membership. The caller owns the reply.
        /// </summary>
        protected internal TElJsonObject MembershipGet(string MembershipId, string Fields)
        {
            TElJsonObject result;
            int op_result;
            string op;
            op = MembershipComposeUrl(MembershipId, Fields);
            op_result = PerformGet(op, SBStrUtils.__Global.EmptyString, false, out result);
            if (op_result != 200)
                RaiseServerError(op_result, ref result);
            SBUtils.__Global.ReleaseString(ref op);
            return result;
        }

        /// <summary>
        /// Lists a group's memberships through /groups/{id}/memberships.
        /// </summary>
        protected internal TElJsonObject MembershipListByGroup(string GroupId, string Fields)
        {
            TElJsonObject result;
            int op_result;
            string op;
            op = GroupComposeUrl(GroupId, "/memberships", Fields);
            op_result = PerformGet(op, SBStrUtils.__Global.EmptyString, false, out result);
            if (op_result != 200)
                RaiseServerError(op_result, ref result);
            SBUtils.__Global.ReleaseString(ref op);
            return result;
        }

        /// <summary>
        /// Lists a user's memberships through /users/{id}/memberships.
        /// </summary>
        protected internal TElJsonObject MembershipListByUser(string UserId, string Fields)
        {
            TElJsonObject result;
            int op_result;
            string op;
            op = UserComposeUrl(UserId, "/memberships", Fields);
            op_result = PerformGet(op, SBStrUtils.__Global.EmptyString, false, out result);
            if (op_result != 200)
                RaiseServerError(op_result, ref result);
            SBUtils.__Global.ReleaseString(ref op);
            return result;
        }

        /// <summary>
        /// PUTs Changes as JSON with an empty ETag and returns the reply. There is no Obj argument
        /// to load it into.
        /// </summary>
        protected internal TElJsonObject MembershipUpdate(string MembershipId, TElJsonObject Changes)
        {
            TElJsonObject result;
            int op_result;
            string op;
            MemoryStream Info;
            op = MembershipComposeUrl(MembershipId, SBStrUtils.__Global.EmptyString);
            Info = new MemoryStream();
            try
            {
                Changes.Write(Info);
                SBStreams.__Global.SetStreamPosition(Info, 0);
                op_result = PerformPut(op, SBStrUtils.__Global.EmptyString, Info, "application/json", false, out result);
                if (op_result != 200)
                    RaiseServerError(op_result, ref result);
            }
            finally
            {
                object __tmp_47 = Info;
                SBUtils.__Global.FreeAndNil(ref __tmp_47);
                Info = (MemoryStream)__tmp_47;
                SBUtils.__Global.ReleaseString(ref op);
            }
            return result;
        }

        /// <summary>
        /// Shared by FileCopy and FolderCopy. It POSTs a "parent" object holding NewParentId, plus
        /// "name" when a new name is given, to .../{id}/copy, with the ETag as If-Match when
        /// UseETags is on. 201 is success and the copy's JSON is returned for the caller to free.
        /// The URL and the body are released in finally.
        /// </summary>
        protected internal TElJsonObject ObjectCopy(string ObjectId, string ETag, string NewParentId, string NewName, string Fields, bool ObjectIsFolder)
        {
            TElJsonObject result;
            TElJsonObject Info;
            int op_result;
            string op;
            if (ObjectIsFolder)
                op = FolderComposeUrl(ObjectId, "/copy", Fields);
            else
                op = FileComposeUrl(ObjectId, "/copy", Fields, false);
            Info = new TElJsonObject();
            try
            {
                Info.set_Value("parent", new TElJsonObject());
                (Info.get_Value("parent") as TElJsonObject).SetStringValue("id", NewParentId);
                if (!SBStrUtils.__Global.StringIsEmpty(NewName))
                    Info.SetStringValue("name", NewName);
                op_result = PerformPost(op, ETag, Info, false, out result);
                if (op_result != 201)
                    RaiseServerError(op_result, ref result);
            }
            finally
            {
                SBUtils.__Global.ReleaseString(ref op);
                object __tmp_48 = Info;
                SBUtils.__Global.FreeAndNil(ref __tmp_48);
                Info = (TElJsonObject)__tmp_48;
            }
            return result;
        }

        /// <summary>
        /// Shared by FileGet and FolderGet. Trashed inserts "/trash" after the id to read an item
        /// in the trash. The ETag goes to PerformGet and so becomes If-None-Match. With Obj, Load
        /// receives whether a field list was requested, then the reply is freed and null returned.
        /// </summary>
        protected internal TElJsonObject ObjectGet(string ObjectId, string ETag, string Fields, bool ObjectIsFolder, bool Trashed, TElBoxDataStorageObject Obj)
        {
            TElJsonObject result;
            int op_result;
            string op, Path;
            if (Trashed)
                Path = "/trash";
            else
                Path = SBStrUtils.__Global.EmptyString;
            if (ObjectIsFolder)
                op = FolderComposeUrl(ObjectId, Path, Fields);
            else
                op = FileComposeUrl(ObjectId, Path, Fields, false);
            op_result = PerformGet(op, ETag, false, out result);
            if (op_result != 200)
                RaiseServerError(op_result, ref result);
            if (Obj != null)
            {
                try
                {
                    Obj.Load(result, !SBStrUtils.__Global.StringIsEmpty(Fields));
                }
                finally
                {
                    object __tmp_49 = result;
                    SBUtils.__Global.FreeAndNil(ref __tmp_49);
                    result = (TElJsonObject)__tmp_49;
                }
            }
            return result;
        }

        /// <summary>
        /// Shared by FilePurge and FolderPurge. It sends DELETE to the item's /trash sub-path, with
        /// If-Match when UseETags is on. 204 is success.
        /// </summary>
        protected internal void ObjectPurge(string ObjectId, string ETag, bool ObjectIsFolder)
        {
            int op_result;
            string op;
            TElJsonObject result = null;
            if (ObjectIsFolder)
                op = FolderComposeUrl(ObjectId, "/trash", SBStrUtils.__Global.EmptyString);
            else
                op = FileComposeUrl(ObjectId, "/trash", SBStrUtils.__Global.EmptyString, false);
            op_result = PerformDelete(op, ETag, true, out result);
            if (op_result != 204)
                RaiseServerError(op_result, ref result);
            object __tmp_50 = result;
            SBUtils.__Global.FreeAndNil(ref __tmp_50);
            result = (TElJsonObject)__tmp_50;
        }

        /// <summary>
        /// POSTs to the trashed item's own URL, not its /trash sub-path, with a fixed field list so
        /// the reply describes the restored item. The body is built only when a new name or parent
        /// is wanted. With neither, Info stays null and the bodiless post is used. 201 is success.
        /// </summary>
        protected internal TElJsonObject ObjectRestore(string ObjectId, string NewParentId, string NewName, bool ObjectIsFolder, TElBoxDataStorageObject Obj)
        {
            TElJsonObject result;
            int op_result;
            string op;
            TElJsonObject Info;
            if (ObjectIsFolder)
                op = FolderComposeUrl(ObjectId, SBStrUtils.__Global.EmptyString, "sequence_id,etag,name,created_at,modified_at,description,size,created_by,modified_by,trashed_at,purged_at,content_created_at,content_modified_at,owned_by,shared_link,folder_upload_email,parent,path_collection,item_status,sync_state,has_collaborations");
            else
                op = FileComposeUrl(ObjectId, SBStrUtils.__Global.EmptyString, "sequence_id,etag,name,created_at,modified_at,description,size,created_by,modified_by,trashed_at,purged_at,content_created_at,content_modified_at,owned_by,shared_link,folder_upload_email,parent,path_collection,item_status,sync_state,has_collaborations", false);
            result = null;
            if (SBStrUtils.__Global.StringIsEmpty(NewParentId) && SBStrUtils.__Global.StringIsEmpty(NewName))
                Info = null;
            else
            {
                Info = new TElJsonObject();
                if (!SBStrUtils.__Global.StringIsEmpty(NewName))
                    Info.SetStringValue("name", NewName);
                if (!SBStrUtils.__Global.StringIsEmpty(NewParentId))
                {
                    Info.set_Value("parent", new TElJsonObject());
                    (Info.get_Value("parent") as TElJsonObject).SetStringValue("id", NewParentId);
                }
            }
            try
            {
                op_result = PerformPost(op, SBStrUtils.__Global.EmptyString, Info, false, out result);
            }
            finally
            {
                SBUtils.__Global.ReleaseString(ref op);
                object __tmp_51 = Info;
                SBUtils.__Global.FreeAndNil(ref __tmp_51);
                Info = (TElJsonObject)__tmp_51;
            }
            if (op_result != 201)
                RaiseServerError(op_result, ref result);
            // Unlike the Get and Update helpers, the reply is returned even after Obj has been
            // loaded, so the caller owns it in both cases. Only a failing Load frees it before
            // rethrowing.
            if (Obj != null)
            {
                try
                {
                    Obj.Load(result, true);
                }
                catch (Exception)
                {
                    object __tmp_52 = result;
                    SBUtils.__Global.FreeAndNil(ref __tmp_52);
                    result = (TElJsonObject)__tmp_52;
                    throw;
                }
            }
            return result;
        }

        /// <summary>
        /// Shared by FileUpdate and FolderUpdate. It PUTs Data as JSON with the ETag as If-Match
        /// when UseETags is on. 200 is success. With Obj, the reply is loaded into it and freed,
        /// and null returned.
        /// </summary>
        protected internal TElJsonObject ObjectUpdate(string ObjectId, string ETag, string Fields, bool ObjectIsFolder, TElJsonObject Data, TElBoxDataStorageObject Obj)
        {
            TElJsonObject result;
            int op_result;
            string op;
            if (ObjectIsFolder)
                op = FolderComposeUrl(ObjectId, SBStrUtils.__Global.EmptyString, Fields);
            else
                op = FileComposeUrl(ObjectId, SBStrUtils.__Global.EmptyString, Fields, false);
            op_result = PerformPut(op, ETag, Data, false, out result);
            if (op_result != 200)
                RaiseServerError(op_result, ref result);
            SBUtils.__Global.ReleaseString(ref op);
            if (Obj != null)
            {
                try
                {
                    Obj.Load(result, true);
                }
                finally
                {
                    object __tmp_53 = result;
                    SBUtils.__Global.FreeAndNil(ref __tmp_53);
                    result = (TElJsonObject)__tmp_53;
                }
            }
            return result;
        }

        /// <summary>
        /// Users endpoint builder with the same layout as the others. It also serves the
        /// memberships and email-alias sub-paths.
        /// </summary>
        protected internal string UserComposeUrl(string UserId, string AdditionalPath, string Fields)
        {
            string result;
            StringBuilder url = new StringBuilder(ToServiceURL("https://api.box.com/2.0/users"));
            if (!SBStrUtils.__Global.StringIsEmpty(UserId))
            {
                url.Append('/');
                url.Append(UserId);
            }
            if (!SBStrUtils.__Global.StringIsEmpty(AdditionalPath))
                url.Append(AdditionalPath);
            url.Append('?');
            if (!SBStrUtils.__Global.StringIsEmpty(Fields))
            {
                url.Append("fields");
                url.Append('=');
                url.Append(SBEncoding.__Global.URLEncode(Fields));
                url.Append('&');
            }
            result = url.ToString();
            object __tmp_54 = url;
            SBUtils.__Global.FreeAndNil(ref __tmp_54);
            url = (StringBuilder)__tmp_54;
            return result;
        }

        /// <summary>
        /// Creates a user from Props posted as JSON. 201 is success.
        /// </summary>
        protected internal TElJsonObject UserCreate(TElJsonObject Props, string Fields)
        {
            TElJsonObject result;
            int op_result;
            string op;
            op = UserComposeUrl(SBStrUtils.__Global.EmptyString, SBStrUtils.__Global.EmptyString, Fields);
            op_result = PerformPost(op, SBStrUtils.__Global.EmptyString, Props, false, out result);
            if (op_result != 201)
                RaiseServerError(op_result, ref result);
            SBUtils.__Global.ReleaseString(ref op);
            return result;
        }

        /// <summary>
        /// Deletes a user with an empty ETag. 204 is success.
        /// </summary>
        protected internal void UserDelete(string UserId)
        {
            int op_result;
            string op;
            TElJsonObject result = null;
            op = UserComposeUrl(UserId, SBStrUtils.__Global.EmptyString, SBStrUtils.__Global.EmptyString);
            op_result = PerformDelete(op, SBStrUtils.__Global.EmptyString, true, out result);
            if (op_result != 204)
                RaiseServerError(op_result, ref result);
            SBUtils.__Global.ReleaseString(ref op);
        }

        /// <summary>
        /// Reads one user. GetAccountInfo calls this with the id "me" and no Obj.
        /// </summary>
        protected internal TElJsonObject UserGet(string UserId, string Fields, TElBoxUser Obj)
        {
            TElJsonObject result;
            int op_result;
            string op;
            op = UserComposeUrl(UserId, SBStrUtils.__Global.EmptyString, Fields);
            op_result = PerformGet(op, SBStrUtils.__Global.EmptyString, false, out result);
            if (op_result != 200)
                RaiseServerError(op_result, ref result);
            SBUtils.__Global.ReleaseString(ref op);
            if (Obj != null)
            {
                try
                {
                    Obj.Load(result, true);
                }
                finally
                {
                    object __tmp_55 = result;
                    SBUtils.__Global.FreeAndNil(ref __tmp_55);
                    result = (TElJsonObject)__tmp_55;
                }
            }
            return result;
        }

        /// <summary>
        /// Lists users. 200 is success and the caller frees the reply.
        /// </summary>
        protected internal TElJsonObject UserList(string Fields)
        {
            TElJsonObject result;
            int op_result;
            string op;
            op = UserComposeUrl(SBStrUtils.__Global.EmptyString, SBStrUtils.__Global.EmptyString, Fields);
            op_result = PerformGet(op, SBStrUtils.__Global.EmptyString, false, out result);
            if (op_result != 200)
                RaiseServerError(op_result, ref result);
            SBUtils.__Global.ReleaseString(ref op);
            return result;
        }

        /// <summary>
        /// Same pattern as GroupUpdate: Changes are written to a stream and PUT as JSON with an
        /// empty ETag, and Obj is loaded after the stream is freed.
        /// </summary>
        protected internal TElJsonObject UserUpdate(string UserId, TElJsonObject Changes, TElBoxUser Obj)
        {
            TElJsonObject result;
            int op_result;
            string op;
            MemoryStream Info;
            op = UserComposeUrl(UserId, SBStrUtils.__Global.EmptyString, SBStrUtils.__Global.EmptyString);
            Info = new MemoryStream();
            try
            {
                Changes.Write(Info);
                SBStreams.__Global.SetStreamPosition(Info, 0);
                op_result = PerformPut(op, SBStrUtils.__Global.EmptyString, Info, "application/json", false, out result);
                if (op_result != 200)
                    RaiseServerError(op_result, ref result);
            }
            finally
            {
                object __tmp_56 = Info;
                SBUtils.__Global.FreeAndNil(ref __tmp_56);
                Info = (MemoryStream)__tmp_56;
                SBUtils.__Global.ReleaseString(ref op);
            }
            if (Obj != null)
            {
                try
                {
                    Obj.Load(result, true);
                }
                finally
                {
                    object __tmp_57 = result;
                    SBUtils.__Global.FreeAndNil(ref __tmp_57);
                    result = (TElJsonObject)__tmp_57;
                }
            }
            return result;
        }

        /// <summary>
        /// Builds "/email_aliases", or "/email_aliases/{AliasId}" when an alias id is given, and
        /// passes it as the sub-path to UserComposeUrl, so the fields part lands after the alias
        /// path. Example: user 7 and alias 9 with no fields give .../users/7/email_aliases/9?.
        /// </summary>
        protected internal string UserEmailAliasComposeUrl(string UserId, string AliasId, string Fields)
        {
            string result;
            StringBuilder url = new StringBuilder("/email_aliases");
            if (!SBStrUtils.__Global.StringIsEmpty(AliasId))
            {
                url.Append('/');
                url.Append(AliasId);
            }
            result = url.ToString();
            object __tmp_58 = url;
            SBUtils.__Global.FreeAndNil(ref __tmp_58);
            url = (StringBuilder)__tmp_58;
            result = UserComposeUrl(UserId, result, Fields);
            return result;
        }

        /// <summary>
        /// Posts a body holding only "email" to the user's alias list. 201 is success and the new
        /// alias is returned.
        /// </summary>
        protected internal TElJsonObject UserEmailAliasAdd(string UserId, string Email, string Fields)
        {
            TElJsonObject result;
            int op_result;
            string op;
            TElJsonObject Info;
            op = UserEmailAliasComposeUrl(UserId, SBStrUtils.__Global.EmptyString, Fields);
            Info = new TElJsonObject();
            try
            {
                Info.SetStringValue("email", Email);
                op_result = PerformPost(op, SBStrUtils.__Global.EmptyString, Info, false, out result);
                if (op_result != 201)
                    RaiseServerError(op_result, ref result);
            }
            finally
            {
                object __tmp_59 = Info;
                SBUtils.__Global.FreeAndNil(ref __tmp_59);
                Info = (TElJsonObject)__tmp_59;
                SBUtils.__Global.ReleaseString(ref op);
            }
            return result;
        }

        /// <summary>
        /// Deletes one alias unconditionally. 204 is success.
        /// </summary>
        protected internal void UserEmailAliasDelete(string UserId, string AliasId)
        {
            int op_result;
            string op;
            TElJsonObject result = null;
            op = UserEmailAliasComposeUrl(UserId, AliasId, SBStrUtils.__Global.EmptyString);
            op_result = PerformDelete(op, SBStrUtils.__Global.EmptyString, true, out result);
            if (op_result != 204)
                RaiseServerError(op_result, ref result);
            SBUtils.__Global.ReleaseString(ref op);
        }

        /// <summary>
        /// Lists a user's aliases. 200 is success.
        /// </summary>
        protected internal TElJsonObject UserEmailAliasList(string UserId, string Fields)
        {
            TElJsonObject result;
            int op_result;
            string op;
            op = UserEmailAliasComposeUrl(UserId, SBStrUtils.__Global.EmptyString, Fields);
            op_result = PerformGet(op, SBStrUtils.__Global.EmptyString, false, out result);
            if (op_result != 200)
                RaiseServerError(op_result, ref result);
            SBUtils.__Global.ReleaseString(ref op);
            return result;
        }

        /// <summary>
        /// Base-class hook that fetches one item and wraps it. Null Params means the root folder,
        /// id "0", with the default folder field list. A TElBoxAcquireParams supplies the id, ETag,
        /// fields, kind and trash flag, and an empty folder id also means the root. Any other type
        /// is rejected before a request is made.
        /// </summary>
        protected internal override TElCustomDataStorageObject DSAcquireObject(object Params)
        {
            TElBoxDataStorageObject result;
            string ID, ETag, Fields;
            bool Folder, Trashed;
            if (Params == null)
            {
                ID = "0";
                ETag = SBStrUtils.__Global.EmptyString;
                Fields = "sequence_id,etag,name,created_at,modified_at,description,size,created_by,modified_by,trashed_at,purged_at,content_created_at,content_modified_at,owned_by,shared_link,folder_upload_email,parent,path_collection,item_status,sync_state,has_collaborations";
                Folder = true;
                Trashed = false;
            }
            else if (Params is TElBoxAcquireParams)
            {
                ID = ((TElBoxAcquireParams)Params).ID;
                ETag = ((TElBoxAcquireParams)Params).ETag;
                Fields = ((TElBoxAcquireParams)Params).Fields;
                Folder = ((TElBoxAcquireParams)Params).Folder;
                Trashed = ((TElBoxAcquireParams)Params).Trashed;
                if (Folder && SBStrUtils.__Global.StringIsEmpty(ID))
                    ID = "0";
            }
            else
                throw new EElBoxDataStorageError(129030, "Invalid operation parameter(s)");
            DSStartOperation(TSBDataStorageOperation.dsoReadInfo);
            TElJsonObject Response;
            if (Folder)
                Response = FolderGet(ID, ETag, Fields, Trashed, null);
            else
                Response = FileGet(ID, ETag, Fields, Trashed, null);
            // The reply is freed in every case. A type other than folder or file raises, and a
            // Load failure frees the half-built object before rethrowing, so the caller receives
            // either a loaded object or an exception.
            try
            {
                result = CreateDataObject(Response);
                if (result == null)
                    throw new EElBoxDataStorageError(129069, "Invalid server response received");
                try
                {
                    result.Load(Response, false);
                }
                catch (Exception)
                {
                    object __tmp_60 = result;
                    SBUtils.__Global.FreeAndNil(ref __tmp_60);
                    result = (TElBoxDataStorageObject)__tmp_60;
                    throw;
                }
            }
            finally
            {
                object __tmp_61 = Response;
                SBUtils.__Global.FreeAndNil(ref __tmp_61);
                Response = (TElJsonObject)__tmp_61;
            }
            DSFinishOperation(TSBDataStorageOperation.dsoReadInfo);
            return result;
        }

        /// <summary>
        /// A null Obj returns without any request. When present, Params must be a boxed bool
        /// selecting recursive folder deletion; any other type fails at the cast. Folders go
        /// through FolderDelete and every other Box object is treated as a file. The base
        /// implementation runs only after the server call has succeeded.
        /// </summary>
        protected internal override void DSDeleteObject(ref TElCustomDataStorageObject Obj, object Params)
        {
            bool Recursive;
            if (Obj == null)
                return;
            if (!(Obj is TElBoxDataStorageObject))
                throw new EElBoxDataStorageError(129030, "Invalid operation parameter(s)");
            if (Params == null)
                Recursive = false;
            else
                Recursive = (bool)Params;
            DSStartOperation(TSBDataStorageOperation.dsoDelete);
            if (Obj is TElBoxFolder)
                FolderDelete(((TElBoxFolder)Obj).ID, ((TElBoxFolder)Obj).ETag, Recursive);
            else
                FileDelete(((TElBoxFile)Obj).ID, ((TElBoxFile)Obj).ETag);
            DSFinishOperation(TSBDataStorageOperation.dsoDelete);
            base.DSDeleteObject(ref Obj, Params);
        }

        /// <summary>
        /// Always throws the must-not-be-executed error; DSSetSecMetadata below does the same.
        /// </summary>
        protected internal override bool DSGetSecMetadata(TElCustomDataStorageObject Obj, object Params, ref byte[] Metadata)
        {
            throw new EElBoxDataStorageError(129067, "This operation must not be executed");
        }

        /// <summary>
        /// Reports exactly six supported features: object read and write, metadata get and set,
        /// copy and delete. Every other feature is reported as unsupported.
        /// </summary>
        protected internal override bool DSIsFeatureSupported(TSBDSDataStorageFeature Feature)
        {
            return Feature == TSBDSDataStorageFeature.dsfObjectRead || Feature == TSBDSDataStorageFeature.dsfObjectWrite || Feature == TSBDSDataStorageFeature.dsfMetadataGet || Feature == TSBDSDataStorageFeature.dsfMetadataSet || Feature == TSBDSDataStorageFeature.dsfCopy || Feature == TSBDSDataStorageFeature.dsfDelete;
        }

        /// <summary>
        /// Lists a folder's children into Objects, fetching pages until the expected count is
        /// reached. Null Params lists the root folder, id "0", with a default field list and no
        /// paging. Otherwise Params must be TElBoxListParams. ListTrashed passes the id "trash"
        /// here.
        /// </summary>
        protected internal override void DSList(object Params, TElDataStorageObjectList Objects)
        {
            string ID, Fields;
            int Offset;
            int Limit;
            int Count;
            int Received;
            int __tmp_62;
            if (Params == null)
            {
                ID = "0";
                Fields = "sequence_id,etag,sha1,name,description,size,created_at,modified_at,trashed_at,purged_at,content_created_at,content_modified_at,created_by,modified_by,owned_by,shared_link,parent,item_status,folder_upload_email,version_number,comment_count,sync_state,has_collaborations";
                Offset = 0;
                Limit = 0;
            }
            else
            {
                if (!(Params is TElBoxListParams))
                    throw new EElBoxDataStorageError(129030, "Invalid operation parameter(s)");
                ID = ((TElBoxListParams)Params).ID;
                Fields = ((TElBoxListParams)Params).Fields;
                Offset = ((TElBoxListParams)Params).Offset;
                Limit = ((TElBoxListParams)Params).Limit;
            }
            Count = 0;
            // Total starts as Limit. When no limit was given, it is replaced by the server's
            // total_count from the first page.
            int Total = Limit;
            DSStartOperation(TSBDataStorageOperation.dsoList);
            while (true)
            {
                TElJsonObject Response = FolderList(ID, Fields, Offset, Limit);
                try
                {
                    if (Total == 0)
                        Total = (int)Response.GetIntegerValue("total_count");
                    TElJsonArray Items = Response.GetArrayIfExists("entries");
                    if (Items == null)
                        throw new EElBoxDataStorageError(129069, "Invalid server response received");
                    Received = Items.Length;
                    __tmp_62 = Items.Length - 1;
                    for (int I = 0; I <= __tmp_62; I++)
                    {
                        TElJsonObject Data = Items.GetObjectIfExists(I);
                        if (Data != null)
                        {
                            // Count grows for every object entry, including ones of another type
                            // and ones whose Load failed. Count therefore tracks the entries the
                            // server reported, not the objects added.
                            TElBoxDataStorageObject obj = CreateDataObject(Data);
                            if (obj != null)
                            {
                                try
                                {
                                    obj.Load(Data, false);
                                    obj.AddToList(Objects);
                                }
                                catch (Exception E)
                                {
                                    // A load failure that DefaultExceptionHandler does not claim
                                    // is swallowed: the object is freed and listing continues with
                                    // the next entry.
                                    if (SBUtils.__Global.DefaultExceptionHandler(E))
                                        throw;
                                    object __tmp_63 = obj;
                                    SBUtils.__Global.FreeAndNil(ref __tmp_63);
                                    obj = (TElBoxDataStorageObject)__tmp_63;
                                }
                            }
                            Count++;
                        }
                    }
                    // Without a limit, the offset advances by the page actually received. With a
                    // limit, it advances by the limit.
                    if (Limit == 0)
                        Offset += Items.Length;
                    else
                        Offset += Limit;
                }
                finally
                {
                    object __tmp_64 = Response;
                    SBUtils.__Global.FreeAndNil(ref __tmp_64);
                    Response = (TElJsonObject)__tmp_64;
                }
                // The loop stops once Total entries have been counted or a page comes back empty.
                // Example: no limit, total_count 250 and pages of 100: the offset goes 0, 100,
                // 200, and Count reaches 250 on the third page. With Limit 100 and Offset 0, Total
                // is 100 and one full page ends the loop.
                if (Count == Total || Received == 0)
                    break;
            }
            DSFinishOperation(TSBDataStorageOperation.dsoList);
        }

        /// <summary>
        /// Copies a file or folder on the server. With null Params the destination id and new name
        /// are empty and a default field list for the object's kind is used. Otherwise Params must
        /// be TElBoxCopyParams. The source's own ETag goes with the request. The copy's JSON is
        /// loaded into a new object and then freed. A Load failure frees the object and rethrows.
        /// </summary>
        protected internal override TElCustomDataStorageObject DSRawCopyObject(TElCustomDataStorageObject Obj, object Params, byte[] Metadata, bool PreserveMetadata, TSBDataStorageProgressFunc ProgressFunc)
        {
            TElCustomDataStorageObject result;
            TElJsonObject Response;
            string DestID, NewName, Fields;
            bool Folder;
            if (Obj == null || !(Obj is TElBoxDataStorageObject))
                throw new EElBoxDataStorageError(129030, "Invalid operation parameter(s)");
            TElBoxDataStorageObject SrcObj = Obj as TElBoxDataStorageObject;
            Folder = SrcObj is TElBoxFolder;
            if (Params == null)
            {
                DestID = SBStrUtils.__Global.EmptyString;
                NewName = SBStrUtils.__Global.EmptyString;
                if (Folder)
                    Fields = "sequence_id,etag,name,created_at,modified_at,description,size,created_by,modified_by,trashed_at,purged_at,content_created_at,content_modified_at,owned_by,shared_link,folder_upload_email,parent,path_collection,item_status,sync_state,has_collaborations";
                else
                    Fields = "sequence_id,etag,sha1,name,description,size,created_at,modified_at,trashed_at,purged_at,content_created_at,content_modified_at,created_by,modified_by,owned_by,shared_link,parent,path_collection,item_status,version_number,comment_count";
            }
            else
            {
                if (!(Params is TElBoxCopyParams))
                    throw new EElBoxDataStorageError(129030, "Invalid operation parameter(s)");
                else
                {
                    DestID = (Params as TElBoxCopyParams).DestID;
                    NewName = (Params as TElBoxCopyParams).NewName;
                    Fields = (Params as TElBoxCopyParams).Fields;
                }
            }
            DSStartOperation(TSBDataStorageOperation.dsoCopy);
            if (Folder)
                Response = FolderCopy(SrcObj.ID, SrcObj.ETag, DestID, NewName, Fields);
            else
                Response = FileCopy(SrcObj.ID, SrcObj.ETag, DestID, NewName, Fields);
            try
            {
                result = CreateDataObject(Response);
                try
                {
                    (result as TElBoxDataStorageObject).Load(Response, false);
                }
                catch (Exception)
                {
                    object __tmp_65 = result;
                    SBUtils.__Global.FreeAndNil(ref __tmp_65);
                    result = (TElCustomDataStorageObject)__tmp_65;
                    throw;
                }
            }
            finally
            {
                object __tmp_66 = Response;
                SBUtils.__Global.FreeAndNil(ref __tmp_66);
                Response = (TElJsonObject)__tmp_66;
            }
            DSFinishOperation(TSBDataStorageOperation.dsoCopy);
            return result;
        }

        /// <summary>
        /// Downloads a file's content, or a byte range of it, into Stream through a progress proxy.
        /// Folders are refused. The client's output is pointed at the proxy for this one request,
        /// with If-Match from the file's ETag when UseETags is on.
        /// </summary>
        protected internal override void DSRawReadBlock(long Offset, long Size, Stream Stream, ref long Read, TElCustomDataStorageObject Obj, object Params, TSBDataStorageProgressFunc ProgressFunc)
        {
            TElProxyStream ProxyStream;
            int StatusCode;
            long InitialPos;
            int RangeIndex;
            string RangeHeader;
            if (Obj == null || !(Obj is TElBoxDataStorageObject))
                throw new EElBoxDataStorageError(129030, "Invalid operation parameter(s)");
            if (Obj is TElBoxFolder)
                throw new EElBoxDataStorageError(129074, "Cannot read from a folder object");
            CheckTransport();
            DSStartOperation(TSBDataStorageOperation.dsoRead);
            InitialPos = SBStreams.__Global.StreamPosition(Stream);
            RangeIndex = -1;
            ProxyStream = CreateProxyStream(Stream, Size, false, ProgressFunc);
            string url = null;
            try
            {
                FHttpClient.OutputStream = ProxyStream;
                if (FUseETags)
                    FHttpClient.RequestParameters.IfMatch = (Obj as TElBoxFile).ETag;
                // A Range header is added when Offset is 0 or more or Size is positive, and a
                // negative Offset becomes 0. Examples: Offset 100 and Size 50 give
                // "bytes=100-149"; Offset -1 and Size 50 give "bytes=0-49"; Offset 10 and Size 0
                // give "bytes=10-". Offset -1 with Size -1, as DSRawReadObject passes, sends no
                // range and fetches everything.
                if (Offset >= 0 || Size > 0)
                {
                    if (Offset < 0)
                        Offset = 0;
                    RangeHeader = "Range: bytes=" + SBStrUtils.__Global.IntToStr(Offset) + "-";
                    if (Size > 0)
                        RangeHeader = RangeHeader + SBStrUtils.__Global.IntToStr(Offset + Size - 1);
                    // The index returned by Add is kept so finally can remove exactly this header
                    // again.
                    RangeIndex = FHttpClient.RequestParameters.CustomHeaders.Add(RangeHeader);
                }
                url = FileComposeUrl((Obj as TElBoxFile).ID, "/content", SBStrUtils.__Global.EmptyString, false);
                StatusCode = FHttpClient.Get(url);
            }
            finally
            {
                SBUtils.__Global.ReleaseString(ref url);
                FHttpClient.RequestParameters.IfMatch = SBStrUtils.__Global.EmptyString;
                // Whatever happens, the client is closed and its output restored to FHttpOutput,
                // so later metadata requests write into the shared buffer again. The proxy is
                // freed and the Range header removed.
                FHttpClient.Close(true);
                FHttpClient.OutputStream = FHttpOutput;
                object __tmp_67 = ProxyStream;
                SBUtils.__Global.FreeAndNil(ref __tmp_67);
                ProxyStream = (TElProxyStream)__tmp_67;
                if (RangeIndex >= 0)
                    FHttpClient.RequestParameters.CustomHeaders.RemoveAt(RangeIndex);
            }
            // 202 means the content cannot be served yet. The response headers are searched
            // case-insensitively for Retry-After. The rest of that header line, taken from a fixed
            // offset and trimmed, fills the {0} of the error message; the url variable is reused
            // to hold it and stays null when the header is absent.
            if (StatusCode == 202)
            {
                int __tmp_68 = FHttpClient.ResponseHeaders.Count - 1;
                RangeIndex = 0;
                if (RangeIndex <= __tmp_68)
                {
                    __tmp_68++;
                    do
                    {
                        if (SBStrUtils.__Global.StringStartsWith(FHttpClient.ResponseHeaders.get_Strings(RangeIndex), "Retry-After:", true))
                        {
                            url = SBStrUtils.__Global.StringTrim(SBStrUtils.__Global.StringSubstring(FHttpClient.ResponseHeaders.get_Strings(RangeIndex), 11));
                            break;
                        }
                        RangeIndex++;
                    }
                    while (RangeIndex != __tmp_68);
                }
                throw new EElBoxDataStorageError(129083, "File content is not ready yet. Please try again in {0} seconds", url);
            }
            // Besides 202, only 200 (whole content) and 206 (a range) count as success. Any other
            // status raises with the server's reason phrase.
            if (StatusCode != 200 && StatusCode != 206)
                throw new EElBoxDataStorageError(129029, StatusCode, "HTTP request to Box server failed. Status: {0}. Message: {1}.", StatusCode, FHttpClient.ServerReasonPhrase);
            // The byte count is measured from the target stream's movement, not from the proxy
            // counters. Example: a stream at position 500 before the read and 1500 after reports
            // 1000 bytes.
            Read = SBStreams.__Global.StreamPosition(Stream) - InitialPos;
            DSFinishOperation(TSBDataStorageOperation.dsoRead);
        }

        /// <summary>
        /// Whole-object read: -1 for both offset and size sends no Range header, and the proxy
        /// takes its total from the content length.
        /// </summary>
        protected internal override void DSRawReadObject(Stream Stream, TElCustomDataStorageObject Obj, object Params, TSBDataStorageProgressFunc ProgressFunc)
        {
            long Read = 0;
            DSRawReadBlock(-1, -1, Stream, ref Read, Obj, Params, ProgressFunc);
        }

        /// <summary>
        /// Always throws. Partial writes are not supported, and content is written only as a whole
        /// object through DSRawWriteObject.
        /// </summary>
        protected internal override void DSRawWriteBlock(Stream Stream, long Count, long Offset, byte[] Metadata, bool OverwriteMetadata, ref long Written, TElCustomDataStorageObject Obj, object Params, TSBDataStorageProgressFunc ProgressFunc)
        {
            throw new EElBoxDataStorageError(129026, "Unsupported operation");
        }

        /// <summary>
        /// Uploads Stream as file content. Embedded metadata must be empty. TElBoxCreateParams
        /// creates a new file under ParentID. TElBoxWriteParams replaces the content of the file
        /// with the given id. With no Params, a TElBoxFile object supplies its own id, name and
        /// ETag. Any other combination is rejected.
        /// </summary>
        protected internal override void DSRawWriteObject(Stream Stream, long Count, byte[] Metadata, TElCustomDataStorageObject Obj, object Params, TSBDataStorageProgressFunc ProgressFunc)
        {
            string ID, ParentID, Name, ETag;
            DateTime CreatedAt, ModifiedAt;
            if ((Metadata != null ? Metadata.Length : 0) != 0)
                throw new EElBoxDataStorageError(129030, "Invalid operation parameter(s)");
            if (Params != null)
            {
                if (Params is TElBoxCreateParams)
                {
                    ID = SBStrUtils.__Global.EmptyString;
                    Name = (Params as TElBoxCreateParams).Name;
                    ETag = SBStrUtils.__Global.EmptyString;
                    ParentID = (Params as TElBoxCreateParams).ParentID;
                    CreatedAt = (Params as TElBoxCreateParams).CreatedAt;
                    ModifiedAt = (Params as TElBoxCreateParams).ModifiedAt;
                }
                else if (Params is TElBoxWriteParams)
                {
                    ID = (Params as TElBoxWriteParams).ID;
                    Name = (Params as TElBoxWriteParams).Name;
                    ETag = (Params as TElBoxWriteParams).ETag;
                    ParentID = SBStrUtils.__Global.EmptyString;
                    CreatedAt = SBUtils.__Global.EmptyDateTime();
                    ModifiedAt = (Params as TElBoxWriteParams).ModifiedAt;
                }
                else
                    throw new EElBoxDataStorageError(129030, "Invalid operation parameter(s)");
            }
            else if (Obj != null && Obj is TElBoxFile)
            {
                ID = (Obj as TElBoxFile).ID;
                Name = (Obj as TElBoxFile).Name;
                ETag = (Obj as TElBoxFile).ETag;
                ParentID = SBStrUtils.__Global.EmptyString;
                CreatedAt = SBUtils.__Global.EmptyDateTime();
                ModifiedAt = SBUtils.__Global.EmptyDateTime();
            }
            else
                throw new EElBoxDataStorageError(129030, "Invalid operation parameter(s)");
            DSStartOperation(TSBDataStorageOperation.dsoWrite);
            // The upload size is the part of the stream after its current position, capped by
            // Count when Count is positive and smaller. Example: size 1000, position 200 and Count
            // 300 give 300; Count 0 gives 800. The figure is handed to the proxy as the progress
            // total.
            long available = SBDataStorageUtils.__Global.TryGetStreamSize(Stream) - SBStreams.__Global.StreamPosition(Stream);
            if (Count > 0 && Count < available)
                available = Count;
            TElProxyStream ProxyStream = CreateProxyStream(Stream, available, true, ProgressFunc);
            try
            {
                // An empty id selects creation, which happens only with TElBoxCreateParams; the
                // other two sources take the update branch.
                if (SBStrUtils.__Global.StringIsEmpty(ID))
                {
                    TElJsonObject Response = null;
                    try
                    {
                        Response = FileInsert(ParentID, Name, CreatedAt, ModifiedAt, ProxyStream, "sequence_id,etag,sha1,name,description,size,created_at,modified_at,trashed_at,purged_at,content_created_at,content_modified_at,created_by,modified_by,owned_by,shared_link,parent,path_collection,item_status,version_number,comment_count");
                        // The creation reply must hold exactly one entry, and that entry must be
                        // an object. Anything else raises after the reply is freed.
                        if (Response.GetIntegerValue("total_count", 0) != 1)
                            throw new EElBoxDataStorageError(129069, "Invalid server response received");
                        if (Response.GetArrayIfExists("entries") == null)
                            throw new EElBoxDataStorageError(129069, "Invalid server response received");
                        TElJsonObject Output = Response.GetArrayIfExists("entries").GetObjectIfExists(0);
                        if (Output == null)
                            throw new EElBoxDataStorageError(129069, "Invalid server response received");
                        try
                        {
                            // The new object is built and loaded from the first entry. When
                            // creation parameters were used, it is also stored in their FResult,
                            // since Obj here is a local copy the caller does not see.
                            Obj = CreateDataObject(Output);
                            (Obj as TElBoxDataStorageObject).Load(Output, false);
                            if (Params is TElBoxCreateParams)
                                (Params as TElBoxCreateParams).FResult = Obj as TElBoxDataStorageObject;
                        }
                        catch (Exception)
                        {
                            object __tmp_69 = Obj;
                            SBUtils.__Global.FreeAndNil(ref __tmp_69);
                            Obj = (TElCustomDataStorageObject)__tmp_69;
                            throw;
                        }
                    }
                    finally
                    {
                        object __tmp_70 = Response;
                        SBUtils.__Global.FreeAndNil(ref __tmp_70);
                        Response = (TElJsonObject)__tmp_70;
                    }
                }
                else
                    FileUpdate(ID, ETag, Name, ModifiedAt, ProxyStream, "sequence_id,etag,sha1,name,description,size,created_at,modified_at,trashed_at,purged_at,content_created_at,content_modified_at,created_by,modified_by,owned_by,shared_link,parent,path_collection,item_status,version_number,comment_count", Obj as TElBoxFile);
            }
            finally
            {
                object __tmp_71 = ProxyStream;
                SBUtils.__Global.FreeAndNil(ref __tmp_71);
                ProxyStream = (TElProxyStream)__tmp_71;
            }
            DSFinishOperation(TSBDataStorageOperation.dsoWrite);
        }

        /// <summary>
        /// Frees a Box object after checking its type. A null Obj fails the type test and raises.
        /// </summary>
        protected internal override void DSReleaseObject(ref TElCustomDataStorageObject Obj, object Params)
        {
            if (!(Obj is TElBoxDataStorageObject))
                throw new EElBoxDataStorageError(129030, "Invalid operation parameter(s)");
            object __tmp_72 = Obj;
            SBUtils.__Global.FreeAndNil(ref __tmp_72);
            Obj = (TElCustomDataStorageObject)__tmp_72;
        }

        protected internal override void DSSetSecMetadata(byte[] Metadata, TElCustomDataStorageObject Obj, object Params)
        {
            throw new EElBoxDataStorageError(129067, "This operation must not be executed");
        }

        /// <summary>
        /// Starts with no transport, buffer or OAuth2 client and empty credentials. Overwrite and
        /// embedded-metadata mode are on, ETags are used, and the group and user collections are
        /// created with this storage as owner.
        /// </summary>
        public TElBoxDataStorage()
        {
            FAccessToken = SBStrUtils.__Global.EmptyString;
            FAccessTokenExpiresAt = SBUtils.__Global.EmptyDateTime();
            FClientID = SBStrUtils.__Global.EmptyString;
            FClientSecret = SBStrUtils.__Global.EmptyString;
            FEmbeddedMetadataMode = true;
            FHttpClient = null;
            FHttpOutput = null;
            FOAuth = null;
            FOverwrite = true;
            FRedirectURL = SBStrUtils.__Global.EmptyString;
            FRefreshToken = SBStrUtils.__Global.EmptyString;
            FUseETags = true;
            FGroups = new TElBoxGroups(this);
            FUsers = new TElBoxUsers(this);
        }

        public override void Destroy()
        {
            // Assigning through the property runs SetHttpClient, which detaches the internal
            // buffer from the client before it is freed. The transport itself belongs to the
            // caller and is not freed.
            HTTPClient = null;
            object __tmp_73 = FHttpOutput;
            SBUtils.__Global.FreeAndNil(ref __tmp_73);
            FHttpOutput = (MemoryStream)__tmp_73;
            __tmp_73 = FOAuth;
            SBUtils.__Global.FreeAndNil(ref __tmp_73);
            FOAuth = (TElOAuth2Client)__tmp_73;
            __tmp_73 = FGroups;
            SBUtils.__Global.FreeAndNil(ref __tmp_73);
            FGroups = (TElBoxGroups)__tmp_73;
            __tmp_73 = FUsers;
            SBUtils.__Global.FreeAndNil(ref __tmp_73);
            FUsers = (TElBoxUsers)__tmp_73;
            // Token and credential strings are released after the objects that used them are gone,
            // then the base class finishes.
            SBUtils.__Global.ReleaseString(ref FAccessToken);
            SBUtils.__Global.ReleaseString(ref FClientID);
            SBUtils.__Global.ReleaseString(ref FClientSecret);
            SBUtils.__Global.ReleaseString(ref FRedirectURL);
            SBUtils.__Global.ReleaseString(ref FRefreshToken);
            base.Destroy();
        }

        /// <summary>
        /// Initializes or refreshes account authorization, and returns the URL user should visit to complete authorization.
        /// </summary>
        /// <returns>
        /// URL the user should visit to complete authorization
        /// </returns>
        public string StartAuthorization()
        {
            // result stays empty on both early returns, meaning no user interaction is needed.
            string result;
            TElOAuth2Request Req;
            byte[] Resp = null;
            result = SBStrUtils.__Global.EmptyString;
            // Any authorization that an earlier call left unfinished is discarded first.
            object __tmp_74 = FOAuth;
            SBUtils.__Global.FreeAndNil(ref __tmp_74);
            FOAuth = (TElOAuth2Client)__tmp_74;
            // An existing access token means the session is already authorized, so no URL is
            // returned. Call CloseSession first to force a new authorization.
            if (!SBStrUtils.__Global.StringIsEmpty(FAccessToken))
                return result;
            // CloseSession closes the client and frees the response buffer. CheckTransport then
            // installs a fresh buffer for the token requests.
            CloseSession();
            CheckTransport();
            // OAuth2 is switched off and the password cleared so token requests do not carry an
            // old bearer credential. Redirects are limited to three, and the connection is set to
            // HTTP/1.1 with keep-alive preferred.
            FHttpClient.UseOAuth2 = false;
            FHttpClient.RequestParameters.Password = SBStrUtils.__Global.EmptyString;
            FHttpClient.MaxRedirections = 3;
            FHttpClient.KeepAlivePolicy = TSBHTTPKeepAlivePolicy.kapPreferKeepAlive;
            FHttpClient.HTTPVersion = TSBHTTPVersion.hvHTTP11;
            FOAuth = new TElOAuth2Client();
            // The authorization URL keeps its own host because the user opens it. Only the token
            // URL goes through ToServiceURL, so token requests follow ServiceURL.
            FOAuth.AuthURL = "https://www.box.com/api/oauth2/authorize";
            FOAuth.ClientID = FClientID;
            FOAuth.ClientSecret = FClientSecret;
            FOAuth.GrantType = TSBOAuth2GrantType.oauthAuthorizationCode;
            FOAuth.RedirectURL = FRedirectURL;
            FOAuth.TokenURL = ToServiceURL("https://www.box.com/api/oauth2/token");
            FOAuth.UseClientParams = false;
            // With a stored refresh token, a refresh is tried first. Success finishes here without
            // user interaction.
            if (!SBStrUtils.__Global.StringIsEmpty(FRefreshToken))
            {
                FOAuth.FRefreshToken = FRefreshToken;
                Req = FOAuth.Refresh();
                try
                {
                    // The refresh request's headers are copied into the client for this one post
                    // and cleared in finally.
                    FHttpClient.RequestParameters.CustomHeaders.Assign(Req.Header);
                    SBStreams.__Global.StreamClear(FHttpOutput);
                    try
                    {
                        FHttpClient.Post(Req.URL, Req.Body);
                    }
                    finally
                    {
                        FHttpClient.RequestParameters.CustomHeaders.Clear();
                    }
                    SBUtils.__Global.SetLength(ref Resp, (int)SBStreams.__Global.StreamSize(FHttpOutput));
                    if ((Resp != null ? Resp.Length : 0) > 0)
                    {
                        FHttpOutput.Position = 0;
                        SBStreams.__Global.StreamRead(FHttpOutput, ref Resp, 0, Resp != null ? Resp.Length : 0);
                        SBStreams.__Global.StreamClear(FHttpOutput);
                    }
                    try
                    {
                        object __tmp_75 = Req;
                        SBUtils.__Global.FreeAndNil(ref __tmp_75);
                        Req = (TElOAuth2Request)__tmp_75;
                        // Process returns null when the reply completed the grant. A non-null
                        // request means the refresh did not yield a token, and execution falls
                        // through to the interactive flow below.
                        Req = FOAuth.Process(FHttpClient.ResponseHeaders, Resp);
                        if (Req == null)
                        {
                            FAccessToken = FOAuth.AccessToken;
                            FAccessTokenExpiresAt = FOAuth.ExpiresAt;
                            // A refresh reply without a new refresh token keeps the old one.
                            if (!SBStrUtils.__Global.StringIsEmpty(FOAuth.RefreshToken))
                                FRefreshToken = FOAuth.RefreshToken;
                            // The new token becomes the client's OAuth2 credential for every later
                            // request. The OAuth2 client is no longer needed and is freed.
                            FHttpClient.RequestParameters.Password = FAccessToken;
                            FHttpClient.UseOAuth2 = true;
                            FHttpClient.RequestParameters.CustomHeaders.Clear();
                            __tmp_75 = FOAuth;
                            SBUtils.__Global.FreeAndNil(ref __tmp_75);
                            FOAuth = (TElOAuth2Client)__tmp_75;
                            return result;
                        }
                    }
                    catch (EElOAuth2ServerError E)
                    {
                        // invalid_grant means the refresh token is no longer accepted: it is
                        // discarded and the interactive flow starts. Any other OAuth2 server error
                        // propagates to the caller.
                        if (E.Error != "invalid_grant")
                            throw;
                        SBUtils.__Global.ReleaseString(ref FRefreshToken);
                    }
                }
                finally
                {
                    object __tmp_76 = Req;
                    SBUtils.__Global.FreeAndNil(ref __tmp_76);
                    Req = (TElOAuth2Request)__tmp_76;
                }
            }
            // The interactive flow cannot start without a redirect URL. The check comes after the
            // refresh attempt, so a refresh works even without one.
            if (SBStrUtils.__Global.StringIsEmpty(FRedirectURL))
                throw new EElBoxDataStorageError(129030, "Redirect URL must not be empty");
            // Start builds the authorization-code request, and only its URL is used. FOAuth stays
            // alive so that CompleteAuthorization can continue the same grant.
            Req = FOAuth.Start();
            try
            {
                result = Req.URL;
            }
            finally
            {
                object __tmp_77 = Req;
                SBUtils.__Global.FreeAndNil(ref __tmp_77);
                Req = (TElOAuth2Request)__tmp_77;
            }
            return result;
        }

        /// <summary>
        /// Completes authorization this component.
        /// </summary>
        /// <param name="AuthorizationCode">
        /// Authorization code to use
        /// </param>
        public void CompleteAuthorization(string AuthorizationCode)
        {
            TElStringList Resp1;
            TElOAuth2Request Req;
            byte[] Resp = null;
            // Requires the OAuth2 client that StartAuthorization left behind and a non-empty code.
            // Both checks come before any request.
            if (FOAuth == null)
                throw new EElBoxDataStorageError(129056, "Authorization not started; call StartAuthorization() method first");
            if (SBStrUtils.__Global.StringIsEmpty(AuthorizationCode))
                throw new EElBoxDataStorageError(129058, "Authorization code must not be empty");
            CheckTransport();
            Req = new TElOAuth2Request();
            try
            {
                Resp1 = new TElStringList();
                try
                {
                    // The code is formatted as an HTTP request line with a code query parameter,
                    // the form in which Process takes it here. Process answers with the token
                    // request to send.
                    Resp1.Add("GET /?code=" + SBEncoding.__Global.URLEncode(AuthorizationCode) + " HTTP/1.1");
                    object __tmp_78 = Req;
                    SBUtils.__Global.FreeAndNil(ref __tmp_78);
                    Req = (TElOAuth2Request)__tmp_78;
                    Req = FOAuth.Process(Resp1, SBUtils.__Global.EmptyArray());
                }
                finally
                {
                    object __tmp_79 = Resp1;
                    SBUtils.__Global.FreeAndNil(ref __tmp_79);
                    Resp1 = (TElStringList)__tmp_79;
                }
                FHttpClient.RequestParameters.CustomHeaders.Assign(Req.Header);
                // The buffer is emptied so the token reply is the only content read back.
                SBStreams.__Global.StreamClear(FHttpOutput);
                try
                {
                    FHttpClient.Post(Req.URL, Req.Body);
                }
                finally
                {
                    FHttpClient.RequestParameters.CustomHeaders.Clear();
                }
                SBUtils.__Global.SetLength(ref Resp, (int)SBStreams.__Global.StreamSize(FHttpOutput));
                if ((Resp != null ? Resp.Length : 0) > 0)
                {
                    FHttpOutput.Position = 0;
                    SBStreams.__Global.StreamRead(FHttpOutput, ref Resp, 0, Resp != null ? Resp.Length : 0);
                    SBStreams.__Global.StreamClear(FHttpOutput);
                }
                object __tmp_80 = Req;
                SBUtils.__Global.FreeAndNil(ref __tmp_80);
                Req = (TElOAuth2Request)__tmp_80;
                Req = FOAuth.Process(FHttpClient.ResponseHeaders, Resp);
                // A further request from Process means the exchange did not yield a token.
                if (Req != null)
                    throw new EElBoxDataStorageError(129052, "Authorization failed");
                SBUtils.__Global.ReleaseArray(ref Resp);
            }
            finally
            {
                object __tmp_81 = Req;
                SBUtils.__Global.FreeAndNil(ref __tmp_81);
                Req = (TElOAuth2Request)__tmp_81;
            }
            // Tokens are stored and the client is switched to OAuth2 with the access token as its
            // credential. The refresh token is replaced unconditionally, even by an empty value.
            FAccessToken = FOAuth.AccessToken;
            FAccessTokenExpiresAt = FOAuth.ExpiresAt;
            FRefreshToken = FOAuth.RefreshToken;
            FHttpClient.RequestParameters.Password = FAccessToken;
            FHttpClient.UseOAuth2 = true;
            // Freeing the OAuth2 client makes a second call fail with the not-started error until
            // StartAuthorization runs again.
            object __tmp_82 = FOAuth;
            SBUtils.__Global.FreeAndNil(ref __tmp_82);
            FOAuth = (TElOAuth2Client)__tmp_82;
        }

        /// <summary>
        /// Closes current session with the service and resets all authorization-specific properties to their default values.
        /// </summary>
        public void CloseSession()
        {
            // The client's output is detached before its buffer is freed, and the connection is
            // closed. Refresh token, client id, secret and redirect URL are kept. The next
            // StartAuthorization can therefore refresh without user interaction.
            if (FHttpClient != null)
            {
                FHttpClient.OutputStream = null;
                FHttpClient.Close(false);
            }
            object __tmp_83 = FOAuth;
            SBUtils.__Global.FreeAndNil(ref __tmp_83);
            FOAuth = (TElOAuth2Client)__tmp_83;
            __tmp_83 = FHttpOutput;
            SBUtils.__Global.FreeAndNil(ref __tmp_83);
            FHttpOutput = (MemoryStream)__tmp_83;
            FAccessToken = SBStrUtils.__Global.EmptyString;
            FAccessTokenExpiresAt = SBUtils.__Global.EmptyDateTime();
        }

        /// <summary>
        /// Acquires a live file by id with the file field list. The as-cast returns null when the
        /// object built from the reply is not a TElBoxFile. The parameter object is freed in
        /// finally.
        /// </summary>
        public TElBoxFile AcquireFile(string ID)
        {
            TElBoxFile result;
            TElBoxAcquireParams BoxAcquireParams;
            BoxAcquireParams = new TElBoxAcquireParams(ID, SBStrUtils.__Global.EmptyString, "sequence_id,etag,sha1,name,description,size,created_at,modified_at,trashed_at,purged_at,content_created_at,content_modified_at,created_by,modified_by,owned_by,shared_link,parent,path_collection,item_status,version_number,comment_count", false, false);
            try
            {
                result = DSAcquireObject(BoxAcquireParams) as TElBoxFile;
            }
            finally
            {
                object __tmp_84 = BoxAcquireParams;
                SBUtils.__Global.FreeAndNil(ref __tmp_84);
                BoxAcquireParams = (TElBoxAcquireParams)__tmp_84;
            }
            return result;
        }

        /// <summary>
        /// Acquires a live folder by id with the folder field list. An empty id is turned into the
        /// root by DSAcquireObject.
        /// </summary>
        public TElBoxFolder AcquireFolder(string ID)
        {
            TElBoxFolder result;
            TElBoxAcquireParams BoxAcquireParams;
            BoxAcquireParams = new TElBoxAcquireParams(ID, SBStrUtils.__Global.EmptyString, "sequence_id,etag,name,created_at,modified_at,description,size,created_by,modified_by,trashed_at,purged_at,content_created_at,content_modified_at,owned_by,shared_link,folder_upload_email,parent,path_collection,item_status,sync_state,has_collaborations", true, false);
            try
            {
                result = DSAcquireObject(BoxAcquireParams) as TElBoxFolder;
            }
            finally
            {
                object __tmp_85 = BoxAcquireParams;
                SBUtils.__Global.FreeAndNil(ref __tmp_85);
                BoxAcquireParams = (TElBoxAcquireParams)__tmp_85;
            }
            return result;
        }

        /// <summary>
        /// Like AcquireFile, but the trash flag reads the file from the trash.
        /// </summary>
        public TElBoxFile AcquireTrashedFile(string ID)
        {
            TElBoxFile result;
            TElBoxAcquireParams BoxAcquireParams;
            BoxAcquireParams = new TElBoxAcquireParams(ID, SBStrUtils.__Global.EmptyString, "sequence_id,etag,sha1,name,description,size,created_at,modified_at,trashed_at,purged_at,content_created_at,content_modified_at,created_by,modified_by,owned_by,shared_link,parent,path_collection,item_status,version_number,comment_count", false, true);
            try
            {
                result = DSAcquireObject(BoxAcquireParams) as TElBoxFile;
            }
            finally
            {
                object __tmp_86 = BoxAcquireParams;
                SBUtils.__Global.FreeAndNil(ref __tmp_86);
                BoxAcquireParams = (TElBoxAcquireParams)__tmp_86;
            }
            return result;
        }

        /// <summary>
        /// Like AcquireFolder, but reads the folder from the trash.
        /// </summary>
        public TElBoxFolder AcquireTrashedFolder(string ID)
        {
            TElBoxFolder result;
            TElBoxAcquireParams BoxAcquireParams;
            BoxAcquireParams = new TElBoxAcquireParams(ID, SBStrUtils.__Global.EmptyString, "sequence_id,etag,name,created_at,modified_at,description,size,created_by,modified_by,trashed_at,purged_at,content_created_at,content_modified_at,owned_by,shared_link,folder_upload_email,parent,path_collection,item_status,sync_state,has_collaborations", true, true);
            try
            {
                result = DSAcquireObject(BoxAcquireParams) as TElBoxFolder;
            }
            finally
            {
                object __tmp_87 = BoxAcquireParams;
                SBUtils.__Global.FreeAndNil(ref __tmp_87);
                BoxAcquireParams = (TElBoxAcquireParams)__tmp_87;
            }
            return result;
        }

        /// <summary>
        /// Copies under the source's current name; the empty new name leaves "name" out of the copy
        /// request.
        /// </summary>
        public TElBoxDataStorageObject CopyObject(TElBoxDataStorageObject Obj, TElBoxFolder Destination)
        {
            TElBoxDataStorageObject result;
            result = CopyObject(Obj, Destination, SBStrUtils.__Global.EmptyString);
            return result;
        }

        /// <summary>
        /// Builds copy parameters with the destination id, the optional new name and the field list
        /// for the object's kind. It passes them to the base DSCopyObject with no security handler
        /// and no progress callback, and frees the parameters afterwards. Null object or
        /// destination is rejected before any request.
        /// </summary>
        public TElBoxDataStorageObject CopyObject(TElBoxDataStorageObject Obj, TElBoxFolder Destination, string NewName)
        {
            TElBoxDataStorageObject result;
            TElBoxCopyParams BoxCopyParams;
            TElCustomDataStorageSecurityHandler SecHandler = null;
            if (Obj == null || Destination == null)
                throw new EElBoxDataStorageError(129030, "Invalid operation parameter(s)");
            if (Obj is TElBoxFolder)
                BoxCopyParams = new TElBoxCopyParams(Destination.ID, NewName, "sequence_id,etag,name,created_at,modified_at,description,size,created_by,modified_by,trashed_at,purged_at,content_created_at,content_modified_at,owned_by,shared_link,folder_upload_email,parent,path_collection,item_status,sync_state,has_collaborations");
            else
                BoxCopyParams = new TElBoxCopyParams(Destination.ID, NewName, "sequence_id,etag,sha1,name,description,size,created_at,modified_at,trashed_at,purged_at,content_created_at,content_modified_at,created_by,modified_by,owned_by,shared_link,parent,path_collection,item_status,version_number,comment_count");
            try
            {
                result = DSCopyObject(Obj, BoxCopyParams, ref SecHandler, null) as TElBoxDataStorageObject;
            }
            finally
            {
                object __tmp_88 = BoxCopyParams;
                SBUtils.__Global.FreeAndNil(ref __tmp_88);
                BoxCopyParams = (TElBoxCopyParams)__tmp_88;
            }
            return result;
        }

        /// <summary>
        /// Fetches the user with the id "me" and loads it into a new TElBoxUser that the caller
        /// owns. The reply is freed on success. On a Load failure, both the user object and the
        /// reply are freed before rethrowing.
        /// </summary>
        public TElBoxUser GetAccountInfo()
        {
            TElBoxUser result;
            TElJsonObject Response = UserGet("me", SBStrUtils.__Global.EmptyString, null);
            if (Response == null)
                result = null;
            else
            {
                result = new TElBoxUser(this);
                object __tmp_89;
                try
                {
                    result.Load(Response, false);
                    __tmp_89 = Response;
                    SBUtils.__Global.FreeAndNil(ref __tmp_89);
                    Response = (TElJsonObject)__tmp_89;
                }
                catch (Exception)
                {
                    __tmp_89 = result;
                    SBUtils.__Global.FreeAndNil(ref __tmp_89);
                    result = (TElBoxUser)__tmp_89;
                    __tmp_89 = Response;
                    SBUtils.__Global.FreeAndNil(ref __tmp_89);
                    Response = (TElJsonObject)__tmp_89;
                    throw;
                }
            }
            return result;
        }

        /// <summary>
        /// Lists through DSList with the id "trash", so FolderList requests
        /// .../folders/trash/items. Offset and limit 0 let DSList page until total_count entries
        /// have been seen.
        /// </summary>
        public void ListTrashed(TElDataStorageObjectList Objects)
        {
            TElBoxListParams BoxListParams = new TElBoxListParams("trash", "sequence_id,etag,sha1,name,description,size,created_at,modified_at,trashed_at,purged_at,content_created_at,content_modified_at,created_by,modified_by,owned_by,shared_link,parent,item_status,folder_upload_email,version_number,comment_count,sync_state,has_collaborations", 0, 0);
            try
            {
                DSList(BoxListParams, Objects);
            }
            finally
            {
                object __tmp_90 = BoxListParams;
                SBUtils.__Global.FreeAndNil(ref __tmp_90);
                BoxListParams = (TElBoxListParams)__tmp_90;
            }
        }

        /// <summary>
        /// Deletes a trashed item permanently through its /trash sub-path, choosing the folder or
        /// file form by the object's class. The local object itself is not freed here.
        /// </summary>
        public void PurgeObject(ref TElBoxDataStorageObject Obj)
        {
            if (Obj is TElBoxFolder)
                FolderPurge(Obj.ID, Obj.ETag);
            else
                FilePurge(Obj.ID, Obj.ETag);
        }

        /// <summary>
        /// Restores in place: no new parent and no new name.
        /// </summary>
        public void RestoreObject(TElBoxDataStorageObject Obj)
        {
            RestoreObject(Obj, null, SBStrUtils.__Global.EmptyString);
        }

        /// <summary>
        /// A null NewParent means no parent change. The item is restored through FolderRestore or
        /// FileRestore, and Obj is reloaded from the reply.
        /// </summary>
        public void RestoreObject(TElBoxDataStorageObject Obj, TElBoxFolder NewParent, string NewName)
        {
            string ParentID;
            if (NewParent == null)
                ParentID = SBStrUtils.__Global.EmptyString;
            else
                ParentID = NewParent.ID;
            if (Obj is TElBoxFolder)
                FolderRestore(Obj.ID, ParentID, NewName, Obj);
            else
                FileRestore(Obj.ID, ParentID, NewName, Obj);
        }

        /// <summary>
        /// Read-only view of the current token. Only the authorization methods and CloseSession
        /// change it.
        /// </summary>
        [Browsable(false)]
        public string AccessToken
        {
            get
            {
                return FAccessToken;
            }
        }

        [Browsable(false)]
        public DateTime AccessTokenExpiration
        {
            get
            {
                return FAccessTokenExpiresAt;
            }
        }

        [Browsable(false)]
        public TElBoxGroups Groups
        {
            get
            {
                return FGroups;
            }
        }

        [Browsable(false)]
        public TElBoxUsers Users
        {
            get
            {
                return FUsers;
            }
        }

        /// <summary>
        /// Copied into the OAuth2 client on the next StartAuthorization, so set it, along with
        /// ClientSecret and RedirectURL, before calling that method.
        /// </summary>
        public string ClientID
        {
            get
            {
                return FClientID;
            }
            set
            {
                FClientID = value;
            }
        }

        public string ClientSecret
        {
            get
            {
                return FClientSecret;
            }
            set
            {
                FClientSecret = value;
            }
        }

        /// <summary>
        /// Setter goes through SetHttpClient so the internal buffer is detached from the old
        /// transport and rebuilt for the new one.
        /// </summary>
        public TElHTTPSClient HTTPClient
        {
            get
            {
                return FHttpClient;
            }
            set
            {
                SetHttpClient(value);
            }
        }

        public override bool PassthroughMode
        {
            get
            {
                return FPassthroughMode;
            }
            set
            {
                FPassthroughMode = value;
            }
        }

        /// <summary>
        /// Scheme and host (e.g. "http://127.0.0.1:8080") that every API, upload and token request
        /// goes to instead of the service's own hosts; empty means those hosts.
        /// </summary>
        public string ServiceURL
        {
            get
            {
                return FServiceURL;
            }
            set
            {
                FServiceURL = value ?? "";
            }
        }

        public string RedirectURL
        {
            get
            {
                return FRedirectURL;
            }
            set
            {
                FRedirectURL = value;
            }
        }

        /// <summary>
        /// Setting a refresh token before StartAuthorization lets that method refresh instead of
        /// returning a URL. After authorization it holds the token the server issued.
        /// </summary>
        public string RefreshToken
        {
            get
            {
                return FRefreshToken;
            }
            set
            {
                FRefreshToken = value;
            }
        }

        /// <summary>
        /// Default true. It controls If-Match on writes, deletes and content reads; conditional
        /// GETs depend only on whether an ETag is passed.
        /// </summary>
        [DefaultValue(true)]
        public bool UseETags
        {
            get
            {
                return FUseETags;
            }
            set
            {
                FUseETags = value;
            }
        }
    }
}
