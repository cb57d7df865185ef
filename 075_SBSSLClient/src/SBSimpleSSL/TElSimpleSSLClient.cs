using System;
using System.ComponentModel;
using SBUtils;
using SBSocket;

namespace SBSimpleSSL
{
	/// <summary>
	/// A client connection over TElSocket, plain or over TLS (Enabled; StartTLS). Descendants such
	/// as the LDAP client use it directly.
	/// </summary>
	public partial class TElSimpleSSLClient : TElCustomSimpleSSLClient
	{
		protected internal TElSocket FSocket;
		protected internal bool FEnabled;
		protected internal bool FSecure;
		protected internal int FSocketTimeout = 60000;

		public TElSimpleSSLClient() : base()
		{
		}

		public TElSimpleSSLClient(Component AOwner) : this()
		{
		}

		public override void Destroy()
		{
			Close(true);
			base.Destroy();
		}

		/// <summary>
		/// Negotiates TLS as soon as the connection is made.
		/// </summary>
		public bool Enabled { get { return FEnabled; } set { FEnabled = value; } }

		public override bool Active { get { return FSocket != null && FSocket.State == TSBSocketState.ssConnected; } }

		public override int SocketTimeout { get { return FSocketTimeout; } set { FSocketTimeout = value; } }

		public override void Open()
		{
			Close(true);
			TElSocket S = new TElSocket();
			S.Address = FAddress;
			S.Port = FPort;
			S.UseIPv6 = FUseIPv6;
			int Res = S.Connect(FSocketTimeout);
			if (Res != 0)
				throw new EElSimpleSSLClientError(Res, "Cannot connect to %s:%d. Error: %d", FAddress, FPort, Res);
			FSocket = S;
			if (FEnabled)
				StartTLS();
		}

		public override void Close(bool Silent = false)
		{
			if (FSocket == null)
				return;
			if (FSecure && !Silent)
			{
				try
				{
					IntCloseSecure();
				}
				catch (Exception)
				{
				}
			}
			FSecure = false;
			FSocket.Close(Silent);
			FSocket = null;
		}

		public override bool CanReceive(int Timeout)
		{
			if (FSecure && IntSecureDataPending())
				return true;
			return Active && FSocket.CanReceive(Timeout);
		}

		public override int ReceiveData(byte[] Buffer, int Offset, int Count, bool ReadFully)
		{
			int Done = 0;
			while (Count > 0 && (Done == 0 || ReadFully))
			{
				int N = FSecure ? IntReceiveSecure(Buffer, Offset, Count) : SocketReceive(Buffer, Offset, Count);
				if (N <= 0)
					throw new EElSSLClientConnectionLostError(SBSimpleSSL.__Global.SB_ERROR_SSL_CONNECTION_LOST, "Connection lost");
				Done += N;
				Offset += N;
				Count -= N;
			}
			return Done;
		}

		public override void SendData(byte[] Buffer, int Offset, int Count)
		{
			if (FSocket == null)
				throw new EElSSLClientConnectionLostError(SBSimpleSSL.__Global.SB_ERROR_SSL_CONNECTION_LOST, "Connection lost");
			if (FSecure)
				IntSendSecure(Buffer, Offset, Count);
			else
				SocketSend(Buffer, Offset, Count);
		}

		public override void StartTLS()
		{
			if (FSocket == null)
				throw new EElSSLClientConnectionLostError(SBSimpleSSL.__Global.SB_ERROR_SSL_CONNECTION_LOST, "Connection lost");
			IntOpenSecure();
			FSecure = true;
		}

		protected internal void SocketSend(byte[] Buffer, int Offset, int Count)
		{
			while (Count > 0)
			{
				int Written = 0;
				int Res = FSocket.Send(Buffer, Offset, Count, ref Written);
				if (Res != 0)
					throw new EElSSLClientConnectionLostError(Res, "Connection lost");
				Offset += Written;
				Count -= Written;
			}
		}

		/// <summary>
		/// Waits up to SocketTimeout for data and reads what there is; 0 when the peer has closed.
		/// </summary>
		protected internal int SocketReceive(byte[] Buffer, int Offset, int Count)
		{
			if (FSocket == null)
				return 0;
			if (!FSocket.CanReceive(FSocketTimeout > 0 ? FSocketTimeout : int.MaxValue / 1000))
				throw new EElSimpleSSLClientError(SBSimpleSSL.__Global.SB_ERROR_SSL_TIMEOUT, "Timeout while waiting for data");
			byte[] Tmp = new byte[Count];
			int Received = 0;
			if (FSocket.Receive(ref Tmp, Count, ref Received) != 0)
				return 0;
			System.Buffer.BlockCopy(Tmp, 0, Buffer, Offset, Received);
			return Received;
		}
	}
}
