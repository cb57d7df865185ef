namespace SBWinCertStorage
{
	/// <summary>
	/// Pascal's LongBool, a 32-bit truth value as Windows' BOOL: 0 is false, any other value
	/// (the callbacks return -1) true.
	/// </summary>
	public enum LongBool : int
	{
		False = 0,
		True = -1
	}
}
