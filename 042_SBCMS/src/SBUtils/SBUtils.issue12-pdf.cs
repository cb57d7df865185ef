namespace SBUtils
{
	public static partial class __Global
	{
		/// <summary>
		/// Count characters of S from position Index counted from 1; cut at the end of S.
		/// </summary>
		public static string Copy(string S, int Index, int Count)
		{
			int Start = System.Math.Max(Index - 1, 0);
			if (S == null || Start >= S.Length || Count <= 0)
				return "";
			return S.Substring(Start, System.Math.Min(Count, S.Length - Start));
		}
	}
}
