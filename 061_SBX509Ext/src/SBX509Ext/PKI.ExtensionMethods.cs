/*
 * Parses and holds several pieces of PKI data and keys for the wider library. A certificate
 * extension reads its ASN.1-encoded value through the tag tree into a list of distribution points.
 * Each point gets an optional name, a remapped set of reason bits and an optional issuer. A memory
 * CRL store keeps its own copies of the lists added to it. A built-in key generates Diffie-Hellman
 * style values (prime, generator 2, secret, and generator to the secret mod prime) and exposes
 * them as byte arrays through property IDs. A timestamp client hands its encoded request to an
 * event handler and checks the reply the handler writes back, and two small classes carry
 * policy-mapping and access-description values.
 */
using SBPKCS7Utils;
namespace SBX509Ext
{
    using System;
    using System.Runtime.InteropServices;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Collections;
    using SBConstants;
    using SBUtils;
    using SBASN1Tree;
    using SBX509;
    using SBMath;
    using SBRSA;
    using SBDSA;
    using SBSHA;
    using SBASN1;
    using SBRDN;

    /// <summary>
    /// SetValue fills the point list from the encoded value, while the Count setter, the indexer
    /// and Remove edit the same list directly.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElCRLDistributionPointsExtension : TElCustomExtension
    {
        /// <summary>
        /// Holds TElDistributionPoint objects; GetDistributionPoints casts with as, so any other
        /// object stored here would come back as null.
        /// </summary>
        protected internal ArrayList FPoints;

        protected internal TElDistributionPoint GetDistributionPoints(int Index)
        {
            return FPoints[Index] as TElDistributionPoint;
        }

        protected internal int GetCount()
        {
            int _Result;
            _Result = FPoints.Count;
            return _Result;
        }

        /// <summary>
        /// Trims or pads the list to exactly Value entries. For example, with 5 points and Value 2,
        /// RemoveRange(2, 3) drops the last three; with 2 points and Value 4, two new empty points
        /// are appended.
        /// </summary>
        protected internal void SetCount(int Value)
        {
            if (Value < FPoints.Count)
                FPoints.RemoveRange(Value, FPoints.Count - Value);
            else
            {
                while (true)
                {
                    if (FPoints.Count >= Value)
                        break;
                    FPoints.Add(new TElDistributionPoint());
                }
            }
        }

        protected internal void ClearList()
        {
            FPoints.Clear();
        }

        protected internal override void Clear()
        {
            ClearList();
        }

        /// <summary>
        /// Builds a new three-byte array on each call, so a caller that changes the returned array
        /// does not affect later calls.
        /// </summary>
        protected internal override byte[] GetOID()
        {
            byte[] _Result;
            _Result = new byte[] { (byte)85, (byte)29, (byte)31 };
            return _Result;
        }

        protected internal override void SetOID(byte[] Value)
        {
        }

        /// <summary>
        /// Stores the raw value through the base class first, then decodes it into points. Decoding
        /// errors raise the invalid-extension error, and the tag tree is freed on every path by the
        /// finally block.
        /// </summary>
        protected internal override void SetValue(byte[] Value)
        {
            base.SetValue(Value);
            TElASN1ConstrainedTag tag = new TElASN1ConstrainedTag();
            try
            {
                // A buffer that does not load as ASN.1 is rejected the same way as a wrong
                // top-level shape.
                if (tag.LoadFromBuffer(Value))
                {
                    // The value must hold exactly one top-level element, and it must be a
                    // constructed tag 48; anything else raises the error.
                    if ((tag.Count == 1) && (tag.GetField(0).CheckType((byte)48, true)))
                    {
                        TElASN1ConstrainedTag sequence = tag.GetField(0) as TElASN1ConstrainedTag;
                        TElASN1ConstrainedTag pointTag;
                        int fieldIndex;
                        TElDistributionPoint point;
                        int reasons;
                        byte[] flagBytes;
                        ushort flags;
                        int pointCount = sequence.Count;
                        // Each child is one point. A child that is not a constructed tag 48 is
                        // skipped, and the point created for it is never added.
                        for (int i = 0; i < pointCount; i++)
                        {
                            point = new TElDistributionPoint();
                            if (sequence.GetField(i).CheckType((byte)48, true))
                            {
                                pointTag = sequence.GetField(i) as TElASN1ConstrainedTag;
                                // The optional fields are read strictly in order, tag 160, then
                                // 129, then 162, each tested only at the current position. An
                                // unrecognised field therefore ends the parse of that point's
                                // remaining fields.
                                fieldIndex = 0;
                                if ((fieldIndex < pointTag.Count) && (pointTag.GetField(fieldIndex).CheckType((byte)160, true)))
                                {
                                    TElASN1ConstrainedTag nameTag = pointTag.GetField(fieldIndex) as TElASN1ConstrainedTag;
                                    // With more or fewer than one inner element the name stays
                                    // empty, but fieldIndex still moves past the field.
                                    if (nameTag.Count == 1)
                                    {
                                        // An inner tag 160 loads a whole list of general names. An
                                        // inner tag 161 becomes a single entry of type
                                        // gnDirectoryName.
                                        if (nameTag.GetField(0).CheckType((byte)160, true))
                                            point.FName.LoadFromTag(nameTag.GetField(0) as TElASN1ConstrainedTag, false);
                                        else
                                        {
                                            if (nameTag.GetField(0).CheckType((byte)161, true))
                                            {
                                                point.FName.Add();
                                                point.FName[0].FNameType = TSBGeneralName.gnDirectoryName;
                                                point.FName[0].DirectoryName.LoadFromTag(nameTag.GetField(0) as TElASN1ConstrainedTag, false);
                                            }
                                        }
                                    }
                                    fieldIndex++;
                                }
                                if ((fieldIndex < pointTag.Count) && (pointTag.GetField(fieldIndex).CheckType((byte)129, false)))
                                {
                                    // Primitive tag 129 content: the first byte is skipped, the
                                    // next byte gives the low eight flag bits and an optional
                                    // third byte gives the high bits.
                                    flagBytes = (pointTag.GetField(fieldIndex) as TElASN1SimpleTag).Content;
                                    int flagLength = flagBytes != null ? flagBytes.Length : 0;
                                    // Example: content {x, 0x80, 0x01} gives 0x80 + (0x01 << 8) =
                                    // 384. Content {x, 0x60} gives 96. Content of one byte or less
                                    // gives 0.
                                    if (flagLength > 2)
                                        flags = (ushort)((flagBytes[1]) + ((flagBytes[2]) << 8));
                                    else
                                    {
                                        if (flagLength == 2)
                                            flags = flagBytes[1];
                                        else
                                            flags = 0;
                                    }
                                    // Bits 1024, 512, 256 and 128 keep their values, while bits 64
                                    // down to 2 are mirrored onto 2 up to 64, and bit 1 is
                                    // dropped. Example: flags 96 (64 + 32) become reasons 2 | 4 =
                                    // 6.
                                    reasons = 0;
                                    if ((flags & 1024) == 1024)
                                        reasons = reasons | 1024;
                                    if ((flags & 512) == 512)
                                        reasons = reasons | 512;
                                    if ((flags & 256) == 256)
                                        reasons = reasons | 256;
                                    if ((flags & 128) == 128)
                                        reasons = reasons | 128;
                                    if ((flags & 64) == 64)
                                        reasons = reasons | 2;
                                    if ((flags & 32) == 32)
                                        reasons = reasons | 4;
                                    if ((flags & 16) == 16)
                                        reasons = reasons | 8;
                                    if ((flags & 8) == 8)
                                        reasons = reasons | 16;
                                    if ((flags & 4) == 4)
                                        reasons = reasons | 32;
                                    if ((flags & 2) == 2)
                                        reasons = reasons | 64;
                                    point.FReasonFlags = reasons;
                                    fieldIndex++;
                                }
                                // The last optional field, so fieldIndex is not advanced after it.
                                if ((fieldIndex < pointTag.Count) && (pointTag.GetField(fieldIndex).CheckType((byte)162, true)))
                                    point.FCRLIssuer.LoadFromTag(pointTag.GetField(fieldIndex) as TElASN1ConstrainedTag, false);
                                // A point is added even when none of its optional fields matched,
                                // leaving it with empty members.
                                FPoints.Add(point);
                            }
                        }
                    }
                    else
                        RaiseInvalidExtensionError();
                }
                else
                    RaiseInvalidExtensionError();
            }
            finally
            {
                // FreeAndNil takes an object by ref, so the tag goes through a local object
                // variable and is cast back.
                object tagObject = tag;
                SBUtils.__Global.FreeAndNil(ref tagObject);
                tag = tagObject as TElASN1ConstrainedTag;
            }
        }

        /// <summary>
        /// Starts with an empty list; points appear only through SetValue or the Count setter.
        /// </summary>
        public TElCRLDistributionPointsExtension()
        {
            FPoints = new ArrayList();
        }

        /// <summary>
        /// Later points shift down one index, as with ArrayList.RemoveAt.
        /// </summary>
        public void Remove(int Index)
        {
            FPoints.RemoveAt(Index);
        }

        /// <summary>
        /// IndexerName exposes this read-only indexer as DistributionPoints to other .NET
        /// languages; it returns the stored point itself, so edits change the extension's contents.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("DistributionPoints")]
        public TElDistributionPoint this[int Index]
        {
            get
            {
                return GetDistributionPoints(Index);
            }
        }

        public int Count
        {
            get
            {
                return GetCount();
            }

            set
            {
                SetCount(value);
            }
        }
    }
}

namespace SBCRLStorage
{
    using System;
    using System.Runtime.InteropServices;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Collections;
    using SBConstants;
    using SBUtils;
    using SBCRL;

    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public partial class TElMemoryCRLStorage : Component
    {
        /// <summary>
        /// Holds the CRL objects the storage keeps; Add puts private copies here, while AddChecked
        /// puts the caller's own instance.
        /// </summary>
        protected ArrayList FList;

        /// <summary>
        /// Set once disposal has run, so a second Dispose call does nothing.
        /// </summary>
        protected bool FDisposed;

        protected TElCertificateRevocationList GetCRL(int Index)
        {
            TElCertificateRevocationList _Result;
            _Result = FList[Index] as TElCertificateRevocationList;
            return _Result;
        }

        protected int GetCount()
        {
            int _Result;
            _Result = FList.Count;
            return _Result;
        }

        /// <summary>
        /// Work happens only when Disposing is true: the list is emptied and freed, the flag is
        /// set, and base.Dispose runs in the finally block even if clearing fails. With Disposing
        /// false, neither this class nor the base does anything.
        /// </summary>
        protected override void Dispose(bool Disposing)
        {
            if (!FDisposed)
            {
                if (Disposing)
                {
                    try
                    {
                        Clear();
                        {
                            object listObject = FList;
                            SBUtils.__Global.FreeAndNil(ref listObject);
                            FList = listObject as ArrayList;
                        }
                        FDisposed = true;
                    }
                    finally
                    {
                        base.Dispose(Disposing);
                    }
                }
            }
        }

        public TElMemoryCRLStorage()
            : base()
        {
            FList = new ArrayList();
        }

        /// <summary>
        /// Stores a copy made with Assign rather than CRL itself, so later changes to the caller's
        /// object do not reach the storage. Returns the index the copy received.
        /// </summary>
        public int Add(SBCRL.TElCertificateRevocationList CRL)
        {
            int _Result;
            SBCRL.TElCertificateRevocationList crlCopy;
            crlCopy = new SBCRL.TElCertificateRevocationList(null);
            try
            {
                crlCopy.Assign(CRL);
                _Result = FList.Add(crlCopy);
                return _Result;
            }
            catch
            {
                // If Assign or the list add throws, the half-built copy is freed before
                // rethrowing, so no copy is left behind.
                object crlObject = crlCopy;
                SBUtils.__Global.FreeAndNil(ref crlObject);
                crlCopy = crlObject as SBCRL.TElCertificateRevocationList;
                throw;
            }
        }

        /// <summary>
        /// Add for a reader past its own licence check (the PKCS#7 load): keeps CRL itself, already read.
        /// </summary>
        internal int AddChecked(SBCRL.TElCertificateRevocationList CRL)
        {
            // Unlike Add, no copy is made; the storage and the caller share the same CRL object
            // afterwards.
            return FList.Add(CRL);
        }

        /// <summary>
        /// Later CRLs shift down one index.
        /// </summary>
        public void Remove(int Index)
        {
            FList.RemoveAt(Index);
        }

        /// <summary>
        /// Empties the list; Dispose calls this before freeing the list itself.
        /// </summary>
        public void Clear()
        {
            FList.Clear();
        }
        /// <summary>
        /// Adds a copy of every CRL held here to Storage.
        /// </summary>
        public void ExportTo(TElMemoryCRLStorage Storage)
        {
            // Each CRL goes through Storage.Add, so the target receives its own copies and this
            // storage keeps its originals.
            for (int i = 0; i < FList.Count; i++)
                Storage.Add(GetCRL(i));
        }

        /// <summary>
        /// Returns the stored instance, not a copy, so changes made through it alter the stored
        /// CRL.
        /// </summary>
        public TElCertificateRevocationList this[int Index]
        {
            get
            {
                return GetCRL(Index);
            }
        }

        public int Count
        {
            get
            {
                return GetCount();
            }
        }
    }
}

namespace SBCryptoProvBuiltInPKI
{
    using System;
    using System.Runtime.InteropServices;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Collections;
    using SBUtils;
    using SBConstants;
    using SBCryptoProv;
    using SBCryptoProvBuiltIn;
    using SBMath;
    using SBRSA;
    using SBDSA;
    using SBSHA;
    using SBRDN;

    /// <summary>
    /// Keeps every key value as a byte array and derives its public and secret states from boolean
    /// flags. Generate, ImportSecret, SetKeyProp, ClearSecret and Reset keep those flags in step
    /// with the arrays.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElBuiltInDHCryptoKey : SBCryptoProvBuiltIn.TElBuiltInCryptoKey
    {

#pragma warning disable 169
        /// <summary>
        /// Prime; its byte length also gives the bit size reported by GetBits.
        /// </summary>
        internal byte[] FP;

        /// <summary>
        /// Generator; Generate always sets it to 2.
        /// </summary>
        internal byte[] FG;

        /// <summary>
        /// Secret exponent.
        /// </summary>
        internal byte[] FX;

        /// <summary>
        /// Own public value, computed in Generate as generator to the secret mod prime.
        /// </summary>
        internal byte[] FY;

        /// <summary>
        /// The other party's public value; it is only set through SetKeyProp and counts toward both
        /// flags there.
        /// </summary>
        internal byte[] FPeerY;

        /// <summary>
        /// True when a secret is present; see SetKeyProp for how it is recomputed.
        /// </summary>
        internal bool FSecretKey;

        /// <summary>
        /// True when the public parameters are present; see SetKeyProp for how it is recomputed.
        /// </summary>
        internal bool FPublicKey;
#pragma warning restore 169

        protected override bool GetIsPublic()
        {
            bool _Result;
            _Result = FPublicKey;
            return _Result;
        }

        protected override bool GetIsSecret()
        {
            bool _Result;
            _Result = FSecretKey;
            return _Result;
        }

        protected override bool GetIsExportable()
        {
            bool _Result;
            _Result = true;
            return _Result;
        }

        protected override bool GetIsPersistent()
        {
            bool _Result;
            _Result = false;
            return _Result;
        }

        protected override bool GetIsValid()
        {
            bool _Result;
            _Result = true;
            return _Result;
        }

        /// <summary>
        /// Byte length of the prime times eight, for example 128 bytes gives 1024 bits; an unset
        /// prime gives 0.
        /// </summary>
        protected override int GetBits()
        {
            int _Result;
            int primeLength = FP != null ? FP.Length : 0;
            _Result = primeLength << 3;
            return _Result;
        }

        /// <summary>
        /// A fixed constant, independent of the key's contents.
        /// </summary>
        protected override int GetAlgorithm()
        {
            int _Result;
            _Result = 29703;
            return _Result;
        }

        protected override SBCryptoProv.TElCustomCryptoKeyStorage GetKeyStorage()
        {
            SBCryptoProv.TElCustomCryptoKeyStorage _Result;
            _Result = null;
            return _Result;
        }

        /// <summary>
        /// Adds no cleanup of its own; the FDisposed guard keeps base.Dispose from running twice.
        /// </summary>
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

        /// <summary>
        /// Reset leaves every array empty and both flags false until a value is generated or
        /// imported.
        /// </summary>
        public TElBuiltInDHCryptoKey(SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
            : base(CryptoProvider)
        {
            Reset();
        }

        /// <summary>
        /// Clears the key, then fills P, G, X and Y from fresh big integers. The flags are set only
        /// after the try block succeeds, so an exception leaves the key in its reset state.
        /// </summary>
        public override void Generate(int Bits, SBRDN.TElRelativeDistinguishedName Params = null, SBUtils.TSBProgressFunc ProgressFunc = null, object ProgressData = null)
        {
            Reset();
            SBMath.TLInt prime;
            SBMath.__Global.LCreate(out prime);
            SBMath.TLInt generator;
            SBMath.__Global.LCreate(out generator);
            SBMath.TLInt secret;
            SBMath.__Global.LCreate(out secret);
            SBMath.TLInt publicValue;
            SBMath.__Global.LCreate(out publicValue);
            try
            {
                // Bits / 32 is the size passed both here and to the random secret; for example,
                // 1024 bits gives 32.
                SBMath.__Global.LGenPrime(prime, Bits / 32, false, null, null, false);
                SBMath.__Global.LInit(ref generator, "2");
                SBUtils.__Global.SBRndGenerateLInt(secret, Bits / 32);
                // The mask 0xFFFFFF00 clears the low eight bits of the secret's lowest 32-bit
                // digit.
                secret.Digits[0] = secret.Digits[0] & (4294967040);
                // Computes publicValue = 2 ^ secret mod prime.
                SBMath.__Global.LMModPower(generator, secret, prime, ref publicValue, null, null, false);
                int pSize;
                // Each buffer is first sized at four bytes per digit; for example, 32 digits gives
                // 128 bytes.
                int gSize = generator.Length * 4;
                SBUtils.__Global.SetLength(ref FG, gSize);
                int xSize = secret.Length * 4;
                SBUtils.__Global.SetLength(ref FX, xSize);
                pSize = prime.Length * 4;
                SBUtils.__Global.SetLength(ref FP, pSize);
                int ySize = publicValue.Length * 4;
                SBUtils.__Global.SetLength(ref FY, ySize);
                // LIntToPointer writes each value and updates the size variable to the bytes it
                // actually used.
                SBUtils.__Global.LIntToPointer(generator, ref FG, ref gSize);
                SBUtils.__Global.LIntToPointer(secret, ref FX, ref xSize);
                SBUtils.__Global.LIntToPointer(prime, ref FP, ref pSize);
                SBUtils.__Global.LIntToPointer(publicValue, ref FY, ref ySize);
                // Trims each buffer to the size that LIntToPointer reported.
                SBUtils.__Global.SetLength(ref FG, gSize);
                SBUtils.__Global.SetLength(ref FX, xSize);
                SBUtils.__Global.SetLength(ref FP, pSize);
                SBUtils.__Global.SetLength(ref FY, ySize);
            }
            finally
            {
                // The big integers are destroyed whether or not generation succeeded; only the
                // byte arrays outlive this method.
                SBMath.__Global.LDestroy(ref prime);
                SBMath.__Global.LDestroy(ref generator);
                SBMath.__Global.LDestroy(ref secret);
                SBMath.__Global.LDestroy(ref publicValue);
            }
            FPublicKey = true;
            FSecretKey = true;
        }

        /// <summary>
        /// Empties all five arrays, including the peer value, and drops both flags.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            SBUtils.__Global.SetLength(ref FP, 0);
            SBUtils.__Global.SetLength(ref FG, 0);
            SBUtils.__Global.SetLength(ref FY, 0);
            SBUtils.__Global.SetLength(ref FPeerY, 0);
            SBUtils.__Global.SetLength(ref FX, 0);
            FPublicKey = false;
            FSecretKey = false;
        }

        public override void ImportPublic(byte[] Buffer, int StartIndex, int Size, SBRDN.TElRelativeDistinguishedName Params = null)
        {
        }

        /// <summary>
        /// Copies Size bytes from Buffer starting at StartIndex into a new secret array and marks
        /// the key secret; the public flag and other arrays are left as they were.
        /// </summary>
        public override void ImportSecret(byte[] Buffer, int StartIndex, int Size, SBRDN.TElRelativeDistinguishedName Params = null)
        {
            SBUtils.__Global.SetLength(ref FX, Size);
            int secretLength = FX != null ? FX.Length : 0;
            SBUtils.__Global.Move((Buffer) as Array, StartIndex, (FX) as Array, 0, secretLength);
            FSecretKey = true;
        }

        public override void ExportPublic(ref byte[] Buffer, int StartIndex, ref int Size, SBRDN.TElRelativeDistinguishedName Params = null)
        {
        }

        /// <summary>
        /// Size 0 is a length query: it returns the secret's length and copies nothing. Otherwise
        /// Size must be at least that length. For example, with a 128-byte secret, Size 256 copies
        /// 128 bytes and sets Size to 128, while Size 64 throws.
        /// </summary>
        public override void ExportSecret(ref byte[] Buffer, int StartIndex, ref int Size, SBRDN.TElRelativeDistinguishedName Params = null)
        {
            if (Size == 0)
            {
                Size = FX != null ? FX.Length : 0;
            }
            else
            {
                int secretLength = FX != null ? FX.Length : 0;
                if (Size < secretLength)
                    throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Buffer too small");
                Size = secretLength;
                SBUtils.__Global.Move((FX) as Array, 0, (Buffer) as Array, StartIndex, Size);
            }
        }

        /// <summary>
        /// The new key shares the same array instances as this one; the references are assigned,
        /// not copied.
        /// </summary>
        public override SBCryptoProv.TElCustomCryptoKey Clone(SBRDN.TElRelativeDistinguishedName Params = null)
        {
            SBCryptoProv.TElCustomCryptoKey _Result;
            SBCryptoProvBuiltInPKI.TElBuiltInDHCryptoKey key;
            key = new SBCryptoProvBuiltInPKI.TElBuiltInDHCryptoKey(FCryptoProvider);
            key.FP = FP;
            key.FG = FG;
            key.FX = FX;
            key.FY = FY;
            key.FPeerY = FPeerY;
            key.FPublicKey = FPublicKey;
            key.FSecretKey = FSecretKey;
            _Result = key;
            return _Result;
        }

        /// <summary>
        /// Assigning a new empty array to the clone's secret replaces only the clone's reference,
        /// so this key's shared secret array is untouched. The public flag is kept.
        /// </summary>
        public override SBCryptoProv.TElCustomCryptoKey ClonePublic(SBRDN.TElRelativeDistinguishedName Params = null)
        {
            SBCryptoProv.TElCustomCryptoKey _Result;
            SBCryptoProvBuiltInPKI.TElBuiltInDHCryptoKey key;
            key = Clone(Params) as SBCryptoProvBuiltInPKI.TElBuiltInDHCryptoKey;
            key.FX = SBUtils.__Global.EmptyArray();
            key.FSecretKey = false;
            _Result = key;
            return _Result;
        }

        /// <summary>
        /// Calls Reset, which also removes the secret and the peer value.
        /// </summary>
        public override void ClearPublic()
        {
            Reset();
        }

        /// <summary>
        /// Replaces the reference rather than clearing the bytes, so clones that share the old
        /// array still hold the secret. The public flag stays as it was.
        /// </summary>
        public override void ClearSecret()
        {
            FX = SBUtils.__Global.EmptyArray();
            FSecretKey = false;
        }

        /// <summary>
        /// Matches PropID by content against the five DH property IDs and returns the stored array
        /// itself. Unknown IDs return Default.
        /// </summary>
        public override byte[] GetKeyProp(byte[] PropID, byte[] Default = null)
        {
            byte[] _Result;
            if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DH_P))
                _Result = FP;
            else
            {
                if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DH_G))
                    _Result = FG;
                else
                {
                    if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DH_X))
                        _Result = FX;
                    else
                    {
                        if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DH_Y))
                            _Result = FY;
                        else
                        {
                            if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DH_PEER_Y))
                                _Result = FPeerY;
                            else
                                _Result = Default;
                        }
                    }
                }
            }
            return _Result;
        }

        /// <summary>
        /// Stores Value by reference under the matching property. An unknown PropID changes
        /// nothing, but the flags below are still recomputed.
        /// </summary>
        public override void SetKeyProp(byte[] PropID, byte[] Value)
        {
            if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DH_P))
                FP = Value;
            else
            {
                if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DH_G))
                    FG = Value;
                else
                {
                    if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DH_X))
                        FX = Value;
                    else
                    {
                        if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DH_Y))
                            FY = Value;
                        else
                        {
                            if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DH_PEER_Y))
                                FPeerY = Value;
                        }
                    }
                }
            }
            int pLength = FP != null ? FP.Length : 0;
            int gLength = FG != null ? FG.Length : 0;
            int xLength = FX != null ? FX.Length : 0;
            int yLength = FY != null ? FY.Length : 0;
            int peerYLength = FPeerY != null ? FPeerY.Length : 0;
            // Example: after setting only P, G and X, both flags are false; once Y is also set,
            // both become true. A non-empty peer value alone, with P and G, makes both true as
            // well.
            FPublicKey = (pLength > 0) && (gLength > 0) && ((yLength > 0) || (peerYLength > 0));
            FSecretKey = FPublicKey && ((xLength > 0) || (peerYLength > 0));
        }

        /// <summary>
        /// Returns the shared MetaClass singleton.
        /// </summary>
        public override SBCryptoProv.TElCustomCryptoKey.MetaClass GetMetaClass()
        {
            SBCryptoProv.TElCustomCryptoKey.MetaClass _Result;
            _Result = TElBuiltInDHCryptoKey.MetaClass.instance;
            return _Result;
        }

        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        public new class MetaClass : SBCryptoProvBuiltIn.TElBuiltInCryptoKey.MetaClass
        {

#pragma warning disable 169
            internal static readonly SBCryptoProvBuiltInPKI.TElBuiltInDHCryptoKey.MetaClass instance;
#pragma warning restore 169

            protected internal MetaClass()
                : base()
            {
            }

            public static new SBCryptoProvBuiltInPKI.TElBuiltInDHCryptoKey.MetaClass Instance
            {
                get
                {
                    SBCryptoProvBuiltInPKI.TElBuiltInDHCryptoKey.MetaClass _Result;
                    _Result = instance;
                    return _Result;
                }
            }

            /// <summary>
            /// Creates the single instance that both Instance and GetMetaClass return.
            /// </summary>
            static MetaClass()
            {
                instance = new TElBuiltInDHCryptoKey.MetaClass();
            }

            public override Type ActualType
            {
                get
                {
                    Type _Result;
                    _Result = typeof(TElBuiltInDHCryptoKey);
                    return _Result;
                }
            }

            /// <summary>
            /// Creates a key bound to CryptoProvider; its constructor calls Reset, so the key
            /// starts empty.
            /// </summary>
            public override object @new(SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
            {
                object _Result;
                _Result = new TElBuiltInDHCryptoKey(CryptoProvider);
                return _Result;
            }
        }
    }
}

namespace SBTSPClient
{
    using System;
    using System.Runtime.InteropServices;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Collections;
    using System.IO;
    using SBTypes;
    using SBConstants;
    using System.Security.Cryptography.X509Certificates;
    using SBUtils;
    using SBX509;
    using SBTSPCommon;

    /// <summary>
    /// Gets timestamps without a network transport: the encoded request goes to the
    /// OnTimestampNeeded handler, which writes the server's reply.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElFileTSPClient : TElCustomTSPClient
    {

        /// <summary>
        /// Handler delegate, possibly multicast, that Timestamp invokes once per request.
        /// </summary>
        protected TSBTimestampNeededEvent FOnTimestampNeeded;

        /// <summary>
        /// Returns 0 on success or an error code. Each step runs only while the previous one
        /// returned 0: the reply is processed, then parsed as CMS into FTSPInfo, then checked
        /// against HashedData.
        /// </summary>
        public override int Timestamp(byte[] HashedData, out int ServerResult, out int FailureInfo, out byte[] ReplyCMS)
        {
            int _Result;
            byte[] Request = null;
            MemoryStream requestStream;
            MemoryStream replyStream;
            bool success;
            // The out values are set first so that every early return leaves them at 0 or null.
            ServerResult = 0;
            FailureInfo = 0;
            ReplyCMS = null;
            // Without a handler there is no way to send the request, so the method returns before
            // building anything.
            if (FOnTimestampNeeded == null)
            {
                _Result = 83971;
                return _Result;
            }
            if (FHashAlgorithm == 0)
            {
                _Result = 83971;
                return _Result;
            }
            requestStream = new MemoryStream();
            replyStream = new MemoryStream();
            try
            {
                // CreateRequest fills Request with the encoded request built from HashedData.
                CreateRequest(HashedData, ref Request);
                requestStream.Write(Request, 0, Request != null ? Request.Length : 0);
                // Rewinds so the handler reads the request from its start.
                requestStream.Position = 0;
                // Starts true, so a handler that never touches the flag counts as success. With
                // several handlers, each one sees the value left by the previous one through the
                // ref parameter.
                success = true;
                FOnTimestampNeeded(this, requestStream, replyStream, ref success);
                if (success == false)
                {
                    _Result = 83970;
                    return _Result;
                }
                // Reuses the request buffer, resized to the reply length, to hold the reply; an
                // empty reply stream is reported as its own error.
                SBUtils.__Global.SetLength(ref Request, (int)replyStream.Length);
                if ((Request != null ? Request.Length : 0) == 0)
                {
                    _Result = 83973;
                    return _Result;
                }
                // The handler leaves the reply stream positioned after its writes, so it is
                // rewound before being read.
                replyStream.Position = 0;
                replyStream.Read(Request, 0, Request != null ? Request.Length : 0);
                _Result = ProcessReply(Request, out ServerResult, out FailureInfo, out ReplyCMS);
                if (_Result == 0)
                    _Result = FTSPInfo.ParseCMS(ReplyCMS);
                if (_Result == 0)
                    _Result = MatchTSPRequirements(HashedData);
            }
            finally
            {
                // The finally block also runs on the early returns inside the try block, so both
                // streams are always freed.
                object streamObject = requestStream;
                SBUtils.__Global.FreeAndNil(ref streamObject);
                requestStream = streamObject as MemoryStream;
                streamObject = replyStream;
                SBUtils.__Global.FreeAndNil(ref streamObject);
                replyStream = streamObject as MemoryStream;
            }
            return _Result;
        }

        public TElFileTSPClient(Component Owner)
            : base(Owner)
        {
        }

        public TElFileTSPClient()
            : base()
        {
        }

        /// <summary>
        /// Handlers are combined and removed with Delegate.Combine and Delegate.Remove, so several
        /// handlers can be attached and all of them run in order.
        /// </summary>
        public event TSBTimestampNeededEvent OnTimestampNeeded
        {
            add
            {
                FOnTimestampNeeded = System.Delegate.Combine(FOnTimestampNeeded, value) as TSBTimestampNeededEvent;
            }

            remove
            {
                FOnTimestampNeeded = System.Delegate.Remove(FOnTimestampNeeded, value) as TSBTimestampNeededEvent;
            }
        }
    }
}

namespace SBX509Ext
{
    using System;
    using System.Runtime.InteropServices;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Collections;

    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public partial class TElPolicyMapping : System.MarshalByRefObject
    {
        /// <summary>
        /// Stored and returned by reference; the setter does not copy or check the array.
        /// </summary>
        protected internal byte[] FIssuerDomainPolicy;

        /// <summary>
        /// Stored and returned by reference, with the same lack of copying or checks as the issuer
        /// policy.
        /// </summary>
        protected internal byte[] FSubjectDomainPolicy;

        public TElPolicyMapping()
            : base()
        {
        }

        public byte[] IssuerDomainPolicy
        {
            get
            {
                return FIssuerDomainPolicy;
            }

            set
            {
                FIssuerDomainPolicy = value;
            }
        }

        public byte[] SubjectDomainPolicy
        {
            get
            {
                return FSubjectDomainPolicy;
            }

            set
            {
                FSubjectDomainPolicy = value;
            }
        }
    }

    /// <summary>
    /// Pairs an access method, kept as a raw byte array, with a general name that is created in the
    /// constructor.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElAccessDescription : System.MarshalByRefObject
    {
        /// <summary>
        /// Stored and returned by reference without checks.
        /// </summary>
        protected internal byte[] FAccessMethod;

        /// <summary>
        /// AccessLocation has no setter, so callers fill in this object in place.
        /// </summary>
        protected internal TElGeneralName FGeneralName;

        public TElAccessDescription()
            : base()
        {
            FGeneralName = new TElGeneralName();
        }

        public byte[] AccessMethod
        {
            get
            {
                return FAccessMethod;
            }

            set
            {
                FAccessMethod = value;
            }
        }

        public TElGeneralName AccessLocation
        {
            get
            {
                return FGeneralName;
            }
        }
    }
}

namespace SBMessages
{
    using System;
    using System.Runtime.InteropServices;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Collections;
    using SBUtils;
    using SBConstants;
    using SBSocket;
    using SBPKCS7;
    using SBCryptoProv;

    /// <summary>
    /// Adds nothing to TElPKCS7Issuer beyond a parameterless constructor that calls the base one;
    /// being internal, it can only be used inside this assembly.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal class TElPKCS7FakedIssuer : SBPKCS7Utils.TElPKCS7Issuer
    {
        public TElPKCS7FakedIssuer()
            : base()
        {
        }
    }
}
