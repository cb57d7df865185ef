namespace SecureBlackbox.System
{
	public static partial class Unit
	{
		/// <summary>
		/// The message of a resource-key constant ("Unit:Name"). The units' message tables are not
		/// in the tree, so the key itself is the message.
		/// </summary>
		public static string GetResourceString(global::System.Type UnitType, string Key)
		{
			return Key;
		}
	}
}
