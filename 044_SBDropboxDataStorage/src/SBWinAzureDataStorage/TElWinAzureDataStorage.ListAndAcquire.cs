/*
 * Deletes blobs, lists blobs in one container or in every container with marker-based paging, and
 * reads a blob's properties and user metadata, either from a HEAD response or from embedded
 * metadata. It also wraps streams so transfers report progress and can be cancelled, and it offers
 * public AcquireObject, List and ListInit overloads that build a parameter object, pass it to the
 * DS* methods and free it afterwards. Each HTTP call follows the same order: PrepareHTTPRequest,
 * then the client call on GetHTTPPrefix plus GetResourceURL, then FinalizeHTTPRequest in a finally
 * block, then a status check that throws with the server's reason phrase. List results are parsed
 * from FOutputStream after each GET. The FProxy* fields are shared by CreateProxyStream and the
 * two proxy handlers.
 */
namespace SBWinAzureDataStorage
{
	using System;
	using System.Text;
	using System.ComponentModel;
	using SBStringList;
	using System.IO;
	using SBUtils;
	using SBStrUtils;
	using SBHTTPSCommon;
	using System.Runtime.CompilerServices;
	using SBHTTPSClient;
	using SBDataStorage;
	using SBDataStorageUtils;

	public partial class TElWinAzureDataStorage : TElCustomDataStorage
	{
		/// <summary>
		/// Takes the container, name, headers and shared access signature from Data when it is a
		/// TElWinAzureBaseParams, even if Obj is also given. Otherwise it takes container and name
		/// from Obj, and anything else is rejected. On success Obj is freed and the caller's
		/// variable is set to null.
		/// </summary>
		protected internal override void DSDeleteObject(ref TElCustomDataStorageObject Obj, object Data)
		{
			string BaseURL, ContainerName, ObjName, SharedAccessSignature;
			int Code;
			TElStringList Headers;
			DSStartOperation(TSBDataStorageOperation.dsoDelete);
			if (Data is TElWinAzureBaseParams)
			{
				ContainerName = ((TElWinAzureBaseParams)Data).ContainerName;
				ObjName = ((TElWinAzureBaseParams)Data).Name;
				Headers = ((TElWinAzureBaseParams)Data).Headers;
				SharedAccessSignature = ((TElWinAzureBaseParams)Data).SharedAccessSignature;
			}
			else if (Obj is TElWinAzureDataStorageObject)
			{
				ContainerName = ((TElWinAzureDataStorageObject)Obj).ContainerName;
				ObjName = ((TElWinAzureDataStorageObject)Obj).Name;
				// The object path sends no extra headers and no shared access signature.
				Headers = null;
				SharedAccessSignature = "";
			}
			else
			{
				throw new EElWinAzureDataStorageError(129030, "Bad parameters");
			}
			PrepareHTTPRequest("DELETE", FAccountName, ContainerName, ObjName, null, "", "", 0, Headers, SharedAccessSignature, "", null);
			BaseURL = GetHTTPPrefix();
			try
			{
				Code = FHTTPClient.Delete(BaseURL + GetResourceURL(true, FAccountName, ContainerName, ObjName, null, SharedAccessSignature, false));
			}
			finally
			{
				// Runs even when Delete throws, so the request state is finalized before the
				// status code is examined.
				FinalizeHTTPRequest();
			}
			// Only 202 Accepted counts as success; any other code, including 200, raises an error
			// and leaves Obj untouched.
			if (Code != 202)
			{
				throw new EElWinAzureDataStorageError(129029, Code, "HTTP request failed with code {0}, message is {1}", Code, FHTTPClient.ServerReasonPhrase);
			}
			DSFinishOperation(TSBDataStorageOperation.dsoDelete);
			// Obj is freed only after the service confirmed the delete, so a failed call never
			// invalidates the caller's object.
			if (Obj != null)
			{
				{
					object __temp = Obj;
					SBUtils.__Global.FreeAndNil(ref __temp);
					Obj = (TElCustomDataStorageObject)__temp;
				}
			}
		}

		/// <summary>
		/// With null Data every container returned by ListContainers is listed using defaults: no
		/// prefix, no limit, ListAll true and an empty marker. With a TElWinAzureObjectListParams
		/// only its container is listed, using its options and saved marker. Any other Data throws.
		/// </summary>
		protected internal override void DSList(object Data, TElDataStorageObjectList ObjList)
		{
			DSStartOperation(TSBDataStorageOperation.dsoList);
			string Marker = "", Prefix = "", Delimiter = "", SharedAccessSignature = "";
			int Count, MaxCount = -1;
			bool ListAll = true, IncludeSnapshots = false, IncludeMetadata = false, IncludeUncommittedBlobs = false;
			TElStringList Prefixes = null;
			TElStringList HeadersL = null;
			TElStringList Containers = new TElStringList();
			try
			{
				if (Data == null)
				{
					ListContainers(Containers, null);
				}
				else if (Data is TElWinAzureObjectListParams)
				{
					Containers.Add(((TElWinAzureObjectListParams)Data).ContainerName);
					Prefix = ((TElWinAzureObjectListParams)Data).Prefix;
					Delimiter = ((TElWinAzureObjectListParams)Data).Delimiter;
					MaxCount = ((TElWinAzureObjectListParams)Data).MaxKeys;
					IncludeSnapshots = ((TElWinAzureObjectListParams)Data).IncludeSnapshots;
					IncludeMetadata = ((TElWinAzureObjectListParams)Data).IncludeMetadata;
					IncludeUncommittedBlobs = ((TElWinAzureObjectListParams)Data).IncludeUncommittedBlobs;
					Prefixes = ((TElWinAzureObjectListParams)Data).Prefixes;
					SharedAccessSignature = ((TElWinAzureObjectListParams)Data).SharedAccessSignature;
					HeadersL = ((TElWinAzureObjectListParams)Data).Headers;
					// When FListAll is false InternalList fetches a single page starting at
					// FLastMarker, and the next marker is written back after each container so a
					// later call continues where this one stopped.
					ListAll = ((TElWinAzureObjectListParams)Data).FListAll;
					Marker = ((TElWinAzureObjectListParams)Data).FLastMarker;
				}
				else
				{
					throw new EElWinAzureDataStorageError(129030, "Bad parameters");
				}
				// Count is the limit passed to the current container; -1 means no limit because
				// InternalList adds maxresults only when it is positive.
				Count = MaxCount;
				for (int i = 0; (i <= Containers.Count - 1); i++)
				{
					InternalList(Containers.get_Strings(i), SharedAccessSignature, ObjList, Prefixes, HeadersL,
						Prefix, Delimiter, Count, IncludeSnapshots, IncludeMetadata, IncludeUncommittedBlobs, ListAll,
						ref Marker);
					if (Data is TElWinAzureObjectListParams)
					{
						((TElWinAzureObjectListParams)Data).FLastMarker = Marker;
					}
					// ObjList.Count includes objects already present before this call. Example:
					// MaxCount 100 with 60 objects from the first container gives Count 40 for the
					// second; once 100 or more are collected the loop stops.
					if (MaxCount > 0)
					{
						Count = MaxCount - ObjList.Count;
						if (Count <= 0)
						{
							break;
						}
					}
				}
			}
			finally
			{
				{
					object __temp = Containers;
					SBUtils.__Global.FreeAndNil(ref __temp);
					Containers = (TElStringList)__temp;
				}
			}
			// Reached only when every container was listed without an exception.
			DSFinishOperation(TSBDataStorageOperation.dsoList);
		}

		/// <summary>
		/// In normal mode a HEAD request supplies the properties. In embedded-metadata mode
		/// DSGetEmbSecMetadata is called instead and its non-empty result is returned as a copy in
		/// PlainSecMetadata. Both modes then parse FAzHeaders and FHTTPClient.ResponseHeaders as
		/// the last request left them.
		/// </summary>
		protected internal void GetObjectInfo(string ContainerName, string Name, string SharedAccessSignature,
			TElStringList Headers, TElStringList Metadata, ref string ContentType, ref string ContentEncoding,
			ref string ContentLanguage, ref string ContentMD5, ref string ETag, ref long SeqNum, ref DateTime LastModified,
			ref long Size, ref long AllocatedSize, ref bool Locked, ref string CopyStatus, ref string LeaseStatus,
			ref byte[] PlainSecMetadata)
		{
			string BaseURL;
			int Code;
			// Stays empty in normal mode and when no embedded metadata is found.
			PlainSecMetadata = SBUtils.__Global.EmptyArray();
			if (!FEmbeddedMetadataMode)
			{
				TElStringList localHeaders;
				// The caller's headers are copied into a local list that is freed as soon as
				// PrepareHTTPRequest returns, before the HEAD is sent, so that call must not keep
				// a reference to the list.
				localHeaders = new TElStringList();
				try
				{
					if (Headers != null)
					{
						for (int i = 0; (i <= Headers.Count - 1); i++)
						{
							localHeaders.Add(Headers.get_Strings(i));
						}
					}
					PrepareHTTPRequest("HEAD", FAccountName, ContainerName, Name, null, "", "", 0, localHeaders, SharedAccessSignature, "", null);
				}
				finally
				{
					{
						object __temp = localHeaders;
						SBUtils.__Global.FreeAndNil(ref __temp);
						localHeaders = (TElStringList)__temp;
					}
				}
				BaseURL = GetHTTPPrefix();
				try
				{
					Code = FHTTPClient.Head(BaseURL + GetResourceURL(true, FAccountName, ContainerName, Name, null, SharedAccessSignature,
						false));
				}
				finally
				{
					FinalizeHTTPRequest();
				}
				// Only 200 is accepted for the HEAD request.
				if (Code != 200)
				{
					throw new EElWinAzureDataStorageError(129029, Code, "HTTP request failed with code {0}, message is {1}", Code, FHTTPClient.ServerReasonPhrase);
				}
			}
			else
			{
				byte[] SecMetadata;
				TElWinAzureObjectReadParams P;
				SecMetadata = SBUtils.__Global.EmptyArray();
				// Read parameters with no access condition; the object argument to
				// DSGetEmbSecMetadata is null.
				P = new TElWinAzureObjectReadParams(ContainerName, Name, SharedAccessSignature, TSBWinAzureObjectAccessCondition.msoaNone, System.DateTime.Now, "", 0, null, null);
				try
				{
					DSGetEmbSecMetadata(null, P, ref SecMetadata);
					if ((SecMetadata != null ? SecMetadata.Length : 0) > 0)
					{
						PlainSecMetadata = SBUtils.__Global.CloneArray(SecMetadata);
					}
				}
				finally
				{
					{
						object __temp = P;
						SBUtils.__Global.FreeAndNil(ref __temp);
						P = (TElWinAzureObjectReadParams)__temp;
					}
				}
			}
			// -1 marks the size as unknown until the content-length metadata or the Content-Length
			// header supplies it.
			Size = -1;
			Metadata.Clear();
			for (int i = 0; (i <= FAzHeaders.Count - 1); i++)
			{
				// "x-ms-meta-" is 10 characters, so the substring drops it. Example:
				// "x-ms-meta-eldoscontentlength: 1234" gives HN "eldoscontentlength" and HV
				// "1234", adds "eldoscontentlength=1234" to Metadata and sets Size to 1234.
				if (SBStrUtils.__Global.StringStartsWith(FAzHeaders.get_Strings(i), "x-ms-meta-"))
				{
					string Line, HN, HV;
					Line = SBStrUtils.__Global.StringSubstring(FAzHeaders.get_Strings(i), 10);
					if (SBStrUtils.__Global.StringSplitPV(Line, out HN, out HV, ':'))
					{
						HN = SBStrUtils.__Global.StringTrim(HN);
						HV = SBStrUtils.__Global.StringTrim(HV);
						Metadata.Add(HN + "=" + HV);
						if (SBUtils.__Global.CompareStr(HN, FContentLengthMetadataID) == 0)
						{
							// An unparsable value yields -1, leaving the size unknown so
							// Content-Length can still fill it.
							Size = SBStrUtils.__Global.StrToInt64Def(HV, -1);
						}
					}
				}
			}
			// Defaults for headers that are absent; LastModified falls back to the current local
			// time.
			ContentType = "";
			ContentEncoding = "";
			ContentLanguage = "";
			ContentMD5 = "";
			LastModified = System.DateTime.Now;
			ETag = "";
			SeqNum = -1;
			CopyStatus = "";
			LeaseStatus = "";
			Locked = false;
			for (int i = 0; (i <= FHTTPClient.ResponseHeaders.Count - 1); i++)
			{
				string Line, HN, HV;
				Line = FHTTPClient.ResponseHeaders.get_Strings(i);
				// Response lines without a colon are skipped.
				if (!SBStrUtils.__Global.StringSplitPV(Line, out HN, out HV, ':'))
				{
					continue;
				}
				HN = SBStrUtils.__Global.StringTrim(HN);
				HV = SBStrUtils.__Global.StringTrim(HV);
				if (SBUtils.__Global.CompareStr(HN, "Content-Type") == 0)
				{
					ContentType = HV;
				}
				else if (SBUtils.__Global.CompareStr(HN, "Content-Encoding") == 0)
				{
					ContentEncoding = HV;
				}
				else if (SBUtils.__Global.CompareStr(HN, "Content-Language") == 0)
				{
					ContentLanguage = HV;
				}
				else if (SBUtils.__Global.CompareStr(HN, "Content-Length") == 0)
				{
					// Metadata is processed first, so a size taken from metadata wins over the
					// header. Example: metadata 1000 and Content-Length 1024 give Size 1000 and
					// AllocatedSize 1024; without metadata both are 1024.
					AllocatedSize = SBStrUtils.__Global.StrToInt64Def(HV, -1);
					if (Size == -1)
					{
						Size = AllocatedSize;
					}
				}
				else if (SBUtils.__Global.CompareStr(HN, "Content-MD5") == 0)
				{
					ContentMD5 = HV;
				}
				else if (SBUtils.__Global.CompareStr(HN, "x-ms-blob-sequence-number") == 0)
				{
					// Parsed as a 32-bit integer and widened; a bad value gives -1.
					SeqNum = SBStrUtils.__Global.StrToIntDef(HV, -1);
				}
				else if (SBUtils.__Global.CompareStr(HN, "x-ms-lease-status") == 0)
				{
					// Locked is true only when the value is exactly "locked"; the raw value is
					// kept in LeaseStatus either way.
					Locked = SBUtils.__Global.CompareStr(HV, "locked") == 0;
					LeaseStatus = HV;
				}
				else if (SBUtils.__Global.CompareStr(HN, "ETag") == 0)
				{
					ETag = HV;
				}
				else if (SBUtils.__Global.CompareStr(HN, "Last-Modified") == 0)
				{
					LastModified = TElHTTPUtils.HTTPTimeToDateTime(HV);
				}
				else if (SBUtils.__Global.CompareStr(HN, "x-ms-copy-status") == 0)
				{
					CopyStatus = HV;
				}
			}
		}

		/// <summary>
		/// With ListAll it starts from an empty marker and requests page after page until the
		/// service returns no next marker or MaxKeys items are reached. Without ListAll it fetches
		/// one page starting at Marker and returns the next marker through Marker.
		/// </summary>
		protected internal void InternalList(string ContainerName, string SharedAccessSignature,
			TElDataStorageObjectList Objects, TElStringList Prefixes, TElStringList Headers,
			string KeyPrefix, string Delimiter, int MaxKeys, bool IncludeSnapshots,
			bool IncludeMetadata, bool IncludeUncommittedBlobs, bool ListAll, ref string Marker)
		{
			string Url, BaseURL;
			int HTTPCode, MaxResults;
			int ItemCount = 0;
			TElStringList L;
			string LMarker;
			if (ListAll)
			{
				LMarker = "";
			}
			else
			{
				LMarker = Marker;
			}
			MaxResults = MaxKeys;
			do
			{
				L = new TElStringList();
				try
				{
					// These two parameters select the List Blobs operation on the container.
					L.Add("restype=container");
					L.Add("comp=list");
					if ((KeyPrefix != null ? KeyPrefix.Length : 0) > 0)
					{
						L.Add("prefix=" + KeyPrefix);
					}
					if ((Delimiter != null ? Delimiter.Length : 0) > 0)
					{
						L.Add("delimiter=" + Delimiter);
					}
					if ((LMarker != null ? LMarker.Length : 0) > 0)
					{
						L.Add("marker=" + LMarker);
					}
					// The first page asks for MaxKeys items, and later pages ask only for the
					// reduced MaxResults.
					if (MaxResults > 0)
					{
						L.Add("maxresults=" + SBStrUtils.__Global.IntToStr(MaxResults));
					}
					// Example: snapshots and metadata give "include=snapshots%2Cmetadata%2C", and
					// dropping the last three characters leaves "include=snapshots%2Cmetadata";
					// %2C is an encoded comma.
					if (IncludeSnapshots || IncludeMetadata || IncludeUncommittedBlobs)
					{
						Url = "include=";
						if (IncludeSnapshots)
						{
							Url = Url + "snapshots%2C";
						}
						if (IncludeMetadata)
						{
							Url = Url + "metadata%2C";
						}
						if (IncludeUncommittedBlobs)
						{
							Url = Url + "uncommittedblobs%2C";
						}
						//* chop off last %2C
						Url = SBStrUtils.__Global.StringSubstring(Url, 0, (Url != null ? Url.Length : 0) - 3);
						L.Add(Url);
					}
					// The same parameter list L goes to PrepareHTTPRequest and GetResourceURL, so
					// the prepared request and the URL match; L is freed only after the GET
					// finishes.
					PrepareHTTPRequest("GET", FAccountName, ContainerName, "", L, "", "", 0, Headers, SharedAccessSignature, "",
						null);
					BaseURL = GetHTTPPrefix();
					try
					{
						HTTPCode = FHTTPClient.Get(BaseURL + GetResourceURL(true, FAccountName, ContainerName, "", L,
							SharedAccessSignature, false));
					}
					finally
					{
						FinalizeHTTPRequest();
					}
				}
				finally
				{
					{
						object __temp = L;
						SBUtils.__Global.FreeAndNil(ref __temp);
						L = (TElStringList)__temp;
					}
				}
				if (HTTPCode != 200)
				{
					throw new EElWinAzureDataStorageError(129029, HTTPCode, "HTTP request failed with code {0}, message is {1}", HTTPCode,
						FHTTPClient.ServerReasonPhrase);
				}
				// Parses the response body in FOutputStream into Objects and Prefixes, and returns
				// the next marker in LMarker and a count in ItemCount.
				ProcessBlobList(ContainerName, FOutputStream, Objects, Prefixes, ref LMarker, ref ItemCount);
				if (!ListAll)
				{
					Marker = LMarker;
					break;
				}
				if ((LMarker != null ? LMarker.Length : 0) == 0)
				{
					break;
				}
				// MaxResults shrinks by ItemCount and paging stops when it reaches zero; with
				// MaxKeys zero or negative only the marker ends the loop.
				if (MaxKeys > 0)
				{
					MaxResults -= ItemCount;
					if (MaxResults <= 0)
					{
						break;
					}
				}
			}
			while (true);
		}

		/// <summary>
		/// Same paging scheme as InternalList, but at account level: container and blob name are
		/// empty and ProcessContainerList fills Containers.
		/// </summary>
		protected internal void InternalListContainers(string Prefix, string SharedAccessSignature,
			TElWinAzureDataStorageContainerList Containers, TElStringList Headers, int MaxKeys, bool ListAll, ref string Marker)
		{
			string BaseURL;
			int HTTPCode, MaxResults;
			int ItemCount = 0;
			TElStringList L;
			string LMarker;
			if (ListAll)
			{
				LMarker = "";
			}
			else
			{
				LMarker = Marker;
			}
			MaxResults = MaxKeys;
			do
			{
				L = new TElStringList();
				try
				{
					L.Add("comp=list");
					if ((Prefix != null ? Prefix.Length : 0) > 0)
					{
						L.Add("prefix=" + Prefix);
					}
					if ((LMarker != null ? LMarker.Length : 0) > 0)
					{
						L.Add("marker=" + LMarker);
					}
					// Unlike InternalList, each page requests MaxKeys rather than the remaining
					// MaxResults; MaxResults only decides when to stop.
					if (MaxKeys > 0)
					{
						L.Add("maxresults=" + SBStrUtils.__Global.IntToStr(MaxKeys));
					}
					PrepareHTTPRequest("GET", FAccountName, "", "", L, "", "", 0, Headers, SharedAccessSignature, "", null);
					BaseURL = GetHTTPPrefix();
					try
					{
						HTTPCode = FHTTPClient.Get(BaseURL + GetResourceURL(true, FAccountName, "", "", L, SharedAccessSignature, false));
					}
					finally
					{
						FinalizeHTTPRequest();
					}
				}
				finally
				{
					{
						object __temp = L;
						SBUtils.__Global.FreeAndNil(ref __temp);
						L = (TElStringList)__temp;
					}
				}
				if (HTTPCode != 200)
				{
					throw new EElWinAzureDataStorageError(129029, HTTPCode, "HTTP request failed with code {0}, message is {1}", HTTPCode,
						FHTTPClient.ServerReasonPhrase);
				}
				ProcessContainerList(FOutputStream, Containers, ref LMarker, ref ItemCount);
				if (!ListAll)
				{
					Marker = LMarker;
					break;
				}
				if ((LMarker != null ? LMarker.Length : 0) == 0)
				{
					break;
				}
				if (MaxKeys > 0)
				{
					MaxResults -= ItemCount;
					if (MaxResults <= 0)
					{
						break;
					}
				}
			}
			while (true);
		}

		/// <summary>
		/// In upload mode bytes read from BaseStream are reported as dsoWrite; otherwise bytes
		/// written to it are reported as dsoRead. The progress counters are per instance, so each
		/// call resets them and only one proxied transfer can be tracked at a time.
		/// </summary>
		protected internal Stream CreateProxyStream(Stream BaseStream, long TotalBytes, bool UploadMode,
			TSBDataStorageProgressFunc ProgressFunc)
		{
			Stream Result;
			TElProxyStream ProxyStream;
			ProxyStream = new TElProxyStream(BaseStream);
			if (UploadMode)
			{
				ProxyStream.OnAfterRead += new TSBProxyStreamReadWriteEvent(HandleProxyAfterRead);
			}
			else
			{
				ProxyStream.OnAfterWrite += new TSBProxyStreamReadWriteEvent(HandleProxyAfterWrite);
			}
			Result = ProxyStream;
			FProxyProcessed = 0;
			FProxyTotal = TotalBytes;
			FProxyCurrProgressFunc = ProgressFunc;
			return Result;
		}

		/// <summary>
		/// Progress is reported before Count is added, so each report shows the bytes read before
		/// this chunk. Example: chunks of 100 and 100 with total 200 report 0 and then 100.
		/// </summary>
		protected internal void HandleProxyAfterRead(object Sender, long Count)
		{
			ReportProgress(FProxyCurrProgressFunc, TSBDataStorageOperation.dsoWrite, FProxyTotal, FProxyProcessed);
			FProxyProcessed += Count;
		}

		protected internal void HandleProxyAfterWrite(object Sender, long Count)
		{
			// A total of -1 means unknown; it is then taken from the HTTP client's ContentLength
			// on the first write, and 0 is reported first if nothing was processed yet.
			if (FProxyTotal == -1)
			{
				FProxyTotal = FHTTPClient.ContentLength;
				if (FProxyProcessed == 0)
				{
					ReportProgress(FProxyCurrProgressFunc, TSBDataStorageOperation.dsoRead, FProxyTotal, 0);
				}
			}
			FProxyProcessed += Count;
			ReportProgress(FProxyCurrProgressFunc, TSBDataStorageOperation.dsoRead, FProxyTotal, FProxyProcessed);
		}

		/// <summary>
		/// The callback cancels by setting its last argument to true, which raises error 129042; a
		/// null callback makes reporting a no-op.
		/// </summary>
		protected internal void ReportProgress(TSBDataStorageProgressFunc ProgressFunc, TSBDataStorageOperation Operation,
			long Total, long Current)
		{
			bool P;
			if (ProgressFunc != null)
			{
				P = false;
				ProgressFunc(Operation, Total, Current, null, ref P);
				if (P)
				{
					throw new EElWinAzureDataStorageError(129042, "Operation interrupted by user");
				}
			}
		}

		/// <summary>
		/// Returns -1 when reading Length throws and DefaultExceptionHandler returns false;
		/// otherwise the exception is rethrown.
		/// </summary>
		protected internal long TryGetStreamSize(Stream Stream)
		{
			long Result;
			Result = -1;
			try
			{
				Result = Stream.Length;
			}
			catch (Exception E)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(E))
				{
					throw;
				}
			}
			return Result;
		}

		/// <summary>
		/// Only the reference is replaced; the previous client is not freed here.
		/// </summary>
		protected internal void SetHTTPClient(TElHTTPSClient Value)
		{
			FHTTPClient = Value;
		}

		/// <summary>
		/// FDisposed makes repeated calls do nothing. The output stream and header list are freed
		/// only when Disposing is true, and base.Dispose runs in every first call because it sits
		/// in the finally block.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			if (!FDisposed)
			{
				try
				{
					if (Disposing)
					{
						{
							object __temp = FOutputStream;
							SBUtils.__Global.FreeAndNil(ref __temp);
							FOutputStream = (MemoryStream)__temp;
						}
						{
							object __temp = FAzHeaders;
							SBUtils.__Global.FreeAndNil(ref __temp);
							FAzHeaders = (TElStringList)__temp;
						}
					}
					FDisposed = true;
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}

		/// <summary>
		/// The header list and output stream created here are owned by the instance and freed in
		/// Dispose. FContentLengthMetadataID is the metadata name GetObjectInfo reads the logical
		/// size from.
		/// </summary>
		public TElWinAzureDataStorage()
		{
			FDevMode = false;
			FAzHeaders = new TElStringList();
			FOutputStream = new MemoryStream();
			FUseCRCCheck = false;
			FDefaultMaxBlobSize = -1;
			FUsePadding = true;
			FSecMetadataID = "eldosdefsecinfo";
			FContentLengthMetadataID = "eldoscontentlength";
			FCopyTimeout = 30000;
			FUseURLEncoding = true;
		}

		public TElWinAzureDataStorageObject AcquireObject(string ContainerName, string ObjName)
		{
			return AcquireObject(ContainerName, ObjName, (TElStringList)null);
		}

		/// <summary>
		/// Wraps the arguments in a parameter object that is freed in every case. Because of the
		/// "as" cast, a result of another type is returned as null.
		/// </summary>
		public TElWinAzureDataStorageObject AcquireObject(string ContainerName, string ObjName, TElStringList Headers)
		{
			TElWinAzureBaseParams P;
			P = new TElWinAzureBaseParams(ContainerName, ObjName, Headers);
			try
			{
				return DSAcquireObject(P) as TElWinAzureDataStorageObject;
			}
			finally
			{
				{
					object __temp = P;
					SBUtils.__Global.FreeAndNil(ref __temp);
					P = (TElWinAzureBaseParams)__temp;
				}
			}
		}

		/// <summary>
		/// Only Container.Name is used, so a null container throws before any request.
		/// </summary>
		public TElWinAzureDataStorageObject AcquireObject(TElWinAzureDataStorageContainer Container, string ObjName)
		{
			return AcquireObject(Container.Name, ObjName, (TElStringList)null);
		}

		public TElWinAzureDataStorageObject AcquireObject(string ContainerName, string ObjName, string SharedAccessSignature)
		{
			return AcquireObject(ContainerName, ObjName, SharedAccessSignature, null);
		}

		public TElWinAzureDataStorageObject AcquireObject(TElWinAzureDataStorageContainer Container, string ObjName,
			string SharedAccessSignature)
		{
			return AcquireObject(Container.Name, ObjName, SharedAccessSignature, null);
		}

		public TElWinAzureDataStorageObject AcquireObject(string ContainerName, string ObjName,
			string SharedAccessSignature, TElStringList Headers)
		{
			TElWinAzureBaseParams P;
			P = new TElWinAzureBaseParams(ContainerName, ObjName, SharedAccessSignature, Headers);
			try
			{
				return DSAcquireObject(P) as TElWinAzureDataStorageObject;
			}
			finally
			{
				{
					object __temp = P;
					SBUtils.__Global.FreeAndNil(ref __temp);
					P = (TElWinAzureBaseParams)__temp;
				}
			}
		}

		public void List(string ContainerName, TElDataStorageObjectList Objects)
		{
			List(ContainerName, Objects, null);
		}

		public void List(string ContainerName, TElDataStorageObjectList Objects, TElStringList Headers)
		{
			TElWinAzureObjectListParams P;
			// Empty marker, prefix and delimiter, and -1 for no item limit; this constructor takes
			// no shared access signature.
			P = new TElWinAzureObjectListParams(ContainerName, "", "", "", -1, null, false, false, false, Headers);
			try
			{
				DSList(P, Objects);
			}
			finally
			{
				{
					object __temp = P;
					SBUtils.__Global.FreeAndNil(ref __temp);
					P = (TElWinAzureObjectListParams)__temp;
				}
			}
		}

		public void List(string ContainerName, TElDataStorageObjectList Objects, string Prefix, string Delimiter, int MaxCount,
			TElStringList Prefixes, TElStringList Headers)
		{
			List(ContainerName, Objects, Prefix, Delimiter, MaxCount, Prefixes, false, false, false, Headers);
		}

		public void List(string ContainerName, TElDataStorageObjectList Objects, string Prefix, string Delimiter, int MaxCount,
			TElStringList Prefixes, bool IncludeSnapshots, bool IncludeMetadata, bool IncludeUncommittedBlobs,
			TElStringList Headers)
		{
			TElWinAzureObjectListParams P;
			P = new TElWinAzureObjectListParams(ContainerName, "", Prefix, Delimiter, MaxCount, Prefixes, IncludeSnapshots,
				IncludeMetadata, IncludeUncommittedBlobs, Headers);
			try
			{
				DSList(P, Objects);
			}
			finally
			{
				{
					object __temp = P;
					SBUtils.__Global.FreeAndNil(ref __temp);
					P = (TElWinAzureObjectListParams)__temp;
				}
			}
		}

		public void List(TElWinAzureDataStorageContainer Container, TElDataStorageObjectList Objects)
		{
			List(Container.Name, Objects);
		}

		public void List(string ContainerName, string SharedAccessSignature, TElDataStorageObjectList Objects,
			TElStringList Headers)
		{
			List(ContainerName, SharedAccessSignature, Objects, "", "", -1, null, false, false, false, Headers);
		}

		public void List(string ContainerName, string SharedAccessSignature, TElDataStorageObjectList Objects, string Prefix,
			string Delimiter, int MaxCount, TElStringList Prefixes, TElStringList Headers)
		{
			List(ContainerName, SharedAccessSignature, Objects, Prefix, Delimiter, MaxCount, Prefixes, false, false, false,
				Headers);
		}

		public void List(string ContainerName, string SharedAccessSignature, TElDataStorageObjectList Objects, string Prefix,
			string Delimiter, int MaxCount, TElStringList Prefixes, bool IncludeSnapshots, bool IncludeMetadata,
			bool IncludeUncommittedBlobs, TElStringList Headers)
		{
			TElWinAzureObjectListParams P;
			// This constructor takes the shared access signature as its third argument, after the
			// empty marker.
			P = new TElWinAzureObjectListParams(ContainerName, "", SharedAccessSignature, Prefix, Delimiter, MaxCount,
				Prefixes, IncludeSnapshots, IncludeMetadata, IncludeUncommittedBlobs, Headers);
			try
			{
				DSList(P, Objects);
			}
			finally
			{
				{
					object __temp = P;
					SBUtils.__Global.FreeAndNil(ref __temp);
					P = (TElWinAzureObjectListParams)__temp;
				}
			}
		}

		public string[] List(string ContainerName)
		{
			return List(ContainerName, (TElStringList)null);
		}

		public string[] List(TElWinAzureDataStorageContainer Container)
		{
			return List(Container.Name, (TElStringList)null);
		}

		/// <summary>
		/// Collects the objects into a temporary list, copies their names in list order into the
		/// result, and frees the list in every case.
		/// </summary>
		public string[] List(string ContainerName, TElStringList Headers)
		{
			TElDataStorageObjectList Objects;
			string[] Result = null;
			Objects = new TElDataStorageObjectList();
			try
			{
				List(ContainerName, Objects, Headers);
				SBUtils.__Global.SetLength(ref Result, Objects.Count);
				for (int i = 0; i <= Objects.Count - 1; i++)
				{
					Result[i] = Objects[i].Name;
				}
			}
			finally
			{
				{
					object __temp = Objects;
					SBUtils.__Global.FreeAndNil(ref __temp);
					Objects = (TElDataStorageObjectList)__temp;
				}
			}
			return Result;
		}

		public string[] List(string ContainerName, string Prefix, int MaxCount)
		{
			return List(ContainerName, Prefix, MaxCount, false, false, false, null);
		}

		public string[] List(string ContainerName, string Prefix, int MaxCount, bool IncludeSnapshots,
			bool IncludeMetadata, bool IncludeUncommittedBlobs, TElStringList Headers)
		{
			TElDataStorageObjectList Objects;
			string[] Result = null;
			Objects = new TElDataStorageObjectList();
			try
			{
				// An empty delimiter and no prefix list are used, so common prefixes are not
				// collected.
				List(ContainerName, Objects, Prefix, "", MaxCount, null, IncludeSnapshots, IncludeMetadata,
					IncludeUncommittedBlobs, Headers);
				SBUtils.__Global.SetLength(ref Result, Objects.Count);
				for (int i = 0; i <= Objects.Count - 1; i++)
				{
					Result[i] = Objects[i].Name;
				}
			}
			finally
			{
				{
					object __temp = Objects;
					SBUtils.__Global.FreeAndNil(ref __temp);
					Objects = (TElDataStorageObjectList)__temp;
				}
			}
			return Result;
		}

		public string[] List(string ContainerName, string SharedAccessSignature)
		{
			return List(ContainerName, SharedAccessSignature, "", -1, false, false, false, null);
		}

		public string[] List(string ContainerName, string SharedAccessSignature, string Prefix, int MaxCount,
			bool IncludeSnapshots, bool IncludeMetadata, bool IncludeUncommittedBlobs, TElStringList Headers)
		{
			TElDataStorageObjectList Objects;
			string[] Result = null;
			Objects = new TElDataStorageObjectList();
			try
			{
				List(ContainerName, SharedAccessSignature, Objects, Prefix, "", MaxCount, null, IncludeSnapshots,
					IncludeMetadata, IncludeUncommittedBlobs, Headers);
				SBUtils.__Global.SetLength(ref Result, Objects.Count);
				for (int i = 0; i <= Objects.Count - 1; i++)
				{
					Result[i] = Objects[i].Name;
				}
			}
			finally
			{
				{
					object __temp = Objects;
					SBUtils.__Global.FreeAndNil(ref __temp);
					Objects = (TElDataStorageObjectList)__temp;
				}
			}
			return Result;
		}

		/// <summary>
		/// Only builds a state object with the listing settings; no request is sent here.
		/// </summary>
		public TElWinAzureDataStorageListState ListInit(string ContainerName)
		{
			return new TElWinAzureDataStorageListState(ContainerName, "", "", "", null, false, false, false, null);
		}

		public TElWinAzureDataStorageListState ListInit(string ContainerName, string Prefix, string Delimiter,
			TElStringList Prefixes, TElStringList Headers)
		{
			return new TElWinAzureDataStorageListState(ContainerName, "", Prefix, Delimiter, Prefixes, false, false, false, Headers);
		}

		public TElWinAzureDataStorageListState ListInit(string ContainerName, string SharedAccessSignature,
			string Prefix, string Delimiter, TElStringList Prefixes, bool IncludeSnapshots, bool IncludeMetadata,
			bool IncludeUncommittedBlobs, TElStringList Headers)
		{
			return new TElWinAzureDataStorageListState(ContainerName, SharedAccessSignature, Prefix, Delimiter, Prefixes,
				IncludeSnapshots, IncludeMetadata, IncludeUncommittedBlobs, Headers);
		}
	}
}
