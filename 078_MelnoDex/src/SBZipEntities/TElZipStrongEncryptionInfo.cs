using SBUtils;

namespace SBZipEntities
{
	/// <summary>
	/// How an entry (or the central directory) is strongly encrypted, as its strong encryption
	/// header field tells: algorithm id, key length in bits, and the flags 0x0001 (a password
	/// decrypts it), 0x0002 (a recipient's certificate decrypts it) and 0x4000 (3DES).
	/// </summary>
	public class TElZipStrongEncryptionInfo : TSBDisposableBase
	{
		protected internal TElZipEntityStrongEncryptionHeaderExtension FStrongEncryptionExtension = new TElZipEntityStrongEncryptionHeaderExtension();
		protected bool FUseOAEP = true;

		public TElZipStrongEncryptionInfo() : base()
		{
			EncryptionAlgorithm = 0x660E;
			KeyLength = 128;
			UsePassword = true;
		}

		public void Assign(TElZipStrongEncryptionInfo Source)
		{
			FStrongEncryptionExtension.Assign(Source.FStrongEncryptionExtension);
			FUseOAEP = Source.FUseOAEP;
		}

		void SetFlag(uint Flag, bool Value)
		{
			FStrongEncryptionExtension.Flags = Value ? FStrongEncryptionExtension.Flags | Flag : FStrongEncryptionExtension.Flags & ~Flag;
		}

		public uint EncryptionAlgorithm { get { return FStrongEncryptionExtension.AlgID; } set { FStrongEncryptionExtension.AlgID = value; } }

		public uint KeyLength { get { return FStrongEncryptionExtension.BitLen; } set { FStrongEncryptionExtension.BitLen = value; } }

		public bool UsePassword { get { return (FStrongEncryptionExtension.Flags & 0x0001) != 0; } set { SetFlag(0x0001, value); } }

		public bool UseCertificates { get { return (FStrongEncryptionExtension.Flags & 0x0002) != 0; } set { SetFlag(0x0002, value); } }

		public bool Use3DES { get { return (FStrongEncryptionExtension.Flags & 0x4000) != 0; } set { SetFlag(0x4000, value); } }

		/// <summary>Whether keys wrapped for certificates use RSA-OAEP (else PKCS#1 v1.5).</summary>
		public bool UseOAEP { get { return FUseOAEP; } set { FUseOAEP = value; } }
	}
}
