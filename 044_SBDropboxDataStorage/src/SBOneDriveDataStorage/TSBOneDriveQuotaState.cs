namespace SBOneDriveDataStorage
{
	/// <summary>
	/// The Graph quota "state": "normal", "nearing", "critical" or "exceeded".
	/// </summary>
	public enum TSBOneDriveQuotaState
	{
		odqUnknown,
		odqNormal,
		odqNearing,
		odqCritical,
		odqExceeded
	}
}
