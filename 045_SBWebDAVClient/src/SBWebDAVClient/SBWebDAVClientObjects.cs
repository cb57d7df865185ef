/*
 * Turns WebDAV response XML into client-side objects. TElWebDAVStorageObject fills itself from one
 * response element (href, the first successful propstat, and its properties and active locks). It
 * then calls back into the TElWebDAVClient it was built with, to resolve relative hrefs against
 * BaseURL and to send lock and unlock requests. TElWebDAVErrorResponse reads the href and status
 * of a failed response. The two list classes own their elements and free them on Clear and
 * Destroy. ReadFromXML must run before Lock does anything, since the lock-support flags it sets
 * start out false.
 */
namespace SBWebDAVClient
{
	using SBXMLCore;
	using System;
	using System.Collections;
	
	using SBUtils;
	using SBStrUtils;

	using SBConstants;
	using SBWebDAVCommon;
	using SBXMLUtils;

	using System.Runtime.CompilerServices;

	/// <summary>
	/// One resource or collection entry from a server listing. Every field is filled by
	/// ReadFromXML, except the client, the parent URL and the freshly created lock list, which the
	/// constructors set.
	/// </summary>
	public class TElWebDAVStorageObject : TSBDisposableBase
	{
		/// <summary>
		/// The client this object talks to for BaseURL, Owner, Lock and Unlock. Destroy does not
		/// free it, so it stays owned by the caller.
		/// </summary>
		protected internal TElWebDAVClient FStorage;
		/// <summary>
		/// Set by the constructors to the URL that was requested. ReadFromXML compares it with
		/// FullURL to detect the back link, then may replace it with its parent.
		/// </summary>
		protected internal string FParentURL;
		protected internal string FURL;
		protected internal DateTime FCreationDate;
		protected internal string FDisplayName;
		protected internal string FContentLanguage;
		/// <summary>
		/// -1 means no getcontentlength property has been read yet; the constructors set this and
		/// ReadFromXML only overwrites it when the property is present.
		/// </summary>
		protected internal long FContentLength;
		protected internal string FContentType;
		protected internal string FETag;
		protected internal DateTime FLastModified;
		protected internal TElWebDAVLockList FLocks;
		protected internal string FResourceType;
		protected internal bool FIsCollection;
		protected internal bool FIsAddressBook;
		protected internal bool FSupportsExclusiveLock;
		protected internal bool FSupportsSharedLock;
		/// <summary>
		/// True when this entry is the requested collection itself, and not one of its members; its
		/// display name is then "..".
		/// </summary>
		protected internal bool FBackLink;
		/// <summary>
		/// When true, ReadFromXML stops right after reading the href, leaving all property fields
		/// at their defaults.
		/// </summary>
		protected internal bool FHrefOnly;
		/// <summary>
		/// Builds the absolute URL of the entry. An href starting with '/' is joined to the scheme,
		/// user info, host, path and port parsed from the client's BaseURL. Any other href is used
		/// as is. Collections then get a trailing slash through AddSlash. Indexing FURL[0] requires
		/// a non-empty href, so this must not be read before ReadFromXML has set FURL.
		/// </summary>
		protected internal string GetFullURL()
		{
			string Scheme = null;
			string Hst = null;
			string Path = null;
			string Query = null;
			string Fragment = null;
			string UserInfo = null;
			string RelativePath = null;
			ushort Port = 0;
			string Result;
			if (FURL[0] == '/')
			{
				SBStrUtils.__Global.ParseURL(FStorage.BaseURL, true, ref Scheme, ref UserInfo, ref Hst, ref Path, ref Port, ref Query, ref Fragment, ref RelativePath);
				Result = SBStrUtils.__Global.ComposeURL(Scheme, UserInfo, Hst, Path, Port, FURL, "", "");
			}
			else
				Result = FURL;
			// The slash is added after composing, so a collection href such as "/dav/docs" ends in
			// "/" whether or not the server sent one.
			if (FIsCollection)
				Result = __Global.AddSlash(Result);
			Scheme = "";
			UserInfo = "";
			Hst = "";
			Path = "";
			Query = "";
			Fragment = "";
			RelativePath = "";
			return Result;
		}

		protected internal bool CompareURLs(string URL1, string URL2)
		{
			string Scheme1 = null;
			string Hst1 = null;
			string Path1 = null;
			string Query1 = null;
			string Fragment1 = null;
			string UserInfo1 = null;
			string RelativePath1 = null;
			ushort Port1 = 0;
			string Scheme2 = null;
			string Hst2 = null;
			string Path2 = null;
			string Query2 = null;
			string Fragment2 = null;
			string UserInfo2 = null;
			string RelativePath2 = null;
			ushort Port2 = 0;
			bool Result;
			// Only a single trailing '/' is removed, so "a//" still differs from "a".
			if (SBStrUtils.__Global.StringEndsWith(URL1, "/"))
				URL1 = SBStrUtils.__Global.StringRemove(URL1, URL1.Length - 1);
			if (SBStrUtils.__Global.StringEndsWith(URL2, "/"))
				URL2 = SBStrUtils.__Global.StringRemove(URL2, URL2.Length - 1);
			SBStrUtils.__Global.ParseURL(URL1, true, ref Scheme1, ref UserInfo1, ref Hst1, ref Path1, ref Port1, ref Query1, ref Fragment1, ref RelativePath1);
			SBStrUtils.__Global.ParseURL(URL2, true, ref Scheme2, ref UserInfo2, ref Hst2, ref Path2, ref Port2, ref Query2, ref Fragment2, ref RelativePath2);
			Result = (SBStrUtils.__Global.StringEquals(Scheme1, Scheme2)) && (SBStrUtils.__Global.StringEquals(Path1, Path2)) && (Port1 == Port2) &&
				(SBStrUtils.__Global.StringEquals(Query1, Query2)) && (SBStrUtils.__Global.StringEquals(Fragment1, Fragment2)) && (SBStrUtils.__Global.StringEquals(RelativePath1, RelativePath2));
			SBUtils.__Global.ReleaseString(ref Scheme1);
			SBUtils.__Global.ReleaseString(ref UserInfo1);
			SBUtils.__Global.ReleaseString(ref Hst1);
			SBUtils.__Global.ReleaseString(ref Path1);
			SBUtils.__Global.ReleaseString(ref Query1);
			SBUtils.__Global.ReleaseString(ref Fragment1);
			SBUtils.__Global.ReleaseString(ref RelativePath1);
			SBUtils.__Global.ReleaseString(ref Scheme2);
			SBUtils.__Global.ReleaseString(ref UserInfo2);
			SBUtils.__Global.ReleaseString(ref Hst2);
			SBUtils.__Global.ReleaseString(ref Path2);
			SBUtils.__Global.ReleaseString(ref Query2);
			SBUtils.__Global.ReleaseString(ref Fragment2);
			SBUtils.__Global.ReleaseString(ref RelativePath2);
			return Result;
		}
		
		/// <summary>
		/// The URL argument is the request URL this entry was listed under, kept as FParentURL; the
		/// href itself arrives later through ReadFromXML.
		/// </summary>
		public TElWebDAVStorageObject(TElWebDAVClient Storage, string URL)
		{
			FStorage = Storage;
			FBackLink = false;
			FContentLength = -1;
			FParentURL = URL;
			FIsCollection = false;
			FIsAddressBook = false;
			FLocks = new TElWebDAVLockList();
		}

		/// <summary>
		/// Same as the two-argument form plus the href-only flag; the collection and address-book
		/// flags keep the field default of false.
		/// </summary>
		public TElWebDAVStorageObject(TElWebDAVClient Storage, string URL, bool HrefOnly)
		{
			FStorage = Storage;
			FBackLink = false;
			FContentLength = -1;
			FParentURL = URL;
			FLocks = new TElWebDAVLockList();
			FHrefOnly = HrefOnly;
		}

		public override void Destroy()
		{
			object localFLocks = FLocks;
			SBUtils.__Global.FreeAndNil(ref localFLocks);
			FLocks = (TElWebDAVLockList)localFLocks;
			FParentURL = "";
		}
		
		/// <summary>
		/// Copies every field into a new object bound to the same client. The lock list allocated
		/// by the constructor is freed and replaced by FLocks.Clone(), so the copy does not share
		/// the list object with the source.
		/// </summary>
		public virtual TElWebDAVStorageObject Clone()
		{
			TElWebDAVStorageObject Result;
			object localFLocks;
			Result = new TElWebDAVStorageObject(FStorage, FParentURL);
			Result.FURL = FURL;
			Result.FCreationDate = FCreationDate;
			Result.FDisplayName = FDisplayName;
			Result.FContentLanguage = FContentLanguage;
			Result.FContentLength = FContentLength;
			Result.FContentType = FContentType;
			Result.FETag = FETag;
			Result.FLastModified = FLastModified;
			Result.FResourceType = FResourceType;
			Result.FIsCollection = FIsCollection;
			Result.FIsAddressBook = FIsAddressBook;
			Result.FSupportsExclusiveLock = FSupportsExclusiveLock;
			Result.FSupportsSharedLock = FSupportsSharedLock;
			Result.FBackLink = FBackLink;
			localFLocks = Result.FLocks;
			SBUtils.__Global.FreeAndNil(ref localFLocks);
			Result.FLocks = (TElWebDAVLockList)localFLocks;
			Result.FLocks = FLocks.Clone();
			Result.FHrefOnly = FHrefOnly;
			return Result;
		}

		/// <summary>
		/// Parses one response element and returns false when no propstat carries a 200 status.
		/// Missing mandatory parts (href, propstat, prop, or the lockscope, depth, owner and
		/// timeout of an active lock) raise EElWebDAVClientError. Each optional property that is
		/// absent leaves its field untouched, except creation date, last modified and resource
		/// type, which are reset first.
		/// </summary>
		public virtual bool ReadFromXML(TElXMLDOMNode Node)
		{
			bool Result;
			TElXMLDOMNode CurrElem;
			TElXMLDOMNode CurrChild;
			TElXMLDOMNode SubElem;
			TElWebDAVLock Lock;
			string LockRoot = null;
			string CurrOwner;
			string LockToken = null;
			TSBWebDAVLockScope CurrScope;
			TSBWebDAVDepth CurrDepth;
			long CurrTimeout;
			DateTime FMaxTime;
			Result = true;

			// The href is required even in href-only mode, because FURL is what every URL
			// computation builds on.
			CurrElem = SBXMLUtils.__Global.FindChildElementByLocalName(Node as TElXMLDOMElement, "href");
			if (CurrElem == null)
				throw new EElWebDAVClientError(178177, "Invalid XML structure");
			FURL = __Global.DecodeXMLURL((CurrElem as TElXMLDOMElement).TextContent);
			if (FHrefOnly)
				return Result;

			CurrElem = SBXMLUtils.__Global.FindChildElementByLocalName(Node as TElXMLDOMElement, "propstat");
			if (CurrElem == null)
				throw new EElWebDAVClientError(178177, "Invalid XML structure");
			// Walks the first propstat and its following siblings, stopping at the first whose
			// status text, upper-cased, starts with "HTTP/1.1 200". Properties reported under 404
			// or other statuses are therefore ignored.
			while (CurrElem != null)
			{
				CurrChild = SBXMLUtils.__Global.FindChildElementByLocalName(CurrElem as TElXMLDOMElement, "status");
				if ((CurrChild != null) && (SBStrUtils.__Global.StringStartsWith(SBStrUtils.__Global.StringToUpper((CurrChild as TElXMLDOMElement).TextContent), "HTTP/1.1 200")))
					break;
				CurrElem = CurrElem.NextSibling;
			}

			if (CurrElem == null)
			{
				Result = false;
				return Result;
			}
			CurrElem = SBXMLUtils.__Global.FindChildElementByLocalName(CurrElem as TElXMLDOMElement, "prop");
			if (CurrElem == null)
				throw new EElWebDAVClientError(178177, "Invalid XML structure");
			// The OLE Automation zero date serves as the not-set marker for both date fields, so a
			// failed or skipped parse can be recognized by comparing against it.
			FMaxTime = DateTime.FromOADate(0);
			FCreationDate = FMaxTime;
			CurrChild = SBXMLUtils.__Global.FindChildElement(CurrElem as TElXMLDOMElement, "creationdate", "DAV:", "");
			if (CurrChild != null)
			{
				// SBPos returns a positive position when a hyphen is present. Only then is the ISO
				// 8601 parser tried. A parse error is rethrown only when DefaultExceptionHandler
				// returns true; otherwise it is swallowed and the value stays at the marker.
				if (SBStrUtils.__Global.SBPos((TByteArrayConst) '-', (CurrChild as TElXMLDOMElement).TextContent) > 0)
				{
					try
					{
						FCreationDate = SBWebDAVCommon.__Global.ISOTimeToDateTime((CurrChild as TElXMLDOMElement).TextContent);
					}
					catch (Exception E)
					{
						if (SBUtils.__Global.DefaultExceptionHandler(E))
							throw;
					}
				}
				
				// Still at the marker means either no hyphen or a swallowed ISO failure, so the
				// HTTP-date parser gets a turn. A text with no hyphen goes straight here.
				if (FCreationDate == FMaxTime)
				{
					try
					{
						FCreationDate = SBHTTPSCommon.TElHTTPUtils.HTTPTimeToDateTime((CurrChild as TElXMLDOMElement).TextContent);
					}
					catch (Exception E)
					{
						if (SBUtils.__Global.DefaultExceptionHandler(E))
							throw;
					}
				}
			}

			// Without a displayname property, the display name falls back to the resource name
			// taken from the href.
			CurrChild = SBXMLUtils.__Global.FindChildElement(CurrElem as TElXMLDOMElement, "displayname", "DAV:", "");
			if (CurrChild != null)
				FDisplayName = (CurrChild as TElXMLDOMElement).TextContent;
			else
				FDisplayName = SBWebDAVCommon.__Global.URLExtractResourceName(FURL);
			
			CurrChild = SBXMLUtils.__Global.FindChildElement(CurrElem as TElXMLDOMElement, "getcontentlanguage", "DAV:", "");
			if (CurrChild != null)
				FContentLanguage = (CurrChild as TElXMLDOMElement).TextContent;
			
			CurrChild = SBXMLUtils.__Global.FindChildElement(CurrElem as TElXMLDOMElement, "getcontentlength", "DAV:", "");
			if (CurrChild != null)
			{
				try
				{
					// A non-numeric length is turned into the generic invalid-structure error,
					// unless DefaultExceptionHandler asks for the original exception to be
					// rethrown.
					FContentLength = SBStrUtils.__Global.StrToInt64((CurrChild as TElXMLDOMElement).TextContent);
				}
				catch (Exception E)
				{
					if (SBUtils.__Global.DefaultExceptionHandler(E))
						throw;
					else
						throw new EElWebDAVClientError(178177, "Invalid XML structure");
				}
			}
			
			CurrChild = SBXMLUtils.__Global.FindChildElement(CurrElem as TElXMLDOMElement, "getcontenttype", "DAV:", "");
			if (CurrChild != null)
				FContentType = (CurrChild as TElXMLDOMElement).TextContent;
			
			CurrChild = SBXMLUtils.__Global.FindChildElement(CurrElem as TElXMLDOMElement, "getetag", "DAV:", "");
			if (CurrChild != null)
				FETag = (CurrChild as TElXMLDOMElement).TextContent;
			
			FLastModified = FMaxTime;
			CurrChild = SBXMLUtils.__Global.FindChildElement(CurrElem as TElXMLDOMElement, "getlastmodified", "DAV:", "");
			if (CurrChild != null)
			{
				if (SBStrUtils.__Global.SBPos((TByteArrayConst) '-', (CurrChild as TElXMLDOMElement).TextContent) > 0)
				{
					try
					{
						FLastModified = SBWebDAVCommon.__Global.ISOTimeToDateTime((CurrChild as TElXMLDOMElement).TextContent);
					}
					catch (Exception E)
					{
						if (SBUtils.__Global.DefaultExceptionHandler(E))
							throw;
					}
				}
				
				if (FLastModified == FMaxTime)
				{
					try
					{
						FLastModified = SBHTTPSCommon.TElHTTPUtils.HTTPTimeToDateTime((CurrChild as TElXMLDOMElement).TextContent);
					}
					catch (Exception E)
					{
						if (SBUtils.__Global.DefaultExceptionHandler(E))
							throw;
					}
				}
			}

			// FResourceType keeps the raw inner XML of resourcetype. The collection flag needs a
			// DAV: collection child, and the address-book flag needs an addressbook child in the
			// CardDAV namespace.
			CurrChild = SBXMLUtils.__Global.FindChildElement(CurrElem as TElXMLDOMElement, "resourcetype", "DAV:", "");
			if (CurrChild == null)
			{
				FResourceType = "";
				FIsCollection = false;
				FIsAddressBook = false;
			}
			else
			{
				FResourceType = (CurrChild as TElXMLDOMElement).InnerXML;
				FIsCollection = SBXMLUtils.__Global.FindChildElement(CurrChild as TElXMLDOMElement, "collection", "DAV:", "") != null;
				FIsAddressBook = SBXMLUtils.__Global.FindChildElement(CurrChild as TElXMLDOMElement, "addressbook", "urn:ietf:params:xml:ns:carddav", "") != null;
			}

			CurrChild = SBXMLUtils.__Global.FindChildElement(CurrElem as TElXMLDOMElement, "lockdiscovery", "DAV:", "");
			if (CurrChild != null)
			{
				// Children other than activelock, such as whitespace or unknown elements, are
				// skipped. Inside an activelock, CurrChild steps down into each sub-element and
				// back up through ParentNode, so at the end of the iteration it is the activelock
				// again and NextSibling moves to the next one.
				CurrChild = CurrChild.FirstChild;
				while (CurrChild != null)
				{
					if (SBUtils.__Global.LowerCase(CurrChild.LocalName) != "activelock")
					{
						CurrChild = CurrChild.NextSibling;
						continue;
					}
					CurrChild = SBXMLUtils.__Global.FindChildElementByLocalName(CurrChild as TElXMLDOMElement, "lockscope");
					if (CurrChild == null)
						throw new EElWebDAVClientError(178177, "Invalid XML structure");
					// Exclusive is checked first, so a lockscope holding both children is read as
					// exclusive.
					if (SBXMLUtils.__Global.FindChildElementByLocalName(CurrChild as TElXMLDOMElement, "exclusive") != null)
						CurrScope = TSBWebDAVLockScope.wlsExclusive;
					else if (SBXMLUtils.__Global.FindChildElementByLocalName(CurrChild as TElXMLDOMElement, "shared") != null)
						CurrScope = TSBWebDAVLockScope.wlsShared;
					else
						throw new EElWebDAVClientError(178177, "Invalid XML structure");
					CurrChild = CurrChild.ParentNode;
					CurrChild = SBXMLUtils.__Global.FindChildElementByLocalName(CurrChild as TElXMLDOMElement, "depth");
					if (CurrChild == null)
						throw new EElWebDAVClientError(178177, "Invalid XML structure");
					try
					{
						CurrDepth = SBWebDAVCommon.__Global.StrToDepth((CurrChild as TElXMLDOMElement).TextContent);
					}
					catch (Exception E)
					{
						if (SBUtils.__Global.DefaultExceptionHandler(E))
							throw;
						else
							throw new EElWebDAVClientError(178177, "Invalid XML structure");
					}
					CurrChild = CurrChild.ParentNode;
					CurrChild = SBXMLUtils.__Global.FindChildElementByLocalName(CurrChild as TElXMLDOMElement, "owner");
					if (CurrChild == null)
						throw new EElWebDAVClientError(178177, "Invalid XML structure");
					// The owner is the decoded href when the owner element wraps one, otherwise
					// its plain text content.
					SubElem = SBXMLUtils.__Global.FindChildElementByLocalName(CurrChild as TElXMLDOMElement, "href");
					if (SubElem != null)
						CurrOwner = __Global.DecodeXMLURL((SubElem as TElXMLDOMElement).TextContent);
					else
						CurrOwner = (CurrChild as TElXMLDOMElement).TextContent;
					CurrChild = CurrChild.ParentNode;
					CurrChild = SBXMLUtils.__Global.FindChildElementByLocalName(CurrChild as TElXMLDOMElement, "timeout");
					if (CurrChild == null)
						throw new EElWebDAVClientError(178177, "Invalid XML structure");
					try
					{
						CurrTimeout = TElWebDAVLock.StringToTimeout((CurrChild as TElXMLDOMElement).TextContent);
					}
					catch (Exception E)
					{
						if (SBUtils.__Global.DefaultExceptionHandler(E))
							throw;
						else
							throw new EElWebDAVClientError(178177, "Invalid XML structure");
					}
					CurrChild = CurrChild.ParentNode;
					SubElem = SBXMLUtils.__Global.FindChildElementByLocalName(CurrChild as TElXMLDOMElement, "locktoken");
					if (SubElem != null)
					{
						SubElem = SBXMLUtils.__Global.FindChildElementByLocalName(SubElem as TElXMLDOMElement, "href");
						if (SubElem != null)
							LockToken = __Global.DecodeXMLURL((SubElem as TElXMLDOMElement).TextContent);
						else
							LockToken = (CurrChild as TElXMLDOMElement).TextContent;
					}
					
					SubElem = SBXMLUtils.__Global.FindChildElementByLocalName(CurrChild as TElXMLDOMElement, "lockroot");
					if (SubElem != null)
					{
						SubElem = SBXMLUtils.__Global.FindChildElementByLocalName(SubElem as TElXMLDOMElement, "href");
						if (SubElem != null)
							LockRoot = __Global.DecodeXMLURL((SubElem as TElXMLDOMElement).TextContent);
						else
							throw new EElWebDAVClientError(178177, "Invalid XML structure");
					}

					// With no lockroot element (or an empty one), the lock is recorded against
					// this entry's own full URL.
					if (SBStrUtils.__Global.StringIsEmpty(LockRoot))
						LockRoot = FullURL;
					Lock = new TElWebDAVLock(LockRoot, CurrOwner, CurrScope, CurrDepth, CurrTimeout, LockToken);
					FLocks.Add(Lock);
					CurrChild = CurrChild.NextSibling;
				}
			}

			CurrChild = SBXMLUtils.__Global.FindChildElement(CurrElem as TElXMLDOMElement, "supportedlock", "DAV:", "");
			// No supportedlock element, or an empty one, means neither kind of lock is reported;
			// Lock then returns null without contacting the server.
			if (CurrChild == null || !CurrChild.HasChildNodes())
			{
				FSupportsExclusiveLock = false;
				FSupportsSharedLock = false;
			}
			else
			{
				CurrChild = CurrChild.FirstChild;
				while (CurrChild != null)
				{
					if (SBUtils.__Global.LowerCase(CurrChild.LocalName) == "lockentry")
					{
						SubElem = SBXMLUtils.__Global.FindChildElementByLocalName(CurrChild as TElXMLDOMElement, "lockscope");
						if (SubElem != null)
						{
							// Each lockentry may add exclusive, shared or both. FindNode is
							// applied to the lockscope when present, and otherwise to the whole
							// lockentry, so servers that omit lockscope still set the flags.
							if (SubElem.FindNode("exclusive") != null)
								FSupportsExclusiveLock = true;
							if (SubElem.FindNode("shared") != null)
								FSupportsSharedLock = true;
						}
						else
						{
							if (CurrChild.FindNode("exclusive") != null)
								FSupportsExclusiveLock = true;
							if (CurrChild.FindNode("shared") != null)
								FSupportsSharedLock = true;
						}
					}
					CurrChild = CurrChild.NextSibling;
				}
			}

			// FullURL adds a trailing slash to collections, but CompareURLs strips it, so the
			// requested folder matches its own entry in the listing and becomes the ".." back
			// link.
			if (FIsCollection && CompareURLs(FullURL, FParentURL))
			{
				FDisplayName = "..";
				FBackLink = true;
			}
			// This runs after the back-link test, which needs the unmodified request URL. When the
			// request URL is the client's BaseURL it is kept as is.
			if (FParentURL != FStorage.BaseURL)
				FParentURL = SBWebDAVCommon.__Global.URLExtractParent(FParentURL);
			LockRoot = "";
			CurrOwner = "";
			LockToken = "";
			return Result;
		}

		/// <summary>
		/// Requests a lock on FullURL through the client, using the client's Owner. The server's
		/// lock is appended to FLocks only when the client returns one. Returns null at once if
		/// ReadFromXML saw no supported lock kind.
		/// </summary>
		public TElWebDAVLock Lock(
			TSBWebDAVLockScope Scope = TSBWebDAVLockScope.wlsExclusive,
			TSBWebDAVDepth Depth = TSBWebDAVDepth.wddInfinity, 
			int Timeout = 0)
		{
			TElWebDAVLock Result;

			if (!FSupportsExclusiveLock && !FSupportsSharedLock)
			{
				Result = null;
				return Result;
			}

			Result = FStorage.Lock(FullURL, FStorage.Owner, Scope, Depth, Timeout);
			if (Result != null)
				FLocks.Add(Result);
			return Result;
		}

		/// <summary>
		/// Sends one unlock request per lock in FLocks, in list order; this method leaves FLocks as
		/// it is.
		/// </summary>
		public void Unlock()
		{
			int I;
			int Hi;
			Hi = FLocks.Count - 1;
			for (I = 0; I <= Hi; I++)
				FStorage.Unlock(FullURL, FLocks[I]);
		}

		public void Unlock(int Idx)
		{
			int I;
			I = Idx;
			// An index outside 0..Count-1 does nothing and raises no error.
			if (I >= 0 & I <= FLocks.Count - 1)
				FStorage.Unlock(FullURL, FLocks[Idx]);
		}

		/// <summary>
		/// Concatenates one parenthesized list per held lock, built from the lock's ToString and,
		/// when WithETag is set, the entry's ETag in square brackets. With two locks and WithETag
		/// false the result is "(" + first + ")(" + second + ")". With no locks it is an empty
		/// string.
		/// </summary>
		public string GetIfHeader(bool WithETag)
		{
			string Result;
			int I;
			string CurrStr;
			Result = "";

			int Hi = FLocks.Count - 1;
			for (I = 0; I <= Hi; I++)
			{
				CurrStr = "(" + FLocks[I].ToString();
				if (WithETag)
					CurrStr = CurrStr + "[" + ETag + "]";
				CurrStr += ")";
				Result += CurrStr;
			}

			CurrStr = "";
			return Result;
		}    
		public TElWebDAVClient Storage
		{
			get { return FStorage; }
		}

		public string ParentURL 	
		{
			get { return FParentURL; }
		}

		public string URL 	
		{
			get { return FURL; }
		}

		public string FullURL 	
		{
			get { return GetFullURL(); }
		}

		public DateTime CreationDate 	
		{
			get { return FCreationDate; }
		}

		public string DisplayName 	
		{
			get { return FDisplayName; }
		}

		public string ContentLanguage 	
		{
			get { return FContentLanguage; }
		}

		public long ContentLength
		{
			get { return FContentLength; }
		}

		public string ContentType 	
		{
			get { return FContentType; }
		}

		public string ETag
		{
			get { return FETag; }
		}

		public DateTime LastModified 	
		{
			get { return FLastModified; }
		}

		public string ResourceType
		{
			get { return FResourceType; }
		}

		public bool Collection 	
		{
			get { return FIsCollection; }
		}

		public bool IsAddressBook 	
		{
			get { return FIsAddressBook; }
		}

		public bool BackLink 	
		{
			get { return FBackLink; }
		}

		public bool SupportsExclusiveLock
		{
			get { return FSupportsExclusiveLock; }
		}

		public bool SupportsSharedLock 	
		{
			get { return FSupportsSharedLock; }
		}

		public TElWebDAVLockList Locks
		{
			get { return FLocks; }
		}
	}
	
	/// <summary>
	/// One failed response entry. The constructor requires DAV: href and status children and throws
	/// EElWebDAVClientError without them. Error and responsedescription are optional and stay null
	/// when absent.
	/// </summary>
	public class TElWebDAVErrorResponse : TSBDisposableBase
	{
		protected internal string FHref;
		protected internal string FStatus;
		protected internal string FError;
		protected internal string FDescription;

		public TElWebDAVErrorResponse(TElXMLDOMNode Node)
		{
			TElXMLDOMNode CurrNode = SBXMLUtils.__Global.FindChildElement(Node as TElXMLDOMElement, "href", "DAV:", "");
			if (CurrNode == null)
				throw new EElWebDAVClientError(178177, "Invalid XML structure");
			FHref = __Global.DecodeXMLURL((CurrNode as TElXMLDOMElement).TextContent);

			CurrNode = SBXMLUtils.__Global.FindChildElement(Node as TElXMLDOMElement, "status", "DAV:", "");
			if (CurrNode == null)
				throw new EElWebDAVClientError(178177, "Invalid XML structure");
			FStatus = (CurrNode as TElXMLDOMElement).TextContent;

			CurrNode = SBXMLUtils.__Global.FindChildElement(Node as TElXMLDOMElement, "error", "DAV:", "");
			// Only the text content of the error element is kept, so any nested condition elements
			// contribute just their text.
			if (CurrNode != null)
				FError = (CurrNode as TElXMLDOMElement).TextContent;

			CurrNode = SBXMLUtils.__Global.FindChildElement(Node as TElXMLDOMElement, "responsedescription", "DAV:", "");
			if (CurrNode != null)
				FDescription = (CurrNode as TElXMLDOMElement).TextContent;
		}

		public override void Destroy()
		{
			FHref = "";
			FStatus = "";
			FError = "";
			FDescription = "";
			base.Destroy();
		}
		
		public string URL
		{
			get { return FHref; }
		}

		public string Status 	
		{
			get { return FStatus; }
		}

		public string Error 	
		{
			get { return FError; }
		}

		public string Description	
		{
			get { return FDescription; }
		}
	}
	
	/// <summary>
	/// An owning list of storage objects. Add is internal, so entries come from this assembly only.
	/// Clear and Destroy free every entry, so objects taken from the list must be cloned to outlive
	/// it.
	/// </summary>
	public class TElWebDAVObjectList : TSBDisposableBase
	{
		protected internal ArrayList FList;

		protected internal void Add(TElWebDAVStorageObject O)
		{
			FList.Add(O);
		}

		protected internal TElWebDAVStorageObject GetObject(int Index)
		{
			return FList[Index] as TElWebDAVStorageObject;
		}

		protected internal int GetCount()
		{
			return FList.Count;
		}

		public TElWebDAVObjectList()
		{
			FList = new ArrayList();
		}

		public override void Destroy()
		{
			Clear();
			object localFList = FList;
			SBUtils.__Global.FreeAndNil(ref localFList);
			FList = (ArrayList)localFList;
			base.Destroy();
		}
		
		public void Clear()
		{
			int I;
			TElWebDAVStorageObject CurrObj;
			int Hi = FList.Count - 1;
			for (I = 0; I <= Hi; I++)
			{
				// Each element is freed before the ArrayList itself is cleared, so the list never
				// holds references to freed objects afterwards.
				CurrObj = FList[I] as TElWebDAVStorageObject;
				object localCurrObj = CurrObj;
				SBUtils.__Global.FreeAndNil(ref localCurrObj);
				CurrObj = (TElWebDAVStorageObject)localCurrObj;
			}
			FList.Clear();
		}

		[IndexerName("Objects")]
		public TElWebDAVStorageObject this[int Index]
		{
			get { return GetObject(Index); }
		}

		public int Count
		{
			get { return GetCount(); }
		}
	}
	
	/// <summary>
	/// The same ownership rules as TElWebDAVObjectList, applied to error responses.
	/// </summary>
	public class TElWebDAVErrorList : TSBDisposableBase
	{
		protected internal ArrayList FList;

		protected internal void Add(TElWebDAVErrorResponse O)
		{
			FList.Add(O);
		}

		protected internal TElWebDAVErrorResponse GetObject(int Index)
		{
			return FList[Index] as TElWebDAVErrorResponse;
		}

		protected internal int GetCount()
		{
			return FList.Count;
		}

		public TElWebDAVErrorList()
		{
			FList = new ArrayList();
		}

		/// <summary>
		/// Frees every error response and then the ArrayList itself. The loop repeats Clear's work
		/// instead of calling it.
		/// </summary>
		public override void Destroy()
		{
			int I;
			TElWebDAVErrorResponse CurrObj;
			int Hi = FList.Count - 1;
			for (I = 0; I <= Hi; I++)
			{
				CurrObj = FList[I] as TElWebDAVErrorResponse;
				object localCurrObj = CurrObj;
				SBUtils.__Global.FreeAndNil(ref localCurrObj);
				CurrObj = (TElWebDAVErrorResponse)localCurrObj;
			}
			object localFList = FList;
			SBUtils.__Global.FreeAndNil(ref localFList);
			FList = (ArrayList)localFList;
			base.Destroy();
		}
		
		public void Clear()
		{
			int I;
			TElWebDAVErrorResponse CurrObj;
			int Hi = FList.Count - 1;
			for (I = 0; I <= Hi; I++)
			{
				CurrObj = FList[I] as TElWebDAVErrorResponse;
				object localCurrObj = CurrObj;
				SBUtils.__Global.FreeAndNil(ref localCurrObj);
				CurrObj = (TElWebDAVErrorResponse)localCurrObj;
			}
			FList.Clear();
		}

		[IndexerName("Objects")]
		public TElWebDAVErrorResponse this[int Index]
		{
			get { return GetObject(Index); }
		}

		public int Count
		{
			get { return GetCount(); }
		}
	}
}
