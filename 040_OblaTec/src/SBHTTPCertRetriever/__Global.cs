namespace SBHTTPCertRetriever
{
	public class __Global
	{
		/// <summary>
		/// The certificate validator of this library builds chains from the certificates it is
		/// given and asks no manager for a certificate retriever, so there is no factory to register.
		/// </summary>
		public static void RegisterHTTPCertificateRetrieverFactory()
		{
		}
	}
}
