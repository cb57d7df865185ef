using System.IO;

namespace SBZipEntities
{
	/// <summary>The 20-byte locator that stands just before the end record and points at the Zip64 end record.</summary>
	public class TElZip64EndOfCentralDirectoryLocator : TElZipEntity
	{
		public uint DiskNumber;
		public ulong Offset;
		public uint TotalDiskCount = 1;

		public bool LoadFromBuffer(byte[] B, int Index)
		{
			if (Index < 0 || Index + 20 > B.Length || __Global.GetUInt32(B, Index) != __Global.SB_ZIP64_END_OF_CENTRAL_DIRECTORY_LOCATOR_SIGNATURE)
				return false;
			DiskNumber = __Global.GetUInt32(B, Index + 4);
			Offset = __Global.GetUInt64(B, Index + 8);
			TotalDiskCount = __Global.GetUInt32(B, Index + 16);
			return true;
		}

		public override byte[] SaveToBuffer()
		{
			MemoryStream M = new MemoryStream();
			__Global.PutUInt32(M, __Global.SB_ZIP64_END_OF_CENTRAL_DIRECTORY_LOCATOR_SIGNATURE);
			__Global.PutUInt32(M, DiskNumber);
			__Global.PutUInt64(M, Offset);
			__Global.PutUInt32(M, TotalDiskCount);
			return M.ToArray();
		}
	}
}
