namespace SBSharedResource
{
	/// <summary>
	/// The SBSharedResource unit, whose class constructor other units run before their own; it has no
	/// unit-level state to set up.
	/// </summary>
	public static class Unit
	{
	}
}
