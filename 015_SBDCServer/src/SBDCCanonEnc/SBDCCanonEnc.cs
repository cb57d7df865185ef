namespace SBDCCanonEnc
{
	public class __Global
	{
		/// <summary>
		/// The one shared canonical encoding, created on first use.
		/// </summary>
		public static SBDCEnc.TElDCEncoding DCCanonEncoding()
		{
			if (G_DCCanonEncoding == null)
				G_DCCanonEncoding = new TElDCCanonEncoding();
			return G_DCCanonEncoding;
		}

		internal static SBDCEnc.TElDCEncoding G_DCCanonEncoding = null;
	}
}
