/*
 * Computes message digests (MD2, MD5, SHA-1, SHA-224/256/384/512, RIPEMD-160) and HMAC over each
 * of them except MD2, incrementally, by driving context structures from the hash units. The
 * constructor checks the algorithm and calls InitializeDigest. Update feeds data through
 * UpdateDigest into the one context picked by FAlgorithm, and Finish runs FinalizeDigest and hands
 * back FDigest. For HMAC, InitializeDigest hashes the key XOR 0x36 into the fresh context and
 * keeps the possibly shortened key in FHMACKey, which FinalizeDigest reuses for the outer pass
 * with 0x5C. A new message starts with Reset, which reruns InitializeDigest; an exception type for
 * OCSP parse errors follows the class.
 */
using SBMD;
using SBSHA;
using SBSHA2;
using SBRIPEMD;
using System;
using System.IO;
using System.Runtime.InteropServices;
using SBUtils;
using SBCryptoProv;
namespace SBCryptoProvBuiltInHash
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)] public class TElBuiltInHashFunction
	{
		/// <summary>
		/// Codes matched in every switch below; FUseHMAC comes from SBConstants.IsMACAlgorithm on
		/// the same value, so these numbers must agree with the codes SBConstants uses.
		/// </summary>
		private const int ALG_DGST_SHA1 = 0x7101;
		private const int ALG_DGST_MD5 = 0x7102;
		private const int ALG_DGST_MD2 = 0x7103;
		private const int ALG_DGST_SHA256 = 0x7104;
		private const int ALG_DGST_SHA384 = 0x7105;
		private const int ALG_DGST_SHA512 = 0x7106;
		private const int ALG_DGST_SHA224 = 0x7107;
		private const int ALG_DGST_RIPEMD160 = 0x7109;

		private const int ALG_MAC_HMACSHA1 = 0x7301;
		private const int ALG_MAC_HMACSHA224 = 0x7302;
		private const int ALG_MAC_HMACSHA256 = 0x7303;
		private const int ALG_MAC_HMACSHA384 = 0x7304;
		private const int ALG_MAC_HMACSHA512 = 0x7305;
		private const int ALG_MAC_HMACMD5 = 0x7306;
		private const int ALG_MAC_HMACRIPEMD160 = 0x7307;

		/// <summary>
		/// Compared with the result of GetHashAlgorithmByOID in GetDigestSizeBits(byte[]) before
		/// any size is asked for.
		/// </summary>
		private const int ALG_UNKNOWN = 0x7FFF;

		/// <summary>
		/// Set in the constructor; selects the context and branch taken in each switch.
		/// </summary>
		private int FAlgorithm;
		
		private TMD2Context FCtxMD2;
		
		private TMD5Context FCtxMD5;
		
		private TSHA1Context FCtxSHA1;
		
		/// <summary>
		/// Shared by SHA-224 and SHA-256, which both initialize, update and finalize this one
		/// context.
		/// </summary>
		private TSHA256Context FCtxSHA256;
		
		/// <summary>
		/// Shared by SHA-384 and SHA-512 in the same way.
		/// </summary>
		private TSHA512Context FCtxSHA512;
		
		private TRMD160Context FCtxRMD160;
		
		/// <summary>
		/// Result of the last FinalizeDigest; Finish returns this field's array directly.
		/// </summary>
		private byte[] FDigest;
		
		/// <summary>
		/// Must be a TElBuiltInMACKey when FUseHMAC is true; its Value bytes are the HMAC key.
		/// </summary>
		private TElCustomCryptoKey FKeyMaterial;
		
		/// <summary>
		/// True for MAC codes; set by the constructor from SBConstants and not changed afterwards
		/// except by Clone.
		/// </summary>
		private bool FUseHMAC;
		
		/// <summary>
		/// HMAC block length in bytes: 128 for HMAC-SHA384 and HMAC-SHA512, 64 for the rest; both
		/// pads have this length.
		/// </summary>
		private int FHMACBlockSize;

		/// <summary>
		/// The bytes actually XORed into both pads: the key bytes, or their digest when the key is
		/// longer than one block.
		/// </summary>
		private byte[] FHMACKey;

		#region Internal methods implementation

		/// <summary>
		/// Puts the context for FAlgorithm in its start state and, for HMAC, first builds the inner
		/// pad and absorbs it so that data given to Update follows the key block. Called by the
		/// constructor and by Reset.
		/// </summary>
		private void InitializeDigest()
		{
			byte[] HMACBuf = null;
			TMessageDigest128 md5digest;
			TMessageDigest160 sha1digest, rmddigest;
			TMessageDigest224 sha224digest;
			TMessageDigest256 sha256digest;
			TMessageDigest384 sha384digest;
			TMessageDigest512 sha512digest;
			byte[] buf;
			int I;
			if (FUseHMAC)
			{
				// The pad length follows the block size of the underlying hash.
				if (FAlgorithm == ALG_MAC_HMACSHA384 || FAlgorithm == ALG_MAC_HMACSHA512)
					FHMACBlockSize = 128;
				else
					FHMACBlockSize = 64;

				// A null key also fails this test, so every MAC instance needs a TElBuiltInMACKey.
				if (!(FKeyMaterial is TElBuiltInMACKey))
					throw new EElHashFunctionError("Invalid key material");
				// Keys longer than one block are replaced by their digest with the same hash.
				// Example: a 100-byte key for HMAC-SHA256 exceeds 64 and becomes 32 bytes; a key
				// of exactly 64 bytes is used as it is.
				if ((FKeyMaterial.Value != null ? FKeyMaterial.Value.Length : 0) > FHMACBlockSize)
				{
					buf = SBUtils.__Global.CloneArray(FKeyMaterial.Value);
					if (FAlgorithm == ALG_MAC_HMACMD5)
					{
						md5digest = SBMD.__Global.HashMD5(buf, (uint)(buf != null ? buf.Length : 0));
						buf = SBUtils.__Global.StructureToByteArray(md5digest);
					}
					else
					{
						if (FAlgorithm == ALG_MAC_HMACSHA1)
						{
							sha1digest = SBSHA.__Global.HashSHA1(buf, (uint)(buf != null ? buf.Length : 0));
							buf = SBUtils.__Global.StructureToByteArray(sha1digest);
						}
						else
						{
							if (FAlgorithm == ALG_MAC_HMACSHA224)
							{
								sha224digest = SBSHA2.__Global.HashSHA224(buf, 0, (uint)(buf != null ? buf.Length : 0));
								buf = SBUtils.__Global.StructureToByteArray(sha224digest);
							}
							else
							{
								if (FAlgorithm == ALG_MAC_HMACSHA256)
								{
									sha256digest = SBSHA2.__Global.HashSHA256(buf, 0, (uint)(buf != null ? buf.Length : 0));
									buf = SBUtils.__Global.StructureToByteArray(sha256digest);
								}
								else
								{
									if (FAlgorithm == ALG_MAC_HMACSHA384)
									{
										sha384digest = SBSHA2.__Global.HashSHA384(buf, 0, (uint)(buf != null ? buf.Length : 0));
										buf = SBUtils.__Global.StructureToByteArray(sha384digest);
									}
									else
									{
										if (FAlgorithm == ALG_MAC_HMACSHA512)
										{
											sha512digest = SBSHA2.__Global.HashSHA512(buf, 0, (uint)(buf != null ? buf.Length : 0));
											buf = SBUtils.__Global.StructureToByteArray(sha512digest);
										}
										else
										{
											if (FAlgorithm == ALG_MAC_HMACRIPEMD160)
											{
												rmddigest = SBRIPEMD.__Global.HashRMD160(buf, (uint)(buf != null ? buf.Length : 0));
												buf = SBUtils.__Global.StructureToByteArray(rmddigest);
											}
											else
											{
												// Reached only when FAlgorithm is a MAC code that
												// has no branch above.
												throw new EElHashFunctionUnsupportedError(string.Format("Unsupported algorithm ({0})", FAlgorithm));
											}
										}
									}
								}
							}
						}
					}
					// The shortened key is kept in FHMACKey so that FinalizeDigest
					// builds the outer pad from the same bytes as the inner pad.
				}
				else
					buf = SBUtils.__Global.CloneArray(FKeyMaterial.Value);
				FHMACKey = buf;
				// Inner pad: fill one block with 0x36, then XOR the key into its first bytes. With
				// a 32-byte key and a 64-byte block, bytes 0..31 become key XOR 0x36 and bytes
				// 32..63 stay 0x36.
				SBUtils.__Global.SetLength(ref HMACBuf, FHMACBlockSize);
				SBUtils.__Global.FillChar(HMACBuf, FHMACBlockSize, (byte)0x36, 0);
				// The upper bound is length minus one, so a null or empty key gives -1, the loop
				// does not run, and the pad stays all 0x36.
				for (I = 0; I <= ((buf != null ? buf.Length : 0) - 1); I++)
					HMACBuf[I] = (byte)(HMACBuf[I] ^ buf[I]);
			}

			// Plain digests only initialize; MAC cases also hash the full inner pad, which is
			// built above because FUseHMAC is true for exactly those codes.
			switch (FAlgorithm)
			{
				case ALG_DGST_SHA1:
					SBSHA.__Global.InitializeSHA1(ref FCtxSHA1);
					break;
				case ALG_DGST_MD5:
					SBMD.__Global.InitializeMD5(ref FCtxMD5);
					break;
				case ALG_DGST_MD2:
					SBMD.__Global.InitializeMD2(ref FCtxMD2);
					break;
				case ALG_DGST_SHA256:
					SBSHA2.__Global.InitializeSHA256(ref FCtxSHA256);
					break;
				case ALG_DGST_SHA384:
					// SHA-384 runs on the SHA-512 context, started with its own initial values.
					SBSHA2.__Global.InitializeSHA384(ref FCtxSHA512);
					break;
				case ALG_DGST_SHA512:
					SBSHA2.__Global.InitializeSHA512(ref FCtxSHA512);
					break;
				case ALG_DGST_SHA224:
					// SHA-224 likewise runs on the SHA-256 context.
					SBSHA2.__Global.InitializeSHA224(ref FCtxSHA256);
					break;
				case ALG_DGST_RIPEMD160:
					SBRIPEMD.__Global.InitializeRMD160(ref FCtxRMD160);
					break;
				case ALG_MAC_HMACMD5:
					SBMD.__Global.InitializeMD5(ref FCtxMD5);
					SBMD.__Global.HashMD5(ref FCtxMD5, HMACBuf, (uint)FHMACBlockSize);
					break;
				case ALG_MAC_HMACSHA1:
					SBSHA.__Global.InitializeSHA1(ref FCtxSHA1);
					SBSHA.__Global.HashSHA1(ref FCtxSHA1, HMACBuf, (uint)FHMACBlockSize);
					break;
				case ALG_MAC_HMACSHA224:
					SBSHA2.__Global.InitializeSHA224(ref FCtxSHA256);
					SBSHA2.__Global.HashSHA224(ref FCtxSHA256, HMACBuf, 0, (uint)FHMACBlockSize);
					break;
				case ALG_MAC_HMACSHA256:
					SBSHA2.__Global.InitializeSHA256(ref FCtxSHA256);
					SBSHA2.__Global.HashSHA256(ref FCtxSHA256, HMACBuf, 0, (uint)FHMACBlockSize);
					break;
				case ALG_MAC_HMACSHA384:
					SBSHA2.__Global.InitializeSHA384(ref FCtxSHA512);
					SBSHA2.__Global.HashSHA384(ref FCtxSHA512, HMACBuf, 0, (uint)FHMACBlockSize);
					break;
				case ALG_MAC_HMACSHA512:
					SBSHA2.__Global.InitializeSHA512(ref FCtxSHA512);
					SBSHA2.__Global.HashSHA512(ref FCtxSHA512, HMACBuf, 0, (uint)FHMACBlockSize);
					break;
				case ALG_MAC_HMACRIPEMD160:
					SBRIPEMD.__Global.InitializeRMD160(ref FCtxRMD160);
					SBRIPEMD.__Global.HashRMD160(ref FCtxRMD160, HMACBuf, (uint)FHMACBlockSize);
					break;
				default:
					throw new EElHashFunctionUnsupportedError(string.Format("Unsupported algorithm ({0})", FAlgorithm));
			}
		}
		
		/// <summary>
		/// Adds Count bytes of Buffer from StartIndex to the active context; each MAC code shares
		/// the branch of its base hash because the inner pad is already absorbed.
		/// </summary>
		private void UpdateDigest(byte[] Buffer, int StartIndex, int Count)
		{
			byte[] buf;
			switch (FAlgorithm)
			{
				case ALG_DGST_MD2:
					SBMD.__Global.HashMD2(ref FCtxMD2, Buffer, StartIndex, Count);
					break;
				case ALG_DGST_MD5:
				case ALG_MAC_HMACMD5:
					// The MD5, SHA-1 and RIPEMD-160 calls here take only a buffer and a length, so
					// the slice is cut out first; the SHA-2 and MD2 calls take the start index
					// directly.
					buf = SBUtils.__Global.CloneBuffer(Buffer, StartIndex, Count);
					SBMD.__Global.HashMD5(ref FCtxMD5, buf, (uint)Count);
					break;
				case ALG_DGST_SHA1:
				case ALG_MAC_HMACSHA1:
					buf = SBUtils.__Global.CloneBuffer(Buffer, StartIndex, Count);
					SBSHA.__Global.HashSHA1(ref FCtxSHA1, buf, (uint)Count);
					break;
				case ALG_DGST_SHA224:
				case ALG_MAC_HMACSHA224:
					SBSHA2.__Global.HashSHA224(ref FCtxSHA256, Buffer, StartIndex, (uint)Count);
					break;
				case ALG_DGST_SHA256:
				case ALG_MAC_HMACSHA256:
					SBSHA2.__Global.HashSHA256(ref FCtxSHA256, Buffer, StartIndex, (uint)Count);
					break;
				case ALG_DGST_SHA512:
				case ALG_MAC_HMACSHA512:
					SBSHA2.__Global.HashSHA512(ref FCtxSHA512, Buffer, StartIndex, (uint)Count);
					break;
				case ALG_DGST_SHA384:
				case ALG_MAC_HMACSHA384:
					SBSHA2.__Global.HashSHA384(ref FCtxSHA512, Buffer, StartIndex, (uint)Count);
					break;
				case ALG_DGST_RIPEMD160:
				case ALG_MAC_HMACRIPEMD160:
					buf = SBUtils.__Global.CloneBuffer(Buffer, StartIndex, Count);
					SBRIPEMD.__Global.HashRMD160(ref FCtxRMD160, buf, (uint)Count);
					break;
				default:
					throw new EElHashFunctionUnsupportedError(string.Format(
						"Unsupported algorithm ({0})", FAlgorithm));
			}
		}
		
		/// <summary>
		/// Closes the hash into FDigest. For HMAC it finishes the inner hash, starts the same
		/// context again, hashes the outer pad followed by that inner digest and finishes once
		/// more, giving H(key^0x5C || H(key^0x36 || data)).
		/// </summary>
		private void FinalizeDigest()
		{
			byte[] HMACBuf = null;
			TMessageDigest128 md5digest;
			TMessageDigest160 sha1digest, rmddigest;
			TMessageDigest224 sha224digest;
			TMessageDigest256 sha256digest;
			TMessageDigest384 sha384digest;
			TMessageDigest512 sha512digest;
			int I;
			if (FUseHMAC)
			{
				SBUtils.__Global.SetLength(ref HMACBuf, FHMACBlockSize);
				// Outer pad: the key XOR 0x5C, padded the same way. It is built from the same key
				// as the inner pad, taken at construction or the last Reset.
				SBUtils.__Global.FillChar(HMACBuf, FHMACBlockSize, (byte)0x5C, 0);
				// Same bound rule as the inner pad: a null FHMACKey leaves a pure 0x5C block.
				for (I = 0; I <= ((FHMACKey != null ? FHMACKey.Length : 0) - 1); I++)
					HMACBuf[I] = (byte)(HMACBuf[I] ^ FHMACKey[I]);
			}

			switch (FAlgorithm)
			{
				case ALG_DGST_MD2:
					// MD2 yields 128 bits, so its result uses the 128-bit digest structure.
					md5digest = SBMD.__Global.FinalizeMD2(ref FCtxMD2);
					FDigest = SBUtils.__Global.StructureToByteArray(md5digest);
					break;
				case ALG_DGST_MD5:
					md5digest = SBMD.__Global.FinalizeMD5(ref FCtxMD5);
					FDigest = SBUtils.__Global.StructureToByteArray(md5digest);
					break;
				case ALG_DGST_SHA1:
					sha1digest = SBSHA.__Global.FinalizeSHA1(ref FCtxSHA1);
					FDigest = SBUtils.__Global.StructureToByteArray(sha1digest);
					break;
				case ALG_DGST_SHA224:
					sha224digest = SBSHA2.__Global.FinalizeSHA224(ref FCtxSHA256);
					FDigest = SBUtils.__Global.StructureToByteArray(sha224digest);
					break;
				case ALG_DGST_SHA256:
					sha256digest = SBSHA2.__Global.FinalizeSHA256(ref FCtxSHA256);
					FDigest = SBUtils.__Global.StructureToByteArray(sha256digest);
					break;
				case ALG_DGST_SHA512:
					sha512digest = SBSHA2.__Global.FinalizeSHA512(ref FCtxSHA512);
					FDigest = SBUtils.__Global.StructureToByteArray(sha512digest);
					break;
				case ALG_DGST_SHA384:
					sha384digest = SBSHA2.__Global.FinalizeSHA384(ref FCtxSHA512);
					FDigest = SBUtils.__Global.StructureToByteArray(sha384digest);
					break;
				case ALG_DGST_RIPEMD160:
					rmddigest = SBRIPEMD.__Global.FinalizeRMD160(ref FCtxRMD160);
					FDigest = SBUtils.__Global.StructureToByteArray(rmddigest);
					break;
				case ALG_MAC_HMACMD5:
					// The inner digest becomes the message of the outer pass.
					md5digest = SBMD.__Global.FinalizeMD5(ref FCtxMD5);
					FDigest = SBUtils.__Global.StructureToByteArray(md5digest);
					// The outer pass reuses the same context, so after this the inner state is
					// gone.
					SBMD.__Global.InitializeMD5(ref FCtxMD5);
					SBMD.__Global.HashMD5(ref FCtxMD5, HMACBuf, (uint)FHMACBlockSize);
					SBMD.__Global.HashMD5(ref FCtxMD5, FDigest, (uint)(FDigest != null ? FDigest.Length : 0));
					md5digest = SBMD.__Global.FinalizeMD5(ref FCtxMD5);
					FDigest = SBUtils.__Global.StructureToByteArray(md5digest);
					break;
				case ALG_MAC_HMACSHA1:
					sha1digest = SBSHA.__Global.FinalizeSHA1(ref FCtxSHA1);
					FDigest = SBUtils.__Global.StructureToByteArray(sha1digest);
					SBSHA.__Global.InitializeSHA1(ref FCtxSHA1);
					SBSHA.__Global.HashSHA1(ref FCtxSHA1, HMACBuf, (uint)FHMACBlockSize);
					SBSHA.__Global.HashSHA1(ref FCtxSHA1, FDigest, (uint)(FDigest != null ? FDigest.Length : 0));
					sha1digest = SBSHA.__Global.FinalizeSHA1(ref FCtxSHA1);
					FDigest = SBUtils.__Global.StructureToByteArray(sha1digest);
					break;
				case ALG_MAC_HMACSHA224:
					sha224digest = SBSHA2.__Global.FinalizeSHA224(ref FCtxSHA256);
					FDigest = SBUtils.__Global.StructureToByteArray(sha224digest);
					SBSHA2.__Global.InitializeSHA224(ref FCtxSHA256);
					SBSHA2.__Global.HashSHA224(ref FCtxSHA256, HMACBuf, 0, (uint)FHMACBlockSize);
					SBSHA2.__Global.HashSHA224(ref FCtxSHA256, FDigest, 0, (uint)(FDigest != null ? FDigest.Length : 0));
					sha224digest = SBSHA2.__Global.FinalizeSHA224(ref FCtxSHA256);
					FDigest = SBUtils.__Global.StructureToByteArray(sha224digest);
					break;
				case ALG_MAC_HMACSHA256:
					sha256digest = SBSHA2.__Global.FinalizeSHA256(ref FCtxSHA256);
					FDigest = SBUtils.__Global.StructureToByteArray(sha256digest);
					SBSHA2.__Global.InitializeSHA256(ref FCtxSHA256);
					SBSHA2.__Global.HashSHA256(ref FCtxSHA256, HMACBuf, 0, (uint)FHMACBlockSize);
					SBSHA2.__Global.HashSHA256(ref FCtxSHA256, FDigest, 0, (uint)(FDigest != null ? FDigest.Length : 0));
					sha256digest = SBSHA2.__Global.FinalizeSHA256(ref FCtxSHA256);
					FDigest = SBUtils.__Global.StructureToByteArray(sha256digest);
					break;
				case ALG_MAC_HMACSHA512:
					sha512digest = SBSHA2.__Global.FinalizeSHA512(ref FCtxSHA512);
					FDigest = SBUtils.__Global.StructureToByteArray(sha512digest);
					SBSHA2.__Global.InitializeSHA512(ref FCtxSHA512);
					SBSHA2.__Global.HashSHA512(ref FCtxSHA512, HMACBuf, 0, (uint)FHMACBlockSize);
					SBSHA2.__Global.HashSHA512(ref FCtxSHA512, FDigest, 0, (uint)(FDigest != null ? FDigest.Length : 0));
					sha512digest = SBSHA2.__Global.FinalizeSHA512(ref FCtxSHA512);
					FDigest = SBUtils.__Global.StructureToByteArray(sha512digest);
					break;
				case ALG_MAC_HMACSHA384:
					sha384digest = SBSHA2.__Global.FinalizeSHA384(ref FCtxSHA512);
					FDigest = SBUtils.__Global.StructureToByteArray(sha384digest);
					SBSHA2.__Global.InitializeSHA384(ref FCtxSHA512);
					SBSHA2.__Global.HashSHA384(ref FCtxSHA512, HMACBuf, 0, (uint)FHMACBlockSize);
					SBSHA2.__Global.HashSHA384(ref FCtxSHA512, FDigest, 0, (uint)(FDigest != null ? FDigest.Length : 0));
					sha384digest = SBSHA2.__Global.FinalizeSHA384(ref FCtxSHA512);
					FDigest = SBUtils.__Global.StructureToByteArray(sha384digest);
					break;
				case ALG_MAC_HMACRIPEMD160:
					rmddigest = SBRIPEMD.__Global.FinalizeRMD160(ref FCtxRMD160);
					FDigest = SBUtils.__Global.StructureToByteArray(rmddigest);
					SBRIPEMD.__Global.InitializeRMD160(ref FCtxRMD160);
					SBRIPEMD.__Global.HashRMD160(ref FCtxRMD160, HMACBuf, (uint)FHMACBlockSize);
					SBRIPEMD.__Global.HashRMD160(ref FCtxRMD160, FDigest, (uint)(FDigest != null ? FDigest.Length : 0));
					rmddigest = SBRIPEMD.__Global.FinalizeRMD160(ref FCtxRMD160);
					FDigest = SBUtils.__Global.StructureToByteArray(rmddigest);
					break;
				default:
					throw new EElHashFunctionUnsupportedError(string.Format(
						"Unsupported algorithm ({0})", FAlgorithm));
			}
		}
		
		#endregion
		
		

		#region External methods implementation

		/// <summary>
		/// Key may be omitted for plain digests; for MAC codes InitializeDigest rejects anything
		/// but a TElBuiltInMACKey. An unsupported code throws either here or from inside
		/// IsAlgorithmSupported.
		/// </summary>
		public TElBuiltInHashFunction(int Algorithm, TElCustomCryptoKey Key = null)
		{
			if (IsAlgorithmSupported(Algorithm))
			{
				FAlgorithm = Algorithm;
				FUseHMAC = SBConstants.__Global.IsMACAlgorithm(FAlgorithm);
				FKeyMaterial = Key;
				InitializeDigest();
			}
			else
			{
				throw new EElHashFunctionUnsupportedError(string.Format("Unsupported algorithm ({0})", Algorithm));
			}
		}
		
		/// <summary>
		/// Starts the current message over and, for HMAC, reads KeyMaterial again to rebuild the
		/// pads.
		/// </summary>
		public void Reset()
		{
			InitializeDigest();
		}
		
		public void Update(byte[] Buffer, int StartIndex, int Count)
		{
			UpdateDigest(Buffer, StartIndex, Count);
		}
		
		/// <summary>
		/// Hashes from the stream's current position: Count 0 means the rest of the stream, a
		/// larger Count is cut to what remains. Example: length 100000 at position 0 with Count 0
		/// reads 32768, 32768, 32768 and 1696 bytes. Length and Position are read, so the stream
		/// must support them.
		/// </summary>
		public void Update(Stream Stream, long Count = 0)
		{
			byte[] Buffer = new byte[32768];
			int N;
			if (Count == 0)
				Count = Stream.Length - Stream.Position;
			else
				Count = SBUtils.__Global.Min(Count, Stream.Length - Stream.Position);
			while (Count > 0)
			{
				// Each read asks for at most one buffer, and Count drops by the bytes actually
				// read, so a short read just leads to another pass.
				N = Stream.Read(Buffer, 0,(int)(SBUtils.__Global.Min(Count, (long)(Buffer != null ? Buffer.Length : 0))));
				UpdateDigest(Buffer, 0, N);
				Count -= N;
			}
		}
		
		/// <summary>
		/// Finish does not call InitializeDigest; Reset is what starts the next message.
		/// </summary>
		public byte[] Finish()
		{
			FinalizeDigest();
			return FDigest;
		}
		
		/// <summary>
		/// Builds a second instance that continues the current message: the constructor sets the
		/// algorithm and, for HMAC, rebuilds FHMACKey from KeyMaterial, then every context is
		/// started and its running fields copied over. Buffer copies are 16 bytes for MD2, 64 for
		/// MD5, SHA-1, RIPEMD-160 and SHA-256, and 128 for SHA-512.
		/// </summary>
		public TElBuiltInHashFunction Clone()
		{
			TElBuiltInHashFunction Result = new TElBuiltInHashFunction(FAlgorithm, FKeyMaterial);
			Result.FAlgorithm = FAlgorithm;
			Result.FUseHMAC = FUseHMAC;
			Result.FHMACBlockSize = FHMACBlockSize;
			// All contexts are started and copied whichever one FAlgorithm uses, so this part does
			// not branch on the algorithm.
			SBMD.__Global.InitializeMD2(ref Result.FCtxMD2);
			SBMD.__Global.InitializeMD5(ref Result.FCtxMD5);
			SBSHA.__Global.InitializeSHA1(ref Result.FCtxSHA1);
			SBSHA2.__Global.InitializeSHA224(ref Result.FCtxSHA256);
			SBSHA2.__Global.InitializeSHA256(ref Result.FCtxSHA256);
			SBSHA2.__Global.InitializeSHA512(ref Result.FCtxSHA512);
			SBSHA2.__Global.InitializeSHA384(ref Result.FCtxSHA512);
			SBRIPEMD.__Global.InitializeRMD160(ref Result.FCtxRMD160);
			Result.FCtxMD2.Size = FCtxMD2.Size;
			SBUtils.__Global.Move(FCtxMD2.Buffer, 0, Result.FCtxMD2.Buffer, 0, 16);
			Result.FCtxMD2.BufSize = FCtxMD2.BufSize;
			SBUtils.__Global.Move(FCtxMD2.Checksum, 0, Result.FCtxMD2.Checksum, 0, 16);
			SBUtils.__Global.Move(FCtxMD2.State, 0, Result.FCtxMD2.State, 0, 16);
			Result.FCtxMD5.Size = FCtxMD5.Size;
			SBUtils.__Global.Move(FCtxMD5.Buffer, 0, Result.FCtxMD5.Buffer, 0, 64);
			Result.FCtxMD5.BufSize = FCtxMD5.BufSize;
			Result.FCtxMD5.A = FCtxMD5.A;
			Result.FCtxMD5.B = FCtxMD5.B;
			Result.FCtxMD5.C = FCtxMD5.C;
			Result.FCtxMD5.D = FCtxMD5.D;
			Result.FCtxSHA1.Size = FCtxSHA1.Size;
			SBUtils.__Global.Move(FCtxSHA1.Buffer, 0, Result.FCtxSHA1.Buffer, 0, 64);
			Result.FCtxSHA1.BufSize = FCtxSHA1.BufSize;
			Result.FCtxSHA1.A = FCtxSHA1.A;
			Result.FCtxSHA1.B = FCtxSHA1.B;
			Result.FCtxSHA1.C = FCtxSHA1.C;
			Result.FCtxSHA1.D = FCtxSHA1.D;
			Result.FCtxSHA1.E = FCtxSHA1.E;
			SBUtils.__Global.Move(FCtxRMD160.Buffer, 0, Result.FCtxRMD160.Buffer, 0, 64);
			Result.FCtxRMD160.BufSize = FCtxRMD160.BufSize;
			Result.FCtxRMD160.MessageSizeLo = FCtxRMD160.MessageSizeLo;
			Result.FCtxRMD160.MessageSizeHi = FCtxRMD160.MessageSizeHi;
			Result.FCtxRMD160.h1 = FCtxRMD160.h1;
			Result.FCtxRMD160.h2 = FCtxRMD160.h2;
			Result.FCtxRMD160.h3 = FCtxRMD160.h3;
			Result.FCtxRMD160.h4 = FCtxRMD160.h4;
			Result.FCtxRMD160.h5 = FCtxRMD160.h5;
			SBUtils.__Global.Move(FCtxSHA256.Buffer, 0, Result.FCtxSHA256.Buffer, 0, 64);
			Result.FCtxSHA256.Size = FCtxSHA256.Size;
			Result.FCtxSHA256.BufSize = FCtxSHA256.BufSize;
			Result.FCtxSHA256.A = FCtxSHA256.A;
			Result.FCtxSHA256.B = FCtxSHA256.B;
			Result.FCtxSHA256.C = FCtxSHA256.C;
			Result.FCtxSHA256.D = FCtxSHA256.D;
			Result.FCtxSHA256.E = FCtxSHA256.E;
			Result.FCtxSHA256.F = FCtxSHA256.F;
			Result.FCtxSHA256.G = FCtxSHA256.G;
			Result.FCtxSHA256.H = FCtxSHA256.H;
			SBUtils.__Global.Move(FCtxSHA512.Buffer, 0, Result.FCtxSHA512.Buffer, 0, 128);
			Result.FCtxSHA512.Size = FCtxSHA512.Size;
			Result.FCtxSHA512.BufSize = FCtxSHA512.BufSize;
			Result.FCtxSHA512.A = FCtxSHA512.A;
			Result.FCtxSHA512.B = FCtxSHA512.B;
			Result.FCtxSHA512.C = FCtxSHA512.C;
			Result.FCtxSHA512.D = FCtxSHA512.D;
			Result.FCtxSHA512.E = FCtxSHA512.E;
			Result.FCtxSHA512.F = FCtxSHA512.F;
			Result.FCtxSHA512.G = FCtxSHA512.G;
			Result.FCtxSHA512.H = FCtxSHA512.H;
			return Result;
		}
		
		/// <summary>
		/// True for a positive size and false for zero; GetDigestSizeBits throws when SBConstants
		/// reports a negative size, so such a code raises rather than returning false.
		/// </summary>
		public static bool IsAlgorithmSupported(int Algorithm)
		{
			return GetDigestSizeBits(Algorithm) > 0;
		}
		
		/// <summary>
		/// The OID is mapped to a code first; a result of ALG_UNKNOWN is passed on like any other
		/// code, so the answer rests on the size SBConstants gives for that value.
		/// </summary>
		public static bool IsAlgorithmSupported(byte[] OID)
		{
			int alg = SBConstants.__Global.GetHashAlgorithmByOID(OID);
			return IsAlgorithmSupported(alg);
		}
		
		/// <summary>
		/// Size in bits as reported by SBConstants; zero is returned as it is, and only negative
		/// values throw.
		/// </summary>
		public static int GetDigestSizeBits(int Algorithm)
		{
			int digestSize = SBConstants.__Global.GetDigestSizeBits(Algorithm);
			if (digestSize < 0)
			{
				throw new EElHashFunctionUnsupportedError(string.Format(
					"Unsupported algorithm ({0})", Algorithm));
			}
			return digestSize;
		}
		
		/// <summary>
		/// This overload rejects ALG_UNKNOWN itself and puts the OID in text form into the error
		/// message.
		/// </summary>
		public static int GetDigestSizeBits(byte[] OID)
		{
			int alg = SBConstants.__Global.GetHashAlgorithmByOID(OID);
			if ( alg != ALG_UNKNOWN )
				return GetDigestSizeBits(alg);
			else
				throw new EElHashFunctionUnsupportedError(string.Format(
					"Unsupported algorithm ({0})", SBStrUtils.__Global.OIDToStr(OID)));
		}
		
		/// <summary>
		/// Read-only from outside, so the algorithm cannot change after construction.
		/// </summary>
		public int Algorithm { get { return FAlgorithm; } }

		/// <summary>
		/// A new key takes effect for both the inner and the outer pad only at the next Reset.
		/// </summary>
		public TElCustomCryptoKey KeyMaterial
		{
			get { return FKeyMaterial; }
			// Only stores the reference; the type check on the key happens when InitializeDigest
			// next runs.
			set { FKeyMaterial = value; }
		}
		
		#endregion
	}
	
}

namespace SBOCSPCommon
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)] public partial class EOCSPParseError : SBUtils.ESecureBlackboxError
	{
		/// <summary>
		/// Each constructor forwards its arguments to ESecureBlackboxError unchanged.
		/// </summary>
		public EOCSPParseError() : base()
		{
		}

		public EOCSPParseError(string Message, System.Exception InnerException) : base(Message, InnerException)
		{
		}

		public EOCSPParseError(string Message) : base(Message)
		{
		}
		
		/// <summary>
		/// Code and the extra argument go to the base constructor as given.
		/// </summary>
		public EOCSPParseError(string Message, int Code, int @Fake = 0) : base(Message, Code, Fake)
		{
		}
	}
	
}
