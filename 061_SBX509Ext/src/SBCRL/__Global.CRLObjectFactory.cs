namespace SBCRL
{
	/// <summary>
	/// The CRL object factory that lists of revocation data use.
	/// </summary>
	public partial class __Global
	{
		private static readonly TElCRLObjectFactory G_CRLObjectFactory = new TElCRLObjectFactory();

		public static TElCRLObjectFactory CRLObjectFactory()
		{
			return G_CRLObjectFactory;
		}
	}
}
