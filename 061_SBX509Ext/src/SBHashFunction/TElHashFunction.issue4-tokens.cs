namespace SBHashFunction
{
	public partial class TElHashFunction
	{
		/// <summary>
		/// Hashes the whole buffer.
		/// </summary>
		public void Update(byte[] Buffer)
		{
			Update(Buffer, 0, (Buffer != null) ? Buffer.Length : 0);
		}
	}
}
