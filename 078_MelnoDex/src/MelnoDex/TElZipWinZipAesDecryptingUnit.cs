using SBZipUtils;

namespace MelnoDex
{
	/// <summary>
	/// Decrypts an AES-encrypted entry (method 99): salt and password verifier first, then the
	/// data, whose last 10 bytes are the authentication code checked at the end.
	/// </summary>
	public class TElZipWinZipAesDecryptingUnit : TElZipStrongEncryptionBaseUnit
	{
		protected TElZipWinZipAesContext FContext;
		protected byte[] FHeader;
		protected byte[] FTail;
		protected bool FHeaderRead;

		public override void InitializeProcessing()
		{
			base.InitializeProcessing();
			FHeader = new byte[0];
			FTail = new byte[0];
			FHeaderRead = false;
		}

		void CheckPassword()
		{
			uint KeyBits = FProcessingEntry.WinZipAesKeySize;
			int SaltSize = TElZipWinZipAesContext.SaltSize(KeyBits);
			while (true)
			{
				string Passphrase = "";
				bool Cancel = false;
				DoPasswordNeeded(FProcessingEntry, ref Passphrase, ref Cancel);
				FContext = new TElZipWinZipAesContext();
				byte[] Verifier = FContext.Initialize(Passphrase, SBUtils.__Global.Copy(FHeader, 0, SaltSize), KeyBits);
				if (Verifier[0] == FHeader[SaltSize] && Verifier[1] == FHeader[SaltSize + 1])
					return;
				if (Cancel)
					throw new EElZipError(124937, "Invalid password");
			}
		}

		public override void ProcessBlock(byte[] Buffer, int Index, ref int Size)
		{
			byte[] Data = SBUtils.__Global.SBConcatArrays(FTail, SBUtils.__Global.Copy(Buffer, Index, Size));
			int P = 0;
			if (!FHeaderRead)
			{
				int HeaderSize = TElZipWinZipAesContext.SaltSize(FProcessingEntry.WinZipAesKeySize) + 2;
				P = System.Math.Min(HeaderSize - FHeader.Length, Data.Length);
				FHeader = SBUtils.__Global.SBConcatArrays(FHeader, SBUtils.__Global.Copy(Data, 0, P));
				if (FHeader.Length < HeaderSize)
				{
					FTail = new byte[0];
					return;
				}
				CheckPassword();
				FHeaderRead = true;
			}
			int Count = Data.Length - P - TElZipWinZipAesContext.AuthCodeSize;
			if (Count > 0)
			{
				FContext.Transform(Data, P, Count, false);
				DoOutputData(Data, P, Count);
				P += Count;
			}
			FTail = SBUtils.__Global.Copy(Data, P, Data.Length - P);
		}

		public override void FinalizeProcessing()
		{
			if (!FHeaderRead || !SBUtils.__Global.CompareMem(FContext.AuthCode(), FTail))
				throw new EElZipError(124934, "Invalid authentication code");
			base.FinalizeProcessing();
		}
	}
}
