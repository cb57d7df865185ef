using SBZipUtils;

namespace MelnoDex
{
	/// <summary>
	/// Encrypts an entry with AES (method 99) at the entry's key size: writes a random salt and the
	/// password verifier, the encrypted data, then the 10-byte authentication code.
	/// </summary>
	public class TElZipWinZipAesEncryptingUnit : TElZipStrongEncryptionBaseUnit
	{
		protected TElZipWinZipAesContext FContext;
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
			uint KeyBits = FProcessingEntry.WinZipAesKeySize;
			byte[] Salt = new byte[TElZipWinZipAesContext.SaltSize(KeyBits)];
			SBRandom.__Global.SBRndGenerate(Salt, 0, Salt.Length);
			FContext = new TElZipWinZipAesContext();
			byte[] Verifier = FContext.Initialize(Passphrase, Salt, KeyBits);
			DoOutputData(Salt, 0, Salt.Length);
			DoOutputData(Verifier, 0, 2);
			FHeaderWritten = true;
		}

		public override void ProcessBlock(byte[] Buffer, int Index, ref int Size)
		{
			if (!FHeaderWritten)
				WriteHeader();
			if (Size <= 0)
				return;
			byte[] Data = SBUtils.__Global.Copy(Buffer, Index, Size);
			FContext.Transform(Data, 0, Data.Length, true);
			DoOutputData(Data, 0, Data.Length);
		}

		public override void FinalizeProcessing()
		{
			if (!FHeaderWritten)
				WriteHeader();
			byte[] Code = FContext.AuthCode();
			DoOutputData(Code, 0, Code.Length);
			base.FinalizeProcessing();
		}
	}
}
