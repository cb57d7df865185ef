using System;
using SBUtils;

namespace SBZipUtils
{
	/// <summary>
	/// An entry's MS-DOS attribute byte and its packed DOS date and time (local time, two-second
	/// steps). The *Available times are the precise ones an NTFS extra field carries.
	/// </summary>
	public class TElZipDosFileAttributes : TSBDisposableBase
	{
		protected byte FRawAttributes;
		protected uint FRawLastModTime;
		protected uint FRawLastModDate = 0x21;
		protected DateTime FModTime;
		protected DateTime FAccessTime;
		protected DateTime FCreateTime;
		protected bool FModifyTimeAvailable;
		protected bool FAccessTimeAvailable;
		protected bool FCreateTimeAvailable;

		public byte RawAttributes { get { return FRawAttributes; } set { FRawAttributes = value; } }

		public uint RawLastModTime { get { return FRawLastModTime; } set { FRawLastModTime = value & 0xFFFF; } }

		public uint RawLastModDate { get { return FRawLastModDate; } set { FRawLastModDate = value & 0xFFFF; } }

		public bool ReadOnly { get { return (FRawAttributes & 0x01) != 0; } set { SetBit(0x01, value); } }

		public bool Hidden { get { return (FRawAttributes & 0x02) != 0; } set { SetBit(0x02, value); } }

		public bool Directory { get { return (FRawAttributes & 0x10) != 0; } set { SetBit(0x10, value); } }

		public bool Archive { get { return (FRawAttributes & 0x20) != 0; } set { SetBit(0x20, value); } }

		void SetBit(byte Bit, bool Value)
		{
			FRawAttributes = Value ? (byte)(FRawAttributes | Bit) : (byte)(FRawAttributes & ~Bit);
		}

		/// <summary>The precise time when an NTFS field gave it, else the DOS date and time.</summary>
		public DateTime ModTime
		{
			get { return FModifyTimeAvailable ? FModTime : __Global.DosDateTimeToDateTime(FRawLastModDate, FRawLastModTime); }
			set
			{
				FModTime = value;
				__Global.DateTimeToDosDateTime(value, out FRawLastModDate, out FRawLastModTime);
			}
		}

		public DateTime AccessTime { get { return FAccessTimeAvailable ? FAccessTime : ModTime; } set { FAccessTime = value; FAccessTimeAvailable = true; } }

		public DateTime CreateTime { get { return FCreateTimeAvailable ? FCreateTime : ModTime; } set { FCreateTime = value; FCreateTimeAvailable = true; } }

		/// <summary>Set when the precise modification time is known (an NTFS field was read).</summary>
		public bool ModifyTimeAvailable { get { return FModifyTimeAvailable; } set { FModifyTimeAvailable = value; } }

		public bool AccessTimeAvailable { get { return FAccessTimeAvailable; } set { FAccessTimeAvailable = value; } }

		public bool CreateTimeAvailable { get { return FCreateTimeAvailable; } set { FCreateTimeAvailable = value; } }
	}
}
