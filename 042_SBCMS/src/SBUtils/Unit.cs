namespace SBUtils
{
	/// <summary>
	/// The SBUtils unit, whose class constructor other units run before their own; its state is
	/// set up by __Global's static initializers.
	/// </summary>
	public static class Unit
	{
		static Unit()
		{
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(__Global).TypeHandle);
		}
	}
}
