using System;
using System.IO;

namespace SBZipEntities
{
	/// <summary>Little-endian field access for the ZIP records.</summary>
	public static class __Global
	{
		public const uint SB_ZIP_LOCAL_FILE_HEADER_SIGNATURE = 0x04034B50;
		public const uint SB_ZIP_CENTRAL_FILE_HEADER_SIGNATURE = 0x02014B50;
		public const uint SB_ZIP_END_OF_CENTRAL_DIRECTORY_SIGNATURE = 0x06054B50;
		public const uint SB_ZIP64_END_OF_CENTRAL_DIRECTORY_SIGNATURE = 0x06064B50;
		public const uint SB_ZIP64_END_OF_CENTRAL_DIRECTORY_LOCATOR_SIGNATURE = 0x07064B50;
		public const uint SB_ZIP_ARCHIVE_EXTRA_DATA_SIGNATURE = 0x08064B50;
		public const uint SB_ZIP_DIGITAL_SIGNATURE_SIGNATURE = 0x05054B50;
		public const uint SB_ZIP_DATA_DESCRIPTOR_SIGNATURE = 0x08074B50;

		public static uint GetUInt16(byte[] Buffer, int Index)
		{
			return (uint)(Buffer[Index] | (Buffer[Index + 1] << 8));
		}

		public static uint GetUInt32(byte[] Buffer, int Index)
		{
			return (uint)(Buffer[Index] | (Buffer[Index + 1] << 8) | (Buffer[Index + 2] << 16) | (Buffer[Index + 3] << 24));
		}

		public static ulong GetUInt64(byte[] Buffer, int Index)
		{
			return GetUInt32(Buffer, Index) | ((ulong)GetUInt32(Buffer, Index + 4) << 32);
		}

		public static void PutUInt16(Stream S, uint Value)
		{
			S.WriteByte((byte)Value);
			S.WriteByte((byte)(Value >> 8));
		}

		public static void PutUInt32(Stream S, uint Value)
		{
			PutUInt16(S, Value & 0xFFFF);
			PutUInt16(S, Value >> 16);
		}

		public static void PutUInt64(Stream S, ulong Value)
		{
			PutUInt32(S, (uint)Value);
			PutUInt32(S, (uint)(Value >> 32));
		}

		public static void PutBytes(Stream S, byte[] Value)
		{
			if (Value != null)
				S.Write(Value, 0, Value.Length);
		}

		/// <summary>Reads exactly Count bytes, or fewer at the end of the stream.</summary>
		public static byte[] ReadBytes(Stream S, int Count)
		{
			byte[] Result = new byte[Count];
			int Done = 0;
			while (Done < Count)
			{
				int N = S.Read(Result, Done, Count - Done);
				if (N <= 0)
					break;
				Done += N;
			}
			if (Done < Count)
				Array.Resize(ref Result, Done);
			return Result;
		}

		public static byte[] Copy(byte[] Buffer, int Index, int Count)
		{
			byte[] Result = new byte[Math.Max(0, Count)];
			if (Count > 0)
				Array.Copy(Buffer, Index, Result, 0, Count);
			return Result;
		}
	}
}
