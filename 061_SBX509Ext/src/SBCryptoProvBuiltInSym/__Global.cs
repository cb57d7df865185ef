/*
 * Shares two constants: a 16384 symmetric block size and CBC as default mode.
 */
namespace SBCryptoProvBuiltInSym
{
	public class __Global
	{
		public const int SYMMETRIC_BLOCK_SIZE = 16384;
		public const TSBBuiltInSymmetricCryptoMode SYMMETRIC_DEFAULT_MODE = TSBBuiltInSymmetricCryptoMode.cmCBC;

		public __Global()
		{
		}
	}
}
