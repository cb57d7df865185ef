/*
 * Keeps an in-memory cookie store grouped by domain key: each TElCookieDomain owns a list of
 * TElCookie objects, and TElCookieManager owns the list of domains behind a shared lock.
 * SetCookiesForURL parses server cookie strings for a URL, fills in a default domain and path, and
 * checks them against the request host. It then adds, replaces or removes entries in the matching
 * domain, creating that domain on first use. GetCookiesForURL walks the domains whose key matches
 * the request host, deletes expired cookies as it goes, and joins the matching ones into one
 * request header value. SaveToStream and LoadFromStream move persistent cookies to and from an XML
 * document.
 */
using System;
using System.Text;
using SBUtils;
using SBTypes;
using SBSharedResource;
using SBXMLCore;
using SBStringList;
using SBConstants;
using System.ComponentModel;
using System.Globalization;

namespace SBCookieMgr
{
	/// <summary>
	/// One domain key, such as ".example.com" or a bare host for host-only cookies, with the
	/// cookies filed under it; the manager looks these up by Domain.
	/// </summary>
	public class TElCookieDomain : TSBDisposableBase
	{
		protected string FDomain;
		/// <summary>
		/// Owns its TElCookie objects: Clear and Destroy free them.
		/// </summary>
		protected System.Collections.ArrayList FCookies;

		protected TElCookie GetCookies(int Index)
		{
			return FCookies[Index] as TElCookie;
		}

		protected int GetCookieCount()
		{
			return FCookies.Count;
		}
		
		public TElCookieDomain()
		{
			FCookies = new System.Collections.ArrayList();
		}

		public override void Destroy()
		{
			Clear();
			FDomain = "";
			base.Destroy();
		}

		/// <summary>
		/// Appending a cookie that is already in the list is ignored, so the same object is never
		/// stored twice.
		/// </summary>
		public void AddCookie(TElCookie ACookie)
		{
			if (FCookies.IndexOf(ACookie) == -1)
				FCookies.Add(ACookie);
		}

		/// <summary>
		/// Walks backwards and frees each cookie before emptying the list, so every cookie still
		/// held is freed exactly once.
		/// </summary>
		public void Clear()
		{
			TElCookie Cookie;
			object Obj;
			for (int i = FCookies.Count - 1; i >= 0; i--)
			{
				Cookie = FCookies[i] as TElCookie;
				Obj = Cookie;
				SBUtils.__Global.FreeAndNil(ref Obj);
			}
			FCookies.Clear();
		}
		
		/// <summary>
		/// Only drops the reference; unlike Clear, this does not free the cookie.
		/// </summary>
		public void RemoveCookie(TElCookie ACookie)
		{
			FCookies.Remove(ACookie);
		}

		/// <summary>
		/// An index outside 0..CookieCount-1 is silently ignored, whereas the indexer would throw
		/// on it.
		/// </summary>
		public void DeleteCookie(int index)
		{
			if (index >= 0 && index < CookieCount)
				FCookies.RemoveAt(index);
		}

		/// <summary>
		/// Returns the stored cookie with the same identity, or null. Name and domain are compared
		/// case-insensitively, while path and port must match exactly. SetCookiesForURL uses the
		/// result to decide between adding, replacing and removing.
		/// </summary>
		public TElCookie FindSameCookie(TElCookie Cookie)
		{
			int i;
			TElCookie Result = null;
			string Name, Domain;

			Name = Cookie.Name.ToUpper(CultureInfo.InvariantCulture);
			Domain = Cookie.Domain.ToUpper(CultureInfo.InvariantCulture);
			try
			{
				for (i = 0; i <= CookieCount - 1; i++)
				{
					if (this[i].Name.ToUpper(CultureInfo.InvariantCulture) != Name)
						continue;
					if (this[i].Domain.ToUpper(CultureInfo.InvariantCulture) != Domain)
						continue;
					if (this[i].Path != Cookie.Path)
						continue;
					if (this[i].Port != Cookie.Port)
						continue;
					Result = FCookies[i] as TElCookie;
					break;
				}
			}
			finally
			{
				Name = "";
				Domain = "";
			}
			return Result;
		}

		[System.Runtime.CompilerServices.IndexerName("Cookies")]
		public TElCookie this[int Index]
		{
			get
			{
				return GetCookies(Index);
			}
		}

		public int CookieCount
		{
			get
			{
				return GetCookieCount();
			}
		}

		public string Domain
		{
			get
			{
				return FDomain;
			}
			
			set
			{
				FDomain = value;
			}
		}
	}

	/// <summary>
	/// Thread-shared cookie jar; every public method that touches FCookieDomains goes through
	/// FDomainLock.
	/// </summary>
	[ToolboxItem(true)]
	public class TElCookieManager : TSBControlBase
	{	
		private System.Collections.ArrayList FCookieDomains;
		/// <summary>
		/// Write access guards every change to the domain list and to the cookies in it;
		/// SaveToStream only reads and takes the read side.
		/// </summary>
		private TElSharedResource FDomainLock;

		/// <summary>
		/// Decides whether a stored cookie applies to a request for Domain, Path and Port. It
		/// returns false unless the domain matches, the path is a prefix at a segment boundary,
		/// and, when the cookie carries a port list, the request port is in it.
		/// </summary>
		private bool CookieMatches(TElCookie Cookie, string Domain, string Path, int Port)
		{
			string CookiePath;
			TElStringList List = null;
			TElStringTokenizer Tokens = null;
			bool PortMatch, Result = false;
			int i;
			object Obj;

			// Bit 16 of Included is the one the code pairs with Domain; a cookie without it, or
			// with an empty request host, never matches.
			if (SBStrUtils.__Global.StringIsEmpty(Domain) || ((Cookie.Included & 16) == 0) ||
				!__Global.DomainsMatch(Domain, Cookie.Domain, Cookie.HostOnly))
				return Result;
			CookiePath = Cookie.Path;
			if (SBStrUtils.__Global.StringIsEmpty(CookiePath) || SBStrUtils.__Global.StringIsEmpty(Path) || ((Cookie.Included & 32) == 0))
					return Result;
			// A trailing slash is added so the prefix test stops at a segment boundary. For
			// example, cookie path "/docs" becomes "/docs/", so "/docs/a" matches but "/docsx"
			// does not, and a request for exactly "/docs" skips the slash and still matches.
			if ((CookiePath[CookiePath.Length - 1] != '/') && (Path != CookiePath))
				CookiePath += "/";
			if (!SBStrUtils.__Global.StringStartsWith(Path, CookiePath))
				return Result;
			CookiePath = "";
			if ((Cookie.Included & 64) == 64)
			{
				if (SBStrUtils.__Global.StringIsEmpty(Cookie.Port))
					return Result;
				// A comma after the first character marks a port list. It is split on commas and
				// semicolons with quotes and spaces trimmed, and it matches if any token parses to
				// the request port.
				if (SBStrUtils.__Global.StringIndexOf(Cookie.Port, ',') > 0)
				{
					Tokens = new TElStringTokenizer();
					try
					{
						Tokens.Delimiters = ";,";
						Tokens.OpeningQuote = '"';
						Tokens.ClosingQuote = '"';
						Tokens.TrimQuotes = true;
						Tokens.TrimSpaces = true;
						Tokens.ReturnEmptyTokens = false;
						Tokens.SourceString = Cookie.Port;

						List = Tokens.GetAll();

						PortMatch = false;
						try
						{
							for (i = 0; i <= List.Count - 1; i++)
							{
								if (Int32.Parse(List.get_Strings(i)) == Port)
								{
									PortMatch = true;
									break;
								}
							}
						}
						catch (Exception E)
						{
							// A token that is not a number ends the match as false, unless
							// DefaultExceptionHandler asks for the exception to be rethrown.
							if (SBUtils.__Global.DefaultExceptionHandler(E))
								throw;

							return Result;
						}
						if (!PortMatch)
							return Result;
					}
					finally
					{
						Obj = List;
						SBUtils.__Global.FreeAndNil(ref Obj);
						List = null;
						Obj = Tokens;
						SBUtils.__Global.FreeAndNil(ref Obj);
						Tokens = null;
					}
				}
				else
				{
					try
					{
						if (Int32.Parse(Cookie.Port) != Port)
							return Result;
					}
					catch (Exception E)
					{
						if (SBUtils.__Global.DefaultExceptionHandler(E))
							throw;

						return Result;
					}
				}
			}			
			return true;
		}

		/// <summary>
		/// Stricter check used before storing a server cookie: it must first match the request,
		/// then pass the domain-shape and host-prefix tests below.
		/// </summary>
		private bool ValidateCookie(TElCookie Cookie, string Host, string Path, int Port)
		{
			string Domainq;
			int position;
			bool Result = CookieMatches(Cookie, Host, Path, Port);
			if (!Result)
				return Result;

			Result = false;
            if (Cookie.Domain == null || Cookie.Domain.Length < 2)
                return Result;

			// Domainq always starts with a dot, so it can be searched for inside the host as a
			// suffix label.
			if (Cookie.Domain[0] != '.')
				Domainq = "." + Cookie.Domain;
			else
				Domainq = Cookie.Domain;

			// Rejects a domain with no inner dot unless it is ".local". For example, "com" gives
			// Domainq ".com", whose inner text "c" has no dot, so it is refused; "example.com"
			// contains a dot and passes.
			if ((SBStrUtils.__Global.StringIndexOf(SBStrUtils.__Global.StringSubstring(Domainq, 1, Cookie.Domain.Length - 2), '.') < 0) &&
				(SBStrUtils.__Global.StringToLowerInvariant(Cookie.Domain) != ".local"))
				return Result;

			position = SBStrUtils.__Global.StringIndexOf(SBStrUtils.__Global.StringToUpperInvariant(Host), SBStrUtils.__Global.StringToUpperInvariant(Domainq));
			string s;
			if (position > 0)
				s = SBStrUtils.__Global.StringSubstring(Host, 0, position);
			else
				s = "";

			Result = SBStrUtils.__Global.StringIndexOf(s, '.') < 0;

			Domainq = "";
			s = "";
			return Result;
		}

		/// <summary>
		/// Fills in what the server cookie left out: the request host as a host-only domain, the
		/// request path, a non-persistent lifetime when bit 4 (the expiry bit) is clear, and the
		/// quoted request port.
		/// </summary>
		private void SetCookieDefaults(string Host, string Path, int Port, TElCookie Cookie)
		{
			if ((Cookie.Included & 16) == 0)
			{
				Cookie.Domain = Host;
				Cookie.FIncluded = Cookie.Included | 16;
				Cookie.FHostOnly = true;
			}
			if ((Cookie.Included & 32) == 0)
			{
				Cookie.Path = Path;
				Cookie.FIncluded = Cookie.Included | 32;
			}
			if ((Cookie.Included & 4) == 0)
				Cookie.Persistent = false;
			if (((Cookie.Included & 64) == 64) && (SBStrUtils.__Global.StringIsEmpty(Cookie.Port)))
			{
				Cookie.Port = "\"" + Port.ToString() + "\"";
				Cookie.FIncluded = Cookie.Included | 64;
			}
		}

		protected int GetDomainCount()
		{
			return FCookieDomains.Count;
		}
		
		protected TElCookieDomain GetDomains(int Index)
		{
			return FCookieDomains[Index] as TElCookieDomain;
		}


		public TElCookieManager()
		{
			FCookieDomains = new System.Collections.ArrayList();
			FDomainLock = new TElSharedResource();
		}

		/// <summary>
		/// Frees every domain object before emptying the list, under the write lock.
		/// </summary>
		public void Clear()
		{
			FDomainLock.WaitToWrite();
			try
			{
				for (int i = 0; i <= FCookieDomains.Count - 1; i++)
					(FCookieDomains[i] as TElCookieDomain).Free();
				FCookieDomains.Clear();
			}
			finally
			{
				FDomainLock.Done();
			}
		}

		/// <summary>
		/// Clear must run before FDomainLock is freed, because Clear itself takes that lock.
		/// </summary>
		public override void Destroy()
		{
			Clear();
			object Obj = FDomainLock;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FDomainLock = null;
			Obj = FCookieDomains;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FCookieDomains = null;
			base.Destroy();
		}
		
		public void AddDomain(TElCookieDomain Domain)
		{
			FDomainLock.WaitToWrite();
			try
			{
				FCookieDomains.Add(Domain);
			}
			finally
			{
				FDomainLock.Done();
			}
		}

		public void DeleteDomain(int Index)
		{
			FDomainLock.WaitToWrite();
			try
			{
				if (Index >= 0 && Index < DomainCount)
					FCookieDomains.RemoveAt(Index);
			}
			finally
			{
				FDomainLock.Done();
			}
		}

		public void RemoveDomain(TElCookieDomain Domain)
		{
			FDomainLock.WaitToWrite();
			try
			{
				FCookieDomains.Remove(Domain);
			}
			finally
			{
				FDomainLock.Done();
			}
		}

		/// <summary>
		/// Appends the domains found in the stream to those already held rather than replacing
		/// them. Each element child of Domains becomes a domain keyed by its Host attribute, and
		/// each element child of that becomes a cookie.
		/// </summary>
		public void LoadFromStream(System.IO.Stream Stream)
		{
			FDomainLock.WaitToWrite();
			try
			{
				TElXMLDOMDocument doc = new TElXMLDOMDocument();
				try
				{
					doc.LoadFromStream(Stream);
					TElXMLDOMNode Cookies = doc.FindNode("Cookies");
					if (Cookies == null)
						return;

					TElXMLDOMNode Domains = Cookies.FindNode("Domains");
					if (Domains != null && Domains.ChildNodes != null)
					{
						TElXMLDOMNode Node;
						for (int i = 0; i <= Domains.ChildNodes.Length - 1; i++)
						{
							Node = Domains.ChildNodes.get_ItemDefault(i);
							// Non-element children, such as whitespace text, are skipped at both
							// levels.
							if (Node is TElXMLDOMElement)
							{
								TElCookieDomain NDomain = new TElCookieDomain();
								NDomain.Domain =  (Node as TElXMLDOMElement).get_AttribStrings("Host");
								for (int j = 0; j <= Node.ChildNodes.Length - 1; j++)
								{
									if (Node.ChildNodes.get_ItemDefault(j) is TElXMLDOMElement)
									{
										TElXMLDOMElement elm = (Node.ChildNodes.get_ItemDefault(j) as TElXMLDOMElement);
										TElCookie NCookie = new TElCookie();
										NCookie.LoadFromXMLNode(elm);
										NDomain.AddCookie(NCookie);
									}
								}
								AddDomain(NDomain);
							}
						}
					}
				}
				finally
				{
					object Obj = doc;
					SBUtils.__Global.FreeAndNil(ref Obj);
					doc = null;
				}
			}
			finally
			{
				FDomainLock.Done();
			}
		}

		/// <summary>
		/// Writes a Cookies/Domains/Domain/Cookie tree. Every domain is written, even one left with
		/// no cookies after filtering.
		/// </summary>
		public void SaveToStream(System.IO.Stream Stream)
		{
			FDomainLock.WaitToRead();
			try
			{
				TElXMLDOMDocument doc = new TElXMLDOMDocument();
				try
				{
					TElXMLDOMElement Cookies = doc.CreateElementNS("https://www.cookie-store.example/", "Cookies");
					doc.AppendChild(Cookies);
					TElXMLDOMElement Domains = doc.CreateElementNS("https://www.cookie-store.example/", "Domains");
					Cookies.AppendChild(Domains);
					TElXMLDOMElement Domain, CookieElement;
					for (int i = 0; i <= DomainCount - 1; i++)
					{
						TElCookieDomain Dom = this[i];
						Domain = doc.CreateElementNS("https://www.cookie-store.example/", "Domain");
						Domains.AppendChild(Domain);
						Domain.set_AttribStrings("Host", Dom.Domain);
						for (int j = 0; j <= Dom.CookieCount - 1; j++)
						{
							TElCookie Cookie = Dom[j];
							// Session cookies, cookies flagged Discard, and cookies already past
							// Expires are left out of the saved store.
							if (!Cookie.Persistent)
								continue;
							if (((Cookie.Included & 8) == 8) && Cookie.Discard)
								continue;
							if (((Cookie.Included & 4) == 4) && Cookie.Expires < SBUtils.__Global.UTCNow())
								continue;
							CookieElement = doc.CreateElementNS("https://www.cookie-store.example/", "Cookie");
							Cookie.SaveToXMLNode(CookieElement);
							Domain.AppendChild(CookieElement);
						}
					}
					doc.SaveToStream(Stream);
				}
				finally
				{
					object Obj = doc;
					SBUtils.__Global.FreeAndNil(ref Obj);
					doc = null;
				}
			}
			finally
			{
				FDomainLock.Done();
			}
		}

		/// <summary>
		/// Builds the value for a request cookie header for URL. Format returns the lowest Format
		/// among the chosen cookies, or 0 when none match and the result is an empty string.
		/// </summary>
		public string GetCookiesForURL(string URL, bool SecureSession, out int Format)
		{
			int i, j;
			System.Collections.ArrayList Cookies;
			TElCookieDomain Domain;
			TElCookie Cookie;
			string s = null;
			string Host = null;
			string Scheme = null;
			string Username = null;
			string Password = null;
			string Path = null;
			string Query = null;
			string Fragment = null;
			ushort Port = 0;
			string Result = "";

			Format = 0;
			
			SBStrUtils.__Global.ParseURL(URL, false, ref Scheme, ref Username, ref Password, ref Host,
                ref Port, ref Path, ref Fragment, ref Query);

			// A URL without an explicit port gets 443 for HTTPS and 80 otherwise; both
			// CookieMatches and the port list compare against this value.
			if (Port == 0)
			{
				if (Scheme.ToUpper(CultureInfo.InvariantCulture).Equals("HTTPS"))
					Port = 443;
				else
					Port = 80;
			}
			// An HTTPS URL counts as a secure session whatever the caller passed, so Secure
			// cookies are included.
			if (Scheme.ToUpper(CultureInfo.InvariantCulture).Equals("HTTPS"))
				SecureSession = true;

			// The write side is taken even though this is a lookup, because expired cookies are
			// deleted during the scan.
			FDomainLock.WaitToWrite();
			try
			{
				Cookies = new System.Collections.ArrayList();
				try
				{
					for (i = 0; i < FCookieDomains.Count; i++)
					{
						Domain = FCookieDomains[i] as TElCookieDomain;
						if (__Global.DomainsMatch(Host, Domain.Domain, false))
						{
							j = 0;
							// j only advances when nothing was deleted, since DeleteCookie shifts
							// the next cookie into slot j.
							while (j < Domain.CookieCount)
							{
								Cookie = Domain[j];
								if ((Cookie.Included & 4) == 4 && Cookie.Expires < SBUtils.__Global.UTCNow())
									Domain.DeleteCookie(j);
								else
								{
									if (CookieMatches(Cookie, Host, Path, Port) && (!Cookie.Secure || SecureSession))
										Cookies.Add(Cookie);
									j++;
								}
							}
						}
					}
					if (Cookies.Count > 0)
					{
						// Sorted with the default comparer, so the order comes from TElCookie's
						// own comparison.
						Cookies.Sort(null);
						StringBuilder tmp = new StringBuilder();
					    // Starts at 4 and drops to the smallest Format seen, so every cookie is
					    // assembled in the oldest format any of them uses; the parts are joined
					    // with "; ".
					    Format = 4;
						for (j = 0; j <= Cookies.Count - 1; j++)
						{
							if ((Cookies[j] as TElCookie).Format < Format)
								Format = (Cookies[j] as TElCookie).Format;							
						}
						for (j = 0; j <= Cookies.Count - 1; j++)
						{						
							s = (Cookies[j] as TElCookie).AssembleClientCookie(Format);
							if (j > 0)
								tmp.Append("; ");
							tmp.Append(s);
						}

						Result = tmp.ToString();
					}
				}
				finally
				{
					object Obj = Cookies;
					SBUtils.__Global.FreeAndNil(ref Obj);
					Cookies = null;
				}
			}
			finally
			{
				FDomainLock.Done();
				Host = "";
				s = "";
				Scheme = "";
				Port = 0;
				Path = "";
				Username = "";
				Password = "";
				Query = "";
				Fragment = "";
			}
			return Result;
		}

		/// <summary>
		/// Stores the Set-Cookie style strings in CookieList as received from URL. ForceFormat
		/// above 0 overrides each parsed cookie's Format.
		/// </summary>
		public void SetCookiesForURL(string URL, TElStringList CookieList, DateTime ReceivedAt, int ForceFormat)
		{
			TElCookieDomain Domain;
			int i, j;
			string s = null;
			string Host = null;
			string Scheme = null;
			string Username = null;
			string Password = null;
			string Path = null;
			string Query = null;
			ushort Port = 0;
			TElCookie Cookie, SameCookie, NCookie;
			bool IsSession = false;
			string Dom;

			SBStrUtils.__Global.ParseURL(URL, false, ref Scheme, ref Username, ref Password, ref Host,
				ref Port, ref Path, ref s, ref Query);

			if (Port == 0)
			{
				if (Scheme.ToUpper(CultureInfo.InvariantCulture).Equals("HTTPS"))
					Port = 443;
				else
					Port = 80;
			}
			FDomainLock.WaitToWrite();
			try
			{
				// One scratch cookie is parsed into on every pass and freed at the end, so
				// anything kept in the store must be a Clone or be copied through Assign.
				Cookie = new TElCookie();
				try
				{
					for (i = 0; i <= CookieList.Count - 1; i++)
					{
						Cookie.ParseServerCookie(CookieList.get_Strings(i), ReceivedAt, ref IsSession);
						// HostOnly is decided before the domain is defaulted: a cookie without its
						// own Domain attribute is bound to this exact host.
						Cookie.FHostOnly = (Cookie.Included & 16) == 0;
						if ((Cookie.Included & 16) == 0)
						{
							Cookie.Domain = Host;
							Cookie.FIncluded = Cookie.FIncluded | 16;
						}
						if ((Cookie.Included & 32) == 0)
						{
							// The default path is the request path up to its last slash. For
							// example, "/a/b/c" gives "/a/b", and "/x" gives "/" because the
							// length is raised to at least 1.
							Cookie.Path = SBStrUtils.__Global.StringSubstring(Path, 0, Math.Max(SBStrUtils.__Global.StringLastIndexOf(Path, '/'), 1));
							Cookie.FIncluded = Cookie.FIncluded | 32;
						}
						if (ForceFormat > 0)
							Cookie.Format = ForceFormat;

						if (!ValidateCookie(Cookie, Host, Path, Port))
							continue;
						SetCookieDefaults(Host, Path, Port, Cookie);

						// Builds the domain key: an explicit domain gets a leading dot, while a
						// host-only cookie keeps the bare host. Keys are then compared
						// case-insensitively.
						if (Cookie.Domain[0] != '.')
						{
							if (!Cookie.HostOnly)
								Dom = "." + Cookie.Domain;
							else
								Dom = Cookie.Domain;
						}
						else
							Dom = Cookie.Domain;

						Domain = null;

						for (j = 0; j < FCookieDomains.Count; j++)
						{
							if (Dom.ToLower(CultureInfo.InvariantCulture) == (FCookieDomains[j] as TElCookieDomain).Domain.ToLower(CultureInfo.InvariantCulture))
							{
								Domain = FCookieDomains[j] as TElCookieDomain;
								break;
							}
						}

						if (Domain == null)
						{
							Domain = new TElCookieDomain();
							Domain.Domain = Dom;
							FCookieDomains.Add(Domain);
						}
						SameCookie = Domain.FindSameCookie(Cookie);

						// A new cookie is stored only if it has not already expired. An existing
						// one is removed when the update carries the Discard bit for a session
						// cookie or is already expired; otherwise it is overwritten in place with
						// Assign.
						if (SameCookie == null)
						{
							if ((Cookie.Included & 4) == 0 || Cookie.Expires > SBUtils.__Global.UTCNow())
							{
								NCookie = Cookie.Clone();
								Domain.AddCookie(NCookie);
							}
						}
						else if ((((Cookie.Included & 8) == 8) && IsSession) || (((Cookie.Included & 4) == 4) && Cookie.Expires < SBUtils.__Global.UTCNow()))
							Domain.RemoveCookie(SameCookie);
						else
							SameCookie.Assign(Cookie);
						}
				}
				finally
				{
					object Obj = Cookie;
					SBUtils.__Global.FreeAndNil(ref Obj);
					Cookie = null;
				}
			}
			finally
			{
				FDomainLock.Done();
				Scheme = "";
				s = "";
				Host = "";
				Username = "";
				Port = 0;
				Password = "";
				Path = "";
				Query = "";
				Dom = "";
			}
		}

		public int DomainCount
		{
			get
			{
				return GetDomainCount();
			}
		}

		[System.Runtime.CompilerServices.IndexerName("Domains")]
		public TElCookieDomain this[int Index]
		{
			get
			{
				return GetDomains(Index);
			}
		}
	}
}
