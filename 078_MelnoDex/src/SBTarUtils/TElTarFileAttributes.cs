using System;
using SBUtils;

namespace SBTarUtils
{
	/// <summary>
	/// The attributes a TAR header keeps of an entry: mode, owner, size, time, type and link;
	/// the UStar part adds the user and group names, device numbers and the name prefix.
	/// </summary>
	public class TElTarFileAttributes : TSBDisposableBase
	{
		protected internal uint FMode = 420;
		protected internal uint FUID;
		protected internal uint FGID;
		protected internal bool FUIDAndGIDAvailable;
		protected internal ulong FFileSize;
		protected internal DateTime FModifyTime = new DateTime(1970, 1, 1);
		protected internal char FFileTypeCode = '0';
		protected internal string FLinkName = "";
		protected internal bool FHasUStar;
		protected internal string FUName = "";
		protected internal string FGName = "";
		protected internal string FDevMajor = "";
		protected internal string FDevMinor = "";
		protected internal string FPrefix = "";

		public uint Mode { get { return FMode; } set { FMode = value; } }
		public uint UID { get { return FUID; } set { FUID = value; } }
		public uint GID { get { return FGID; } set { FGID = value; } }
		public bool UIDAndGIDAvailable { get { return FUIDAndGIDAvailable; } set { FUIDAndGIDAvailable = value; } }
		public ulong FileSize { get { return FFileSize; } set { FFileSize = value; } }
		public DateTime ModifyTime { get { return FModifyTime; } set { FModifyTime = value; } }
		/// <summary>'0' (or #0) a file, '5' a directory, '2' a symbolic link...</summary>
		public char FileTypeCode { get { return FFileTypeCode; } set { FFileTypeCode = value; } }
		public string LinkName { get { return FLinkName; } set { FLinkName = value; } }
		public bool HasUStar { get { return FHasUStar; } set { FHasUStar = value; } }
		public string UName { get { return FUName; } set { FUName = value; } }
		public string GName { get { return FGName; } set { FGName = value; } }
		public string DevMajor { get { return FDevMajor; } set { FDevMajor = value; } }
		public string DevMinor { get { return FDevMinor; } set { FDevMinor = value; } }
		public string Prefix { get { return FPrefix; } set { FPrefix = value; } }
	}
}
