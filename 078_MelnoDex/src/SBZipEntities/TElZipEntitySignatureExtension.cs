using System.IO;

namespace SBZipEntities
{
	/// <summary>
	/// The certificate id and signature of one file (0x0015), or the certificate id of the central
	/// directory's signature (0x0016), whose signature bytes are in the digital signature record.
	/// Data: hash algorithm id (2), issuer name DER (2-byte size, bytes), serial number (2-byte
	/// size, bytes), signature (2-byte size, bytes, least significant byte first as CryptoAPI gives
	/// it).
	/// </summary>
	public class TElZipEntitySignatureExtension : TElZipEntityExtension
	{
		protected uint FHashAlgorithm;
		protected byte[] FIssuer = new byte[0];
		protected byte[] FSerialNumber = new byte[0];
		protected byte[] FSignature = new byte[0];

		public TElZipEntitySignatureExtension(uint ExtensionType) : base(ExtensionType)
		{
		}

		public override void LoadData(byte[] Buffer, int Index, int Size)
		{
			base.LoadData(Buffer, Index, Size);
			FIssuer = FSerialNumber = FSignature = new byte[0];
			FHashAlgorithm = 0;
			if (FData.Length < 2)
				return;
			FHashAlgorithm = __Global.GetUInt16(FData, 0);
			int P = 2;
			FIssuer = Field(ref P);
			FSerialNumber = Field(ref P);
			FSignature = Field(ref P);
		}

		byte[] Field(ref int P)
		{
			if (P + 2 > FData.Length)
				return new byte[0];
			int Len = (int)__Global.GetUInt16(FData, P);
			P += 2;
			if (P + Len > FData.Length)
				throw new SBZipUtils.EElZipError(124944, "Invalid signature data");
			byte[] Result = __Global.Copy(FData, P, Len);
			P += Len;
			return Result;
		}

		public override byte[] SaveData()
		{
			MemoryStream M = new MemoryStream();
			__Global.PutUInt16(M, FHashAlgorithm);
			foreach (byte[] F in new byte[][] { FIssuer, FSerialNumber, FSignature })
			{
				__Global.PutUInt16(M, (uint)F.Length);
				__Global.PutBytes(M, F);
			}
			return M.ToArray();
		}

		public uint HashAlgorithm { get { return FHashAlgorithm; } set { FHashAlgorithm = value; } }

		public byte[] Issuer { get { return FIssuer; } set { FIssuer = value ?? new byte[0]; } }

		public byte[] SerialNumber { get { return FSerialNumber; } set { FSerialNumber = value ?? new byte[0]; } }

		public byte[] Signature { get { return FSignature; } set { FSignature = value ?? new byte[0]; } }
	}
}
