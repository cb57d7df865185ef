namespace SBSHA2
{
	/// <summary>
	/// Running state of SHA-384/SHA-512: the eight chaining words and a 128-byte partial block.
	/// </summary>
	public struct TSHA512Context
	{
		public long Size;
		public byte[] Buffer;
		public uint BufSize;
		public ulong A, B, C, D, E, F, G, H;

		public void Initialize()
		{
			Buffer = new byte[128];
		}
	}
}
