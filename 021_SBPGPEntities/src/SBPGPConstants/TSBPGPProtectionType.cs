namespace SBPGPConstants
{
	/// <summary>
	/// Integrity protection of encrypted data: ptNormal and ptHigh add the modification-detection code
	/// (RFC 4880, 5.13), ptLow writes the old symmetrically encrypted packet without it.
	/// </summary>
	public enum TSBPGPProtectionType
	{
		ptNone,
		ptLow,
		ptNormal,
		ptHigh
	}
}
