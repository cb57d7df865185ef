using System.IO;

namespace SBZipEntities
{
	/// <summary>The old Info-ZIP Unix field (0x5855): access and modification times, then (local header) UID and GID.</summary>
	public class TElZipEntityUnix1Extension : TElZipEntityExtension
	{
		public uint AccessTime;
		public uint ModifyTime;
		public uint UID;
		public uint GID;
		public bool UIDAndGIDAvailable;

		public TElZipEntityUnix1Extension() : base(0x5855)
		{
		}

		public override void LoadData(byte[] Buffer, int Index, int Size)
		{
			if (Size < 8)
				throw new SBZipUtils.EElZipError(124934, "Invalid Unix extra field");
			AccessTime = __Global.GetUInt32(Buffer, Index);
			ModifyTime = __Global.GetUInt32(Buffer, Index + 4);
			UIDAndGIDAvailable = Size >= 12;
			if (UIDAndGIDAvailable)
			{
				UID = __Global.GetUInt16(Buffer, Index + 8);
				GID = __Global.GetUInt16(Buffer, Index + 10);
			}
		}

		public override byte[] SaveData()
		{
			MemoryStream M = new MemoryStream();
			__Global.PutUInt32(M, AccessTime);
			__Global.PutUInt32(M, ModifyTime);
			if (UIDAndGIDAvailable)
			{
				__Global.PutUInt16(M, UID);
				__Global.PutUInt16(M, GID);
			}
			return M.ToArray();
		}
	}
}
