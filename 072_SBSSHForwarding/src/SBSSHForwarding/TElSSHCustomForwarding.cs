using System;
using System.Collections;
using SBUtils;
using SBSSHCommon;
using SBSSHKeyStorage;

namespace SBSSHForwarding
{
	/// <summary>
	/// The port-forwarding component: connects to an SSH server in a session thread of its own
	/// and keeps its tunnels forwarding until Close.
	/// </summary>
	public abstract class TElSSHCustomForwarding : TSBControlBase
	{
		protected internal TElSSHForwardingSession FSession;
		protected internal TElSSHForwardingIntercept FIntercept;
		protected internal bool FAutoAdjustPriority;
		protected internal bool FUseIPv6;
		protected internal ArrayList FTunnels = new ArrayList();
		protected internal TSBSSHTunnelEvent FOnTunnelOpen;
		protected internal TSBSSHTunnelEvent FOnTunnelClose;
		protected internal TSSHKeyValidateEvent FOnKeyValidate;
		protected internal TSBSSHConnectionEvent FOnConnectionOpen;
		protected internal TSBSSHConnectionEvent FOnConnectionClose;
		protected internal TSBSSHConnectionErrorEvent FOnConnectionError;
		protected internal TSSHErrorEvent FOnError;
		protected internal TSBSSHBeforeConnectingEvent FOnBeforeConnecting;

		public TElSSHCustomForwarding() : base()
		{
		}

		public TElSSHCustomForwarding(System.ComponentModel.Component AOwner) : base(AOwner)
		{
		}

		/// <summary>The session thread of the component's kind.</summary>
		protected abstract TElSSHForwardingSession CreateSession();

		/// <summary>
		/// Connects and logs in; the tunnels marked AutoOpen start forwarding.
		/// </summary>
		public void Open()
		{
			SBUtils.__Global.CheckLicenseKey(3);
			if (!SBUtils.__Global.SwSPackageIncluded(13))
				throw new SBUtils.EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			InternalOpen();
		}

		internal void InternalOpen()
		{
			if (FOnKeyValidate == null)
				throw new EElSSHForwardingError(__Global.SUnassignedValidationHandler);
			if (Active)
				throw new EElSSHForwardingError(__Global.SAlreadyOpened);
			FSession = CreateSession();
			FSession.Resume();
			uint Start = SBUtils.__Global.GetTickCount();
			while (!FSession.FConnected && !FSession.FError && !FSession.Finished)
			{
				System.Threading.Thread.Sleep(10);
				if (SocketTimeout > 0 && unchecked((int)(SBUtils.__Global.GetTickCount() - Start)) > SocketTimeout)
					break;
			}
			if (!FSession.FConnected)
			{
				int Error = FSession.FLastError;
				Close();
				throw new EElSSHForwardingError(string.Format(__Global.SConnError, Error));
			}
		}

		/// <summary>
		/// Stops the tunnels and disconnects.
		/// </summary>
		public void Close()
		{
			TElSSHForwardingSession S = FSession;
			if (S == null)
				return;
			S.FFlushCachedData = true;
			S.Terminate();
			S.WaitFor();
			FSession = null;
		}

		protected internal void AddTunnel(TElSSHForwardingTunnel Tunnel)
		{
			if (!FTunnels.Contains(Tunnel))
				FTunnels.Add(Tunnel);
			Tunnel.FOwner = this;
		}

		public bool Active => FSession != null && FSession.FConnected && !FSession.Finished;
		public string Address { get; set; } = "";
		public int Port { get; set; } = 22;
		public string Username { get; set; } = "";
		public string Password { get; set; } = "";
		public TElSSHCustomKeyStorage KeyStorage { get; set; }
		public int SocketTimeout { get; set; } = 60000;
		public int KeepAlivePeriod { get; set; }
		public bool AutoAdjustPriority { get => FAutoAdjustPriority; set => FAutoAdjustPriority = value; }
		public bool UseIPv6 { get => FUseIPv6; set => FUseIPv6 = value; }
		public TElSSHForwardingIntercept Intercept { get => FIntercept; set => FIntercept = value; }
		public int TunnelCount => FTunnels.Count;

		[System.Runtime.CompilerServices.SpecialName]
		public TElSSHForwardingTunnel get_Tunnels(int Index)
		{
			if (Index < 0 || Index >= FTunnels.Count)
				throw new EElSSHForwardingError(string.Format(__Global.SIndexOutOfBounds, Index));
			return (TElSSHForwardingTunnel)FTunnels[Index];
		}

		public event TSBSSHTunnelEvent OnTunnelOpen { add => FOnTunnelOpen += value; remove => FOnTunnelOpen -= value; }
		public event TSBSSHTunnelEvent OnTunnelClose { add => FOnTunnelClose += value; remove => FOnTunnelClose -= value; }
		public event TSSHKeyValidateEvent OnKeyValidate { add => FOnKeyValidate += value; remove => FOnKeyValidate -= value; }
		public event TSBSSHConnectionEvent OnConnectionOpen { add => FOnConnectionOpen += value; remove => FOnConnectionOpen -= value; }
		public event TSBSSHConnectionEvent OnConnectionClose { add => FOnConnectionClose += value; remove => FOnConnectionClose -= value; }
		public event TSBSSHConnectionErrorEvent OnConnectionError { add => FOnConnectionError += value; remove => FOnConnectionError -= value; }
		public event TSSHErrorEvent OnError { add => FOnError += value; remove => FOnError -= value; }
		public event TSBSSHBeforeConnectingEvent OnBeforeConnecting { add => FOnBeforeConnecting += value; remove => FOnBeforeConnecting -= value; }
	}

	/// <summary>
	/// Local (and dynamic, SOCKS) forwarding: listens on this machine and carries each accepted
	/// connection to its destination through the server.
	/// </summary>
	public class TElSSHLocalPortForwarding : TElSSHCustomForwarding
	{
		protected internal TSBSSHSocketAcceptEvent FOnAccept;
		protected internal TSBSSHSocksAuthMethodChooseEvent FOnConnectionSocksAuthMethodChoose;
		protected internal TSBSSHSocksAuthPasswordEvent FOnConnectionSocksAuthPassword;
		protected internal TSBSSHSocksConnectEvent FOnConnectionSocksConnect;

		public TElSSHLocalPortForwarding() : base() { }
		public TElSSHLocalPortForwarding(System.ComponentModel.Component AOwner) : base(AOwner) { }

		protected override TElSSHForwardingSession CreateSession() => new TElSSHLocalPortForwardingSession(this);

		/// <summary>Tells the server the accepting socket's peer as the connection's originator.</summary>
		public bool ReportRealClientLocationToServer { get; set; }

		public event TSBSSHSocketAcceptEvent OnAccept { add => FOnAccept += value; remove => FOnAccept -= value; }
		public event TSBSSHSocksAuthMethodChooseEvent OnConnectionSocksAuthMethodChoose { add => FOnConnectionSocksAuthMethodChoose += value; remove => FOnConnectionSocksAuthMethodChoose -= value; }
		public event TSBSSHSocksAuthPasswordEvent OnConnectionSocksAuthPassword { add => FOnConnectionSocksAuthPassword += value; remove => FOnConnectionSocksAuthPassword -= value; }
		public event TSBSSHSocksConnectEvent OnConnectionSocksConnect { add => FOnConnectionSocksConnect += value; remove => FOnConnectionSocksConnect -= value; }
	}

	/// <summary>
	/// Remote forwarding: the server listens and each connection it forwards is carried to the
	/// destination from this machine.
	/// </summary>
	public class TElSSHRemotePortForwarding : TElSSHCustomForwarding
	{
		public TElSSHRemotePortForwarding() : base() { }
		public TElSSHRemotePortForwarding(System.ComponentModel.Component AOwner) : base(AOwner) { }

		protected override TElSSHForwardingSession CreateSession() => new TElSSHRemotePortForwardingSession(this);

		public bool UseProxySettingsForForwardedConnections { get; set; }
	}
}
