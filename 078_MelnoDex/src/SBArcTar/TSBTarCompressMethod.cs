namespace SBArcTar
{
	/// <summary>How the TAR stream is wrapped: plain, in GZIP or in BZIP2.</summary>
	public enum TSBTarCompressMethod
	{
		cmNone = 0,
		cmGZip = 1,
		cmBZip2 = 2
	}
}
