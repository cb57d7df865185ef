namespace SecureBlackbox.System
{
	/// <summary>
	/// Pascal's TClass, the reference to any class.
	/// </summary>
	public class TClass : __na21253d601aa31a4612b438b
	{
	}
}
