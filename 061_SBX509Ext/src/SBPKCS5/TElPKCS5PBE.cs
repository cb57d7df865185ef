/*
 * Implements PKCS#5 password-based encryption. An instance is built in one of two ways. It can be
 * built from an algorithm OID plus DER parameters, which are parsed into salt, iteration count,
 * KDF, PRF, cipher, key length and IV. Or it can be built from a cipher choice, which fills those
 * fields with defaults plus a random salt and IV, then encodes them. Either way the same private
 * fields are set, and FIndex picks the row of the parallel __Global tables that decides PBES1 or
 * PBES2 handling. Encrypt and Decrypt derive the key from the password on every call (PBKDF1, or
 * PBKDF2 with an HMAC-SHA1 PRF), then create, use and free a cipher; OutCount zero only reports a
 * size.
 */
using System;
using System.Runtime.InteropServices;

namespace SBPKCS5
{
	/// <summary>
	/// Represents a PBE algorithm.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class TElPKCS5PBE
	{
		private const int SB_ALGORITHM_CNT_DES = 28674;
		private const int SB_ALGORITHM_CNT_3DES = 28675;
		private const int SB_ALGORITHM_CNT_RC2 = 28676;
		private const int SB_ALGORITHM_CNT_AES128 = 28677;
		/// <summary>
		/// Digest code used for PBKDF1 when the instance is built from a cipher choice rather than
		/// parsed parameters.
		/// </summary>
		private const int SB_ALGORITHM_DGST_SHA1 = 28929;
		private const int SB_ALGORITHM_HMAC_SHA1 = 29441;
		private const int SB_PKCS5_KDF_PBKDF1 = 29265;
		private const int SB_PKCS5_KDF_PBKDF2 = 29266;
		/// <summary>
		/// Same value as SB_ALGORITHM_HMAC_SHA1, because PRFHMACSHA1 passes the PRF code straight
		/// to TElHashFunction as the algorithm to run.
		/// </summary>
		private const int SB_PKCS5_PRF_HMAC_SHA1 = 29441;
		private const int SB_PBES1 = 29249;
		private const int SB_PBES2 = 29250;
		private const int SECUREBLACKBOX_UNKNOWN = 32767;
		/// <summary>
		/// Iteration count written into newly generated parameters; parsed parameters replace it
		/// with the encoded value.
		/// </summary>
		private const int DEFAULT_ITERATION_COUNT = 2048;
		private const int SB_PKCS5_SALT_SIZE = 8;
		/// <summary>
		/// DER tag byte of a constructed SEQUENCE, checked with the constructed flag set.
		/// </summary>
		private const byte SB_ASN1_SEQUENCE = 48;
		private const byte SB_ASN1_OCTETSTRING = 4;
		private const byte SB_ASN1_INTEGER = 2;

		/// <summary>
		/// Cipher code handed to TElSymmetricCryptoFactory.CreateInstance; parsed PBES1 takes it
		/// from the block-function table, PBES2 from ProcessESParams.
		/// </summary>
		private int FAlgorithm;

		/// <summary>
		/// Cipher key size in bytes used by PBKDF2, e.g. 8 for DES, 24 for 3DES, 16 for RC2 or
		/// AES128.
		/// </summary>
		private int FKeyLength;

		private int FIterationCount;

		/// <summary>
		/// Salt bytes; PBES1 accepts exactly 8, and generated parameters always use
		/// SB_PKCS5_SALT_SIZE.
		/// </summary>
		private byte[] FSalt;

		/// <summary>
		/// PBKDF1 or PBKDF2 code; the PBES2 encrypt, decrypt and write paths accept only PBKDF2.
		/// </summary>
		private int FKeyDerivationFunction;

		private int FPseudoRandomFunction;

		/// <summary>
		/// Output length in bytes of the PRF, which sets the PBKDF2 block size; both places that
		/// set it use 20.
		/// </summary>
		private int FPseudoRandomFunctionSize;

		private int FHashFunction;

		/// <summary>
		/// Row in the __Global SB_PKCS5_* tables, which are all indexed together; -1 from the
		/// lookup is rejected before it is stored.
		/// </summary>
		private int FIndex;

		/// <summary>
		/// IV for PBES2, read from the encryption-scheme parameters or generated as 8 random bytes.
		/// </summary>
		private byte[] FIV;

		private byte[] FEncryptionAlgorithm;

		/// <summary>
		/// Encoded parameters returned by EncryptionAlgorithmParams, either as received or as built
		/// by WriteESParams.
		/// </summary>
		private byte[] FEncryptionAlgorithmParams;

		/// <summary>
		/// OID of the inner cipher, written into the PBES2 encryption-scheme AlgorithmIdentifier.
		/// </summary>
		private byte[] FSymmetricAlgorithm;

		private TSBPKCS5Version FVersion;

		/// <summary>
		/// PBKDF1: hashes password followed by salt, rehashes the digest FIterationCount times and
		/// keeps the first Size bytes. With SHA-1 the digest is 160 bits, so 20 bytes, enough for
		/// the 16 bytes the PBES1 callers ask for.
		/// </summary>
		private void DeriveKeyKDF1(byte[] Password, int Size, ref byte[] Key)
		{
			int DigestSize = 0;

			SBHashFunction.TElHashFunction Hash = null;
			byte[] Digest = null;
			SBHashFunction.EElHashFunctionUnsupportedError E;

			try
			{
				// An unsupported hash is rethrown as the PKCS#5 unsupported error so callers see
				// one exception family.
				DigestSize = SBHashFunction.TElHashFunction.GetDigestSizeBits(FHashFunction, (SBCryptoProv.TElCustomCryptoProvider)null);
			}
			catch (SBHashFunction.EElHashFunctionUnsupportedError Ex)
			{
				E = Ex;
				throw new EElPKCS5UnsupportedError(E.Message);
			}

			// Bits are shifted to bytes; a Size larger than one digest cannot be produced because
			// PBKDF1 never extends its output.
			if ((DigestSize >> 3) < Size)
				throw new EElPKCS5InternalError("Digest too short");
			// Checked again here, not only when parsing, because the generated-parameters path
			// also reaches this method.
			if ((((FSalt != null) ? FSalt.Length : 0) != 8) || (FIterationCount <= 0))
				throw new EElPKCS5InvalidParameterError("Invalid salt or iteration count");
			try
			{
				Hash = new SBHashFunction.TElHashFunction(FHashFunction, (SBCryptoProv.TElCustomCryptoProvider)null);
			}
			catch (SBHashFunction.EElHashFunctionUnsupportedError Ex)
			{
				E = Ex;
				throw new EElPKCS5UnsupportedError(E.Message);
			}

			try
			{
				Digest = Password;
				// The first hash input is password bytes immediately followed by the 8 salt bytes.
				Digest = (byte[])((SBUtils.TBufferTypeConst)Digest + FSalt);

				// Runs exactly FIterationCount times; with 2048 the password and salt are hashed
				// once and the result then hashed 2047 more times.
				for (int i = 0, loopTo = FIterationCount - 1; i <= loopTo; i++)
				{

					// Reset starts each pass fresh, so each digest depends only on the previous
					// one.
					Hash.Reset();
					Hash.Update(Digest, 0, (Digest != null) ? Digest.Length : 0);
					Digest = Hash.Finish();
				}
			}
			catch
			{
				// Any failure during hashing is reported as a generic internal error, losing the
				// original exception.
				throw new EElPKCS5InternalError("Internal error");
			}
			finally
			{
				object tmpObject = Hash;
				SBUtils.__Global.FreeAndNil(ref tmpObject);
				Hash = tmpObject as SBHashFunction.TElHashFunction;
			}
			// Truncation to Size, e.g. 20 SHA-1 bytes cut to 16 for PBES1 key plus IV.
			SBUtils.__Global.SetLength(ref Digest, Size);
			Key = Digest;
		}

		/// <summary>
		/// PBKDF2: builds N blocks of PRFSize bytes, each the XOR of FIterationCount chained PRF
		/// outputs seeded with salt plus block number, then concatenates and truncates them to
		/// Size. Relies on FPseudoRandomFunction and FPseudoRandomFunctionSize already being set by
		/// ProcessPBKDF2Params or the constructor.
		/// </summary>
		private void DeriveKeyKDF2(byte[] Password, int Size, ref byte[] Key)
		{
			int PRFSize = 0;
			int N = 0;
			byte[] T1 = null;
			byte[] T2 = null;

			try
			{
				PRFSize = FPseudoRandomFunctionSize;
				// Ceiling of Size / PRFSize; for 3DES Size 24 and PRFSize 20, N = 23/20 + 1 = 2
				// blocks, 40 bytes, later cut to 24.
				N = ((Size - 1) / PRFSize) + 1;
			}
			catch (SBHashFunction.EElHashFunctionUnsupportedError E)
			{
				throw new EElPKCS5UnsupportedError(E.Message);
			}

			// Key is grown by concatenation below, so it must start empty.
			SBUtils.__Global.SetLength(ref Key, 0);
			for (int i = 1, loopTo = N; i <= loopTo; i++)
			{
				SBUtils.__Global.SetLength(ref T2, PRFSize);
				// T2 is the running XOR of all PRF outputs for this block and so starts at zero.
				SBUtils.__Global.FillChar(T2, PRFSize, 0, 0);
				// First PRF input is salt followed by the 1-based block number in big-endian form,
				// e.g. block 1 appends 00 00 00 01.
				T1 = (byte[])((SBUtils.TBufferTypeConst)FSalt + GetBytesOfUInt32(i));

				for (int j = 0, loopTo1 = FIterationCount - 1; j <= loopTo1; j++)
				{
					// Each output becomes the next input, and the password is the HMAC key
					// throughout.
					T1 = PRF(SBUtils.__Global.StringOfBytes(Password), T1);

					// Loop bound comes from the PRF output length, which matches PRFSize for
					// HMAC-SHA1.
					for (int k = 0, loopTo2 = ((T1 != null) ? T1.Length : 0) - 1; k <= loopTo2; k++)
					{
						T2[k] ^= T1[k];
					}
				}

				Key = (byte[])((SBUtils.TBufferTypeConst)Key + T2);
			}

			// Drops the tail of the last block so Key is exactly Size bytes.
			SBUtils.__Global.SetLength(ref Key, Size);
		}

		/// <summary>
		/// Linear search of the supported-OID table by byte content; returns the first matching
		/// index or -1 when none matches.
		/// </summary>
		private int FindAlgIndexByOID(byte[] OID)
		{
			int tempForIndex = 0;

			int Result = -1;
			int tempForUpperBound = __Global.SB_PKCS5_SUPPORTED_OIDs.Length - 1;

			tempForIndex = 0;
			while (tempForIndex <= tempForUpperBound)
			{
				if (SBUtils.__Global.CompareContent(__Global.SB_PKCS5_SUPPORTED_OIDs[tempForIndex], OID))
				{
					Result = tempForIndex;
					break;
				}
				++tempForIndex;
			}

			return Result;
		}

		/// <summary>
		/// Parses PBES1 parameters: exactly one SEQUENCE of an OCTET STRING salt and an INTEGER
		/// iteration count. On success the hash and cipher come from the tables at FIndex, so the
		/// constructor must set FIndex first.
		/// </summary>
		private void ProcessPBES1Params(byte[] Params)
		{
			SBASN1Tree.TElASN1ConstrainedTag Params1 = null;

			try
			{
				Params1 = new SBASN1Tree.TElASN1ConstrainedTag();
				if (!Params1.LoadFromBuffer(Params, 0, (Params != null) ? Params.Length : 0))
					throw new EElPKCS5InvalidParameterError("Invalid parameters");
				// Rejects extra top-level elements, a wrong field count or wrong tag types before
				// any cast below is attempted.
				if ((((Params1.Count != 1) || !Params1.GetField(0).CheckType(SB_ASN1_SEQUENCE, true)) || (((SBASN1Tree.TElASN1ConstrainedTag)Params1.GetField(0)).Count != 2)) || !((SBASN1Tree.TElASN1ConstrainedTag)Params1.GetField(0)).GetField(0).CheckType(SB_ASN1_OCTETSTRING, false) || !((SBASN1Tree.TElASN1ConstrainedTag)Params1.GetField(0)).GetField(1).CheckType(SB_ASN1_INTEGER, false))
					throw new EElPKCS5InvalidParameterError("Invalid parameters");
				FSalt = ((SBASN1Tree.TElASN1SimpleTag)((SBASN1Tree.TElASN1ConstrainedTag)Params1.GetField(0)).GetField(0)).Content;
				FIterationCount = SBASN1Tree.__Global.ASN1ReadInteger((SBASN1Tree.TElASN1SimpleTag)((SBASN1Tree.TElASN1ConstrainedTag)Params1.GetField(0)).GetField(1));
				// Salt must be exactly 8 bytes and the count positive, the same rule DeriveKeyKDF1
				// enforces.
				if ((((FSalt != null) ? FSalt.Length : 0) != 8) || (FIterationCount <= 0))
					throw new EElPKCS5InvalidParameterError("Invalid parameters");
				FHashFunction = __Global.SB_PKCS5_HASH_FUNCTIONS[FIndex];
				FAlgorithm = __Global.SB_PKCS5_BLOCK_FUNCTIONS[FIndex];
			}
			finally
			{
				object tmpObject = Params1;
				SBUtils.__Global.FreeAndNil(ref tmpObject);
				Params1 = tmpObject as SBASN1Tree.TElASN1ConstrainedTag;
			}
		}

		/// <summary>
		/// Parses PBES2 parameters: one SEQUENCE holding two AlgorithmIdentifier SEQUENCEs, the
		/// key-derivation function first and the encryption scheme second.
		/// ProcessAlgorithmIdentifier returning nonzero is treated as malformed input.
		/// </summary>
		private void ProcessPBES2Params(byte[] Params)
		{
			byte[] OID = null;
			byte[] AID = null;
			byte[] OID2 = null;
			byte[] AID2 = null;
			SBASN1Tree.TElASN1ConstrainedTag Params1 = null;
			SBASN1Tree.TElASN1ConstrainedTag AlgidParams = null;

			try
			{
				Params1 = new SBASN1Tree.TElASN1ConstrainedTag();
				if (!Params1.LoadFromBuffer(Params, 0, (Params != null) ? Params.Length : 0))
					throw new EElPKCS5InvalidParameterError("Invalid parameters");
				if ((((Params1.Count != 1) || !Params1.GetField(0).CheckType(SB_ASN1_SEQUENCE, true)) || (((SBASN1Tree.TElASN1ConstrainedTag)Params1.GetField(0)).Count != 2)) || !((SBASN1Tree.TElASN1ConstrainedTag)Params1.GetField(0)).GetField(0).CheckType(SB_ASN1_SEQUENCE, true) || !((SBASN1Tree.TElASN1ConstrainedTag)Params1.GetField(0)).GetField(1).CheckType(SB_ASN1_SEQUENCE, true))
					throw new EElPKCS5InvalidParameterError("Invalid parameters");
				AlgidParams = (SBASN1Tree.TElASN1ConstrainedTag)((SBASN1Tree.TElASN1ConstrainedTag)Params1.GetField(0)).GetField(0);
				if (SBPKCS7.__Global.ProcessAlgorithmIdentifier(AlgidParams, ref OID, ref AID, false) != 0)
					throw new EElPKCS5InvalidParameterError("Invalid parameters");
				AlgidParams = (SBASN1Tree.TElASN1ConstrainedTag)((SBASN1Tree.TElASN1ConstrainedTag)Params1.GetField(0)).GetField(1);
				if (SBPKCS7.__Global.ProcessAlgorithmIdentifier(AlgidParams, ref OID2, ref AID2, false) != 0)
					throw new EElPKCS5InvalidParameterError("Invalid parameters");
				// KDF is processed before the encryption scheme, so ProcessESParams, when it
				// completes, overwrites any FKeyLength taken from the PBKDF2 keyLength field.
				ProcessKDFParams(OID, AID);
				ProcessESParams(OID2, AID2);
			}
			finally
			{
				object tmpObject = Params1;
				SBUtils.__Global.FreeAndNil(ref tmpObject);
				Params1 = tmpObject as SBASN1Tree.TElASN1ConstrainedTag;
			}
		}

		/// <summary>
		/// PBES1 decryption: derives 16 bytes with PBKDF1 and splits them into an 8-byte key and an
		/// 8-byte IV. The cipher is freed in the inner finally, key material and factory in the
		/// outer one.
		/// </summary>
		private void DecryptPBES1(byte[] InBuffer, int InStartIndex, int InCount, byte[] OutBuffer, int OutStartIndex, ref int OutCount, string Password)
		{
			byte[] MKey = null;

			byte[] Key = null;
			byte[] IV = null;
			SBSymmetricCrypto.TElSymmetricCrypto Cipher = null;
			SBSymmetricCrypto.TElSymmetricKeyMaterial CipherKey = null;
			SBSymmetricCrypto.TElSymmetricCryptoFactory CipherFactory = new SBSymmetricCrypto.TElSymmetricCryptoFactory();

			DeriveKeyKDF1(SBUtils.__Global.BytesOfString(Password), 16, ref MKey);
			CipherKey = new SBSymmetricCrypto.TElSymmetricKeyMaterial((SBCryptoProv.TElCustomCryptoProvider)null);
			try
			{
				SBUtils.__Global.SetLength(ref Key, 8);
				SBUtils.__Global.SetLength(ref IV, 8);
				// Bytes 0-7 of the derived value become the key and bytes 8-15 the IV, matching
				// the 16 requested above.
				Array.Copy(MKey, 0, Key, 0, 8);
				Array.Copy(MKey, 8, IV, 0, 8);
				// A null cipher means the factory has no implementation for FAlgorithm and is
				// reported as unsupported.
				Cipher = CipherFactory.CreateInstance(FAlgorithm, SBSymmetricCrypto.TSBSymmetricCryptoMode.cmDefault);
				if (Cipher == null)
					throw new EElPKCS5UnsupportedError(string.Format("Unsupported algorithm: {0}", SBStrUtils.__Global.IntToStr(__Global.SB_PKCS5_BLOCK_FUNCTIONS[FIndex])));
				CipherKey.Key = Key;
				CipherKey.IV = IV;
				try
				{
					Cipher.KeyMaterial = CipherKey;
					// OutBuffer is passed by ref to the cipher, but since this method received it
					// by value any replacement array stays local here.
					Cipher.Decrypt(InBuffer, InStartIndex, InCount, ref OutBuffer, OutStartIndex, ref OutCount);
				}
				finally
				{
					object tmpObject = Cipher;
					SBUtils.__Global.FreeAndNil(ref tmpObject);
					Cipher = tmpObject as SBSymmetricCrypto.TElSymmetricCrypto;
				}
			}
			finally
			{
				object tmpObject2 = CipherFactory;
				SBUtils.__Global.FreeAndNil(ref tmpObject2);
				CipherFactory = tmpObject2 as SBSymmetricCrypto.TElSymmetricCryptoFactory;
				object tmpObject3 = CipherKey;
				SBUtils.__Global.FreeAndNil(ref tmpObject3);
				CipherKey = tmpObject3 as SBSymmetricCrypto.TElSymmetricKeyMaterial;
			}
		}

		/// <summary>
		/// PBES2 decryption: derives FKeyLength bytes with PBKDF2 from the password and uses the
		/// stored FIV, so both must come from parsed or generated parameters before this runs.
		/// </summary>
		private void DecryptPBES2(byte[] InBuffer, int InStartIndex, int InCount, byte[] OutBuffer, int OutStartIndex, ref int OutCount, string Password)
		{
			byte[] MKey = null;
			SBSymmetricCrypto.TElSymmetricCrypto Cipher = null;
			SBSymmetricCrypto.TElSymmetricKeyMaterial CipherKey = null;
			SBSymmetricCrypto.TElSymmetricCryptoFactory CipherFactory = new SBSymmetricCrypto.TElSymmetricCryptoFactory();

			// Only PBKDF2 is accepted; any other code, including PBKDF1, raises the unsupported
			// error.
			if (FKeyDerivationFunction == SB_PKCS5_KDF_PBKDF2)
			{
				DeriveKeyKDF2(SBUtils.__Global.BytesOfString(Password), FKeyLength, ref MKey);
			}
			else
				throw new EElPKCS5UnsupportedError(string.Format("Unsupported algorithm: {0}", SBStrUtils.__Global.IntToStr(FKeyDerivationFunction)));
			CipherKey = new SBSymmetricCrypto.TElSymmetricKeyMaterial((SBCryptoProv.TElCustomCryptoProvider)null);
			try
			{
				Cipher = CipherFactory.CreateInstance(FAlgorithm, SBSymmetricCrypto.TSBSymmetricCryptoMode.cmDefault);
				if (Cipher == null)
					throw new EElPKCS5UnsupportedError(string.Format("Unsupported algorithm: {0}", SBStrUtils.__Global.IntToStr(__Global.SB_PKCS5_BLOCK_FUNCTIONS[FIndex])));
				CipherKey.Key = MKey;
				CipherKey.IV = FIV;
				Cipher.KeyMaterial = CipherKey;
				try
				{
					Cipher.Decrypt(InBuffer, InStartIndex, InCount, ref OutBuffer, OutStartIndex, ref OutCount);
				}
				finally
				{
					object tmpObject = Cipher;
					SBUtils.__Global.FreeAndNil(ref tmpObject);
					Cipher = tmpObject as SBSymmetricCrypto.TElSymmetricCrypto;
				}
			}
			finally
			{
				object tmpObject2 = CipherKey;
				SBUtils.__Global.FreeAndNil(ref tmpObject2);
				CipherKey = tmpObject2 as SBSymmetricCrypto.TElSymmetricKeyMaterial;
				object tmpObject3 = CipherFactory;
				SBUtils.__Global.FreeAndNil(ref tmpObject3);
				CipherFactory = tmpObject3 as SBSymmetricCrypto.TElSymmetricCryptoFactory;
			}
		}

		/// <summary>
		/// PBES1 encryption, the mirror of DecryptPBES1: same 16-byte PBKDF1 output split into
		/// 8-byte key and IV, with Encrypt in place of Decrypt.
		/// </summary>
		private void EncryptPBES1(byte[] InBuffer, int InStartIndex, int InCount, byte[] OutBuffer, int OutStartIndex, ref int OutCount, string Password)
		{
			byte[] MKey = null;
			byte[] Key = null;
			byte[] IV = null;

			SBSymmetricCrypto.TElSymmetricCrypto Cipher = null;

			SBSymmetricCrypto.TElSymmetricKeyMaterial CipherKey = null;
			SBSymmetricCrypto.TElSymmetricCryptoFactory CipherFactory = new SBSymmetricCrypto.TElSymmetricCryptoFactory();

			DeriveKeyKDF1(SBUtils.__Global.BytesOfString(Password), 16, ref MKey);
			CipherKey = new SBSymmetricCrypto.TElSymmetricKeyMaterial((SBCryptoProv.TElCustomCryptoProvider)null);
			try
			{
				SBUtils.__Global.SetLength(ref Key, 8);
				SBUtils.__Global.SetLength(ref IV, 8);
				Array.Copy(MKey, 0, Key, 0, 8);
				Array.Copy(MKey, 8, IV, 0, 8);
				Cipher = CipherFactory.CreateInstance(FAlgorithm, SBSymmetricCrypto.TSBSymmetricCryptoMode.cmDefault);
				if (Cipher == null)
					throw new EElPKCS5UnsupportedError(string.Format("Unsupported algorithm: {0}", SBStrUtils.__Global.IntToStr(__Global.SB_PKCS5_BLOCK_FUNCTIONS[FIndex])));
				CipherKey.Key = Key;
				CipherKey.IV = IV;
				try
				{
					Cipher.KeyMaterial = CipherKey;
					Cipher.Encrypt(InBuffer, InStartIndex, InCount, ref OutBuffer, OutStartIndex, ref OutCount);
				}
				finally
				{
					object tmpObject = Cipher;
					SBUtils.__Global.FreeAndNil(ref tmpObject);
					Cipher = tmpObject as SBSymmetricCrypto.TElSymmetricCrypto;
				}
			}
			finally
			{
				object tmpObject2 = CipherKey;
				SBUtils.__Global.FreeAndNil(ref tmpObject2);
				CipherKey = tmpObject2 as SBSymmetricCrypto.TElSymmetricKeyMaterial;
				object tmpObject3 = CipherFactory;
				SBUtils.__Global.FreeAndNil(ref tmpObject3);
				CipherFactory = tmpObject3 as SBSymmetricCrypto.TElSymmetricCryptoFactory;
			}
		}

		/// <summary>
		/// PBES2 encryption, the mirror of DecryptPBES2: PBKDF2 key of FKeyLength bytes plus the
		/// stored FIV.
		/// </summary>
		private void EncryptPBES2(byte[] InBuffer, int InStartIndex, int InCount, byte[] OutBuffer, int OutStartIndex, ref int OutCount, string Password)
		{
			byte[] MKey = null;
			SBSymmetricCrypto.TElSymmetricCrypto Cipher = null;
			SBSymmetricCrypto.TElSymmetricKeyMaterial CipherKey = null;
			SBSymmetricCrypto.TElSymmetricCryptoFactory CipherFactory = new SBSymmetricCrypto.TElSymmetricCryptoFactory();

			if (FKeyDerivationFunction == SB_PKCS5_KDF_PBKDF2)
			{
				DeriveKeyKDF2(SBUtils.__Global.BytesOfString(Password), FKeyLength, ref MKey);
			}
			else
				throw new EElPKCS5UnsupportedError(string.Format("Unsupported algorithm: {0}", SBStrUtils.__Global.IntToStr(FKeyDerivationFunction)));
			CipherKey = new SBSymmetricCrypto.TElSymmetricKeyMaterial((SBCryptoProv.TElCustomCryptoProvider)null);
			try
			{
				Cipher = CipherFactory.CreateInstance(FAlgorithm, SBSymmetricCrypto.TSBSymmetricCryptoMode.cmDefault);
				if (Cipher == null)
					throw new EElPKCS5UnsupportedError(string.Format("Unsupported algorithm: {0}", SBStrUtils.__Global.IntToStr(__Global.SB_PKCS5_BLOCK_FUNCTIONS[FIndex])));
				CipherKey.Key = MKey;
				CipherKey.IV = FIV;
				Cipher.KeyMaterial = CipherKey;
				try
				{
					Cipher.Encrypt(InBuffer, InStartIndex, InCount, ref OutBuffer, OutStartIndex, ref OutCount);
				}
				finally
				{
					object tmpObject = Cipher;
					SBUtils.__Global.FreeAndNil(ref tmpObject);
					Cipher = tmpObject as SBSymmetricCrypto.TElSymmetricCrypto;
				}
			}
			finally
			{
				object tmpObject2 = CipherKey;
				SBUtils.__Global.FreeAndNil(ref tmpObject2);
				CipherKey = tmpObject2 as SBSymmetricCrypto.TElSymmetricKeyMaterial;
				object tmpObject3 = CipherFactory;
				SBUtils.__Global.FreeAndNil(ref tmpObject3);
				CipherFactory = tmpObject3 as SBSymmetricCrypto.TElSymmetricCryptoFactory;
			}
		}

		/// <summary>
		/// Dispatches the key-derivation AlgorithmIdentifier; only the PBKDF2 OID is accepted, and
		/// its parameters then fill salt, count, key length and PRF.
		/// </summary>
		private void ProcessKDFParams(byte[] OID, byte[] Params)
		{
			if (SBUtils.__Global.CompareContent(SBConstants.__Global.SB_OID_PBKDF2, OID))
			{
				ProcessPBKDF2Params(Params);
			}
			else
				throw new EElPKCS5UnsupportedError(string.Format("Unsupported algorithm: {0}", SBStrUtils.__Global.OIDToStr(OID)));
		}

		private void ProcessPBKDF2Params(byte[] Params)
		{
			byte[] OID = null;
			byte[] AID = null;
			SBASN1Tree.TElASN1ConstrainedTag Params1 = null;
			SBASN1Tree.TElASN1ConstrainedTag ParamsSeq = null;
			int I = 0;
			try
			{
				Params1 = new SBASN1Tree.TElASN1ConstrainedTag();
				if (!Params1.LoadFromBuffer(Params, 0, (Params != null) ? Params.Length : 0))
					throw new EElPKCS5InvalidParameterError("Invalid parameters");
				if ((Params1.Count != 1) || !Params1.GetField(0).CheckType(SB_ASN1_SEQUENCE, true))
					throw new EElPKCS5InvalidParameterError("Invalid parameters");
				ParamsSeq = (SBASN1Tree.TElASN1ConstrainedTag)Params1.GetField(0);
				I = 0;
				if ((I >= ParamsSeq.Count) || !ParamsSeq.GetField(I).CheckType(SB_ASN1_OCTETSTRING, false))
					throw new EElPKCS5InvalidParameterError("Invalid parameters");
				// Salt length is not checked here, unlike PBES1.
				FSalt = ((SBASN1Tree.TElASN1SimpleTag)ParamsSeq.GetField(I)).Content;
				I++;
				if ((I >= ParamsSeq.Count) || !ParamsSeq.GetField(I).CheckType(SB_ASN1_INTEGER, false))
					throw new EElPKCS5InvalidParameterError("Invalid parameters");
				FIterationCount = SBASN1Tree.__Global.ASN1ReadInteger((SBASN1Tree.TElASN1SimpleTag)ParamsSeq.GetField(I));
				I++;
				if ((I < ParamsSeq.Count) && ParamsSeq.GetField(I).CheckType(SB_ASN1_INTEGER, false))
				{
					FKeyLength = SBASN1Tree.__Global.ASN1ReadInteger((SBASN1Tree.TElASN1SimpleTag)ParamsSeq.GetField(I));
					I++;
				}
				if ((I < ParamsSeq.Count) && ParamsSeq.GetField(I).CheckType(SB_ASN1_SEQUENCE, true))
				{
					if (SBPKCS7.__Global.ProcessAlgorithmIdentifier(ParamsSeq.GetField(I), ref OID, ref AID, false) != 0)
						throw new EElPKCS5InvalidParameterError("Invalid parameters");
					// Any PRF other than HMAC-SHA1 is rejected as unsupported.
					if (!SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_RSA_HMACSHA1))
						throw new EElPKCS5UnsupportedError(string.Format("Unsupported algorithm: {0}", SBStrUtils.__Global.OIDToStr(OID)));
					I++;
				}
				else if (I >= ParamsSeq.Count)
				{
					// When the sequence ends with no PRF field, HMAC-SHA1 with empty parameters is
					// assumed as the default.
					OID = (byte[])SBConstants.__Global.SB_OID_RSA_HMACSHA1;
					AID = new byte[] {5, 0};
				}
				// Set whether the PRF was explicit or defaulted, since both cases lead to
				// HMAC-SHA1 with 20-byte output.
				FPseudoRandomFunction = SB_PKCS5_PRF_HMAC_SHA1;
				FPseudoRandomFunctionSize = 20;
				// An element that is neither key length nor a SEQUENCE stops the optional checks
				// and is caught here as trailing data.
				if (I < ParamsSeq.Count)
					throw new EElPKCS5InvalidParameterError("Invalid parameters");
			}
			finally
			{
				object tmpObject = Params1;
				SBUtils.__Global.FreeAndNil(ref tmpObject);
				Params1 = tmpObject as SBASN1Tree.TElASN1ConstrainedTag;
			}
			// Set only after every check passed, so a failed parse leaves this field unchanged.
			FKeyDerivationFunction = SB_PKCS5_KDF_PBKDF2;
		}

		/// <summary>
		/// Reads the encryption-scheme AlgorithmIdentifier: maps the OID to a cipher code, then
		/// takes IV and key length from its parameters. RC2 parameters carry an IV and a bit
		/// length; DES and 3DES parameters are a bare OCTET STRING IV with a fixed key size.
		/// </summary>
		private void ProcessESParams(byte[] OID, byte[] Params)
		{
			byte[] IV = null;
			int KL = 0;
			int I = SBConstants.__Global.GetAlgorithmByOID(OID, false);
			if (I == SECUREBLACKBOX_UNKNOWN)
				throw new EElPKCS5UnsupportedError(string.Format("Unsupported algorithm: {0}", SBStrUtils.__Global.OIDToStr(OID)));
			if (I == SB_ALGORITHM_CNT_RC2)
			{
				if (!SBRC2.__Global.ParseASN1Params(Params, ref IV, ref KL))
					return;
				// RC2 key length arrives in bits and is stored in bytes, e.g. 128 becomes 16.
				KL >>= 3;
			}
			else
			{
				SBASN1Tree.TElASN1ConstrainedTag ParamAsn = new SBASN1Tree.TElASN1ConstrainedTag();
				try
				{
					if (!ParamAsn.LoadFromBuffer(Params, 0, (Params != null) ? Params.Length : 0))
						throw new EElPKCS5UnsupportedError("Invalid parameters");
					if ((ParamAsn.Count != 1) || !ParamAsn.GetField(0).CheckType(SB_ASN1_OCTETSTRING, false))
						throw new EElPKCS5UnsupportedError("Invalid parameters");
					// The IV is copied out before the ASN.1 tree that owns the content is freed.
					IV = SBUtils.__Global.CloneBuffer(((SBASN1Tree.TElASN1SimpleTag)ParamAsn.GetField(0)).Content);
				}
				finally
				{
					object tmpObject = ParamAsn;
					SBUtils.__Global.FreeAndNil(ref tmpObject);
					ParamAsn = tmpObject as SBASN1Tree.TElASN1ConstrainedTag;
				}
				// Besides RC2, only DES (8-byte key) and 3DES (24-byte key) are accepted here.
				if (I == SB_ALGORITHM_CNT_DES)
				{
					KL = 8;
				}
				else if (I == SB_ALGORITHM_CNT_3DES)
				{
					KL = 24;
				}
				else
					throw new EElPKCS5UnsupportedError(string.Format("Unsupported algorithm: {0}", SBStrUtils.__Global.OIDToStr(OID)));
			}
			FKeyLength = KL;
			FIV = IV;
			// The OID is stored so WriteES2Params can re-emit the same cipher identifier.
			FSymmetricAlgorithm = OID;
			FAlgorithm = I;
		}

		/// <summary>
		/// Chooses the parameter encoder by FVersion, so FVersion must be set before this is
		/// called.
		/// </summary>
		private byte[] WriteESParams()
		{
			byte[] Result = null;
			if (FVersion == TSBPKCS5Version.sbP5v1)
			{
				Result = WriteES1Params();
				return Result;
			}
			Result = WriteES2Params();
			return Result;
		}

		/// <summary>
		/// Encodes PBES1 parameters as SEQUENCE { OCTET STRING salt, INTEGER iteration count }.
		/// </summary>
		private byte[] WriteES1Params()
		{
			SBASN1Tree.TElASN1ConstrainedTag PBESParams = null;
			SBASN1Tree.TElASN1SimpleTag FTag = null;
			int B = 0;
			byte[] Result = null;
			try
			{
				PBESParams = new SBASN1Tree.TElASN1ConstrainedTag();
				PBESParams.TagId = SB_ASN1_SEQUENCE;
				FTag = (SBASN1Tree.TElASN1SimpleTag)PBESParams.GetField(PBESParams.AddField(false));
				FTag.TagId = SB_ASN1_OCTETSTRING;
				FTag.Content = FSalt;
				FTag = (SBASN1Tree.TElASN1SimpleTag)PBESParams.GetField(PBESParams.AddField(false));
				FTag.TagId = SB_ASN1_INTEGER;
				SBASN1Tree.__Global.ASN1WriteInteger(FTag, FIterationCount);
				B = 0;
				// Saved in two passes: with B at zero the first call yields the needed length, the
				// buffer is sized to it, and the second call writes the encoding.
				PBESParams.SaveToBuffer(ref Result, ref B);
				SBUtils.__Global.SetLength(ref Result, B);
				PBESParams.SaveToBuffer(ref Result, ref B);
				SBUtils.__Global.SetLength(ref Result, B);
			}
			finally
			{
				object tmpObject = PBESParams;
				SBUtils.__Global.FreeAndNil(ref tmpObject);
				PBESParams = tmpObject as SBASN1Tree.TElASN1ConstrainedTag;
			}
			return Result;
		}

		/// <summary>
		/// Encodes PBES2 parameters as a SEQUENCE of two AlgorithmIdentifiers. The first is PBKDF2
		/// with salt, count and an HMAC-SHA1 PRF; the second is the cipher OID with its IV or RC2
		/// parameters. Result is used as scratch for the inner PBKDF2 parameters, while AlgId
		/// carries the final encoding.
		/// </summary>
		private byte[] WriteES2Params()
		{
			SBASN1Tree.TElASN1ConstrainedTag PBESParams = null;
			SBASN1Tree.TElASN1ConstrainedTag KDFSeq = null;
			SBASN1Tree.TElASN1ConstrainedTag KDFParams = null;
			SBASN1Tree.TElASN1ConstrainedTag KDFAlg = null;
			SBASN1Tree.TElASN1SimpleTag FTag = null;
			int B = 0;

			byte[] AlgId = null;
			byte[] AlgParams = null;
			byte[] Result = null;

			try
			{
				PBESParams = new SBASN1Tree.TElASN1ConstrainedTag();
				PBESParams.TagId = SB_ASN1_SEQUENCE;
				if (FKeyDerivationFunction == SB_PKCS5_KDF_PBKDF2)
				{
					KDFSeq = (SBASN1Tree.TElASN1ConstrainedTag)PBESParams.GetField(PBESParams.AddField(true));

					// Built as a separate tree because it must be serialized to bytes to become
					// the parameters of the PBKDF2 AlgorithmIdentifier.
					KDFParams = new SBASN1Tree.TElASN1ConstrainedTag();
					try
					{
						KDFParams.TagId = SB_ASN1_SEQUENCE;
						FTag = (SBASN1Tree.TElASN1SimpleTag)KDFParams.GetField(KDFParams.AddField(false));
						FTag.TagId = SB_ASN1_OCTETSTRING;
						FTag.Content = FSalt;
						FTag = (SBASN1Tree.TElASN1SimpleTag)KDFParams.GetField(KDFParams.AddField(false));
						FTag.TagId = SB_ASN1_INTEGER;
						SBASN1Tree.__Global.ASN1WriteInteger(FTag, FIterationCount);
						KDFAlg = (SBASN1Tree.TElASN1ConstrainedTag)KDFParams.GetField(KDFParams.AddField(true));
						// The PRF is always written explicitly as HMAC-SHA1 with empty parameters,
						// and no key-length field is emitted.
						SBPKCS7.__Global.SaveAlgorithmIdentifier(KDFAlg, (byte[])SBConstants.__Global.SB_OID_RSA_HMACSHA1, new byte[0], 0);

						B = 0;
						KDFParams.SaveToBuffer(ref Result, ref B);
						SBUtils.__Global.SetLength(ref Result, B);
						KDFParams.SaveToBuffer(ref Result, ref B);
						SBUtils.__Global.SetLength(ref Result, B);
					}
					finally
					{
						object tmpObject = KDFParams;
						SBUtils.__Global.FreeAndNil(ref tmpObject);
						KDFParams = tmpObject as SBASN1Tree.TElASN1ConstrainedTag;
					}
					SBPKCS7.__Global.SaveAlgorithmIdentifier(KDFSeq, (byte[])SBConstants.__Global.SB_OID_PBKDF2, Result, 0);
				}
				else
					throw new EElPKCS5UnsupportedError(string.Format("Unsupported algorithm: {0}", SBStrUtils.__Global.IntToStr(FKeyDerivationFunction)));

				KDFSeq = (SBASN1Tree.TElASN1ConstrainedTag)PBESParams.GetField(PBESParams.AddField(true));
				// RC2 parameters take the key length in bits, e.g. 16 bytes gives 128; other
				// ciphers get a DER OCTET STRING, tag 4, then a single length byte, then the IV,
				// so an 8-byte IV encodes as 04 08 followed by the 8 bytes.
				if (FAlgorithm == SB_ALGORITHM_CNT_RC2)
					SBRC2.__Global.WriteASN1Params(FIV, FKeyLength << 3, ref AlgParams);
				else
					AlgParams = (byte[])((SBUtils.TBufferTypeConst)'\x4' + (char)((FIV != null) ? FIV.Length : 0) + FIV);

				SBPKCS7.__Global.SaveAlgorithmIdentifier(KDFSeq, FSymmetricAlgorithm, AlgParams, 0);

				B = 0;
				PBESParams.SaveToBuffer(ref AlgId, ref B);
				SBUtils.__Global.SetLength(ref AlgId, B);
				PBESParams.SaveToBuffer(ref AlgId, ref B);
				SBUtils.__Global.SetLength(ref AlgId, B);
			}
			finally
			{
				object tmpObject = PBESParams;
				SBUtils.__Global.FreeAndNil(ref tmpObject);
				PBESParams = tmpObject as SBASN1Tree.TElASN1ConstrainedTag;
			}
			return AlgId;
		}

		/// <summary>
		/// Selects the PBKDF2 pseudo-random function; codes from SB_PKCS5_PRF_HMAC_SHA1 to four
		/// above it all go to PRFHMACSHA1, and anything else is unsupported.
		/// </summary>
		private byte[] PRF(string Password, byte[] Salt)
		{
			if (FPseudoRandomFunction >= SB_PKCS5_PRF_HMAC_SHA1 && FPseudoRandomFunction <= SB_PKCS5_PRF_HMAC_SHA1 + 4)
				return PRFHMACSHA1(Password, Salt);

			throw new EElPKCS5UnsupportedError(string.Format("Unsupported algorithm: {0}", SBStrUtils.__Global.IntToStr(FPseudoRandomFunction)));
		}

		/// <summary>
		/// Computes one HMAC over Salt keyed with the password bytes, using FPseudoRandomFunction
		/// as the hash algorithm code. New key material and hash objects are made on each call, so
		/// every PBKDF2 iteration starts from a fresh HMAC.
		/// </summary>
		private byte[] PRFHMACSHA1(string Password, byte[] Salt)
		{
			SBHashFunction.TElHMACKeyMaterial HK = null;
			SBHashFunction.TElHashFunction Hash = null;
			HK = new SBHashFunction.TElHMACKeyMaterial((SBCryptoProv.TElCustomCryptoProvider)null);
			HK.Key = SBUtils.__Global.BytesOfString(Password);

			Hash = new SBHashFunction.TElHashFunction(FPseudoRandomFunction, HK);
			Hash.Update(Salt, 0, (Salt != null) ? Salt.Length : 0);
			byte[] Result = Hash.Finish();

			object tmpObject = Hash;
			SBUtils.__Global.FreeAndNil(ref tmpObject);
			Hash = tmpObject as SBHashFunction.TElHashFunction;
			object tmpObject2 = HK;
			SBUtils.__Global.FreeAndNil(ref tmpObject2);
			HK = tmpObject2 as SBHashFunction.TElHMACKeyMaterial;

			return Result;
		}

		/// <summary>
		/// Builds an instance from an encoded PBE OID and its parameters. The OID chooses the table
		/// row, the row's PBES entry chooses PBES1 or PBES2 parsing, and the original OID and
		/// parameter bytes are kept unchanged for the properties.
		/// </summary>
		public TElPKCS5PBE(byte[] OID, byte[] Params)
		{
			FIndex = FindAlgIndexByOID(OID);

			// An OID not in the supported table is rejected before any parameter parsing.
			if (FIndex < 0)
				throw new EElPKCS5UnsupportedError(string.Format("Unsupported algorithm: {0}", SBStrUtils.__Global.OIDToStr(OID)));

			FEncryptionAlgorithm = OID;
			FEncryptionAlgorithmParams = Params;

			if (__Global.SB_PKCS5_PBES_FUNCTIONS[FIndex] == SB_PBES1)
			{
				ProcessPBES1Params(Params);
				FVersion = TSBPKCS5Version.sbP5v1;
				return;
			}
			else if (__Global.SB_PKCS5_PBES_FUNCTIONS[FIndex] == SB_PBES2)
			{
				ProcessPBES2Params(Params);
				FVersion = TSBPKCS5Version.sbP5v2;
				return;
			}
			else
				throw new EElPKCS5UnsupportedError(string.Format("Unsupported algorithm: {0}", SBStrUtils.__Global.IntToStr(__Global.SB_PKCS5_PBES_FUNCTIONS[FIndex])));
		}

		/// <summary>
		/// Builds an instance for encryption from a cipher code, with a random salt and the default
		/// iteration count. With UseNewVersion it sets up PBES2 using PBKDF2 with HMAC-SHA1 and a
		/// random 8-byte IV, supporting DES, 3DES, RC2 and AES128. Otherwise it sets up PBES1 with
		/// SHA-1 PBKDF1 and supports only DES and RC2.
		/// </summary>
		public TElPKCS5PBE(int StreamAlg, int HashAlg, [System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(true)] bool UseNewVersion)
		{
			if (UseNewVersion)
			{
				// PBES2 always uses table row 6, whatever cipher is chosen; the cipher itself is
				// recorded in FSymmetricAlgorithm and FAlgorithm.
				FIndex = 6;
				switch (StreamAlg)
				{
					case SB_ALGORITHM_CNT_DES:
						FKeyLength = 8;
						FSymmetricAlgorithm = (byte[])SBConstants.__Global.SB_OID_DES_CBC;
						FAlgorithm = SB_ALGORITHM_CNT_DES;
						break;
					case SB_ALGORITHM_CNT_3DES:
						FKeyLength = 24;
						FSymmetricAlgorithm = (byte[])SBConstants.__Global.SB_OID_DES_EDE3_CBC;
						FAlgorithm = SB_ALGORITHM_CNT_3DES;
						break;
					case SB_ALGORITHM_CNT_RC2:
						FKeyLength = 16;
						FSymmetricAlgorithm = (byte[])SBConstants.__Global.SB_OID_RC2_CBC;
						FAlgorithm = SB_ALGORITHM_CNT_RC2;
						break;
					case SB_ALGORITHM_CNT_AES128:
						FKeyLength = 16;
						FSymmetricAlgorithm = (byte[])SBConstants.__Global.SB_OID_AES128_CBC;
						FAlgorithm = SB_ALGORITHM_CNT_AES128;
						break;
					default:
						throw new EElPKCS5UnsupportedError(string.Format("Unsupported algorithm: {0}", SBStrUtils.__Global.IntToStr(StreamAlg)));
				}
				FKeyDerivationFunction = SB_PKCS5_KDF_PBKDF2;
				FPseudoRandomFunction = SB_PKCS5_PRF_HMAC_SHA1;
				FPseudoRandomFunctionSize = 20;
				FHashFunction = SB_ALGORITHM_DGST_SHA1;
				SBUtils.__Global.SetLength(ref FIV, 8);
				SBRandom.__Global.SBRndGenerate(FIV, 0, 8);
				FVersion = TSBPKCS5Version.sbP5v2;
				SBASN1Tree.TElASN1ConstrainedTag tag = new SBASN1Tree.TElASN1ConstrainedTag();
				try
				{
					tag.TagId = SB_ASN1_SEQUENCE;
				}
				finally
				{
					object tmpObject = tag;
					SBUtils.__Global.FreeAndNil(ref tmpObject);
					tag = tmpObject as SBASN1Tree.TElASN1ConstrainedTag;
				}
			}
			else
			{
				if (StreamAlg == SB_ALGORITHM_CNT_DES)
				{
					FKeyLength = 8;
					FSymmetricAlgorithm = (byte[])SBConstants.__Global.SB_OID_DES_CBC;
					FAlgorithm = SB_ALGORITHM_CNT_DES;
					// In PBES1 the table row fixes the cipher, so DES and RC2 each map to their
					// own row.
					FIndex = 2;
				}
				else if (StreamAlg == SB_ALGORITHM_CNT_RC2)
				{
					FKeyLength = 16;
					FSymmetricAlgorithm = (byte[])SBConstants.__Global.SB_OID_RC2_CBC;
					FAlgorithm = SB_ALGORITHM_CNT_RC2;
					FIndex = 5;
				}
				else
					throw new EElPKCS5UnsupportedError(string.Format("Unsupported algorithm: {0}", SBStrUtils.__Global.IntToStr(StreamAlg)));
				FKeyDerivationFunction = SB_PKCS5_KDF_PBKDF1;
				FHashFunction = SB_ALGORITHM_DGST_SHA1;
				FVersion = TSBPKCS5Version.sbP5v1;
			}
			// Common tail for both versions; salt, count and IV must all be set before
			// WriteESParams, which encodes them.
			FEncryptionAlgorithm = (byte[])__Global.SB_PKCS5_SUPPORTED_OIDs[FIndex];
			FIterationCount = DEFAULT_ITERATION_COUNT;
			SBUtils.__Global.SetLength(ref FSalt, SB_PKCS5_SALT_SIZE);
			SBRandom.__Global.SBRndGenerate(FSalt, 0, SB_PKCS5_SALT_SIZE);
			FEncryptionAlgorithmParams = WriteESParams();
		}

		/// <summary>
		/// Decrypts the data. 
		/// </summary>
		/// <param name="InBuffer">contains the encrypted data</param>
		/// <param name="InStartIndex">the location inside buffer in bytes where the encrypted data starts</param>
		/// <param name="InCount">length of the encrypted data</param>
		/// <param name="OutBuffer">on output contains decrypted data</param>
		/// <param name="OutStartIndex">the location inside buffer in bytes where the decrypted data starts</param>
		/// <param name="OutCount">length of the decrypted data</param>
		/// <param name="Password">password to protect the data</param>
		public void Decrypt(byte[] InBuffer, int InStartIndex, int InCount, byte[] OutBuffer, int OutStartIndex, ref int OutCount, string Password)
		{
			// Checks the license before delegating to DecryptChecked.
			SBUtils.__Global.CheckLicenseKey();
			DecryptChecked(InBuffer, InStartIndex, InCount, OutBuffer, OutStartIndex, ref OutCount, Password);
		}

		internal void DecryptChecked(byte[] InBuffer, int InStartIndex, int InCount, byte[] OutBuffer, int OutStartIndex, ref int OutCount, string Password)
		{
			// OutCount zero is a size query: it returns InCount as the space needed and decrypts
			// nothing, so callers typically call once with zero and again with a buffer.
			if (OutCount == 0)
			{
				OutCount = InCount;
			}
			else if (__Global.SB_PKCS5_PBES_FUNCTIONS[FIndex] == SB_PBES1)
			{
				DecryptPBES1(InBuffer, InStartIndex, InCount, OutBuffer, OutStartIndex, ref OutCount, Password);
			}
			else if (__Global.SB_PKCS5_PBES_FUNCTIONS[FIndex] == SB_PBES2)
			{
				DecryptPBES2(InBuffer, InStartIndex, InCount, OutBuffer, OutStartIndex, ref OutCount, Password);
			}
			else
				throw new EElPKCS5UnsupportedError(string.Format("Unsupported algorithm: {0}", SBStrUtils.__Global.IntToStr(__Global.SB_PKCS5_PBES_FUNCTIONS[FIndex])));
		}

		/// <summary>
		/// Encrypts the data. 
		/// </summary>
		/// <param name="InBuffer">contains the data to encrypt</param>
		/// <param name="InStartIndex">the location inside buffer in bytes where the data to encrypt starts</param>
		/// <param name="InCount">length of the data to encrypt</param>
		/// <param name="OutBuffer">on output contains encrypted data</param>
		/// <param name="OutStartIndex">the location inside buffer in bytes where the encrypted data starts</param>
		/// <param name="OutCount">length of the encrypted data</param>
		/// <param name="Password">password to protect the data</param>
		public void Encrypt(byte[] InBuffer, int InStartIndex, int InCount, byte[] OutBuffer, int OutStartIndex, ref int OutCount, string Password)
		{
			// Checks the license before delegating to EncryptChecked.
			SBUtils.__Global.CheckLicenseKey();
			EncryptChecked(InBuffer, InStartIndex, InCount, OutBuffer, OutStartIndex, ref OutCount, Password);
		}

		internal void EncryptChecked(byte[] InBuffer, int InStartIndex, int InCount, byte[] OutBuffer, int OutStartIndex, ref int OutCount, string Password)
		{
			if (OutCount == 0)
			{
				// Size query: reports InCount plus 32 bytes of room for padding, e.g. 100 input
				// bytes gives 132; nothing is encrypted.
				OutCount = InCount + 32;
			}
			else if (__Global.SB_PKCS5_PBES_FUNCTIONS[FIndex] == SB_PBES1)
			{
				EncryptPBES1(InBuffer, InStartIndex, InCount, OutBuffer, OutStartIndex, ref OutCount, Password);
			}
			else if (__Global.SB_PKCS5_PBES_FUNCTIONS[FIndex] == SB_PBES2)
			{
				EncryptPBES2(InBuffer, InStartIndex, InCount, OutBuffer, OutStartIndex, ref OutCount, Password);
			}
			else
				throw new EElPKCS5UnsupportedError(string.Format("Unsupported algorithm: {0}", SBStrUtils.__Global.IntToStr(__Global.SB_PKCS5_PBES_FUNCTIONS[FIndex])));
		}

		/// <summary>
		/// Returns true if cryptographic algorithm provided is supported. 
		/// </summary>
		/// <param name="Alg">Integer code corresponding to a algorithm.</param>
		public static bool IsAlgorithmSupported(int Alg)
		{
			// Linear scan of the supported algorithm-code table; false when no entry equals Alg.
			bool Result = false;
			int tempForUpperBound = __Global.SB_PKCS5_SUPPORTED_ALGs.Length - 1;
			int tempForIndex = 0;

			Result = false;
			tempForUpperBound = __Global.SB_PKCS5_SUPPORTED_ALGs.Length - 1;
			tempForIndex = 0;
			while (tempForIndex <= tempForUpperBound)
			{
				if (Alg == __Global.SB_PKCS5_SUPPORTED_ALGs[tempForIndex])
				{
					Result = true;
					break;
				}
				++tempForIndex;
			}
			return Result;
		}

		/// <summary>
		/// Returns true if cryptographic algorithm with provided OID is supported. 
		/// </summary>
		/// <param name="OID">Cryptographic algorithm OID.</param>
		public static bool IsAlgorithmSupported(byte[] OID)
		{
			// Linear scan of the supported-OID table comparing byte content.
			bool Result = false;
			int tempForUpperBound = __Global.SB_PKCS5_SUPPORTED_OIDs.Length - 1;
			int tempForIndex = 0;

			Result = false;
			tempForUpperBound = __Global.SB_PKCS5_SUPPORTED_OIDs.Length - 1;
			tempForIndex = 0;
			while (tempForIndex <= tempForUpperBound)
			{
				if (SBUtils.__Global.CompareContent(OID, __Global.SB_PKCS5_SUPPORTED_OIDs[tempForIndex]))
				{
					Result = true;
					break;
				}
				++tempForIndex;
			}
			return Result;
		}

		/// <summary>
		/// Returns cryptographic algorithm ID corresponding to the OID provided. 
		/// </summary>
		/// <param name="OID">Cryptographic algorithm OID.</param>
		public static int GetAlgorithmByOID(byte[] OID)
		{
			// Returns the algorithm code at the same index as the matching OID, relying on the OID
			// and algorithm tables being parallel; 32767, the same value as
			// SECUREBLACKBOX_UNKNOWN, means no match.
			int tempForUpperBound = __Global.SB_PKCS5_SUPPORTED_OIDs.Length - 1;
			int tempForIndex = 0;

			int Result = 32767;
			tempForUpperBound = __Global.SB_PKCS5_SUPPORTED_OIDs.Length - 1;
			tempForIndex = 0;
			while (tempForIndex <= tempForUpperBound)
			{
				if (SBUtils.__Global.CompareContent(OID, __Global.SB_PKCS5_SUPPORTED_OIDs[tempForIndex]))
				{
					Result = __Global.SB_PKCS5_SUPPORTED_ALGs[tempForIndex];
					break;
				}
				++tempForIndex;
			}
			return Result;
		}

		/// <summary>
		/// Returns the used encryption algorithm. 
		/// </summary>
		///<remarks>The Algorithm property specifies the encryption algorithm used. Possible values include:
		///
		///<list>
		///<item>SB_ALGORITHM_CNT_DES</item>
		///<item>SB_ALGORITHM_CNT_3DES</item>
		///<item>SB_ALGORITHM_CNT_RC2</item>
		///</list>
		///
		///</remarks>
		public int Algorithm
		{
			// Holds the cipher code chosen by parsing or by the constructor; it stays unset if the
			// RC2 parameters cannot be parsed.
			get
			{
				int Result = 0;
				Result = FAlgorithm;
				return Result;
			}
		}

		/// <summary>
		/// Returns the type of PKCS#5 standard encryption algorithm. 
		/// </summary>
		///<remarks>The Version property contains typically either sbP5v1 or sbP5v2. 
		///Use the sbP5v1 value to read encrypted containers which use the PKCS#5 v.1.5 
		///legacy encryption, and sbP5v2 for the PKCS#5 v.2.0 encryption.
		///</remarks>
		public TSBPKCS5Version Version
		{
			get
			{
				TSBPKCS5Version Result = TSBPKCS5Version.sbP5v1;
				Result = FVersion;
				return Result;
			}
		}

		/// <summary>
		/// Contains the PBE algorithm ID. 
		/// </summary>
		public byte[] EncryptionAlgorithmOID
		{
			// Returns the stored array itself, so changes made by a caller affect this instance.
			get
			{
				byte[] Result = null;
				Result = FEncryptionAlgorithm;
				return Result;
			}
		}

		/// <summary>
		/// Contains the PBE parameters. 
		/// </summary>
		public byte[] EncryptionAlgorithmParams
		{
			// Returns the stored array itself; for generated instances it is the WriteESParams
			// output.
			get
			{
				byte[] Result = null;
				Result = FEncryptionAlgorithmParams;
				return Result;
			}
		}

		/// <summary>
		/// Big-endian 4-byte encoding used for the PBKDF2 block index, e.g. 258 gives 00 00 01 02.
		/// </summary>
		private static byte[] GetBytesOfUInt32(int Value)
		{
			byte[] Result = null;

			SBUtils.__Global.SetLength(ref Result, 4);
			Result[0] = (byte)(Value >> 24);
			Result[1] = (byte)((Value >> 16) & 0xFF);
			Result[2] = (byte)((Value >> 8) & 0xFF);
			Result[3] = (byte)(Value & 0xFF);

			return Result;
		}
	}
}
