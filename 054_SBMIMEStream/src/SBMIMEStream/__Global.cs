using System;
using System.IO;

namespace SBMIMEStream
{
	/// <summary>
	/// The SBMIMEStream unit's routines (its Unit class derives from this one).
	/// </summary>
	public partial class __Global
	{
		/// <summary>
		/// Copies up to MaxCount bytes (all that remain for -1) from Source's position into Dest;
		/// returns the number copied.
		/// </summary>
		public static long WriteStreamToStream(Stream Source, Stream Dest, long MaxCount)
		{
			byte[] Buf = new byte[65536];
			long Total = 0;
			while (MaxCount < 0 || Total < MaxCount)
			{
				int N = Source.Read(Buf, 0, MaxCount < 0 ? Buf.Length : (int)Math.Min(Buf.Length, MaxCount - Total));
				if (N <= 0)
					break;
				Dest.Write(Buf, 0, N);
				Total += N;
			}
			return Total;
		}

		/// <summary>
		/// Writes S from Offset, Count bytes (the rest for -1), into Dest; returns the number written.
		/// </summary>
		public static long WriteStringToStream(byte[] S, Stream Dest, int Offset, long Count)
		{
			int Len = S == null ? 0 : S.Length;
			long N = Count < 0 ? Len - Offset : Math.Min(Count, Len - Offset);
			if (N <= 0)
				return 0;
			Dest.Write(S, Offset, (int)N);
			return N;
		}
	
		/// <summary>
		/// Writes S as UTF-16LE into Dest; returns the number of bytes written.
		/// </summary>
		public static long WriteWideStringToStream(string S, Stream Dest)
		{
			byte[] B = System.Text.Encoding.Unicode.GetBytes(S ?? "");
			Dest.Write(B, 0, B.Length);
			return B.Length;
		}
	}
}
