using System.IO;
using SBZipUtils;

namespace MelnoDex
{
	/// <summary>
	/// Encrypts an entry (or the central directory) with strong encryption under a password. It
	/// writes the decryption header first: IV size and IV, the remaining size, format 3, algorithm,
	/// key bits, flags, the random data encrypted under the password's master key, no recipients,
	/// and the validation data (random bytes and their CRC-32) encrypted under the file key, which
	/// is derived from the IV and the random data. The data follows under the file key, going on from
	/// the validation data, padded.
	/// </summary>
	public class TElZipStrongEncryptionEncryptingUnit : TElZipStrongEncryptionBaseUnit
	{
		protected uint FEncryptionAlgorithm = 0x660E;
		protected uint FEncryptionKeySize = 128;
		protected bool FUseTripleDES;
		protected SBSymmetricCrypto.TElSymmetricCrypto FCrypto;
		protected bool FHeaderWritten;

		public override void InitializeProcessing()
		{
			base.InitializeProcessing();
			FHeaderWritten = false;
		}

		void WriteHeader()
		{
			string Passphrase = "";
			bool Cancel = false;
			DoPasswordNeeded(FProcessingEntry, ref Passphrase, ref Cancel);
			int KeySize = SBZipUtils.__Global.ZipStrongKeySize(FEncryptionAlgorithm, FEncryptionKeySize);
			byte[] IV = new byte[16], Random = new byte[16], Validation = new byte[16];
			SBRandom.__Global.SBRndGenerate(IV, 0, 16);
			SBRandom.__Global.SBRndGenerate(Random, 0, 16);
			SBRandom.__Global.SBRndGenerate(Validation, 0, 12);
			SBZipUtils.__Global.UINT32ToBuffer(ref Validation, 12, SBCRC.__Global.CRC32(Validation, 0, 12));
			byte[] MasterKey = SBZipUtils.__Global.ZipStrongDeriveKey(SBUtils.__Global.BytesOfString(Passphrase), KeySize);
			byte[] FileKey = SBZipUtils.__Global.ZipStrongDeriveKey(SBUtils.__Global.SBConcatArrays(IV, Random), KeySize);
			byte[] Erd = ZipCrypt(FEncryptionAlgorithm, MasterKey, IV, true, Random, true);
			byte[] VData = ZipCrypt(FEncryptionAlgorithm, FileKey, IV, false, Validation, true);
			MemoryStream Rem = new MemoryStream();
			SBZipEntities.__Global.PutUInt16(Rem, 3);
			SBZipEntities.__Global.PutUInt16(Rem, FEncryptionAlgorithm);
			SBZipEntities.__Global.PutUInt16(Rem, FEncryptionKeySize);
			SBZipEntities.__Global.PutUInt16(Rem, FUseTripleDES ? 0x4001u : 1u);
			SBZipEntities.__Global.PutUInt16(Rem, (uint)Erd.Length);
			SBZipEntities.__Global.PutBytes(Rem, Erd);
			SBZipEntities.__Global.PutUInt32(Rem, 0);
			SBZipEntities.__Global.PutUInt16(Rem, (uint)VData.Length);
			SBZipEntities.__Global.PutBytes(Rem, VData);
			MemoryStream Header = new MemoryStream();
			SBZipEntities.__Global.PutUInt16(Header, 16);
			SBZipEntities.__Global.PutBytes(Header, IV);
			SBZipEntities.__Global.PutUInt32(Header, (uint)Rem.Length);
			Rem.WriteTo(Header);
			DoOutputData(Header.ToArray(), 0, (int)Header.Length);
			FCrypto = ZipDataCipher(FEncryptionAlgorithm, FileKey, IV, VData, true);
			FHeaderWritten = true;
		}

		public override void ProcessBlock(byte[] Buffer, int Index, ref int Size)
		{
			if (!FHeaderWritten)
				WriteHeader();
			if (Size <= 0)
				return;
			byte[] Output = new byte[Size + 64];
			int OutSize = Output.Length;
			FCrypto.EncryptUpdate(Buffer, Index, Size, ref Output, 0, ref OutSize);
			DoOutputData(Output, 0, OutSize);
		}

		public override void FinalizeProcessing()
		{
			if (!FHeaderWritten)
				WriteHeader();
			byte[] Output = new byte[64];
			int OutSize = Output.Length;
			FCrypto.FinalizeEncryption(ref Output, 0, ref OutSize);
			DoOutputData(Output, 0, OutSize);
			base.FinalizeProcessing();
		}

		public uint EncryptionAlgorithm { get { return FEncryptionAlgorithm; } set { FEncryptionAlgorithm = value; } }

		/// <summary>The key length in bits.</summary>
		public uint EncryptionKeySize { get { return FEncryptionKeySize; } set { FEncryptionKeySize = value; } }

		public bool UseTripleDES { get { return FUseTripleDES; } set { FUseTripleDES = value; } }
	}
}
