namespace SBJSON
{
	/// <summary>
	/// The SBJSON unit's routines.
	/// </summary>
	public static partial class __Global
	{
		/// <summary>
		/// Parses UTF-8 JSON (TElJsonEntity.Read).
		/// </summary>
		public static TElJsonEntity Read(byte[] Data)
		{
			return TElJsonEntity.Read(Data);
		}
	}
}
