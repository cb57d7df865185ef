namespace SBSSLConstants
{
	/// <summary>
	/// A protocol version as it stands on the wire: 2.0 (SSL 2), 3.0 (SSL 3), 3.1-3.3 (TLS 1.0-1.2),
	/// 254.255 and 254.253 (DTLS 1.0 and 1.2).
	/// </summary>
	public struct TSSLVersion
	{
		public byte Major;
		public byte Minor;
	}
}
