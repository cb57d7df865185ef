using System;
using System.Net;
using System.Text;
using SBSocket;
using SBThreading;
using SBSSHCommon;

namespace SBSSHForwarding
{
	/// <summary>
	/// One forwarded connection: a socket on this machine joined to an SSH channel. Its thread
	/// reads the socket into the channel; what the channel brings is written to the socket. After
	/// one side's end (EOF) the other direction goes on until it ends too. For
	/// dynamic forwarding it first answers the SOCKS (4, 4a, 5) request that names the destination.
	/// </summary>
	public class TElSSHForwardedConnection : TElThread
	{
		protected internal TElSSHForwardingSession FOwner;
		protected internal TElSSHForwardingTunnel FTunnel;
		protected internal TElSSHTunnelConnection FConnection;
		protected internal string FForwardedHost, FDestHost;
		protected internal int FForwardedPort, FDestPort, FBoundPort;
		protected internal bool FForwardedUsingIPv6, FUseDynamicForwarding, FResolveDynamicForwardingAddresses;
		protected internal TElLocalPortForwardSSHTunnel FDynForwardingTunnel;
		protected internal volatile bool FChannelClosed, FSocketClosed, FEOFReceived;
		readonly object FSocketLock = new object();
		readonly System.Threading.ManualResetEvent FChannelReady = new System.Threading.ManualResetEvent(false);
		readonly System.Threading.ManualResetEvent FSocketReady = new System.Threading.ManualResetEvent(false);

		public TElSSHForwardedConnection(TElSSHForwardingSession Owner) : base(true)
		{
			FOwner = Owner;
		}

		public TElSocket Socket { get; set; }
		public bool AutoAdjustPriority { get; set; }
		public int KeepAlivePeriod { get; set; }
		public int MaxCacheSize { get; set; } = __Global.SB_DEF_MAX_CACHE_SIZE;
		public int SocketReadBufSize { get; set; } = __Global.SB_DEF_SOCKET_READ_BUFFER_SIZE;
		public int SocketWriteBufSize { get; set; } = __Global.SB_DEF_SOCKET_WRITE_BUFFER_SIZE;
		/// <summary>Connect Socket to Host and Port first (remote forwarding).</summary>
		public bool EstablishSocketConnection { get; set; }
		public string Host { get; set; } = "";
		public int Port { get; set; }
		public bool UseOwnerProxySettings { get; set; }
		public string ForwardedHost => FForwardedHost;
		public int ForwardedPort => FForwardedPort;
		public string DestHost => FDestHost;
		public int DestPort => FDestPort;
		public int BoundPort => FBoundPort;
		public TElSSHForwardingTunnel Tunnel => FTunnel;

		/// <summary>
		/// The channel of the connection; its data goes to the socket (through the intercept, if any).
		/// </summary>
		public TElSSHTunnelConnection Connection
		{
			get => FConnection;
			set
			{
				FConnection = value;
				if (value == null)
					return;
				value.OnData += (S, Data) =>
				{
					if (Intercept != null)
						Intercept.ChannelRead(this, Data);
					else
						WriteToSocketBuffer(Data, 0, Data.Length);
				};
				value.OnEOF += (object S, ref bool CloseChannel) =>
				{
					FEOFReceived = true;
					FSocketReady.WaitOne();
					lock (FSocketLock)
						if (!FSocketClosed)
							Socket.ShutdownSend();
				};
				FChannelReady.Set();
			}
		}

		TElSSHForwardingIntercept Intercept => FOwner?.FOwner?.FIntercept;

		protected override void Execute()
		{
			try
			{
				if (EstablishSocketConnection)
				{
					Socket = new TElSocket { Address = Host, Port = Port };
					if (Socket.Connect(FOwner.FOwner.SocketTimeout) != 0)
					{
						FOwner.OnConnectionError(this, __Global.ERROR_SSH_TCP_CONNECTION_FAILED);
						FConnection?.Close(false);
						return;
					}
				}
				FSocketReady.Set();
				Intercept?.SocketOpen(this);
				if (FUseDynamicForwarding && !SocksRequest())
					return;
				while (!Terminated && !FChannelClosed && !FChannelReady.WaitOne(100))
				{
				}
				byte[] Buffer = new byte[Math.Max(1024, Math.Min(SocketReadBufSize, 65536))];
				while (!Terminated && !FChannelClosed && !FSocketClosed)
				{
					if (!Socket.CanReceive(250))
						continue;
					int Read = 0;
					if (Socket.Receive(ref Buffer, Buffer.Length, ref Read) != 0 || Read == 0)
						break;
					byte[] Data = new byte[Read];
					Array.Copy(Buffer, Data, Read);
					if (Intercept != null)
						Intercept.SocketRead(this, Data);
					else
						WriteToChannelBuffer(Data, 0, Read);
				}
				if (!FChannelClosed && FConnection != null)
				{
					// the socket's end goes to the peer as EOF; the peer's data still goes to the
					// socket until its EOF or the channel's close
					FConnection.SendEOF();
					while (!Terminated && !FChannelClosed && !FEOFReceived)
						System.Threading.Thread.Sleep(50);
					FConnection.Close(true);
				}
			}
			catch (Exception E)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(E))
					throw;
			}
			finally
			{
				FSocketReady.Set();
				CloseSocket(true);
				FOwner.RemoveConnectionFromList(this);
			}
		}

		/// <summary>
		/// Reads the SOCKS request from the socket, opens the channel to the host it names and
		/// answers; false when it fails or is refused.
		/// </summary>
		bool SocksRequest()
		{
			var Session = FOwner as TElSSHLocalPortForwardingSession;
			byte[] Head = ReadSocket(2);
			if (Head == null)
				return false;
			bool Allow = true;
			if (Head[0] == 5)
			{
				byte[] Methods = ReadSocket(Head[1]);
				int[] Offered = new int[Methods.Length];
				for (int i = 0; i < Methods.Length; i++)
					Offered[i] = Methods[i];
				int Method = Array.IndexOf(Offered, 0) >= 0 ? 0 : Array.IndexOf(Offered, 2) >= 0 ? 2 : 255;
				bool Cancel = false;
				Session?.DoConnectionSocksAuthMethodChoose(this, Offered, ref Method, ref Cancel);
				WriteToSocketBuffer(new byte[] { 5, (byte)(Cancel ? 255 : Method) }, 0, 2);
				if (Cancel || Method == 255)
					return false;
				if (Method == 2)
				{
					byte[] V = ReadSocket(2);
					string User = Encoding.UTF8.GetString(ReadSocket(V[1]));
					string Pass = Encoding.UTF8.GetString(ReadSocket(ReadSocket(1)[0]));
					bool Accept = false;
					Session?.DoConnectionSocksAuthPassword(this, User, Pass, ref Accept);
					WriteToSocketBuffer(new byte[] { 1, (byte)(Accept ? 0 : 1) }, 0, 2);
					if (!Accept)
						return false;
				}
				byte[] Req = ReadSocket(4);
				if (Req[1] != 1)
				{
					WriteToSocketBuffer(new byte[] { 5, 7, 0, 1, 0, 0, 0, 0, 0, 0 }, 0, 10);
					return false;
				}
				if (Req[3] == 1)
					FDestHost = new IPAddress(ReadSocket(4)).ToString();
				else if (Req[3] == 4)
					FDestHost = new IPAddress(ReadSocket(16)).ToString();
				else
					FDestHost = Encoding.ASCII.GetString(ReadSocket(ReadSocket(1)[0]));
				byte[] P = ReadSocket(2);
				FDestPort = (P[0] << 8) | P[1];
				Session?.DoConnectionSocksConnect(this, FDestHost, FDestPort, ref Allow);
				bool Opened = Allow && OpenDynamicChannel();
				WriteToSocketBuffer(new byte[] { 5, (byte)(Opened ? 0 : Allow ? 5 : 2), 0, 1, 0, 0, 0, 0, 0, 0 }, 0, 10);
				return Opened;
			}
			if (Head[0] == 4 && Head[1] == 1)
			{
				byte[] P = ReadSocket(6);
				FDestPort = (P[0] << 8) | P[1];
				string User = ReadZString();
				FDestHost = P[2] == 0 && P[3] == 0 && P[4] == 0 && P[5] != 0 ? ReadZString() : new IPAddress(new byte[] { P[2], P[3], P[4], P[5] }).ToString();
				Session?.DoConnectionSocksConnect(this, FDestHost, FDestPort, ref Allow);
				bool Opened = Allow && OpenDynamicChannel();
				WriteToSocketBuffer(new byte[] { 0, (byte)(Opened ? 90 : 91), 0, 0, 0, 0, 0, 0 }, 0, 8);
				return Opened;
			}
			return false;
		}

		bool OpenDynamicChannel()
		{
			FOwner.FCS.Acquire();
			try
			{
				FDynForwardingTunnel.ToHost = FDestHost;
				FDynForwardingTunnel.ToPort = FDestPort;
				FDynForwardingTunnel.Open(this);
			}
			finally
			{
				FOwner.FCS.Release();
			}
			while (!Terminated && !FChannelClosed && !FChannelReady.WaitOne(100))
			{
			}
			return FConnection != null && !FChannelClosed;
		}

		string ReadZString()
		{
			var S = new StringBuilder();
			for (byte[] C = ReadSocket(1); C != null && C[0] != 0; C = ReadSocket(1))
				S.Append((char)C[0]);
			return S.ToString();
		}

		byte[] ReadSocket(int Count)
		{
			byte[] Result = new byte[Count];
			int Done = 0;
			byte[] Buf = new byte[Count];
			while (Done < Count)
			{
				int Read = 0;
				if (Socket.Receive(ref Buf, Count - Done, ref Read) != 0 || Read == 0)
					throw new EElSSHForwardingError("SOCKS request incomplete");
				Array.Copy(Buf, 0, Result, Done, Read);
				Done += Read;
			}
			return Result;
		}

		void CloseSocket(bool Forced)
		{
			lock (FSocketLock)
			{
				if (FSocketClosed || Socket == null)
					return;
				FSocketClosed = true;
				Socket.Close(Forced);
			}
			Intercept?.SocketClose(this);
		}

		/// <summary>Sends Size bytes of Buffer into the channel.</summary>
		protected internal void WriteToChannelBuffer(byte[] Buffer, int StartIndex, int Size)
		{
			if (FConnection == null || FChannelClosed || Size <= 0)
				return;
			byte[] Data = new byte[Size];
			Array.Copy(Buffer, StartIndex, Data, 0, Size);
			FConnection.SendData(Data);
		}

		/// <summary>Writes Size bytes of Buffer to the socket.</summary>
		protected internal void WriteToSocketBuffer(byte[] Buffer, int StartIndex, int Size)
		{
			FSocketReady.WaitOne();
			lock (FSocketLock)
			{
				int Pos = 0, Written = 0;
				while (!FSocketClosed && Pos < Size && Socket.Send(Buffer, StartIndex + Pos, Size - Pos, ref Written) == 0 && Written > 0)
					Pos += Written;
			}
		}

		/// <summary>The channel has closed: the socket is closed and the thread ends.</summary>
		protected internal void ConnClosed()
		{
			FChannelClosed = true;
			FChannelReady.Set();
			Intercept?.ChannelClose(this);
			CloseSocket(false);
			Terminate();
		}

		/// <summary>The session ends: the channel and the socket close.</summary>
		protected internal void StartTermination(bool FlushCachedData)
		{
			Terminate();
			if (FConnection != null && !FChannelClosed)
				FConnection.Close(FlushCachedData);
			CloseSocket(!FlushCachedData);
		}
	}
}
