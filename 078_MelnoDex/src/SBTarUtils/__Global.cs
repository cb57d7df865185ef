using System;
using System.Text;

namespace SBTarUtils
{
	public static class __Global
	{
		/// <summary>Cuts a header field at its first zero byte.</summary>
		public static byte[] TruncArray(byte[] B)
		{
			if (B == null)
				return new byte[0];
			int L = Array.IndexOf(B, (byte)0);
			if (L < 0)
				return (byte[])B.Clone();
			byte[] Result = new byte[L];
			Array.Copy(B, Result, L);
			return Result;
		}

		/// <summary>Reads an octal number ("0000644"); stops at the first non-octal character.</summary>
		public static long Oct2Dec(string S)
		{
			long Result = 0;
			if (S == null)
				return 0;
			foreach (char C in S.Trim())
			{
				if (C < '0' || C > '7')
					break;
				Result = Result * 8 + (C - '0');
			}
			return Result;
		}

		/// <summary>Writes Value in octal, padded with zeros on the left to Digits characters.</summary>
		public static string Dec2Oct(long Value, int Digits)
		{
			StringBuilder SB = new StringBuilder();
			ulong V = (ulong)Value;
			do
			{
				SB.Insert(0, (char)('0' + (int)(V & 7)));
				V >>= 3;
			}
			while (V != 0);
			while (SB.Length < Digits)
				SB.Insert(0, '0');
			return SB.ToString();
		}
	}
}
