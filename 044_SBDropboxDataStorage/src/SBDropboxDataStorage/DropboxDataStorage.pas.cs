/*
 * Sends requests to the Dropbox HTTP API for the storage class and turns the replies into
 * account-info and file-system objects. Each operation builds a JSON request and sends it through
 * the shared HTTPS client. PerformPost puts the arguments in the body. PerformContentPost puts
 * them in the Dropbox-API-Arg header and streams the content. Buffered replies land in
 * FHttpOutput, which CheckTransport attaches to the client and ParseResponse or LoadResponseText
 * read back. Streamed transfers report progress through a proxy stream whose handlers share the
 * FProxy counters set by CreateProxyStream. Request and response JSON objects are freed in finally
 * blocks.
 */
using System;
using System.Collections;
using System.IO;
using SBDataStorage;
using SBDataStorageUtils;
using SBHTTPSClient;
using SBJSON;
using SBOAuth2;
using SBStringList;
using SBStrUtils;
using SBStreams;
using SBUtils;

namespace SBDropboxDataStorage
{
	public partial class TElDropboxDataStorage : TElCustomDataStorage
	{
		protected internal String FAccessToken;
		protected internal String FServiceURL = "";
		protected internal DateTime FAccessTokenExpiresAt;
		/// <summary>
		/// Filled lazily by GetAccountInfo with one get_current_account request.
		/// </summary>
		protected internal TElDropboxAccountInfo FAccountInfo;
		protected internal String FClientID;
		protected internal String FClientSecret;
		protected internal TElHTTPSClient FHttpClient;
		/// <summary>
		/// Buffer that CheckTransport creates on demand and attaches as the client's output stream;
		/// ParseResponse and LoadResponseText read replies from it, and SetHttpClient frees it when
		/// the client is replaced.
		/// </summary>
		protected internal MemoryStream FHttpOutput;
		protected internal TElOAuth2Client FOAuth;
		protected internal String FRedirectUrl;
		protected internal long FSpaceAllocated;
		protected internal long FSpaceUsed;
		protected internal long FSpaceUsedByTeam;
		/// <summary>
		/// When set, UsersGetAccountBatch stores null for entries that are not objects or fail to
		/// load instead of throwing.
		/// </summary>
		protected internal bool FLiberalMode;
		/// <summary>
		/// Byte counters for the transfer currently wrapped by CreateProxyStream; a total of -1
		/// makes HandleProxyAfterWrite take the size from the response Content-Length.
		/// </summary>
		protected internal long FProxyProcessed;
		protected internal long FProxyTotal;
		protected internal TSBDataStorageProgressFunc FProxyCurrProgressFunc;
		protected internal TSBDropboxMetadataLocation FMetadataLocation;
		protected internal String FMetadataExtension;
		protected internal String FMetadataDirName;
		protected internal long FChunkedUploadThreshold;
		protected internal long FChunkedUploadChunkSize;
		protected internal int FAsyncOperationTimeout;
		protected internal bool FPickMetadataOnList;
		protected internal bool FHideMetadataObjects;
		
		/// <summary>
		/// Fetches the account once and reuses it afterwards; passing the still-null field makes
		/// UsersGetCurrentAccount allocate a new info object.
		/// </summary>
		protected internal TElDropboxAccountInfo GetAccountInfo() 
		{
			if (FAccountInfo == null)
				FAccountInfo = UsersGetCurrentAccount(FAccountInfo);
			return FAccountInfo;
		}
		
		/// <summary>
		/// Detaches and frees the internal response buffer before switching clients, so the old
		/// client is not left writing into a freed stream; CheckTransport recreates the buffer on
		/// the next request.
		/// </summary>
		protected internal void SetHttpClient(TElHTTPSClient Value) 
		{
			if (FHttpClient != null)
			{
				// The buffer is detached only when it is the attached stream; a stream set by
				// someone else stays on the old client.
				if (FHttpClient.OutputStream == FHttpOutput)
					FHttpClient.OutputStream = null;
				object __o = FHttpOutput;
				SBUtils.__Global.FreeAndNil(ref __o);FHttpOutput = (MemoryStream)__o;
			}
			FHttpClient = Value;
		}
		
		/// <summary>
		/// Precondition for every request. A client with no output stream gets the internal buffer,
		/// created if needed. A client whose stream is already that buffer has it cleared, so the
		/// previous reply is not parsed again. Any other output stream is left untouched.
		/// </summary>
		protected internal void CheckTransport() 
		{
			if (FHttpClient == null)
				throw new EElDropboxDataStorageError(129039, "TElDropboxDataStorage.HTTPClient property does not point to a transport component");
			if (FHttpClient.OutputStream == null)
			{
				if (FHttpOutput == null)
					FHttpOutput = new MemoryStream();
				FHttpClient.OutputStream = FHttpOutput;
			}
			else
			{
				if (FHttpClient.OutputStream == FHttpOutput)
					SBStreams.__Global.StreamClear(FHttpOutput);
			}
		}
		
		/// <summary>
		/// The request URL with its scheme and host replaced by ServiceURL when that is set (a
		/// local stand-in of the service); else the URL as given.
		/// </summary>
		protected internal String ToServiceURL(String Url)
		{
			return RedirectToServiceURL(FServiceURL, Url);
		}

		/// <summary>
		/// Sends a POST with the JSON body and returns the parsed JSON reply, or null when the body
		/// is empty and AllowEmptyResponse is set. ExpectedStatus 0 accepts any status. Example:
		/// with ExpectedStatus 200, a 409 JSON reply throws EElDropboxServerError built from that
		/// JSON. A 409 reply without JSON throws with the text from LoadResponseText instead.
		/// </summary>
		protected internal TElJsonEntity PerformPost(String Url, TElJsonObject Data, String DataType, int ExpectedStatus, 
			bool AllowEmptyResponse) 
		{
			String v;
			byte[] b = null;
			
			Url = ToServiceURL(Url);
			CheckTransport();
			// Clears headers left from an earlier content call, such as Dropbox-API-Arg, so they
			// do not leak into this request.
			FHttpClient.RequestParameters.CustomHeaders.Clear();
			if (!SBStrUtils.__Global.StringIsEmpty(DataType))
				FHttpClient.RequestParameters.ContentType = DataType;
			try
			{
				if (Data == null)
					FHttpClient.Post(Url, SBStrUtils.__Global.EmptyString);
				else
				{
					// b starts empty before Data serializes itself into it.
					SBUtils.__Global.SetLength(ref b, 0);
					Data.Write(ref b, 0);
					try
					{
						FHttpClient.Post(Url, b);
					}
					finally
					{
						SBUtils.__Global.ReleaseArray(ref b);
					}
				}
			}
			finally
			{
				// The content type is reset even when the post throws, so a later call without
				// DataType does not reuse it.
				FHttpClient.RequestParameters.ContentType = SBStrUtils.__Global.EmptyString;
			}
			TElJsonEntity result1 = ParseResponse();
			if ((ExpectedStatus != 0) && (FHttpClient.ServerStatusCode != ExpectedStatus))
				if (result1 == null)
				{
					v = LoadResponseText();
					throw new EElDropboxServerError(FHttpClient.ServerStatusCode, FHttpClient.ServerReasonPhrase, v);
				}
				else
					try
					{
						// The JSON goes to the exception's constructor first and is freed in
						// finally as the exception propagates.
						throw new EElDropboxServerError(FHttpClient.ServerStatusCode, FHttpClient.ServerReasonPhrase, result1);
					}
					finally
					{
						object __o = result1;
						SBUtils.__Global.FreeAndNil(ref __o);result1 = (TElJsonEntity)__o;
					}
			// A matching status is not enough: with AllowEmptyResponse false, an empty or non-JSON
			// body is also an error.
			if ((result1 == null) && (!AllowEmptyResponse))
				throw new EElDropboxServerError(129060, "Unexpected empty response received");
			return result1;
		}
		
		/// <summary>
		/// POSTs to a content endpoint: arguments go as JSON in the Dropbox-API-Arg header and
		/// RequestStream, if any, is the body. With ResponseStream null, the reply body is buffered
		/// and parsed as JSON. Otherwise it is written to ResponseStream and the JSON result comes
		/// from the Dropbox-API-Result header. A null or empty ExpectedStatuses accepts any status.
		/// </summary>
		protected internal TElJsonEntity PerformContentPost(String Url, TElJsonObject Data, TElStringList AdditionalParameters, int[] ExpectedStatuses, 
			Stream RequestStream, Stream ResponseStream) 
		{
			String v;
			byte[] b = null;
			
			Url = ToServiceURL(Url);
			CheckTransport();
			bool isBuffered = ResponseStream == null;
			try
			{
				FHttpClient.RequestParameters.CustomHeaders.Clear();
				if (AdditionalParameters != null)
					FHttpClient.RequestParameters.CustomHeaders.Assign(AdditionalParameters);
				if (Data != null)
				{
					SBUtils.__Global.SetLength(ref b, 0);
					Data.Write(ref b, 0);
					v = SBUtils.__Global.StringOfBytes(b);
					SBUtils.__Global.ReleaseArray(ref b);
					// The serialized JSON bytes become the value of a single custom header line.
					FHttpClient.RequestParameters.CustomHeaders.Add(@"Dropbox-API-Arg: " + v);
					SBUtils.__Global.ReleaseString(ref v);
				}
				if (!isBuffered)
					FHttpClient.OutputStream = ResponseStream;
				if (RequestStream == null)
					FHttpClient.Post(Url, SBStrUtils.__Global.EmptyString);
				else
					FHttpClient.Post(Url, RequestStream, false);
			}
			finally
			{
				// The caller's stream is attached only for this request, so the next
				// CheckTransport re-attaches the internal buffer.
				if (!isBuffered)
					FHttpClient.OutputStream = null;
				FHttpClient.RequestParameters.ContentType = SBStrUtils.__Global.EmptyString;
			}
			TElJsonEntity result1;
			if (isBuffered)
				result1 = ParseResponse();
			else
				result1 = ExtractAPIResult();
			bool done;
			// Example: with ExpectedStatuses {200, 206}, status 206 passes, while 404 throws with
			// whatever result JSON was read, which may be null.
			if (((ExpectedStatuses != null) ? (ExpectedStatuses.Length) : (0)) > 0)
			{
				done = false;
				if (ExpectedStatuses != null)
				{
					for (int i = 0; i < ExpectedStatuses.Length; i++)
						if (FHttpClient.ServerStatusCode == ExpectedStatuses[i])
						{
							done = true;
							break;
						}
				}
			}
			else
				done = true;
			if (!done)
				try
				{
					throw new EElDropboxServerError(FHttpClient.ServerStatusCode, FHttpClient.ServerReasonPhrase, result1);
				}
				finally
				{
					object __o = result1;
					SBUtils.__Global.FreeAndNil(ref __o);result1 = (TElJsonEntity)__o;
				}
			return result1;
		}
		
		/// <summary>
		/// Returns null instead of throwing when the buffer is empty, when the bytes fail to parse,
		/// or when Content-Type is set and not application/json. Content-Type is compared as a
		/// whole string ignoring case, so a value carrying parameters also yields null. A missing
		/// Content-Type is treated as JSON.
		/// </summary>
		protected internal TElJsonEntity ParseResponse() 
		{
		    TElJsonEntity ParseResponse_result = default(TElJsonEntity);;			
			byte[] data;
			String ct;
			
			TElJsonEntity result1 = null;
			if (SBStreams.__Global.StreamSize(FHttpOutput) == 0)
			{
				ParseResponse_result = result1;
				return ParseResponse_result;
			}
			ct = FHttpClient.GetHeaderByName(FHttpClient.ResponseHeaders, "Content-Type");
			if ((!SBStrUtils.__Global.StringIsEmpty(ct)) && (!SBStrUtils.__Global.StringEquals(ct, "application/json", true)))
			{
				ParseResponse_result = result1;
				return ParseResponse_result;
			}
			data = SBStreams.__Global.StreamReadAll(FHttpOutput);
			try
			{
				result1 = TElJsonEntity.Read(data);
			}
			catch(Exception E)
			{
				result1 = null;
			}
			SBUtils.__Global.ReleaseArray(ref data);
			ParseResponse_result = result1;
			return ParseResponse_result;
		}
		
		/// <summary>
		/// Reads a non-JSON error body. Parameters after ';' are stripped, so 'text/plain;
		/// charset=utf-8' becomes 'text/plain'. The body is decoded as UTF-8 only for text/plain or
		/// a missing type; any other type gives an empty string.
		/// </summary>
		protected internal String LoadResponseText() 
		{
		    String LoadResponseText_result = default(String);;			
			byte[] data;
			String ct;
			int p;
			
			String result1 = SBStrUtils.__Global.EmptyString;
			if (SBStreams.__Global.StreamSize(FHttpOutput) == 0)
			{
				LoadResponseText_result = result1;
				return LoadResponseText_result;
			}
			ct = FHttpClient.GetHeaderByName(FHttpClient.ResponseHeaders, "Content-Type");
			p = SBStrUtils.__Global.StringIndexOf(ct, ';');
			if (p >= 0)
				ct = SBStrUtils.__Global.StringRemove(ct, p);
			if ((!SBStrUtils.__Global.StringIsEmpty(ct)) && (!SBStrUtils.__Global.StringEquals(ct, "text/plain", true)))
			{
				LoadResponseText_result = result1;
				return LoadResponseText_result;
			}
			data = SBStreams.__Global.StreamReadAll(FHttpOutput);
			result1 = SBStrUtils.__Global.UTF8ToStr(data);
			SBUtils.__Global.ReleaseArray(ref data);
			LoadResponseText_result = result1;
			return LoadResponseText_result;
		}
		
		/// <summary>
		/// In a streamed reply the body is the file content, so the result JSON is read from the
		/// Dropbox-API-Result header; a missing or malformed header gives null instead of an
		/// exception.
		/// </summary>
		protected internal TElJsonEntity ExtractAPIResult() 
		{
		    TElJsonEntity ExtractAPIResult_result = default(TElJsonEntity);;			
			byte[] data;
			String s;
			
			s = FHttpClient.GetHeaderByName(FHttpClient.ResponseHeaders, "Dropbox-API-Result");
			data = SBStrUtils.__Global.StrToUTF8(s);
			TElJsonEntity result1;
			try
			{
				result1 = TElJsonEntity.Read(data);
			}
			catch(Exception E)
			{
				result1 = null;
			}
			SBUtils.__Global.ReleaseArray(ref data);
			ExtractAPIResult_result = result1;
			return ExtractAPIResult_result;
		}
		
		/// <summary>
		/// Picks the object class from the '.tag' field (file, folder or deleted); any other tag,
		/// or an entity that is not an object, throws. If loading fails, the partly built object is
		/// freed before the rethrow, so the caller owns only fully loaded objects.
		/// </summary>
		protected internal TElDropboxDataStorageFileSystemObject CreateFileSystemObjectFromMetadataJSON(TElJsonEntity Metadata) 
		{
			TElDropboxDataStorageFileSystemObject result;
			
			if (!(Metadata is TElJsonObject))
				throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
			TElJsonObject obj = Metadata as TElJsonObject;
			String tag = obj.GetStringValue(".tag");
			if (SBStrUtils.__Global.StringEquals(tag, "file"))
				result = new TElDropboxDataStorageFile(this);
			else
				if (SBStrUtils.__Global.StringEquals(tag, "folder"))
					result = new TElDropboxDataStorageFolder(this);
				else
					if (SBStrUtils.__Global.StringEquals(tag, "deleted"))
					result = new TElDropboxDataStorageDeletedObject(this);
				else
					throw new EElDropboxDataStorageError(129092, "Unsupported object type");
			try
			{
				result.LoadFromJSON(obj);
			}
			catch(System.Exception on_e)
			{
			    object tempObject = result;
				SBUtils.__Global.FreeAndNil(ref tempObject);
				result = (TElDropboxDataStorageFileSystemObject)tempObject;
				throw;
			}
			return result;
		}
		
		/// <summary>
		/// Wraps BaseStream so transferred bytes raise progress reports: reads from the source are
		/// counted in upload mode, writes into the target in download mode. The counters and
		/// callback are shared fields reset here, so one instance tracks one proxied transfer at a
		/// time. A TotalBytes of -1 means the size is taken later from the response.
		/// </summary>
		protected internal Stream CreateProxyStream(Stream BaseStream, long TotalBytes, bool UploadMode, TSBDataStorageProgressFunc ProgressFunc) 
		{
		    Stream CreateProxyStream_result = default(Stream);;			
			TElProxyStream prx = new TElProxyStream(BaseStream);
			if (UploadMode)
				prx.OnAfterRead += new TSBProxyStreamReadWriteEvent(HandleProxyAfterRead);
			else
				prx.OnAfterWrite += new TSBProxyStreamReadWriteEvent(HandleProxyAfterWrite);
			Stream result = prx;
			FProxyProcessed = 0;
			FProxyTotal = TotalBytes;
			FProxyCurrProgressFunc = ProgressFunc;
			CreateProxyStream_result = result;
			return CreateProxyStream_result;
		}
		
		/// <summary>
		/// If the callback sets cancel, an exception is thrown, and it propagates out of whichever
		/// stream event or call made the report.
		/// </summary>
		protected internal void ReportProgress(TSBDataStorageProgressFunc ProgressFunc, TSBDataStorageOperation Operation, long Total, long Current) 
		{
			if (ProgressFunc != null)
			{
				bool cancel = false;
				ProgressFunc(Operation, Total, Current, null, ref cancel);
				if (cancel == true)
					throw new EElDropboxDataStorageError(129042, "Synchronous operation has been cancelled");
			}
		}
		
		/// <summary>
		/// Reports the count from before this read and then adds it. Example: total 300 read in
		/// chunks of 100 reports 0, 100, 200.
		/// </summary>
		protected internal void HandleProxyAfterRead(Object Sender, long Count) 
		{
			ReportProgress(FProxyCurrProgressFunc, TSBDataStorageOperation.dsoWrite, FProxyTotal, FProxyProcessed);
			FProxyProcessed += Count;
		}
		
		/// <summary>
		/// On the first write with an unknown total (-1), the total is taken from the response
		/// Content-Length and a zero-progress report goes out first. Example: Content-Length 500
		/// written as 200 then 300 reports 0, 200, 500.
		/// </summary>
		protected internal void HandleProxyAfterWrite(Object Sender, long Count) 
		{
			if (FProxyTotal == -1)
			{
				FProxyTotal = FHttpClient.ContentLength;
				if (FProxyProcessed == 0)
					ReportProgress(FProxyCurrProgressFunc, TSBDataStorageOperation.dsoRead, FProxyTotal, 0);
			}
			FProxyProcessed += Count;
			ReportProgress(FProxyCurrProgressFunc, TSBDataStorageOperation.dsoRead, FProxyTotal, FProxyProcessed);
		}
		
		/// <summary>
		/// An empty ID falls back to the current account. A supplied AccountInfo is refilled in
		/// place and returned; otherwise a new object is created, freed again if loading fails.
		/// </summary>
		protected internal TElDropboxAccountInfo UsersGetAccount(String AccountID, TElDropboxAccountInfo AccountInfo) 
		{
		    TElDropboxAccountInfo UsersGetAccount_result = default(TElDropboxAccountInfo);;			
			if (SBStrUtils.__Global.StringIsEmpty(AccountID))
			{
				UsersGetAccount_result = UsersGetCurrentAccount(AccountInfo);
				return UsersGetAccount_result;
			}
			TElJsonObject data = new TElJsonObject();
			TElJsonEntity resp;
			TElDropboxAccountInfo result1;
			try
			{
				data.SetStringValue("account_id", AccountID);
				resp = PerformPost("https://api.dropboxapi.com/2/users/get_account", data, "application/json", 200, false);
				try
				{
					if (!(resp is TElJsonObject))
						throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
					if (AccountInfo == null)
					{
						result1 = new TElDropboxAccountInfo(this);
						try
						{
							result1.Load(resp as TElJsonObject);
						}
						catch(System.Exception on_e)
						{
						    object tempObject = result1;
							SBUtils.__Global.FreeAndNil(ref tempObject);
							result1 = (TElDropboxAccountInfo)tempObject;
							throw;
						}
					}
					else
					{
						AccountInfo.Load(resp as TElJsonObject);
						result1 = AccountInfo;
					}
				}
				finally
				{
					object __o = resp;
					SBUtils.__Global.FreeAndNil(ref __o);resp = (TElJsonEntity)__o;
				}
			}
			finally
			{
				object __o = data;
				SBUtils.__Global.FreeAndNil(ref __o);data = (TElJsonObject)__o;
			}
			UsersGetAccount_result = result1;
			return UsersGetAccount_result;
		}
		
		/// <summary>
		/// get_current_account takes no arguments, so the POST has an empty body and no content
		/// type. AccountInfo is handled as in UsersGetAccount.
		/// </summary>
		protected internal TElDropboxAccountInfo UsersGetCurrentAccount(TElDropboxAccountInfo AccountInfo) 
		{
		    TElDropboxAccountInfo UsersGetCurrentAccount_result = default(TElDropboxAccountInfo);;			
			TElJsonEntity resp = PerformPost("https://api.dropboxapi.com/2/users/get_current_account", null, SBStrUtils.__Global.EmptyString, 200, false);
			TElDropboxAccountInfo result1;
			try
			{
				if (!(resp is TElJsonObject))
					throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
				if (AccountInfo == null)
				{
					result1 = new TElDropboxAccountInfo(this);
					try
					{
						result1.Load(resp as TElJsonObject);
					}
					catch(System.Exception on_e)
					{
					    object tempObject = result1;
						SBUtils.__Global.FreeAndNil(ref tempObject);
						result1 = (TElDropboxAccountInfo)tempObject;
						throw;
					}
				}
				else
				{
					AccountInfo.Load(resp as TElJsonObject);
					result1 = AccountInfo;
				}
			}
			finally
			{
				object __o = resp;
				SBUtils.__Global.FreeAndNil(ref __o);resp = (TElJsonEntity)__o;
			}
			UsersGetCurrentAccount_result = result1;
			return UsersGetCurrentAccount_result;
		}
		
		/// <summary>
		/// AccountInfos is cleared and then gets one element per reply entry, in reply order; an
		/// empty ID list sends no request. In liberal mode a bad entry becomes null, keeping
		/// positions aligned. Otherwise the first bad entry throws and the infos added before it
		/// stay in the list.
		/// </summary>
		protected internal void UsersGetAccountBatch(TElStringList AccountIDs, ArrayList AccountInfos) 
		{
			AccountInfos.Clear();
			if (AccountIDs.Count == 0)
				return;
			TElJsonObject data = new TElJsonObject();
			try
			{
				data.SetArray("account_ids", AccountIDs);
				TElJsonEntity resp = PerformPost("https://api.dropboxapi.com/2/users/get_account_batch", data, "application/json", 200, false);
				try
				{
					if (!(resp is TElJsonArray))
						throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
					for (int i = 0; i <= (((TElJsonArray)resp).Length - 1); i++)
						if (((TElJsonArray)resp).GetObject(i) is TElJsonObject)
						{
							TElDropboxAccountInfo info = new TElDropboxAccountInfo(this);
							try
							{
								info.Load(((TElJsonArray)resp).GetObject(i));
								AccountInfos.Add(info);
							}
							catch(System.Exception on_e)
							{
							    object tempObject = info;
								SBUtils.__Global.FreeAndNil(ref tempObject);
								info = (TElDropboxAccountInfo)tempObject;
								if (FLiberalMode)
									AccountInfos.Add(null);
								else
									throw;
							}
						}
						else
							if (FLiberalMode)
							AccountInfos.Add(null);
						else
							throw new EElDropboxDataStorageError(129065, "Invalid account info object");
				}
				finally
				{
					object __o = resp;
					SBUtils.__Global.FreeAndNil(ref __o);resp = (TElJsonEntity)__o;
				}
			}
			finally
			{
				object __o = data;
				SBUtils.__Global.FreeAndNil(ref __o);data = (TElJsonObject)__o;
			}
		}
		
		/// <summary>
		/// Adds one page of entries to List and returns the cursor and has_more flag for
		/// FilesListFolderContinue. A bad entry is skipped when LiberalMode is on; otherwise the
		/// call fails, and entries already added stay in List. Cursor and HasMore are written only
		/// after every entry is handled, so on an exception they keep their old values.
		/// </summary>
		protected internal void FilesListFolder(String Path, bool Recursive, bool IncludeMediaInfo, bool IncludeDeleted, bool IncludeHasExplicitSharedMembers, 
			TElDataStorageObjectList List, ref String Cursor, ref bool HasMore) 
		{
			TElJsonObject req = new TElJsonObject();
			try
			{
				req.SetStringValue("path", Path);
				req.SetBooleanValue("recursive", Recursive);
				req.SetBooleanValue("include_media_info", IncludeMediaInfo);
				req.SetBooleanValue("include_deleted", IncludeDeleted);
				req.SetBooleanValue("include_has_explicit_shared_members", IncludeHasExplicitSharedMembers);
				TElJsonEntity resp = PerformPost("https://api.dropboxapi.com/2/files/list_folder", req, "application/json", 200, false);
				try
				{
					if (!(resp is TElJsonObject))
						throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
					TElJsonArray stats = ((TElJsonObject)resp).GetArray("entries");
					String cur = ((TElJsonObject)resp).GetStringValue("cursor");
					bool hm = ((TElJsonObject)resp).GetBooleanValue("has_more");
					for (int i = 0; i <= (stats.Length - 1); i++)
					{
						try
						{
							TElDropboxDataStorageFileSystemObject obj = CreateFileSystemObjectFromMetadataJSON(stats[i]);
							obj.AddToList(List);
						}
						catch(System.Exception on_e)
						{
							if (!LiberalMode)
								throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
						}
					}
					Cursor = cur;
					HasMore = hm;
				}
				finally
				{
					object __o = resp;
					SBUtils.__Global.FreeAndNil(ref __o);resp = (TElJsonEntity)__o;
				}
			}
			finally
			{
				object __o = req;
				SBUtils.__Global.FreeAndNil(ref __o);req = (TElJsonObject)__o;
			}
		}
		
		/// <summary>
		/// Fetches the next page using a cursor from FilesListFolder or an earlier continue call;
		/// callers repeat while HasMore is true. Entries are handled as in FilesListFolder.
		/// </summary>
		protected internal void FilesListFolderContinue(String Cursor, TElDataStorageObjectList List, ref String NewCursor, ref bool HasMore) 
		{
			TElJsonObject req = new TElJsonObject();
			try
			{
				req.SetStringValue("cursor", Cursor);
				TElJsonEntity resp = PerformPost("https://api.dropboxapi.com/2/files/list_folder/continue", req, "application/json", 200, false);
				try
				{
					if (!(resp is TElJsonObject))
						throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
					TElJsonArray stats = ((TElJsonObject)resp).GetArray("entries");
					String cur = ((TElJsonObject)resp).GetStringValue("cursor");
					bool hm = ((TElJsonObject)resp).GetBooleanValue("has_more");
					for (int i = 0; i <= (stats.Length - 1); i++)
					{
						try
						{
							TElDropboxDataStorageFileSystemObject obj = CreateFileSystemObjectFromMetadataJSON(stats[i]);
							obj.AddToList(List);
						}
						catch(System.Exception on_e)
						{
							if (!LiberalMode)
								throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
						}
					}
					NewCursor = cur;
					HasMore = hm;
				}
				finally
				{
					object __o = resp;
					SBUtils.__Global.FreeAndNil(ref __o);resp = (TElJsonEntity)__o;
				}
			}
			finally
			{
				object __o = req;
				SBUtils.__Global.FreeAndNil(ref __o);req = (TElJsonObject)__o;
			}
		}
		
		/// <summary>
		/// AutoRename is sent to the server as is; the returned folder is loaded from the metadata
		/// the server sends back.
		/// </summary>
		protected internal TElDropboxDataStorageFolder FilesCreateFolder(String Path, bool AutoRename) 
		{
		    TElDropboxDataStorageFolder FilesCreateFolder_result = default(TElDropboxDataStorageFolder);;			
			TElJsonObject req = new TElJsonObject();
			TElDropboxDataStorageFolder result1;
			try
			{
				req.SetStringValue("path", Path);
				req.SetBooleanValue("autorename", AutoRename);
				TElJsonEntity resp = PerformPost("https://api.dropboxapi.com/2/files/create_folder", req, "application/json", 200, false);
				try
				{
					if (!(resp is TElJsonObject))
						throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
					result1 = new TElDropboxDataStorageFolder(this);
					try
					{
						result1.LoadFromJSON(resp as TElJsonObject);
					}
					catch(System.Exception on_e)
					{
					    object tempObject = result1;
						SBUtils.__Global.FreeAndNil(ref tempObject);
						result1 = (TElDropboxDataStorageFolder)tempObject;
						throw;
					}
				}
				finally
				{
					object __o = resp;
					SBUtils.__Global.FreeAndNil(ref __o);resp = (TElJsonEntity)__o;
				}
			}
			finally
			{
				object __o = req;
				SBUtils.__Global.FreeAndNil(ref __o);req = (TElJsonObject)__o;
			}
			FilesCreateFolder_result = result1;
			return FilesCreateFolder_result;
		}
		
		/// <summary>
		/// Builds the path argument from the identifier type. A path must be empty or start with
		/// '/', an ID is sent as is, and a revision gets a 'rev:' prefix unless it has one ('abc'
		/// becomes 'rev:abc'). With OrigObject, the reply's tag must match its kind and the object
		/// is refreshed in place; otherwise a new object is created.
		/// </summary>
		protected internal TElDropboxDataStorageFileSystemObject FilesGetMetadata(String Identifier, TSBDropboxDataStorageIdentifierType IdentifierType, bool IncludeMediaInfo, bool IncludeDeleted, bool IncludeHasExplicitSharedMembers, 
			TElDropboxDataStorageFileSystemObject OrigObject) 
		{
			String s;
			
			TElJsonObject req = new TElJsonObject();
			TElDropboxDataStorageFileSystemObject result1 = null;
			try
			{
				if (IdentifierType == TSBDropboxDataStorageIdentifierType.ditPath)
				{
					if (((Identifier != null) ? (Identifier.Length) : (0)) > 0 && (Identifier[0] != '/'))
						throw new EElDropboxDataStorageError(129078, "Invalid object identifier");
					s = Identifier;
				}
				else
					if (IdentifierType == TSBDropboxDataStorageIdentifierType.ditID)
					s = Identifier;
				else
						if (IdentifierType == TSBDropboxDataStorageIdentifierType.ditRev)
				{
					if (SBStrUtils.__Global.StringStartsWith(Identifier, "rev:"))
						s = Identifier;
					else
						s = "rev:" + Identifier;
				}
				else
					throw new EElDropboxDataStorageError(129047, "Unsupported operation");
				req.SetStringValue("path", s);
				req.SetBooleanValue("include_media_info", IncludeMediaInfo);
				req.SetBooleanValue("include_deleted", IncludeDeleted);
				req.SetBooleanValue("include_has_explicit_shared_members", IncludeHasExplicitSharedMembers);
				TElJsonEntity resp = PerformPost("https://api.dropboxapi.com/2/files/get_metadata", req, "application/json", 200, false);
				try
				{
					if (!(resp is TElJsonObject))
						throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
					if (OrigObject == null)
						result1 = CreateFileSystemObjectFromMetadataJSON(resp);
					else
					{
						s = ((TElJsonObject)resp).GetStringValue(".tag");
						if (!OrigObject.MatchesTag(s))
							throw new EElDropboxDataStorageError(129067, "Invalid object kind");
						OrigObject.LoadFromJSON(resp as TElJsonObject);
						result1 = OrigObject;
					}
				}
				finally
				{
					object __o = resp;
					SBUtils.__Global.FreeAndNil(ref __o);resp = (TElJsonEntity)__o;
				}
			}
			finally
			{
				object __o = req;
				SBUtils.__Global.FreeAndNil(ref __o);req = (TElJsonObject)__o;
			}
			return result1;
		}
		
		/// <summary>
		/// Returns the deleted object's metadata when the reply can be turned into an object, else
		/// null; within this method only errors raised by PerformPost make the call fail.
		/// </summary>
		protected internal TElDropboxDataStorageFileSystemObject FilesDelete(String Path) 
		{
		    TElDropboxDataStorageFileSystemObject FilesDelete_result = default(TElDropboxDataStorageFileSystemObject);;			
			TElJsonObject req = new TElJsonObject();
			TElDropboxDataStorageFileSystemObject result1;
			try
			{
				req.SetStringValue("path", Path);
				TElJsonEntity resp = PerformPost("https://api.dropboxapi.com/2/files/delete", req, "application/json", 200, false);
				try
				{
					if (resp is TElJsonObject)
						try
					{
						result1 = CreateFileSystemObjectFromMetadataJSON(resp);
					}
					catch(Exception E)
					{
						result1 = null;
					}
					else
						result1 = null;
				}
				finally
				{
					object __o = resp;
					SBUtils.__Global.FreeAndNil(ref __o);resp = (TElJsonEntity)__o;
				}
			}
			finally
			{
				object __o = req;
				SBUtils.__Global.FreeAndNil(ref __o);req = (TElJsonObject)__o;
			}
			FilesDelete_result = result1;
			return FilesDelete_result;
		}
		
		/// <summary>
		/// Deletes all paths in one request. Returns an empty string when the server reports
		/// 'complete', or the job ID to poll with FilesDeleteBatchCheck when it reports
		/// async_job_id; any other tag throws.
		/// </summary>
		protected internal String FilesDeleteBatch(TElStringList Paths) 
		{
		    String FilesDeleteBatch_result = default(String);;			
			TElJsonObject req = new TElJsonObject();
			TElJsonObject entry;
			TElJsonArray entries;
			String s;
			
			try
			{
				entries = new TElJsonArray();
				try
				{
					for (int i = 0; i <= (Paths.Count - 1); i++)
					{
						entry = new TElJsonObject();
						entry.SetStringValue("path", Paths.get_Strings(i));
						entries.Append(entry);
					}
					req.SetArray("entries", entries);
				}
				finally
				{
					object __o = entries;
					SBUtils.__Global.FreeAndNil(ref __o);entries = (TElJsonArray)__o;
				}
				TElJsonEntity resp = PerformPost("https://api.dropboxapi.com/2/files/delete_batch", req, "application/json", 200, false);
				try
				{
					if (!(resp is TElJsonObject))
						throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
					s = ((TElJsonObject)resp).GetStringValue(".tag", "");
					if (SBStrUtils.__Global.StringEquals(s, "complete"))
					{
						FilesDeleteBatch_result = "";
						return FilesDeleteBatch_result;
					}
					else
						if (SBStrUtils.__Global.StringEquals(s, "async_job_id"))
					{
						FilesDeleteBatch_result = ((TElJsonObject)resp).GetStringValue("async_job_id", "");
						return FilesDeleteBatch_result;
					}
					else
						throw new EElDropboxDataStorageError(129035, "Unexpected message");
				}
				finally
				{
					object __o = resp;
					SBUtils.__Global.FreeAndNil(ref __o);resp = (TElJsonEntity)__o;
				}
			}
			finally
			{
				object __o = req;
				SBUtils.__Global.FreeAndNil(ref __o);req = (TElJsonObject)__o;
			}
		}
		
		/// <summary>
		/// Returns true once the job reports 'complete' and false while it is 'in_progress', so
		/// callers poll until true; any other tag throws.
		/// </summary>
		protected internal bool FilesDeleteBatchCheck(String AsyncJobID) 
		{
		    bool FilesDeleteBatchCheck_result = default(bool);;			
			TElJsonObject req = new TElJsonObject();
			bool result1 = false;
			try
			{
				req.SetStringValue("async_job_id", AsyncJobID);
				TElJsonEntity resp = PerformPost("https://api.dropboxapi.com/2/files/delete_batch/check", req, "application/json", 200, false);
				try
				{
					if (!(resp is TElJsonObject))
						throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
					String s = ((TElJsonObject)resp).GetStringValue(".tag", "");
					if (SBStrUtils.__Global.StringEquals(s, "complete"))
						result1 = true;
					else
						if (SBStrUtils.__Global.StringEquals(s, "in_progress"))
						result1 = false;
					else
						throw new EElDropboxDataStorageError(129035, "Unexpected message");
				}
				finally
				{
					object __o = resp;
					SBUtils.__Global.FreeAndNil(ref __o);resp = (TElJsonEntity)__o;
				}
			}
			finally
			{
				object __o = req;
				SBUtils.__Global.FreeAndNil(ref __o);req = (TElJsonObject)__o;
			}
			FilesDeleteBatchCheck_result = result1;
			return FilesDeleteBatchCheck_result;
		}
	}
}
