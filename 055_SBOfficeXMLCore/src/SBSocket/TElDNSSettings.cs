namespace SBSocket
{
	/// <summary>
	/// How a socket resolves host names. It holds no settings of its own: the socket resolves
	/// through the system's resolver (System.Net.Dns).
	/// </summary>
	public class TElDNSSettings
	{
		public void Assign(TElDNSSettings Source)
		{
		}
	}
}
