namespace SBCRC
{
	public static partial class __Global
	{
		static uint[] G_CRC32Table;

		internal static uint[] CRC32Table()
		{
			if (G_CRC32Table == null)
			{
				uint[] T = new uint[256];
				for (uint n = 0; n < 256; n++)
				{
					uint c = n;
					for (int k = 0; k < 8; k++)
						c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					T[n] = c;
				}
				G_CRC32Table = T;
			}
			return G_CRC32Table;
		}

		/// <summary>
		/// Runs the CRC-32 register (polynomial 0xEDB88320) from Start over Size bytes of Buffer;
		/// no inversion on entry or exit, so a standard CRC starts at 0xFFFFFFFF and inverts the result.
		/// </summary>
		public static uint CRC32(byte[] Buffer, int Index, int Size, uint Start)
		{
			uint[] T = CRC32Table();
			uint C = Start;
			for (int i = Index; i < Index + Size; i++)
				C = T[(C ^ Buffer[i]) & 0xFF] ^ (C >> 8);
			return C;
		}

		/// <summary>The standard CRC-32 of Size bytes of Buffer.</summary>
		public static uint CRC32(byte[] Buffer, int Index, int Size)
		{
			return CRC32(Buffer, Index, Size, 0xFFFFFFFFu) ^ 0xFFFFFFFFu;
		}
	}
}
