namespace SBTwofish
{
	/// <summary>
	/// A Twofish key schedule: the key it was made from, run through BouncyCastle's Twofish.
	/// </summary>
	public struct TTwofishExpandedKey
	{
		public byte[] Key;
	}
}
