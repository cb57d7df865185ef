using System.Collections.Generic;
using System.Text;

namespace PELSANIA.RALSAVEL.RD.Entity
{
	/// <summary>
	/// The attributes of a distinguished name in the text form .NET gives (X509Certificate2.Subject,
	/// Issuer): "CN=..., SERIALNUMBER=..., OID.2.5.4.97=..." with quoted values; absent ones are null.
	/// </summary>
	public class DistinguishedName
	{
		readonly Dictionary<string, string> attributes = new Dictionary<string, string>();

		public DistinguishedName(string name)
		{
			Name = name;
			var part = new StringBuilder();
			bool quoted = false;
			foreach (char c in (name ?? "") + ",")
			{
				if (c == '"')
					quoted = !quoted;
				else if ((c == ',' || c == '+') && !quoted)
				{
					string p = part.ToString();
					int eq = p.IndexOf('=');
					if (eq > 0 && !attributes.ContainsKey(p.Substring(0, eq).Trim().ToUpperInvariant()))
						attributes[p.Substring(0, eq).Trim().ToUpperInvariant()] = p.Substring(eq + 1).Trim();
					part.Clear();
				}
				else
					part.Append(c);
			}
		}

		string Get(params string[] keys)
		{
			foreach (string k in keys)
				if (attributes.TryGetValue(k, out string v))
					return v;
			return null;
		}

		public string Name { get; }
		public string CommonName => Get("CN");
		public string GivenName => Get("G", "GN", "GIVENNAME", "OID.2.5.4.42");
		public string Surname => Get("SN", "SURNAME", "OID.2.5.4.4");
		public string Initials => Get("I", "INITIALS", "OID.2.5.4.43");
		public string SerialNumber => Get("SERIALNUMBER", "OID.2.5.4.5");
		public string OrganizationIdentifier => Get("ORGANIZATIONIDENTIFIER", "OID.2.5.4.97");
	}
}
