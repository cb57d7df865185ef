namespace SBTypes
{
	/// <summary>
	/// How a multi-file copy treats the sources: copy, move, delete each after copying, delete
	/// all at the end, or synchronize.
	/// </summary>
	public enum TSBFileCopyMode
	{
		fcmCopy,
		fcmMove,
		fcmDeleteAfterCopy,
		fcmCopyDeleteAtEnd,
		fcmSynchronize,
		fcmCopyAndDelete = fcmDeleteAfterCopy
	}
}
