/*
 * Parses the value of a Subject Directory Attributes extension into a PKCS#7 attribute list.
 * SetValue clears the list and expects one SEQUENCE of attribute SEQUENCEs. Each attribute that
 * has exactly an OID and a SET adds one entry: the OID plus every SET member, re-encoded as bytes.
 * Malformed outer data leaves the list empty without raising an error, and malformed entries are
 * skipped.
 */
using SBTypes;
using SBUtils;
using SBConstants;
using SBASN1;
using SBASN1Tree;
using SBX509;
using SBPKCS7Utils;
using static SBUtils.__Global;
using static SBASN1Tree.__Global;

namespace SBX509Ext {
// IMPLEMENTATION: TElSubjectDirectoryAttributesExtension

    /// <summary>
    /// Represents a Subject Directory Attributes extension.
    /// </summary>
    /// <remarks>
    ///	The <b>TElSubjectDirectoryAttributesExtension</b> class represents a Subject Directory Attributes 
    /// certificate Extension. 
    /// </remarks>
    public class TElSubjectDirectoryAttributesExtension : TElCustomExtension {
        /// <summary>
        /// Parsed attributes. The list is created in the constructor and emptied by Clear and at
        /// the start of SetValue.
        /// </summary>
        private TElPKCS7Attributes FAttributes;

        protected internal override void Clear() {
            base.Clear();
            FAttributes.Count = 0;
        }


        /// <summary>
        /// Returns a fixed byte buffer as this extension's OID. SetOID ignores assignments, so the
        /// OID cannot change.
        /// </summary>
        protected internal override byte[] GetOID() {
            return (byte[])(TBufferTypeConst)"U\u001D\t";
        }


        protected internal override void SetOID(byte[] Value) {
            return;
        }


        /// <summary>
        /// The attribute list is reset first, so a failed or partial parse never mixes old and new
        /// entries. If the outer tag is not a single SEQUENCE, the method returns quietly with an
        /// empty list.
        /// </summary>
        protected internal override void SetValue(byte[] Value) {
            base.SetValue(Value);
            FAttributes.Count = 0;
            TElASN1ConstrainedTag Tag = new TElASN1ConstrainedTag();
            TElASN1ConstrainedTag Seq, Att, Vals;
            byte[] Data = null;
            int i;

            try {
                if (!(Tag.LoadFromBuffer(Value) && (Tag.Count == 1) &&
                    Tag.GetField(0).CheckType((byte)(SB_ASN1_SEQUENCE), true)))
                    return;

                Seq = Tag.GetField(0) as TElASN1ConstrainedTag;

                int stop = ((TElASN1ConstrainedTag)Seq).Count - 1;
                for (i = 0; i <= stop; i++) {
                    // An entry that is not a SEQUENCE, or is not exactly OID plus SET, is skipped
                    // instead of failing the whole extension.
                    if (!Seq.GetField(i).CheckType((byte)(SB_ASN1_SEQUENCE), 
                        true)) {
                        continue;
                    }
                    Att = Seq.GetField(i) as TElASN1ConstrainedTag;
                    if (Att.Count != 2 || !Att.GetField(0).CheckType((byte)(SB_ASN1_OBJECT), false) ||
                        !Att.GetField(1).CheckType((byte)(SB_ASN1_SET), true))
                        continue;

                    // Grows the list by one and writes the OID into the new last slot. The inner
                    // loop below fills that same slot's values.
                    FAttributes.Count = FAttributes.Count + 1;
                    FAttributes[FAttributes.Count-1] = ((TElASN1SimpleTag)Att.GetField(0)).Content;
                    Vals = Att.GetField(1) as TElASN1ConstrainedTag;
                    int stop1 = ((TElASN1ConstrainedTag)Vals).Count - 1;
                    // Each member of the SET is written out as a complete encoded tag and added to
                    // the current attribute's values. An empty SET gives an attribute with no
                    // values.
                    for (int j = 0; j <= stop1; j++) {
                        int bufPos = 0;
                        Vals.GetField(j).SaveToBuffer(ref Data, ref bufPos);
                        SetLength(ref Data, bufPos);
                        Vals.GetField(j).SaveToBuffer(ref Data, ref bufPos);
                        SetLength(ref Data, bufPos);
                        FAttributes.get_Values(FAttributes.Count - 1).Add(Data);
                    }
                }
            }
            finally{
                // Frees the parsed tree on every path, including the early returns above.
                object TagObj = Tag;
                FreeAndNil(ref TagObj);
                Tag = TagObj as TElASN1ConstrainedTag;
            }
        }


        public TElSubjectDirectoryAttributesExtension() :
            base()
        {
            FAttributes = new TElPKCS7Attributes();
        }


        public TElPKCS7Attributes Attributes
        {
            get { return FAttributes; }
        }
    }
}
