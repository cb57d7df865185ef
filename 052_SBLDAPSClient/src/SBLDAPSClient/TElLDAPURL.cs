/*
 * Parses an LDAP URL once, in the constructor, into host, port, DN, attribute list, scope, filter
 * and extensions, which the properties then only read. The constructor URL-decodes the text and
 * passes its own fields to ParseLdapUrl by reference, so parsing fills them in place and any parse
 * error escapes from the constructor. Destroy frees the attribute list the object owns.
 */
using System;

using SBLDAPSCore;
using SBEncoding;
using SBStringList;
using SBStrUtils;
using SBUtils;

namespace SBLDAPSClient
{
	public class TElLDAPURL : TSBDisposableBase
	{
		private string FURL;
		private string FHost;
		private ushort FPort;
		private string FDN;
		private TElStringList FAttributes;
		private TSBLDAPScope FScope;
		private string FFilter;
		private string FExtensions;

		private void ParseLdapUrl(string URL, ref string vHost, ref ushort vPort, ref string vDN, ref TElStringList vAttributes, ref TSBLDAPScope vScope, ref string vFilter, ref string vExtensions)
		{
			string Scheme;
			string User;
			string Pass;
			string Path;
			string Params;
			string Anchor;
			TElStringList F0;

			Scheme = null;
			User = null;
			Pass = null;
			Path = null;
			Params = null;
			Anchor = null;

			F0 = new TElStringList();
			try
			{
				SBStrUtils.__Global.ParseURL(URL, true, ref Scheme, ref User, ref Pass, ref vHost, ref vPort, ref Path, ref Anchor, ref Params);
				// A port of 0 is replaced by the default 389.
				if (vPort == 0)
					vPort = (ushort)__Global.SB_LDAP_PORT;
				// The scheme check ignores letter case, so LDAP and ldap both pass, and any other
				// scheme fails with error 84.
				if (Scheme.ToUpper(System.Globalization.CultureInfo.InvariantCulture) != "LDAP")
					throw new EElLDAPSClientError(84, "Invalid LDAP URL %s", URL);
				if ((SBUtils.__Global.Length(Path) > 0) && (Path[0] == '/'))
					Path = SBStrUtils.__Global.StringRemove(Path, 0, 1);
				// Params is appended after its '?' so the '?' fields are split together with the path.
				if (SBUtils.__Global.Length(Params) > 0 && Params[0] != '?')
					Params = "?" + Params;
				// Empty fields are kept but a trailing '?' adds none, so o=x??sub?cn=a gives the
				// four fields o=x, empty, sub and cn=a; the empty attribute field then leaves the
				// attribute list empty. No fields, or more than five, is an error.
				__Global.Split(Path + Params, '?', new char[] {}, ref F0);
				if (!((F0.Count >= 1) && (F0.Count <= 5)))
					throw new EElLDAPSClientError(84, "Invalid LDAP URL %s", URL);
				vDN = (string)F0[0];

				// Attributes are split on commas with spaces dropped, so "cn, mail" gives cn and
				// mail; only a URL with no attribute field at all gets the
				// certificateRevocationList default.
				if (F0.Count >= 2) 
					__Global.Split((string)F0[1], ',', new char[] { ' ' }, ref vAttributes);
				else
					Attributes.Add("certificateRevocationList");
				if (F0.Count >= 3)
				{
					// Scope names are matched case-sensitively, and a missing scope field means
					// base.
					if ((string)F0[2] == "base")
						vScope = TSBLDAPScope.scBase;
					else if ((string)F0[2] == "one")
						vScope = TSBLDAPScope.scOneLevel;
					else if ((string)F0[2] == "sub")
						vScope = TSBLDAPScope.scSubTree;
					else
						throw new EElLDAPSClientError(84, "Invalid LDAP URL %s", URL);
				}
				else
					vScope = TSBLDAPScope.scBase;

				if (F0.Count >= 4)
				{
					vFilter = (string)F0[3];

					int t =  SBUtils.__Global.Length(vFilter);
					// Parentheses are added only when the filter neither starts with '(' nor ends
					// with ')', so cn=a becomes (cn=a).
					if (((t > 0) && (vFilter[0] != '(')) && (vFilter[t - 1] != ')'))
						vFilter = "(" + vFilter + ")";

				}
				if (F0.Count == 5)
					vExtensions = (string)F0[4];
			}
			finally
			{
				object list = F0;
				SBUtils.__Global.FreeAndNil(ref list);
				F0 = list as TElStringList;
				Scheme = "";
				User = "";
				Pass = "";
				Path = "";
				Params = "";
				Anchor = "";
			}
		}

		public TElLDAPURL(string URL)
			: base()
		{
			FURL = URL;
			FAttributes = new TElStringList();
			FHost = "";
			FDN = "";
			FFilter = "";
			FExtensions = "";
			FScope = TSBLDAPScope.scBase;
			ParseLdapUrl(SBEncoding.__Global.URLDecode(URL, false), ref FHost, ref FPort,
				 ref FDN, ref FAttributes, ref FScope, ref FFilter, ref FExtensions);
		}

		override public void Destroy()
		{
			object list = FAttributes;
			SBUtils.__Global.FreeAndNil(ref list);
			FAttributes = list as TElStringList;
			FHost = "";
			FDN = "";
			FFilter = "";
			FExtensions = "";
			base.Destroy();
		}

		public string URL { get { return FURL; } }

		public string Host { get { return FHost; } }

		public ushort Port { get { return FPort; } }

		public string DN { get { return FDN; } }

		public TElStringList Attributes { get { return FAttributes; } }

		public TSBLDAPScope Scope { get { return FScope; } }

		public string Filter { get { return FFilter; } }

		public string Extensions { get { return FExtensions; } }
	}
}
