namespace SBStrUtils
{
	public static partial class __Global
	{
		/// <summary>
		/// The position of the characters of SubS, taken as bytes, in P from StartIndex, or -1.
		/// </summary>
		public static int SBPos(string SubS, byte[] P, int StartIndex = 0)
		{
			return SBPos(SBUtils.__Global.BytesOfString(SubS), P, StartIndex);
		}
	}
}
