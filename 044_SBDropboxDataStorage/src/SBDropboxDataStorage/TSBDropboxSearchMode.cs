namespace SBDropboxDataStorage
{
	/// <summary>Values of the file-sync service's JSON field of this name.</summary>
	public enum TSBDropboxSearchMode
	{
		smFilename,
		smFilenameAndContent,
		smDeleted,
		dsmFilename = smFilename,
		dsmDeletedFilename = smDeleted
	}
}
