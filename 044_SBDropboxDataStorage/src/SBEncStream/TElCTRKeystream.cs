using System;
using SBSymmetricCrypto;

namespace SBEncStream
{
	/// <summary>
	/// The keystream of a block cipher in CTR mode at any byte position: the IV is the first
	/// counter block, incremented as a big-endian number for each further block. A stream cipher
	/// (the identity one among them) gives its own keystream, the encryption of zeros.
	/// </summary>
	public class TElCTRKeystream : SBUtils.TSBDisposableBase
	{
		const int StreamChunk = 64;
		protected TElSymmetricCrypto FCipher;
		protected byte[] FIV;
		protected int FBlockSize;
		protected bool FStream;
		protected long FBlockIndex = -1;
		protected byte[] FBlock;

		public TElCTRKeystream(int Algorithm, byte[] Key, byte[] IV)
		{
			TElSymmetricCryptoFactory Factory = new TElSymmetricCryptoFactory();
			FCipher = Factory.CreateInstance(Algorithm, TSBSymmetricCryptoMode.cmECB) ?? Factory.CreateInstance(Algorithm, TSBSymmetricCryptoMode.cmDefault);
			if (FCipher == null)
				throw new EElSymmetricCryptoError(string.Format("Unsupported algorithm {0}", Algorithm));
			TElSymmetricKeyMaterial KeyMaterial = new TElSymmetricKeyMaterial(null);
			KeyMaterial.Key = Key;
			FCipher.KeyMaterial = KeyMaterial;
			FCipher.Padding = TSBSymmetricCipherPadding.cpNone;
			FStream = FCipher.IsStreamCipher || FCipher.BlockSize <= 1;
			FBlockSize = FStream ? StreamChunk : FCipher.BlockSize;
			FIV = new byte[FBlockSize];
			if (!FStream)
				Array.Copy(IV ?? new byte[0], FIV, Math.Min(FBlockSize, IV == null ? 0 : IV.Length));
		}

		void LoadBlock(long Index)
		{
			byte[] Input = (byte[])FIV.Clone();
			if (FStream)
			{
				// the stream runs on from the block before, or starts over
				if (FBlockIndex < 0 || Index != FBlockIndex + 1)
				{
					FCipher.InitializeEncryption();
					for (long i = 0; i < Index; i++)
						Encrypt(new byte[StreamChunk]);
				}
			}
			else
			{
				long Carry = Index;
				for (int i = FBlockSize - 1; i >= 0 && Carry != 0; i--)
				{
					long Sum = Input[i] + (Carry & 0xFF);
					Input[i] = (byte)Sum;
					Carry = (Carry >> 8) + (Sum >> 8);
				}
				FCipher.InitializeEncryption();
			}
			FBlock = Encrypt(Input);
			FBlockIndex = Index;
		}

		byte[] Encrypt(byte[] Data)
		{
			byte[] Result = new byte[Data.Length];
			int Size = Result.Length;
			FCipher.EncryptUpdate(Data, 0, Data.Length, ref Result, 0, ref Size);
			return Result;
		}

		/// <summary>Xors Count bytes of Buffer with the keystream from byte Position on.</summary>
		public void Apply(byte[] Buffer, int Index, int Count, long Position)
		{
			for (int i = 0; i < Count; i++, Position++)
			{
				long Block = Position / FBlockSize;
				if (Block != FBlockIndex)
					LoadBlock(Block);
				Buffer[Index + i] ^= FBlock[Position % FBlockSize];
			}
		}
	}
}
