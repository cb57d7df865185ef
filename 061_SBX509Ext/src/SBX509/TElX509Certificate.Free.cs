namespace SBX509
{
	/// <summary>
	/// Free, as the PDF units release the certificates they create.
	/// </summary>
	public partial class TElX509Certificate
	{
		public void Free()
		{
			Dispose();
		}
	}
}
