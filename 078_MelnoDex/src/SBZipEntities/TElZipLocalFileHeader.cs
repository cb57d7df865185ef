using System.IO;

namespace SBZipEntities
{
	/// <summary>
	/// The local file header that stands before an entry's data: signature, version, flags,
	/// method, DOS time and date, CRC-32, sizes, name and extra fields (30 bytes plus both).
	/// </summary>
	public class TElZipLocalFileHeader : TElZipFileHeader
	{
		protected ulong FPosition;

		public void Assign(TElZipLocalFileHeader Source)
		{
			AssignFileHeader(Source);
			FPosition = Source.FPosition;
		}

		/// <summary>Reads the header at the stream's position; false when no local header stands there.</summary>
		public bool LoadFromStream(Stream Stream)
		{
			long Start = Stream.Position;
			byte[] B = __Global.ReadBytes(Stream, 30);
			if (B.Length < 30 || __Global.GetUInt32(B, 0) != __Global.SB_ZIP_LOCAL_FILE_HEADER_SIGNATURE)
				return false;
			VersionToExtract = __Global.GetUInt16(B, 4);
			GeneralBitFlag = __Global.GetUInt16(B, 6);
			CompressionMethod = __Global.GetUInt16(B, 8);
			LastModFileTime = __Global.GetUInt16(B, 10);
			LastModFileDate = __Global.GetUInt16(B, 12);
			CRC32 = __Global.GetUInt32(B, 14);
			CompressedSize = __Global.GetUInt32(B, 18);
			OriginalSize = __Global.GetUInt32(B, 22);
			int NameLen = (int)__Global.GetUInt16(B, 26), ExtraLen = (int)__Global.GetUInt16(B, 28);
			FFileName = __Global.ReadBytes(Stream, NameLen);
			byte[] Extra = __Global.ReadBytes(Stream, ExtraLen);
			if (FFileName.Length < NameLen || Extra.Length < ExtraLen)
				return false;
			FExtensions.LoadFromBuffer(Extra, 0, ExtraLen);
			ResolveExtensions(3);
			FPosition = (ulong)Start;
			return true;
		}

		public override byte[] SaveToBuffer()
		{
			if (FExtensions.Zip64Info != null)
				FExtensions.Zip64Info.FieldMask = 3;
			byte[] Extra = FExtensions.SaveToBuffer();
			MemoryStream M = new MemoryStream();
			__Global.PutUInt32(M, __Global.SB_ZIP_LOCAL_FILE_HEADER_SIGNATURE);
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
			__Global.PutBytes(M, FFileName);
			__Global.PutBytes(M, Extra);
			return M.ToArray();
		}

		/// <summary>Where the header starts in the archive.</summary>
		public ulong Position { get { return FPosition; } set { FPosition = value; } }

		/// <summary>The whole header's length: from its signature to the entry's data.</summary>
		public ulong BodySize { get { return (ulong)(30 + FFileName.Length + FExtensions.SaveToBuffer().Length); } }

		/// <summary>Where the entry's data starts.</summary>
		public ulong DataOffset { get { return FPosition + BodySize; } }
	}
}
