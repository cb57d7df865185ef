/*
 * Acts as the PIV smart-card crypto context: it holds hash and padding-scheme settings as
 * byte-array properties and, before a detached sign or verify over raw data, opens a hash context.
 * GetContextProp and SetContextProp map the same property IDs onto the fields FHashAlgorithm,
 * FInputIsHash, FHashFuncOID, FUseAlgorithmPrefix, FUseOAEP and FUsePSS, so a value written
 * through one is read back through the other. PrepareOperation reads FOperation and FInputIsHash,
 * so these must be set before it runs. Padding is fixed: it reads as 0 and cannot be set.
 */
using SBCryptoProvCard;
using SBCryptoProv;
using System.Security;

namespace SBCryptoProvCardPIV
{

    public class TElPIVCardCryptoContext: TElSmartCardCryptoContext
    {

        [SecuritySafeCritical]
        protected internal override void PrepareOperation()
        {
            TElCustomCryptoProvider Prov;
			TSBSmartCardCryptoContextOperation op = FOperation;
			// A hash context is only needed when the data still has to be hashed here; in every
			// other case FHashContext is left untouched.
			if (((op == TSBSmartCardCryptoContextOperation.sccoSignDetached) || (op == TSBSmartCardCryptoContextOperation.sccoVerifyDetached)) && !FInputIsHash) {
				// FProvider must be a TElPIVCardCryptoProvider, because the provider manager is
				// reached through that type to pick a provider able to hash with FHashAlgorithm.
				Prov = (FProvider as TElPIVCardCryptoProvider).ReturnCryptoProviderManager().GetSuitableProvider(7, FHashAlgorithm, 0, null, null);
				FHashContext = Prov.HashInit(FHashAlgorithm, null, null, null, null);
			}
		}

        [SecuritySafeCritical]
        protected internal override int GetPadding()
        {
            return 0;
        }

        [SecuritySafeCritical]
        protected internal override void SetPadding(int Value)
        {
            throw new EElSmartCardCryptoProviderError("Unsupported feature");
        }

        [SecuritySafeCritical]
        public override long EstimateOutputSize(long InSize)
        {
            // The input size is ignored and the result is the key size in bytes plus one, e.g. a
            // 2048-bit key gives 2048 >> 3 = 256, plus 1 = 257.
            return (GetKeySize() >> 3) + 1;
        }

        override public byte[] GetContextProp(byte[] PropID, byte[] Default = null)
        {
			byte[] result = null;
			// Property IDs not matched below fall through to the caller's Default.
			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_CTXPROP_USE_ALGORITHM_PREFIX)) {
				result = SBCryptoProvUtils.__Global.GetBufferFromBool(FUseAlgorithmPrefix);
			} else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_CTXPROP_HASH_ALGORITHM)) {
				result = SBConstants.__Global.GetOIDByAlgorithm(FHashAlgorithm);
			} else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_CTXPROP_INPUT_IS_HASH)) {
				result = SBCryptoProvUtils.__Global.GetBufferFromBool(FInputIsHash);
			} else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_CTXPROP_HASH_FUNC_OID)) {
				// A copy is returned so callers cannot change the stored OID.
				result = SBUtils.__Global.CloneArray(FHashFuncOID);
			} else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_CTXPROP_ALGORITHM_SCHEME)) {
				// OAEP is tested first, so it is reported if both flags were ever set;
				// SetContextProp keeps at most one of them true.
				if (FUseOAEP) {
					result = SBCryptoProv.__Global.SB_ALGSCHEME_OAEP;
				} else if (FUsePSS) {
					result = SBCryptoProv.__Global.SB_ALGSCHEME_PSS;
				} else {
					result = SBCryptoProv.__Global.SB_ALGSCHEME_PKCS1;
				}
			} else {
				result = Default;
			}
			return result;
        }

        [SecuritySafeCritical]
        override public void SetContextProp(byte[] PropID, byte[] Value)
        {
			// Unknown property IDs are ignored without an error.
			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_CTXPROP_HASH_ALGORITHM)) {
				FHashAlgorithm = SBConstants.__Global.GetAlgorithmByOID(Value, false);
			} else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_CTXPROP_INPUT_IS_HASH)) {
				FInputIsHash = SBCryptoProvUtils.__Global.GetBoolFromBuffer(Value, false);
			} else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_CTXPROP_HASH_FUNC_OID)) {
				FHashFuncOID = SBUtils.__Global.CloneArray(Value);
			} else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_CTXPROP_USE_ALGORITHM_PREFIX)) {
				FUseAlgorithmPrefix = SBCryptoProvUtils.__Global.GetBoolFromBuffer(Value, false);
			} else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_CTXPROP_ALGORITHM_SCHEME)) {
				// Each accepted scheme sets both flags, so switching from OAEP to PSS also clears
				// OAEP.
				if (SBUtils.__Global.CompareContent(Value, SBCryptoProv.__Global.SB_ALGSCHEME_PKCS1)) {
					FUseOAEP = false;
					FUsePSS = false;
				} else if (SBUtils.__Global.CompareContent(Value, SBCryptoProv.__Global.SB_ALGSCHEME_OAEP)) {
					FUseOAEP = true;
					FUsePSS = false;
				} else if (SBUtils.__Global.CompareContent(Value, SBCryptoProv.__Global.SB_ALGSCHEME_PSS)) {
					FUseOAEP = false;
					FUsePSS = true;
				} else {
					// Any other scheme value is rejected, and its bytes are included in the
					// message as a string.
					throw new EElSmartCardCryptoProviderError(88083, "Unsupported property value ({0})", SBUtils.__Global.BinaryToString(Value));
				}
			}
		}

		[SecuritySafeCritical]
		public TElPIVCardCryptoContext(int Algorithm, int Mode, TElCustomCryptoKey Key, TSBSmartCardCryptoContextOperation Operation, TElCustomCryptoProvider Prov, SBRDN.TElRelativeDistinguishedName Params) : base(Algorithm, Mode, Key, Operation, Prov, Params)
		{
		}



		[SecuritySafeCritical]
		public TElPIVCardCryptoContext(byte[] AlgOID, byte[] AlgParams, int Mode, TElCustomCryptoKey Key, TSBSmartCardCryptoContextOperation Operation, TElCustomCryptoProvider Prov, SBRDN.TElRelativeDistinguishedName Params) : base(AlgOID, AlgParams, Mode, Key, Operation, Prov, Params)
		{
		}
    }
}
