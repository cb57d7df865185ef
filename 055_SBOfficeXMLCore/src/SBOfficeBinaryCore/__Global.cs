using System;

namespace SBOfficeBinaryCore
{
	/// <summary>Byte-level helpers of the binary-document records.</summary>
	public static class __Global
	{
		public static int BufferToInt32(byte[] Buffer, int Index)
		{
			return BitConverter.ToInt32(Buffer, Index);
		}

		public static void Int32ToBuffer(ref byte[] Buffer, int Index, int Value)
		{
			Array.Copy(BitConverter.GetBytes(Value), 0, Buffer, Index, 4);
		}

		public static long BufferToInt64(byte[] Buffer, int Index)
		{
			return BitConverter.ToInt64(Buffer, Index);
		}

		public static void Int64ToBuffer(ref byte[] Buffer, int Index, long Value)
		{
			Array.Copy(BitConverter.GetBytes(Value), 0, Buffer, Index, 8);
		}

		public static void UInt32ToBuffer(ref byte[] Buffer, int Index, uint Value)
		{
			Array.Copy(BitConverter.GetBytes(Value), 0, Buffer, Index, 4);
		}

		/// <summary>A reversed copy (CryptoAPI keeps signatures little-endian).</summary>
		public static byte[] ReverseBuffer(byte[] Buffer)
		{
			byte[] Result = (byte[])(Buffer ?? new byte[0]).Clone();
			Array.Reverse(Result);
			return Result;
		}

		/// <summary>Swaps the two 32-bit halves of a FILETIME (stored high half first).</summary>
		public static long SwapTimeEncoding(long Value)
		{
			ulong V = (ulong)Value;
			return (long)((V << 32) | (V >> 32));
		}
	}
}
