namespace SBOneDriveDataStorage
{
	/// <summary>
	/// Which drives of an owner (the user, the company, each group) RefreshDrives loads: none,
	/// the owner's default drive, or all of its drives.
	/// </summary>
	public enum TSBOneDriveDrivesUsage
	{
		oduNone,
		oduDefault,
		oduAll
	}
}
