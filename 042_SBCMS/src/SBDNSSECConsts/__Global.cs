namespace SBDNSSECConsts
{
	/// <summary>
	/// The unit's global holder that its Unit class derives from; the unit's files declare no members on it.
	/// </summary>
	public class __Global
	{
	}
}
