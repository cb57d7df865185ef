/*
 * Adapts a Windows CSP key handle to the generic crypto-context interface. Both constructors store
 * the key, algorithm, operation and provider, then call Init. Init classifies the algorithm,
 * applies the caller's properties through SetContextProp, and then runs PrepareOperation. For
 * detached signing or verification over raw input, PrepareOperation creates a hash context from
 * the provider. That hash context is owned by this object and handed back to the provider in
 * Dispose.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using SBUtils;
using SBCryptoProv;
using SBTypes;
using SBMath;
using SBWinCrypt;
using SBRDN;
using SBCryptoProvUtils;
using SBConstants;
using static SBUtils.__Global;
using static SBCryptoProv.__Global;
using static SBCryptoProvUtils.__Global;
using static SBWinCrypt.__Global;
using static SBConstants.__Global;

namespace SBCryptoProvWin32 {
// IMPLEMENTATION: TElWin32CryptoContext

    //
    //     Wrapper around CSP HCRYPTKEY descriptor
    //
    internal class TElWin32CryptoContext : TElCustomCryptoContext {
        /// <summary>
        /// Numeric algorithm ID. The OID constructor derives it from the OID.
        /// </summary>
        protected internal int FAlgorithm;
        protected internal TElCustomCryptoKey FKey;
        protected internal byte[] FSpool;
        /// <summary>
        /// Buffers for the accumulated input and the signing source. They are not touched by the
        /// members shown here.
        /// </summary>
        protected internal byte[] FSignSource;
        protected internal TSBWin32CryptoContextType FContextType;
        /// <summary>
        /// Hash algorithm for detached sign and verify, set through the HASH_ALGORITHM property.
        /// </summary>
        protected internal int FHashAlgorithm;
        /// <summary>
        /// When true, the input is already a hash value, so PrepareOperation creates no hash
        /// context.
        /// </summary>
        protected internal bool FInputIsHash;
        protected internal byte[] FHashFuncOID;
        /// <summary>
        /// Hash context created by PrepareOperation. It is released through the provider on
        /// disposal.
        /// </summary>
        protected internal TElCustomCryptoContext FHashContext;
        protected internal TSBWin32CryptoContextOperation FOperation;
        /// <summary>
        /// Scheme flags. At most one is true after SetContextProp runs, and both false means
        /// PKCS#1.
        /// </summary>
        protected internal bool FUseOAEP;
        protected internal bool FUsePSS;

        protected internal override int GetAlgorithm() {
            return FAlgorithm;
        }

        protected internal override int GetAlgorithmClass() {
            return FProvider.GetAlgorithmClass(FAlgorithm);
        }

        /// <summary>
        /// Reports a bit count only for a Win32 key; any other key type gives 0.
        /// </summary>
        protected internal override int GetKeySize() {
            if (FKey is TElWin32CryptoKey)
                return (FKey as TElWin32CryptoKey).Bits;
            else
                return 0;
        }

        protected internal override void SetKeySize(int Value) {
            throw new EElWin32CryptoProviderError("Cannot modify read-only property");
        }

        /// <summary>
        /// Pins a one-element uint array and asks the CSP for KP_BLOCKLEN, which is returned in
        /// bits. Shifting right by three converts it to bytes, so 64 gives 8. It returns 0 when the
        /// key has no handle or the call fails, and the pin is freed on both success and failure.
        /// </summary>
        protected internal override int GetBlockSize() {
            if ((FKey is TElWin32CryptoKey) && ((FKey as TElWin32CryptoKey).FHandle != 0)) {
                uint ByteLen = 4;
                uint[] Len = new uint[1];
                    GCHandle GCHandleForLen = GCHandle.Alloc(Len, GCHandleType.Pinned);
                IntPtr HandleLen = GCHandleForLen.AddrOfPinnedObject();
                int retval;
                if (CryptGetKeyParam((FKey as TElWin32CryptoKey).FHandle, KP_BLOCKLEN, HandleLen, 
                    ref ByteLen, 0) != 0) {
                    retval = (int)(Len[0] >> 3);
                } else {
                    retval = 0;
                }
                GCHandleForLen.Free();
                return retval;
            } else
                return 0;
        }

        protected internal override void SetBlockSize(int Value) {
            throw new EElWin32CryptoProviderError("Cannot modify read-only property");
        }

        /// <summary>
        /// Digest size is not supported for this context in either direction.
        /// </summary>
        protected internal override int GetDigestSize() {
            throw new EElWin32CryptoProviderError("Feature not available");
        }

        protected internal override void SetDigestSize(int Value) {
            throw new EElWin32CryptoProviderError("Feature not available");
        }

        /// <summary>
        /// Mode always reads as 0 and padding always reads as 1.
        /// </summary>
        protected internal override int GetMode() {
            return 0;
        }

        protected internal override void SetMode(int Value) {
            throw new EElWin32CryptoProviderError("Cannot modify read-only property");
        }

        protected internal override int GetPadding() {
            return 1;
        }

        protected internal override void SetPadding(int Value) {
        }

        /// <summary>
        /// Properties from Params are applied in order, so a repeated OID leaves the last value.
        /// PrepareOperation must come after this loop, because it depends on the HASH_ALGORITHM and
        /// INPUT_IS_HASH values the loop may set.
        /// </summary>
        protected internal void Init(TElRelativeDistinguishedName Params) {
            if (IsPublicKeyAlgorithm(FAlgorithm))
                FContextType = TSBWin32CryptoContextType.cctPKICrypto;
            else if (IsSymmetricKeyAlgorithm(FAlgorithm))
                FContextType = TSBWin32CryptoContextType.cctSymCrypto;
            else
                FContextType = TSBWin32CryptoContextType.cctUndefined;

            if (Params != null) {
                int stop = Params.Count - 1;
                for (int i = 0; i <= stop; i++) {
                    SetContextProp(Params.get_OIDs(i), Params.get_Values(i));
                }
            }

            FHashContext = null;

            PrepareOperation();
        }

        /// <summary>
        /// For detached sign or verify where the input is raw data, this opens a hash of
        /// FHashAlgorithm through the provider. Other operations leave FHashContext null.
        /// </summary>
        protected internal void PrepareOperation() {
            if (FOperation == TSBWin32CryptoContextOperation.ccoSignDetached || 
                FOperation == TSBWin32CryptoContextOperation.ccoVerifyDetached) {
                if (!FInputIsHash)
                    FHashContext = FProvider.HashInit(FHashAlgorithm, null, null, null, null);
            }
        }

        /// <summary>
        /// Returns the hash context to its provider only on an explicit dispose. The base Dispose
        /// runs even if that release throws.
        /// </summary>
        protected override void Dispose(bool Disposing) {
            if (Disposing) {
                try {
                    if (!FDisposed && FHashContext != null && FProvider != null)
                        FProvider.ReleaseCryptoContext(ref FHashContext);
                } finally {
                    base.Dispose(Disposing);
                }
            }
        }

        public TElWin32CryptoContext(int Algorithm, int Mode, TElCustomCryptoKey Key, 
            TSBWin32CryptoContextOperation Operation, TElCustomCryptoProvider Prov, 
            TElRelativeDistinguishedName Params) : base()
        {
            FKey = Key;
            FAlgorithm = Algorithm;
            FOperation = Operation;
            FProvider = Prov;
            FUseOAEP = false;
            FUsePSS = false;

            Init(Params);
        }

        /// <summary>
        /// Same as the ID constructor, except the algorithm is first looked up from AlgOID;
        /// AlgParams is not used.
        /// </summary>
        public TElWin32CryptoContext(byte[] AlgOID, byte[] AlgParams, int Mode, TElCustomCryptoKey Key, 
            TSBWin32CryptoContextOperation Operation, TElCustomCryptoProvider Prov, 
            TElRelativeDistinguishedName Params) : base()
        {
            int Algorithm = GetAlgorithmByOID(AlgOID, true);

            FKey = Key;
            FAlgorithm = Algorithm;
            FOperation = Operation;
            FProvider = Prov;
            FUseOAEP = false;
            FUsePSS = false;

            Init(Params);
        }

        /// <summary>
        /// Adds a fixed 256-byte margin, so an input of 100 bytes is estimated at 356.
        /// </summary>
        public override long EstimateOutputSize(long InSize) {
            return (InSize + 256);
        }

        /// <summary>
        /// Cloning is not supported and always throws.
        /// </summary>
        public override TElCustomCryptoContext Clone([DefaultParameterValue(null)]
            TElRelativeDistinguishedName Params) {
            throw new EElWin32CryptoProviderError("Cannot clone a context");
        }

        /// <summary>
        /// USE_ALGORITHM_PREFIX always reads as true. For ALGORITHM_SCHEME, OAEP is checked before
        /// PSS, and PKCS#1 is the fallback. Unrecognized property IDs return Default.
        /// </summary>
        public override byte[] GetContextProp(byte[] PropID, [DefaultParameterValue(null)]
            byte[] Default) {
            if (CompareContent(PropID, SB_CTXPROP_USE_ALGORITHM_PREFIX))
                return GetBufferFromBool(true);

            if (CompareContent(PropID, SB_CTXPROP_HASH_ALGORITHM)) {
                return GetOIDByAlgorithm(FHashAlgorithm);
            }

            if (CompareContent(PropID, SB_CTXPROP_INPUT_IS_HASH)) {
                return GetBufferFromBool(FInputIsHash);
            }

            if (CompareContent(PropID, SB_CTXPROP_HASH_FUNC_OID)) {
                return FHashFuncOID;
            }

            if (CompareContent(PropID, SB_CTXPROP_ALGORITHM_SCHEME)) {
                if (FUseOAEP)
                    return (byte[])__Global.SB_ALGSCHEME_OAEP;
                else if (FUsePSS)
                    return (byte[])__Global.SB_ALGSCHEME_PSS;
                else
                    return (byte[])__Global.SB_ALGSCHEME_PKCS1;
            }

            return Default;
        }

        /// <summary>
        /// Unrecognized property IDs and USE_ALGORITHM_PREFIX are silently ignored.
        /// ALGORITHM_SCHEME sets the two flags so they are mutually exclusive, and any scheme value
        /// other than the three known ones throws.
        /// </summary>
        public override void SetContextProp(byte[] PropID, byte[] Value) {
            if (CompareContent(PropID, SB_CTXPROP_HASH_ALGORITHM)) {
                FHashAlgorithm = GetAlgorithmByOID(Value, false);
                return;
            }
            if (CompareContent(PropID, SB_CTXPROP_INPUT_IS_HASH)) {
                FInputIsHash = GetBoolFromBuffer(Value, false);
                return;
            }
            if (CompareContent(PropID, SB_CTXPROP_HASH_FUNC_OID)) {
                FHashFuncOID = Value;
                return;
            }
            if (CompareContent(PropID, SB_CTXPROP_USE_ALGORITHM_PREFIX)) {
                return;
            }
            if (CompareContent(PropID, SB_CTXPROP_ALGORITHM_SCHEME)) {
                if (CompareContent(Value, __Global.SB_ALGSCHEME_PKCS1)) {
                    FUsePSS = false;
                    FUseOAEP = false;
                }
                else if (CompareContent(Value, __Global.SB_ALGSCHEME_OAEP)) {
                    FUsePSS = false;
                    FUseOAEP = true;
                }
                else if (CompareContent(Value, __Global.SB_ALGSCHEME_PSS)) {
                    FUsePSS = true;
                    FUseOAEP = false;
                }
                else 
                    throw new EElWin32CryptoProviderError(String.Format("Unsupported property value ({0})", Value));

                return;
            }
        }
    }
}
