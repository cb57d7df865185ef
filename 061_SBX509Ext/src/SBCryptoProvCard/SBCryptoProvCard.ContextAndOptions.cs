/*
 * Holds the shared state and property handling for a smart-card crypto context, plus the
 * provider's error type and an options class that carries an operation PIN. A constructor records
 * the algorithm, key, operation and provider and then calls Init. Init classifies the algorithm,
 * applies each parameter pair through SetContextProp and finally calls the subclass's
 * PrepareOperation, so that hook sees every requested property already in place. Size, mode and
 * clone requests are refused with provider errors. Destroy releases the key (only when flagged),
 * the hash context and the pinned mechanism-parameter buffer before the base cleanup.
 */
using System;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Security;
using SBConstants;
using SBUtils;
using SBStrUtils;
using SBCryptoProvUtils;

namespace SBCryptoProvCard
{
    /// <summary>
    /// Subclasses supply PrepareOperation; this base keeps algorithm, hashing and padding settings
    /// in fields they read directly.
    /// </summary>
    public abstract class TElSmartCardCryptoContext : SBCryptoProv.TElCustomCryptoContext
    {
        protected internal int FAlgorithm;
        protected internal SBCryptoProv.TElCustomCryptoKey FKey;
        protected internal IntPtr FActualKeyHandle;
        protected internal bool FReleaseKeyHandle;
        /// <summary>
        /// Checked by Destroy: when false, the key passed to the constructor is left for its owner
        /// to release.
        /// </summary>
        protected internal bool FReleaseKeyObject;

        protected internal byte[] FSpool;
        protected internal byte[] FSignSource;
        protected internal TSBSmartCardCryptoContextType FContextType;

        protected internal int FHashAlgorithm;
        protected internal bool FInputIsHash;
        /// <summary>
        /// When non-empty, this explicit OID takes precedence over the one derived from
        /// FHashAlgorithm in GetUsedHashFunctionOID.
        /// </summary>
        protected internal byte[] FHashFuncOID;
        /// <summary>
        /// Reset to null by Init and released through its own provider in Destroy.
        /// </summary>
        protected internal SBCryptoProv.TElCustomCryptoContext FHashContext;
        protected internal TSBSmartCardCryptoContextOperation FOperation;

        protected internal bool FUseAlgorithmPrefix;
        /// <summary>
        /// SetContextProp keeps at most one of FUseOAEP and FUsePSS true; with neither set, the
        /// scheme reported is PKCS#1.
        /// </summary>
        protected internal bool FUseOAEP;
        protected internal bool FUsePSS;
        protected internal int FMode;
        protected internal byte[] FMechanismParameter;

        /// <summary>
        /// Both constructors start this at -1, and FOperationResult likewise, as the "nothing yet"
        /// value.
        /// </summary>
        protected internal int FSpecSignMechanism;
        protected internal byte[] FSignature;
        protected internal bool FOperationDone;
        protected internal int FOperationResult;
        protected internal IntPtr FCardHandle;
        protected internal string FReaderName;
        protected internal bool FReleaseCardHandle;
        /// <summary>
        /// Keeps FMechanismParameter at a fixed address; it is freed on the next
        /// SetMechanismParameter call or in Destroy.
        /// </summary>
        protected internal GCHandle FMechanismParameterPin;

        /// <summary>
        /// Invoked as the last step of Init, after the context type is set, Params are applied and
        /// FHashContext is cleared.
        /// </summary>
        [System.Security.SecuritySafeCritical]  // auto-generated
        protected internal abstract void PrepareOperation();

        [SecurityCritical]
        protected internal void SetMechanismParameter(byte[] Data)
        {
            // Release the previous pin before replacing the buffer, so the old array can be moved
            // or collected again. Freeing a handle that was never allocated throws, so only an
            // allocated handle is freed.
            if (FMechanismParameterPin.IsAllocated)
                FMechanismParameterPin.Free();
            // Data's length is taken as 0 when Data is null, rather than being read from a null
            // reference.
            FMechanismParameter = SBUtils.__Global.CloneArray(Data, 0, (Data == null ? 0 : Data.Length));
            // The pinned handle stops the garbage collector from moving this array until the
            // handle is freed.
            FMechanismParameterPin = GCHandle.Alloc(FMechanismParameter, GCHandleType.Pinned);
        }

        [System.Security.SecuritySafeCritical]  // auto-generated
        protected internal override int GetAlgorithm()
        {
            return FAlgorithm;
        }

        [System.Security.SecuritySafeCritical]  // auto-generated
        protected internal override int GetAlgorithmClass()
        {
            // Delegates to the provider assigned in the constructor, so it must not be called
            // before FProvider is set.
            return FProvider.GetAlgorithmClass(FAlgorithm);
        }

        [System.Security.SecuritySafeCritical]  // auto-generated
        protected internal override int GetKeySize()
        {
            // The size comes from the key object itself, so a context without a key reports 0.
            return ((FKey != null) ? (FKey.Bits) : (0));
        }

        [System.Security.SecuritySafeCritical]  // auto-generated
        protected internal override void SetKeySize(int Value)
        {
            // Read-only because the size is owned by FKey; callers change keys, not sizes.
            throw new EElSmartCardCryptoProviderError(88091, "Cannot modify read-only property");
        }

        [System.Security.SecuritySafeCritical]  // auto-generated
        protected internal override int GetBlockSize()
        {
            // Block and digest sizes are not exposed by this context; each of these four accessors
            // throws the same unsupported-feature error.
            throw new EElSmartCardCryptoProviderError(88066, "Unsupported feature");
        }

        [System.Security.SecuritySafeCritical]  // auto-generated
        protected internal override void SetBlockSize(int Value)
        {
            throw new EElSmartCardCryptoProviderError(88066, "Unsupported feature");
        }

        [System.Security.SecuritySafeCritical]  // auto-generated
        protected internal override int GetDigestSize()
        {
            throw new EElSmartCardCryptoProviderError(88066, "Unsupported feature");
        }

        [System.Security.SecuritySafeCritical]  // auto-generated
        protected internal override void SetDigestSize(int Value)
        {
            throw new EElSmartCardCryptoProviderError(88066, "Unsupported feature");
        }

        [System.Security.SecuritySafeCritical]  // auto-generated
        protected internal override int GetMode()
        {
            // Reports 0 without consulting FMode.
            return 0;
        }

        [System.Security.SecuritySafeCritical]  // auto-generated
        protected internal override void SetMode(int Value)
        {
            throw new EElSmartCardCryptoProviderError("Cannot modify read-only property");
        }

        /// <summary>
        /// Must run after FAlgorithm and FProvider are assigned, since both classification and
        /// PrepareOperation depend on them.
        /// </summary>
        [System.Security.SecuritySafeCritical]  // auto-generated
        protected internal void Init(SBRDN.TElRelativeDistinguishedName Params)
        {
            // Tests run in this order and the first match wins, so an algorithm passing several
            // predicates takes the earliest type.
            if (SBConstants.__Global.IsPublicKeyAlgorithm(FAlgorithm))
                FContextType = TSBSmartCardCryptoContextType.scctPKICrypto;
            else if (SBConstants.__Global.IsSymmetricKeyAlgorithm(FAlgorithm))
                FContextType = TSBSmartCardCryptoContextType.scctSymCrypto;
            else if (SBConstants.__Global.IsHashAlgorithm(FAlgorithm))
                FContextType = TSBSmartCardCryptoContextType.scctHash;
            else if (SBConstants.__Global.IsMACAlgorithm(FAlgorithm))
                FContextType = TSBSmartCardCryptoContextType.scctHMAC;
            else
                FContextType = TSBSmartCardCryptoContextType.scctUndefined;

            if (Params != null)
            {
                // Inclusive loop from 0 to Count-1: with Count 0, stop__1 is -1 and the guard
                // skips the body. Pairs are applied in order, so a repeated property ID ends with
                // the last value.
                int i = 0;
                int stop__1 = Params.Count - 1;
                if (i <= stop__1)
                    do
                    {
                        SetContextProp(Params.get_OIDs(i), Params.get_Values(i));
                        i++;
                    }
                    while (!(i == stop__1 + 1));
            }
            // Cleared before PrepareOperation so that the subclass starts with no hash context and
            // creates its own if needed.
            FHashContext = null;
            PrepareOperation();
        }

        [System.Security.SecuritySafeCritical]  // auto-generated
        protected internal int GetUsedHashFunction()
        {
            return FHashAlgorithm;
        }

        [System.Security.SecuritySafeCritical]  // auto-generated
        protected internal byte[] GetUsedHashFunctionOID()
        {
            // For example, a null or zero-length FHashFuncOID falls through to the OID looked up
            // for FHashAlgorithm; otherwise a clone of the stored OID is returned.
            return (((FHashFuncOID == null ? 0 : FHashFuncOID.Length) > 0) ? (SBUtils.__Global.CloneArray(FHashFuncOID)) : (SBConstants.__Global.GetOIDByHashAlgorithm(this.GetUsedHashFunction())));
        }

        /// <summary>
        /// Mode is not stored by this constructor, so FMode keeps its default of 0.
        /// </summary>
        public TElSmartCardCryptoContext(int Algorithm, int Mode, SBCryptoProv.TElCustomCryptoKey Key,
            TSBSmartCardCryptoContextOperation Operation, SBCryptoProv.TElCustomCryptoProvider Prov,
            SBRDN.TElRelativeDistinguishedName Params) : base()
        {
            FKey = Key;
            FAlgorithm = Algorithm;
            FOperation = Operation;
            FProvider = Prov;

            // On by default; because Init runs afterwards, a USE_ALGORITHM_PREFIX entry in Params
            // can still turn it off.
            FUseAlgorithmPrefix = true;

            FActualKeyHandle = IntPtr.Zero;
            FReleaseKeyHandle = false;
            FReleaseKeyObject = false;

            FOperationDone = false;
            FOperationResult = -1;
            FSpecSignMechanism = -1;

            // Called last so every field above is set before Params are applied and
            // PrepareOperation runs.
            Init(Params);
        }

        public TElSmartCardCryptoContext(byte[] AlgOID, byte[] AlgParams, int Mode, SBCryptoProv.TElCustomCryptoKey Key,
            TSBSmartCardCryptoContextOperation Operation, SBCryptoProv.TElCustomCryptoProvider Prov,
            SBRDN.TElRelativeDistinguishedName Params) : base()
        {
            // The algorithm identifier is resolved from the OID, and the rest of the setup matches
            // the integer-algorithm constructor.
            int A = SBConstants.__Global.GetAlgorithmByOID(AlgOID, true);

            FKey = Key;
            FAlgorithm = A;
            FOperation = Operation;
            FProvider = Prov;

            FMode = Mode;

            FUseAlgorithmPrefix = true;

            FActualKeyHandle = IntPtr.Zero;
            FReleaseKeyHandle = false;
            FReleaseKeyObject = false;

            FOperationDone = false;

            // Set explicitly here, while the other constructor leaves it at its default of false.
            FReleaseCardHandle = false;

            FOperationResult = -1;

            FSpecSignMechanism = -1;

            Init(Params);
        }

        public override void Destroy()
        {
            // A caller-supplied key is released through its own provider only when a subclass has
            // set FReleaseKeyObject.
            if (FReleaseKeyObject && (FKey != null))
                FKey.CryptoProvider.ReleaseKey(ref FKey);

            // ReleaseCryptoContext takes the field by reference; a hash context without a provider
            // is skipped.
            if ((FHashContext != null) && (FHashContext.CryptoProvider != null))
                FHashContext.CryptoProvider.ReleaseCryptoContext(ref FHashContext);

            // Freeing an unallocated GCHandle throws, so this checks IsAllocated, as
            // SetMechanismParameter does.
            if (FMechanismParameterPin.IsAllocated)
                FMechanismParameterPin.Free();

            // Base cleanup runs last, after resources owned by this level are released.
            base.Destroy();
        }

        [System.Security.SecuritySafeCritical]  // auto-generated
        public override SBCryptoProv.TElCustomCryptoContext Clone(SBRDN.TElRelativeDistinguishedName Params = null)
        {
            // Every clone request fails; a new context has to be created instead.
            throw new EElSmartCardCryptoProviderError(88093, "Cannot clone a context");
        }

        [System.Security.SecuritySafeCritical]  // auto-generated
        public override byte[] GetContextProp(byte[] PropID, byte[] Default = null)
        {
            // Property IDs are compared byte by byte; an unrecognised ID returns Default
            // unchanged, including null.
            if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_CTXPROP_USE_ALGORITHM_PREFIX))
                return SBCryptoProvUtils.__Global.GetBufferFromBool(FUseAlgorithmPrefix);
            else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_CTXPROP_HASH_ALGORITHM))
                return SBConstants.__Global.GetOIDByAlgorithm(FHashAlgorithm);
            else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_CTXPROP_INPUT_IS_HASH))
                return SBCryptoProvUtils.__Global.GetBufferFromBool(FInputIsHash);
            else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_CTXPROP_HASH_FUNC_OID))
                return SBUtils.__Global.CloneArray(FHashFuncOID);
            else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_CTXPROP_ALGORITHM_SCHEME))
            {
                // OAEP is tested before PSS, and when neither flag is set PKCS#1 is reported.
                if (FUseOAEP)
                    return SBCryptoProv.__Global.SB_ALGSCHEME_OAEP;
                else if (FUsePSS)
                    return SBCryptoProv.__Global.SB_ALGSCHEME_PSS;
                else
                    return SBCryptoProv.__Global.SB_ALGSCHEME_PKCS1;
            }
            else
                return Default;
        }

        [System.Security.SecuritySafeCritical]  // auto-generated
        public override void SetContextProp(byte[] PropID, byte[] Value)
        {
            // IDs not listed here fall through without effect, so unknown properties passed to
            // Init are silently ignored.
            if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_CTXPROP_HASH_ALGORITHM))
                FHashAlgorithm = SBConstants.__Global.GetAlgorithmByOID(Value, false);
            else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_CTXPROP_INPUT_IS_HASH))
                FInputIsHash = SBCryptoProvUtils.__Global.GetBoolFromBuffer(Value, false);
            else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_CTXPROP_HASH_FUNC_OID))
                FHashFuncOID = SBUtils.__Global.CloneArray(Value);
            else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_CTXPROP_USE_ALGORITHM_PREFIX))
                FUseAlgorithmPrefix = SBCryptoProvUtils.__Global.GetBoolFromBuffer(Value, false);
            else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_CTXPROP_ALGORITHM_SCHEME))
            {
                // Each recognised scheme sets both flags, keeping them mutually exclusive; the
                // error for any other value leaves the previous scheme in place.
                if (SBUtils.__Global.CompareContent(Value, SBCryptoProv.__Global.SB_ALGSCHEME_PKCS1))
                {
                    FUseOAEP = false;
                    FUsePSS = false;
                }
                else if (SBUtils.__Global.CompareContent(Value, SBCryptoProv.__Global.SB_ALGSCHEME_OAEP))
                {
                    FUseOAEP = true;
                    FUsePSS = false;
                }
                else if (SBUtils.__Global.CompareContent(Value, SBCryptoProv.__Global.SB_ALGSCHEME_PSS))
                {
                    FUseOAEP = false;
                    FUsePSS = true;
                }
                else
                    throw new EElSmartCardCryptoProviderError(88083, "Unsupported property value ({0})", SBUtils.__Global.BinaryToString(Value));
            }
        }
    }

    /// <summary>
    /// Every constructor passes its arguments unchanged to the matching base constructor; numeric
    /// codes such as 88066 reach the base exactly as given.
    /// </summary>
    public class EElSmartCardCryptoProviderError : SBCryptoProv.EElCryptoProviderError
    {
        public EElSmartCardCryptoProviderError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
        {}

        public EElSmartCardCryptoProviderError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
        {}

        public EElSmartCardCryptoProviderError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
        {}

        public EElSmartCardCryptoProviderError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
        {}

        public EElSmartCardCryptoProviderError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
        {}

        public EElSmartCardCryptoProviderError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
        {}

        public EElSmartCardCryptoProviderError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
        {}

        public EElSmartCardCryptoProviderError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
        {}

        public EElSmartCardCryptoProviderError(int AErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
        {}

        public EElSmartCardCryptoProviderError(int AErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
        {}

        public EElSmartCardCryptoProviderError(int AErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
        {}

        public EElSmartCardCryptoProviderError(int AErrorCode, string AMessageFormat, string Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
        {}

        public EElSmartCardCryptoProviderError(int AErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, AMessageFormat, Param1)
        {}

        public EElSmartCardCryptoProviderError(int AErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, AMessageFormat, Param1)
        {}

        public EElSmartCardCryptoProviderError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
        {}

        public EElSmartCardCryptoProviderError(int AErrorCode, string AMessage, Exception InnerException) : base(AErrorCode, AMessage, InnerException)
        {}

        public EElSmartCardCryptoProviderError(int AErrorCode, int ASupplErrorCode, string AMessage) : base(AErrorCode, ASupplErrorCode, AMessage)
        {}

        public EElSmartCardCryptoProviderError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
        {}

        public EElSmartCardCryptoProviderError(string AMessage) : base(AMessage)
        {}
    }

    /// <summary>
    /// Extends the base provider options with a PIN string used for card operations.
    /// </summary>
    public class TElSmartCardCryptoProviderOptions : SBCryptoProv.TElCustomCryptoProviderOptions
    {
        protected internal string FOperationPIN;

        protected internal override void Init()
        {
            base.Init();
            // Starts empty, so an options object has a non-null PIN before anyone sets it.
            FOperationPIN = "";
        }

        public override void Assign(SBCryptoProv.TElCustomCryptoProviderOptions Options)
        {
            base.Assign(Options);
            // The PIN is copied only from another smart-card options instance; for other option
            // types only the base fields are assigned and the current PIN stays.
            if (Options is TElSmartCardCryptoProviderOptions)
                FOperationPIN = (Options as TElSmartCardCryptoProviderOptions).FOperationPIN;
        }

        /// <summary>
        /// Reads and writes the field directly with no validation; null is stored as given.
        /// </summary>
        public string OperationPIN
        {
            get
            {
                return FOperationPIN;
            }

            set
            {
                FOperationPIN = value;
            }
        }
    }
}
