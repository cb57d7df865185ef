using System;
using SBUtils;

namespace SBSSHForwarding
{
	/// <summary>
	/// One port forward of a forwarding component: where connections come in (the forwarded
	/// host and port: on this machine for local forwarding, on the server for remote) and where
	/// they go (the destination); dynamic forwarding takes the destination from each SOCKS request.
	/// </summary>
	public class TElSSHForwardingTunnel : System.ComponentModel.Component
	{
		protected internal TElSSHCustomForwarding FOwner;
		protected internal string FForwardedHost = "127.0.0.1";
		protected internal int FForwardedPort;
		protected internal string FDestHost = "";
		protected internal int FDestPort;
		protected internal bool FUseDynamicForwarding;
		protected internal bool FResolveDynamicForwardingAddresses = true;
		protected internal bool FUsingIPv6;
		protected internal int FBoundPort;
		protected internal bool FActive;

		public TElSSHForwardingTunnel() : base()
		{
		}

		public TElSSHForwardingTunnel(TElSSHCustomForwarding Owner) : this()
		{
			Owner?.AddTunnel(this);
		}

		protected internal void DoTunnelOpened(int BoundPort)
		{
			FBoundPort = BoundPort;
			FActive = true;
			OnOpen?.Invoke(this);
		}

		protected internal void DoTunnelClosed()
		{
			FActive = false;
			OnClose?.Invoke(this);
		}

		/// <summary>Starts forwarding while the component is connected (AutoOpen tunnels start on their own).</summary>
		public void Open()
		{
			if (FOwner == null || FOwner.FSession == null || !FOwner.Active)
				throw new EElSSHForwardingError(__Global.SSSHConnectionNotFound);
			FOwner.FSession.OpenTunnel(this);
		}

		public string ForwardedHost { get => FForwardedHost; set => FForwardedHost = value; }
		public int ForwardedPort { get => FForwardedPort; set => FForwardedPort = value; }
		public string DestHost { get => FDestHost; set => FDestHost = value; }
		public int DestPort { get => FDestPort; set => FDestPort = value; }
		public bool DestUseIPv6 { get; set; }
		public bool ForwardedUseIPv6 { get; set; }
		public bool UseProxySettingsForForwardedConnections { get; set; }
		public bool UseDefaultBindAddress { get; set; }
		public bool AutoOpen { get; set; } = true;
		public int MaxCacheSize { get; set; } = __Global.SB_DEF_MAX_CACHE_SIZE;
		public int SocketReadBufSize { get; set; } = __Global.SB_DEF_SOCKET_READ_BUFFER_SIZE;
		public int SocketWriteBufSize { get; set; } = __Global.SB_DEF_SOCKET_WRITE_BUFFER_SIZE;
		public bool UseDynamicForwarding { get => FUseDynamicForwarding; set => FUseDynamicForwarding = value; }
		public bool ResolveDynamicForwardingAddresses { get => FResolveDynamicForwardingAddresses; set => FResolveDynamicForwardingAddresses = value; }
		/// <summary>The port actually listened on (chosen by the system when ForwardedPort is 0).</summary>
		public int BoundPort => FBoundPort;
		public bool UsingIPv6 => FUsingIPv6;
		public bool Active => FActive;

		public event TNotifyEvent OnOpen;
		public event TNotifyEvent OnClose;
	}
}
