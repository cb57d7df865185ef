namespace SBAuthenticode
{
	/// <summary>
	/// A legacy Authenticode countersignature timestamp, or an RFC 3161 (trusted) one.
	/// </summary>
	public enum TSBAuthenticodeTimestampType
	{
		actLegacy,
		actTrusted
	}
}
