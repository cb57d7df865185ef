using System;
using System.ComponentModel;
using SBUtils;

namespace SBSimpleSSL
{
	/// <summary>
	/// The base of the line-protocol clients (LDAP, IMAP, POP3): a connection to Address:Port that
	/// runs plain or over TLS (Enabled: TLS from the start; StartTLS: TLS on an open connection),
	/// with sending and receiving of bytes and text. It keeps the address and port and forwards the
	/// work to FClient, a TElSimpleSSLClient, which does it over its socket.
	/// </summary>
	public partial class TElCustomSimpleSSLClient : TSBControlBase
	{
		protected internal TElSimpleSSLClient FClient;
		protected internal string FAddress = "";
		protected internal int FPort;
		protected internal bool FUseIPv6;

		public TElCustomSimpleSSLClient() : base()
		{
			if (!(this is TElSimpleSSLClient))
				FClient = new TElSimpleSSLClient();
		}

		public TElCustomSimpleSSLClient(Component AOwner) : this()
		{
		}

		public override void Destroy()
		{
			if (FClient != null)
			{
				FClient.Close(true);
				FClient.Dispose();
			}
			base.Destroy();
		}

		protected internal virtual void SetAddress(string Value) { FAddress = Value ?? ""; }
		protected internal virtual void SetPortValue(int Value) { FPort = Value; }
		protected internal virtual bool GetUseIPv6() { return FUseIPv6; }
		protected internal virtual void SetUseIPv6(bool Value) { FUseIPv6 = Value; }

		public virtual string Address { get { return FAddress; } set { SetAddress(value); } }
		public virtual int Port { get { return FPort; } set { SetPortValue(value); } }
		public virtual bool UseIPv6 { get { return GetUseIPv6(); } set { SetUseIPv6(value); } }

		public virtual bool Active { get { return FClient.Active; } }

		/// <summary>
		/// Connects to Address:Port (and negotiates TLS when Enabled).
		/// </summary>
		public virtual void Open()
		{
			FClient.Address = FAddress;
			FClient.Port = FPort;
			FClient.UseIPv6 = GetUseIPv6();
			FClient.Open();
		}

		public virtual void Close(bool Silent = false)
		{
			FClient.Close(Silent);
		}

		/// <summary>
		/// True when data can be read within Timeout milliseconds.
		/// </summary>
		public virtual bool CanReceive(int Timeout)
		{
			return FClient.CanReceive(Timeout);
		}

		/// <summary>
		/// Reads up to Count bytes into Buffer at Offset (all Count with ReadFully) and returns how
		/// many came. A closed connection raises EElSSLClientConnectionLostError.
		/// </summary>
		public virtual int ReceiveData(byte[] Buffer, int Offset, int Count, bool ReadFully)
		{
			return FClient.ReceiveData(Buffer, Offset, Count, ReadFully);
		}

		public virtual void SendData(byte[] Buffer, int Offset, int Count)
		{
			FClient.SendData(Buffer, Offset, Count);
		}

		public void SendData(byte[] Buffer, int Count)
		{
			SendData(Buffer, 0, Count);
		}

		/// <summary>
		/// Sends the characters of S as bytes (the line protocols are 8-bit text).
		/// </summary>
		public void SendText(string S)
		{
			byte[] B = SBUtils.__Global.BytesOfString(S);
			SendData(B, 0, B.Length);
		}

		/// <summary>
		/// Starts TLS on the open connection (after the protocol's STARTTLS command).
		/// </summary>
		public virtual void StartTLS()
		{
			FClient.StartTLS();
		}

		/// <summary>
		/// Milliseconds to wait for a connection or for data in ReceiveData; 0 waits without limit.
		/// </summary>
		public virtual int SocketTimeout { get { return FClient.SocketTimeout; } set { FClient.SocketTimeout = value; } }
	}
}
