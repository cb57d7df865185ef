using System.IO;

namespace SBZipEntities
{
	/// <summary>
	/// The strong encryption header (0x0017): format (2), algorithm id (2), key bit length (2),
	/// flags (2) and, for certificate encryption, the recipient data.
	/// </summary>
	public class TElZipEntityStrongEncryptionHeaderExtension : TElZipEntityExtension
	{
		protected uint FFormat = 2;
		protected uint FAlgID;
		protected uint FBitLen;
		protected uint FFlags;
		protected byte[] FCertData = new byte[0];

		public TElZipEntityStrongEncryptionHeaderExtension() : base(0x0017)
		{
		}

		public override void LoadData(byte[] Buffer, int Index, int Size)
		{
			if (Size < 8)
				throw new SBZipUtils.EElZipError(124934, "Invalid strong encryption header");
			FFormat = __Global.GetUInt16(Buffer, Index);
			FAlgID = __Global.GetUInt16(Buffer, Index + 2);
			FBitLen = __Global.GetUInt16(Buffer, Index + 4);
			FFlags = __Global.GetUInt16(Buffer, Index + 6);
			FCertData = __Global.Copy(Buffer, Index + 8, Size - 8);
		}

		public override byte[] SaveData()
		{
			MemoryStream M = new MemoryStream();
			__Global.PutUInt16(M, FFormat);
			__Global.PutUInt16(M, FAlgID);
			__Global.PutUInt16(M, FBitLen);
			__Global.PutUInt16(M, FFlags);
			__Global.PutBytes(M, FCertData);
			return M.ToArray();
		}

		public uint Format { get { return FFormat; } set { FFormat = value; } }

		public uint AlgID { get { return FAlgID; } set { FAlgID = value; } }

		public uint BitLen { get { return FBitLen; } set { FBitLen = value; } }

		public uint Flags { get { return FFlags; } set { FFlags = value; } }

		public byte[] CertData { get { return FCertData; } set { FCertData = value ?? new byte[0]; } }
	}
}
