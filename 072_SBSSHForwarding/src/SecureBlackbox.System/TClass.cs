namespace SecureBlackbox.System
{
	/// <summary>
	/// Pascal's TClass, the reference to any class.
	/// </summary>
	public class TClass : TClassReference
	{
	}
}
