namespace SBAuthenticode
{
	/// <summary>
	/// The digest algorithm of an Authenticode signature.
	/// </summary>
	public enum TSBAuthenticodeDigestAlgorithm
	{
		acdUnknown,
		acdMD5,
		acdSHA1,
		acdSHA224,
		acdSHA256,
		acdSHA384,
		acdSHA512,
		acdSHA3_224,
		acdSHA3_256,
		acdSHA3_384,
		acdSHA3_512
	}
}
