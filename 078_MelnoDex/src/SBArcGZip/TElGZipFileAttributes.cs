using System;
using SBUtils;

namespace SBArcGZip
{
	/// <summary>
	/// The header of a GZIP member (RFC 1952). The Has* properties are the bits of Flag:
	/// 2 header CRC, 4 extra field, 8 file name, 16 comment.
	/// </summary>
	public class TElGZipFileAttributes : TSBDisposableBase
	{
		protected byte FFlag;
		protected DateTime FModifyTime;
		protected byte FExtraFlag;
		protected byte FFileSystemCode = 255;
		protected byte[] FExtraField;
		protected string FFileName = "";
		protected string FComment = "";
		protected uint FCRC16;
		protected uint FCRC32;
		protected long FFileSize;

		protected bool GetBit(int Bit)
		{
			return (FFlag & Bit) != 0;
		}

		protected void SetBit(int Bit, bool Value)
		{
			FFlag = (byte)(Value ? (FFlag | Bit) : (FFlag & ~Bit));
		}

		public byte Flag { get { return FFlag; } set { FFlag = value; } }
		public bool HasCRC { get { return GetBit(2); } set { SetBit(2, value); } }
		public bool HasExtra { get { return GetBit(4); } set { SetBit(4, value); } }
		public bool HasName { get { return GetBit(8); } set { SetBit(8, value); } }
		public bool HasComment { get { return GetBit(16); } set { SetBit(16, value); } }
		public DateTime ModifyTime { get { return FModifyTime; } set { FModifyTime = value; } }
		public byte ExtraFlag { get { return FExtraFlag; } set { FExtraFlag = value; } }
		/// <summary>0 FAT, 3 Unix, 11 NTFS, 255 unknown.</summary>
		public byte FileSystemCode { get { return FFileSystemCode; } set { FFileSystemCode = value; } }
		public byte[] ExtraField { get { return FExtraField; } set { FExtraField = value; } }
		public string FileName { get { return FFileName; } set { FFileName = value; } }
		public string Comment { get { return FComment; } set { FComment = value; } }
		public uint CRC16 { get { return FCRC16; } set { FCRC16 = value; } }
		public uint CRC32 { get { return FCRC32; } set { FCRC32 = value; } }
		/// <summary>The size of the original data modulo 2^32, as the trailer keeps it.</summary>
		public long FileSize { get { return FFileSize; } set { FFileSize = value; } }
	}
}
