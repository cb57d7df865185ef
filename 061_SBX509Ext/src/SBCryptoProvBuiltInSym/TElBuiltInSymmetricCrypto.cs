/*
 * Implements buffered symmetric encryption and decryption on top of a single-block transform
 * reached through the virtual EncryptBlock and DecryptBlock methods, which are empty in this
 * class. Callers assign key material first. They then use the one-shot Encrypt or Decrypt
 * overloads, or call InitializeEncryption or InitializeDecryption, any number of Update calls and
 * one Finalize call, in that order. ECB and CBC buffer partial blocks in FTail and add or strip
 * PKCS5 padding at finalization. CTR, CFB8 and stream ciphers map input bytes to output one for
 * one, carrying keystream position across calls in FVector, FTail and FBytesLeft. A nested
 * MetaClass answers class-level questions, such as whether the cipher is a stream cipher.
 */
using SBSymmetricCrypto;
using ElSBCryptoProv = SBCryptoProv;

namespace SBCryptoProvBuiltInSym
{
	using System;
	using System.Runtime.InteropServices;
	using System.IO;

	using SBUtils;

	/// <summary>
	/// Base cipher engine holding mode, sizes, padding and chaining state between calls, so one
	/// instance must not interleave two separate encryption or decryption runs.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
public class TElBuiltInSymmetricCrypto
{
	/// <summary>
	/// Key and IV as assigned; the IV is copied into FVector at initialization, so chaining never
	/// writes into the key object's IV.
	/// </summary>
	protected internal ElSBCryptoProv.TElCustomCryptoKey FKeyMaterial;
	/// <summary>
	/// Chaining mode; for block ciphers the constructor replaces cmDefault with cmCBC.
	/// </summary>
	protected internal TSBBuiltInSymmetricCryptoMode FMode;
	protected internal int FKeySize;
	/// <summary>
	/// Zero until key material with an IV is assigned, one for stream ciphers; SetKeyMaterial
	/// overwrites it with the IV length.
	/// </summary>
	protected internal int FBlockSize;
	protected internal TSBBuiltInSymmetricCipherPadding FPadding;
	/// <summary>
	/// Working chaining value: the previous ciphertext block in CBC, the big-endian counter in CTR,
	/// and the feedback register in CFB8.
	/// </summary>
	protected internal byte[] FVector;
	/// <summary>
	/// Count of keystream bytes still unused in CTR and CFB8; it equals FBlockSize when none are
	/// pending.
	/// </summary>
	protected internal int FBytesLeft;
	/// <summary>
	/// In ECB and CBC, input bytes that do not yet fill a block; in CTR, the keystream block of the
	/// current counter, consumed from offset FBlockSize - FBytesLeft.
	/// </summary>
	protected internal byte[] FTail;
	/// <summary>
	/// During padded decryption, the most recently decrypted block, held back until it is known
	/// whether it is the last one.
	/// </summary>
	protected internal byte[] FPadBytes;
	protected internal byte[] FOID;
	protected internal TSBProgressEvent FOnProgress;

	/// <summary>
	/// Returns true unless a handler sets the ref flag to true, so a handler cancels by setting it;
	/// with no handler the operation always continues.
	/// </summary>
	protected bool DoProgress(long Total, long Current)
	{
		bool ShouldContinue = false;
		if (FOnProgress != null)
			FOnProgress(this, Total, Current, ref ShouldContinue);
		return !ShouldContinue;
	}

	/// <summary>
	/// Validates the key against fixed sizes, then adopts its lengths. With FKeySize 0 any key
	/// length is accepted and becomes the key size. A block cipher needs an IV whose length matches
	/// FBlockSize when FBlockSize is already set, and may omit the IV only in cmDefault or cmECB.
	/// Example: after the default constructor FBlockSize is 0, so a 16-byte IV is accepted and sets
	/// FBlockSize to 16.
	/// </summary>
	protected virtual void SetKeyMaterial(ElSBCryptoProv.TElCustomCryptoKey Material)
	{
		if (FKeySize > 0)
		{
			if ((Material.Value == null ? 0 : Material.Value.Length) != FKeySize)
				throw new EElSymmetricCryptoError("Invalid key material");
		}
		if (!IsStreamCipher)
		{
			if (FBlockSize > 0)
			{
				if (((Material.IV == null ? 0 : Material.IV.Length) != FBlockSize) && ((Material.IV == null ? 0 : Material.IV.Length) != 0))
					throw new EElSymmetricCryptoError("Invalid key material");
			}
			if (((Material.IV == null ? 0 : Material.IV.Length) == 0) && ((FMode != TSBBuiltInSymmetricCryptoMode.cmDefault) && (FMode != TSBBuiltInSymmetricCryptoMode.cmECB)))
				throw new EElSymmetricCryptoError("Invalid key material");
		}
		FKeyMaterial = Material;
		// The IV length is the only source of the block size here, so ECB key material without an
		// IV leaves FBlockSize unchanged.
		if (!IsStreamCipher && ((Material.IV == null ? 0 : Material.IV.Length) > 0))
			FBlockSize = (Material.IV == null ? 0 : Material.IV.Length);
		if ((Material.Value == null ? 0 : Material.Value.Length) > 0)
			FKeySize = (Material.Value == null ? 0 : Material.Value.Length);
	}

	/// <summary>
	/// Pads the final partial block. Size must be below FBlockSize, because a complete block was
	/// already encrypted by EncryptUpdate. With PKCS5 every pad byte holds the pad count: block 16
	/// and 5 data bytes give 11 bytes of value 11, and 0 data bytes give a full block of 16s. With
	/// cpNone the bytes are returned unpadded.
	/// </summary>
	protected byte[] AddPadding(byte[] Block, int BlockIndex, int Size)
	{
		byte[] Result = null;
		int i;
		int maxIndex;

		if (Size >= FBlockSize)
			throw new EElSymmetricCryptoError("Internal error");

		if (FPadding == TSBBuiltInSymmetricCipherPadding.cpNone)
		{
			SBUtils.__Global.SetLength(ref Result, Size);
			if (Size > 0)
				SBUtils.__Global.Move(Block, BlockIndex, Result, 0, Size);
		}
		else if (FPadding == TSBBuiltInSymmetricCipherPadding.cpPKCS5)
		{
			SBUtils.__Global.SetLength(ref Result, FBlockSize);
			SBUtils.__Global.Move(Block, BlockIndex, Result, 0, Size);
			maxIndex = FBlockSize - 1;
			for (i = Size; i <= maxIndex; i++)
				Result[i] = (byte)(FBlockSize - Size);
		}
		else
			throw new EElSymmetricCryptoError("Internal error");

		return Result;
	}

	/// <summary>
	/// Reads the pad count from the last byte and accepts only 1..BlockSize. Each of the last
	/// PadLen bytes must equal that count; differences are ORed together instead of returning at
	/// the first mismatch. Example: block 16 ending in four bytes of value 4 is valid.
	/// </summary>
	private static bool IsPKCS5PaddingValid(byte[] Block, int BlockSize)
	{
		int PadLen = Block[BlockSize - 1];
		int Diff = 0;
		int i;
		if ((PadLen < 1) || (PadLen > BlockSize))
			return false;
		for (i = BlockSize - PadLen; i < BlockSize; i++)
			Diff |= Block[i] ^ PadLen;
		return Diff == 0;
	}

	/// <summary>
	/// Upper bound of the output size used to check caller buffers. Stream, CTR and CFB8 output
	/// equals the input. PKCS5 encryption always adds one to FBlockSize bytes: 30 gives 32 and 32
	/// gives 48 with block 16. Decryption returns the input size, because the padding is only
	/// removed later.
	/// </summary>
	protected int EstimatedOutputSize(int InputSize, bool Encrypt)
	{
		int Result;

		if (IsStreamCipher)
		{
			Result = InputSize;
			return Result;
		}
		if ((FMode == TSBBuiltInSymmetricCryptoMode.cmCTR) || (FMode == TSBBuiltInSymmetricCryptoMode.cmCFB8))
		{
			Result = InputSize;
			return Result;
		}
		if (Encrypt)
		{
			if (FPadding == TSBBuiltInSymmetricCipherPadding.cpPKCS5)
				Result = InputSize + FBlockSize - (InputSize % FBlockSize);
			else
			if (FPadding == TSBBuiltInSymmetricCipherPadding.cpNone)
				Result = InputSize;
			else throw new EElSymmetricCryptoError("Internal exception");
		}
		else
		{
			if (FPadding == TSBBuiltInSymmetricCipherPadding.cpPKCS5)
				Result = InputSize;
			else
			if (FPadding == TSBBuiltInSymmetricCipherPadding.cpNone)
				Result = InputSize;
			else throw new EElSymmetricCryptoError("Internal exception");
		}
		return Result;
	}

	/// <summary>
	/// Transforms Size bytes starting at InIndex. ECB and CBC expect Size to be a whole number of
	/// blocks, and any remainder is ignored. CTR and CFB8 take any length and keep partial-block
	/// progress in FTail, FVector and FBytesLeft, so consecutive calls produce the same output as
	/// one call over the joined data.
	/// </summary>
	protected virtual void InternalEncrypt(byte[] Buffer, int InIndex, ref byte[] OutBuffer, int OutIndex, int Size)
	{
		byte[] TmpVector = null;
		uint i, j;
		int k, l;
		uint Blocks;
		uint InIndex1 = (uint)InIndex;
		uint OutIndex1 = (uint)OutIndex;

		Blocks = (uint)(Size / FBlockSize);
		if (FMode == TSBBuiltInSymmetricCryptoMode.cmECB)
		{
			// Blocks is unsigned, so Blocks - 1 + 1 wraps back to Blocks; with zero blocks the
			// loop runs no times.
			for (i = 0; i < Blocks - 1 + 1; i++)
			{
				EncryptBlock(Buffer, (int)InIndex1, ref OutBuffer, (int)OutIndex1);
				InIndex1 += (uint)FBlockSize;
				OutIndex1 += (uint)FBlockSize;
			}
		}
		else if (FMode == TSBBuiltInSymmetricCryptoMode.cmCBC)
		{
			if ((FVector == null ? 0 : FVector.Length) != FBlockSize)
				throw new EElSymmetricCryptoError("Invalid key material");
			for (i = 0; i < Blocks - 1 + 1; i++)
			{
				for (j = 0; j <= FBlockSize - 1; j++)
				{
					// CBC chaining: FVector is XORed in place with the plaintext block, encrypted,
					// and then overwritten with the resulting ciphertext, which chains into the
					// next block.
					FVector[j] = (byte)(FVector[j] ^ Buffer[InIndex1 + j]);
				}
				EncryptBlock(FVector, 0, ref OutBuffer, (int)OutIndex1);
				SBUtils.__Global.Move(OutBuffer, (int)OutIndex1, FVector, 0, FBlockSize);
				InIndex1 += (uint)FBlockSize;
				OutIndex1 += (uint)FBlockSize;
			}
		}
		else if (FMode == TSBBuiltInSymmetricCryptoMode.cmCTR)
		{
			if ((FVector == null ? 0 : FVector.Length) != FBlockSize)
				throw new EElSymmetricCryptoError("Invalid key material");

			// First uses up keystream left in FTail by an earlier call that ended mid-block.
			// Example: block 16 with 5 bytes used leaves FBytesLeft 11, so offsets 5..15 of FTail
			// are applied to the next 11 input bytes.
			if (FBytesLeft < FBlockSize)
			{
				l = (int)SBUtils.__Global.Min(FBytesLeft, Size);
				for (k = 0; k <= l - 1; k++)
				{
					OutBuffer[(int)OutIndex1 + k] = (byte)(Buffer[(int)InIndex1 + k] ^ FTail[FBlockSize - FBytesLeft + k]);
				}

				FBytesLeft = FBytesLeft - l;
				OutIndex1 += (uint)l;
				InIndex1 += (uint)l;
				Size = Size - l;
				if (FBytesLeft == 0)
				{
					// Increments the counter as a big-endian integer, carrying from the last byte:
					// ...00 FF becomes ...01 00.
					for (k = FBlockSize - 1; k >= 0; k--)
					{
						if (FVector[k] == 255)
							FVector[k] = 0;
						else
						{
							FVector[k] = (byte)(FVector[k] + 1);
							break;
						}
					}
					FBytesLeft = FBlockSize;
				}
			}

			Blocks = (uint)(Size / FBlockSize);
			SBUtils.__Global.SetLength(ref TmpVector, FBlockSize);
			for (i = 0; i < Blocks - 1 + 1; i++)
			{
				// Each full block XORs the input with the encryption of the current counter, then
				// advances the counter.
				EncryptBlock(FVector, 0, ref TmpVector, 0);

				for (j = 0; j <= FBlockSize - 1; j++)
				{
					OutBuffer[OutIndex1 + j] = (byte)(TmpVector[j] ^ Buffer[InIndex1 + j]);
				}
				OutIndex1 += (uint)FBlockSize;
				InIndex1 += (uint)FBlockSize;
				for (k = FBlockSize - 1; k >= 0; k--)
				{
					if (FVector[k] == 255)
						FVector[k] = 0;
					else
					{
						FVector[k] = (byte)(FVector[k] + 1);
						break;
					}
				}
			}

			Size = Size - (int)Blocks * FBlockSize;
			// A trailing partial block encrypts the current counter into FTail and uses only its
			// first bytes. FBytesLeft records the unused remainder, and the counter is advanced
			// only once the whole keystream block is consumed.
			if (Size > 0)
			{
				SBUtils.__Global.SetLength(ref FTail, FBlockSize);
				EncryptBlock(FVector, 0, ref FTail, 0);
				Blocks = (uint)Size;
				for (j = 0; j <= Blocks - 1; j++)
				{
					OutBuffer[OutIndex1 + j] = (byte)(Buffer[InIndex1 + j] ^ FTail[FBlockSize - FBytesLeft + j]);
				}
				FBytesLeft = FBytesLeft - (int)Blocks;
				if (FBytesLeft == 0)
				{
					for (k = FBlockSize - 1; k >= 0; k--)
					{
						if (FVector[k] == 255)
							FVector[k] = 0;
						else
						{
							FVector[k] = (byte)(FVector[k] + 1);
							break;
						}
					}
					FBytesLeft = FBlockSize;
				}
			}
		}
		else if (FMode == TSBBuiltInSymmetricCryptoMode.cmCFB8)
		{
			if ((FVector == null ? 0 : FVector.Length) != FBlockSize)
				throw new EElSymmetricCryptoError("Invalid key material");
			// The register holds unused keystream bytes at its front and ciphertext bytes at its
			// back. Each consumed keystream byte is shifted out and a ciphertext byte appended.
			// Once FBytesLeft returns to FBlockSize, the register is exactly the last full block
			// of ciphertext, which is encrypted for the next keystream.
			if (FBytesLeft < FBlockSize)
			{
				Blocks = (uint)SBUtils.__Global.Min(FBytesLeft, Size);
				for (j = 0; j <= (int)Blocks - 1; j++)
				{
					OutBuffer[(int)OutIndex1 + j] = (byte)(Buffer[(int)InIndex1 + j] ^ FVector[j]);
				}
				for (j = 0; j <= FBlockSize - (int)Blocks - 1; j++)
				{
					FVector[j] = FVector[j + (int)Blocks];
				}
				for (j = (uint)(FBlockSize - Blocks); j <= FBlockSize - 1; j++)
				{
					FVector[j] = OutBuffer[(int)OutIndex1 + j - FBlockSize + (int)Blocks];
				}
				FBytesLeft = FBytesLeft - (int)Blocks;
				OutIndex1 += Blocks;
				InIndex1 += Blocks;
				Size = Size - (int)Blocks;
				if (FBytesLeft == 0)
					FBytesLeft = FBlockSize;
			}

			Blocks = (uint)(Size / FBlockSize);
			SBUtils.__Global.SetLength(ref TmpVector, FBlockSize);
			for (i = 0; i < Blocks - 1 + 1; i++)
			{
				EncryptBlock(FVector, 0, ref TmpVector, 0);
				for (j = 0; j <= FBlockSize - 1; j++)
				{
					OutBuffer[OutIndex1 + j] = (byte)(TmpVector[j] ^ Buffer[InIndex1 + j]);
				}
				// For full blocks the whole ciphertext block becomes the next register value.
				SBUtils.__Global.Move(OutBuffer, (int)OutIndex1, FVector, 0, FBlockSize);
				OutIndex1 += (uint)FBlockSize;
				InIndex1 += (uint)FBlockSize;
			}

			Size = Size - (int)Blocks * FBlockSize;
			if (Size > 0)
			{
				// The partial-block case keeps the encrypted register in FVector itself, so the
				// shifting below can turn it into the mixed keystream and ciphertext form handled
				// at the start of the next call.
				EncryptBlock(FVector, 0, ref TmpVector, 0);
				SBUtils.__Global.Move(TmpVector, 0, FVector, 0, FBlockSize);
				Blocks = (uint)Size;
				for (j = 0; j <= Blocks - 1; j++)
				{
					OutBuffer[OutIndex1 + j] = (byte)(Buffer[InIndex1 + j] ^ FVector[j]);
				}
				for (j = 0; j <= FBlockSize - (int)Blocks - 1; j++)
				{
					FVector[j] = FVector[j + (int)Blocks];
				}
				for (j = (uint)(FBlockSize - Blocks); j <= FBlockSize - 1; j++)
				{
					FVector[j] = OutBuffer[OutIndex1 + j - FBlockSize + (int)Blocks];
				}
				FBytesLeft = FBytesLeft - (int)Blocks;
				if (FBytesLeft == 0)
					FBytesLeft = FBlockSize;
			}
		}
		else
			throw new EElSymmetricCryptoError("Unsupported operation");
	}

	/// <summary>
	/// Single-block forward transform; empty in this class and virtual, so the cipher itself comes
	/// from an override.
	/// </summary>
	protected virtual void EncryptBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex)
	{
	}

	/// <summary>
	/// Variable-length form used only for stream ciphers, where Size bytes are processed at once.
	/// </summary>
	protected virtual void EncryptBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex, int Size)
	{
	}

	/// <summary>
	/// Mirror of InternalEncrypt. CTR and CFB8 still call EncryptBlock, because both modes only
	/// ever run the forward transform to make keystream.
	/// </summary>
	protected virtual void InternalDecrypt(byte[] Buffer, int InIndex, ref byte[] OutBuffer, int OutIndex, int Size)
	{
		byte[] TmpVector = null;
		int j, k;
		int i;
		int Blocks;
		uint InIndex1 = (uint)InIndex;
		uint OutIndex1 = (uint)OutIndex;

		Blocks = Size / FBlockSize;
		if (FMode == TSBBuiltInSymmetricCryptoMode.cmECB)
		{
			for (i = 0; i <= Blocks - 1; i++)
			{
				DecryptBlock(Buffer, (int)InIndex1, ref OutBuffer, (int)OutIndex1);
				InIndex1 += (uint)FBlockSize;
				OutIndex1 += (uint)FBlockSize;
			}
		}
		else if (FMode == TSBBuiltInSymmetricCryptoMode.cmCBC)
		{
			if ((FVector == null ? 0 : FVector.Length) != FBlockSize)
				throw new EElSymmetricCryptoError("Invalid key material");
			SBUtils.__Global.SetLength(ref TmpVector, FBlockSize);
			// In CBC, each ciphertext block is XORed with the previous ciphertext after
			// decryption. The input block is saved to FVector before the output is written.
			for (i = 0; i <= Blocks - 1; i++)
			{
				DecryptBlock(Buffer, (int)InIndex1, ref TmpVector, 0);
				for (j = 0; j <= FBlockSize - 1; j++)
				{
					TmpVector[j] = (byte)(FVector[j] ^ TmpVector[j]);
				}
				SBUtils.__Global.Move(Buffer, (int)InIndex1, FVector, 0, FBlockSize);
				SBUtils.__Global.Move(TmpVector, 0, OutBuffer, (int)OutIndex1, FBlockSize);
				OutIndex1 += (uint)FBlockSize;
				InIndex1 += (uint)FBlockSize;
			}
		}
		else if (FMode == TSBBuiltInSymmetricCryptoMode.cmCTR)
		{
			if ((FVector == null ? 0 : FVector.Length) != FBlockSize)
				throw new EElSymmetricCryptoError("Invalid key material");
			if (FBytesLeft < FBlockSize)
			{
				// Leading CTR bytes reuse keystream left in FTail exactly as in encryption, since
				// CTR decryption is the same XOR.
				Blocks = (int)SBUtils.__Global.Min(FBytesLeft, Size);
				for (j = 0; j <= Blocks - 1; j++)
				{
					OutBuffer[(int)OutIndex1 + j] = (byte)(Buffer[(int)InIndex1 + j] ^ FTail[FBlockSize - FBytesLeft + j]);
				}
				FBytesLeft = FBytesLeft - Blocks;
				OutIndex1 += (uint)Blocks;
				InIndex1 += (uint)Blocks;
				Size = Size - Blocks;
				if (FBytesLeft == 0)
				{
					k = 0;
					for (j = FBlockSize - 1; j >= k; j--)
					{
						if (FVector[j] == 255)
							FVector[j] = 0;
						else
						{
							FVector[j] = (byte)(FVector[j] + 1);
							break;
						}
					}
					FBytesLeft = FBlockSize;
				}
			}
			SBUtils.__Global.SetLength(ref TmpVector, FBlockSize);
			Blocks = Size / FBlockSize;
			for (i = 0; i <= Blocks - 1; i++)
			{
				EncryptBlock(FVector, 0, ref TmpVector, 0);
				for (j = 0; j <= FBlockSize - 1; j++)
				{
					OutBuffer[OutIndex1 + j] = (byte)(TmpVector[j] ^ Buffer[(int)InIndex1 + j]);
				}
				OutIndex1 += (uint)FBlockSize;
				InIndex1 += (uint)FBlockSize;
				k = 0;
				for (j = FBlockSize - 1; j >= k; j--)
				{
					if (FVector[j] == 255)
						FVector[j] = 0;
					else
					{
						FVector[j] = (byte)(FVector[j] + 1);
						break;
					}
				}
			}

			Size = Size - Blocks * FBlockSize;
			if (Size > 0)
			{
				SBUtils.__Global.SetLength(ref FTail, FBlockSize);
				EncryptBlock(FVector, 0, ref FTail, 0);
				Blocks = Size;
				for (j = 0; j <= Blocks - 1; j++)
				{
					OutBuffer[OutIndex1 + j] = (byte)(Buffer[(int)InIndex1 + j] ^ FTail[FBlockSize - FBytesLeft + j]);
				}
				FBytesLeft = FBytesLeft - Blocks;
				if (FBytesLeft == 0)
				{
					k = 0;
					for (j = FBlockSize - 1; j >= k; j--)
					{
						if (FVector[j] == 255)
							FVector[j] = 0;
						else
						{
							FVector[j] = (byte)(FVector[j] + 1);
							break;
						}
					}
					FBytesLeft = FBlockSize;
				}
			}
		}
		else if (FMode == TSBBuiltInSymmetricCryptoMode.cmCFB8)
		{
			if ((FVector == null ? 0 : FVector.Length) != FBlockSize)
				throw new EElSymmetricCryptoError("Invalid key material");
			if (FBytesLeft < FBlockSize)
			{
				// CFB8 decryption feeds back Buffer, the ciphertext input, where encryption feeds
				// back OutBuffer; both append the same ciphertext bytes to the register.
				Blocks = (int)SBUtils.__Global.Min(FBytesLeft, Size);
				for (j = 0; j <= Blocks - 1; j++)
				{
					OutBuffer[(int)OutIndex1 + j] = (byte)(Buffer[(int)InIndex1 + j] ^ FVector[j]);
				}
				for (j = 0; j <= FBlockSize - Blocks - 1; j++)
				{
					FVector[j] = FVector[j + Blocks];
				}
				for (j = FBlockSize - Blocks; j <= FBlockSize - 1; j++)
				{
					FVector[j] = Buffer[(int)InIndex1 + j - FBlockSize + Blocks];
				}
				FBytesLeft = FBytesLeft - Blocks;
				OutIndex1 += (uint)Blocks;
				InIndex1 += (uint)Blocks;
				Size = Size - Blocks;
				if (FBytesLeft == 0)
					FBytesLeft = FBlockSize;
			}
			SBUtils.__Global.SetLength(ref TmpVector, FBlockSize);
			Blocks = Size / FBlockSize;
			for (i = 0; i <= Blocks - 1; i++)
			{
				EncryptBlock(FVector, 0, ref TmpVector, 0);
				for (j = 0; j <= FBlockSize - 1; j++)
				{
					OutBuffer[OutIndex1 + j] = (byte)(TmpVector[j] ^ Buffer[(int)InIndex1 + j]);
				}
				// The ciphertext input block becomes the next register value, matching the block
				// that encryption copies from its output.
				SBUtils.__Global.Move(Buffer, (int)InIndex1, FVector, 0, FBlockSize);
				OutIndex1 += (uint)FBlockSize;
				InIndex1 += (uint)FBlockSize;
			}
			Size = Size - Blocks * FBlockSize;
			if (Size > 0)
			{
				EncryptBlock(FVector, 0, ref TmpVector, 0);
				SBUtils.__Global.Move(TmpVector, 0, FVector, 0, FBlockSize);
				Blocks = Size;
				for (j = 0; j <= Blocks - 1; j++)
				{
					OutBuffer[OutIndex1 + j] = (byte)(Buffer[(int)InIndex1 + j] ^ FVector[j]);
				}
				for (j = 0; j <= FBlockSize - Blocks - 1; j++)
				{
					FVector[j] = FVector[j + Blocks];
				}
				for (j = FBlockSize - Blocks; j <= FBlockSize - 1; j++)
				{
					FVector[j] = Buffer[(int)InIndex1 + j - FBlockSize + Blocks];
				}
				FBytesLeft = FBytesLeft - Blocks;
				if (FBytesLeft == 0)
					FBytesLeft = FBlockSize;
			}
		}
		else
			throw new EElSymmetricCryptoError("Unsupported operation");
	}

	/// <summary>
	/// Single-block inverse transform; empty in this class and virtual. Only ECB and CBC reach it.
	/// </summary>
	protected virtual void DecryptBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex)
	{
	}

	protected virtual void DecryptBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex, int Size)
	{
	}

	/// <summary>
	/// Dispatches through the virtual GetMetaClass, so a type that overrides it gets its own
	/// answer; the static GetIsStreamCipher below always asks the base MetaClass.
	/// </summary>
	protected virtual bool GetNetIsStreamCipher()
	{
		return GetMetaClass().GetIsStreamCipher();
	}

	/// <summary>
	/// This and the OID overload throw in this class for every identifier, reporting it in the
	/// message.
	/// </summary>
	public TElBuiltInSymmetricCrypto(int AlgID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
	{
		throw new EElSymmetricCryptoError("Unsupported algorithm (" + AlgID + ")");
	}

	public TElBuiltInSymmetricCrypto(byte[] AlgOID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
	{
		throw new EElSymmetricCryptoError("Unsupported algorithm (" + SBStrUtils.__Global.OIDToStr(AlgOID) + ")");
	}

	/// <summary>
	/// IsStreamCipher is a virtual call reaching the runtime type's metaclass even during
	/// construction. Stream ciphers get block size 1 and mode cmDefault; block ciphers get block
	/// size 0 until SetKeyMaterial reads it from the IV.
	/// </summary>
	public TElBuiltInSymmetricCrypto(TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
	{
		if (IsStreamCipher)
		{
			FMode = TSBBuiltInSymmetricCryptoMode.cmDefault;
			FBlockSize = 1;
		}
		else
		{
			if (Mode == TSBBuiltInSymmetricCryptoMode.cmDefault)
				Mode = TSBBuiltInSymmetricCryptoMode.cmCBC;
			FMode = Mode;
			FBlockSize = 0;
		}
		FKeyMaterial = null;
		FOID = SBUtils.__Global.EmptyBuffer;
		FKeySize = 0;
	}

	/// <summary>
	/// Key material must be assigned before this runs, since its IV is read. It resets chaining to
	/// the IV, clears buffered input, and marks no pending keystream for CTR and CFB8.
	/// </summary>
	public virtual void InitializeEncryption()
	{
		SBUtils.__Global.SetLength(ref FVector, (FKeyMaterial.IV == null ? 0 : FKeyMaterial.IV.Length));
		if ((FVector == null ? 0 : FVector.Length) > 0)
			SBUtils.__Global.Move(FKeyMaterial.IV, 0, FVector, 0, (FVector == null ? 0 : FVector.Length));
		SBUtils.__Global.SetLength(ref FTail, 0);
		if (!IsStreamCipher && ((FMode == TSBBuiltInSymmetricCryptoMode.cmCTR) || (FMode == TSBBuiltInSymmetricCryptoMode.cmCFB8)))
			FBytesLeft = FBlockSize;
	}

	/// <summary>
	/// Same reset as InitializeEncryption, and also drops any held-back padded block from a
	/// previous decryption.
	/// </summary>
	public virtual void InitializeDecryption()
	{
		SBUtils.__Global.SetLength(ref FVector, (FKeyMaterial.IV == null ? 0 : FKeyMaterial.IV.Length));
		if ((FVector == null ? 0 : FVector.Length) > 0)
			SBUtils.__Global.Move(FKeyMaterial.IV, 0, FVector, 0, (FVector == null ? 0 : FVector.Length));

		if (!IsStreamCipher && ((FMode == TSBBuiltInSymmetricCryptoMode.cmCTR) || (FMode == TSBBuiltInSymmetricCryptoMode.cmCFB8)))
			FBytesLeft = FBlockSize;
		SBUtils.__Global.SetLength(ref FTail, 0);
		SBUtils.__Global.SetLength(ref FPadBytes, 0);
	}

	/// <summary>
	/// One-shot encryption. Passing OutSize 0 only returns the required size. Input is fed in 64
	/// KiB pieces with progress after each. Example: 100 bytes, CBC, PKCS5, block 16 needs 112. The
	/// updates write 96 and keep 4 in FTail; finalization pads those 4 into one block and writes 16
	/// more, and OutSize ends as 112.
	/// </summary>
	public void Encrypt(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
	{
		int BlockSize;
		int PartSize;
		int OutPartSize;
		int PrevInIndex;
		int PrevOutIndex;
		int TotalInSize;

		// Without padding, ECB and CBC can only encrypt whole blocks, so a ragged length is
		// rejected before any output is written.
		if (((!IsStreamCipher) && ((InSize % FBlockSize) != 0) && (FPadding == TSBBuiltInSymmetricCipherPadding.cpNone)) &&
            ((FMode == TSBBuiltInSymmetricCryptoMode.cmECB) || (FMode == TSBBuiltInSymmetricCryptoMode.cmCBC)))
		{
			throw new EElSymmetricCryptoError("Invalid symmetric cipher padding");
		}
		BlockSize = EstimatedOutputSize(InSize, true);
		if (OutSize == 0)
		{
			OutSize = BlockSize;
			return;
		}
		if (OutSize < BlockSize)
			throw new EElSymmetricCryptoError("Buffer too small");
		InitializeEncryption();
		PrevInIndex = InIndex;
		PrevOutIndex = OutIndex;
		TotalInSize = InSize;
		while (InSize > 0)
		{
			PartSize = (int)SBUtils.__Global.Min(65536, InSize);
			// Each piece may use all capacity still left; OutSize shrinks by what was written so
			// finalization gets the remainder.
			OutPartSize = OutSize;
			EncryptUpdate(InBuffer, PrevInIndex, PartSize, ref OutBuffer, PrevOutIndex, ref OutPartSize);
			PrevInIndex = PrevInIndex + PartSize;
			PrevOutIndex = PrevOutIndex + OutPartSize;
			InSize = InSize - PartSize;
			OutSize = OutSize - OutPartSize;
			if (!DoProgress(TotalInSize, TotalInSize - InSize))
				throw new EElSymmetricCryptoError("Interrupted by user");
		}
		FinalizeEncryption(ref OutBuffer, PrevOutIndex, ref OutSize);
		PrevOutIndex = PrevOutIndex + OutSize;
		OutSize = PrevOutIndex - OutIndex;
	}

	/// <summary>
	/// Encrypts from the stream's current position to its end through fixed 16384-byte buffers. The
	/// length is computed once up front and cast to int.
	/// </summary>
	public void Encrypt(Stream InStream, Stream OutStream)
	{
		int InSize;
		int PartSize;
		int OutPartSize;
		byte[] InBuffer = null;
		byte[] OutBuffer = null;
		SBUtils.__Global.SetLength(ref InBuffer, 16384);
		SBUtils.__Global.SetLength(ref OutBuffer, 16384);

		InSize = (int)(InStream.Length - InStream.Position);
		if (!IsStreamCipher && ((InSize % FBlockSize) != 0) && (FPadding == TSBBuiltInSymmetricCipherPadding.cpNone) &&
            ((FMode == TSBBuiltInSymmetricCryptoMode.cmECB) || (FMode == TSBBuiltInSymmetricCryptoMode.cmCBC)))
		{
			throw new EElSymmetricCryptoError("Invalid symmetric cipher padding");
		}
		InitializeEncryption();
		while (InSize > 0)
		{
			PartSize = InStream.Read(InBuffer, 0, (int)SBUtils.__Global.Min(16384, InSize));
			InSize = InSize - PartSize;
			OutPartSize = 16384;

			EncryptUpdate(InBuffer, 0, PartSize, ref OutBuffer, 0, ref OutPartSize);
			OutStream.Write(OutBuffer, 0, OutPartSize);
		}
		OutPartSize = 16384;
		FinalizeEncryption(ref OutBuffer, 0, ref OutPartSize);
		if (OutPartSize > 0)
			OutStream.Write(OutBuffer, 0, OutPartSize);
	}

	/// <summary>
	/// Encrypts as many whole blocks as the buffered tail plus new input allow and keeps the rest
	/// in FTail. A null buffer or OutSize 0 only reports that size. Example: block 16, tail 10, 40
	/// new bytes make 50, so 48 are written. Six bytes complete the tail block, two more blocks
	/// follow, and 2 bytes become the new tail.
	/// </summary>
	public void EncryptUpdate(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
	{
		int BlockSize;
		int TailSize, BytesLeft;

		uint InIndex1 = (uint)InIndex;
		uint OutIndex1 = (uint)OutIndex;

		// Stream ciphers, CFB8 and CTR produce exactly one output byte per input byte, so no tail
		// buffering applies.
		if (IsStreamCipher || (FMode == TSBBuiltInSymmetricCryptoMode.cmCFB8) || (FMode == TSBBuiltInSymmetricCryptoMode.cmCTR))
			BlockSize = InSize;
		else
		{
			BytesLeft = InSize + (FTail == null ? 0 : FTail.Length);
			BlockSize = BytesLeft - (BytesLeft % FBlockSize);
		}
		if ((OutBuffer == null) || (OutSize == 0)) // Only Size estimation
		{
			OutSize = BlockSize;
			return;
		}
		if (OutSize < BlockSize)
			throw new EElSymmetricCryptoError("Buffer too small");

		if (IsStreamCipher)
		{
			EncryptBlock(InBuffer, InIndex, ref OutBuffer, OutIndex, InSize);
			OutSize = InSize;
			return;
		}
		if ((FMode == TSBBuiltInSymmetricCryptoMode.cmCFB8) || (FMode == TSBBuiltInSymmetricCryptoMode.cmCTR))
		{
			InternalEncrypt(InBuffer, InIndex, ref OutBuffer, OutIndex, InSize);
			OutSize = InSize;
			return;
		}

		int k;
		int Blocks;
		TailSize = FTail == null ? 0 : FTail.Length;
		// Not enough for a block yet: the input is only appended to FTail and nothing is written.
		if ((InSize + TailSize) < FBlockSize)
		{
			SBUtils.__Global.SetLength(ref FTail, TailSize + InSize);
			SBUtils.__Global.Move(InBuffer, (int)InIndex1, FTail, TailSize, InSize);
			Blocks = 0;
		}
		else if (TailSize > 0)
		{
			SBUtils.__Global.SetLength(ref FTail, FBlockSize);
			k = FBlockSize - TailSize;
			SBUtils.__Global.Move(InBuffer, (int)InIndex1, FTail, TailSize, k);
			InternalEncrypt(FTail, 0, ref OutBuffer, (int)OutIndex1, FBlockSize);
			InIndex1 += (uint)k;
			OutIndex1 += (uint)FBlockSize;
			Blocks = (InSize - k) / FBlockSize;
			// Leftover bytes after the whole blocks are copied from the end of this input into
			// FTail before the blocks are encrypted.
			SBUtils.__Global.SetLength(ref FTail, (InSize - k) % FBlockSize);
			if ((FTail == null ? 0 : FTail.Length) > 0)
				SBUtils.__Global.Move(InBuffer, (int)InIndex1 + Blocks * FBlockSize, FTail, 0, (FTail == null ? 0 : FTail.Length));
		}
		else
		{
			Blocks = BlockSize / FBlockSize;
			SBUtils.__Global.SetLength(ref FTail, InSize % FBlockSize);
			if ((FTail == null ? 0 : FTail.Length) > 0)
				SBUtils.__Global.Move(InBuffer, (int)InIndex1 + Blocks * FBlockSize, FTail, 0, (FTail == null ? 0 : FTail.Length));
		}

		if (Blocks > 0)
			InternalEncrypt(InBuffer, (int)InIndex1, ref OutBuffer, (int)OutIndex1, Blocks * FBlockSize);
		OutSize = BlockSize;
	}

	/// <summary>
	/// Emits what remains at the end of a block-mode run. CTR, CFB8 and stream ciphers have nothing
	/// buffered to emit. With PKCS5 a null buffer only reports one block as the size.
	/// </summary>
	public virtual void FinalizeEncryption(ref byte[] OutBuffer, int OutIndex, ref int OutSize)
	{
		byte[] TmpVector = SBUtils.__Global.EmptyArray();

		if (IsStreamCipher)
		{
			OutSize = 0;
			return;
		}
		if ((FMode == TSBBuiltInSymmetricCryptoMode.cmCTR) || (FMode == TSBBuiltInSymmetricCryptoMode.cmCFB8))
		{
			SBUtils.__Global.SetLength(ref FTail, 0);
			OutSize = 0;
			return;
		}

		if (FPadding == TSBBuiltInSymmetricCipherPadding.cpPKCS5)
		{
			if (OutBuffer == null)
			{
				OutSize = BlockSize;
				return;
			}
			TmpVector = AddPadding(FTail, 0, (FTail == null ? 0 : FTail.Length));
			// FTail is emptied before the padded block goes through EncryptUpdate, so that call
			// sees exactly one full block and writes it.
			SBUtils.__Global.SetLength(ref FTail, 0);
			EncryptUpdate(TmpVector, 0, (TmpVector == null ? 0 : TmpVector.Length), ref OutBuffer, OutIndex, ref OutSize);
		}
		else
		{
			// Without padding, any leftover partial block cannot be encrypted and is rejected.
			if ((FTail == null ? 0 : FTail.Length) == 0)
				OutSize = 0;
			else
				throw new EElSymmetricCryptoError("Invalid symmetric cipher padding");
		}
	}

	/// <summary>
	/// One-shot decryption. ECB and CBC input must be whole blocks; OutSize 0 only returns the
	/// estimate. DecryptUpdate holds back the last block when padding is on, and finalization
	/// writes it after the update output. Example: 48 bytes with PKCS5 whose last byte is 4 give 32
	/// plus 12, so OutSize is 44.
	/// </summary>
	public void Decrypt(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
	{
		int BlockSize;
		if (((!IsStreamCipher) && ((InSize % FBlockSize) != 0)) && ((FMode == TSBBuiltInSymmetricCryptoMode.cmECB) || (FMode == TSBBuiltInSymmetricCryptoMode.cmCBC)))
			throw new EElSymmetricCryptoError("Invalid input block size");
		BlockSize = EstimatedOutputSize(InSize, false);
		if (OutSize == 0)
		{
			OutSize = BlockSize;
			return;
		}
		if (OutSize < BlockSize)
			throw new EElSymmetricCryptoError("Buffer too small");
		InitializeDecryption();
		int Tmp = OutSize;
		DecryptUpdate(InBuffer, InIndex, InSize, ref OutBuffer, OutIndex, ref Tmp);
		// Finalization receives only the capacity left after the update output, and its byte count
		// is added back afterwards.
		OutSize = OutSize - Tmp;
		FinalizeDecryption(ref OutBuffer, OutIndex + Tmp, ref OutSize);
		OutSize = OutSize + Tmp;
	}

	/// <summary>
	/// Decrypts InCount bytes, or the rest of the stream when InCount is 0, with progress before,
	/// during and after.
	/// </summary>
	public void Decrypt(Stream InStream, Stream OutStream, int InCount = 0)
	{
		int InSize;
		int InPos = 0;
		int PartSize;
		int OutPartSize;
		byte[] InBuffer = null;
		byte[] OutBuffer = null;
		SBUtils.__Global.SetLength(ref InBuffer, 16384);
		SBUtils.__Global.SetLength(ref OutBuffer, 16384);

		InPos = 0;

		if (InCount == 0)
			InSize = (int)(InStream.Length - InStream.Position);
		else
			InSize = (int)SBUtils.__Global.Min(InCount, InStream.Length - InStream.Position);
		if (((!IsStreamCipher) && ((InSize % FBlockSize) != 0)) && ((FMode == TSBBuiltInSymmetricCryptoMode.cmECB) || (FMode == TSBBuiltInSymmetricCryptoMode.cmCBC)))
			throw new EElSymmetricCryptoError("Invalid symmetric cipher padding");
		InitializeDecryption();
		if (!DoProgress(InSize + InPos, InPos))
			throw new EElSymmetricCryptoError("Interrupted by user");
		while (InSize > 0)
		{
			PartSize = InStream.Read(InBuffer, 0, (int)SBUtils.__Global.Min(16384, InSize));
			InSize = InSize - PartSize;
			OutPartSize = 16384;
			DecryptUpdate(InBuffer, 0, PartSize, ref OutBuffer, 0, ref OutPartSize);
			OutStream.Write(OutBuffer, 0, OutPartSize);
			InPos = InPos + PartSize;
			if (!DoProgress(InSize + InPos, InPos))
				throw new EElSymmetricCryptoError("Interrupted by user");
		}
		OutPartSize = 16384;
		FinalizeDecryption(ref OutBuffer, 0, ref OutPartSize);
		if (OutPartSize > 0)
			OutStream.Write(OutBuffer, 0, OutPartSize);
		if (!DoProgress(InPos, InPos))
			throw new EElSymmetricCryptoError("Interrupted by user");
	}

	/// <summary>
	/// Decrypts whole blocks from the tail plus new input, with the same tail buffering as
	/// EncryptUpdate. With padding the newest decrypted block stays in FPadBytes and the previous
	/// held block is written out first, so finalization can strip padding from the true last block.
	/// Example, block 16: a first call with 32 bytes writes 16 and holds one; a second call with 16
	/// writes the held block and holds the new one.
	/// </summary>
	public void DecryptUpdate(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
	{
		int BlockSize;
		int TailSize, BytesLeft;
		if (IsStreamCipher)
			BlockSize = InSize;
		else
		if ((FMode == TSBBuiltInSymmetricCryptoMode.cmCFB8) || (FMode == TSBBuiltInSymmetricCryptoMode.cmCTR))
			BlockSize = InSize;
		else
		{
			BytesLeft = InSize + (FTail == null ? 0 : FTail.Length);
			BlockSize = BytesLeft - (BytesLeft % FBlockSize);
		}
		// OutSize 0 only reports the size; unlike EncryptUpdate, a null OutBuffer with a nonzero
		// OutSize is not treated as a query.
		if (OutSize == 0)
		{
			OutSize = BlockSize;
			return;
		}
		if (OutSize < BlockSize)
			throw new EElSymmetricCryptoError("Buffer too small");
		if (IsStreamCipher)
		{
			DecryptBlock(InBuffer, InIndex, ref OutBuffer, OutIndex, InSize);
			OutSize = InSize;
			return;
		}
		if ((FMode == TSBBuiltInSymmetricCryptoMode.cmCFB8) || (FMode == TSBBuiltInSymmetricCryptoMode.cmCTR))
		{
			InternalDecrypt(InBuffer, InIndex, ref OutBuffer, OutIndex, InSize);
			OutSize = InSize;
			return;
		}

		TailSize = FTail == null ? 0 : FTail.Length;
		uint InIndex1, OutIndex1;
		InIndex1 = (uint)InIndex;
		OutIndex1 = (uint)OutIndex;
		int BytesWritten = 0;
		if ((InSize + TailSize) < FBlockSize)
		{
			SBUtils.__Global.SetLength(ref FTail, TailSize + InSize);
			SBUtils.__Global.Move(InBuffer, (int)InIndex1, FTail, TailSize, InSize);
			BlockSize = 0;
		}
		else if (TailSize > 0)
		{
			int k;
			SBUtils.__Global.SetLength(ref FTail, FBlockSize);
			k = FBlockSize - TailSize;
			SBUtils.__Global.Move(InBuffer, (int)InIndex1, FTail, TailSize, k);
			if (FPadding != TSBBuiltInSymmetricCipherPadding.cpNone)
			{
				// A block held from an earlier call is flushed before the completed tail block
				// replaces it.
				if ((FPadBytes == null ? 0 : FPadBytes.Length) > 0)
				{
					SBUtils.__Global.Move(FPadBytes, 0, OutBuffer, (int)OutIndex1, FBlockSize);
					BytesWritten += FBlockSize;
				}
				else
					SBUtils.__Global.SetLength(ref FPadBytes, FBlockSize);
				InternalDecrypt(FTail, 0, ref FPadBytes, 0, FBlockSize);
			}
			else
			{
				InternalDecrypt(FTail, 0, ref OutBuffer, (int)OutIndex1, FBlockSize);
				BytesWritten += FBlockSize;
			}
			InIndex1 += (uint)k;
			OutIndex1 += (uint)BytesWritten;
			BlockSize = (InSize - k) / FBlockSize;
			SBUtils.__Global.SetLength(ref FTail, (InSize - k) % FBlockSize);
			if ((FTail == null ? 0 : FTail.Length) > 0)
				SBUtils.__Global.Move(InBuffer, (int)InIndex1 + BlockSize * FBlockSize, FTail, 0, (FTail == null ? 0 : FTail.Length));
		}
		else
		{
			InIndex1 = (uint)InIndex;
			OutIndex1 = (uint)OutIndex;
			BlockSize = (int)(BlockSize / FBlockSize);
			SBUtils.__Global.SetLength(ref FTail, InSize % FBlockSize);
			if ((FTail == null ? 0 : FTail.Length) > 0)
				SBUtils.__Global.Move(InBuffer, (int)InIndex1 + BlockSize * FBlockSize, FTail, 0, (FTail == null ? 0 : FTail.Length));
		}
		if (BlockSize > 0)
		{
			if (FPadding != TSBBuiltInSymmetricCipherPadding.cpNone)
			{
				if ((FPadBytes == null ? 0 : FPadBytes.Length) > 0)
				{
					SBUtils.__Global.Move(FPadBytes, 0, OutBuffer, (int)OutIndex1, FBlockSize);
					OutIndex1 += (uint)FBlockSize;
					BytesWritten += FBlockSize;
				}
				else
					SBUtils.__Global.SetLength(ref FPadBytes, FBlockSize);
				// All blocks but the last go straight to the output; the last one replaces the
				// held block.
				if (BlockSize > 1)
				{
					InternalDecrypt(InBuffer, (int)InIndex1, ref OutBuffer, (int)OutIndex1, (BlockSize - 1) * FBlockSize);
					InIndex1 += (uint)((BlockSize - 1) * FBlockSize);
					BytesWritten += (BlockSize - 1) * FBlockSize;
				}
				InternalDecrypt(InBuffer, (int)InIndex1, ref FPadBytes, 0, FBlockSize);
			}
			else
			{
				InternalDecrypt(InBuffer, (int)InIndex1, ref OutBuffer, (int)OutIndex1, (int)(BlockSize * FBlockSize));
				BytesWritten += (int)(BlockSize * FBlockSize);
			}
		}
		OutSize = BytesWritten;
	}

	/// <summary>
	/// Writes what remains after the updates. A leftover partial block is an error with padding,
	/// ECB or CBC. Otherwise, without padding, the tail is zero-extended to a full block,
	/// decrypted, and cut back to its own length. With padding, the held block is checked and
	/// written without its pad bytes; OutSize 0 only reports the count.
	/// </summary>
	public virtual void FinalizeDecryption(ref byte[] OutBuffer, int OutIndex, ref int OutSize)
	{
		int BytesSkipped;
		byte[] TempBytes = null;

		if (IsStreamCipher)
		{
			OutSize = 0;
			return;
		}
		if ((FMode == TSBBuiltInSymmetricCryptoMode.cmCTR) || (FMode == TSBBuiltInSymmetricCryptoMode.cmCFB8))
		{
			SBUtils.__Global.SetLength(ref FTail, 0);
			OutSize = 0;
			return;
		}

		if (((FTail == null ? 0 : FTail.Length) > 0) && ((FPadding != TSBBuiltInSymmetricCipherPadding.cpNone) ||
            (FMode == TSBBuiltInSymmetricCryptoMode.cmCBC) || (FMode == TSBBuiltInSymmetricCryptoMode.cmECB)))
		{
			throw new EElSymmetricCryptoError("Invalid symmetric cipher padding");
		}

		if (FPadding == TSBBuiltInSymmetricCipherPadding.cpNone)
		{
			if ((FTail == null ? 0 : FTail.Length) > 0)
			{
				if (OutSize == 0)
				{
					OutSize = (FTail == null ? 0 : FTail.Length);
					return;
				}
				if (OutSize < (FTail == null ? 0 : FTail.Length))
					throw new EElSymmetricCryptoError("Buffer too small");
				OutSize = (FTail == null ? 0 : FTail.Length);
				SBUtils.__Global.SetLength(ref FTail, FBlockSize);
				SBUtils.__Global.SetLength(ref TempBytes, FBlockSize);
				InternalDecrypt(FTail, 0, ref TempBytes, 0, FBlockSize);
				SBUtils.__Global.Move(TempBytes, 0, OutBuffer, OutIndex, OutSize);
			}
		}
		else
		{
			if ((FPadBytes == null ? 0 : FPadBytes.Length) > 0)
			{
				if (FPadding == TSBBuiltInSymmetricCipherPadding.cpNone)
					BytesSkipped = FBlockSize;
				else
				if (FPadding == TSBBuiltInSymmetricCipherPadding.cpPKCS5)
				{
					if (!IsPKCS5PaddingValid(FPadBytes, FBlockSize))
						throw new EElSymmetricCryptoError("Invalid symmetric cipher padding");
					// Keeps the block minus its pad count: block 16 ending in 4 writes 12 bytes.
					BytesSkipped = FBlockSize - FPadBytes[FBlockSize - 1];
				}
				else
					throw new EElSymmetricCryptoError("Internal exception");
				if (((BytesSkipped < 0) || (BytesSkipped > FBlockSize)))
					throw new EElSymmetricCryptoError("Invalid symmetric cipher padding");
				if (OutSize == 0)
				{
					OutSize = BytesSkipped;
					return;
				}
				if (OutSize < BytesSkipped)
					throw new EElSymmetricCryptoError("Buffer too small");
				OutSize = BytesSkipped;
				SBUtils.__Global.Move(FPadBytes, 0, OutBuffer, OutIndex, BytesSkipped);
				// The held block is cleared after it is written, so a repeated finalization writes
				// nothing.
				SBUtils.__Global.SetLength(ref FPadBytes, 0);
			}
			else
				OutSize = 0;
		}
	}

	/// <summary>
	/// Metaclass for this type; the static helpers below go to the base instance rather than
	/// through this virtual method.
	/// </summary>
	public virtual MetaClass GetMetaClass() { return MetaClass.instance; }
	protected static void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen) { TElBuiltInSymmetricCrypto.MetaClass.instance.GetDefaultKeyAndBlockLengths(OID, ref KeyLen, ref BlockLen); }
	protected static void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen) { TElBuiltInSymmetricCrypto.MetaClass.instance.GetDefaultKeyAndBlockLengths(AlgID, ref KeyLen, ref BlockLen); }
	protected static bool GetIsStreamCipher() { return TElBuiltInSymmetricCrypto.MetaClass.instance.GetIsStreamCipher(); }
	protected static bool IsAlgorithmSupported(byte[] AlgOID) { return TElBuiltInSymmetricCrypto.MetaClass.instance.IsAlgorithmSupported(AlgOID); }
	protected static bool IsAlgorithmSupported(int AlgID) { return TElBuiltInSymmetricCrypto.MetaClass.instance.IsAlgorithmSupported(AlgID); }

	[StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class MetaClass  {
		/// <summary>
		/// Single shared instance returned by Instance and used by the static helpers.
		/// </summary>
		internal static readonly MetaClass instance = new MetaClass();

		protected internal MetaClass()  {
		}

		public static MetaClass Instance { get { return instance; } }
		public virtual System.Type ActualType { get { return typeof(TElBuiltInSymmetricCrypto); } }
		/// <summary>
		/// Creates the base type; the AlgID and OID overloads reach constructors that throw in this
		/// class.
		/// </summary>
		public virtual object @new(TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) { return new TElBuiltInSymmetricCrypto(Mode); }
		public virtual object @new(byte[] AlgOID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) { return new TElBuiltInSymmetricCrypto(AlgOID, Mode); }
		public virtual object @new(int AlgID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) { return new TElBuiltInSymmetricCrypto(AlgID, Mode); }

		protected internal virtual void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
		{
			KeyLen = 0;
			BlockLen = 0;
		}

		protected internal virtual void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
		{
			KeyLen = 0;
			BlockLen = 0;
		}

		protected internal virtual bool GetIsStreamCipher()
		{
			return false;
		}

		protected internal virtual bool IsAlgorithmSupported(byte[] AlgOID)
		{
			return false;
		}

		protected internal virtual bool IsAlgorithmSupported(int AlgID)
		{
			return false;
		}
	}

	/// <summary>
	/// Assigning key material runs SetKeyMaterial's checks and may change BlockSize and KeySize; it
	/// does not reset chaining until the next Initialize call.
	/// </summary>
	public ElSBCryptoProv.TElCustomCryptoKey KeyMaterial { get { return FKeyMaterial; } set { SetKeyMaterial(value); } }
	public TSBBuiltInSymmetricCryptoMode Mode { get { return FMode; } }
	public int BlockSize { get { return FBlockSize; } }
	public int KeySize { get { return FKeySize; } }
	/// <summary>
	/// Padding is read by every Encrypt and Decrypt call, so it should be set before initialization
	/// and kept until finalization.
	/// </summary>
	public TSBBuiltInSymmetricCipherPadding Padding { get { return FPadding; } set { FPadding = value; } }
	public bool IsStreamCipher { get { return GetNetIsStreamCipher(); } }
	/// <summary>
	/// Handlers are combined into one multicast delegate, so each handler's flag value is passed on
	/// through the ref parameter to the next.
	/// </summary>
	public event SBUtils.TSBProgressEvent OnProgress { add { FOnProgress = (TSBProgressEvent)System.Delegate.Combine(FOnProgress, value); } remove { FOnProgress = (TSBProgressEvent)System.Delegate.Remove(FOnProgress, value); } }

}
}
