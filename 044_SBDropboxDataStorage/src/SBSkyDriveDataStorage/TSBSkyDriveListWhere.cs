namespace SBSkyDriveDataStorage
{
	/// <summary>
	/// What a listing reads: the children of the object named by its ID (the user's root folder
	/// when the ID is empty), the items shared with the user, or the recent documents.
	/// </summary>
	public enum TSBSkyDriveListWhere
	{
		sdlwID,
		sdlwShared,
		sdlwRecentDocs
	}
}
