using System;

namespace SBUtils
{
	public static partial class __Global
	{
		public static void ReleaseString(ref byte[] S)
		{
			S = null;
		}

		/// <summary>An ANSI string held as bytes is its bytes.</summary>
		public static byte[] BytesOfAnsiString(byte[] S)
		{
			return S;
		}

	}
}
