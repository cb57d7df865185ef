namespace SBSimpleSSL
{
	public partial class TElSimpleSSLClient
	{
		/// <summary>
		/// TLS runs over the engine's client (parts 014, 075); until the engine is in the build a
		/// TLS connection is refused.
		/// </summary>
		protected internal void IntOpenSecure()
		{
			throw new EElSimpleSSLClientError(SBSimpleSSL.__Global.SB_ERROR_SSL_NOT_AVAILABLE, "TLS is not available");
		}

		protected internal bool IntSecureDataPending()
		{
			return false;
		}

		protected internal int IntReceiveSecure(byte[] Buffer, int Offset, int Count)
		{
			return 0;
		}

		protected internal void IntSendSecure(byte[] Buffer, int Offset, int Count)
		{
		}

		protected internal void IntCloseSecure()
		{
		}
	}
}
