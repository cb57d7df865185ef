using SBUtils;

namespace SBSocket
{
	/// <summary>
	/// Settings handed to sockets with TElSocket.ApplySettings.
	/// </summary>
	public partial class TElSocketSettings : TSBDisposableBase
	{
		public TElSocketSettings(TElSocket Owner) : base()
		{
		}

		/// <summary>
		/// Listening and connecting on IPv6 sockets that take IPv4 too.
		/// </summary>
		public bool DualStack { get; set; }
	}
}
