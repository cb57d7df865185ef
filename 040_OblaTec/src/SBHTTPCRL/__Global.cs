namespace SBHTTPCRL
{
	public class __Global
	{
		internal static TElHTTPCRLRetrieverFactory G_Factory;

		/// <summary>Registers the one HTTP factory with the CRL manager, so validators fetch http(s) CRLs.</summary>
		public static void RegisterHTTPCRLRetrieverFactory()
		{
			if (G_Factory == null)
			{
				G_Factory = new TElHTTPCRLRetrieverFactory();
				SBUtils.__Global.RegisterGlobalObject(G_Factory);
				SBCRLStorage.__Global.CRLManagerAddRef().RegisterCRLRetrieverFactory(G_Factory);
			}
		}
	}
}
