namespace SBUtils
{
	/// <summary>
	/// The set of TSBLicenseType values a verified licence key grants.
	/// </summary>
	public partial class TSBLicenseTypes : TElSet
	{
		public TSBLicenseTypes() : base()
		{
		}
	}
}
