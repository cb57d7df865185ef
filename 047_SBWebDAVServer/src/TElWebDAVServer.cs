/*
 * Serves WebDAV requests against a pluggable file system adapter, with optional ACL principals,
 * CardDAV address books and CalDAV calendars. The request handlers share per-request state held in
 * the fields: the current request and response, the body buffer FData, the response stream
 * FResponse or text FRespXML, and the open upload file with its digest. These must be set before a
 * handler runs. A typical handler checks existence and kind through ResourceExists and
 * ResourceType, then privileges through HasPrivilege, then locks through LockPermits, which runs
 * UnlockURL and EvaluateIfHeader against the global lock list, and only then changes the file
 * system. Dead properties are stored as adapter file tags through DoWriteProperty, DoReadProperty
 * and DoRemoveProperty, ACL properties are built as XML from events, and handlers report their
 * outcome through DoStatusCode.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace SBWebDAVServer
{

	[ToolboxItem(true)]
	public partial class TElWebDAVServer : SBUtils.TSBDisposableBase
	{

		protected internal bool FSendHeaders;


		protected internal SBCustomFSAdapter.TElCustomFileSystemAdapter FFSAdapter;


		protected internal SBHTTPSServer.TElHTTPSServer FHTTPSServer;


		/// <summary>
		/// The shared lock table. When it is null, locking is off: URLLocked returns null,
		/// LockPermits lets every request through and LOCK answers 405. Access is bracketed by
		/// Enter and Done.
		/// </summary>
		protected internal TElWebDAVCustomLockList FGlobalLockList;


		/// <summary>
		/// Maps a namespace URI to the prefix used in generated XML; AppendPrefix and the LOCK
		/// answer read it.
		/// </summary>
		protected internal SBWebDAVCommon.TElWebDAVNamespacePrefixMap FNSMap;


		/// <summary>
		/// File extension to MIME type; CreateEmptyFile looks up the request URL's extension here
		/// before falling back to the request's Content-Type header.
		/// </summary>
		protected internal SBStringList.TElStringList FMIMETypesMap;


		protected internal string FResponseContentType;


		protected internal bool FMSCompatible;


		protected internal string FServerName;






		/// <summary>
		/// The request being served. Handlers read its URL and headers without a null test, so it
		/// must be set before any Process method runs.
		/// </summary>
		protected internal SBHTTPSServer.TElHTTPServerRequestParams FCurrentRequest;


		/// <summary>
		/// The response being built; handlers add headers to it, and ProcessPutReq reads its status
		/// code to learn whether an earlier step already set an error.
		/// </summary>
		protected internal SBHTTPSServer.TElHTTPServerResponseParams FCurrentResponse;


		/// <summary>
		/// Lock the PUT in progress runs under; ProcessPutReq calls EndUse on it once the file is
		/// closed.
		/// </summary>
		protected internal SBWebDAVCommon.TElWebDAVLock FCurrentLock;


		/// <summary>
		/// Adapter handle of the file a PUT writes into; ProcessPutReq closes it and sets it back
		/// to null, and does nothing if it is already null.
		/// </summary>
		protected internal object FCurrentFile;


		/// <summary>
		/// Digest of the uploaded data; ProcessPutReq stores the text form of its Finish result as
		/// the file's DAV:getetag.
		/// </summary>
		protected internal SBHashFunction.TElHashFunction FCurrentHash;


		/// <summary>
		/// Bytes counted for the current upload; zero, together with an empty file, makes
		/// ProcessPutReq answer 201.
		/// </summary>
		protected internal long FUploaded;


		protected internal long FUploadLimit;


		protected internal bool FSkipData;


		protected internal bool FPutStarted;


		/// <summary>
		/// ProcessPutReq writes the new entity tag under this URL, not under FCurrentRequest.URL.
		/// </summary>
		protected internal string FPutURL;


		/// <summary>
		/// With FPutVCard or FPutCal set, the body stays in FData and is written to the file only
		/// in ProcessPutReq, and only when no error status was set before.
		/// </summary>
		protected internal bool FPutVCard;


		protected internal bool FPutCal;


		/// <summary>
		/// Request body buffer. RequestBodyRoot rewinds and parses it; MKCOL and PROPFIND treat a
		/// length of zero as no body.
		/// </summary>
		protected internal System.IO.MemoryStream FData;


		/// <summary>
		/// Response body stream, filled by ReadAllFile for GET and by the multistatus documents of
		/// PROPFIND and PROPPATCH.
		/// </summary>
		protected internal System.IO.MemoryStream FResponse;


		/// <summary>
		/// Response body given as XML text instead of FResponse: the 207 lock report from
		/// UnlockURL, the finite-depth error of PROPFIND and the LOCK answer.
		/// </summary>
		protected internal string FRespXML;


		protected internal int FSendBufferSize;


		/// <summary>
		/// Lock lifetime used when the Timeout header is absent, empty, unparsable or parses to 0.
		/// </summary>
		protected internal long FDefaultLockTimeout;


		/// <summary>
		/// When false, a PROPFIND at Depth infinity, including one with no Depth header, is refused
		/// with 403 and DAV:propfind-finite-depth.
		/// </summary>
		protected internal bool FAllowInfinity;


		/// <summary>
		/// Every property the server knows; BuildPropnameList picks from it by resource kind when
		/// the client names no properties.
		/// </summary>
		protected internal ArrayList FPropList;


		protected internal bool FPublishExclusiveLocks;


		protected internal bool FPublishSharedLocks;


		protected internal object FTag;


		protected internal TSBWebDAVBeforeRequestEvent FOnBeforeRequest;


		protected internal TSBWebDAVRequestEvent FOnRequest;


		protected internal TSBWebDAVResponseEvent FOnResponse;


		protected internal TSBWebDAVStatusCodeEvent FOnStatusCode;


		protected internal TSBWebDAVBeforeUploadEvent FOnBeforeUpload;


		protected internal TSBWebDAVBeforeDownloadEvent FOnBeforeDownload;


		protected internal TSBWebDAVTransferFinishedEvent FOnTransferFinished;


		protected internal SBHTTPSServer.TSBOnGetUserPasswordEvent FOnGetUserPassword;


		protected internal TSBWebDAVQueryQuotaEvent FOnQueryQuota;


		protected internal SBSSLServer.TSBServerSrpDbNeededEvent FSRPDbNeeded;





		protected internal SBSSLCommon.TSBSendEvent FOnSend;


		protected internal SBSSLCommon.TSBReceiveEvent FOnReceive;


		protected internal SBSSLCommon.TSBOpenConnectionEvent FOnOpenConnection;


		protected internal SBUtils.TNotifyEvent FOnCiphersNegotiated;


		protected internal SBSSLCommon.TSBErrorEvent FOnSSLError;


		protected internal SBX509.TSBCertificateValidateEvent FOnCertificateValidate;


		protected internal SBSSLCommon.TSBExtensionsReceivedEvent FOnExtensionsReceived;


		protected internal SBSSLCommon.TSBExtensionsPreparedEvent FOnExtensionsPrepared;


		protected internal SBSSLServer.TSBServerKeyNeededEvent FOnKeyNeeded;


		protected internal SBSSLCommon.TSBRenegotiationStartEvent FOnRenegotiationStart;


		protected internal SBSSLServer.TSBCertificateURLsEvent FOnCertificateURLs;


		protected internal SBSSLCommon.TSBCloseConnectionEvent FOnCloseConnection;







		protected internal string FUsername;


		/// <summary>
		/// The authenticated principal, handed to the privilege and ACL restriction events and used
		/// as owner of address books made by an extended MKCOL.
		/// </summary>
		protected internal TElWebDAVPrincipal FPrincipal;


		protected internal TElWebDAVACLOptions FACLOptions;


		protected internal TElCardDAVOptions FCardDAVOptions;


		protected internal TElCalDAVOptions FCalDAVOptions;


		protected internal bool FUseWellKnownURIs;


		protected internal bool FRedirectToCalendar;


		protected internal bool FRedirectToAddressBook;


		protected internal ArrayList FExpandedList;




		/// <summary>
		/// The lists of an If header are alternatives: the first entry for which CheckIfResource
		/// holds makes the result true and later ones are not checked. A header with no entries
		/// gives false.
		/// </summary>
		protected internal bool EvaluateIfHeader(TElWebDAVIfHeader Header)
		{
			bool Result = false;
			int I;
			
			int stop0 = Header.Count - 1;
			for (I = 0; I <= (stop0); I++)
			{
				Result = CheckIfResource(Header[I], Header);
				if (Result)
				{
					return Result;
				}
			}
			return Result;
		}



		/// <summary>
		/// Among the If header entries whose resource path matches URL, returns the first
		/// lock-token condition that names a lock in LockList. Entity-tag and other conditions are
		/// ignored, and null means no submitted token fits.
		/// </summary>
		protected internal SBWebDAVCommon.TElWebDAVLock UnlockTokenProvided(string URL, TElWebDAVIfHeader IfHeader, ArrayList LockList)
		{
			SBWebDAVCommon.TElWebDAVLock Result = null;
			int I;
			int J;
			
			int stop0 = IfHeader.Count - 1;
			for (I = 0; I <= (stop0); I++)
			{
				if (SBWebDAVCommon.__Global.URLComparePaths(IfHeader[I].URI, URL))
				{
					int stop1 = IfHeader[I].Count - 1;
					for (J = 0; J <= (stop1); J++)
					{
						if (IfHeader[I][J].AType == TSBWebDAVIfStateType.stLockToken)
						{
							Result = __Global.FindLockInList(LockList, IfHeader[I][J].Value);
							if (Result != null)
							{
								return Result;
							}
						}
					}
				}
			}
			return Result;
		}



		protected internal SBWebDAVCommon.TElWebDAVLock URLLocked(string URL)
		{
			SBWebDAVCommon.TElWebDAVLock Result = default(SBWebDAVCommon.TElWebDAVLock);
			object I = null;
			
			if (FGlobalLockList != null)
			{
				FGlobalLockList.Enter(true);
				try
				{
					I = null;
					Result = FGlobalLockList.FindFirst(ref I, URL);
				}
				finally
				{
					FGlobalLockList.FindClose(I);
					FGlobalLockList.Done();
				}
			}
			else
			{
				Result = null;
			}
			return Result;
		}



		/// <summary>
		/// True for a file, a directory, or, with ACL on, a principal collection or a principal.
		/// IsPrincipal is set only in the last case, so a principal collection reports false.
		/// </summary>
		protected internal bool ResourceExists(string URL, ref bool IsPrincipal)
		{
			bool Result = false;
			IsPrincipal = false;
			Result = (FFSAdapter.FileExists(URL) || FFSAdapter.DirectoryExists(URL)) || (ACLOptions.UseACL && ACLOptions.PrincipalBackend.CollectionExists(URL));
			if (!Result && ACLOptions.UseACL)
			{
				Result = ACLOptions.PrincipalBackend.PrincipalExists(URL);
				if (Result)
				{
					IsPrincipal = true;
				}
			}
			return Result;
		}



		/// <summary>
		/// Only the adapter is asked, so principals and backend collections come back as ftUnknown.
		/// </summary>
		protected internal SBCustomFSAdapter.TSBFileType ResourceType(string URL)
		{
			SBCustomFSAdapter.TSBFileType Result;
			if (FFSAdapter.FileExists(URL))
			{
				Result = SBCustomFSAdapter.TSBFileType.ftFile;
			}
			else if (FFSAdapter.DirectoryExists(URL))
			{
				Result = SBCustomFSAdapter.TSBFileType.ftDirectory;
			}
			else
			{
				Result = SBCustomFSAdapter.TSBFileType.ftUnknown;
			}
			return Result;
		}



		/// <summary>
		/// The shorter overloads pass throwaway flags to the four-flag form, so all of them run the
		/// same checks, including the CardDAV and CalDAV events.
		/// </summary>
		protected internal SBCustomFSAdapter.TSBFileType ResourceType(string URL, ref bool IsPrincipal)
		{
			bool dummy = false;
			return ResourceType(URL, ref IsPrincipal, ref dummy);
		}



		protected internal SBCustomFSAdapter.TSBFileType ResourceType(string URL, ref bool IsPrincipal, ref bool IsAddressBook)
		{
			bool dummy = false;
			return ResourceType(URL, ref IsPrincipal, ref IsAddressBook, ref dummy);
		}



		/// <summary>
		/// At most one flag ends true: the principal test runs only for URLs the file system does
		/// not know, the collection tests only for directories, and calendars are asked about only
		/// when the folder is not an address book.
		/// </summary>
		protected internal SBCustomFSAdapter.TSBFileType ResourceType(string URL, ref bool IsPrincipal, ref bool IsAddressBook, ref bool IsCalendar)
		{
			SBCustomFSAdapter.TSBFileType Result = ResourceType(URL);
			IsPrincipal = false;
			IsAddressBook = false;
			IsCalendar = false;
			if (Result == SBCustomFSAdapter.TSBFileType.ftUnknown && ACLOptions.UseACL)
			{
				IsPrincipal = ACLOptions.PrincipalBackend.PrincipalExists(URL);
			}
			if (Result == SBCustomFSAdapter.TSBFileType.ftDirectory && (CardDAVOptions.UseCardDAV || CalDAVOptions.UseCalDAV))
			{
				if (CardDAVOptions.UseCardDAV)
				{
					// An exact match in AddressBookURLs decides without the event; the event is
					// consulted only for folders not listed there.
					IsAddressBook = CardDAVOptions.AddressBookURLs.IndexOf(URL) >= 0;
					if (!IsAddressBook && CardDAVOptions.FOnCheckIfAddressBook != null)
					{
						CardDAVOptions.FOnCheckIfAddressBook(this, URL, ref IsAddressBook);
					}
				}
				if (!IsAddressBook && CalDAVOptions.UseCalDAV && CalDAVOptions.FOnCheckIfCalendar != null)
				{
					CalDAVOptions.FOnCheckIfCalendar(this, URL, ref IsCalendar);
				}
			}
			return Result;
		}



		/// <summary>
		/// Adapter results are 0 on success; a URL that is neither file nor directory yields the
		/// nonzero code below, which ProcessDeleteReq and ProcessCopyReq treat as failure.
		/// </summary>
		protected internal int ResourceDelete(string URL)
		{
			int Result;
			if (FFSAdapter.FileExists(URL))
			{
				Result = FFSAdapter.FileDelete(URL);
			}
			else if (FFSAdapter.DirectoryExists(URL))
			{
				Result = FFSAdapter.DirectoryRemove(URL);
			}
			else
			{
				Result = 104448;
			}
			return Result;
		}



		/// <summary>
		/// Copies or moves one entry. A file is handled whole; a folder only gets its destination
		/// created if missing, its children are left to the caller, and on a move its source path
		/// is queued in ToDelete for removal after the children. An unknown source gives the
		/// nonzero error code.
		/// </summary>
		protected internal int ResourceCopy(string SrcURL, string DestURL, bool MoveOp, SBStringList.TElStringList ToDelete, bool Overwrite)
		{
			int Result;
			switch (ResourceType(SrcURL))
			{
			case SBCustomFSAdapter.TSBFileType.ftFile:
				// With Overwrite, an existing destination file is deleted first, and a failed
				// delete ends the call with its code.
				if (Overwrite && FFSAdapter.FileExists(DestURL))
				{
					Result = FFSAdapter.FileDelete(DestURL);
					if (Result != 0)
					{
						return Result;
					}
				}
				if (!MoveOp)
				{
					Result = FFSAdapter.FileCopy(SrcURL, DestURL);
				}
				else
				{
					Result = FFSAdapter.FileMove(SrcURL, DestURL);
				}
				break;
			case SBCustomFSAdapter.TSBFileType.ftDirectory:
				if (!FFSAdapter.DirectoryExists(DestURL))
				{
					Result = FFSAdapter.DirectoryMake(DestURL);
				}
				else
				{
					Result = 0;
				}
				if (MoveOp)
				{
					ToDelete.Add(SrcURL);
				}
				break;
			default:
				Result = 104448;
				break;
			}
			return Result;
		}



		/// <summary>
		/// Makes an empty file at the request URL, used by LOCK on an unmapped URL, and seeds its
		/// dead properties. Returns 201, or 500 if the open fails.
		/// </summary>
		protected internal int CreateEmptyFile()
		{
			int Result;
			object FP = null;
			TElWebDAVProperty WebDAVProperty;
			string SS;
			try
			{
				// The handle is closed in finally right after opening, also on the 500 path, since
				// only the file's existence is needed here.
				if (FFSAdapter.FileOpen(FCurrentRequest.URL, 0x4, SBCustomFSAdapter.TSBFileShareMode.fsmNone, ref FP) != 0)
				{
					return 500;
				}
			}
			finally
			{
				FFSAdapter.FileClose(FP);
			}
			// Content type is the MIME map entry for the extension, or the request's Content-Type
			// header when the map has none.
			SS = FMIMETypesMap.Value(SBWebDAVCommon.__Global.URLExtractExtension(FCurrentRequest.URL));
			if ((SS == null ? 0 : SS.Length) == 0)
			{
				SS = SBHTTPSCommon.TElHTTPUtils.GetHeaderByName(FCurrentRequest.CustomHeaders, "Content-Type");
			}
			WebDAVProperty = GetProperty("DAV:", "getcontenttype");
			WebDAVProperty.Write(FCurrentRequest.URL, SS);
			WebDAVProperty = GetProperty("DAV:", "getetag");
			// A fresh random 20-character entity tag, so the new file has one before any PUT
			// replaces it with a digest.
			WebDAVProperty.Write(FCurrentRequest.URL, SBWebDAVCommon.__Global.GenerateRandomStr(20));
			WebDAVProperty = GetProperty("DAV:", "displayname");
			WebDAVProperty.Write(FCurrentRequest.URL, SBWebDAVCommon.__Global.URLExtractResourceName(FCurrentRequest.URL));
			WebDAVProperty = GetProperty("DAV:", "getcontentlanguage");
			WebDAVProperty.Write(FCurrentRequest.URL, SBHTTPSCommon.TElHTTPUtils.GetHeaderByName(FCurrentRequest.CustomHeaders, "Content-Language"));
			Result = 201;
			SS = "";
			return Result;
		}



		/// <summary>
		/// Decides whether the request may act on URL given its If header in Token. True when URL
		/// has no locks, or when a submitted token names one of them and no lock on URL is in use
		/// without being unlocked. Otherwise false, with StatusCode 400 for an unparsable If
		/// header, 412 when no If list holds, or 207 with a multistatus in XMLStr. FindAll runs
		/// here without entering the list, so LockPermits enters it first.
		/// </summary>
		protected internal bool UnlockURL(string URL, string Token, ref ArrayList LockList, ref SBWebDAVCommon.TElWebDAVLock Lock, ref int StatusCode, ref string XMLStr)
		{
			TElWebDAVServer EWS = this;
			TElWebDAVIfHeader IfHeader;
			int I;
			bool Result = false;
			Lock = null;
			StatusCode = 0;
			XMLStr = "";
			IfHeader = new TElWebDAVIfHeader(URL);
			try
			{
				if (!__Global.EmptyLockToken(Token))
				{
					if (!IfHeader.Process(Token))
					{
						StatusCode = 400;
						return Result;
					}
					if (!EvaluateIfHeader(IfHeader))
					{
						StatusCode = 412;
						return Result;
					}
				}
				// LockList goes back through ref so the caller sees every lock found for URL.
				LockList = FGlobalLockList.FindAll(URL);
				if (LockList.Count == 0)
				{
					Result = true;
					return Result;
				}
				if (!__Global.EmptyLockToken(Token))
				{
					Lock = EWS.UnlockTokenProvided(URL, IfHeader, LockList);
					Result = (Lock != null);
					if (Result)
					{
						// Example: two locks on the URL, the If header names one, neither in use;
						// this loop finds nothing, Result stays true and Lock is the named one.
						int stop0 = LockList.Count - 1;
						for (I = 0; I <= (stop0); I++)
						{
							if ((((SBWebDAVCommon.TElWebDAVLock)(LockList[I])).InUse) && (!((SBWebDAVCommon.TElWebDAVLock)(LockList[I])).Unlocked))
							{
								Result = false;
								break;
							}
						}
					}
				}
				// Without a matching token every lock on URL is reported as 423 with
				// DAV:lock-token-submitted, one response element per lock, inside a 207
				// multistatus.
				if (!Result)
				{
					int stop1 = LockList.Count - 1;
					for (I = 0; I <= (stop1); I++)
					{
						XMLStr += "<d:response><d:href>" + ((SBWebDAVCommon.TElWebDAVLock)(LockList[I])).URL + "</d:href>" 
							+ "<d:status>HTTP/1.1 423 Locked</d:status>" 
							+ "<d:error><d:lock-token-submitted/></d:error></d:response>";
					}
					XMLStr = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><d:multistatus xmlns:d=\"DAV:\">" 
						+ XMLStr 
						+ "</d:multistatus>";
					StatusCode = 207;
				}
			}
			finally
			{
				// The If header parser is freed in finally on every return path.
				Object TMP0 = IfHeader;
				SBUtils.__Global.FreeAndNil(ref TMP0);
				IfHeader = (TElWebDAVIfHeader)TMP0;
			}
			return Result;
		}



		/// <summary>
		/// Qualified name for generated XML; with no prefix mapped the bare name is used. Example:
		/// if FNSMap maps DAV: to d, AppendPrefix("DAV:", "href") gives d:href.
		/// </summary>
		protected internal string AppendPrefix(string NS, string Name)
		{
			string Prefix;
			Prefix = FNSMap.GetPrefix(NS);
			string Result = (Prefix == null ? 0 : Prefix.Length) > 0 ? Prefix + ":" + Name : Name;
			SBUtils.__Global.ReleaseString(ref Prefix);
			return Result;
		}



		/// <summary>
		/// Appends the whole file to Strm in 102400-byte reads until a read returns 0. Returns
		/// false if the open fails or a read reports an error code; data already appended then
		/// stays in Strm, which ProcessGetReq clears. The handle and the buffer are released in
		/// finally.
		/// </summary>
		protected internal bool ReadAllFile(string URL, System.IO.MemoryStream Strm)
		{
			
			bool Result = false;
			object FP = null;
			int BytesRead;
			byte[] Buf = null;
			int EC;
			
			if (FFSAdapter.FileOpen(URL, 
				0x1, 
				SBCustomFSAdapter.TSBFileShareMode.fsmRead, 
				ref FP) != 0)
			{
				return Result;
			}
			try
			{
				SBUtils.__Global.SetLength(ref Buf, 102400);
				EC = 0;
				do 
				{
					BytesRead = FFSAdapter.FileRead(FP, Buf, 0, (Buf == null ? 0 : Buf.Length), ref EC);
					
					if (EC != 0)
					{
						return Result;
					}

					if (BytesRead > 0)
					{
						Strm.Write(Buf, 0, BytesRead);
					}
				}
				while (!(BytesRead <= 0));
			}
			finally
			{
				FFSAdapter.FileClose(FP);
				SBUtils.__Global.ReleaseArray(ref Buf);
			}
			return true;
		}



		/// <summary>
		/// Adds to List the properties that apply to URL: those marked principal, address book or
		/// calendar only when the resource is of that kind, unmarked ones always. Example: a
		/// calendar folder gets the unmarked and calendar properties but no address-book ones.
		/// </summary>
		protected internal void BuildPropnameList(string URL, ArrayList List)
		{
			TElWebDAVServer EWS = this;
			TElWebDAVProperty WebDAVProperty;
			bool Principal = false;
			bool AddressBook = false;
			bool Calendar = false;
			EWS.ResourceType(URL, ref Principal, ref AddressBook, ref Calendar);
			int I;
			
			int stop0 = FPropList.Count - 1;
			for (I = 0; I <= (stop0); I++)
			{
				WebDAVProperty = FPropList[I] as TElWebDAVProperty;
				if (Principal && WebDAVProperty.Principal)
				{
					List.Add(WebDAVProperty);
				}
				else if (AddressBook && WebDAVProperty.AddressBook)
				{
					List.Add(WebDAVProperty);
				}
				else if (Calendar && WebDAVProperty.Calendar)
				{
					List.Add(WebDAVProperty);
				}
				else if (!WebDAVProperty.Principal && !WebDAVProperty.AddressBook && !WebDAVProperty.Calendar)
				{
					List.Add(WebDAVProperty);
				}
			}
		}



		/// <summary>
		/// Dead-property store: each property is one adapter file tag keyed by namespace and name,
		/// so NS DAV: and Name displayname give the key
		/// &lt;ns&gt;DAV:&lt;/ns&gt;&lt;name&gt;displayname&lt;/name&gt;. Principals are not files,
		/// so writes to them fail.
		/// </summary>
		protected internal void DoWriteProperty(object Sender, string URL, string NS, string Name, string Value, ref bool Success)
		{
			TElWebDAVServer EWS = this;
			string SS;
			int EC;
			bool Principal = false;
			EWS.ResourceType(URL, ref Principal);
			if (Principal)
			{
				Success = false;
				return;
			}
			SS = "<ns>" + NS + "</ns><name>" + Name + "</name>";
			EC = FFSAdapter.WriteFileTag(URL, SS, Value);
			Success = EC == 0;
			// The adapter code that the message ties to unset events is raised as an exception
			// instead of a plain failure.
			if (EC == 103474)
			{
				throw new SBWebDAVCommon.EElWebDAVServerError(178694, 
					103474,
					"FileSystemAdapter events are not set");
			}
			SBUtils.__Global.ReleaseString(ref SS);
		}



		/// <summary>
		/// Reads a property through the same tag key as DoWriteProperty. Principals get live values
		/// instead: displayname and getetag from the backend principal, an empty content language,
		/// application/xml as type and 0 as length; any other name fails.
		/// </summary>
		protected internal void DoReadProperty(object Sender, string URL, string NS, string Name, ref string Value, SBXMLCore.TElXMLDOMElement Element, ref bool Success)
		{
			TElWebDAVServer TMP0 = this;
			string SS;
			int EC;
			bool Principal = false;
			TMP0.ResourceType(URL, ref Principal);
			TElWebDAVPrincipal Prin;
			// A principal collection that the backend lists and the file system lacks is named by its last segment
			if (!Principal && SBStrUtils.__Global.StringEquals(NS, "DAV:") && SBStrUtils.__Global.StringEquals(Name, "displayname") &&
				ACLOptions.UseACL && ResourceType(URL) == SBCustomFSAdapter.TSBFileType.ftUnknown && ACLOptions.PrincipalBackend.CollectionExists(URL))
			{
				Value = SBWebDAVCommon.__Global.URLExtractResourceName(URL);
				Success = true;
				return;
			}
			if (Principal)
			{
				Success = true;
				if (SBStrUtils.__Global.StringEquals(NS, "DAV:") && SBStrUtils.__Global.StringEquals(Name, "displayname"))
				{
					Prin = TMP0.ACLOptions.PrincipalBackend.FindPrincipalByURL(URL);
					if (Prin != null)
					{
						Value = Prin.DisplayName;
					}
					else
					{
						Success = false;
					}
				}
				else if (SBStrUtils.__Global.StringEquals(NS, "DAV:") && SBStrUtils.__Global.StringEquals(Name, "getcontentlanguage"))
				{
					Value = SBStrUtils.__Global.EmptyString;
				}
				else if (SBStrUtils.__Global.StringEquals(NS, "DAV:") && SBStrUtils.__Global.StringEquals(Name, "getcontenttype"))
				{
					Value = "application/xml";
				}
				else if (SBStrUtils.__Global.StringEquals(NS, "DAV:") && SBStrUtils.__Global.StringEquals(Name, "getcontentlength"))
				{
					Value = "0";
				}
				else if (SBStrUtils.__Global.StringEquals(NS, "DAV:") && SBStrUtils.__Global.StringEquals(Name, "getetag"))
				{
					Prin = TMP0.ACLOptions.PrincipalBackend.FindPrincipalByURL(URL);
					if (Prin != null)
					{
						Value = Prin.ETag;
					}
					else
					{
						Success = false;
					}
				}
				else
				{
					Success = false;
				}
				return;
			}
			SS = "<ns>" + NS + "</ns><name>" + Name + "</name>";
			EC = FFSAdapter.ReadFileTag(URL, SS, ref Value);
			Success = EC == 0;
			if (EC == 103474)
			{
				throw new SBWebDAVCommon.EElWebDAVServerError("FileSystemAdapter events are not set");
			}
			SBUtils.__Global.ReleaseString(ref SS);
		}



		/// <summary>
		/// Deletes the file tag written by DoWriteProperty; principals fail again, and the
		/// unset-events code raises.
		/// </summary>
		protected internal void DoRemoveProperty(object Sender, string URL, string NS, string Name, ref bool Success)
		{
			TElWebDAVServer EWS = this;
			string SS;
			int EC;
			bool Principal = false;
			EWS.ResourceType(URL, ref Principal);
			if (Principal)
			{
				Success = false;
				return;
			}
			SS = "<ns>" + NS + "</ns><name>" + Name + "</name>";
			EC = FFSAdapter.DeleteFileTag(URL, SS);
			Success = EC == 0;
			if (EC == 103474)
			{
				throw new SBWebDAVCommon.EElWebDAVServerError("FileSystemAdapter events are not set");
			}
			SBUtils.__Global.ReleaseString(ref SS);
		}



		/// <summary>
		/// Accepts a set without storing anything, so a property wired to it always reports
		/// success.
		/// </summary>
		protected internal void DoSuccessStubWriteValue(object Sender, string URL, string NS, string Name, string Value, ref bool Success)
		{
			Success = true;
		}



		/// <summary>
		/// Remove counterpart of DoSuccessStubWriteValue: success with nothing removed.
		/// </summary>
		protected internal void DoSuccessStubRemove(object Sender, string URL, string NS, string Name, ref bool Success)
		{
			Success = true;
		}



		/// <summary>
		/// DAV:owner from the FOnReadOwner event. The owner's URL is read without a null test, so
		/// the event must return a principal. It is appended as a DAV:href child when an element is
		/// given and otherwise returned as text; with no event the read fails.
		/// </summary>
		protected internal void DoOwnerReadValue(object Sender, string URL, string NS, string Name, ref string Value, SBXMLCore.TElXMLDOMElement Element, ref bool Success)
		{
			TElWebDAVServer EWS = this;
			TElWebDAVPrincipal Owner = null;
			SBXMLCore.TElXMLDOMElement HrefElement;
			if (EWS.ACLOptions.FOnReadOwner != null)
			{
				EWS.ACLOptions.FOnReadOwner(this, URL, ref Owner);
				if (Element != null)
				{
					HrefElement = Element.OwnerDocument.CreateElementNS("DAV:", EWS.AppendPrefix("DAV:", "href"));
					HrefElement.TextContent = Owner.URL;
					Element.AppendChild(HrefElement);
				}
				else
				{
					Value = Owner.URL;
				}
				Success = true;
			}
			else
			{
				Success = false;
			}
		}



		/// <summary>
		/// DAV:group uses the same event and takes only the owner's first group; an owner with no
		/// groups still succeeds with no value.
		/// </summary>
		protected internal void DoGroupReadValue(object Sender, string URL, string NS, string Name, ref string Value, SBXMLCore.TElXMLDOMElement Element, ref bool Success)
		{
			TElWebDAVServer EWS = this;
			TElWebDAVPrincipal Owner = null;
			SBXMLCore.TElXMLDOMElement HrefElement;
			if (EWS.ACLOptions.FOnReadOwner != null)
			{
				EWS.ACLOptions.FOnReadOwner(this, URL, ref Owner);
				if (Owner.Groups.Count > 0)
				{
					if (Element != null)
					{
						HrefElement = Element.OwnerDocument.CreateElementNS("DAV:", EWS.AppendPrefix("DAV:", "href"));
						HrefElement.TextContent = Owner.Groups.get_Strings(0);
						Element.AppendChild(HrefElement);
					}
					else
					{
						Value = Owner.Groups.get_Strings(0);
					}
				}
				Success = true;
			}
			else
			{
				Success = false;
			}
		}



		/// <summary>
		/// Builds DAV:current-user-privilege-set from the bit mask FOnReadCurrentUserPrivileges
		/// gives for FPrincipal. The mask must hold 64, the bit mapped below to
		/// read-current-user-privilege-set, or the read fails. Each present privilege then gets its
		/// own DAV:privilege element with the named child. Element must be given, since its
		/// OwnerDocument is used.
		/// </summary>
		protected internal void DoCurrentUserPrivilegeSetReadValue(object Sender, string URL, string NS, string Name, ref string Value, SBXMLCore.TElXMLDOMElement Element, ref bool Success)
		{
			TElWebDAVServer EWS = this;
			int Privilege = 0;
			SBXMLCore.TElXMLDOMDocument Doc;
			SBXMLCore.TElXMLDOMElement PrivilageNode;
			SBXMLCore.TElXMLDOMElement TempNode;
			
			if (EWS.ACLOptions.FOnReadCurrentUserPrivileges != null)
			{
				EWS.ACLOptions.FOnReadCurrentUserPrivileges(this, URL, FPrincipal, ref Privilege);
				if ((Privilege & 64) != 64)
				{
					Success = false;
					return;
				}
				Doc = Element.OwnerDocument;
                // Multi-bit constants are tested with > 0, so any shared bit adds the entry.
                // Example: a mask of 96 (64 + 32) always yields read-acl and
                // read-current-user-privilege-set.
                if ((Privilege & __Global.wdpRead) > 0)
                {
                    PrivilageNode = Doc.CreateElementNS("DAV:", EWS.AppendPrefix("DAV:", "privilege"));
                    Element.AppendChild(PrivilageNode);
                    TempNode = Doc.CreateElementNS("DAV:", EWS.AppendPrefix("DAV:", "read"));
                    PrivilageNode.AppendChild(TempNode);
                }
                if ((Privilege & 32) > 0)
                {
                    PrivilageNode = Doc.CreateElementNS("DAV:", EWS.AppendPrefix("DAV:", "privilege"));
                    Element.AppendChild(PrivilageNode);
                    TempNode = Doc.CreateElementNS("DAV:", EWS.AppendPrefix("DAV:", "read-acl"));
                    PrivilageNode.AppendChild(TempNode);
                }
                if ((Privilege & 64) > 0)
                {
                    PrivilageNode = Doc.CreateElementNS("DAV:", EWS.AppendPrefix("DAV:", "privilege"));
                    Element.AppendChild(PrivilageNode);
                    TempNode = Doc.CreateElementNS("DAV:", EWS.AppendPrefix("DAV:", "read-current-user-privilege-set"));
                    PrivilageNode.AppendChild(TempNode);
                }
                if ((Privilege & __Global.wdpWrite) > 0)
                {
                    PrivilageNode = Doc.CreateElementNS("DAV:", EWS.AppendPrefix("DAV:", "privilege"));
                    Element.AppendChild(PrivilageNode);
                    TempNode = Doc.CreateElementNS("DAV:", EWS.AppendPrefix("DAV:", "write"));
                    PrivilageNode.AppendChild(TempNode);
                }
                if ((Privilege & 1) > 0)
                {
                    PrivilageNode = Doc.CreateElementNS("DAV:", EWS.AppendPrefix("DAV:", "privilege"));
                    Element.AppendChild(PrivilageNode);
                    TempNode = Doc.CreateElementNS("DAV:", EWS.AppendPrefix("DAV:", "write-properties"));
                    PrivilageNode.AppendChild(TempNode);
                }
                if ((Privilege & 2) > 0)
                {
                    PrivilageNode = Doc.CreateElementNS("DAV:", EWS.AppendPrefix("DAV:", "privilege"));
                    Element.AppendChild(PrivilageNode);
                    TempNode = Doc.CreateElementNS("DAV:", EWS.AppendPrefix("DAV:", "write-content"));
                    PrivilageNode.AppendChild(TempNode);
                }
                if ((Privilege & 4) > 0)
                {
                    PrivilageNode = Doc.CreateElementNS("DAV:", EWS.AppendPrefix("DAV:", "privilege"));
                    Element.AppendChild(PrivilageNode);
                    TempNode = Doc.CreateElementNS("DAV:", EWS.AppendPrefix("DAV:", "write-acl"));
                    PrivilageNode.AppendChild(TempNode);
                }
                if ((Privilege & 8) > 0)
                {
                    PrivilageNode = Doc.CreateElementNS("DAV:", EWS.AppendPrefix("DAV:", "privilege"));
                    Element.AppendChild(PrivilageNode);
                    TempNode = Doc.CreateElementNS("DAV:", EWS.AppendPrefix("DAV:", "bind"));
                    PrivilageNode.AppendChild(TempNode);
                }
                if ((Privilege & 16) > 0)
                {
                    PrivilageNode = Doc.CreateElementNS("DAV:", EWS.AppendPrefix("DAV:", "privilege"));
                    Element.AppendChild(PrivilageNode);
                    TempNode = Doc.CreateElementNS("DAV:", EWS.AppendPrefix("DAV:", "unbind"));
                    PrivilageNode.AppendChild(TempNode);
                }
                if ((Privilege & 128) > 0)
                {
                    PrivilageNode = Doc.CreateElementNS("DAV:", EWS.AppendPrefix("DAV:", "privilege"));
                    Element.AppendChild(PrivilageNode);
                    TempNode = Doc.CreateElementNS("DAV:", EWS.AppendPrefix("DAV:", "unlock"));
                    PrivilageNode.AppendChild(TempNode);
                }
                Success = true;
			}
			else
			{
				Success = false;
			}
		}



		/// <summary>
		/// Builds DAV:supported-privilege-set as a tree from DoGetSupportedPrivileges. An aggregate
		/// wdpAll node wraps everything when any of its bits is supported; otherwise nodes go
		/// straight under Element. Each entry of the first list becomes a node, the second list
		/// nests under read, the third under write, and other nodes get no children.
		/// </summary>
		protected internal void DoSupportedPrivilegeSetReadValue(object Sender, string URL, string NS, string Name, ref string Value, SBXMLCore.TElXMLDOMElement Element, ref bool Success)
		{
			TElWebDAVServer EWS = this;
			int Privilege = 0;
			SBXMLCore.TElXMLDOMDocument Doc;
			SBXMLCore.TElXMLDOMElement PrivilegeNode;
			SBXMLCore.TElXMLDOMElement PrivilegeNode2;
			short[] T1;
			short[] T2;
			short[] T3;
			short[] Privileges2 = null;
			
			if (!EWS.DoGetSupportedPrivileges(URL, ref Privilege))
			{
				Success = false;
				return;
			}
			Doc = Element.OwnerDocument;
			if ((Privilege & __Global.wdpAll) > 0)
			{
				PrivilegeNode = EWS.CreateSupportedPrivilege(Doc, __Global.wdpAll);
				Element.AppendChild(PrivilegeNode);
			}
			else
			{
				PrivilegeNode = Element;
			}
			T1 = __Global.PrivilegesArray((short) Privilege, true, false, false);
			T2 = __Global.PrivilegesArray((short) Privilege, false, true, false);
			T3 = __Global.PrivilegesArray((short) Privilege, false, false, true);
			if (T1 != null)
			{
				
				int stop0 = T1.Length - 1;
				for (int I = 0; I <= stop0; I++)
				{
					PrivilegeNode2 = EWS.CreateSupportedPrivilege(Doc, T1[I]);
					PrivilegeNode.AppendChild(PrivilegeNode2);
					if (T1[I] == __Global.wdpRead)
					{
						Privileges2 = T2;
					}
					else if (T1[I] == __Global.wdpWrite)
					{
						Privileges2 = T3;
					}
					else
					{
						// Cleared so a list chosen for an earlier read or write node is not nested
						// again.
						SBUtils.__Global.SetLength(ref Privileges2, 0);
					}
					if (((Privileges2 == null) ? 0 : (Privileges2.Length)) > 0 && Privileges2 != null)
					{
						
						int stop1 = (Privileges2 == null ? -1 : Privileges2.Length - 1);
						for (int J = 0; J <= stop1; J++)
						{
							Element = EWS.CreateSupportedPrivilege(Doc, Privileges2[J]);
							PrivilegeNode2.AppendChild(Element);
						}
					}
				}
			}
			Success = true;
		}



		/// <summary>
		/// DAV:acl-restrictions: a fresh restrictions object, filled by FOnGetACLRestrictions when
		/// set, is saved into Element even without the event, then freed in finally.
		/// </summary>
		protected internal void DoAclRestrictionsReadValue(object Sender, string URL, string NS, string Name, ref string Value, SBXMLCore.TElXMLDOMElement Element, ref bool Success)
		{
			TElWebDAVServer EWS = this;
			SBWebDAVCommon.TElWebDAVACLRestrictions ACLRestrictions;
			ACLRestrictions = new SBWebDAVCommon.TElWebDAVACLRestrictions();
			try
			{
				if (EWS.ACLOptions.FOnGetACLRestrictions != null)
				{
					EWS.ACLOptions.FOnGetACLRestrictions(this, URL, FPrincipal, ACLRestrictions);
				}
				ACLRestrictions.SaveToXML(Element);
				Success = true;
			}
			finally
			{
				Object TMP0 = ACLRestrictions;
				SBUtils.__Global.FreeAndNil(ref TMP0);
				ACLRestrictions = (SBWebDAVCommon.TElWebDAVACLRestrictions)TMP0;
			}
		}
			#region Request handlers and helpers that the other pieces call

		/// <summary>Depth header: a missing header means infinity (RFC 4918 9.1, 9.8).</summary>
		protected internal SBWebDAVCommon.TSBWebDAVDepth RequestDepth()
		{
			// An empty value counts as missing.
			string S = SBHTTPSCommon.TElHTTPUtils.GetHeaderByName(FCurrentRequest.CustomHeaders, "Depth");
			return SBStrUtils.__Global.StringIsEmpty(S) ? SBWebDAVCommon.TSBWebDAVDepth.wddInfinity : SBWebDAVCommon.__Global.StrToDepth(S);
		}

		/// <summary>False, with 403 set, when the user lacks the privilege on the URL.</summary>
		protected internal bool HasPrivilege(string URL, short Privilege)
		{
			// -1 is replaced when DoGetUserPrivileges supplies a mask; if it returns false nothing
			// is checked and access is allowed. Every bit of Privilege must be present, so a mask
			// sharing only some of them is refused.
			int Privileges = -1;
			if (DoGetUserPrivileges(URL, ref Privileges) && ((Privileges & Privilege) != Privilege))
			{
				ReportNeedPrivileges(URL, Privilege);
				return false;
			}
			return true;
		}

		/// <summary>False, with 423 or 412 set, when a lock on the URL is not matched by the If header.</summary>
		protected internal bool LockPermits(string URL)
		{
			// UnlockURL clears StatusCode first, so this 423 is never what is sent; a refusal
			// carries 400, 412 or 207, with the lock report in FRespXML.
			ArrayList Locks = null;
			SBWebDAVCommon.TElWebDAVLock Lock = null;
			int StatusCode = 423;
			if (FGlobalLockList == null)
				return true;
			// The list is entered around UnlockURL and left in finally on both returns.
			FGlobalLockList.Enter(false);
			try
			{
				if (UnlockURL(URL, SBHTTPSCommon.TElHTTPUtils.GetHeaderByName(FCurrentRequest.CustomHeaders, "If"), ref Locks, ref Lock, ref StatusCode, ref FRespXML))
					return true;
				DoStatusCode(StatusCode);
				return false;
			}
			finally
			{
				FGlobalLockList.Done();
			}
		}

		/// <summary>
		/// Compliance classes and allowed methods grow with the enabled ACL, CardDAV and CalDAV
		/// options; the answer is 200 with no body.
		/// </summary>
		protected internal void ProcessOptionsReq()
		{
			FCurrentResponse.CustomHeaders.Add("DAV: 1, 2" + (ACLOptions.UseACL ? ", access-control" : "") + (CardDAVOptions.UseCardDAV ? ", addressbook" : "") + (CalDAVOptions.UseCalDAV ? ", calendar-access" : ""));
			FCurrentResponse.CustomHeaders.Add("Allow: OPTIONS, GET, HEAD, PUT, POST, DELETE, MKCOL, COPY, MOVE, PROPFIND, PROPPATCH, LOCK, UNLOCK, REPORT" + (ACLOptions.UseACL ? ", ACL" : "") + (CalDAVOptions.UseCalDAV ? ", MKCALENDAR" : ""));
			FCurrentResponse.CustomHeaders.Add("MS-Author-Via: DAV");
			DoStatusCode(200);
		}

		/// <summary>GET: the file's content with its content type and entity tag; HEAD stops before the body.</summary>
		protected internal void ProcessGetReq(bool WithBody)
		{
			string URL = FCurrentRequest.URL, Value = null;
			bool Allow = true;
			// The event gets URL by reference, so it can point the read at another path, or veto
			// it with 403 before any existence check.
			if (FOnBeforeDownload != null)
				FOnBeforeDownload(this, ref URL, ref Allow);
			if (!Allow)
			{
				DoStatusCode(403);
				return;
			}
			// A folder has no content to GET, so 405 for a directory and 404 for nothing at all.
			if (!FFSAdapter.FileExists(URL))
			{
				DoStatusCode(FFSAdapter.DirectoryExists(URL) ? 405 : 404);
				return;
			}
			if (!HasPrivilege(URL, __Global.wdpRead))
				return;
			TElWebDAVProperty Prop = GetProperty("DAV:", "getcontenttype");
			// Type and entity tag come from the dead properties; a missing or empty type falls
			// back to application/octet-stream, and the tag is sent quoted only when present.
			if (Prop != null && Prop.Read(URL, ref Value) && !SBStrUtils.__Global.StringIsEmpty(Value))
				FCurrentResponse.ContentType = Value;
			else
				FCurrentResponse.ContentType = "application/octet-stream";
			Prop = GetProperty("DAV:", "getetag");
			if (Prop != null && Prop.Read(URL, ref Value) && !SBStrUtils.__Global.StringIsEmpty(Value))
				FCurrentResponse.CustomHeaders.Add("ETag: \"" + Value + "\"");
			// HEAD skips reading the file; a failed read discards the partial body before
			// answering 500.
			if (WithBody && !ReadAllFile(URL, FResponse))
			{
				FResponse.SetLength(0);
				DoStatusCode(500);
				return;
			}
			DoStatusCode(200);
			if (WithBody && FOnTransferFinished != null)
				FOnTransferFinished(this);
		}

		protected internal void ProcessGetReq()
		{
			ProcessGetReq(true);
		}

		protected internal void ProcessHeadReq()
		{
			ProcessGetReq(false);
		}

		/// <summary>PUT after the body: the file is closed and its entity tag is the digest of what was written.</summary>
		protected internal void ProcessPutReq()
		{
			// Computed before the file is closed: nothing counted as uploaded and a size of 0 mark
			// a file this PUT created.
			bool Created = FCurrentFile != null && FUploaded == 0 && FFSAdapter.FileGetSize(FCurrentFile) == 0;
			if (FCurrentFile == null)
				return;
			try
			{
				// Buffered vCard or iCalendar bodies are written only now, and not after an
				// earlier error status.
				if ((FPutVCard || FPutCal) && FCurrentResponse.StatusCode < 400)
				{
					FData.Position = 0;
					WriteBodyToFile(FData);
				}
			}
			finally
			{
				// Close, reset and lock release run in finally, so a failing write still frees the
				// handle and the lock.
				FFSAdapter.FileClose(FCurrentFile);
				FCurrentFile = null;
				if (FCurrentLock != null)
					FCurrentLock.EndUse();
			}
			if (FCurrentResponse.StatusCode >= 400)
				return;
			TElWebDAVProperty Prop = GetProperty("DAV:", "getetag");
			Prop.Write(FPutURL, SBUtils.__Global.BinaryToString(FCurrentHash.Finish()));
			// 201 for a created file or a PUT without Content-Range, 204 otherwise. Example: a
			// ranged write into an existing non-empty file gives 204.
			DoStatusCode(Created || FCurrentRequest.ContentRangeStart < 0 ? 201 : 204);
			if (FOnTransferFinished != null)
				FOnTransferFinished(this);
		}

		protected internal void ProcessMkColReq()
		{
			// MKCOL checks in order: an unaccepted body gives 415, an unparsable body or a root
			// other than DAV:mkcol 400, a body without carddav:addressbook 403, an existing
			// resource 405, a missing parent 409, then bind privilege on the parent and the locks
			// on URL.
			string URL = FCurrentRequest.URL;
			bool IsPrincipal = false;
			SBXMLCore.TElXMLDOMElement Body = null, Elem;
			// A body is an extended MKCOL (RFC 5689), taken only to make an address book
			if (FData.Length > 0 && !(CardDAVOptions.UseCardDAV && CardDAVOptions.AllowExtendedMkCol))
			{
				DoStatusCode(415);
				return;
			}
			if (FData.Length > 0 && (Body = RequestBodyRoot("mkcol")) == null)
				return;
			if (Body != null && SBXMLUtils.__Global.FindElementByName(Body, "addressbook", "urn:ietf:params:xml:ns:carddav") == null)
			{
				DoStatusCode(403);
				return;
			}
			if (ResourceExists(URL, ref IsPrincipal))
			{
				DoStatusCode(405);
				return;
			}
			if (!FFSAdapter.DirectoryExists(SBWebDAVCommon.__Global.URLExtractParent(URL)))
			{
				DoStatusCode(409);
				return;
			}
			if (!HasPrivilege(SBWebDAVCommon.__Global.URLExtractParent(URL), __Global.wdpBind) || !LockPermits(URL))
				return;
			// An extended MKCOL makes an address book through CreateAddressBook, with an empty
			// description when none is given, and sets displayname only when the body has one.
			if (Body != null)
			{
				Elem = SBXMLUtils.__Global.FindElementByName(Body, "addressbook-description", "urn:ietf:params:xml:ns:carddav");
				CreateAddressBook(URL, Elem == null ? "" : Elem.TextContent, FPrincipal);
				if ((Elem = SBXMLUtils.__Global.FindElementByName(Body, "displayname", "DAV:")) != null)
					GetProperty("DAV:", "displayname").Write(URL, Elem.TextContent);
				DoStatusCode(201);
				return;
			}
			if (FFSAdapter.DirectoryMake(URL) != 0)
			{
				DoStatusCode(500);
				return;
			}
			// A plain folder takes its last path segment as display name.
			GetProperty("DAV:", "displayname").Write(URL, SBWebDAVCommon.__Global.URLExtractResourceName(URL));
			DoStatusCode(201);
		}

		protected internal void ProcessDeleteReq()
		{
			string URL = FCurrentRequest.URL;
			bool IsPrincipal = false;
			// Principals cannot be deleted (403); a missing resource is 404.
			if (!ResourceExists(URL, ref IsPrincipal) || IsPrincipal)
			{
				DoStatusCode(IsPrincipal ? 403 : 404);
				return;
			}
			// Deleting needs unbind on the parent folder, not rights on the resource itself.
			if (!HasPrivilege(SBWebDAVCommon.__Global.URLExtractParent(URL), __Global.wdpUnbind) || !LockPermits(URL))
				return;
			if (ResourceType(URL) == SBCustomFSAdapter.TSBFileType.ftDirectory)
			{
				SBCustomFSAdapter.TElVFSEntryInformationList Entries;
				// The recursive listing is deleted from its end backwards, so entries listed after
				// their folder go first. Failures of single entries are not checked; only the
				// final delete of URL decides between 204 and 500.
				FFSAdapter.EnumDirectoryEntries(URL, "*", true, out Entries);
				for (int I = Entries.Count - 1; I >= 0; I--)
					ResourceDelete(SBWebDAVCommon.__Global.URLAddPostfixSlash(URL) + SBWebDAVCommon.__Global.URLFixSlashes(Entries[I].FullName));
			}
			DoStatusCode(ResourceDelete(URL) == 0 ? 204 : 500);
		}

		/// <summary>COPY and MOVE to the Destination header, folders with their children (Depth infinity).</summary>
		protected internal void ProcessCopyReq(bool MoveOp)
		{
			string Src = FCurrentRequest.URL;
			// The Destination header is URL-decoded and normalized before it is compared with the
			// source and used.
			string Dest = NormalizeURLPath(SBEncoding.__Global.URLDecode(SBHTTPSCommon.TElHTTPUtils.GetHeaderByName(FCurrentRequest.CustomHeaders, "Destination"), false));
			// Only the value F turns overwriting off; a missing header allows it.
			bool Overwrite = !SBStrUtils.__Global.StringEquals(SBHTTPSCommon.TElHTTPUtils.GetHeaderByName(FCurrentRequest.CustomHeaders, "Overwrite"), "F");
			bool IsPrincipal = false, Existed;
			if (SBStrUtils.__Global.StringIsEmpty(Dest) || SBWebDAVCommon.__Global.URLComparePaths(Src, Dest))
			{
				DoStatusCode(SBStrUtils.__Global.StringIsEmpty(Dest) ? 400 : 403);
				return;
			}
			if (!ResourceExists(Src, ref IsPrincipal) || IsPrincipal)
			{
				DoStatusCode(IsPrincipal ? 403 : 404);
				return;
			}
			if (!FFSAdapter.DirectoryExists(SBWebDAVCommon.__Global.URLExtractParent(Dest)))
			{
				DoStatusCode(409);
				return;
			}
			// IsPrincipal is reused here for the destination; only Existed matters from now on.
			Existed = ResourceExists(Dest, ref IsPrincipal);
			if (Existed && !Overwrite)
			{
				DoStatusCode(412);
				return;
			}
			// Reading the source needs read privilege; a MOVE must also pass the source's locks,
			// and both must pass the destination's.
			if (!HasPrivilege(Src, __Global.wdpRead) || (MoveOp && !LockPermits(Src)) || !LockPermits(Dest))
				return;
			SBStringList.TElStringList ToDelete = new SBStringList.TElStringList();
			int Res = ResourceCopy(Src, Dest, MoveOp, ToDelete, Overwrite);
			// With Depth 0 only the folder itself is copied. Otherwise the recursive listing is
			// walked in order, so folders are made before their contents, stopping at the first
			// failure.
			if (Res == 0 && ResourceType(Src) == SBCustomFSAdapter.TSBFileType.ftDirectory && RequestDepth() != SBWebDAVCommon.TSBWebDAVDepth.wddZero)
			{
				SBCustomFSAdapter.TElVFSEntryInformationList Entries;
				FFSAdapter.EnumDirectoryEntries(Src, "*", true, out Entries);
				for (int I = 0; I <= Entries.Count - 1 && Res == 0; I++)
				{
					string Rel = SBWebDAVCommon.__Global.URLFixSlashes(Entries[I].FullName);
					Res = ResourceCopy(SBWebDAVCommon.__Global.URLAddPostfixSlash(Src) + Rel, SBWebDAVCommon.__Global.URLAddPostfixSlash(Dest) + Rel, MoveOp, ToDelete, Overwrite);
				}
			}
			// Queued source folders are removed in reverse. Example: moving /a with subfolder /a/b
			// queues /a, then /a/b, so /a/b is deleted before /a.
			for (int I = ToDelete.Count - 1; I >= 0 && Res == 0; I--)
				Res = ResourceDelete(ToDelete.get_Strings(I));
			// 204 when the destination existed before, 201 when it is new, 500 on any failure.
			DoStatusCode(Res != 0 ? 500 : (Existed ? 204 : 201));
		}

		/// <summary>
		/// The request body's root element; null, with 400 set, when the body does not parse or,
		/// with Name given, its root is not DAV:Name.
		/// </summary>
		private SBXMLCore.TElXMLDOMElement RequestBodyRoot(string Name)
		{
			// Parse errors are swallowed unless DefaultExceptionHandler asks for a rethrow; they
			// leave Base null and end as 400.
			SBXMLCore.TElXMLDOMDocument Req = new SBXMLCore.TElXMLDOMDocument();
			SBXMLCore.TElXMLDOMElement Base = null;
			try
			{
				FData.Position = 0;
				Req.LoadFromStream(FData);
				Base = Req.DocumentElement;
			}
			catch (Exception E)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(E)) throw;
			}
			// Both the local name and the DAV: namespace must match.
			if (Base == null || (Name != null && (Base.LocalName != Name || Base.NamespaceURI != "DAV:")))
			{
				DoStatusCode(400);
				return null;
			}
			return Base;
		}

		/// <summary>PROPFIND (or a REPORT that lists properties): the request body, if any, is read first.</summary>
		protected internal void ProcessPropfindReq()
		{
			SBXMLCore.TElXMLDOMElement Base = null;
			if (FData.Length > 0 && (Base = RequestBodyRoot(null)) == null)
				return;
			// Any root other than DAV:propfind is treated as a REPORT body.
			ProcessPropfindReq(Base, Base != null && !(Base.LocalName == "propfind" && Base.NamespaceURI == "DAV:"));
		}

		/// <summary>
		/// Answers a PROPFIND body (allprop when Base is null), or with IsReport a CardDAV or CalDAV
		/// query or multiget REPORT, whose filter drops the resources it does not match: the
		/// resource and, by Depth, its members (or the report's hrefs), each through
		/// BuildPropFindResponse.
		/// </summary>
		protected internal void ProcessPropfindReq(SBXMLCore.TElXMLDOMElement Base, bool IsReport)
		{
			// Privileges starts at -1, every bit set, and is passed on unchanged when
			// DoGetUserPrivileges supplies no mask.
			bool IsPrincipal = false, WithValues = true;
			int Privileges = -1;
			string URL = FCurrentRequest.URL;
			TElWebDAVExtendedRequest Param = null;
			ArrayList Requested = null;
			SBUtils.TSBDisposableObjectList NotFound = new SBUtils.TSBDisposableObjectList();
			if (!ResourceExists(URL, ref IsPrincipal))
			{
				DoStatusCode(404);
				return;
			}
			if (DoGetUserPrivileges(URL, ref Privileges) && ((Privileges & __Global.wdpRead) == 0))
			{
				ReportNeedPrivileges(URL, __Global.wdpRead);
				return;
			}
			SBWebDAVCommon.TSBWebDAVDepth Depth = RequestDepth();
			// A REPORT without a Depth header works on the target alone, not at the infinity
			// RequestDepth returns.
			if (IsReport && SBStrUtils.__Global.StringIsEmpty(SBHTTPSCommon.TElHTTPUtils.GetHeaderByName(FCurrentRequest.CustomHeaders, "Depth")))
				Depth = SBWebDAVCommon.TSBWebDAVDepth.wddZero;
			if (Depth == SBWebDAVCommon.TSBWebDAVDepth.wddInfinity && !FAllowInfinity)
			{
				DoStatusCode(403);
				FRespXML = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><D:error xmlns:D=\"DAV:\"><D:propfind-finite-depth/></D:error>";
				return;
			}
			if (IsReport)
			{
				// The report namespace picks the request type; any other namespace, or a body the
				// request cannot load, is 400.
				if (Base.NamespaceURI == "urn:ietf:params:xml:ns:carddav")
					Param = new TElWebDAVAddressBookRequest();
				else if (Base.NamespaceURI == "urn:ietf:params:xml:ns:caldav")
					Param = new TElWebDAVCalendarRequest();
				if (Param == null || !Param.LoadFromXML(Base))
				{
					DoStatusCode(400);
					return;
				}
			}
			// propname lists names without values; prop selects properties, with unknown ones
			// collected in NotFound; with neither, or with no body, each URL gets its own list
			// from BuildPropnameList.
			SBXMLCore.TElXMLDOMElement PropElem = Base == null ? null : SBXMLUtils.__Global.FindChildElementByLocalName(Base, "prop");
			if (Base != null && SBXMLUtils.__Global.FindChildElementByLocalName(Base, "propname") != null)
				WithValues = false;
			else if (PropElem != null)
			{
				Requested = new ArrayList();
				for (SBXMLCore.TElXMLDOMNode N = PropElem.FirstChild; N != null; N = N.NextSibling)
					if (N.NodeType == 1)
					{
						TElWebDAVProperty Prop = GetProperty(N.NamespaceURI, N.LocalName);
						if (Prop != null)
							Requested.Add(Prop);
						else
							NotFound.Add(new SBWebDAVCommon.TElWebDAVPropertyInfo(N.NamespaceURI, N.LocalName, ""));
					}
			}
			SBStringList.TElStringList URLs = new SBStringList.TElStringList();
			// A report with hrefs answers exactly those, decoded and normalized. Otherwise the
			// target plus its members is used, recursive only at Depth infinity, with folders
			// marked by a trailing slash, plus the principals of a principal collection.
			if (Param != null && Param.Hrefs.Count > 0)
			{
				for (int I = 0; I <= Param.Hrefs.Count - 1; I++)
					URLs.Add(NormalizeURLPath(SBEncoding.__Global.URLDecode(Param.Hrefs.get_Strings(I), false)));
			}
			else
			{
				URLs.Add(URL);
				SBCustomFSAdapter.TElVFSEntryInformationList Entries;
				if (Depth != SBWebDAVCommon.TSBWebDAVDepth.wddZero && FFSAdapter.DirectoryExists(URL) &&
					FFSAdapter.EnumDirectoryEntries(URL, "*", Depth == SBWebDAVCommon.TSBWebDAVDepth.wddInfinity, out Entries) == 0)
					for (int I = 0; I <= Entries.Count - 1; I++)
						URLs.Add(SBWebDAVCommon.__Global.URLAddPostfixSlash(URL) + SBWebDAVCommon.__Global.URLFixSlashes(Entries[I].FullName) + (Entries[I].FileType == SBCustomFSAdapter.TSBFileType.ftDirectory ? "/" : ""));
				if (Depth != SBWebDAVCommon.TSBWebDAVDepth.wddZero && ACLOptions.UseACL && ACLOptions.PrincipalBackend.CollectionExists(URL))
					ACLOptions.PrincipalBackend.EnumPrincipals(URL, URLs);
			}
			SBXMLCore.TElXMLDOMDocument Doc = new SBXMLCore.TElXMLDOMDocument();
			// UTF-8 without a byte order mark.
			SBXMLCharsets.TElXMLCodec Codec = new SBXMLCharsets.TElXMLUTF8Codec();
			Codec.WriteBOM = false;
			SBXMLCore.TElXMLDOMElement MultiStatus = Doc.CreateElementNS("DAV:", AppendPrefix("DAV:", "multistatus"));
			Doc.AppendChild(MultiStatus);
			for (int I = 0; I <= URLs.Count - 1; I++)
			{
				ArrayList List = Requested;
				if (List == null)
				{
					List = new ArrayList();
					BuildPropnameList(URLs.get_Strings(I), List);
				}
				// A null response means the report filter dropped that URL, so it is left out of
				// the multistatus.
				SBXMLCore.TElXMLDOMElement Resp = BuildPropFindResponse(Doc, URLs.get_Strings(I), Privileges, List, NotFound, WithValues, Param != null, Param);
				if (Resp != null)
					MultiStatus.AppendChild(Resp);
			}
			Doc.SaveToStream(FResponse, 0, Codec);
			DoStatusCode(207);
		}

		/// <summary>PROPPATCH: the properties set, then those removed, all or none (BuildPropPatchResponse).</summary>
		protected internal void ProcessProppatchReq()
		{
			bool IsPrincipal = false;
			string URL = FCurrentRequest.URL;
			if (!ResourceExists(URL, ref IsPrincipal))
			{
				DoStatusCode(404);
				return;
			}
			// Changing properties needs write-properties privilege and must pass the locks on URL
			// before the body is even parsed.
			if (!HasPrivilege(URL, __Global.wdpWriteProps) || !LockPermits(URL))
				return;
			SBXMLCore.TElXMLDOMElement Base = RequestBodyRoot("propertyupdate");
			if (Base == null)
				return;
			ArrayList List = new ArrayList(), Removed = new ArrayList();
			SBStringList.TElStringList NewValues = new SBStringList.TElStringList();
			SBUtils.TSBDisposableObjectList NotFound = new SBUtils.TSBDisposableObjectList();
			// Operation elements are read in document order, and any one not named set counts as a
			// remove. Each set adds its property to List and its raw inner XML to NewValues at the
			// same index.
			for (SBXMLCore.TElXMLDOMNode Op = Base.FirstChild; Op != null; Op = Op.NextSibling)
			{
				SBXMLCore.TElXMLDOMElement PropElem = Op.NodeType == 1 ? SBXMLUtils.__Global.FindChildElementByLocalName(Op as SBXMLCore.TElXMLDOMElement, "prop") : null;
				for (SBXMLCore.TElXMLDOMNode N = PropElem == null ? null : PropElem.FirstChild; N != null; N = N.NextSibling)
				{
					if (N.NodeType != 1)
						continue;
					TElWebDAVProperty Prop = GetProperty(N.NamespaceURI, N.LocalName);
					if (Prop == null)
						NotFound.Add(new SBWebDAVCommon.TElWebDAVPropertyInfo(N.NamespaceURI, N.LocalName, ""));
					else if (Op.LocalName == "set")
					{
						List.Add(Prop);
						NewValues.Add((N as SBXMLCore.TElXMLDOMElement).InnerXML);
					}
					else
						Removed.Add(Prop);
				}
			}
			// Removals go after all sets, so the first NewValues.Count entries of List are the
			// sets and the rest are removals.
			List.AddRange(Removed);
			SBXMLCore.TElXMLDOMDocument Doc = new SBXMLCore.TElXMLDOMDocument();
			SBXMLCharsets.TElXMLCodec Codec = new SBXMLCharsets.TElXMLUTF8Codec();
			Codec.WriteBOM = false;
			SBXMLCore.TElXMLDOMElement MultiStatus = Doc.CreateElementNS("DAV:", AppendPrefix("DAV:", "multistatus"));
			Doc.AppendChild(MultiStatus);
			MultiStatus.AppendChild(BuildPropPatchResponse(Doc, URL, List, NewValues, NotFound));
			Doc.SaveToStream(FResponse, 0, Codec);
			DoStatusCode(207);
		}

		/// <summary>
		/// LOCK with a lockinfo body: a new lock in the global list (an unmapped URL gets an empty
		/// file), refused with 423 when it conflicts with a lock there; the answer carries the
		/// Lock-Token header and DAV:lockdiscovery.
		/// </summary>
		protected internal void ProcessLockReq()
		{
			// Status stays 200 when the resource exists and becomes CreateEmptyFile's 201 when the
			// lock creates it.
			bool IsPrincipal = false;
			int Status = 200;
			string URL = FCurrentRequest.URL, Owner = "", Str = null;
			if (FGlobalLockList == null)
			{
				DoStatusCode(405);
				return;
			}
			// Locking needs write-content on the URL itself.
			if (!HasPrivilege(URL, __Global.wdpWriteContent))
				return;
			SBWebDAVCommon.TSBWebDAVDepth Depth = RequestDepth();
			// The scope is exclusive unless lockscope names shared; the owner element is kept as
			// its raw inner XML.
			SBWebDAVCommon.TSBWebDAVLockScope Scope = SBWebDAVCommon.TSBWebDAVLockScope.wlsExclusive;
			SBXMLCore.TElXMLDOMElement Base = RequestBodyRoot("lockinfo");
			if (Base == null)
				return;
			SBXMLCore.TElXMLDOMElement E1 = SBXMLUtils.__Global.FindChildElementByLocalName(Base, "lockscope");
			if (E1 != null && SBXMLUtils.__Global.FindChildElementByLocalName(E1, "shared") != null)
				Scope = SBWebDAVCommon.TSBWebDAVLockScope.wlsShared;
			E1 = SBXMLUtils.__Global.FindChildElementByLocalName(Base, "owner");
			if (E1 != null)
				Owner = E1.InnerXML;
			// A Timeout value that parses to 0 or throws leaves the default lifetime.
			long Timeout = FDefaultLockTimeout;
			try
			{
				string T = SBHTTPSCommon.TElHTTPUtils.GetHeaderByName(FCurrentRequest.CustomHeaders, "Timeout");
				if (!SBStrUtils.__Global.StringIsEmpty(T) && SBWebDAVCommon.TElWebDAVLock.StringToTimeout(T) != 0)
					Timeout = SBWebDAVCommon.TElWebDAVLock.StringToTimeout(T);
			}
			catch (Exception E)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(E)) throw;
			}
			// The token is opaquelocktoken: followed by a new GUID, so each LOCK gets a fresh one.
			SBWebDAVCommon.TElWebDAVLock Lock = new SBWebDAVCommon.TElWebDAVLock(URL, Owner, Scope, Depth, Timeout, "opaquelocktoken:" + Guid.NewGuid().ToString());
			FGlobalLockList.Enter(false);
			try
			{
				// The locks to test are those found for URL plus every listed lock whose URL the
				// new lock would cover; a conflict with any of them is 423.
				ArrayList Held = FGlobalLockList.FindAll(URL);
				for (int I = 0; I <= FGlobalLockList.Count - 1; I++)
					if (!Held.Contains(FGlobalLockList[I]) && Lock.LocksURL(FGlobalLockList[I].URL))
						Held.Add(FGlobalLockList[I]);
				foreach (SBWebDAVCommon.TElWebDAVLock L in Held)
					if (Lock.ConflictsWith(L))
					{
						DoStatusCode(423);
						return;
					}
				// A missing resource needs an existing parent (409) and is created empty; the lock
				// is added only after that succeeds, and Done runs in finally on every return.
				if (!ResourceExists(URL, ref IsPrincipal))
				{
					if (!FFSAdapter.DirectoryExists(SBWebDAVCommon.__Global.URLExtractParent(URL)))
					{
						DoStatusCode(409);
						return;
					}
					Status = CreateEmptyFile();
					if (Status != 201)
					{
						DoStatusCode(Status);
						return;
					}
				}
				FGlobalLockList.Add(Lock);
			}
			finally
			{
				FGlobalLockList.Done();
			}
			// lockdiscovery is read after the new lock is in the list and wrapped in a DAV:prop
			// element using the mapped prefix.
			FCurrentResponse.CustomHeaders.Add("Lock-Token: <" + Lock.Token + ">");
			GetProperty("DAV:", "lockdiscovery").Read(URL, ref Str);
			FRespXML = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><" + FNSMap.GetPrefix("DAV:") +
				":prop xmlns:" + FNSMap.GetPrefix("DAV:") + "=\"DAV:\">" +
				"<" + FNSMap.GetPrefix("DAV:") + ":lockdiscovery>" + Str + "</" + FNSMap.GetPrefix("DAV:") + ":lockdiscovery>" +
				"</" + FNSMap.GetPrefix("DAV:") + ":prop>";
			DoStatusCode(Status);
		}

		#endregion
	}
}
