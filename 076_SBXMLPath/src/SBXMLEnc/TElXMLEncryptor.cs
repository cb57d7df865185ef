/*
 * Encrypts an XML element, an element's content, a node list or raw bytes into an XML Encryption
 * EncryptedData structure, then turns that structure into DOM output. Each public Encrypt overload
 * checks that the mode fits its input, serialises the input to UTF-8 where needed, and passes it
 * to InternalEncrypt. InternalEncrypt encrypts with the symmetric key in KeyData and records the
 * algorithm URI. It then either stores the key info directly or wraps the data key with an RSA or
 * symmetric key-encryption key. Save or SaveToDocument must come after a successful Encrypt,
 * because both need the FEncryptedData that InternalEncrypt builds.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using SBXMLDefs;
using SBXMLCore;
using SBUtils;
using SBXMLSec;
using SBSymmetricCrypto;
using SBASN1Tree;
using SBTypes;
using SBPKCS12;
using SBPublicKeyCrypto;
using SBSHA;
using SBStrUtils;
using SBX509;
using SBRSA;
using SBRandom;

#pragma warning disable 1591
namespace SBXMLEnc
{
	
	/// <summary>
	/// Component that produces EncryptedData using settings held in inherited fields (key data, KEK
	/// data, methods, MIME type). The outcome of each Encrypt call is kept in FEncryptedData until
	/// the next call replaces it.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ToolboxItem(true)]
	public class TElXMLEncryptor : TElXMLEncProcessor
	{
		/// <summary>
		/// Delegate lists behind the OnFormatElement and OnFormatText events. If either is
		/// non-null, Save and SaveToDocument write through a TElXMLFormatter instead of calling
		/// SaveToXML directly.
		/// </summary>
		protected TSBXMLFormatElementEvent FOnFormatElement;
		protected TSBXMLFormatTextEvent FOnFormatText;
		
		
		/// <summary>Checked: called past the licence check (EncryptLicensed), the key info copies certificates past Clone's.</summary>
		protected void InternalEncrypt(byte[] Data) { InternalEncrypt(Data, false); }

		/// <summary>
		/// Fills EncryptedData in a fixed order: cipher value, then data type or MIME type, then
		/// algorithm URI, then key info or EncryptedKey. Any exception thrown partway leaves a
		/// partly filled result.
		/// </summary>
		internal void InternalEncrypt(byte[] Data, bool Checked)
		{
			byte[] TmpBuffer = null;
			string s;
			int keyLen;
			
			// Releases the result of any earlier call before building a new one.
			object tmp = FEncryptedData;
			SBUtils.__Global.FreeAndNil(ref tmp);
			FEncryptedData = tmp as TElXMLEncryptedData;
			
			if (FKeyData == null)
				throw new EElXMLEncryptionError("No key data available.");
			
			// The data key must be symmetric; any other key-info type, such as an RSA key, is
			// rejected here.
			if (!(FKeyData is TElXMLKeyInfoSymmetricData))
				throw new EElXMLEncryptionError("Invalid key data.");
			
			// The cipher value is the IV followed by the ciphertext for block ciphers, and the
			// bare ciphertext for stream ciphers (see EncryptData).
			EncryptedData.CipherData.CipherValue = EncryptData(Data,
				(FKeyData as TElXMLKeyInfoSymmetricData).Key, FEncryptionMethod);
			
			if (EncryptedDataType == (int) (TSBXMLEncryptedDataType.xedtElement))
				EncryptedData.DataType = "http://www.w3.org/2001/04/xmlenc#Element";
			else if (EncryptedDataType == (int) (TSBXMLEncryptedDataType.xedtContent))
				EncryptedData.DataType = "http://www.w3.org/2001/04/xmlenc#Content";
			else
			{
				// MimeType is written only in modes other than Element and Content, and only when
				// it is non-empty.
				if ((FMIMEType != null ? FMIMEType.Length : 0) > 0)
					EncryptedData.MimeType = FMIMEType;
			}
			
			switch (FEncryptionMethod)
			{
				case (int) (TSBXMLSymEncrMethod.semTripleDES):
				{
					s = "http://www.w3.org/2001/04/xmlenc#tripledes-cbc";
					break;
				}
				
				case (int) (TSBXMLSymEncrMethod.semAES):
				{
					// The key length in bytes is shifted left by 3 to get bits. A 24-byte key
					// gives 192 and selects aes192-cbc. Any length other than 16 or 24 bytes,
					// including an empty key, falls through to the 256-bit URI.
					keyLen = ((FKeyData as TElXMLKeyInfoSymmetricData).Key.Key?.Length ?? 0) << 3;
					if (keyLen == 128)
						s = "http://www.w3.org/2001/04/xmlenc#aes128-cbc";
					else if (keyLen == 192)
						s = "http://www.w3.org/2001/04/xmlenc#aes192-cbc";
					else
						s = "http://www.w3.org/2001/04/xmlenc#aes256-cbc";
					break;
				}
				
				case (int) (TSBXMLSymEncrMethod.semCamellia):
				{
					// Uses the same bit-length mapping as the AES branch, but with the Camellia
					// URIs.
					keyLen = ((FKeyData as TElXMLKeyInfoSymmetricData).Key.Key?.Length ?? 0) << 3;
					if (keyLen == 128)
						s = "http://www.w3.org/2001/04/xmldsig-more#camellia128-cbc";
					else if (keyLen == 192)
						s = "http://www.w3.org/2001/04/xmldsig-more#camellia192-cbc";
					else
						s = "http://www.w3.org/2001/04/xmldsig-more#camellia256-cbc";
					break;
				}
				
				case (int) (TSBXMLSymEncrMethod.semDES):
				{
					s = "http://www.w3.org/2001/04/xmlenc#des-cbc";
					break;
				}
				
				case (int) (TSBXMLSymEncrMethod.semARC4):
				{
					s = "http://www.w3.org/2001/04/xmldsig-more#arcfour";
					// set key length
					EncryptedData.EncryptionMethod.KeySize = (FKeyData as TElXMLKeyInfoSymmetricData).Key.Key?.Length ?? 0;
					break;
				}
				
				default:
				{
					throw new EElXMLEncryptionError("Unsupported algorithm");
				}
				
			}
			
			// s keeps the data-algorithm URI only until this point. After this line it is reused
			// for the key-encryption and digest URIs.
			EncryptedData.EncryptionMethod.Algorithm = s;
			
			// When EncryptKey is false, the data key itself is placed in KeyInfo. When it is true,
			// only KEK info is published, alongside the wrapped key.
			if (!EncryptKey)
			{
				// do not encrypt the key, set key info
				EncryptedData.KeyInfo.KeyName = FKeyName;
				EncryptedData.KeyInfo.SetKeyData(FKeyData, Checked);
				
			}
			else
			{
				if (FKCKeyData == null)
					throw new EElXMLEncryptionError("No Key Encryption Key (KEK) data available.");
				
				if (KeyEncryptionType == (int) (TSBXMLKeyEncrType.ketRSA))
				{
					// FRSAKeyMaterial is checked right after this call, and a null there is
					// reported as invalid KEK data.
					UpdateRSAKeyMaterial(false);
					
					if (FRSAKeyMaterial == null)
						throw new EElXMLEncryptionError("Invalid Key Encryption Key (KEK) data.");
					
					if (KeyTransportMethod == (int) (TSBXMLRSAKeyTransportMethod.rktmPKCS1))
						s = "http://www.w3.org/2001/04/xmlenc#rsa-1_5";
					else if (KeyTransportMethod == (int) (TSBXMLRSAKeyTransportMethod.rktmOAEP))
						s = "http://www.w3.org/2001/04/xmlenc#rsa-oaep-mgf1p";
					else
						throw new EElXMLEncryptionError("Unsupported Key Encryption Key (KEK) algorithm");
					// Encrypts the raw data-key bytes with the RSA public key, using PKCS#1 v1.5
					// or OAEP as chosen above.
					TmpBuffer = KeyTransportEncrypt(
						(FKeyData as TElXMLKeyInfoSymmetricData).Key.Key, FRSAKeyMaterial,
						KeyTransportMethod);
				}
				else if (KeyEncryptionType == (int) (TSBXMLKeyEncrType.ketSymmetric))
				{
					// Symmetric wrapping needs the KEK to be symmetric key data as well.
					if (!(FKCKeyData is TElXMLKeyInfoSymmetricData))
						throw new EElXMLEncryptionError("Invalid Key Encryption Key (KEK) data.");
					
					switch (KeyWrapMethod)
					{
						case (int) (TSBXMLKeyWrapMethod.kwm3DES):
						{
							s = "http://www.w3.org/2001/04/xmlenc#kw-tripledes";
							break;
						}
						
						case (int) (TSBXMLKeyWrapMethod.kwmAES128):
						{
							s = "http://www.w3.org/2001/04/xmlenc#kw-aes128";
							break;
						}
						
						case (int) (TSBXMLKeyWrapMethod.kwmAES192):
						{
							s = "http://www.w3.org/2001/04/xmlenc#kw-aes192";
							break;
						}
						
						case (int) (TSBXMLKeyWrapMethod.kwmAES256):
						{
							s = "http://www.w3.org/2001/04/xmlenc#kw-aes256";
							break;
						}
						
						default:
						{
							throw new EElXMLEncryptionError("Unsupported Key Encryption Key (KEK) algorithm");
						}
						
					}
					
					// KeyWrapEncrypt checks again that the wrap method matches the KEK length, so
					// a mismatch fails there, after the URI has been chosen.
					TmpBuffer = KeyWrapEncrypt((FKeyData as TElXMLKeyInfoSymmetricData).Key.Key,
						(FKCKeyData as TElXMLKeyInfoSymmetricData).Key.Key, KeyWrapMethod);
				}
				else
					throw new EElXMLEncryptionError("Unsupported Key Encryption Key (KEK) algorithm");
				
				EncryptedData.EncryptedKey.EncryptionMethod.Algorithm = s;
				
				// Only OAEP transport records a digest URI and OAEP parameters. PKCS#1 v1.5 leaves
				// both unset.
				if ((KeyEncryptionType == (int) (TSBXMLKeyEncrType.ketRSA) &&
					KeyTransportMethod == (int) (TSBXMLRSAKeyTransportMethod.rktmOAEP)) && FRSAKeyMaterial != null)
				{
					// The RSA key material's hash is mapped to its URI. Any hash outside these six
					// stops the encryption.
					switch (FRSAKeyMaterial.HashAlgorithm)
					{
						case SBConstants.__Global.SB_ALGORITHM_DGST_SHA1:
						{
							s = "http://www.w3.org/2000/09/xmldsig#sha1";
							break;
						}
						
						case SBConstants.__Global.SB_ALGORITHM_DGST_MD5:
						{
							s = "http://www.w3.org/2001/04/xmldsig-more#md5";
							break;
						}
						
						case SBConstants.__Global.SB_ALGORITHM_DGST_SHA224:
						{
							s = "http://www.w3.org/2001/04/xmldsig-more#sha224";
							break;
						}
						
						case SBConstants.__Global.SB_ALGORITHM_DGST_SHA256:
						{
							s = "http://www.w3.org/2001/04/xmlenc#sha256";
							break;
						}
						
						case SBConstants.__Global.SB_ALGORITHM_DGST_SHA384:
						{
							s = "http://www.w3.org/2001/04/xmldsig-more#sha384";
							break;
						}
						
						case SBConstants.__Global.SB_ALGORITHM_DGST_SHA512:
						{
							s = "http://www.w3.org/2001/04/xmlenc#sha512";
							break;
						}
						
						default:
						{
							throw new EElXMLEncryptionError("Unsupported hash algorithm");
						}
						
					}
					EncryptedData.EncryptedKey.EncryptionMethod.DigestMethod = s;
					// The OAEP label string is turned into bytes and stored as OAEPparams.
					EncryptedData.EncryptedKey.EncryptionMethod.OAEPparams =
						SBUtils.__Global.BytesOfString(FRSAKeyMaterial.StrLabel);
				}
				
				EncryptedData.EncryptedKey.CipherData.CipherValue = TmpBuffer;
				
				EncryptedData.EncryptedKey.KeyInfo.KeyName = FKeyName;
				// The EncryptedKey's KeyInfo describes the KEK, not the data key.
				EncryptedData.EncryptedKey.KeyInfo.SetKeyData(FKCKeyData, Checked);
			}
		}
		
		/// <summary>
		/// Encrypts Buf with a cipher chosen from AMethod and the key length. The cipher object is
		/// created here and always freed in the finally block.
		/// </summary>
		protected byte[] EncryptData(byte[] Buf, TElSymmetricKeyMaterial KeyMaterial, short AMethod)
		{
			TElSymmetricCrypto Encryptor;
			int OutSize;
			byte[] result = null;
			// Starts with an empty buffer so that the first Encrypt call only reports the needed
			// size in OutSize.
			SBUtils.__Global.SetLength(ref result, 0);
			
			// Create the encryption object with input parameters
			Encryptor = GetSymmetricCrypto(AMethod, (KeyMaterial.Key?.Length ?? 0));
			
			try
			{
				Encryptor.KeyMaterial = KeyMaterial;
				
				// Encrypt the data
				OutSize = 0;
				
				// This first pass is a size query, and the real encryption happens in one of the
				// branches below.
				Encryptor.Encrypt(Buf, 0, (Buf != null ? Buf.Length : 0), ref result,
					0, ref OutSize);
				if (Encryptor.IsStreamCipher)
				{
					SBUtils.__Global.SetLength(ref result, OutSize);
					Encryptor.Encrypt(Buf, 0, (Buf != null ? Buf.Length : 0), ref result, 0, ref OutSize);
					// Trims the buffer to the size the second pass reports. Stream-cipher output
					// carries no IV.
					SBUtils.__Global.SetLength(ref result, OutSize);
					
				}
				else
				{
					// Leaves one block of space in front for the IV. For example, with a 16-byte
					// block, if the first pass reports 32, the buffer becomes 48 bytes and the
					// ciphertext is written from offset 16.
					SBUtils.__Global.SetLength(ref result, OutSize + Encryptor.BlockSize);
					Encryptor.Encrypt(Buf, 0, (Buf != null ? Buf.Length : 0), ref result, Encryptor.BlockSize, ref OutSize);
					// The IV from the key material is copied into bytes 0 to BlockSize-1, so a
					// decryptor can read it off the front.
					SBUtils.__Global.Move(KeyMaterial.IV, 0, result, 0, Encryptor.BlockSize);
					SBUtils.__Global.SetLength(ref result, OutSize + Encryptor.BlockSize);
				}
				
			}
			finally
			{
				object tmp = Encryptor;
				SBUtils.__Global.FreeAndNil(ref tmp);
			}
			return result;
		}
		
		/// <summary>
		/// Wraps a key whose length is a multiple of 8 bytes under a 16-, 24- or 32-byte AES KEK.
		/// It uses AES-ECB with no padding, an 8-byte register R that starts as KeyWrap_AES_IV, and
		/// the 8-byte key blocks.
		/// </summary>
		protected byte[] AESKeyWrapEncrypt(byte[] WrappedKey, byte[] KeyEncryptionKey)
		{
			TElAESSymmetricCrypto AESSymmetricCrypto;
			TElSymmetricKeyMaterial SymmetricKeyMaterial;
			byte[] A = null, R = null, T = null, result = null;
			int BlockLength, keyLength, BlockSize, i, j, k;
			int keyType;
			
			// Define the key type by the KEK length
			if ((KeyEncryptionKey?.Length ?? 0) == 16)
				keyType = SBConstants.__Global.SB_ALGORITHM_CNT_AES128;
			else if ((KeyEncryptionKey?.Length ?? 0) == 24)
				keyType = SBConstants.__Global.SB_ALGORITHM_CNT_AES192;
			else if ((KeyEncryptionKey?.Length ?? 0) == 32)
				keyType = SBConstants.__Global.SB_ALGORITHM_CNT_AES256;
			else
				throw new EElXMLEncryptionError("The length of AES key is either 128, 192 or 256 bits.");
			
			// Get the Wrapped Key and Wrapped Key length
			BlockLength = (WrappedKey?.Length ?? 0) >> 3;
			// The key must be a non-zero multiple of 8 bytes. A 20-byte key fails; a 16-byte key
			// gives BlockLength 2.
			if (((WrappedKey?.Length ?? 0) & 0x07) != 0 || BlockLength <= 0)
				throw new EElXMLEncryptionError("The length of the data in Key Wrap must be 8, 16, 24 and etc. bytes.");
			
			AESSymmetricCrypto = new TElAESSymmetricCrypto(keyType, TSBSymmetricCryptoMode.cmECB,
				FCryptoProviderManager, null);
			AESSymmetricCrypto.Padding = TSBSymmetricCipherPadding.cpNone;
			SymmetricKeyMaterial = new TElSymmetricKeyMaterial(FCryptoProviderManager, null);
			
			try
			{
				// Define the KEK parameters
				SymmetricKeyMaterial.Key = KeyEncryptionKey;
				AESSymmetricCrypto.KeyMaterial = SymmetricKeyMaterial;
				
				//Get the size of one block
				BlockSize = AESSymmetricCrypto.BlockSize;
				SBUtils.__Global.SetLength(ref A, BlockSize);
				SBUtils.__Global.SetLength(ref T, BlockSize);
				
				// Step 1 and 2
				if (BlockLength == 1)
				{
					// Single-block case: the IV and the 8-byte key form one 16-byte block, which
					// is encrypted once and returned as a 16-byte result.
					SBUtils.__Global.Move(__Global.KeyWrap_AES_IV, 0, A, 0, (__Global.KeyWrap_AES_IV?.Length ?? 0));
					SBUtils.__Global.Move(WrappedKey, 0, A, (__Global.KeyWrap_AES_IV?.Length ?? 0), (WrappedKey?.Length ?? 0));
					AESSymmetricCrypto.Encrypt(A, 0, BlockSize, ref T, 0, ref BlockSize);
					return T;
				}
				else
				{
					SBUtils.__Global.SetLength(ref R, __Global.KeyWrap_AES_IV?.Length ?? 0);
					// The result holds 8 bytes for R followed by the key blocks at offsets 8, 16
					// and so on. Block i lives at offset i*8.
					SBUtils.__Global.SetLength(ref result, (WrappedKey?.Length ?? 0) + 8);
					SBUtils.__Global.Move(__Global.KeyWrap_AES_IV, 0, R, 0, (__Global.KeyWrap_AES_IV?.Length ?? 0));
					SBUtils.__Global.Move(WrappedKey, 0, result, 8, (WrappedKey?.Length ?? 0));
					// The cipher is initialised once so that the EncryptUpdate calls below can
					// each encrypt one ECB block without being reset.
					AESSymmetricCrypto.InitializeEncryption();
					
					// Step 3
					for (j = 0; j <= 5; j++)
					{
						for (i = 1; i <= BlockLength; i++)
						{
							// Step 3.1
							SBUtils.__Global.Move(R, 0, A, 0, 8);
							SBUtils.__Global.Move(result, i << 3, A, 8, 8);
							// Encrypts R concatenated with block i.
							AESSymmetricCrypto.EncryptUpdate(A, 0, BlockSize, ref T, 0, ref BlockSize);
							
							// Step 3.2 and 3.3
							for (k = 0; k <= 3; k++)
							{
								R[k] = T[k];
							}
							
							// Counter t = i + j*BlockLength runs from 1 to 6*BlockLength. For
							// BlockLength 2, j=1 and i=2, t is 4.
							keyLength = i + (j * BlockLength);
							for (k = 4; k <= 7; k++)
							{
								// XORs t into bytes 4 to 7, most significant byte first: k=4 takes
								// t>>24 and k=7 takes t&255. So t=4 changes only R[7].
								R[k] = (byte) ((T[k] ^ ((keyLength >> ((7 - k) << 3)) & 255)));
							}
							// The low half of the AES output becomes the new block i.
							SBUtils.__Global.Move(T, 8, result, i << 3, 8);
						}
					}
					// After 6*BlockLength rounds, the final R goes in front. A 16-byte key
					// therefore produces a 24-byte output.
					SBUtils.__Global.Move(R, 0, result, 0, 8);
					return result;
				}
				
			}
			finally
			{
				object tmp = AESSymmetricCrypto;
				SBUtils.__Global.FreeAndNil(ref tmp);
				tmp = SymmetricKeyMaterial;
				SBUtils.__Global.FreeAndNil(ref tmp);
			}
		}
		
		/// <summary>
		/// Wraps a 16-, 24- or 32-byte key under a 3DES KEK in CBC mode with no padding. It uses a
		/// random IV, a byte reversal, and a second encryption under the fixed
		/// KeyWrap_TripleDES_IV.
		/// </summary>
		protected byte[] TripleDESKeyWrapEncrypt(byte[] WrappedKey, byte[] KeyEncryptionKey)
		{
			TEl3DESSymmetricCrypto DESSymmetricCrypto;
			TElSymmetricKeyMaterial SymmetricKeyMaterial;
			byte[] WKICV = null, T = null, TI = null, result = null;
			int i, sizeT;
			byte TmpByte;
			
			// check the input key size
			if ((WrappedKey?.Length ?? 0) != 16 && (WrappedKey?.Length ?? 0) != 24 && (WrappedKey?.Length ?? 0) != 32)
				throw new EElXMLEncryptionError("The length of the data in Wrapped Key is either 32, 40 or 48 bytes.");
			
			// Step 0: integrity check value calculation
			SBUtils.__Global.SetLength(ref T, (WrappedKey?.Length ?? 0) + 8);
			// T is the key followed by an 8-byte check value. For a 24-byte key, T is 32 bytes.
			SBUtils.__Global.Move(WrappedKey, 0, T, 0, (WrappedKey?.Length ?? 0));
			// The check value is the first 8 bytes of the SHA-1 digest of the key.
			WKICV = SBUtils.__Global.StructureToByteArray(SBSHA.__Global.HashSHA1(WrappedKey));
			SBUtils.__Global.Move(WKICV, 0, T, (WrappedKey?.Length ?? 0), 8);
			
			// Step 1: random IV creation
			DESSymmetricCrypto = new TEl3DESSymmetricCrypto(SBConstants.__Global.SB_ALGORITHM_CNT_3DES,
				TSBSymmetricCryptoMode.cmCBC, FCryptoProviderManager, null);
			
			DESSymmetricCrypto.Padding = TSBSymmetricCipherPadding.cpNone;
			SymmetricKeyMaterial = new TElSymmetricKeyMaterial(FCryptoProviderManager, null);
			
			try
			{
				// Step 2: key identifier encryption using KEK
				SymmetricKeyMaterial.Key = KeyEncryptionKey;
				// The argument is the block size in bytes times 8, which gives a random IV the
				// size of one block.
				SymmetricKeyMaterial.GenerateIV(DESSymmetricCrypto.BlockSize * 8);
				DESSymmetricCrypto.KeyMaterial = SymmetricKeyMaterial;
				sizeT = T?.Length ?? 0;
				SBUtils.__Global.SetLength(ref result, sizeT + DESSymmetricCrypto.BlockSize);
				// Encrypts T into result from offset BlockSize, leaving room for the IV. A 32-byte
				// T gives a 40-byte result.
				DESSymmetricCrypto.Encrypt(T, 0, sizeT, ref result,
					DESSymmetricCrypto.BlockSize, ref sizeT);
				
				// Step 3: interim value TI
				SBUtils.__Global.Move(SymmetricKeyMaterial.IV, 0, result, 0, DESSymmetricCrypto.BlockSize);
				
				// Step 4: interim value TI'
				sizeT = result?.Length ?? 0;
				// Reverses the whole buffer by swapping byte i with byte length-1-i, across the
				// first half of the indices.
				for (i = 0; i < ((result?.Length ?? 0) >> 1); i++)
				{
					sizeT--;
					TmpByte = result[i];
					result[i] = result[sizeT];
					result[sizeT] = TmpByte;
				}
				
				// Step 5: final encryption using KEKI
				SymmetricKeyMaterial.IV = __Global.KeyWrap_TripleDES_IV;
				sizeT = result?.Length ?? 0;
				SBUtils.__Global.SetLength(ref TI, sizeT);
				// Encrypts the reversed buffer without changing its size, so a 40-byte input gives
				// a 40-byte TI.
				DESSymmetricCrypto.Encrypt(result, 0, sizeT, ref TI, 0, ref sizeT);
				
			}
			finally
			{
				object tmp = DESSymmetricCrypto;
				SBUtils.__Global.FreeAndNil(ref tmp);
				tmp = SymmetricKeyMaterial;
				SBUtils.__Global.FreeAndNil(ref tmp);
			}
			return TI;
		}
		
		/// <summary>
		/// Sends 3DES to TripleDESKeyWrapEncrypt. An AES method is accepted only if the KEK length
		/// matches it, for example kwmAES192 with a 24-byte KEK; any other method value throws.
		/// </summary>
		protected byte[] KeyWrapEncrypt(byte[] WrappedKey, byte[] KeyEncryptionKey, short AMethod)
		{
			if (AMethod == (int) (TSBXMLKeyWrapMethod.kwm3DES))
				return TripleDESKeyWrapEncrypt(WrappedKey, KeyEncryptionKey);
			
			if ((AMethod == (int) (TSBXMLKeyWrapMethod.kwmAES128)) ||
				(AMethod == (int) (TSBXMLKeyWrapMethod.kwmAES192)) ||
				(AMethod == (int) (TSBXMLKeyWrapMethod.kwmAES256)))
			{
				if (((KeyEncryptionKey?.Length ?? 0) == 16 && AMethod == (int) (TSBXMLKeyWrapMethod.kwmAES128)) ||
					((KeyEncryptionKey?.Length ?? 0) == 24 && AMethod == (int) (TSBXMLKeyWrapMethod.kwmAES192)) ||
					((KeyEncryptionKey?.Length ?? 0) == 32 && AMethod == (int) (TSBXMLKeyWrapMethod.kwmAES256)))
					return AESKeyWrapEncrypt(WrappedKey, KeyEncryptionKey);
				
				throw new EElXMLEncryptionError("The Key Wrap method is incorrect for the current Key Encryption Key (KEK).");
			}
			throw new EElXMLEncryptionError("The Key Wrap method is incorrect.");
		}
		
		/// <summary>
		/// Encrypts the key bytes with RSA in binary in/out encoding. Any method other than
		/// rktmPKCS1 is treated as OAEP.
		/// </summary>
		protected byte[] KeyTransportEncrypt(byte[] TransportedKey, TElRSAKeyMaterial RSAKey, short AMethod)
		{
			TElRSAPublicKeyCrypto RSACrypto = new TElRSAPublicKeyCrypto(FCryptoProviderManager, null);
			int outSize;
			byte[] s = default;
			try
			{
				RSACrypto.KeyMaterial = RSAKey;
				
				RSACrypto.InputEncoding = TSBPublicKeyCryptoEncoding.pkeBinary;
				RSACrypto.OutputEncoding = TSBPublicKeyCryptoEncoding.pkeBinary;
				if (AMethod == (int) (TSBXMLRSAKeyTransportMethod.rktmPKCS1))
					RSACrypto.CryptoType = TSBRSAPublicKeyCryptoType.rsapktPKCS1;
				else
					RSACrypto.CryptoType = TSBRSAPublicKeyCryptoType.rsapktOAEP;
				outSize = 0;
				// The first pass with an empty buffer only obtains the output size in outSize.
				RSACrypto.Encrypt(TransportedKey, 0,
					(TransportedKey != null ? TransportedKey.Length : 0), ref s, 0, ref outSize);
				SBUtils.__Global.SetLength(ref s, outSize);
				RSACrypto.Encrypt(TransportedKey, 0,
					(TransportedKey != null ? TransportedKey.Length : 0), ref s, 0, ref outSize);
				// Trims to the size the second pass reports.
				SBUtils.__Global.SetLength(ref s, outSize);
				
			}
			finally
			{
				object tmp = RSACrypto;
				SBUtils.__Global.FreeAndNil(ref tmp);
			}
			return s;
		}
		
		/// <summary>
		/// Throws unless the licence includes ltXML. It pauses for 1.5 seconds unless GetVersion
		/// returns 0 and the user name equals the company name, then continues in EncryptLicensed.
		/// </summary>
		public void Encrypt(TElXMLDOMNode Data)
		{
			if (!TSBLicenseTypes.op_In(TSBLicenseType.ltXML, SBUtils.__Global.GetLicense()))
				throw new ESecureBlackboxError("Your SecureBlackbox license key doesn't enable the requested functionality.");
			if (SBUtils.__Global.GetVersion() != 0 || SBUtils.__Global.GetUserName() != SBUtils.__Global.GetCompanyName())
				System.Threading.Thread.Sleep(1500);
			EncryptLicensed(Data);
		}

		/// <summary>What Encrypt does with a node once the licence is checked.</summary>
		internal void EncryptLicensed(TElXMLDOMNode Data)
		{
			string s;
			if (Data == null)
				throw new EElXMLEncryptionError("No XML node available.");
			
			// Element mode encrypts the whole element including its tag. Content mode encrypts
			// what lies inside an element, or the full markup of any other node.
			if (EncryptedDataType == (int) (TSBXMLEncryptedDataType.xedtElement))
			{
				if (!(Data is TElXMLDOMElement))
					throw new EElXMLEncryptionError("No XML element available.");
				
				s = (Data as TElXMLDOMElement).OuterXML;
				
			}
			else if (EncryptedDataType == (int) (TSBXMLEncryptedDataType.xedtContent))
			{
				// Attributes cannot be encrypted as content.
				if (Data is TElXMLDOMAttr)
					throw new EElXMLEncryptionError("Cann't encrypt attribute.");
				
				if (Data is TElXMLDOMElement)
					s = (Data as TElXMLDOMElement).InnerXML;
				else
					s = Data.OuterXML;
			}
			else
				throw new EElXMLEncryptionError("xedtExternal mode not allowed for Node encryption");
			
			// Node markup is always encrypted as UTF-8 bytes.
			byte[] buf = SBStrUtils.__Global.StrToUTF8(s);
			InternalEncrypt(buf, true);
		}
		
		/// <summary>
		/// Content mode only. The markup of every node in the list is joined in list order. An
		/// empty list throws, and so does Element or External mode.
		/// </summary>
		public void Encrypt(TElXMLDOMNodeList Data)
		{
			if (Data == null)
				throw new EElXMLEncryptionError("No XML node list available.");
			
			if (EncryptedDataType == (int) (TSBXMLEncryptedDataType.xedtElement))
				throw new EElXMLEncryptionError("xedtElement mode not allowed for Node list encryption");
			
			string s;
			int i;
			
			if (EncryptedDataType == (int) (TSBXMLEncryptedDataType.xedtContent))
			{
				if ((Data.Length) <= 0)
					throw new EElXMLEncryptionError("No XML node available.");
				
				s = "";
				for (i = 0; i <= (Data.Length) - 1; i++)
				{
					s += Data[i].OuterXML;
				}
				
			}
			else
				throw new EElXMLEncryptionError("xedtExternal mode not allowed for Node list encryption");
			
			byte[] buf = SBStrUtils.__Global.StrToUTF8(s);
			// Unlike the single-node overload, this passes Checked as false.
			InternalEncrypt(buf);
		}
		
		/// <summary>
		/// Rejects Element and Content modes. Any other mode value goes on to InternalEncrypt, and
		/// MimeType is recorded there.
		/// </summary>
		public void Encrypt(byte[] Data)
		{
			if (EncryptedDataType == (int) (TSBXMLEncryptedDataType.xedtElement))
				throw new EElXMLEncryptionError("xedtElement mode not allowed for Binary encryption");
			if (EncryptedDataType == (int) (TSBXMLEncryptedDataType.xedtContent))
				throw new EElXMLEncryptionError("xedtContent mode not allowed for Binary encryption");
			InternalEncrypt(Data);
		}
		
		/// <summary>
		/// Builds the EncryptedData element inside Document but does not append it to the
		/// document's tree.
		/// </summary>
		public TElXMLDOMElement Save(TElXMLDOMDocument Document)
		{
			TElXMLDOMElement result = default;
			TElXMLFormatter Formatter;
			// Throws if called before a successful Encrypt.
			if (FEncryptedData == null)
				throw new EElXMLEncryptionError("EncryptedData not loaded");
			if (FOnFormatText != null || FOnFormatElement != null)
			{
				Formatter = new TElXMLFormatter();
				Formatter.OnFormatElement = FOnFormatElement;
				Formatter.OnFormatText = FOnFormatText;
				try
				{
					// With a formatter, the delegates can adjust elements and text while they are
					// being written.
					result = Formatter.AppendElement(null, FEncryptedData, Document);
					return result;
				}
				finally
				{
					object tmp = Formatter;
					SBUtils.__Global.FreeAndNil(ref tmp);
				}
			}
			else
			{
				return FEncryptedData.SaveToXML(Document);
			}
		}
		
		/// <summary>
		/// Creates a new document whose single root child is the EncryptedData element. It uses the
		/// same formatter choice as Save.
		/// </summary>
		public TElXMLDOMDocument SaveToDocument()
		{
			TElXMLFormatter Formatter;
			TElXMLDOMDocument result;
			
			if (FEncryptedData == null)
				throw new EElXMLEncryptionError("EncryptedData not loaded");
			
			result = new TElXMLDOMDocument();
			
			if (FOnFormatText != null || FOnFormatElement != null)
			{
				Formatter = new TElXMLFormatter();
				Formatter.OnFormatElement = FOnFormatElement;
				Formatter.OnFormatText = FOnFormatText;
				try
				{
					result.AppendChild(Formatter.AppendElement(null, FEncryptedData, result));
				}
				finally
				{
					object tmp = Formatter;
					SBUtils.__Global.FreeAndNil(ref tmp);
				}
			}
			else
			{
				result.AppendChild(FEncryptedData.SaveToXML(result));
			}
			return result;
		}
		
		public TElXMLEncryptor(Component AOwner) : base(AOwner)
		{
		}
		
		public TElXMLEncryptor()
		{
		}

        #region Properties
		/// <summary>
		/// The symmetric key that encrypts the data. InternalEncrypt rejects anything else.
		/// </summary>
		public TElXMLKeyInfoData KeyData
		{
			get {
				return FKeyData;
			}
			set {
				FKeyData = value;
			}
			
		}
		
		/// <summary>
		/// When true, InternalEncrypt also needs KEK data and writes an EncryptedKey.
		/// </summary>
		public bool EncryptKey
		{
			get {
				return FEncryptKey;
			}
			set {
				FEncryptKey = value;
			}
			
		}
		
		public string KeyName
		{
			get {
				return FKeyName;
			}
			set {
				FKeyName = value;
			}
			
		}
		
		/// <summary>
		/// Selects the input form: Element, Content, or any other value for raw bytes with a MIME
		/// type.
		/// </summary>
		public short EncryptedDataType
		{
			get {
				return FEncryptedDataType;
			}
			set {
				FEncryptedDataType = value;
			}
			
		}
		
		public short EncryptionMethod
		{
			get {
				return FEncryptionMethod;
			}
			set {
				FEncryptionMethod = value;
			}
			
		}
		
		/// <summary>
		/// Chooses between RSA transport and symmetric wrapping. Any other value makes
		/// InternalEncrypt throw.
		/// </summary>
		public short KeyEncryptionType
		{
			get {
				return FKeyEncryptionType;
			}
			set {
				FKeyEncryptionType = value;
			}
			
		}
		
		public short KeyTransportMethod
		{
			get {
				return FKeyTransportMethod;
			}
			set {
				FKeyTransportMethod = value;
			}
			
		}
		
		public short KeyWrapMethod
		{
			get {
				return FKeyWrapMethod;
			}
			set {
				FKeyWrapMethod = value;
			}
			
		}
		
		public string MimeType
		{
			get {
				return FMIMEType;
			}
			set {
				FMIMEType = value;
			}
			
		}
        #endregion

		#region Events
		public event TSBXMLFormatElementEvent OnFormatElement
		{
			add {
				// Combining delegates lets several handlers share the single formatter callback.
				FOnFormatElement = (TSBXMLFormatElementEvent) Delegate.Combine(FOnFormatElement, value);
			}
			remove {
				FOnFormatElement = (TSBXMLFormatElementEvent) Delegate.Remove(FOnFormatElement, value);
			}
		}

		public event TSBXMLFormatTextEvent OnFormatText
		{
			add {
				FOnFormatText = (TSBXMLFormatTextEvent) Delegate.Combine(FOnFormatText, value);
			}
			remove {
				FOnFormatText = (TSBXMLFormatTextEvent) Delegate.Remove(FOnFormatText, value);
			}
		}
		#endregion
    }

}
