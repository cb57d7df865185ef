namespace SBRDN
{
	/// <summary>
	/// Exposes the __Global members under SBRDN.Unit.
	/// </summary>
	public class Unit : __Global
	{
	}
}
