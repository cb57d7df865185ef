using System;
using SBUtils;
using SBCustomFSAdapter;

namespace SBZipUtils
{
	/// <summary>
	/// An entry's Unix mode (the high 16 bits of the external attributes, the low byte keeping the
	/// DOS attributes), owner ids and the times the Unix extra fields carry.
	/// </summary>
	public class TElZipUnixFileAttributes : TSBDisposableBase
	{
		protected uint FRawAttributes;
		protected uint FUID;
		protected uint FGID;
		protected bool FUIDAndGIDAvailable;
		protected DateTime FModifyTime;
		protected DateTime FAccessTime;
		protected DateTime FCreateTime;
		protected bool FModifyTimeAvailable;
		protected bool FAccessTimeAvailable;
		protected bool FCreateTimeAvailable;

		public uint RawAttributes { get { return FRawAttributes; } set { FRawAttributes = value; } }

		/// <summary>The permission bits and file type (S_IFMT) of st_mode.</summary>
		public uint Mode { get { return FRawAttributes >> 16; } set { FRawAttributes = (value << 16) | (FRawAttributes & 0xFFFF); } }

		public byte DOSAttributes { get { return (byte)(FRawAttributes & 0xFF); } set { FRawAttributes = (FRawAttributes & 0xFFFFFF00) | value; } }

		public TSBFileType FileType
		{
			get
			{
				switch (Mode & 0xF000)
				{
					case 0x8000: return TSBFileType.ftFile;
					case 0x4000: return TSBFileType.ftDirectory;
					case 0xA000: return TSBFileType.ftSymbolicLink;
					default: return (FRawAttributes & 0x10) != 0 ? TSBFileType.ftDirectory : TSBFileType.ftUnknown;
				}
			}
		}

		public uint UID { get { return FUID; } set { FUID = value; FUIDAndGIDAvailable = true; } }

		public uint GID { get { return FGID; } set { FGID = value; FUIDAndGIDAvailable = true; } }

		public bool UIDAndGIDAvailable { get { return FUIDAndGIDAvailable; } set { FUIDAndGIDAvailable = value; } }

		public DateTime ModifyTime { get { return FModifyTime; } set { FModifyTime = value; FModifyTimeAvailable = true; } }

		public DateTime AccessTime { get { return FAccessTime; } set { FAccessTime = value; FAccessTimeAvailable = true; } }

		public DateTime CreateTime { get { return FCreateTime; } set { FCreateTime = value; FCreateTimeAvailable = true; } }

		public bool ModifyTimeAvailable { get { return FModifyTimeAvailable; } set { FModifyTimeAvailable = value; } }

		public bool AccessTimeAvailable { get { return FAccessTimeAvailable; } set { FAccessTimeAvailable = value; } }

		public bool CreateTimeAvailable { get { return FCreateTimeAvailable; } set { FCreateTimeAvailable = value; } }
	}
}
