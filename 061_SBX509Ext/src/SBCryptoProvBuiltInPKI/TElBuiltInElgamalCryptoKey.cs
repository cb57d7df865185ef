/*
 * Holds ElGamal key material as byte arrays for P, G, Y and the secret X, and exposes them to the
 * crypto provider through key-property IDs. Key material comes from Generate, which fills all four
 * arrays from SBElgamal and marks the key both public and secret, or from SetKeyProp, after which
 * UpdateState recomputes both flags from which arrays are non-empty. Before an operation,
 * PrepareForEncryption or PrepareForSigning loads the stored arrays into TLInt values and starts a
 * computation on the global async calculator, keeping its token in FToken. While FToken is set, a
 * second Prepare call throws.
 */
using System;
using SBConstants;
using SBCustomCrypto;
using SBElgamal;
using SBPKIAsync;
using SBStrUtils;
using SBUtils;
using SBRDN;
using SBCryptoProvBuiltIn;

using SBCryptoProv;

namespace SBCryptoProvBuiltInPKI
{
    internal class TElBuiltInElgamalCryptoKey : TElBuiltInCryptoKey
    {
        /// <summary>
        /// Prime modulus bytes, read and written as the ELGAMAL_P key property; its byte length
        /// alone determines GetBits.
        /// </summary>
        internal byte[] FP;

        /// <summary>
        /// Generator bytes (ELGAMAL_G); both PrepareForEncryption and PrepareForSigning read it.
        /// </summary>
        internal byte[] FG;

        /// <summary>
        /// Public value bytes (ELGAMAL_Y); PrepareForEncryption needs it, PrepareForSigning does
        /// not read it.
        /// </summary>
        internal byte[] FY;

        /// <summary>
        /// Secret exponent bytes (ELGAMAL_X); ClearSecret and ClonePublic replace it with an empty
        /// array, and only Generate and SetKeyProp fill it.
        /// </summary>
        internal byte[] FX;

        /// <summary>
        /// True after Generate, or once UpdateState sees P, G and Y all non-empty.
        /// </summary>
        internal bool FPublicKey;

        /// <summary>
        /// True only when the key is public and X is also non-empty; it also decides whether
        /// TrimParams touches FX.
        /// </summary>
        internal bool FSecretKey;

        /// <summary>
        /// Pending async computation started by a Prepare method; while non-null, further
        /// preparation throws.
        /// </summary>
        internal TElPublicKeyComputationToken FToken;

        /// <summary>
        /// Set to the inverse of the MultiUse argument of the last Prepare call.
        /// </summary>
        internal bool FReleaseToken;

        /// <summary>
        /// Runs each stored component through TrimParam and stores the result back; FX is left as
        /// is unless the key is flagged secret, so Generate sets FSecretKey before calling this.
        /// </summary>
        internal void TrimParams()
        {
            FP = SBUtils.__Global.TrimParam(FP);
            FG = SBUtils.__Global.TrimParam(FG);
            FY = SBUtils.__Global.TrimParam(FY);
            if (FSecretKey)
            {
                FX = SBUtils.__Global.TrimParam(FX);
            }
        }

        protected override bool GetIsPublic()
        {
            return FPublicKey;
        }

        protected override bool GetIsSecret()
        {
            return FSecretKey;
        }

        protected override bool GetIsExportable()
        {
            return true;
        }

        protected override bool GetIsPersistent()
        {
            return false;
        }

        protected override bool GetIsValid()
        {
            return true;
        }

        protected override int GetBits()
        {
            int result;
            // Bit size is the byte length of P times eight, so it is always a multiple of 8: a
            // 128-byte P gives 1024, and an empty or null P gives 0.
            result = (FP != null ? FP.Length : 0) << 3;
            return result;
        }

        protected override int GetAlgorithm()
        {
            // Fixed algorithm identifier reported for every instance of this key class.
            return 29699;
        }

        protected override TElCustomCryptoKeyStorage GetKeyStorage()
        {
            return null;
        }

        protected override void Dispose(bool Disposing)
        {
            if (!FDisposed)
            {
                try
                {

                }
                finally
                {
                    base.Dispose(Disposing);
                }
            }
        }

        public TElBuiltInElgamalCryptoKey(TElCustomCryptoProvider CryptoProvider)
            : base(CryptoProvider)
        {
            // Starts from the empty state: all arrays zero-length and both flags false.
            Reset();
        }

        public override void Generate(int Bits, TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null)
        {
            SBMath.TLInt ep, eg;
            SBMath.TLInt ex;
            SBMath.TLInt ey;
            SBMath.Unit.LCreate(out ep);
            SBMath.Unit.LCreate(out eg);
            SBMath.Unit.LCreate(out ey);
            SBMath.Unit.LCreate(out ex);
            try
            {
                // A false result becomes an exception before any field is touched, so the stored
                // arrays and flags keep their previous values.
                if (!SBElgamal.Unit.Generate(Bits, ep, eg, ex, ey, null, null))
                {
                    throw (new EElBuiltInCryptoProviderError("Key generation failed"));
                }
                // Each TLInt's Length is multiplied by 4 to size the byte buffers before
                // LIntToPointer writes into them; a Length of 64 gives a 256-byte buffer before
                // trimming.
                SBUtils.__Global.SetLength(ref FP, ep.Length * 4);
                SBUtils.__Global.SetLength(ref FG, eg.Length * 4);
                SBUtils.__Global.SetLength(ref FX, ex.Length * 4);
                SBUtils.__Global.SetLength(ref FY, ey.Length * 4);
                SBUtils.__Global.LIntToPointer(ep, ref FP);
                SBUtils.__Global.LIntToPointer(eg, ref FG);
                SBUtils.__Global.LIntToPointer(ey, ref FY);
                SBUtils.__Global.LIntToPointer(ex, ref FX);
                // Both flags are set before TrimParams so that FX is trimmed as well.
                FSecretKey = true;
                FPublicKey = true;
                TrimParams();
            }
            finally
            {
                // The temporaries are destroyed whether generation succeeded or threw.
                SBMath.Unit.LDestroy(ref ep);
                SBMath.Unit.LDestroy(ref eg);
                SBMath.Unit.LDestroy(ref ey);
                SBMath.Unit.LDestroy(ref ex);
            }
        }

        public override void Reset()
        {
            // Clears base state first, then empties every component and drops both flags; FToken
            // is not touched here.
            base.Reset();
            SBUtils.__Global.SetLength(ref FP, 0);
            SBUtils.__Global.SetLength(ref FG, 0);
            SBUtils.__Global.SetLength(ref FY, 0);
            SBUtils.__Global.SetLength(ref FX, 0);
            FPublicKey = false;
            FSecretKey = false;
        }

        public override void ImportPublic(byte[] Buffer, int StartIndex, int Size, TElRelativeDistinguishedName Params = null)
        {
        }

        public override void ImportSecret(byte[] Buffer, int StartIndex, int Size, TElRelativeDistinguishedName Params = null)
        {
        }

        public override void ExportPublic(ref byte[] Buffer, int StartIndex, ref int Size, TElRelativeDistinguishedName Params = null)
        {
        }

        public override void ExportSecret(ref byte[] Buffer, int StartIndex, ref int Size, TElRelativeDistinguishedName Params = null)
        {
        }

        public override TElCustomCryptoKey Clone(TElRelativeDistinguishedName Params = null)
        {
            TElCustomCryptoKey result;
            TElBuiltInElgamalCryptoKey Key;
            // The clone receives references to the same arrays, not copies; FToken and
            // FReleaseToken are not carried over, so the clone starts unprepared.
            Key = new TElBuiltInElgamalCryptoKey(FCryptoProvider);
            Key.FP = FP;
            Key.FG = FG;
            Key.FY = FY;
            Key.FX = FX;
            Key.FSecretKey = FSecretKey;
            Key.FPublicKey = FPublicKey;
            result = Key;
            return result;
        }

        public override TElCustomCryptoKey ClonePublic(TElRelativeDistinguishedName Params = null)
        {
            TElCustomCryptoKey result;
            TElBuiltInElgamalCryptoKey Aux;
            Aux = Clone(Params) as TElBuiltInElgamalCryptoKey;
            // FX is replaced with a new empty array rather than cleared in place, so the source
            // key, which shares the original array, keeps its X.
            Aux.FX = SBUtils.__Global.EmptyArray();
            Aux.FSecretKey = false;
            result = Aux;
            return result;
        }

        public override void ClearPublic()
        {
            // Reset empties all components, so clearing the public part also drops X and the
            // secret flag.
            Reset();
        }

        public override void ClearSecret()
        {
            // Only X and the secret flag are dropped; FPublicKey keeps its value.
            FX = SBUtils.__Global.EmptyArray();
            FSecretKey = false;
        }

        public override byte[] GetKeyProp(byte[] PropID, byte[] Default = null)
        {
            byte[] result;
            // The property ID is compared by content against each known ElGamal ID in turn; the
            // stored array itself is returned, and any other ID yields Default.
            if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.Unit.SB_KEYPROP_ELGAMAL_P))
            {
                result = FP;
            }
            else
            {
                if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.Unit.SB_KEYPROP_ELGAMAL_G))
                {
                    result = FG;
                }
                else
                {
                    if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.Unit.SB_KEYPROP_ELGAMAL_X))
                    {
                        result = FX;
                    }
                    else
                    {
                        if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.Unit.SB_KEYPROP_ELGAMAL_Y))
                        {
                            result = FY;
                        }
                        else
                        {
                            result = Default;
                        }
                    }
                }
            }
            return result;
        }

        public override void SetKeyProp(byte[] PropID, byte[] Value)
        {
            // Each recognised ID stores the given array by reference and recomputes both flags;
            // unknown IDs are ignored without error.
            if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.Unit.SB_KEYPROP_ELGAMAL_P))
            {
                FP = Value;
                UpdateState();
            }
            else
            {
                if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.Unit.SB_KEYPROP_ELGAMAL_G))
                {
                    FG = Value;
                    UpdateState();
                }
                else
                {
                    if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.Unit.SB_KEYPROP_ELGAMAL_X))
                    {
                        FX = Value;
                        UpdateState();
                    }
                    else
                    {
                        if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.Unit.SB_KEYPROP_ELGAMAL_Y))
                        {
                            FY = Value;
                            UpdateState();
                        }
                    }
                }
            }
        }

        public override void PrepareForEncryption(bool MultiUse = false)
        {
            // Only one preparation may be active per key; CancelPreparation must run before
            // preparing again.
            if (FToken != null)
            {
                throw (new EElBuiltInCryptoProviderError("Key is already prepared"));
            }
            SBMath.TLInt p, g;
            SBMath.TLInt y;
            SBMath.Unit.LCreate(out p);
            SBMath.Unit.LCreate(out g);
            SBMath.Unit.LCreate(out y);
            try
            {
                // A null component is read with length 0 rather than dereferenced.
                SBUtils.__Global.PointerToLInt(ref p, FP, 0, FP != null ? FP.Length : 0);
                SBUtils.__Global.PointerToLInt(ref g, FG, 0, FG != null ? FG.Length : 0);
                SBUtils.__Global.PointerToLInt(ref y, FY, 0, FY != null ? FY.Length : 0);
                // Starts the computation from P, G and Y; the returned token is the key's only
                // handle to it.
                FToken = SBPKIAsync.Unit.GetGlobalAsyncCalculator().BeginElgamalEncryption(p, g, y);
                FReleaseToken = !MultiUse;
            }
            finally
            {
                SBMath.Unit.LDestroy(ref p);
                SBMath.Unit.LDestroy(ref g);
                SBMath.Unit.LDestroy(ref y);
            }
        }

        public override void PrepareForSigning(bool MultiUse = false)
        {
            if (FToken != null)
            {
                throw (new EElBuiltInCryptoProviderError("Key is already prepared"));
            }
            SBMath.TLInt p, g;
            SBMath.Unit.LCreate(out p);
            SBMath.Unit.LCreate(out g);
            try
            {
                SBUtils.__Global.PointerToLInt(ref p, FP, 0, FP != null ? FP.Length : 0);
                SBUtils.__Global.PointerToLInt(ref g, FG, 0, FG != null ? FG.Length : 0);
                // Signing preparation reads only P and G; Y and X are not used here.
                FToken = SBPKIAsync.Unit.GetGlobalAsyncCalculator().BeginElgamalSigning(p, g);
                FReleaseToken = !MultiUse;
            }
            finally
            {
                SBMath.Unit.LDestroy(ref p);
                SBMath.Unit.LDestroy(ref g);
            }
        }

        public override void CancelPreparation()
        {
            if (FToken != null)
            {
                // The finally block frees the token even when Cancel throws.
                try
                {
                    FToken.Cancel();
                }
                finally
                {
                    object Tmp = FToken;
                    SBUtils.__Global.FreeAndNil(ref Tmp);
                    FToken = Tmp as TElPublicKeyComputationToken;
                }
            }
        }

        public override bool AsyncOperationFinished()
        {
            bool result;
            // Reports false when nothing is prepared, so this value alone cannot tell "not
            // started" from "still running".
            if (FToken != null)
            {
                result = FToken.Finished;
            }
            else
            {
                result = false;
            }
            return result;
        }

        public override TElCustomCryptoKey.MetaClass GetMetaClass()
        {
            return TElBuiltInElgamalCryptoKey.MetaClass.instance;
        }
        
        private void UpdateState()
        {
            // Public needs P, G and Y all non-empty, and secret additionally needs X. Setting P, G
            // and X leaves both flags false; once Y is set, both become true.
            FPublicKey = FP != null && FP.Length > 0 && FG != null && FG.Length > 0 && FY != null && FY.Length > 0;
            FSecretKey = FPublicKey && FX != null && FX.Length > 0;
        }
        
        public new class MetaClass : TElBuiltInCryptoKey.MetaClass
        {

            internal static readonly MetaClass instance = new MetaClass();

            public static MetaClass Instance
            {
                get
                {
                    return MetaClass.instance;
                }
            }

            protected internal MetaClass()
                : base()
            {
            }

            public override Type ActualType
            {
                get
                {
                    return typeof(TElBuiltInElgamalCryptoKey);
                }
            }

            public override object @new(TElCustomCryptoProvider CryptoProvider)
            {
                return new TElBuiltInElgamalCryptoKey(CryptoProvider);
            }
        }
    }
}
