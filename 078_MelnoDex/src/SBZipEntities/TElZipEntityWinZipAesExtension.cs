using System.IO;

namespace SBZipEntities
{
	/// <summary>
	/// The AES encryption field (0x9901) of entries stored as method 99: version (1 = AE-1, 2 =
	/// AE-2), vendor "AE", key strength (1, 2, 3 for 128, 192, 256 bits) and the compression method.
	/// </summary>
	public class TElZipEntityWinZipAesExtension : TElZipEntityExtension
	{
		protected uint FVersion = 2;
		protected byte FKeyStrength = 1;
		protected uint FActualCompressionMethod;

		public TElZipEntityWinZipAesExtension() : base(0x9901)
		{
		}

		public override void LoadData(byte[] Buffer, int Index, int Size)
		{
			if (Size < 7)
				throw new SBZipUtils.EElZipError(124934, "Invalid AES extra field");
			FVersion = __Global.GetUInt16(Buffer, Index);
			FKeyStrength = Buffer[Index + 4];
			FActualCompressionMethod = __Global.GetUInt16(Buffer, Index + 5);
		}

		public override byte[] SaveData()
		{
			MemoryStream M = new MemoryStream();
			__Global.PutUInt16(M, FVersion);
			M.WriteByte((byte)'A');
			M.WriteByte((byte)'E');
			M.WriteByte(FKeyStrength);
			__Global.PutUInt16(M, FActualCompressionMethod);
			return M.ToArray();
		}

		public uint Version { get { return FVersion; } set { FVersion = value; } }

		public byte KeyStrength { get { return FKeyStrength; } set { FKeyStrength = value; } }

		public uint ActualCompressionMethod { get { return FActualCompressionMethod; } set { FActualCompressionMethod = value; } }
	}
}
