using System.IO;

namespace SBZipEntities
{
	/// <summary>The Info-ZIP Unix field 3 (0x7875): version 1, then UID and GID each with a size byte.</summary>
	public class TElZipEntityUIDAndGIDExtension : TElZipEntityExtension
	{
		public uint UID;
		public uint GID;

		public TElZipEntityUIDAndGIDExtension() : base(0x7875)
		{
		}

		static uint ReadId(byte[] Buffer, ref int P, int End)
		{
			int Len = P < End ? Buffer[P++] : 0;
			uint Result = 0;
			for (int i = 0; i < Len && P < End; i++)
				Result |= (uint)Buffer[P++] << (8 * i);
			return Result;
		}

		public override void LoadData(byte[] Buffer, int Index, int Size)
		{
			int P = Index + 1, End = Index + Size;
			UID = ReadId(Buffer, ref P, End);
			GID = ReadId(Buffer, ref P, End);
		}

		public override byte[] SaveData()
		{
			MemoryStream M = new MemoryStream();
			M.WriteByte(1);
			M.WriteByte(4);
			__Global.PutUInt32(M, UID);
			M.WriteByte(4);
			__Global.PutUInt32(M, GID);
			return M.ToArray();
		}
	}
}
