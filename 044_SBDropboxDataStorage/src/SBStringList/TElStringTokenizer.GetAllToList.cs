namespace SBStringList
{
	public partial class TElStringTokenizer
	{
		/// <summary>
		/// Adds all tokens from the start to Output.
		/// </summary>
		public void GetAll(TElStringList Output)
		{
			Output.AddStrings(GetAll());
		}
	}
}
