using System.IO;

namespace SBZipEntities
{
	/// <summary>The end of central directory record that closes every archive (22 bytes plus the comment).</summary>
	public class TElZipEndOfCentralDirectory : TElZipEntity
	{
		public uint DiskNumber;
		public uint CentralDirStartDisk;
		public uint EntriesOnDiskCount;
		public uint EntriesCount;
		public uint CentralDirSize;
		public uint CentralDirOffset;
		protected byte[] FComment = new byte[0];

		public bool LoadFromBuffer(byte[] B, int Index)
		{
			if (Index + 22 > B.Length || __Global.GetUInt32(B, Index) != __Global.SB_ZIP_END_OF_CENTRAL_DIRECTORY_SIGNATURE)
				return false;
			DiskNumber = __Global.GetUInt16(B, Index + 4);
			CentralDirStartDisk = __Global.GetUInt16(B, Index + 6);
			EntriesOnDiskCount = __Global.GetUInt16(B, Index + 8);
			EntriesCount = __Global.GetUInt16(B, Index + 10);
			CentralDirSize = __Global.GetUInt32(B, Index + 12);
			CentralDirOffset = __Global.GetUInt32(B, Index + 16);
			int Len = (int)__Global.GetUInt16(B, Index + 20);
			FComment = __Global.Copy(B, Index + 22, System.Math.Min(Len, B.Length - Index - 22));
			return true;
		}

		public override byte[] SaveToBuffer()
		{
			MemoryStream M = new MemoryStream();
			__Global.PutUInt32(M, __Global.SB_ZIP_END_OF_CENTRAL_DIRECTORY_SIGNATURE);
			__Global.PutUInt16(M, DiskNumber);
			__Global.PutUInt16(M, CentralDirStartDisk);
			__Global.PutUInt16(M, EntriesOnDiskCount);
			__Global.PutUInt16(M, EntriesCount);
			__Global.PutUInt32(M, CentralDirSize);
			__Global.PutUInt32(M, CentralDirOffset);
			__Global.PutUInt16(M, (uint)FComment.Length);
			__Global.PutBytes(M, FComment);
			return M.ToArray();
		}

		public byte[] Comment
		{
			get { return FComment; }
			set { FComment = value ?? new byte[0]; }
		}
	}
}
