/*
 * Wraps a Windows certificate context as a key object for the crypto-provider framework. Public
 * values come from a blob passed to ImportPublic, which RefreshPublicKeyValues parses into RSA or
 * DSA fields. The private key is read only when it is needed: AcquireCertificateContext opens the
 * CryptoAPI container named in the certificate's key-provider property, CryptGetUserKey gets a key
 * handle, and LoadPrivateKeyFromKey exports and parses it into FPrivateKeyBlob. Every provider
 * context and key handle acquired along this path is released in a finally block. Reset frees any
 * held handles, and most operations that would need a live key throw EElWin32CryptoProviderError.
 */
using SBMSKeyBlob;
using SBASN1;
using SBUtils;
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using SBConstants;

namespace SBCryptoProvWin32
{
	/// <summary>
	/// Reports itself as public, persistent and valid in all cases. Whether it is secret or
	/// exportable is checked against the Win32 container on each query.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElWin32CryptoKey : SBCryptoProv.TElCustomCryptoKey
	{
		/// <summary>
		/// Certificate context owned by this key; Reset frees it with CertFreeCertificateContext,
		/// so whatever SetKeyProp stores here is released later.
		/// </summary>
		protected  internal IntPtr FCertContext;
		/// <summary>
		/// Parsed private key, filled by ImportSecret or lazily by LoadPrivateKeyFromWin32; an
		/// empty array means not loaded yet.
		/// </summary>
		protected  internal byte[] FPrivateKeyBlob;
		/// <summary>
		/// Raw public key bytes as imported; its length decides whether GetBits uses cached values
		/// or asks the provider.
		/// </summary>
		protected  internal byte[] FPublicKeyBlob;
		protected  internal bool FRawPublicKey;
		/// <summary>
		/// Big-endian parameter buffers filled by RefreshPublicKeyValues or SetKeyProp and read
		/// back through GetKeyProp.
		/// </summary>
		protected  internal byte[] FRSAM;
		protected  internal byte[] FRSAE;
		protected  internal byte[] FDSAP;
		protected  internal byte[] FDSAQ;
		protected  internal byte[] FDSAG;
		protected  internal byte[] FDSAY;
		/// <summary>
		/// Algorithm code used to choose the parsing branch and passed to CreateKey by Clone; Reset
		/// sets it to 32767.
		/// </summary>
		protected  internal int FAlgorithm;
		/// <summary>
		/// Key handle destroyed by Reset and ClearSecret; SetIV refuses to work while it is zero.
		/// </summary>
		protected  internal UInt32 FHandle;
		protected  internal UInt32 FProv;
		/// <summary>
		/// Entry point for lazy private-key loading; returns false at once when no certificate
		/// context is held.
		/// </summary>
		protected internal bool LoadPrivateKeyFromWin32([DefaultParameterValue(false)] bool CheckPresenseOnly)
		{
			IntPtr _Context = default(IntPtr);
			System.IntPtr ctx;
			bool result = false;
			// Also copies the context's store handle into _Context, which the rest of this method
			// does not read.
			ctx = GetContextAndStore(ref _Context);
			if (ctx == (IntPtr) 0U)
				return result;
			return LoadPrivateKeyFromContext(ctx, CheckPresenseOnly);
		}
		
		/// <summary>
		/// Returns FCertContext unchanged and, when it is non-zero, marshals it into a CERT_CONTEXT
		/// to hand back its hCertStore through CertStore.
		/// </summary>
		protected internal IntPtr GetContextAndStore(ref IntPtr CertStore)
		{
			SBWinCrypt.CERT_CONTEXT _CertContext;
			System.IntPtr ctx = FCertContext;
			if (ctx != (IntPtr) 0U)
			{
				_CertContext = new SBWinCrypt.CERT_CONTEXT();
				Marshal.PtrToStructure(ctx, _CertContext);
				CertStore = _CertContext.hCertStore;
			}

			return ctx;
		}
		
		/// <summary>
		/// Key spec 2 is tried first and spec 1 only if that fails, so a container holding both
		/// yields the spec-2 key. The key is located through AcquireCertificateContext, which reads
		/// FCertContext.
		/// </summary>
		protected internal bool LoadPrivateKeyFromContext(IntPtr Context, [DefaultParameterValue(false)] bool CheckPresenseOnly)
		{
			UInt32 _Prov = default(UInt32);
			UInt32 _Key = default(UInt32);
			bool result = false;
			if (AcquireCertificateContext(ref _Prov, false))
			{
				try
				{
					if (SBWinCrypt.__Global.CryptGetUserKey(_Prov, 2, ref _Key) != 0U)
					{
						try
						{
							result = LoadPrivateKeyFromKey(_Key, CheckPresenseOnly);
						}
						finally
						{
							// Destroying the key in finally keeps the handle from leaking when
							// parsing throws.
							SBWinCrypt.__Global.CryptDestroyKey(_Key);
						}
					}
					else if (SBWinCrypt.__Global.CryptGetUserKey(_Prov, 1, ref _Key) != 0U)
					{
						try
						{
							result = LoadPrivateKeyFromKey(_Key, CheckPresenseOnly);
						}
						finally
						{
							SBWinCrypt.__Global.CryptDestroyKey(_Key);
						}
					}

				}
				finally
				{
					// Released here because AcquireCertificateContext hands ownership of the
					// provider handle to its caller.
					SBWinCrypt.__Global.CryptReleaseContext(_Prov, 0U);
				}

			}

			return result;
		}
		
		/// <summary>
		/// With CheckPresenseOnly, the first size-query export decides the answer without copying
		/// key material: success with a non-zero size means the key can be exported.
		/// </summary>
		protected internal bool LoadPrivateKeyFromKey(UInt32 Key, [DefaultParameterValue(false)] bool CheckPresenseOnly)
		{
			UInt32 outSize;
			IntPtr lpData;
			byte[] keyBlob = null;
			int len;
			byte[] algOID;
			int keyOffs;
			bool result = true;
			outSize = 0;
			if (SBWinCrypt.__Global.CryptExportKey(Key, 0, 0x7, 0, IntPtr.Zero, ref outSize) == 0U)
			{
				result = false;
				return result;
			}
			else if (CheckPresenseOnly)
			{
				result = outSize != 0U;
				return result;
			}

			// Buffers are sized from the length query, and the second export may shrink outSize,
			// so keyBlob is resized again after it.
			SBUtils.__Global.SetLength(ref keyBlob, (Int32) outSize);
			lpData = Marshal.AllocCoTaskMem((int) outSize);
			try
			{
				if (SBWinCrypt.__Global.CryptExportKey(Key, 0, 0x7, 0, lpData, ref outSize) != 0U)
				{
					len = 0;
					SBUtils.__Global.SetLength(ref keyBlob, (Int32) outSize);
					Marshal.Copy(lpData, keyBlob, 0, (int) outSize);
					algOID = null;
					// First parse is a length query: with algOID null it only sets len, which
					// sizes algOID for the second parse.
					SBMSKeyBlob.__Global.ParseMSKeyBlob(keyBlob, ref algOID, ref len, out keyOffs);
					SBUtils.__Global.SetLength(ref algOID, len);
					try
					{
						// A zero return means success; the parsed bytes in algOID become the
						// stored private key.
						int tmpResult = SBMSKeyBlob.__Global.ParseMSKeyBlob(keyBlob, ref algOID, ref len, out keyOffs);
						if (tmpResult == 0)
							FPrivateKeyBlob = SBUtils.__Global.CloneBuffer(algOID);
						else
							result = false;
					}
					finally
					{
					}

				}
				else
					result = false;
			}
			finally
			{
				// The exported blob is emptied and the unmanaged buffer freed on every path,
				// including failures.
				SBUtils.__Global.SetLength(ref keyBlob, 0);
				Marshal.FreeCoTaskMem(lpData);
			}

			return result;
		}
		
		/// <summary>
		/// Reads the certificate's key-provider property (id 2) with the usual two calls: one for
		/// the size and one to fill a CoTaskMem buffer. It then opens the named container and
		/// provider. When it returns true without CheckPresenseOnly, the caller must call
		/// CryptReleaseContext on Prov.
		/// </summary>
		protected internal bool AcquireCertificateContext(ref UInt32 Prov, [DefaultParameterValue(false)] bool CheckPresenseOnly)
		{
			SBWinCrypt.CERT_CONTEXT pCert;
			IntPtr pInfo;
			SBWinCrypt._CRYPT_KEY_PROV_INFO kpi;
			string prov;
			string cont;
			UInt32 dwdataLen;
			bool result = false;
			if (FCertContext == (IntPtr)0U)
				return result;
			dwdataLen = 0U;
			// Size query; its return value is not checked, so a missing property shows up only
			// when the second call fails.
			SBWinCrypt.__Global.CertGetCertificateContextProperty(FCertContext, 2, IntPtr.Zero, ref dwdataLen);
			pInfo = Marshal.AllocCoTaskMem((int) dwdataLen);
			try
			{
				if (SBWinCrypt.__Global.CertGetCertificateContextProperty(FCertContext, 2, pInfo, ref dwdataLen) != 0U)
				{
					kpi = new SBWinCrypt._CRYPT_KEY_PROV_INFO();
					// The container and provider names are pointers into pInfo, so they are copied
					// to strings before the buffer is freed.
					Marshal.PtrToStructure(pInfo, kpi);
					cont = Marshal.PtrToStringUni(kpi.pwszContainerName);
					prov = Marshal.PtrToStringUni(kpi.pwszProvName);
					try
					{
						if (!CheckPresenseOnly)
							result = !(SBWinCrypt.__Global.CryptAcquireContext(ref Prov, cont, prov, kpi.dwProvType, kpi.dwFlags) == 0U);
						else
							result = true;
					}
					finally
					{
					}

				}

			}
			finally
			{
				Marshal.FreeCoTaskMem(pInfo);
			}

			return result;
		}
		
		/// <summary>
		/// Parses FPublicKeyBlob according to Algorithm and fills either the RSA or the DSA public
		/// fields. An empty blob or another algorithm code changes nothing.
		/// </summary>
		protected internal void RefreshPublicKeyValues()
		{
			int blobLen;
			int modLen;
			int expLen;
			byte[] algID = default(byte[]);
			SBASN1Tree.TElASN1ConstrainedTag constrTag;
			bool result;
			blobLen = (FPublicKeyBlob != null) ? FPublicKeyBlob.Length : 0;
			if (blobLen > 0 )
			{
				if (Algorithm == 29697)
				{
					modLen = 0;
					expLen = 0;
					// Length pass: algID stands in for all three outputs so only modLen and expLen
					// are learned. A zero length empties both RSA fields.
					SBRSA.__Global.DecodePublicKey(FPublicKeyBlob, ref algID, ref modLen, ref algID, ref expLen, ref algID, FRawPublicKey);
					if (modLen <= 0 || expLen <= 0)
						{
							SBUtils.__Global.SetLength(ref FRSAM, 0);
							SBUtils.__Global.SetLength(ref FRSAE, 0);
							return;
						}
					SBUtils.__Global.SetLength(ref FRSAM, modLen);
					SBUtils.__Global.SetLength(ref FRSAE, expLen);
					// Second pass fills the sized buffers, and the lengths it returns trim them to
					// the exact sizes.
					if (SBRSA.__Global.DecodePublicKey(FPublicKeyBlob, ref FRSAM, ref modLen, ref FRSAE, ref expLen, ref algID, FRawPublicKey))	
					{
						SBUtils.__Global.SetLength(ref FRSAM, modLen);
						SBUtils.__Global.SetLength(ref FRSAE, expLen);
						TrimParams();
					} 
					else
					{
						SBUtils.__Global.SetLength(ref FRSAM, 0);
						SBUtils.__Global.SetLength(ref FRSAE, 0);
					}

				} 
				else if (Algorithm == 29698) 
				{
					SBASN1Tree.TElASN1ConstrainedTag ElVariable1 = new SBASN1Tree.TElASN1ConstrainedTag();
					try
					{
						constrTag = ElVariable1;
						result = false;
						// The DSA public value is expected as one ASN.1 element holding a single
						// INTEGER (tag 2); any other shape leaves FDSAY empty.
						if (constrTag.LoadFromBuffer(FPublicKeyBlob, 0, (FPublicKeyBlob != null ? FPublicKeyBlob.Length : 0)))
						{
							if (constrTag.Count == 1 && constrTag.GetField(0).CheckType((byte) 2, false))
							{
								FDSAY = (constrTag.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content;
								result = true;
							}

						}

						if (!result)
							SBUtils.__Global.SetLength(ref FDSAY, 0);
					}
					finally
					{
						// FreeAndNil takes an object by ref, so the tag goes through an object
						// variable and is cast back.
						object ElVariable2 = ElVariable1;
						SBUtils.__Global.FreeAndNil(ref ElVariable2);
						ElVariable1 = ElVariable2 as SBASN1Tree.TElASN1ConstrainedTag;
					}
				}

			}

		}
		
		/// <summary>
		/// Each of the six parameter fields is passed through TrimParam and replaced by what it
		/// returns.
		/// </summary>
		protected internal void TrimParams()
		{
			FRSAM = __Global.TrimParam(FRSAM);
			FRSAE = __Global.TrimParam(FRSAE);
			FDSAP = __Global.TrimParam(FDSAP);
			FDSAQ = __Global.TrimParam(FDSAQ);
			FDSAG = __Global.TrimParam(FDSAG);
			FDSAY = __Global.TrimParam(FDSAY);
		}
		
		protected override bool GetIsPublic()
		{
			return true;
		}
		
		/// <summary>
		/// AcquireCertificateContext is called in presence-only mode, which does not open a
		/// provider, so prov stays 0. The else branch then reports true whenever the certificate
		/// carries key-provider info. The CryptGetUserKey probe runs only if prov is non-zero.
		/// </summary>
		protected override bool GetIsSecret()
		{
			UInt32 hKey = default(UInt32);
			UInt32 prov = 0U;
			bool result;
			if (AcquireCertificateContext(ref prov, true))
			{
				if (prov != 0)
				{
					try
					{
						result = SBWinCrypt.__Global.CryptGetUserKey(prov, 2U, ref hKey) != 0U || SBWinCrypt.__Global.CryptGetUserKey(prov, 1U, ref hKey) != 0U;
						if (result)
							SBWinCrypt.__Global.CryptDestroyKey(hKey);
					}
					finally
					{
						SBWinCrypt.__Global.CryptReleaseContext(prov, 0U);
					}
				}
				else
					result = true;

			}
			else
				result = false;

			return result;
		}
		
		/// <summary>
		/// A loaded private blob counts as exportable at once; otherwise an export size query is
		/// run against the container.
		/// </summary>
		protected override bool GetIsExportable()
		{
			int len;
			len = (FPrivateKeyBlob != null) ? FPrivateKeyBlob.Length : 0;
			if (len > 0)
				return true;
			else
				return LoadPrivateKeyFromWin32(true);
		}
		
		protected override bool GetIsPersistent()
		{
			return true;
		}
		
		protected override bool GetIsValid()
		{
			return true;
		}
		
		/// <summary>
		/// With a public blob, bits are the byte length of the modulus or P times 8, so a 256-byte
		/// modulus gives 2048. Without one, the key parameter with id 9 is read from the container
		/// key into a pinned 4-byte buffer and returned as the bit count. The result is 0 if no key
		/// can be opened.
		/// </summary>
		protected override int GetBits()
		{
			UInt32 prov = default(UInt32);
			UInt32 key = default(UInt32);
			UInt32 len;
			UInt32 prm;
			UInt32[] prmBuf;
			GCHandle gcHandle;
			int result = 0;
			int len1;
			len1 = (FPublicKeyBlob != null) ? FPublicKeyBlob.Length : 0;
			if (len1 > 0)
			{
				if (FAlgorithm == 29697)
					result = (FRSAM != null ? FRSAM.Length : 0) << 3;
				else if (FAlgorithm == 29698)
					result = (FDSAP != null ? FDSAP.Length : 0) << 3;

			}
			else if (AcquireCertificateContext(ref prov, false))
			{
				try
				{
					if (SBWinCrypt.__Global.CryptGetUserKey(prov, 2U, ref key) != 0U || SBWinCrypt.__Global.CryptGetUserKey(prov, 1U, ref key) != 0U)
					{
						len = 4U;
						prm = 0;
						prmBuf = new UInt32[1];
						gcHandle = GCHandle.Alloc(prmBuf, GCHandleType.Pinned);
						try
						{
							// The call's return value is ignored; on failure prmBuf keeps its
							// initial 0, so 0 is returned.
							SBWinCrypt.__Global.CryptGetKeyParam(key, 9U, gcHandle.AddrOfPinnedObject(), ref len, 0);
						}
						finally
						{
							gcHandle.Free();
						}

						prm = prmBuf[0];
						result = (int) prm;
						SBWinCrypt.__Global.CryptDestroyKey(key);
					}

				}
				finally
				{
					SBWinCrypt.__Global.CryptReleaseContext(prov, 0U);
				}

			}

			return result;
		}
		
		protected override int GetAlgorithm()
		{
			return FAlgorithm;
		}
		
		protected override SBCryptoProv.TElCustomCryptoKeyStorage GetKeyStorage()
		{
			return null;
		}
		
		protected override int GetMode()
		{
			throw new EElWin32CryptoProviderError("Feature not available");
		}
		
		protected override void SetMode(int Value)
		{
			throw new EElWin32CryptoProviderError("Feature not available");
		}
		
		protected override byte[] GetIV()
		{
			throw new EElWin32CryptoProviderError("Feature not available");
		}
		
		/// <summary>
		/// An IV shorter than 8 bytes, or null, is ignored silently. A zero FHandle throws.
		/// </summary>
		protected override void SetIV(byte[] Value)
		{
			GCHandle gcHandle;
			if (FHandle != (UInt32)0)
			{
				if (Value != null ? Value.Length >= 8 : 0 != 0)
				{
					gcHandle = GCHandle.Alloc(Value, GCHandleType.Pinned);
					try
					{
						SBWinCrypt.__Global.CryptSetKeyParam(FHandle, __Global.KP_IV, Marshal.UnsafeAddrOfPinnedArrayElement(Value, 0), 0);
					}
					finally
					{
						gcHandle.Free();
					}
				}
			}
			else
				throw new EElWin32CryptoProviderError("Key does not support the property");
		}
		
		protected override byte[] GetValue()
		{
			throw new EElWin32CryptoProviderError("Feature not available");
		}
		
		protected override void SetValue(byte[] Value)
		{
			throw new EElWin32CryptoProviderError("Feature not available");
		}
		
		/// <summary>
		/// Reset runs only for an explicit dispose that has not happened yet. The base class is
		/// disposed even if Reset throws.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			if (Disposing)
			{
				try
				{
					if (!FDisposed)
						Reset();
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}
		
		/// <summary>
		/// Handles are zeroed before Reset, so it finds nothing to free and just sets the default
		/// state.
		/// </summary>
		public TElWin32CryptoKey(SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(CryptoProvider)
		{
			FCertContext = (IntPtr) 0U;
			FHandle = 0U;
			FProv = 0U;
			Reset();
		}

		/// <summary>
		/// Frees the certificate context, key and provider in that order and empties both blobs.
		/// FRSAM through FDSAY are left unchanged.
		/// </summary>
		public override void Reset()
		{
			if (FCertContext != (IntPtr)0U)
			{
				SBWinCrypt.__Global.CertFreeCertificateContext(FCertContext);
				FCertContext = (IntPtr) 0U;
			}

			if (FHandle != 0U)
			{
				SBWinCrypt.__Global.CryptDestroyKey(FHandle);
				FHandle = 0U;
			}

			if (FProv != 0U)
			{
				SBWinCrypt.__Global.CryptReleaseContext(FProv, 0U);
				FProv = 0U;
			}

			SBUtils.__Global.SetLength(ref FPrivateKeyBlob, 0);
			SBUtils.__Global.SetLength(ref FPublicKeyBlob, 0);
			FRawPublicKey = false;
			FAlgorithm = 32767;
			FCertContext = (IntPtr) 0U;
			FHandle = 0U;
			FProv = 0U;
		}
		
		public override void Generate(int Bits, [DefaultParameterValue(null)] SBRDN.TElRelativeDistinguishedName Params, [DefaultParameterValue(null)] SBUtils.TSBProgressFunc ProgressFunc, [DefaultParameterValue(null)] object ProgressData)
		{
			throw new SBCryptoProvWin32.EElWin32CryptoProviderError("Feature not available");
		}
		
		public override void ChangeAlgorithm(int Algorithm)
		{
			throw new SBCryptoProvWin32.EElWin32CryptoProviderError("Feature not available");
		}
		
		/// <summary>
		/// Copies Size bytes starting at StartIndex and then reparses, so the RSA or DSA fields
		/// track the imported blob. FAlgorithm must already be set for the parse to pick a branch.
		/// </summary>
		public override void ImportPublic(byte[] Buffer, int StartIndex, int Size, [DefaultParameterValue(null)] SBRDN.TElRelativeDistinguishedName Params)
		{
			SBUtils.__Global.SetLength(ref FPublicKeyBlob, Size);
			SBUtils.__Global.Move(Buffer, StartIndex, FPublicKeyBlob, 0, ((FPublicKeyBlob != null) ? FPublicKeyBlob.Length : 0));
			RefreshPublicKeyValues();
		}
		
		/// <summary>
		/// Stored without parsing; the bytes are returned as they are by ExportSecret and decoded
		/// only when GetKeyProp asks for the RSA private exponent.
		/// </summary>
		public override void ImportSecret(byte[] Buffer, int StartIndex, int Size, [DefaultParameterValue(null)] SBRDN.TElRelativeDistinguishedName Params)
		{
			SBUtils.__Global.SetLength(ref FPrivateKeyBlob, Size);
			SBUtils.__Global.Move(Buffer, StartIndex, FPrivateKeyBlob, 0, ((FPrivateKeyBlob != null) ? FPrivateKeyBlob.Length : 0));
		}
		
		/// <summary>
		/// Size 0 or a null Buffer asks for the length. For a 270-byte blob, Size 0 returns
		/// Size=270, Size 300 copies 270 bytes and sets Size=270, and Size 100 throws.
		/// </summary>
		public override void ExportPublic(ref byte[] Buffer, int StartIndex, ref int Size, [DefaultParameterValue(null)] SBRDN.TElRelativeDistinguishedName Params)
		{
			if (Size == 0 || Buffer == null)
			{
				Size = ((FPublicKeyBlob != null) ? FPublicKeyBlob.Length : 0);
				return;
			}
			
			if (Size >= ((FPublicKeyBlob != null) ? FPublicKeyBlob.Length : 0))
			{
				Size = ((FPublicKeyBlob != null) ? FPublicKeyBlob.Length : 0);
				SBUtils.__Global.Move(FPublicKeyBlob, 0, Buffer, StartIndex, Size);
			}
			else throw new SBCryptoProvWin32.EElWin32CryptoProviderError("Buffer too small");
		}
		
		/// <summary>
		/// Same size-query contract as ExportPublic, but the private key is loaded from Win32 first
		/// if needed. A key that is not exportable reports Size 0 instead of throwing.
		/// </summary>
		public override void ExportSecret(ref byte[] Buffer, int StartIndex, ref int Size, [DefaultParameterValue(null)] SBRDN.TElRelativeDistinguishedName Params)
		{
			if (IsExportable)
			{
				if (((FPrivateKeyBlob != null) ? FPrivateKeyBlob.Length : 0) == 0)
					LoadPrivateKeyFromWin32(false);
				if (Size == 0 || Buffer == null)
				{
					Size = ((FPrivateKeyBlob != null) ? FPrivateKeyBlob.Length : 0);
					return;
				}
				
				if (Size >= ((FPrivateKeyBlob != null) ? FPrivateKeyBlob.Length : 0))
				{
					Size = ((FPrivateKeyBlob != null) ? FPrivateKeyBlob.Length : 0);
					SBUtils.__Global.Move(FPrivateKeyBlob, 0, Buffer, StartIndex, Size);
				}
				else throw new SBCryptoProvWin32.EElWin32CryptoProviderError("Buffer too small");
			}
			else
				Size = 0;

		}
		
		/// <summary>
		/// The provider must return a TElWin32CryptoKey, since newSelf is dereferenced without a
		/// check. The byte arrays are shared by reference, not copied.
		/// </summary>
		public override SBCryptoProv.TElCustomCryptoKey Clone([DefaultParameterValue(null)] SBRDN.TElRelativeDistinguishedName Params)
		{
			IntPtr hContext;
			TElWin32CryptoKey newSelf;
			SBCryptoProv.TElCustomCryptoKey result;
			result = CryptoProvider.CreateKey(FAlgorithm, 0, Params);
			newSelf = result as TElWin32CryptoKey;
			newSelf.FPrivateKeyBlob = FPrivateKeyBlob;
			newSelf.FPublicKeyBlob = FPublicKeyBlob;
			newSelf.FRawPublicKey = FRawPublicKey;
			newSelf.FRSAM = FRSAM;
			newSelf.FRSAE = FRSAE;
			newSelf.FDSAP = FDSAP;
			newSelf.FDSAQ = FDSAQ;
			newSelf.FDSAG = FDSAG;
			newSelf.FDSAY = FDSAY;
			if (FCertContext != (IntPtr)0U)
			{
				// The duplicated context gives the clone its own reference, which its Reset frees
				// without affecting this key.
				hContext = SBWinCrypt.__Global.CertDuplicateCertificateContext(FCertContext);
				result.SetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_WIN32_CERTCONTEXT, SBCryptoProvUtils.__Global.GetBufferFromPointer(hContext));
			}

			return result;
		}
		
		public override SBCryptoProv.TElCustomCryptoKey ClonePublic([DefaultParameterValue(null)] SBRDN.TElRelativeDistinguishedName Params)
		{
			return Clone(Params);
		}
		
		/// <summary>
		/// Also releases the certificate context and private blob, so nothing can be reloaded
		/// afterwards.
		/// </summary>
		public override void ClearPublic()
		{
			Reset();
		}
		
		/// <summary>
		/// Keeps the certificate context, so a later export or RSA_D query can load the private key
		/// from Win32 again.
		/// </summary>
		public override void ClearSecret()
		{
			if (FHandle != 0U)
			{
				SBWinCrypt.__Global.CryptDestroyKey(FHandle);
				FHandle = 0U;
			}

			SBUtils.__Global.SetLength(ref FPrivateKeyBlob, 0);
		}
		
		/// <summary>
		/// Dispatches on PropID by byte-content comparison. Unknown IDs and private values that are
		/// unavailable return Default.
		/// </summary>
		public override byte[] GetKeyProp(byte[] PropID, [DefaultParameterValue(null)] byte[] Default)
		{
			SBUtils.TBufferTypeConst KeyFmt = (SBUtils.TBufferTypeConst)"pkcs#1";
			int modLen;
			int pExpLen;
			int privExpLen;
			byte[] result = default(byte[]);
			byte[] dummy1 = default(byte[]);
			byte[] dummy2 = default(byte[]);
			byte[] pubExp = default(byte[]);
			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_WIN32_CERTCONTEXT))
				result = SBCryptoProvUtils.__Global.GetBufferFromPointer(FCertContext);
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_RSA_RAWKEY))
				result = SBCryptoProvUtils.__Global.GetBufferFromBool(FRawPublicKey);
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_RSA_M))
				result = FRSAM;
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_RSA_E))
				result = FRSAE;
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_RSA_D))
			{
				if (IsExportable)
				{
					if (((FPrivateKeyBlob != null) ? FPrivateKeyBlob.Length : 0) == 0)
						LoadPrivateKeyFromWin32(false);
					modLen = 0;
					pExpLen = 0;
					privExpLen = 0;
					// Two-pass decode like the public one: the first call learns the three
					// lengths. The third output buffer, named pubExp, receives the private
					// exponent that is returned.
					SBRSA.__Global.DecodePrivateKey(FPrivateKeyBlob, ref dummy1, ref modLen, ref dummy2, ref pExpLen, ref pubExp, ref privExpLen);
					if ((modLen <= 0 || pExpLen <= 0) || privExpLen <= 0)
					{
						result = Default;
						return result;
					}

					SBUtils.__Global.SetLength(ref dummy1, modLen);
					SBUtils.__Global.SetLength(ref dummy2, pExpLen);
					SBUtils.__Global.SetLength(ref pubExp, privExpLen);
					SBRSA.__Global.DecodePrivateKey(FPrivateKeyBlob, ref dummy1, ref modLen, ref dummy2, ref pExpLen, ref pubExp, ref privExpLen);
					SBUtils.__Global.SetLength(ref pubExp, privExpLen);
					result = pubExp;
				}
				else
					result = Default;

			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DSA_P))
				result = FDSAP;
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DSA_Q))
				result = FDSAQ;
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DSA_G))
				result = FDSAG;
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DSA_Y))
				result = FDSAY;
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DSA_QBITS))
				result = SBCryptoProvUtils.__Global.GetBufferFromInteger((FDSAQ != null ? FDSAQ.Length : 0) << 3);
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_KEYFORMAT))
				result = (byte[])KeyFmt;
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_HASH_ALGORITHM))
				result = (byte[])SBConstants.__Global.SB_OID_SHA1;
			else
				result = Default;
			return result;
		}
		
		/// <summary>
		/// Only the certificate context, raw-key flag and DSA parameters can be set. RSA modulus
		/// and exponent come only from ImportPublic, and unknown IDs are ignored.
		/// </summary>
		public override void SetKeyProp(byte[] PropID, byte[] Value)
		{
			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_WIN32_CERTCONTEXT))
				FCertContext = SBCryptoProvUtils.__Global.GetPointerFromBuffer(Value);
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_RSA_RAWKEY))
				FRawPublicKey = SBCryptoProvUtils.__Global.GetBoolFromBuffer(Value, false);
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DSA_P))
				FDSAP = __Global.TrimParam(Value);
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DSA_Q))
				FDSAQ = __Global.TrimParam(Value);
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DSA_G))
				FDSAG = __Global.TrimParam(Value);
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DSA_Y))
				FDSAY = __Global.TrimParam(Value);

		}
		
		public override void PrepareForEncryption([DefaultParameterValue(false)] bool MultiUse)
		{
			throw new EElWin32CryptoProviderError("Unsupported feature");
		}
		
		public override void PrepareForSigning([DefaultParameterValue(false)] bool MultiUse)
		{
			throw new EElWin32CryptoProviderError("Unsupported feature");
		}
		
		/// <summary>
		/// Nothing is prepared, so there is nothing to cancel.
		/// </summary>
		public override void CancelPreparation()
		{

		}
		
		public override bool AsyncOperationFinished()
		{
			return false;
		}
		public override SBCryptoProv.TElCustomCryptoKey.MetaClass GetMetaClass(){ return TElWin32CryptoKey.MetaClass.instance; }
		
		
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : SBCryptoProv.TElCustomCryptoKey.MetaClass
		{
			
			internal static readonly TElWin32CryptoKey.MetaClass instance;
			protected internal MetaClass()
			{
			}
			public static TElWin32CryptoKey.MetaClass Instance
			{
				 get { return instance; }
			}
			
			static MetaClass()
			{
				instance = new TElWin32CryptoKey.MetaClass();
			}
			public  override Type ActualType
			{
				get { return typeof(TElWin32CryptoKey); }
			}

			public override object @new(SBCryptoProv.TElCustomCryptoProvider CryptoProvider){ return new TElWin32CryptoKey(CryptoProvider); }
		}
		
	}
	
}
