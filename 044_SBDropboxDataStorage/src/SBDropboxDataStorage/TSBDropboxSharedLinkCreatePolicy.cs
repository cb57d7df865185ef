namespace SBDropboxDataStorage
{
	/// <summary>Values of the file-sync service's JSON field of this name.</summary>
	public enum TSBDropboxSharedLinkCreatePolicy
	{
		dcpUnknown,
		dcpDefaultPublic,
		dcpDefaultTeampOnly,
		dcpTeamOnly
	}
}
