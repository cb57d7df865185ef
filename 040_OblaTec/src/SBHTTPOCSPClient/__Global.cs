namespace SBHTTPOCSPClient
{
	public class __Global
	{
		/// <summary>
		/// The certificate validator of this library checks OCSP only against the responses it is
		/// given (AddKnownOCSPResponses) and asks no manager for an OCSP client, so there is no
		/// client factory to register: revocation is fetched through CRLs (SBHTTPCRL).
		/// </summary>
		public static void RegisterHTTPOCSPClientFactory()
		{
		}
	}
}
