namespace SBSSLCommon
{
	public partial class TElSSLClass
	{
		/// <summary>Whether the connection runs TLS; when off, the caller moves the plain data itself.</summary>
		public bool Enabled { get; set; }

		/// <summary>Parameters of a remote signing key (OnRemoteSign).</summary>
		public SBPublicKeyCrypto.TElRemoteSigningParams RemoteSigningParams { get; } = new SBPublicKeyCrypto.TElRemoteSigningParams();

		/// <summary>Whether compression method Index (TSBCompressionAlgorithm) is offered; none always is.</summary>
		public bool get_CompressionAlgorithms(short Index)
		{
			return Index == (short)TSBCompressionAlgorithm.caNone || (Index == (short)TSBCompressionAlgorithm.caDeflate && FCompressionEnabled);
		}

		public void set_CompressionAlgorithms(short Index, bool Value)
		{
			if (Index == (short)TSBCompressionAlgorithm.caDeflate)
				FCompressionEnabled = Value;
		}
	}
}
