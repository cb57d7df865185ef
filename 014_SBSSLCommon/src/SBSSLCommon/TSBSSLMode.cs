namespace SBSSLCommon
{
	/// <summary>
	/// How a line-protocol client uses TLS: after the protocol's STARTTLS/STLS command on the
	/// plain port (explicit), or from the start on the TLS port (implicit).
	/// </summary>
	public enum TSBSSLMode
	{
		sslmSSLExplicit,
		sslmSSLImplicit
	}
}
