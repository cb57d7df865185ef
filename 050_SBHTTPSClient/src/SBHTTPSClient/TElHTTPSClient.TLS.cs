namespace SBHTTPSClient
{
	public partial class TElHTTPSClient
	{
		/// <summary>
		/// An https connection runs over the TLS client; until the engine (parts 014, 075) is in
		/// the build an https URL is refused.
		/// </summary>
		protected internal void IntOpenSecure(string Host)
		{
			throw new EElHTTPSClientError(SBHTTPSCommon.__Global.SB_HTTP_ERROR_INVALID_PROTOCOL_IN_URI, "TLS is not available for %s", Host);
		}

		protected internal void IntSendSecure(byte[] Buf, int Off, int Len)
		{
		}

		protected internal int IntReceiveSecure(byte[] Buf, int Off, int Len)
		{
			return 0;
		}

		protected internal void IntCloseSecure()
		{
		}
	}
}
