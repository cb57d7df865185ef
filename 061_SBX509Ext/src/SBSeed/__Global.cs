using SBCryptoProvBuiltInSym;

namespace SBSeed
{
	/// <summary>
	/// SEED (RFC 4269) 16-byte blocks under a 16-byte key, run in BouncyCastle's SEED.
	/// </summary>
	public class __Global
	{
		/// <summary>
		/// Direction 0 encrypts, 1 decrypts.
		/// </summary>
		public static void SeedCoding(byte[] InBlock, byte[] Key, ref byte[] OutBlock, int Direction)
		{
			TElBlockCipherEngines.ProcessBlock("SEED", Key, Direction == 0, InBlock, 0, OutBlock, 0);
		}
	}
}
