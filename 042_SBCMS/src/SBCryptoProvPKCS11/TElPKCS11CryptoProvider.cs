/*
 * Exposes PKCS#11 token keys as a crypto provider that does RSA decryption and RSA or DSA signing
 * through a loaded token driver. It refuses encryption, verification, hashing, random generation
 * and key storage. Callers open a context with DecryptInit or SignInit and feed data through
 * DecryptUpdate or SignUpdate, which only collect it in the context's spool or hash. DecryptFinal
 * or SignFinal then call DecryptPKI or SignPKI twice, once to learn the output size and once to
 * fill the buffer, and those pin a mechanism and the buffers and call the driver held by
 * FStorage.Module in the key's session. OAEP decryption and PSS signing instead export the key's
 * secret to another provider found through the global provider manager. Keys and contexts handed
 * out are kept in FKeys and FContexts under FLock, which Init creates, so Init must run before
 * anything else.
 */
#pragma warning disable 1591
using System;
using System.Runtime.InteropServices;
using System.Collections;

namespace SBCryptoProvPKCS11
{
	/// <summary>
	///   External cryptography provider which uses PKCS#11 cryptographic tokens.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElPKCS11CryptoProvider : SBCryptoProv.TElExternalCryptoProvider
	{
		/// <summary>
		/// Algorithm numbers compared with Context.Algorithm and with the Algorithm arguments;
		/// these two are the only algorithms the provider accepts.
		/// </summary>
		private const int AlgorithmRSA = 29697;
		private const int AlgorithmDSA = 29698;
		/// <summary>
		/// Operation codes matched by IsOperationSupported and passed to GetSuitableProvider when
		/// work is handed to another provider.
		/// </summary>
		private const int OperationDecrypt = 2;
		private const int OperationSign = 4;
		private const int OperationDecryptKey = 9;
		private const int OperationVerify = 11;
		/// <summary>
		/// Class value GetAlgorithmClass reports for RSA and DSA.
		/// </summary>
		private const int AlgorithmClassAsymmetric = 3;
		/// <summary>
		/// Standard PKCS#11 mechanism identifiers for PKCS#1 v1.5 RSA and for DSA over supplied
		/// data; neither takes a parameter block, so pParameter stays zero below.
		/// </summary>
		private const uint CKM_RSA_PKCS = 0x1;
		private const uint CKM_DSA = 0x11;

		/// <summary>
		/// Decrypts one RSA block on the token with PKCS#1 v1.5 and follows a size-query protocol:
		/// when OutSize is below the modulus length it sets OutSize to that length and returns
		/// false without touching the token, so a first call with OutSize 0 learns the size. OAEP
		/// contexts leave for DecryptPKIOAEP before that check.
		/// </summary>
		private bool DecryptPKI(SBCryptoProv.TElCustomCryptoContext Context, byte[] Buffer, int StartIndex, int Size, ref byte [] OutBuffer, int OutStartIndex, ref int OutSize)
		{
			uint len;
			System.Runtime.InteropServices.GCHandle h1, h2, h3;

			// Fails before any context work when the storage holds no driver module, since every
			// token call below goes through FStorage.Module.HLib.
			CheckDriverAvailability();
			
			// Only contexts built by this provider carry the token key, algorithm and scheme flags
			// read below.
			if (!(Context is TElPKCS11CryptoContext))
				throw new EElPKCS11CryptoProviderError("Invalid context");

			TElPKCS11CryptoContext c = Context as TElPKCS11CryptoContext;
			// OAEP contexts never use a token mechanism; they are decrypted in software.
			if (c.FUseOAEP)
				return DecryptPKIOAEP(Context, Buffer, StartIndex, Size, ref OutBuffer, OutStartIndex, ref OutSize);

			bool result = false;
			// Modulus length in bytes, rounded up: a 2048-bit key gives ((2048 - 1) >> 3) + 1 =
			// 255 + 1 = 256, and a 1023-bit key gives 127 + 1 = 128.
			if (OutSize < ((c.FKey.Bits - 1) >> 3) + 1)
			{
				OutSize = ((c.FKey.Bits - 1) >> 3) + 1;
				return result;
			}

			SBPKCS11Common.CK_MECHANISM m;
			// Only RSA can decrypt; a DSA context reaches the throw below with its algorithm
			// number in the message.
			if (c.Algorithm == AlgorithmRSA)
			{
				m.mechanism = CKM_RSA_PKCS;
				m.pParameter = new IntPtr(0); m.ulParameterLen = 0;
				// len is the input length, used for the second room check; the real plaintext
				// length comes back later in retLen.
				len = (uint)Size;
			}
			else
				throw new EElPKCS11CryptoProviderError(string.Format("Certificate algorithm ({0}) does not support encryption", c.Algorithm));

			// Second size guard: with a null buffer, or less room than input bytes, OutSize
			// becomes the input length and nothing is decrypted.
			if (len > OutSize || OutBuffer == null)
			{
				OutSize = (int)len;
				result = false;
			}
			else
			{
				// GCHandle.Alloc boxes m, so the pinned copy holds the fields set above; the
				// handle is freed once C_DecryptInit has returned.
				h1 = GCHandle.Alloc(m, GCHandleType.Pinned);
				try
				{
					// Starts the decrypt operation in the key's own session on the key's object
					// handle; the driver's return value goes to PKCS11CheckError.
					SBPKCS11Base.__Global.PKCS11CheckError(33, SBPKCS11Base.__Global.C_DecryptInit(FStorage.Module.HLib, (c.FKey as TElPKCS11CryptoKey).FSessionHandle, h1.AddrOfPinnedObject(), (c.FKey as TElPKCS11CryptoKey).FHandle));
				}
				finally
				{
					h1.Free();
				}

				// retLen goes in as the room at OutStartIndex and comes back as the number of
				// bytes the driver wrote, following the PKCS#11 in/out length convention.
				uint retLen = (uint)OutSize;
				// Both arrays are pinned so the element addresses handed to the driver stay valid
				// while C_Decrypt runs.
				h2 = GCHandle.Alloc(Buffer, GCHandleType.Pinned);
				h3 = GCHandle.Alloc(OutBuffer, GCHandleType.Pinned);
				uint rv = SBPKCS11Base.__Global.C_Decrypt(FStorage.Module.HLib, (c.FKey as TElPKCS11CryptoKey).FSessionHandle, Marshal.UnsafeAddrOfPinnedArrayElement(Buffer, StartIndex), (uint)Size,
					Marshal.UnsafeAddrOfPinnedArrayElement(OutBuffer, OutStartIndex), ref retLen);
				h2.Free();
				h3.Free();
				// The driver result is checked only after both pins are freed.
				SBPKCS11Base.__Global.PKCS11CheckError(34, rv);
				OutSize = (int)retLen;
				result = true;
			}

			return result;
		}

		/// <summary>
		/// Decrypts with RSA-OAEP in software: the token key's secret is exported and imported into
		/// a fresh RSA key of a provider the global manager picks for decryption with the OAEP
		/// parameters, and that provider writes the plaintext to OutBuffer and sets OutSize. The
		/// key must be exportable, otherwise an error is thrown after the size check.
		/// </summary>
		private bool DecryptPKIOAEP(SBCryptoProv.TElCustomCryptoContext Context, byte[] Buffer, int StartIndex, int Size, ref byte [] OutBuffer, int OutStartIndex, ref int OutSize)
		{
			bool result = false;
			// Size needed on this path is (Bits >> 3) + 1, one byte more than a whole modulus when
			// Bits is a multiple of 8: 2048 bits gives 256 + 1 = 257.
			int iKeyLen = (((Context as TElPKCS11CryptoContext).FKey.Bits) >> 3) + 1;
			if (OutSize < iKeyLen)
			{
				OutSize = iKeyLen;
				return result;
			}
			TElPKCS11CryptoContext c = Context as TElPKCS11CryptoContext;
      if (!c.FKey.IsExportable)
        throw new EElPKCS11CryptoProviderError("Failed to export secret key");
			// Parameter set filled by InitOAEPParams, used both to choose the provider and for its
			// Decrypt call; the outer finally frees it on every exit.
			SBRDN.TElRelativeDistinguishedName pars = new SBRDN.TElRelativeDistinguishedName();
			try
			{
				InitOAEPParams(pars, c);
				SBCryptoProv.TElCustomCryptoProvider prov = SBCryptoProvManager.__Global.CryptoProviderManager().GetSuitableProvider(
					OperationDecrypt, AlgorithmRSA, 0, c.FKey, pars);
				SBCryptoProv.TElCustomCryptoKey key = prov.CreateKey(AlgorithmRSA, 0);
				try
				{
					// ExportSecret runs twice: first with a null buffer so xlen receives the
					// length, then into a buffer resized to exactly that length.
					int xlen = 0;
					byte[] secret = null;
					c.FKey.ExportSecret(ref secret, 0, ref xlen, null);
					SBUtils.__Global.SetLength(ref secret, xlen);
					c.FKey.ExportSecret(ref secret, 0, ref xlen, null);
					key.ImportSecret(secret, 0, xlen, null);
				
					// The other provider does the OAEP work with its own key holding the exported
					// secret.
					prov.Decrypt(AlgorithmRSA, 0, key, Buffer, StartIndex, Size, ref OutBuffer, OutStartIndex, ref OutSize, pars, null, null);
				}
				finally
				{
					// The temporary key goes back to the provider that made it even when Decrypt
					// throws.
					prov.ReleaseKey(ref key);
				}
			}
			finally
			{
				// FreeAndNil takes an object by ref, so the parameter set goes through an object
				// local and is cast back afterwards.
				object o = pars;
				SBUtils.__Global.FreeAndNil(ref o);
				pars = o as SBRDN.TElRelativeDistinguishedName;
			}

			return result;
		}

		/// <summary>
		/// Signs prepared input on the token with CKM_RSA_PKCS or CKM_DSA, using the same
		/// size-query protocol as DecryptPKI: when OutSize is below the expected signature length,
		/// OutSize is set and false is returned. PSS contexts go to SignPKIPSS. The token writes
		/// into a scratch buffer first, which is copied to OutBuffer for RSA or DER-encoded for a
		/// 40-byte DSA result.
		/// </summary>
		private bool SignPKI(SBCryptoProv.TElCustomCryptoContext Context, byte[] Buffer, int StartIndex, int Size, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize)
		{
			CheckDriverAvailability();
			
			if (!(Context is TElPKCS11CryptoContext))
				throw new EElPKCS11CryptoProviderError("Invalid context");

			TElPKCS11CryptoContext c = Context as TElPKCS11CryptoContext;
			if (c.FUsePSS)
				return SignPKIPSS(Context, Buffer, StartIndex, Size, ref OutBuffer, OutStartIndex, ref OutSize);

			SBPKCS11Common.CK_MECHANISM m;
			int outLen;
			byte[] sigBuf = null;

			if (c.Algorithm == AlgorithmRSA)
			{
				m.mechanism = CKM_RSA_PKCS;
				// Expected RSA signature length from KeySize: 2048 gives (2048 >> 3) + 1 = 257, so
				// callers reserve one byte more than a full modulus.
				outLen = (c.KeySize >> 3) + 1;
			}
			else if (c.Algorithm == AlgorithmDSA)
			{
				m.mechanism = CKM_DSA;
				// For DSA the room needed is that of an encoded signature; EncodeSignature is
				// called with two 20-byte values and no output so that it reports that length in
				// outLen.
				outLen = 0;
				byte[] t1 = null;
				byte[] t2 = null;
				SBUtils.__Global.SetLength(ref t1, 20);
				SBDSA.__Global.EncodeSignature(t1, t1, ref t2, ref outLen);
			}
			else
				throw new EElPKCS11CryptoProviderError(string.Format("Certificate algorithm ({0}) does not support signing", c.Algorithm));

			// A first call with OutSize 0 stops here with the needed length and does no token
			// work.
			if (outLen > OutSize)
			{
				OutSize = outLen;
				return false;
			}

			// The parameter fields are set once after the branch, so both mechanisms go to the
			// driver with no parameter block.
			m.pParameter = new IntPtr(0); m.ulParameterLen = 0;
			// Pinned as a boxed copy for C_SignInit only and freed right after it.
			System.Runtime.InteropServices.GCHandle h1 = GCHandle.Alloc(m, GCHandleType.Pinned);
			try
			{
				SBPKCS11Base.__Global.PKCS11CheckError(42, SBPKCS11Base.__Global.C_SignInit(FStorage.Module.HLib, (c.FKey as TElPKCS11CryptoKey).FSessionHandle, h1.AddrOfPinnedObject(), (c.FKey as TElPKCS11CryptoKey).FHandle));
			}
			finally
			{
				h1.Free();
			}
			// The scratch buffer is sized to outLen and retLen carries that room to C_Sign; on
			// return retLen is the length of the signature the driver produced.
			uint retLen = (uint)outLen;
			SBUtils.__Global.SetLength(ref sigBuf, (int)retLen);
			// Input and scratch are pinned for C_Sign, and the finally frees both handles even
			// when the driver call or its check throws.
			GCHandle h2 = GCHandle.Alloc(Buffer, GCHandleType.Pinned);
			GCHandle h3 = GCHandle.Alloc(sigBuf, GCHandleType.Pinned);
			try
			{
				SBPKCS11Base.__Global.PKCS11CheckError(43, SBPKCS11Base.__Global.C_Sign(FStorage.Module.HLib, (c.FKey as TElPKCS11CryptoKey).FSessionHandle, Marshal.UnsafeAddrOfPinnedArrayElement(Buffer, StartIndex),
					(uint)Size, Marshal.UnsafeAddrOfPinnedArrayElement(sigBuf, 0), ref retLen));
			}
			finally
			{
				h2.Free();
				h3.Free();
			}

			// RSA signatures are copied as the driver returned them, and OutSize becomes their
			// true length, which can be below outLen.
			if (c.Algorithm == AlgorithmRSA)
			{
				SBUtils.__Global.Move(sigBuf, 0, OutBuffer, OutStartIndex, (int)retLen);
				OutSize = (int)retLen;
			}
			else if (c.Algorithm == AlgorithmDSA)
				if (retLen == 40)
				{
					// A 40-byte DSA result is split as r followed by s, 20 bytes each: the second
					// half goes to buf, sigBuf is cut to the first half, and EncodeSignature
					// writes the encoded pair to OutBuffer and sets OutSize.
					byte[] buf = null;
					SBUtils.__Global.SetLength(ref buf, 20);
					SBUtils.__Global.Move(sigBuf, 20, buf, 0, 20);
					SBUtils.__Global.SetLength(ref sigBuf, 20);
					if (!SBDSA.__Global.EncodeSignature(sigBuf, buf, ref OutBuffer, ref OutSize))
						throw new SBUtils.EElCertStorageError("Internal error");
				}
				else
				{
					// DSA results of any other length are passed on raw, as the driver returned
					// them.
					OutSize = (int)retLen;
					SBUtils.__Global.Move(sigBuf, 0, OutBuffer, OutStartIndex, OutSize);
				}
			else
				throw new SBUtils.EElCertStorageError("Internal error");
			return true;
		}

		/// <summary>
		/// Signs with RSA-PSS in software, the same way DecryptPKIOAEP decrypts: the exportable
		/// token key's secret goes into a new RSA key of a provider chosen for signing with the PSS
		/// parameters, and that provider writes the signature. result turns true only once Sign has
		/// returned.
		/// </summary>
		private bool SignPKIPSS(SBCryptoProv.TElCustomCryptoContext Context, byte[] Buffer, int StartIndex, int Size, ref byte [] OutBuffer, int OutStartIndex, ref int OutSize)
		{
			bool result = false;
			// Same size rule as the OAEP path: (Bits >> 3) + 1, giving 257 for a 2048-bit key.
			int iKeyLen = (((Context as TElPKCS11CryptoContext).FKey.Bits) >> 3) + 1;
			if (OutSize < iKeyLen)
			{
				OutSize = iKeyLen;
				return result;
			}
			TElPKCS11CryptoContext c = Context as TElPKCS11CryptoContext;
			if (!c.FKey.IsExportable)
				throw new EElPKCS11CryptoProviderError("Failed to export secret key");
			SBRDN.TElRelativeDistinguishedName pars = new SBRDN.TElRelativeDistinguishedName();
			try
			{
				InitPSSParams(pars, c);
				SBCryptoProv.TElCustomCryptoProvider prov = SBCryptoProvManager.__Global.CryptoProviderManager().GetSuitableProvider(
					OperationSign, AlgorithmRSA, 0, c.FKey, pars);
				SBCryptoProv.TElCustomCryptoKey key = prov.CreateKey(AlgorithmRSA, 0);
				try
				{
					// Two-pass export as in DecryptPKIOAEP: length first, then the bytes into a
					// buffer of that length.
					int xlen = 0;
					byte[] secret = null;
					c.FKey.ExportSecret(ref secret, 0, ref xlen, null);
					SBUtils.__Global.SetLength(ref secret, xlen);
					c.FKey.ExportSecret(ref secret, 0, ref xlen, null);
					key.ImportSecret(secret, 0, xlen, null);
					prov.Sign(AlgorithmRSA, key, true,
						Buffer, StartIndex, Size,
						ref OutBuffer, OutStartIndex, ref OutSize,
						pars, null, null);
					result = true;
				}
				finally
				{
					// The temporary key goes back to its provider whether Sign succeeds or throws.
					prov.ReleaseKey(ref key);
				}
			}
			finally
			{
				object o = pars;
				SBUtils.__Global.FreeAndNil(ref o);
				pars = o as SBRDN.TElRelativeDistinguishedName;
			}

			return result;
		}

		/// <summary>
		///  AddAlgorithmPrefix
		/// </summary>
		private byte[] AddAlgorithmPrefix(byte[] OID, byte[] Hash)
		{
			// Builds a DER DigestInfo from the inside out: SEQUENCE { SEQUENCE { OID, NULL },
			// OCTET STRING hash }. Each length is one char turned into one byte, the DER short
			// form.
			byte[] Result = (byte[])(SBUtils.__Global.BytesOfString("\x06" + new string((char)(ushort)(OID == null ? 0 : OID.Length), 1)) + (SBUtils.TBufferTypeConst)OID);
			// NULL algorithm parameters follow the OID inside the algorithm identifier.
			Result = (byte[])((SBUtils.TBufferTypeConst)Result + SBUtils.__Global.BytesOfString("\x05\x00"));

			Result = (byte[])(SBUtils.__Global.BytesOfString("\x30" + new string((char)(ushort)(Result == null ? 0 : Result.Length), 1)) + (SBUtils.TBufferTypeConst)Result);

			// The hash follows the algorithm identifier as an OCTET STRING.
			Result = (byte[])((SBUtils.TBufferTypeConst)Result + SBUtils.__Global.BytesOfString("\x04" + new string((char)(ushort)(Hash == null ? 0 : Hash.Length), 1)) + Hash);

			// Worked sizes for a 5-byte OID and a 20-byte hash: OID TLV 7 bytes, plus NULL 9,
			// inner SEQUENCE 11, plus the 22-byte OCTET STRING 33, and this outer SEQUENCE makes
			// 35 bytes.
			Result = (byte[])(SBUtils.__Global.BytesOfString("\x30" + new string((char)(ushort)(Result == null ? 0 : Result.Length), 1)) + (SBUtils.TBufferTypeConst)Result);
			return Result;
		}

		/// <summary>
		/// ResetStorage
		/// </summary>
		private void ResetStorage()
		{
			// Close runs before DLLName changes, so Open starts from a closed storage and loads
			// the module named by FDLLPath, which CheckDriverAvailability then sees.
			this.FStorage.Close();
			this.FStorage.DLLName = this.FDLLPath;
			this.FStorage.Open();
		}

		/// <summary>
		/// CheckDriverAvailability
		/// </summary>
		private void CheckDriverAvailability()
		{
			// Every token path in DecryptPKI and SignPKI starts here; a null Module means no
			// driver module is loaded in the storage.
			if (FStorage.Module == null)
				throw new EElPKCS11CryptoProviderError("Driver not found");
		}

		#region Events' methods implementation...

		/// <summary>
		/// Init
		/// </summary>
		public override void Init()
		{
			// Creates the storage, the lock and both registries that every other member uses, so
			// it must run before any key, context or property call.
			this.FStorage = new SBPKCS11CertStorage.TElPKCS11CertStorage(null);
			// Create shared resource
			this.FLock = new SBSharedResource.TElSharedResource();
			this.FKeys = new ArrayList();
			this.FContexts = new ArrayList();
		}

		/// <summary>
		/// Deinit
		/// </summary>
		public override void Deinit()
		{
			// Both registries are emptied under the lock first, then lists, storage and lock are
			// freed; the lock goes last because ClearKeys and ClearContexts still need it.
			ClearKeys();
			ClearContexts();

			object o = FKeys;
			SBUtils.__Global.FreeAndNil(ref o);
			FKeys = (ArrayList)(o);
			o = FContexts;
			SBUtils.__Global.FreeAndNil(ref o);
			FContexts = (ArrayList)(o);
			o = FStorage;
			SBUtils.__Global.FreeAndNil(ref o);
			FStorage = (SBPKCS11CertStorage.TElPKCS11CertStorage)(o);
			o = FLock;
			SBUtils.__Global.FreeAndNil(ref o);
			FLock = (SBSharedResource.TElSharedResource)(o);
		}

		/// <summary>
		/// IsAlgorithmSupported
		/// </summary>
		/// <param name="Algorithm"></param>
		/// <param name="Mode"></param>
		/// <returns></returns>
		public override bool IsAlgorithmSupported(int Algorithm, int Mode)
		{
			bool result;
			// Mode plays no part: RSA and DSA are supported in any mode, every other algorithm in
			// none.
			result = (Algorithm == AlgorithmRSA)
				|| (Algorithm == AlgorithmDSA);
			return result;
		}

		/// <summary>
		/// IsAlgorithmSupported
		/// </summary>
		/// <param name="AlgOID"></param>
		/// <param name="AlgParams"></param>
		/// <param name="Mode"></param>
		/// <returns></returns>
		public override bool IsAlgorithmSupported(byte[] AlgOID, byte[] AlgParams, int Mode)
		{
			// The OID is mapped to an algorithm number and judged like the numeric overload;
			// AlgParams are not looked at.
			return IsAlgorithmSupported(SBConstants.__Global.GetAlgorithmByOID(AlgOID, true), Mode);
		}

		/// <summary>
		/// IsOperationSupported
		/// </summary>
		/// <param name="Operation"></param>
		/// <param name="Algorithm"></param>
		/// <param name="Mode"></param>
		/// <param name="Key"></param>
		/// <param name="Params"></param>
		/// <returns></returns>
		public override bool IsOperationSupported(int Operation, int Algorithm, int Mode, SBCryptoProv.TElCustomCryptoKey Key, SBRDN.TElRelativeDistinguishedName Params)
		{
			bool result;
			// Decrypt, sign and key decryption are claimed only for a key of this provider that is
			// secret or has a token handle (FHandle non-zero). Verification is not claimed, as
			// this provider does not implement it.
			result = (
				((Operation == OperationDecrypt) ||
				(Operation == OperationSign) ||
				(Operation == OperationDecryptKey))
				&& (Key is TElPKCS11CryptoKey) &&
				(Key.IsSecret || (Key as TElPKCS11CryptoKey).FHandle != 0));
			return result;
		}

		/// <summary>
		/// IsOperationSupported
		/// </summary>
		/// <param name="Operation"></param>
		/// <param name="AlgOID"></param>
		/// <param name="AlgParams"></param>
		/// <param name="Mode"></param>
		/// <param name="Key"></param>
		/// <param name="Params"></param>
		/// <returns></returns>
		public override bool IsOperationSupported(int Operation, byte[] AlgOID, byte[] AlgParams, int Mode, SBCryptoProv.TElCustomCryptoKey Key, SBRDN.TElRelativeDistinguishedName Params)
		{
			// Mode is passed as 0 whatever the caller gave, and AlgParams are dropped; only the
			// operation, the algorithm mapped from the OID and the key decide.
			return IsOperationSupported(Operation, SBConstants.__Global.GetAlgorithmByOID(AlgOID, true), 0, Key, Params);
		}

		/// <summary>
		/// GetAlgorithmProperty
		/// </summary>
		/// <param name="Algorithm"></param>
		/// <param name="Mode"></param>
		/// <param name="PropID"></param>
		/// <returns></returns>
		public override byte[] GetAlgorithmProperty(int Algorithm, int Mode, byte[] PropID)
		{
			// For its own algorithms the provider reports an empty buffer; other algorithms are
			// answered by the global provider manager.
			if (IsAlgorithmSupported(Algorithm, Mode))
				return SBUtils.__Global.EmptyBuffer;
			else
				return SBCryptoProvManager.__Global.CryptoProviderManager().GetAlgorithmProperty(Algorithm, Mode, PropID);
		}

		/// <summary>
		/// GetAlgorithmProperty
		/// </summary>
		/// <param name="AlgOID"></param>
		/// <param name="AlgParams"></param>
		/// <param name="Mode"></param>
		/// <param name="PropID"></param>
		/// <returns></returns>
		public override byte[] GetAlgorithmProperty(byte[] AlgOID, byte[] AlgParams, int Mode, byte[] PropID)
		{
			if (IsAlgorithmSupported(AlgOID, AlgParams, Mode))
				return SBUtils.__Global.EmptyBuffer;
			else
				return SBCryptoProvManager.__Global.CryptoProviderManager().GetAlgorithmProperty(AlgOID, AlgParams, Mode, PropID);
		}

		/// <summary>
		/// GetAlgorithmClass
		/// </summary>
		/// <param name="Algorithm"></param>
		/// <returns></returns>
		public override int GetAlgorithmClass(int Algorithm)
		{
			// RSA and DSA are reported as asymmetric; other algorithms are looked up through the
			// manager.
			if (IsAlgorithmSupported(Algorithm, 0))
				return AlgorithmClassAsymmetric;
			else
				return SBCryptoProvManager.__Global.CryptoProviderManager().GetAlgorithmClass(Algorithm);
		}

		/// <summary>
		/// GetAlgorithmClass
		/// </summary>
		/// <param name="AlgOID"></param>
		/// <param name="AlgParams"></param>
		/// <returns></returns>
		public override int GetAlgorithmClass(byte[] AlgOID, byte[] AlgParams)
		{
			if (IsAlgorithmSupported(AlgOID, AlgParams, 0))
				return AlgorithmClassAsymmetric;
			else
				return SBCryptoProvManager.__Global.CryptoProviderManager().GetAlgorithmClass(AlgOID, AlgParams);
		}

		/// <summary>
		/// GetProviderProp
		/// </summary>
		/// <param name="PropID"></param>
		/// <param name="Default"></param>
		/// <returns></returns>
        public override byte[] GetProviderProp(byte[] PropID, [Optional, DefaultParameterValue(null)]byte[] Default)
        {
            // Only the driver path property is readable, returned as the bytes of FDLLPath;
            // Default is not used, and any other ID throws.
            if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_PROVPROP_DLL_PATH))
                return SBUtils.__Global.BytesOfString(this.FDLLPath);
            else
                throw new EElPKCS11CryptoProviderError(string.Format("Unsupported property ({0})", PropID));
        }

		/// <summary>
		/// SetProviderProp
		/// </summary>
		/// <param name="PropID"></param>
		/// <param name="Value"></param>
		public override void SetProviderProp(byte[] PropID, byte[] Value)
		{
			// The path is compared case-insensitively and the storage is reset only when it
			// differs, so setting the same path again does not reopen the driver; the first
			// non-null path always differs from a null FDLLPath and triggers the reset. The
			// session handle arrives as a 64-bit property and is cast to uint, keeping its low 32
			// bits, and is copied into keys made later by the numeric CreateKey.
			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_PROVPROP_DLL_PATH))
			{
				string loc_path = SBUtils.__Global.StringOfBytes(Value);
				if (string.Compare(this.FDLLPath, loc_path, true) != 0)
				{
					this.FDLLPath = loc_path;
					ResetStorage();
				}
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_PROVPROP_SESSION_HANDLE))
				this.FSessionHandle = (uint)SBCryptoProvUtils.__Global.GetInt64PropFromBuffer(Value, 0);
			else
				throw new EElPKCS11CryptoProviderError(string.Format("Unsupported property ({0})", PropID));
		}

		/// <summary>
		/// GetDefaultInstance
		/// </summary>
		/// <returns></returns>
		public override SBCryptoProv.TElCustomCryptoProvider GetDefaultInstance()
		{
            // Lazily creates one shared provider in __Global.PKCS11CryptoProv and registers it as
            // a global object on first use; later calls on any instance return that same object.
            if (__Global.PKCS11CryptoProv == null)
            {
                __Global.PKCS11CryptoProv = new TElPKCS11CryptoProvider();
                SBUtils.__Global.RegisterGlobalObject(__Global.PKCS11CryptoProv);
            }
			return __Global.PKCS11CryptoProv;
		}

		/// <summary>
		/// A provider over the same driver and session, with a storage of its own.
		/// </summary>
		public override SBCryptoProv.TElCustomCryptoProvider Clone()
		{
			// The path goes through SetProviderProp rather than straight into FDLLPath, so the
			// clone resets its own storage and loads the driver from that path; with no path set,
			// none is loaded. The session handle is copied as a plain number.
			TElPKCS11CryptoProvider Result = new TElPKCS11CryptoProvider();
			if (!string.IsNullOrEmpty(FDLLPath))
				Result.SetProviderProp(SBCryptoProv.__Global.SB_PROVPROP_DLL_PATH, SBUtils.__Global.BytesOfString(FDLLPath));
			Result.FSessionHandle = FSessionHandle;
			return Result;
		}

		/// <summary>
		/// CreateKey
		/// </summary>
		/// <param name="Algorithm"></param>
		/// <param name="Mode"></param>
		/// <param name="Params"></param>
		/// <returns></returns>
        public override SBCryptoProv.TElCustomCryptoKey CreateKey(int Algorithm, int Mode, [Optional, DefaultParameterValue(null)]SBRDN.TElRelativeDistinguishedName Params)
        {
            SBCryptoProv.TElCustomCryptoKey result;

            // The new key gets the algorithm and the provider's current session handle and is
            // added to FKeys under the write lock, which makes it known to CloneKey and
            // ReleaseKey. Unsupported algorithms throw with their number in the message; Params is
            // not used.
            if (IsAlgorithmSupported(Algorithm, Mode))
            {
                result = new TElPKCS11CryptoKey(this);
                (result as TElPKCS11CryptoKey).FAlgorithm = Algorithm;
                (result as TElPKCS11CryptoKey).FSessionHandle = FSessionHandle;
                FLock.WaitToWrite();
                try
                {
                    FKeys.Add(result);
                }
                finally
                {
                    FLock.Done();
                }
            }
            else
                throw new EElPKCS11CryptoProviderError(string.Format("Unsupported algorithm ({0})", Algorithm));
            
            return result;
        }

		/// <summary>
		/// CreateKey
		/// </summary>
		/// <param name="AlgOID"></param>
		/// <param name="AlgParams"></param>
		/// <param name="Params"></param>
		/// <returns></returns>
        public override SBCryptoProv.TElCustomCryptoKey CreateKey(byte[] AlgOID, byte[] AlgParams, [Optional, DefaultParameterValue(null)]SBRDN.TElRelativeDistinguishedName Params)
        {
            SBCryptoProv.TElCustomCryptoKey result;

            // OID overload: support is checked with the OID, and the key's algorithm comes from
            // GetAlgorithmByOID with false as second argument, where the support check passes
            // true. No session handle is copied here.
            if (IsAlgorithmSupported(AlgOID, AlgParams, 0))
            {
                result = new TElPKCS11CryptoKey(this);
                (result as TElPKCS11CryptoKey).FAlgorithm = SBConstants.__Global.GetAlgorithmByOID(AlgOID, false);
                FLock.WaitToWrite();
                try
                {
                    FKeys.Add(result);
                }
                finally
                {
                    FLock.Done();
                }
            }
            else
                throw new EElPKCS11CryptoProviderError(string.Format("Unsupported algorithm ({0})", SBStrUtils.__Global.OIDToStr(AlgOID)));

            return result;
        }

		/// <summary>
		/// CloneKey
		/// </summary>
		/// <param name="Key"></param>
		/// <returns></returns>
		public override SBCryptoProv.TElCustomCryptoKey CloneKey(SBCryptoProv.TElCustomCryptoKey Key)
		{
			SBCryptoProv.TElCustomCryptoKey result;

			// Only keys registered in FKeys can be cloned; the lookup holds the read lock, the
			// copy is made outside any lock, and the clone is added under the write lock unless it
			// is already listed.
			FLock.WaitToRead();
			int foundIndex = 0;
			try
			{
				foundIndex = FKeys.IndexOf(Key);
			}
			finally
			{
				FLock.Done();
			}

			if (foundIndex < 0)
				throw new EElPKCS11CryptoProviderError("Invalid key material");
			// Key.Clone with null params makes the copy; from here on the provider lists it, so
			// ReleaseKey can free it.
			result = Key.Clone(null);
			FLock.WaitToWrite();
			try
			{
				if (FKeys.IndexOf(result) < 0)
					FKeys.Add(result);
			}
			finally
			{
				FLock.Done();
			}

			return result;
		}

		/// <summary>
		/// ReleaseKey
		/// </summary>
		/// <param name="Key"></param>
        public override void ReleaseKey(ref SBCryptoProv.TElCustomCryptoKey Key)
        {
            // Keys not found in FKeys, including those of other providers, are left as they are
            // and Key keeps its value; a listed key is removed and freed while the write lock is
            // held.
            FLock.WaitToWrite();
            try
            {
                int i = FKeys.IndexOf(Key);
                if (i >= 0)
                {
                    FKeys.RemoveAt(i);
                    object o = Key;
                    SBUtils.__Global.FreeAndNil(ref o);
                    Key = o as SBCryptoProv.TElCustomCryptoKey;
                }
            }
            finally
            {
                FLock.Done();
            }
        }

		/// <summary>
		/// DeleteKey
		/// </summary>
		/// <param name="Key"></param>
		public override void DeleteKey(ref SBCryptoProv.TElCustomCryptoKey Key)
		{
			throw new EElPKCS11CryptoProviderError("Feature not available");
		}

		/// <summary>
		/// DecryptKey
		/// </summary>
		/// <param name="EncKey"></param>
		/// <param name="EncKeyStartIndex"></param>
		/// <param name="EncKeySize"></param>
		/// <param name="EncKeyAlgOID"></param>
		/// <param name="EncKeyAlgParams"></param>
		/// <param name="Key"></param>
		/// <param name="KeyAlgOID"></param>
		/// <param name="KeyAlgParams"></param>
		/// <param name="Params"></param>
		/// <param name="ProgressFunc"></param>
        /// <param name="ProgressData"></param>
        public override SBCryptoProv.TElCustomCryptoKey DecryptKey(byte[] EncKey, int EncKeyStartIndex, int EncKeySize,
            byte[] EncKeyAlgOID, byte[] EncKeyAlgParams, SBCryptoProv.TElCustomCryptoKey Key, byte[] KeyAlgOID, byte[] KeyAlgParams,
            [Optional, DefaultParameterValue(null)]SBRDN.TElRelativeDistinguishedName Params,
			[Optional, DefaultParameterValue(null)]SBUtils.TSBProgressFunc ProgressFunc, [Optional, DefaultParameterValue(null)]object ProgressData)
        {
            // Decrypts the wrapped key with this provider's Decrypt under KeyAlgOID and
            // KeyAlgParams, in two passes: first with a null buffer so l receives the length, then
            // into a buffer of that length with the caller's Params and progress callback. The
            // plain bytes become the Value of a key made by the provider the manager finds for
            // EncKeyAlgOID.
            if (!(Key is TElPKCS11CryptoKey))
                throw new EElPKCS11CryptoProviderError("Unsupported key material");

            int l = 0;
            byte[] tmp = null;
            Decrypt(KeyAlgOID, KeyAlgParams, 0, Key, EncKey, EncKeyStartIndex, EncKeySize, ref tmp, 0, ref l,
                null, null, null);
            // Sized to the first-pass answer before the real decryption runs.
            SBUtils.__Global.SetLength(ref tmp, l);
            Decrypt(KeyAlgOID, KeyAlgParams, 0, Key, EncKey, EncKeyStartIndex, EncKeySize, ref tmp, 0, ref l,
                Params, ProgressFunc, ProgressData);
            // Trimmed again because the real plaintext can be shorter than the size first
            // reported, such as 256 bytes of room for a shorter plaintext.
            SBUtils.__Global.SetLength(ref tmp, l);
            SBCryptoProv.TElCustomCryptoProvider prov = SBCryptoProvManager.__Global.CryptoProviderManager().
                GetSuitableProvider(EncKeyAlgOID, EncKeyAlgParams, 0);
            SBCryptoProv.TElCustomCryptoKey result = prov.CreateKey(EncKeyAlgOID, EncKeyAlgParams, Params);
            result.Value = tmp;
            return result;
        }

		/// <summary>
		/// EncryptInit
		/// </summary>
		/// <param name="Algorithm"></param>
		/// <param name="Mode"></param>
		/// <param name="Key"></param>
		/// <param name="Params"></param>
		/// <param name="ProgressFunc"></param>
		/// <param name="ProgressData"></param>
		/// <returns></returns>
        public override SBCryptoProv.TElCustomCryptoContext EncryptInit(int Algorithm, int Mode, SBCryptoProv.TElCustomCryptoKey Key,
            [Optional, DefaultParameterValue(null)]SBRDN.TElRelativeDistinguishedName Params,
			[Optional, DefaultParameterValue(null)]SBUtils.TSBProgressFunc ProgressFunc, [Optional, DefaultParameterValue(null)]object ProgressData)
		{
			throw new EElPKCS11CryptoProviderError("Unsupported operation");
		}

		/// <summary>
		/// EncryptInit
		/// </summary>
		/// <param name="AlgOID"></param>
		/// <param name="AlgParams"></param>
		/// <param name="Mode"></param>
		/// <param name="Key"></param>
		/// <param name="Params"></param>
		/// <param name="ProgressFunc"></param>
		/// <param name="ProgressData"></param>
		/// <returns></returns>
        public override SBCryptoProv.TElCustomCryptoContext EncryptInit(byte[] AlgOID, byte[] AlgParams, int Mode, SBCryptoProv.TElCustomCryptoKey Key,
            [Optional, DefaultParameterValue(null)]SBRDN.TElRelativeDistinguishedName Params,
			[Optional, DefaultParameterValue(null)]SBUtils.TSBProgressFunc ProgressFunc, [Optional, DefaultParameterValue(null)]object ProgressData)
		{
			throw new EElPKCS11CryptoProviderError("Unsupported operation");
		}

		/// <summary>
		/// DecryptInit
		/// </summary>
		/// <param name="Algorithm"></param>
		/// <param name="Mode"></param>
		/// <param name="Key"></param>
		/// <param name="Params"></param>
		/// <param name="ProgressFunc"></param>
		/// <param name="ProgressData"></param>
		/// <returns></returns>
		public override SBCryptoProv.TElCustomCryptoContext DecryptInit(int Algorithm, int Mode, SBCryptoProv.TElCustomCryptoKey Key,
            [Optional, DefaultParameterValue(null)]SBRDN.TElRelativeDistinguishedName Params,
			[Optional, DefaultParameterValue(null)]SBUtils.TSBProgressFunc ProgressFunc, [Optional, DefaultParameterValue(null)]object ProgressData)
		{
			SBCryptoProv.TElCustomCryptoContext result;

            // The support check requires a TElPKCS11CryptoKey that is secret or has a token
            // handle; the context is then built from key, mode and Params and registered in
            // FContexts so ReleaseCryptoContext can free it.
            if (IsOperationSupported(OperationDecrypt, Algorithm, Mode, Key, Params))
            {
                result = new TElPKCS11CryptoContext(Algorithm, Mode, Key, TSBPKCS11CryptoContextOperation.ccoDecrypt, this, Params);
                FLock.WaitToWrite();
                try
                {
                    FContexts.Add(result);
                }
                finally
                {
                    FLock.Done();
                }
            }
            else
                throw new EElPKCS11CryptoProviderError("Unsupported operation");

			return result;
		}

		/// <summary>
		/// DecryptInit
		/// </summary>
		/// <param name="AlgOID"></param>
		/// <param name="AlgParams"></param>
		/// <param name="Mode"></param>
		/// <param name="Key"></param>
		/// <param name="Params"></param>
		/// <param name="ProgressFunc"></param>
		/// <param name="ProgressData"></param>
		/// <returns></returns>
        public override SBCryptoProv.TElCustomCryptoContext DecryptInit(byte[] AlgOID, byte[] AlgParams, int Mode, SBCryptoProv.TElCustomCryptoKey Key,
            [Optional, DefaultParameterValue(null)]SBRDN.TElRelativeDistinguishedName Params,
			[Optional, DefaultParameterValue(null)]SBUtils.TSBProgressFunc ProgressFunc, [Optional, DefaultParameterValue(null)]object ProgressData)
		{
			SBCryptoProv.TElCustomCryptoContext result;

            if (IsOperationSupported(OperationDecrypt, AlgOID, AlgParams, Mode, Key, Params))
			{
				// Same steps as the numeric overload, with the algorithm given as OID and
				// parameters.
				result = new TElPKCS11CryptoContext(AlgOID, AlgParams, Mode, Key, TSBPKCS11CryptoContextOperation.ccoDecrypt, this, Params);
				FLock.WaitToWrite();
				try
				{
					FContexts.Add(result);
				}
				finally
				{
					FLock.Done();
				}
			}
			else
				throw new EElPKCS11CryptoProviderError("Unsupported operation");

			return result;
		}

		/// <summary>
		/// SignInit
		/// </summary>
		/// <param name="Algorithm"></param>
		/// <param name="Key"></param>
		/// <param name="Detached"></param>
		/// <param name="Params"></param>
		/// <param name="ProgressFunc"></param>
		/// <param name="ProgressData"></param>
		/// <returns></returns>
		public override SBCryptoProv.TElCustomCryptoContext SignInit(int Algorithm, SBCryptoProv.TElCustomCryptoKey Key, bool Detached,
            [Optional, DefaultParameterValue(null)]SBRDN.TElRelativeDistinguishedName Params,
			[Optional, DefaultParameterValue(null)]SBUtils.TSBProgressFunc ProgressFunc, [Optional, DefaultParameterValue(null)]object ProgressData)
		{
			SBCryptoProv.TElCustomCryptoContext result;

            // Only detached signing exists: after the support check, Detached false throws. The
            // context is built with mode 0 and the ccoSignDetached operation and registered in
            // FContexts.
            if (IsOperationSupported(OperationSign, Algorithm, 0, Key, Params))
            {
                if (!Detached)
                    throw new EElPKCS11CryptoProviderError("Feature not available");

                result = new TElPKCS11CryptoContext(Algorithm, 0, Key, TSBPKCS11CryptoContextOperation.ccoSignDetached, this, Params);
                FLock.WaitToWrite();
                try
                {
                    FContexts.Add(result);
                }
                finally
                {
                    FLock.Done();
                }
            }
            else
                throw new EElPKCS11CryptoProviderError("Unsupported operation");

			return result;
		}

		/// <summary>
		/// SignInit
		/// </summary>
		/// <param name="AlgOID"></param>
		/// <param name="AlgParams"></param>
		/// <param name="Key"></param>
		/// <param name="Detached"></param>
		/// <param name="Params"></param>
		/// <param name="ProgressFunc"></param>
		/// <param name="ProgressData"></param>
		/// <returns></returns>
        public override SBCryptoProv.TElCustomCryptoContext SignInit(byte[] AlgOID, byte[] AlgParams, SBCryptoProv.TElCustomCryptoKey Key,
            bool Detached,
            [Optional, DefaultParameterValue(null)]SBRDN.TElRelativeDistinguishedName Params,
			[Optional, DefaultParameterValue(null)]SBUtils.TSBProgressFunc ProgressFunc, [Optional, DefaultParameterValue(null)]object ProgressData)
		{
			SBCryptoProv.TElCustomCryptoContext result;

            // OID form of SignInit, with the same detached-only rule.
            if (IsOperationSupported(OperationSign, AlgOID, AlgParams, 0, Key, Params))
            {
                if (!Detached)
                    throw new EElPKCS11CryptoProviderError("Feature not available");

                result = new TElPKCS11CryptoContext(AlgOID, AlgParams, 0, Key, TSBPKCS11CryptoContextOperation.ccoSignDetached, this, Params);
                FLock.WaitToWrite();
                try
                {
                    FContexts.Add(result);
                }
                finally
                {
                    FLock.Done();
                }
            }
            else
                throw new EElPKCS11CryptoProviderError("Unsupported operation");

			return result;
		}

		/// <summary>
		/// VerifyInit
		/// </summary>
		/// <param name="Algorithm"></param>
		/// <param name="Key"></param>
		/// <param name="SigBuffer"></param>
		/// <param name="SigStartIndex"></param>
		/// <param name="SigSize"></param>
		/// <param name="Params"></param>
		/// <param name="ProgressFunc"></param>
		/// <param name="ProgressData"></param>
		/// <returns></returns>
        public override SBCryptoProv.TElCustomCryptoContext VerifyInit(int Algorithm, SBCryptoProv.TElCustomCryptoKey Key,
			byte[] SigBuffer, int SigStartIndex, int SigSize,
			[Optional, DefaultParameterValue(null)]SBRDN.TElRelativeDistinguishedName Params,
			[Optional, DefaultParameterValue(null)]SBUtils.TSBProgressFunc ProgressFunc, [Optional, DefaultParameterValue(null)]object ProgressData)
		{
			throw new EElPKCS11CryptoProviderError("Unsupported operation");
		}

		/// <summary>
		/// VerifyInit
		/// </summary>
		/// <param name="AlgOID"></param>
		/// <param name="AlgParams"></param>
		/// <param name="Key"></param>
		/// <param name="SigBuffer"></param>
		/// <param name="SigStartIndex"></param>
		/// <param name="SigSize"></param>
		/// <param name="Params"></param>
		/// <param name="ProgressFunc"></param>
		/// <param name="ProgressData"></param>
		/// <returns></returns>
        public override SBCryptoProv.TElCustomCryptoContext VerifyInit(byte[] AlgOID, byte[] AlgParams, SBCryptoProv.TElCustomCryptoKey Key,
			byte[] SigBuffer, int SigStartIndex, int SigSize,
			[Optional, DefaultParameterValue(null)]SBRDN.TElRelativeDistinguishedName Params,
			[Optional, DefaultParameterValue(null)]SBUtils.TSBProgressFunc ProgressFunc, [Optional, DefaultParameterValue(null)]object ProgressData)
		{
			throw new EElPKCS11CryptoProviderError("Unsupported operation");
		}

		/// <summary>
		/// EncryptUpdate
		/// </summary>
		/// <param name="Context"></param>
		/// <param name="InBuffer"></param>
		/// <param name="InStartIndex"></param>
		/// <param name="InSize"></param>
		/// <param name="OutBuffer"></param>
		/// <param name="OutStartIndex"></param>
		/// <param name="OutSize"></param>
		/// <param name="Params"></param>
		/// <param name="ProgressFunc"></param>
		/// <param name="ProgressData"></param>
		public override void EncryptUpdate(SBCryptoProv.TElCustomCryptoContext Context, byte[] InBuffer, int InStartIndex, int InSize,
			ref byte[] OutBuffer, int OutStartIndex, ref int OutSize,
			[Optional, DefaultParameterValue(null)]SBRDN.TElRelativeDistinguishedName Params,
			[Optional, DefaultParameterValue(null)]SBUtils.TSBProgressFunc ProgressFunc, [Optional, DefaultParameterValue(null)]object ProgressData)
		{
			throw new EElPKCS11CryptoProviderError("Unsupported operation");
		}

		/// <summary>
		/// DecryptUpdate
		/// </summary>
		/// <param name="Context"></param>
		/// <param name="InBuffer"></param>
		/// <param name="InStartIndex"></param>
		/// <param name="InSize"></param>
		/// <param name="OutBuffer"></param>
		/// <param name="OutStartIndex"></param>
		/// <param name="OutSize"></param>
		/// <param name="Params"></param>
		/// <param name="ProgressFunc"></param>
		/// <param name="ProgressData"></param>
		public override void DecryptUpdate(SBCryptoProv.TElCustomCryptoContext Context, byte[] InBuffer, int InStartIndex, int InSize,
			ref byte[] OutBuffer, int OutStartIndex, ref int OutSize,
			[Optional, DefaultParameterValue(null)]SBRDN.TElRelativeDistinguishedName Params,
			[Optional, DefaultParameterValue(null)]SBUtils.TSBProgressFunc ProgressFunc, [Optional, DefaultParameterValue(null)]object ProgressData)
		{
			// Nothing is decrypted here: input is appended to the context's FSpool, and the whole
			// spool is decrypted in DecryptFinal. A null OutBuffer is a size query that answers 1
			// and spools nothing, so data is kept only when a buffer is passed.
			if (!(Context is TElPKCS11CryptoContext))
				throw new EElPKCS11CryptoProviderError("Invalid context");

            int j;
            TElPKCS11CryptoContext c = Context as TElPKCS11CryptoContext;
            if ((Context as TElPKCS11CryptoContext).FContextType == TSBPKCS11CryptoContextType.cctPKICrypto)
            {
                if (OutBuffer != null)
                {
                    // j is the current spool length, 0 for the first chunk; after chunks of 100
                    // and 156 bytes the spool holds 256.
                    j = ((c.FSpool != null) ? c.FSpool.Length : 0);
                    SBUtils.__Global.SetLength(ref c.FSpool, j + InSize);
                    SBUtils.__Global.Move(InBuffer, InStartIndex, c.FSpool, j, InSize);
                    OutSize = 0;
                }
                else
                    OutSize = 1;
            }
            else
                throw new EElPKCS11CryptoProviderError("Unsupported operation");
		}

		/// <summary>
		/// SignUpdate
		/// </summary>
		/// <param name="Context"></param>
		/// <param name="InBuffer"></param>
		/// <param name="InStartIndex"></param>
		/// <param name="InSize"></param>
		/// <param name="OutBuffer"></param>
		/// <param name="OutStartIndex"></param>
		/// <param name="OutSize"></param>
		/// <param name="Params"></param>
		/// <param name="ProgressFunc"></param>
		/// <param name="ProgressData"></param>
		public override void SignUpdate(SBCryptoProv.TElCustomCryptoContext Context, byte[] InBuffer, int InStartIndex, int InSize,
			ref byte[] OutBuffer, int OutStartIndex, ref int OutSize,
			[Optional, DefaultParameterValue(null)]SBRDN.TElRelativeDistinguishedName Params,
			[Optional, DefaultParameterValue(null)]SBUtils.TSBProgressFunc ProgressFunc, [Optional, DefaultParameterValue(null)]object ProgressData)
		{
			// Collects input for SignFinal: input already marked as a hash is appended raw to
			// FSpool, other input is fed to the context's hash context. As in DecryptUpdate, a
			// null OutBuffer only answers 1 and drops the data, and other context types are
			// skipped without an error.
			if (!(Context is TElPKCS11CryptoContext))
				throw new EElPKCS11CryptoProviderError("Invalid context");

            if ((Context as TElPKCS11CryptoContext).FContextType == TSBPKCS11CryptoContextType.cctPKICrypto)
            {
                if (OutBuffer != null)
                {
                    int j;
                    TElPKCS11CryptoContext c = Context as TElPKCS11CryptoContext;
                    if (c.FInputIsHash)
                    {
                        j = ((c.FSpool != null) ? c.FSpool.Length : 0);
                        SBUtils.__Global.SetLength(ref c.FSpool, j + InSize);
                        SBUtils.__Global.Move(InBuffer, InStartIndex, c.FSpool, j, InSize);
                        OutSize = 0;
                    }
                    else
                    {
                        // The hash context's own provider does the hashing; its digest is taken in
                        // SignFinal.
                        c.FHashContext.CryptoProvider.HashUpdate(c.FHashContext, InBuffer, InStartIndex, InSize, Params, null, null);
                        OutSize = 0;
                    }
                }
                else
                    OutSize = 1;
            }
		}

		/// <summary>
		/// VerifyUpdate
		/// </summary>
		/// <param name="Context"></param>
		/// <param name="InBuffer"></param>
		/// <param name="InStartIndex"></param>
		/// <param name="InSize"></param>
		/// <param name="OutBuffer"></param>
		/// <param name="OutStartIndex"></param>
		/// <param name="OutSize"></param>
		/// <param name="Params"></param>
		/// <param name="ProgressFunc"></param>
		/// <param name="ProgressData"></param>
		public override void VerifyUpdate(SBCryptoProv.TElCustomCryptoContext Context, byte[] InBuffer, int InStartIndex, int InSize,
			ref byte[] OutBuffer, int OutStartIndex, ref int OutSize,
			[Optional, DefaultParameterValue(null)]SBRDN.TElRelativeDistinguishedName Params,
			[Optional, DefaultParameterValue(null)]SBUtils.TSBProgressFunc ProgressFunc, [Optional, DefaultParameterValue(null)]object ProgressData)
		{
			throw new EElPKCS11CryptoProviderError("Unsupported operation");
		}

		/// <summary>
		/// EncryptFinal
		/// </summary>
		/// <param name="Context"></param>
		/// <param name="Buffer"></param>
		/// <param name="StartIndex"></param>
		/// <param name="Size"></param>
		/// <param name="Params"></param>
		/// <param name="ProgressFunc"></param>
		/// <param name="ProgressData"></param>
		public override void EncryptFinal(SBCryptoProv.TElCustomCryptoContext Context,
			ref byte[] Buffer, int StartIndex, ref int Size,
			[Optional, DefaultParameterValue(null)]SBRDN.TElRelativeDistinguishedName Params,
			[Optional, DefaultParameterValue(null)]SBUtils.TSBProgressFunc ProgressFunc, [Optional, DefaultParameterValue(null)]object ProgressData)
		{
			throw new EElPKCS11CryptoProviderError("Unsupported operation");
		}

		/// <summary>
		/// DecryptFinal
		/// </summary>
		/// <param name="Context"></param>
		/// <param name="Buffer"></param>
		/// <param name="StartIndex"></param>
		/// <param name="Size"></param>
		/// <param name="Params"></param>
		/// <param name="ProgressFunc"></param>
		/// <param name="ProgressData"></param>
		public override void DecryptFinal(SBCryptoProv.TElCustomCryptoContext Context,
			ref byte[] Buffer, int StartIndex, ref int Size,
			[Optional, DefaultParameterValue(null)]SBRDN.TElRelativeDistinguishedName Params,
			[Optional, DefaultParameterValue(null)]SBUtils.TSBProgressFunc ProgressFunc, [Optional, DefaultParameterValue(null)]object ProgressData)
		{
			// The whole spool is decrypted here. With a null Buffer the first pass's length is the
			// answer, raised to 1 if it is 0; otherwise Size must hold that many bytes, and a
			// second DecryptPKI writes the plaintext at StartIndex and sets Size to its real
			// length. Other context types report 0.
			if (!(Context is TElPKCS11CryptoContext))
				throw new EElPKCS11CryptoProviderError("Invalid context");

			TElPKCS11CryptoContext c = Context as TElPKCS11CryptoContext;
            if (c.FContextType == TSBPKCS11CryptoContextType.cctPKICrypto)
            {
                byte[] tstBuf = null;
                int tstSize = 0;
                // First pass with no buffer and size 0 stops at DecryptPKI's size check; a
                // 2048-bit PKCS#1 key gives tstSize 256, an OAEP context 257.
                DecryptPKI(c, c.FSpool, 0, ((c.FSpool != null) ? c.FSpool.Length : 0), ref tstBuf, 0, ref tstSize);
                if (Buffer == null)
                {
                    Size = tstSize;
                    if (Size == 0)
                        Size = 1;
                }
                else
                {
                    if (Size < tstSize)
                        throw new EElPKCS11CryptoProviderError("Buffer too small");
                    DecryptPKI(c, c.FSpool, 0, ((c.FSpool != null) ? c.FSpool.Length : 0), ref Buffer, StartIndex, ref Size);
                }
            }
            else
                Size = 0;
		}

		/// <summary>
		/// SignFinal
		/// </summary>
		/// <param name="Context"></param>
		/// <param name="Buffer"></param>
		/// <param name="StartIndex"></param>
		/// <param name="Size"></param>
		/// <param name="Params"></param>
		/// <param name="ProgressFunc"></param>
		/// <param name="ProgressData"></param>
		public override void SignFinal(SBCryptoProv.TElCustomCryptoContext Context,
			ref byte[] Buffer, int StartIndex, ref int Size,
			[Optional, DefaultParameterValue(null)]SBRDN.TElRelativeDistinguishedName Params,
			[Optional, DefaultParameterValue(null)]SBUtils.TSBProgressFunc ProgressFunc, [Optional, DefaultParameterValue(null)]object ProgressData)
		{
			if (!(Context is TElPKCS11CryptoContext))
				throw new EElPKCS11CryptoProviderError("Invalid context");

			TElPKCS11CryptoContext c;
			if ((Context as TElPKCS11CryptoContext).FContextType == TSBPKCS11CryptoContextType.cctPKICrypto)
			{
				c = Context as TElPKCS11CryptoContext;
				// The data to sign is built once and kept in FSignSource, so a size query and the
				// real call sign the same bytes: the raw spool when the input is a hash, otherwise
				// the finished digest of the hash context, which is released after HashFinal.
				if ((c.FSignSource == null) || (c.FSignSource.Length == 0))
				{
                    byte[] t;
					if (c.FInputIsHash)
						c.FSignSource = c.FSpool;
					else
					{
						// With no hash context the source becomes an empty buffer.
						if (c.FHashContext != null)
						{
							t = c.FHashContext.CryptoProvider.HashFinal(c.FHashContext, null, null, null);
							if (c.FHashContext.CryptoProvider != null)
								c.FHashContext.CryptoProvider.ReleaseCryptoContext(ref c.FHashContext);
						}
						else
							t = SBUtils.__Global.EmptyBuffer;
						c.FSignSource = t;
					}
					// RSA sources get the DigestInfo prefix when the context asks for it; DSA
					// signs the bare hash, as CKM_DSA takes it.
					if (c.FUseAlgorithmPrefix && (c.Algorithm != AlgorithmDSA))
						c.FSignSource = AddAlgorithmPrefix(c.GetUsedHashFunctionOID(), c.FSignSource);
                }
				int tstSize = 0;
				byte[] tstBuf = null;
				// Size query as in DecryptFinal: a 2048-bit RSA key gives tstSize 257, which a
				// null Buffer receives as Size and a real Buffer must at least hold.
				SignPKI(c, c.FSignSource, 0, ((c.FSignSource != null) ? c.FSignSource.Length : 0), ref tstBuf, 0, ref tstSize);
				if (Buffer == null)
				{
					Size = tstSize;
					if (Size == 0)
						Size = 1;
				}
				else
				{
					if (Size < tstSize)
						throw new EElPKCS11CryptoProviderError("Buffer too small");
					// A false result here means SignPKI still found the room too small, which is
					// reported as a signing failure.
					if (!SignPKI(c, c.FSignSource, 0, ((c.FSignSource != null) ? c.FSignSource.Length : 0), ref Buffer, StartIndex, ref Size))
						throw new EElPKCS11CryptoProviderError("Signing failed");
				}
			}
		}

		/// <summary>
		/// VerifyFinal
		/// </summary>
		/// <param name="Context"></param>
		/// <param name="Buffer"></param>
		/// <param name="StartIndex"></param>
		/// <param name="Size"></param>
		/// <param name="Params"></param>
		/// <param name="ProgressFunc"></param>
		/// <param name="ProgressData"></param>
		/// <returns></returns>
		public override int VerifyFinal(SBCryptoProv.TElCustomCryptoContext Context, ref byte[] Buffer, int StartIndex, ref int Size,
			[Optional, DefaultParameterValue(null)]SBRDN.TElRelativeDistinguishedName Params,
			[Optional, DefaultParameterValue(null)]SBUtils.TSBProgressFunc ProgressFunc, [Optional, DefaultParameterValue(null)]object ProgressData)
		{
			throw new EElPKCS11CryptoProviderError("Unsupported operation");
		}

		/// <summary>
		/// HashInit
		/// </summary>
		/// <param name="Algorithm"></param>
		/// <param name="Key"></param>
		/// <param name="Params"></param>
		/// <param name="ProgressFunc"></param>
		/// <param name="ProgressData"></param>
		/// <returns></returns>
        public override SBCryptoProv.TElCustomCryptoContext HashInit(int Algorithm, SBCryptoProv.TElCustomCryptoKey Key,
			[Optional, DefaultParameterValue(null)]SBRDN.TElRelativeDistinguishedName Params,
			[Optional, DefaultParameterValue(null)]SBUtils.TSBProgressFunc ProgressFunc, [Optional, DefaultParameterValue(null)]object ProgressData)
		{
			throw new EElPKCS11CryptoProviderError("Unsupported operation");
		}

		/// <summary>
		/// HashInit
		/// </summary>
		/// <param name="AlgOID"></param>
		/// <param name="AlgParams"></param>
		/// <param name="Key"></param>
		/// <param name="Params"></param>
		/// <param name="ProgressFunc"></param>
		/// <param name="ProgressData"></param>
		/// <returns></returns>
        public override SBCryptoProv.TElCustomCryptoContext HashInit(byte[] AlgOID, byte[] AlgParams, SBCryptoProv.TElCustomCryptoKey Key,
			[Optional, DefaultParameterValue(null)]SBRDN.TElRelativeDistinguishedName Params,
			[Optional, DefaultParameterValue(null)]SBUtils.TSBProgressFunc ProgressFunc, [Optional, DefaultParameterValue(null)]object ProgressData)
		{
			throw new EElPKCS11CryptoProviderError("Unsupported operation");
		}

		/// <summary>
		/// HashUpdate
		/// </summary>
		/// <param name="Context"></param>
		/// <param name="Buffer"></param>
		/// <param name="StartIndex"></param>
		/// <param name="Size"></param>
		/// <param name="Params"></param>
		/// <param name="ProgressFunc"></param>
		/// <param name="ProgressData"></param>
		public override void HashUpdate(SBCryptoProv.TElCustomCryptoContext Context, byte[] Buffer, int StartIndex, int Size,
			[Optional, DefaultParameterValue(null)]SBRDN.TElRelativeDistinguishedName Params,
			[Optional, DefaultParameterValue(null)]SBUtils.TSBProgressFunc ProgressFunc, [Optional, DefaultParameterValue(null)]object ProgressData)
		{
			throw new EElPKCS11CryptoProviderError("Unsupported operation");
		}

		/// <summary>
		/// HashFinal
		/// </summary>
		/// <param name="Context"></param>
		/// <param name="Params"></param>
		/// <param name="ProgressFunc"></param>
		/// <param name="ProgressData"></param>
		/// <returns></returns>
        public override byte[] HashFinal(SBCryptoProv.TElCustomCryptoContext Context,
			[Optional, DefaultParameterValue(null)]SBRDN.TElRelativeDistinguishedName Params,
			[Optional, DefaultParameterValue(null)]SBUtils.TSBProgressFunc ProgressFunc, [Optional, DefaultParameterValue(null)]object ProgressData)
		{
			throw new EElPKCS11CryptoProviderError("Unsupported operation");
		}

		/// <summary>
		/// ReleaseCryptoContext
		/// </summary>
		/// <param name="Context"></param>
		public override void ReleaseCryptoContext(ref SBCryptoProv.TElCustomCryptoContext Context)
		{
			// Foreign context types throw; a PKCS#11 context not in FContexts is left alone, while
			// a listed one is removed and freed under the write lock and Context takes the value
			// FreeAndNil leaves.
			if (!(Context is TElPKCS11CryptoContext))
				throw new EElPKCS11CryptoProviderError("Invalid context");

			FLock.WaitToWrite();
			try
			{
				int i = FContexts.IndexOf(Context);
				if (i >= 0)
				{
					FContexts.RemoveAt(i);
                    object o = Context;
                    SBUtils.__Global.FreeAndNil(ref o);
                    Context = o as SBCryptoProv.TElCustomCryptoContext;
				}
			}
			finally
			{
				FLock.Done();
			}
		}

		/// <summary>
		/// CreateKeyStorage
		/// </summary>
		/// <param name="Persistent"></param>
		/// <param name="Params"></param>
		/// <returns></returns>
        public override SBCryptoProv.TElCustomCryptoKeyStorage CreateKeyStorage(bool Persistent,
			[Optional, DefaultParameterValue(null)]SBRDN.TElRelativeDistinguishedName Params)
		{
			throw new EElPKCS11CryptoProviderError("Feature not available");
		}

		/// <summary>
		/// ReleaseKeyStorage
		/// </summary>
		/// <param name="KeyStorage"></param>
		public override void ReleaseKeyStorage(ref SBCryptoProv.TElCustomCryptoKeyStorage KeyStorage)
		{
			throw new EElPKCS11CryptoProviderError("Feature not available");
		}

		/// <summary>
		/// DeleteKeyStorage
		/// </summary>
		/// <param name="KeyStorage"></param>
		public override void DeleteKeyStorage(ref SBCryptoProv.TElCustomCryptoKeyStorage KeyStorage)
		{
			throw new EElPKCS11CryptoProviderError("Feature not available");
		}

		/// <summary>
		/// RandomInit
		/// </summary>
		/// <param name="BaseData"></param>
		/// <param name="BaseStartIndex"></param>
		/// <param name="BaseDataSize"></param>
		/// <param name="Params"></param>
		public override void RandomInit(byte[] BaseData, int BaseStartIndex, int BaseDataSize,
			[Optional, DefaultParameterValue(null)]SBRDN.TElRelativeDistinguishedName Params)
		{
			throw new EElPKCS11CryptoProviderError("Unsupported operation");
		}

		/// <summary>
		/// RandomSeed
		/// </summary>
		/// <param name="Data"></param>
		/// <param name="DataStartIndex"></param>
		/// <param name="DataSize"></param>
		public override void RandomSeed(byte[] Data, int DataStartIndex, int DataSize)
		{
			throw new EElPKCS11CryptoProviderError("Unsupported operation");
		}

		/// <summary>
		/// RandomGenerate
		/// </summary>
		/// <param name="Buffer"></param>
		/// <param name="StartIndex"></param>
		/// <param name="Size"></param>
		public override void RandomGenerate(ref byte[] Buffer, int StartIndex, int Size)
		{
			throw new EElPKCS11CryptoProviderError("Unsupported operation");
		}

		/// <summary>
		/// RandomGenerate
		/// </summary>
		/// <param name="MaxValue"></param>
		/// <returns></returns>
		public override int RandomGenerate(int MaxValue)
		{
			throw new EElPKCS11CryptoProviderError("Unsupported operation");
		}

		#endregion

        /// <summary>
        /// Returns the shared metaclass, which can create providers of this type and make this type
        /// the default.
        /// </summary>
        public override SBCryptoProv.TElCustomCryptoProvider.MetaClass GetMetaClass()
        { return TElPKCS11CryptoProvider.MetaClass.instance; }

        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        public class MetaClass : SBCryptoProv.TElExternalCryptoProvider.MetaClass
        {
            /// <summary>
            /// Created once by the static constructor and shared by Instance, GetMetaClass and
            /// SetAsDefault.
            /// </summary>
            internal static readonly MetaClass instance;

            protected internal MetaClass() { }

            public static MetaClass Instance
            { get { return instance; } }

            static MetaClass()
            {
                instance = new MetaClass();
            }

            public override Type ActualType
            { get { return typeof(SBCryptoProvPKCS11.TElPKCS11CryptoProvider); } }
            public override void SetAsDefault()
            { DoSetAsDefault(instance); }

            public override object @new()
            { return new TElPKCS11CryptoProvider(); }
        }

        /// <summary>
        /// Static shortcut to the metaclass SetAsDefault, which passes the singleton to
        /// DoSetAsDefault.
        /// </summary>
        public static void SetAsDefault()
        { TElPKCS11CryptoProvider.MetaClass.instance.SetAsDefault(); }

        /// <summary>
        /// Keys handed out by CreateKey and CloneKey; ReleaseKey frees only keys found here.
        /// Guarded by FLock.
        /// </summary>
        private System.Collections.ArrayList FKeys;
        /// <summary>
        /// Contexts from DecryptInit and SignInit, freed through ReleaseCryptoContext; also guarded
        /// by FLock.
        /// </summary>
        private System.Collections.ArrayList FContexts;
        /// <summary>
        /// Reader-writer lock: lookups take WaitToRead, list changes WaitToWrite, and each is
        /// paired with Done in a finally.
        /// </summary>
        private SBSharedResource.TElSharedResource FLock;
        /// <summary>
        /// Path of the PKCS#11 driver set through SB_PROVPROP_DLL_PATH; compared case-insensitively
        /// before a reset.
        /// </summary>
        private string FDLLPath;
        /// <summary>
        /// Storage whose Module supplies the library handle for every token call; ResetStorage
        /// reopens it when the path changes.
        /// </summary>
        private SBPKCS11CertStorage.TElPKCS11CertStorage FStorage;

		/// <summary>
		/// The session the provider works in, as its owner set it (SB_PROVPROP_SESSION_HANDLE).
		/// </summary>
		protected internal uint FSessionHandle;

		protected internal TSBPKCS11AttributesPreparedEvent FOnAttributesPrepared;

		/// <summary>
		/// The module of the driver the provider loaded (SB_PROVPROP_DLL_PATH).
		/// </summary>
		protected internal SBPKCS11Base.TElPKCS11Module FModule { get { return FStorage.Module; } }

		/// <summary>
		/// The key container of the token in the provider's session (it has one, unnamed).
		/// </summary>
		public override SBCryptoProv.TElCustomCryptoKeyContainer OpenKeyContainer(string ID, SBCryptoProv.TSBKeyContainerAccessMode AccessMode, bool ReadOnly, SBRDN.TElRelativeDistinguishedName Params = null)
		{
			// The container is made for this provider and opened at once; Params reach Open only
			// when they are TElCPParameters, since the as-cast gives null for any other type.
			TElPKCS11CryptoKeyContainer Result = new TElPKCS11CryptoKeyContainer(this);
			Result.Open(ID, AccessMode, ReadOnly, Params as SBCryptoProv.TElCPParameters);
			return Result;
		}

		/// <summary>
		/// Destroys a container's object on the token, then releases it.
		/// </summary>
		public override void DeleteObject(ref SBCryptoProv.TElCustomCryptoObject Obj)
		{
			// Only token objects have a handle to destroy, in the provider's own FSessionHandle;
			// every object then goes to ReleaseObject.
			if (Obj is TElPKCS11CryptoObject)
				SBPKCS11Base.__Global.PKCS11CheckError(FModule.HLib, 22, SBPKCS11Base.__Global.C_DestroyObject(FModule.HLib, FSessionHandle, (Obj as TElPKCS11CryptoObject).FHandle));
			ReleaseObject(ref Obj);
		}

		/// <summary>
		/// Give related token classes the write lock; each EnterCS needs a matching LeaveCS, or
		/// later registry changes wait.
		/// </summary>
		protected internal void EnterCS() { FLock.WaitToWrite(); }

		protected internal void LeaveCS() { FLock.Done(); }

		/// <summary>
		/// A fresh random CKA_ID for the objects of a new key.
		/// </summary>
		protected internal byte[] GenerateKeyID()
		{
			// 16 bytes from the library's random generator, so two keys share an ID only by
			// chance.
			byte[] Result = new byte[16];
			SBRandom.__Global.SBRndGenerate(ref Result, Result.Length);
			return Result;
		}

		/// <summary>
		/// ClearKeys
		/// </summary>
		private void ClearKeys()
		{
			// Empties FKeys under the write lock; the key objects are dropped from the list, not
			// freed.
			FLock.WaitToWrite();
			try
			{
				this.FKeys.Clear();
			}
			finally
			{
				FLock.Done();
			}
		}

		/// <summary>
		/// ClearContexts
		/// </summary>
		private void ClearContexts()
        {
            // Empties FContexts under the write lock; the context objects are dropped from the
            // list, not freed.
            FLock.WaitToWrite();
            try
            {
                FContexts.Clear();
            }
            finally
            {
                FLock.Done();
            }
        }

        private void InitOAEPParams(SBRDN.TElRelativeDistinguishedName Pars, TElPKCS11CryptoContext TokenCtx)
        {
            // Fills the parameter set DecryptPKIOAEP uses both to pick a provider and to decrypt,
            // so the software decryption uses the hash algorithm, hash function OID and
            // input-is-hash setting of the token context together with the OAEP scheme.
            Pars.Add((byte[])SBCryptoProv.__Global.SB_CTXPROP_USE_ALGORITHM_PREFIX,
                SBCryptoProvUtils.__Global.GetBufferFromBool(true), 0);
            Pars.Add((byte[])SBCryptoProv.__Global.SB_CTXPROP_HASH_ALGORITHM,
                SBConstants.__Global.GetOIDByAlgorithm(TokenCtx.FHashAlgorithm), 0);
            Pars.Add((byte[])SBCryptoProv.__Global.SB_CTXPROP_USE_ALGORITHM_PREFIX,
                SBCryptoProvUtils.__Global.GetBufferFromBool(TokenCtx.FInputIsHash), 0);
            Pars.Add((byte[])SBCryptoProv.__Global.SB_CTXPROP_HASH_FUNC_OID, TokenCtx.FHashFuncOID, 0);

            Pars.Add((byte[])SBCryptoProv.__Global.SB_CTXPROP_ALGORITHM_SCHEME,
                (byte[])__Global.SB_ALGSCHEME_OAEP, 0);
        }
        private void InitPSSParams(SBRDN.TElRelativeDistinguishedName Pars, TElPKCS11CryptoContext TokenCtx)
        {
            // PSS counterpart: the same hash settings, input always marked as a hash because
            // SignFinal hands over the prepared FSignSource rather than raw data, and the PSS
            // scheme.
            Pars.Add((byte[])SBCryptoProv.__Global.SB_CTXPROP_USE_ALGORITHM_PREFIX,
                SBCryptoProvUtils.__Global.GetBufferFromBool(true), 0);
            Pars.Add((byte[])SBCryptoProv.__Global.SB_CTXPROP_HASH_ALGORITHM,
                SBConstants.__Global.GetOIDByAlgorithm(TokenCtx.FHashAlgorithm), 0);
            Pars.Add((byte[])SBCryptoProv.__Global.SB_CTXPROP_INPUT_IS_HASH,
                SBCryptoProvUtils.__Global.GetBufferFromBool(true), 0);
            Pars.Add((byte[])SBCryptoProv.__Global.SB_CTXPROP_HASH_FUNC_OID, TokenCtx.FHashFuncOID, 0);

            Pars.Add((byte[])SBCryptoProv.__Global.SB_CTXPROP_ALGORITHM_SCHEME,
                (byte[])__Global.SB_ALGSCHEME_PSS, 0);
        }
	}
}
#pragma warning restore 1591
