/*
 * Five control attribute classes, each deriving from TElControlAttribute, convert typed fields to
 * ASN.1 bytes and back. TElGetCRLAttribute and TElRevocationRequestAttribute build an ASN.1
 * SEQUENCE tree in SaveToBuffer, with the issuer name first and each optional element added only
 * when its field differs from its unset value. Their LoadFromBuffer methods walk the parsed tree
 * by position, checking element counts and tag types, and throw EElCertificateRequestError on a
 * mismatch. The other three classes each wrap one byte array as a single OCTET STRING and use a
 * size-probe convention in SaveToBuffer. Every class reports its OID through GetOID and has a
 * singleton MetaClass that can construct new instances.
 */
using System;

namespace
SBCMC
{
    /// <summary>
    /// Holds an issuer name, an optional CRL name, an optional time and optional reason flags,
    /// saved in that order inside one SEQUENCE.
    /// </summary>
    public class TElGetCRLAttribute : TElControlAttribute
    {
        /// <summary>
        /// The public OID property returns this value, and it is the only place the class names its
        /// attribute identifier.
        /// </summary>
        protected override byte[] GetOID()
        {
            return (byte[])(SBConstants.__Global.SB_CMC_OID_GET_CRL);
        }

        /// <summary>
        /// The setter stores the given object reference itself, and Destroy passes whatever is held
        /// here to FreeAndNil, so an assigned object should not also be freed elsewhere.
        /// </summary>
        private SBRDN.TElRelativeDistinguishedName FIssuerName;

        private SBRDN.TElRelativeDistinguishedName GetIssuerName()
        {
            return FIssuerName;
        }

        private void SetIssuerName(SBRDN.TElRelativeDistinguishedName Value)
        {
            FIssuerName = Value;
        }

        /// <summary>
        /// Null means no CRL name: SaveToBuffer then writes no element for it. LoadFromBuffer sets
        /// it to null again if parsing the candidate fails.
        /// </summary>
        private SBX509Ext.TElGeneralName FCRLName;

        private SBX509Ext.TElGeneralName GetCRLName()
        {
            return FCRLName;
        }

        private void SetCRLName(SBX509Ext.TElGeneralName Value)
        {
            FCRLName = Value;
        }

        /// <summary>
        /// DateTime.FromOADate(0) serves as the "not set" marker. A time equal to it is skipped on
        /// save, so that exact instant cannot be encoded.
        /// </summary>
        private DateTime FTime;

        private DateTime GetTime()
        {
            return FTime;
        }

        private void SetTime(DateTime Value)
        {
            FTime = Value;
        }

        /// <summary>
        /// A reason bitmask kept as an int. Zero means "no reasons" and is not written;
        /// WriteReasonFlags and ReadReasonFlags convert it to and from the BIT STRING content.
        /// </summary>
        private int FReasonFlags;

        private int GetReasons()
        {
            return FReasonFlags;
        }

        private void SetReasons(int Value)
        {
            FReasonFlags = Value;
        }

        /// <summary>
        /// Defaults match the sentinels that SaveToBuffer tests, so a fresh instance saves only the
        /// issuer name once one is assigned.
        /// </summary>
        public TElGetCRLAttribute() : base()
        {
            FIssuerName = null;
            FCRLName = null;
            FTime = DateTime.FromOADate(0);
            FReasonFlags = 0;
        }

        /// <summary>
        /// Frees the two owned object fields before the base class cleans up. Time and flags are
        /// value types and need nothing.
        /// </summary>
        public override void Destroy()
        {
            object obj;

            if (FIssuerName != null)
            {
                obj = FIssuerName;
                SBUtils.__Global.FreeAndNil(ref obj);
                FIssuerName = (SBRDN.TElRelativeDistinguishedName)(obj);
            }

            if (FCRLName != null)
            {
                obj = FCRLName;
                SBUtils.__Global.FreeAndNil(ref obj);
                FCRLName = (SBX509Ext.TElGeneralName)(obj);
            }

            base.Destroy();
        }

        /// <summary>
        /// Builds a temporary ASN.1 tree, lets the tree write itself into Buffer at StartIndex, and
        /// frees the tree in every case. The return value and the final Size come from the tree's
        /// own SaveToBuffer.
        /// </summary>
        public override bool SaveToBuffer(ref byte[] Buffer, int StartIndex, ref int Size)
        {
            SBASN1Tree.TElASN1ConstrainedTag Root;

            SBASN1Tree.TElASN1ConstrainedTag Tag;

            SBASN1Tree.TElASN1SimpleTag SimpleTag;

            bool result;
            Root = SBASN1Tree.TElASN1ConstrainedTag.CreateInstance();

            try
            {
                ((SBASN1Tree.TElASN1CustomTag)(Root)).TagId = (byte)(SBASN1.__Global.SB_ASN1_SEQUENCE);

                // AddField returns the index of the new child (true makes it constrained, false
                // simple), and GetField fetches it so the issuer name can fill it in.
                Tag = ((SBASN1Tree.TElASN1ConstrainedTag)(Root.GetField(Root.AddField(true))));
                // FIssuerName is dereferenced without a check, so IssuerName must be assigned
                // before saving.
                FIssuerName.SaveToTag(Tag);

                if (FCRLName != null)
                {
                    // The CRL name writes itself into a simple child tag.
                    SimpleTag = ((SBASN1Tree.TElASN1SimpleTag)(Root.GetField(Root.AddField(false))));
                    FCRLName.SaveToTag(SimpleTag);
                }

                if (FTime != DateTime.FromOADate(0))
                {
                    // With WriteHeader off, the tag emits Content as given, so the output of
                    // WriteGeneralizedTime is placed into the sequence unchanged.
                    SimpleTag = ((SBASN1Tree.TElASN1SimpleTag)(Root.GetField(Root.AddField(false))));
                    ((SBASN1Tree.TElASN1CustomTag)(SimpleTag)).WriteHeader = false;
                    SimpleTag.Content = SBASN1.__Global.WriteGeneralizedTime(FTime);
                }

                // Flags of zero are left out entirely, matching the default set by the
                // constructor.
                if (FReasonFlags != 0)
                {
                    SimpleTag = ((SBASN1Tree.TElASN1SimpleTag)(Root.GetField(Root.AddField(false))));
                    ((SBASN1Tree.TElASN1CustomTag)(SimpleTag)).WriteHeader = false;
                    // Same WriteHeader handling as the time element: the bytes from
                    // WriteReasonFlags go in as they are.
                    SimpleTag.Content = __Global.WriteReasonFlags(FReasonFlags);
                }

                result = Root.SaveToBuffer(ref Buffer, StartIndex, ref Size);
            }

            finally
            {
                // Runs even when a SaveToTag call throws, so the temporary tree is always
                // released.
                object obj = Root;
                SBUtils.__Global.FreeAndNil(ref obj);
                Root = (SBASN1Tree.TElASN1ConstrainedTag)(obj);
            }

            return result;
        }

        /// <summary>
        /// Parses Size bytes at StartIndex into a tree and fills the fields by position. Every
        /// structural problem raises EElCertificateRequestError, and the tree is freed in the
        /// finally block. Fields whose elements are absent keep their current values.
        /// </summary>
        public override void LoadFromBuffer(byte[] Buffer, int StartIndex, int Size)
        {
            SBASN1Tree.TElASN1ConstrainedTag Root;

            SBASN1Tree.TElASN1ConstrainedTag Tag;

            SBASN1Tree.TElASN1ConstrainedTag Tag2;

            SBASN1Tree.TElASN1CustomTag Subtag;

            int i;

            bool Corrupted;

            bool BadRoot;

            bool BadCount;

            bool TryName;

            object obj;
            Root = SBASN1Tree.TElASN1ConstrainedTag.CreateInstance();

            try
            {
                // Bytes that the ASN.1 parser cannot read are rejected before any field is
                // touched.
                if (!Root.LoadFromBuffer(Buffer, StartIndex, Size))
                {
                    throw new SBPKCS10.EElCertificateRequestError("Control attribute values is corrupted");
                }

                // The outer level must hold exactly one element, and that element must be
                // constrained (the SEQUENCE itself).
                BadRoot = Root.Count != 1;

                if (!BadRoot)
                {
                    BadRoot = !(Root.GetField(0).IsConstrained);
                }

                if (BadRoot)
                {
                    throw new SBPKCS10.EElCertificateRequestError("Control attribute values is corrupted");
                }

                Tag = ((SBASN1Tree.TElASN1ConstrainedTag)(Root.GetField(0)));
                // The sequence holds 1 to 4 children: the issuer name plus up to three optional
                // elements.
                BadCount = Tag.Count < 1;

                if (!BadCount)
                {
                    BadCount = Tag.Count > 4;
                }

                if (BadCount)
                {
                    throw new SBPKCS10.EElCertificateRequestError("Control attribute values is corrupted");
                }

                // Child 0 must be constrained because it is loaded as a relative distinguished
                // name.
                if (!(Tag.GetField(0).IsConstrained))
                {
                    throw new SBPKCS10.EElCertificateRequestError("Control attribute values is corrupted");
                }

                Tag2 = ((SBASN1Tree.TElASN1ConstrainedTag)(Tag.GetField(0)));
                // A new name object is created on each load and replaces the reference held in
                // FIssuerName.
                FIssuerName = new SBRDN.TElRelativeDistinguishedName();

                if (!FIssuerName.LoadFromTag(Tag2, false))
                {
                    throw new SBPKCS10.EElCertificateRequestError("Control attribute values is corrupted");
                }

                Corrupted = false;

                // A while loop is used so that a failed name parse can re-examine the same index
                // without advancing i.
                i = 1;
                while (i <= Tag.Count - 1)
                {
                    Subtag = Tag.GetField(i);
                    // Only index 1 is tried as a CRL name, and only once: after one failure
                    // Corrupted stays true, so the retry goes to the time/flags branch.
                    TryName = i == 1;

                    if (TryName)
                    {
                        TryName = !Corrupted;
                    }

                    if (TryName)
                    {
                        FCRLName = new SBX509Ext.TElGeneralName();

                        // On failure the half-built name is freed and the loop repeats with i
                        // still 1. Example: for [issuer, GeneralizedTime, BitString], if the
                        // GeneralName parse at i = 1 fails, the retry reads the time at i = 1 and
                        // the flags at i = 2.
                        if (!FCRLName.LoadFromTag(Subtag))
                        {
                            obj = FCRLName;
                            SBUtils.__Global.FreeAndNil(ref obj);
                            FCRLName = (SBX509Ext.TElGeneralName)(obj);
                            Corrupted = true;
                            // continue skips the i++ at the end of the loop, which gives the retry
                            // described above.
                            continue;
                        }
                    }

                    else
                    {
                        // A time is accepted only at index 1 or 2. A GeneralizedTime at index 3
                        // falls through to the BIT STRING test and is rejected.
                        if (((i == 1) || (i == 2)) && Subtag.CheckType(SBASN1.__Global.SB_ASN1_GENERALIZEDTIME, false))
                        {
                            FTime = SBUtils.__Global.GeneralizedTimeToDateTime(SBUtils.__Global.StringOfBytes(((SBASN1Tree.TElASN1SimpleTag)(Subtag)).Content));
                        }

                        else
                        {
                            // Reason flags may appear at any index from 1 up. A later BIT STRING
                            // overwrites an earlier one.
                            if (Subtag.CheckType(SBASN1.__Global.SB_ASN1_BITSTRING, false))
                            {
                                FReasonFlags = __Global.ReadReasonFlags(((SBASN1Tree.TElASN1SimpleTag)(Subtag)).Content);
                            }

                            else
                            {
                                // Any child that is neither a name, a time in an allowed position
                                // nor a BIT STRING rejects the whole attribute.
                                throw new SBPKCS10.EElCertificateRequestError("Control attribute values is corrupted");
                            }
                        }
                    }

                    i++;
                }
            }

            finally
            {
                // Frees the parsed tree whether parsing finished or threw. The field objects built
                // from it remain.
                obj = Root;
                SBUtils.__Global.FreeAndNil(ref obj);
                Root = (SBASN1Tree.TElASN1ConstrainedTag)(obj);
            }
        }

        /// <summary>
        /// Read-only view of the OID from GetOID.
        /// </summary>
        public byte[] OID
        {
            get
            {
                return GetOID();
            }
        }

        /// <summary>
        /// Reads and writes the same reference held in FIssuerName.
        /// </summary>
        public SBRDN.TElRelativeDistinguishedName IssuerName
        {
            get
            {
                TElGetCRLAttribute self = this;
                return self.GetIssuerName();
            }

            set
            {
                TElGetCRLAttribute self = this;
                self.SetIssuerName(value);
            }
        }

        /// <summary>
        /// Assigning null here drops the CRL name from the next SaveToBuffer.
        /// </summary>
        public SBX509Ext.TElGeneralName CRLName
        {
            get
            {
                TElGetCRLAttribute self = this;
                return self.GetCRLName();
            }

            set
            {
                TElGetCRLAttribute self = this;
                self.SetCRLName(value);
            }
        }

        /// <summary>
        /// Setting DateTime.FromOADate(0) clears the time for saving.
        /// </summary>
        public DateTime Time
        {
            get
            {
                TElGetCRLAttribute self = this;
                return self.GetTime();
            }

            set
            {
                TElGetCRLAttribute self = this;
                self.SetTime(value);
            }
        }

        /// <summary>
        /// Bitmask in the form that WriteReasonFlags and ReadReasonFlags use. Zero omits the
        /// element.
        /// </summary>
        public int Reasons
        {
            get
            {
                TElGetCRLAttribute self = this;
                return self.GetReasons();
            }

            set
            {
                TElGetCRLAttribute self = this;
                self.SetReasons(value);
            }
        }

        /// <summary>
        /// Returns the shared singleton, never a new MetaClass.
        /// </summary>
        public override TElControlAttribute.MetaClass GetMetaClass()
        {
            return TElGetCRLAttribute.MetaClass.fInstance;
        }

        public new class MetaClass : TElControlAttribute.MetaClass
        {
            public MetaClass() : base()
            {
            }

            /// <summary>
            /// The static constructor builds the one instance that fInstance, Instance and
            /// GetMetaClass share.
            /// </summary>
            static MetaClass()
            {
                fInstance = new TElGetCRLAttribute.MetaClass();
            }

            internal static readonly TElGetCRLAttribute.MetaClass fInstance;
            public static TElGetCRLAttribute.MetaClass Instance
            {
                get
                {
                    return fInstance;
                }
            }

            public override Type ActualType
            {
                get
                {
                    return typeof(TElGetCRLAttribute);
                }
            }

            /// <summary>
            /// Each call returns a new attribute with constructor defaults.
            /// </summary>
            public override object @new()
            {
                return new TElGetCRLAttribute();
            }
        }
    }

    /// <summary>
    /// Holds the issuer name, serial number and reason that are always written, then an optional
    /// invalidity date, shared secret and comment, in that order inside one SEQUENCE.
    /// </summary>
    public class TElRevocationRequestAttribute : TElControlAttribute
    {
        protected override byte[] GetOID()
        {
            return (byte[])(SBConstants.__Global.SB_CMC_OID_REVOKE_REQUEST);
        }

        /// <summary>
        /// Stored by reference and freed in Destroy, as in TElGetCRLAttribute.
        /// </summary>
        private SBRDN.TElRelativeDistinguishedName FIssuerName;

        private SBRDN.TElRelativeDistinguishedName GetIssuerName()
        {
            return FIssuerName;
        }

        private void SetIssuerName(SBRDN.TElRelativeDistinguishedName Value)
        {
            FIssuerName = Value;
        }

        /// <summary>
        /// The serial number is kept as an int, so it is written and read as a small INTEGER.
        /// </summary>
        private int FSerialNumber;

        private int GetSerialNumber()
        {
            return FSerialNumber;
        }

        private void SetSerialNumber(int Value)
        {
            FSerialNumber = Value;
        }

        /// <summary>
        /// Written as an INTEGER whose tag is then changed to ENUMERATED. The constructor default
        /// is 1.
        /// </summary>
        private int FReason;

        private int GetReason()
        {
            return FReason;
        }

        private void SetReason(int Value)
        {
            FReason = Value;
        }

        /// <summary>
        /// DateTime.FromOADate(0) marks "no invalidity date" and is never written.
        /// </summary>
        private DateTime FInvalidityDate;

        private DateTime GetInvalidityDate()
        {
            return FInvalidityDate;
        }

        private void SetInvalidityDate(DateTime Value)
        {
            FInvalidityDate = Value;
        }

        /// <summary>
        /// An empty or null array means no secret is written. The setter goes through CloneArray,
        /// but LoadFromBuffer assigns the parsed content directly.
        /// </summary>
        private byte[] FSharedSecret;

        private byte[] GetSharedSecret()
        {
            return FSharedSecret;
        }

        private void SetSharedSecret(byte[] Value)
        {
            FSharedSecret = SBUtils.__Global.CloneArray(Value);
        }

        /// <summary>
        /// An empty or null string means no comment element is written.
        /// </summary>
        private string FComment;

        private string GetComment()
        {
            return FComment;
        }

        private void SetComment(string Value)
        {
            FComment = Value;
        }

        /// <summary>
        /// Defaults: no issuer, serial 0, reason 1, no date, empty secret, empty comment.
        /// </summary>
        public TElRevocationRequestAttribute() : base()
        {
            FIssuerName = null;
            FSerialNumber = 0;
            FReason = 1;
            FInvalidityDate = DateTime.FromOADate(0);
            FSharedSecret = SBUtils.__Global.EmptyArray();
            FComment = "";
        }

        /// <summary>
        /// Only the issuer name is passed to FreeAndNil here. The byte array and string are left to
        /// the base class and the runtime.
        /// </summary>
        public override void Destroy()
        {
            object obj;

            if (FIssuerName != null)
            {
                obj = FIssuerName;
                SBUtils.__Global.FreeAndNil(ref obj);
                FIssuerName = (SBRDN.TElRelativeDistinguishedName)(obj);
            }

            base.Destroy();
        }

        /// <summary>
        /// Writes issuer, serial and reason unconditionally, then each optional element only when
        /// set. The tree is freed in finally, and the result and Size come from the tree's
        /// SaveToBuffer.
        /// </summary>
        public override bool SaveToBuffer(ref byte[] Buffer, int StartIndex, ref int Size)
        {
            SBASN1Tree.TElASN1ConstrainedTag Root;

            SBASN1Tree.TElASN1ConstrainedTag Tag;

            SBASN1Tree.TElASN1SimpleTag SimpleTag;

            bool result;
            Root = SBASN1Tree.TElASN1ConstrainedTag.CreateInstance();

            try
            {
                ((SBASN1Tree.TElASN1CustomTag)(Root)).TagId = (byte)(SBASN1.__Global.SB_ASN1_SEQUENCE);

                Tag = ((SBASN1Tree.TElASN1ConstrainedTag)(Root.GetField(Root.AddField(true))));
                // IssuerName must be assigned before saving, because it is dereferenced here
                // without a check.
                FIssuerName.SaveToTag(Tag);

                SimpleTag = ((SBASN1Tree.TElASN1SimpleTag)(Root.GetField(Root.AddField(false))));
                SBASN1Tree.__Global.ASN1WriteInteger(SimpleTag, FSerialNumber);

                SimpleTag = ((SBASN1Tree.TElASN1SimpleTag)(Root.GetField(Root.AddField(false))));
                // ASN1WriteInteger fills the tag as an INTEGER, and the next line retags it as
                // ENUMERATED. The order matters: writing after retagging could reset the tag.
                SBASN1Tree.__Global.ASN1WriteInteger(SimpleTag, FReason);
                ((SBASN1Tree.TElASN1CustomTag)(SimpleTag)).TagId = (byte)(SBASN1.__Global.SB_ASN1_ENUMERATED);

                if (FInvalidityDate != DateTime.FromOADate(0))
                {
                    SimpleTag = ((SBASN1Tree.TElASN1SimpleTag)(Root.GetField(Root.AddField(false))));
                    ((SBASN1Tree.TElASN1CustomTag)(SimpleTag)).WriteHeader = false;
                    // WriteHeader is off, so the bytes from WriteGeneralizedTime are emitted as
                    // they are.
                    SimpleTag.Content = SBASN1.__Global.WriteGeneralizedTime(FInvalidityDate);
                }

                // The null check lets a null secret behave like an empty one.
                if ((FSharedSecret != null ? FSharedSecret.Length : 0) > 0)
                {
                    SimpleTag = ((SBASN1Tree.TElASN1SimpleTag)(Root.GetField(Root.AddField(false))));
                    ((SBASN1Tree.TElASN1CustomTag)(SimpleTag)).WriteHeader = false;
                    SimpleTag.Content = SBASN1.__Global.WriteOctetString(FSharedSecret);
                }

                if ((FComment != null ? FComment.Length : 0) > 0)
                {
                    SimpleTag = ((SBASN1Tree.TElASN1SimpleTag)(Root.GetField(Root.AddField(false))));
                    ((SBASN1Tree.TElASN1CustomTag)(SimpleTag)).WriteHeader = false;
                    // The comment is encoded with WriteUTF8String, and the header is suppressed as
                    // for the other optional elements.
                    SimpleTag.Content = SBASN1.__Global.WriteUTF8String(FComment);
                }

                result = Root.SaveToBuffer(ref Buffer, StartIndex, ref Size);
            }

            finally
            {
                object obj = Root;
                SBUtils.__Global.FreeAndNil(ref obj);
                Root = (SBASN1Tree.TElASN1ConstrainedTag)(obj);
            }

            return result;
        }

        /// <summary>
        /// Parses Size bytes at StartIndex and fills fields by position: 0 issuer, 1 INTEGER
        /// serial, 2 ENUMERATED reason, then up to three optional elements. Every mismatch throws
        /// EElCertificateRequestError.
        /// </summary>
        public override void LoadFromBuffer(byte[] Buffer, int StartIndex, int Size)
        {
            SBASN1Tree.TElASN1ConstrainedTag Root;

            SBASN1Tree.TElASN1ConstrainedTag Tag;

            SBASN1Tree.TElASN1ConstrainedTag Tag2;

            SBASN1Tree.TElASN1CustomTag Subtag;

            bool IsTime;

            bool BadCount;

            bool BadRoot;

            int i;

            bool AtThird;

            bool AtFourth;

            bool SecretPosition;

            bool IsSecret;
            Root = SBASN1Tree.TElASN1ConstrainedTag.CreateInstance();

            try
            {
                if (!Root.LoadFromBuffer(Buffer, StartIndex, Size))
                {
                    throw new SBPKCS10.EElCertificateRequestError("Control attribute values is corrupted");
                }

                // The outer level must be exactly one constrained element.
                BadRoot = Root.Count != 1;

                if (!BadRoot)
                {
                    BadRoot = !(Root.GetField(0).IsConstrained);
                }

                if (BadRoot)
                {
                    throw new SBPKCS10.EElCertificateRequestError("Control attribute values is corrupted");
                }

                Tag = ((SBASN1Tree.TElASN1ConstrainedTag)(Root.GetField(0)));
                // The sequence holds 3 to 6 children: three required plus up to three optional
                // elements.
                BadCount = Tag.Count < 3;

                if (!BadCount)
                {
                    BadCount = Tag.Count > 6;
                }

                if (BadCount)
                {
                    throw new SBPKCS10.EElCertificateRequestError("Control attribute values is corrupted");
                }

                if (!(Tag.GetField(0).IsConstrained))
                {
                    throw new SBPKCS10.EElCertificateRequestError("Control attribute values is corrupted");
                }

                Tag2 = ((SBASN1Tree.TElASN1ConstrainedTag)(Tag.GetField(0)));
                // A new name object replaces the reference in FIssuerName on each load.
                FIssuerName = new SBRDN.TElRelativeDistinguishedName();

                if (!FIssuerName.LoadFromTag(Tag2, false))
                {
                    throw new SBPKCS10.EElCertificateRequestError("Control attribute values is corrupted");
                }

                Subtag = Tag.GetField(1);

                // The tag type is checked before ASN1ReadInteger so that a mis-tagged element is
                // rejected instead of being read as a number.
                if (!Subtag.CheckType(SBASN1.__Global.SB_ASN1_INTEGER, false))
                {
                    throw new SBPKCS10.EElCertificateRequestError("Control attribute values is corrupted");
                }

                FSerialNumber = SBASN1Tree.__Global.ASN1ReadInteger((SBASN1Tree.TElASN1SimpleTag)(Subtag));
                Subtag = Tag.GetField(2);

                // The reason must carry the ENUMERATED tag that SaveToBuffer sets.
                if (!Subtag.CheckType(SBASN1.__Global.SB_ASN1_ENUMERATED, false))
                {
                    throw new SBPKCS10.EElCertificateRequestError("Control attribute values is corrupted");
                }

                FReason = SBASN1Tree.__Global.ASN1ReadInteger((SBASN1Tree.TElASN1SimpleTag)(Subtag));

                // Optional elements are matched by position. Example: with 5 children [issuer,
                // serial, reason, OCTET STRING, UTF8String], i = 3 is not a time, so it becomes
                // the secret, and i = 4 becomes the comment.
                for (i = 3; i <= Tag.Count - 1; i++)
                {
                    Subtag = Tag.GetField(i);
                    // An invalidity date is recognised only as the first optional element, at
                    // index 3.
                    IsTime = i == 3;

                    if (IsTime)
                    {
                        IsTime = Subtag.CheckType(SBASN1.__Global.SB_ASN1_GENERALIZEDTIME, false);
                    }

                    if (IsTime)
                    {
                        FInvalidityDate = SBUtils.__Global.GeneralizedTimeToDateTime(SBUtils.__Global.StringOfBytes(((SBASN1Tree.TElASN1SimpleTag)(Subtag)).Content));
                    }

                    else
                    {
                        // A secret is accepted at index 3 (no date) or index 4 (after a date),
                        // never later.
                        AtThird = i == 3;
                        AtFourth = i == 4;
                        SecretPosition = AtThird;
                        if (!SecretPosition)
                        {
                            SecretPosition = AtFourth;
                        }

                        IsSecret = SecretPosition && Subtag.CheckType(SBASN1.__Global.SB_ASN1_OCTETSTRING, false);

                        if (IsSecret)
                        {
                            // The content is stored as parsed, without the CloneArray used by the
                            // SharedSecret setter.
                            FSharedSecret = ((SBASN1Tree.TElASN1SimpleTag)(Subtag)).Content;
                        }

                        else
                        {
                            // A UTF8String is accepted at any optional index, and a later one
                            // overwrites an earlier comment.
                            if (Subtag.CheckType(SBASN1.__Global.SB_ASN1_UTF8STRING, false))
                            {
                                FComment = SBStrUtils.__Global.UTF8ToStr(((SBASN1Tree.TElASN1SimpleTag)(Subtag)).Content);
                            }

                            else
                            {
                                // Any other element, such as a second date or a secret at index 5,
                                // rejects the attribute.
                                throw new SBPKCS10.EElCertificateRequestError("Control attribute values is corrupted");
                            }
                        }
                    }

                }
            }

            finally
            {
                // Frees the parsed tree on both success and failure.
                object obj = Root;
                SBUtils.__Global.FreeAndNil(ref obj);
                Root = (SBASN1Tree.TElASN1ConstrainedTag)(obj);
            }
        }

        /// <summary>
        /// Read-only view of the OID from GetOID.
        /// </summary>
        public byte[] OID
        {
            get
            {
                return GetOID();
            }
        }

        /// <summary>
        /// Reads and writes the same reference held in FIssuerName.
        /// </summary>
        public SBRDN.TElRelativeDistinguishedName IssuerName
        {
            get
            {
                TElRevocationRequestAttribute self = this;
                return self.GetIssuerName();
            }

            set
            {
                TElRevocationRequestAttribute self = this;
                self.SetIssuerName(value);
            }
        }

        /// <summary>
        /// Any int is accepted and is written by ASN1WriteInteger.
        /// </summary>
        public int SerialNumber
        {
            get
            {
                TElRevocationRequestAttribute self = this;
                return self.GetSerialNumber();
            }

            set
            {
                TElRevocationRequestAttribute self = this;
                self.SetSerialNumber(value);
            }
        }

        /// <summary>
        /// Stored as given and written under the ENUMERATED tag.
        /// </summary>
        public int Reason
        {
            get
            {
                TElRevocationRequestAttribute self = this;
                return self.GetReason();
            }

            set
            {
                TElRevocationRequestAttribute self = this;
                self.SetReason(value);
            }
        }

        /// <summary>
        /// Setting DateTime.FromOADate(0) omits the date on save.
        /// </summary>
        public DateTime InvalidityDate
        {
            get
            {
                TElRevocationRequestAttribute self = this;
                return self.GetInvalidityDate();
            }

            set
            {
                TElRevocationRequestAttribute self = this;
                self.SetInvalidityDate(value);
            }
        }

        /// <summary>
        /// The getter returns the stored array itself.
        /// </summary>
        public byte[] SharedSecret
        {
            get
            {
                TElRevocationRequestAttribute self = this;
                return self.GetSharedSecret();
            }

            set
            {
                TElRevocationRequestAttribute self = this;
                self.SetSharedSecret(value);
            }
        }

        /// <summary>
        /// Null and empty both mean "no comment" when saving.
        /// </summary>
        public string Comment
        {
            get
            {
                TElRevocationRequestAttribute self = this;
                return self.GetComment();
            }

            set
            {
                TElRevocationRequestAttribute self = this;
                self.SetComment(value);
            }
        }

        /// <summary>
        /// Returns the shared singleton MetaClass.
        /// </summary>
        public override TElControlAttribute.MetaClass GetMetaClass()
        {
            return TElRevocationRequestAttribute.MetaClass.fInstance;
        }

        public new class MetaClass : TElControlAttribute.MetaClass
        {
            public MetaClass() : base()
            {
            }

            /// <summary>
            /// Builds the single instance shared by fInstance, Instance and GetMetaClass.
            /// </summary>
            static MetaClass()
            {
                fInstance = new TElRevocationRequestAttribute.MetaClass();
            }

            internal static readonly TElRevocationRequestAttribute.MetaClass fInstance;
            public static TElRevocationRequestAttribute.MetaClass Instance
            {
                get
                {
                    return fInstance;
                }
            }

            public override Type ActualType
            {
                get
                {
                    return typeof(TElRevocationRequestAttribute);
                }
            }

            /// <summary>
            /// Each call returns a new attribute with constructor defaults.
            /// </summary>
            public override object @new()
            {
                return new TElRevocationRequestAttribute();
            }
        }
    }

    /// <summary>
    /// Wraps one byte array that is saved and loaded as a single OCTET STRING, with no outer
    /// SEQUENCE.
    /// </summary>
    public class TElRegistrationInformationAttribute : TElControlAttribute
    {
        protected override byte[] GetOID()
        {
            return (byte[])(SBConstants.__Global.SB_CMC_OID_REG_INFO);
        }

        /// <summary>
        /// Starts as EmptyArray, is released in Destroy, and is replaced on load.
        /// </summary>
        private byte[] FRegInfo;

        private byte[] GetRegInfo()
        {
            return FRegInfo;
        }

        private void SetRegInfo(byte[] Value)
        {
            FRegInfo = SBUtils.__Global.CloneArray(Value);
        }

        public TElRegistrationInformationAttribute() : base()
        {
            FRegInfo = SBUtils.__Global.EmptyArray();
        }

        public override void Destroy()
        {
            // The array is released before base cleanup runs.
            SBUtils.__Global.ReleaseArray(ref FRegInfo);
            base.Destroy();
        }

        /// <summary>
        /// Size-probe convention: Size is read as the available room and set to the encoded length.
        /// If the room is too small, nothing is copied and false is returned. Example: an encoding
        /// of 12 bytes with Size 0 gives Size 12 and false; a second call with Size 12 copies the
        /// 12 bytes to Buffer at StartIndex and returns true.
        /// </summary>
        public override bool SaveToBuffer(ref byte[] Buffer, int StartIndex, ref int Size)
        {
            byte[] Instance;

            bool result;
            Instance = SBASN1.__Global.WriteOctetString(FRegInfo);

            try
            {
                // A null encoding counts as length 0, so it always fits and copies nothing.
                if ((Instance != null ? Instance.Length : 0) > Size)
                {
                    Size = (Instance != null ? Instance.Length : 0);
                    result = false;
                }

                else
                {
                    Size = (Instance != null ? Instance.Length : 0);
                    result = true;
                    // The caller must supply a Buffer with at least StartIndex plus Size bytes,
                    // because only Size is compared here.
                    SBUtils.__Global.SBMove(Instance, 0, Buffer, StartIndex, Size);
                }
            }

            finally
            {
                // The temporary encoding is released whether or not it was copied.
                SBUtils.__Global.ReleaseArray(ref Instance);
            }

            return result;
        }

        /// <summary>
        /// Copies Size bytes at StartIndex and reads one simple ASN.1 value along with its tag.
        /// </summary>
        public override void LoadFromBuffer(byte[] Buffer, int StartIndex, int Size)
        {
            int Tag = 0;
            byte[] pv = SBStrUtils.__Global.SBCopy(Buffer, StartIndex, Size);
            byte[] Instance = SBASN1Tree.__Global.ASN1ReadSimpleValue(pv, ref Tag);
            // Empty content is rejected even under an OCTET STRING tag, so an attribute saved with
            // an empty RegInfo cannot be loaded back. Any tag other than OCTET STRING is rejected
            // too.
            if ((((Instance != null ? Instance.Length : 0) == 0) || (Tag != SBASN1.__Global.SB_ASN1_OCTETSTRING)))
            {
                throw new SBPKCS10.EElCertificateRequestError("Control attribute values is corrupted");
            }

            else
            {
                // The parsed content is stored directly, not through SetRegInfo.
                FRegInfo = Instance;
            }
        }

        public byte[] OID
        {
            get
            {
                return GetOID();
            }
        }

        /// <summary>
        /// The getter returns the stored array. The setter goes through CloneArray.
        /// </summary>
        public byte[] RegInfo
        {
            get
            {
                TElRegistrationInformationAttribute self = this;
                return self.GetRegInfo();
            }

            set
            {
                TElRegistrationInformationAttribute self = this;
                self.SetRegInfo(value);
            }
        }

        /// <summary>
        /// Returns the shared singleton MetaClass.
        /// </summary>
        public override TElControlAttribute.MetaClass GetMetaClass()
        {
            return TElRegistrationInformationAttribute.MetaClass.fInstance;
        }

        public new class MetaClass : TElControlAttribute.MetaClass
        {
            public MetaClass() : base()
            {
            }

            static MetaClass()
            {
                fInstance = new TElRegistrationInformationAttribute.MetaClass();
            }

            internal static readonly TElRegistrationInformationAttribute.MetaClass fInstance;
            public static TElRegistrationInformationAttribute.MetaClass Instance
            {
                get
                {
                    return fInstance;
                }
            }

            public override Type ActualType
            {
                get
                {
                    return typeof(TElRegistrationInformationAttribute);
                }
            }

            /// <summary>
            /// Each call returns a new attribute holding an empty RegInfo.
            /// </summary>
            public override object @new()
            {
                return new TElRegistrationInformationAttribute();
            }
        }
    }

    /// <summary>
    /// Wraps one byte array as a single OCTET STRING, with the same save and load rules as
    /// TElRegistrationInformationAttribute but under a different OID.
    /// </summary>
    public class TElResponseInformationAttribute : TElControlAttribute
    {
        protected override byte[] GetOID()
        {
            return (byte[])(SBConstants.__Global.SB_CMC_OID_RESPONSE_INFO);
        }

        /// <summary>
        /// Starts as EmptyArray, is released in Destroy, and is replaced on load.
        /// </summary>
        private byte[] FResponseInfo;

        private byte[] GetResponseInfo()
        {
            return FResponseInfo;
        }

        private void SetResponseInfo(byte[] Value)
        {
            FResponseInfo = SBUtils.__Global.CloneArray(Value);
        }

        public TElResponseInformationAttribute() : base()
        {
            FResponseInfo = SBUtils.__Global.EmptyArray();
        }

        public override void Destroy()
        {
            SBUtils.__Global.ReleaseArray(ref FResponseInfo);
            base.Destroy();
        }

        /// <summary>
        /// Writes the encoded OCTET STRING only if Size is at least its length. In every case Size
        /// is set to that length, so a call that returns false tells the caller how much room to
        /// provide.
        /// </summary>
        public override bool SaveToBuffer(ref byte[] Buffer, int StartIndex, ref int Size)
        {
            byte[] Instance;

            bool result;
            Instance = SBASN1.__Global.WriteOctetString(FResponseInfo);

            try
            {
                if ((Instance != null ? Instance.Length : 0) > Size)
                {
                    Size = (Instance != null ? Instance.Length : 0);
                    result = false;
                }

                else
                {
                    Size = (Instance != null ? Instance.Length : 0);
                    result = true;
                    SBUtils.__Global.SBMove(Instance, 0, Buffer, StartIndex, Size);
                }
            }

            finally
            {
                SBUtils.__Global.ReleaseArray(ref Instance);
            }

            return result;
        }

        /// <summary>
        /// Reads one simple value from the Size bytes at StartIndex. It must be a non-empty OCTET
        /// STRING, or EElCertificateRequestError is thrown.
        /// </summary>
        public override void LoadFromBuffer(byte[] Buffer, int StartIndex, int Size)
        {
            int Tag = 0;
            byte[] pv = SBStrUtils.__Global.SBCopy(Buffer, StartIndex, Size);
            byte[] Instance = SBASN1Tree.__Global.ASN1ReadSimpleValue(pv, ref Tag);
            if ((((Instance != null ? Instance.Length : 0) == 0) || (Tag != SBASN1.__Global.SB_ASN1_OCTETSTRING)))
            {
                throw new SBPKCS10.EElCertificateRequestError("Control attribute values is corrupted");
            }

            else
            {
                // Parsed content is assigned directly, bypassing the CloneArray used by the
                // setter.
                FResponseInfo = Instance;
            }
        }

        public byte[] OID
        {
            get
            {
                return GetOID();
            }
        }

        /// <summary>
        /// The setter goes through CloneArray. The getter returns the stored array.
        /// </summary>
        public byte[] ResponseInfo
        {
            get
            {
                TElResponseInformationAttribute self = this;
                return self.GetResponseInfo();
            }

            set
            {
                TElResponseInformationAttribute self = this;
                self.SetResponseInfo(value);
            }
        }

        public override TElControlAttribute.MetaClass GetMetaClass()
        {
            return TElResponseInformationAttribute.MetaClass.fInstance;
        }

        public new class MetaClass : TElControlAttribute.MetaClass
        {
            public MetaClass() : base()
            {
            }

            static MetaClass()
            {
                fInstance = new TElResponseInformationAttribute.MetaClass();
            }

            internal static readonly TElResponseInformationAttribute.MetaClass fInstance;
            public static TElResponseInformationAttribute.MetaClass Instance
            {
                get
                {
                    return fInstance;
                }
            }

            public override Type ActualType
            {
                get
                {
                    return typeof(TElResponseInformationAttribute);
                }
            }

            public override object @new()
            {
                return new TElResponseInformationAttribute();
            }
        }
    }

    /// <summary>
    /// Wraps one byte array as a single OCTET STRING under the query-pending OID, following the
    /// same encoding rules as the two classes above.
    /// </summary>
    public class TElQueryPendingAttribute : TElControlAttribute
    {
        protected override byte[] GetOID()
        {
            return (byte[])(SBConstants.__Global.SB_CMC_OID_QUERY_PENDING);
        }

        /// <summary>
        /// Starts as EmptyArray, is released in Destroy, and is replaced on load.
        /// </summary>
        private byte[] FQueryPending;

        private byte[] GetQueryPending()
        {
            return FQueryPending;
        }

        private void SetQueryPending(byte[] Value)
        {
            FQueryPending = SBUtils.__Global.CloneArray(Value);
        }

        public TElQueryPendingAttribute() : base()
        {
            FQueryPending = SBUtils.__Global.EmptyArray();
        }

        public override void Destroy()
        {
            SBUtils.__Global.ReleaseArray(ref FQueryPending);
            base.Destroy();
        }

        /// <summary>
        /// Same size-probe rule: a false result leaves Buffer untouched and sets Size to the needed
        /// length. A true result copies exactly Size bytes at StartIndex.
        /// </summary>
        public override bool SaveToBuffer(ref byte[] Buffer, int StartIndex, ref int Size)
        {
            byte[] Instance;

            bool result;
            Instance = SBASN1.__Global.WriteOctetString(FQueryPending);

            try
            {
                if ((Instance != null ? Instance.Length : 0) > Size)
                {
                    Size = (Instance != null ? Instance.Length : 0);
                    result = false;
                }

                else
                {
                    Size = (Instance != null ? Instance.Length : 0);
                    result = true;
                    SBUtils.__Global.SBMove(Instance, 0, Buffer, StartIndex, Size);
                }
            }

            finally
            {
                SBUtils.__Global.ReleaseArray(ref Instance);
            }

            return result;
        }

        /// <summary>
        /// Only a non-empty OCTET STRING is accepted. An empty value or any other tag throws
        /// EElCertificateRequestError.
        /// </summary>
        public override void LoadFromBuffer(byte[] Buffer, int StartIndex, int Size)
        {
            int Tag = 0;
            byte[] pv = SBStrUtils.__Global.SBCopy(Buffer, StartIndex, Size);
            byte[] Instance = SBASN1Tree.__Global.ASN1ReadSimpleValue(pv, ref Tag);
            if ((((Instance != null ? Instance.Length : 0) == 0) || (Tag != SBASN1.__Global.SB_ASN1_OCTETSTRING)))
            {
                throw new SBPKCS10.EElCertificateRequestError("Control attribute values is corrupted");
            }

            else
            {
                FQueryPending = Instance;
            }
        }

        public byte[] OID
        {
            get
            {
                return GetOID();
            }
        }

        /// <summary>
        /// The setter goes through CloneArray. The getter returns the stored array.
        /// </summary>
        public byte[] QueryPending
        {
            get
            {
                TElQueryPendingAttribute self = this;
                return self.GetQueryPending();
            }

            set
            {
                TElQueryPendingAttribute self = this;
                self.SetQueryPending(value);
            }
        }

        public override TElControlAttribute.MetaClass GetMetaClass()
        {
            return TElQueryPendingAttribute.MetaClass.fInstance;
        }

        public new class MetaClass : TElControlAttribute.MetaClass
        {
            public MetaClass() : base()
            {
            }

            static MetaClass()
            {
                fInstance = new TElQueryPendingAttribute.MetaClass();
            }

            internal static readonly TElQueryPendingAttribute.MetaClass fInstance;
            public static TElQueryPendingAttribute.MetaClass Instance
            {
                get
                {
                    return fInstance;
                }
            }

            public override Type ActualType
            {
                get
                {
                    return typeof(TElQueryPendingAttribute);
                }
            }

            /// <summary>
            /// Each call returns a new attribute holding an empty QueryPending array.
            /// </summary>
            public override object @new()
            {
                return new TElQueryPendingAttribute();
            }
        }
    }
}
