namespace SBCertRetriever
{
	public class __Global
	{
		private static TElCertificateRetrieverManager G_Manager;
		private static readonly object G_Lock = new object();

		/// <summary>The process-wide certificate retriever manager, made on first use.</summary>
		public static TElCertificateRetrieverManager CertificateRetrieverManagerAddRef()
		{
			lock (G_Lock)
			{
				if (G_Manager == null)
					G_Manager = new TElCertificateRetrieverManager();
				return G_Manager;
			}
		}
	}
}
