using System.IO;

namespace SBHTTPSClient
{
	public partial class TElHTTPSClient
	{
		protected internal SBSSLClient.TElSSLClient FSSLClient;
		protected internal MemoryStream FSSLData = new MemoryStream();
		protected internal long FSSLDataPos;
		protected internal bool FSSLEnded;

		/// <summary>The TLS client of a new https connection.</summary>
		protected internal virtual SBSSLClient.TElSSLClient CreateSSLClient()
		{
			return new SBSSLClient.TElSSLClient();
		}

		/// <summary>
		/// An https connection runs over the TLS client (parts 014, 075) on the connected socket:
		/// the handshake ends before the request goes out.
		/// </summary>
		protected internal void IntOpenSecure(string Host)
		{
			FSSLData.SetLength(0);
			FSSLDataPos = 0;
			FSSLEnded = false;
			FSSLClient = CreateSSLClient();
			FSSLClient.OnSend += (o, b) => SocketSend(b, 0, b.Length);
			FSSLClient.OnReceive += (object o, ref byte[] b, int Max, out int Written) =>
			{
				Written = FSSLEnded ? 0 : SocketReceive(b, 0, Max);
				FSSLEnded = Written == 0;
			};
			FSSLClient.OnData += (o, b) => { FSSLData.Seek(0, SeekOrigin.End); FSSLData.Write(b, 0, b.Length); };
			FSSLClient.OnCloseConnection += (o, r) => FSSLEnded = true;
			if (FOnCertificateValidate != null)
				FSSLClient.OnCertificateValidate += FOnCertificateValidate;
			FSSLClient.Open();
			while (!FSSLClient.Active && !FSSLEnded)
				FSSLClient.DataAvailable();
			if (!FSSLClient.Active)
				throw new EElHTTPSClientError(SBHTTPSCommon.__Global.SB_HTTP_ERROR_CONNECT_FAILED, "TLS handshake with %s failed", Host);
		}

		protected internal void IntSendSecure(byte[] Buf, int Off, int Len)
		{
			if (!FSSLClient.Active)
				throw new EElHTTPSConnectionShutdownError(SBHTTPSCommon.__Global.SB_HTTP_ERROR_CONNECT_LOST_UNEXPECTEDLY, "TLS connection closed");
			FSSLClient.SendData(SBUtils.__Global.CloneArray(Buf, Off, Len));
		}

		/// <summary>Decrypted bytes into Buf; 0 when the connection has ended.</summary>
		protected internal int IntReceiveSecure(byte[] Buf, int Off, int Len)
		{
			while (FSSLDataPos == FSSLData.Length && !FSSLEnded && FSSLClient.Active)
				FSSLClient.DataAvailable();
			FSSLData.Position = FSSLDataPos;
			int n = FSSLData.Read(Buf, Off, Len);
			FSSLDataPos += n;
			return n;
		}

		protected internal void IntCloseSecure()
		{
			if (FSSLClient != null && FSSLClient.Active)
				FSSLClient.Close(false);
		}
	}
}
