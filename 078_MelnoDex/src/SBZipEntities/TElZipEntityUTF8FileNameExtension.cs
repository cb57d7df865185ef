using System.IO;

namespace SBZipEntities
{
	/// <summary>
	/// The Info-ZIP Unicode path field (0x7075): version 1, the CRC-32 of the record's own name
	/// field, and the name in UTF-8. The name holds only while that CRC still matches.
	/// </summary>
	public class TElZipEntityUTF8FileNameExtension : TElZipEntityExtension
	{
		protected uint FNameCRC32;
		protected byte[] FFileName = new byte[0];
		protected bool FCRC32Valid;

		public TElZipEntityUTF8FileNameExtension() : base(0x7075)
		{
		}

		public override void LoadData(byte[] Buffer, int Index, int Size)
		{
			if (Size < 5)
				throw new SBZipUtils.EElZipError(124934, "Invalid Unicode path field");
			FNameCRC32 = __Global.GetUInt32(Buffer, Index + 1);
			FFileName = __Global.Copy(Buffer, Index + 5, Size - 5);
		}

		public override byte[] SaveData()
		{
			MemoryStream M = new MemoryStream();
			M.WriteByte(1);
			__Global.PutUInt32(M, FNameCRC32);
			__Global.PutBytes(M, FFileName);
			return M.ToArray();
		}

		/// <summary>Checks the stored CRC against the record's name field.</summary>
		public void CheckCRC32(byte[] HeaderFileName)
		{
			FCRC32Valid = SBCRC.__Global.CRC32(HeaderFileName ?? new byte[0], 0, HeaderFileName == null ? 0 : HeaderFileName.Length) == FNameCRC32;
		}

		public byte[] FileName { get { return FFileName; } }

		public bool CRC32Valid { get { return FCRC32Valid; } }
	}
}
