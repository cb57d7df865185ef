namespace SBSSLCommon
{
	/// <summary>
	/// Record compression: none, or DEFLATE (RFC 3749, method 1).
	/// </summary>
	public enum TSBCompressionAlgorithm
	{
		caNone = 0,
		caDeflate = 1
	}
}
