using System;
using SBUtils;

namespace SBConstants
{
	/// <summary>
	/// A constant byte string (identifiers, OIDs in content form), written as a string literal
	/// with one byte per char; it converts to byte[] and TBufferTypeConst.
	/// </summary>
	public struct TByteArrayConst
	{
		public byte[] Data;

		public TByteArrayConst(byte[] Data)
		{
			this.Data = Data;
		}

		public int Length()
		{
			return Data == null ? 0 : Data.Length;
		}

		public static implicit operator TByteArrayConst(string S)
		{
			return new TByteArrayConst(((TBufferTypeConst)S).Data);
		}

		public static explicit operator TByteArrayConst(char C)
		{
			return new TByteArrayConst(new byte[] { (byte)C });
		}

		public static implicit operator TByteArrayConst(byte[] B)
		{
			return new TByteArrayConst(B);
		}

		public static implicit operator byte[](TByteArrayConst B)
		{
			return B.Data ?? new byte[0];
		}

		public static implicit operator TBufferTypeConst(TByteArrayConst B)
		{
			return new TBufferTypeConst(B.Data);
		}

		public static explicit operator string(TByteArrayConst B)
		{
			return (string)new TBufferTypeConst(B.Data);
		}
	}
}
