namespace SBGoogleDriveDataStorage
{
	/// <summary>
	/// Visibility of a custom file property (drive v2 "visibility": private, public).
	/// </summary>
	public enum TSBGoogleDrivePropertyVisibility
	{
		gdpvPrivate,
		gdpvPublic
	}
}
