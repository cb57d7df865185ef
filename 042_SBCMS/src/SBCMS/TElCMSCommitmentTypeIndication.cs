/*
 * Represents a CMS commitment-type indication as six boolean flags for predefined OIDs plus a list
 * of custom OID content bytes. GetValues turns the state into ASN.1 buffers, each a SEQUENCE
 * holding one OBJECT IDENTIFIER, and appends them to the caller's list. SetValues clears the state
 * and decodes such buffers back, mapping known OIDs to flags and the rest to the custom list. The
 * single-buffer GetValue and SetValue overrides throw, so callers must use the list-based pair.
 * The custom list is created in the constructor and freed in Dispose, and Clear and both Values
 * methods use it without a null check.
 */
using System.Collections;
using System.Runtime.InteropServices;

using SBUtils;
using SBX509;
using SBStrUtils;
using SBASN1;
using SBASN1Tree;
using SBCrypto;
using SBRandom;
using SBCRL;
using SBPublicKeyCrypto;
using SBRSA;
using SBDSA;
using SBSymmetricCrypto;
using SBConstants;
using SBCMS;
using SBOCSPClient;
using SBOCSPCommon;
using SBWinCrypt;
using SBMIME;
using SBPDFCore;
using SBCryptoProv;

namespace SBCMS {
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElCMSCommitmentTypeIndication : TElCMSProperty {
        
        /// <summary>
        /// Tag bytes used both to build and to check fields: 0x30 is the ASN.1 constructed SEQUENCE
        /// tag and 0x06 is OBJECT IDENTIFIER.
        /// </summary>
        private const int SB_ASN1_SEQUENCE = 0x30;
        private const int SB_ASN1_OBJECT = 0x06;
        
        protected internal bool FProofOfOrigin;
        protected internal bool FProofOfReceipt;
        protected internal bool FProofOfDelivery;
        protected internal bool FProofOfSender;
        protected internal bool FProofOfApproval;
        protected internal bool FProofOfCreation;
        /// <summary>
        /// Entries are cast to byte[] as raw OID content, with no tag or length, which is the form
        /// DecodeIdentifier returns.
        /// </summary>
        protected internal ArrayList FCustomIdentifiers;
        
        protected internal override byte[] GetObjectID() {
            return SBConstants.__Global.SB_OID_COMMITMENT_TYPE;
        }
        
        protected internal override byte[] GetValue() {
            throw new EElCMSError("This method is not implemented. Use GetValues instead.");
        }
        
        protected internal override void SetValue(byte[] Value) {
            throw new EElCMSError("This method is not implemented. Use SetValues instead.");
        }
        
        /// <summary>
        /// Values is appended to, not cleared. Order is fixed: origin, receipt, delivery, sender,
        /// approval, creation, then custom entries in list order. For example, with ProofOfOrigin
        /// and ProofOfCreation set and one custom entry, three buffers are appended.
        /// </summary>
        protected internal void GetValues(ArrayList Values) {
            if (FProofOfOrigin) Values.Add(EncodeIdentifier(__Global.SB_OID_CTI_PROOF_OF_ORIGIN));
            if (FProofOfReceipt) Values.Add(EncodeIdentifier(__Global.SB_OID_CTI_PROOF_OF_RECEIPT));
            if (FProofOfDelivery) Values.Add(EncodeIdentifier(__Global.SB_OID_CTI_PROOF_OF_DELIVERY));
            if (FProofOfSender) Values.Add(EncodeIdentifier(__Global.SB_OID_CTI_PROOF_OF_SENDER));
            if (FProofOfApproval) Values.Add(EncodeIdentifier(__Global.SB_OID_CTI_PROOF_OF_APPROVAL));
            if (FProofOfCreation) Values.Add(EncodeIdentifier(__Global.SB_OID_CTI_PROOF_OF_CREATION));
            for (var i = 0; i <= FCustomIdentifiers.Count - 1; i++) Values.Add(EncodeIdentifier(FCustomIdentifiers[i] as byte[]));
        }
        
        protected internal void SetValues(ArrayList Values) {
            // Clearing first makes this a full replacement, so any flag whose OID is absent from
            // Values ends up false.
            Clear();
            var i = 0;
            while (i <= Values.Count - 1) {
                var tmp = DecodeIdentifier(Values[i] as byte[]);
                // A buffer that fails to parse, or lacks an OBJECT IDENTIFIER as the first element
                // of its single top-level SEQUENCE, decodes to an empty buffer and is skipped
                // without error.
                if ((tmp == null ? 0 : tmp.Length) != 0) {
                    // A repeated known OID just sets its flag again, but an unknown OID is added
                    // on every occurrence, so custom duplicates are kept.
                    if (SBUtils.__Global.CompareContent(tmp, __Global.SB_OID_CTI_PROOF_OF_ORIGIN)) FProofOfOrigin = true;
                    else if (SBUtils.__Global.CompareContent(tmp, __Global.SB_OID_CTI_PROOF_OF_RECEIPT)) FProofOfReceipt = true;
                    else if (SBUtils.__Global.CompareContent(tmp, __Global.SB_OID_CTI_PROOF_OF_DELIVERY)) FProofOfDelivery = true;
                    else if (SBUtils.__Global.CompareContent(tmp, __Global.SB_OID_CTI_PROOF_OF_SENDER)) FProofOfSender = true;
                    else if (SBUtils.__Global.CompareContent(tmp, __Global.SB_OID_CTI_PROOF_OF_APPROVAL)) FProofOfApproval = true;
                    else if (SBUtils.__Global.CompareContent(tmp, __Global.SB_OID_CTI_PROOF_OF_CREATION)) FProofOfCreation = true;
                    else FCustomIdentifiers.Add(tmp);
                }
                i++;
            }
        }
        
        protected override void Dispose(bool Disposing) {
            // When FInDestructor is set, this returns before the finally block, so neither the
            // list nor the base class is disposed here.
            if (FInDestructor) return;
            try {
                if (Disposing) {
                    // FreeAndNil takes an object by reference, so the field goes through a
                    // temporary and is cast back afterwards.
                    object tempObject0 = FCustomIdentifiers;
                    SBUtils.__Global.FreeAndNil(ref tempObject0);
                    FCustomIdentifiers = tempObject0 as ArrayList;
                }
            }
            finally {
                base.Dispose(Disposing);
            }
        }
        
        public TElCMSCommitmentTypeIndication() {
            // Created here because Clear, GetValues and SetValues dereference it directly.
            FCustomIdentifiers = new ArrayList();
        }
        
        
        public void Clear() {
            FCustomIdentifiers.Clear();
            FProofOfOrigin = false;
            FProofOfReceipt = false;
            FProofOfDelivery = false;
            FProofOfSender = false;
            FProofOfApproval = false;
            FProofOfCreation = false;
        }
        
        public bool ProofOfOrigin {
            get { return FProofOfOrigin; }
            set { FProofOfOrigin = value; }
        }
        
        public bool ProofOfReceipt {
            get { return FProofOfReceipt; }
            set { FProofOfReceipt = value; }
        }
        
        public bool ProofOfDelivery {
            get { return FProofOfDelivery; }
            set { FProofOfDelivery = value; }
        }
        
        public bool ProofOfSender {
            get { return FProofOfSender; }
            set { FProofOfSender = value; }
        }
        
        public bool ProofOfApproval {
            get { return FProofOfApproval; }
            set { FProofOfApproval = value; }
        }
        
        public bool ProofOfCreation {
            get { return FProofOfCreation; }
            set { FProofOfCreation = value; }
        }
        
        /// <summary>
        /// Returns the live list, so callers can add OID content bytes directly, and GetValues will
        /// encode them.
        /// </summary>
        public ArrayList CustomIdentifiers {
            get { return FCustomIdentifiers; }
        }
        
        private byte[] EncodeIdentifier(byte[] OID) {
            byte[] tagBuff = null;
            var tag = new TElASN1ConstrainedTag();
            try {
                tag.TagId = SB_ASN1_SEQUENCE;
                var field = ((tag.GetField(tag.AddField(false))) as TElASN1SimpleTag);
                field.TagId = SB_ASN1_OBJECT;
                field.Content = OID;
                int tagLen = 0;
                // SaveToBuffer is called twice. The first call, with an empty buffer, reports the
                // needed length in tagLen. The buffer is then sized to that length, and the second
                // call writes the encoding into it.
                tag.SaveToBuffer(ref tagBuff, ref tagLen);
                SBUtils.__Global.SetLength(ref tagBuff, tagLen);
                tag.SaveToBuffer(ref tagBuff, ref tagLen);
                SBUtils.__Global.SetLength(ref tagBuff, tagLen);
            }
            finally {
                object tempObject1 = tag;
                // Freed in finally, so the tag is released even when encoding throws.
                SBUtils.__Global.FreeAndNil(ref tempObject1);
                tag = tempObject1 as TElASN1ConstrainedTag;
            }
            return tagBuff;
        }
        
        /// <summary>
        /// Any elements after the first inside the SEQUENCE are ignored.
        /// </summary>
        private byte[] DecodeIdentifier(byte[] Value) {
            byte[] result = SBUtils.__Global.EmptyBuffer;
            var tag = new TElASN1ConstrainedTag();
            try {
                if (tag.LoadFromBuffer(Value) && tag.Count == 1 && tag.GetField(0).CheckType(SB_ASN1_SEQUENCE, true)) {
                    var seq = (tag.GetField(0) as TElASN1ConstrainedTag);
                    if (seq.Count > 0 && seq.GetField(0).CheckType(SB_ASN1_OBJECT, false)) result = (seq.GetField(0) as TElASN1SimpleTag).Content;
                }
            }
            finally {
                object tempObject2 = tag;
                SBUtils.__Global.FreeAndNil(ref tempObject2);
                tag = tempObject2 as TElASN1ConstrainedTag;
            }
            return result;
        }
    }
}
