using System;
using System.Collections;

namespace SBSSHCommon
{
	/// <summary>
	/// One open channel of a tunnel: data both ways within the peer's window, EOF and close.
	/// </summary>
	public abstract partial class TElSSHTunnelConnection : System.IDisposable
	{
		protected internal TElSSHClass FParent;
		protected internal TElCustomSSHTunnel FTunnel;
		protected internal int FLocalChannel, FRemoteChannel;
		protected internal int FWindowSize, FLocalWindowSize, FMaxPacketSize = 32768;
		protected internal bool FLocalChannelClosed, FRemoteChannelClosed, FEOFSent;
		protected internal bool FSessionRequested, FSessionCompleted, FLockFlag, FDirtyFlag;
		protected internal int FExitStatus = -1;
		protected internal string FExitSignal = "";
		protected internal TSSHCloseType FCloseType = TSSHCloseType.ctReturn;
		protected internal readonly object FWindowLock = new object();

		public object Data { get; set; }

		public event TSSHDataEvent OnData;
		public event TSSHDataEvent OnExtendedData;
		public event TSSHChannelCloseEvent OnClose;
		public event TSSHEOFEvent OnEOF;
		public event TSSHErrorEvent OnError;
		public event TSSHWindowChangedEvent OnWindowChanged;

		protected internal void DoData(byte[] Buffer) => OnData?.Invoke(this, Buffer);
		protected internal void DoExtendedData(byte[] Buffer) => OnExtendedData?.Invoke(this, Buffer);
		protected internal void DoClose(TSSHCloseType CloseType) => OnClose?.Invoke(this, CloseType);
		/// <summary>
		/// The peer has sent EOF; a handler may ask for the channel to be closed then.
		/// </summary>
		protected internal bool DoEOF()
		{
			bool CloseChannel = false;
			OnEOF?.Invoke(this, ref CloseChannel);
			return CloseChannel;
		}

		protected internal void DoError(int Error) => OnError?.Invoke(this, Error);
		protected internal void DoWindowChanged(int Cols, int Rows, int Width, int Height) => OnWindowChanged?.Invoke(this, Cols, Rows, Width, Height);

		/// <summary>
		/// Sends Buffer to the channel, waiting while the peer's window is used up.
		/// </summary>
		public void SendData(byte[] Buffer) => FParent.SendChannelData(this, Buffer, -1);

		public void SendData(byte[] Buffer, int Offset, int Size) => SendData(SBUtils.__Global.CloneArray(Buffer, Offset, Size));

		public void SendExtendedData(byte[] Buffer) => FParent.SendChannelData(this, Buffer, 1);

		public void SendExtendedData(byte[] Buffer, int Offset, int Size) => SendExtendedData(SBUtils.__Global.CloneArray(Buffer, Offset, Size));

		/// <summary>
		/// Tells the peer that no more data comes from this side.
		/// </summary>
		public void SendEOF() => FParent.SendChannelEOF(this);

		public void Close(bool FlushCachedData) => FParent.CloseChannel(this);

		public void Close() => Close(false);

		/// <summary>
		/// Sends the command's exit status, then closes the channel.
		/// </summary>
		public void Close(int ExitStatus, bool FlushCachedData)
		{
			FParent.SendChannelExitStatus(this, ExitStatus);
			Close(FlushCachedData);
		}

		public virtual void Dispose()
		{
		}

		public void Free() => Dispose();

		public bool CanSend() => FWindowSize > 0 && !FRemoteChannelClosed;
		public int LocalChannel => FLocalChannel;
		public int RemoteChannel => FRemoteChannel;
		public int WindowSize => FWindowSize;
		public bool LocalChannelClosed => FLocalChannelClosed;
		public bool RemoteChannelClosed => FRemoteChannelClosed;
		public int ExitStatus => FExitStatus;
		public string ExitSignal => FExitSignal;
		public TSSHCloseType CloseType => FCloseType;
		public TElCustomSSHTunnel Tunnel => FTunnel;
		public TElSSHClass Parent => FParent;
	}

	/// <summary>
	/// A kind of channel that a connection opens on demand: a shell, a command, a subsystem or a
	/// forwarded port. Open starts a channel; OnOpen tells when it is ready.
	/// </summary>
	public partial class TElCustomSSHTunnel : System.ComponentModel.Component, System.IDisposable
	{
		protected TElSSHTunnelList FTunnelList;
		protected ArrayList FConnections = new ArrayList();
		protected bool FAutoOpen = true;

		public TElCustomSSHTunnel() : base()
		{
		}

		public TElCustomSSHTunnel(System.ComponentModel.Component AOwner) : this()
		{
		}

		public event TTunnelEvent OnOpen;
		public event TTunnelEvent OnClose;
		public event TTunnelErrorEvent OnError;

		protected internal virtual void DoOpen(TElSSHTunnelConnection Conn) => OnOpen?.Invoke(this, Conn);

		protected internal virtual void DoClose(TElSSHTunnelConnection Conn)
		{
			lock (FConnections)
				FConnections.Remove(Conn);
			OnClose?.Invoke(this, Conn);
		}

		protected internal virtual void DoError(int Error, object Data) => OnError?.Invoke(this, Error, Data);

		protected internal void AddConnection(TElSSHTunnelConnection Conn)
		{
			lock (FConnections)
				FConnections.Add(Conn);
		}

		/// <summary>
		/// Opens one more channel of this tunnel; Data is handed back on its connection.
		/// </summary>
		public void Open(object Data) => Open(Data, "127.0.0.1", 0);

		public void Open(object Data, string OriginatorAddress, int OriginatorPort)
		{
			if (FTunnelList == null || FTunnelList.SSHClass == null || !FTunnelList.SSHClass.Active)
				throw new EElSSHException(SBSSHCommon.Unit.SInvalidTunnelType);
			FTunnelList.SSHClass.ConnectTunnel(this, Data, new TElCustomSSHTunnelParams { OriginatorAddress = OriginatorAddress, OriginatorPort = OriginatorPort });
		}

		public void Open() => Open(null);

		public void Close()
		{
			if (FTunnelList != null && FTunnelList.SSHClass != null && FTunnelList.SSHClass.Active)
				FTunnelList.SSHClass.CancelTunnel(this);
			object[] Conns;
			lock (FConnections)
				Conns = FConnections.ToArray();
			foreach (TElSSHTunnelConnection C in Conns)
				C.Close(false);
		}

		public TElSSHTunnelList TunnelList
		{
			get => FTunnelList;
			set
			{
				FTunnelList?.Remove(this);
				FTunnelList = value;
				FTunnelList?.Add(this);
			}
		}

		public bool AutoOpen { get => FAutoOpen; set => FAutoOpen = value; }
		public int ConnectionCount { get { lock (FConnections) return FConnections.Count; } }

		[System.Runtime.CompilerServices.SpecialName]
		public TElSSHTunnelConnection get_Connections(int Index) { lock (FConnections) return (TElSSHTunnelConnection)FConnections[Index]; }
	}

	/// <summary>
	/// The tunnels that a connection serves.
	/// </summary>
	public partial class TElSSHTunnelList : System.ComponentModel.Component, System.IDisposable
	{
		protected ArrayList FTunnels = new ArrayList();

		public TElSSHTunnelList() : base()
		{
		}

		public TElSSHTunnelList(System.ComponentModel.Component AOwner) : this()
		{
		}

		protected internal void Add(TElCustomSSHTunnel Tunnel)
		{
			if (!FTunnels.Contains(Tunnel))
				FTunnels.Add(Tunnel);
		}

		protected internal void Remove(TElCustomSSHTunnel Tunnel) => FTunnels.Remove(Tunnel);

		public TElSSHClass SSHClass { get; set; }
		public int Count => FTunnels.Count;

		[System.Runtime.CompilerServices.SpecialName]
		public TElCustomSSHTunnel get_Tunnels(int Index) => (TElCustomSSHTunnel)FTunnels[Index];
	}

	public partial class TElShellSSHTunnel
	{
		public TElShellSSHTunnel() : base() { }
		public TElShellSSHTunnel(System.ComponentModel.Component AOwner) : base(AOwner) { }
		public SBSSHTerm.TElTerminalInfo TerminalInfo { get; set; }
		public SBStringList.TElStringList Environment { get; } = new SBStringList.TElStringList();
	}

	public partial class TElCommandSSHTunnel
	{
		public TElCommandSSHTunnel() : base() { }
		public TElCommandSSHTunnel(System.ComponentModel.Component AOwner) : base(AOwner) { }
		public string Command { get; set; } = "";
		public SBSSHTerm.TElTerminalInfo TerminalInfo { get; set; }
		public SBStringList.TElStringList Environment { get; } = new SBStringList.TElStringList();
	}

	public partial class TElSubsystemSSHTunnel
	{
		public TElSubsystemSSHTunnel() : base() { }
		public TElSubsystemSSHTunnel(System.ComponentModel.Component AOwner) : base(AOwner) { }
		public string Subsystem { get; set; } = "";
	}

	/// <summary>
	/// A local port forwarded through the server (direct-tcpip channels to ToHost:ToPort).
	/// </summary>
	public partial class TElLocalPortForwardSSHTunnel
	{
		public TElLocalPortForwardSSHTunnel() : base() { AutoOpen = false; }
		public TElLocalPortForwardSSHTunnel(System.ComponentModel.Component AOwner) : base(AOwner) { AutoOpen = false; }
		public string Host { get; set; } = "127.0.0.1";
		public int Port { get; set; }
		public string ToHost { get; set; } = "";
		public int ToPort { get; set; }
	}

	/// <summary>
	/// A port that the server listens on for this client (tcpip-forward); the server's
	/// forwarded-tcpip channels arrive as this tunnel's connections.
	/// </summary>
	public partial class TElRemotePortForwardSSHTunnel
	{
		public TElRemotePortForwardSSHTunnel() : base() { }
		public TElRemotePortForwardSSHTunnel(System.ComponentModel.Component AOwner) : base(AOwner) { }
		public string Host { get; set; } = "127.0.0.1";
		public int Port { get; set; }
		public string ToHost { get; set; } = "";
		public int ToPort { get; set; }
		/// <summary>The port the server listens on (the one it chose when Port is 0).</summary>
		public int BoundPort { get; set; }
		/// <summary>Asks the server to listen on all its addresses rather than Host.</summary>
		public bool UseDefaultBindAddress { get; set; }
		/// <summary>The server has bound (or refused to bind) the forwarded port.</summary>
		public event SBUtils.TNotifyEvent OnSetupSucceeded;
		public event SBUtils.TNotifyEvent OnSetupFailed;
		protected internal void DoSetupSucceeded() => OnSetupSucceeded?.Invoke(this);
		protected internal void DoSetupFailed() => OnSetupFailed?.Invoke(this);
	}

	/// <summary>
	/// What opening a tunnel's channel tells the peer besides the tunnel's own settings: the
	/// address and port the forwarded connection comes from.
	/// </summary>
	public class TElCustomSSHTunnelParams
	{
		public string OriginatorAddress { get; set; } = "127.0.0.1";
		public int OriginatorPort { get; set; }
	}

	public partial class TElX11ForwardSSHTunnel
	{
		public TElX11ForwardSSHTunnel() : base() { AutoOpen = false; }
		public TElX11ForwardSSHTunnel(System.ComponentModel.Component AOwner) : base(AOwner) { AutoOpen = false; }
	}
}
