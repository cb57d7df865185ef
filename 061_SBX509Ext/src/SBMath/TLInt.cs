namespace SBMath
{
	/// <summary>
	/// A multiprecision integer: Length 32-bit digits, least significant first. Sign is true for
	/// a value of zero or more.
	/// </summary>
	public class TLInt
	{
		public bool Sign;
		public int Length;
		public uint[] Digits;
	}
}
