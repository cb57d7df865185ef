namespace SBDropboxDataStorage
{
	/// <summary>Values of the file-sync service's JSON field of this name.</summary>
	public enum TSBDropboxPermissionDeniedReason
	{
		pdrUnknown,
		pdrFolderIsLimitedTeamFolder,
		pdrTargetIsIndirectMember,
		pdrTargetIsOwner,
		pdrTargetIsSelf,
		pdrTargetNotActive,
		pdrUserNotAllowedByOwner,
		pdrUserNotSameTeamAsOwner
	}
}
