namespace SBArcBase
{
	public static class __Global
	{
		internal static long G_TickCounter = 0;
		static bool G_UseUTCTimeInNewEntries = true;

		/// <summary>Counts the operations done while evaluating (no verified licence key).</summary>
		public static void TickCounter()
		{
			G_TickCounter++;
		}

		/// <summary>Whether new entries take their file times in UTC (true) or local time.</summary>
		public static bool GetUseUTCTimeInNewEntries()
		{
			return G_UseUTCTimeInNewEntries;
		}

		public static void SetUseUTCTimeInNewEntries(bool Value)
		{
			G_UseUTCTimeInNewEntries = Value;
		}
	}
}
