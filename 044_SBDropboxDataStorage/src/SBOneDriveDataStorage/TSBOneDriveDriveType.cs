namespace SBOneDriveDataStorage
{
	/// <summary>
	/// The Graph "driveType": "personal", "business", or "documentLibrary" (a group's or site's
	/// drive). The callers use two generations' prefixes; sbddtBusiness names odtBusiness.
	/// </summary>
	public enum TSBOneDriveDriveType
	{
		odtUnknown,
		odtPersonal,
		odtBusiness,
		odtGroup,
		sbddtBusiness = odtBusiness
	}
}
