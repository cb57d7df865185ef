using System.IO;

namespace SBZipEntities
{
	/// <summary>
	/// The Zip64 end of central directory record. Version 2 of it (StructureVersion 2) also tells
	/// how the central directory was compressed and encrypted, and its hash.
	/// </summary>
	public class TElZip64EndOfCentralDirectory : TElZipEntity
	{
		public uint StructureVersion = 1;
		public uint VersionMadeBy = 45;
		public uint VersionToExtract = 45;
		public uint DiskNumber;
		public uint CentralDirStartDisk;
		public ulong EntriesOnDiskCount;
		public ulong EntriesCount;
		public ulong CentralDirSize;
		public ulong CentralDirOffset;
		public uint CompressionMethod;
		public ulong CompressedSize;
		public ulong OriginalSize;
		public uint EncryptionAlgorithm;
		public uint KeyLength;
		public uint EncryptionFlags;
		public uint HashAlgortihm;
		public byte[] HashData = new byte[0];

		public bool LoadFromStream(Stream Stream)
		{
			byte[] B = __Global.ReadBytes(Stream, 56);
			if (B.Length < 56 || __Global.GetUInt32(B, 0) != __Global.SB_ZIP64_END_OF_CENTRAL_DIRECTORY_SIGNATURE)
				return false;
			ulong Size = __Global.GetUInt64(B, 4);
			VersionMadeBy = __Global.GetUInt16(B, 12);
			VersionToExtract = __Global.GetUInt16(B, 14);
			DiskNumber = __Global.GetUInt32(B, 16);
			CentralDirStartDisk = __Global.GetUInt32(B, 20);
			EntriesOnDiskCount = __Global.GetUInt64(B, 24);
			EntriesCount = __Global.GetUInt64(B, 32);
			CentralDirSize = __Global.GetUInt64(B, 40);
			CentralDirOffset = __Global.GetUInt64(B, 48);
			StructureVersion = 1;
			if (Size >= 44 + 28 && Size < 0x10000)
			{
				byte[] V2 = __Global.ReadBytes(Stream, (int)Size - 44);
				if (V2.Length < 28)
					return false;
				StructureVersion = 2;
				CompressionMethod = __Global.GetUInt16(V2, 0);
				CompressedSize = __Global.GetUInt64(V2, 2);
				OriginalSize = __Global.GetUInt64(V2, 10);
				EncryptionAlgorithm = __Global.GetUInt16(V2, 18);
				KeyLength = __Global.GetUInt16(V2, 20);
				EncryptionFlags = __Global.GetUInt16(V2, 22);
				HashAlgortihm = __Global.GetUInt16(V2, 24);
				HashData = __Global.Copy(V2, 28, System.Math.Min((int)__Global.GetUInt16(V2, 26), V2.Length - 28));
			}
			return true;
		}

		public override byte[] SaveToBuffer()
		{
			MemoryStream M = new MemoryStream();
			__Global.PutUInt32(M, __Global.SB_ZIP64_END_OF_CENTRAL_DIRECTORY_SIGNATURE);
			__Global.PutUInt64(M, StructureVersion >= 2 ? 44 + 28 + (ulong)HashData.Length : 44);
			__Global.PutUInt16(M, VersionMadeBy);
			__Global.PutUInt16(M, VersionToExtract);
			__Global.PutUInt32(M, DiskNumber);
			__Global.PutUInt32(M, CentralDirStartDisk);
			__Global.PutUInt64(M, EntriesOnDiskCount);
			__Global.PutUInt64(M, EntriesCount);
			__Global.PutUInt64(M, CentralDirSize);
			__Global.PutUInt64(M, CentralDirOffset);
			if (StructureVersion >= 2)
			{
				__Global.PutUInt16(M, CompressionMethod);
				__Global.PutUInt64(M, CompressedSize);
				__Global.PutUInt64(M, OriginalSize);
				__Global.PutUInt16(M, EncryptionAlgorithm);
				__Global.PutUInt16(M, KeyLength);
				__Global.PutUInt16(M, EncryptionFlags);
				__Global.PutUInt16(M, HashAlgortihm);
				__Global.PutUInt16(M, (uint)HashData.Length);
				__Global.PutBytes(M, HashData);
			}
			return M.ToArray();
		}
	}
}
