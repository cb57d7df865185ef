using System;
using SBUtils;
using SBOfficeCommon;
using SBOfficeXMLCore;

namespace SBOfficeSecurity
{
	/// <summary>
	/// The password key encryptor of agile encryption (MS-OFFCRYPTO 2.3.4.11-2.3.4.13): keys are
	/// derived from the password by an iterated hash, a random verifier proves the password, and
	/// the document's secret key is kept encrypted under the password.
	/// </summary>
	public class TElOfficeOpenXMLPasswordKeyEncryptor : TElOfficeOpenXMLKeyEncryptor
	{
		private static readonly byte[] VerifierInputBlockKey = { 0xFE, 0xA7, 0xD2, 0x76, 0x3B, 0x4B, 0x9E, 0x79 };
		private static readonly byte[] VerifierValueBlockKey = { 0xD7, 0xAA, 0x0F, 0x6D, 0x30, 0x61, 0x34, 0x4E };
		private static readonly byte[] KeyValueBlockKey = { 0x14, 0x6E, 0x0B, 0xE7, 0xAB, 0xAC, 0xD0, 0xD6 };

		private string FPassword = "";
		private int FSpinCount = 100000;
		private int FKeyBits, FHashAlgorithm;
		private byte[] FSalt = new byte[0];
		private byte[] FEncryptedVerifierHashInput = new byte[0];
		private byte[] FEncryptedVerifierHashValue = new byte[0];
		private byte[] FEncryptedKeyValue = new byte[0];

		public TElOfficeOpenXMLPasswordKeyEncryptor(TElOfficeOpenXMLAgileEncryptionHandler Handler) : base(Handler)
		{
		}

		/// <summary>H(salt + password), then SpinCount rounds of H(iterator + digest); one key per block key.</summary>
		private byte[][] DeriveKeys(params byte[][] BlockKeys)
		{
			SBHashFunction.TElHashFunction Hash = new SBHashFunction.TElHashFunction(FHashAlgorithm, (SBCryptoProv.TElCPParameters)null, FHandler.FCryptoProviderManager, null);
			try
			{
				Hash.Update(FSalt, 0, FSalt.Length);
				byte[] Pwd = System.Text.Encoding.Unicode.GetBytes(FPassword);
				Hash.Update(Pwd, 0, Pwd.Length);
				byte[] H = Hash.Finish();
				byte[] It = new byte[4];
				for (uint I = 0; I < (uint)FSpinCount; I++)
				{
					Hash.Reset();
					SBOfficeBinaryCore.__Global.UInt32ToBuffer(ref It, 0, I);
					Hash.Update(It, 0, 4);
					Hash.Update(H, 0, H.Length);
					H = Hash.Finish();
				}
				byte[][] Result = new byte[BlockKeys.Length][];
				for (int I = 0; I < BlockKeys.Length; I++)
					Result[I] = TElOfficeOpenXMLAgileEncryptionHandler.FixSize(FHandler.Hash(FHashAlgorithm, H, BlockKeys[I]), FKeyBits / 8, 0x36);
				return Result;
			}
			finally
			{
				object Obj = Hash;
				SBUtils.__Global.FreeAndNil(ref Obj);
			}
		}

		protected internal override void EncryptEncryptionKey(byte[] Key)
		{
			FKeyBits = FHandler.KeyBits;
			FHashAlgorithm = FHandler.HashAlgorithm;
			FSalt = new byte[16];
			byte[] Verifier = new byte[16];
			SBRandom.__Global.SBRndGenerate(ref FSalt, 16);
			SBRandom.__Global.SBRndGenerate(ref Verifier, 16);
			byte[][] Keys = DeriveKeys(VerifierInputBlockKey, VerifierValueBlockKey, KeyValueBlockKey);
			FEncryptedVerifierHashInput = FHandler.Crypt(true, Keys[0], FSalt, Verifier);
			FEncryptedVerifierHashValue = FHandler.Crypt(true, Keys[1], FSalt, FHandler.Hash(FHashAlgorithm, Verifier));
			FEncryptedKeyValue = FHandler.Crypt(true, Keys[2], FSalt, Key);
			FUserInfoValid = true;
			FUserInfoChecked = true;
		}

		/// <summary>The secret key, or null when the password does not match the verifier.</summary>
		protected internal override byte[] DecryptEncryptionKey()
		{
			if (FUserInfoChecked && !FUserInfoValid)
				return null;
			byte[][] Keys = DeriveKeys(VerifierInputBlockKey, VerifierValueBlockKey, KeyValueBlockKey);
			byte[] Verifier = TElOfficeOpenXMLAgileEncryptionHandler.FixSize(FHandler.Crypt(false, Keys[0], FSalt, FEncryptedVerifierHashInput), FSalt.Length, 0);
			byte[] Expected = FHandler.Hash(FHashAlgorithm, Verifier);
			byte[] Value = FHandler.Crypt(false, Keys[1], FSalt, FEncryptedVerifierHashValue);
			FUserInfoChecked = true;
			FUserInfoValid = Value.Length >= Expected.Length && SBUtils.__Global.CompareMem(Value, 0, Expected, 0, Expected.Length);
			if (!FUserInfoValid)
				return null;
			return TElOfficeOpenXMLAgileEncryptionHandler.FixSize(FHandler.Crypt(false, Keys[2], FSalt, FEncryptedKeyValue), FKeyBits / 8, 0);
		}

		protected internal override TElOfficeXMLKeyEncryptor CreateXMLKeyEncryptor()
		{
			TElOfficeXMLPasswordKeyEncryptor Result = new TElOfficeXMLPasswordKeyEncryptor();
			Result.SaltSize = FSalt.Length;
			Result.BlockSize = 16;
			Result.KeyBits = FKeyBits;
			Result.HashSize = FHandler.Hash(FHashAlgorithm).Length;
			Result.CipherAlgorithm = "AES";
			Result.CipherChaining = "ChainingModeCBC";
			Result.HashAlgorithm = TElOfficeOpenXMLAgileEncryptionHandler.HashAlgorithmToString(FHashAlgorithm);
			Result.SaltValue = FSalt;
			Result.SpinCount = FSpinCount;
			Result.EncryptedVerifierHashInput = FEncryptedVerifierHashInput;
			Result.EncryptedVerifierHashValue = FEncryptedVerifierHashValue;
			Result.EncryptedKeyValue = FEncryptedKeyValue;
			return Result;
		}

		protected internal override void LoadFromXMLKeyEncryptor(TElOfficeXMLKeyEncryptor KeyEncryptor)
		{
			TElOfficeXMLPasswordKeyEncryptor X = KeyEncryptor as TElOfficeXMLPasswordKeyEncryptor;
			if (X == null || X.CipherAlgorithm != "AES" || X.CipherChaining != "ChainingModeCBC")
				throw new EElOfficeSecurityError(733447, "Invalid encryption algorithm");
			FKeyBits = X.KeyBits;
			FHashAlgorithm = TElOfficeOpenXMLAgileEncryptionHandler.StringToHashAlgorithm(X.HashAlgorithm);
			FSpinCount = X.SpinCount;
			FSalt = X.SaltValue;
			FEncryptedVerifierHashInput = X.EncryptedVerifierHashInput;
			FEncryptedVerifierHashValue = X.EncryptedVerifierHashValue;
			FEncryptedKeyValue = X.EncryptedKeyValue;
			FUserInfoChecked = false;
		}

		public string Password
		{
			get { return FPassword; }
			set { FPassword = value; FUserInfoChecked = false; }
		}
	}
}
