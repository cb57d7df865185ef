/*
 * Holds the settings for one PKCS#11-backed public-key or symmetric operation: algorithm, key,
 * operation kind, hash choice and RSA scheme. Both constructors store their arguments and call
 * Init. Init classifies the algorithm and applies every Params entry through SetContextProp. It
 * then calls PrepareOperation, which creates a separate hash context for detached sign or verify
 * when the input is not already a hash. GetContextProp and SetContextProp expose the same settings
 * by property ID, while SetKeySize, the block, digest and padding accessors, SetMode and Clone
 * throw.
 */
using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBConstants;
using SBPKCS11;
using SBRDN;
using SBX509;
using SBSHA;
using SBASN1Tree;
using SBMD;
using SBSHA;
using SBCryptoProv;
using SBCryptoProvUtils;
using SBHashFunction;
using static SBUtils.__Global;
using static SBCryptoProv.__Global;
using static SBCryptoProvUtils.__Global;
using static SBCryptoProvManager.__Global;
using static SBCryptoProvPKCS11.__Global;


using static SBConstants.__Global;


namespace SBCryptoProvPKCS11
{
	
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	internal class TElPKCS11CryptoContext : TElCustomCryptoContext
	{
		protected internal int FAlgorithm;
		
		protected internal TElCustomCryptoKey FKey;
		
		protected internal byte[] FSpool;
		
		protected internal byte[] FSignSource;
		
		protected internal TSBPKCS11CryptoContextType FContextType;
		
		protected internal int FHashAlgorithm;
		
		protected internal bool FInputIsHash;
		
		protected internal byte[] FHashFuncOID;
		
		protected internal TElCustomCryptoContext FHashContext;

		protected internal TSBPKCS11CryptoContextOperation FOperation;
		
		protected internal bool FUseAlgorithmPrefix;
		
		/// <summary>
		/// SetContextProp keeps FUseOAEP and FUsePSS mutually exclusive, and both false means
		/// PKCS#1.
		/// </summary>
		protected internal bool FUseOAEP;
		
		protected internal bool FUsePSS;
		
		
		
		protected internal override int GetAlgorithm()
		{
			return FAlgorithm;
		}
		
		protected internal override int GetAlgorithmClass()
		{
			return FProvider.GetAlgorithmClass(FAlgorithm);
		}
		
		protected internal override int GetKeySize()
		{
			if (FKey != null)
				return FKey.Bits;
			else
				return 0;
		}
		
		protected internal override void SetKeySize(int Value)
		{
			throw new EElPKCS11CryptoProviderError("Cannot modify read-only property");
		}
		
		protected internal override int GetBlockSize()
		{
			throw new EElPKCS11CryptoProviderError("Unsupported feature");
		}
		
		protected internal override void SetBlockSize(int Value)
		{
			throw new EElPKCS11CryptoProviderError("Unsupported feature");
		}
		
		protected internal override int GetDigestSize()
		{
			throw new EElPKCS11CryptoProviderError("Unsupported feature");
		}
		
		protected internal override void SetDigestSize(int Value)
		{
			throw new EElPKCS11CryptoProviderError("Unsupported feature");
		}
		
		protected internal override int GetMode()
		{
			return 0;
		}
		
		protected internal override void SetMode(int Value)
		{
			throw new EElPKCS11CryptoProviderError("Cannot modify read-only property");
		}
		
		protected internal override int GetPadding()
		{
			throw new EElPKCS11CryptoProviderError("Unsupported feature");
		}
		
		protected internal override void SetPadding(int Value)
		{
			throw new EElPKCS11CryptoProviderError("Unsupported feature");
		}
		
		protected internal void Init(TElRelativeDistinguishedName Params)
		{
			// The public-key check comes first, so an algorithm passing both checks becomes
			// cctPKICrypto.
			if (IsPublicKeyAlgorithm(FAlgorithm))
				FContextType = TSBPKCS11CryptoContextType.cctPKICrypto;
			else if (IsSymmetricKeyAlgorithm(FAlgorithm))
				FContextType = TSBPKCS11CryptoContextType.cctSymCrypto;
			else
				FContextType = TSBPKCS11CryptoContextType.cctUndefined;
			if (Params != null)
			{
				int Idx;
				int stop__1 = Params.Count - 1;
                Idx = 0;
				if (Idx <= stop__1)
				{
                    stop__1++;
					do
					{
						// Params pairs each OID with its value. These must be applied before
						// PrepareOperation, since it reads FInputIsHash and FHashAlgorithm, which
						// they may set.
						SetContextProp(Params.get_OIDs(Idx), Params[Idx]);
						Idx++;
					} while(Idx != stop__1);
				}
			}
			FHashContext = null;
			PrepareOperation();
		}
		
		protected internal void PrepareOperation()
		{
			TElCustomCryptoProvider Prov;
			// Only detached sign and verify on raw input get a hash context. For any other
			// operation, or when FInputIsHash is true, FHashContext stays null.
			if (((FOperation == TSBPKCS11CryptoContextOperation.ccoSignDetached) || (FOperation == TSBPKCS11CryptoContextOperation.ccoVerifyDetached)) && (!FInputIsHash) )
			{
				Prov = CryptoProviderManager().GetSuitableProvider(7,FHashAlgorithm,0,null,null);
				FHashContext = Prov.HashInit(FHashAlgorithm,null,null,null,null);
			}
		}
		
		protected internal int GetUsedHashFunction()
		{
			return FHashAlgorithm;
		}

		protected internal byte[] GetUsedHashFunctionOID()
		{
			// A non-empty FHashFuncOID wins. A null or zero-length one falls back to the OID
			// mapped from FHashAlgorithm.
			int Len = FHashFuncOID != null ? System.Convert.ToInt32(FHashFuncOID.Length) : 0;
			if (Len > 0)
				return FHashFuncOID;
			else
				return GetOIDByHashAlgorithm(GetUsedHashFunction());
		}

		protected override void Dispose(bool Disposing)
		{
			if (Disposing)
			{
				try
				{
					// The hash context is handed back through its own CryptoProvider, and one
					// without a provider is left alone.
					if (!Disposed)
						if ( (FHashContext != null) && (FHashContext.CryptoProvider != null) )
							FHashContext.CryptoProvider.ReleaseCryptoContext(ref FHashContext);
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}
		

		public TElPKCS11CryptoContext(int Algorithm, int Mode, TElCustomCryptoKey Key, TSBPKCS11CryptoContextOperation Operation, TElCustomCryptoProvider Prov, TElRelativeDistinguishedName Params) : base()
		{
			FKey = Key;
			FAlgorithm = Algorithm;
			FOperation = Operation;
			FProvider = Prov;
			FUseAlgorithmPrefix = true;
			Init(Params);
		}
		
		public TElPKCS11CryptoContext(byte[] AlgOID, byte[] AlgParams, int Mode, TElCustomCryptoKey Key, TSBPKCS11CryptoContextOperation Operation, TElCustomCryptoProvider Prov, TElRelativeDistinguishedName Params) : base()
		{
			int Algorithmream;
			// The OID is mapped to an algorithm constant, and then setup proceeds as in the other
			// constructor.
			Algorithmream = GetAlgorithmByOID(AlgOID, true);
			FKey = Key;
			FAlgorithm = Algorithmream;
			FOperation = Operation;
			FProvider = Prov;
			FUseAlgorithmPrefix = true;
			Init(Params);
		}
		
		public override long EstimateOutputSize(long InSize)
		{
			// Depends on key size alone, not InSize: a 2048-bit key gives 2048 >> 3 = 256, plus 1,
			// so 257. With no key the result is 1.
			return (GetKeySize() >> 3) + 1;
		}
		
		public override TElCustomCryptoContext Clone([DefaultParameterValue(null)] TElRelativeDistinguishedName Params)
		{
			throw new EElPKCS11CryptoProviderError("Cannot clone a context");
		}

		public override byte[] GetContextProp(byte[] PropID, [DefaultParameterValue(null)] byte[] Default)
		{
			// Unknown property IDs return Default. For the scheme, OAEP is checked before PSS, and
			// PKCS#1 is reported when neither flag is set.
			if (CompareContent(PropID, SB_CTXPROP_USE_ALGORITHM_PREFIX))
				return GetBufferFromBool(FUseAlgorithmPrefix);
			else if (CompareContent(PropID, SB_CTXPROP_HASH_ALGORITHM))
				return GetOIDByAlgorithm(FHashAlgorithm);
			else if (CompareContent(PropID, SB_CTXPROP_INPUT_IS_HASH))
				return GetBufferFromBool(FInputIsHash);
			else if (CompareContent(PropID, SB_CTXPROP_HASH_FUNC_OID))
				return FHashFuncOID;
			else if (CompareContent(PropID, SB_CTXPROP_ALGORITHM_SCHEME))
				if (FUseOAEP)
					return SBCryptoProv.__Global.SB_ALGSCHEME_OAEP;
				else if (FUsePSS)
					return SBCryptoProv.__Global.SB_ALGSCHEME_PSS;
				else
					return SBCryptoProv.__Global.SB_ALGSCHEME_PKCS1;
			else
				return Default;
		}
		
		public override void SetContextProp(byte[] PropID, byte[] Value)
		{
			// Unknown property IDs are ignored here. Changing the hash settings after Init does
			// not rebuild FHashContext. A scheme other than PKCS#1, OAEP or PSS throws and leaves
			// both flags unchanged.
			if (CompareContent(PropID, SB_CTXPROP_HASH_ALGORITHM))
				FHashAlgorithm = GetAlgorithmByOID(Value, false);
			else if (CompareContent(PropID, SB_CTXPROP_INPUT_IS_HASH))
				FInputIsHash = GetBoolFromBuffer(Value, false);
			else if (CompareContent(PropID, SB_CTXPROP_HASH_FUNC_OID))
				FHashFuncOID = Value;
			else if (CompareContent(PropID, SB_CTXPROP_USE_ALGORITHM_PREFIX))
				FUseAlgorithmPrefix = GetBoolFromBuffer(Value, false);
			else if (CompareContent(PropID, SB_CTXPROP_ALGORITHM_SCHEME))
				if (CompareContent(Value, SBCryptoProv.__Global.SB_ALGSCHEME_PKCS1))
				{
					FUseOAEP = false;
					FUsePSS = false;
				}
				else if (CompareContent(Value, SBCryptoProv.__Global.SB_ALGSCHEME_OAEP))
				{
					FUseOAEP = true;
					FUsePSS = false;
				}
				else if (CompareContent(Value, SBCryptoProv.__Global.SB_ALGSCHEME_PSS))
				{
					FUseOAEP = false;
					FUsePSS = true;
				}
				else
					throw new EElPKCS11CryptoProviderError(String.Format("Unsupported property value ({0})", Value));
		}
	}
}
