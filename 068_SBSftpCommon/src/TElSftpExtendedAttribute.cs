using System;
using System.Collections.Generic;

namespace SBSftpCommon
{
	/// <summary>
	/// An SFTP extension: its name (ExtType) and its data (ExtData). Write gives the
	/// name/data pair of the VERSION packet; LoadFromBuffer reads the fields from ExtData and
	/// tells whether they were well formed.
	/// </summary>
	public class TElSftpExtendedAttribute : SBUtils.TSBDisposableBase
	{
		protected byte[] FExtType = SBUtils.__Global.EmptyArray();
		protected byte[] FExtData = SBUtils.__Global.EmptyArray();
		protected bool FUseUTF8 = true;

		protected byte[] EncodeStr(string S) => FUseUTF8 ? SBStrUtils.__Global.StrToUTF8(S) : SBUtils.__Global.BytesOfString(S);

		protected string DecodeStr(byte[] S) => FUseUTF8 ? SBStrUtils.__Global.UTF8ToStr(S) : SBUtils.__Global.StringOfBytes(S);

		protected static byte[] Str(byte[] S) => SBSSHUtils.__Global.WriteString(S, false);

		protected static byte[] U32(long V) => SBUtils.__Global.GetBytes32((uint)V);

		protected static byte[] U64(long V)
		{
			byte[] Res = new byte[8];
			SBUtils.__Global.GetBytes64(V, ref Res, 0);
			return Res;
		}

		/// <summary>
		/// Reads the next string of ExtData at Index and moves Index past it.
		/// </summary>
		protected byte[] NextBuffer(ref int Index)
		{
			byte[] Res = SBSSHUtils.__Global.ReadBuffer(FExtData, Index, FExtData.Length);
			Index += 4 + Res.Length;
			return Res;
		}

		protected long NextUInt64(ref int Index)
		{
			long Res = SBSSHUtils.__Global.ReadUINT64(FExtData, Index, FExtData.Length);
			Index += 8;
			return Res;
		}

		protected uint NextUInt32(ref int Index)
		{
			uint Res = SBSSHUtils.__Global.ReadLength(FExtData, Index, FExtData.Length);
			Index += 4;
			return Res;
		}

		/// <summary>
		/// Builds ExtData from the fields; the base keeps ExtData as it is.
		/// </summary>
		public virtual void SaveToBuffer()
		{
		}

		/// <summary>
		/// Fills the fields from ExtData; the base accepts any data.
		/// </summary>
		public virtual bool LoadFromBuffer()
		{
			try
			{
				Parse();
				return true;
			}
			catch (System.Exception E) when (!SBUtils.__Global.DefaultExceptionHandler(E))
			{
				return false;
			}
		}

		protected virtual void Parse()
		{
		}

		public byte[] Write()
		{
			SaveToBuffer();
			return SBUtils.__Global.SBConcatArrays(Str(FExtType), Str(FExtData));
		}

		public byte[] ExtType { get => FExtType; set => FExtType = value ?? SBUtils.__Global.EmptyArray(); }
		public byte[] ExtData { get => FExtData; set => FExtData = value ?? SBUtils.__Global.EmptyArray(); }
		public bool UseUTF8 { get => FUseUTF8; set => FUseUTF8 = value; }
	}

	/// <summary>
	/// "newline": the server's line end for text-mode files.
	/// </summary>
	public class TElSftpNewlineExtension : TElSftpExtendedAttribute
	{
		public TElSftpNewlineExtension() { FExtType = __Global.SSH_EXT_NEWLINE; }
		public override void SaveToBuffer() => FExtData = Newline ?? SBUtils.__Global.EmptyArray();
		protected override void Parse() => Newline = FExtData;
		public byte[] Newline { get; set; }
	}

	/// <summary>
	/// "versions": the comma-separated protocol versions the server can switch to.
	/// </summary>
	public class TElSftpVersionsExtension : TElSftpExtendedAttribute
	{
		public TElSftpVersionsExtension() { FExtType = __Global.SSH_EXT_VERSIONS; }

		public override void SaveToBuffer()
		{
			var List = new List<string>();
			for (int i = 0; i <= 6; i++)
				if ((Versions & (1 << i)) != 0 && i >= 2)
					List.Add(i.ToString());
			FExtData = SBUtils.__Global.BytesOfString(string.Join(",", List));
		}

		protected override void Parse()
		{
			Versions = 0;
			foreach (string V in SBUtils.__Global.StringOfBytes(FExtData).Split(','))
				if (int.TryParse(V.Trim(), out int N) && N >= 0 && N <= 6)
					Versions |= (short)(1 << N);
		}

		public short Versions { get; set; }
	}

	/// <summary>
	/// "version-select": the version the client picked from the server's list.
	/// </summary>
	public class TElSftpVersionSelectExtension : TElSftpExtendedAttribute
	{
		public TElSftpVersionSelectExtension() { FExtType = __Global.SSH_EXT_VERSION_SELECT; }
		public override void SaveToBuffer() => FExtData = Str(SBUtils.__Global.BytesOfString(VersionInt.ToString()));

		protected override void Parse()
		{
			int i = 0;
			VersionInt = int.Parse(SBUtils.__Global.StringOfBytes(NextBuffer(ref i)));
			if (VersionInt < 0 || VersionInt > 6)
				throw new EElSFTPError(101, "Invalid version");
		}

		public int VersionInt { get; set; }
		public short Version => (short)(1 << VersionInt);
	}

	/// <summary>
	/// "filename-charset": the charset of the server's file names.
	/// </summary>
	public class TElSftpFilenameCharsetExtension : TElSftpExtendedAttribute
	{
		public TElSftpFilenameCharsetExtension() { FExtType = __Global.SSH_EXT_FILENAME_CHARSET; }
		public override void SaveToBuffer() => FExtData = Str(SBUtils.__Global.BytesOfString(Charset));
		protected override void Parse() { int i = 0; Charset = SBUtils.__Global.StringOfBytes(NextBuffer(ref i)); }
		public string Charset { get; set; } = "";
	}

	/// <summary>
	/// "filename-translation-control": whether the server translates names to UTF-8.
	/// </summary>
	public class TElSftpFilenameTranslationExtension : TElSftpExtendedAttribute
	{
		public TElSftpFilenameTranslationExtension() { FExtType = __Global.SSH_EXT_FILENAME_TRANSLATION_CONTROL; }
		public override void SaveToBuffer() => FExtData = new byte[] { (byte)(DoTranslate ? 1 : 0) };
		protected override void Parse() => DoTranslate = FExtData[0] != 0;
		public bool DoTranslate { get; set; }
	}

	/// <summary>
	/// "vendor-id": the vendor, product, version and build number of a peer.
	/// </summary>
	public class TElSftpVendorIDExtension : TElSftpExtendedAttribute
	{
		public TElSftpVendorIDExtension() { FExtType = __Global.SSH_EXT_VENDOR_ID; }

		public override void SaveToBuffer() => FExtData = SBUtils.__Global.SBConcatMultipleArrays(new byte[][] {
			Str(EncodeStr(VendorName)), Str(EncodeStr(ProductName)), Str(EncodeStr(ProductVersion)), U64(BuildNumber) });

		protected override void Parse()
		{
			int i = 0;
			VendorName = DecodeStr(NextBuffer(ref i));
			ProductName = DecodeStr(NextBuffer(ref i));
			ProductVersion = DecodeStr(NextBuffer(ref i));
			BuildNumber = NextUInt64(ref i);
		}

		public string VendorName { get; set; } = "";
		public string ProductName { get; set; } = "";
		public string ProductVersion { get; set; } = "";
		public long BuildNumber { get; set; }
	}

	/// <summary>
	/// "supported" (version 5) or "supported2" (version 6): the attributes, open flags, access
	/// mask, largest read and extensions the server handles.
	/// </summary>
	public class TElSftpSupportedExtension : TElSftpExtendedAttribute
	{
		public void FillDefault()
		{
			SupportedAttributes = 0x80000000 | 0x80FD;
			SupportedAttribBits = 0;
			SupportedOpenFlags = 0x7F;
			SupportedAccessMask = 0x1F01FF;
			MaxReadSize = 0;
			SupportedOpenBlockMasks = 1;
			SupportedBlockMasks = 1;
			Extensions = new List<string> { "vendor-id", "check-file", "space-available", "home-directory", "copy-file", "copy-data", "version-select", "statvfs@openssh.com" };
		}

		public override void SaveToBuffer()
		{
			FExtType = Version >= 2 ? __Global.SSH_EXT_SUPPORTED2 : __Global.SSH_EXT_SUPPORTED;
			var Parts = new List<byte[]> { U32(SupportedAttributes), U32(SupportedAttribBits), U32(SupportedOpenFlags), U32(SupportedAccessMask), U32(MaxReadSize) };
			if (Version >= 2)
			{
				Parts.Add(new byte[] { (byte)(SupportedOpenBlockMasks >> 8), (byte)SupportedOpenBlockMasks, (byte)(SupportedBlockMasks >> 8), (byte)SupportedBlockMasks });
				Parts.Add(U32(0));
				Parts.Add(U32(Extensions.Count));
			}
			foreach (string E in Extensions)
				Parts.Add(Str(SBUtils.__Global.BytesOfString(E)));
			FExtData = SBUtils.__Global.SBConcatMultipleArrays(Parts.ToArray());
		}

		protected override void Parse()
		{
			int i = 0;
			Version = SBUtils.__Global.CompareContent(FExtType, __Global.SSH_EXT_SUPPORTED2) ? 2 : 1;
			SupportedAttributes = NextUInt32(ref i); SupportedAttribBits = NextUInt32(ref i);
			SupportedOpenFlags = NextUInt32(ref i); SupportedAccessMask = NextUInt32(ref i); MaxReadSize = NextUInt32(ref i);
			Extensions = new List<string>();
			int Count = int.MaxValue;
			if (Version >= 2)
			{
				i += 4;
				uint AttrExt = NextUInt32(ref i);
				for (uint k = 0; k < AttrExt; k++) NextBuffer(ref i);
				Count = (int)NextUInt32(ref i);
			}
			while (i < FExtData.Length && Extensions.Count < Count)
				Extensions.Add(SBUtils.__Global.StringOfBytes(NextBuffer(ref i)));
		}

		public int Version { get; set; } = 1;
		public uint SupportedAttributes { get; set; }
		public uint SupportedAttribBits { get; set; }
		public uint SupportedOpenFlags { get; set; }
		public uint SupportedAccessMask { get; set; }
		public uint MaxReadSize { get; set; }
		public int SupportedOpenBlockMasks { get; set; }
		public int SupportedBlockMasks { get; set; }
		public List<string> Extensions { get; set; } = new List<string>();
	}

	/// <summary>
	/// "check-file-name" / "check-file-handle": a request for hashes of a file's blocks.
	/// </summary>
	public class TElSftpCheckFileExtension : TElSftpExtendedAttribute
	{
		public TElSftpCheckFileExtension() { FExtType = __Global.SSH_EXT_CHECK_FILE_NAME; }

		public override void SaveToBuffer()
		{
			bool ByHandle = Handle != null && Handle.Length > 0;
			FExtType = ByHandle ? __Global.SSH_EXT_CHECK_FILE_HANDLE : __Global.SSH_EXT_CHECK_FILE_NAME;
			FExtData = SBUtils.__Global.SBConcatMultipleArrays(new byte[][] { Str(ByHandle ? Handle : EncodeStr(Name)),
				Str(SBUtils.__Global.BytesOfString(HashAlgorithms)), U64(StartOffset), U64(DataLength), U32(BlockSize) });
		}

		protected override void Parse()
		{
			int i = 0;
			byte[] First = NextBuffer(ref i);
			if (SBUtils.__Global.CompareContent(FExtType, __Global.SSH_EXT_CHECK_FILE_HANDLE)) { Handle = First; Name = ""; }
			else { Name = DecodeStr(First); Handle = SBUtils.__Global.EmptyArray(); }
			HashAlgorithms = SBUtils.__Global.StringOfBytes(NextBuffer(ref i));
			StartOffset = NextUInt64(ref i);
			DataLength = NextUInt64(ref i);
			BlockSize = NextUInt32(ref i);
		}

		public string Name { get; set; } = "";
		public byte[] Handle { get; set; }
		public string HashAlgorithms { get; set; } = "";
		public long StartOffset { get; set; }
		public long DataLength { get; set; }
		public uint BlockSize { get; set; }
	}

	/// <summary>
	/// "copy-file": a server-side copy of one file to another name.
	/// </summary>
	public class TElSftpCopyFileExtension : TElSftpExtendedAttribute
	{
		public TElSftpCopyFileExtension() { FExtType = __Global.SSH_EXT_COPY_FILE; }

		public override void SaveToBuffer() => FExtData = SBUtils.__Global.SBConcatMultipleArrays(new byte[][] {
			Str(EncodeStr(Source)), Str(EncodeStr(Destination)), new byte[] { (byte)(Overwrite ? 1 : 0) } });

		protected override void Parse()
		{
			int i = 0;
			Source = DecodeStr(NextBuffer(ref i));
			Destination = DecodeStr(NextBuffer(ref i));
			Overwrite = FExtData[i] != 0;
		}

		public string Source { get; set; } = "";
		public string Destination { get; set; } = "";
		public bool Overwrite { get; set; }
	}

	/// <summary>
	/// "copy-data": a server-side copy of a range between two open handles.
	/// </summary>
	public class TElSftpCopyDataExtension : TElSftpExtendedAttribute
	{
		public TElSftpCopyDataExtension() { FExtType = __Global.SSH_EXT_COPY_DATA; }

		public override void SaveToBuffer() => FExtData = SBUtils.__Global.SBConcatMultipleArrays(new byte[][] {
			Str(ReadHandle), U64(ReadOffset), U64(DataLength), Str(WriteHandle), U64(WriteOffset) });

		protected override void Parse()
		{
			int i = 0;
			ReadHandle = NextBuffer(ref i);
			ReadOffset = NextUInt64(ref i);
			DataLength = NextUInt64(ref i);
			WriteHandle = NextBuffer(ref i);
			WriteOffset = NextUInt64(ref i);
		}

		public byte[] ReadHandle { get; set; }
		public long ReadOffset { get; set; }
		public long DataLength { get; set; }
		public byte[] WriteHandle { get; set; }
		public long WriteOffset { get; set; }
	}

	/// <summary>
	/// The data of an extended reply; SaveToBuffer builds ReplyData from the fields.
	/// </summary>
	public class TElSftpExtendedReply : TElSftpExtendedAttribute
	{
		public byte[] ReplyData { get => FExtData; set => FExtData = value ?? SBUtils.__Global.EmptyArray(); }
	}

	/// <summary>
	/// The reply to check-file: the algorithm used and the hashes one after another.
	/// </summary>
	public class TElSftpCheckFileReply : TElSftpExtendedReply
	{
		/// <summary>The check-file names of the hash algorithms (SB_ALGORITHM_DGST_*) and their digest sizes.</summary>
		static readonly int[] Algorithms = { SBConstants.__Global.SB_ALGORITHM_DGST_MD5, SBConstants.__Global.SB_ALGORITHM_DGST_SHA1, SBConstants.__Global.SB_ALGORITHM_DGST_SHA224, SBConstants.__Global.SB_ALGORITHM_DGST_SHA256, SBConstants.__Global.SB_ALGORITHM_DGST_SHA384, SBConstants.__Global.SB_ALGORITHM_DGST_SHA512 };
		static readonly string[] Names = { "md5", "sha1", "sha224", "sha256", "sha384", "sha512" };
		static readonly int[] Sizes = { 16, 20, 28, 32, 48, 64 };

		public override void SaveToBuffer()
		{
			int i = Array.IndexOf(Algorithms, HashAlgorithm);
			FExtData = i < 0 ? SBUtils.__Global.EmptyArray()
				: SBUtils.__Global.SBConcatArrays(Str(SBUtils.__Global.BytesOfString(Names[i])), SBUtils.__Global.SBConcatMultipleArrays(Hashes.ToArray()));
		}

		protected override void Parse()
		{
			int i = 0;
			int a = Array.IndexOf(Names, SBUtils.__Global.StringOfBytes(NextBuffer(ref i)));
			HashAlgorithm = a < 0 ? 0 : Algorithms[a];
			Hashes.Clear();
			for (; a >= 0 && i + Sizes[a] <= FExtData.Length; i += Sizes[a])
				Hashes.Add(SBUtils.__Global.CloneArray(FExtData, i, Sizes[a]));
		}

		public int HashAlgorithm { get; set; }
		/// <summary>One digest per block, in order.</summary>
		public System.Collections.Generic.List<byte[]> Hashes { get; } = new System.Collections.Generic.List<byte[]>();
	}

	/// <summary>
	/// The reply to space-available.
	/// </summary>
	public class TElSftpSpaceAvailableReply : TElSftpExtendedReply
	{
		public override void SaveToBuffer() => FExtData = SBUtils.__Global.SBConcatMultipleArrays(new byte[][] {
			U64(BytesOnDevice), U64(UnusedBytesOnDevice), U64(BytesAvailableToUser), U64(UnusedBytesAvailableToUser), U32(BytesPerAllocationUnit) });

		protected override void Parse()
		{
			int i = 0;
			BytesOnDevice = NextUInt64(ref i); UnusedBytesOnDevice = NextUInt64(ref i);
			BytesAvailableToUser = NextUInt64(ref i); UnusedBytesAvailableToUser = NextUInt64(ref i);
			BytesPerAllocationUnit = NextUInt32(ref i);
		}

		public long BytesOnDevice { get; set; }
		public long UnusedBytesOnDevice { get; set; }
		public long BytesAvailableToUser { get; set; }
		public long UnusedBytesAvailableToUser { get; set; }
		public uint BytesPerAllocationUnit { get; set; }
	}

	/// <summary>
	/// The reply to statvfs@openssh.com: the fields of POSIX statvfs.
	/// </summary>
	public class TElSftpStatVFSReply : TElSftpExtendedReply
	{
		public override void SaveToBuffer() => FExtData = SBUtils.__Global.SBConcatMultipleArrays(new byte[][] {
			U64(BlockSize), U64(FundamentalBlockSize), U64(Blocks), U64(FreeBlocks), U64(AvailableBlocks), U64(FileNodes),
			U64(FreeFileNodes), U64(AvailableFileNodes), U64(FileSystemID), U64(MountFlags), U64(MaxNameLength) });

		protected override void Parse()
		{
			int i = 0;
			BlockSize = NextUInt64(ref i); FundamentalBlockSize = NextUInt64(ref i); Blocks = NextUInt64(ref i);
			FreeBlocks = NextUInt64(ref i); AvailableBlocks = NextUInt64(ref i); FileNodes = NextUInt64(ref i);
			FreeFileNodes = NextUInt64(ref i); AvailableFileNodes = NextUInt64(ref i); FileSystemID = NextUInt64(ref i);
			MountFlags = NextUInt64(ref i); MaxNameLength = NextUInt64(ref i);
		}

		public long BlockSize { get; set; }
		public long FundamentalBlockSize { get; set; }
		public long Blocks { get; set; }
		public long FreeBlocks { get; set; }
		public long AvailableBlocks { get; set; }
		public long FileNodes { get; set; }
		public long FreeFileNodes { get; set; }
		public long AvailableFileNodes { get; set; }
		public long FileSystemID { get; set; }
		public long MountFlags { get; set; }
		public long MaxNameLength { get; set; }
	}
}
