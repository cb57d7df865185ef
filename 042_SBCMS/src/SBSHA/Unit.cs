namespace SBSHA
{
	/// <summary>
	/// Exposes the __Global members under SBSHA.Unit.
	/// </summary>
	public class Unit : __Global
	{
		public Unit()
		{
		}
	}
}
