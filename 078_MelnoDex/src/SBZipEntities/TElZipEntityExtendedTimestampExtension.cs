using System.IO;

namespace SBZipEntities
{
	/// <summary>
	/// The extended timestamp field (0x5455): a flags byte (1 modification, 2 access, 4 creation)
	/// and the Unix times (UTC seconds) that follow; a central header keeps only the first.
	/// </summary>
	public class TElZipEntityExtendedTimestampExtension : TElZipEntityExtension
	{
		public uint ModifyTime;
		public uint AccessTime;
		public uint CreateTime;
		public bool ModifyTimeAvailable;
		public bool AccessTimeAvailable;
		public bool CreateTimeAvailable;

		public TElZipEntityExtendedTimestampExtension() : base(0x5455)
		{
		}

		public override void LoadData(byte[] Buffer, int Index, int Size)
		{
			ModifyTimeAvailable = AccessTimeAvailable = CreateTimeAvailable = false;
			if (Size < 1)
				return;
			byte Flags = Buffer[Index];
			int P = Index + 1, End = Index + Size;
			if ((Flags & 1) != 0 && P + 4 <= End) { ModifyTime = __Global.GetUInt32(Buffer, P); P += 4; ModifyTimeAvailable = true; }
			if ((Flags & 2) != 0 && P + 4 <= End) { AccessTime = __Global.GetUInt32(Buffer, P); P += 4; AccessTimeAvailable = true; }
			if ((Flags & 4) != 0 && P + 4 <= End) { CreateTime = __Global.GetUInt32(Buffer, P); CreateTimeAvailable = true; }
		}

		public override byte[] SaveData()
		{
			MemoryStream M = new MemoryStream();
			M.WriteByte((byte)((ModifyTimeAvailable ? 1 : 0) | (AccessTimeAvailable ? 2 : 0) | (CreateTimeAvailable ? 4 : 0)));
			if (ModifyTimeAvailable) __Global.PutUInt32(M, ModifyTime);
			if (AccessTimeAvailable) __Global.PutUInt32(M, AccessTime);
			if (CreateTimeAvailable) __Global.PutUInt32(M, CreateTime);
			return M.ToArray();
		}
	}
}
