namespace SBPEM
{
	/// <summary>
	/// Exposes the __Global members under SBPEM.Unit.
	/// </summary>
	public class Unit : __Global
	{
	}
}
