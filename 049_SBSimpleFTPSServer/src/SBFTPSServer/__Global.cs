namespace SBFTPSServer
{
	/// <summary>
	/// The SBFTPSServer unit's helpers.
	/// </summary>
	public static class __Global
	{
		internal static long G_TickCounter;

		/// <summary>Always true; counts the calls.</summary>
		internal static bool TickCounter()
		{
			G_TickCounter++;
			return true;
		}
	}
}
