namespace SBGoogleDriveDataStorage
{
	/// <summary>
	/// Who a permission is for (drive v2 "type": user, group, domain, anyone).
	/// </summary>
	public enum TSBGoogleDrivePermissionScope
	{
		gdpsUser,
		gdpsGroup,
		gdpsDomain,
		gdpsAnyone
	}
}
