namespace SBOfficeSecurity
{
	/// <summary>
	/// The outcome of checking one signed ODF entry.
	/// </summary>
	public enum TSBOpenOfficeEntryValidationStatus
	{
		Unknown,
		Valid,
		InvalidDigest,
		EntryIsMissing
	}
}
