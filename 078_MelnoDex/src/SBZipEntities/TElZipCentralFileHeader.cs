using System.IO;

namespace SBZipEntities
{
	/// <summary>
	/// An entry's record in the central directory: the local header's fields plus the creator
	/// version, comment, disk, attributes and the local header's offset (46 bytes plus the
	/// variable parts).
	/// </summary>
	public class TElZipCentralFileHeader : TElZipFileHeader
	{
		public uint VersionMadeBy = 20;
		public uint DiskNumberStart;
		public uint InternalFileAttributes;
		public uint ExternalFileAttributes;
		public uint LocalHeaderOffset;
		protected byte[] FComment = new byte[0];
		protected byte[] FBody = new byte[0];

		public void Assign(TElZipCentralFileHeader Source)
		{
			AssignFileHeader(Source);
			VersionMadeBy = Source.VersionMadeBy;
			DiskNumberStart = Source.DiskNumberStart;
			InternalFileAttributes = Source.InternalFileAttributes;
			ExternalFileAttributes = Source.ExternalFileAttributes;
			LocalHeaderOffset = Source.LocalHeaderOffset;
			FComment = Source.FComment;
			FBody = Source.FBody;
		}

		/// <summary>Reads the header at Index; the bytes it took, or 0 when none stands there.</summary>
		public int LoadFromBuffer(byte[] B, int Index, int Size)
		{
			if (Size < 46 || __Global.GetUInt32(B, Index) != __Global.SB_ZIP_CENTRAL_FILE_HEADER_SIGNATURE)
				return 0;
			VersionMadeBy = __Global.GetUInt16(B, Index + 4);
			VersionToExtract = __Global.GetUInt16(B, Index + 6);
			GeneralBitFlag = __Global.GetUInt16(B, Index + 8);
			CompressionMethod = __Global.GetUInt16(B, Index + 10);
			LastModFileTime = __Global.GetUInt16(B, Index + 12);
			LastModFileDate = __Global.GetUInt16(B, Index + 14);
			CRC32 = __Global.GetUInt32(B, Index + 16);
			CompressedSize = __Global.GetUInt32(B, Index + 20);
			OriginalSize = __Global.GetUInt32(B, Index + 24);
			int NameLen = (int)__Global.GetUInt16(B, Index + 28), ExtraLen = (int)__Global.GetUInt16(B, Index + 30), CommentLen = (int)__Global.GetUInt16(B, Index + 32);
			DiskNumberStart = __Global.GetUInt16(B, Index + 34);
			InternalFileAttributes = __Global.GetUInt16(B, Index + 36);
			ExternalFileAttributes = __Global.GetUInt32(B, Index + 38);
			LocalHeaderOffset = __Global.GetUInt32(B, Index + 42);
			int Total = 46 + NameLen + ExtraLen + CommentLen;
			if (Total > Size)
				return 0;
			FFileName = __Global.Copy(B, Index + 46, NameLen);
			FExtensions.LoadFromBuffer(B, Index + 46 + NameLen, ExtraLen);
			FComment = __Global.Copy(B, Index + 46 + NameLen + ExtraLen, CommentLen);
			FBody = __Global.Copy(B, Index + 4, Total - 4);
			ResolveExtensions(Zip64Mask());
			return Total;
		}

		int Zip64Mask()
		{
			return (OriginalSize == 0xFFFFFFFF ? 1 : 0) | (CompressedSize == 0xFFFFFFFF ? 2 : 0) | (LocalHeaderOffset == 0xFFFFFFFF ? 4 : 0) | (DiskNumberStart == 0xFFFF ? 8 : 0);
		}

		public override byte[] SaveToBuffer()
		{
			if (FExtensions.Zip64Info != null)
				FExtensions.Zip64Info.FieldMask = Zip64Mask();
			byte[] Extra = FExtensions.SaveToBuffer();
			MemoryStream M = new MemoryStream();
			__Global.PutUInt32(M, __Global.SB_ZIP_CENTRAL_FILE_HEADER_SIGNATURE);
			__Global.PutUInt16(M, VersionMadeBy);
			__Global.PutUInt16(M, VersionToExtract);
			__Global.PutUInt16(M, GeneralBitFlag);
			__Global.PutUInt16(M, CompressionMethod);
			__Global.PutUInt16(M, LastModFileTime);
			__Global.PutUInt16(M, LastModFileDate);
			__Global.PutUInt32(M, CRC32);
			__Global.PutUInt32(M, CompressedSize);
			__Global.PutUInt32(M, OriginalSize);
			__Global.PutUInt16(M, (uint)FFileName.Length);
			__Global.PutUInt16(M, (uint)Extra.Length);
			__Global.PutUInt16(M, (uint)FComment.Length);
			__Global.PutUInt16(M, DiskNumberStart);
			__Global.PutUInt16(M, InternalFileAttributes);
			__Global.PutUInt32(M, ExternalFileAttributes);
			__Global.PutUInt32(M, LocalHeaderOffset);
			__Global.PutBytes(M, FFileName);
			__Global.PutBytes(M, Extra);
			__Global.PutBytes(M, FComment);
			byte[] Result = M.ToArray();
			FBody = __Global.Copy(Result, 4, Result.Length - 4);
			return Result;
		}

		public byte[] Comment
		{
			get { return FComment; }
			set { FComment = value ?? new byte[0]; }
		}

		/// <summary>The record's bytes after its signature, as read or last saved (signatures hash them).</summary>
		public byte[] Body { get { return FBody; } }
	}
}
