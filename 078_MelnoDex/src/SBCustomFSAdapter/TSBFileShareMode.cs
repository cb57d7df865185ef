namespace SBCustomFSAdapter
{
	/// <summary>
	/// How others may share a file while it is open. The parts name the same modes several ways
	/// (transpiler generations); the aliases keep one value per mode.
	/// </summary>
	public enum TSBFileShareMode
	{
		fsmNone = 0,
		smNone = 0,
		smDenyAll = 0,
		smShareNone = 0,
		fsmExclusive = 0,
		fmShareExclusive = 0,
		fsmRead = 1,
		fsmShareRead = 1,
		smShareRead = 1,
		smSharedRead = 1,
		smAllowRead = 1,
		smDenyWrite = 1,
		fsmDenyWrite = 1,
		fsDenyWrite = 1,
		fsmWrite = 2,
		fsmReadWrite = 3,
		smReadWrite = 3,
		smAllowAll = 3,
		smDenyNoneMode = 3,
		fmShareReadWrite = 3,
		fsDelete = 4
	}
}
