using System.IO;

namespace SBZipEntities
{
	/// <summary>The Info-ZIP Unix type 2 field (0x7855): 16-bit UID and GID in a local header, empty in a central one.</summary>
	public class TElZipEntityUnix2Extension : TElZipEntityExtension
	{
		public uint UID;
		public uint GID;

		public TElZipEntityUnix2Extension() : base(0x7855)
		{
		}

		public override void LoadData(byte[] Buffer, int Index, int Size)
		{
			base.LoadData(Buffer, Index, Size);
			if (Size >= 4)
			{
				UID = __Global.GetUInt16(Buffer, Index);
				GID = __Global.GetUInt16(Buffer, Index + 2);
			}
		}
	}
}
