using System;
using System.Collections.Generic;
using SBZipUtils;
using G = SBZipEntities.__Global;

namespace MelnoDex
{
	/// <summary>
	/// Decrypts a strongly encrypted entry (or central directory). Its decryption header gives the
	/// IV (or, when its size is 0, the CRC-32 and size of the file stand for it), the algorithm,
	/// the random data encrypted under the master key, the recipients and the validation data. The
	/// master key comes from a recipient's certificate (found among the reader's encrypting
	/// certificates by its public key hash, with its private key, which OnPrivateKeyNeeded may
	/// supply, unwrapping the recipient's key; the list is hash algorithm (2), hash size (2), then
	/// per recipient size (2), hash and the wrapped key least significant byte first) or from the
	/// password; it is right when the validation data's CRC-32 matches under the file key.
	/// </summary>
	public class TElZipStrongEncryptionDecryptingUnit : TElZipStrongEncryptionBaseUnit
	{
		protected uint FFileCRC32;
		protected long FFileSize;
		protected TSBZipPrivateKeyNeededEvent FOnPrivateKeyNeeded;
		protected byte[] FHeader;
		protected bool FHeaderRead;
		protected SBSymmetricCrypto.TElSymmetricCrypto FCrypto;

		public override void InitializeProcessing()
		{
			base.InitializeProcessing();
			FHeader = new byte[0];
			FHeaderRead = false;
		}

		public override void ProcessBlock(byte[] Buffer, int Index, ref int Size)
		{
			if (!FHeaderRead)
			{
				FHeader = SBUtils.__Global.SBConcatArrays(FHeader, SBUtils.__Global.Copy(Buffer, Index, Size));
				int IVSize = FHeader.Length >= 2 ? (int)G.GetUInt16(FHeader, 0) : 0;
				if (FHeader.Length < 6 + IVSize)
					return;
				long Total = 6 + IVSize + (long)G.GetUInt32(FHeader, 2 + IVSize);
				if (FHeader.Length < Total)
					return;
				ReadHeader(IVSize, (int)Total);
				FHeaderRead = true;
				Buffer = FHeader;
				Index = (int)Total;
				Size = FHeader.Length - Index;
			}
			if (Size <= 0)
				return;
			byte[] Output = new byte[Size + 64];
			int OutSize = Output.Length;
			FCrypto.DecryptUpdate(Buffer, Index, Size, ref Output, 0, ref OutSize);
			DoOutputData(Output, 0, OutSize);
		}

		void ReadHeader(int IVSize, int Total)
		{
			byte[] HashIV = G.Copy(FHeader, 2, IVSize), IV = HashIV;
			if (IVSize == 0)
			{
				IV = new byte[16];
				SBZipUtils.__Global.UINT32ToBuffer(ref IV, 0, FFileCRC32);
				SBZipUtils.__Global.UINT32ToBuffer(ref IV, 4, (uint)FFileSize);
				SBZipUtils.__Global.UINT32ToBuffer(ref IV, 8, (uint)((ulong)FFileSize >> 32));
				HashIV = G.Copy(IV, 0, 12);
			}
			int P = 6 + IVSize;
			if (Total - P < 16 || G.GetUInt16(FHeader, P) != 3)
				throw new EElZipError(124934, "Invalid decryption header");
			uint Algorithm = G.GetUInt16(FHeader, P + 2), BitLen = G.GetUInt16(FHeader, P + 4), Flags = G.GetUInt16(FHeader, P + 6);
			int KeySize = SBZipUtils.__Global.ZipStrongKeySize(Algorithm, BitLen);
			byte[] Erd = Field(ref P, P + 8, 2, Total);
			uint RCount = G.GetUInt32(FHeader, P);
			P += 4;
			List<KeyValuePair<byte[], byte[]>> Recipients = new List<KeyValuePair<byte[], byte[]>>();
			if (RCount > 0)
			{
				int HSize = (int)G.GetUInt16(FHeader, P + 2);
				P += 4;
				for (uint i = 0; i < RCount; i++)
				{
					byte[] R = Field(ref P, P, 2, Total);
					if (R.Length < HSize)
						throw new EElZipError(124934, "Invalid decryption header");
					Recipients.Add(new KeyValuePair<byte[], byte[]>(G.Copy(R, 0, HSize), SBZipUtils.__Global.ReverseBuffer(G.Copy(R, HSize, R.Length - HSize))));
				}
			}
			byte[] VData = Field(ref P, P, 2, Total);
			foreach (KeyValuePair<byte[], byte[]> Recipient in Recipients)
			{
				byte[] MasterKey = UnwrapKey(Recipient.Key, Recipient.Value);
				if (MasterKey != null && TryMasterKey(Algorithm, SBUtils.__Global.Copy(MasterKey, 0, Math.Min(KeySize, MasterKey.Length)), IV, HashIV, Erd, VData, KeySize))
					return;
			}
			if (RCount > 0 && (Flags & 1) == 0)
				throw new EElZipError(124949, "No certificate with a private key to decrypt the data");
			while (true)
			{
				string Passphrase = "";
				bool Cancel = false;
				DoPasswordNeeded(FProcessingEntry, ref Passphrase, ref Cancel);
				byte[] MasterKey = SBZipUtils.__Global.ZipStrongDeriveKey(SBUtils.__Global.BytesOfString(Passphrase), KeySize);
				if (TryMasterKey(Algorithm, MasterKey, IV, HashIV, Erd, VData, KeySize))
					return;
				if (Cancel)
					throw new EElZipError(124937, "Invalid password");
			}
		}

		/// <summary>A field of Total's header at Start, after a SizeBytes-long size; P moves past it.</summary>
		byte[] Field(ref int P, int Start, int SizeBytes, int Total)
		{
			if (Start + SizeBytes > Total)
				throw new EElZipError(124934, "Invalid decryption header");
			int Len = (int)G.GetUInt16(FHeader, Start);
			if (Start + SizeBytes + Len > Total)
				throw new EElZipError(124934, "Invalid decryption header");
			P = Start + SizeBytes + Len;
			return G.Copy(FHeader, Start + SizeBytes, Len);
		}

		bool TryMasterKey(uint Algorithm, byte[] MasterKey, byte[] IV, byte[] HashIV, byte[] Erd, byte[] VData, int KeySize)
		{
			byte[] Random, Validation;
			try
			{
				Random = ZipCrypt(Algorithm, MasterKey, IV, true, Erd, false);
				byte[] FileKey = SBZipUtils.__Global.ZipStrongDeriveKey(SBUtils.__Global.SBConcatArrays(HashIV, Random), KeySize);
				Validation = ZipCrypt(Algorithm, FileKey, IV, false, VData, false);
				if (Validation.Length < 4 || G.GetUInt32(Validation, Validation.Length - 4) != SBCRC.__Global.CRC32(Validation, 0, Validation.Length - 4))
					return false;
				FCrypto = ZipDataCipher(Algorithm, FileKey, IV, VData, false);
			}
			catch (SBSymmetricCrypto.EElSymmetricCryptoError)
			{
				return false;
			}
			return true;
		}

		/// <summary>The master key unwrapped by the recipient's certificate, or null without one.</summary>
		byte[] UnwrapKey(byte[] Hash, byte[] WrappedKey)
		{
			TElZipReader Reader = FProcessingEntry != null ? FProcessingEntry.Owner as TElZipReader : null;
			SBX509.TElX509Certificate Certificate = Reader != null ? Reader.GetEncryptingCertificateByHash(Hash) : null;
			if (Certificate == null)
				return null;
			if (!Certificate.PrivateKeyExists && FOnPrivateKeyNeeded != null)
				FOnPrivateKeyNeeded(this, FProcessingEntry, Certificate);
			if (!Certificate.PrivateKeyExists)
				return null;
			SBPublicKeyCrypto.TElRSAPublicKeyCrypto Crypto = new SBPublicKeyCrypto.TElRSAPublicKeyCrypto();
			Crypto.KeyMaterial = Certificate.KeyMaterial;
			Crypto.CryptoType = FProcessingEntry.StrongEncryptionInfo.UseOAEP ? SBPublicKeyCrypto.TSBRSAPublicKeyCryptoType.rsapktOAEP : SBPublicKeyCrypto.TSBRSAPublicKeyCryptoType.rsapktPKCS1;
			byte[] Result = new byte[WrappedKey.Length];
			int Size = Result.Length;
			try
			{
				Crypto.Decrypt(WrappedKey, 0, WrappedKey.Length, ref Result, 0, ref Size);
			}
			catch (SBUtils.ESecureBlackboxError)
			{
				return null;
			}
			return SBUtils.__Global.Copy(Result, 0, Size);
		}

		public override void FinalizeProcessing()
		{
			if (!FHeaderRead)
				throw new EElZipError(124934, "Invalid decryption header");
			byte[] Output = new byte[64];
			int OutSize = Output.Length;
			FCrypto.FinalizeDecryption(ref Output, 0, ref OutSize);
			DoOutputData(Output, 0, OutSize);
			base.FinalizeProcessing();
		}

		public uint FileCRC32 { get { return FFileCRC32; } set { FFileCRC32 = value; } }

		public long FileSize { get { return FFileSize; } set { FFileSize = value; } }

		public TSBZipPrivateKeyNeededEvent OnPrivateKeyNeeded { get { return FOnPrivateKeyNeeded; } set { FOnPrivateKeyNeeded = value; } }
	}
}
