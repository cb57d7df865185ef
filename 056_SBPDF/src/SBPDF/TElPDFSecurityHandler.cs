/*
 * Implements the machinery shared by PDF security handlers: per-object RC4 and AES-CBC encryption
 * and decryption of strings and streams, loading and saving the base entries of the encryption
 * dictionary, and a structural hash of document parts for signature reference entries.
 * EncryptObject and DecryptObject pick a path from FFilterV and the crypt method. They derive a
 * per-object key with GenerateStreamEncryptionKey from the virtual GenerateEncryptionKey, and send
 * other V 4 methods to the virtual Begin, Block and End hooks. The AES methods share FCrypto,
 * FKeyMaterial and FSpool, so Begin, Block and Finalize must run in that order for one object at a
 * time. CalculateObjectHash drives HashDocument or HashSignatureFields, which walk the object
 * graph through HashObject with a stack against cycles and cache dictionary and page digests in
 * each object's Tag until the call ends.
 */
using System;
using SBCryptoProv;
using SBHashFunction;
using SBPDFCore;
using SBStringList;
using SBSymmetricCrypto;
using SBTypes;
using SBUtils;

namespace SBPDF
{
    public partial class TElPDFSecurityHandler : TSBControlBase
    {
        /// <summary>
        /// Objects that EncryptObject and DecryptObject leave untouched, matched by reference
        /// through IndexOf. It is filled with the two document ID strings and with what
        /// LoadBaseEncryptionProps collects, and it is emptied only by Reset.
        /// </summary>
        internal ArrayList FIgnoredObjects;
        /// <summary>
        /// Crypt filter method for streams. Together with FFilterV it chooses the RC4, AES or
        /// generic hook path in EncryptObject and DecryptObject.
        /// </summary>
        internal TSBPDFSecurityHandlerEncryptionMethod FStreamEncryptionMethod;
        /// <summary>
        /// Crypt filter method for strings, used the same way as the stream method but only for
        /// TElPDFString objects.
        /// </summary>
        internal TSBPDFSecurityHandlerEncryptionMethod FStringEncryptionMethod;
        /// <summary>
        /// RC4 state, set up once in the constructor and re-keyed by BeginEncryptionRC4 or
        /// BeginDecryptionRC4 for each object, because each object has its own derived key.
        /// </summary>
        internal SBRC4.TRC4Context FRC4Context;
        /// <summary>
        /// AES cipher for the object now being processed. Each Begin*AES call recreates it and the
        /// matching Finalize call frees it, so only one AES operation can be in flight at a time.
        /// </summary>
        internal TElSymmetricCrypto FCrypto;
        /// <summary>
        /// Key and IV holder attached to FCrypto, with the same lifetime as FCrypto.
        /// </summary>
        internal TElSymmetricKeyMaterial FKeyMaterial;
        /// <summary>
        /// Bytes carried from the AES Block calls to the Finalize step. After EncryptBlockAES it
        /// holds the tail shorter than one block; after DecryptBlockAES it holds the last block or
        /// the partial block. Each Begin*AES call clears it.
        /// </summary>
        internal byte[] FSpool;
        /// <summary>
        /// Every object that received a cached TElPDFObjectHash in its Tag during hashing.
        /// CalculateObjectHash walks this list at the end to free and clear those tags.
        /// </summary>
        internal ArrayList FHashedObjects;
        internal string FCustomName;
        /// <summary>
        /// When false, HashPageAnnots hashes only Widget annotations. CalculateObjectHash sets it
        /// from the reference entry before hashing a document.
        /// </summary>
        internal bool FHashAnnots;
        protected internal TElPDFDocument FDocument;
        /// <summary>
        /// When false and FMetadata is set, the metadata stream stays in plaintext and gets a Crypt
        /// filter on encryption. InitializeEncryption forces it to true when the catalog has no
        /// metadata stream.
        /// </summary>
        protected internal bool FEncryptMetadata;
        /// <summary>
        /// The catalog's Metadata stream, found only when both Root and Metadata are references.
        /// EncryptObject and DecryptObject compare against it by reference.
        /// </summary>
        protected internal TElPDFStream FMetadata;
        /// <summary>
        /// String objects that hold signature contents, filled by the document in
        /// LoadBaseDocumentInfo. DecryptObject leaves them as they are.
        /// </summary>
        protected internal ArrayList FSigContents;
        /// <summary>
        /// Algorithm ids compared against the RC4, AES128 and AES256 constants below. Any other
        /// value leads to the generic or error paths.
        /// </summary>
        protected internal int FStreamEncryptionAlgorithm;
        protected internal int FStringEncryptionAlgorithm;
        /// <summary>
        /// Key size in bits, accepted only while the matching algorithm is the RC4 id.
        /// InitializeEncryption reads the stream value to choose between V 1 and V 2.
        /// </summary>
        protected internal int FStreamEncryptionKeyBits;
        protected internal int FStringEncryptionKeyBits;
        /// <summary>
        /// The V value of the encryption dictionary. With 5 the base key is the object key
        /// directly; with 1, 2 and 4 a per-object key is derived. EncryptObject and DecryptObject
        /// branch on it.
        /// </summary>
        protected internal int FFilterV;
        /// <summary>
        /// Length entry: 40 when absent on load, and set together with V by InitializeEncryption.
        /// </summary>
        protected internal int FFilterLength;
        protected internal TElCustomCryptoProviderManager FCryptoProviderManager;
        protected internal object FTag;

        /// <summary>
        /// Algorithm ids used in comparisons with StreamEncryptionAlgorithm and
        /// StringEncryptionAlgorithm; the AES ids are also passed to TElAESSymmetricCrypto.
        /// UnknownAlgorithm is what GetEncryptionAlgorithm returns for any other method.
        /// </summary>
        private const int RC4Algorithm = 28673;
        private const int AES128Algorithm = 28677;
        private const int AES256Algorithm = 28679;
        private const int UnknownAlgorithm = 32767;

        /// <summary>
        /// One-byte type tags written before each value in the hash input, so values of different
        /// PDF types with equal payload bytes give different digests.
        /// </summary>
        private static readonly byte[] NullTag = new byte[] { 0 };
        private static readonly byte[] IntegerTag = new byte[] { 1 };
        private static readonly byte[] RealTag = new byte[] { 2 };
        private static readonly byte[] BooleanTag = new byte[] { 3 };
        private static readonly byte[] NameTag = new byte[] { 4 };
        private static readonly byte[] StringTag = new byte[] { 5 };
        private static readonly byte[] DictionaryTag = new byte[] { 6 };
        private static readonly byte[] ArrayTag = new byte[] { 7 };
        private static readonly byte[] StreamTag = new byte[] { 8 };
        /// <summary>
        /// Payload bytes for a boolean, written after BooleanTag.
        /// </summary>
        private static readonly byte[] TrueValue = new byte[] { 1 };
        private static readonly byte[] FalseValue = new byte[] { 0 };
        /// <summary>
        /// Written in place of the contents of a dictionary, array or stream that is already on the
        /// hashing stack, which ends recursion through reference cycles.
        /// </summary>
        private static readonly byte[] RecursionMarker = new byte[] { 255, 255, 255, 255 };
        /// <summary>
        /// Prefixes each key hashed by HashDictionaryElement. It has the same byte as NameTag, so
        /// the key is hashed the way a name is.
        /// </summary>
        private static readonly byte[] DictionaryKeyTag = new byte[] { 4 };
        /// <summary>
        /// Written by HashDictionaryEntry when a requested entry is absent and the caller asked for
        /// it, so later entries do not shift position in the hash input.
        /// </summary>
        private static readonly byte[] MissingEntryTag = new byte[] { 0 };

        /// <summary>
        /// Keys the RC4 state for one string or stream. The algorithm id picked here only affects
        /// key derivation, where only the AES128 id adds the salt bytes.
        /// </summary>
        internal void BeginDecryptionRC4(TElPDFObject Obj)
        {
            // Only strings and streams carry encrypted data, so any other object type throws
            // before a key is derived.
            int alg;
            if (Obj is TElPDFStream)
                alg = FStreamEncryptionAlgorithm;
            else if (Obj is TElPDFString)
                alg = FStringEncryptionAlgorithm;
            else
                throw new EElPDFSecurityHandlerError(721193, "Object is not encrypted");
            // The derived key array is released in the finally block even if initialisation
            // throws, so it does not outlive the call.
            byte[] key = GenerateStreamEncryptionKey(Obj, alg);
            try
            {
                SBRC4.__Global.Initialize(ref FRC4Context, key);
            }
            finally
            {
                SBUtils.__Global.ReleaseArray(ref key, true);
            }
        }

        /// <summary>
        /// Works on copies, so RC4 always runs from index zero of its own arrays. OutCount must
        /// give at least InCount bytes of room. In both cases OutCount returns InCount, so a false
        /// result also reports the size needed: with InCount 10 and OutCount 8 the call returns
        /// false and sets OutCount to 10.
        /// </summary>
        internal bool DecryptBlockRC4(byte[] InBuffer, int InStartIndex, int InCount, ref byte[] OutBuffer, int OutStartIndex, ref int OutCount)
        {
            byte[] input = null;
            byte[] output = null;
            bool result;
            if (OutCount >= InCount)
            {
                SBUtils.__Global.SetLength(ref input, InCount);
                SBUtils.__Global.SetLength(ref output, InCount);
                try
                {
                    SBUtils.__Global.SBMove(InBuffer, InStartIndex, input, 0, InCount);
                    // RC4 is a stream cipher, so the output length equals the input length and no
                    // padding or spool is involved.
                    result = SBRC4.__Global.Decrypt(ref FRC4Context, input, ref output, (uint)InCount);
                    SBUtils.__Global.SBMove(output, 0, OutBuffer, OutStartIndex, InCount);
                }
                finally
                {
                    SBUtils.__Global.ReleaseArray(ref input);
                    SBUtils.__Global.ReleaseArray(ref output);
                }
            }
            else
                result = false;
            // Set whether or not the call succeeded; callers either check the result or use this
            // value as the size to allocate.
            OutCount = InCount;
            return result;
        }

        /// <summary>
        /// Works the same way as BeginDecryptionRC4, because RC4 encryption and decryption both
        /// only need the state keyed from the per-object key.
        /// </summary>
        internal void BeginEncryptionRC4(TElPDFObject Obj)
        {
            int alg;
            if (Obj is TElPDFStream)
                alg = FStreamEncryptionAlgorithm;
            else if (Obj is TElPDFString)
                alg = FStringEncryptionAlgorithm;
            else
                throw new EElPDFSecurityHandlerError(721193, "Object is not encrypted");
            byte[] key = GenerateStreamEncryptionKey(Obj, alg);
            try
            {
                SBRC4.__Global.Initialize(ref FRC4Context, key);
            }
            finally
            {
                SBUtils.__Global.ReleaseArray(ref key, true);
            }
        }

        /// <summary>
        /// Mirrors DecryptBlockRC4, with the same room rule and the same OutCount result.
        /// </summary>
        internal bool EncryptBlockRC4(byte[] InBuffer, int InStartIndex, int InCount, ref byte[] OutBuffer, int OutStartIndex, ref int OutCount)
        {
            byte[] input = null;
            byte[] output = null;
            bool result;
            if (OutCount >= InCount)
            {
                SBUtils.__Global.SetLength(ref input, InCount);
                SBUtils.__Global.SetLength(ref output, InCount);
                try
                {
                    SBUtils.__Global.SBMove(InBuffer, InStartIndex, input, 0, InCount);
                    result = SBRC4.__Global.Encrypt(ref FRC4Context, input, ref output, (uint)InCount);
                    SBUtils.__Global.SBMove(output, 0, OutBuffer, OutStartIndex, InCount);
                }
                finally
                {
                    SBUtils.__Global.ReleaseArray(ref input);
                    SBUtils.__Global.ReleaseArray(ref output);
                }
            }
            else
                result = false;
            OutCount = InCount;
            return result;
        }

        /// <summary>
        /// With FFilterV 5 the base key from GenerateEncryptionKey is returned unchanged. Otherwise
        /// the method appends the low three bytes of the object number and the low two bytes of the
        /// generation, least significant byte first, adds the salt bytes for the AES128 id, and
        /// keeps up to 16 bytes of the MD5 digest. Example: object 300 with generation 0 appends
        /// 44, 1, 0, 0, 0.
        /// </summary>
        internal byte[] GenerateStreamEncryptionKey(TElPDFObject Obj, int Alg)
        {
            // Both stay 0 when GetObjectNumbers finds no indirect ancestor, so such an object gets
            // the key derived for object 0, generation 0.
            int objNumber = 0;
            int genNumber = 0;
            if (FFilterV == 5)
            {
                // V 5 skips the object numbers but still rejects anything that is not a string or
                // stream.
                if (!(Obj is TElPDFStream) && !(Obj is TElPDFString))
                    throw new EElPDFSecurityHandlerError(721193, "Object is not encrypted");
                return GenerateEncryptionKey();
            }
            if (Obj is TElPDFStream || Obj is TElPDFString)
                GetObjectNumbers(Obj, ref objNumber, ref genNumber);
            else
                throw new EElPDFSecurityHandlerError(721193, "Object is not encrypted");

            // The base key is extended in place; the finally block below releases it once the
            // digest is taken, including when hashing throws.
            byte[] key = GenerateEncryptionKey();
            int keyLength;
            TMessageDigest128 digest;
            try
            {
                // keyLength is the base key length, captured before the array grows; it still
                // sizes the result after the key is released.
                keyLength = key != null ? key.Length : 0;
                SBUtils.__Global.SetLength(ref key, keyLength + 5);
                key[keyLength] = (byte)(objNumber & 255);
                key[keyLength + 1] = (byte)((objNumber >> 8) & 255);
                key[keyLength + 2] = (byte)((objNumber >> 16) & 255);
                key[keyLength + 3] = (byte)(genNumber & 255);
                key[keyLength + 4] = (byte)((genNumber >> 8) & 255);
                if (Alg == AES128Algorithm)
                {
                    // "sAlT" suffix for AES keys
                    SBUtils.__Global.SetLength(ref key, keyLength + 9);
                    key[keyLength + 5] = 115;
                    key[keyLength + 6] = 65;
                    key[keyLength + 7] = 108;
                    key[keyLength + 8] = 84;
                }
                // The MD5 input is the base key, the five number bytes and, for AES128, the four
                // salt bytes.
                digest = SBMD.__Global.HashMD5(key);
            }
            finally
            {
                SBUtils.__Global.ReleaseArray(ref key, true);
            }
            byte[] result = null;
            // The result length is min(16, base length + 5), so the salt never changes it: a
            // 5-byte base key gives 10 bytes and a 16-byte base key gives 16.
            SBUtils.__Global.SetLength(ref result, (int)SBUtils.__Global.Min(16L, (long)(keyLength + 5)));
            SBUtils.__Global.SBMove(SBUtils.__Global.DigestToByteArray128(digest), 0, result, 0, result != null ? result.Length : 0);
            return result;
        }

        /// <summary>
        /// Prepares AES-CBC decryption of one object, using the 16-byte IV found at StartIndex. Any
        /// earlier cipher is freed first and the spool is cleared, so DecryptBlockAES and then
        /// FinalizeDecryptionAES must follow for this object before the next Begin call.
        /// </summary>
        internal void BeginDecryptionAES(TElPDFObject Obj, byte[] IVBuffer, int StartIndex, int Count)
        {
            byte[] iv = null;
            // Count must be exactly 16, the AES block and IV size; anything else throws before any
            // state changes.
            if (Count != 16)
                throw new EElPDFSecurityHandlerError(720897, "Internal error {0}", "ElPDFSecurityHandler.BeginDecryptionAES.1");
            int alg;
            if (Obj is TElPDFStream)
                alg = FStreamEncryptionAlgorithm;
            else if (Obj is TElPDFString)
                alg = FStringEncryptionAlgorithm;
            else
                throw new EElPDFSecurityHandlerError(721193, "Object is not encrypted");
            // FreeAndNil works on an object reference, so each field passes through a local and is
            // assigned back, which leaves it null.
            object freed = FKeyMaterial;
            SBUtils.__Global.FreeAndNil(ref freed);
            FKeyMaterial = (TElSymmetricKeyMaterial)freed;
            freed = FCrypto;
            SBUtils.__Global.FreeAndNil(ref freed);
            FCrypto = (TElSymmetricCrypto)freed;
            FKeyMaterial = new TElSymmetricKeyMaterial((TElCustomCryptoProvider)null);
            // Padding is turned off because FinalizeDecryptionAES checks and strips the padding
            // itself.
            FCrypto = new TElAESSymmetricCrypto(alg, TSBSymmetricCryptoMode.cmCBC, FCryptoProviderManager, (TElCustomCryptoProvider)null);
            FCrypto.KeyMaterial = FKeyMaterial;
            FCrypto.Padding = TSBSymmetricCipherPadding.cpNone;
            // The per-object key uses the algorithm id of the object's kind, so strings and
            // streams can use different algorithms.
            FKeyMaterial.Key = GenerateStreamEncryptionKey(Obj, alg);
            SBUtils.__Global.SetLength(ref iv, 16);
            try
            {
                // The key material receives the IV before the local copy is released in the
                // finally block.
                SBUtils.__Global.SBMove(IVBuffer, StartIndex, iv, 0, Count);
                FKeyMaterial.IV = iv;
            }
            finally
            {
                SBUtils.__Global.ReleaseArray(ref iv);
            }
            // The cipher is ready here; data reaches it only through DecryptBlockAES and
            // FinalizeDecryptionAES.
            FCrypto.InitializeDecryption();
            SBUtils.__Global.SetLength(ref FSpool, 0);
        }

        /// <summary>
        /// Decrypts the block held in the spool and strips its padding. OutCount must give room for
        /// the whole spool, or the call returns false with OutCount set to the spool length.
        /// Example: a spooled last block ending in twelve bytes of value 12 decrypts to 16 bytes,
        /// and OutCount becomes 4.
        /// </summary>
        internal bool FinalizeDecryptionAES(ref byte[] OutBuffer, int OutStartIndex, ref int OutCount)
        {
            int spoolLength = FSpool != null ? FSpool.Length : 0;
            // The early return leaves the spool and the cipher in place, so the call can be
            // repeated with more room.
            if (spoolLength > OutCount)
            {
                OutCount = spoolLength;
                return false;
            }
            // A spool that is not made of whole blocks means the ciphertext length was not a
            // multiple of 16.
            if (spoolLength % 16 != 0)
                throw new EElPDFSecurityHandlerError(721189, "Invalid block cipher padding");
            int outLength = spoolLength;
            FCrypto.DecryptUpdate(FSpool, 0, spoolLength, ref OutBuffer, OutStartIndex, ref outLength);
            int lastIndex = OutStartIndex + outLength - 1;
            // The last plaintext byte gives the pad count. A value above 16 is rejected, and so is
            // any of the padLength - 1 bytes before it that differs from it.
            int padLength = OutBuffer[lastIndex];
            if (padLength > 16)
                throw new EElPDFSecurityHandlerError(721189, "Invalid block cipher padding");
            for (int i = 1; i <= padLength - 1; i++)
            {
                if (OutBuffer[lastIndex - i] != padLength)
                    throw new EElPDFSecurityHandlerError(721189, "Invalid block cipher padding");
            }
            // Cipher and key material are freed here, so a new Begin call is needed before the
            // next object.
            OutCount = outLength - padLength;
            object freed = FKeyMaterial;
            SBUtils.__Global.FreeAndNil(ref freed);
            FKeyMaterial = (TElSymmetricKeyMaterial)freed;
            freed = FCrypto;
            SBUtils.__Global.FreeAndNil(ref freed);
            FCrypto = (TElSymmetricCrypto)freed;
            return true;
        }

        /// <summary>
        /// The encryption twin of BeginDecryptionAES. EncryptObject passes a freshly generated
        /// random IV, which it also writes in front of the ciphertext.
        /// </summary>
        internal void BeginEncryptionAES(TElPDFObject Obj, byte[] IVBuffer, int StartIndex, int Count)
        {
            byte[] iv = null;
            if (Count != 16)
                throw new EElPDFSecurityHandlerError(720897, "Internal error {0}", "ElPDFSecurityHandler.BeginEncryptionAES.1");
            int alg;
            if (Obj is TElPDFStream)
                alg = FStreamEncryptionAlgorithm;
            else if (Obj is TElPDFString)
                alg = FStringEncryptionAlgorithm;
            else
                throw new EElPDFSecurityHandlerError(720897, "Internal error {0}", "ElPDFSecurityHandler.BeginEncryptionAES.2");
            object freed = FKeyMaterial;
            SBUtils.__Global.FreeAndNil(ref freed);
            FKeyMaterial = (TElSymmetricKeyMaterial)freed;
            freed = FCrypto;
            SBUtils.__Global.FreeAndNil(ref freed);
            FCrypto = (TElSymmetricCrypto)freed;
            FKeyMaterial = new TElSymmetricKeyMaterial((TElCustomCryptoProvider)null);
            FCrypto = new TElAESSymmetricCrypto(alg, TSBSymmetricCryptoMode.cmCBC, FCryptoProviderManager, (TElCustomCryptoProvider)null);
            FCrypto.KeyMaterial = FKeyMaterial;
            FCrypto.Padding = TSBSymmetricCipherPadding.cpNone;
            FKeyMaterial.Key = GenerateStreamEncryptionKey(Obj, alg);
            SBUtils.__Global.SetLength(ref iv, 16);
            try
            {
                SBUtils.__Global.SBMove(IVBuffer, StartIndex, iv, 0, Count);
                FKeyMaterial.IV = iv;
            }
            finally
            {
                SBUtils.__Global.ReleaseArray(ref iv);
            }
            // Encryption is ready; EncryptBlockAES and FinalizeEncryptionAES must follow in that
            // order.
            FCrypto.InitializeEncryption();
            SBUtils.__Global.SetLength(ref FSpool, 0);
        }

        /// <summary>
        /// Pads the spooled tail to one full block with bytes equal to the pad count and encrypts
        /// that block. It needs 16 bytes of room, or it returns false with OutCount set to 16.
        /// After EncryptBlockAES the spool is shorter than 16 bytes, so 4 spooled bytes get 12
        /// bytes of value 12, and an empty spool gives a whole block of 16s.
        /// </summary>
        internal bool FinalizeEncryptionAES(ref byte[] OutBuffer, int OutStartIndex, ref int OutCount)
        {
            byte[] block = null;
            if (OutCount < 16)
            {
                OutCount = 16;
                return false;
            }
            SBUtils.__Global.SetLength(ref block, 16);
            try
            {
                int spoolLength = FSpool != null ? FSpool.Length : 0;
                SBUtils.__Global.SBMove(FSpool, 0, block, 0, spoolLength);
                // The pad count is always between 1 and 16, so the padding FinalizeDecryptionAES
                // checks is always present.
                int padValue = 16 - spoolLength;
                for (int i = spoolLength; i < 16; i++)
                    block[i] = (byte)padValue;
                int outLength = 16;
                FCrypto.EncryptUpdate(block, 0, 16, ref OutBuffer, OutStartIndex, ref outLength);
                OutCount = outLength;
                // The spool is cleared and the cipher freed only on success; the early false
                // return above leaves both in place.
                SBUtils.__Global.SetLength(ref FSpool, 0);
                object freed = FKeyMaterial;
                SBUtils.__Global.FreeAndNil(ref freed);
                FKeyMaterial = (TElSymmetricKeyMaterial)freed;
                freed = FCrypto;
                SBUtils.__Global.FreeAndNil(ref freed);
                FCrypto = (TElSymmetricCrypto)freed;
                return true;
            }
            finally
            {
                SBUtils.__Global.ReleaseArray(ref block);
            }
        }

        /// <summary>
        /// Maps the reference entry's digest method 1 or 2 to a fixed hash algorithm id, then
        /// hashes either the whole document for transform method 1 or the named form fields for
        /// transform method 3. Any other transform returns null. Cached tags are freed on exit
        /// whether hashing succeeds or throws.
        /// </summary>
        internal byte[] CalculateObjectHash(TElPDFSignature Signature, TElPDFSigRefEntry Entry)
        {
            int alg;
            if (Entry.FDigestMethod == 1)
                alg = 28930;
            else if (Entry.FDigestMethod == 2)
                alg = 28929;
            else
                throw new EElPDFSecurityHandlerError(721158, "Unsupported digest algorithm");

            // The recursion stack is shared by every nested hashing call made from here and is
            // empty again when they return normally.
            ArrayList stack = new ArrayList();
            byte[] result = null;
            try
            {
                if (Entry.FTransformMethod == 1)
                {
                    // With P equal to 3, non-widget annotations join the hash; any other P value
                    // hashes only widgets.
                    FHashAnnots = Entry.FP != 3;
                    result = HashDocument(alg, stack);
                }
                else if (Entry.FTransformMethod == 3)
                {
                    result = HashSignatureFields(alg, Signature, Entry, stack);
                }
            }
            finally
            {
                object freed = stack;
                SBUtils.__Global.FreeAndNil(ref freed);
                stack = (ArrayList)freed;
                // Each object that received a cached hash during this call has its tag freed and
                // cleared, so a later hash is recomputed from current content.
                for (int i = 0; i < FHashedObjects.Count; i++)
                {
                    TElPDFObject hashed = FHashedObjects[i] as TElPDFObject;
                    if (hashed.Tag != null)
                    {
                        (hashed.Tag as TElPDFObjectHash).Free();
                        hashed.Tag = null;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Feeds one PDF value into Context as its type tag followed by its payload. Dictionaries,
        /// arrays and streams are digested in hash objects of their own, and only their digest goes
        /// into Context. A reference is followed one level, Stack holds the containers being hashed
        /// to stop cycles, and TrimStrings drops whitespace from string bytes.
        /// </summary>
        internal void HashObject(TElHashFunction Context, TElPDFObject Obj, ArrayList Stack, bool TrimStrings = false)
        {
            // buffer is released in the outer finally block, whichever branch last set it.
            byte[] buffer = SBUtils.__Global.EmptyArray();
            object freed;
            try
            {
                // A reference is followed once to the object it points to, so a reference and its
                // target hash the same.
                if (Obj is TElPDFRef && (Obj as TElPDFRef).Obj != null)
                    Obj = (Obj as TElPDFRef).Obj.Obj;

                // A cached digest from earlier in this CalculateObjectHash call is reused as is.
                // Only dictionaries and pages get a cached digest, so arrays and streams are
                // hashed again each time they are met.
                if (Obj.Tag != null)
                {
                    byte[] cached = (Obj.Tag as TElPDFObjectHash).FHash;
                    Context.Update(cached, 0, cached != null ? cached.Length : 0);
                    return;
                }

                // Page dictionaries take the page-specific hash instead of the generic dictionary
                // hash.
                if (Obj is TElPDFDictionary &&
                    SBUtils.__Global.CompareStr(SBPDFCore.__Global.GetNameObjectFromDictionary(Obj as TElPDFDictionary, "Type", "", false), "Page") == 0)
                {
                    HashPage(Context, Obj as TElPDFDictionary, Stack);
                    return;
                }

                if (Obj is TElPDFNull)
                {
                    Context.Update(NullTag, 0, 1);
                }
                else if (Obj is TElPDFReal)
                {
                    // Integers and non-integers get different tags, but both contribute only
                    // IntValue converted to int, in 4 bytes.
                    if ((Obj as TElPDFReal).IsInt)
                        Context.Update(IntegerTag, 0, 1);
                    else
                        Context.Update(RealTag, 0, 1);
                    buffer = SBPDFUtils.__Global.IntToByteArray((int)(Obj as TElPDFReal).IntValue, false);
                    Context.Update(buffer, 0, 4);
                    SBUtils.__Global.ReleaseArray(ref buffer);
                }
                else if (Obj is TElPDFBoolean)
                {
                    Context.Update(BooleanTag, 0, 1);
                    if ((Obj as TElPDFBoolean).Bool)
                        Context.Update(TrueValue, 0, 1);
                    else
                        Context.Update(FalseValue, 0, 1);
                }
                else if (Obj is TElPDFName)
                {
                    Context.Update(NameTag, 0, 1);
                    // A name hashes as its tag, a 4-byte length and then its bytes, so a name of 4
                    // bytes adds 1 + 4 + 4 = 9 bytes.
                    byte[] name = SBUtils.__Global.BytesOfString((Obj as TElPDFName).Name);
                    int nameLength = name != null ? name.Length : 0;
                    buffer = SBPDFUtils.__Global.IntToByteArray(nameLength, false);
                    Context.Update(buffer, 0, 4);
                    Context.Update(name, 0, nameLength);
                    SBUtils.__Global.ReleaseArray(ref buffer);
                    SBUtils.__Global.ReleaseArray(ref name);
                }
                else if (Obj is TElPDFString)
                {
                    TElPDFString str = Obj as TElPDFString;
                    // OrigStr is preferred, and Str is used only when OrigStr is empty.
                    byte[] raw = SBUtils.__Global.BytesOfString(str.OrigStr);
                    if ((raw != null ? raw.Length : 0) == 0)
                        raw = SBUtils.__Global.BytesOfString(str.Str);
                    byte[] data;
                    // TrimStrings drops tab, space, CR and LF bytes anywhere in the string, not
                    // just at its ends, so the bytes a, space, b hash as a, b.
                    if (TrimStrings)
                    {
                        int rawLength = raw != null ? raw.Length : 0;
                        data = SBUtils.__Global.EmptyArray();
                        SBUtils.__Global.SetLength(ref data, rawLength);
                        int count = 0;
                        for (int i = 0; i < rawLength; i++)
                        {
                            if (raw[i] != 9 && raw[i] != 32 && raw[i] != 13 && raw[i] != 10)
                            {
                                data[count] = raw[i];
                                count++;
                            }
                        }
                        SBUtils.__Global.SetLength(ref data, count);
                        SBUtils.__Global.ReleaseArray(ref raw);
                    }
                    else
                        data = raw;
                    int dataLength = data != null ? data.Length : 0;
                    buffer = SBPDFUtils.__Global.IntToByteArray(dataLength, false);
                    // A string with no bytes left, before or after trimming, contributes nothing,
                    // not even its type tag.
                    if (dataLength > 0)
                    {
                        Context.Update(StringTag, 0, 1);
                        Context.Update(buffer, 0, 4);
                        Context.Update(data, 0, dataLength);
                        SBUtils.__Global.ReleaseArray(ref data);
                    }
                    SBUtils.__Global.ReleaseArray(ref buffer);
                }
                else if (Obj is TElPDFDictionary)
                {
                    TElPDFDictionary dict = Obj as TElPDFDictionary;
                    byte[] hash;
                    // Two nested hashes are used. The inner one digests the sorted key and value
                    // pairs; the outer one digests the tag, the key count and the inner digest.
                    // The outer digest is what Context receives and what is cached.
                    TElHashFunction outer = new TElHashFunction(Context.Algorithm, (TElCPParameters)null, FCryptoProviderManager, (TElCustomCryptoProvider)null);
                    try
                    {
                        outer.Update(DictionaryTag, 0, 1);
                        // A dictionary already on the stack contributes its tag and the marker
                        // only.
                        if (Stack.IndexOf(Obj) >= 0)
                        {
                            outer.Update(RecursionMarker, 0, 4);
                        }
                        else
                        {
                            // The dictionary stays on the stack while its values are hashed, so
                            // any path back to it writes the marker.
                            Stack.Add(Obj);
                            TElHashFunction inner = new TElHashFunction(Context.Algorithm, (TElCPParameters)null, FCryptoProviderManager, (TElCustomCryptoProvider)null);
                            try
                            {
                                TElStringList keys = new TElStringList();
                                try
                                {
                                    int last = (int)(dict.Count - 1L);
                                    for (int i = 0; i <= last; i++)
                                        keys.AddObject(dict[i], dict[i]);
                                    if (keys.Count > 0)
                                        keys.Sort(new TBinaryStrCompare());
                                    int index = 1;
                                    // After sorting, equal keys are adjacent; only the first of
                                    // each run is kept, and the count hashed below is the count of
                                    // unique keys.
                                    while (index < keys.Count)
                                    {
                                        if (SBUtils.__Global.CompareStr(keys.get_Strings(index), keys.get_Strings(index - 1)) == 0)
                                            keys.RemoveAt(index);
                                        else
                                            index++;
                                    }
                                    buffer = SBPDFUtils.__Global.IntToByteArray(keys.Count, false);
                                    outer.Update(buffer, 0, 4);
                                    SBUtils.__Global.ReleaseArray(ref buffer);
                                    for (int i = 0; i < keys.Count; i++)
                                    {
                                        inner.Update(NameTag, 0, 1);
                                        byte[] key = SBUtils.__Global.BytesOfString(keys.get_Strings(i));
                                        int keyLength = key != null ? key.Length : 0;
                                        buffer = SBPDFUtils.__Global.IntToByteArray(keyLength, false);
                                        inner.Update(buffer, 0, 4);
                                        inner.Update(key, 0, keyLength);
                                        SBUtils.__Global.ReleaseArray(ref buffer);
                                        SBUtils.__Global.ReleaseArray(ref key);
                                        // Each value is hashed without trimming, whatever the
                                        // caller asked for.
                                        HashObject(inner, keys.get_Objects(i) as TElPDFObject, Stack, false);
                                    }
                                }
                                finally
                                {
                                    freed = keys;
                                    SBUtils.__Global.FreeAndNil(ref freed);
                                    keys = (TElStringList)freed;
                                }
                                // The inner digest is finished after the key list is freed, and
                                // then folded into the outer hash.
                                hash = inner.Finish();
                                outer.Update(hash, 0, hash != null ? hash.Length : 0);
                                SBUtils.__Global.ReleaseArray(ref hash);
                            }
                            finally
                            {
                                freed = inner;
                                SBUtils.__Global.FreeAndNil(ref freed);
                                inner = (TElHashFunction)freed;
                            }
                            // Popped before the caching step, so the stack again holds only
                            // ancestors.
                            Stack.Remove(Obj);
                        }
                        // This also runs in the recursion case, so a dictionary met again while it
                        // is still being hashed caches the marker-based digest. Later meetings
                        // inside the same walk reuse that digest, and the outer call stores its
                        // full digest in a new tag when it finishes.
                        hash = outer.Finish();
                        Context.Update(hash, 0, hash != null ? hash.Length : 0);
                        TElPDFObjectHash objectHash = new TElPDFObjectHash();
                        objectHash.SetHash(hash);
                        Obj.Tag = objectHash;
                        SBUtils.__Global.ReleaseArray(ref hash);
                        // Recorded so CalculateObjectHash can free the tag; an object cached twice
                        // is listed twice.
                        FHashedObjects.Add(Obj);
                    }
                    finally
                    {
                        freed = outer;
                        SBUtils.__Global.FreeAndNil(ref freed);
                        outer = (TElHashFunction)freed;
                    }
                }
                else if (Obj is TElPDFArray)
                {
                    TElPDFArray array = Obj as TElPDFArray;
                    byte[] hash;
                    TElHashFunction outer = new TElHashFunction(Context.Algorithm, (TElCPParameters)null, FCryptoProviderManager, (TElCustomCryptoProvider)null);
                    try
                    {
                        outer.Update(ArrayTag, 0, 1);
                        // Arrays follow the same stack rule as dictionaries but are never cached.
                        if (Stack.IndexOf(Obj) >= 0)
                        {
                            outer.Update(RecursionMarker, 0, 4);
                        }
                        else
                        {
                            // The count covers all elements, and they are hashed in order, so
                            // unlike dictionary keys the element order changes the digest.
                            buffer = SBPDFUtils.__Global.IntToByteArray((int)array.Count, false);
                            outer.Update(buffer, 0, 4);
                            SBUtils.__Global.ReleaseArray(ref buffer);
                            Stack.Add(Obj);
                            TElHashFunction inner = new TElHashFunction(Context.Algorithm, (TElCPParameters)null, FCryptoProviderManager, (TElCustomCryptoProvider)null);
                            try
                            {
                                int last = (int)(array.Count - 1L);
                                for (int i = 0; i <= last; i++)
                                    HashObject(inner, array[i], Stack, false);
                                hash = inner.Finish();
                                outer.Update(hash, 0, hash != null ? hash.Length : 0);
                                SBUtils.__Global.ReleaseArray(ref hash);
                            }
                            finally
                            {
                                freed = inner;
                                SBUtils.__Global.FreeAndNil(ref freed);
                                inner = (TElHashFunction)freed;
                            }
                            Stack.Remove(Obj);
                        }
                        hash = outer.Finish();
                        Context.Update(hash, 0, hash != null ? hash.Length : 0);
                        SBUtils.__Global.ReleaseArray(ref hash);
                    }
                    finally
                    {
                        freed = outer;
                        SBUtils.__Global.FreeAndNil(ref freed);
                        outer = (TElHashFunction)freed;
                    }
                }
                else if (Obj is TElPDFStream)
                {
                    TElPDFStream stream = Obj as TElPDFStream;
                    byte[] hash;
                    TElHashFunction outer = new TElHashFunction(Context.Algorithm, (TElCPParameters)null, FCryptoProviderManager, (TElCustomCryptoProvider)null);
                    try
                    {
                        outer.Update(StreamTag, 0, 1);
                        // A stream met again while it is on the stack writes only to its own outer
                        // hash, which is never finished, so it adds nothing to Context.
                        if (Stack.IndexOf(Obj) >= 0)
                        {
                            outer.Update(RecursionMarker, 0, 4);
                        }
                        else
                        {
                            Stack.Add(Obj);
                            TElHashFunction inner = new TElHashFunction(Context.Algorithm, (TElCPParameters)null, FCryptoProviderManager, (TElCustomCryptoProvider)null);
                            try
                            {
                                // Only four stream dictionary entries are covered, in a fixed
                                // order. found counts those present, from 0 to 4; absent ones add
                                // nothing.
                                int found = 0;
                                if (HashDictionaryElement(inner, stream.Dict, "F", Stack))
                                    found++;
                                if (HashDictionaryElement(inner, stream.Dict, "FFilter", Stack))
                                    found++;
                                if (HashDictionaryElement(inner, stream.Dict, "Filter", Stack))
                                    found++;
                                if (HashDictionaryElement(inner, stream.Dict, "Length", Stack))
                                    found++;
                                // The count goes into the outer hash ahead of the inner digest, so
                                // dictionaries with different sets of these entries cannot give
                                // the same input.
                                buffer = SBPDFUtils.__Global.IntToByteArray(found, false);
                                outer.Update(buffer, 0, 4);
                                SBUtils.__Global.ReleaseArray(ref buffer);
                                hash = inner.Finish();
                            }
                            finally
                            {
                                freed = inner;
                                SBUtils.__Global.FreeAndNil(ref freed);
                                inner = (TElHashFunction)freed;
                            }
                            outer.Update(hash, 0, hash != null ? hash.Length : 0);
                            SBUtils.__Global.ReleaseArray(ref hash);

                            // The length hashed is that of Stream, while the bytes hashed are
                            // OrigStream when it has any, so the two can differ.
                            byte[] content = stream.Stream;
                            buffer = SBPDFUtils.__Global.IntToByteArray(content != null ? content.Length : 0, false);
                            outer.Update(buffer, 0, buffer != null ? buffer.Length : 0);
                            SBUtils.__Global.ReleaseArray(ref buffer);

                            buffer = stream.OrigStream;
                            if ((buffer != null ? buffer.Length : 0) == 0)
                                buffer = stream.Stream;
                            outer.Update(buffer, 0, buffer != null ? buffer.Length : 0);
                            // Popped before Resources is hashed, so a Resources dictionary that
                            // leads back to this stream is not treated as recursion here.
                            Stack.Remove(Obj);
                            SBUtils.__Global.ReleaseArray(ref buffer);

                            hash = outer.Finish();
                            Context.Update(hash, 0, hash != null ? hash.Length : 0);
                            SBUtils.__Global.ReleaseArray(ref hash);
                            // The stream's Resources entry is hashed straight into Context after
                            // the stream digest, not inside it, and nothing is added when it is
                            // absent.
                            HashDictionaryEntry(Context, stream.Dict, "Resources", false, Stack, false, false);
                        }
                    }
                    finally
                    {
                        freed = outer;
                        SBUtils.__Global.FreeAndNil(ref freed);
                        outer = (TElHashFunction)freed;
                    }
                }
            }
            finally
            {
                SBUtils.__Global.ReleaseArray(ref buffer);
            }
        }

        /// <summary>
        /// Hashes the key tag, the key length, the key bytes and the value. Returns false and adds
        /// nothing when the key is missing. The length written is the key string's character count.
        /// </summary>
        internal bool HashDictionaryElement(TElHashFunction Ctx, TElPDFDictionary Dict, string Key, ArrayList Stack)
        {
            TElPDFObject item = Dict.GetItemByName(Key);
            if (item == null)
                return false;
            Ctx.Update(DictionaryKeyTag, 0, 1);
            byte[] buffer = SBPDFUtils.__Global.IntToByteArray(Key != null ? Key.Length : 0, false);
            Ctx.Update(buffer, 0, 4);
            SBUtils.__Global.ReleaseArray(ref buffer);
            byte[] keyBytes = SBUtils.__Global.BytesOfString(Key);
            Ctx.Update(keyBytes, 0, keyBytes != null ? keyBytes.Length : 0);
            SBUtils.__Global.ReleaseArray(ref keyBytes);
            // Dereferenced here as well as in HashObject, which changes nothing for an already
            // resolved value.
            if (item is TElPDFRef && (item as TElPDFRef).Obj != null)
                item = (item as TElPDFRef).Obj.Obj;
            HashObject(Ctx, item, Stack, false);
            return true;
        }

        /// <summary>
        /// Looks for Key in Dict and, when Inheritable is set, up the Parent chain. The first hit
        /// is followed one reference level and hashed without its key. A missing entry adds a
        /// single MissingEntryTag byte only when HashNullIfNotFound is set. Returns whether an
        /// entry was found.
        /// </summary>
        internal bool HashDictionaryEntry(TElHashFunction Ctx, TElPDFDictionary Dict, string Key, bool Inheritable, ArrayList Stack, bool HashNullIfNotFound = false, bool TrimStrings = false)
        {
            bool found = false;
            while (Dict != null)
            {
                TElPDFObject item = Dict.GetItemByName(Key);
                if (item != null)
                {
                    if (item is TElPDFRef && (item as TElPDFRef).Obj != null)
                        item = (item as TElPDFRef).Obj.Obj;
                    // The first dictionary that has the key wins, so a page's own value hides any
                    // inherited one.
                    found = true;
                    HashObject(Ctx, item, Stack, TrimStrings);
                    break;
                }
                if (!Inheritable)
                    break;
                // A Parent that is missing or not a dictionary ends the walk with Dict set to
                // null.
                item = Dict.GetItemByName("Parent");
                if (item is TElPDFRef && (item as TElPDFRef).Obj != null)
                    item = (item as TElPDFRef).Obj.Obj;
                Dict = item as TElPDFDictionary;
            }
            if (!found && HashNullIfNotFound)
                Ctx.Update(MissingEntryTag, 0, 1);
            return found;
        }

        /// <summary>
        /// Builds one digest per form field from a fixed sequence of own or inherited entries and
        /// appends it to Context. A missing DV is hashed as a null object, and the flag values are
        /// normalised so that some bits do not affect the result.
        /// </summary>
        internal void HashFormField(TElHashFunction Context, TElPDFDictionary Field, ArrayList Stack)
        {
            byte[] hash = null;
            try
            {
                TElHashFunction fieldHash = new TElHashFunction(Context.Algorithm, (TElCPParameters)null, FCryptoProviderManager, (TElCustomCryptoProvider)null);
                try
                {
                    // T is hashed only when it is a string and FT only when it is a name, so other
                    // kinds, or absent entries, add nothing for those slots.
                    TElPDFObject item = GetInheritedItem(Field, "T");
                    if (item is TElPDFString)
                        HashObject(fieldHash, item, Stack, false);

                    item = GetInheritedItem(Field, "FT");
                    if (item is TElPDFName)
                        HashObject(fieldHash, item, Stack, false);

                    // DV is always hashed, as a null object when absent, so its slot is always
                    // present.
                    item = GetInheritedItem(Field, "DV");
                    if (item == null)
                        item = new TElPDFNull(FDocument.FPDFFile);
                    HashObject(fieldHash, item, Stack, false);

                    // V, or AS when there is no V, is considered only for fields without a Lock
                    // entry. It is hashed only when V is a dictionary whose P is 1; P defaults to
                    // 2, so a missing P skips it.
                    item = Field.GetItemByName("Lock");
                    if (item == null)
                    {
                        item = GetInheritedItem(Field, "V");
                        // Unlike in HashObject, a reference with no loaded target becomes null
                        // here and falls through to AS and then to a null object.
                        if (item is TElPDFRef)
                            item = (item as TElPDFRef).Obj != null ? (item as TElPDFRef).Obj.Obj : null;
                        if (item == null)
                        {
                            item = GetInheritedItem(Field, "AS");
                            if (item is TElPDFRef)
                                item = (item as TElPDFRef).Obj != null ? (item as TElPDFRef).Obj.Obj : null;
                        }
                        if (item == null)
                            item = new TElPDFNull(FDocument.FPDFFile);
                        TElPDFDictionary value = SBPDFCore.__Global.GetDictionaryObjectFromDictionary(Field, "V", false);
                        if (value != null && SBPDFCore.__Global.GetIntObjectFromDictionary(value, "P", 2, false) == 1)
                            HashObject(fieldHash, item, Stack, false);
                    }

                    // A field action is inherited like the other entries and hashed through
                    // HashAction only when it resolves to a dictionary.
                    item = GetInheritedItem(Field, "A");
                    if (item is TElPDFRef && (item as TElPDFRef).Obj != null)
                        item = (item as TElPDFRef).Obj.Obj;
                    if (item is TElPDFDictionary)
                        HashAction(fieldHash, item as TElPDFDictionary, Stack);

                    item = GetInheritedItem(Field, "Ff");
                    if (!(item is TElPDFReal))
                    {
                        item = new TElPDFReal(FDocument.FPDFFile);
                        (item as TElPDFReal).IntValue = 0L;
                    }
                    else
                    {
                        // Bit 0 of Ff is cleared before hashing, so flags 3 hash as 2. A missing
                        // or non-number Ff hashes as 0.
                        long fieldFlags = (item as TElPDFReal).IntValue & 4294967294L;
                        item = new TElPDFReal(FDocument.FPDFFile);
                        (item as TElPDFReal).IntValue = fieldFlags;
                    }
                    HashObject(fieldHash, item, Stack, false);

                    item = Field.GetItemByName("F");
                    if (!(item is TElPDFReal))
                    {
                        item = new TElPDFReal(FDocument.FPDFFile);
                        (item as TElPDFReal).IntValue = 0L;
                    }
                    else
                    {
                        // Only the low seven bits of F are kept, so 132 hashes as 4. F is read
                        // from the field itself, not inherited.
                        long annotFlags = (item as TElPDFReal).IntValue & 127L;
                        item = new TElPDFReal(FDocument.FPDFFile);
                        (item as TElPDFReal).IntValue = annotFlags;
                    }
                    HashObject(fieldHash, item, Stack, false);

                    // Lock is taken from the field itself and hashed only when it resolves to a
                    // dictionary.
                    item = Field.GetItemByName("Lock");
                    if (item is TElPDFRef && (item as TElPDFRef).Obj != null)
                        item = (item as TElPDFRef).Obj.Obj;
                    if (item is TElPDFDictionary)
                        HashObject(fieldHash, item, Stack, false);

                    hash = fieldHash.Finish();
                }
                finally
                {
                    object freed = fieldHash;
                    SBUtils.__Global.FreeAndNil(ref freed);
                    fieldHash = (TElHashFunction)freed;
                }
                // Only the finished field digest reaches Context, so each field adds one
                // digest-sized chunk.
                Context.Update(hash);
            }
            finally
            {
                SBUtils.__Global.ReleaseArray(ref hash);
            }
        }

        /// <summary>
        /// Digests the annotation's T, F, A, AA, Dest, QuadPoints, Inklist, Name, FS, Sound and AP
        /// entries in that order and appends the digest to Context. The annotation stays on the
        /// stack meanwhile, so entries that lead back to it hit the recursion marker.
        /// </summary>
        internal void HashAnnotation(TElHashFunction Context, TElPDFDictionary Annot, ArrayList Stack)
        {
            // These bytes are hashed in place of an absent F entry, so that slot is never empty.
            byte[] defaultFlags = SBUtils.__Global.BytesOfString("\u0001\0\0\0\0");
            try
            {
                Stack.Add(Annot);
                TElHashFunction annotHash = new TElHashFunction(Context.Algorithm, (TElCPParameters)null, FCryptoProviderManager, (TElCustomCryptoProvider)null);
                try
                {
                    HashDictionaryEntry(annotHash, Annot, "T", false, Stack, false, false);
                    if (!HashDictionaryEntry(annotHash, Annot, "F", false, Stack, false, false))
                        annotHash.Update(defaultFlags);

                    TElPDFObject action = Annot.GetItemByName("A");
                    if (action is TElPDFRef && (action as TElPDFRef).Obj != null)
                        action = (action as TElPDFRef).Obj.Obj;
                    if (action is TElPDFDictionary)
                        HashAction(annotHash, action as TElPDFDictionary, Stack);

                    // AA goes through HashAction like A, so only the action keys listed there are
                    // taken from it.
                    action = Annot.GetItemByName("AA");
                    if (action is TElPDFRef && (action as TElPDFRef).Obj != null)
                        action = (action as TElPDFRef).Obj.Obj;
                    if (action is TElPDFDictionary)
                        HashAction(annotHash, action as TElPDFDictionary, Stack);

                    // The remaining entries add nothing when absent, so the digest only covers
                    // what is present.
                    HashDictionaryEntry(annotHash, Annot, "Dest", false, Stack, false, false);
                    HashDictionaryEntry(annotHash, Annot, "QuadPoints", false, Stack, false, false);
                    HashDictionaryEntry(annotHash, Annot, "Inklist", false, Stack, false, false);
                    HashDictionaryEntry(annotHash, Annot, "Name", false, Stack, false, false);
                    HashDictionaryEntry(annotHash, Annot, "FS", false, Stack, false, false);
                    HashDictionaryEntry(annotHash, Annot, "Sound", false, Stack, false, false);
                    HashDictionaryEntry(annotHash, Annot, "AP", false, Stack, false, false);
                    byte[] hash = annotHash.Finish();
                    Context.Update(hash, 0, hash != null ? hash.Length : 0);
                    SBUtils.__Global.ReleaseArray(ref hash);
                }
                finally
                {
                    object freed = annotHash;
                    SBUtils.__Global.FreeAndNil(ref freed);
                    annotHash = (TElHashFunction)freed;
                }
                Stack.Remove(Annot);
            }
            finally
            {
                SBUtils.__Global.ReleaseArray(ref defaultFlags);
            }
        }

        /// <summary>
        /// Digests sixteen action keys in a fixed order, skipping absent ones, and appends the
        /// digest to Context. Entries other than these keys do not affect the result.
        /// </summary>
        internal void HashAction(TElHashFunction Context, TElPDFDictionary Action, ArrayList Stack)
        {
            TElHashFunction actionHash = new TElHashFunction(Context.Algorithm, (TElCPParameters)null, FCryptoProviderManager, (TElCustomCryptoProvider)null);
            try
            {
                HashDictionaryEntry(actionHash, Action, "S", false, Stack, false, false);
                HashDictionaryEntry(actionHash, Action, "D", false, Stack, false, false);
                HashDictionaryEntry(actionHash, Action, "F", false, Stack, false, false);
                HashDictionaryEntry(actionHash, Action, "NewWindow", false, Stack, false, false);
                HashDictionaryEntry(actionHash, Action, "O", false, Stack, false, false);
                HashDictionaryEntry(actionHash, Action, "P", false, Stack, false, false);
                HashDictionaryEntry(actionHash, Action, "B", false, Stack, false, false);
                HashDictionaryEntry(actionHash, Action, "Base", false, Stack, false, false);
                HashDictionaryEntry(actionHash, Action, "Sound", false, Stack, false, false);
                HashDictionaryEntry(actionHash, Action, "Vol", false, Stack, false, false);
                HashDictionaryEntry(actionHash, Action, "Annot", false, Stack, false, false);
                HashDictionaryEntry(actionHash, Action, "T", false, Stack, false, false);
                HashDictionaryEntry(actionHash, Action, "H", false, Stack, false, false);
                HashDictionaryEntry(actionHash, Action, "N", false, Stack, false, false);
                HashDictionaryEntry(actionHash, Action, "JS", false, Stack, false, false);
                HashDictionaryEntry(actionHash, Action, "URI", false, Stack, false, false);
                byte[] hash = actionHash.Finish();
                Context.Update(hash, 0, hash != null ? hash.Length : 0);
                SBUtils.__Global.ReleaseArray(ref hash);
            }
            finally
            {
                object freed = actionHash;
                SBUtils.__Global.FreeAndNil(ref freed);
                actionHash = (TElHashFunction)freed;
            }
        }

        /// <summary>
        /// Hashes the form fields named in the reference entry, in the entry's order, and then a
        /// digest of empty input. Root and AcroForm must both be loaded references to dictionaries
        /// and Fields must be an array; otherwise the result is null.
        /// </summary>
        internal byte[] HashSignatureFields(int Alg, TElPDFSignature Signature, TElPDFSigRefEntry Entry, ArrayList Stack)
        {
            byte[] result = null;
            object freed;
            TElHashFunction fieldsHash = new TElHashFunction(Alg, (TElCPParameters)null, FCryptoProviderManager, (TElCustomCryptoProvider)null);
            try
            {
                TElPDFObject item = FDocument.FPDFFile.Trailer.GetItemByName("Root");
                if (item is TElPDFRef && (item as TElPDFRef).Obj != null && (item as TElPDFRef).Obj.Obj is TElPDFDictionary)
                {
                    item = ((item as TElPDFRef).Obj.Obj as TElPDFDictionary).GetItemByName("AcroForm");
                    if (item is TElPDFRef && (item as TElPDFRef).Obj != null && (item as TElPDFRef).Obj.Obj is TElPDFDictionary)
                    {
                        // Fields can be direct or a reference to an array; both forms are handled.
                        item = ((item as TElPDFRef).Obj.Obj as TElPDFDictionary).GetItemByName("Fields");
                        if (item is TElPDFRef && (item as TElPDFRef).Obj != null && (item as TElPDFRef).Obj.Obj is TElPDFArray)
                            item = (item as TElPDFRef).Obj.Obj;
                        if (item is TElPDFArray)
                        {
                            TElPDFArray fields = item as TElPDFArray;
                            // Every listed name is matched against every top-level entry of
                            // Fields. A name that matches several fields hashes each of them, a
                            // name listed twice is hashed twice, and kids below the top level are
                            // not searched.
                            for (int s = 0; s < Entry.FFields.Count; s++)
                            {
                                int last = (int)(fields.Count - 1L);
                                for (int t = 0; t <= last; t++)
                                {
                                    TElPDFObject fieldRef = fields[t];
                                    // Only loaded references to dictionaries are considered;
                                    // direct dictionaries in Fields are skipped.
                                    if (fieldRef is TElPDFRef && (fieldRef as TElPDFRef).Obj != null && (fieldRef as TElPDFRef).Obj.Obj is TElPDFDictionary)
                                    {
                                        TElPDFDictionary field = (fieldRef as TElPDFRef).Obj.Obj as TElPDFDictionary;
                                        string name = SBStrUtils.__Global.EmptyString;
                                        TElPDFObject title = field.GetItemByName("T");
                                        if (title is TElPDFString)
                                        {
                                            // Matching uses OrigStr, falling back to Str, the same
                                            // preference HashObject uses for strings.
                                            name = (title as TElPDFString).OrigStr;
                                            if ((name != null ? name.Length : 0) == 0)
                                                name = (title as TElPDFString).Str;
                                        }
                                        if (SBUtils.__Global.CompareStr(name, Entry.FFields.get_Strings(s)) == 0)
                                            HashFormField(fieldsHash, field, Stack);
                                        SBUtils.__Global.ReleaseString(ref name);
                                    }
                                }
                            }
                            byte[] emptyDigest;
                            // The digest of empty input closes the field list, the same separator
                            // HashDocument uses.
                            TElHashFunction emptyHash = new TElHashFunction(fieldsHash.Algorithm, (TElCPParameters)null, FCryptoProviderManager, (TElCustomCryptoProvider)null);
                            try
                            {
                                emptyDigest = emptyHash.Finish();
                            }
                            finally
                            {
                                freed = emptyHash;
                                SBUtils.__Global.FreeAndNil(ref freed);
                                emptyHash = (TElHashFunction)freed;
                            }
                            fieldsHash.Update(emptyDigest);
                            SBUtils.__Global.ReleaseArray(ref emptyDigest);
                            result = fieldsHash.Finish();
                        }
                    }
                }
            }
            finally
            {
                freed = fieldsHash;
                SBUtils.__Global.FreeAndNil(ref freed);
                fieldsHash = (TElHashFunction)freed;
            }
            return result;
        }

        /// <summary>
        /// True only when Key is missing from Dict itself and present in some ancestor reached
        /// through Parent. The walk stops at the first Parent that is not a dictionary.
        /// </summary>
        internal bool IsInheritedDictionaryEntry(TElPDFDictionary Dict, string Key)
        {
            bool result = false;
            if (Dict.GetItemByName(Key) == null)
            {
                TElPDFObject parent = Dict.GetItemByName("Parent");
                while (parent != null)
                {
                    if (parent is TElPDFRef && (parent as TElPDFRef).Obj != null)
                        parent = (parent as TElPDFRef).Obj.Obj;
                    if (!(parent is TElPDFDictionary))
                        break;
                    if ((parent as TElPDFDictionary).GetItemByName(Key) != null)
                    {
                        result = true;
                        break;
                    }
                    parent = (parent as TElPDFDictionary).GetItemByName("Parent");
                }
            }
            return result;
        }

        /// <summary>
        /// Appends as many zero bytes as the algorithm's digest has; a 256-bit digest gives 32
        /// bytes.
        /// </summary>
        internal void HashZeroDigest(TElHashFunction Context)
        {
            byte[] zeros = null;
            int bits = TElHashFunction.GetDigestSizeBits(Context.Algorithm, FCryptoProviderManager, (TElCustomCryptoProvider)null);
            SBUtils.__Global.SetLength(ref zeros, bits >> 3);
            try
            {
                int length = zeros != null ? zeros.Length : 0;
                SBUtils.__Global.FillChar(zeros, length, (byte)0, 0);
                Context.Update(zeros, 0, length);
            }
            finally
            {
                SBUtils.__Global.ReleaseArray(ref zeros);
            }
        }

        /// <summary>
        /// Digests a page's MediaBox, CropBox, Resources, Contents, Rotate and AA entries, caches
        /// the digest in the page's Tag and appends it to Context. HashPages calls it directly, so
        /// there a page is hashed again and its tag replaced even when it is already cached.
        /// </summary>
        internal void HashPage(TElHashFunction Context, TElPDFDictionary Page, ArrayList Stack)
        {
            // The page is on the stack while its entries are hashed, so a path back to the page
            // writes the recursion marker.
            Stack.Add(Page);
            TElHashFunction pageHash = new TElHashFunction(Context.Algorithm, (TElCPParameters)null, FCryptoProviderManager, (TElCustomCryptoProvider)null);
            try
            {
                // MediaBox and CropBox are inheritable; when no CropBox is found, MediaBox is
                // hashed a second time in its place.
                HashDictionaryEntry(pageHash, Page, "MediaBox", true, Stack, false, false);
                if (!HashDictionaryEntry(pageHash, Page, "CropBox", true, Stack, false, false))
                    HashDictionaryEntry(pageHash, Page, "MediaBox", true, Stack, false, false);
                // Inherited Resources are hashed as a zero digest rather than by content. Own
                // Resources are hashed, or the missing marker is written when there are none.
                if (IsInheritedDictionaryEntry(Page, "Resources"))
                    HashZeroDigest(pageHash);
                else
                    HashDictionaryEntry(pageHash, Page, "Resources", true, Stack, true, false);
                // Contents and AA are looked up on the page only. Contents and Rotate write the
                // missing marker when absent.
                HashDictionaryEntry(pageHash, Page, "Contents", false, Stack, true, false);
                HashDictionaryEntry(pageHash, Page, "Rotate", true, Stack, true, false);
                HashDictionaryEntry(pageHash, Page, "AA", false, Stack, false, false);
                byte[] hash = pageHash.Finish();
                Context.Update(hash, 0, hash != null ? hash.Length : 0);
                // The cached digest lets HashObject reuse it when the same page is met again
                // inside this hashing call.
                Page.Tag = new TElPDFObjectHash();
                (Page.Tag as TElPDFObjectHash).SetHash(hash);
                FHashedObjects.Add(Page);
                SBUtils.__Global.ReleaseArray(ref hash);
            }
            finally
            {
                object freed = pageHash;
                SBUtils.__Global.FreeAndNil(ref freed);
                pageHash = (TElHashFunction)freed;
            }
            Stack.Remove(Page);
        }

        /// <summary>
        /// Collects the page's annotations, sorts them with TAnnotSortFunc and hashes them one by
        /// one: widgets as form fields, and others only when FHashAnnots is set. A page without
        /// Annots adds nothing. Annots that is not an array, or that holds a non-dictionary,
        /// throws.
        /// </summary>
        internal void HashPageAnnots(TElHashFunction Context, TElPDFDictionary Page, ArrayList Stack)
        {
            TElPDFObject annots = Page.GetItemByName("Annots");
            if (annots is TElPDFRef && (annots as TElPDFRef).Obj != null)
                annots = (annots as TElPDFRef).Obj.Obj;
            if (annots == null)
                return;
            if (!(annots is TElPDFArray))
                throw new EElPDFSecurityHandlerError(720978, "Invalid document ({0})", "Invalid annotation");
            ArrayList list = new ArrayList();
            try
            {
                int last = (int)((annots as TElPDFArray).Count - 1L);
                for (int i = 0; i <= last; i++)
                {
                    TElPDFObject annot = (annots as TElPDFArray)[i];
                    if (annot is TElPDFRef && (annot as TElPDFRef).Obj != null)
                        annot = (annot as TElPDFRef).Obj.Obj;
                    if (!(annot is TElPDFDictionary))
                        throw new EElPDFSecurityHandlerError(720978, "Invalid document ({0})", "Invalid annotation");
                    list.Add(annot);
                }
                TAnnotSortFunc sorter = new TAnnotSortFunc();
                // The annotations are sorted before hashing, so the hash follows TAnnotSortFunc's
                // order, not the order in Annots.
                if (list.Count > 1)
                    list.Sort(sorter);
                for (int i = 0; i < list.Count; i++)
                {
                    TElPDFDictionary annot = list[i] as TElPDFDictionary;
                    string subtype = SBPDFCore.__Global.GetNameObjectFromDictionary(annot, "Subtype", "", false);
                    try
                    {
                        // Widget annotations are always hashed as form fields, whatever
                        // FHashAnnots says.
                        if (SBUtils.__Global.CompareStr(subtype, "Widget") == 0)
                            HashFormField(Context, annot, Stack);
                        else if (FHashAnnots)
                            HashAnnotation(Context, annot, Stack);
                    }
                    finally
                    {
                        SBUtils.__Global.ReleaseString(ref subtype);
                    }
                }
            }
            finally
            {
                object freed = list;
                SBUtils.__Global.FreeAndNil(ref freed);
                list = (ArrayList)freed;
            }
        }

        /// <summary>
        /// Flattens the page tree under the catalog's Pages entry into page order, then hashes each
        /// page followed by its annotations. A missing catalog, or a Pages entry that is not a
        /// dictionary, adds nothing.
        /// </summary>
        internal void HashPages(TElHashFunction Context, ArrayList Stack)
        {
            ArrayList pages = new ArrayList();
            try
            {
                TElPDFDictionary catalog = FDocument.GetDocumentCatalog();
                if (catalog != null)
                {
                    TElPDFObject root = catalog.GetItemByName("Pages");
                    // The Pages entry may be a reference or a direct dictionary.
                    if (root is TElPDFRef)
                        root = (root as TElPDFRef).Obj.Obj;
                    if (root is TElPDFDictionary)
                        BuildPageList(root as TElPDFDictionary, pages);
                    for (int i = 0; i < pages.Count; i++)
                    {
                        // Each page digest is followed directly by its annotation digests.
                        HashPage(Context, pages[i] as TElPDFDictionary, Stack);
                        HashPageAnnots(Context, pages[i] as TElPDFDictionary, Stack);
                    }
                }
            }
            finally
            {
                object freed = pages;
                SBUtils.__Global.FreeAndNil(ref freed);
                pages = (ArrayList)freed;
            }
        }

        /// <summary>
        /// Builds the document digest from five parts in a fixed order. First comes a digest of the
        /// catalog's AA and Legal entries plus a fixed marker, then a digest of the info
        /// dictionary's Title, Author, Keywords and Subject with whitespace trimmed. Pages and
        /// embedded files follow, each group separated by the digest of empty input.
        /// </summary>
        internal byte[] HashDocument(int Alg, ArrayList Stack)
        {
            byte[] docMDPMarker = SBUtils.__Global.BytesOfString("\u0004\0\0\0\u0006DocMDP");
            object freed;
            TElHashFunction documentHash = new TElHashFunction(Alg, (TElCPParameters)null, FCryptoProviderManager, (TElCustomCryptoProvider)null);
            try
            {
                byte[] digest;
                TElHashFunction partHash = new TElHashFunction(documentHash.Algorithm, (TElCPParameters)null, FCryptoProviderManager, (TElCustomCryptoProvider)null);
                try
                {
                    TElPDFDictionary catalog = FDocument.GetDocumentCatalog();
                    HashDictionaryEntry(partHash, catalog, "AA", false, Stack, false, false);
                    HashDictionaryEntry(partHash, catalog, "Legal", false, Stack, false, false);
                    // The fixed marker bytes follow the two catalog entries, so this part is never
                    // the digest of empty input, even when both entries are absent.
                    partHash.Update(docMDPMarker);
                    digest = partHash.Finish();
                    documentHash.Update(digest);
                    SBUtils.__Global.ReleaseArray(ref digest);
                }
                finally
                {
                    freed = partHash;
                    SBUtils.__Global.FreeAndNil(ref freed);
                    partHash = (TElHashFunction)freed;
                }

                partHash = new TElHashFunction(documentHash.Algorithm, (TElCPParameters)null, FCryptoProviderManager, (TElCustomCryptoProvider)null);
                try
                {
                    TElPDFDictionary info = FDocument.GetDocumentInfoDictionary();
                    // Without an info dictionary this part is the digest of empty input.
                    if (info != null)
                    {
                        // The true last argument trims whitespace from these strings, so spacing
                        // changes in them do not alter the hash.
                        HashDictionaryEntry(partHash, info, "Title", false, Stack, false, true);
                        HashDictionaryEntry(partHash, info, "Author", false, Stack, false, true);
                        HashDictionaryEntry(partHash, info, "Keywords", false, Stack, false, true);
                        HashDictionaryEntry(partHash, info, "Subject", false, Stack, false, true);
                    }
                    digest = partHash.Finish();
                    documentHash.Update(digest);
                    SBUtils.__Global.ReleaseArray(ref digest);
                }
                finally
                {
                    freed = partHash;
                    SBUtils.__Global.FreeAndNil(ref freed);
                    partHash = (TElHashFunction)freed;
                }

                byte[] emptyDigest;
                partHash = new TElHashFunction(documentHash.Algorithm, (TElCPParameters)null, FCryptoProviderManager, (TElCustomCryptoProvider)null);
                try
                {
                    // The digest of zero bytes, used three times below as a separator.
                    emptyDigest = partHash.Finish();
                }
                finally
                {
                    freed = partHash;
                    SBUtils.__Global.FreeAndNil(ref freed);
                    partHash = (TElHashFunction)freed;
                }
                documentHash.Update(emptyDigest);
                HashPages(documentHash, Stack);
                documentHash.Update(emptyDigest);
                HashEmbeddedFiles(documentHash, Stack);
                documentHash.Update(emptyDigest);
                // Pages and embedded files are hashed straight into the document hash, with no
                // per-part digest.
                return documentHash.Finish();
            }
            finally
            {
                freed = documentHash;
                SBUtils.__Global.FreeAndNil(ref freed);
                documentHash = (TElHashFunction)freed;
            }
        }

        /// <summary>
        /// Turns the page tree under Dict into a flat list of leaf dictionaries in List. Example: a
        /// root with kids P1, a node N and P4, where N has kids P2 and P3, gives P1, P2, P3, P4.
        /// </summary>
        internal void BuildPageList(TElPDFDictionary Dict, ArrayList List)
        {
            // Dict is appended to whatever List already holds, and entries that were already there
            // are scanned as well.
            List.Add(Dict);
            bool expanded;
            ArrayList expandedNodes = new ArrayList();
            // Each pass replaces the first Pages node with its kids in place and then restarts.
            // The loop ends when no Pages node is left, so document page order is kept. A Pages
            // node met again after its expansion, such as one pointing to itself, is dropped
            // without adding its kids again.
            do
            {
                expanded = false;
                for (int i = 0; i < List.Count; i++)
                {
                    TElPDFDictionary node = List[i] as TElPDFDictionary;
                    if (SBUtils.__Global.CompareStr(SBPDFCore.__Global.GetNameObjectFromDictionary(node, "Type", "", false), "Pages") == 0)
                    {
                        TElPDFObject kids = node.GetItemByName("Kids");
                        if (kids is TElPDFRef && (kids as TElPDFRef).Obj != null)
                            kids = (kids as TElPDFRef).Obj.Obj;
                        // A Pages node without a Kids array is also removed without adding
                        // anything.
                        if (kids is TElPDFArray && expandedNodes.IndexOf(node) < 0)
                        {
                            expandedNodes.Add(node);
                            int insertAt = i + 1;
                            int last = (int)((kids as TElPDFArray).Count - 1L);
                            for (int k = 0; k <= last; k++)
                            {
                                TElPDFObject kid = (kids as TElPDFArray)[k];
                                if (kid is TElPDFRef)
                                {
                                    // References add their target and direct dictionaries are
                                    // added as they are; any other kind of kid is skipped.
                                    List.Insert(insertAt, (kid as TElPDFRef).Obj.Obj);
                                    insertAt++;
                                }
                                else if (kid is TElPDFDictionary)
                                {
                                    List.Insert(insertAt, kid);
                                    insertAt++;
                                }
                            }
                        }
                        List.RemoveAt(i);
                        expanded = true;
                        break;
                    }
                }
            }
            while (expanded);
        }

        /// <summary>
        /// Clears List and fills it with Dict and every dictionary below it through Kids, in
        /// depth-first preorder: each node comes before its kids, and kids keep their order.
        /// Example: a root with kids A and B, where A has kid C, gives root, A, C, B.
        /// </summary>
        internal void ExpandNameTree(TElPDFDictionary Dict, ArrayList List)
        {
            ArrayList pending = new ArrayList();
            try
            {
                pending.Add(Dict);
                // List is cleared but Dict is not added to it until the loop below reaches it.
                List.Clear();
                while (pending.Count > 0)
                {
                    TElPDFObject kids = (pending[0] as TElPDFDictionary).GetItemByName("Kids");
                    if (kids is TElPDFRef && (kids as TElPDFRef).Obj != null)
                        kids = (kids as TElPDFRef).Obj.Obj;
                    if (kids is TElPDFArray)
                    {
                        int last = (int)((kids as TElPDFArray).Count - 1L);
                        for (int i = 0; i <= last; i++)
                        {
                            TElPDFObject kid = (kids as TElPDFArray)[i];
                            if (kid is TElPDFRef && (kid as TElPDFRef).Obj != null)
                                kid = (kid as TElPDFRef).Obj.Obj;
                            // Kids are inserted right after the current node, ahead of its later
                            // siblings still pending, which gives the preorder.
                            if (kid is TElPDFDictionary)
                                pending.Insert(i + 1, kid);
                        }
                    }
                    // Intermediate nodes are emitted as well as leaves, so callers see every node
                    // of the tree.
                    List.Add(pending[0]);
                    pending.RemoveAt(0);
                }
            }
            finally
            {
                object freed = pending;
                SBUtils.__Global.FreeAndNil(ref freed);
                pending = (ArrayList)freed;
            }
        }

        /// <summary>
        /// Applies only while the stream algorithm is the RC4 id, and then only 40 and 128 are
        /// accepted. For any other algorithm the value is ignored, so set the algorithm before the
        /// key size.
        /// </summary>
        internal void SetStreamEncryptionKeyBits(int Value)
        {
            if (StreamEncryptionAlgorithm == RC4Algorithm)
            {
                if (Value == 128 || Value == 40)
                    FStreamEncryptionKeyBits = Value;
                else
                    throw new EElPDFSecurityHandlerError(721190, "Invalid key size");
            }
        }

        /// <summary>
        /// Same rule as SetStreamEncryptionKeyBits, checked against the string algorithm.
        /// </summary>
        internal void SetStringEncryptionKeyBits(int Value)
        {
            if (StringEncryptionAlgorithm == RC4Algorithm)
            {
                if (Value == 128 || Value == 40)
                    FStringEncryptionKeyBits = Value;
                else
                    throw new EElPDFSecurityHandlerError(721190, "Invalid key size");
            }
        }

        /// <summary>
        /// Reads V (default 0), Filter (default empty) and Length (default 40), then passes the
        /// dictionary to CollectEncryptedObjects and adds what it returns to FIgnoredObjects. Any
        /// failure is either rethrown as is or replaced with an invalid security handler
        /// information error, as DefaultExceptionHandler decides.
        /// </summary>
        protected internal void LoadBaseEncryptionProps(TElPDFDictionary Dict)
        {
            try
            {
                FFilterV = SBPDFCore.__Global.GetIntObjectFromDictionary(Dict, "V", 0, false);
                FCustomName = SBPDFCore.__Global.GetNameObjectFromDictionary(Dict, "Filter", "", false);
                FFilterLength = SBPDFCore.__Global.GetIntObjectFromDictionary(Dict, "Length", 40, false);
                ArrayList pending = new ArrayList();
                ArrayList found = new ArrayList();
                try
                {
                    pending.Add(Dict);
                    CollectEncryptedObjects(pending, found);
                    for (int i = 0; i < found.Count; i++)
                        FIgnoredObjects.Add(found[i]);
                }
                finally
                {
                    object freed = pending;
                    SBUtils.__Global.FreeAndNil(ref freed);
                    pending = (ArrayList)freed;
                    freed = found;
                    SBUtils.__Global.FreeAndNil(ref freed);
                    found = (ArrayList)freed;
                }
            }
            catch (Exception ex)
            {
                if (SBUtils.__Global.DefaultExceptionHandler(ex))
                    throw;
                throw new EElPDFSecurityHandlerError(721187, "Invalid security handler information");
            }
        }

        /// <summary>
        /// Reads the signature dictionary's entries through the getters. Apart from SubFilter and
        /// Cert the results are discarded, so the calls serve only for whatever checks the getters
        /// make. The last argument is true for Filter and Contents, for ByteRange when
        /// SignatureType is 1, and for a Cert array only when SubFilter is adbe.x509.rsa_sha1 and
        /// no Cert string was found.
        /// </summary>
        protected internal void LoadBaseSignatureProps(TElPDFDictionary Dict, short SignatureType)
        {
            string subFilter = null;
            byte[] cert = null;
            try
            {
                SBPDFCore.__Global.GetNameObjectFromDictionary(Dict, "Type", "Sig", false);
                SBPDFCore.__Global.GetNameObjectFromDictionary(Dict, "Filter", "", true);
                subFilter = SBPDFCore.__Global.GetNameObjectFromDictionary(Dict, "SubFilter", "", false);
                SBPDFCore.__Global.GetStringObjectFromDictionary(Dict, "Contents", true);
                bool certRequired = subFilter == "adbe.x509.rsa_sha1";
                cert = SBPDFCore.__Global.GetStringObjectFromDictionary(Dict, "Cert", false);
                // The Cert array is looked up only when Cert did not yield a non-empty string.
                if ((cert != null ? cert.Length : 0) == 0)
                    SBPDFCore.__Global.GetArrayObjectFromDictionary(Dict, "Cert", certRequired);
                if (SignatureType == 1)
                    SBPDFCore.__Global.GetArrayObjectFromDictionary(Dict, "ByteRange", true);
                SBPDFCore.__Global.GetArrayObjectFromDictionary(Dict, "Changes", false);
                SBPDFCore.__Global.GetStringObjectFromDictionary(Dict, "Name", false);
                SBPDFCore.__Global.GetStringObjectFromDictionary(Dict, "Location", false);
                SBPDFCore.__Global.GetStringObjectFromDictionary(Dict, "Reason", false);
                SBPDFCore.__Global.GetStringObjectFromDictionary(Dict, "ContactInfo", false);
                SBPDFCore.__Global.GetIntObjectFromDictionary(Dict, "R", 0, false);
                SBPDFCore.__Global.GetIntObjectFromDictionary(Dict, "V", 0, false);
                SBPDFCore.__Global.GetDictionaryObjectFromDictionary(Dict, "Prop_Build", false);
                SBPDFCore.__Global.GetIntObjectFromDictionary(Dict, "Prop_AuthTime", 0, false);
                SBPDFCore.__Global.GetNameObjectFromDictionary(Dict, "Prop_AuthType", "", false);
            }
            finally
            {
                SBUtils.__Global.ReleaseString(ref subFilter);
                SBUtils.__Global.ReleaseArray(ref cert);
            }
        }

        /// <summary>
        /// Reads the crypt filter dictionaries named by the two handler names from Dict, turns
        /// their CFM names into methods and then into algorithm ids. A missing filter gives emNone
        /// and the unknown algorithm id.
        /// </summary>
        protected internal void LoadBaseCipherInfo(TElPDFDictionary Dict, string StreamEncHandlerName, string StringEncHandlerName)
        {
            try
            {
                TElPDFDictionary filter = SBPDFCore.__Global.GetDictionaryObjectFromDictionary(Dict, StreamEncHandlerName, false);
                FStreamEncryptionMethod = GetEncryptionMethod(filter);
                filter = SBPDFCore.__Global.GetDictionaryObjectFromDictionary(Dict, StringEncHandlerName, false);
                FStringEncryptionMethod = GetEncryptionMethod(filter);
                FStreamEncryptionAlgorithm = GetEncryptionAlgorithm(FStreamEncryptionMethod);
                FStringEncryptionAlgorithm = GetEncryptionAlgorithm(FStringEncryptionMethod);
            }
            catch (Exception ex)
            {
                if (SBUtils.__Global.DefaultExceptionHandler(ex))
                    throw;
                throw new EElPDFSecurityHandlerError(721187, "Invalid security handler information");
            }
        }

        /// <summary>
        /// Finds the metadata stream the same way InitializeEncryption does, collects the signature
        /// contents strings and adds both document ID strings to the ignored list, so they are
        /// neither decrypted nor encrypted.
        /// </summary>
        protected internal void LoadBaseDocumentInfo(TElPDFFile F)
        {
            FMetadata = null;
            TElPDFObject item = F.Trailer.GetItemByName("Root");
            if (item != null && item is TElPDFRef && (item as TElPDFRef).Obj.Obj is TElPDFDictionary)
            {
                item = ((item as TElPDFRef).Obj.Obj as TElPDFDictionary).GetItemByName("Metadata");
                // FMetadata stays null unless Root and Metadata are both references and Metadata
                // resolves to a stream.
                if (item != null && item is TElPDFRef && (item as TElPDFRef).Obj.Obj is TElPDFStream)
                    FMetadata = (item as TElPDFRef).Obj.Obj as TElPDFStream;
            }
            FDocument.GetSignatureContentsObj(FSigContents);
            TElPDFArray id = FDocument.GetDocumentID();
            // Only a two-element ID array is used; any other shape leaves the ignored list as it
            // is.
            if (id != null && id.Count == 2L)
            {
                FIgnoredObjects.Add(id[0L]);
                FIgnoredObjects.Add(id[1L]);
            }
        }

        /// <summary>
        /// Writes Filter when it is absent, using CustomName or else GetName. For V 4 or 5 it also
        /// writes StmF, StrF and the CF entries, letting SaveCustomCipherInfo pick the filter
        /// names, which default to StdCF.
        /// </summary>
        protected internal void SaveBaseEncryptionProps(TElPDFDictionary Dict)
        {
            string stringFilterName = null;
            string streamFilterName = null;
            // An existing Filter entry is kept as it is, whatever name it holds.
            TElPDFObject item = Dict.GetItemByName("Filter");
            if (item == null)
            {
                item = new TElPDFName(FDocument.FPDFFile);
                if ((CustomName != null ? CustomName.Length : 0) == 0)
                    (item as TElPDFName).Name = GetName();
                else
                    (item as TElPDFName).Name = CustomName;
                Dict.Add(SBUtils.__Global.BytesOfString("Filter"), item);
            }
            if (FFilterV == 4 || FFilterV == 5)
            {
                try
                {
                    TElPDFDictionary stringFilter = new TElPDFDictionary(FDocument.FPDFFile);
                    stringFilter.Render = true;
                    TElPDFDictionary streamFilter = new TElPDFDictionary(FDocument.FPDFFile);
                    streamFilter.Render = true;
                    // The hook may fill each crypt filter dictionary and name it; an empty name
                    // falls back to StdCF.
                    SaveCustomCipherInfo(stringFilter, TSBPDFEncryptionSubject.esString, ref stringFilterName);
                    SaveCustomCipherInfo(streamFilter, TSBPDFEncryptionSubject.esStream, ref streamFilterName);
                    if ((stringFilterName != null ? stringFilterName.Length : 0) == 0)
                        stringFilterName = "StdCF";
                    if ((streamFilterName != null ? streamFilterName.Length : 0) == 0)
                        streamFilterName = "StdCF";

                    // An existing StmF or StrF entry is reused and its name overwritten.
                    item = Dict.GetItemByName("StmF");
                    if (item == null)
                    {
                        item = new TElPDFName(FDocument.FPDFFile);
                        Dict.Add(SBUtils.__Global.BytesOfString("StmF"), item);
                    }
                    (item as TElPDFName).Name = streamFilterName;

                    item = Dict.GetItemByName("StrF");
                    if (item == null)
                    {
                        item = new TElPDFName(FDocument.FPDFFile);
                        Dict.Add(SBUtils.__Global.BytesOfString("StrF"), item);
                    }
                    (item as TElPDFName).Name = stringFilterName;

                    // An existing CF dictionary is reused, and the filters are added to it.
                    TElPDFDictionary filters = SBPDFCore.__Global.GetDictionaryObjectFromDictionary(Dict, "CF", false);
                    if (filters == null)
                    {
                        filters = new TElPDFDictionary(FDocument.FPDFFile);
                        filters.Render = true;
                        Dict.Add(SBUtils.__Global.BytesOfString("CF"), filters);
                    }
                    // Both dictionaries get AuthEvent and CFM added after the hook has filled
                    // them.
                    FillCryptFilterDictionary(streamFilter, FStreamEncryptionMethod);
                    FillCryptFilterDictionary(stringFilter, FStringEncryptionMethod);
                    filters.Add(SBUtils.__Global.BytesOfString(streamFilterName), streamFilter);
                    // With equal names only the stream filter is added, so its method is the one
                    // written for both.
                    if (SBUtils.__Global.CompareStr(stringFilterName, streamFilterName) != 0)
                        filters.Add(SBUtils.__Global.BytesOfString(stringFilterName), stringFilter);
                }
                finally
                {
                    SBUtils.__Global.ReleaseString(ref stringFilterName);
                    SBUtils.__Global.ReleaseString(ref streamFilterName);
                }
            }
        }

        /// <summary>
        /// Filter name for a signature dictionary: CustomName when set, else GetName.
        /// </summary>
        protected internal void SaveBaseSignatureProps(TElPDFDictionary Dict)
        {
            if ((CustomName != null ? CustomName.Length : 0) == 0)
                SBPDFCore.__Global.AddNameObjectToDictionary(Dict, "Filter", GetName());
            else
                SBPDFCore.__Global.AddNameObjectToDictionary(Dict, "Filter", CustomName);
        }

        protected internal void SaveBaseCipherInfo(TElPDFDictionary Dict)
        {
        }

        /// <summary>
        /// Empty in this class; a derived handler can override it to read its own entries of the
        /// encryption dictionary.
        /// </summary>
        protected internal virtual void LoadCustomEncryptionProps(TElPDFDictionary Dict)
        {
        }

        protected internal virtual void LoadCustomSignatureProps(TElPDFDictionary Dict, short SignatureType)
        {
        }

        protected internal virtual void LoadCustomCipherInfo(TElPDFDictionary Dict, string StreamEncHandlerName, string StringEncHandlerName)
        {
        }

        protected internal virtual void LoadCustomDocumentInfo(TElPDFFile F)
        {
        }

        protected internal virtual void SaveCustomEncryptionProps(TElPDFDictionary Dict)
        {
        }

        protected internal virtual void SaveCustomSignatureProps(TElPDFDictionary Dict)
        {
        }

        /// <summary>
        /// Empty here, so FilterName stays as passed and SaveBaseEncryptionProps falls back to
        /// StdCF.
        /// </summary>
        protected internal virtual void SaveCustomCipherInfo(TElPDFDictionary Dict, TSBPDFEncryptionSubject Subject, ref string FilterName)
        {
        }

        /// <summary>
        /// Chooses V, Length and the crypt methods from the stream algorithm, raises the file
        /// version to match, and for AES256 adds an ADBE extension to the catalog; it then adds the
        /// document ID strings to the ignored list. The string algorithm is not consulted, so both
        /// methods follow the stream algorithm.
        /// </summary>
        protected internal virtual void InitializeEncryption(TElPDFFile F)
        {
            FMetadata = null;
            TElPDFObject item = FDocument.FPDFFile.Trailer.GetItemByName("Root");
            if (item != null && item is TElPDFRef && (item as TElPDFRef).Obj.Obj is TElPDFDictionary)
            {
                item = ((item as TElPDFRef).Obj.Obj as TElPDFDictionary).GetItemByName("Metadata");
                if (item != null && item is TElPDFRef && (item as TElPDFRef).Obj.Obj is TElPDFStream)
                    FMetadata = (item as TElPDFRef).Obj.Obj as TElPDFStream;
            }
            // Without a metadata stream there is nothing to leave in plaintext, so metadata
            // encryption is assumed.
            if (FMetadata == null)
                FEncryptMetadata = true;

            if (FStreamEncryptionAlgorithm == RC4Algorithm)
            {
                // Unencrypted metadata needs crypt filters, so RC4 moves to V 4 with a 128-bit
                // Length. Otherwise 40 bits give V 1 and any other size gives V 2.
                if (FEncryptMetadata || FMetadata == null)
                {
                    if (StreamEncryptionKeyBits == 40)
                    {
                        FFilterV = 1;
                        FFilterLength = 40;
                    }
                    else
                    {
                        FFilterV = 2;
                        FFilterLength = 128;
                    }
                }
                else
                {
                    FFilterV = 4;
                    FFilterLength = 128;
                }
                FStreamEncryptionMethod = TSBPDFSecurityHandlerEncryptionMethod.emV2;
                FStringEncryptionMethod = TSBPDFSecurityHandlerEncryptionMethod.emV2;
                // The version floor is 150 when xref streams are used and 140 otherwise; Max keeps
                // a higher existing version.
                if (F.XRefStreamsUsed)
                    F.Version = (int)SBUtils.__Global.Max((long)F.Version, 150L);
                else
                    F.Version = (int)SBUtils.__Global.Max((long)F.Version, 140L);
            }
            else if (FStreamEncryptionAlgorithm == AES128Algorithm)
            {
                // AES128 always uses crypt filters, so it is V 4 with the AESV2 method for both
                // strings and streams.
                FFilterV = 4;
                FFilterLength = 128;
                FStreamEncryptionMethod = TSBPDFSecurityHandlerEncryptionMethod.emAESV2;
                FStringEncryptionMethod = TSBPDFSecurityHandlerEncryptionMethod.emAESV2;
                F.Version = (int)SBUtils.__Global.Max((long)F.Version, 160L);
            }
            else if (FStreamEncryptionAlgorithm == AES256Algorithm)
            {
                // AES256 is V 5; GenerateStreamEncryptionKey then uses the base key directly for
                // every object.
                FFilterV = 5;
                FFilterLength = 256;
                FStreamEncryptionMethod = TSBPDFSecurityHandlerEncryptionMethod.emAESV3;
                FStringEncryptionMethod = TSBPDFSecurityHandlerEncryptionMethod.emAESV3;
                F.Version = (int)SBUtils.__Global.Max((long)F.Version, 170L);
                item = FDocument.FPDFFile.Trailer.GetItemByName("Root");
                if (item != null && item is TElPDFRef && (item as TElPDFRef).Obj.Obj is TElPDFDictionary)
                {
                    TElPDFDictionary catalog = (item as TElPDFRef).Obj.Obj as TElPDFDictionary;
                    TElPDFDictionary extension;
                    if (SBPDFCore.__Global.GetDictionaryObjectFromDictionary(catalog, "Extensions", false) == null)
                    {
                        extension = new TElPDFDictionary(F);
                        extension.Render = true;
                        catalog.Add(SBUtils.__Global.BytesOfString("Extensions"), extension);
                    }
                    // The lookup with true in its last argument finds the dictionary added just
                    // above when there was none.
                    TElPDFDictionary extensions = SBPDFCore.__Global.GetDictionaryObjectFromDictionary(catalog, "Extensions", true);
                    extension = new TElPDFDictionary(F);
                    extension.Render = true;
                    SBPDFCore.__Global.AddNameObjectToDictionary(extension, "BaseVersion", "1.7");
                    SBPDFCore.__Global.AddIntObjectToDictionary(extension, "ExtensionLevel", 3);
                    // The ADBE entry with BaseVersion 1.7 and ExtensionLevel 3 is added on every
                    // call that reaches this point.
                    extensions.Add(SBUtils.__Global.BytesOfString("ADBE"), extension);
                }
            }
            else
            {
                // Any other algorithm id gives V 4 with both methods emNone and Length 0, which
                // sends EncryptObject to the virtual Begin, Block and End hooks.
                FFilterV = 4;
                FFilterLength = 0;
                FStreamEncryptionMethod = TSBPDFSecurityHandlerEncryptionMethod.emNone;
                FStringEncryptionMethod = TSBPDFSecurityHandlerEncryptionMethod.emNone;
            }

            TElPDFArray id = FDocument.GetDocumentID();
            if (id != null && id.Count == 2L)
            {
                FIgnoredObjects.Add(id[0L]);
                FIgnoredObjects.Add(id[1L]);
            }
        }

        protected internal virtual void InitializeDecryption(TElPDFFile F)
        {
        }

        protected internal virtual void PreInitializeSigning(TElPDFFile F)
        {
        }

        protected internal virtual void InitializeSigning(TElPDFFile F)
        {
        }

        protected internal virtual void InitializeVerifying(TElPDFFile F)
        {
        }

        /// <summary>
        /// Base key for the per-object derivation. It is empty here, so GenerateStreamEncryptionKey
        /// then hashes only the object numbers.
        /// </summary>
        protected internal virtual byte[] GenerateEncryptionKey()
        {
            return SBUtils.__Global.EmptyArray();
        }

        /// <summary>
        /// Hook used by EncryptObject on V 4 for methods other than V2 and AESV2; empty here.
        /// </summary>
        protected internal virtual void BeginEncryption(TElPDFObject Obj)
        {
        }

        /// <summary>
        /// EncryptObject calls it twice: first with an empty buffer and zero room so that OutCount
        /// reports the size needed, then with a buffer of that size. The base version returns
        /// false, which the caller turns into an internal error.
        /// </summary>
        protected internal virtual bool EncryptBlock(byte[] InBuffer, int InStartIndex, int InCount, ref byte[] OutBuffer, int OutStartIndex, ref int OutCount)
        {
            return false;
        }

        /// <summary>
        /// Called the same way as EncryptBlock, with an empty probe first and then a buffer
        /// positioned after the block output.
        /// </summary>
        protected internal virtual bool EndEncryption(ref byte[] OutBuffer, int OutStartIndex, ref int OutCount)
        {
            return false;
        }

        protected internal virtual void BeginDecryption(TElPDFObject Obj)
        {
        }

        /// <summary>
        /// The decrypt side of the same two-call protocol, used by DecryptObject; false here leads
        /// to an internal error.
        /// </summary>
        protected internal virtual bool DecryptBlock(byte[] InBuffer, int InStartIndex, int InCount, ref byte[] OutBuffer, int OutStartIndex, ref int OutCount)
        {
            return false;
        }

        protected internal virtual bool EndDecryption(ref byte[] OutBuffer, int OutStartIndex, ref int OutCount)
        {
            return false;
        }

        protected internal virtual void BeginHashCalculation()
        {
        }

        protected internal virtual bool HashBlock(byte[] InBuffer, int InStartIndex, int InCount)
        {
            return false;
        }

        protected internal virtual byte[] EndHashCalculation()
        {
            return SBUtils.__Global.EmptyArray();
        }

        protected internal virtual byte[] SignHash(byte[] Hash, int StartIndex, int Count)
        {
            return SBUtils.__Global.EmptyArray();
        }

        /// <summary>
        /// Sets State to null and returns an empty array; a derived handler can override it.
        /// </summary>
        protected internal virtual byte[] InitiateAsyncSign(byte[] Hash, int StartIndex, int Count, SBDC.TSBDCAsyncSignMethod AsyncSignMethod, SBDCSec.TElDCParameters DCPars, byte[] AdditionalData, ref SBDC.TElDCAsyncState State)
        {
            State = null;
            return SBUtils.__Global.EmptyArray();
        }

        protected internal virtual byte[] CompleteAsyncSign(byte[] PreSig, SBDC.TElDCAsyncState State)
        {
            return SBUtils.__Global.EmptyArray();
        }

        /// <summary>What CompleteAsyncSign does once the licence is checked (handlers that load the pre-signature).</summary>
        internal virtual byte[] CompleteAsyncSignChecked(byte[] PreSig, SBDC.TElDCAsyncState State)
        {
            return CompleteAsyncSign(PreSig, State);
        }

        protected internal virtual byte[] ExtractAsyncData(SBDC.TElDCAsyncState State)
        {
            return SBUtils.__Global.EmptyArray();
        }

        protected internal virtual bool ValidateHash(byte[] Hash, int StartIndex, int Count)
        {
            return false;
        }

        protected internal virtual int GetEstimatedSignatureSize(bool AsyncMode)
        {
            return 0;
        }

        protected internal virtual byte[] AddSignatureTimestamp()
        {
            return SBUtils.__Global.EmptyArray();
        }

        /// <summary>
        /// Both flags are reset to false here, so callers see no change from the base class.
        /// </summary>
        protected internal virtual byte[] UpdateSignature(ref bool SignatureValueChanged, ref bool DocumentChanged)
        {
            SignatureValueChanged = false;
            DocumentChanged = false;
            return SBUtils.__Global.EmptyArray();
        }

        protected internal virtual void SigningCompleted(TElPDFObject SigDict)
        {
        }

        protected internal virtual bool GetSignatureInfo(ref string Header, ref string SignerInfo, ref string AlgoInfo)
        {
            Header = SBStrUtils.__Global.EmptyString;
            SignerInfo = SBStrUtils.__Global.EmptyString;
            AlgoInfo = SBStrUtils.__Global.EmptyString;
            return false;
        }

        protected internal virtual bool IsSignatureFormatSupported(string Format)
        {
            return false;
        }

        protected internal virtual bool IsEncryptionFormatSupported(string Format)
        {
            return false;
        }

        /// <summary>
        /// Both kind checks return false here; a handler has to override the one that applies to
        /// it.
        /// </summary>
        protected internal virtual bool IsSignatureHandler()
        {
            return false;
        }

        protected internal virtual bool IsEncryptionHandler()
        {
            return false;
        }

        protected internal virtual void Initialize()
        {
        }

        protected internal virtual void FinalizeHandler()
        {
        }

        /// <summary>
        /// Encrypts one string or stream in place, skipping xref streams, ignored objects and
        /// trailer ID strings; unencrypted metadata gets a Crypt filter instead. Streams are
        /// compressed first when the document asks for it, and the cipher path follows FFilterV and
        /// the crypt method.
        /// </summary>
        protected internal void EncryptObject(TElPDFObject Obj)
        {
            byte[] data;
            byte[] output = null;
            byte[] probe = null;
            int outLength, written;
            byte[] filterKey = SBUtils.__Global.BytesOfString("Filter");
            try
            {
                if (Obj is TElPDFStream)
                {
                    TElPDFStream stream = Obj as TElPDFStream;
                    // Xref streams stay in plaintext; the return happens before any change to the
                    // stream.
                    if (SBPDFCore.__Global.GetNameObjectFromDictionary(stream.Dict, "Type", "", false) == "XRef")
                        return;
                    data = stream.Stream;
                    // OrigStream is cleared, so hashing afterwards falls back to Stream.
                    stream.OrigStream = SBUtils.__Global.EmptyArray();
                    if (stream == FMetadata && !FEncryptMetadata)
                    {
                        stream.Dict.Render = true;
                        TElPDFObject filter = stream.Dict.GetItemByName("Filter");
                        TElPDFArray filters;
                        // Filter becomes an array so that Crypt can be appended: with no Filter
                        // the result is a one-element array holding Crypt, and a single name
                        // becomes the first element.
                        if (filter == null)
                        {
                            filters = new TElPDFArray(FDocument.FPDFFile);
                            stream.Dict.Add(filterKey, filters);
                        }
                        else if (filter is TElPDFName)
                        {
                            filters = new TElPDFArray(FDocument.FPDFFile);
                            stream.Dict.Remove(filter);
                            filters.Add(filter);
                            stream.Dict.Add(filterKey, filters);
                        }
                        else if (filter is TElPDFArray)
                            filters = filter as TElPDFArray;
                        else
                            throw new EElPDFSecurityHandlerError(720899, "Invalid stream dictionary");
                        filters.Render = true;
                        TElPDFName crypt = new TElPDFName(FDocument.FPDFFile);
                        crypt.Name = "Crypt";
                        filters.Add(crypt);
                        // Returns with the data in plaintext and uncompressed.
                        return;
                    }
                    // Compression runs before encryption and before the ignore check, so an
                    // ignored stream is still compressed; data is read again because
                    // CompressStream replaces Stream.
                    if (FDocument.FCompress)
                    {
                        SBPDFCore.__Global.CompressStream(stream, false);
                        data = stream.Stream;
                    }
                    // CR2 is set to CRLF on every stream that reaches this point, ignored ones
                    // included.
                    stream.CR2 = (byte[])SBConstants.__Global.CRLFByteArray;
                    if (FIgnoredObjects.IndexOf(stream) >= 0)
                        return;

                    // RC4 covers V 1, V 2 and V 4 with the V2 method; the output has the same
                    // length as the input.
                    if (FFilterV == 1 || FFilterV == 2 ||
                        (FFilterV == 4 && FStreamEncryptionMethod == TSBPDFSecurityHandlerEncryptionMethod.emV2))
                    {
                        BeginEncryptionRC4(stream);
                        outLength = data != null ? data.Length : 0;
                        SBUtils.__Global.SetLength(ref output, outLength);
                        if (!EncryptBlockRC4(data, 0, outLength, ref output, 0, ref outLength))
                            throw new EElPDFSecurityHandlerError(720897, "Internal error {0}", "ElPDFSecurityHandler.EncryptObject.1");
                        SBUtils.__Global.SetLength(ref output, outLength);
                        stream.Stream = output;
                    }
                    else if ((FFilterV == 4 && FStreamEncryptionMethod == TSBPDFSecurityHandlerEncryptionMethod.emAESV2) ||
                        (FFilterV == 5 && FStreamEncryptionMethod == TSBPDFSecurityHandlerEncryptionMethod.emAESV3))
                    {
                        // The random IV fills the first 16 bytes of output and is passed to
                        // BeginEncryptionAES. output then grows to data + 32 bytes, so the
                        // ciphertext can start at 16 and a full pad block still fits. Example: 20
                        // bytes of data give 16 bytes of IV, 16 from EncryptBlockAES and 16 from
                        // the padded final block, 48 bytes in all.
                        SBUtils.__Global.SetLength(ref output, 16);
                        SBRandom.__Global.SBRndGenerate(output, 0, output != null ? output.Length : 0);
                        BeginEncryptionAES(stream, output, 0, output != null ? output.Length : 0);
                        outLength = data != null ? data.Length : 0;
                        SBUtils.__Global.SetLength(ref output, outLength + 32);
                        // OutCount goes in as the data length, which is always at least the
                        // whole-block part EncryptBlockAES needs.
                        if (!EncryptBlockAES(data, 0, outLength, ref output, 16, ref outLength))
                            throw new EElPDFSecurityHandlerError(720897, "Internal error {0}", "ElPDFSecurityHandler.EncryptObject.7");
                        written = 16;
                        // The final block is written right after the ciphertext; written goes in
                        // as 16 bytes of room and comes back as 16.
                        if (!FinalizeEncryptionAES(ref output, outLength + 16, ref written))
                            throw new EElPDFSecurityHandlerError(720897, "Internal error {0}", "ElPDFSecurityHandler.EncryptObject.8");
                        SBUtils.__Global.SetLength(ref output, outLength + 16 + written);
                        stream.Stream = output;
                    }
                    else if (FFilterV == 4)
                    {
                        // Generic path: the first Block and End calls pass an empty probe with
                        // zero room to learn the size needed, the second calls do the work, and
                        // their outputs are joined.
                        BeginEncryption(stream);
                        int dataLength = data != null ? data.Length : 0;
                        outLength = 0;
                        probe = SBUtils.__Global.EmptyArray();
                        EncryptBlock(data, 0, dataLength, ref probe, 0, ref outLength);
                        SBUtils.__Global.SetLength(ref output, outLength);
                        if (!EncryptBlock(data, 0, dataLength, ref output, 0, ref outLength))
                            throw new EElPDFSecurityHandlerError(720897, "Internal error {0}", "ElPDFSecurityHandler.EncryptObject.2");
                        SBUtils.__Global.SetLength(ref output, outLength);
                        written = outLength;
                        outLength = 0;
                        probe = SBUtils.__Global.EmptyArray();
                        EndEncryption(ref probe, 0, ref outLength);
                        SBUtils.__Global.SetLength(ref output, written + outLength);
                        if (!EndEncryption(ref output, written, ref outLength))
                            throw new EElPDFSecurityHandlerError(720897, "Internal error {0}", "ElPDFSecurityHandler.EncryptObject.3");
                        SBUtils.__Global.SetLength(ref output, written + outLength);
                        stream.Stream = output;
                    }
                    else
                        throw new EElPDFSecurityHandlerError(721159, "Unsupported encryption algorithm: {0}", FFilterV);
                }
                else if (Obj is TElPDFString)
                {
                    TElPDFString str = Obj as TElPDFString;
                    // Ignored objects, strings directly in an xref stream dictionary and the ID
                    // strings of a trailer with Size above 1 and a Root entry are left in
                    // plaintext.
                    if (FIgnoredObjects.IndexOf(str) >= 0)
                        return;
                    if (Obj.Parent is TElPDFDictionary &&
                        SBPDFCore.__Global.GetNameObjectFromDictionary(Obj.Parent as TElPDFDictionary, "Type", "", false) == "XRef")
                        return;
                    // The ID test matches by reference: the parent must be the very array that the
                    // trailer's ID entry returns.
                    if (Obj.Parent is TElPDFArray && (Obj.Parent as TElPDFArray).Count == 2L && Obj.Parent.Parent is TElPDFDictionary)
                    {
                        TElPDFDictionary trailer = Obj.Parent.Parent as TElPDFDictionary;
                        if ((object)SBPDFCore.__Global.GetArrayObjectFromDictionary(trailer, "ID", false) == (object)Obj.Parent &&
                            SBPDFCore.__Global.GetIntObjectFromDictionary(trailer, "Size", 0, false) > 1 &&
                            trailer.GetItemByName("Root") != null)
                            return;
                    }
                    // The plaintext is kept in OrigStr before Str is replaced, so hashing after
                    // encryption still sees the plaintext.
                    str.OrigStr = str.Str;
                    data = SBUtils.__Global.BytesOfString(str.Str);

                    if (FFilterV == 1 || FFilterV == 2 ||
                        (FFilterV == 4 && FStringEncryptionMethod == TSBPDFSecurityHandlerEncryptionMethod.emV2))
                    {
                        BeginEncryptionRC4(str);
                        outLength = data != null ? data.Length : 0;
                        SBUtils.__Global.SetLength(ref output, outLength);
                        if (!EncryptBlockRC4(data, 0, outLength, ref output, 0, ref outLength))
                            throw new EElPDFSecurityHandlerError(720897, "Internal error {0}", "ElPDFSecurityHandler.EncryptObject.4");
                        SBUtils.__Global.SetLength(ref output, outLength);
                        // Str holds the ciphertext bytes from this point on.
                        str.Str = SBUtils.__Global.StringOfBytes(output);
                    }
                    else if ((FFilterV == 4 && FStringEncryptionMethod == TSBPDFSecurityHandlerEncryptionMethod.emAESV2) ||
                        (FFilterV == 5 && FStringEncryptionMethod == TSBPDFSecurityHandlerEncryptionMethod.emAESV3))
                    {
                        // Same layout as for streams: the IV, then the ciphertext, then the padded
                        // last block.
                        SBUtils.__Global.SetLength(ref output, 16);
                        SBRandom.__Global.SBRndGenerate(output, 0, output != null ? output.Length : 0);
                        BeginEncryptionAES(str, output, 0, output != null ? output.Length : 0);
                        outLength = data != null ? data.Length : 0;
                        SBUtils.__Global.SetLength(ref output, outLength + 32);
                        if (!EncryptBlockAES(data, 0, outLength, ref output, 16, ref outLength))
                            throw new EElPDFSecurityHandlerError(720897, "Internal error {0}", "ElPDFSecurityHandler.EncryptObject.9");
                        written = 16;
                        if (!FinalizeEncryptionAES(ref output, outLength + 16, ref written))
                            throw new EElPDFSecurityHandlerError(720897, "Internal error {0}", "ElPDFSecurityHandler.EncryptObject.10");
                        SBUtils.__Global.SetLength(ref output, outLength + 16 + written);
                        str.Str = SBUtils.__Global.StringOfBytes(output);
                    }
                    else if (FFilterV == 4)
                    {
                        BeginEncryption(str);
                        int dataLength = data != null ? data.Length : 0;
                        outLength = 0;
                        probe = SBUtils.__Global.EmptyArray();
                        EncryptBlock(data, 0, dataLength, ref probe, 0, ref outLength);
                        SBUtils.__Global.SetLength(ref output, outLength);
                        if (!EncryptBlock(data, 0, dataLength, ref output, 0, ref outLength))
                            throw new EElPDFSecurityHandlerError(720897, "Internal error {0}", "ElPDFSecurityHandler.EncryptObject.5");
                        SBUtils.__Global.SetLength(ref output, outLength);
                        written = outLength;
                        outLength = 0;
                        probe = SBUtils.__Global.EmptyArray();
                        EndEncryption(ref probe, 0, ref outLength);
                        SBUtils.__Global.SetLength(ref output, written + outLength);
                        if (!EndEncryption(ref output, written, ref outLength))
                            throw new EElPDFSecurityHandlerError(720897, "Internal error {0}", "ElPDFSecurityHandler.EncryptObject.6");
                        SBUtils.__Global.SetLength(ref output, written + outLength);
                        str.Str = SBUtils.__Global.StringOfBytes(output);
                    }
                    else
                        throw new EElPDFSecurityHandlerError(721159, "Unsupported encryption algorithm: {0}", FFilterV);
                }
                else
                    throw new EElPDFSecurityHandlerError(721184, "Cannot decrypt object {0}", Obj.GetType().Name);
            }
            finally
            {
                SBUtils.__Global.ReleaseArray(ref output);
                SBUtils.__Global.ReleaseArray(ref probe);
                SBUtils.__Global.ReleaseArray(ref filterKey);
            }
        }

        /// <summary>
        /// Decrypts one string or stream in place; streams keep the ciphertext in OrigStream. It
        /// skips the same kinds of object as EncryptObject plus streams with an Identity crypt
        /// filter, signature contents strings and strings whose parent dictionary has Filter, StmF
        /// and StrF.
        /// </summary>
        protected internal void DecryptObject(TElPDFObject Obj)
        {
            byte[] data;
            byte[] output = null;
            byte[] probe = null;
            int outLength, written;
            try
            {
                if (Obj is TElPDFStream)
                {
                    TElPDFStream stream = Obj as TElPDFStream;
                    // Unencrypted metadata is stored in plaintext, so nothing is done to it.
                    if (stream == FMetadata && !FEncryptMetadata)
                        return;
                    if (FIgnoredObjects.IndexOf(stream) >= 0)
                        return;
                    if (SBPDFCore.__Global.GetNameObjectFromDictionary(stream.Dict, "Type", "", false) == "XRef")
                        return;
                    // DP is read only when DecodeParms is absent. A CryptFilterDecodeParms whose
                    // Name is Identity, or has no Name, makes the stream stay as it is.
                    TElPDFDictionary decodeParms = SBPDFCore.__Global.GetDictionaryObjectFromDictionary(stream.Dict, "DecodeParms", false);
                    if (decodeParms == null)
                        decodeParms = SBPDFCore.__Global.GetDictionaryObjectFromDictionary(stream.Dict, "DP", false);
                    if (decodeParms != null &&
                        SBPDFCore.__Global.GetNameObjectFromDictionary(decodeParms, "Type", "", false) == "CryptFilterDecodeParms" &&
                        SBPDFCore.__Global.GetNameObjectFromDictionary(decodeParms, "Name", "Identity", false) == "Identity")
                        return;
                    data = stream.Stream;
                    // CR2 is set before decryption, for every stream that gets this far.
                    stream.CR2 = (byte[])SBConstants.__Global.CRLFByteArray;

                    if (FFilterV == 1 || FFilterV == 2 ||
                        (FFilterV == 4 && FStreamEncryptionMethod == TSBPDFSecurityHandlerEncryptionMethod.emV2))
                    {
                        BeginDecryptionRC4(stream);
                        outLength = data != null ? data.Length : 0;
                        SBUtils.__Global.SetLength(ref output, outLength);
                        if (!DecryptBlockRC4(data, 0, outLength, ref output, 0, ref outLength))
                            throw new EElPDFSecurityHandlerError(720897, "Internal error {0}", "ElPDFSecurityHandler.DecryptObject.1");
                        SBUtils.__Global.SetLength(ref output, outLength);
                        stream.Stream = output;
                        // The ciphertext is kept in OrigStream, which HashObject prefers over
                        // Stream.
                        stream.OrigStream = data;
                    }
                    else if ((FFilterV == 4 && FStreamEncryptionMethod == TSBPDFSecurityHandlerEncryptionMethod.emAESV2) ||
                        (FFilterV == 5 && FStreamEncryptionMethod == TSBPDFSecurityHandlerEncryptionMethod.emAESV3))
                    {
                        try
                        {
                            int dataLength = data != null ? data.Length : 0;
                            // The data must hold the IV and at least one whole block, so 16 bytes
                            // or fewer, or a length that is not a multiple of 16, is rejected
                            // before any cipher is built.
                            if (dataLength <= 16)
                                throw new EElPDFSecurityHandlerError(721188, "Invalid encrypted data");
                            if (dataLength % 16 != 0)
                                throw new EElPDFSecurityHandlerError(721188, "Invalid encrypted data");
                            // The first 16 bytes are the IV; the rest is ciphertext.
                            BeginDecryptionAES(stream, data, 0, 16);
                            outLength = dataLength - 16;
                            SBUtils.__Global.SetLength(ref output, outLength);
                            // DecryptBlockAES holds the last block back, so with 48 bytes of data,
                            // 32 go in and 16 come out here.
                            if (!DecryptBlockAES(data, 16, outLength, ref output, 0, ref outLength))
                                throw new EElPDFSecurityHandlerError(720897, "Internal error {0}", "ElPDFSecurityHandler.DecryptObject.7");
                            written = outLength;
                            outLength = 16;
                            // The held block is decrypted into output right after the first part;
                            // outLength goes in as its 16 bytes of room and returns the unpadded
                            // length. Example: 48 bytes with twelve pad bytes give 16 + 4 = 20
                            // bytes of plaintext.
                            if (!FinalizeDecryptionAES(ref output, written, ref outLength))
                                throw new EElPDFSecurityHandlerError(720897, "Internal error {0}", "ElPDFSecurityHandler.DecryptObject.8");
                            SBUtils.__Global.SetLength(ref output, written + outLength);
                            stream.Stream = output;
                            stream.OrigStream = data;
                        }
                        catch (Exception)
                        {
                            // Only for the metadata stream, and only when metadata is meant to be
                            // encrypted, does a failure keep the data as it was, with Stream a
                            // copy of it; any other failure propagates.
                            if (FEncryptMetadata && stream == FMetadata)
                            {
                                output = SBUtils.__Global.CloneArray(data);
                                stream.Stream = output;
                                stream.OrigStream = data;
                            }
                            else
                                throw;
                        }
                    }
                    else if (FFilterV == 4)
                    {
                        // Generic path with the same two-call size probing as EncryptObject.
                        BeginDecryption(stream);
                        int dataLength = data != null ? data.Length : 0;
                        outLength = 0;
                        probe = SBUtils.__Global.EmptyArray();
                        DecryptBlock(data, 0, dataLength, ref probe, 0, ref outLength);
                        SBUtils.__Global.SetLength(ref output, outLength);
                        if (!DecryptBlock(data, 0, dataLength, ref output, 0, ref outLength))
                            throw new EElPDFSecurityHandlerError(720897, "Internal error {0}", "ElPDFSecurityHandler.DecryptObject.2");
                        SBUtils.__Global.SetLength(ref output, outLength);
                        written = outLength;
                        outLength = 0;
                        probe = SBUtils.__Global.EmptyArray();
                        EndDecryption(ref probe, 0, ref outLength);
                        SBUtils.__Global.SetLength(ref output, written + outLength);
                        if (!EndDecryption(ref output, written, ref outLength))
                            throw new EElPDFSecurityHandlerError(720897, "Internal error {0}", "ElPDFSecurityHandler.DecryptObject.3");
                        SBUtils.__Global.SetLength(ref output, written + outLength);
                        stream.Stream = output;
                        stream.OrigStream = data;
                    }
                    else
                        throw new EElPDFSecurityHandlerError(721159, "Unsupported encryption algorithm: {0}", FFilterV);
                }
                else if (Obj is TElPDFString)
                {
                    TElPDFString str = Obj as TElPDFString;
                    if (FIgnoredObjects.IndexOf(str) >= 0)
                        return;
                    // Signature contents stay exactly as they are in the file.
                    if (FSigContents.IndexOf(str) >= 0)
                        return;
                    if (Obj.Parent is TElPDFDictionary &&
                        SBPDFCore.__Global.GetNameObjectFromDictionary(Obj.Parent as TElPDFDictionary, "Type", "", false) == "XRef")
                        return;
                    if (Obj.Parent is TElPDFArray && (Obj.Parent as TElPDFArray).Count == 2L && Obj.Parent.Parent is TElPDFDictionary)
                    {
                        TElPDFDictionary trailer = Obj.Parent.Parent as TElPDFDictionary;
                        // This also matches the ID array of an xref stream dictionary, which has
                        // Type XRef instead of Root.
                        if ((object)SBPDFCore.__Global.GetArrayObjectFromDictionary(trailer, "ID", false) == (object)Obj.Parent &&
                            SBPDFCore.__Global.GetIntObjectFromDictionary(trailer, "Size", 0, false) > 1 &&
                            (trailer.GetItemByName("Root") != null ||
                             SBPDFCore.__Global.GetNameObjectFromDictionary(trailer, "Type", "", false) == "XRef"))
                            return;
                    }
                    // A string whose parent dictionary has non-empty Filter, StmF and StrF names
                    // is left as it is.
                    if (Obj.Parent is TElPDFDictionary)
                    {
                        TElPDFDictionary parent = Obj.Parent as TElPDFDictionary;
                        string filterName = SBPDFCore.__Global.GetNameObjectFromDictionary(parent, "Filter", "", false);
                        string streamFilterName = SBPDFCore.__Global.GetNameObjectFromDictionary(parent, "StmF", "", false);
                        string stringFilterName = SBPDFCore.__Global.GetNameObjectFromDictionary(parent, "StrF", "", false);
                        if ((filterName != null ? filterName.Length : 0) > 0 &&
                            (streamFilterName != null ? streamFilterName.Length : 0) > 0 &&
                            (stringFilterName != null ? stringFilterName.Length : 0) > 0)
                            return;
                    }
                    // Unlike in EncryptObject, OrigStr is not updated here.
                    data = SBUtils.__Global.BytesOfString(str.Str);

                    if (FFilterV == 1 || FFilterV == 2 ||
                        (FFilterV == 4 && FStringEncryptionMethod == TSBPDFSecurityHandlerEncryptionMethod.emV2))
                    {
                        BeginDecryptionRC4(str);
                        outLength = data != null ? data.Length : 0;
                        SBUtils.__Global.SetLength(ref output, outLength);
                        if (!DecryptBlockRC4(data, 0, outLength, ref output, 0, ref outLength))
                            throw new EElPDFSecurityHandlerError(720897, "Internal error {0}", "ElPDFSecurityHandler.DecryptObject.4");
                        SBUtils.__Global.SetLength(ref output, outLength);
                        str.Str = SBUtils.__Global.StringOfBytes(output);
                    }
                    else if ((FFilterV == 4 && FStringEncryptionMethod == TSBPDFSecurityHandlerEncryptionMethod.emAESV2) ||
                        (FFilterV == 5 && FStringEncryptionMethod == TSBPDFSecurityHandlerEncryptionMethod.emAESV3))
                    {
                        int dataLength = data != null ? data.Length : 0;
                        if (dataLength <= 16)
                            throw new EElPDFSecurityHandlerError(721188, "Invalid encrypted data");
                        if (dataLength % 16 != 0)
                            throw new EElPDFSecurityHandlerError(721188, "Invalid encrypted data");
                        BeginDecryptionAES(str, data, 0, 16);
                        outLength = dataLength - 16;
                        SBUtils.__Global.SetLength(ref output, outLength);
                        if (!DecryptBlockAES(data, 16, outLength, ref output, 0, ref outLength))
                            throw new EElPDFSecurityHandlerError(720897, "Internal error {0}", "ElPDFSecurityHandler.DecryptObject.7");
                        written = outLength;
                        outLength = 16;
                        if (!FinalizeDecryptionAES(ref output, written, ref outLength))
                            throw new EElPDFSecurityHandlerError(720897, "Internal error {0}", "ElPDFSecurityHandler.DecryptObject.8");
                        SBUtils.__Global.SetLength(ref output, written + outLength);
                        str.Str = SBUtils.__Global.StringOfBytes(output);
                    }
                    else if (FFilterV == 4)
                    {
                        BeginDecryption(str);
                        int dataLength = data != null ? data.Length : 0;
                        outLength = 0;
                        probe = SBUtils.__Global.EmptyArray();
                        DecryptBlock(data, 0, dataLength, ref probe, 0, ref outLength);
                        SBUtils.__Global.SetLength(ref output, outLength);
                        if (!DecryptBlock(data, 0, dataLength, ref output, 0, ref outLength))
                            throw new EElPDFSecurityHandlerError(720897, "Internal error {0}", "ElPDFSecurityHandler.DecryptObject.5");
                        SBUtils.__Global.SetLength(ref output, outLength);
                        written = outLength;
                        outLength = 0;
                        probe = SBUtils.__Global.EmptyArray();
                        EndDecryption(ref probe, 0, ref outLength);
                        SBUtils.__Global.SetLength(ref output, written + outLength);
                        if (!EndDecryption(ref output, written, ref outLength))
                            throw new EElPDFSecurityHandlerError(720897, "Internal error {0}", "ElPDFSecurityHandler.DecryptObject.6");
                        SBUtils.__Global.SetLength(ref output, written + outLength);
                        str.Str = SBUtils.__Global.StringOfBytes(output);
                    }
                    else
                        throw new EElPDFSecurityHandlerError(721159, "Unsupported encryption algorithm: {0}", FFilterV);
                }
                else
                    throw new EElPDFSecurityHandlerError(721184, "Cannot decrypt object {0}", Obj.GetType().Name);
            }
            finally
            {
                SBUtils.__Global.ReleaseArray(ref output);
                SBUtils.__Global.ReleaseArray(ref probe);
            }
        }

        /// <summary>
        /// Pass-throughs to the owning document. FDocument is null after construction, so it must
        /// be assigned before these or the hashing and encryption methods run.
        /// </summary>
        protected internal TElPDFDictionary GetDocumentCatalog()
        {
            return FDocument.GetDocumentCatalog();
        }

        protected internal TElPDFIndirect CreateIndirectObject(TElPDFObject Obj, ref int ObjNum, ref int GenNum)
        {
            return FDocument.CreateIndirectObject(Obj, ref ObjNum, ref GenNum);
        }

        protected internal TElPDFRef CreateReference(int ObjNum, int GenNum)
        {
            return FDocument.CreateReference(ObjNum, GenNum);
        }

        protected internal void SetCryptoProviderManager(TElCustomCryptoProviderManager Value)
        {
            FCryptoProviderManager = Value;
        }

        /// <summary>
        /// Defaults are RC4 with 128-bit keys, V 2, Length 128 and encrypted metadata, with both
        /// methods at emUnknown. Initialize is virtual and called last, so a derived override runs
        /// before the derived constructor body.
        /// </summary>
        public TElPDFSecurityHandler()
        {
            FFilterV = 2;
            FFilterLength = 128;
            FEncryptMetadata = true;
            FStreamEncryptionAlgorithm = RC4Algorithm;
            FStringEncryptionAlgorithm = FStreamEncryptionAlgorithm;
            FStreamEncryptionKeyBits = 128;
            FStringEncryptionKeyBits = 128;
            FStreamEncryptionMethod = TSBPDFSecurityHandlerEncryptionMethod.emUnknown;
            FStringEncryptionMethod = TSBPDFSecurityHandlerEncryptionMethod.emUnknown;
            // The lists are created here and freed only in Destroy; Reset clears only the ignored
            // list.
            FIgnoredObjects = new ArrayList();
            FHashedObjects = new ArrayList();
            FSigContents = new ArrayList();
            FRC4Context.Initialize();
            FCrypto = null;
            FKeyMaterial = null;
            SBUtils.__Global.SetLength(ref FSpool, 0);
            FCustomName = SBStrUtils.__Global.EmptyString;
            FHashAnnots = false;
            FDocument = null;
            FMetadata = null;
            FCryptoProviderManager = null;
            Initialize();
        }

        /// <summary>
        /// FinalizeHandler runs before anything is freed; the cipher, the lists, the spool and the
        /// RC4 state are then released and the references cleared.
        /// </summary>
        public override void Destroy()
        {
            FinalizeHandler();
            object freed = FKeyMaterial;
            SBUtils.__Global.FreeAndNil(ref freed);
            FKeyMaterial = (TElSymmetricKeyMaterial)freed;
            freed = FCrypto;
            SBUtils.__Global.FreeAndNil(ref freed);
            FCrypto = (TElSymmetricCrypto)freed;
            freed = FIgnoredObjects;
            SBUtils.__Global.FreeAndNil(ref freed);
            FIgnoredObjects = (ArrayList)freed;
            freed = FHashedObjects;
            SBUtils.__Global.FreeAndNil(ref freed);
            FHashedObjects = (ArrayList)freed;
            freed = FSigContents;
            SBUtils.__Global.FreeAndNil(ref freed);
            FSigContents = (ArrayList)freed;
            SBUtils.__Global.ReleaseString(ref FCustomName);
            SBUtils.__Global.ReleaseArray(ref FSpool);
            FRC4Context.Release();
            FDocument = null;
            FMetadata = null;
            FCryptoProviderManager = null;
            base.Destroy();
        }

        /// <summary>
        /// Only the ignored list is cleared; all other state, including the algorithms and key
        /// sizes, stays.
        /// </summary>
        public virtual void Reset()
        {
            FIgnoredObjects.Clear();
        }

        public virtual string GetName()
        {
            return SBStrUtils.__Global.EmptyString;
        }

        public virtual string GetDescription()
        {
            return SBStrUtils.__Global.EmptyString;
        }

        protected internal TElPDFDocument Document
        {
            get { return FDocument; }
        }

        /// <summary>
        /// Setting the algorithm does not check or adjust the key bits. Set it before
        /// StreamEncryptionKeyBits, whose setter checks against it.
        /// </summary>
        public int StreamEncryptionAlgorithm
        {
            get { return FStreamEncryptionAlgorithm; }
            set { FStreamEncryptionAlgorithm = value; }
        }

        public int StringEncryptionAlgorithm
        {
            get { return FStringEncryptionAlgorithm; }
            set { FStringEncryptionAlgorithm = value; }
        }

        public int StreamEncryptionKeyBits
        {
            get { return FStreamEncryptionKeyBits; }
            set { SetStreamEncryptionKeyBits(value); }
        }

        public int StringEncryptionKeyBits
        {
            get { return FStringEncryptionKeyBits; }
            set { SetStringEncryptionKeyBits(value); }
        }

        public bool EncryptMetadata
        {
            get { return FEncryptMetadata; }
            set { FEncryptMetadata = value; }
        }

        public string CustomName
        {
            get { return FCustomName; }
            set { FCustomName = value; }
        }

        /// <summary>
        /// Used for every hash and AES object this class creates.
        /// </summary>
        public TElCustomCryptoProviderManager CryptoProviderManager
        {
            get { return FCryptoProviderManager; }
            set { SetCryptoProviderManager(value); }
        }

        public object Tag
        {
            get { return FTag; }
            set { FTag = value; }
        }

        /// <summary>
        /// Returns the shared MetaClass instance; it is virtual, so a derived class can return its
        /// own.
        /// </summary>
        public virtual TElPDFSecurityHandler.MetaClass GetMetaClass()
        {
            return TElPDFSecurityHandler.MetaClass.fInstance;
        }

        /// <summary>
        /// Processes SrcList in rounds, always taking its first element. Strings and streams,
        /// whether in SrcList itself or inside an array from it, go to DestList; nested arrays are
        /// appended for a later round, and dictionaries are not looked into. Example: an array
        /// holding s1 and an array containing s2 yields s1, s2.
        /// </summary>
        private void CollectEncryptedObjects(ArrayList SrcList, ArrayList DestList)
        {
            while (SrcList.Count > 0)
            {
                // The round size is fixed before the loop, so arrays appended during a round are
                // handled in the next one.
                int count = SrcList.Count;
                for (int i = 0; i < count; i++)
                {
                    object current = SrcList[0];
                    if (current is TElPDFArray)
                    {
                        TElPDFArray array = current as TElPDFArray;
                        int last = (int)(array.Count - 1L);
                        for (int j = 0; j <= last; j++)
                        {
                            TElPDFObject element = array[j];
                            if (element is TElPDFStream || element is TElPDFString)
                                DestList.Add(element);
                            else if (element is TElPDFArray)
                                SrcList.Add(element);
                        }
                    }
                    else if (current is TElPDFString || current is TElPDFStream)
                        DestList.Add(current);
                    SrcList.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// CFM defaults to None, so a filter without it counts as no encryption; names other than
        /// None, V2, AESV2 and AESV3 give emUnknown.
        /// </summary>
        private TSBPDFSecurityHandlerEncryptionMethod GetEncryptionMethod(TElPDFDictionary D)
        {
            if (D == null)
                return TSBPDFSecurityHandlerEncryptionMethod.emNone;
            TSBPDFSecurityHandlerEncryptionMethod result;
            string cfm = SBPDFCore.__Global.GetNameObjectFromDictionary(D, "CFM", "None", false);
            if (SBUtils.__Global.CompareStr(cfm, "None") == 0)
                result = TSBPDFSecurityHandlerEncryptionMethod.emNone;
            else if (SBUtils.__Global.CompareStr(cfm, "V2") == 0)
                result = TSBPDFSecurityHandlerEncryptionMethod.emV2;
            else if (SBUtils.__Global.CompareStr(cfm, "AESV2") == 0)
                result = TSBPDFSecurityHandlerEncryptionMethod.emAESV2;
            else if (SBUtils.__Global.CompareStr(cfm, "AESV3") == 0)
                result = TSBPDFSecurityHandlerEncryptionMethod.emAESV3;
            else
                result = TSBPDFSecurityHandlerEncryptionMethod.emUnknown;
            SBUtils.__Global.ReleaseString(ref cfm);
            return result;
        }

        /// <summary>
        /// emNone and emUnknown both map to UnknownAlgorithm.
        /// </summary>
        private int GetEncryptionAlgorithm(TSBPDFSecurityHandlerEncryptionMethod M)
        {
            switch (M)
            {
                case TSBPDFSecurityHandlerEncryptionMethod.emV2:
                    return RC4Algorithm;
                case TSBPDFSecurityHandlerEncryptionMethod.emAESV2:
                    return AES128Algorithm;
                case TSBPDFSecurityHandlerEncryptionMethod.emAESV3:
                    return AES256Algorithm;
                default:
                    return UnknownAlgorithm;
            }
        }

        /// <summary>
        /// Writes AuthEvent DocOpen and the CFM name. emNone leaves the CFM name null; any other
        /// unsupported method throws before the dictionary is touched.
        /// </summary>
        private void FillCryptFilterDictionary(TElPDFDictionary CFDict, TSBPDFSecurityHandlerEncryptionMethod Method)
        {
            string cfm = null;
            if (Method == TSBPDFSecurityHandlerEncryptionMethod.emV2)
                cfm = "V2";
            else if (Method == TSBPDFSecurityHandlerEncryptionMethod.emAESV2)
                cfm = "AESV2";
            else if (Method == TSBPDFSecurityHandlerEncryptionMethod.emAESV3)
                cfm = "AESV3";
            else if (Method != TSBPDFSecurityHandlerEncryptionMethod.emNone)
                throw new EElPDFSecurityHandlerError(721159, "Unsupported encryption algorithm: {0}", FFilterV);
            try
            {
                TElPDFName authEvent = new TElPDFName(FDocument.FPDFFile);
                authEvent.Name = "DocOpen";
                TElPDFName method = new TElPDFName(FDocument.FPDFFile);
                method.Name = cfm;
                CFDict.Add(SBUtils.__Global.BytesOfString("AuthEvent"), authEvent);
                CFDict.Add(SBUtils.__Global.BytesOfString("CFM"), method);
            }
            finally
            {
                SBUtils.__Global.ReleaseString(ref cfm);
            }
        }

        /// <summary>
        /// Walks Parent links up to the nearest indirect object and takes its numbers; both stay 0
        /// if there is none.
        /// </summary>
        private void GetObjectNumbers(TElPDFObject Obj, ref int O, ref int G)
        {
            O = 0;
            G = 0;
            while (Obj != null)
            {
                if (Obj is TElPDFIndirect)
                {
                    O = (Obj as TElPDFIndirect).ObjNumber;
                    G = (Obj as TElPDFIndirect).GenNumber;
                    break;
                }
                Obj = Obj.Parent;
            }
        }

        /// <summary>
        /// Returns the first PropName found on F or up its Parent chain, without resolving it. The
        /// walk stops at a Parent that is missing or not a dictionary, and null is returned then.
        /// </summary>
        private TElPDFObject GetInheritedItem(TElPDFDictionary F, string PropName)
        {
            TElPDFObject result = null;
            TElPDFDictionary current = F;
            while (current != null)
            {
                result = current.GetItemByName(PropName);
                if (result != null)
                    break;
                TElPDFObject parent = current.GetItemByName("Parent");
                if (parent is TElPDFRef && (parent as TElPDFRef).Obj != null)
                    parent = (parent as TElPDFRef).Obj.Obj;
                if (!(parent is TElPDFDictionary))
                    break;
                current = parent as TElPDFDictionary;
            }
            return result;
        }

        public class MetaClass
        {
            internal static readonly TElPDFSecurityHandler.MetaClass fInstance;

            static MetaClass()
            {
                fInstance = new TElPDFSecurityHandler.MetaClass();
            }

            public MetaClass()
            {
            }

            public static TElPDFSecurityHandler.MetaClass Instance
            {
                get { return fInstance; }
            }

            public virtual Type ActualType
            {
                get { return typeof(TElPDFSecurityHandler); }
            }

            public virtual object @new()
            {
                return new TElPDFSecurityHandler();
            }
        }

        /// <summary>
        /// Hashes the files of the catalog's EmbeddedFiles name tree, in tree order.
        /// </summary>
        internal void HashEmbeddedFiles(TElHashFunction Context, ArrayList Stack)
        {
            TElPDFDictionary names = FDocument.GetDocumentNameDictionary();
            // Without a Names dictionary or an EmbeddedFiles tree nothing is added.
            TElPDFDictionary tree = names != null ? SBPDFCore.__Global.GetDictionaryObjectFromDictionary(names, "EmbeddedFiles", false) : null;
            if (tree == null)
                return;
            // Every node of the tree, intermediate ones included, is hashed whole as a dictionary,
            // so its Kids and Names entries are part of the input.
            ArrayList list = new ArrayList();
            ExpandNameTree(tree, list);
            for (int i = 0; i < list.Count; i++)
                HashObject(Context, list[i] as TElPDFObject, Stack);
        }

        /// <summary>
        /// Encrypts the whole 16-byte blocks of the spooled bytes and InBuffer; the rest stays in
        /// the spool for FinalizeEncryptionAES to pad. OutCount gives the room and returns the
        /// bytes written; false asks for more room.
        /// </summary>
        internal bool EncryptBlockAES(byte[] InBuffer, int InStartIndex, int InCount, ref byte[] OutBuffer, int OutStartIndex, ref int OutCount)
        {
            // Example: a 4-byte spool and 30 input bytes make 34 bytes, of which 32 are encrypted
            // and 2 go back to the spool.
            byte[] all = SBUtils.__Global.SBConcatArrays(FSpool ?? SBUtils.__Global.EmptyArray(), SBUtils.__Global.CloneArray(InBuffer, InStartIndex, InCount));
            int whole = all.Length - all.Length % 16;
            // On false the spool is left as it was, so the call can be repeated with more room.
            if (OutCount < whole)
            {
                OutCount = whole;
                return false;
            }
            int written = whole;
            if (whole > 0)
                FCrypto.EncryptUpdate(all, 0, whole, ref OutBuffer, OutStartIndex, ref written);
            // The spool keeps the 0 to 15 bytes after the last whole block, which
            // FinalizeEncryptionAES pads.
            FSpool = SBUtils.__Global.CloneArray(all, whole, all.Length - whole);
            OutCount = written;
            return true;
        }

        /// <summary>
        /// Decrypts the spooled bytes and InBuffer but the last whole block, which stays in the
        /// spool so that FinalizeDecryptionAES can remove the padding.
        /// </summary>
        internal bool DecryptBlockAES(byte[] InBuffer, int InStartIndex, int InCount, ref byte[] OutBuffer, int OutStartIndex, ref int OutCount)
        {
            byte[] all = SBUtils.__Global.SBConcatArrays(FSpool ?? SBUtils.__Global.EmptyArray(), SBUtils.__Global.CloneArray(InBuffer, InStartIndex, InCount));
            // Example: 48 bytes keep 16 and decrypt 32; 40 bytes keep 8 and decrypt 32; 16 bytes
            // keep 16 and decrypt none.
            int keep = all.Length % 16 == 0 ? System.Math.Min(16, all.Length) : all.Length % 16;
            int now = all.Length - keep;
            // As in EncryptBlockAES, a false result leaves the spool unchanged and reports the
            // room needed.
            if (OutCount < now)
            {
                OutCount = now;
                return false;
            }
            int written = now;
            if (now > 0)
                FCrypto.DecryptUpdate(all, 0, now, ref OutBuffer, OutStartIndex, ref written);
            // The spool ends up with whatever is held back: the last block when the input so far
            // is whole blocks, otherwise the partial tail.
            FSpool = SBUtils.__Global.CloneArray(all, now, keep);
            OutCount = written;
            return true;
        }
    }
}
