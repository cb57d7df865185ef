namespace SBSocket
{
	public partial class TElClientSocketBinding
	{
		/// <summary>Whether a listening socket bound by it takes IPv4 and IPv6 clients both.</summary>
		public bool DualStack { get; set; }
	}
}
