namespace SBMath
{
	/// <summary>
	/// RC4 key stream state used as a random source by LRandom; LRC4Init seeds it.
	/// </summary>
	public struct TRC4RandomContext
	{
		public byte[] S;
		public byte I;
		public byte J;
	}
}
