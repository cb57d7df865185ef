namespace SBTSPClient
{
	public abstract partial class TElCustomTSPClient
	{
		public void Free()
		{
			Dispose();
		}
	}
}
