namespace SBCRLStorage
{
	/// <summary>
	/// Adding a list held as TElAbstractCRL, as the PAdES revocation lists hand them in.
	/// </summary>
	public partial class TElMemoryCRLStorage
	{
		public int Add(SBCRL.TElAbstractCRL CRL)
		{
			SBCRL.TElCertificateRevocationList List = CRL as SBCRL.TElCertificateRevocationList;
			if (List != null)
				return Add(List);
			List = new SBCRL.TElCertificateRevocationList(null);
			try
			{
				List.Assign(CRL);
				return Add(List);
			}
			finally
			{
				List.Dispose();
			}
		}
	}
}
