namespace SBGoogleDriveDataStorage
{
	/// <summary>
	/// Role of a permission (drive v2 "role": reader, writer, owner).
	/// </summary>
	public enum TSBGoogleDriveUserRole
	{
		gdurReader,
		gdurWriter,
		gdurOwner
	}
}
