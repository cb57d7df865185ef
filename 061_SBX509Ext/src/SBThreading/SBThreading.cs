namespace SBThreading
{
	public static partial class __Global
	{
		public static void Sleep(int Milliseconds)
		{
			System.Threading.Thread.Sleep(Milliseconds);
		}
	}
}
