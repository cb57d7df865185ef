using System;
using System.IO;
using SBSocket;
using SBSSHClient;
using SBSSHCommon;
using SBSSHKeyStorage;

namespace SBSimpleSSH
{
	/// <summary>
	/// An SSH client on a socket of its own: Open connects to Address:Port, logs in and starts
	/// Command (or a shell when Command is empty); SendData and ReceiveData then talk to it, and
	/// ExitStatus tells how it ended. Calls block, pumping the connection as they wait.
	/// </summary>
	public partial class TElSimpleSSHClient : System.ComponentModel.Component, System.IDisposable
	{
		protected TElSocket FSocket;
		protected TElSSHClient FSSHClient;
		protected TElSSHClientTunnelList FTunnelList;
		protected TElCustomSSHTunnel FTunnel;
		protected TElSSHTunnelConnection FConnection;
		protected MemoryStream FReceived = new MemoryStream(), FReceivedStderr = new MemoryStream();
		protected bool FChannelClosed;
		protected int FTunnelError;
		protected TSSHKeyValidateEvent FOnKeyValidate;

		public TElSimpleSSHClient() : base()
		{
		}

		public TElSimpleSSHClient(System.ComponentModel.Component AOwner) : this()
		{
		}

		/// <summary>
		/// Connects, logs in and opens the command or shell channel.
		/// </summary>
		public void Open()
		{
			SBUtils.__Global.CheckLicenseKey(3);
			if (!SBUtils.__Global.SwSPackageIncluded(13))
				throw new SBUtils.EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			InternalOpen();
		}

		protected class TElSimpleClientEngine : TElSSHClient
		{
			internal void Start() => InitializeClient();
		}

		internal void InternalOpen()
		{
			if (FOnKeyValidate == null)
				throw new EElSSHException(__Global.SUnassignedValidationHandler);
			if (Active)
				throw new EElSSHException(SecureBlackbox.System.Unit.GetResourceString(typeof(Unit), Unit.SConnAlreadyEstablished));
			FSocket = new TElSocket { Address = Address, Port = Port };
			int Res = FSocket.Connect(SocketTimeout);
			if (Res != 0)
				throw new EElSSHException(__Global.SConnFailed + " (" + Res + ")");
			var Client = new TElSimpleClientEngine { UserName = Username, Password = Password, KeyStorage = KeyStorage, SoftwareName = SoftwareName };
			FSSHClient = Client;
			Client.OnSend += (S, Buffer) =>
			{
				int Pos = 0, Written = 0;
				while (Pos < Buffer.Length && FSocket.Send(Buffer, Pos, Buffer.Length - Pos, ref Written) == 0 && Written > 0)
					Pos += Written;
			};
			Client.OnReceive += (object S, ref byte[] Buffer, int MaxSize, out int Written) =>
			{
				Written = 0;
				if (FSocket.Receive(ref Buffer, MaxSize, ref Written) != 0 || Written == 0)
					FSSHClient.Close(true);
			};
			Client.OnKeyValidate += (object S, TElSSHKey Key, ref bool Validate) => FOnKeyValidate?.Invoke(this, Key, ref Validate);
			FTunnelList = new TElSSHClientTunnelList();
			Client.TunnelList = FTunnelList;
			FTunnel = string.IsNullOrEmpty(Command) ? (TElCustomSSHTunnel)new TElShellSSHTunnel() : new TElCommandSSHTunnel { Command = Command };
			FTunnel.TunnelList = FTunnelList;
			FTunnel.OnOpen += (S, Conn) =>
			{
				FConnection = Conn;
				Conn.OnData += (X, D) => FReceived.Write(D, 0, D.Length);
				Conn.OnExtendedData += (X, D) => FReceivedStderr.Write(D, 0, D.Length);
				Conn.OnClose += (X, T) => FChannelClosed = true;
			};
			FTunnel.OnError += (S, E, D) => FTunnelError = E;
			FChannelClosed = false;
			FTunnelError = 0;
			Client.Start();
			while (FConnection == null && Client.Active && FTunnelError == 0)
				Client.DataAvailable();
			if (FConnection == null)
			{
				int Reason = Client.ServerCloseReason;
				Close();
				throw new EElSSHException(__Global.SConnError + " (" + (FTunnelError != 0 ? FTunnelError : Reason) + ")");
			}
		}

		/// <summary>
		/// Sends Buffer to the command's standard input.
		/// </summary>
		public void SendData(byte[] Buffer)
		{
			if (FConnection == null)
				throw new EElSSHException(__Global.SNotConnected);
			FConnection.SendData(Buffer);
		}

		public void SendText(string Text) => SendData(SBStrUtils.__Global.StrToUTF8(Text));

		/// <summary>
		/// Ends the command's standard input.
		/// </summary>
		public void SendEOF() => FConnection?.SendEOF();

		/// <summary>
		/// Waits until output is there (or the command ended) and takes up to MaxSize bytes of it.
		/// </summary>
		public int ReceiveData(byte[] Buffer, int Offset, int MaxSize, bool Stderr = false)
		{
			MemoryStream Source = Stderr ? FReceivedStderr : FReceived;
			while (Source.Length == 0 && !FChannelClosed && FSSHClient != null && FSSHClient.Active)
				FSSHClient.DataAvailable();
			byte[] All = Source.ToArray();
			int N = Math.Min(MaxSize, All.Length);
			Array.Copy(All, 0, Buffer, Offset, N);
			Source.SetLength(0);
			Source.Write(All, N, All.Length - N);
			return N;
		}

		/// <summary>
		/// Reads the output until the command ends.
		/// </summary>
		public byte[] ReceiveAll()
		{
			var Res = new MemoryStream();
			byte[] Buf = new byte[65536];
			int N;
			while ((N = ReceiveData(Buf, 0, Buf.Length)) > 0 || !FChannelClosed && FSSHClient.Active)
				Res.Write(Buf, 0, N);
			return Res.ToArray();
		}

		public void Close()
		{
			if (FSSHClient != null && FSSHClient.Active)
				FSSHClient.Close(false);
			FSocket?.Close(false);
			FSSHClient = null;
			FConnection = null;
		}

		public bool Active => FSSHClient != null && FSSHClient.Active && FConnection != null && !FChannelClosed;
		public int ExitStatus => FConnection == null ? -1 : FConnection.ExitStatus;
		public string Address { get; set; } = "";
		public int Port { get; set; } = 22;
		public string Username { get; set; } = "";
		public string Password { get; set; } = "";
		public string Command { get; set; } = "";
		public string SoftwareName { get; set; } = "SecureBlackbox";
		public int SocketTimeout { get; set; } = 30000;
		public TElSSHCustomKeyStorage KeyStorage { get; set; }
		public TElSSHClient SSHClient => FSSHClient;

		public event TSSHKeyValidateEvent OnKeyValidate { add => FOnKeyValidate += value; remove => FOnKeyValidate -= value; }
	}
}
