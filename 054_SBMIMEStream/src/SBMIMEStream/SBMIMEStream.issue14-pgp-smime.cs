using System;
using System.IO;

namespace SBMIMEStream
{
	public partial class __Global
	{
		/// <summary>
		/// Writes Count bytes of S from Offset on (all that follow with Count -1) to Dest; returns the
		/// number written.
		/// </summary>
		public static long WriteStringToStream(byte[] S, Stream Dest, long Offset, int Count)
		{
			int Len = (S == null) ? 0 : S.Length;
			if (Offset >= Len)
				return 0;
			if (Count < 0 || Offset + Count > Len)
				Count = Len - (int)Offset;
			Dest.Write(S, (int)Offset, Count);
			return Count;
		}

		/// <summary>
		/// Copies Count bytes (all that are left, with Count 0 or less) from Src's position to Dest.
		/// </summary>
		public static long WriteStreamToStream(Stream Src, Stream Dest, long Count)
		{
			byte[] Buf = new byte[65536];
			long Done = 0;
			while (Count <= 0 || Done < Count)
			{
				int N = Src.Read(Buf, 0, (int)(Count <= 0 ? Buf.Length : Math.Min(Buf.Length, Count - Done)));
				if (N <= 0)
					break;
				Dest.Write(Buf, 0, N);
				Done += N;
			}
			return Done;
		}
	}
}
