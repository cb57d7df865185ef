namespace SBCRL
{
	public partial class __Global
	{
		static TElCRLObjectFactory FCRLObjectFactory = new TElCRLObjectFactory();

		public static TElCRLObjectFactory CRLObjectFactory()
		{
			return FCRLObjectFactory;
		}
	}
}
