/*
 * Wraps one built-in symmetric cipher, public-key engine or hash/MAC function behind the generic
 * crypto context interface. Both constructors store the provider and then call Init. Init picks
 * the engine from the algorithm's class, records FContextType, hands over the key and then applies
 * any Params through SetContextProp. The getters, setters and EstimateOutputSize branch on
 * FContextType, so they only use the engine field that matches it. Context properties are
 * addressed by byte-array IDs compared by content, and Dispose frees only the engine that
 * FContextType names.
 */
using System;
using System.Runtime.InteropServices;
using SBConstants;
using SBCryptoProv;
using SBUtils;
using SBCryptoProvBuiltInPKI;
using SBCryptoProvBuiltInSym;
using SBRDN;
using SBCryptoProvBuiltInHash;

namespace SBCryptoProvBuiltIn
{
	#pragma warning disable 1591

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	internal class TElBuiltInCryptoContext : TElCustomCryptoContext
	{
		/// <summary>
		/// Selects which of the three engine fields below is live; Init sets it, and the getters,
		/// setters, Clone and Dispose branch on it.
		/// </summary>
		protected internal TSBBuiltInCryptoContextType FContextType;

		/// <summary>
		/// Used for both plain hashes and MACs: MAC contexts construct it with the key, hash
		/// contexts with null.
		/// </summary>
		protected internal TElBuiltInHashFunction FHashFunction;
		protected internal TElBuiltInSymmetricCrypto FSymCrypto;
		/// <summary>
		/// Engine instance chosen by Init's switch on the algorithm constant; its KeyMaterial
		/// receives the caller's key.
		/// </summary>
		protected internal TElBuiltInPublicKeyCrypto FPKICrypto;
		
		protected internal byte[] FSpool;
		
		/// <summary>
		/// The resolved algorithm constant, kept so GetAlgorithm, GetAlgorithmClass and Clone can
		/// describe or recreate the context.
		/// </summary>
		protected internal int FAlgorithm;

		/// <summary>
		/// Init sets this to ccoHash for hash and MAC contexts and leaves it ccoUndefined
		/// otherwise. EstimateOutputSize on a public-key context throws unless it holds one of the
		/// six encrypt, decrypt, sign or verify values.
		/// </summary>
		protected internal TSBBuiltInCryptoContextOperation FOperation;
		
		#region Internals

		protected internal override int GetAlgorithm()
		{
			return FAlgorithm;
		}

		protected internal override int GetAlgorithmClass()
		{
			// Delegates to the provider, so this relies on FProvider being set, which both
			// constructors do before Init.
			return FProvider.GetAlgorithmClass(FAlgorithm);
		}

		/// <summary>
		/// Resets type and operation first, so the fields start undefined whichever branch runs.
		/// The class checks run in the order symmetric, public key, hash, MAC, and the first match
		/// wins. An algorithm that matches none raises Unsupported algorithm with its number.
		/// </summary>
		protected internal void Init(int Algorithm, int Mode, TElCustomCryptoKey Key, TElRelativeDistinguishedName Params)
		{
			int I;
			TElBuiltInSymmetricCryptoFactory Factory;

			FContextType = TSBBuiltInCryptoContextType.cctUndefined;
			FOperation = TSBBuiltInCryptoContextOperation.ccoUndefined;
			if (SBConstants.__Global.IsSymmetricKeyAlgorithm(Algorithm))
			{
				// The symmetric factory can only be obtained from the built-in provider, so any
				// other provider is rejected before the cast below.
				if (!(FProvider is TElBuiltInCryptoProvider))
					throw new EElBuiltInCryptoProviderError("Invalid cryptographic provider");
				
				Factory = (FProvider as TElBuiltInCryptoProvider).CreateSymmetricCryptoFactory() as SBCryptoProvBuiltInSym.TElBuiltInSymmetricCryptoFactory;
				// The factory is only needed to build FSymCrypto. The finally frees it whether
				// CreateInstance succeeds or throws, while the cipher it produced stays owned by
				// this context.
				try
				{
					// Mode arrives as a provider-level constant and is converted to the cipher's
					// own mode type before the instance is created.
					FSymCrypto = Factory.CreateInstance(Algorithm, __Global.ConvertSymmetricCipherMode(Mode));
					FContextType = TSBBuiltInCryptoContextType.cctSymCrypto;
					FSymCrypto.KeyMaterial = Key;
				}
				finally
				{
					// FreeAndNil takes an object by reference, and C# cannot pass a typed variable
					// as ref object, so the value goes through an object temporary and is cast
					// back.
					object __temp_localvar1 = Factory;
					SBUtils.__Global.FreeAndNil(ref __temp_localvar1);
					Factory = __temp_localvar1 as TElBuiltInSymmetricCryptoFactory;
				}
			}
			else if (SBConstants.__Global.IsPublicKeyAlgorithm(Algorithm))
			{
				// Maps the public-key algorithm constant to an engine class. Each case constructs
				// a fresh engine whose key is assigned after the switch.
				switch (Algorithm)
				{
					case 29697:
						FPKICrypto = new TElBuiltInRSAPublicKeyCrypto();
						break;
					case 29698:
						FPKICrypto = new TElBuiltInDSAPublicKeyCrypto();
						break;
					case 29703:
						FPKICrypto = new TElBuiltInDHPublicKeyCrypto();
						break;
					case 29699:
						FPKICrypto = new TElBuiltInElgamalPublicKeyCrypto();
						break;
					case 29701:
						FPKICrypto = new TElBuiltInECDSAPublicKeyCrypto();
						break;
					default:
						FPKICrypto = null;
						break;
				}

				FContextType = TSBBuiltInCryptoContextType.cctPKICrypto;
				FPKICrypto.KeyMaterial = Key;
			}
			else if (SBConstants.__Global.IsHashAlgorithm(Algorithm))
			{
				// Plain hashes take no key, so the Key argument is not used in this branch.
				FHashFunction = new TElBuiltInHashFunction(Algorithm, null);
				FContextType = TSBBuiltInCryptoContextType.cctHash;
				FOperation = TSBBuiltInCryptoContextOperation.ccoHash;
			}
			else if (SBConstants.__Global.IsMACAlgorithm(Algorithm))
			{
				// MAC algorithms need the built-in MAC key type. The key goes into the hash
				// function's constructor rather than into a KeyMaterial property.
				if (!(Key is TElBuiltInMACKey))
					throw new EElBuiltInCryptoProviderError("Invalid key material");
				FHashFunction = new TElBuiltInHashFunction(Algorithm, Key);
				FContextType = TSBBuiltInCryptoContextType.cctHash;
				FOperation = TSBBuiltInCryptoContextOperation.ccoHash;
			}
			else
				throw new EElBuiltInCryptoProviderError(String.Format("Unsupported algorithm ({0})", Algorithm));

			// Stored only after a branch has succeeded, so a throw above leaves FAlgorithm
			// unchanged.
			FAlgorithm = Algorithm;

			// Params are applied after FContextType is set because SetContextProp rejects
			// properties that don't fit the context type. The OID/value pairs are applied in
			// Params order, which matters where one property resets another; for example, setting
			// the hash algorithm puts an RSA engine back into PKCS1 mode.
			if (Params != null)
			{
				for (I = 0; I <= (Params.Count - 1); I++)
					SetContextProp(Params.get_OIDs(I), Params.get_Values(I));
			}
		}

		protected internal override int GetKeySize()
		{
			// A public-key context reports the key's Bits. Hash and MAC contexts, and public-key
			// contexts without key material, report 0 instead of throwing.
			if (FContextType == TSBBuiltInCryptoContextType.cctSymCrypto)
				return FSymCrypto.KeySize;
			else if ((FContextType == TSBBuiltInCryptoContextType.cctPKICrypto) && 
				(FPKICrypto.KeyMaterial != null))
				return FPKICrypto.KeyMaterial.Bits;
			else 
				return 0;
		}

		/// <summary>
		/// The engine built in Init fixes key size, block size, digest size and mode, so their
		/// setters throw; only padding can be changed afterwards.
		/// </summary>
		protected internal override void SetKeySize(int Value)
		{
			throw new EElBuiltInCryptoProviderError("Cannot change read-only property");
		}

		/// <summary>
		/// Only symmetric contexts have a block size; hash and public-key contexts throw here,
		/// unlike GetKeySize, which returns 0 for them.
		/// </summary>
		protected internal override int GetBlockSize()
		{
			if (FContextType == TSBBuiltInCryptoContextType.cctSymCrypto)
				return FSymCrypto.BlockSize;
			else
				throw new EElBuiltInCryptoProviderError("Not a symmetric cipher context");
		}

		protected internal override void SetBlockSize(int Value)
		{
			throw new EElBuiltInCryptoProviderError("Cannot change read-only property");
		}

		/// <summary>
		/// Returns the size in bits, as GetDigestSizeBits names; EstimateOutputSize turns the same
		/// value into bytes.
		/// </summary>
		protected internal override int GetDigestSize()
		{
			if (FContextType == TSBBuiltInCryptoContextType.cctHash)
				return (TElBuiltInHashFunction.GetDigestSizeBits(FHashFunction.Algorithm));
			else
				throw new EElBuiltInCryptoProviderError("Not a hash context");
		}

		protected internal override void SetDigestSize(int Value)
		{
			throw new EElBuiltInCryptoProviderError("Cannot change read-only property");
		}

		/// <summary>
		/// Converts the cipher's own mode value back into the provider-level constant, the reverse
		/// of the conversion applied in Init.
		/// </summary>
		protected internal override int GetMode()
		{
			if (FContextType == TSBBuiltInCryptoContextType.cctSymCrypto)
				return __Global.ConvertSymmetricCipherMode(FSymCrypto.Mode);
			else
				throw new EElBuiltInCryptoProviderError("Not a symmetric cipher context");
		}

		protected internal override void SetMode(int Value)
		{
			throw new EElBuiltInCryptoProviderError("Cannot change read-only property");
		}

		protected internal override int GetPadding()
		{
			if (FContextType == TSBBuiltInCryptoContextType.cctSymCrypto)
				return __Global.ConvertSymmetricCipherPadding(FSymCrypto.Padding);
			else
				throw new EElBuiltInCryptoProviderError("Not a symmetric cipher context");
		}

		/// <summary>
		/// Converts the provider-level padding constant into the cipher's own padding value before
		/// storing it.
		/// </summary>
		protected internal override void SetPadding(int Value)
		{
			if (FContextType == TSBBuiltInCryptoContextType.cctSymCrypto)
				FSymCrypto.Padding = __Global.ConvertSymmetricCipherPadding(Value);
			else
				throw new EElBuiltInCryptoProviderError("Not a symmetric cipher context");
		}
	
		#endregion

		/// <summary>
		/// Frees only the engine named by FContextType. FDisposed is set before base.Dispose runs
		/// in the finally, so a second call does nothing, and the base class is disposed even if
		/// freeing the engine throws.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			object __temp_localvar0;
			
			if (!FDisposed)
			{
				try
				{
					if (Disposing)
					{
						if (FContextType == TSBBuiltInCryptoContextType.cctSymCrypto)
						{
							__temp_localvar0 = FSymCrypto;
							SBUtils.__Global.FreeAndNil(ref __temp_localvar0);
							FSymCrypto = __temp_localvar0 as SBCryptoProvBuiltInSym.TElBuiltInSymmetricCrypto;
						} 
						else if (FContextType == TSBBuiltInCryptoContextType.cctPKICrypto)
						{
							__temp_localvar0 = FPKICrypto;
							SBUtils.__Global.FreeAndNil(ref __temp_localvar0);
							FPKICrypto = __temp_localvar0 as SBCryptoProvBuiltInPKI.TElBuiltInPublicKeyCrypto;
						}
						else
						if (FContextType == TSBBuiltInCryptoContextType.cctHash)
						{
							__temp_localvar0 = FHashFunction;
							SBUtils.__Global.FreeAndNil(ref __temp_localvar0);
							FHashFunction = __temp_localvar0 as SBCryptoProvBuiltInHash.TElBuiltInHashFunction;
						}
					}

					FDisposed = true;
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}
		
		/// <summary>
		/// The provider must be stored before Init, because Init's symmetric branch casts FProvider
		/// and GetAlgorithmClass reads it.
		/// </summary>
		public TElBuiltInCryptoContext(int Algorithm, int Mode, TElCustomCryptoKey Key,
			TElCustomCryptoProvider Prov, TElRelativeDistinguishedName Params)
		{
			FProvider = Prov;
			Init(Algorithm, Mode, Key, Params);
		}

		/// <summary>
		/// Resolves the OID to an algorithm constant first. An OID that maps to
		/// SB_ALGORITHM_UNKNOWN never reaches Init and raises Unsupported algorithm with the OID in
		/// text form.
		/// </summary>
		public TElBuiltInCryptoContext(byte[] AlgOID, byte[] AlgParams, int Mode, TElCustomCryptoKey Key,
			TElCustomCryptoProvider Prov, TElRelativeDistinguishedName Params)
		{
			FProvider = Prov;
			int __tmp0 = SBConstants.__Global.GetAlgorithmByOID(AlgOID, true);
			if (__tmp0 != SBConstants.__Global.SB_ALGORITHM_UNKNOWN)
			{
				Init(__tmp0, Mode, Key, Params);
			}
			else
				throw new EElBuiltInCryptoProviderError(String.Format("Unsupported algorithm ({0})", SBStrUtils.__Global.OIDToStr(AlgOID)));
		}

		/// <summary>
		/// A cipher context rounds InSize up to a whole number of blocks. With a 16-byte block, 17
		/// gives (16/16+1)*16 = 32 and 16 gives (15/16+1)*16 = 16. An input of 0 also gives 16,
		/// because C# integer division truncates -1/16 to 0. Public-key contexts hand the estimate
		/// to the engine, and hash contexts return the digest length.
		/// </summary>
		public override long EstimateOutputSize(long InSize)
		{
			TSBBuiltInPublicKeyOperation OperationType;
			if (FContextType == TSBBuiltInCryptoContextType.cctSymCrypto)
				return (((InSize - 1) / FSymCrypto.BlockSize + 1) * FSymCrypto.BlockSize);
			else if (FContextType == TSBBuiltInCryptoContextType.cctPKICrypto)
			{
				// Translates FOperation into the engine's own operation enum. Any other value,
				// including ccoUndefined and ccoHash, throws Invalid context.
				switch (FOperation)
				{
					case TSBBuiltInCryptoContextOperation.ccoEncrypt:
						OperationType = TSBBuiltInPublicKeyOperation.pkoEncrypt;
						break;
					case TSBBuiltInCryptoContextOperation.ccoDecrypt:
						OperationType = TSBBuiltInPublicKeyOperation.pkoDecrypt;
						break;
					case TSBBuiltInCryptoContextOperation.ccoSign:
						OperationType = TSBBuiltInPublicKeyOperation.pkoSign;
						break;
					case TSBBuiltInCryptoContextOperation.ccoVerify:
						OperationType = TSBBuiltInPublicKeyOperation.pkoVerify;
						break;
					case TSBBuiltInCryptoContextOperation.ccoSignDetached:
						OperationType = TSBBuiltInPublicKeyOperation.pkoSignDetached;
						break;
					case TSBBuiltInCryptoContextOperation.ccoVerifyDetached:
						OperationType = TSBBuiltInPublicKeyOperation.pkoVerifyDetached;
						break;
					default:
						throw new EElBuiltInCryptoProviderError("Invalid context");
				}

				return FPKICrypto.EstimateOutputSize(InSize, OperationType);
			}
			else if (FContextType == TSBBuiltInCryptoContextType.cctHash)
				return TElBuiltInHashFunction.GetDigestSizeBits(FHashFunction.Algorithm) >> 3;
			else
				throw new EElBuiltInCryptoProviderError("Invalid context");
		}

		/// <summary>
		/// Only hash and MAC contexts can be cloned. The provider builds a fresh context with the
		/// same algorithm and key. That context's hash function is then freed and replaced by a
		/// clone of this one, so the copy holds a clone of this context's hash function rather than
		/// the fresh one HashInit built.
		/// </summary>
		public override TElCustomCryptoContext Clone([Optional()] [DefaultParameterValue(null)] TElRelativeDistinguishedName Params)
		{
			TElBuiltInCryptoContext CloneContext;
			TElCustomCryptoContext Result;

			if (FContextType == TSBBuiltInCryptoContextType.cctHash)
			{
				Result = FProvider.HashInit(FAlgorithm, FHashFunction.KeyMaterial, null, null, null);
				
				// The swap reaches into FHashFunction, which only exists on the built-in class, so
				// a provider that returns another context type is rejected.
				if (Result is TElBuiltInCryptoContext)
				{
					CloneContext = Result as TElBuiltInCryptoContext;
					object __temp_localvar0 = CloneContext.FHashFunction;
					SBUtils.__Global.FreeAndNil(ref __temp_localvar0);
					CloneContext.FHashFunction = __temp_localvar0 as SBCryptoProvBuiltInHash.TElBuiltInHashFunction;
					CloneContext.FHashFunction = FHashFunction.Clone();
				}
				else
					throw new EElBuiltInCryptoProviderError("Invalid context");
			}
			else
				throw new EElBuiltInCryptoProviderError("Cannot clone a context");
			return Result;
		}

		/// <summary>
		/// Each known property ID is checked in turn by content comparison, and an unknown ID
		/// returns Default. Integer and boolean properties come back encoded into byte buffers,
		/// while the hash and MGF properties come back as OIDs.
		/// </summary>
		public override byte[] GetContextProp(byte[] PropID, [Optional()] [DefaultParameterValue(null)] byte[] Default)
		{
			byte[] Result = default(byte[]);

			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_CTXPROP_SKIP_KEYSTREAM_BYTES))
			{
				if ((FContextType == TSBBuiltInCryptoContextType.cctSymCrypto) && (FSymCrypto is SBCryptoProvBuiltInSym.TElBuiltInRC4SymmetricCrypto))
					Result = SBCryptoProvUtils.__Global.GetBufferFromInteger((FSymCrypto as SBCryptoProvBuiltInSym.TElBuiltInRC4SymmetricCrypto).SkipKeystreamBytes);
				else
					throw new EElBuiltInCryptoProviderError("Not a RC4 context");
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_CTXPROP_USE_ALGORITHM_PREFIX))
			{
				if ((FContextType == TSBBuiltInCryptoContextType.cctPKICrypto) && 
					(FPKICrypto is SBCryptoProvBuiltInPKI.TElBuiltInRSAPublicKeyCrypto))
					Result = SBCryptoProvUtils.__Global.GetBufferFromBool((FPKICrypto as SBCryptoProvBuiltInPKI.TElBuiltInRSAPublicKeyCrypto).UseAlgorithmPrefix);
				else
					throw new EElBuiltInCryptoProviderError("Not a RSA context");
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_CTXPROP_INPUT_IS_HASH))
			{
				if (FContextType == TSBBuiltInCryptoContextType.cctPKICrypto)
					Result = SBCryptoProvUtils.__Global.GetBufferFromBool(FPKICrypto.InputIsHash);
				else
					throw new EElBuiltInCryptoProviderError("Not a public key operation context");
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_CTXPROP_HASH_ALGORITHM))
			{
				// A public-key engine that is neither RSA nor Elgamal, or a context that is not
				// public-key, falls through this branch and returns null, without throwing and
				// without using Default.
				if (FContextType == TSBBuiltInCryptoContextType.cctPKICrypto)
					if (FPKICrypto is SBCryptoProvBuiltInPKI.TElBuiltInRSAPublicKeyCrypto)
						if ((FPKICrypto as SBCryptoProvBuiltInPKI.TElBuiltInRSAPublicKeyCrypto).CryptoType == TSBBuiltInRSAPublicKeyCryptoType.rsapktSSL3)
							Result = (byte[])SBConstants.__Global.SB_OID_SSL3;
						else
							Result = SBConstants.__Global.GetOIDByHashAlgorithm((FPKICrypto as SBCryptoProvBuiltInPKI.TElBuiltInRSAPublicKeyCrypto).HashAlgorithm);
					else if (FPKICrypto is SBCryptoProvBuiltInPKI.TElBuiltInElgamalPublicKeyCrypto)
						Result = SBConstants.__Global.GetOIDByHashAlgorithm((FPKICrypto as SBCryptoProvBuiltInPKI.TElBuiltInElgamalPublicKeyCrypto).HashAlgorithm);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_CTXPROP_HASH_FUNC_OID))
			{
				if (FContextType == TSBBuiltInCryptoContextType.cctPKICrypto)
					if (FPKICrypto is SBCryptoProvBuiltInPKI.TElBuiltInRSAPublicKeyCrypto)
						Result = (FPKICrypto as SBCryptoProvBuiltInPKI.TElBuiltInRSAPublicKeyCrypto).HashFuncOID;
					else
						throw new EElBuiltInCryptoProviderError("Not a RSA context");
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_CTXPROP_ALGORITHM_SCHEME))
			{
				// The scheme is derived from the RSA CryptoType: OAEP and PSS map to their own
				// scheme constants, and every other type, SSL3 included, reports PKCS1.
				if (FContextType == TSBBuiltInCryptoContextType.cctPKICrypto)
					if (FPKICrypto is SBCryptoProvBuiltInPKI.TElBuiltInRSAPublicKeyCrypto)
						if ((FPKICrypto as SBCryptoProvBuiltInPKI.TElBuiltInRSAPublicKeyCrypto).CryptoType == TSBBuiltInRSAPublicKeyCryptoType.rsapktOAEP)
							Result = (byte[])__Global.SB_ALGSCHEME_OAEP;
						else
							if ((FPKICrypto as SBCryptoProvBuiltInPKI.TElBuiltInRSAPublicKeyCrypto).CryptoType == TSBBuiltInRSAPublicKeyCryptoType.rsapktPSS)
								Result = (byte[])__Global.SB_ALGSCHEME_PSS;
							else
								Result = (byte[])__Global.SB_ALGSCHEME_PKCS1;
					else
						throw new EElBuiltInCryptoProviderError("Not a RSA context");
				else
					throw new EElBuiltInCryptoProviderError("Invalid context");
			}
			else  if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_CTXPROP_SALT_SIZE))
			{
				if (FContextType == TSBBuiltInCryptoContextType.cctPKICrypto)
					if (FPKICrypto is SBCryptoProvBuiltInPKI.TElBuiltInRSAPublicKeyCrypto)
						Result = SBCryptoProvUtils.__Global.GetBufferFromInteger((FPKICrypto as SBCryptoProvBuiltInPKI.TElBuiltInRSAPublicKeyCrypto).SaltSize);
					else
						throw new EElBuiltInCryptoProviderError("Not a RSA context");
				else
					throw new EElBuiltInCryptoProviderError("Invalid context");
			}
			else  if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_CTXPROP_TRAILER_FIELD))
			{
				if (FContextType == TSBBuiltInCryptoContextType.cctPKICrypto)
					if (FPKICrypto is SBCryptoProvBuiltInPKI.TElBuiltInRSAPublicKeyCrypto)
						Result = SBCryptoProvUtils.__Global.GetBufferFromInteger((FPKICrypto as SBCryptoProvBuiltInPKI.TElBuiltInRSAPublicKeyCrypto).TrailerField);
					else
						throw new EElBuiltInCryptoProviderError("Not a RSA context");
				else
					throw new EElBuiltInCryptoProviderError("Invalid context");
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_CTXPROP_MGF_ALGORITHM))
				if (FContextType == TSBBuiltInCryptoContextType.cctPKICrypto)
					if (FPKICrypto is SBCryptoProvBuiltInPKI.TElBuiltInRSAPublicKeyCrypto)
						Result = SBConstants.__Global.GetOIDByAlgorithm((FPKICrypto as SBCryptoProvBuiltInPKI.TElBuiltInRSAPublicKeyCrypto).MGFAlgorithm);
					else
						throw new EElBuiltInCryptoProviderError("Not a RSA context");
				else
					throw new EElBuiltInCryptoProviderError("Invalid context");
			else
				Result = Default;
			return Result;
		}

		/// <summary>
		/// Mirror of GetContextProp. Value is decoded from a buffer for integer and boolean
		/// properties and compared with OIDs or scheme constants for the rest. A PropID that
		/// matches none of the known IDs is ignored without error.
		/// </summary>
		public override void SetContextProp(byte[] PropID, byte[] Value)
		{
			int Num;
			bool Flag;

			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_CTXPROP_SKIP_KEYSTREAM_BYTES))
			{
				// Applies only to the RC4 cipher; any other context, other symmetric ciphers
				// included, throws.
				if ((FContextType == TSBBuiltInCryptoContextType.cctSymCrypto) && 
					(FSymCrypto is SBCryptoProvBuiltInSym.TElBuiltInRC4SymmetricCrypto))
				{
					Num = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(Value, 0);
					(FSymCrypto as SBCryptoProvBuiltInSym.TElBuiltInRC4SymmetricCrypto).SkipKeystreamBytes = Num;
				}
				else
					throw new EElBuiltInCryptoProviderError("Not a RC4 context");
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_CTXPROP_USE_ALGORITHM_PREFIX))
			{
				if ((FContextType == TSBBuiltInCryptoContextType.cctPKICrypto) && 
					(FPKICrypto is SBCryptoProvBuiltInPKI.TElBuiltInRSAPublicKeyCrypto))
				{
					Flag = SBCryptoProvUtils.__Global.GetBoolFromBuffer(Value, false);
					(FPKICrypto as SBCryptoProvBuiltInPKI.TElBuiltInRSAPublicKeyCrypto).UseAlgorithmPrefix = Flag;
				}
				else
					throw new EElBuiltInCryptoProviderError("Not a RSA context");
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_CTXPROP_INPUT_IS_HASH))
			{
				// InputIsHash is set on the base public-key engine, so unlike the RSA-only
				// properties it works for every public-key engine type.
				if (FContextType == TSBBuiltInCryptoContextType.cctPKICrypto)
				{
					Flag = SBCryptoProvUtils.__Global.GetBoolFromBuffer(Value, false);
					FPKICrypto.InputIsHash = Flag;
				}
				else
					throw new EElBuiltInCryptoProviderError("Not a public key operation context");
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_CTXPROP_HASH_ALGORITHM))
			{
				// For RSA, any value other than the SSL3 OID forces the engine back to PKCS1
				// before the hash is set, so an OAEP or PSS scheme must be set after the hash
				// algorithm. On other engine types, or outside a public-key context, the call
				// changes nothing.
				if (FContextType == TSBBuiltInCryptoContextType.cctPKICrypto)
				{
					if (FPKICrypto is SBCryptoProvBuiltInPKI.TElBuiltInRSAPublicKeyCrypto)
					{
						if (SBUtils.__Global.CompareContent(Value, SBConstants.__Global.SB_OID_SSL3))
							(FPKICrypto as SBCryptoProvBuiltInPKI.TElBuiltInRSAPublicKeyCrypto).CryptoType = TSBBuiltInRSAPublicKeyCryptoType.rsapktSSL3;
						else
						{
							(FPKICrypto as SBCryptoProvBuiltInPKI.TElBuiltInRSAPublicKeyCrypto).CryptoType = TSBBuiltInRSAPublicKeyCryptoType.rsapktPKCS1;
							(FPKICrypto as SBCryptoProvBuiltInPKI.TElBuiltInRSAPublicKeyCrypto).HashAlgorithm = SBConstants.__Global.GetHashAlgorithmByOID(Value);
						}
					}
					else
					if (FPKICrypto is SBCryptoProvBuiltInPKI.TElBuiltInElgamalPublicKeyCrypto)
						(FPKICrypto as SBCryptoProvBuiltInPKI.TElBuiltInElgamalPublicKeyCrypto).HashAlgorithm = SBConstants.__Global.GetHashAlgorithmByOID(Value);
				}
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_CTXPROP_HASH_FUNC_OID))
			{
				if (FContextType == TSBBuiltInCryptoContextType.cctPKICrypto)
					if (FPKICrypto is SBCryptoProvBuiltInPKI.TElBuiltInRSAPublicKeyCrypto)
						(FPKICrypto as SBCryptoProvBuiltInPKI.TElBuiltInRSAPublicKeyCrypto).HashFuncOID = Value;
					else
						throw new EElBuiltInCryptoProviderError("Not a RSA context");
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_CTXPROP_ALGORITHM_SCHEME))
			{
				if (FContextType == TSBBuiltInCryptoContextType.cctPKICrypto)
					if (FPKICrypto is SBCryptoProvBuiltInPKI.TElBuiltInRSAPublicKeyCrypto)
					{
						// Value must match one of the three scheme constants exactly; anything
						// else throws with the bytes rendered as text.
						if (SBUtils.__Global.CompareContent(Value, __Global.SB_ALGSCHEME_PKCS1))
							(FPKICrypto as SBCryptoProvBuiltInPKI.TElBuiltInRSAPublicKeyCrypto).CryptoType = TSBBuiltInRSAPublicKeyCryptoType.rsapktPKCS1;
						else
							if (SBUtils.__Global.CompareContent(Value, __Global.SB_ALGSCHEME_OAEP))
								(FPKICrypto as SBCryptoProvBuiltInPKI.TElBuiltInRSAPublicKeyCrypto).CryptoType = TSBBuiltInRSAPublicKeyCryptoType.rsapktOAEP;
							else
								if (SBUtils.__Global.CompareContent(Value, __Global.SB_ALGSCHEME_PSS))
									(FPKICrypto as SBCryptoProvBuiltInPKI.TElBuiltInRSAPublicKeyCrypto).CryptoType = TSBBuiltInRSAPublicKeyCryptoType.rsapktPSS;
								else
									throw new EElBuiltInCryptoProviderError(String.Format("Unsupported property value ({0})", SBUtils.__Global.StringOfBytes(Value)));
					}
					else
						throw new EElBuiltInCryptoProviderError("Not a RSA context");
				else
					throw new EElBuiltInCryptoProviderError("Invalid context");
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_CTXPROP_SALT_SIZE))
			{
				if (FContextType == TSBBuiltInCryptoContextType.cctPKICrypto)
					if (FPKICrypto is SBCryptoProvBuiltInPKI.TElBuiltInRSAPublicKeyCrypto)
						(FPKICrypto as SBCryptoProvBuiltInPKI.TElBuiltInRSAPublicKeyCrypto).SaltSize = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(Value, 0);
					else
						throw new EElBuiltInCryptoProviderError("Not a RSA context");
				else
					throw new EElBuiltInCryptoProviderError("Invalid context");
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_CTXPROP_TRAILER_FIELD))
			{
				if (FContextType == TSBBuiltInCryptoContextType.cctPKICrypto)
					if (FPKICrypto is SBCryptoProvBuiltInPKI.TElBuiltInRSAPublicKeyCrypto)
						(FPKICrypto as SBCryptoProvBuiltInPKI.TElBuiltInRSAPublicKeyCrypto).TrailerField = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(Value, 0);
					else
						throw new EElBuiltInCryptoProviderError("Not a RSA context");
				else
					throw new EElBuiltInCryptoProviderError("Invalid context");
			}
			else
				if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_CTXPROP_MGF_ALGORITHM))
					if (FContextType == TSBBuiltInCryptoContextType.cctPKICrypto)
						if (FPKICrypto is SBCryptoProvBuiltInPKI.TElBuiltInRSAPublicKeyCrypto)
							(FPKICrypto as SBCryptoProvBuiltInPKI.TElBuiltInRSAPublicKeyCrypto).MGFAlgorithm = SBConstants.__Global.GetAlgorithmByOID(Value, false);
						else
							throw new EElBuiltInCryptoProviderError("Not a RSA context");
					else
						throw new EElBuiltInCryptoProviderError("Invalid context");
		}
	}

	#pragma warning restore 1591
}
