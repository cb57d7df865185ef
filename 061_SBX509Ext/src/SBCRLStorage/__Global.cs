namespace SBCRLStorage
{
	public class __Global
	{
		private static TElCRLManager G_CRLManager;
		private static readonly object G_Lock = new object();

		/// <summary>The process-wide CRL manager, made on first use.</summary>
		public static TElCRLManager CRLManagerAddRef()
		{
			lock (G_Lock)
			{
				if (G_CRLManager == null)
					G_CRLManager = new TElCRLManager();
				return G_CRLManager;
			}
		}
	}
}
