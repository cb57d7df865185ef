namespace SBMath
{
	/// <summary>
	/// Called between steps of a long operation; returning false cancels it.
	/// </summary>
	public delegate bool TSBMathProgressFunc(object Data);
}
