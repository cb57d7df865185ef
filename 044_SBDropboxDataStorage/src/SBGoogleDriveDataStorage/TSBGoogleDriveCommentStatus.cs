namespace SBGoogleDriveDataStorage
{
	/// <summary>
	/// Status of a comment (drive v2 "status": open, resolved).
	/// </summary>
	public enum TSBGoogleDriveCommentStatus
	{
		gdcsOpen,
		gdcsResolved
	}
}
