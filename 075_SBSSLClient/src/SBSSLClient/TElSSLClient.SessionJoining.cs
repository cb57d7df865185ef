namespace SBSSLClient
{
	public partial class TElSSLClient
	{
		protected internal TElSSLClient FJoinedClient;

		/// <summary>The negotiated cipher suite.</summary>
		public short CipherSuite { get { return FConnectionInfo.FCiphersuite; } }

		/// <summary>Takes Source's session for the next Resume (FTPS data channels join the control session).</summary>
		public void Join(TElSSLClient Source)
		{
			FJoinedClient = Source;
		}

		/// <summary>Opens the joined session; the engine has no abbreviated handshake, so a full one runs.</summary>
		public void Resume()
		{
			Open();
		}

		/// <summary>Validates the server's certificate through OnCertificateValidate.</summary>
		public void InternalValidate(ref SBX509.TSBCertificateValidity Validity, ref int Reason)
		{
			Validity = DoCertificateValidate(FServerCertificate) ? SBX509.TSBCertificateValidity.cvOk : SBX509.TSBCertificateValidity.cvInvalid;
		}

		/// <summary>Starts a new handshake over the open connection.</summary>
		public void RenegotiateCiphers()
		{
			FRenegotiating = true;
			TLS1SendClientHello(false);
		}
	}
}
