namespace SBGoogleDriveDataStorage
{
	/// <summary>
	/// What a reply does to its comment (drive v2 "verb": none, resolve, reopen).
	/// </summary>
	public enum TSBGoogleDriveReplyAction
	{
		gdraNoAction,
		gdraResolve,
		gdraReopen
	}
}
