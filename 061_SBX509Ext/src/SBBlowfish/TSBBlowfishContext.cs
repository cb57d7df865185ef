namespace SBBlowfish
{
	/// <summary>
	/// A Blowfish key schedule: the key it was made from, run through BouncyCastle's Blowfish.
	/// </summary>
	public struct TSBBlowfishContext
	{
		public byte[] Key;
	}
}
