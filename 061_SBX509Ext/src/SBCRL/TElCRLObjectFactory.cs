namespace SBCRL
{
	/// <summary>
	/// Creates the revocation list objects that lists of revocation data fill.
	/// </summary>
	public class TElCRLObjectFactory
	{
		public TElAbstractCRL CreateDefaultCRLObject()
		{
			return new TElCertificateRevocationList();
		}
	}
}
