namespace SecureBlackbox.System
{
	/// <summary>
	/// The unit whose class constructor the units run before their own; it has nothing to
	/// initialize.
	/// </summary>
	public static partial class Unit
	{
	}
}
