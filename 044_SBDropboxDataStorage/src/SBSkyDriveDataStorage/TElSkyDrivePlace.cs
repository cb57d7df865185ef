namespace SBSkyDriveDataStorage
{
	/// <summary>
	/// The places a listing may stand for; only these count as real folders (IsRealFolder).
	/// </summary>
	public enum TElSkyDrivePlace
	{
		sdpAnywhere,
		sdpMySkyDrive,
		sdpSharedAppFolder
	}
}
