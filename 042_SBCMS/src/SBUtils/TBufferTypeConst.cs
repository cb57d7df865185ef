using System;
using System.Text;

namespace SBUtils
{
	/// <summary>
	/// A byte buffer written in the sources as a string or char literal (one byte per char, as
	/// Pascal's AnsiString constants), joined with + and read back as byte[].
	/// </summary>
	public struct TBufferTypeConst
	{
		public byte[] Data;

		public TBufferTypeConst(byte[] Data)
		{
			this.Data = Data;
		}

		public int Length()
		{
			return Data == null ? 0 : Data.Length;
		}

		static byte[] Bytes(string S)
		{
			if (S == null)
				return new byte[0];
			byte[] Result = new byte[S.Length];
			for (int i = 0; i < S.Length; i++)
				Result[i] = (byte)S[i];
			return Result;
		}

		static byte[] Join(byte[] A, byte[] B)
		{
			int LA = A == null ? 0 : A.Length;
			int LB = B == null ? 0 : B.Length;
			byte[] Result = new byte[LA + LB];
			if (LA > 0)
				Buffer.BlockCopy(A, 0, Result, 0, LA);
			if (LB > 0)
				Buffer.BlockCopy(B, 0, Result, LA, LB);
			return Result;
		}

		public static implicit operator TBufferTypeConst(string S)
		{
			return new TBufferTypeConst(Bytes(S));
		}

		public static explicit operator TBufferTypeConst(char C)
		{
			return new TBufferTypeConst(new byte[] { (byte)C });
		}

		public static implicit operator TBufferTypeConst(byte[] B)
		{
			return new TBufferTypeConst(B);
		}

		public static explicit operator string(TBufferTypeConst B)
		{
			StringBuilder SB = new StringBuilder(B.Length());
			for (int i = 0; i < B.Length(); i++)
				SB.Append((char)B.Data[i]);
			return SB.ToString();
		}

		public static implicit operator byte[](TBufferTypeConst B)
		{
			return B.Data ?? new byte[0];
		}

		public static TBufferTypeConst operator +(TBufferTypeConst A, TBufferTypeConst B)
		{
			return new TBufferTypeConst(Join(A.Data, B.Data));
		}

		public static TBufferTypeConst operator +(TBufferTypeConst A, byte[] B)
		{
			return new TBufferTypeConst(Join(A.Data, B));
		}

		public static TBufferTypeConst operator +(byte[] A, TBufferTypeConst B)
		{
			return new TBufferTypeConst(Join(A, B.Data));
		}

		public static TBufferTypeConst operator +(TBufferTypeConst A, string B)
		{
			return new TBufferTypeConst(Join(A.Data, Bytes(B)));
		}

		public static TBufferTypeConst operator +(TBufferTypeConst A, char B)
		{
			return new TBufferTypeConst(Join(A.Data, new byte[] { (byte)B }));
		}
	}
}
