using SBUtils;

namespace SBSocket
{
	/// <summary>
	/// A local endpoint for a socket: an interface address ("" for any) and a port, or a range
	/// of ports to take the first free one from.
	/// </summary>
	public partial class TElClientSocketBinding : TSBDisposableBase
	{
		public TElClientSocketBinding() : base()
		{
			LocalIntfAddress = "";
		}

		public string LocalIntfAddress { get; set; }

		public int Port { get; set; }

		public int PortRangeFrom { get; set; }

		public int PortRangeTo { get; set; }

		public void Assign(TElClientSocketBinding Source)
		{
			if (Source == null || Source == this)
				return;
			LocalIntfAddress = Source.LocalIntfAddress;
			Port = Source.Port;
			PortRangeFrom = Source.PortRangeFrom;
			PortRangeTo = Source.PortRangeTo;
		}
	}
}
