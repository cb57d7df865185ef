namespace SBDropboxDataStorage
{
	/// <summary>Values of the file-sync service's JSON field of this name.</summary>
	public enum TSBDropboxSharedFolderAction
	{
		sdaUnknown,
		sdaChangeOptions,
		sdaCreateLink,
		sdaEditContents,
		sdaInviteEditor,
		sdaInviteViewer,
		sdaInviteViewerNoComment,
		sdaLeaveACopy,
		sdaRelinquishMembership,
		sdaUnmount,
		sdaUnshare
	}
}
