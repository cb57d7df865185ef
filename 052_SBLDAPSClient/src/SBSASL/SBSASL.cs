using SBStringList;

namespace SBSASL
{
	public static class __Global
	{
		/// <summary>
		/// The client of a mechanism by its name, or null for one that is not served.
		/// </summary>
		public static TElSASLClient CreateSASLClient(string Mechanism)
		{
			switch ((Mechanism ?? "").ToUpperInvariant())
			{
				case "PLAIN": return new TElSASLClient();
				case "LOGIN": return new TElSASLLoginClient();
				case "CRAM-MD5": return new TElSASLCRAMMD5Client();
				case "XOAUTH2": return new TElSASLXOAuth2Client();
				default: return null;
			}
		}

		/// <summary>
		/// The client of the first served mechanism of the list (in its order), or null.
		/// </summary>
		public static TElSASLClient CreateSASLClient(TElStringList Mechanisms)
		{
			for (int i = 0; Mechanisms != null && i < Mechanisms.Count; i++)
			{
				TElSASLClient Result = CreateSASLClient(Mechanisms.get_Strings(i));
				if (Result != null)
					return Result;
			}
			return null;
		}

		/// <summary>
		/// The client of the first served mechanism of the array (in its order), or null.
		/// </summary>
		public static TElSASLClient CreateSASLClient(string[] Mechanisms)
		{
			for (int i = 0; Mechanisms != null && i < Mechanisms.Length; i++)
			{
				TElSASLClient Result = CreateSASLClient(Mechanisms[i]);
				if (Result != null)
					return Result;
			}
			return null;
		}
	}
}
