using System;
using System.Collections;
using System.Runtime.InteropServices;
using SBUtils;
using SBRDN;
using SBCryptoProv;

namespace SBCryptoProvWin32
{
	/// <summary>
	/// The CryptoAPI provider: signs and decrypts with the private keys of Windows store
	/// certificates (TElWin32CryptoKey, bound to a certificate context), in the certificate's
	/// own CSP. Hashing, verification and the rest go to the default provider. Windows only.
	/// </summary>
	public class TElWin32CryptoProvider : TElExternalCryptoProvider
	{
		const int AlgorithmRSA = 29697, AlgorithmDSA = 29698;
		const int OperationDecrypt = 2, OperationSign = 4, OperationDecryptKey = 9;
		const uint AT_KEYEXCHANGE = 1, AT_SIGNATURE = 2, HP_HASHVAL = 2;

		ArrayList FKeys;
		SBSharedResource.TElSharedResource FLock;

		public override void Init()
		{
			FKeys = new ArrayList();
			FLock = new SBSharedResource.TElSharedResource();
		}

		public override void Deinit()
		{
			FKeys.Clear();
			FLock.Dispose();
		}

		static TElCustomCryptoProvider Default()
		{
			return SBCryptoProvDefault.__Global.DefaultCryptoProvider();
		}

		public override bool IsAlgorithmSupported(int Algorithm, int Mode) { return (Algorithm == AlgorithmRSA) || (Algorithm == AlgorithmDSA); }
		public override bool IsAlgorithmSupported(byte[] AlgOID, byte[] AlgParams, int Mode) { return IsAlgorithmSupported(SBConstants.__Global.GetAlgorithmByOID(AlgOID, false), Mode); }

		/// <summary>
		/// Signing and decryption, with a key of this provider whose private key the store holds.
		/// </summary>
		public override bool IsOperationSupported(int Operation, int Algorithm, int Mode, TElCustomCryptoKey Key, TElRelativeDistinguishedName Params)
		{
			return ((Operation == OperationSign) || (Operation == OperationDecrypt) || (Operation == OperationDecryptKey))
				&& IsAlgorithmSupported(Algorithm, Mode) && (Key is TElWin32CryptoKey) && Key.IsSecret;
		}

		public override bool IsOperationSupported(int Operation, byte[] AlgOID, byte[] AlgParams, int Mode, TElCustomCryptoKey Key, TElRelativeDistinguishedName Params)
		{
			return IsOperationSupported(Operation, SBConstants.__Global.GetAlgorithmByOID(AlgOID, false), Mode, Key, Params);
		}

		public override byte[] GetAlgorithmProperty(int Algorithm, int Mode, byte[] PropID) { return Default().GetAlgorithmProperty(Algorithm, Mode, PropID); }
		public override byte[] GetAlgorithmProperty(byte[] AlgOID, byte[] AlgParams, int Mode, byte[] PropID) { return Default().GetAlgorithmProperty(AlgOID, AlgParams, Mode, PropID); }
		public override int GetAlgorithmClass(int Algorithm) { return Default().GetAlgorithmClass(Algorithm); }
		public override int GetAlgorithmClass(byte[] AlgOID, byte[] AlgParams) { return Default().GetAlgorithmClass(AlgOID, AlgParams); }

		public override TElCustomCryptoKey CreateKey(int Algorithm, int Mode, TElRelativeDistinguishedName Params = null)
		{
			if (!IsAlgorithmSupported(Algorithm, Mode))
				throw new EElWin32CryptoProviderError(String.Format("Unsupported algorithm ({0})", Algorithm));
			TElWin32CryptoKey Result = new TElWin32CryptoKey(this);
			Result.FAlgorithm = Algorithm;
			FLock.WaitToWrite();
			try { FKeys.Add(Result); }
			finally { FLock.Done(); }
			return Result;
		}

		public override TElCustomCryptoKey CreateKey(byte[] AlgOID, byte[] AlgParams, TElRelativeDistinguishedName Params = null)
		{
			return CreateKey(SBConstants.__Global.GetAlgorithmByOID(AlgOID, false), 0, Params);
		}

		public override TElCustomCryptoKey CloneKey(TElCustomCryptoKey Key) { return Key.Clone(null); }

		public override void ReleaseKey(ref TElCustomCryptoKey Key)
		{
			FLock.WaitToWrite();
			try
			{
				if (FKeys.IndexOf(Key) >= 0)
				{
					FKeys.Remove(Key);
					Key.Dispose();
					Key = null;
				}
			}
			finally { FLock.Done(); }
		}

		public override void DeleteKey(ref TElCustomCryptoKey Key) { throw new EElWin32CryptoProviderError("Feature not available"); }

		/// <summary>
		/// Decrypts a transported key with the store's private key; the key itself comes from the
		/// default provider.
		/// </summary>
		public override TElCustomCryptoKey DecryptKey(byte[] EncKey, int EncKeyStartIndex, int EncKeySize, byte[] EncKeyAlgOID, byte[] EncKeyAlgParams, TElCustomCryptoKey Key, byte[] KeyAlgOID, byte[] KeyAlgParams, TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null)
		{
			byte[] value = Decrypt(Key as TElWin32CryptoKey, SBUtils.__Global.CloneArray(EncKey, EncKeyStartIndex, EncKeySize));
			TElCustomCryptoKey Result = Default().CreateKey(KeyAlgOID, KeyAlgParams, Params);
			Result.Value = value;
			return Result;
		}

		TElWin32CryptoContext NewContext(int Algorithm, TElCustomCryptoKey Key, TSBWin32CryptoContextOperation Operation, TElRelativeDistinguishedName Params)
		{
			if (!(Key is TElWin32CryptoKey))
				throw new EElWin32CryptoProviderError("Invalid key");
			return new TElWin32CryptoContext(Algorithm, 0, Key, Operation, this, Params);
		}

		public override TElCustomCryptoContext EncryptInit(int Algorithm, int Mode, TElCustomCryptoKey Key, TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null) { throw new EElWin32CryptoProviderError("Feature not available"); }
		public override TElCustomCryptoContext EncryptInit(byte[] AlgOID, byte[] AlgParams, int Mode, TElCustomCryptoKey Key, TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null) { throw new EElWin32CryptoProviderError("Feature not available"); }
		public override TElCustomCryptoContext DecryptInit(int Algorithm, int Mode, TElCustomCryptoKey Key, TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null) { return NewContext(Algorithm, Key, TSBWin32CryptoContextOperation.ccoDecrypt, Params); }
		public override TElCustomCryptoContext DecryptInit(byte[] AlgOID, byte[] AlgParams, int Mode, TElCustomCryptoKey Key, TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null) { return DecryptInit(SBConstants.__Global.GetAlgorithmByOID(AlgOID, false), Mode, Key, Params); }
		public override TElCustomCryptoContext SignInit(int Algorithm, TElCustomCryptoKey Key, bool Detached, TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null) { return NewContext(Algorithm, Key, Detached ? TSBWin32CryptoContextOperation.ccoSignDetached : TSBWin32CryptoContextOperation.ccoSign, Params); }
		public override TElCustomCryptoContext SignInit(byte[] AlgOID, byte[] AlgParams, TElCustomCryptoKey Key, bool Detached, TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null) { return SignInit(SBConstants.__Global.GetAlgorithmByOID(AlgOID, false), Key, Detached, Params); }
		public override TElCustomCryptoContext VerifyInit(int Algorithm, TElCustomCryptoKey Key, byte[] SigBuffer, int SigStartIndex, int SigSize, TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null) { throw new EElWin32CryptoProviderError("Feature not available"); }
		public override TElCustomCryptoContext VerifyInit(byte[] AlgOID, byte[] AlgParams, TElCustomCryptoKey Key, byte[] SigBuffer, int SigStartIndex, int SigSize, TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null) { throw new EElWin32CryptoProviderError("Feature not available"); }
		public override void EncryptUpdate(TElCustomCryptoContext Context, byte[] InBuffer, int InStartIndex, int InSize, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize, TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null) { throw new EElWin32CryptoProviderError("Feature not available"); }
		public override void VerifyUpdate(TElCustomCryptoContext Context, byte[] InBuffer, int InStartIndex, int InSize, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize, TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null) { throw new EElWin32CryptoProviderError("Feature not available"); }
		public override void EncryptFinal(TElCustomCryptoContext Context, ref byte[] Buffer, int StartIndex, ref int Size, TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null) { throw new EElWin32CryptoProviderError("Feature not available"); }
		public override int VerifyFinal(TElCustomCryptoContext Context, ref byte[] Buffer, int StartIndex, ref int Size, TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null) { throw new EElWin32CryptoProviderError("Feature not available"); }

		/// <summary>
		/// The input is spooled (or, for a detached signature, hashed) until the final call.
		/// </summary>
		void Spool(TElCustomCryptoContext Context, byte[] InBuffer, int InStartIndex, int InSize, ref int OutSize)
		{
			TElWin32CryptoContext c = Context as TElWin32CryptoContext;
			if (c.FHashContext != null)
				c.FHashContext.CryptoProvider.HashUpdate(c.FHashContext, InBuffer, InStartIndex, InSize);
			else
				c.FSpool = SBUtils.__Global.SBConcatArrays(c.FSpool ?? new byte[0], SBUtils.__Global.CloneArray(InBuffer, InStartIndex, InSize));
			OutSize = 0;
		}

		public override void DecryptUpdate(TElCustomCryptoContext Context, byte[] InBuffer, int InStartIndex, int InSize, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize, TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null) { Spool(Context, InBuffer, InStartIndex, InSize, ref OutSize); }
		public override void SignUpdate(TElCustomCryptoContext Context, byte[] InBuffer, int InStartIndex, int InSize, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize, TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null) { Spool(Context, InBuffer, InStartIndex, InSize, ref OutSize); }

		static void Output(byte[] Result, ref byte[] Buffer, int StartIndex, ref int Size)
		{
			if ((Buffer == null) || (Size < Result.Length))
			{
				Size = Result.Length;
				return;
			}
			SBUtils.__Global.Move(Result, 0, Buffer, StartIndex, Result.Length);
			Size = Result.Length;
		}

		public override void DecryptFinal(TElCustomCryptoContext Context, ref byte[] Buffer, int StartIndex, ref int Size, TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null)
		{
			TElWin32CryptoContext c = Context as TElWin32CryptoContext;
			if (Buffer == null)
			{
				Size = (c.FKey.Bits + 7) / 8;
				return;
			}
			Output(Decrypt(c.FKey as TElWin32CryptoKey, c.FSpool ?? new byte[0]), ref Buffer, StartIndex, ref Size);
		}

		public override void SignFinal(TElCustomCryptoContext Context, ref byte[] Buffer, int StartIndex, ref int Size, TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null)
		{
			TElWin32CryptoContext c = Context as TElWin32CryptoContext;
			if (Buffer == null)
			{
				Size = 2 * ((c.FKey.Bits + 7) / 8) + 16;
				return;
			}
			byte[] hash = (c.FHashContext != null) ? c.FHashContext.CryptoProvider.HashFinal(c.FHashContext) : (c.FSpool ?? new byte[0]);
			Output(Sign(c.FKey as TElWin32CryptoKey, c.FAlgorithm, c.FHashAlgorithm, hash), ref Buffer, StartIndex, ref Size);
		}

		/// The CryptoAPI hash algorithm (CALG_) of a digest.
		static uint HashCALG(int HashAlgorithm)
		{
			switch (SBConstants.__Global.GetDigestSizeBits(HashAlgorithm))
			{
				case 128: return 0x8003; // MD5
				case 160: return 0x8004; // SHA-1
				case 256: return 0x800C;
				case 384: return 0x800D;
				case 512: return 0x800E;
				default: throw new EElWin32CryptoProviderError(String.Format("Unsupported hash algorithm ({0})", HashAlgorithm));
			}
		}

		/// <summary>
		/// Signs a hash with the certificate's private key in its CSP; CryptoAPI gives signatures
		/// least significant byte first, so they are turned round (and a DSA pair DER-encoded).
		/// </summary>
		static byte[] Sign(TElWin32CryptoKey Key, int Algorithm, int HashAlgorithm, byte[] Hash)
		{
			uint prov = 0, hash = 0;
			if (!Key.AcquireCertificateContext(ref prov, false))
				throw new EElWin32CryptoProviderError("Failed to retrieve certificate private key");
			try
			{
				if (SBWinCrypt.__Global.CryptCreateHash(prov, HashCALG(HashAlgorithm), 0, 0, ref hash) == 0)
					throw new EElWin32CryptoProviderError("Win32 error " + Marshal.GetLastWin32Error());
				try
				{
					if (SBWinCrypt.__Global.CryptSetHashParam(hash, HP_HASHVAL, Hash, 0) == 0)
						throw new EElWin32CryptoProviderError("Win32 error " + Marshal.GetLastWin32Error());
					foreach (uint spec in new[] { AT_SIGNATURE, AT_KEYEXCHANGE })
					{
						uint len = 0;
						if (SBWinCrypt.__Global.CryptSignHash(hash, spec, IntPtr.Zero, 0, null, ref len) == 0)
							continue;
						byte[] sig = new byte[len];
						if (SBWinCrypt.__Global.CryptSignHash(hash, spec, IntPtr.Zero, 0, sig, ref len) == 0)
							continue;
						if (Algorithm == AlgorithmDSA)
						{
							byte[] r = SBUtils.__Global.CloneArray(sig, 0, 20), s = SBUtils.__Global.CloneArray(sig, 20, 20);
							Array.Reverse(r);
							Array.Reverse(s);
							byte[] der = null;
							int derSize = 0;
							SBDSA.__Global.EncodeSignature(r, s, ref der, ref derSize);
							der = new byte[derSize];
							SBDSA.__Global.EncodeSignature(r, s, ref der, ref derSize);
							return SBUtils.__Global.CloneArray(der, 0, derSize);
						}
						Array.Reverse(sig, 0, (int)len);
						return SBUtils.__Global.CloneArray(sig, 0, (int)len);
					}
					throw new EElWin32CryptoProviderError("Win32 error " + Marshal.GetLastWin32Error());
				}
				finally
				{
					SBWinCrypt.__Global.CryptDestroyHash(hash);
				}
			}
			finally
			{
				SBWinCrypt.__Global.CryptReleaseContext(prov, 0);
			}
		}

		/// <summary>
		/// RSA PKCS#1 decryption with the certificate's key exchange key.
		/// </summary>
		static byte[] Decrypt(TElWin32CryptoKey Key, byte[] Data)
		{
			uint prov = 0, key = 0;
			if (!Key.AcquireCertificateContext(ref prov, false))
				throw new EElWin32CryptoProviderError("Failed to retrieve certificate private key");
			try
			{
				if (SBWinCrypt.__Global.CryptGetUserKey(prov, AT_KEYEXCHANGE, ref key) == 0)
					throw new EElWin32CryptoProviderError("Win32 error " + Marshal.GetLastWin32Error());
				try
				{
					byte[] buf = (byte[])Data.Clone();
					Array.Reverse(buf);
					uint len = (uint)buf.Length;
					GCHandle h = GCHandle.Alloc(buf, GCHandleType.Pinned);
					try
					{
						if (SBWinCrypt.__Global.CryptDecrypt(key, 0, 1, 0, h.AddrOfPinnedObject(), ref len) == 0)
							throw new EElWin32CryptoProviderError("Win32 error " + Marshal.GetLastWin32Error());
					}
					finally
					{
						h.Free();
					}
					return SBUtils.__Global.CloneArray(buf, 0, (int)len);
				}
				finally
				{
					SBWinCrypt.__Global.CryptDestroyKey(key);
				}
			}
			finally
			{
				SBWinCrypt.__Global.CryptReleaseContext(prov, 0);
			}
		}

		public override TElCustomCryptoContext HashInit(int Algorithm, TElCustomCryptoKey Key, TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null) { return Default().HashInit(Algorithm, Key, Params, ProgressFunc, ProgressData); }
		public override TElCustomCryptoContext HashInit(byte[] AlgOID, byte[] AlgParams, TElCustomCryptoKey Key, TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null) { return Default().HashInit(AlgOID, AlgParams, Key, Params, ProgressFunc, ProgressData); }
		public override void HashUpdate(TElCustomCryptoContext Context, byte[] Buffer, int StartIndex, int Size, TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null) { Context.CryptoProvider.HashUpdate(Context, Buffer, StartIndex, Size, Params, ProgressFunc, ProgressData); }
		public override byte[] HashFinal(TElCustomCryptoContext Context, TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null) { return Context.CryptoProvider.HashFinal(Context, Params, ProgressFunc, ProgressData); }

		public override void ReleaseCryptoContext(ref TElCustomCryptoContext Context)
		{
			if ((Context != null) && (Context.CryptoProvider != this))
				Context.CryptoProvider.ReleaseCryptoContext(ref Context);
			else if (Context != null)
			{
				Context.Dispose();
				Context = null;
			}
		}

		public override void RandomInit(byte[] BaseData, int BaseStartIndex, int BaseDataSize, TElRelativeDistinguishedName Params = null) { Default().RandomInit(BaseData, BaseStartIndex, BaseDataSize, Params); }
		public override void RandomSeed(byte[] Data, int DataStartIndex, int DataSize) { Default().RandomSeed(Data, DataStartIndex, DataSize); }
		public override void RandomGenerate(ref byte[] Buffer, int StartIndex, int Size) { Default().RandomGenerate(ref Buffer, StartIndex, Size); }
		public override int RandomGenerate(int MaxValue) { return Default().RandomGenerate(MaxValue); }
	}
}
