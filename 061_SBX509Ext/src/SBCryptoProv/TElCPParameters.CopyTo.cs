namespace SBCryptoProv
{
	public partial class TElCPParameters
	{
		/// <summary>
		/// Adds these parameters to Dest.
		/// </summary>
		public void CopyTo(TElCPParameters Dest)
		{
			for (int i = 0; i < Count; i++)
				Dest.Add(get_OIDs(i), get_Values(i), get_Tags(i));
		}
	}
}
