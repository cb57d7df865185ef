namespace SBSHA2
{
	/// <summary>
	/// Running state of SHA-224/SHA-256: the eight chaining words and a 64-byte partial block.
	/// </summary>
	public struct TSHA256Context
	{
		public long Size;
		public byte[] Buffer;
		public uint BufSize;
		public uint A, B, C, D, E, F, G, H;

		public void Initialize()
		{
			Buffer = new byte[64];
		}
	}
}
