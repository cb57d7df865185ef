/*
 * Implements a crypto provider that builds keys and operation contexts for symmetric, public-key,
 * MAC and hash algorithms, and owns a random generator. Every key and context it hands out is
 * recorded in FKeys or FContexts under FLock and announced through DoCreateObject. ReleaseKey,
 * ReleaseCryptoContext or Deinit later drop them through DoDestroyObject. Callers run Init first,
 * then an XxxInit to get a context, any number of XxxUpdate calls and one XxxFinal. Symmetric and
 * hash work is forwarded to objects held by the context, while public-key encryption and
 * decryption collect all input in the context's spool until the final call. Random calls are
 * serialized by a separate FRandomAccess lock.
 */
namespace SBCryptoProvBuiltIn {
    using System;
    using SBCryptoProv;
    using SBRDN;
    using SBUtils;
    using SBRandom;
    using SBSharedResource;
    using System.Collections;
    
    
    /// <summary>
    /// Provider class whose instances are made by the nested MetaClass; all per-instance state is
    /// created in Init and torn down in Deinit.
    /// </summary>
    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public class TElBuiltInCryptoProvider : TElBlackboxCryptoProvider {
        /// <summary>
        /// Keys created or cloned by this provider; ReleaseKey only frees keys found here, and
        /// Deinit destroys whatever is still listed. Guarded by FLock.
        /// </summary>
        private ArrayList FKeys;
        
        /// <summary>
        /// Contexts returned by the XxxInit methods; ReleaseCryptoContext only frees contexts found
        /// here. Guarded by FLock.
        /// </summary>
        private ArrayList FContexts;
        
        /// <summary>
        /// Random generator used by the Random* methods; RandomInit replaces it with a fresh
        /// instance. Guarded by FRandomAccess, not FLock.
        /// </summary>
        private TElRandom FRandom;
        
        /// <summary>
        /// Write lock taken around every use of FRandom, so seeding and generation from several
        /// threads never interleave.
        /// </summary>
        private TElSharedResource FRandomAccess;
        
        /// <summary>
        /// Write lock for FKeys and FContexts; each add, lookup and remove below takes it with
        /// WaitToWrite and releases it with Done in a finally block.
        /// </summary>
        private TElSharedResource FLock;
        
        /// <summary>
        /// Calls DoDestroyObject for each registered key and then empties FKeys, all inside one
        /// write lock so no key can be added halfway through.
        /// </summary>
        private void ClearKeys() {
            this.FLock.WaitToWrite();
            try {
                int I;
                int tmp1 = (this.FKeys.Count - 1);
                I = 0;
                if ((I <= tmp1)) {
                    tmp1 = (tmp1 + 1);
                    do {
                        this.DoDestroyObject(this.FKeys[I]);
                        I = (I + 1);
                    }
                    while ((I != tmp1));
                }
                this.FKeys.Clear();
            }
            finally {
                this.FLock.Done();
            }
        }
        
        /// <summary>
        /// Same pattern as ClearKeys, applied to FContexts.
        /// </summary>
        private void ClearContexts() {
            this.FLock.WaitToWrite();
            try {
                int I;
                int tmp2 = (this.FContexts.Count - 1);
                I = 0;
                if ((I <= tmp2)) {
                    tmp2 = (tmp2 + 1);
                    do {
                        this.DoDestroyObject(this.FContexts[I]);
                        I = (I + 1);
                    }
                    while ((I != tmp2));
                }
                this.FContexts.Clear();
            }
            finally {
                this.FLock.Done();
            }
        }
        
        /// <summary>
        /// Builds a key object for an algorithm given either as a number or, when Algorithm is
        /// 0x7FFF, resolved from AlgOID. It sets the key's Mode, copies each Params entry in with
        /// SetKeyProp, and registers the key. Unsupported values throw
        /// EElBuiltInCryptoProviderError before anything is registered.
        /// </summary>
        private TElCustomCryptoKey InternalCreateKey(int Algorithm, int Mode, byte[] AlgOID, byte[] AlgParams, TElRelativeDistinguishedName Params) {
            // CreateKey(byte[]...) passes 0x7FFF so that the algorithm number comes from the OID
            // here.
            if ((Algorithm == 0x7FFF)) {
                Algorithm = SBConstants.__Global.GetAlgorithmByOID(AlgOID, false);
            }
            TElCustomCryptoKey Result;
            // The public-key values match the set that IsAlgorithmSupported accepts for
            // public-key algorithms. A new public-key key class has to be added in both places.
            if ((Algorithm == 0x7401)) {
                Result = new SBCryptoProvBuiltInPKI.TElBuiltInRSACryptoKey(this);
            }
            else {
                if ((Algorithm == 0x7402)) {
                    Result = new SBCryptoProvBuiltInPKI.TElBuiltInDSACryptoKey(this);
                }
                else {
                    if ((Algorithm == 0x7403)) {
                        Result = new SBCryptoProvBuiltInPKI.TElBuiltInElgamalCryptoKey(this);
                    }
                    else {
                        if ((Algorithm == 0x7407)) {
                            Result = new SBCryptoProvBuiltInPKI.TElBuiltInDHCryptoKey(this);
                        }
                        else if (Algorithm == 0x7405) {
                            Result = new SBCryptoProvBuiltInPKI.TElBuiltInECCryptoKey(this);
                        }
                        else {
                            // Any value not matched by the public-key branches is tried as a
                            // symmetric algorithm, then as a MAC algorithm, and otherwise
                            // rejected.
                            if (SBConstants.__Global.IsSymmetricKeyAlgorithm(Algorithm)) {
                                byte[] OID;
                                // An explicit non-empty OID wins. CreateKey(int...) passes an
                                // empty buffer, so in that case the OID is derived from the
                                // algorithm number.
                                if (((AlgOID != null) 
                                            && (AlgOID.Length > 0))) {
                                    OID = AlgOID;
                                }
                                else {
                                    OID = SBConstants.__Global.GetOIDByAlgorithm(Algorithm);
                                }
                                Result = new SBCryptoProvBuiltInSym.TElBuiltInSymmetricCryptoKey(this, OID, AlgParams);
                            }
                            else {
                                if (SBConstants.__Global.IsMACAlgorithm(Algorithm)) {
                                    Result = new SBCryptoProvBuiltInHash.TElBuiltInMACKey(this);
                                }
                                else {
                                    // The message embeds the numeric algorithm value, after any
                                    // OID lookup.
                                    throw new EElBuiltInCryptoProviderError(string.Format("Unsupported algorithm ({0})", new object[] {
                                                Algorithm}));
                                }
                            }
                        }
                    }
                }
            }
            ((TElBuiltInCryptoKey)(Result)).Mode = Mode;
            if ((Params != null)) {
                int I;
                int tmp3 = (Params.Count - 1);
                I = 0;
                if ((I <= tmp3)) {
                    tmp3 = (tmp3 + 1);
                    do {
                        Result.SetKeyProp(Params.get_OIDs(I), Params.get_Values(I));
                        I = (I + 1);
                    }
                    while ((I != tmp3));
                }
            }
            // The key is registered only after construction and property setup have finished, so a
            // key whose SetKeyProp throws never enters FKeys.
            this.FLock.WaitToWrite();
            try {
                this.FKeys.Add(Result);
                this.DoCreateObject(Result);
            }
            finally {
                this.FLock.Done();
            }
            return Result;
        }
        
        /// <summary>
        /// Prepares a freshly built context for encryption. A symmetric context initializes its
        /// cipher. A public-key context gets its spool emptied so EncryptUpdate starts from zero
        /// bytes. Any other context type throws. FOperation is recorded only after the branch
        /// succeeds.
        /// </summary>
        private void InternalEncryptInit(TElCustomCryptoContext Context) {
            if ((((TElBuiltInCryptoContext)(Context)).FContextType 
                        == TSBBuiltInCryptoContextType.cctSymCrypto)) {
                ((TElBuiltInCryptoContext)(Context)).FSymCrypto.InitializeEncryption();
            }
            else {
                if ((((TElBuiltInCryptoContext)(Context)).FContextType 
                            == TSBBuiltInCryptoContextType.cctPKICrypto)) {
                    // The copy is needed because SetLength takes the spool field by ref and the
                    // field is reached through a cast.
                    TElBuiltInCryptoContext tmpContext = ((TElBuiltInCryptoContext)(Context));
                    SBUtils.__Global.SetLength(ref tmpContext.FSpool, 0);
                }
                else {
                    throw new EElBuiltInCryptoProviderError("Invalid algorithm");
                }
            }
            ((TElBuiltInCryptoContext)(Context)).FOperation = TSBBuiltInCryptoContextOperation.ccoEncrypt;
        }
        
        /// <summary>
        /// Mirror of InternalEncryptInit for decryption: the symmetric cipher is set up for
        /// decryption, the public-key spool is emptied, and FOperation becomes ccoDecrypt.
        /// </summary>
        private void InternalDecryptInit(TElCustomCryptoContext Context) {
            if ((((TElBuiltInCryptoContext)(Context)).FContextType 
                        == TSBBuiltInCryptoContextType.cctSymCrypto)) {
                ((TElBuiltInCryptoContext)(Context)).FSymCrypto.InitializeDecryption();
            }
            else {
                if ((((TElBuiltInCryptoContext)(Context)).FContextType 
                            == TSBBuiltInCryptoContextType.cctPKICrypto)) {
                    TElBuiltInCryptoContext tmpContext = ((TElBuiltInCryptoContext)(Context));
                    SBUtils.__Global.SetLength(ref tmpContext.FSpool, 0);
                }
                else {
                    throw new EElBuiltInCryptoProviderError("Invalid algorithm");
                }
            }
            ((TElBuiltInCryptoContext)(Context)).FOperation = TSBBuiltInCryptoContextOperation.ccoDecrypt;
        }
        
        /// <summary>
        /// Only public-key contexts can sign. The Detached flag is passed to the signer and also
        /// picks which sign operation is stored in FOperation.
        /// </summary>
        private void InternalSignInit(TElCustomCryptoContext Context, bool Detached) {
            if ((((TElBuiltInCryptoContext)(Context)).FContextType 
                        == TSBBuiltInCryptoContextType.cctPKICrypto)) {
                ((TElBuiltInCryptoContext)(Context)).FPKICrypto.SignInit(Detached);
            }
            else {
                throw new EElBuiltInCryptoProviderError("Invalid algorithm");
            }
            if (Detached) {
                ((TElBuiltInCryptoContext)(Context)).FOperation = TSBBuiltInCryptoContextOperation.ccoSignDetached;
            }
            else {
                ((TElBuiltInCryptoContext)(Context)).FOperation = TSBBuiltInCryptoContextOperation.ccoSign;
            }
        }
        
        /// <summary>
        /// Only public-key contexts can verify. A nonzero SigSize means the signature was supplied
        /// up front, so it is passed as the detached flag with the signature bytes, and FOperation
        /// becomes ccoVerifyDetached. SigSize 0 gives ccoVerify.
        /// </summary>
        private void InternalVerifyInit(TElCustomCryptoContext Context, byte[] SigBuffer, int SigStartIndex, int SigSize) {
            if ((((TElBuiltInCryptoContext)(Context)).FContextType 
                        == TSBBuiltInCryptoContextType.cctPKICrypto)) {
                ((TElBuiltInCryptoContext)(Context)).FPKICrypto.VerifyInit((SigSize != 0), SigBuffer, SigStartIndex, SigSize);
            }
            else {
                throw new EElBuiltInCryptoProviderError("Invalid algorithm");
            }
            if ((SigSize == 0)) {
                ((TElBuiltInCryptoContext)(Context)).FOperation = TSBBuiltInCryptoContextOperation.ccoVerify;
            }
            else {
                ((TElBuiltInCryptoContext)(Context)).FOperation = TSBBuiltInCryptoContextOperation.ccoVerifyDetached;
            }
        }
        
        /// <summary>
        /// Builds 48 bytes of seed from the current tick count and local time and feeds them to
        /// RandomSeed. The buffer is four 12-byte blocks, each holding the 4-byte tick at offsets
        /// 0, 12, 24 and 36, followed by the 8-byte OLE Automation date at 4, 16, 28 and 40.
        /// </summary>
        private void RandomSeedTime() {
            uint Tick;
            double TimeOAD;
            byte[] Buff = new byte[48];
            // TickCount can be negative; the cast keeps its bit pattern, so BitConverter below
            // always yields 4 bytes.
            Tick = ((uint)(Environment.TickCount));
            TimeOAD = DateTime.Now.ToOADate();
            byte[] tmpBuffer1 = BitConverter.GetBytes(Tick);
            SBUtils.__Global.Move(tmpBuffer1, 0, Buff, 0, 4);
            SBUtils.__Global.Move(tmpBuffer1, 0, Buff, 12, 4);
            SBUtils.__Global.Move(tmpBuffer1, 0, Buff, 24, 4);
            SBUtils.__Global.Move(tmpBuffer1, 0, Buff, 36, 4);
            tmpBuffer1 = BitConverter.GetBytes(TimeOAD);
            SBUtils.__Global.Move(tmpBuffer1, 0, Buff, 4, 8);
            SBUtils.__Global.Move(tmpBuffer1, 0, Buff, 16, 8);
            SBUtils.__Global.Move(tmpBuffer1, 0, Buff, 28, 8);
            SBUtils.__Global.Move(tmpBuffer1, 0, Buff, 40, 8);
            this.RandomSeed(Buff, 0, Buff.Length);
        }
        /// <summary>
        /// Virtual factory hook used by IsAlgorithmSupported and GetAlgorithmProperty. Both cast
        /// the result to TElBuiltInSymmetricCryptoFactory, so an override must return that type or
        /// a subclass, or the cast throws InvalidCastException.
        /// </summary>
        protected internal virtual object CreateSymmetricCryptoFactory() {
            return new SBCryptoProvBuiltInSym.TElBuiltInSymmetricCryptoFactory();
        }
        
        /// <summary>
        /// Creates the registries, generator and both locks; every other instance method relies on
        /// these fields existing, so Init must run before any of them.
        /// </summary>
        public override void Init() {
            this.FKeys = new ArrayList();
            this.FContexts = new ArrayList();
            this.FRandom = new TElRandom();
            this.FRandomAccess = new TElSharedResource();
            this.FLock = new TElSharedResource();
        }
        
        /// <summary>
        /// Destroys all still-registered keys and then contexts, and only afterwards frees the
        /// lists and locks. ClearKeys and ClearContexts lock FLock themselves, so FLock has to
        /// outlive them.
        /// </summary>
        public override void Deinit() {
            this.ClearKeys();
            this.ClearContexts();
            // Each field goes through an object temporary because a ref argument must match the
            // parameter's declared type exactly; the result is written back into the typed field.
            object tmpObj1 = this.FKeys;
            SBUtils.__Global.FreeAndNil(ref tmpObj1);
            this.FKeys = ((ArrayList)(tmpObj1));
            tmpObj1 = this.FContexts;
            SBUtils.__Global.FreeAndNil(ref tmpObj1);
            this.FContexts = ((ArrayList)(tmpObj1));
            tmpObj1 = this.FRandom;
            SBUtils.__Global.FreeAndNil(ref tmpObj1);
            this.FRandom = ((TElRandom)(tmpObj1));
            tmpObj1 = this.FRandomAccess;
            SBUtils.__Global.FreeAndNil(ref tmpObj1);
            this.FRandomAccess = ((TElSharedResource)(tmpObj1));
            tmpObj1 = this.FLock;
            SBUtils.__Global.FreeAndNil(ref tmpObj1);
            this.FLock = ((TElSharedResource)(tmpObj1));
        }
        
        /// <summary>
        /// Answers by algorithm family. Symmetric values are checked by a throw-away factory,
        /// hashes by TElBuiltInHashFunction, and public-key values only against the fixed set that
        /// InternalCreateKey can build. Everything else, MAC values included, returns false. Mode
        /// is not consulted.
        /// </summary>
        public override bool IsAlgorithmSupported(int Algorithm, int Mode) {
            if (SBConstants.__Global.IsSymmetricKeyAlgorithm(Algorithm)) {
                SBCryptoProvBuiltInSym.TElBuiltInSymmetricCryptoFactory Fact = ((SBCryptoProvBuiltInSym.TElBuiltInSymmetricCryptoFactory)(this.CreateSymmetricCryptoFactory()));
                try {
                    return Fact.IsAlgorithmSupported(Algorithm);
                }
                finally {
                    // The factory is freed in finally so it is released even when the check
                    // returns or throws.
                    object tmpObj2 = Fact;
                    SBUtils.__Global.FreeAndNil(ref tmpObj2);
                    Fact = ((SBCryptoProvBuiltInSym.TElBuiltInSymmetricCryptoFactory)(tmpObj2));
                }
            }
            else {
                if (SBConstants.__Global.IsHashAlgorithm(Algorithm)) {
                    return SBCryptoProvBuiltInHash.TElBuiltInHashFunction.IsAlgorithmSupported(Algorithm);
                }
                else {
                    if (SBConstants.__Global.IsPublicKeyAlgorithm(Algorithm)) {
                        return ((Algorithm == 0x7401) 
                                    || ((Algorithm == 0x7402) 
                                    || ((Algorithm == 0x7403) 
                                    || (Algorithm == 0x7407) || (Algorithm == 0x7405))));
                    }
                    else {
                        return false;
                    }
                }
            }
        }
        
        /// <summary>
        /// Maps the OID to an algorithm number and reuses the numeric overload; AlgParams and Mode
        /// add nothing to the answer.
        /// </summary>
        public override bool IsAlgorithmSupported(byte[] AlgOID, byte[] AlgParams, int Mode) {
            int Algorithm = SBConstants.__Global.GetAlgorithmByOID(AlgOID, true);
            return this.IsAlgorithmSupported(Algorithm, Mode);
        }
        
        /// <summary>
        /// Returns a property as an integer buffer. For hashes only the digest size in bits is
        /// known, and any other PropID throws. For symmetric algorithms the default key size or
        /// block size is read from a temporary factory, and an unrecognized PropID returns null.
        /// Every other family throws "Unsupported algorithm".
        /// </summary>
        public override byte[] GetAlgorithmProperty(int Algorithm, int Mode, byte[] PropID) {
            byte[] Result = default(byte[]);
            if (SBConstants.__Global.IsHashAlgorithm(Algorithm)) {
                if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_ALGPROP_DIGEST_SIZE)) {
                    Result = SBCryptoProvUtils.__Global.GetBufferFromInteger(SBConstants.__Global.GetDigestSizeBits(Algorithm));
                }
                else {
                    // Formats PropID, a byte array, into the exception message.
                    throw new EElCryptoProviderError(string.Format("Unknown algorithm property ({0})", new object[] {
                                PropID}));
                }
            }
            else {
                if (SBConstants.__Global.IsSymmetricKeyAlgorithm(Algorithm)) {
                    SBCryptoProvBuiltInSym.TElBuiltInSymmetricCryptoFactory Fact = ((SBCryptoProvBuiltInSym.TElBuiltInSymmetricCryptoFactory)(this.CreateSymmetricCryptoFactory()));
                    try {
                        int KeySize = default(int);
                        int BlockSize = default(int);
                        // Both branches ask for key and block length together and keep only the
                        // one that was requested.
                        if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_ALGPROP_DEFAULT_KEY_SIZE)) {
                            Fact.GetDefaultKeyAndBlockLengths(Algorithm, ref KeySize, ref BlockSize);
                            Result = SBCryptoProvUtils.__Global.GetBufferFromInteger(KeySize);
                        }
                        else {
                            if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_ALGPROP_BLOCK_SIZE)) {
                                Fact.GetDefaultKeyAndBlockLengths(Algorithm, ref KeySize, ref BlockSize);
                                Result = SBCryptoProvUtils.__Global.GetBufferFromInteger(BlockSize);
                            }
                        }
                    }
                    finally {
                        object tmpObj3 = Fact;
                        SBUtils.__Global.FreeAndNil(ref tmpObj3);
                        Fact = ((SBCryptoProvBuiltInSym.TElBuiltInSymmetricCryptoFactory)(tmpObj3));
                    }
                }
                else {
                    throw new EElCryptoProviderError(string.Format("Unsupported algorithm ({0})", new object[] {
                                Algorithm}));
                }
            }
            return Result;
        }
        
        /// <summary>
        /// OID overload: the OID is resolved to a number and the numeric overload does the work, so
        /// it follows the same rules and throws the same errors.
        /// </summary>
        public override byte[] GetAlgorithmProperty(byte[] AlgOID, byte[] AlgParams, int Mode, byte[] PropID) {
            int Algorithm = SBConstants.__Global.GetAlgorithmByOID(AlgOID, true);
            return this.GetAlgorithmProperty(Algorithm, Mode, PropID);
        }
        
        /// <summary>
        /// Classifies an algorithm number: symmetric values get 2 when they are one of the three
        /// listed constants and 1 otherwise, public-key values get 3, hashes get 4, and anything
        /// else gets 0. The symmetric test runs first, so it decides any value that more than one
        /// family check would accept.
        /// </summary>
        public override int GetAlgorithmClass(int Algorithm) {
            if (SBConstants.__Global.IsSymmetricKeyAlgorithm(Algorithm)) {
                if (((Algorithm == 0x7001) 
                            || (Algorithm == 0x700A) || (Algorithm == 0x7021))) {
                    return 2;
                }
                else {
                    return 1;
                }
            }
            else {
                if (SBConstants.__Global.IsPublicKeyAlgorithm(Algorithm)) {
                    return 3;
                }
                else {
                    if (SBConstants.__Global.IsHashAlgorithm(Algorithm)) {
                        return 4;
                    }
                    else {
                        return 0;
                    }
                }
            }
        }
        
        /// <summary>
        /// OID overload of GetAlgorithmClass; the OID is turned into a number before classifying.
        /// </summary>
        public override int GetAlgorithmClass(byte[] AlgOID, byte[] AlgParams) {
            int Algorithm = SBConstants.__Global.GetAlgorithmByOID(AlgOID, true);
            return this.GetAlgorithmClass(Algorithm);
        }
        
        /// <summary>
        /// Numeric form. Empty OID and parameter buffers make InternalCreateKey derive a symmetric
        /// key's OID from the algorithm number.
        /// </summary>
        public override TElCustomCryptoKey CreateKey(int Algorithm, int Mode, TElRelativeDistinguishedName Params) {
            return this.InternalCreateKey(Algorithm, Mode, SBUtils.__Global.EmptyBuffer, SBUtils.__Global.EmptyBuffer, Params);
        }
        
        /// <summary>
        /// OID form: passes 0x7FFF and Mode 0, so the algorithm is resolved from AlgOID and the OID
        /// and parameters reach symmetric keys unchanged.
        /// </summary>
        public override TElCustomCryptoKey CreateKey(byte[] AlgOID, byte[] AlgParams, TElRelativeDistinguishedName Params) {
            return this.InternalCreateKey(0x7FFF, 0, AlgOID, AlgParams, Params);
        }
        
        /// <summary>
        /// Clones the key outside the lock, then registers the copy exactly as a newly created key,
        /// so it must be released separately from the original.
        /// </summary>
        public override TElCustomCryptoKey CloneKey(TElCustomCryptoKey Key) {
            TElCustomCryptoKey Result = Key.Clone(null);
            this.FLock.WaitToWrite();
            try {
                this.FKeys.Add(Result);
                this.DoCreateObject(Result);
            }
            finally {
                this.FLock.Done();
            }
            return Result;
        }
        
        /// <summary>
        /// Frees a key only when it is in FKeys. DoDestroyObject runs first, then the entry is
        /// removed and the object freed, with the result written back through Key. A key not found
        /// in the list is left untouched and no error is raised.
        /// </summary>
        public override void ReleaseKey(ref TElCustomCryptoKey Key) {
            this.FLock.WaitToWrite();
            try {
                int I = this.FKeys.IndexOf(Key);
                if ((I >= 0)) {
                    this.DoDestroyObject(Key);
                    this.FKeys.RemoveAt(I);
                    object tmpObj4 = Key;
                    SBUtils.__Global.FreeAndNil(ref tmpObj4);
                    Key = ((TElCustomCryptoKey)(tmpObj4));
                }
            }
            finally {
                this.FLock.Done();
            }
        }
        
        /// <summary>
        /// Behaves exactly like ReleaseKey; the provider keeps no persistent keys to delete.
        /// </summary>
        public override void DeleteKey(ref TElCustomCryptoKey Key) {
            this.ReleaseKey(ref Key);
        }
        
        /// <summary>
        /// Decrypts EncKey with Key using the KeyAlgOID algorithm, then wraps the plaintext in a
        /// new key built from EncKeyAlgOID and EncKeyAlgParams. The result is created through
        /// CreateKey, so it is registered in FKeys and must be released like any other key.
        /// </summary>
        public override TElCustomCryptoKey DecryptKey(byte[] EncKey, int EncKeyStartIndex, int EncKeySize, byte[] EncKeyAlgOID, byte[] EncKeyAlgParams, TElCustomCryptoKey Key, byte[] KeyAlgOID, byte[] KeyAlgParams, TElRelativeDistinguishedName Params, TSBProgressFunc ProgressFunc, object ProgressData) {
            int DecKeySize = 0;
            byte[] DecKey = default(byte[]);
            // First pass with a null buffer and size 0 only asks how large the output will be; no
            // progress callback is passed here.
            this.Decrypt(KeyAlgOID, KeyAlgParams, 0, Key, EncKey, EncKeyStartIndex, EncKeySize, ref DecKey, 0, ref DecKeySize, Params, ((TSBProgressFunc)(null)), null);
            // The buffer is sized to the reported length and the second pass decrypts into it. The
            // SetLength after it trims to the size actually written, for example a 256-byte
            // estimate cut down to 16 bytes of key.
            SBUtils.__Global.SetLength(ref DecKey, DecKeySize);
            this.Decrypt(KeyAlgOID, KeyAlgParams, 0, Key, EncKey, EncKeyStartIndex, EncKeySize, ref DecKey, 0, ref DecKeySize, Params, ProgressFunc, ProgressData);
            SBUtils.__Global.SetLength(ref DecKey, DecKeySize);
            TElCustomCryptoKey Result = this.CreateKey(EncKeyAlgOID, EncKeyAlgParams, Params);
            Result.Value = DecKey;
            return Result;
        }
        
        /// <summary>
        /// Builds a context for the numeric algorithm and prepares it for encryption. If
        /// preparation throws, the context is freed and the exception rethrown, so a failed context
        /// never reaches FContexts. On success it is registered under FLock and announced with
        /// DoCreateObject.
        /// </summary>
        public override TElCustomCryptoContext EncryptInit(int Algorithm, int Mode, TElCustomCryptoKey Key, TElRelativeDistinguishedName Params, TSBProgressFunc ProgressFunc, object ProgressData) {
            TElCustomCryptoContext Result = new TElBuiltInCryptoContext(Algorithm, Mode, Key, this, Params);
            try {
                this.InternalEncryptInit(Result);
            }
            catch {
                object tmpObj5 = Result;
                SBUtils.__Global.FreeAndNil(ref tmpObj5);
                Result = ((TElCustomCryptoContext)(tmpObj5));
                throw;
            }
            this.FLock.WaitToWrite();
            try {
                this.FContexts.Add(Result);
                this.DoCreateObject(Result);
            }
            finally {
                this.FLock.Done();
            }
            return Result;
        }
        
        /// <summary>
        /// OID variant of EncryptInit, with the same clean-up on failure and the same registration
        /// on success.
        /// </summary>
        public override TElCustomCryptoContext EncryptInit(byte[] AlgOID, byte[] AlgParams, int Mode, TElCustomCryptoKey Key, TElRelativeDistinguishedName Params, TSBProgressFunc ProgressFunc, object ProgressData) {
            TElCustomCryptoContext Result = new TElBuiltInCryptoContext(AlgOID, AlgParams, Mode, Key, this, Params);
            try {
                this.InternalEncryptInit(Result);
            }
            catch {
                object tmpObj6 = Result;
                SBUtils.__Global.FreeAndNil(ref tmpObj6);
                Result = ((TElCustomCryptoContext)(tmpObj6));
                throw;
            }
            this.FLock.WaitToWrite();
            try {
                this.FContexts.Add(Result);
                this.DoCreateObject(Result);
            }
            finally {
                this.FLock.Done();
            }
            return Result;
        }
        
        /// <summary>
        /// Numeric variant for decryption; like EncryptInit, a failed InternalDecryptInit frees the
        /// context before rethrowing.
        /// </summary>
        public override TElCustomCryptoContext DecryptInit(int Algorithm, int Mode, TElCustomCryptoKey Key, TElRelativeDistinguishedName Params, TSBProgressFunc ProgressFunc, object ProgressData) {
            TElCustomCryptoContext Result = new TElBuiltInCryptoContext(Algorithm, Mode, Key, this, Params);
            try {
                this.InternalDecryptInit(Result);
            }
            catch {
                object tmpObj7 = Result;
                SBUtils.__Global.FreeAndNil(ref tmpObj7);
                Result = ((TElCustomCryptoContext)(tmpObj7));
                throw;
            }
            this.FLock.WaitToWrite();
            try {
                this.FContexts.Add(Result);
                this.DoCreateObject(Result);
            }
            finally {
                this.FLock.Done();
            }
            return Result;
        }
        
        /// <summary>
        /// OID variant for decryption, with the same failure clean-up and registration as the
        /// numeric one.
        /// </summary>
        public override TElCustomCryptoContext DecryptInit(byte[] AlgOID, byte[] AlgParams, int Mode, TElCustomCryptoKey Key, TElRelativeDistinguishedName Params, TSBProgressFunc ProgressFunc, object ProgressData) {
            TElCustomCryptoContext Result = new TElBuiltInCryptoContext(AlgOID, AlgParams, Mode, Key, this, Params);
            try {
                this.InternalDecryptInit(Result);
            }
            catch {
                object tmpObj8 = Result;
                SBUtils.__Global.FreeAndNil(ref tmpObj8);
                Result = ((TElCustomCryptoContext)(tmpObj8));
                throw;
            }
            this.FLock.WaitToWrite();
            try {
                this.FContexts.Add(Result);
                this.DoCreateObject(Result);
            }
            finally {
                this.FLock.Done();
            }
            return Result;
        }
        
        /// <summary>
        /// Creates a signing context with Mode 0. InternalSignInit throws for anything but a
        /// public-key context, and in that case the context is freed instead of registered.
        /// </summary>
        public override TElCustomCryptoContext SignInit(int Algorithm, TElCustomCryptoKey Key, bool Detached, TElRelativeDistinguishedName Params, TSBProgressFunc ProgressFunc, object ProgressData) {
            TElCustomCryptoContext Result = new TElBuiltInCryptoContext(Algorithm, 0, Key, this, Params);
            try {
                this.InternalSignInit(Result, Detached);
            }
            catch {
                object tmpObj9 = Result;
                SBUtils.__Global.FreeAndNil(ref tmpObj9);
                Result = ((TElCustomCryptoContext)(tmpObj9));
                throw;
            }
            this.FLock.WaitToWrite();
            try {
                this.FContexts.Add(Result);
                this.DoCreateObject(Result);
            }
            finally {
                this.FLock.Done();
            }
            return Result;
        }
        
        /// <summary>
        /// OID variant of SignInit, with identical Mode 0, clean-up and registration.
        /// </summary>
        public override TElCustomCryptoContext SignInit(byte[] AlgOID, byte[] AlgParams, TElCustomCryptoKey Key, bool Detached, TElRelativeDistinguishedName Params, TSBProgressFunc ProgressFunc, object ProgressData) {
            TElCustomCryptoContext Result = new TElBuiltInCryptoContext(AlgOID, AlgParams, 0, Key, this, Params);
            try {
                this.InternalSignInit(Result, Detached);
            }
            catch {
                object tmpObj10 = Result;
                SBUtils.__Global.FreeAndNil(ref tmpObj10);
                Result = ((TElCustomCryptoContext)(tmpObj10));
                throw;
            }
            this.FLock.WaitToWrite();
            try {
                this.FContexts.Add(Result);
                this.DoCreateObject(Result);
            }
            finally {
                this.FLock.Done();
            }
            return Result;
        }
        
        /// <summary>
        /// Creates a verification context. The signature triple is forwarded, and SigSize decides
        /// between detached and attached verification.
        /// </summary>
        public override TElCustomCryptoContext VerifyInit(int Algorithm, TElCustomCryptoKey Key, byte[] SigBuffer, int SigStartIndex, int SigSize, TElRelativeDistinguishedName Params, TSBProgressFunc ProgressFunc, object ProgressData) {
            TElCustomCryptoContext Result = new TElBuiltInCryptoContext(Algorithm, 0, Key, this, Params);
            try {
                this.InternalVerifyInit(Result, SigBuffer, SigStartIndex, SigSize);
            }
            catch {
                object tmpObj11 = Result;
                SBUtils.__Global.FreeAndNil(ref tmpObj11);
                Result = ((TElCustomCryptoContext)(tmpObj11));
                throw;
            }
            this.FLock.WaitToWrite();
            try {
                this.FContexts.Add(Result);
                this.DoCreateObject(Result);
            }
            finally {
                this.FLock.Done();
            }
            return Result;
        }
        
        /// <summary>
        /// OID variant of VerifyInit, with the same handling of the signature arguments.
        /// </summary>
        public override TElCustomCryptoContext VerifyInit(byte[] AlgOID, byte[] AlgParams, TElCustomCryptoKey Key, byte[] SigBuffer, int SigStartIndex, int SigSize, TElRelativeDistinguishedName Params, TSBProgressFunc ProgressFunc, object ProgressData) {
            TElCustomCryptoContext Result = new TElBuiltInCryptoContext(AlgOID, AlgParams, 0, Key, this, Params);
            try {
                this.InternalVerifyInit(Result, SigBuffer, SigStartIndex, SigSize);
            }
            catch {
                object tmpObj12 = Result;
                SBUtils.__Global.FreeAndNil(ref tmpObj12);
                Result = ((TElCustomCryptoContext)(tmpObj12));
                throw;
            }
            this.FLock.WaitToWrite();
            try {
                this.FContexts.Add(Result);
                this.DoCreateObject(Result);
            }
            finally {
                this.FLock.Done();
            }
            return Result;
        }
        
        /// <summary>
        /// Symmetric contexts encrypt immediately through their cipher. Public-key contexts produce
        /// no output until EncryptFinal. A non-null OutBuffer makes the input be appended to the
        /// spool and OutSize set to 0. A null OutBuffer is treated as a size query: OutSize is set
        /// to 1 and nothing is stored.
        /// </summary>
        public override void EncryptUpdate(TElCustomCryptoContext Context, byte[] InBuffer, int InStartIndex, int InSize, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize, TElRelativeDistinguishedName Params, TSBProgressFunc ProgressFunc, object ProgressData) {
            if (!(Context is TElBuiltInCryptoContext)) {
                throw new EElBuiltInCryptoProviderError("Invalid context");
            }
            if ((((TElBuiltInCryptoContext)(Context)).FContextType 
                        == TSBBuiltInCryptoContextType.cctSymCrypto)) {
                ((TElBuiltInCryptoContext)(Context)).FSymCrypto.EncryptUpdate(InBuffer, InStartIndex, InSize, ref OutBuffer, OutStartIndex, ref OutSize);
            }
            else {
                if ((((TElBuiltInCryptoContext)(Context)).FContextType == TSBBuiltInCryptoContextType.cctPKICrypto)) {
                    int Offset;
                    TElBuiltInCryptoContext tmpContext = ((TElBuiltInCryptoContext)(Context));
                    // Appending grows the spool by InSize. With 10 bytes already spooled and
                    // InSize 5, the spool becomes 15 bytes and the new data lands at offset 10. A
                    // null spool counts as length 0.
                    if ((OutBuffer != null)) {
                        int tmpInt1;
                        byte[] tmpVar3 = tmpContext.FSpool;
                        if (tmpVar3 != null) {
                            tmpInt1 = tmpVar3.Length;
                        }
                        else {
                            tmpInt1 = 0;
                        }
                        Offset = tmpInt1;
                        SBUtils.__Global.SetLength(ref tmpContext.FSpool, (Offset + InSize));
                        SBUtils.__Global.Move(InBuffer, InStartIndex, tmpContext.FSpool, Offset, InSize);
                        OutSize = 0;
                    }
                    else {
                        OutSize = 1;
                    }
                }
                else {
                    throw new EElBuiltInCryptoProviderError("Invalid context");
                }
            }
        }
        
        /// <summary>
        /// Same split as EncryptUpdate. Symmetric data goes through the cipher's DecryptUpdate,
        /// while public-key input is only gathered in the spool for DecryptFinal.
        /// </summary>
        public override void DecryptUpdate(TElCustomCryptoContext Context, byte[] InBuffer, int InStartIndex, int InSize, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize, TElRelativeDistinguishedName Params, TSBProgressFunc ProgressFunc, object ProgressData) {
            if (!(Context is TElBuiltInCryptoContext)) {
                throw new EElBuiltInCryptoProviderError("Invalid context");
            }
            if ((((TElBuiltInCryptoContext)(Context)).FContextType 
                        == TSBBuiltInCryptoContextType.cctSymCrypto)) {
                ((TElBuiltInCryptoContext)(Context)).FSymCrypto.DecryptUpdate(InBuffer, InStartIndex, InSize, ref OutBuffer, OutStartIndex, ref OutSize);
            }
            else {
                if ((((TElBuiltInCryptoContext)(Context)).FContextType 
                            == TSBBuiltInCryptoContextType.cctPKICrypto)) {
                    // A null OutBuffer reports OutSize 1 and leaves the spool untouched. Otherwise
                    // the input is appended at the current spool length.
                    if ((OutBuffer != null)) {
                        int Offset;
                        TElBuiltInCryptoContext tmpContext = ((TElBuiltInCryptoContext)(Context));
                        int tmpInt2;
                        byte[] tmpVar4 = tmpContext.FSpool;
                        if (tmpVar4 != null) {
                            tmpInt2 = tmpVar4.Length;
                        }
                        else {
                            tmpInt2 = 0;
                        }
                        Offset = tmpInt2;
                        SBUtils.__Global.SetLength(ref tmpContext.FSpool, (Offset + InSize));
                        SBUtils.__Global.Move(InBuffer, InStartIndex, tmpContext.FSpool, Offset, InSize);
                        OutSize = 0;
                    }
                    else {
                        OutSize = 1;
                    }
                }
                else {
                    throw new EElBuiltInCryptoProviderError("Invalid context");
                }
            }
        }
        
        /// <summary>
        /// Feeds data to the signer only when OutBuffer is non-null, reporting OutSize 0. A null
        /// OutBuffer signs nothing and reports OutSize 1. Contexts that are not public-key throw.
        /// </summary>
        public override void SignUpdate(TElCustomCryptoContext Context, byte[] InBuffer, int InStartIndex, int InSize, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize, TElRelativeDistinguishedName Params, TSBProgressFunc ProgressFunc, object ProgressData) {
            if (!(Context is TElBuiltInCryptoContext)) {
                throw new EElBuiltInCryptoProviderError("Invalid context");
            }
            if ((((TElBuiltInCryptoContext)(Context)).FContextType 
                        == TSBBuiltInCryptoContextType.cctPKICrypto)) {
                if ((OutBuffer != null)) {
                    ((TElBuiltInCryptoContext)(Context)).FPKICrypto.SignUpdate(InBuffer, InStartIndex, InSize);
                    OutSize = 0;
                }
                else {
                    OutSize = 1;
                }
            }
            else {
                throw new EElBuiltInCryptoProviderError("Invalid context");
            }
        }
        
        /// <summary>
        /// Same rules as SignUpdate, but the data goes to the verifier's VerifyUpdate.
        /// </summary>
        public override void VerifyUpdate(TElCustomCryptoContext Context, byte[] InBuffer, int InStartIndex, int InSize, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize, TElRelativeDistinguishedName Params, TSBProgressFunc ProgressFunc, object ProgressData) {
            if (!(Context is TElBuiltInCryptoContext)) {
                throw new EElBuiltInCryptoProviderError("Invalid context");
            }
            if ((((TElBuiltInCryptoContext)(Context)).FContextType 
                        == TSBBuiltInCryptoContextType.cctPKICrypto)) {
                if ((OutBuffer != null)) {
                    ((TElBuiltInCryptoContext)(Context)).FPKICrypto.VerifyUpdate(InBuffer, InStartIndex, InSize);
                    OutSize = 0;
                }
                else {
                    OutSize = 1;
                }
            }
            else {
                throw new EElBuiltInCryptoProviderError("Invalid context");
            }
        }
        
        /// <summary>
        /// Finishes encryption. Symmetric contexts flush through FinalizeEncryption. Public-key
        /// contexts encrypt the whole spool at once, first into a temporary to learn the output
        /// length. A null Buffer returns that length in Size. Otherwise the spool is encrypted
        /// again, straight into Buffer at StartIndex.
        /// </summary>
        public override void EncryptFinal(TElCustomCryptoContext Context, ref byte[] Buffer, int StartIndex, ref int Size, TElRelativeDistinguishedName Params, TSBProgressFunc ProgressFunc, object ProgressData) {
            if (!(Context is TElBuiltInCryptoContext)) {
                throw new EElBuiltInCryptoProviderError("Invalid context");
            }
            int TmpSz;
            TElBuiltInCryptoContext tmpContext;
            byte[] TmpB = default(byte[]);
            if ((((TElBuiltInCryptoContext)(Context)).FContextType 
                        == TSBBuiltInCryptoContextType.cctSymCrypto)) {
                ((TElBuiltInCryptoContext)(Context)).FSymCrypto.FinalizeEncryption(ref Buffer, StartIndex, ref Size);
            }
            else {
                if ((((TElBuiltInCryptoContext)(Context)).FContextType 
                            == TSBBuiltInCryptoContextType.cctPKICrypto)) {
                    tmpContext = ((TElBuiltInCryptoContext)(Context));
                    TmpSz = 0;
                    SBCryptoProvBuiltInPKI.TElBuiltInPublicKeyCrypto tmpVar5 = tmpContext.FPKICrypto;
                    byte[] tmpVar6 = tmpContext.FSpool;
                    int tmpInt3 = 0;
                    byte[] tmpVar7 = tmpContext.FSpool;
                    int tmpInt4;
                    if (tmpVar7 != null) {
                        tmpInt4 = tmpVar7.Length;
                    }
                    else {
                        tmpInt4 = 0;
                    }
                    // Sizing pass: TmpB starts null and TmpSz 0, so only TmpSz matters after the
                    // call.
                    tmpVar5.Encrypt(tmpVar6, tmpInt3, tmpInt4, ref TmpB, 0, ref TmpSz);
                    if ((Buffer == null)) {
                        Size = TmpSz;
                        // A zero length is reported as 1, so a size query never returns 0.
                        if ((Size == 0)) {
                            Size = 1;
                        }
                    }
                    else {
                        // The caller's Size must cover the sizing result. For example, TmpSz 256
                        // with Size 128 throws "Buffer too small" before anything is written.
                        if ((Size < TmpSz)) {
                            throw new EElBuiltInCryptoProviderError("Buffer too small");
                        }
                        SBCryptoProvBuiltInPKI.TElBuiltInPublicKeyCrypto tmpVar8 = ((TElBuiltInCryptoContext)(Context)).FPKICrypto;
                        byte[] tmpVar9 = tmpContext.FSpool;
                        int tmpInt5 = 0;
                        byte[] tmpVar10 = tmpContext.FSpool;
                        int tmpInt6;
                        if (tmpVar10 != null) {
                            tmpInt6 = tmpVar10.Length;
                        }
                        else {
                            tmpInt6 = 0;
                        }
                        tmpVar8.Encrypt(tmpVar9, tmpInt5, tmpInt6, ref Buffer, StartIndex, ref Size);
                    }
                }
                else {
                    throw new EElBuiltInCryptoProviderError("Invalid context");
                }
            }
        }
        
        /// <summary>
        /// Decryption counterpart of EncryptFinal. The spool is decrypted once to learn the length
        /// and, when Buffer is given and large enough, decrypted again into Buffer.
        /// </summary>
        public override void DecryptFinal(TElCustomCryptoContext Context, ref byte[] Buffer, int StartIndex, ref int Size, TElRelativeDistinguishedName Params, TSBProgressFunc ProgressFunc, object ProgressData) {
            if (!(Context is TElBuiltInCryptoContext)) {
                throw new EElBuiltInCryptoProviderError("Invalid context");
            }
            int TmpSz;
            TElBuiltInCryptoContext tmpContext;
            byte[] TmpB = default(byte[]);
            if ((((TElBuiltInCryptoContext)(Context)).FContextType 
                        == TSBBuiltInCryptoContextType.cctSymCrypto)) {
                ((TElBuiltInCryptoContext)(Context)).FSymCrypto.FinalizeDecryption(ref Buffer, StartIndex, ref Size);
            }
            else {
                if ((((TElBuiltInCryptoContext)(Context)).FContextType 
                            == TSBBuiltInCryptoContextType.cctPKICrypto)) {
                    tmpContext = ((TElBuiltInCryptoContext)(Context));
                    TmpSz = 0;
                    SBCryptoProvBuiltInPKI.TElBuiltInPublicKeyCrypto tmpVar11 = tmpContext.FPKICrypto;
                    byte[] tmpVar12 = tmpContext.FSpool;
                    int tmpInt7 = 0;
                    byte[] tmpVar13 = tmpContext.FSpool;
                    int tmpInt8;
                    if (tmpVar13 != null) {
                        tmpInt8 = tmpVar13.Length;
                    }
                    else {
                        tmpInt8 = 0;
                    }
                    tmpVar11.Decrypt(tmpVar12, tmpInt7, tmpInt8, ref TmpB, 0, ref TmpSz);
                    if ((Buffer == null)) {
                        Size = TmpSz;
                        // As in EncryptFinal, a zero plaintext length is reported as 1 on a size
                        // query.
                        if ((Size == 0)) {
                            Size = 1;
                        }
                    }
                    else {
                        // The real output length can be smaller than the sizing result; the second
                        // Decrypt call updates Size to the count actually written.
                        if ((Size < TmpSz)) {
                            throw new EElBuiltInCryptoProviderError("Buffer too small");
                        }
                        SBCryptoProvBuiltInPKI.TElBuiltInPublicKeyCrypto tmpVar14 = tmpContext.FPKICrypto;
                        byte[] tmpVar15 = tmpContext.FSpool;
                        int tmpInt9 = 0;
                        byte[] tmpVar16 = tmpContext.FSpool;
                        int tmpInt10;
                        if (tmpVar16 != null) {
                            tmpInt10 = tmpVar16.Length;
                        }
                        else {
                            tmpInt10 = 0;
                        }
                        tmpVar14.Decrypt(tmpVar15, tmpInt9, tmpInt10, ref Buffer, StartIndex, ref Size);
                    }
                }
                else {
                    throw new EElBuiltInCryptoProviderError("Invalid context");
                }
            }
        }
        
        /// <summary>
        /// Produces the signature. A first SignFinal into a temporary gives its length, which a
        /// null Buffer receives in Size (0 becomes 1). With a buffer, Size must be at least that
        /// length, and SignFinal runs again into Buffer.
        /// </summary>
        public override void SignFinal(TElCustomCryptoContext Context, ref byte[] Buffer, int StartIndex, ref int Size, TElRelativeDistinguishedName Params, TSBProgressFunc ProgressFunc, object ProgressData) {
            if (!(Context is TElBuiltInCryptoContext)) {
                throw new EElBuiltInCryptoProviderError("Invalid context");
            }
            int TmpSz;
            byte[] TmpB = default(byte[]);
            if ((((TElBuiltInCryptoContext)(Context)).FContextType 
                        == TSBBuiltInCryptoContextType.cctPKICrypto)) {
                TmpSz = 0;
                ((TElBuiltInCryptoContext)(Context)).FPKICrypto.SignFinal(ref TmpB, 0, ref TmpSz);
                if ((Buffer == null)) {
                    Size = TmpSz;
                    if ((Size == 0)) {
                        Size = 1;
                    }
                }
                else {
                    if ((Size < TmpSz)) {
                        throw new EElBuiltInCryptoProviderError("Buffer too small");
                    }
                    ((TElBuiltInCryptoContext)(Context)).FPKICrypto.SignFinal(ref Buffer, StartIndex, ref Size);
                }
            }
            else {
                throw new EElBuiltInCryptoProviderError("Invalid context");
            }
        }
        
        /// <summary>
        /// Returns the verifier's result only when Buffer is non-null, setting Size to 0. With a
        /// null Buffer it runs no verification, returns 3 and sets Size to 1. Contexts that are not
        /// public-key throw.
        /// </summary>
        public override int VerifyFinal(TElCustomCryptoContext Context, ref byte[] Buffer, int StartIndex, ref int Size, TElRelativeDistinguishedName Params, TSBProgressFunc ProgressFunc, object ProgressData) {
            if (!(Context is TElBuiltInCryptoContext)) {
                throw new EElBuiltInCryptoProviderError("Invalid context");
            }
            int Result;
            if ((((TElBuiltInCryptoContext)(Context)).FContextType 
                        == TSBBuiltInCryptoContextType.cctPKICrypto)) {
                if ((Buffer != null)) {
                    Result = ((TElBuiltInCryptoContext)(Context)).FPKICrypto.VerifyFinal();
                    Size = 0;
                }
                else {
                    Result = 3;
                    Size = 1;
                }
            }
            else {
                throw new EElBuiltInCryptoProviderError("Invalid context");
            }
            return Result;
        }
        
        /// <summary>
        /// Hash contexts need no extra preparation and are registered straight away; HashUpdate and
        /// HashFinal check that the context is really of the hash type.
        /// </summary>
        public override TElCustomCryptoContext HashInit(int Algorithm, TElCustomCryptoKey Key, TElRelativeDistinguishedName Params, TSBProgressFunc ProgressFunc, object ProgressData) {
            TElCustomCryptoContext Result = new TElBuiltInCryptoContext(Algorithm, 0, Key, this, Params);
            this.FLock.WaitToWrite();
            try {
                this.FContexts.Add(Result);
                this.DoCreateObject(Result);
            }
            finally {
                this.FLock.Done();
            }
            return Result;
        }
        
        /// <summary>
        /// OID variant of HashInit, registered the same way.
        /// </summary>
        public override TElCustomCryptoContext HashInit(byte[] AlgOID, byte[] AlgParams, TElCustomCryptoKey Key, TElRelativeDistinguishedName Params, TSBProgressFunc ProgressFunc, object ProgressData) {
            TElCustomCryptoContext Result = new TElBuiltInCryptoContext(AlgOID, AlgParams, 0, Key, this, Params);
            this.FLock.WaitToWrite();
            try {
                this.FContexts.Add(Result);
                this.DoCreateObject(Result);
            }
            finally {
                this.FLock.Done();
            }
            return Result;
        }
        
        /// <summary>
        /// Passes the data to the context's hash function; both a foreign context and a non-hash
        /// built-in context throw "Invalid context".
        /// </summary>
        public override void HashUpdate(TElCustomCryptoContext Context, byte[] Buffer, int StartIndex, int Size, TElRelativeDistinguishedName Params, TSBProgressFunc ProgressFunc, object ProgressData) {
            if (!(Context is TElBuiltInCryptoContext)) {
                throw new EElBuiltInCryptoProviderError("Invalid context");
            }
            if ((((TElBuiltInCryptoContext)(Context)).FContextType != TSBBuiltInCryptoContextType.cctHash)) {
                throw new EElBuiltInCryptoProviderError("Invalid context");
            }
            ((TElBuiltInCryptoContext)(Context)).FHashFunction.Update(Buffer, StartIndex, Size);
        }
        
        /// <summary>
        /// Returns the digest from the context's hash function after the same two context checks;
        /// the context stays registered until released.
        /// </summary>
        public override byte[] HashFinal(TElCustomCryptoContext Context, TElRelativeDistinguishedName Params, TSBProgressFunc ProgressFunc, object ProgressData) {
            if (!(Context is TElBuiltInCryptoContext)) {
                throw new EElBuiltInCryptoProviderError("Invalid context");
            }
            if ((((TElBuiltInCryptoContext)(Context)).FContextType != TSBBuiltInCryptoContextType.cctHash)) {
                throw new EElBuiltInCryptoProviderError("Invalid context");
            }
            return ((TElBuiltInCryptoContext)(Context)).FHashFunction.Finish();
        }
        
        /// <summary>
        /// Contexts of another class throw. A built-in context that is not in FContexts is neither
        /// freed nor reported. A listed one is destroyed, removed and freed, with the result
        /// written back through Context.
        /// </summary>
        public override void ReleaseCryptoContext(ref TElCustomCryptoContext Context) {
            if (!(Context is TElBuiltInCryptoContext)) {
                throw new EElBuiltInCryptoProviderError("Invalid context");
            }
            this.FLock.WaitToWrite();
            try {
                int I = this.FContexts.IndexOf(Context);
                if ((I >= 0)) {
                    this.DoDestroyObject(Context);
                    this.FContexts.RemoveAt(I);
                    object tmpObj17 = Context;
                    SBUtils.__Global.FreeAndNil(ref tmpObj17);
                    Context = ((TElCustomCryptoContext)(tmpObj17));
                }
            }
            finally {
                this.FLock.Done();
            }
        }
        
        /// <summary>
        /// No key storage is offered: this always returns null.
        /// </summary>
        public override TElCustomCryptoKeyStorage CreateKeyStorage(bool Persistent, TElRelativeDistinguishedName Params) {
            return null;
        }
        
        /// <summary>
        /// Nothing to release, since CreateKeyStorage never returns a storage object.
        /// </summary>
        public override void ReleaseKeyStorage(ref TElCustomCryptoKeyStorage KeyStorage) {
        }
        
        /// <summary>
        /// Nothing to delete, for the same reason.
        /// </summary>
        public override void DeleteKeyStorage(ref TElCustomCryptoKeyStorage KeyStorage) {
        }
        
        /// <summary>
        /// Replaces the generator with a fresh TElRandom, then seeds it with the caller's bytes
        /// followed by the time-based seed from RandomSeedTime, all while FRandomAccess is held.
        /// </summary>
        public override void RandomInit(byte[] BaseData, int BaseStartIndex, int BaseDataSize, TElRelativeDistinguishedName Params) {
            this.FRandomAccess.WaitToWrite();
            try {
                object tmpObj18 = this.FRandom;
                SBUtils.__Global.FreeAndNil(ref tmpObj18);
                this.FRandom = ((TElRandom)(tmpObj18));
                this.FRandom = new TElRandom();
                this.RandomSeed(BaseData, BaseStartIndex, BaseDataSize);
                this.RandomSeedTime();
            }
            finally {
                this.FRandomAccess.Done();
            }
        }
        
        /// <summary>
        /// Seeds the generator with a copy of Data taken from DataStartIndex for DataSize bytes.
        /// </summary>
        public override void RandomSeed(byte[] Data, int DataStartIndex, int DataSize) {
            this.FRandomAccess.WaitToWrite();
            try {
                this.FRandom.Seed(SBUtils.__Global.CloneBuffer(Data, DataStartIndex, DataSize));
            }
            finally {
                this.FRandomAccess.Done();
            }
        }
        
        /// <summary>
        /// Fills Size bytes of Buffer from StartIndex under FRandomAccess.
        /// </summary>
        public override void RandomGenerate(ref byte[] Buffer, int StartIndex, int Size) {
            this.FRandomAccess.WaitToWrite();
            try {
                this.FRandom.Generate(Buffer, StartIndex, Size);
            }
            finally {
                this.FRandomAccess.Done();
            }
        }
        
        /// <summary>
        /// Draws 4 random bytes and reads them as an unsigned 32-bit number. A MaxValue of 0
        /// returns the raw value cast to int, which can be negative; 0xFFFFFFFF gives -1. Otherwise
        /// the result is the unsigned remainder, for example 4294967295 % 10 = 5.
        /// </summary>
        public override int RandomGenerate(int MaxValue) {
            byte[] Buf;
            int Result;
            this.FRandomAccess.WaitToWrite();
            try {
                Buf = new byte[4];
                this.FRandom.Generate(ref Buf, 4);
                Result = ((int)(BitConverter.ToUInt32(Buf, 0)));
                if ((MaxValue != 0)) {
                    Result = ((int)(((uint)Result) % ((uint)MaxValue)));
                }
            }
            finally {
                this.FRandomAccess.Done();
            }
            return Result;
        }
        
        /// <summary>
        /// Returns the shared MetaClass singleton used to create and identify this provider type.
        /// </summary>
        public override SBCryptoProv.TElCustomCryptoProvider.MetaClass GetMetaClass() {
            return TElBuiltInCryptoProvider.MetaClass.instance;
        }
        
        /// <summary>
        /// Static shortcut that makes the singleton metaclass register this provider as the
        /// default.
        /// </summary>
        public static void SetAsDefault() {
            TElBuiltInCryptoProvider.MetaClass.instance.SetAsDefault();
        }
        
        /// <summary>
        /// Metaclass for the provider: exposes one shared instance, reports the provider's type and
        /// creates new provider objects.
        /// </summary>
        [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public class MetaClass : TElBlackboxCryptoProvider.MetaClass {
            
            /// <summary>
            /// Single metaclass object, set once by the static constructor and returned by Instance
            /// and GetMetaClass.
            /// </summary>
            internal static readonly TElBuiltInCryptoProvider.MetaClass instance;
            
            /// <summary>
            /// Protected internal constructor, so the static constructor and subclasses can create
            /// instances.
            /// </summary>
            protected internal MetaClass() {
            }
            public static MetaClass Instance {
                get {
                    return instance;
                }
            }
            
            /// <summary>
            /// Runs once per AppDomain before the first use of MetaClass, so instance is never null
            /// when read.
            /// </summary>
            static MetaClass() {
                instance = new MetaClass();
            }
            
            /// <summary>
            /// Reports TElBuiltInCryptoProvider as the type this metaclass produces.
            /// </summary>
            public override Type ActualType {
                get {
                    return typeof(TElBuiltInCryptoProvider);
                }
            }
            
            /// <summary>
            /// Passes the singleton to DoSetAsDefault.
            /// </summary>
            public override void SetAsDefault() {
                SBCryptoProv.TElCustomCryptoProvider.DoSetAsDefault(instance);
            }
            
            /// <summary>
            /// Creates a new provider instance; Init still has to be called before it is used.
            /// </summary>
            public override object @new() {
                return new TElBuiltInCryptoProvider();
            }
        }
    }
}
