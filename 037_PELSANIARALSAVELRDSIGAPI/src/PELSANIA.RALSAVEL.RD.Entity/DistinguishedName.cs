using System.Collections.Generic;
using System.Text;

namespace PELSANIA.RALSAVEL.RD.Entity
{
	/// <summary>
	/// The attributes of a distinguished name in the text form .NET gives (X509Certificate2.Subject,
	/// Issuer): "CN=..., SERIALNUMBER=..., OID.2.5.4.97=..." with quoted values, or RFC 4514's (an XML
	/// signature's X509SubjectName): "2.5.4.5=#1311..." with the value's BER in hex; absent ones are null.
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
						attributes[p.Substring(0, eq).Trim().ToUpperInvariant()] = Value(p.Substring(eq + 1).Trim());
					part.Clear();
				}
				else
					part.Append(c);
			}
		}

		/// <summary>A "#" value's string: the BER's content after its tag and length.</summary>
		static string Value(string v)
		{
			if (v.Length < 5 || v[0] != '#' || v.Length % 2 == 0)
				return v;
			var b = new byte[v.Length / 2];
			for (int i = 0; i < b.Length; i++)
				if (!byte.TryParse(v.Substring(1 + 2 * i, 2), System.Globalization.NumberStyles.HexNumber, null, out b[i]))
					return v;
			int h = b[1] < 0x80 ? 2 : 2 + (b[1] & 0x7F);
			return h <= b.Length ? Encoding.UTF8.GetString(b, h, b.Length - h) : v;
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
		public string SerialNumber => Get("SERIALNUMBER", "OID.2.5.4.5", "2.5.4.5");
		public string OrganizationIdentifier => Get("ORGANIZATIONIDENTIFIER", "OID.2.5.4.97");
	}
}
