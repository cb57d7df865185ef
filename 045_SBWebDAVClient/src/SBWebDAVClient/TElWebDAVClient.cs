using System;
using System.ComponentModel;
using System.IO;
using SBCustomFSAdapter;
using SBDiskFSAdapter;
using SBHTTPSClient;
using SBHTTPSWebDAVClient;
using SBSSLCommon;
using SBStringList;
using SBStrUtils;
using SBTypes;
using SBUtils;
using SBVCard;
using SBWebDAVCommon;
using SBXMLCore;
using SBXMLUtils;

namespace SBWebDAVClient
{

	/// <summary>
	/// A component that owns no HTTP connection of its own: all network traffic goes through the
	/// TElHTTPSWebDAVClient assigned to HTTPSWebDAVClient, and the request methods throw a client
	/// error with code 178435 while it is null. State kept between calls includes the base and
	/// server URLs, the last listed collection, the detected server features, the current user
	/// principal and the address book URLs found under it.
	/// </summary>
	[ToolboxItem(true)]
	[PopulateAsyncMethods(true)]
	public class TElWebDAVClient : TSBDisposableBase
	{
		/// <summary>
		/// The transport for every request; assigned by the caller through HTTPSWebDAVClient and
		/// not freed by Destroy.
		/// </summary>
		protected internal TElHTTPSWebDAVClient FHTTPSWebDAVClient;
		/// <summary>
		/// Root collection URL, stored with a trailing slash whenever SetBaseURL or DoRedirection
		/// assigns it; the parameterless List and Upload(FilePath) start from here.
		/// </summary>
		protected internal String FBaseURL;
		/// <summary>
		/// Scheme, host and port only, built by SetBaseURL; GetFullURL prefixes relative hrefs with
		/// it. It stays null until BaseURL is set.
		/// </summary>
		protected internal String FServerURL;
		/// <summary>
		/// Default lock owner, used by Lock when the caller passes an empty owner.
		/// </summary>
		protected internal String FOwner;
		/// <summary>
		/// Collection most recently listed through the public List overloads, kept with a trailing
		/// slash; List(Objects) relists it.
		/// </summary>
		protected internal String FLastListedURL;
		/// <summary>
		/// When false, List frees entries that the storage object marks as back links instead of
		/// returning them.
		/// </summary>
		protected internal Boolean FIncludeBackLinks;
		/// <summary>
		/// Switches URLEncodeInt between encoding URLs and passing them through untouched.
		/// </summary>
		protected internal Boolean FEncodeURL;
		/// <summary>
		/// Bit set of WebDAV compliance classes read from DAV headers: token 1 sets bit 1, token 2
		/// sets bit 2 and token 3 sets bit 4, so a server announcing all three gives 7.
		/// </summary>
		protected internal Int16 FSupportedClasses;
		/// <summary>
		/// Feature flags set by DetectServerFeatures from DAV header tokens; this class only ever
		/// sets them to true and never clears them.
		/// </summary>
		protected internal Boolean FSupportsACL;
		protected internal Boolean FSupportsAddressBook;
		protected internal Boolean FSupportsExtendedMkCol;
		/// <summary>
		/// Disk adapter created in the constructor and used whenever no custom adapter is assigned.
		/// </summary>
		protected internal TElCustomFileSystemAdapter FDefaultFSAdapter;
		/// <summary>
		/// Optional caller-assigned adapter; Destroy frees it along with the default one, so an
		/// adapter handed in here is released by this client.
		/// </summary>
		protected internal TElCustomFileSystemAdapter FFileSystemAdapter;
		/// <summary>
		/// Clone of the principal found by ReadCurrentUserPrincipal; null until exactly one
		/// principal has been read.
		/// </summary>
		protected internal TElWebDAVPrincipal FCurrentUserPrincipal;
		/// <summary>
		/// Set to true only together with FCurrentUserPrincipal, when the principal lookup
		/// succeeds.
		/// </summary>
		protected internal Boolean FAuthenticated;
		/// <summary>
		/// Becomes true after the first successful feature detection and is never reset;
		/// ReadCurrentUserPrincipal only detects features while it is still false.
		/// </summary>
		protected internal Boolean FServerFeaturesDetected;
		/// <summary>
		/// Full URLs of address book collections found under the principal's home sets; entries are
		/// appended on each principal read and never cleared here.
		/// </summary>
		protected internal TElStringList FAddressBookURLs;
		/// <summary>
		/// User redirection handler; while it is null, DoRedirection rebases FBaseURL itself.
		/// </summary>
		protected internal TSBHTTPRedirectionEvent FOnRedirection;
		/// <summary>
		/// Passed to URLEncodeEx and copied to the HTTP client so both treat the '#' character the
		/// same way.
		/// </summary>
		protected internal Boolean FAllowHashSignInURL;
		/// <summary>
		/// Makes FileExists and DirectoryExists probe with OPTIONS instead of HEAD.
		/// </summary>
		protected internal Boolean FUseOptionsForExistenceCheck;
		/// <summary>
		/// Handler attached to the HTTP client only for the duration of UploadDynamic, where no
		/// body stream is passed to the PUT.
		/// </summary>
		protected internal TSBHTTPDynamicDataNeededEvent FOnDynamicDataNeeded;
		/// <summary>
		/// Handler attached to the HTTP client only during DownloadDynamic, which sets no output
		/// stream, so the response data reaches the caller through this handler.
		/// </summary>
		protected internal TSBDataEvent FOnData;
		
		/// <summary>
		/// Sends OPTIONS to the base URL and derives feature flags from the response's DAV headers.
		/// FSupportedClasses is zeroed first so classes from an earlier server don't survive, while
		/// the boolean flags are not reset. A failing status throws before detection, leaving
		/// FServerFeaturesDetected false so ReadCurrentUserPrincipal can still detect features from
		/// a later response.
		/// </summary>
		protected internal void ReadBaseParameters()
		{
			var VAL = 0;
			var ST = new MemoryStream();
			try
			{
				this.FSupportedClasses = 0;
				// The OPTIONS body is written into this scratch stream and discarded; only the
				// response headers matter.
				this.FHTTPSWebDAVClient.OutputStream = ((Stream)(ST));
				VAL = this.FHTTPSWebDAVClient.Options(this.FBaseURL);
				if (!__Global.HTTPSuccess(VAL))
				{
					throw new EElWebDAVClientError(178441, VAL, "HTTP error", VAL);
				}
				// Must run right after Options, because DetectServerFeatures reads the headers of
				// whatever response the HTTP client holds last.
				this.DetectServerFeatures();
				this.FServerFeaturesDetected = true;
			}
			finally
			{
				// FreeAndNil takes an object variable by reference, so the local is copied out,
				// freed and cast back; the same idiom releases every temporary in this class.
				Object TempVar_0 = ST;
				SBUtils.__Global.FreeAndNil(ref TempVar_0);
				ST = (MemoryStream)(TempVar_0);
			}
		}

		/// <summary>
		/// Finds the signed-in user's principal and the address books under it.
		/// DAV:current-user-principal is read from the base URL, its single href is made absolute
		/// and listed at depth zero as a principal, and only one match is accepted; a clone is kept
		/// and Authenticated is set. Each address book home set of that principal is then listed at
		/// depth one and every collection found there that is not a back link is recorded in
		/// FAddressBookURLs.
		/// </summary>
		protected internal void ReadCurrentUserPrincipal()
		{
			var P = new TElWebDAVPrincipalList();
			try
			{
				var PI = this.ReadProperty(this.FBaseURL, "current-user-principal");
				if (PI == null)
				{
					return;
				}
				// Either case ends the lookup without an error; because the return happens inside
				// the try block, the feature detection at the end of this method is skipped too.
				if (SBStrUtils.__Global.StringIndexOf(PI.Value, "unauthenticated") >= 0 || PI.Hrefs.Count != 1)
				{
					return;
				}
				// A relative href is made absolute against FServerURL by GetFullURL before it is
				// requested.
				var PrincipalURL = this.GetFullURL(PI.Hrefs[0]);
				this.ListPrincipals(PrincipalURL, P, TSBWebDAVDepth.wddZero);
				// Zero or several principals leave FCurrentUserPrincipal and Authenticated as they
				// were.
				if (P.Count == 1)
				{
					this.FCurrentUserPrincipal = P[0].Clone();
					this.FAuthenticated = true;
					for (var I = 0; I <= this.FCurrentUserPrincipal.AddressbookHomeSet.Count - 1; I++)
					{
						var LST = new TElWebDAVObjectList();
						try
						{
							var URL = this.GetFullURL(this.FCurrentUserPrincipal.AddressbookHomeSet[I]);
							// SaveLastURL is false so these internal listings don't change
							// LastListedURL.
							this.List(URL, LST, TSBWebDAVDepth.wddOne, false);
							SBUtils.__Global.ReleaseString(ref URL);
							for (var J = 0; J <= LST.Count - 1; J++)
							{
								var ST = LST[J];
								// Only collections are recorded, and back-link entries are skipped
								// even when IncludeBackLinks is on.
								if (ST.Collection && !ST.BackLink)
								{
									this.FAddressBookURLs.Add(ST.FullURL);
								}
							}
						}
						finally
						{
							Object TempVar_0 = LST;
							SBUtils.__Global.FreeAndNil(ref TempVar_0);
							LST = (TElWebDAVObjectList)(TempVar_0);
						}
					}
				}
			}
			finally
			{
				Object TempVar_1 = P;
				SBUtils.__Global.FreeAndNil(ref TempVar_1);
				P = (TElWebDAVPrincipalList)(TempVar_1);
			}
			// detect server features now if this has not been done yet
			if (!this.FServerFeaturesDetected)
			{
				// Reached only when no early return happened above; the headers inspected are
				// those of the most recent request made in this method.
				this.DetectServerFeatures();
				this.FServerFeaturesDetected = true;
			}
		}

		/// <summary>
		/// Collects every DAV header of the last response and splits each value on commas, trimming
		/// spaces and dropping empty tokens. Example: 'DAV: 1, 2, access-control' sets class bits 1
		/// and 2 (value 3) and FSupportsACL; a second header 'DAV: 3, addressbook' then adds bit 4
		/// (value 7) and FSupportsAddressBook. Unknown tokens are ignored, and flags are only
		/// added, never removed.
		/// </summary>
		protected internal void DetectServerFeatures()
		{
			var L = new TElStringList();
			try
			{
				this.FHTTPSWebDAVClient.GetHeadersByName(this.FHTTPSWebDAVClient.ResponseHeaders, "DAV", L);
				if (L.Count > 0)
				{
					for (var I = 0; I <= L.Count - 1; I++)
					{
						var TK = new TElStringTokenizer();
						TElStringList TOK = null;
						try
						{
							TK.SourceString = L[I];
							TK.ReturnEmptyTokens = false;
							TK.TrimSpaces = true;
							TK.Delimiters = ",";
							// GetAll returns a new list owned here; it is freed in the finally
							// block together with the tokenizer.
							TOK = TK.GetAll();
							for (var J = 0; J <= TOK.Count - 1; J++)
							{
								if (TOK[J] == "1")
								{
									this.FSupportedClasses |= 1;
								}
								else if (TOK[J] == "2")
								{
									this.FSupportedClasses |= 2;
								}
								else if (TOK[J] == "3")
								{
									this.FSupportedClasses |= 4;
								}
								else if (TOK[J] == "addressbook")
								{
									this.FSupportsAddressBook = true;
								}
								else if (TOK[J] == "extended-mkcol")
								{
									this.FSupportsExtendedMkCol = true;
								}
								else if (TOK[J] == "access-control")
								{
									this.FSupportsACL = true;
								}
							}
						}
						finally
						{
							Object TempVar_0 = TOK;
							SBUtils.__Global.FreeAndNil(ref TempVar_0);
							TOK = (TElStringList)(TempVar_0);
							Object TempVar_1 = TK;
							SBUtils.__Global.FreeAndNil(ref TempVar_1);
							TK = (TElStringTokenizer)(TempVar_1);
						}
					}
				}
			}
			finally
			{
				Object TempVar_2 = L;
				SBUtils.__Global.FreeAndNil(ref TempVar_2);
				L = (TElStringList)(TempVar_2);
			}
		}

		/// <summary>
		/// Applies URLEncodeEx when EncodeURL is on, honouring AllowHashSignInURL; otherwise
		/// returns the string unchanged. Request methods pass their target URL through here, but
		/// the OPTIONS sent by ReadBaseParameters uses FBaseURL as stored, and the URLs kept in
		/// fields and storage objects stay unencoded.
		/// </summary>
		protected internal String URLEncodeInt(String S)
		{
			String Result;
			if (this.FEncodeURL)
			{
				Result = SBWebDAVCommon.__Global.URLEncodeEx(S, this.FAllowHashSignInURL);
			}
			else
			{
				Result = S;
			}
			return Result;
		}

		/// <summary>
		/// Fallback size lookup: issues HEAD and parses the Content-Length header, so
		/// 'Content-Length: 2048' gives 2048. A missing or unparsable header yields -1, unless the
		/// default exception handler asks for a rethrow; a failing HTTP status throws instead of
		/// returning -1.
		/// </summary>
		protected internal Int64 GetFileSize2(String URL)
		{
			Int64 Result = -1;
			var ST = new MemoryStream();
			var HDR = "";
			try
			{
				this.FHTTPSWebDAVClient.OutputStream = (Stream)(ST);
				var VAL = this.FHTTPSWebDAVClient.Head(this.URLEncodeInt(URL));
				if (!__Global.HTTPSuccess(VAL))
				{
					throw new EElWebDAVClientError(178441, VAL, "HTTP error", VAL);
				}
				HDR = this.FHTTPSWebDAVClient.GetHeaderByName(this.FHTTPSWebDAVClient.ResponseHeaders, "Content-Length");
				if (!SBStrUtils.__Global.StringIsEmpty(HDR))
				{
					try
					{
						Result = SBStrUtils.__Global.StrToInt64(HDR);
					}
					catch (Exception E)
					{
						if (SBUtils.__Global.DefaultExceptionHandler(E))
						{
							throw;
						}
						Result = -1;
					}
				}
			}
			finally
			{
				Object TempVar_0 = ST;
				SBUtils.__Global.FreeAndNil(ref TempVar_0);
				ST = (MemoryStream)(TempVar_0);
				HDR = "";
			}
			return Result;
		}

		/// <summary>
		/// The caller-assigned adapter wins; otherwise the disk adapter created in the constructor
		/// is returned.
		/// </summary>
		protected internal TElCustomFileSystemAdapter CurrentFSAdapter()
		{
			TElCustomFileSystemAdapter Result;
			if (this.FFileSystemAdapter == null)
			{
				Result = this.FDefaultFSAdapter;
			}
			else
			{
				Result = this.FFileSystemAdapter;
			}
			return Result;
		}

		/// <summary>
		/// Hooked to the HTTP client's OnRedirection by SetHTTPSWebDAVClient. A user handler gets
		/// the final say and FBaseURL is left alone; without one, the redirect is always allowed
		/// and FBaseURL moves to the new location with a trailing slash, so later calls that build
		/// on the base URL target the redirected server.
		/// </summary>
		protected internal void DoRedirection(Object Sender, String OldURL, ref String NewURL, ref Boolean AllowRedirection)
		{
			if (this.FOnRedirection != null)
			{
				this.FOnRedirection(this, OldURL, ref NewURL, ref AllowRedirection);
			}
			else
			{
				this.FBaseURL = __Global.AddSlash(NewURL);
				AllowRedirection = true;
			}
		}

		/// <summary>
		/// Core listing: PROPFINDs URL at the given depth for the first ten standard DAV properties
		/// and turns each multistatus response into a TElWebDAVStorageObject. Objects that fail to
		/// parse, and back links when IncludeBackLinks is false, are freed; the rest are appended
		/// to Objects, which is not cleared first and owns them afterwards. SaveLastURL lets
		/// internal callers list without moving LastListedURL.
		/// </summary>
		protected internal void List(String URL, TElWebDAVObjectList Objects,
				TSBWebDAVDepth Depth, Boolean SaveLastURL)
		{
			if (this.FHTTPSWebDAVClient == null)
			{
				throw new EElWebDAVClientError(178435, "You must set HTTPSWebDAVClient property first");
			}
			var ST = new MemoryStream();
			var RES = new TElWebDAVMultistatusResponse();
			var InfoList = new TElWebDAVPropertyInfoList();
			try
			{
				if (SaveLastURL)
				{
					this.FLastListedURL = __Global.AddSlash(URL);
				}
				for (var I = 1; I <= 10; I++)
				{
					InfoList.Add(new TElWebDAVPropertyInfo("DAV:", SBWebDAVCommon.__Global.WebDAVStandardProperties[I - 1], ""));
				}
				this.FHTTPSWebDAVClient.OutputStream = (Stream)(ST);
				// Only the request uses the encoded URL; the storage objects below are built with
				// the unencoded URL.
				var VAL = this.FHTTPSWebDAVClient.PropFind(this.URLEncodeInt(URL), InfoList, false, Depth);
				if (!__Global.HTTPSuccess(VAL))
				{
					throw new EElWebDAVClientError(178441, VAL, "HTTP error", VAL);
				}
				// PropFind left the stream positioned at the end of the body, so it is rewound
				// before parsing; without this LoadFromStream would read nothing.
				ST.Position = 0;
				RES.LoadFromStream(ST);
				for (var I = 0; I <= RES.Count - 1; I++)
				{
					var WDAVObj = new TElWebDAVStorageObject(this, URL);
					// ReadFromXML returning false means the response could not be turned into an
					// object; such entries are freed rather than added.
					if (!WDAVObj.ReadFromXML(RES[I]) ||
					    (!this.FIncludeBackLinks && WDAVObj.BackLink))
					{
						Object TempVar_0 = WDAVObj;
						SBUtils.__Global.FreeAndNil(ref TempVar_0);
						WDAVObj = (TElWebDAVStorageObject)(TempVar_0);
					}
					else
					{
						Objects.Add(WDAVObj);
					}
				}
			}
			finally
			{
				Object TempVar_1 = ST;
				SBUtils.__Global.FreeAndNil(ref TempVar_1);
				ST = (MemoryStream)(TempVar_1);
				Object TempVar_2 = RES;
				SBUtils.__Global.FreeAndNil(ref TempVar_2);
				RES = (TElWebDAVMultistatusResponse)(TempVar_2);
				Object TempVar_3 = InfoList;
				SBUtils.__Global.FreeAndNil(ref TempVar_3);
				InfoList = (TElWebDAVPropertyInfoList)(TempVar_3);
			}
		}

		/// <summary>
		/// Relists the most recent collection, or the base URL when nothing has been listed yet;
		/// both are kept with a trailing slash.
		/// </summary>
		public void List(TElWebDAVObjectList Objects)
		{
			if (SBStrUtils.__Global.StringIsEmpty(this.FLastListedURL))
			{
				this.List(this.FBaseURL, Objects);
			}
			else
			{
				this.List(this.FLastListedURL, Objects);
			}
		}

		/// <summary>
		/// Lists direct children only (depth one) and records URL, with a trailing slash, as
		/// LastListedURL.
		/// </summary>
		public void List(String URL, TElWebDAVObjectList Objects)
		{
			this.List(URL, Objects, TSBWebDAVDepth.wddOne);
		}

		public void List(String URL, TElWebDAVObjectList Objects, TSBWebDAVDepth Depth)
		{
			this.List(URL, Objects, Depth, true);
		}

		/// <summary>
		/// Only collections can be listed; for a back-link entry the parent URL is listed instead
		/// of the entry's own URL.
		/// </summary>
		public void List(TElWebDAVStorageObject Obj, TElWebDAVObjectList Objects)
		{
			if (!Obj.Collection)
			{
				throw new EElWebDAVClientError(178433, "Collection object or URL is expected as a parameter");
			}
			if (!Obj.BackLink)
			{
				this.List(Obj.FullURL, Objects);
			}
			else
			{
				this.List(Obj.ParentURL, Objects);
			}
		}

		protected internal void SetBaseURL(String S)
		{
			var PROT = "";
			var NET = "";
			var HST = "";
			var PWD = "";
			UInt16 PORT = 0;
			var PATH = "";
			var PRM = "";
			var QURY = "";
			var ErrLev = false;
			if (this.FHTTPSWebDAVClient == null)
			{
				throw new EElWebDAVClientError(178435, "You must set HTTPSWebDAVClient property first");
			}
			S = SBStrUtils.__Global.StringTrim(S);
			// check if starts with 'http', add 'http://' or 'https://' at
			// the beginning if not
			if (!SBStrUtils.__Global.StringStartsWith(S, "http", true))
			{
				if (this.FHTTPSWebDAVClient.SSLEnabled)
				{
					S = "https://" + S;
				}
				else
				{
					S = "http://" + S;
				}
			}
			// Copied before any request so the HTTP client treats '#' the same way URLEncodeInt
			// does.
			this.FHTTPSWebDAVClient.AllowHashSignInURL = this.FAllowHashSignInURL;
			this.FBaseURL = __Global.AddSlash(S);
			// Extract basic fields from the URL
			SBStrUtils.__Global.ParseURL(this.FBaseURL, true, ref PROT, ref NET, ref PWD, ref HST, ref PORT, ref PATH, ref PRM, ref QURY);
			this.FServerURL = PROT + "://" + HST;
			if (PORT != 0)
			{
				this.FServerURL = this.FServerURL + ":" + SBStrUtils.__Global.IntToStr((int)PORT);
			}
			else if (SBStrUtils.__Global.StringEquals(SBStrUtils.__Global.StringToLower(PROT), "https"))
			{
				this.FServerURL += ":443";
			}
			try
			{
				this.ReadBaseParameters();
				ErrLev = false;
			}
			catch (ESecureBlackboxError E)
			{
				// Authorization failures propagate to the caller; other errors of this library
				// base type are swallowed with ErrLev left false, so the principal lookup then
				// runs only if ACL support is already flagged.
				if (__Global.Unauthorized(E))
				{
					throw;
				}
			}
			catch (Exception E)
			{
				// Any other exception goes through DefaultExceptionHandler; if it is not rethrown,
				// ErrLev records that OPTIONS failed so the principal lookup below is still
				// attempted.
				if (SBUtils.__Global.DefaultExceptionHandler(E))
				{
					throw;
				}
				ErrLev = true;
			}
			// Exceptions from ReadCurrentUserPrincipal, such as an HTTP error from its PROPFIND,
			// are not caught here and reach the caller of the BaseURL setter.
			if (ErrLev || this.FSupportsACL)
			{
				this.ReadCurrentUserPrincipal();
			}
		}

		/// <summary>
		/// Stores the transport and subscribes DoRedirection to its redirects; assigning null only
		/// clears the reference.
		/// </summary>
		protected internal void SetHTTPSWebDAVClient(TElHTTPSWebDAVClient Value)
		{
			this.FHTTPSWebDAVClient = Value;
			if (Value != null)
			{
				this.FHTTPSWebDAVClient.OnRedirection += this.DoRedirection;
			}
		}

		protected internal void SetFileSystemAdapter(TElCustomFileSystemAdapter Value)
		{
			this.FFileSystemAdapter = Value;
		}

		/// <summary>
		/// Defaults: URL encoding on, back links included, '#' not allowed in URLs, existence
		/// checks by HEAD, and a disk adapter plus an empty address book list owned by this
		/// instance. FServerURL is not set here and stays null until BaseURL is assigned.
		/// </summary>
		public TElWebDAVClient()
		{
			this.FBaseURL = SBStrUtils.__Global.EmptyString;
			this.FOwner = SBStrUtils.__Global.EmptyString;
			this.FLastListedURL = SBStrUtils.__Global.EmptyString;
			this.FIncludeBackLinks = true;
			this.FEncodeURL = true;
			this.FDefaultFSAdapter = new TElDiskFileSystemAdapter();
			this.FAuthenticated = false;
			this.FCurrentUserPrincipal = null;
			this.FServerFeaturesDetected = false;
			this.FAddressBookURLs = new TElStringList();
			this.FAllowHashSignInURL = false;
			this.FUseOptionsForExistenceCheck = false;
		}
		
		/// <summary>
		/// Frees the default adapter, any assigned adapter and the address book list, and releases
		/// the URL and owner strings; the HTTP client and the current principal are not freed here.
		/// </summary>
		public override void Destroy()
		{
			Object TempVar_0 = FDefaultFSAdapter;
			SBUtils.__Global.FreeAndNil(ref TempVar_0);
			FDefaultFSAdapter = (TElCustomFileSystemAdapter)(TempVar_0);
			Object TempVar_1 = FFileSystemAdapter;
			SBUtils.__Global.FreeAndNil(ref TempVar_1);
			FFileSystemAdapter = (TElCustomFileSystemAdapter)(TempVar_1);
			SBUtils.__Global.ReleaseString(ref FBaseURL);
			SBUtils.__Global.ReleaseString(ref FOwner);
			SBUtils.__Global.ReleaseString(ref FLastListedURL);
			Object TempVar_2 = FAddressBookURLs;
			SBUtils.__Global.FreeAndNil(ref TempVar_2);
			FAddressBookURLs = (TElStringList)(TempVar_2);
			base.Destroy();
		}

		/// <summary>
		/// Creates a collection with MKCOL. When locks are given, their If header text is sent so
		/// the request carries the lock tokens. The server's body is discarded and any non-success
		/// status throws a client error with the HTTP status.
		/// </summary>
		public void CreateCollection(String URL, TElWebDAVLockList Locks=null)
		{
			if (this.FHTTPSWebDAVClient == null)
			{
				throw new EElWebDAVClientError(178435, "You must set HTTPSWebDAVClient property first");
			}
			String LKS = null;
			if (Locks != null)
			{
				LKS = Locks.ToIfHeader;
			}
			var ST = new MemoryStream();
			try
			{
				this.FHTTPSWebDAVClient.OutputStream = (Stream)(ST);
				var VAL = this.FHTTPSWebDAVClient.MkCol(this.URLEncodeInt(URL), LKS);
				if (!__Global.HTTPSuccess(VAL))
				{
					throw new EElWebDAVClientError(178441, VAL, "HTTP error", VAL);
				}
			}
			finally
			{
				Object TempVar_0 = ST;
				SBUtils.__Global.FreeAndNil(ref TempVar_0);
				ST = (MemoryStream)(TempVar_0);
				SBUtils.__Global.ReleaseString(ref LKS);
			}
		}

		/// <summary>
		/// Name is appended to Parent.FullURL with no separator added, and the parent's locks are
		/// sent with the request.
		/// </summary>
		public void CreateCollection(TElWebDAVStorageObject Parent, String Name)
		{
			if (!Parent.Collection)
			{
				throw new EElWebDAVClientError(178433, "Collection object or URL is expected as a parameter");
			}
			this.CreateCollection(Parent.FullURL + Name, Parent.Locks);
		}

		/// <summary>
		/// Deletes a resource. A 207 answer carries per-member results; when Errors is given, each
		/// multistatus response becomes a TElWebDAVErrorResponse there. The errors are gathered
		/// before the status check, so they are in Errors whether or not the check below throws.
		/// </summary>
		public void DeleteObject(String URL, TElWebDAVLockList Locks=null, TElWebDAVErrorList Errors=null)
		{
			if (this.FHTTPSWebDAVClient == null)
			{
				throw new EElWebDAVClientError(178435, "You must set HTTPSWebDAVClient property first");
			}
			String LKS = null;
			if (Locks != null)
			{
				LKS = Locks.ToIfHeader;
			}
			var ST = new MemoryStream();
			try
			{
				this.FHTTPSWebDAVClient.OutputStream = (Stream)(ST);
				var VAL = this.FHTTPSWebDAVClient.Delete(this.URLEncodeInt(URL), LKS);
				// Rewound now so the 207 branch can parse the body from its start.
				ST.Position = 0;
				if (VAL == 207 && Errors != null)
				{
					var RES = new TElWebDAVMultistatusResponse();
					RES.LoadFromStream(ST);
					try
					{
						for (var I = 0; I <= RES.Count - 1; I++)
						{
							var ST2 = new TElWebDAVErrorResponse(RES[I]);
							Errors.Add(ST2);
						}
					}
					finally
					{
						Object TempVar_0 = RES;
						SBUtils.__Global.FreeAndNil(ref TempVar_0);
						RES = (TElWebDAVMultistatusResponse)(TempVar_0);
					}
				}
				if (!__Global.HTTPSuccess(VAL))
				{
					throw new EElWebDAVClientError(178441, VAL, "HTTP error", VAL);
				}
			}
			finally
			{
				Object TempVar_1 = ST;
				SBUtils.__Global.FreeAndNil(ref TempVar_1);
				ST = (MemoryStream)(TempVar_1);
				LKS = "";
			}
		}

		public void DeleteObject(TElWebDAVStorageObject Obj, TElWebDAVErrorList Errors=null)
		{
			this.DeleteObject(Obj.FullURL, Obj.Locks, Errors);
		}

		/// <summary>
		/// Copies with depth infinity, so a collection is copied with all its members. Whether the
		/// source is a collection is judged only from its URL by CollectionURL and passed to the
		/// HTTP client. Overwrite false is sent so an existing destination is not replaced.
		/// Per-resource results in a 207 answer go to Errors before the status check, as in
		/// DeleteObject.
		/// </summary>
		public void CopyObject(String SrcURL, String DestURL, Boolean Overwrite=false, TElWebDAVLockList Locks=null, TElWebDAVErrorList Errors=null)
		{
			if (this.FHTTPSWebDAVClient == null)
			{
				throw new EElWebDAVClientError(178435, "You must set HTTPSWebDAVClient property first");
			}
			String LKS = null;
			if (Locks != null)
			{
				LKS = Locks.ToIfHeader;
			}
			var ST = new MemoryStream();
			var WDAVOverwrite = Overwrite;
			var WDAVIsCollection = SBWebDAVCommon.__Global.CollectionURL(SrcURL);
			try
			{
				this.FHTTPSWebDAVClient.OutputStream = (Stream)(ST);
				var VAL = this.FHTTPSWebDAVClient.Copy(this.URLEncodeInt(SrcURL), this.URLEncodeInt(DestURL), TSBWebDAVDepth.wddInfinity, WDAVOverwrite, WDAVIsCollection, LKS);
				ST.Position = 0;
				if (VAL == 207 && Errors != null)
				{
					var RES = new TElWebDAVMultistatusResponse();
					RES.LoadFromStream(ST);
					try
					{
						for (var I = 0; I <= RES.Count - 1; I++)
						{
							var WDAVError = new TElWebDAVErrorResponse(RES[I]);
							Errors.Add(WDAVError);
						}
					}
					finally
					{
						Object TempVar_0 = RES;
						SBUtils.__Global.FreeAndNil(ref TempVar_0);
						RES = (TElWebDAVMultistatusResponse)(TempVar_0);
					}
				}
				if (!__Global.HTTPSuccess(VAL))
				{
					throw new EElWebDAVClientError(178441, VAL, "HTTP error", VAL);
				}
			}
			finally
			{
				Object TempVar_1 = ST;
				SBUtils.__Global.FreeAndNil(ref TempVar_1);
				ST = (MemoryStream)(TempVar_1);
				LKS = "";
			}
		}

		/// <summary>
		/// Only the destination's locks are sent with the copy.
		/// </summary>
		public void CopyObject(TElWebDAVStorageObject Src, TElWebDAVStorageObject Dest, Boolean Overwrite=false, TElWebDAVErrorList Errors=null)
		{
			this.CopyObject(Src.FullURL, Dest.FullURL, Overwrite, Dest.Locks, Errors);
		}

		/// <summary>
		/// Moves with depth infinity; status and 207 handling match CopyObject. All given locks are
		/// sent in a single If header.
		/// </summary>
		public void MoveObject(String SrcURL, String DestURL, Boolean Overwrite=false, TElWebDAVLockList Locks=null, TElWebDAVErrorList Errors=null)
		{
			if (this.FHTTPSWebDAVClient == null)
			{
				throw new EElWebDAVClientError(178435, "You must set HTTPSWebDAVClient property first");
			}
			String LKS = null;
			if (Locks != null)
			{
				LKS = Locks.ToIfHeader;
			}
			var ST = new MemoryStream();
			try
			{
				this.FHTTPSWebDAVClient.OutputStream = (Stream)(ST);
				var VAL = this.FHTTPSWebDAVClient.Move(this.URLEncodeInt(SrcURL), this.URLEncodeInt(DestURL), TSBWebDAVDepth.wddInfinity, Overwrite, LKS);
				ST.Position = 0;
				if (VAL == 207 && Errors != null)
				{
					var RES = new TElWebDAVMultistatusResponse();
					RES.LoadFromStream(ST);
					try
					{
						for (var I = 0; I <= RES.Count - 1; I++)
						{
							var WDAVError = new TElWebDAVErrorResponse(RES[I]);
							Errors.Add(WDAVError);
						}
					}
					finally
					{
						Object TempVar_0 = RES;
						SBUtils.__Global.FreeAndNil(ref TempVar_0);
						RES = (TElWebDAVMultistatusResponse)(TempVar_0);
					}
				}
				if (!__Global.HTTPSuccess(VAL))
				{
					throw new EElWebDAVClientError(178441, VAL, "HTTP error", VAL);
				}
			}
			finally
			{
				Object TempVar_1 = ST;
				SBUtils.__Global.FreeAndNil(ref TempVar_1);
				ST = (MemoryStream)(TempVar_1);
				LKS = "";
			}
		}

		/// <summary>
		/// The source's locks are cloned and the destination's merged into the clone, so both ends'
		/// tokens go with the move; the temporary list is freed after the call, whether it succeeds
		/// or throws.
		/// </summary>
		public void MoveObject(TElWebDAVStorageObject Src, TElWebDAVStorageObject Dest, Boolean Overwrite=false, TElWebDAVErrorList Errors=null)
		{
			TElWebDAVLockList LST = Src.Locks.Clone();
			LST.Merge(Dest.Locks);
			try
			{
				this.MoveObject(Src.FullURL, Dest.FullURL, Overwrite, LST, Errors);
			}
			finally
			{
				Object TempVar_0 = LST;
				SBUtils.__Global.FreeAndNil(ref TempVar_0);
				LST = (TElWebDAVLockList)(TempVar_0);
			}
		}

		/// <summary>
		/// With MoveToRename the resource is moved to a sibling URL, built from the parent that
		/// URLExtractParent returns followed directly by NewName, without overwriting an existing
		/// target. Otherwise only its DAV:displayname property is changed and the URL stays the
		/// same.
		/// </summary>
		public void Rename(String URL, String NewName, Boolean MoveToRename=true, TElWebDAVLockList Locks=null)
		{
			if (this.FHTTPSWebDAVClient == null)
			{
				throw new EElWebDAVClientError(178435, "You must set HTTPSWebDAVClient property first");
			}
			// ACL-capable servers may return 403 on move requests without Destination header, but still
			// successfully rename the object (bug workaround)
			if (MoveToRename)
			{
				try
				{
					this.MoveObject(URL, SBWebDAVCommon.__Global.URLExtractParent(URL) + NewName, false, Locks, null);
				}
				catch (EElWebDAVClientError E)
				{
					if (E.ErrorCode != 403)
					{
						throw;
					}
				}
			}
			else
			{
				// The new name becomes the display name in the DAV namespace; no move request is
				// made.
				this.SetProperty(URL, new TElWebDAVPropertyInfo("DAV:", "displayname", NewName), Locks);
			}
		}

		public void Rename(TElWebDAVStorageObject Obj, String NewName, Boolean MoveToRename=true)
		{
			this.Rename(Obj.FullURL, NewName, MoveToRename, Obj.Locks);
		}

		/// <summary>
		/// Sends one PROPPATCH that sets the properties in SetProperties and removes those in
		/// RemoveProperties; SetProperty and RemoveProperty pass null for the side they don't use.
		/// </summary>
		public void ChangeProperties(String URL, TElWebDAVPropertyInfoList SetProperties, TElWebDAVPropertyInfoList RemoveProperties, TElWebDAVLockList Locks=null)
		{
			if (this.FHTTPSWebDAVClient == null)
			{
				throw new EElWebDAVClientError(178435, "You must set HTTPSWebDAVClient property first");
			}
			String LKS = null;
			if (Locks != null)
			{
				LKS = Locks.ToIfHeader;
			}
			var ST = new MemoryStream();
			try
			{
				this.FHTTPSWebDAVClient.OutputStream = (Stream)(ST);
				var VAL = this.FHTTPSWebDAVClient.PropPatch(this.URLEncodeInt(URL), SetProperties, RemoveProperties, LKS);
				if (!__Global.HTTPSuccess(VAL))
				{
					throw new EElWebDAVClientError(178441, VAL, "HTTP error", VAL);
				}
			}
			finally
			{
				Object TempVar_0 = ST;
				SBUtils.__Global.FreeAndNil(ref TempVar_0);
				ST = (MemoryStream)(TempVar_0);
				LKS = "";
			}
		}

		public void ChangeProperties(TElWebDAVStorageObject Obj, TElWebDAVPropertyInfoList SetProperties, TElWebDAVPropertyInfoList RemoveProperties)
		{
			this.ChangeProperties(Obj.FullURL, SetProperties, RemoveProperties, Obj.Locks);
		}

		/// <summary>
		/// Wraps the single property in a temporary list and sends PROPPATCH with no removals; any
		/// non-success status throws.
		/// </summary>
		public void SetProperty(String URL, TElWebDAVPropertyInfo PropInfo, TElWebDAVLockList Locks=null)
		{
			if (this.FHTTPSWebDAVClient == null)
			{
				throw new EElWebDAVClientError(178435, "You must set HTTPSWebDAVClient property first");
			}
			String LKS = null;
			if (Locks != null)
			{
				LKS = Locks.ToIfHeader;
			}
			var ST = new MemoryStream();
			var LST = new TElWebDAVPropertyInfoList();
			try
			{
				LST.Add(PropInfo);
				this.FHTTPSWebDAVClient.OutputStream = (Stream)(ST);
				var VAL = this.FHTTPSWebDAVClient.PropPatch(this.URLEncodeInt(URL), LST, null, LKS);
				if (!__Global.HTTPSuccess(VAL))
				{
					throw new EElWebDAVClientError(178441, VAL, "HTTP error", VAL);
				}
			}
			finally
			{
				Object TempVar_0 = ST;
				SBUtils.__Global.FreeAndNil(ref TempVar_0);
				ST = (MemoryStream)(TempVar_0);
				Object TempVar_1 = LST;
				SBUtils.__Global.FreeAndNil(ref TempVar_1);
				LST = (TElWebDAVPropertyInfoList)(TempVar_1);
				LKS = "";
			}
		}

		public void SetProperty(TElWebDAVStorageObject Obj, TElWebDAVPropertyInfo PropInfo)
		{
			this.SetProperty(Obj.FullURL, PropInfo, Obj.Locks);
		}

		/// <summary>
		/// The mirror of SetProperty: the single property goes into the remove list and nothing is
		/// set.
		/// </summary>
		public void RemoveProperty(String URL, TElWebDAVPropertyInfo PropInfo, TElWebDAVLockList Locks=null)
		{
			if (this.FHTTPSWebDAVClient == null)
			{
				throw new EElWebDAVClientError(178435, "You must set HTTPSWebDAVClient property first");
			}
			String LKS = null;
			if (Locks != null)
			{
				LKS = Locks.ToIfHeader;
			}
			var ST = new MemoryStream();
			TElWebDAVPropertyInfoList LST = null;
			try
			{
				LST = new TElWebDAVPropertyInfoList();
				LST.Add(PropInfo);
				this.FHTTPSWebDAVClient.OutputStream = (Stream)(ST);
				var VAL = this.FHTTPSWebDAVClient.PropPatch(this.URLEncodeInt(URL), null, LST, LKS);
				if (!__Global.HTTPSuccess(VAL))
				{
					throw new EElWebDAVClientError(178441, VAL, "HTTP error", VAL);
				}
			}
			finally
			{
				Object TempVar_0 = ST;
				SBUtils.__Global.FreeAndNil(ref TempVar_0);
				ST = (MemoryStream)(TempVar_0);
				Object TempVar_1 = LST;
				SBUtils.__Global.FreeAndNil(ref TempVar_1);
				LST = (TElWebDAVPropertyInfoList)(TempVar_1);
				LKS = "";
			}
		}

		public void RemoveProperty(TElWebDAVStorageObject Obj, TElWebDAVPropertyInfo PropInfo)
		{
			this.RemoveProperty(Obj.FullURL, PropInfo, Obj.Locks);
		}

		/// <summary>
		/// Fills Properties in place from a depth-zero PROPFIND that asks only for the listed
		/// names. Only an exact 207 is accepted and only the first response element is read. Each
		/// propstat block carries one status line, for example 'HTTP/1.1 404 Not Found', which is
		/// copied to every listed property inside it; properties the server didn't return keep
		/// their previous Status and Value, and returned names not in the list are ignored.
		/// </summary>
		public void ReadProperties(String URL, TElWebDAVPropertyInfoList Properties)
		{
			if (this.FHTTPSWebDAVClient == null)
			{
				throw new EElWebDAVClientError(178435, "You must set HTTPSWebDAVClient property first");
			}
			var ST = new MemoryStream();
			var RES = new TElWebDAVMultistatusResponse();
			try
			{
				this.FHTTPSWebDAVClient.OutputStream = (Stream)(ST);
				var VAL = this.FHTTPSWebDAVClient.PropFind(this.URLEncodeInt(URL), Properties, false, TSBWebDAVDepth.wddZero);
				if (VAL != 207)
				{
					throw new EElWebDAVClientError(178441, VAL, "HTTP error", VAL);
				}
				ST.Position = 0;
				RES.LoadFromStream(ST);
				if (RES.Count == 0)
				{
					throw new EElWebDAVClientError(178177, "Invalid XML structure");
				}
				// With depth zero, RES[0] is the response for URL itself.
				for (var BLN = RES[0].FirstChild; BLN != null; BLN = BLN.NextSibling)
				{
					if (BLN.LocalName == "propstat")
					{
						var ELN = SBXMLUtils.__Global.FindChildElementByLocalName(BLN as TElXMLDOMElement, "status");
						if (ELN == null)
						{
							throw new EElWebDAVClientError(178177, "Invalid XML structure");
						}
						var STAT = ELN.TextContent;
						ELN = SBXMLUtils.__Global.FindChildElementByLocalName(BLN as TElXMLDOMElement, "prop");
						if (ELN == null)
						{
							throw new EElWebDAVClientError(178177, "Invalid XML structure");
						}
						for (var BLN2 = ELN.FirstChild; BLN2 != null; BLN2 = BLN2.NextSibling)
						{
							var PR = Properties.Find(BLN2.NamespaceURI, BLN2.LocalName);
							if (PR != null)
							{
								PR.Status = STAT;
								// NodeType 3 is a DOM text node, so a property holding plain text
								// such as '1024' keeps just that text. An element child or an
								// empty element is stored as the property's own outer XML instead,
								// which lets GetAcl and similar methods parse it back into a
								// standalone element.
								if (((BLN2 as TElXMLDOMElement)).ChildNodes.Length == 1 && ((BLN2 as TElXMLDOMElement)).ChildNodes[0].NodeType == 3)
								{
									PR.Value = ((BLN2 as TElXMLDOMElement)).TextContent;
								}
								else
								{
									// The prefix is declared on the element itself, as it was on the response's root
									if (!string.IsNullOrEmpty(BLN2.Prefix) && !((BLN2 as TElXMLDOMElement)).HasAttribute("xmlns:" + BLN2.Prefix))
										((BLN2 as TElXMLDOMElement)).SetAttributeNS("http://www.w3.org/2000/xmlns/", "xmlns:" + BLN2.Prefix, BLN2.NamespaceURI);
									PR.Value = ((BLN2 as TElXMLDOMElement)).OuterXML;
								}
								// When the property wraps href elements, they are also collected
								// into PR.Hrefs, which PrincipalCollectionSet and
								// ReadCurrentUserPrincipal read.
								var ELN2 = SBXMLUtils.__Global.FindChildElementByLocalName(BLN2 as TElXMLDOMElement, "href");
								if (ELN2 != null)
								{
									__Global.HrefsToList(BLN2 as TElXMLDOMElement, PR.Hrefs, true);
								}
							}
						}
					}
				}
			}
			finally
			{
				Object TempVar_0 = ST;
				SBUtils.__Global.FreeAndNil(ref TempVar_0);
				ST = (MemoryStream)(TempVar_0);
				Object TempVar_1 = RES;
				SBUtils.__Global.FreeAndNil(ref TempVar_1);
				RES = (TElWebDAVMultistatusResponse)(TempVar_1);
			}
		}

		public void ReadProperties(TElWebDAVStorageObject Obj, TElWebDAVPropertyInfoList Properties)
		{
			this.ReadProperties(Obj.FullURL, Properties);
		}

		/// <summary>
		/// Reads one DAV-namespace property and returns a clone that the caller owns; the request
		/// list is freed here. A property the server did not report comes back with its initial
		/// empty value and status rather than raising an error.
		/// </summary>
		public TElWebDAVPropertyInfo ReadProperty(String URL, String PropName)
		{
			if (this.FHTTPSWebDAVClient == null)
			{
				throw new EElWebDAVClientError(178435, "You must set HTTPSWebDAVClient property first");
			}
			TElWebDAVPropertyInfoList PropList = null;
			try
			{
				PropList = new TElWebDAVPropertyInfoList();
				PropList.Add(new TElWebDAVPropertyInfo("DAV:", PropName, ""));
				this.ReadProperties(URL, PropList);
				return PropList[0].Clone();
			}
			finally
			{
				Object TempVar_0 = PropList;
				SBUtils.__Global.FreeAndNil(ref TempVar_0);
				PropList = (TElWebDAVPropertyInfoList)(TempVar_0);
			}
		}

		public TElWebDAVPropertyInfo ReadProperty(TElWebDAVStorageObject Obj, String PropName)
		{
			return this.ReadProperty(Obj.FullURL, PropName);
		}

		/// <summary>
		/// Discovers which properties a resource has: PROPFIND at depth zero without a property
		/// list, then the names under the first propstat's prop element are appended to Properties
		/// with empty values. Exactly one response element is required. Only the first propstat is
		/// examined, so names grouped under a second status block are not added.
		/// </summary>
		public void GetSupportedProperties(String URL, TElWebDAVPropertyInfoList Properties)
		{
			if (this.FHTTPSWebDAVClient == null)
			{
				throw new EElWebDAVClientError(178435, "You must set HTTPSWebDAVClient property first");
			}
			var ST = new MemoryStream();
			var RES = new TElWebDAVMultistatusResponse();
			try
			{
				this.FHTTPSWebDAVClient.OutputStream = (Stream)(ST);
				var VAL = this.FHTTPSWebDAVClient.PropFind(this.URLEncodeInt(URL), TSBWebDAVDepth.wddZero);
				if (!__Global.HTTPSuccess(VAL))
				{
					throw new EElWebDAVClientError(178441, VAL, "HTTP error", VAL);
				}
				ST.Position = 0;
				RES.LoadFromStream(ST);
				if (RES.Count != 1)
				{
					throw new EElWebDAVClientError(178177, "Invalid XML structure");
				}
				var ELN = SBXMLUtils.__Global.FindChildElementByLocalName(RES[0] as TElXMLDOMElement, "propstat");
				if (ELN == null)
				{
					throw new EElWebDAVClientError(178177, "Invalid XML structure");
				}
				ELN = SBXMLUtils.__Global.FindChildElementByLocalName(ELN, "prop");
				if (ELN == null)
				{
					throw new EElWebDAVClientError(178177, "Invalid XML structure");
				}
				for (var BLN = ELN.FirstChild; BLN != null; BLN = BLN.NextSibling)
				{
					var PInfo = new TElWebDAVPropertyInfo(BLN.NamespaceURI, BLN.LocalName, "");
					Properties.Add(PInfo);
				}
			}
			finally
			{
				Object TempVar_0 = ST;
				SBUtils.__Global.FreeAndNil(ref TempVar_0);
				ST = (MemoryStream)(TempVar_0);
				Object TempVar_1 = RES;
				SBUtils.__Global.FreeAndNil(ref TempVar_1);
				RES = (TElWebDAVMultistatusResponse)(TempVar_1);
			}
		}

		public void GetSupportedProperties(TElWebDAVStorageObject Obj, TElWebDAVPropertyInfoList Properties)
		{
			this.ReadSupportedProperties(Obj.FullURL, Properties);
		}

		/// <summary>
		/// Two round trips: the names are discovered first, then ReadProperties fetches their
		/// values and statuses into the same list.
		/// </summary>
		public void ReadSupportedProperties(String URL, TElWebDAVPropertyInfoList Properties)
		{
			this.GetSupportedProperties(URL, Properties);
			this.ReadProperties(URL, Properties);
		}

		public void ReadSupportedProperties(TElWebDAVStorageObject Obj, TElWebDAVPropertyInfoList Properties)
		{
			this.ReadSupportedProperties(Obj.FullURL, Properties);
		}

		/// <summary>
		/// Issues PROPFIND with the all-properties flag at depth one but reads only the first
		/// response element. Properties not yet in the list are added, so an empty list ends up
		/// holding everything that element reported. The value is the element's text, or its inner
		/// XML when the text is empty, as for a resourcetype that holds only a collection element.
		/// </summary>
		public void ReadAllProperties(String URL, TElWebDAVPropertyInfoList Properties)
		{
			if (this.FHTTPSWebDAVClient == null)
			{
				throw new EElWebDAVClientError(178435, "You must set HTTPSWebDAVClient property first");
			}
			var ST = new MemoryStream();
			var RES = new TElWebDAVMultistatusResponse();
			try
			{
				this.FHTTPSWebDAVClient.OutputStream = (Stream)(ST);
				var VAL = this.FHTTPSWebDAVClient.PropFind(this.URLEncodeInt(URL), Properties, true, TSBWebDAVDepth.wddOne);
				if (VAL != 207)
				{
					throw new EElWebDAVClientError(178441, VAL, "HTTP error", VAL);
				}
				ST.Position = 0;
				RES.LoadFromStream(ST);
				if (RES.Count == 0)
				{
					throw new EElWebDAVClientError(178177, "Invalid XML structure");
				}
				for (var BLN = RES[0].FirstChild; BLN != null; BLN = BLN.NextSibling)
				{
					if (BLN.LocalName == "propstat")
					{
						var ELN = SBXMLUtils.__Global.FindChildElementByLocalName(BLN as TElXMLDOMElement, "status");
						if (ELN == null)
						{
							throw new EElWebDAVClientError(178177, "Invalid XML structure");
						}
						var STAT = ELN.TextContent;
						ELN = SBXMLUtils.__Global.FindChildElementByLocalName(BLN as TElXMLDOMElement, "prop");
						if (ELN == null)
						{
							throw new EElWebDAVClientError(178177, "Invalid XML structure");
						}
						for (var BLN2 = ELN.FirstChild; BLN2 != null; BLN2 = BLN2.NextSibling)
						{
							var PR = Properties.Find(BLN2.NamespaceURI, BLN2.LocalName);
							if (PR == null)
							{
								PR = new TElWebDAVPropertyInfo(BLN2.NamespaceURI, BLN2.LocalName, "");
								Properties.Add(PR);
							}
							PR.Status = STAT;
							PR.Value = ((BLN2 as TElXMLDOMElement)).TextContent;
							if (((PR.Value == null) || ((PR.Value).Length == 0)))
							{
								PR.Value = ((BLN2 as TElXMLDOMElement)).InnerXML;
							}
							var ELN2 = SBXMLUtils.__Global.FindChildElementByLocalName(BLN2 as TElXMLDOMElement, "href");
							if (ELN2 != null)
							{
								__Global.HrefsToList(BLN2 as TElXMLDOMElement, PR.Hrefs, true);
							}
						}
					}
				}
			}
			finally
			{
				Object TempVar_0 = ST;
				SBUtils.__Global.FreeAndNil(ref TempVar_0);
				ST = (MemoryStream)(TempVar_0);
				Object TempVar_1 = RES;
				SBUtils.__Global.FreeAndNil(ref TempVar_1);
				RES = (TElWebDAVMultistatusResponse)(TempVar_1);
			}
		}

		public void ReadAllProperties(TElWebDAVStorageObject Obj, TElWebDAVPropertyInfoList Properties)
		{
			this.ReadAllProperties(Obj.FullURL, Properties);
		}

		public void Upload(String FilePath, TElWebDAVLockList Locks=null, TElWebDAVErrorList Errors=null)
		{
			this.Upload(FilePath, this.FBaseURL + Path.GetFileName(FilePath), Locks, Errors);
		}

		/// <summary>
		/// Dest must be a collection; the file name is appended to its URL and its locks are used.
		/// </summary>
		public void Upload(String FilePath, TElWebDAVStorageObject Dest, TElWebDAVErrorList Errors=null)
		{
			if (!Dest.Collection)
			{
				throw new EElWebDAVClientError(178433, "Collection object or URL is expected as a parameter");
			}
			this.Upload(FilePath, Dest.FullURL + Path.GetFileName(FilePath), Dest.Locks, Errors);
		}

		/// <summary>
		/// Streams a local file to DestURL with PUT. The file is opened read-only with read
		/// sharing, so other readers may keep it open, and it is freed in the finally block
		/// whatever the outcome. Unlike DeleteObject, a 207 body is parsed into Errors only after
		/// the status check has passed.
		/// </summary>
		public void Upload(String FilePath, String DestURL, TElWebDAVLockList Locks=null, TElWebDAVErrorList Errors=null)
		{
			// Fails with a license error unless the key check passes and at least one of two
			// packages is included; the other upload and download entry points repeat this check.
			SBUtils.__Global.CheckLicenseKey(5);
			if (!SBUtils.__Global.SwSPackageIncluded(17) && !SBUtils.__Global.SwSPackageIncluded(18))
			{
				throw new EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			}
			if (1u - SBUtils.__Global.GetTimeLen() != 0u)
			{
				__Global.TickCounter();
			}
			if (this.FHTTPSWebDAVClient == null)
			{
				throw new EElWebDAVClientError(178435, "You must set HTTPSWebDAVClient property first");
			}
			String LKS = null;
			if (Locks != null)
			{
				LKS = Locks.ToIfHeader;
			}
			var FSTR = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
			MemoryStream RSTR = null;
			try
			{
				RSTR = new MemoryStream();
				this.FHTTPSWebDAVClient.OutputStream = (Stream)(RSTR);
				// The file stream is read by the HTTP client as the request body, while the
				// server's answer is captured in RSTR for the 207 branch.
				var VAL = this.FHTTPSWebDAVClient.Put(this.URLEncodeInt(DestURL), (Stream)(FSTR), false, LKS);
				RSTR.Position = 0;
				if (!__Global.HTTPSuccess(VAL))
				{
					throw new EElWebDAVClientError(178441, VAL, "HTTP error", VAL);
				}
				// Parsed only after a successful status, unlike DeleteObject and UploadVCard,
				// which collect errors first.
				if (VAL == 207 && Errors != null)
				{
					var RES = new TElWebDAVMultistatusResponse();
					try
					{
						RES.LoadFromStream(RSTR);
						for (var I = 0; I <= RES.Count - 1; I++)
						{
							var WDAVError = new TElWebDAVErrorResponse(RES[I]);
							Errors.Add(WDAVError);
						}
					}
					finally
					{
						Object TempVar_0 = RES;
						SBUtils.__Global.FreeAndNil(ref TempVar_0);
						RES = (TElWebDAVMultistatusResponse)(TempVar_0);
					}
				}
			}
			finally
			{
				Object TempVar_1 = RSTR;
				SBUtils.__Global.FreeAndNil(ref TempVar_1);
				RSTR = (MemoryStream)(TempVar_1);
				Object TempVar_2 = FSTR;
				SBUtils.__Global.FreeAndNil(ref TempVar_2);
				FSTR = (FileStream)(TempVar_2);
				LKS = "";
			}
		}

		/// <summary>
		/// Uploads Count bytes of Buffer starting at StartIndex. With RestartFrom set, a content
		/// range covering exactly those bytes is set on the request: RestartFrom 1000 and Count 500
		/// give 1000-1499. RestartFrom -1 sends a plain PUT without a range.
		/// </summary>
		public void Upload(Byte[] Buffer, Int32 StartIndex, Int32 Count, String DestURL, Int64 RestartFrom=-1, TElWebDAVLockList Locks=null, TElWebDAVErrorList Errors=null)
		{
			SBUtils.__Global.CheckLicenseKey(5);
			if (!SBUtils.__Global.SwSPackageIncluded(17) && !SBUtils.__Global.SwSPackageIncluded(18))
			{
				throw new EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			}
			if (1u - SBUtils.__Global.GetTimeLen() != 0u)
			{
				__Global.TickCounter();
			}
			if (this.FHTTPSWebDAVClient == null)
			{
				throw new EElWebDAVClientError(178435, "You must set HTTPSWebDAVClient property first");
			}
			String LKS = null;
			if (Locks != null)
			{
				LKS = Locks.ToIfHeader;
			}
			if (RestartFrom > -1)
			{
				this.FHTTPSWebDAVClient.RequestParameters.ContentRangeStart = RestartFrom;
				this.FHTTPSWebDAVClient.RequestParameters.ContentRangeEnd = RestartFrom + Count - 1;
			}
			var ST = new MemoryStream();
			try
			{
				this.FHTTPSWebDAVClient.OutputStream = ((Stream)(ST));
				var VAL = this.FHTTPSWebDAVClient.Put(this.URLEncodeInt(DestURL), Buffer, StartIndex, Count, LKS);
				ST.Position = 0;
				if (!__Global.HTTPSuccess(VAL))
				{
					throw new EElWebDAVClientError(178441, VAL, "HTTP error", VAL);
				}
				if (VAL == 207 && Errors != null)
				{
					var RES = new TElWebDAVMultistatusResponse();
					RES.LoadFromStream(ST);
					try
					{
						for (var I = 0; I <= RES.Count - 1; I++)
						{
							var WDAVError = new TElWebDAVErrorResponse(RES[I]);
							Errors.Add(WDAVError);
						}
					}
					finally
					{
						Object TempVar_0 = RES;
						SBUtils.__Global.FreeAndNil(ref TempVar_0);
						RES = (TElWebDAVMultistatusResponse)(TempVar_0);
					}
				}
			}
			finally
			{
				// Range values are reset to -1 even on failure, so a later request on the shared
				// HTTP client is not sent with a stale range.
				this.FHTTPSWebDAVClient.RequestParameters.ContentRangeStart = -1;
				this.FHTTPSWebDAVClient.RequestParameters.ContentRangeEnd = -1;
				Object TempVar_1 = ST;
				SBUtils.__Global.FreeAndNil(ref TempVar_1);
				ST = (MemoryStream)(TempVar_1);
				LKS = "";
			}
		}

		/// <summary>
		/// The target must be a document, not a collection.
		/// </summary>
		public void Upload(Byte[] Buffer, Int32 StartIndex, Int32 Count, TElWebDAVStorageObject Dest, Int64 RestartFrom=-1, TElWebDAVErrorList Errors=null)
		{
			if (Dest.Collection)
			{
				throw new EElWebDAVClientError(178434, "Document object or URL is expected as a parameter");
			}
			this.Upload(Buffer, StartIndex, Count, Dest.FullURL, RestartFrom, Dest.Locks, Errors);
		}

		/// <summary>
		/// Uploads Stream to DestURL. An offset past the stream's end throws before any request;
		/// otherwise the stream is positioned at RestartFrom and the content range runs to the last
		/// byte: a length of 1000 and RestartFrom 400 give 400-999. The caller keeps ownership of
		/// the stream.
		/// </summary>
		public void Upload(Stream Stream, String DestURL, Int64 RestartFrom=-1, TElWebDAVLockList Locks=null, TElWebDAVErrorList Errors=null)
		{
			SBUtils.__Global.CheckLicenseKey(5);
			if (!SBUtils.__Global.SwSPackageIncluded(17) && !SBUtils.__Global.SwSPackageIncluded(18))
			{
				throw new EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			}
			if (1u - SBUtils.__Global.GetTimeLen() != 0u)
			{
				__Global.TickCounter();
			}
			if (this.FHTTPSWebDAVClient == null)
			{
				throw new EElWebDAVClientError(178435, "You must set HTTPSWebDAVClient property first");
			}
			String LKS = null;
			if (Locks != null)
			{
				LKS = Locks.ToIfHeader;
			}
			if (RestartFrom > Stream.Length)
			{
				throw new EElWebDAVClientError(178438, "Resume offset %d is too large", (int)(RestartFrom));
			}
			if (RestartFrom > -1)
			{
				Stream.Position = RestartFrom;
				this.FHTTPSWebDAVClient.RequestParameters.ContentRangeStart = RestartFrom;
				this.FHTTPSWebDAVClient.RequestParameters.ContentRangeEnd = Stream.Length - 1;
			}
			var ST = new MemoryStream();
			try
			{
				this.FHTTPSWebDAVClient.OutputStream = ((Stream)(ST));
				var VAL = this.FHTTPSWebDAVClient.Put(this.URLEncodeInt(DestURL), Stream, false, LKS);
				ST.Position = 0;
				if (!__Global.HTTPSuccess(VAL))
				{
					throw new EElWebDAVClientError(178441, VAL, "HTTP error", VAL);
				}
				if (VAL == 207 && Errors != null)
				{
					var RES = new TElWebDAVMultistatusResponse();
					RES.LoadFromStream(ST);
					try
					{
						for (var I = 0; I <= RES.Count - 1; I++)
						{
							var ST2 = new TElWebDAVErrorResponse(RES[I]);
							Errors.Add(ST2);
						}
					}
					finally
					{
						Object TempVar_0 = RES;
						SBUtils.__Global.FreeAndNil(ref TempVar_0);
						RES = (TElWebDAVMultistatusResponse)(TempVar_0);
					}
				}
			}
			finally
			{
				this.FHTTPSWebDAVClient.RequestParameters.ContentRangeStart = -1;
				this.FHTTPSWebDAVClient.RequestParameters.ContentRangeEnd = -1;
				Object TempVar_1 = ST;
				SBUtils.__Global.FreeAndNil(ref TempVar_1);
				ST = (MemoryStream)(TempVar_1);
				LKS = "";
			}
		}

		public void Upload(Stream Stream, TElWebDAVStorageObject Dest, Int64 RestartFrom=-1, TElWebDAVErrorList Errors=null)
		{
			if (Dest.Collection)
			{
				throw new EElWebDAVClientError(178434, "Document object or URL is expected as a parameter");
			}
			this.Upload(Stream, Dest.FullURL, RestartFrom, Dest.Locks, Errors);
		}

		/// <summary>
		/// Explicit locks take precedence over the object's own lock list.
		/// </summary>
		public void UploadDynamic(TElWebDAVStorageObject Dest, TElWebDAVLockList Locks=null, TElWebDAVErrorList Errors=null)
		{
			if (Locks != null)
			{
				this.UploadDynamic(Dest.FullURL, Locks, Errors);
			}
			else
			{
				this.UploadDynamic(Dest.FullURL, Dest.Locks, Errors);
			}
		}

		/// <summary>
		/// Passes a content length of -1 to the overload below.
		/// </summary>
		public void UploadDynamic(String DestURL, TElWebDAVLockList Locks=null, TElWebDAVErrorList Errors=null)
		{
			this.UploadDynamic(DestURL, -1, Locks, Errors);
		}

		/// <summary>
		/// PUT whose body is not passed as a stream; the OnDynamicDataNeeded handler is attached to
		/// the HTTP client only for this call. The base TElHTTPSClient Put has no lock parameter,
		/// so the If header is added as a custom header instead. The finally block clears all
		/// custom headers on the HTTP client, including any the caller had set, and detaches the
		/// handler.
		/// </summary>
		public void UploadDynamic(String DestURL, Int64 ContentLength, TElWebDAVLockList Locks=null, TElWebDAVErrorList Errors=null)
		{
			SBUtils.__Global.CheckLicenseKey(5);
			if (!SBUtils.__Global.SwSPackageIncluded(17) && !SBUtils.__Global.SwSPackageIncluded(18))
			{
				throw new EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			}
			if (1u - SBUtils.__Global.GetTimeLen() != 0u)
			{
				__Global.TickCounter();
			}
			if (this.FHTTPSWebDAVClient == null)
			{
				throw new EElWebDAVClientError(178435, "You must set HTTPSWebDAVClient property first");
			}
			String LKS;
			if (Locks != null)
			{
				LKS = Locks.ToIfHeader;
			}
			else
			{
				LKS = SBStrUtils.__Global.EmptyString;
			}
			var ST = new MemoryStream();
			try
			{
				if (!SBStrUtils.__Global.StringIsEmpty(LKS))
				{
					// Added inside the try block so the Clear in the finally block removes it
					// again.
					this.FHTTPSWebDAVClient.RequestParameters.CustomHeaders.Add("If: " + LKS);
				}
				this.FHTTPSWebDAVClient.OutputStream = ((Stream)(ST));
				this.FHTTPSWebDAVClient.OnDynamicDataNeeded += this.FOnDynamicDataNeeded;
				// The cast selects the base class's Put overload that takes only a URL and a
				// content length.
				var VAL = (this.FHTTPSWebDAVClient as TElHTTPSClient).Put(this.URLEncodeInt(DestURL), ContentLength);
				ST.Position = 0;
				if (!__Global.HTTPSuccess(VAL))
				{
					throw new EElWebDAVClientError(178441, VAL, "HTTP error", VAL);
				}
				if (VAL == 207 && Errors != null)
				{
					var RES = new TElWebDAVMultistatusResponse();
					RES.LoadFromStream(ST);
					try
					{
						for (var I = 0; I <= RES.Count - 1; I++)
						{
							var ST2 = new TElWebDAVErrorResponse(RES[I]);
							Errors.Add(ST2);
						}
					}
					finally
					{
						Object TempVar_0 = RES;
						SBUtils.__Global.FreeAndNil(ref TempVar_0);
						RES = (TElWebDAVMultistatusResponse)(TempVar_0);
					}
				}
			}
			finally
			{
				this.FHTTPSWebDAVClient.RequestParameters.CustomHeaders.Clear();
				this.FHTTPSWebDAVClient.OnDynamicDataNeeded -= this.FOnDynamicDataNeeded;
				Object TempVar_1 = ST;
				SBUtils.__Global.FreeAndNil(ref TempVar_1);
				ST = (MemoryStream)(TempVar_1);
				SBUtils.__Global.ReleaseString(ref LKS);
			}
		}

		public void UploadDynamic(TElWebDAVStorageObject Dest, Int64 ContentLength, TElWebDAVLockList Locks=null, TElWebDAVErrorList Errors=null)
		{
			if (Locks != null)
			{
				this.UploadDynamic(Dest.FullURL, ContentLength, Locks, Errors);
			}
			else
			{
				this.UploadDynamic(Dest.FullURL, ContentLength, Dest.Locks, Errors);
			}
		}

		/// <summary>
		/// GET with no output stream; the handler attached from OnData is the only receiver and is
		/// detached once the request ends. The If header for the locks is sent as a custom header,
		/// and all custom headers are cleared afterwards.
		/// </summary>
		public void DownloadDynamic(String URL, TElWebDAVLockList Locks=null)
		{
			SBUtils.__Global.CheckLicenseKey(5);
			if (!SBUtils.__Global.SwSPackageIncluded(17) && !SBUtils.__Global.SwSPackageIncluded(18))
			{
				throw new EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			}
			if (1u - SBUtils.__Global.GetTimeLen() != 0u)
			{
				__Global.TickCounter();
			}
			if (this.FHTTPSWebDAVClient == null)
			{
				throw new EElWebDAVClientError(178435, "You must set HTTPSWebDAVClient property first");
			}
			String LKS;
			if (Locks != null)
			{
				LKS = Locks.ToIfHeader;
			}
			else
			{
				LKS = SBStrUtils.__Global.EmptyString;
			}
			try
			{
				// A null OutputStream means no stream receives the body in this method.
				this.FHTTPSWebDAVClient.OutputStream = null;
				this.FHTTPSWebDAVClient.OnData += this.FOnData;
				if (!SBStrUtils.__Global.StringIsEmpty(LKS))
				{
					this.FHTTPSWebDAVClient.RequestParameters.CustomHeaders.Add("If: " + LKS);
				}
				var VAL = this.FHTTPSWebDAVClient.Get(this.URLEncodeInt(URL));
				if (!__Global.HTTPSuccess(VAL))
				{
					throw new EElWebDAVClientError(178441, VAL, "HTTP error", VAL);
				}
			}
			finally
			{
				this.FHTTPSWebDAVClient.RequestParameters.CustomHeaders.Clear();
				this.FHTTPSWebDAVClient.OnData -= this.FOnData;
				SBUtils.__Global.ReleaseString(ref LKS);
			}
		}

		public void DownloadDynamic(TElWebDAVStorageObject Obj, TElWebDAVLockList Locks=null)
		{
			if (Locks != null)
			{
				this.DownloadDynamic(Obj.FullURL, Locks);
			}
			else
			{
				this.DownloadDynamic(Obj.FullURL, Obj.Locks);
			}
		}

		/// <summary>
		/// Downloads URL into a local file. Overwrite true uses FileMode.Create, which truncates an
		/// existing file; false uses FileMode.CreateNew, which throws IOException when the file
		/// already exists. The file is opened without sharing and closed in the finally block even
		/// when the request fails, so a failed download can leave a partial or empty file behind.
		/// </summary>
		public void Download(String URL, String FilePath, Boolean Overwrite=true)
		{
			SBUtils.__Global.CheckLicenseKey(5);
			if (!SBUtils.__Global.SwSPackageIncluded(17) && !SBUtils.__Global.SwSPackageIncluded(18))
			{
				throw new EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			}
			if (1u - SBUtils.__Global.GetTimeLen() != 0u)
			{
				__Global.TickCounter();
			}
			if (this.FHTTPSWebDAVClient == null)
			{
				throw new EElWebDAVClientError(178435, "You must set HTTPSWebDAVClient property first");
			}
			FileStream FSTR = null;
			try
			{
				if (Overwrite)
				{
					FSTR = new FileStream(FilePath, FileMode.Create, FileAccess.Write, FileShare.None);
				}
				else
				{
					FSTR = new FileStream(FilePath, FileMode.CreateNew, FileAccess.Write, FileShare.None);
				}
				this.FHTTPSWebDAVClient.OutputStream = (Stream)(FSTR);
				var VAL = this.FHTTPSWebDAVClient.Get(this.URLEncodeInt(URL));
				if (!__Global.HTTPSuccess(VAL))
				{
					throw new EElWebDAVClientError(178441, VAL, "HTTP error", VAL);
				}
			}
			finally
			{
				if (FSTR != null)
				{
					FSTR.Close();
				}
				Object TempVar_0 = FSTR;
				SBUtils.__Global.FreeAndNil(ref TempVar_0);
				FSTR = (FileStream)(TempVar_0);
			}
		}

		public void Download(TElWebDAVStorageObject Obj, String FilePath, Boolean Overwrite=true)
		{
			if (Obj.Collection)
			{
				throw new EElWebDAVClientError(178434, "Document object or URL is expected as a parameter");
			}
			this.Download(Obj.FullURL, FilePath, Overwrite);
		}

		public void Download(String URL, Stream Stream, Int32 Count, Int64 RestartFrom=-1)
		{
			this.Download(URL, Stream, Count, RestartFrom, null);
		}

		public void Download(TElWebDAVStorageObject Obj, Stream Stream, Int32 Count, Int64 RestartFrom=-1)
		{
			if (Obj.Collection)
			{
				throw new EElWebDAVClientError(178434, "Document object or URL is expected as a parameter");
			}
			this.Download(Obj.FullURL, Stream, Count, RestartFrom, null);
		}

		/// <summary>
		/// Downloads into the caller's stream, which stays open and belongs to the caller. With
		/// RestartFrom set, a Range header is added: RestartFrom 200 and Count 100 ask for bytes
		/// 200-299, while Count 0 or less asks for 'bytes=200-', the rest of the resource. Count is
		/// ignored when RestartFrom is -1.
		/// </summary>
		public void Download(String URL, Stream Stream, Int32 Count, Int64 RestartFrom, TElWebDAVLockList Locks)
		{
			SBUtils.__Global.CheckLicenseKey(5);
			if (!SBUtils.__Global.SwSPackageIncluded(17) && !SBUtils.__Global.SwSPackageIncluded(18))
			{
				throw new EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			}
			if (1u - SBUtils.__Global.GetTimeLen() != 0u)
			{
				__Global.TickCounter();
			}
			if (this.FHTTPSWebDAVClient == null)
			{
				throw new EElWebDAVClientError(178435, "You must set HTTPSWebDAVClient property first");
			}
			String LKS;
			if (Locks != null)
			{
				LKS = Locks.ToIfHeader;
			}
			else
			{
				LKS = SBStrUtils.__Global.EmptyString;
			}
			if (RestartFrom > -1)
			{
				if (Count > 0)
				{
					this.FHTTPSWebDAVClient.RequestParameters.CustomHeaders.Add("Range: bytes=" + SBStrUtils.__Global.IntToStr(RestartFrom) + "-" + SBStrUtils.__Global.IntToStr(RestartFrom + Count - 1));
				}
				else
				{
					this.FHTTPSWebDAVClient.RequestParameters.CustomHeaders.Add("Range: bytes=" + SBStrUtils.__Global.IntToStr(RestartFrom) + "-");
				}
			}
			try
			{
				this.FHTTPSWebDAVClient.OutputStream = Stream;
				if (!SBStrUtils.__Global.StringIsEmpty(LKS))
				{
					this.FHTTPSWebDAVClient.RequestParameters.CustomHeaders.Add("If: " + LKS);
				}
				var VAL = this.FHTTPSWebDAVClient.Get(this.URLEncodeInt(URL));
				if (!__Global.HTTPSuccess(VAL))
				{
					throw new EElWebDAVClientError(178441, VAL, "HTTP error", VAL);
				}
			}
			finally
			{
				// Clears every custom header, Range and If alike, so neither is sent with the next
				// request.
				this.FHTTPSWebDAVClient.RequestParameters.CustomHeaders.Clear();
				SBUtils.__Global.ReleaseString(ref LKS);
			}
		}

		public void Download(TElWebDAVStorageObject Obj, Stream Stream, Int32 Count, Int64 RestartFrom, TElWebDAVLockList Locks)
		{
			if (Obj.Collection)
			{
				throw new EElWebDAVClientError(178434, "Document object or URL is expected as a parameter");
			}
			this.Download(Obj.FullURL, Stream, Count, RestartFrom, Locks);
		}

		/// <summary>
		/// Overwrite mode with no restart offset.
		/// </summary>
		public void DownloadFile(String URL, String LocalFileName)
		{
			this.DownloadFile(URL, LocalFileName, TSBFileTransferMode.ftmOverwrite);
		}

		public void DownloadFile(String URL, String LocalFileName, TSBFileTransferMode Mode)
		{
			this.DownloadFile(URL, LocalFileName, Mode, -1);
		}

		/// <summary>
		/// Opens the local file through the current file system adapter according to Mode and hands
		/// the stream to DownloadStream. ftmSkip returns at once when the local file exists; append
		/// and resume reopen an existing file, while every other case, including those two modes on
		/// a missing file, opens it as a new one. For resume, a RestartFrom beyond the local file's
		/// size throws before any request. The stream is closed and freed after the download
		/// whatever its outcome.
		/// </summary>
		public void DownloadFile(String URL, String LocalFileName, TSBFileTransferMode Mode, Int64 RestartFrom)
		{
			Stream Strm = null;
			var FSAdapter = this.CurrentFSAdapter();
			if (Mode == TSBFileTransferMode.ftmSkip && FSAdapter.FileExists(LocalFileName))
			{
				return;
			}
			Int32 FSAError;
			if ((Mode != TSBFileTransferMode.ftmAppendToEnd &&
			     Mode != TSBFileTransferMode.ftmResume) || !FSAdapter.FileExists(LocalFileName))
			{
				FSAError = FSAdapter.GetFileStream(LocalFileName, 4u, TSBFileShareMode.smShareRead, ref Strm);
				if (FSAError != 0)
				{
					SBCustomFSAdapter.__Global.RaiseVFSAdapterError(FSAError, LocalFileName);
				}
			}
			else if (Mode == TSBFileTransferMode.ftmAppendToEnd)
			{
				FSAError = FSAdapter.GetFileStream(LocalFileName, 10u, TSBFileShareMode.smShareRead, ref Strm);
				if (FSAError != 0)
				{
					SBCustomFSAdapter.__Global.RaiseVFSAdapterError(FSAError, LocalFileName);
				}
			}
			else if (Mode == TSBFileTransferMode.ftmResume)
			{
				FSAError = FSAdapter.GetFileStream(LocalFileName, 10u, TSBFileShareMode.smShareRead, ref Strm);
				if (FSAError != 0)
				{
					SBCustomFSAdapter.__Global.RaiseVFSAdapterError(FSAError, LocalFileName);
				}
				// Example: a local file of 500 bytes with RestartFrom 800 fails here; RestartFrom
				// 300 passes and DownloadStream then writes from byte 300.
				if (RestartFrom != -1 && FSAdapter.FileGetSize(Strm) < RestartFrom)
				{
					Strm.Close();
					Object TempVar_0 = Strm;
					SBUtils.__Global.FreeAndNil(ref TempVar_0);
					Strm = (Stream)(TempVar_0);
					throw new EElWebDAVClientError(178438, "Resume offset %d is too large", (int)(RestartFrom));
				}
			}
			else
			{
				return;
			}
			try
			{
				this.DownloadStream(URL, Strm, Mode, RestartFrom);
			}
			finally
			{
				Strm.Close();
				Object TempVar_1 = Strm;
				SBUtils.__Global.FreeAndNil(ref TempVar_1);
				Strm = (Stream)(TempVar_1);
			}
		}

		public void DownloadStream(String URL, Stream LocalStream, TSBFileTransferMode Mode)
		{
			this.DownloadStream(URL, LocalStream, Mode, -1);
		}

		/// <summary>
		/// Receives URL into LocalStream. Append mode seeks to the end and downloads the whole
		/// resource after the existing content. Resume mode asks the server for the full size and
		/// requests only the missing tail: with a remote size of 1000 and a local stream of 600
		/// bytes, the stream is positioned at 600 and 'Range: bytes=600-999' is sent. RestartFrom
		/// replaces the local length as the start but may not exceed it. Other modes write from the
		/// stream's current position.
		/// </summary>
		public void DownloadStream(String URL, Stream LocalStream, TSBFileTransferMode Mode, Int64 RestartFrom)
		{
			SBUtils.__Global.CheckLicenseKey(5);
			if (!SBUtils.__Global.SwSPackageIncluded(17) && !SBUtils.__Global.SwSPackageIncluded(18))
			{
				throw new EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			}
			if (1u - SBUtils.__Global.GetTimeLen() != 0u)
			{
				__Global.TickCounter();
			}
			if (this.FHTTPSWebDAVClient == null)
			{
				throw new EElWebDAVClientError(178435, "You must set HTTPSWebDAVClient property first");
			}
			Int64 FPos = 0, FSize = 0;
			if (Mode == TSBFileTransferMode.ftmAppendToEnd)
			{
				LocalStream.Seek(0, SeekOrigin.End);
			}
			else if (Mode == TSBFileTransferMode.ftmResume)
			{
				// An extra round trip before the GET: GetFileSize runs a PROPFIND, and a HEAD if
				// that gives no size.
				FSize = this.GetFileSize(URL);
				if (FSize == -1)
				{
					throw new EElWebDAVClientError(178437, "Can not read file size");
				}
				if (RestartFrom != -1)
				{
					FPos = RestartFrom;
				}
				else
				{
					FPos = LocalStream.Length;
				}
				if (FPos > LocalStream.Length)
				{
					throw new EElWebDAVClientError(178438, "Resume offset %d is too large", (int)(FPos));
				}
				if (RestartFrom != -1)
				{
					LocalStream.Seek(RestartFrom, SeekOrigin.Begin);
				}
				else
				{
					LocalStream.Seek(0, SeekOrigin.End);
				}
			}
			this.FHTTPSWebDAVClient.OutputStream = LocalStream;
			// FPos 0 sends no Range header, so resuming an empty stream downloads everything.
			if (Mode == TSBFileTransferMode.ftmResume && FPos > 0)
			{
				this.FHTTPSWebDAVClient.RequestParameters.CustomHeaders.Add("Range: bytes=" + SBStrUtils.__Global.IntToStr(FPos) + "-" + SBStrUtils.__Global.IntToStr(FSize - 1));
			}
			Int32 VAL;
			try
			{
				VAL = this.FHTTPSWebDAVClient.Get(this.URLEncodeInt(URL));
			}
			finally
			{
				// Headers are cleared before the status is checked, so an HTTP error below leaves
				// no Range header behind.
				this.FHTTPSWebDAVClient.RequestParameters.CustomHeaders.Clear();
			}
			if (!__Global.HTTPSuccess(VAL))
			{
				throw new EElWebDAVClientError(178441, VAL, "HTTP error", VAL);
			}
		}

		public void UploadFile(String LocalFileName, String URL, TElWebDAVLockList Locks, TElWebDAVErrorList Errors)
		{
			this.UploadFile(LocalFileName, URL, TSBFileTransferMode.ftmOverwrite, -1, Locks, Errors);
		}

		public void UploadFile(String LocalFileName, String URL, TSBFileTransferMode Mode, TElWebDAVLockList Locks, TElWebDAVErrorList Errors)
		{
			this.UploadFile(LocalFileName, URL, Mode, -1, Locks, Errors);
		}

		/// <summary>
		/// Opens the local file for reading through the current adapter, uploads it with
		/// UploadStream and closes it afterwards, whatever the result.
		/// </summary>
		public void UploadFile(String LocalFileName, String URL, TSBFileTransferMode Mode, Int64 RestartFrom, TElWebDAVLockList Locks, TElWebDAVErrorList Errors)
		{
			Stream Strm = null;
			var FSAdapter = this.CurrentFSAdapter();
			var FSAError = FSAdapter.GetFileStream(LocalFileName, 1u, TSBFileShareMode.smShareRead, ref Strm);
			if (FSAError != 0)
			{
				SBCustomFSAdapter.__Global.RaiseVFSAdapterError(FSAError, LocalFileName);
			}
			try
			{
				this.UploadStream(Strm, URL, Mode, RestartFrom, Locks, Errors);
			}
			finally
			{
				Strm.Close();
				Object TempVar_0 = Strm;
				SBUtils.__Global.FreeAndNil(ref TempVar_0);
				Strm = (Stream)(TempVar_0);
			}
		}

		public void UploadStream(Stream LocalStream, String URL, TSBFileTransferMode Mode, TElWebDAVLockList Locks, TElWebDAVErrorList Errors)
		{
			this.UploadStream(LocalStream, URL, Mode, -1, Locks, Errors);
		}

		/// <summary>
		/// Uploads LocalStream to URL, deciding by Mode how much to send. Skip, append and resume
		/// first ask for the remote size; a failure there counts as no remote file (-1) unless
		/// DefaultExceptionHandler rethrows, and the whole stream is then sent as a plain PUT. Skip
		/// sends nothing when the remote file exists. Append sends the whole stream with a range
		/// placed after the remote data: remote 500 bytes and local 200 bytes give 500-699. Resume
		/// sends only the part past the remote size or past RestartFrom.
		/// </summary>
		public void UploadStream(Stream LocalStream, String URL, TSBFileTransferMode Mode, Int64 RestartFrom, TElWebDAVLockList Locks, TElWebDAVErrorList Errors)
		{
			SBUtils.__Global.CheckLicenseKey(5);
			if (!SBUtils.__Global.SwSPackageIncluded(17) && !SBUtils.__Global.SwSPackageIncluded(18))
			{
				throw new EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			}
			if (1u - SBUtils.__Global.GetTimeLen() != 0u)
			{
				__Global.TickCounter();
			}
			if (this.FHTTPSWebDAVClient == null)
			{
				throw new EElWebDAVClientError(178435, "You must set HTTPSWebDAVClient property first");
			}
			String LKS = null;
			if (Locks != null)
			{
				LKS = Locks.ToIfHeader;
			}
			Int64 RS;
			Boolean ToSend = true;
			Int64 PosStart = 0;
			if (Mode == TSBFileTransferMode.ftmSkip || Mode == TSBFileTransferMode.ftmAppendToEnd || Mode == TSBFileTransferMode.ftmResume)
			{
				try
				{
					RS = this.GetFileSize(URL);
				}
				catch (Exception E)
				{
					if (SBUtils.__Global.DefaultExceptionHandler(E))
					{
						throw;
					}
					RS = -1;
				}
				if (RS != -1)
				{
					if (Mode == TSBFileTransferMode.ftmSkip)
					{
						ToSend = false;
					}
					else if (Mode == TSBFileTransferMode.ftmAppendToEnd)
					{
						PosStart = RS;
						ToSend = true;
					}
					else if (Mode == TSBFileTransferMode.ftmResume)
					{
						// A local stream no longer than the remote file sends nothing.
						ToSend = LocalStream.Length > RS;
						if (RestartFrom == -1)
						{
							PosStart = RS;
						}
						else
						{
							PosStart = RestartFrom;
						}
						// RestartFrom 800 against a remote size of 500 throws here.
						if (PosStart > RS)
						{
							throw new EElWebDAVClientError(178438, "Resume offset %d is too large", (int)(PosStart));
						}
						// PosStart 0 leaves the stream where it is and, below, sends no range.
						if (PosStart != 0)
						{
							LocalStream.Position = PosStart;
						}
					}
				}
			}
			if (!ToSend)
			{
				return;
			}
			// Ranges are only set for a non-zero start; a fresh upload is a plain PUT.
			if (PosStart > 0)
			{
				if (Mode == TSBFileTransferMode.ftmAppendToEnd)
				{
					this.FHTTPSWebDAVClient.RequestParameters.ContentRangeStart = PosStart;
					this.FHTTPSWebDAVClient.RequestParameters.ContentRangeEnd = PosStart + LocalStream.Length - 1;
				}
				else if (Mode == TSBFileTransferMode.ftmResume)
				{
					this.FHTTPSWebDAVClient.RequestParameters.ContentRangeStart = PosStart;
					// Position equals PosStart here, so the range end is Length - 1: remote 300
					// and local 1000 give 300-999.
					this.FHTTPSWebDAVClient.RequestParameters.ContentRangeEnd = PosStart + LocalStream.Length - LocalStream.Position - 1;
				}
			}
			var ST = new MemoryStream();
			try
			{
				this.FHTTPSWebDAVClient.OutputStream = ((Stream)(ST));
				var VAL = this.FHTTPSWebDAVClient.Put(this.URLEncodeInt(URL), LocalStream, false, LKS);
				ST.Position = 0;
				if (!__Global.HTTPSuccess(VAL))
				{
					throw new EElWebDAVClientError(178441, VAL, "HTTP error", VAL);
				}
				if (VAL == 207 && Errors != null)
				{
					var RES = new TElWebDAVMultistatusResponse();
					try
					{
						RES.LoadFromStream(ST);
						for (var I = 0; I <= RES.Count - 1; I++)
						{
							var WDAVError = new TElWebDAVErrorResponse(RES[I]);
							Errors.Add(WDAVError);
						}
					}
					finally
					{
						Object TempVar_0 = RES;
						SBUtils.__Global.FreeAndNil(ref TempVar_0);
						RES = (TElWebDAVMultistatusResponse)(TempVar_0);
					}
				}
			}
			finally
			{
				Object TempVar_1 = ST;
				SBUtils.__Global.FreeAndNil(ref TempVar_1);
				ST = (MemoryStream)(TempVar_1);
				// All range fields, including the full size, are reset so the next request is not
				// sent as a partial one.
				this.FHTTPSWebDAVClient.RequestParameters.ContentRangeStart = -1;
				this.FHTTPSWebDAVClient.RequestParameters.ContentRangeEnd = -1;
				this.FHTTPSWebDAVClient.RequestParameters.ContentRangeFullSize = -1;
				LKS = "";
			}
		}

		/// <summary>
		/// Forwards cancellation to the HTTP client; exceptions go through DefaultExceptionHandler
		/// and are swallowed when it doesn't ask for a rethrow.
		/// </summary>
		public void CancelRequest()
		{
			if (this.FHTTPSWebDAVClient == null)
			{
				throw new EElWebDAVClientError(178435, "You must set HTTPSWebDAVClient property first");
			}
			try
			{
				this.FHTTPSWebDAVClient.CancelRequest();
			}
			catch (Exception E)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(E))
				{
					throw;
				}
			}
		}

		// obtain complete URL from request path
		public String GetFullURL(String URL)
		{
			var P = SBStrUtils.__Global.StringToLower(SBStrUtils.__Global.StringSubstring(URL, 0, 4));
			String Result;
			if (SBStrUtils.__Global.StringEquals(P, "http"))
			{
				Result = URL;
			}
			else
			{
				Result = this.FServerURL + URL;
			}
			SBUtils.__Global.ReleaseString(ref P);
			return Result;
		}

		/// <summary>
		/// Reads DAV:getcontentlength with ReadProperties; a bad status for that property throws,
		/// while an empty or unparsable value gives -1 and triggers a HEAD request through
		/// GetFileSize2 as a fallback. So -1 is returned only when neither lookup produced a size.
		/// </summary>
		public Int64 GetFileSize(String URL)
		{
			if (this.FHTTPSWebDAVClient == null)
			{
				throw new EElWebDAVClientError(178435, "You must set HTTPSWebDAVClient property first");
			}
			TElWebDAVPropertyInfoList InfoList = null;
			Int64 Result = -1;
			InfoList = new TElWebDAVPropertyInfoList();
			try
			{
				InfoList.Add(new TElWebDAVPropertyInfo("DAV:", "getcontentlength", ""));
				this.ReadProperties(URL, InfoList);
				var PInfo = InfoList[0];
				if (!SBWebDAVCommon.__Global.CheckStatusCode(PInfo.Status))
				{
					throw new EElWebDAVClientError(178436, "Status code error: %s", PInfo.Status);
				}
				try
				{
					Result = SBStrUtils.__Global.StrToInt64(PInfo.Value);
				}
				catch (Exception E)
				{
					if (SBUtils.__Global.DefaultExceptionHandler(E))
					{
						throw;
					}
					Result = -1;
				}
			}
			finally
			{
				Object TempVar_0 = InfoList;
				SBUtils.__Global.FreeAndNil(ref TempVar_0);
				InfoList = (TElWebDAVPropertyInfoList)(TempVar_0);
			}
			if (Result == -1)
			{
				Result = this.GetFileSize2(URL);
			}
			return Result;
		}

		public Int64 GetFileSize(TElWebDAVStorageObject Obj)
		{
			return this.GetFileSize(Obj.FullURL);
		}

		/// <summary>
		/// Judges the type from DAV:resourcetype: ReadProperties stores a resourcetype with a
		/// collection child as XML text containing 'collection', which gives ftDirectory, while an
		/// empty resourcetype gives ftRegular. A bad status throws, so ftUnknown is never returned
		/// normally.
		/// </summary>
		public TSBFileType GetResourceType(String URL)
		{
			if (this.FHTTPSWebDAVClient == null)
			{
				throw new EElWebDAVClientError(178435, "You must set HTTPSWebDAVClient property first");
			}
			TElWebDAVPropertyInfoList InfoList = null;
			TSBFileType Result = TSBFileType.ftUnknown;
			InfoList = new TElWebDAVPropertyInfoList();
			try
			{
				InfoList.Add(new TElWebDAVPropertyInfo("DAV:", "resourcetype", ""));
				this.ReadProperties(URL, InfoList);
				var PInfo = InfoList[0];
				if (!SBWebDAVCommon.__Global.CheckStatusCode(PInfo.Status))
				{
					throw new EElWebDAVClientError(178436, "Status code error: %s", PInfo.Status);
				}
				if (SBStrUtils.__Global.StringIndexOf(PInfo.Value, "collection") >= 0)
				{
					Result = TSBFileType.ftDirectory;
				}
				else
				{
					Result = TSBFileType.ftRegular;
				}
			}
			finally
			{
				Object TempVar_0 = InfoList;
				SBUtils.__Global.FreeAndNil(ref TempVar_0);
				InfoList = (TElWebDAVPropertyInfoList)(TempVar_0);
			}
			return Result;
		}

		/// <summary>
		/// A file exists only when the probe answers exactly 200 and the resource type is regular.
		/// Any other probe status gives false without a second request. A 404 from the type lookup
		/// also gives false; other lookup errors propagate.
		/// </summary>
		public Boolean FileExists(String URL)
		{
			if (this.FHTTPSWebDAVClient == null)
			{
				throw new EElWebDAVClientError(178435, "You must set HTTPSWebDAVClient property first");
			}
			Int32 I;
			if (this.FUseOptionsForExistenceCheck)
			{
				I = this.FHTTPSWebDAVClient.Options(this.URLEncodeInt(URL));
			}
			else
			{
				I = this.FHTTPSWebDAVClient.Head(this.URLEncodeInt(URL));
			}
			var J = TSBFileType.ftUnknown;
			if (I == 200)
			{
				// OPTIONS may answer 200 for a missing path too: then PROPFIND's 404 tells there is no file.
				try
				{
					J = this.GetResourceType(URL);
				}
				catch (EElWebDAVClientError E)
				{
					if (E.SupplErrorCode != 404)
					{
						throw;
					}
				}
			}
			return I == 200 && J == TSBFileType.ftRegular;
		}

		/// <summary>
		/// Same check as FileExists, but requires the collection type.
		/// </summary>
		public Boolean DirectoryExists(String URL)
		{
			if (this.FHTTPSWebDAVClient == null)
			{
				throw new EElWebDAVClientError(178435, "You must set HTTPSWebDAVClient property first");
			}
			Int32 I;
			if (this.FUseOptionsForExistenceCheck)
			{
				I = this.FHTTPSWebDAVClient.Options(this.URLEncodeInt(URL));
			}
			else
			{
				I = this.FHTTPSWebDAVClient.Head(this.URLEncodeInt(URL));
			}
			var J = TSBFileType.ftUnknown;
			if (I == 200)
			{
				// OPTIONS may answer 200 for a missing path too: then PROPFIND's 404 tells there is no folder.
				try
				{
					J = this.GetResourceType(URL);
				}
				catch (EElWebDAVClientError E)
				{
					if (E.SupplErrorCode != 404)
					{
						throw;
					}
				}
			}
			return I == 200 && J == TSBFileType.ftDirectory;
		}

		/// <summary>
		/// Requests a lock on URL and returns a new TElWebDAVLock owned by the caller. The owner
		/// defaults to the Owner property. The token is taken from the Lock-Token response header,
		/// or from the XML body when the header is empty. Timeout is passed to the HTTP client as
		/// given, including 0.
		/// </summary>
		public TElWebDAVLock Lock(String URL, String Owner="", TSBWebDAVLockScope Scope=TSBWebDAVLockScope.wlsExclusive, TSBWebDAVDepth Depth=TSBWebDAVDepth.wddInfinity, Int32 Timeout=0)
		{
			if (this.FHTTPSWebDAVClient == null)
			{
				throw new EElWebDAVClientError(178435, "You must set HTTPSWebDAVClient property first");
			}
			String OW;
			if (SBStrUtils.__Global.StringIsEmpty(Owner))
			{
				OW = this.FOwner;
			}
			else
			{
				OW = Owner;
			}
			var ST = new MemoryStream();
			String TK = null;
			TElWebDAVLock Result = null;
			try
			{
				this.FHTTPSWebDAVClient.OutputStream = ((Stream)(ST));
				// The empty second argument is where RefreshLock passes the existing lock's If
				// header, so this is sent as a new lock request.
				var VAL = this.FHTTPSWebDAVClient.Lock(this.URLEncodeInt(URL), "", OW, Scope, Depth, Timeout);
				if (!__Global.HTTPSuccess(VAL))
				{
					throw new EElWebDAVClientError(178441, VAL, "HTTP error", VAL);
				}
				TK = this.FHTTPSWebDAVClient.GetHeaderByName(this.FHTTPSWebDAVClient.ResponseHeaders, "Lock-Token");
				if (SBStrUtils.__Global.StringIsEmpty(TK))
				{
					ST.Position = 0;
					// The body holds the lock response XML; it is rewound before ReadTokenFromXML
					// reads it.
					TK = TElWebDAVLock.ReadTokenFromXML(ST);
				}
				Result = new TElWebDAVLock(URL, OW, Scope, Depth, Timeout, TK);
			}
			finally
			{
				Object TempVar_0 = ST;
				SBUtils.__Global.FreeAndNil(ref TempVar_0);
				ST = (MemoryStream)(TempVar_0);
				OW = "";
				TK = "";
			}
			return Result;
		}

		/// <summary>
		/// Returns null without any request when the object advertises neither exclusive nor shared
		/// locking.
		/// </summary>
		public TElWebDAVLock Lock(TElWebDAVStorageObject Obj, String Owner="", TSBWebDAVLockScope Scope=TSBWebDAVLockScope.wlsExclusive, TSBWebDAVDepth Depth=TSBWebDAVDepth.wddInfinity, Int32 Timeout=0)
		{
			if (!Obj.SupportsExclusiveLock && !Obj.SupportsSharedLock)
			{
				TElWebDAVLock Result = null;
				return Result;
			}
			return this.Lock(Obj.FullURL, Owner, Scope, Depth, Timeout);
		}

		public void Unlock(String URL, TElWebDAVLock Lock)
		{
			this.Unlock(URL, Lock, null);
		}

		/// <summary>
		/// Sends UNLOCK with the token from Lock.ToString(). A 204 answer also marks the local lock
		/// object as released; a 207 fills Errors first, and then the status check decides whether
		/// to throw.
		/// </summary>
		public void Unlock(String URL, TElWebDAVLock Lock, TElWebDAVErrorList Errors)
		{
			if (this.FHTTPSWebDAVClient == null)
			{
				throw new EElWebDAVClientError(178435, "You must set HTTPSWebDAVClient property first");
			}
			var ST = new MemoryStream();
			try
			{
				this.FHTTPSWebDAVClient.OutputStream = ((Stream)(ST));
				var VAL = this.FHTTPSWebDAVClient.Unlock(this.URLEncodeInt(URL), Lock.ToString());
				ST.Position = 0;
				if ((VAL == 207) && Errors != null)
				{
					var RES = new TElWebDAVMultistatusResponse();
					RES.LoadFromStream(ST);
					try
					{
						for (var I = 0; I <= RES.Count - 1; I++)
						{
							var ST2 = new TElWebDAVErrorResponse(RES[I]);
							Errors.Add(ST2);
						}
					}
					finally
					{
						Object TempVar_0 = RES;
						SBUtils.__Global.FreeAndNil(ref TempVar_0);
						RES = (TElWebDAVMultistatusResponse)(TempVar_0);
					}
				}
				else if (VAL == 204)
				{
					Lock.Unlock();
				}
				if (!__Global.HTTPSuccess(VAL))
				{
					throw new EElWebDAVClientError(178441, VAL, "HTTP error", VAL);
				}
			}
			finally
			{
				Object TempVar_1 = ST;
				SBUtils.__Global.FreeAndNil(ref TempVar_1);
				ST = (MemoryStream)(TempVar_1);
			}
		}

		/// <summary>
		/// Refreshes an existing lock by sending LOCK with the lock's If header and no owner;
		/// scope, depth and timeout are fixed arguments here. The response body is discarded.
		/// </summary>
		public void RefreshLock(String URL, TElWebDAVLock Lock)
		{
			if (this.FHTTPSWebDAVClient == null)
			{
				throw new EElWebDAVClientError(178435, "You must set HTTPSWebDAVClient property first");
			}
			var ST = new MemoryStream();
			try
			{
				this.FHTTPSWebDAVClient.OutputStream = ((Stream)(ST));
				var VAL = this.FHTTPSWebDAVClient.Lock(this.URLEncodeInt(URL), Lock.ToIfHeader, "", TSBWebDAVLockScope.wlsExclusive, TSBWebDAVDepth.wddInfinity, 0);
				if (!__Global.HTTPSuccess(VAL))
				{
					throw new EElWebDAVClientError(178441, VAL, "HTTP error", VAL);
				}
			}
			finally
			{
				Object TempVar_0 = ST;
				SBUtils.__Global.FreeAndNil(ref TempVar_0);
				ST = (MemoryStream)(TempVar_0);
			}
		}

		/// <summary>
		/// Reads DAV:principal-collection-set and appends its hrefs to URLs as the server gave
		/// them, without making them absolute.
		/// </summary>
		public void PrincipalCollectionSet(String URL, TElStringList URLs)
		{
			if (this.FHTTPSWebDAVClient == null)
			{
				throw new EElWebDAVClientError(178435, "You must set HTTPSWebDAVClient property first");
			}
			var Ls = new TElWebDAVPropertyInfoList();
			try
			{
				Ls.Add(new TElWebDAVPropertyInfo("DAV:", "principal-collection-set", ""));
				this.ReadProperties(URL, Ls);
				var L = Ls[0];
				if (!SBWebDAVCommon.__Global.CheckStatusCode(L.Status))
				{
					throw new EElWebDAVClientError(178436, "Status code error: %s", L.Status);
				}
				for (var I = 0; I <= L.Hrefs.Count - 1; I++)
				{
					URLs.Add(L.Hrefs[I]);
				}
			}
			finally
			{
				Object TempVar_0 = Ls;
				SBUtils.__Global.FreeAndNil(ref TempVar_0);
				Ls = (TElWebDAVPropertyInfoList)(TempVar_0);
			}
		}

		/// <summary>
		/// PROPFINDs URL at the given depth for six DAV and two CardDAV principal properties and
		/// builds one TElWebDAVPrincipal per response. Responses that fail to parse are freed; the
		/// rest are appended to List, which owns them afterwards.
		/// </summary>
		public void ListPrincipals(String URL, TElWebDAVPrincipalList List, TSBWebDAVDepth Depth)
		{
			if (this.FHTTPSWebDAVClient == null)
			{
				throw new EElWebDAVClientError(178435, "You must set HTTPSWebDAVClient property first");
			}
			var ST = new MemoryStream();
			var RES = new TElWebDAVMultistatusResponse();
			TElWebDAVPropertyInfoList InfoList = null;
			try
			{
				InfoList = new TElWebDAVPropertyInfoList();
				InfoList.Add(new TElWebDAVPropertyInfo("DAV:", "displayname", ""));
				InfoList.Add(new TElWebDAVPropertyInfo("DAV:", "resourcetype", ""));
				InfoList.Add(new TElWebDAVPropertyInfo("DAV:", "alternate-URI-set", ""));
				InfoList.Add(new TElWebDAVPropertyInfo("DAV:", "principal-URL", ""));
				InfoList.Add(new TElWebDAVPropertyInfo("DAV:", "group-member-set", ""));
				InfoList.Add(new TElWebDAVPropertyInfo("DAV:", "group-membership", ""));
				InfoList.Add(new TElWebDAVPropertyInfo("urn:ietf:params:xml:ns:carddav", "principal-address", ""));
				InfoList.Add(new TElWebDAVPropertyInfo("urn:ietf:params:xml:ns:carddav", "addressbook-home-set", ""));
				this.FHTTPSWebDAVClient.OutputStream = ((Stream)(ST));
				var VAL = this.FHTTPSWebDAVClient.PropFind(this.URLEncodeInt(URL), InfoList, false, Depth);
				if (!__Global.HTTPSuccess(VAL))
				{
					throw new EElWebDAVClientError(178441, VAL, "HTTP error", VAL);
				}
				ST.Position = 0;
				RES.LoadFromStream(ST);
				for (var I = 0; I <= RES.Count - 1; I++)
				{
					var P = new TElWebDAVPrincipal();
					if (!P.ReadFromXML(RES[I]))
					{
						Object TempVar_0 = P;
						SBUtils.__Global.FreeAndNil(ref TempVar_0);
						P = (TElWebDAVPrincipal)(TempVar_0);
					}
					else
					{
						List.Add(P);
					}
				}
			}
			finally
			{
				Object TempVar_1 = ST;
				SBUtils.__Global.FreeAndNil(ref TempVar_1);
				ST = (MemoryStream)(TempVar_1);
				Object TempVar_2 = RES;
				SBUtils.__Global.FreeAndNil(ref TempVar_2);
				RES = (TElWebDAVMultistatusResponse)(TempVar_2);
				Object TempVar_3 = InfoList;
				SBUtils.__Global.FreeAndNil(ref TempVar_3);
				InfoList = (TElWebDAVPropertyInfoList)(TempVar_3);
			}
		}

		/// <summary>
		/// Starts walking an ACL principal-prop-set REPORT. The whole multistatus is parsed once;
		/// the first response updates Properties and the rest are handed out by
		/// AclPrincipalPropSetNext. Ctx receives a context owning the parsed response, with cursor
		/// P at 1 because response 0 is consumed here, and AclPrincipalPropSetClose frees it. Only
		/// an exact 207 is accepted; an empty result returns false and leaves Ctx untouched.
		/// </summary>
		public Boolean AclPrincipalPropSetFirst(ref Object Ctx, String URL, TElWebDAVPropertyInfoList Properties)
		{
			if (this.FHTTPSWebDAVClient == null)
			{
				throw new EElWebDAVClientError(178435, "You must set HTTPSWebDAVClient property first");
			}
			var ST = new MemoryStream();
			var RES = new TElWebDAVMultistatusResponse();
			String STAT = null;
			Boolean Result = false;
			try
			{
				this.FHTTPSWebDAVClient.OutputStream = ((Stream)(ST));
				var VAL = this.FHTTPSWebDAVClient.AclPrincipalPropSetReport(this.URLEncodeInt(URL), Properties);
				if (VAL != 207)
				{
					throw new EElWebDAVClientError(178441, VAL, "HTTP error", VAL);
				}
				ST.Position = 0;
				RES.LoadFromStream(ST);
				if (RES.Count == 0)
				{
					return Result;
				}
				var Context = new TElCardDavReportContext();
				// The context takes over RES; this method's finally block frees only ST.
				Context.Resp = RES;
				Context.P = 1;
				Ctx = Context;
				for (var BLN = RES[0].FirstChild; BLN != null; BLN = BLN.NextSibling)
				{
					if (BLN.LocalName == "propstat")
					{
						var ELN = SBXMLUtils.__Global.FindChildElementByLocalName(BLN as TElXMLDOMElement, "status");
						if (ELN == null)
						{
							throw new EElWebDAVClientError(178177, "Invalid XML structure");
						}
						STAT = ELN.TextContent;
						ELN = SBXMLUtils.__Global.FindChildElementByLocalName(BLN as TElXMLDOMElement, "prop");
						if (ELN == null)
						{
							throw new EElWebDAVClientError(178177, "Invalid XML structure");
						}
						for (var BLN2 = ELN.FirstChild; BLN2 != null; BLN2 = BLN2.NextSibling)
						{
							var PInfo = Properties.Find(BLN2.NamespaceURI, BLN2.LocalName);
							if (PInfo != null)
							{
								PInfo.Status = STAT;
								PInfo.Value = (BLN2 as TElXMLDOMElement).TextContent;
								var ELN2 = SBXMLUtils.__Global.FindChildElementByLocalName(BLN2 as TElXMLDOMElement, "href");
								if (ELN2 != null)
								{
									__Global.HrefsToList(BLN2 as TElXMLDOMElement, PInfo.Hrefs, true);
								}
							}
						}
					}
				}
				Result = true;
			}
			finally
			{
				Object TempVar_0 = ST;
				SBUtils.__Global.FreeAndNil(ref TempVar_0);
				ST = (MemoryStream)(TempVar_0);
				SBUtils.__Global.ReleaseString(ref STAT);
			}
			return Result;
		}

		/// <summary>
		/// Fills Properties from the next response and advances the cursor; returns false once all
		/// responses are used. Only entries already in Properties are updated, and a value from an
		/// earlier response remains when a later one lacks that property. Example: with 3
		/// responses, First reads 0, Next reads 1 and 2, and the third Next returns false.
		/// </summary>
		public Boolean AclPrincipalPropSetNext(Object Ctx, TElWebDAVPropertyInfoList Properties)
		{
			var Context = Ctx as TElCardDavReportContext;
			Boolean Result = Context.P >= 0 && Context.P < Context.Resp.Count;
			if (!Result)
			{
				return Result;
			}
			var BLN = Context.Resp[Context.P].FirstChild;
			// The cursor moves before the response is parsed, so after an XML structure error the
			// next call continues with the following response.
			Context.P += 1;
			while (BLN != null)
			{
				if (BLN.LocalName == "propstat")
				{
					var ELN = SBXMLUtils.__Global.FindChildElementByLocalName(BLN as TElXMLDOMElement, "status");
					if (ELN == null)
					{
						throw new EElWebDAVClientError(178177, "Invalid XML structure");
					}
					var STAT = ELN.TextContent;
					ELN = SBXMLUtils.__Global.FindChildElementByLocalName(BLN as TElXMLDOMElement, "prop");
					if (ELN == null)
					{
						throw new EElWebDAVClientError(178177, "Invalid XML structure");
					}
					for (var BLN2 = ELN.FirstChild; BLN2 != null; BLN2 = BLN2.NextSibling)
					{
						var PInfo = Properties.Find(BLN2.NamespaceURI, BLN2.LocalName);
						if (PInfo != null)
						{
							PInfo.Status = STAT;
							PInfo.Value = (BLN2 as TElXMLDOMElement).TextContent;
							var ELN2 = SBXMLUtils.__Global.FindChildElementByLocalName(BLN2 as TElXMLDOMElement, "href");
							if (ELN2 != null)
							{
								__Global.HrefsToList(BLN2 as TElXMLDOMElement, PInfo.Hrefs, true);
							}
						}
					}
				}
				BLN = BLN.NextSibling;
			}
			return Result;
		}

		/// <summary>
		/// Frees the parsed response and the context; a null Ctx is ignored.
		/// </summary>
		public void AclPrincipalPropSetClose(Object Ctx)
		{
			if (Ctx != null)
			{
				var Context = Ctx as TElCardDavReportContext;
				Object TempVar_0 = Context.Resp;
				SBUtils.__Global.FreeAndNil(ref TempVar_0);
				Object TempVar_1 = Context;
				SBUtils.__Global.FreeAndNil(ref TempVar_1);
			}
		}

		/// <summary>
		/// Same walking scheme as AclPrincipalPropSetFirst, for a principal-property-search REPORT
		/// matching MatchProperties against Matches. Here the context is created and stored in Ctx
		/// before the empty check, so Ctx is set even when false is returned and
		/// PrincipalPropertySearchClose still releases it.
		/// </summary>
		public Boolean PrincipalPropertySearchFirst(ref Object Ctx, String URL, TElWebDAVPropertyInfoList MatchProperties, TElStringList Matches, TElWebDAVPropertyInfoList Properties, Boolean ApplyToPrincipalCollectionSet)
		{
			if (this.FHTTPSWebDAVClient == null)
			{
				throw new EElWebDAVClientError(178435, "You must set HTTPSWebDAVClient property first");
			}
			var ST = new MemoryStream();
			var RES = new TElWebDAVMultistatusResponse();
			String STAT = null;
			Boolean Result = false;
			try
			{
				this.FHTTPSWebDAVClient.OutputStream = ((Stream)(ST));
				var VAL = this.FHTTPSWebDAVClient.PrincipalPropertySearchReport(this.URLEncodeInt(URL), MatchProperties, Matches, Properties, ApplyToPrincipalCollectionSet);
				if (VAL != 207)
				{
					throw new EElWebDAVClientError(178441, VAL, "HTTP error", VAL);
				}
				ST.Position = 0;
				RES.LoadFromStream(ST);
				var Context = new TElCardDavReportContext();
				Context.Resp = RES;
				Context.P = 1;
				Ctx = Context;
				if (RES.Count == 0)
				{
					return Result;
				}
				for (var BLN = RES[0].FirstChild; BLN != null; BLN = BLN.NextSibling)
				{
					if (BLN.LocalName == "propstat")
					{
						var ELN = SBXMLUtils.__Global.FindChildElementByLocalName(BLN as TElXMLDOMElement, "status");
						if (ELN == null)
						{
							throw new EElWebDAVClientError(178177, "Invalid XML structure");
						}
						STAT = ELN.TextContent;
						ELN = SBXMLUtils.__Global.FindChildElementByLocalName(BLN as TElXMLDOMElement, "prop");
						if (ELN == null)
						{
							throw new EElWebDAVClientError(178177, "Invalid XML structure");
						}
						for (var BLN2 = ELN.FirstChild; BLN2 != null; BLN2 = BLN2.NextSibling)
						{
							var PInfo = Properties.Find(BLN2.NamespaceURI, BLN2.LocalName);
							if (PInfo != null)
							{
								PInfo.Status = STAT;
								PInfo.Value = (BLN2 as TElXMLDOMElement).TextContent;
								var ELN2 = SBXMLUtils.__Global.FindChildElementByLocalName(BLN2 as TElXMLDOMElement, "href");
								if (ELN2 != null)
								{
									__Global.HrefsToList(BLN2 as TElXMLDOMElement, PInfo.Hrefs, true);
								}
							}
						}
					}
				}
				Result = true;
			}
			finally
			{
				Object TempVar_0 = ST;
				SBUtils.__Global.FreeAndNil(ref TempVar_0);
				ST = (MemoryStream)(TempVar_0);
				SBUtils.__Global.ReleaseString(ref STAT);
			}
			return Result;
		}

		/// <summary>
		/// Same as AclPrincipalPropSetNext: P indexes the next unread response.
		/// </summary>
		public Boolean PrincipalPropertySearchNext(Object Ctx, TElWebDAVPropertyInfoList Properties)
		{
			var Context = Ctx as TElCardDavReportContext;
			Boolean Result = Context.P >= 0 && Context.P < Context.Resp.Count;
			if (!Result)
			{
				return Result;
			}
			var BLN = Context.Resp[Context.P].FirstChild;
			Context.P += 1;
			while (BLN != null)
			{
				if (BLN.LocalName == "propstat")
				{
					var ELN = SBXMLUtils.__Global.FindChildElementByLocalName(BLN as TElXMLDOMElement, "status");
					if (ELN == null)
					{
						throw new EElWebDAVClientError(178177, "Invalid XML structure");
					}
					var STAT = ELN.TextContent;
					ELN = SBXMLUtils.__Global.FindChildElementByLocalName(BLN as TElXMLDOMElement, "prop");
					if (ELN == null)
					{
						throw new EElWebDAVClientError(178177, "Invalid XML structure");
					}
					for (var BLN2 = ELN.FirstChild; BLN2 != null; BLN2 = BLN2.NextSibling)
					{
						var PInfo = Properties.Find(BLN2.NamespaceURI, BLN2.LocalName);
						if (PInfo != null)
						{
							PInfo.Status = STAT;
							PInfo.Value = (BLN2 as TElXMLDOMElement).TextContent;
							var ELN2 = SBXMLUtils.__Global.FindChildElementByLocalName(BLN2 as TElXMLDOMElement, "href");
							if (ELN2 != null)
							{
								__Global.HrefsToList(BLN2 as TElXMLDOMElement, PInfo.Hrefs, true);
							}
						}
					}
				}
				BLN = BLN.NextSibling;
			}
			return Result;
		}

		/// <summary>
		/// Releases the response and context that PrincipalPropertySearchFirst stored in Ctx.
		/// </summary>
		public void PrincipalPropertySearchClose(Object Ctx)
		{
			if (Ctx != null)
			{
				var Context = Ctx as TElCardDavReportContext;
				Object TempVar_0 = Context.Resp;
				SBUtils.__Global.FreeAndNil(ref TempVar_0);
				Object TempVar_1 = Context;
				SBUtils.__Global.FreeAndNil(ref TempVar_1);
			}
		}

		/// <summary>
		/// Runs an ACL principal-match REPORT and appends one storage object per parsable response
		/// to Objects, which owns them; only a 207 is accepted.
		/// </summary>
		public void PrincipalMatch(String URL, TElWebDAVPropertyInfo PrincipalProperty, TElWebDAVPropertyInfoList Properties, TElWebDAVObjectList Objects)
		{
			if (this.FHTTPSWebDAVClient == null)
			{
				throw new EElWebDAVClientError(178435, "You must set HTTPSWebDAVClient property first");
			}
			var ST = new MemoryStream();
			var RES = new TElWebDAVMultistatusResponse();
			TElWebDAVStorageObject O = null;
			try
			{
				this.FHTTPSWebDAVClient.OutputStream = ((Stream)(ST));
				var VAL = this.FHTTPSWebDAVClient.AclPrincipalMatchReport(this.URLEncodeInt(URL), PrincipalProperty, Properties);
				if (VAL != 207)
				{
					throw new EElWebDAVClientError(178441, VAL, "HTTP error", VAL);
				}
				ST.Position = 0;
				RES.LoadFromStream(ST);
				for (var I = 0; I <= RES.Count - 1; I++)
				{
					O = new TElWebDAVStorageObject(this, URL, true);
					if (!O.ReadFromXML(RES[I]))
					{
						Object TempVar_0 = O;
						SBUtils.__Global.FreeAndNil(ref TempVar_0);
						O = (TElWebDAVStorageObject)(TempVar_0);
					}
					else
					{
						Objects.Add(O);
					}
				}
			}
			finally
			{
				Object TempVar_1 = ST;
				SBUtils.__Global.FreeAndNil(ref TempVar_1);
				ST = (MemoryStream)(TempVar_1);
			}
		}

		/// <summary>
		/// Lists the properties principals can be searched by. Unlike the multistatus reports, a
		/// 200 answer is required. Each response item needs a DAV:prop whose single child element,
		/// as found by SingleChildElement, names the property, and a DAV:description whose text
		/// becomes the entry's Description; a missing part throws.
		/// </summary>
		public void PrincipalSearchPropertySet(String URL, TElWebDAVPropertyInfoList Properties)
		{
			if (this.FHTTPSWebDAVClient == null)
			{
				throw new EElWebDAVClientError(178435, "You must set HTTPSWebDAVClient property first");
			}
			var ST = new MemoryStream();
			var RES = new TElWebDAVPrincipalSearchPropertySetResponse();
			try
			{
				this.FHTTPSWebDAVClient.OutputStream = ((Stream)(ST));
				var VAL = this.FHTTPSWebDAVClient.PrincipalSearchPropertySetReport(this.URLEncodeInt(URL));
				if (VAL != 200)
				{
					throw new EElWebDAVClientError(178441, VAL, "HTTP error", VAL);
				}
				ST.Position = 0;
				RES.LoadFromStream(ST);
				for (var I = 0; I <= RES.Count - 1; I++)
				{
					var ELN = SBXMLUtils.__Global.FindElementByName((RES[I] as TElXMLDOMElement), "prop", "DAV:");
					if (ELN == null)
					{
						throw new EElWebDAVClientError(178177, "Invalid XML structure");
					}
					ELN = SBWebDAVCommon.__Global.SingleChildElement(ELN);
					if (ELN == null)
					{
						throw new EElWebDAVClientError(178177, "Invalid XML structure");
					}
					var ELN2 = SBXMLUtils.__Global.FindElementByName((RES[I] as TElXMLDOMElement), "description", "DAV:");
					if (ELN2 == null)
					{
						throw new EElWebDAVClientError(178177, "Invalid XML structure");
					}
					var PInfo = new TElWebDAVPropertyInfo(ELN.NamespaceURI, ELN.LocalName, "");
					PInfo.Description = ELN2.TextContent;
					Properties.Add(PInfo);
				}
			}
			finally
			{
				Object TempVar_0 = ST;
				SBUtils.__Global.FreeAndNil(ref TempVar_0);
				ST = (MemoryStream)(TempVar_0);
			}
		}

		/// <summary>
		/// Same as PrincipalCollectionSet, for DAV:inherited-acl-set.
		/// </summary>
		public void InheritedAclSet(String URL, TElStringList URLs)
		{
			if (this.FHTTPSWebDAVClient == null)
			{
				throw new EElWebDAVClientError(178435, "You must set HTTPSWebDAVClient property first");
			}
			var Ls = new TElWebDAVPropertyInfoList();
			try
			{
				Ls.Add(new TElWebDAVPropertyInfo("DAV:", "inherited-acl-set", ""));
				this.ReadProperties(URL, Ls);
				var L = Ls[0];
				if (!SBWebDAVCommon.__Global.CheckStatusCode(L.Status))
				{
					throw new EElWebDAVClientError(178436, "Status code error: %s", L.Status);
				}
				for (var I = 0; I <= L.Hrefs.Count - 1; I++)
				{
					URLs.Add(L.Hrefs[I]);
				}
			}
			finally
			{
				Object TempVar_0 = Ls;
				SBUtils.__Global.FreeAndNil(ref TempVar_0);
				Ls = (TElWebDAVPropertyInfoList)(TempVar_0);
			}
		}

		/// <summary>
		/// The acl-restrictions value, stored by ReadProperties as outer XML, is parsed back into
		/// an element inside a temporary document and loaded into Restrictions; the document is
		/// freed afterwards.
		/// </summary>
		public void AclRestrictions(String URL, TElWebDAVACLRestrictions Restrictions)
		{
			if (this.FHTTPSWebDAVClient == null)
			{
				throw new EElWebDAVClientError(178435, "You must set HTTPSWebDAVClient property first");
			}
			var Ls = new TElWebDAVPropertyInfoList();
			TElWebDAVPropertyInfo L = null;
			TElXMLDOMDocument XD = null;
			TElXMLDOMElement D = null;
			Object TempObj_0 = null;
			try
			{
				Ls.Add(new TElWebDAVPropertyInfo("DAV:", "acl-restrictions", ""));
				this.ReadProperties(URL, Ls);
				L = Ls[0];
				if (!SBWebDAVCommon.__Global.CheckStatusCode(L.Status))
				{
					throw new EElWebDAVClientError(178436, "Status code error: %s", L.Status);
				}
				XD = new TElXMLDOMDocument();
				try
				{
					D = SBXMLUtils.__Global.ParseElementFromXMLString(L.Value, XD);
					Restrictions.LoadFromXML(D);
				}
				finally
				{
					TempObj_0 = (Object)XD;
					SBUtils.__Global.FreeAndNil(ref TempObj_0);
					XD = (TElXMLDOMDocument)TempObj_0;
				}
			}
			finally
			{
				Object TempVar_0 = Ls;
				SBUtils.__Global.FreeAndNil(ref TempVar_0);
				Ls = (TElWebDAVPropertyInfoList)(TempVar_0);
			}
		}

		/// <summary>
		/// Same pattern as AclRestrictions, for DAV:supported-privilege-set.
		/// </summary>
		public void SupportedPrivilegeSet(String URL, TElWebDAVSupportedPrivilegeSet PrivilegeSet)
		{
			if (this.FHTTPSWebDAVClient == null)
			{
				throw new EElWebDAVClientError(178435, "You must set HTTPSWebDAVClient property first");
			}
			var Ls = new TElWebDAVPropertyInfoList();
			TElWebDAVPropertyInfo L = null;
			TElXMLDOMDocument XD = null;
			TElXMLDOMElement D = null;
			Object TempObj_0 = null;
			try
			{
				Ls.Add(new TElWebDAVPropertyInfo("DAV:", "supported-privilege-set", ""));
				this.ReadProperties(URL, Ls);
				L = Ls[0];
				if (!SBWebDAVCommon.__Global.CheckStatusCode(L.Status))
				{
					throw new EElWebDAVClientError(178436, "Status code error: %s", L.Status);
				}
				XD = new TElXMLDOMDocument();
				try
				{
					D = SBXMLUtils.__Global.ParseElementFromXMLString(L.Value, XD);
					PrivilegeSet.LoadFromXML(D);
				}
				finally
				{
					TempObj_0 = (Object)XD;
					SBUtils.__Global.FreeAndNil(ref TempObj_0);
					XD = (TElXMLDOMDocument)TempObj_0;
				}
			}
			finally
			{
				Object TempVar_0 = Ls;
				SBUtils.__Global.FreeAndNil(ref TempVar_0);
				Ls = (TElWebDAVPropertyInfoList)(TempVar_0);
			}
		}

		/// <summary>
		/// Same pattern for DAV:current-user-privilege-set, loaded into a temporary privilege set
		/// whose Value is copied to Privileges; Privileges is written only on success.
		/// </summary>
		public void CurrentUserPrivilegeSet(String URL, ref Int32 Privileges)
		{
			if (this.FHTTPSWebDAVClient == null)
			{
				throw new EElWebDAVClientError(178435, "You must set HTTPSWebDAVClient property first");
			}
			var Ls = new TElWebDAVPropertyInfoList();
			TElWebDAVPropertyInfo L = null;
			TElXMLDOMDocument XD = null;
			TElXMLDOMElement D = null;
			var PS = new TElWebDAVPrivilegeSet();
			Object TempObj_0 = null;
			try
			{
				Ls.Add(new TElWebDAVPropertyInfo("DAV:", "current-user-privilege-set", ""));
				this.ReadProperties(URL, Ls);
				L = Ls[0];
				if (!SBWebDAVCommon.__Global.CheckStatusCode(L.Status))
				{
					throw new EElWebDAVClientError(178436, "Status code error: %s", L.Status);
				}
				XD = new TElXMLDOMDocument();
				try
				{
					D = SBXMLUtils.__Global.ParseElementFromXMLString(L.Value, XD);
					PS.LoadFromXML(D);
					Privileges = PS.Value;
				}
				finally
				{
					TempObj_0 = (Object)XD;
					SBUtils.__Global.FreeAndNil(ref TempObj_0);
					XD = (TElXMLDOMDocument)TempObj_0;
				}
			}
			finally
			{
				TempObj_0 = (Object)PS;
				SBUtils.__Global.FreeAndNil(ref TempObj_0);
				PS = (TElWebDAVPrivilegeSet)TempObj_0;
				TempObj_0 = (Object)Ls;
				SBUtils.__Global.FreeAndNil(ref TempObj_0);
				Ls = (TElWebDAVPropertyInfoList)TempObj_0;
			}
		}

		/// <summary>
		/// Same pattern for DAV:acl, loaded into CurrentAcl.
		/// </summary>
		public void GetAcl(String URL, TElWebDAVACL CurrentAcl)
		{
			if (this.FHTTPSWebDAVClient == null)
			{
				throw new EElWebDAVClientError(178435, "You must set HTTPSWebDAVClient property first");
			}
			var Ls = new TElWebDAVPropertyInfoList();
			TElWebDAVPropertyInfo L = null;
			TElXMLDOMDocument XD = null;
			TElXMLDOMElement D = null;
			Object TempObj_0 = null;
			try
			{
				Ls.Add(new TElWebDAVPropertyInfo("DAV:", "acl", ""));
				this.ReadProperties(URL, Ls);
				L = Ls[0];
				if (!SBWebDAVCommon.__Global.CheckStatusCode(L.Status))
				{
					throw new EElWebDAVClientError(178436, "Status code error: %s", L.Status);
				}
				XD = new TElXMLDOMDocument();
				try
				{
					D = SBXMLUtils.__Global.ParseElementFromXMLString(L.Value, XD);
					CurrentAcl.LoadFromXML(D);
				}
				finally
				{
					TempObj_0 = (Object)XD;
					SBUtils.__Global.FreeAndNil(ref TempObj_0);
					XD = (TElXMLDOMDocument)TempObj_0;
				}
			}
			finally
			{
				Object TempVar_0 = Ls;
				SBUtils.__Global.FreeAndNil(ref TempVar_0);
				Ls = (TElWebDAVPropertyInfoList)(TempVar_0);
			}
		}

		/// <summary>
		/// Sends the ACL method with NewAcl. Protected or inherited entries are rejected before any
		/// request. When the answer is not 200 and has a body, the body is read as a DAV error
		/// element and thrown as a precondition failure naming its namespace and value; a non-200
		/// answer with an empty body raises nothing here.
		/// </summary>
		public void SetAcl(String URL, TElWebDAVACL NewAcl)
		{
			if (this.FHTTPSWebDAVClient == null)
			{
				throw new EElWebDAVClientError(178435, "You must set HTTPSWebDAVClient property first");
			}
			for (var I = 0; I <= NewAcl.Count - 1; I++)
			{
				if (NewAcl[I]._Protected || NewAcl[I]._Inherited)
				{
					throw new EElWebDAVClientError(178440, "Protected and inherited ACEs can't be used in ACL change request");
				}
			}
			var ST = new MemoryStream();
			var Err = new TElWebDAVError();
			try
			{
				this.FHTTPSWebDAVClient.OutputStream = (Stream)ST;
				var VAL = this.FHTTPSWebDAVClient.Acl(this.URLEncodeInt(URL), NewAcl);
				if (VAL != 200 && ST.Length > 0)
				{
					var XD = new TElXMLDOMDocument();
					try
					{
						ST.Position = 0;
						XD.LoadFromStream((Stream)(ST));
						Err.LoadFromXML(XD.DocumentElement);
					}
					finally
					{
						Object TempVar_0 = XD;
						SBUtils.__Global.FreeAndNil(ref TempVar_0);
						XD = (TElXMLDOMDocument)(TempVar_0);
					}
					throw new EElWebDAVClientError(178439, "Precondition failed: %s: %s", Err.NS, Err.Value);
				}
			}
			finally
			{
				Object TempVar_1 = Err;
				SBUtils.__Global.FreeAndNil(ref TempVar_1);
				Err = (TElWebDAVError)(TempVar_1);
				Object TempVar_2 = ST;
				SBUtils.__Global.FreeAndNil(ref TempVar_2);
				ST = (MemoryStream)(TempVar_2);
			}
		}

		/// <summary>
		/// Creates an address book by extended MKCOL carrying display name, description and
		/// language. A non-success status throws; when the server also sends a body, the status
		/// inside mkcol-response/propstat must pass CheckStatusCode, otherwise a client error with
		/// the status text is thrown.
		/// </summary>
		public void CreateAddressBook(String URL, String DisplayName, String Description, String Lang, TElWebDAVLockList Locks=null)
		{
			if (this.FHTTPSWebDAVClient == null)
			{
				throw new EElWebDAVClientError(178435, "You must set HTTPSWebDAVClient property first");
			}
			String LKS = null;
			if (Locks != null)
			{
				LKS = Locks.ToIfHeader;
			}
			var ST = new MemoryStream();
			try
			{
				this.FHTTPSWebDAVClient.OutputStream = ((Stream)(ST));
				var VAL = this.FHTTPSWebDAVClient.MkColEx(this.URLEncodeInt(URL), DisplayName, Description, Lang, LKS);
				if (!__Global.HTTPSuccess(VAL))
				{
					throw new EElWebDAVClientError(178441, VAL, "HTTP error", VAL);
				}
				// Body parsing only happens when the server sent one; an empty successful answer
				// is accepted as is.
				if (ST.Length > 0)
				{
					var D = new TElXMLDOMDocument();
					try
					{
						ST.Position = 0;
						D.LoadFromStream((Stream)(ST));
						var ELN = SBXMLUtils.__Global.FindElementByName(D.DocumentElement, "mkcol-response", "DAV:");
						if (ELN == null)
						{
							throw new EElWebDAVClientError(178177, "Invalid XML structure");
						}
						ELN = SBXMLUtils.__Global.FindElementByName(ELN, "propstat", "DAV:");
						if (ELN == null)
						{
							throw new EElWebDAVClientError(178177, "Invalid XML structure");
						}
						ELN = SBXMLUtils.__Global.FindElementByName(ELN, "status", "DAV:");
						if (ELN == null)
						{
							throw new EElWebDAVClientError(178177, "Invalid XML structure");
						}
						if (!SBWebDAVCommon.__Global.CheckStatusCode(ELN.TextContent))
						{
							throw new EElWebDAVClientError(178441, 0, "HTTP error: " + ELN.TextContent);
						}
					}
					finally
					{
						Object TempVar_0 = D;
						SBUtils.__Global.FreeAndNil(ref TempVar_0);
						D = (TElXMLDOMDocument)(TempVar_0);
					}
				}
			}
			finally
			{
				Object TempVar_1 = ST;
				SBUtils.__Global.FreeAndNil(ref TempVar_1);
				ST = (MemoryStream)(TempVar_1);
				SBUtils.__Global.ReleaseString(ref LKS);
			}
		}

		public void CreateAddressBook(TElWebDAVStorageObject Parent, String Name, String DisplayName, String Description, String Lang)
		{
			if (!Parent.Collection)
			{
				throw new EElWebDAVClientError(178433, "Collection object or URL is expected as a parameter");
			}
			this.CreateAddressBook(Parent.FullURL + Name, DisplayName, Description, Lang, Parent.Locks);
		}

		/// <summary>
		/// Language defaults to 'en'.
		/// </summary>
		public void CreateAddressBook(String URL, String DisplayName, String Description, TElWebDAVLockList Locks=null)
		{
			this.CreateAddressBook(URL, DisplayName, Description, "en", Locks);
		}

		public void CreateAddressBook(TElWebDAVStorageObject Parent, String Name, String DisplayName, String Description)
		{
			this.CreateAddressBook(Parent, Name, DisplayName, Description, "en");
		}

		/// <summary>
		/// PUTs a vCard with conditional headers. An empty ETag sends 'If-None-Match: *', so the
		/// PUT only creates a card that doesn't exist yet; a known ETag sends If-Match so only that
		/// version is replaced. On success ETag is overwritten with the response's ETag header for
		/// the next update. Content type and both conditions are reset in finally so later requests
		/// don't carry them.
		/// </summary>
		public void UploadVCard(String URL, Stream Strm, ref String ETag, TElWebDAVErrorList Errors=null, TElWebDAVLockList Locks=null)
		{
			if (this.FHTTPSWebDAVClient == null)
			{
				throw new EElWebDAVClientError(178435, "You must set HTTPSWebDAVClient property first");
			}
			String LKS = null;
			var ST = new MemoryStream();
			try
			{
				if (Locks != null)
				{
					LKS = Locks.ToIfHeader;
				}
				this.FHTTPSWebDAVClient.OutputStream = ((Stream)(ST));
				this.FHTTPSWebDAVClient.RequestParameters.ContentType = "text/vcard";
				if (((((ETag == null) || ((ETag).Length == 0)))))
				{
					this.FHTTPSWebDAVClient.RequestParameters.IfNoneMatch = "*";
				}
				else
				{
					this.FHTTPSWebDAVClient.RequestParameters.IfMatch = ETag;
				}
				var VAL = this.FHTTPSWebDAVClient.Put(this.URLEncodeInt(URL), Strm, false, LKS);
				ST.Position = 0;
				if (VAL == 207 && Errors != null)
				{
					var RES = new TElWebDAVMultistatusResponse();
					RES.LoadFromStream(ST);
					try
					{
						for (var I = 0; I <= RES.Count - 1; I++)
						{
							var WDAVError = new TElWebDAVErrorResponse(RES[I]);
							Errors.Add(WDAVError);
						}
					}
					finally
					{
						Object TempVar_0 = RES;
						SBUtils.__Global.FreeAndNil(ref TempVar_0);
						RES = (TElWebDAVMultistatusResponse)(TempVar_0);
					}
				}
				if (!__Global.HTTPSuccess(VAL))
				{
					throw new EElWebDAVClientError(178441, VAL, "HTTP error", VAL);
				}
				ETag = this.FHTTPSWebDAVClient.GetHeaderByName(this.FHTTPSWebDAVClient.ResponseHeaders, "ETag");
			}
			finally
			{
				Object TempVar_1 = ST;
				SBUtils.__Global.FreeAndNil(ref TempVar_1);
				ST = (MemoryStream)(TempVar_1);
				this.FHTTPSWebDAVClient.RequestParameters.IfNoneMatch = SBStrUtils.__Global.EmptyString;
				this.FHTTPSWebDAVClient.RequestParameters.IfMatch = SBStrUtils.__Global.EmptyString;
				this.FHTTPSWebDAVClient.RequestParameters.ContentType = SBStrUtils.__Global.EmptyString;
				SBUtils.__Global.ReleaseString(ref LKS);
			}
		}

		/// <summary>
		/// Serializes VCard into memory and rewinds it before the stream overload sends it.
		/// </summary>
		public void UploadVCard(String URL, TElVCard VCard, ref String ETag, TElWebDAVErrorList Errors=null, TElWebDAVLockList Locks=null)
		{
			var ST = new MemoryStream();
			try
			{
				VCard.SaveToStream(ST);
				ST.Position = 0;
				this.UploadVCard(URL, ST, ref ETag, Errors, Locks);
			}
			finally
			{
				Object TempVar_0 = ST;
				SBUtils.__Global.FreeAndNil(ref TempVar_0);
				ST = (MemoryStream)(TempVar_0);
			}
		}

		/// <summary>
		/// Downloads the whole resource (Count 0, no restart offset) and parses it into a new
		/// TElVCard assigned to VCard; the object VCard referred to before is not freed here.
		/// </summary>
		public void DownloadVCard(String URL, ref TElVCard VCard, TElWebDAVLockList Locks=null)
		{
			var ST = new MemoryStream();
			try
			{
				this.Download(URL, ST, 0, -1, Locks);
				ST.Position = 0;
				var VC = new TElVCard();
				VC.LoadFromStream(ST);
				VCard = VC;
			}
			finally
			{
				Object TempVar_0 = ST;
				SBUtils.__Global.FreeAndNil(ref TempVar_0);
				ST = (MemoryStream)(TempVar_0);
			}
		}

		/// <summary>
		/// Reads three CardDAV properties of an address book in one PROPFIND. Description and
		/// maximum size are filled only when their own status passes. If supported-address-data has
		/// a bad status the method returns early; otherwise every address-data-type element in its
		/// value adds a content type and version pair to Info.
		/// </summary>
		public void GetAddressBookInfo(String URL, TElCardDavAddressBookInfo Info)
		{
			if (this.FHTTPSWebDAVClient == null)
			{
				throw new EElWebDAVClientError(178435, "You must set HTTPSWebDAVClient property first");
			}
			var Ls = new TElWebDAVPropertyInfoList();
			TElWebDAVPropertyInfo L = null;
			TElCardDavSupportedAddressData SAD = null;
			TElXMLDOMDocument XD = null;
			TElXMLDOMNodeList LST = null;
			Object TempObj_0 = null;
			try
			{
				Ls.Add(new TElWebDAVPropertyInfo("urn:ietf:params:xml:ns:carddav", "addressbook-description", ""));
				Ls.Add(new TElWebDAVPropertyInfo("urn:ietf:params:xml:ns:carddav", "supported-address-data", ""));
				Ls.Add(new TElWebDAVPropertyInfo("urn:ietf:params:xml:ns:carddav", "max-resource-size", ""));
				this.ReadProperties(URL, Ls);
				L = Ls.Find("urn:ietf:params:xml:ns:carddav", "addressbook-description");
				if (SBWebDAVCommon.__Global.CheckStatusCode(L.Status))
				{
					Info.FDescription = L.Value;
				}
				L = Ls.Find("urn:ietf:params:xml:ns:carddav", "max-resource-size");
				if (SBWebDAVCommon.__Global.CheckStatusCode(L.Status))
				{
					Info.FMaxResourceSize = SBStrUtils.__Global.StrToInt(L.Value);
				}
				L = Ls.Find("urn:ietf:params:xml:ns:carddav", "supported-address-data");
				if (!SBWebDAVCommon.__Global.CheckStatusCode(L.Status))
				{
					return;
				}
				XD = new TElXMLDOMDocument();
				try
				{
					LST = SBXMLUtils.__Global.ParseNodeListFromXMLString(L.Value, XD);
					if (LST != null)
					{
						for (var I = 0; I <= LST.Length - 1; I++)
						{
							// NodeType 1 is a DOM element, so text and whitespace nodes between
							// elements are skipped.
							if (LST[I].NodeType == 1 && SBStrUtils.__Global.StringEquals(LST[I].LocalName, "address-data-type"))
							{
								SAD = new TElCardDavSupportedAddressData();
								SAD.FContentType = (LST[I] as TElXMLDOMElement).GetAttributeNS("urn:ietf:params:xml:ns:carddav", "content-type");
								SAD.FVersion = (LST[I] as TElXMLDOMElement).GetAttributeNS("urn:ietf:params:xml:ns:carddav", "version");
								Info.FSupportedAddressData.Add(SAD);
							}
						}
					}
				}
				finally
				{
					TempObj_0 = (Object)XD;
					SBUtils.__Global.FreeAndNil(ref TempObj_0);
					XD = (TElXMLDOMDocument)TempObj_0;
				}
			}
			finally
			{
				TempObj_0 = (Object)Ls;
				SBUtils.__Global.FreeAndNil(ref TempObj_0);
				Ls = (TElWebDAVPropertyInfoList)TempObj_0;
			}
		}

		/// <summary>
		/// Starts walking a CardDAV addressbook-query REPORT with Filter and Limit; the request is
		/// sent with depth one and no hrefs. The first response's properties go into Properties,
		/// and an address-data element not listed there is captured in a new entry added to
		/// Properties. Ctx follows the same First/Next/Close contract as the ACL reports, and false
		/// with Ctx untouched means no responses.
		/// </summary>
		public Boolean AddressBookQueryFirst(ref Object Ctx, String URL, TElWebDAVPropertyInfoList Properties, TElStringList AddressDataProps, TElCardDavFilter Filter, Int32 Limit, Boolean All=false, TSBWebDAVDepth Depth=TSBWebDAVDepth.wddInfinity)
		{
			if (this.FHTTPSWebDAVClient == null)
			{
				throw new EElWebDAVClientError(178435, "You must set HTTPSWebDAVClient property first");
			}
			var ST = new MemoryStream();
			var RES = new TElWebDAVMultistatusResponse();
			String STAT = null;
			Boolean Result = false;
			try
			{
				this.FHTTPSWebDAVClient.OutputStream = ((Stream)(ST));
				var VAL = this.FHTTPSWebDAVClient.AddressBookReport(this.URLEncodeInt(URL), Properties, AddressDataProps, Filter, Limit, null, All, TSBWebDAVDepth.wddOne);
				if (VAL != 207)
				{
					throw new EElWebDAVClientError(178441, VAL, "HTTP error", VAL);
				}
				ST.Position = 0;
				RES.LoadFromStream(ST);
				if (RES.Count == 0)
				{
					return Result;
				}
				var Context = new TElCardDavReportContext();
				Context.Resp = RES;
				Context.P = 1;
				Ctx = Context;
				for (var BLN = RES[0].FirstChild; BLN != null; BLN = BLN.NextSibling)
				{
					if (BLN.LocalName == "propstat")
					{
						var ELN = SBXMLUtils.__Global.FindChildElementByLocalName(BLN as TElXMLDOMElement, "status");
						if (ELN == null)
						{
							throw new EElWebDAVClientError(178177, "Invalid XML structure");
						}
						STAT = ELN.TextContent;
						ELN = SBXMLUtils.__Global.FindChildElementByLocalName(BLN as TElXMLDOMElement, "prop");
						if (ELN == null)
						{
							throw new EElWebDAVClientError(178177, "Invalid XML structure");
						}
						for (var BLN2 = ELN.FirstChild; BLN2 != null; BLN2 = BLN2.NextSibling)
						{
							var PInfo = Properties.Find(BLN2.NamespaceURI, BLN2.LocalName);
							if (PInfo != null)
							{
								PInfo.Status = STAT;
								PInfo.Value = (BLN2 as TElXMLDOMElement).TextContent;
								var ELN2 = SBXMLUtils.__Global.FindChildElementByLocalName(BLN2 as TElXMLDOMElement, "href");
								if (ELN2 != null)
								{
									__Global.HrefsToList(BLN2 as TElXMLDOMElement, PInfo.Hrefs, true);
								}
							}
							else if (SBStrUtils.__Global.StringEquals(BLN2.NamespaceURI, "urn:ietf:params:xml:ns:carddav") && SBStrUtils.__Global.StringEquals(BLN2.LocalName, "address-data"))
							{
								// The lookup above already returned null for this name, so this
								// branch always adds a new entry.
								PInfo = Properties.Find(BLN2.NamespaceURI, BLN2.LocalName);
								if (PInfo == null)
								{
									PInfo = new TElWebDAVPropertyInfo("urn:ietf:params:xml:ns:carddav", "address-data", "");
									Properties.Add(PInfo);
								}
								PInfo.Status = STAT;
								PInfo.Value = (BLN2 as TElXMLDOMElement).TextContent;
							}
						}
					}
				}
				Result = true;
			}
			finally
			{
				Object TempVar_0 = ST;
				SBUtils.__Global.FreeAndNil(ref TempVar_0);
				ST = (MemoryStream)(TempVar_0);
				SBUtils.__Global.ReleaseString(ref STAT);
			}
			return Result;
		}

		/// <summary>
		/// Next only updates entries already in Properties; address-data is refreshed on later
		/// responses when that entry is in the list, for example the one First added to the same
		/// list.
		/// </summary>
		public Boolean AddressBookQueryNext(Object Ctx, TElWebDAVPropertyInfoList Properties)
		{
			var Context = Ctx as TElCardDavReportContext;
			Boolean Result = Context.P >= 0 && Context.P < Context.Resp.Count;
			if (!Result)
			{
				return Result;
			}
			var BLN = Context.Resp[Context.P].FirstChild;
			Context.P += 1;
			while (BLN != null)
			{
				if (BLN.LocalName == "propstat")
				{
					var ELN = SBXMLUtils.__Global.FindChildElementByLocalName(BLN as TElXMLDOMElement, "status");
					if (ELN == null)
					{
						throw new EElWebDAVClientError(178177, "Invalid XML structure");
					}
					var STAT = ELN.TextContent;
					ELN = SBXMLUtils.__Global.FindChildElementByLocalName(BLN as TElXMLDOMElement, "prop");
					if (ELN == null)
					{
						throw new EElWebDAVClientError(178177, "Invalid XML structure");
					}
					for (var BLN2 = ELN.FirstChild; BLN2 != null; BLN2 = BLN2.NextSibling)
					{
						var PInfo = Properties.Find(BLN2.NamespaceURI, BLN2.LocalName);
						if (PInfo != null)
						{
							PInfo.Status = STAT;
							PInfo.Value = (BLN2 as TElXMLDOMElement).TextContent;
							var ELN2 = SBXMLUtils.__Global.FindChildElementByLocalName(BLN2 as TElXMLDOMElement, "href");
							if (ELN2 != null)
							{
								__Global.HrefsToList(BLN2 as TElXMLDOMElement, PInfo.Hrefs, true);
							}
						}
					}
				}
				BLN = BLN.NextSibling;
			}
			return Result;
		}

		public void AddressBookQueryClose(Object Ctx)
		{
			if (Ctx != null)
			{
				var Context = Ctx as TElCardDavReportContext;
				Object TempVar_0 = Context.Resp;
				SBUtils.__Global.FreeAndNil(ref TempVar_0);
				Object TempVar_1 = Context;
				SBUtils.__Global.FreeAndNil(ref TempVar_1);
			}
		}

		/// <summary>
		/// Same as AddressBookQueryFirst for an addressbook-multiget REPORT: Hrefs names the cards
		/// to fetch and Depth is passed through, with no filter and a limit of 0.
		/// </summary>
		public Boolean AddressBookMultigetFirst(ref Object Ctx, String URL, TElWebDAVPropertyInfoList Properties, TElStringList AddressDataProps, TElStringList Hrefs, Boolean All=false, TSBWebDAVDepth Depth=TSBWebDAVDepth.wddInfinity)
		{
			if (this.FHTTPSWebDAVClient == null)
			{
				throw new EElWebDAVClientError(178435, "You must set HTTPSWebDAVClient property first");
			}
			var ST = new MemoryStream();
			var RES = new TElWebDAVMultistatusResponse();
			String STAT = null;
			Boolean Result = false;
			try
			{
				this.FHTTPSWebDAVClient.OutputStream = ((Stream)(ST));
				var VAL = this.FHTTPSWebDAVClient.AddressBookReport(this.URLEncodeInt(URL), Properties, AddressDataProps, null, 0, Hrefs, All, Depth);
				if (VAL != 207)
				{
					throw new EElWebDAVClientError(178441, VAL, "HTTP error", VAL);
				}
				ST.Position = 0;
				RES.LoadFromStream(ST);
				if (RES.Count == 0)
				{
					return Result;
				}
				var Context = new TElCardDavReportContext();
				Context.Resp = RES;
				Context.P = 1;
				Ctx = Context;
				for (var BLN = RES[0].FirstChild; BLN != null; BLN = BLN.NextSibling)
				{
					if (BLN.LocalName == "propstat")
					{
						var ELN = SBXMLUtils.__Global.FindChildElementByLocalName(BLN as TElXMLDOMElement, "status");
						if (ELN == null)
						{
							throw new EElWebDAVClientError(178177, "Invalid XML structure");
						}
						STAT = ELN.TextContent;
						ELN = SBXMLUtils.__Global.FindChildElementByLocalName(BLN as TElXMLDOMElement, "prop");
						if (ELN == null)
						{
							throw new EElWebDAVClientError(178177, "Invalid XML structure");
						}
						for (var BLN2 = ELN.FirstChild; BLN2 != null; BLN2 = BLN2.NextSibling)
						{
							var PInfo = Properties.Find(BLN2.NamespaceURI, BLN2.LocalName);
							if (PInfo != null)
							{
								PInfo.Status = STAT;
								PInfo.Value = (BLN2 as TElXMLDOMElement).TextContent;
								var ELN2 = SBXMLUtils.__Global.FindChildElementByLocalName(BLN2 as TElXMLDOMElement, "href");
								if (ELN2 != null)
								{
									__Global.HrefsToList(BLN2 as TElXMLDOMElement, PInfo.Hrefs, true);
								}
							}
							else if (SBStrUtils.__Global.StringEquals(BLN2.NamespaceURI, "urn:ietf:params:xml:ns:carddav") && SBStrUtils.__Global.StringEquals(BLN2.LocalName, "address-data"))
							{
								PInfo = Properties.Find(BLN2.NamespaceURI, BLN2.LocalName);
								if (PInfo == null)
								{
									PInfo = new TElWebDAVPropertyInfo("urn:ietf:params:xml:ns:carddav", "address-data", "");
									Properties.Add(PInfo);
								}
								PInfo.Status = STAT;
								PInfo.Value = (BLN2 as TElXMLDOMElement).TextContent;
							}
						}
					}
				}
				Result = true;
			}
			finally
			{
				Object TempVar_0 = ST;
				SBUtils.__Global.FreeAndNil(ref TempVar_0);
				ST = (MemoryStream)(TempVar_0);
				SBUtils.__Global.ReleaseString(ref STAT);
			}
			return Result;
		}

		/// <summary>
		/// Identical to AddressBookQueryNext; only entries already in Properties are updated.
		/// </summary>
		public Boolean AddressBookMultigetNext(Object Ctx, TElWebDAVPropertyInfoList Properties)
		{
			var Context = Ctx as TElCardDavReportContext;
			Boolean Result = Context.P >= 0 && Context.P < Context.Resp.Count;
			if (!Result)
			{
				return Result;
			}
			var BLN = Context.Resp[Context.P].FirstChild;
			Context.P += 1;
			while (BLN != null)
			{
				if (BLN.LocalName == "propstat")
				{
					var ELN = SBXMLUtils.__Global.FindChildElementByLocalName(BLN as TElXMLDOMElement, "status");
					if (ELN == null)
					{
						throw new EElWebDAVClientError(178177, "Invalid XML structure");
					}
					var STAT = ELN.TextContent;
					ELN = SBXMLUtils.__Global.FindChildElementByLocalName(BLN as TElXMLDOMElement, "prop");
					if (ELN == null)
					{
						throw new EElWebDAVClientError(178177, "Invalid XML structure");
					}
					for (var BLN2 = ELN.FirstChild; BLN2 != null; BLN2 = BLN2.NextSibling)
					{
						var PInfo = Properties.Find(BLN2.NamespaceURI, BLN2.LocalName);
						if (PInfo != null)
						{
							PInfo.Status = STAT;
							PInfo.Value = (BLN2 as TElXMLDOMElement).TextContent;
							var ELN2 = SBXMLUtils.__Global.FindChildElementByLocalName(BLN2 as TElXMLDOMElement, "href");
							if (ELN2 != null)
							{
								__Global.HrefsToList(BLN2 as TElXMLDOMElement, PInfo.Hrefs, true);
							}
						}
					}
				}
				BLN = BLN.NextSibling;
			}
			return Result;
		}

		public void AddressBookMultigetClose(Object Ctx)
		{
			if (Ctx != null)
			{
				var Context = Ctx as TElCardDavReportContext;
				Object TempVar_0 = Context.Resp;
				SBUtils.__Global.FreeAndNil(ref TempVar_0);
				Object TempVar_1 = Context;
				SBUtils.__Global.FreeAndNil(ref TempVar_1);
			}
		}

		// properties
		public TElWebDAVPrincipal CurrentUserPrincipal
		{
			// Owned by this client; null until ReadCurrentUserPrincipal finds exactly one
			// principal.
			get
			{
				return this.FCurrentUserPrincipal;
			}
		}

		public Boolean Authenticated
		{
			get
			{
				return this.FAuthenticated;
			}
		}

		/// <summary>
		/// Returns the live list, not a copy; it only grows as principals are read.
		/// </summary>
		public TElStringList AddressBookURLs
		{
			get
			{
				return this.FAddressBookURLs;
			}
		}

		public TElHTTPSWebDAVClient HTTPSWebDAVClient
		{
			get
			{
				return this.FHTTPSWebDAVClient;
			}
			// Assigning also subscribes DoRedirection to the new client's redirects.
			set
			{
				this.SetHTTPSWebDAVClient(value);
			}
		}

		public TElCustomFileSystemAdapter FileSystemAdapter
		{
			get
			{
				return this.FFileSystemAdapter;
			}
			set
			{
				this.SetFileSystemAdapter(value);
			}
		}

		public String BaseURL
		{
			get
			{
				return this.FBaseURL;
			}
			// Setting BaseURL is more than an assignment: it sends OPTIONS and possibly several
			// PROPFIND requests, and can throw on authorization or HTTP errors. The HTTP client
			// must be assigned first.
			set
			{
				this.SetBaseURL(value);
			}
		}

		public String Owner
		{
			get
			{
				return this.FOwner;
			}
			set
			{
				this.FOwner = value;
			}
		}

		public String LastListedURL
		{
			get
			{
				return this.FLastListedURL;
			}
		}

		public Boolean IncludeBackLinks
		{
			get
			{
				return this.FIncludeBackLinks;
			}
			set
			{
				this.FIncludeBackLinks = value;
			}
		}

		public Boolean EncodeURL
		{
			get
			{
				return this.FEncodeURL;
			}
			set
			{
				this.FEncodeURL = value;
			}
		}

		public Int16 SupportedClasses
		{
			get
			{
				return this.FSupportedClasses;
			}
		}

		public Boolean AllowHashSignInURL
		{
			get
			{
				return this.FAllowHashSignInURL;
			}
			set
			{
				this.FAllowHashSignInURL = value;
			}
		}

		public Boolean UseOptionsForExistenceCheck
		{
			get
			{
				return this.FUseOptionsForExistenceCheck;
			}
			set
			{
				this.FUseOptionsForExistenceCheck = value;
			}
		}

		// events
		public event TSBHTTPRedirectionEvent OnRedirection
		{
			// Once any handler is attached, DoRedirection no longer updates BaseURL on redirects.
			add
			{
				this.FOnRedirection = ((TSBHTTPRedirectionEvent)(Delegate.Combine(this.FOnRedirection, value)));
			}
			remove
			{
				this.FOnRedirection = ((TSBHTTPRedirectionEvent)(Delegate.Remove(this.FOnRedirection, value)));
			}
		}

		public event TSBHTTPDynamicDataNeededEvent OnDynamicDataNeeded
		{
			// Handlers added here take effect on the HTTP client only while UploadDynamic runs.
			add
			{
				this.FOnDynamicDataNeeded = ((TSBHTTPDynamicDataNeededEvent)(Delegate.Combine(this.FOnDynamicDataNeeded, value)));
			}
			remove
			{
				this.FOnDynamicDataNeeded = ((TSBHTTPDynamicDataNeededEvent)(Delegate.Remove(this.FOnDynamicDataNeeded, value)));
			}
		}

		public event TSBDataEvent OnData
		{
			// Only DownloadDynamic attaches these handlers to the HTTP client, and it detaches
			// them when the request ends.
			add
			{
				this.FOnData = ((TSBDataEvent)(Delegate.Combine(this.FOnData, value)));
			}
			remove
			{
				this.FOnData = ((TSBDataEvent)(Delegate.Remove(this.FOnData, value)));
			}
		}
	}
}
