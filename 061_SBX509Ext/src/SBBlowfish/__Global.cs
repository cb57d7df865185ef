using SBCryptoProvBuiltInSym;

namespace SBBlowfish
{
	/// <summary>
	/// Blowfish blocks as two big-endian 32-bit halves.
	/// </summary>
	public class __Global
	{
		public static void Initialize(ref TSBBlowfishContext Context, byte[] Key)
		{
			if ((Key == null) || (Key.Length < 4) || (Key.Length > 56))
				throw new SBSymmetricCrypto.EElSymmetricCryptoError(SBSymmetricCrypto.__Global.SInvalidKeyFormat);
			Context.Key = (byte[])Key.Clone();
		}

		private static void Process(ref TSBBlowfishContext Context, ref uint L, ref uint R, bool Encrypt)
		{
			byte[] Block = new byte[] { (byte)(L >> 24), (byte)(L >> 16), (byte)(L >> 8), (byte)L, (byte)(R >> 24), (byte)(R >> 16), (byte)(R >> 8), (byte)R };
			TElBlockCipherEngines.ProcessBlock("Blowfish", Context.Key, Encrypt, Block, 0, Block, 0);
			L = ((uint)Block[0] << 24) | ((uint)Block[1] << 16) | ((uint)Block[2] << 8) | Block[3];
			R = ((uint)Block[4] << 24) | ((uint)Block[5] << 16) | ((uint)Block[6] << 8) | Block[7];
		}

		public static void EncryptBlock(ref TSBBlowfishContext Context, ref uint L, ref uint R)
		{
			Process(ref Context, ref L, ref R, true);
		}

		public static void DecryptBlock(ref TSBBlowfishContext Context, ref uint L, ref uint R)
		{
			Process(ref Context, ref L, ref R, false);
		}
	}
}
