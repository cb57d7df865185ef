/*
 * Encrypts and decrypts the parts of an OpenDocument 1.0 package with a password. Each part is
 * deflated and then enciphered, and decryption reverses those steps. The key is built in three
 * steps: the password's UTF-8 bytes are hashed into a start key, the start key is stretched with
 * PBKDF2-HMAC-SHA1 over a per-entry salt, and the result is used with the IV stored in the
 * manifest entry. A checksum over the compressed plaintext (all of it, or only its first 1024
 * bytes) is written on encryption and compared on decryption. LoadFromManifest must run before
 * IsPasswordValid, because it records the package and picks the entry that the password test
 * decrypts.
 */
using System;
using System.ComponentModel;
using SBOfficeCommon;
using SBOfficeXMLCore;
using SBOfficePackage;
using SBOffice;
using SBSymmetricCrypto;
using SBZlib;
using SBRandom;
using SBHashFunction;

namespace SBOfficeSecurity
{
	/// <summary>
	/// Security handler for OpenDocument encryption; the algorithm, digest and password settings
	/// are validated by setters, while per-entry salt, IV and checksum live in each manifest
	/// entry's EncryptionData.
	/// </summary>
	[ToolboxItem(true)]
	public class TElOpenOfficeEncryptionHandler : TElOpenOfficeCustomEncryptionHandler
	{
		/// <summary>
		/// Algorithm identifiers accepted by the setters and compared against the values parsed
		/// from manifest strings; AlgorithmUnknown marks a handler whose manifest gave no encrypted
		/// entry.
		/// </summary>
		private const int EncryptionAES128 = 28677;
		private const int EncryptionAES192 = 28678;
		private const int EncryptionAES256 = 28679;
		private const int EncryptionBlowfish = 28688;
		private const int DigestSHA1 = 28929;
		private const int DigestSHA256 = 28932;
		private const int MacHMACSHA1 = 29441;
		private const int AlgorithmUnknown = 32767;

		/// <summary>
		/// Error codes passed to EElOfficeSecurityError together with the matching message.
		/// </summary>
		private const int ErrorUnsupportedAlgorithm = 733441;
		private const int ErrorUnsupportedHashAlgorithm = 733442;
		private const int ErrorInvalidChecksum = 733456;
		private const int ErrorInvalidFileEntrySize = 733457;
		private const int ErrorPasswordTooShort = 733466;
		private const int ErrorPasswordTooLong = 733467;
		private const int ErrorFileEntryNotEncrypted = 733469;
		
		/// <summary>
		/// Package set by LoadFromManifest; IsPasswordValid opens and closes the test entry's
		/// stream through it.
		/// </summary>
		private TElOpenOfficePackage FPackage;
		/// <summary>
		/// Encrypted entry chosen by LoadFromManifest as the one to trial-decrypt when checking the
		/// password.
		/// </summary>
		private TElOpenOfficeXMLManifestFileEntry FFileEntryToCheck;
		
		private int FEncryptionAlgorithm;
		private int FChecksumAlgorithm;
		private int FStartKeyGenerationAlgorithm;
		private string FPassword;
		/// <summary>
		/// Cached outcome of IsPasswordValid; FPasswordChecked says whether it is current, and
		/// SetPassword clears both.
		/// </summary>
		private bool FPasswordValid;
		private bool FPasswordChecked;
		
		/// <summary>
		/// Fills an entry's EncryptionData for a fresh encryption from the handler's current
		/// algorithm settings. Key size is 16 bytes for AES128 and Blowfish, 24 for AES192 and 32
		/// for AES256. The IV is 8 random bytes for Blowfish and 16 otherwise, and the salt is 16
		/// random bytes.
		/// </summary>
		private void GenerateEncryptionData(TElOpenOfficeXMLManifestFileEntry FileEntry)
		{
			byte[] vInitVector = null;
			try 
			{
				FileEntry.EncryptionData.Algorithm.AlgorithmName = __Global.OpenOfficeEncryptionAlgorithmToString(FEncryptionAlgorithm);
				int vKeySize;
				if (FEncryptionAlgorithm == EncryptionAES192)
				{
					vKeySize = 24;
				}
				else if (FEncryptionAlgorithm == EncryptionAES256)
				{
					vKeySize = 32;
				}
				else
				{
					vKeySize = 16;
				}
				int vIVLen;
				if (FEncryptionAlgorithm == EncryptionBlowfish)
				{
					vIVLen = 8;
				}
				else
				{
					vIVLen = 16;
				}
				SBUtils.__Global.SetLength(ref vInitVector, vIVLen);
				SBRandom.__Global.SBRndGenerate(ref vInitVector, vInitVector.Length);
				FileEntry.EncryptionData.Algorithm.IV = vInitVector;
				FileEntry.EncryptionData.StartKeyGeneration.StartKeyGenerationName = __Global.OpenOfficeDigestAlgorithmToString(FStartKeyGenerationAlgorithm);
				// The start-key size matches the digest length: 20 bytes for SHA-1, 32 otherwise.
				if (FStartKeyGenerationAlgorithm == DigestSHA1)
				{
					FileEntry.EncryptionData.StartKeyGeneration.KeySize = 20;
				}
				else
				{
					FileEntry.EncryptionData.StartKeyGeneration.KeySize = 32;
				}
				FileEntry.EncryptionData.KeyDerivation.KeyDerivationName = "PBKDF2";
				FileEntry.EncryptionData.KeyDerivation.IterationCount = 1024;
				FileEntry.EncryptionData.KeyDerivation.KeySize = vKeySize;
				// Clearing the local first makes SetLength give the salt its own array rather than
				// resizing the one just assigned as IV.
				vInitVector = null;
				SBUtils.__Global.SetLength(ref vInitVector, 16);
				SBRandom.__Global.SBRndGenerate(ref vInitVector, vInitVector.Length);
				FileEntry.EncryptionData.KeyDerivation.Salt = vInitVector;
				FileEntry.EncryptionData.ChecksumType = __Global.OpenOfficeChecksumAlgorithmToString(FChecksumAlgorithm, true);
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref vInitVector);
			}
		}
		
		/// <summary>
		/// Derives the cipher key with PBKDF2: for block i, U1 = HMAC-SHA1(startKey, salt || i as
		/// 4-byte big-endian), each later U is the HMAC of the previous one, and the XOR of all U
		/// values forms that block. Each block yields 20 bytes. For example, a 16-byte key takes
		/// one block and keeps its first 16 bytes, while a 32-byte key takes 20 bytes from block 1
		/// and 12 from block 2.
		/// </summary>
		private byte[] GenerateEncryptionKey(TElOpenOfficeXMLManifestFileEntry FileEntry)
		{
			byte[] result = null;
			byte[] vStartKey = null;
			byte[] vCounter = null;
			byte[] vCurHash = null;
			try 
			{
				vStartKey = GenerateEncryptionStartKey(FileEntry);
				SBUtils.__Global.SetLength(ref result, FileEntry.EncryptionData.KeyDerivation.KeySize);
				int vCurPtr = 0;
				uint vBlockNo = 1;
				while (vCurPtr < result.Length)
				{
					int vSaltLen = FileEntry.EncryptionData.KeyDerivation.Salt.Length;
					SBUtils.__Global.SetLength(ref vCounter, vSaltLen + 4);
					SBUtils.__Global.SBMove(FileEntry.EncryptionData.KeyDerivation.Salt, 0, vCounter, 0, vSaltLen);
					// Appends the block number after the salt, so vCounter holds salt plus 4
					// bytes.
					SBUtils.__Global.GetByteArrayFromDWordBE(vBlockNo, vCounter, vSaltLen);
					TElHMACKeyMaterial vKeyMaterial = new TElHMACKeyMaterial((SBCryptoProv.TElCustomCryptoProvider)null);
					try 
					{
						vKeyMaterial.Key =  vStartKey;
						TElHashFunction vHashObject = new TElHashFunction(MacHMACSHA1, vKeyMaterial, FCryptoProviderManager);
						try 
						{
							vHashObject.Update(vCounter);
							vCounter = vHashObject.Finish();
							// vCurHash accumulates the XOR while vCounter is overwritten with each
							// new U value.
							vCurHash =  SBUtils.__Global.CloneArray(vCounter);
							// Runs IterationCount - 1 more rounds, so an IterationCount of 1024
							// computes 1024 HMACs per block.
							for (int i = 1, stop_ = FileEntry.EncryptionData.KeyDerivation.IterationCount - 1; i <= stop_; i++)
							{
								vHashObject.Reset();
								vHashObject.Update(vCounter);
								vCounter = vHashObject.Finish();
								for (int j = 0; j < vCounter.Length; j++)
								{
									vCurHash[j] ^=  vCounter[j];
								}
							}
						}
						finally
						{
							object __temp_obj12 = vHashObject;
							SBUtils.__Global.FreeAndNil(ref __temp_obj12);
							vHashObject = (TElHashFunction)__temp_obj12;
						}
					}
					finally
					{
						object __temp_obj13 = vKeyMaterial;
						SBUtils.__Global.FreeAndNil(ref __temp_obj13);
						vKeyMaterial = (TElHMACKeyMaterial)__temp_obj13;
					}
					// Copies at most 20 bytes so the last block does not write past the key
					// length.
					SBUtils.__Global.SBMove(vCurHash, 0, result, vCurPtr, (int)SBUtils.__Global.Min(result.Length - vCurPtr, 20));
					vCurPtr += 20;
					vBlockNo++;
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref vCurHash);
				SBUtils.__Global.ReleaseArray(ref vStartKey);
				SBUtils.__Global.ReleaseArray(ref vCounter);
			}
			return result;
		}
		
		/// <summary>
		/// Builds the PBKDF2 password input from the UTF-8 password. When the entry names a
		/// start-key digest, the password is hashed with it and resized to
		/// StartKeyGeneration.KeySize if that size is positive; with no digest name, the raw UTF-8
		/// bytes are used.
		/// </summary>
		private byte[] GenerateEncryptionStartKey(TElOpenOfficeXMLManifestFileEntry FileEntry)
		{
			byte[] result = SBStrUtils.__Global.StrToUTF8(FPassword);
			if (FileEntry.EncryptionData.StartKeyGeneration.StartKeyGenerationName != null && FileEntry.EncryptionData.StartKeyGeneration.StartKeyGenerationName.Length > 0)
			{
				int vDigest = __Global.OpenOfficeDigestStringToAlgorithm(FileEntry.EncryptionData.StartKeyGeneration.StartKeyGenerationName);
				TElHashFunction vHashObj = new TElHashFunction(vDigest, (SBCryptoProv.TElCPParameters)null, FCryptoProviderManager);
				try 
				{
					vHashObj.Update(result);
					result = vHashObj.Finish();
				}
				finally
				{
					object __temp_obj14 = vHashObj;
					SBUtils.__Global.FreeAndNil(ref __temp_obj14);
					vHashObj = (TElHashFunction)__temp_obj14;
				}
				if (FileEntry.EncryptionData.StartKeyGeneration.KeySize > 0)
				{
					SBUtils.__Global.SetLength(ref result, FileEntry.EncryptionData.StartKeyGeneration.KeySize);
				}
			}
			return result;
		}
		
		/// <summary>
		/// Creates the cipher named in the entry: Blowfish runs in CFB8 with no padding, and the
		/// AES variants run in CBC with PKCS#5 padding. The caller owns and frees the returned
		/// object; only the factory is freed here.
		/// </summary>
		private TElSymmetricCrypto GetSymmetricCrypto(TElOpenOfficeXMLManifestFileEntry FileEntry)
		{
			TElSymmetricCrypto result;
			TElSymmetricCryptoFactory vCryptoFactory = new TElSymmetricCryptoFactory();
			try 
			{
				vCryptoFactory.CryptoProviderManager = FCryptoProviderManager;
				int vEncryptionAlg = __Global.OpenOfficeEncryptionStringToAlgorithm(FileEntry.EncryptionData.Algorithm.AlgorithmName);
				if (vEncryptionAlg == EncryptionBlowfish)
				{
					result = vCryptoFactory.CreateInstance(vEncryptionAlg, SBSymmetricCrypto.TSBSymmetricCryptoMode.cmCFB8);
					result.Padding = SBSymmetricCrypto.TSBSymmetricCipherPadding.cpNone;
				}
				else
				{
					result = vCryptoFactory.CreateInstance(vEncryptionAlg, SBSymmetricCrypto.TSBSymmetricCryptoMode.cmCBC);
					result.Padding = SBSymmetricCrypto.TSBSymmetricCipherPadding.cpPKCS5;
				}
			}
			finally
			{
				object __temp_obj15 = vCryptoFactory;
				SBUtils.__Global.FreeAndNil(ref __temp_obj15);
				vCryptoFactory = (TElSymmetricCryptoFactory)__temp_obj15;
			}
			return result;
		}
		
		/// <summary>
		/// Zlib output callback that writes inflated bytes to the stream passed as Param, and
		/// returns false when no stream was given.
		/// </summary>
		private bool HandleZlibOutput(byte[] Buffer, int Size, object Param)
		{
			bool result;
			if (Param != null)
			{
				(Param as System.IO.Stream).Write(Buffer, 0, Size);
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}
		
		/// <summary>
		/// Accepts only SHA-1 or SHA-256; setting the current value again is a no-op even if that
		/// value would otherwise be rejected.
		/// </summary>
		private void SetChecksumAlgorithm(int Value)
		{
			if (Value == FChecksumAlgorithm)
				return;
			if (Value != DigestSHA1 && Value != DigestSHA256)
			{
				throw new EElOfficeSecurityError(ErrorUnsupportedHashAlgorithm, "Unsupported hash algorithm ({0})", Value);
			}
			FChecksumAlgorithm = Value;
		}
		
		/// <summary>
		/// Accepts only Blowfish or the three AES sizes, and throws for any other identifier.
		/// </summary>
		private void SetEncryptionAlgorithm(int Value)
		{
			if (Value == FEncryptionAlgorithm)
				return;
			if (Value != EncryptionBlowfish && Value != EncryptionAES128 && 
				Value != EncryptionAES192 && Value != EncryptionAES256)
			{
				throw new EElOfficeSecurityError(ErrorUnsupportedAlgorithm, "Unsupported algorithm ({0})", Value);
			}
			FEncryptionAlgorithm = Value;
		}
		
		private void SetStartKeyGenerationAlgorithm(int Value)
		{
			if (Value == FStartKeyGenerationAlgorithm)
				return;
			if (Value != DigestSHA1 && Value != DigestSHA256)
			{
				throw new EElOfficeSecurityError(ErrorUnsupportedHashAlgorithm, "Unsupported hash algorithm ({0})", Value);
			}
			FStartKeyGenerationAlgorithm = Value;
		}
		
		/// <summary>
		/// Password length must be 1 to 255 characters, and null counts as too short. Changing it
		/// invalidates the cached password check.
		/// </summary>
		private void SetPassword(string Value)
		{
			if (Value == null || Value.Length <= 0)
			{
				throw new EElOfficeSecurityError(ErrorPasswordTooShort, "Password is too short");
			}
			if (Value.Length > 255)
			{
				throw new EElOfficeSecurityError(ErrorPasswordTooLong, "Password is too long");
			}
			FPassword = Value;
			FPasswordChecked = false;
			FPasswordValid = false;
		}
		
		protected internal override bool IsEncryptionVersionSupported(TSBOfficeVersion Version, TSBOfficeDocumentFormat DocumentFormat)
		{
			// Only OpenDocument format at version 1.0 is handled.
			return DocumentFormat == TSBOfficeDocumentFormat.OpenDocument && Version.Major == 1 && Version.Minor == 0;
		}
		
		protected internal override TElOfficeCustomSecurityHandler NewInstance()
		{
			return new TElOpenOfficeEncryptionHandler();
		}
		
		/// <summary>
		/// Picks the entry for the password test and reads the algorithms from it. The selection
		/// keeps the smallest encrypted entry above 64 bytes, falling back to the largest when none
		/// exceed 64. For example, sizes 10, 100, 500 and 80 select 10, then 100, then keep 100,
		/// then 80.
		/// </summary>
		protected internal override void LoadFromManifest(TElOpenOfficeXMLManifest Manifest, TElOpenOfficePackage Package)
		{
			FPackage = Package;
			int vFileEntriesSize = 0;
			for (int i = 0, stop_ = Manifest.Count - 1; i <= stop_; i++)
			{
				if (Manifest[i].IsEncrypted)
				{
					if (FFileEntryToCheck == null || vFileEntriesSize < 64 && Manifest[i].Size > vFileEntriesSize || (Manifest[i].Size > 64 && Manifest[i].Size < vFileEntriesSize))
					{
						FFileEntryToCheck = Manifest[i];
						vFileEntriesSize = Manifest[i].Size;
					}
				}
			}
			// Reset before parsing, so a manifest without encrypted entries leaves both fields
			// unknown.
			FEncryptionAlgorithm = AlgorithmUnknown;
			FChecksumAlgorithm = AlgorithmUnknown;
			if (FFileEntryToCheck == null)
				return;
			try 
			{
				FEncryptionAlgorithm = __Global.OpenOfficeEncryptionStringToAlgorithm(FFileEntryToCheck.EncryptionData.Algorithm.AlgorithmName);
				FChecksumAlgorithm = __Global.OpenOfficeChecksumStringToAlgorithm(FFileEntryToCheck.EncryptionData.ChecksumType);
				FStartKeyGenerationAlgorithm = __Global.OpenOfficeDigestStringToAlgorithm(FFileEntryToCheck.EncryptionData.StartKeyGeneration.StartKeyGenerationName);
			}
			catch (Exception E)
			{
				// A lookup that throws leaves its field, and those after it, at their previous
				// values unless DefaultExceptionHandler asks for a rethrow.
				if (SBUtils.__Global.DefaultExceptionHandler(E))
					throw;
			}
		}
		
		/// <summary>
		/// Reads the remaining ciphertext in 16 KB chunks, decrypts each chunk, and passes the
		/// plaintext to ProcessDecryptedBlock, which hashes and then inflates it into Dest. The
		/// checksum covers the decrypted, still-compressed bytes. Dest is finally cut to the
		/// manifest's uncompressed Size.
		/// </summary>
		protected internal override void DecryptStream(System.IO.Stream Source, System.IO.Stream Dest, TElOpenOfficeXMLManifestFileEntry FileEntry)
		{
			if (!FileEntry.IsEncrypted)
			{
				throw new EElOfficeSecurityError(ErrorFileEntryNotEncrypted, "File entry is not encrypted");
			}
			byte[] vBlock = null;
			byte[] vOutBuffer = null;
			try 
			{
				SBUtils.__Global.SetLength(ref vBlock, 16384);
				SBUtils.__Global.SetLength(ref vOutBuffer, 16384);
				long vBytesLeft = Source.Length - Source.Position;
				long vBytesToHash;
				// With a 1K checksum only the first 1024 decrypted bytes are hashed; otherwise the
				// counter is large enough to stay positive, so the hash covers everything.
				if (__Global.OpenOfficeChecksumStringIs1K(FileEntry.EncryptionData.ChecksumType))
				{
					vBytesToHash = 1024;
				}
				else
				{
					vBytesToHash = System.Int32.MaxValue;
				}
				TZlibContext vZlibContext = new SBZlib.TZlibContext();
				SBZlib.__Global.InitializeDecompressionEx(ref vZlibContext, false);
				TElHashFunction vHashObj = new TElHashFunction(__Global.OpenOfficeChecksumStringToAlgorithm(FileEntry.EncryptionData.ChecksumType), (SBCryptoProv.TElCPParameters)null, FCryptoProviderManager);
				TElSymmetricKeyMaterial vKeyMaterial = new TElSymmetricKeyMaterial(FCryptoProviderManager, null);
				TElSymmetricCrypto vCrypto = GetSymmetricCrypto(FileEntry);
				try 
				{
					vKeyMaterial.Key = GenerateEncryptionKey(FileEntry);
					vKeyMaterial.IV = FileEntry.EncryptionData.Algorithm.IV;
					vCrypto.KeyMaterial = vKeyMaterial;
					vCrypto.InitializeDecryption();
					int vOutSize;
					while (vBytesLeft > 0)
					{
						int vInSize = Source.Read(vBlock, 0, (int)SBUtils.__Global.Min(16384, vBytesLeft));
						vBytesLeft -= vInSize;
						// vOutSize is both buffer capacity on entry and bytes produced on return,
						// so it is reset before every call.
						vOutSize = 16384;
						vCrypto.DecryptUpdate(vBlock, 0, vInSize, ref vOutBuffer, 0, ref vOutSize);
						if (vOutSize > 0)
						{
							this.ProcessDecryptedBlock(ref vBytesToHash, vOutSize, vHashObj, vOutBuffer, ref vZlibContext, Dest, FileEntry);
						}
					}
					vOutSize = 16384;
					// Flushes bytes the cipher held back, such as a final CBC block checked for
					// PKCS#5 padding.
					vCrypto.FinalizeDecryption(ref vOutBuffer, 0, ref vOutSize);
					if (vOutSize > 0)
					{
						this.ProcessDecryptedBlock(ref vBytesToHash, vOutSize, vHashObj, vOutBuffer, ref vZlibContext, Dest, FileEntry);
					}
					// A 1K checksum has already been verified once its counter reached zero; a
					// full-stream checksum is verified here, after the last byte.
					if (vBytesToHash > 0)
					{
						this.VerifyChecksum(vHashObj, FileEntry);
					}
				}
				finally
				{
					object __temp_obj16 = vCrypto;
					SBUtils.__Global.FreeAndNil(ref __temp_obj16);
					vCrypto = (TElSymmetricCrypto)__temp_obj16;
					__temp_obj16 = vKeyMaterial;
					SBUtils.__Global.FreeAndNil(ref __temp_obj16);
					vKeyMaterial = (TElSymmetricKeyMaterial)__temp_obj16;
					__temp_obj16 = vHashObj;
					SBUtils.__Global.FreeAndNil(ref __temp_obj16);
					vHashObj = (TElHashFunction)__temp_obj16;
					SBZlib.__Global.FinalizeDecompressionEx(ref vZlibContext);
				}
				// Inflated output shorter than the declared size is an error; longer output is
				// truncated to Size, with Position pulled back first if it lies past the cut.
				if (Dest.Length < FileEntry.Size)
				{
					throw new EElOfficeSecurityError(ErrorInvalidFileEntrySize, "Invalid file entry size value");
				}
				if (Dest.Position > FileEntry.Size)
				{
					Dest.Position = FileEntry.Size;
				}
				Dest.SetLength(FileEntry.Size);
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref vBlock);
				SBUtils.__Global.ReleaseArray(ref vOutBuffer);
			}
		}
		
		/// <summary>
		/// Compresses the remaining source at zlib level 6, hashes the leading compressed bytes,
		/// encrypts the compressed data and writes it to Dest. The checksum is stored in the entry
		/// before the final cipher block is written. Salt, IV and algorithm names are generated
		/// only when the entry has no salt yet, so an entry that already has encryption data keeps
		/// it.
		/// </summary>
		protected internal override void EncryptStream(System.IO.Stream Source, System.IO.Stream Dest, TElOpenOfficeXMLManifestFileEntry FileEntry)
		{
			TElSymmetricCrypto vCrypto;
			TElSymmetricKeyMaterial vKeyMaterial;
			TElHashFunction vHashObj;
			TZlibContext vZlibContext = default(TZlibContext);
			byte[] vInBuffer = null;
			byte[] vOutBuffer = null;
			if (FileEntry.EncryptionData.KeyDerivation.Salt == null || FileEntry.EncryptionData.KeyDerivation.Salt.Length == 0)
			{
				GenerateEncryptionData(FileEntry);
			}
			try 
			{
				// Size records the uncompressed length, which DecryptStream later uses to trim its
				// output.
				FileEntry.Size = (int)(Source.Length - Source.Position);
				SBUtils.__Global.SetLength(ref vInBuffer, 16384 + 524);
				SBUtils.__Global.SetLength(ref vOutBuffer, 16384 + 524);
				long vBytesLeft = Source.Length - Source.Position;
				long vBytesToHash;
				if (__Global.OpenOfficeChecksumStringIs1K(FileEntry.EncryptionData.ChecksumType))
				{
					vBytesToHash = 1024;
				}
				else
				{
					vBytesToHash = System.Int32.MaxValue;
				}
				SBZlib.__Global.InitializeCompressionEx(ref vZlibContext, 6);
				vHashObj = new TElHashFunction(__Global.OpenOfficeChecksumStringToAlgorithm(FileEntry.EncryptionData.ChecksumType), (SBCryptoProv.TElCPParameters)null, FCryptoProviderManager);
				vKeyMaterial = new TElSymmetricKeyMaterial(FCryptoProviderManager, null);
				vCrypto = GetSymmetricCrypto(FileEntry);
				try 
				{
					vKeyMaterial.Key = GenerateEncryptionKey(FileEntry);
					vKeyMaterial.IV = FileEntry.EncryptionData.Algorithm.IV;
					vCrypto.KeyMaterial = vKeyMaterial;
					vCrypto.InitializeEncryption();
					while (vBytesLeft > 0)
					{
						int vInSize = Source.Read(vInBuffer, 0, (int)SBUtils.__Global.Min(16384, vBytesLeft));
						vBytesLeft -= vInSize;
						uint vCompressedSize = (uint)vOutBuffer.Length;
						// vCompressedSize goes in as the output capacity and comes back as the
						// number of compressed bytes.
						SBZlib.__Global.CompressEx(ref vZlibContext, vInBuffer, (uint)vInSize, ref vOutBuffer, ref vCompressedSize, false);
						if (vBytesToHash > 0)
						{
							int vBytesToHashNow = (int)SBUtils.__Global.Min((long)vCompressedSize, vBytesToHash);
							vHashObj.Update(vOutBuffer, 0, vBytesToHashNow);
							vBytesToHash -= vBytesToHashNow;
						}
						// vInBuffer is reused as the cipher's output buffer once its plaintext has
						// been compressed.
						vInSize = vInBuffer.Length;
						vCrypto.EncryptUpdate(vOutBuffer, 0, (int)vCompressedSize, ref vInBuffer, 0, ref vInSize);
						Dest.Write(vInBuffer, 0, vInSize);
					}
					uint vFinalizeCompressedSize = (uint)vOutBuffer.Length;
					// Emits whatever deflate still buffers; those bytes must be hashed and
					// encrypted before the cipher is finalized.
					SBZlib.__Global.FinalizeCompressionEx(ref vZlibContext, ref vOutBuffer, ref vFinalizeCompressedSize);
					if (vBytesToHash > 0 && vFinalizeCompressedSize != 0)
					{
						int vBytesToHashNow = (int)SBUtils.__Global.Min((long)vFinalizeCompressedSize, vBytesToHash);
						vHashObj.Update(vOutBuffer, 0, vBytesToHashNow);
					}
					// The checksum is final here: with a 1K checksum, at most 1024 compressed
					// bytes were hashed.
					FileEntry.EncryptionData.Checksum = vHashObj.Finish();
					int vEncryptSize = vInBuffer.Length;
					vCrypto.EncryptUpdate(vOutBuffer, 0, (int)vFinalizeCompressedSize, ref vInBuffer, 0, ref vEncryptSize);
					Dest.Write(vInBuffer, 0, vEncryptSize);
					vEncryptSize = vInBuffer.Length;
					// Produces the padding block for CBC; for CFB8 there may be nothing to write.
					vCrypto.FinalizeEncryption(ref vInBuffer, 0, ref vEncryptSize);
					if (vEncryptSize > 0)
					{
						Dest.Write(vInBuffer, 0, vEncryptSize);
					}
				}
				finally
				{
					object __temp_obj17 = vCrypto;
					SBUtils.__Global.FreeAndNil(ref __temp_obj17);
					vCrypto = (TElSymmetricCrypto)__temp_obj17;
					__temp_obj17 = vKeyMaterial;
					SBUtils.__Global.FreeAndNil(ref __temp_obj17);
					vKeyMaterial = (TElSymmetricKeyMaterial)__temp_obj17;
					__temp_obj17 = vHashObj;
					SBUtils.__Global.FreeAndNil(ref __temp_obj17);
					vHashObj = (TElHashFunction)__temp_obj17;
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref vInBuffer);
				SBUtils.__Global.ReleaseArray(ref vOutBuffer);
			}
		}
		
		public TElOpenOfficeEncryptionHandler(SBUtils.TSBComponentBase Owner) : base(Owner)
		{
			// Defaults for new documents are a Blowfish cipher, a SHA-256 checksum and a SHA-1
			// start key.
			FChecksumAlgorithm = DigestSHA256;
			FEncryptionAlgorithm = EncryptionBlowfish;
			FStartKeyGenerationAlgorithm = DigestSHA1;
			FPassword = "";
			FPasswordChecked = false;
			FPasswordValid = false;
			FPackage = null;
			FFileEntryToCheck = null;
		}

        public TElOpenOfficeEncryptionHandler() : this((SBUtils.TSBComponentBase)null)
        {
        }
		
		
		public override void Destroy()
		{
			// Releases the stored password before dropping the package and entry references.
			SBUtils.__Global.ReleaseString(ref FPassword, true);
			FPackage = null;
			FFileEntryToCheck = null;
			base.Destroy();
		}
		public override string GetName()
		{
			return "OpenOffice Encryption";
		}
		
		/// <summary>
		/// Restores the checksum and cipher defaults and clears the password, package and test
		/// entry; the start-key algorithm keeps its current value.
		/// </summary>
		public override void  Reset()
		{
			FChecksumAlgorithm = DigestSHA256;
			FEncryptionAlgorithm = EncryptionBlowfish;
			FPassword = "";
			FPasswordChecked = false;
			FPasswordValid = false;
			FPackage = null;
			FFileEntryToCheck = null;
		}
		
		/// <summary>
		/// Returns the cached result when one exists. Otherwise it trial-decrypts the test entry
		/// into a throwaway memory stream. The password counts as wrong when
		/// DefaultExceptionHandler swallows an exception from the decryption, such as a checksum
		/// mismatch or bad padding. Without a test entry the result is false and nothing is cached.
		/// </summary>
		public bool IsPasswordValid()
		{
			bool result;
			if (FPasswordChecked)
			{
				result = FPasswordValid;
				return result;
			}
			if (FFileEntryToCheck == null)
			{
				result = false;
				return result;
			}
			result = true;
			System.IO.Stream vSource = FPackage.GetStream(FFileEntryToCheck.FullPath);
			System.IO.MemoryStream vDest = new System.IO.MemoryStream();
			try 
			{
				try 
				{
					DecryptStream(vSource, vDest, FFileEntryToCheck);
				}
				catch (Exception E)
				{
					if (SBUtils.__Global.DefaultExceptionHandler(E))
						throw;
					result = false;
				}
			}
			finally
			{
				object __temp_obj18 = vDest;
				SBUtils.__Global.FreeAndNil(ref __temp_obj18);
				vDest = (System.IO.MemoryStream)__temp_obj18;
				// The package stream is always returned to the package, even when decryption
				// threw.
				FPackage.CloseStream(vSource);
			}
			FPasswordValid = result;
			FPasswordChecked = true;
			return result;
		}
		
		public int ChecksumAlgorithm
		{
			get { return FChecksumAlgorithm; }
			set { SetChecksumAlgorithm(value); }
		}
		
		public int EncryptionAlgorithm
		{
			get { return FEncryptionAlgorithm; }
			set { SetEncryptionAlgorithm(value); }
		}
		
		public int StartKeyGenerationAlgorithm
		{
			get { return FStartKeyGenerationAlgorithm; }
			set { SetStartKeyGenerationAlgorithm(value); }
		}
		
		/// <summary>
		/// Setting this validates the length and forces the next IsPasswordValid call to decrypt
		/// again.
		/// </summary>
		public string Password
		{
			get { return FPassword; }
			set { SetPassword(value); }
		}

        /// <summary>
        /// Singleton factory that creates this handler type, with or without an owner; GetMetaClass
        /// exposes it.
        /// </summary>
        public class MetaClass : SBOffice.TElOpenOfficeCustomEncryptionHandler.MetaClass
        {
            public MetaClass()
                : base()
            { }

            public static new MetaClass Instance
            {
                get { return fInstance; }
            }

            public virtual Type ActualType
            {
                get { return typeof(TElOpenOfficeEncryptionHandler); }
            }

            internal static readonly MetaClass fInstance;

            static MetaClass()
            {
                fInstance = new MetaClass();
            }

            public override Object @new(SBUtils.TSBComponentBase Owner)
            {
                return new TElOpenOfficeEncryptionHandler(Owner);
            }

            public override Object @new()
            {
                return new TElOpenOfficeEncryptionHandler();
            }
        }

        public virtual TElOpenOfficeEncryptionHandler.MetaClass GetMetaClass() { return MetaClass.Instance; }

		/// <summary>
		/// Finishes the running hash and compares it with the checksum stored in the manifest
		/// entry, releasing the computed value on both paths. Because Finish is called, this must
		/// run only once per hash.
		/// </summary>
		private void VerifyChecksum(TElHashFunction HashFunc, TElOpenOfficeXMLManifestFileEntry FileEntry)
		{
			byte[] vChecksum = HashFunc.Finish();
			if (!SBUtils.__Global.CompareMem(vChecksum, FileEntry.EncryptionData.Checksum))
			{
				SBUtils.__Global.ReleaseArray(ref vChecksum);
				throw new EElOfficeSecurityError(ErrorInvalidChecksum, "Invalid checksum");
			}
			SBUtils.__Global.ReleaseArray(ref vChecksum);
		}

		/// <summary>
		/// Hashes up to BytesToHashLeft bytes of one decrypted chunk, verifies the checksum as soon
		/// as that budget reaches zero, then inflates the whole chunk into Dest. Hashing before
		/// inflating means a wrong key fails the 1K check before corrupt data is decompressed
		/// further. For example, with a 1K budget and a 16384-byte chunk, 1024 bytes are hashed and
		/// verified, and later chunks skip hashing.
		/// </summary>
		private void ProcessDecryptedBlock(ref long BytesToHashLeft, int OutSize, TElHashFunction HashFunc, byte[] OutBuffer, ref TZlibContext ZlibCtx, System.IO.Stream Dest, TElOpenOfficeXMLManifestFileEntry FileEntry)
		{
			if (BytesToHashLeft > 0)
			{
				int vBytesToHashNow = (int)SBUtils.__Global.Min((long)OutSize, BytesToHashLeft);
				HashFunc.Update(OutBuffer, 0, vBytesToHashNow);
				BytesToHashLeft -= vBytesToHashNow;
				if (BytesToHashLeft == 0)
				{
					VerifyChecksum(HashFunc, FileEntry);
				}
			}
			SBZlib.__Global.DecompressEx(ref ZlibCtx, OutBuffer, (uint)OutSize, new TSBZLibOutputFunc(HandleZlibOutput), Dest);
		}

	}
    
    
}
