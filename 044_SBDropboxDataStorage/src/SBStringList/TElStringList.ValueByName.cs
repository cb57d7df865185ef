namespace SBStringList
{
	public partial class TElStringList
	{
		/// <summary>
		/// The value of the "name=value" line of that name; empty when there is none.
		/// </summary>
		public string Value(string Name)
		{
			return get_Values(Name);
		}
	}
}
