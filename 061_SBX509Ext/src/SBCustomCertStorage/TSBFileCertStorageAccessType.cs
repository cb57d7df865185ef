namespace SBCustomCertStorage
{
	/// <summary>
	/// Whether a file storage loads its file at once or on first access.
	/// </summary>
	public enum TSBFileCertStorageAccessType
	{
		csatImmediate,
		csatOnDemand
	}
}
