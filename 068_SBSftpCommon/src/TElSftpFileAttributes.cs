using System;
using SBUtils;

namespace SBSftpCommon
{
	/// <summary>
	/// The attributes of a remote file, with their wire form for SFTP versions 3 to 6.
	/// IncludedAttributes tells which of them are present: 1 size, 2 owner, 4 group, 8 UID,
	/// 16 GID, 32 permissions, 64 access time, 128 modification time, 256 creation time,
	/// 512 ACL, 1024 attribute bits, 2048 extended pairs, 8192 change time, 16384 allocation
	/// size, 32768 text hint, 65536 MIME type, 131072 link count, 262144 untranslated name.
	/// </summary>
	public class TElSftpFileAttributes : TSBDisposableBase
	{
		protected int FIncludedAttributes;
		protected TSBSftpFileType FFileType = TSBSftpFileType.ftUnknown;
		protected long FSize;
		protected long FAllocationSize;
		protected byte[] FOwner = SBUtils.__Global.EmptyArray();
		protected byte[] FGroup = SBUtils.__Global.EmptyArray();
		protected int FUID;
		protected int FGID;
		protected int FPermissions;
		protected long FATime, FMTime, FCTime, FCATime;
		protected byte[] FACL = SBUtils.__Global.EmptyArray();
		protected int FAttribBits;
		protected int FAttribBitsValid;
		protected TSBSftpTextHint FTextHint;
		protected string FMimeType = "";
		protected int FLinkCount;
		protected string FUntranslatedName = "";
		protected System.Collections.ArrayList FExtended = new System.Collections.ArrayList();

		public bool IsAttributeIncluded(int Attr) => (FIncludedAttributes & Attr) == Attr;

		void Include(int Attr) => FIncludedAttributes |= Attr;

		public void ClearACEs() { FACL = SBUtils.__Global.EmptyArray(); FIncludedAttributes &= ~512; }

		public void CopyTo(TElSftpFileAttributes Dest)
		{
			Dest.FIncludedAttributes = FIncludedAttributes; Dest.FFileType = FFileType; Dest.FSize = FSize;
			Dest.FAllocationSize = FAllocationSize; Dest.FOwner = FOwner; Dest.FGroup = FGroup; Dest.FUID = FUID;
			Dest.FGID = FGID; Dest.FPermissions = FPermissions; Dest.FATime = FATime; Dest.FMTime = FMTime;
			Dest.FCTime = FCTime; Dest.FCATime = FCATime; Dest.FACL = FACL; Dest.FAttribBits = FAttribBits;
			Dest.FAttribBitsValid = FAttribBitsValid; Dest.FTextHint = FTextHint; Dest.FMimeType = FMimeType;
			Dest.FLinkCount = FLinkCount; Dest.FUntranslatedName = FUntranslatedName;
			Dest.FExtended = (System.Collections.ArrayList)FExtended.Clone();
		}

		static byte[] U32(long V) => SBUtils.__Global.GetBytes32((uint)V);

		static byte[] U64(long V)
		{
			byte[] Res = new byte[8];
			SBUtils.__Global.GetBytes64(V, ref Res, 0);
			return Res;
		}

		static byte[] Str(byte[] S) => SBSSHUtils.__Global.WriteString(S, false);

		/// <summary>
		/// Writes the attributes in the form of the given SFTP version.
		/// </summary>
		public byte[] SaveToBuffer(int Version)
		{
			var Parts = new System.Collections.Generic.List<byte[]>();
			int Flags = 0;
			if (Version <= 3)
			{
				if (IsAttributeIncluded(1)) { Flags |= 1; Parts.Add(U64(FSize)); }
				if (IsAttributeIncluded(8) || IsAttributeIncluded(16)) { Flags |= 2; Parts.Add(U32(FUID)); Parts.Add(U32(FGID)); }
				if (IsAttributeIncluded(32)) { Flags |= 4; Parts.Add(U32(Permissions)); }
				if (IsAttributeIncluded(64) || IsAttributeIncluded(128)) { Flags |= 8; Parts.Add(U32(FATime)); Parts.Add(U32(FMTime)); }
			}
			else
			{
				Parts.Add(new byte[] { (byte)((int)FFileType + 1) });
				if (IsAttributeIncluded(1)) { Flags |= 1; Parts.Add(U64(FSize)); }
				if (Version >= 6 && IsAttributeIncluded(16384)) { Flags |= 0x400; Parts.Add(U64(FAllocationSize)); }
				if (IsAttributeIncluded(2) || IsAttributeIncluded(4)) { Flags |= 0x80; Parts.Add(Str(FOwner)); Parts.Add(Str(FGroup)); }
				if (IsAttributeIncluded(32)) { Flags |= 4; Parts.Add(U32(Permissions)); }
				if (IsAttributeIncluded(64)) { Flags |= 8; Parts.Add(U64(FATime)); }
				if (IsAttributeIncluded(256)) { Flags |= 0x10; Parts.Add(U64(FCTime)); }
				if (IsAttributeIncluded(128)) { Flags |= 0x20; Parts.Add(U64(FMTime)); }
				if (Version >= 6 && IsAttributeIncluded(8192)) { Flags |= 0x8000; Parts.Add(U64(FCATime)); }
				if (IsAttributeIncluded(512)) { Flags |= 0x40; Parts.Add(Str(FACL)); }
				if (Version >= 5 && IsAttributeIncluded(1024))
				{
					Flags |= 0x200; Parts.Add(U32(FAttribBits));
					if (Version >= 6) Parts.Add(U32(FAttribBitsValid));
				}
				if (Version >= 6)
				{
					if (IsAttributeIncluded(32768)) { Flags |= 0x800; Parts.Add(new byte[] { (byte)FTextHint }); }
					if (IsAttributeIncluded(65536)) { Flags |= 0x1000; Parts.Add(Str(SBStrUtils.__Global.StrToUTF8(FMimeType))); }
					if (IsAttributeIncluded(131072)) { Flags |= 0x2000; Parts.Add(U32(FLinkCount)); }
					if (IsAttributeIncluded(262144)) { Flags |= 0x4000; Parts.Add(Str(SBStrUtils.__Global.StrToUTF8(FUntranslatedName))); }
				}
			}
			if (IsAttributeIncluded(2048) && FExtended.Count > 0)
			{
				Flags |= unchecked((int)0x80000000);
				Parts.Add(U32(FExtended.Count / 2));
				foreach (byte[] S in FExtended)
					Parts.Add(Str(S));
			}
			Parts.Insert(0, U32(Flags));
			return SBUtils.__Global.SBConcatMultipleArrays(Parts.ToArray());
		}

		/// <summary>
		/// Reads attributes written in the form of the given SFTP version from the start of
		/// Buffer and returns the count of bytes they took.
		/// </summary>
		public int LoadFromBuffer(byte[] Buffer, int Size, int Version)
		{
			return LoadFromBuffer(Buffer, 0, Size, Version);
		}

		/// <summary>Size is the end of the data counted from the start of Buffer; the number readers get what is left of it, ReadBuffer the end itself.</summary>
		public int LoadFromBuffer(byte[] Buffer, int Index, int Size, int Version)
		{
			int Start = Index;
			FIncludedAttributes = 0;
			FExtended.Clear();
			uint Flags = SBSSHUtils.__Global.ReadLength(Buffer, Index, Size - Index); Index += 4;
			if (Version <= 3)
			{
				if ((Flags & 1) != 0) { FSize = SBSSHUtils.__Global.ReadUINT64(Buffer, Index, Size - Index); Index += 8; Include(1); }
				if ((Flags & 2) != 0)
				{
					FUID = (int)SBSSHUtils.__Global.ReadLength(Buffer, Index, Size - Index);
					FGID = (int)SBSSHUtils.__Global.ReadLength(Buffer, Index + 4, Size - Index - 4); Index += 8; Include(8 | 16);
				}
				if ((Flags & 4) != 0) { Permissions = (int)SBSSHUtils.__Global.ReadLength(Buffer, Index, Size - Index); Index += 4; Include(32); }
				if ((Flags & 8) != 0)
				{
					FATime = SBSSHUtils.__Global.ReadLength(Buffer, Index, Size - Index);
					FMTime = SBSSHUtils.__Global.ReadLength(Buffer, Index + 4, Size - Index - 4); Index += 8; Include(64 | 128);
				}
			}
			else
			{
				if (Index >= Size) throw new EElSFTPError(5, "Invalid attributes");
				FFileType = (TSBSftpFileType)Math.Max(0, Buffer[Index] - 1); Index++;
				if ((Flags & 1) != 0) { FSize = SBSSHUtils.__Global.ReadUINT64(Buffer, Index, Size - Index); Index += 8; Include(1); }
				if ((Flags & 0x400) != 0) { FAllocationSize = SBSSHUtils.__Global.ReadUINT64(Buffer, Index, Size - Index); Index += 8; Include(16384); }
				if ((Flags & 0x80) != 0)
				{
					FOwner = SBSSHUtils.__Global.ReadBuffer(Buffer, Index, Size); Index += 4 + FOwner.Length;
					FGroup = SBSSHUtils.__Global.ReadBuffer(Buffer, Index, Size); Index += 4 + FGroup.Length; Include(2 | 4);
				}
				if ((Flags & 4) != 0) { Permissions = (int)SBSSHUtils.__Global.ReadLength(Buffer, Index, Size - Index); Index += 4; Include(32); }
				bool Nsec = (Flags & 0x100) != 0;
				if ((Flags & 8) != 0) { FATime = SBSSHUtils.__Global.ReadUINT64(Buffer, Index, Size - Index); Index += Nsec ? 12 : 8; Include(64); }
				if ((Flags & 0x10) != 0) { FCTime = SBSSHUtils.__Global.ReadUINT64(Buffer, Index, Size - Index); Index += Nsec ? 12 : 8; Include(256); }
				if ((Flags & 0x20) != 0) { FMTime = SBSSHUtils.__Global.ReadUINT64(Buffer, Index, Size - Index); Index += Nsec ? 12 : 8; Include(128); }
				if ((Flags & 0x8000) != 0) { FCATime = SBSSHUtils.__Global.ReadUINT64(Buffer, Index, Size - Index); Index += Nsec ? 12 : 8; Include(8192); }
				if ((Flags & 0x40) != 0) { FACL = SBSSHUtils.__Global.ReadBuffer(Buffer, Index, Size); Index += 4 + FACL.Length; Include(512); }
				if ((Flags & 0x200) != 0)
				{
					FAttribBits = (int)SBSSHUtils.__Global.ReadLength(Buffer, Index, Size - Index); Index += 4; Include(1024);
					if (Version >= 6) { FAttribBitsValid = (int)SBSSHUtils.__Global.ReadLength(Buffer, Index, Size - Index); Index += 4; }
				}
				if ((Flags & 0x800) != 0) { if (Index >= Size) throw new EElSFTPError(5, "Invalid attributes"); FTextHint = (TSBSftpTextHint)Buffer[Index]; Index++; Include(32768); }
				if ((Flags & 0x1000) != 0) { byte[] S = SBSSHUtils.__Global.ReadBuffer(Buffer, Index, Size); Index += 4 + S.Length; FMimeType = SBStrUtils.__Global.UTF8ToStr(S); Include(65536); }
				if ((Flags & 0x2000) != 0) { FLinkCount = (int)SBSSHUtils.__Global.ReadLength(Buffer, Index, Size - Index); Index += 4; Include(131072); }
				if ((Flags & 0x4000) != 0) { byte[] S = SBSSHUtils.__Global.ReadBuffer(Buffer, Index, Size); Index += 4 + S.Length; FUntranslatedName = SBStrUtils.__Global.UTF8ToStr(S); Include(262144); }
			}
			if ((Flags & 0x80000000) != 0)
			{
				uint Count = SBSSHUtils.__Global.ReadLength(Buffer, Index, Size - Index); Index += 4;
				for (uint i = 0; i < Count * 2; i++)
				{
					byte[] S = SBSSHUtils.__Global.ReadBuffer(Buffer, Index, Size);
					Index += 4 + S.Length;
					FExtended.Add(S);
				}
				Include(2048);
			}
			return Index - Start;
		}

		static DateTime ToDate(long T) => SBUtils.__Global.UnixTimeToDateTime(T);

		static long FromDate(DateTime D) => SBUtils.__Global.DateTimeToUnixTime(D);

		bool PermBit(int Bit) => (FPermissions & Bit) != 0;

		void SetPermBit(int Bit, bool Value)
		{
			FPermissions = Value ? FPermissions | Bit : FPermissions & ~Bit;
			Include(32);
		}

		public int IncludedAttributes { get => FIncludedAttributes; set => FIncludedAttributes = value; }

		public TSBSftpFileType FileType
		{
			get => FFileType;
			set
			{
				FFileType = value;
				// the file-type bits of the permissions follow the type (v3 carries no type byte)
				int T = value == TSBSftpFileType.ftDirectory ? 0x4000 : value == TSBSftpFileType.ftRegular ? 0x8000 : value == TSBSftpFileType.ftSymbolicLink ? 0xA000 : FPermissions & 0xF000;
				FPermissions = (FPermissions & 0xFFF) | T;
			}
		}

		public bool Directory
		{
			get => FFileType == TSBSftpFileType.ftDirectory;
			set { if (value) FileType = TSBSftpFileType.ftDirectory; else if (FFileType == TSBSftpFileType.ftDirectory) FileType = TSBSftpFileType.ftUnknown; }
		}

		public long Size { get => FSize; set { FSize = value; Include(1); } }
		public long AllocationSize { get => FAllocationSize; set { FAllocationSize = value; Include(16384); } }
		public byte[] Owner { get => FOwner; set { FOwner = value; Include(2); } }
		public byte[] Group { get => FGroup; set { FGroup = value; Include(4); } }
		public int UID { get => FUID; set { FUID = value; Include(8); } }
		public int GID { get => FGID; set { FGID = value; Include(16); } }

		/// <summary>
		/// The POSIX mode, file-type bits included; a version 3 peer learns the type from them.
		/// </summary>
		public int Permissions
		{
			get => FPermissions;
			set
			{
				FPermissions = value;
				Include(32);
				switch (value & 0xF000)
				{
					case 0x4000: FFileType = TSBSftpFileType.ftDirectory; break;
					case 0x8000: FFileType = TSBSftpFileType.ftRegular; break;
					case 0xA000: FFileType = TSBSftpFileType.ftSymbolicLink; break;
					case 0xC000: FFileType = TSBSftpFileType.ftSocket; break;
					case 0x2000: FFileType = TSBSftpFileType.ftCharDevice; break;
					case 0x6000: FFileType = TSBSftpFileType.ftBlockDevice; break;
					case 0x1000: FFileType = TSBSftpFileType.ftFIFO; break;
				}
			}
		}

		public bool UserRead { get => PermBit(0x100); set => SetPermBit(0x100, value); }
		public bool UserWrite { get => PermBit(0x80); set => SetPermBit(0x80, value); }
		public bool UserExecute { get => PermBit(0x40); set => SetPermBit(0x40, value); }
		public bool GroupRead { get => PermBit(0x20); set => SetPermBit(0x20, value); }
		public bool GroupWrite { get => PermBit(0x10); set => SetPermBit(0x10, value); }
		public bool GroupExecute { get => PermBit(0x8); set => SetPermBit(0x8, value); }
		public bool OtherRead { get => PermBit(0x4); set => SetPermBit(0x4, value); }
		public bool OtherWrite { get => PermBit(0x2); set => SetPermBit(0x2, value); }
		public bool OtherExecute { get => PermBit(0x1); set => SetPermBit(0x1, value); }
		public bool StickyBit { get => PermBit(0x200); set => SetPermBit(0x200, value); }

		public DateTime ATime { get => ToDate(FATime); set { FATime = FromDate(value); Include(64); } }
		public DateTime MTime { get => ToDate(FMTime); set { FMTime = FromDate(value); Include(128); } }
		public DateTime CTime { get => ToDate(FCTime); set { FCTime = FromDate(value); Include(256); } }
		public DateTime CATime { get => ToDate(FCATime); set { FCATime = FromDate(value); Include(8192); } }
		public uint ATimeCardinal { get => (uint)FATime; set { FATime = value; Include(64); } }
		public uint MTimeCardinal { get => (uint)FMTime; set { FMTime = value; Include(128); } }
		public uint CTimeCardinal { get => (uint)FCTime; set { FCTime = value; Include(256); } }
		public TSBSftpTextHint TextHint { get => FTextHint; set { FTextHint = value; Include(32768); } }
		public string MimeType { get => FMimeType; set { FMimeType = value; Include(65536); } }
		public int LinkCount { get => FLinkCount; set { FLinkCount = value; Include(131072); } }
		public string UntranslatedName { get => FUntranslatedName; set { FUntranslatedName = value; Include(262144); } }
	}
}
