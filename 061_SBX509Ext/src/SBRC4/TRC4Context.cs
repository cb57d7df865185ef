namespace SBRC4
{
	/// <summary>
	/// The state of an RC4 key stream: the permutation and its two indices.
	/// </summary>
	public partial struct TRC4Context
	{
		public byte[] S;
		public byte I;
		public byte J;
	}
}
