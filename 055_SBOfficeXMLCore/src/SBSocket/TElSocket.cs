using System;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SBUtils;
using SBStringList;

namespace SBSocket
{
	/// <summary>
	/// Asks whether a pending connect is to be given up (AbortConnect) while the secondary socket
	/// has data to read.
	/// </summary>
	public delegate void TElSocketSecondaryEvent(object Sender, TElSocket Socket, int State, ref bool AbortConnect);

	/// <summary>
	/// A TCP socket over System.Net.Sockets: connect (directly, through a SOCKS 4/5 server or an
	/// HTTP CONNECT tunnel), bind and listen, accept, send and receive, with optional speed limits.
	/// The methods return 0 on success and a socket error code otherwise; timeouts are in
	/// milliseconds, 0 meaning no wait (CanReceive) or no limit (Connect).
	/// </summary>
	public partial class TElSocket : TSBComponentBase
	{
		public const int SB_SOCKET_ERROR_TIMEOUT = 10060;
		public const int SB_SOCKET_ERROR_ABORTED = 10053;
		public const int SB_SOCKET_ERROR_PROXY = 10061;
		public const int SB_SOCKET_ERROR_STATE = 10038;

		Socket FSocket;
		TSBSocketState FState = TSBSocketState.ssNotASocket;
		readonly TElClientSocketBinding FListenBinding = new TElClientSocketBinding();
		TElClientSocketBinding FOutgoingLocalBinding = new TElClientSocketBinding();
		readonly TElStringList FWebTunnelRequestHeaders = new TElStringList();
		readonly TElStringList FWebTunnelResponseHeaders = new TElStringList();
		DateTime FSendWindow, FReceiveWindow;
		long FSentInWindow, FReceivedInWindow;

		public TElSocket() : base()
		{
			Address = "";
			SocksServer = "";
			WebTunnelAddress = "";
			WebTunnelResponseBody = "";
			SocksVersion = (int)TSBSocksVersion.svSocks5;
			SocksPort = 1080;
			WebTunnelPort = 3128;
		}

		public TElSocket(Component AOwner) : this()
		{
		}

		TElSocket(Socket Accepted) : this()
		{
			FSocket = Accepted;
			FState = TSBSocketState.ssConnected;
		}

		public override void Destroy()
		{
			Close(true);
			base.Destroy();
		}

		#region Settings

		public string Address { get; set; }

		public int Port { get; set; }

		public TElSocketType SocketType { get; set; }

		public TSBSocketState State
		{
			get { return FState; }
		}

		/// <summary>
		/// Where Bind puts a listening socket: address, port or port range.
		/// </summary>
		public TElClientSocketBinding ListenBinding
		{
			get { return FListenBinding; }
		}

		/// <summary>
		/// The local address and port range an outgoing connection is made from.
		/// </summary>
		public TElClientSocketBinding OutgoingLocalBinding
		{
			get { return FOutgoingLocalBinding; }
			set { FOutgoingLocalBinding.Assign(value); }
		}

		/// <summary>
		/// Bytes per second at most; 0 for no limit.
		/// </summary>
		public int IncomingSpeedLimit { get; set; }

		public int OutgoingSpeedLimit { get; set; }

		public bool DualStack { get; set; }

		/// <summary>
		/// Prefer IPv6 addresses when resolving (and listen on IPv6).
		/// </summary>
		public bool UseIPv6 { get; set; }

		/// <summary>
		/// True when the open socket is an IPv6 one.
		/// </summary>
		public bool UsingIPv6
		{
			get { return FSocket != null && FSocket.AddressFamily == AddressFamily.InterNetworkV6; }
		}

		public bool UseSocks { get; set; }

		public string SocksServer { get; set; }

		public int SocksPort { get; set; }

		/// <summary>
		/// A TSBSocksVersion value.
		/// </summary>
		public int SocksVersion { get; set; }

		/// <summary>
		/// 0: none; 1: user name and password (SOCKS 5, RFC 1929).
		/// </summary>
		public int SocksAuthentication { get; set; }

		public string SocksUserCode { get; set; }

		public string SocksPassword { get; set; }

		/// <summary>
		/// Lets the SOCKS server resolve the host name (SOCKS 4a / 5 domain name).
		/// </summary>
		public bool SocksResolveAddress { get; set; }

		public bool SocksUseIPv6 { get; set; }

		public bool UseWebTunneling { get; set; }

		public string WebTunnelAddress { get; set; }

		public int WebTunnelPort { get; set; }

		/// <summary>
		/// 0: none; 1: Basic.
		/// </summary>
		public int WebTunnelAuthentication { get; set; }

		public string WebTunnelUserId { get; set; }

		public string WebTunnelPassword { get; set; }

		public TElStringList WebTunnelRequestHeaders
		{
			get { return FWebTunnelRequestHeaders; }
		}

		public TElStringList WebTunnelResponseHeaders
		{
			get { return FWebTunnelResponseHeaders; }
		}

		public string WebTunnelResponseBody { get; private set; }

		/// <summary>
		/// The last proxy reply code (SOCKS reply or HTTP status); 0 before any.
		/// </summary>
		public int ProxyResult { get; private set; }

		public void ApplySettings(TElSocketSettings Settings)
		{
			if (Settings != null)
				DualStack = Settings.DualStack;
		}

		#endregion

		#region Endpoints

		public string BoundAddress
		{
			get { return FSocket != null && FSocket.LocalEndPoint is IPEndPoint ? ((IPEndPoint)FSocket.LocalEndPoint).Address.ToString() : ""; }
		}

		public int BoundPort
		{
			get { return FSocket != null && FSocket.LocalEndPoint is IPEndPoint ? ((IPEndPoint)FSocket.LocalEndPoint).Port : 0; }
		}

		public string RemoteAddress
		{
			get { return FSocket != null && FState == TSBSocketState.ssConnected && FSocket.RemoteEndPoint is IPEndPoint ? ((IPEndPoint)FSocket.RemoteEndPoint).Address.ToString() : ""; }
		}

		/// <summary>
		/// The first address of Host (an IPv6 one when UseIPv6 and there is one); Host itself
		/// when it is an address; "" when it can't be resolved.
		/// </summary>
		public string IPFromHost(string Host, bool UseIPv6)
		{
			IPAddress A = Resolve(Host, UseIPv6);
			return A == null ? "" : A.ToString();
		}

		static IPAddress Resolve(string Host, bool UseIPv6)
		{
			IPAddress A;
			if (IPAddress.TryParse(Host ?? "", out A))
				return A;
			try
			{
				IPAddress[] All = Dns.GetHostAddresses(Host);
				foreach (IPAddress X in All)
					if ((X.AddressFamily == AddressFamily.InterNetworkV6) == UseIPv6)
						return X;
				return All.Length > 0 ? All[0] : null;
			}
			catch (SocketException)
			{
				return null;
			}
		}

		Socket NewSocket(AddressFamily Family)
		{
			Socket S = SocketType == TElSocketType.istDatagram
				? new Socket(Family, System.Net.Sockets.SocketType.Dgram, ProtocolType.Udp)
				: new Socket(Family, System.Net.Sockets.SocketType.Stream, ProtocolType.Tcp);
			if ((DualStack || FListenBinding.DualStack) && Family == AddressFamily.InterNetworkV6)
				S.DualMode = true;
			return S;
		}

		static int ErrorCode(SocketException E)
		{
			return E.ErrorCode != 0 ? E.ErrorCode : (int)E.SocketErrorCode;
		}

		#endregion

		#region Connecting

		/// <summary>
		/// Connects to Address:Port, through the SOCKS server or web tunnel when set; Timeout 0
		/// waits as long as the system does.
		/// </summary>
		public int Connect(int Timeout)
		{
			Close(true);
			string Host = UseSocks ? SocksServer : UseWebTunneling ? WebTunnelAddress : Address;
			int HostPort = UseSocks ? SocksPort : UseWebTunneling ? WebTunnelPort : Port;
			IPAddress Target = Resolve(Host, UseIPv6);
			if (Target == null)
				return 11001;
			try
			{
				FSocket = NewSocket(Target.AddressFamily);
				FState = TSBSocketState.ssConnecting;
				BindOutgoing();
				if (Timeout > 0)
				{
					// a non-blocking connect waited on with Poll, so no pool thread is involved
					FSocket.Blocking = false;
					try
					{
						FSocket.Connect(new IPEndPoint(Target, HostPort));
					}
					catch (SocketException E)
					{
						if (E.SocketErrorCode != SocketError.WouldBlock && E.SocketErrorCode != SocketError.InProgress)
							throw;
					}
					if (!FSocket.Poll(Timeout * 1000, SelectMode.SelectWrite))
					{
						Close(true);
						return SB_SOCKET_ERROR_TIMEOUT;
					}
					int Err = (int)FSocket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Error);
					if (Err != 0)
						throw new SocketException(Err);
					FSocket.Blocking = true;
				}
				else
					FSocket.Connect(new IPEndPoint(Target, HostPort));
				FState = TSBSocketState.ssConnected;
				int Res = UseSocks ? SocksConnect() : UseWebTunneling ? TunnelConnect() : 0;
				if (Res != 0)
					Close(true);
				return Res;
			}
			catch (SocketException E)
			{
				Close(true);
				return ErrorCode(E);
			}
		}

		void BindOutgoing()
		{
			TElClientSocketBinding B = FOutgoingLocalBinding;
			if (string.IsNullOrEmpty(B.LocalIntfAddress) && B.Port == 0 && B.PortRangeFrom == 0)
				return;
			IPAddress Local = string.IsNullOrEmpty(B.LocalIntfAddress) ? (FSocket.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any) : IPAddress.Parse(B.LocalIntfAddress);
			BindTo(Local, B);
		}

		void BindTo(IPAddress Local, TElClientSocketBinding B)
		{
			if (B.PortRangeFrom > 0 && B.PortRangeTo >= B.PortRangeFrom)
			{
				for (int P = B.PortRangeFrom; P <= B.PortRangeTo; P++)
				{
					try
					{
						FSocket.Bind(new IPEndPoint(Local, P));
						return;
					}
					catch (SocketException)
					{
					}
				}
				throw new SocketException((int)SocketError.AddressAlreadyInUse);
			}
			FSocket.Bind(new IPEndPoint(Local, B.Port));
		}

		/// <summary>
		/// Connects like Connect while watching Secondary: each time it has data to read, Event
		/// is asked whether to give up the connect.
		/// </summary>
		public int AsyncConnectEx(int Timeout, TElSocket Secondary, bool SecondarySend, bool SecondaryReceive, TElSocketSecondaryEvent Event)
		{
			int Result = -1;
			Thread T = new Thread(() => Result = Connect(Timeout));
			T.IsBackground = true;
			T.Start();
			while (!T.Join(50))
			{
				if (SecondaryReceive && Secondary != null && Event != null && Secondary.CanReceive(0))
				{
					bool Abort = false;
					Event(this, Secondary, (int)FState, ref Abort);
					if (Abort)
					{
						Socket S = FSocket;
						if (S != null)
							S.Close();
						T.Join();
						Close(true);
						return SB_SOCKET_ERROR_ABORTED;
					}
				}
			}
			return Result;
		}

		byte[] ReadExactly(int Count)
		{
			byte[] B = new byte[Count];
			int N = 0;
			while (N < Count)
			{
				int R = FSocket.Receive(B, N, Count - N, SocketFlags.None);
				if (R <= 0)
					throw new SocketException((int)SocketError.ConnectionReset);
				N += R;
			}
			return B;
		}

		/// <summary>
		/// Asks the SOCKS server (RFC 1928 / SOCKS 4, 4a) for a connection to Address:Port.
		/// </summary>
		int SocksConnect()
		{
			IPAddress Target = SocksResolveAddress ? null : Resolve(Address, SocksUseIPv6);
			byte[] HostBytes = Encoding.ASCII.GetBytes(Address ?? "");
			if (SocksVersion == (int)TSBSocksVersion.svSocks4)
			{
				byte[] User = Encoding.ASCII.GetBytes(SocksUserCode ?? "");
				byte[] Ip = Target != null && Target.AddressFamily == AddressFamily.InterNetwork ? Target.GetAddressBytes() : new byte[] { 0, 0, 0, 1 };
				byte[] Req = SBUtils.__Global.SBConcatMultipleArrays(new byte[][] {
					new byte[] { 4, 1, (byte)(Port >> 8), (byte)Port }, Ip, User, new byte[] { 0 },
					Target == null ? SBUtils.__Global.SBConcatArrays(HostBytes, new byte[] { 0 }) : new byte[0] });
				FSocket.Send(Req);
				byte[] Rep = ReadExactly(8);
				ProxyResult = Rep[1];
				return Rep[1] == 90 ? 0 : SB_SOCKET_ERROR_PROXY;
			}
			bool Auth = SocksAuthentication == 1;
			FSocket.Send(Auth ? new byte[] { 5, 2, 0, 2 } : new byte[] { 5, 1, 0 });
			byte[] M = ReadExactly(2);
			if (M[1] == 2)
			{
				byte[] U = Encoding.UTF8.GetBytes(SocksUserCode ?? "");
				byte[] P = Encoding.UTF8.GetBytes(SocksPassword ?? "");
				FSocket.Send(SBUtils.__Global.SBConcatMultipleArrays(new byte[][] { new byte[] { 1, (byte)U.Length }, U, new byte[] { (byte)P.Length }, P }));
				byte[] A = ReadExactly(2);
				if (A[1] != 0)
				{
					ProxyResult = A[1];
					return SB_SOCKET_ERROR_PROXY;
				}
			}
			else if (M[1] != 0)
			{
				ProxyResult = M[1];
				return SB_SOCKET_ERROR_PROXY;
			}
			byte[] Dest = Target == null
				? SBUtils.__Global.SBConcatArrays(new byte[] { 3, (byte)HostBytes.Length }, HostBytes)
				: SBUtils.__Global.SBConcatArrays(new byte[] { (byte)(Target.AddressFamily == AddressFamily.InterNetworkV6 ? 4 : 1) }, Target.GetAddressBytes());
			FSocket.Send(SBUtils.__Global.SBConcatMultipleArrays(new byte[][] { new byte[] { 5, 1, 0 }, Dest, new byte[] { (byte)(Port >> 8), (byte)Port } }));
			byte[] H = ReadExactly(4);
			ProxyResult = H[1];
			int Len = H[3] == 1 ? 4 : H[3] == 4 ? 16 : ReadExactly(1)[0];
			ReadExactly(Len + 2);
			return H[1] == 0 ? 0 : SB_SOCKET_ERROR_PROXY;
		}

		/// <summary>
		/// Opens an HTTP CONNECT tunnel (RFC 9110) to Address:Port; the reply's headers and body
		/// are kept.
		/// </summary>
		int TunnelConnect()
		{
			StringBuilder Req = new StringBuilder();
			string Target = Address + ":" + Port.ToString();
			Req.Append("CONNECT ").Append(Target).Append(" HTTP/1.1\r\nHost: ").Append(Target).Append("\r\n");
			if (WebTunnelAuthentication == 1)
				Req.Append("Proxy-Authorization: Basic ").Append(Convert.ToBase64String(Encoding.UTF8.GetBytes((WebTunnelUserId ?? "") + ":" + (WebTunnelPassword ?? "")))).Append("\r\n");
			for (int i = 0; i < FWebTunnelRequestHeaders.Count; i++)
				Req.Append(FWebTunnelRequestHeaders.get_Strings(i)).Append("\r\n");
			Req.Append("\r\n");
			FSocket.Send(Encoding.ASCII.GetBytes(Req.ToString()));
			StringBuilder Head = new StringBuilder();
			while (!Head.ToString().EndsWith("\r\n\r\n"))
				Head.Append((char)ReadExactly(1)[0]);
			FWebTunnelResponseHeaders.Text = Head.ToString().TrimEnd();
			string Status = FWebTunnelResponseHeaders.Count > 0 ? FWebTunnelResponseHeaders.get_Strings(0) : "";
			string[] Parts = Status.Split(' ');
			int Code;
			ProxyResult = Parts.Length > 1 && int.TryParse(Parts[1], out Code) ? Code : 0;
			if (ProxyResult / 100 == 2)
				return 0;
			int Length = 0;
			for (int i = 1; i < FWebTunnelResponseHeaders.Count; i++)
			{
				string L = FWebTunnelResponseHeaders.get_Strings(i);
				if (L.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
					int.TryParse(L.Substring(15).Trim(), out Length);
			}
			WebTunnelResponseBody = Length > 0 ? Encoding.UTF8.GetString(ReadExactly(Length)) : "";
			return SB_SOCKET_ERROR_PROXY;
		}

		#endregion

		#region Listening

		/// <summary>
		/// Binds a new socket to ListenBinding (any address when it names none).
		/// </summary>
		public int Bind()
		{
			Close(true);
			try
			{
				IPAddress Local = string.IsNullOrEmpty(FListenBinding.LocalIntfAddress) ? (DualStack || FListenBinding.DualStack || UseIPv6 ? IPAddress.IPv6Any : IPAddress.Any) : IPAddress.Parse(FListenBinding.LocalIntfAddress);
				FSocket = NewSocket(Local.AddressFamily);
				BindTo(Local, FListenBinding);
				FState = TSBSocketState.ssBound;
				return 0;
			}
			catch (SocketException E)
			{
				Close(true);
				return ErrorCode(E);
			}
		}

		public int Listen()
		{
			if (FSocket == null || FState != TSBSocketState.ssBound)
				return SB_SOCKET_ERROR_STATE;
			try
			{
				FSocket.Listen(16);
				FState = TSBSocketState.ssListening;
				return 0;
			}
			catch (SocketException E)
			{
				return ErrorCode(E);
			}
		}

		public bool CanAccept(int Timeout)
		{
			return FState == TSBSocketState.ssListening && FSocket.Poll(Timeout * 1000, SelectMode.SelectRead);
		}

		/// <summary>
		/// Waits up to Timeout for a connection; NewSocket is it, or null on timeout.
		/// </summary>
		public int Accept(int Timeout, ref TElSocket NewSocket)
		{
			NewSocket = null;
			if (FState != TSBSocketState.ssListening)
				return SB_SOCKET_ERROR_STATE;
			try
			{
				if (!FSocket.Poll(Timeout * 1000, SelectMode.SelectRead))
					return SB_SOCKET_ERROR_TIMEOUT;
				NewSocket = new TElSocket(FSocket.Accept());
				NewSocket.IncomingSpeedLimit = IncomingSpeedLimit;
				NewSocket.OutgoingSpeedLimit = OutgoingSpeedLimit;
				return 0;
			}
			catch (SocketException E)
			{
				return ErrorCode(E);
			}
		}

		/// <summary>
		/// Takes a waiting connection in place of the listening socket, which is closed.
		/// </summary>
		public int Accept(int Timeout)
		{
			TElSocket Accepted = null;
			int Res = Accept(Timeout, ref Accepted);
			if (Res != 0)
				return Res;
			FSocket.Close();
			FSocket = Accepted.FSocket;
			Accepted.FSocket = null;
			FState = TSBSocketState.ssConnected;
			return 0;
		}

		#endregion

		#region Data

		public bool CanReceive(int Timeout)
		{
			return FSocket != null && FState == TSBSocketState.ssConnected && FSocket.Poll(Math.Max(Timeout, 0) * 1000, SelectMode.SelectRead);
		}

		public bool CanSend(int Timeout)
		{
			return FSocket != null && FState == TSBSocketState.ssConnected && FSocket.Poll(Math.Max(Timeout, 0) * 1000, SelectMode.SelectWrite);
		}

		/// <summary>
		/// Waits as long as the limit asks before Count more bytes may pass.
		/// </summary>
		static int Throttle(int Limit, int Count, ref DateTime Window, ref long Done)
		{
			if (Limit <= 0)
				return Count;
			DateTime Now = DateTime.UtcNow;
			if ((Now - Window).TotalSeconds >= 1)
			{
				Window = Now;
				Done = 0;
			}
			if (Done >= Limit)
			{
				Thread.Sleep(Math.Max(0, 1000 - (int)(Now - Window).TotalMilliseconds));
				Window = DateTime.UtcNow;
				Done = 0;
			}
			return (int)Math.Min(Count, Limit - Done);
		}

		/// <summary>
		/// Sends up to Size bytes of Buffer from Offset; Written is how many went.
		/// </summary>
		public int Send(byte[] Buffer, int Offset, int Size, ref int Written)
		{
			Written = 0;
			if (FSocket == null || FState != TSBSocketState.ssConnected)
				return SB_SOCKET_ERROR_STATE;
			try
			{
				int N = Throttle(OutgoingSpeedLimit, Size, ref FSendWindow, ref FSentInWindow);
				Written = FSocket.Send(Buffer, Offset, N, SocketFlags.None);
				FSentInWindow += Written;
				return 0;
			}
			catch (SocketException E)
			{
				return ErrorCode(E);
			}
		}

		/// <summary>
		/// Receives up to Size bytes into Buffer; Received is 0 when the peer has closed.
		/// </summary>
		public int Receive(ref byte[] Buffer, int Size, ref int Received)
		{
			Received = 0;
			if (FSocket == null || FState != TSBSocketState.ssConnected)
				return SB_SOCKET_ERROR_STATE;
			try
			{
				if (Buffer == null || Buffer.Length < Size)
					Array.Resize(ref Buffer, Size);
				int N = Throttle(IncomingSpeedLimit, Size, ref FReceiveWindow, ref FReceivedInWindow);
				Received = FSocket.Receive(Buffer, 0, N, SocketFlags.None);
				FReceivedInWindow += Received;
				return 0;
			}
			catch (SocketException E)
			{
				return ErrorCode(E);
			}
		}

		/// <summary>
		/// Closes the socket; without Forced, sends are shut down first so the peer reads the end.
		/// </summary>
		public void Close(bool Forced)
		{
			Socket S = FSocket;
			FSocket = null;
			FState = TSBSocketState.ssNotASocket;
			if (S == null)
				return;
			try
			{
				if (!Forced && S.Connected)
					S.Shutdown(SocketShutdown.Send);
			}
			catch (SocketException)
			{
			}
			S.Close();
		}

		/// <summary>
		/// Ends sending only: the peer reads the end, and receiving goes on.
		/// </summary>
		public void ShutdownSend()
		{
			try
			{
				FSocket?.Shutdown(SocketShutdown.Send);
			}
			catch (SocketException)
			{
			}
		}

		#endregion
	}
}
