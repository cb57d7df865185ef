/*
 * Implements the raw read, server-side copy, security-metadata and object lifecycle operations of
 * the Azure blob storage backend on top of shared HTTP helpers. The network operations take the
 * container, name and shared access signature either from a typed params object passed as Data or
 * from a TElWinAzureDataStorageObject. They then build a header list, call PrepareHTTPRequest,
 * send the request through FHTTPClient to a URL from GetHTTPPrefix and GetResourceURL, call
 * FinalizeHTTPRequest, and check the status code. Blob metadata travels as x-ms-meta- headers; the
 * security metadata is stored base64-encoded under the FSecMetadataID key and the object length
 * under FContentLengthMetadataID. Except for DSReleaseObject and the delegating DSRawReadObject,
 * each operation is bracketed by DSStartOperation and DSFinishOperation for its operation kind.
 */
using System;
using System.IO;

using SBDataStorage;

namespace SBWinAzureDataStorage {
	public partial class TElWinAzureDataStorage : SBDataStorage.TElCustomDataStorage {

		/// <summary>
		/// Downloads the bytes from Offset for Size bytes of a blob into Stream, where -1 means
		/// "from the start" or "to the end". It then copies the response's metadata and content
		/// headers back onto ReadParams or Obj, and sets Read to the number of bytes obtained.
		/// </summary>
		protected internal override void DSRawReadBlock(long Offset, long Size, Stream Stream, ref long Read, SBDataStorage.TElCustomDataStorageObject Obj, System.Object Data, SBDataStorage.TSBDataStorageProgressFunc ProgressFunc) {
			DSStartOperation(SBDataStorage.TSBDataStorageOperation.dsoRead);
			
			string S;
			int StatusCode;
			string ContainerName;
			string Name;
			string SharedAccessSignature;
			string H;
			string K;
			string V;
			string SizeStr;
			string Op;
			SBStringList.TElStringList CustomHeaders = null;
			
			{
				// ReadParams takes precedence; without it Obj must be a
				// TElWinAzureDataStorageObject, and the request is sent with no shared access
				// signature.
				TElWinAzureObjectReadParams ReadParams = Data as TElWinAzureObjectReadParams;
				if (ReadParams != null) {
					ContainerName = ReadParams.ContainerName;
					Name = ReadParams.Name;
					SharedAccessSignature = ReadParams.SharedAccessSignature;
				} else {
					if (!(Obj is TElWinAzureDataStorageObject)) {
						throw new EElWinAzureDataStorageError(129030, "Bad parameters");
					}
					ContainerName = ((TElWinAzureDataStorageObject)Obj).ContainerName;
					Name = ((TElWinAzureDataStorageObject)Obj).Name;
					SharedAccessSignature = "";
				}
				
				// With FUsePadding a HEAD request first fetches the stored length from the
				// FContentLengthMetadataID metadata entry, so that the requested range can be
				// clipped to it.
				if (FUsePadding) {
					PrepareHTTPRequest("HEAD", FAccountName, ContainerName, Name, null, "", "", 0, null, SharedAccessSignature, "", null);
					
					S = GetHTTPPrefix();
					try {
						StatusCode = FHTTPClient.Head(S + GetResourceURL(true, FAccountName, ContainerName, Name, null, SharedAccessSignature, false));
					} finally {
						FinalizeHTTPRequest();
					}
					// Any status other than 200 from the HEAD request aborts the read before the
					// GET is sent.
					if (StatusCode != 200) {
						throw new EElWinAzureDataStorageError(129029, StatusCode, "HTTP request failed with code {0}, message is {1}", StatusCode, FHTTPClient.ServerReasonPhrase);
					}
					// Default used when no length entry is found; it parses to 0 below.
					SizeStr = "0";

					for (int i = 0; i <= FAzHeaders.Count - 1; i++) {
						if (SBStrUtils.__Global.StringStartsWith(FAzHeaders.get_Strings(i), "x-ms-meta-")) {
							// Strips the 10-character "x-ms-meta-" prefix, leaving "key: value" to
							// split at the colon.
							H = SBStrUtils.__Global.StringSubstring(FAzHeaders.get_Strings(i), 10);
							if (SBStrUtils.__Global.StringSplitPV(H, out K, out V, ':')) {
								K = SBStrUtils.__Global.StringTrim(K);
								V = SBStrUtils.__Global.StringTrim(V);
								// The search stops at the first key equal to
								// FContentLengthMetadataID.
								if (SBUtils.__Global.CompareStr(K, FContentLengthMetadataID) == 0) {
									SizeStr = V;
									break;
								}
							}
						}
					}
					
					// Example with a stored length of 1000: Offset -1 and Size -1 become Offset 0
					// and Size 1000, while Offset 900 with Size 500 gives Size min(500, 100) =
					// 100. If no length entry was found, Size becomes 0 - Offset.
					if (Offset == -1) {
						Offset = 0;
					}
					if (Size == -1) {
						Size = SBStrUtils.__Global.StrToInt64Def(SizeStr, 0) - Offset;
					} else {
						Size = SBUtils.__Global.Min(Size, SBStrUtils.__Global.StrToInt64Def(SizeStr, 0) - Offset);
					}
				}
				
				// The proxy stream wraps the caller's Stream with the expected Size and
				// ProgressFunc. It is handed to PrepareHTTPRequest as the response target and is
				// freed after the GET, whether or not the GET succeeds.
				System.IO.Stream ProxyStream = CreateProxyStream(Stream, Size, false, ProgressFunc);
				try {
					CustomHeaders = new SBStringList.TElStringList();
					try {
						// Caller-supplied headers come first, followed by the range header and the
						// conditional header.
						if (ReadParams != null && ReadParams.Headers != null) {
							for (int i = 0; i <= ReadParams.Headers.Count - 1; i++) {
								CustomHeaders.Add(ReadParams.Headers.get_Strings(i));
							}
						}
						// Builds the x-ms-range value: Offset 100 with Size 50 gives
						// "bytes=100-149", while Size -1 or 0 leaves the range open as
						// "bytes=100-". When FUsePadding is off and both values are -1, no range
						// header is sent and the whole blob is requested.
						if ((Offset != -1) || ((Size != -1))) {
							Op = "bytes=";
							if (Offset == -1) {
								Offset = 0;
							}
							Op = Op + SBStrUtils.__Global.IntToStr(Offset) + "-";
							if (Size != -1 && Size != 0) {
								Op = Op + SBStrUtils.__Global.IntToStr(Offset + Size - 1);
							}
							CustomHeaders.Add("x-ms-range:" + Op);
						}
						// At most one condition is sent: the date conditions send
						// ReadParams.DateTime in XML date-time form, and the match conditions send
						// ReadParams.ETag.
						if (ReadParams != null && ReadParams.Condition == TSBWinAzureObjectAccessCondition.msoaIfModifiedSince) {
							Op = SBXMLUtils.__Global.DateTimeToXMLString(ReadParams.DateTime);
							CustomHeaders.Add("If-Modified-Since: " + Op);
						} else if (ReadParams != null && ReadParams.Condition == TSBWinAzureObjectAccessCondition.msoaIfUnmodifiedSince) {
							Op = SBXMLUtils.__Global.DateTimeToXMLString(ReadParams.DateTime);
							CustomHeaders.Add("If-Unmodified-Since: " + Op);
						} else if (ReadParams != null && ReadParams.Condition == TSBWinAzureObjectAccessCondition.msoaIfMatch) {
							CustomHeaders.Add("If-Match: " + ReadParams.ETag);
						} else if (ReadParams != null && ReadParams.Condition == TSBWinAzureObjectAccessCondition.msoaIfNoneMatch) {
							CustomHeaders.Add("If-None-Match: " + ReadParams.ETag);
						}
						
						// The header list is only needed while the request is being prepared, so
						// it is freed right after PrepareHTTPRequest.
						PrepareHTTPRequest("GET", FAccountName, ContainerName, Name, null, "", "", 0, CustomHeaders, SharedAccessSignature, "", ProxyStream);
					} finally {
						object Freed = CustomHeaders;
						SBUtils.__Global.FreeAndNil(ref Freed);
						CustomHeaders = null;
					}
					
					// Reports the start of the transfer with a total of -1.
					ReportProgress(ProgressFunc, SBDataStorage.TSBDataStorageOperation.dsoRead, -1, 0);
					
					S = GetHTTPPrefix();
					try {
						StatusCode = FHTTPClient.Get(S + GetResourceURL(true, FAccountName, ContainerName, Name, null, SharedAccessSignature, false));
					} finally {
						FinalizeHTTPRequest();
					}
				} finally {
					object Freed = ProxyStream;
					SBUtils.__Global.FreeAndNil(ref Freed);
					ProxyStream = null;
				}
				
				// 206 Partial Content is the expected answer to a ranged GET and 200 the answer to
				// a full one; any other code raises 129029 with the server's reason phrase.
				if ((StatusCode != 200) && ((StatusCode != 206))) {
					throw new EElWinAzureDataStorageError(129029, StatusCode, "HTTP request failed with code {0}, message is {1}", StatusCode, FHTTPClient.ServerReasonPhrase);
				}
				
				// An empty response body still gets a progress report, with zero values.
				if (FHTTPClient.ContentLength == 0) {
					ReportProgress(ProgressFunc, SBDataStorage.TSBDataStorageOperation.dsoRead, 0, 0);
				}
				// The byte count defaults to the destination stream's total length; a
				// Content-Range response header below replaces it with the size of the returned
				// range.
				Read = Stream.Length;
				
				// Rebuilds the metadata list as "key=value" entries from every x-ms-meta- header
				// and replaces the previous contents of ReadParams.Metadata or, failing that, of
				// Obj.Metadata.
				SBStringList.TElStringList ArrMetadata = new SBStringList.TElStringList();
				try {
					for (int i = 0; i <= FAzHeaders.Count - 1; i++) {
						if (SBStrUtils.__Global.StringStartsWith(FAzHeaders.get_Strings(i), "x-ms-meta-")) {
							H = SBStrUtils.__Global.StringSubstring(FAzHeaders.get_Strings(i), 10);
							if (SBStrUtils.__Global.StringSplitPV(H, out K, out V, ':')) {
								K = SBStrUtils.__Global.StringTrim(K);
								V = SBStrUtils.__Global.StringTrim(V);
								ArrMetadata.Add(K + "=" + V);
							}
						}
					}
					// ReadParams.Metadata is used when present; otherwise Obj's list is filled if
					// Obj is non-null.
					if (ReadParams != null && ReadParams.Metadata != null) {
						ReadParams.Metadata.Clear();
						ReadParams.Metadata.Assign(ArrMetadata);
					} else if (Obj != null && ((TElWinAzureDataStorageObject)Obj).Metadata != null) {
						((TElWinAzureDataStorageObject)Obj).Metadata.Clear();
						((TElWinAzureDataStorageObject)Obj).Metadata.Assign(ArrMetadata);
					}
				} finally {
					object Freed = ArrMetadata;
					SBUtils.__Global.FreeAndNil(ref Freed);
					ArrMetadata = null;
				}
				
				// Content headers that are absent from the response stay empty strings, so any
				// earlier values on the target are overwritten with "".
				string ContentType = "";
				string ContentEncoding = "";
				string ContentLanguage = "";
				string ContentMD5 = "";
				string ETag = "";

				for (int i = 0; i <= FHTTPClient.ResponseHeaders.Count - 1; i++) {
					// Header lines without a colon are skipped.
					if (SBStrUtils.__Global.StringSplitPV(FHTTPClient.ResponseHeaders.get_Strings(i), out H, out V, ':')) {
						H = SBStrUtils.__Global.StringTrim(H);
						V = SBStrUtils.__Global.StringTrim(V);
					} else {
						continue;
					}
					
					if (SBUtils.__Global.CompareStr(H, "Content-Range") == 0) {
						int Space = SBStrUtils.__Global.StringIndexOf(V, ' ');
						V = SBStrUtils.__Global.StringSubstring(V, Space + 1);
						int Slash = SBStrUtils.__Global.StringIndexOf(V, '-');
						S = SBStrUtils.__Global.StringSubstring(V, 0, Slash - 0);
						long Min = SBStrUtils.__Global.StrToInt64Def(S, -1);
						V = SBStrUtils.__Global.StringSubstring(V, Slash + 1, V.Length - Slash);
						Slash = SBStrUtils.__Global.StringIndexOf(V, '/');
						S = SBStrUtils.__Global.StringSubstring(V, 0, Slash - 0);
						long Max = SBStrUtils.__Global.StrToInt64Def(S, -1);
						V = SBStrUtils.__Global.StringSubstring(V, Slash + 1, V.Length - Slash);
						
						// After the unit ("bytes "), Min is the text before the first '-', and Max
						// is the text between that '-' and the following '/'. For "bytes
						// 100-149/1000" this gives Read = 149 - 100 + 1 = 50. If a part does not
						// parse, it becomes -1.
						Read = Max - Min + 1;
					} else if (SBUtils.__Global.CompareStr(H, "Content-Type") == 0) {
						ContentType = V;
					} else if (SBUtils.__Global.CompareStr(H, "Content-Encoding") == 0) {
						ContentEncoding = V;
					} else if (SBUtils.__Global.CompareStr(H, "Content-Language") == 0) {
						ContentLanguage = V;
					} else if (SBUtils.__Global.CompareStr(H, "Content-MD5") == 0) {
						ContentMD5 = V;
					} else if (SBUtils.__Global.CompareStr(H, "ETag") == 0) {
						ETag = V;
					}
				}
				
				// The content properties go to ReadParams when it was given, otherwise to Obj's
				// backing fields.
				if (ReadParams != null) {
					ReadParams.ObjContentType = ContentType;
					ReadParams.ObjContentEncoding = ContentEncoding;
					ReadParams.ObjContentLanguage = ContentLanguage;
					ReadParams.ObjContentMD5 = ContentMD5;
					ReadParams.ObjETag = ETag;
				} else if (Obj != null) {
					((TElWinAzureDataStorageObject)Obj).FContentType = ContentType;
					((TElWinAzureDataStorageObject)Obj).FContentEncoding = ContentEncoding;
					((TElWinAzureDataStorageObject)Obj).FContentLanguage = ContentLanguage;
					((TElWinAzureDataStorageObject)Obj).FContentMD5 = ContentMD5;
					((TElWinAzureDataStorageObject)Obj).FETag = ETag;
				}
			}
			
			DSFinishOperation(SBDataStorage.TSBDataStorageOperation.dsoRead);
		}
		
		/// <summary>
		/// Reads the whole blob by passing -1 for both offset and size; the byte count is
		/// discarded.
		/// </summary>
		protected internal override void DSRawReadObject(System.IO.Stream Stream, SBDataStorage.TElCustomDataStorageObject Obj, System.Object Data, SBDataStorage.TSBDataStorageProgressFunc ProgressFunc) {
			long tempRead  = 0;
			DSRawReadBlock(-1, -1, Stream, ref tempRead, Obj, Data, ProgressFunc);
		}
		
		/// <summary>
		/// Starts a server-side blob copy with a PUT that carries an x-ms-copy-source header,
		/// optionally rewriting the destination's metadata. It returns the acquired destination
		/// object and, when Wait is set, polls until the copy finishes.
		/// </summary>
		protected internal override SBDataStorage.TElCustomDataStorageObject DSRawCopyObject(SBDataStorage.TElCustomDataStorageObject Obj, System.Object Data, byte[] SecMetadata, bool PreserveMetadata, SBDataStorage.TSBDataStorageProgressFunc ProgressFunc) {
			string S;
			int StatusCode;
			string ContainerName;
			string Name;
			string DestContainerName;
			string DestName;
			string SharedAccessSignature;
			string DestSharedAccessSignature;
			string LeaseID = null;
			bool Wait;
			TElWinAzureObjectCopyParams CopyParams = null;
			SBStringList.TElStringList CustomHeaders = null;
			string H;
			string K;
			string V;
			string RequestData;
			
			string ContentType = null;
			string ContentEncoding = null;
			string ContentLanguage = null;
			string ContentMD5 = null;
			string ETag = null;
			bool Locked = false;
			long Size = 0;
			long AllocatedSize = 0;
			long SequenceNumber = 0;
			string CopyID = null;
			string CopyStatus = null;
			byte[] ObjSecMetadata = null;
			SBStringList.TElStringList Metadata;
			System.DateTime LastModified = default(System.DateTime);
			
			// A non-empty SecMetadata is refused in embedded metadata mode, before the operation
			// is started.
			bool SecMetadataNotEmpty = (FEmbeddedMetadataMode && ((SecMetadata != null) && ((SecMetadata.Length > 0))));
			
			if (SecMetadataNotEmpty) {
				throw new EElWinAzureDataStorageError(129027, "An attempt to access external metadata objects was performed while in embedded metadata mode");
			}
			
			DSStartOperation(TSBDataStorageOperation.dsoCopy);
			
			// With copy params, the source, destination, signatures, lease and Wait all come from
			// them.
			if (Data is TElWinAzureObjectCopyParams) {
				CopyParams = (TElWinAzureObjectCopyParams)Data;
				ContainerName = CopyParams.ContainerName;
				Name = CopyParams.Name;
				DestContainerName = CopyParams.DestContainerName;
				DestName = CopyParams.DestName;
				SharedAccessSignature = CopyParams.SharedAccessSignature;
				DestSharedAccessSignature = CopyParams.DestSharedAccessSignature;
				LeaseID = CopyParams.LeaseID;
				Wait = CopyParams.Wait;
			} else {
				// Without copy params the copy stays in the source container under a new name.
				// GetCopyObjectName(Name, i) is tried for i = 0, 1, 2 and so on until ObjectExists
				// reports no object, so the first free candidate wins; if candidates 0 and 1
				// exist, i ends at 2.
				if (!(Obj is TElWinAzureDataStorageObject)) {
					throw new EElWinAzureDataStorageError(129030, "Bad parameters");
				}
				ContainerName = ((TElWinAzureDataStorageObject)Obj).ContainerName;
				Name = ((TElWinAzureDataStorageObject)Obj).Name;
				DestContainerName = ContainerName;
				SharedAccessSignature = "";
				DestSharedAccessSignature = "";
				Wait = false;
				bool Found = false;
				int i = 0;
				do {
					DestName = GetCopyObjectName(Name, i);
					if (!ObjectExists(DestContainerName, DestName)) {
						Found = true;
					} else {
						i++;
					}
				} while (!(Found));
			}
			
			// The destination name, supplied or derived, is validated before any request is built.
			ValidateObjectName(DestName);
			
			// The copy request has an empty body; all of its input travels in headers.
			RequestData = "";
			CustomHeaders = new SBStringList.TElStringList();
			try {
				// The copy source URL carries the source shared access signature, if any.
				CustomHeaders.Add("x-ms-copy-source: " + GetHTTPPrefix() + GetResourceURL(true, FAccountName, ContainerName, Name, null, SharedAccessSignature, false));
				
				// A lease header is added only for a non-empty LeaseID.
				if (!String.IsNullOrEmpty(LeaseID)) {
					CustomHeaders.Add("x-ms-lease-id: " + LeaseID);
				}
				
				// When metadata is neither preserved nor embedded, the destination's metadata set
				// carries the source length. GetObjectInfo reads the source's Size, and the size
				// is written under FContentLengthMetadataID.
				if ((!PreserveMetadata && !(FEmbeddedMetadataMode))) {
					K = FContentLengthMetadataID;
					
					SBStringList.TElStringList CustomMetadata = new SBStringList.TElStringList();
					try {
						GetObjectInfo(ContainerName, Name, SharedAccessSignature, null, CustomMetadata, ref ContentType, ref ContentEncoding, ref ContentLanguage, ref ContentMD5, ref ETag, ref SequenceNumber, ref LastModified, ref Size, ref AllocatedSize, ref Locked, ref CopyID, ref CopyStatus, ref ObjSecMetadata);
						V = SBStrUtils.__Global.IntToStr(Size);
					} finally {
						object Freed = CustomMetadata;
						SBUtils.__Global.FreeAndNil(ref Freed);
						CustomMetadata = null;
					}

					H = "x-ms-meta-" + K + ": " + V;
					CustomHeaders.Add(H);
				}
				
				// Condition with DateTime or ETag guards the source through x-ms-source-if-*
				// headers. DestCondition uses the standard If-* headers, which apply to the
				// destination blob being written.
				if (CopyParams != null) {
					if (((TElWinAzureObjectCopyParams)Data).Condition == TSBWinAzureObjectAccessCondition.msoaIfModifiedSince) {
						H = SBXMLUtils.__Global.DateTimeToXMLString(((TElWinAzureObjectCopyParams)Data).DateTime);
						CustomHeaders.Add("x-ms-source-if-modified-since: " + H);
					} else if (((TElWinAzureObjectCopyParams)Data).Condition == TSBWinAzureObjectAccessCondition.msoaIfUnmodifiedSince) {
						H = SBXMLUtils.__Global.DateTimeToXMLString(((TElWinAzureObjectCopyParams)Data).DateTime);
						CustomHeaders.Add("x-ms-source-if-unmodified-since: " + H);
					} else if (((TElWinAzureObjectCopyParams)Data).Condition == TSBWinAzureObjectAccessCondition.msoaIfMatch) {
						CustomHeaders.Add("x-ms-source-if-match: " + ((TElWinAzureObjectCopyParams)Data).ETag);
					} else if (((TElWinAzureObjectCopyParams)Data).Condition == TSBWinAzureObjectAccessCondition.msoaIfNoneMatch) {
						CustomHeaders.Add("x-ms-source-if-none-match: " + ((TElWinAzureObjectCopyParams)Data).ETag);
					}
					
					
					if (((TElWinAzureObjectCopyParams)Data).DestCondition == TSBWinAzureObjectAccessCondition.msoaIfModifiedSince) {
						H = SBXMLUtils.__Global.DateTimeToXMLString(((TElWinAzureObjectCopyParams)Data).DestDateTime);
						CustomHeaders.Add("If-Modified-Since: " + H);
					} else if (((TElWinAzureObjectCopyParams)Data).DestCondition == TSBWinAzureObjectAccessCondition.msoaIfUnmodifiedSince) {
						H = SBXMLUtils.__Global.DateTimeToXMLString(((TElWinAzureObjectCopyParams)Data).DestDateTime);
						CustomHeaders.Add("If-Unmodified-Since: " + H);
					} else if (((TElWinAzureObjectCopyParams)Data).DestCondition == TSBWinAzureObjectAccessCondition.msoaIfMatch) {
						CustomHeaders.Add("If-Match: " + ((TElWinAzureObjectCopyParams)Data).DestETag);
					} else if (((TElWinAzureObjectCopyParams)Data).DestCondition == TSBWinAzureObjectAccessCondition.msoaIfNoneMatch) {
						CustomHeaders.Add("If-None-Match: " + ((TElWinAzureObjectCopyParams)Data).DestETag);
					}
					
					// Caller-supplied headers are appended after all generated ones.
					if (((TElWinAzureObjectCopyParams)Data).Headers != null) {
						for (int i = 0; i <= ((TElWinAzureObjectCopyParams)Data).Headers.Count - 1; i++) {
							CustomHeaders.Add(((TElWinAzureObjectCopyParams)Data).Headers.get_Strings(i));
						}
					}
				}

				// Under the same condition as the length entry, the rewritten metadata set gets
				// the base64 security metadata, if any. It then gets each entry of
				// CopyParams.Metadata or Obj.Metadata as an x-ms-meta- header; entries that
				// StringSplitPV cannot split are skipped.
				if ((!PreserveMetadata && !(FEmbeddedMetadataMode))) {					
					if ((SecMetadata != null) && (SecMetadata.Length > 0)) {
						K = FSecMetadataID;
						V = SBEncoding.__Global.Base64EncodeArray(SecMetadata, false);
						H = "x-ms-meta-" + K + ": " + V;
						CustomHeaders.Add(H);
					}
					if (CopyParams != null) {
						Metadata = ((TElWinAzureObjectCopyParams)Data).Metadata;
					} else if (Obj != null) {
						Metadata = ((TElWinAzureDataStorageObject)Obj).Metadata;
					} else {
						Metadata = null;
					}
					
					if (Metadata != null) {
						for (int i = 0; i <= Metadata.Count - 1; i++) {
							if (SBStrUtils.__Global.StringSplitPV(Metadata.get_Strings(i), out K, out V)) {
								H = "x-ms-meta-" + K + ": " + V;
								CustomHeaders.Add(H);
							}
						}
					}
				}

				// The PUT targets the destination blob and is signed with the destination's shared
				// access signature.
				PrepareHTTPRequest("PUT", FAccountName, DestContainerName, DestName, null, "", "", 0, CustomHeaders, DestSharedAccessSignature, RequestData, null);
			} finally {
				object Freed = CustomHeaders;
				SBUtils.__Global.FreeAndNil(ref Freed);
				CustomHeaders = null;
			}

			S = GetHTTPPrefix();
			try {
				System.IO.Stream ProxyStream = new System.IO.MemoryStream();
				try {
					StatusCode = FHTTPClient.Put(S + GetResourceURL(true, FAccountName, DestContainerName, DestName, null, DestSharedAccessSignature, false), "");
				} finally {
					object Freed = ProxyStream;
					SBUtils.__Global.FreeAndNil(ref Freed);
					ProxyStream = null;
				}
			} finally {
				FinalizeHTTPRequest();
			}
			
			// 201 Created and 202 Accepted both count as a started copy; any other code raises
			// 129029.
			if ((StatusCode != 201) && ((StatusCode != 202))) {
				throw new EElWinAzureDataStorageError(129029, StatusCode, "HTTP request failed with code {0}, message is {1}", StatusCode, FHTTPClient.ServerReasonPhrase);
			}
			
			// The tick count is taken before the destination is acquired, so the timeout below
			// also covers the first status read.
			uint TickCount = SBUtils.__Global.GetTickCount();
			// AcquireObject reads the destination's properties, including the CopyStatus that the
			// wait loop inspects.
			TElCustomDataStorageObject Result = AcquireObject(DestContainerName, DestName, DestSharedAccessSignature);
			// The wait loop ends on an empty or "success" status and raises 129080 on "aborted" or
			// "failed". It raises 129081 once the elapsed ticks exceed a non-zero FCopyTimeout;
			// otherwise it sleeps 500, refreshes the object and checks again. A zero FCopyTimeout
			// polls without limit.
			if (Wait) {
				while (true) {
					TElWinAzureDataStorageObject CopiedObj;
					CopyStatus = (CopiedObj = (TElWinAzureDataStorageObject)Result).CopyStatus;
					if (String.IsNullOrEmpty(CopyStatus) || SBUtils.__Global.CompareStr(CopyStatus,"success") ==0) {
						break;
					} else if ((SBUtils.__Global.CompareStr(CopyStatus,"aborted") ==0) || SBUtils.__Global.CompareStr(CopyStatus,"failed") == 0) {
						throw new EElWinAzureDataStorageError(129080, "Copy operation aborted or failed");
					}					
					if ((FCopyTimeout != 0) && (((int)(SBUtils.__Global.TickDiff(TickCount, SBUtils.__Global.GetTickCount()))) > FCopyTimeout)) {
						throw new EElWinAzureDataStorageError(129081, "Copy operation timed out");
					}
					
					SBThreading.__Global.Sleep(500);
					CopiedObj.Refresh();
				}
			}

			DSFinishOperation(SBDataStorage.TSBDataStorageOperation.dsoCopy);

			return Result;
		}
		
		/// <summary>
		/// Reads an object's security metadata by fetching its properties with GetObjectInfo and
		/// base64-decoding the value stored under FSecMetadataID. It returns true even when no such
		/// entry exists, leaving SecMetadata empty.
		/// </summary>
		protected internal override bool DSGetSecMetadata(SBDataStorage.TElCustomDataStorageObject Obj, System.Object Data, ref byte[]  SecMetadata) {
			string ContainerName;
			string Name;
			string SharedAccessSignature;
			
			if (FEmbeddedMetadataMode) {
				throw new EElWinAzureDataStorageError(129027, "An attempt to access external metadata objects was performed while in embedded metadata mode");
			}
			DSStartOperation(TSBDataStorageOperation.dsoReadInfo);

			SBStringList.TElStringList Headers = null;
			// Obj takes precedence over Data; only the Data path supplies a shared access
			// signature and extra request headers.
			if (Obj is TElWinAzureDataStorageObject) {
				ContainerName = ((TElWinAzureDataStorageObject)Obj).ContainerName;
				Name = ((TElWinAzureDataStorageObject)Obj).Name;
				SharedAccessSignature = "";
			} else if (Data is TElWinAzureBaseParams) {
				ContainerName = ((TElWinAzureBaseParams)Data).ContainerName;
				Name = ((TElWinAzureBaseParams)Data).Name;
				SharedAccessSignature = ((TElWinAzureBaseParams)Data).SharedAccessSignature;
				Headers = ((TElWinAzureBaseParams)Data).Headers;
			} else {
				throw new EElWinAzureDataStorageError(129030, "Bad parameters");
			}
			
			bool Result = true;
			// SecMetadata starts empty, so a missing entry yields an empty array instead of the
			// caller's previous value.
			SecMetadata = SBUtils.__Global.EmptyArray();
			try {
				SBStringList.TElStringList CustomMetadata = new SBStringList.TElStringList();
				try {
					string ContentType = null;
					string ContentEncoding = null;
					string ContentLanguage = null;
					string ContentMD5 = null;
					string ETag = null;
					long SequenceNumber = 0;
					DateTime LastModified = default(DateTime);
					long Size = 0;
					long AllocatedSize = 0;
					bool Locked = false;
					string CopyID = null;
					string CopyStatus = null;
					byte[] ConditionalMetadata = null;
					GetObjectInfo(ContainerName, Name, SharedAccessSignature, Headers, CustomMetadata, ref ContentType, ref ContentEncoding, ref ContentLanguage, ref ContentMD5, ref ETag, ref SequenceNumber, ref LastModified, ref Size, ref AllocatedSize, ref Locked, ref CopyID, ref CopyStatus, ref ConditionalMetadata);

					// Only the first entry whose key matches FSecMetadataID is decoded.
					for (int i = 0; i <= CustomMetadata.Count - 1; i++) {
						if (!SBStrUtils.__Global.StringSplitPV(CustomMetadata.get_Strings(i), out string K, out string V)) {
							continue;
						}
						if (SBUtils.__Global.CompareStr(K, FSecMetadataID) == 0) {
							SecMetadata = SBEncoding.__Global.Base64DecodeArray(V);
							break;
						}
					}
				} finally {
					object Freed = CustomMetadata;
					SBUtils.__Global.FreeAndNil(ref Freed);
					CustomMetadata = null;
				}
			} catch (Exception E) {
				// The exception is rethrown when DefaultExceptionHandler returns true; otherwise
				// the method returns false.
				if (SBUtils.__Global.DefaultExceptionHandler(E)) throw;
				Result = false;
			}

			DSFinishOperation(TSBDataStorageOperation.dsoReadInfo);
			return Result;
		}
		
		/// <summary>
		/// Replaces an object's security metadata while keeping its other metadata entries. The
		/// current metadata is read first because a comp=metadata PUT sets the blob's whole
		/// metadata set, so any entry that is not resent is dropped.
		/// </summary>
		protected internal override void DSSetSecMetadata(byte[] SecMetadata, SBDataStorage.TElCustomDataStorageObject Obj, System.Object Data) {
			string ContainerName;
			string Name;
			string SharedAccessSignature;
			
			if (FEmbeddedMetadataMode) {
				throw new EElWinAzureDataStorageError(129027, "An attempt to access external metadata objects was performed while in embedded metadata mode");
			}
			
			DSStartOperation(TSBDataStorageOperation.dsoWriteInfo);
			// Obj takes precedence over Data; only the Data path supplies a shared access
			// signature.
			if (Obj is TElWinAzureDataStorageObject) {
				ContainerName = ((TElWinAzureDataStorageObject)Obj).ContainerName;
				Name = ((TElWinAzureDataStorageObject)Obj).Name;
				SharedAccessSignature = "";
			} else if (Data is TElWinAzureBaseParams) {
				ContainerName = ((TElWinAzureBaseParams)Data).ContainerName;
				Name = ((TElWinAzureBaseParams)Data).Name;
				SharedAccessSignature = ((TElWinAzureBaseParams)Data).SharedAccessSignature;
			} else {
				throw new EElWinAzureDataStorageError(129030, "Bad parameters");
			}
			
			int StatusCode;

			SBStringList.TElStringList ArrMetadata = new SBStringList.TElStringList();
			try {
				String ETag = null;
				String Cont = null;
				String ContEnc = null;
				String ContLang = null;
				String ContMD5 = null;
				long Size = 0;
				long AllocSize = 0;
				long SequenceNumber = 0;
				DateTime LastMod = default(System.DateTime);
				bool LockedObj = false;
				String CID = null;
				String CSTatus = null;
				byte[] DoNotNeed = null;
				GetObjectInfo(ContainerName, Name, SharedAccessSignature, null, ArrMetadata, ref Cont, ref ContEnc, ref ContLang, ref ContMD5, ref ETag, ref SequenceNumber, ref LastMod, ref Size, ref AllocSize, ref LockedObj, ref CID, ref CSTatus, ref DoNotNeed);

				SBStringList.TElStringList QueryParams = new SBStringList.TElStringList();
				SBStringList.TElStringList CustomHeaders = new SBStringList.TElStringList();
				try {
					QueryParams.Add("comp=metadata");

					// Every existing entry except the old FSecMetadataID value is carried over,
					// and the new value is appended after them, so the key is sent once.
					for (int i = 0; i <= ArrMetadata.Count - 1; i++) {					
						if (SBStrUtils.__Global.StringSplitPV(ArrMetadata.get_Strings(i), out string K, out string V)) {
							if (SBUtils.__Global.CompareStr(K, FSecMetadataID) != 0) {
								string H = "x-ms-meta-" + K + ": " + V;
								CustomHeaders.Add(H);
							}
						}
					}
					CustomHeaders.Add("x-ms-meta-" + FSecMetadataID + ": " + SBEncoding.__Global.Base64EncodeArray(SecMetadata, false));

					// The comp=metadata query is passed to both PrepareHTTPRequest and
					// GetResourceURL.
					PrepareHTTPRequest("PUT", FAccountName, ContainerName, Name, QueryParams, "", "", 0, CustomHeaders, SharedAccessSignature, "", null);
					
					string S = GetHTTPPrefix();
					try {
						StatusCode = FHTTPClient.Put(S + GetResourceURL(true, FAccountName, ContainerName, Name, QueryParams, SharedAccessSignature, false), "");
					} finally {
						FinalizeHTTPRequest();
					}
					// Only 200 counts as success for the metadata PUT.
					if (StatusCode != 200) {
						throw new EElWinAzureDataStorageError(129029, StatusCode, "HTTP request failed with code {0}, message is {1}", StatusCode, FHTTPClient.ServerReasonPhrase);
					}
				} finally {
					object Freed = QueryParams;
					SBUtils.__Global.FreeAndNil(ref Freed);
					QueryParams = null;
					Freed = CustomHeaders;
					SBUtils.__Global.FreeAndNil(ref Freed);
					CustomHeaders = null;
				}
			} finally {
				object Freed = ArrMetadata;
				SBUtils.__Global.FreeAndNil(ref Freed);
				ArrMetadata = null;
			}
			
			DSFinishOperation(TSBDataStorageOperation.dsoWriteInfo);
		}
		
		/// <summary>
		/// Creates a TElWinAzureDataStorageObject for the container and name in Data and fills its
		/// cached properties, metadata and security state from a single GetObjectInfo call.
		/// </summary>
		protected internal override SBDataStorage.TElCustomDataStorageObject DSAcquireObject(System.Object Data) {
			DSStartOperation(TSBDataStorageOperation.dsoReadInfo);
			if (!(Data is TElWinAzureBaseParams)) {
				throw new EElWinAzureDataStorageError(129030, "Bad parameters");
			}
			
			TElCustomDataStorageObject Result = new TElWinAzureDataStorageObject(this, ((TElWinAzureBaseParams)Data).ContainerName, ((TElWinAzureBaseParams)Data).Name);
			
			SBStringList.TElStringList Metadata = new SBStringList.TElStringList();
			try {
				string ContentType = null;
				string ContentEncoding = null;
				string ContentLanguage = null;
				string ContentMD5 = null;
				string ETag = null;
				long SequenceNumber = 0;
				DateTime LastModified = default(DateTime);
				long Size = 0;
				long AllocatedSize = 0;
				bool Locked = false;
				string CopyID = null;
				string CopyStatus = null;
				byte[] SecMetadata = null;
				GetObjectInfo(((TElWinAzureBaseParams)Data).ContainerName, ((TElWinAzureBaseParams)Data).Name, ((TElWinAzureBaseParams)Data).SharedAccessSignature, ((TElWinAzureBaseParams)Data).Headers, Metadata, ref ContentType, ref ContentEncoding, ref ContentLanguage, ref ContentMD5, ref ETag, ref SequenceNumber, ref LastModified, ref Size, ref AllocatedSize, ref Locked, ref CopyID, ref CopyStatus, ref SecMetadata);

                ((TElWinAzureDataStorageObject)Result).FContentType = ContentType;
				((TElWinAzureDataStorageObject)Result).FContentEncoding = ContentEncoding;
				((TElWinAzureDataStorageObject)Result).FContentLanguage = ContentLanguage;
				((TElWinAzureDataStorageObject)Result).FContentMD5 = ContentMD5;
				((TElWinAzureDataStorageObject)Result).FETag = ETag;
				((TElWinAzureDataStorageObject)Result).FSequenceNumber = SequenceNumber;
				((TElWinAzureDataStorageObject)Result).FLastModified = LastModified;
				((TElWinAzureDataStorageObject)Result).FMetadata.Assign(Metadata);
				((TElWinAzureDataStorageObject)Result).FSize = Size;
				((TElWinAzureDataStorageObject)Result).FAllocatedSize = AllocatedSize;
				((TElWinAzureDataStorageObject)Result).FLocked = Locked;
				((TElWinAzureDataStorageObject)Result).FPlainSecMetadata = SBUtils.__Global.CloneArray(SecMetadata);
				// The object is marked secured when GetObjectInfo returned non-empty security
				// metadata or, failing that, when any metadata entry starts with FSecMetadataID.
				if ((SecMetadata != null) && ((SecMetadata.Length > 0))) {
					((TElWinAzureDataStorageObject)Result).FSecured = true;
				} else {
					for (int i = 0; i <= Metadata.Count - 1; i++) {
						if (SBStrUtils.__Global.StringStartsWith(Metadata.get_Strings(i), FSecMetadataID)) {
							((TElWinAzureDataStorageObject)Result).FSecured = true;
							break;
						}
					}
				}
			} catch (Exception E) {
				// When DefaultExceptionHandler does not request a rethrow, the exception is
				// dropped and the object is returned with whatever properties were set before the
				// failure.
				if (SBUtils.__Global.DefaultExceptionHandler(E)) throw;
			}
			finally {
				object Freed = Metadata;
				SBUtils.__Global.FreeAndNil(ref Freed);
				Metadata = null;
			}

			DSFinishOperation(TSBDataStorageOperation.dsoReadInfo);
			
			return Result;
		}
		
		/// <summary>
		/// Frees a TElWinAzureDataStorageObject and clears the caller's reference; any other type
		/// raises 129030.
		/// </summary>
		protected internal override void DSReleaseObject(ref SBDataStorage.TElCustomDataStorageObject Obj, System.Object Data) {
			if (!(Obj is TElWinAzureDataStorageObject)) {
				throw new EElWinAzureDataStorageError(129030, "Bad parameters");
			}
			
			object Freed = Obj;
			SBUtils.__Global.FreeAndNil(ref Freed);

			Obj = null;
		}
	}
}
