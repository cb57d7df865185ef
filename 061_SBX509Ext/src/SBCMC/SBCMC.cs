/*
 * Maps CMC-style PKI request and response messages to and from ASN.1 buffers, and wraps individual
 * control attributes. TElPKIData and TElPKIResponse each own parallel ArrayLists of tagged items;
 * SaveToBuffer builds one outer SEQUENCE holding one inner SEQUENCE per list in a fixed order, and
 * LoadFromBuffer checks that layout and rebuilds the items by position. TElControlAttribute views
 * a TElTaggedAttribute it does not own, and its MetaClass picks a subclass by attribute OID, such
 * as TElIdentificationAttribute, which stores a UTF8String. TElPendInfo holds a pending token and
 * time.
 */
using System;
using System.Collections;
namespace SBCMC {
    /// <summary>
    /// Full PKI request holding four ordered sequences: control attributes, requests, content infos
    /// and other messages. The object owns every entry in its lists and frees them in Destroy.
    /// </summary>
    public class TElPKIData : SBUtils.TSBDisposableBase {
        /// <summary>
        /// Holds TElTaggedAttribute entries. SaveToBuffer and Destroy cast each entry to that type
        /// with as, so anything a caller adds through ControlSequence must be a TElTaggedAttribute.
        /// </summary>
        private ArrayList FControlSequence;
        /// <summary>
        /// Holds TElTaggedRequest entries and is written as the second inner SEQUENCE.
        /// </summary>
        private ArrayList FReqSequence;
        /// <summary>
        /// Holds TElTaggedContentInfo entries and is written as the third inner SEQUENCE.
        /// </summary>
        private ArrayList FCMSSequence;
        /// <summary>
        /// Holds TElOtherMsg entries and is written as the fourth and last inner SEQUENCE.
        /// </summary>
        private ArrayList FOtherMsgSequence;
        
        public TElPKIData()
            : base() {
            FControlSequence = new ArrayList();
            FReqSequence = new ArrayList();
            FCMSSequence = new ArrayList();
            FOtherMsgSequence = new ArrayList();
        }
        
        /// <summary>
        /// Frees the items in every list before the lists themselves, because the lists are the
        /// only way to reach the items. base.Destroy runs last, after all four lists are released.
        /// </summary>
        public override void Destroy() {
            Object o;
            {
                int stop = FControlSequence.Count - 1;
                for (int i = 0; i <= stop; i++) {
                    // The as cast leaves o null for an entry of another type, so only entries of
                    // the expected type reach FreeAndNil as objects.
                    o = FControlSequence[i] as TElTaggedAttribute;
                    {
                        Object tempObj = o;
                        SBUtils.__Global.FreeAndNil(ref tempObj);
                        o = tempObj;
                    }
                }
            }
            {
                int stop = FReqSequence.Count - 1;
                for (int i = 0; i <= stop; i++) {
                    o = FReqSequence[i] as TElTaggedRequest;
                    {
                        Object tempObj2 = o;
                        SBUtils.__Global.FreeAndNil(ref tempObj2);
                        o = tempObj2;
                    }
                }
            }
            {
                int stop = FCMSSequence.Count - 1;
                for (int i = 0; i <= stop; i++) {
                    o = FCMSSequence[i] as TElTaggedContentInfo;
                    {
                        Object tempObj3 = o;
                        SBUtils.__Global.FreeAndNil(ref tempObj3);
                        o = tempObj3;
                    }
                }
            }
            {
                int stop = FOtherMsgSequence.Count - 1;
                for (int i = 0; i <= stop; i++) {
                    o = FOtherMsgSequence[i] as TElOtherMsg;
                    {
                        Object tempObj4 = o;
                        SBUtils.__Global.FreeAndNil(ref tempObj4);
                        o = tempObj4;
                    }
                }
            }
            {
                // Each list is released through a temporary because FreeAndNil takes an Object by
                // ref, and the field then receives whatever FreeAndNil leaves in the temporary.
                Object tempObj5 = FControlSequence;
                SBUtils.__Global.FreeAndNil(ref tempObj5);
                FControlSequence = (ArrayList)tempObj5;
            }
            {
                Object tempObj6 = FReqSequence;
                SBUtils.__Global.FreeAndNil(ref tempObj6);
                FReqSequence = (ArrayList)tempObj6;
            }
            {
                Object tempObj7 = FCMSSequence;
                SBUtils.__Global.FreeAndNil(ref tempObj7);
                FCMSSequence = (ArrayList)tempObj7;
            }
            {
                Object tempObj8 = FOtherMsgSequence;
                SBUtils.__Global.FreeAndNil(ref tempObj8);
                FOtherMsgSequence = (ArrayList)tempObj8;
            }
            base.Destroy();
        }
        
        /// <summary>
        /// Builds a fresh ASN.1 tree on each call and hands the actual encoding, the returned
        /// success flag and the handling of Size to the tree's own SaveToBuffer. Example: an object
        /// with all four lists empty is written as an outer SEQUENCE holding four empty SEQUENCEs.
        /// </summary>
        public bool SaveToBuffer(ref byte[] Buffer, int StartIndex, ref int Size) {
            SBASN1Tree.TElASN1ConstrainedTag tag = SBASN1Tree.TElASN1ConstrainedTag.CreateInstance();
            try {
                // Tag id 48 (0x30) is the ASN.1 SEQUENCE tag, used for the outer wrapper and for
                // each of the four inner lists.
                tag.TagId = ((byte)(48));
                {
                    // AddField(true) returns the index of the new field, and GetField fetches it;
                    // the true argument yields a constrained tag, which the as cast to
                    // TElASN1ConstrainedTag depends on.
                    SBASN1Tree.TElASN1CustomTag tempObj = tag.GetField(tag.AddField(true));
                    SBASN1Tree.TElASN1ConstrainedTag repTag = tempObj as SBASN1Tree.TElASN1ConstrainedTag;
                    repTag.TagId = ((byte)(48));
                    {
                        int stop = FControlSequence.Count - 1;
                        for (int i = 0; i <= stop; i++) {
                            // Each entry gets its own constrained child, and the entry fills it
                            // through SaveToTag, so list order becomes encoding order.
                            SBASN1Tree.TElASN1CustomTag fTag = repTag.GetField(repTag.AddField(true));
                            TElTaggedAttribute TaggedAttr = FControlSequence[i] as TElTaggedAttribute;
                            TaggedAttr.SaveToTag((SBASN1Tree.TElASN1ConstrainedTag)fTag);
                        }
                    }
                }
                {
                    // The second inner SEQUENCE must follow the control one, because
                    // LoadFromBuffer reads the four sequences by position (0 to 3), not by
                    // content.
                    SBASN1Tree.TElASN1CustomTag tempObj2 = tag.GetField(tag.AddField(true));
                    SBASN1Tree.TElASN1ConstrainedTag repTag2 = tempObj2 as SBASN1Tree.TElASN1ConstrainedTag;
                    repTag2.TagId = ((byte)(48));
                    {
                        int stop = FReqSequence.Count - 1;
                        for (int i = 0; i <= stop; i++) {
                            SBASN1Tree.TElASN1CustomTag fTag = repTag2.GetField(repTag2.AddField(true));
                            TElTaggedRequest TaggedReq = FReqSequence[i] as TElTaggedRequest;
                            TaggedReq.SaveToTag((SBASN1Tree.TElASN1ConstrainedTag)fTag);
                        }
                    }
                }
                {
                    SBASN1Tree.TElASN1CustomTag tempObj3 = tag.GetField(tag.AddField(true));
                    SBASN1Tree.TElASN1ConstrainedTag repTag3 = tempObj3 as SBASN1Tree.TElASN1ConstrainedTag;
                    repTag3.TagId = ((byte)(48));
                    {
                        int stop = FCMSSequence.Count - 1;
                        for (int i = 0; i <= stop; i++) {
                            SBASN1Tree.TElASN1CustomTag fTag = repTag3.GetField(repTag3.AddField(true));
                            TElTaggedContentInfo TaggedCMS = FCMSSequence[i] as TElTaggedContentInfo;
                            TaggedCMS.SaveToTag((SBASN1Tree.TElASN1ConstrainedTag)fTag);
                        }
                    }
                }
                {
                    SBASN1Tree.TElASN1CustomTag tempObj4 = tag.GetField(tag.AddField(true));
                    SBASN1Tree.TElASN1ConstrainedTag repTag4 = tempObj4 as SBASN1Tree.TElASN1ConstrainedTag;
                    repTag4.TagId = ((byte)(48));
                    {
                        int stop = FOtherMsgSequence.Count - 1;
                        for (int i = 0; i <= stop; i++) {
                            SBASN1Tree.TElASN1CustomTag fTag = repTag4.GetField(repTag4.AddField(true));
                            TElOtherMsg fOtherMsg = FOtherMsgSequence[i] as TElOtherMsg;
                            fOtherMsg.SaveToTag((SBASN1Tree.TElASN1ConstrainedTag)fTag);
                        }
                    }
                }
                // Only reached once all four inner sequences are filled. The finally block frees
                // the tree whether this succeeds, returns false or throws.
                return tag.SaveToBuffer(ref Buffer, StartIndex, ref Size);
            }
            finally {
                Object tempObj5 = tag;
                SBUtils.__Global.FreeAndNil(ref tempObj5);
                tag = (SBASN1Tree.TElASN1ConstrainedTag)tempObj5;
            }
        }
        
        /// <summary>
        /// Parses Buffer[StartIndex .. StartIndex+Size) and appends the decoded items to the
        /// existing lists, which are not cleared first, so loading twice doubles the entries. Any
        /// layout mismatch throws EElCertificateRequestError.
        /// </summary>
        public void LoadFromBuffer(byte[] Buffer, int StartIndex, int Size) {
            SBASN1Tree.TElASN1ConstrainedTag tag = SBASN1Tree.TElASN1ConstrainedTag.CreateInstance();
            try {
                // The parsed buffer becomes a container tag, so the real message is its first
                // field, and a container with no fields or a primitive first field is rejected.
                if (!tag.LoadFromBuffer(Buffer, StartIndex, Size))
                    throw new SBPKCS10.EElCertificateRequestError("Invalid full PKI request data");
                if ((tag.Count == 0) || !tag.GetField(0).IsConstrained)
                    throw new SBPKCS10.EElCertificateRequestError("Invalid full PKI request data");
                // From here tag refers to the message SEQUENCE itself, not to the container it was
                // parsed into.
                tag = (SBASN1Tree.TElASN1ConstrainedTag)tag.GetField(0);
                // The message must hold exactly four fields, each passing CheckType(48, true),
                // matching the layout SaveToBuffer writes; three or five fields fail even if they
                // are all SEQUENCEs.
                if (!tag.CheckType(48, true) || (tag.Count != 4) || !tag.GetField(0).CheckType(48, true) || 
                    !tag.GetField(1).CheckType(48, true) || !tag.GetField(2).CheckType(48, true) || !tag.GetField(3).CheckType(48, true))
                    throw new SBPKCS10.EElCertificateRequestError("Invalid full PKI request data");
                SBASN1Tree.TElASN1ConstrainedTag CtrlSeqTag = (SBASN1Tree.TElASN1ConstrainedTag)tag.GetField(0);
                {
                    int stop = CtrlSeqTag.Count - 1;
                    for (int i = 0; i <= stop; i++) {
                        // A new record is made per child. If LoadFromTag throws, the record is not
                        // yet in the list, so it is freed here before the exception is rethrown.
                        // Records already added for earlier children stay in the lists.
                        TElTaggedAttribute AddRec = new TElTaggedAttribute();
                        try {
                            // Every child is cast to TElASN1ConstrainedTag, so a primitive child
                            // inside a list fails at the cast and goes through the same catch.
                            AddRec.LoadFromTag((SBASN1Tree.TElASN1ConstrainedTag)CtrlSeqTag.GetField(i));
                            FControlSequence.Add(AddRec);
                        }
                        catch (Exception) {
                            Object tempObj = AddRec;
                            SBUtils.__Global.FreeAndNil(ref tempObj);
                            AddRec = (TElTaggedAttribute)tempObj;
                            throw;
                        }
                    }
                }
                // CtrlSeqTag is reused for each of the remaining sequences; field 1 holds the
                // requests.
                CtrlSeqTag = (SBASN1Tree.TElASN1ConstrainedTag)tag.GetField(1);
                {
                    int stop = CtrlSeqTag.Count - 1;
                    for (int i = 0; i <= stop; i++) {
                        TElTaggedRequest AddRec = new TElTaggedRequest();
                        try {
                            AddRec.LoadFromTag((SBASN1Tree.TElASN1ConstrainedTag)CtrlSeqTag.GetField(i));
                            FReqSequence.Add(AddRec);
                        }
                        catch (Exception) {
                            Object tempObj2 = AddRec;
                            SBUtils.__Global.FreeAndNil(ref tempObj2);
                            AddRec = (TElTaggedRequest)tempObj2;
                            throw;
                        }
                    }
                }
                // Field 2 holds the content infos.
                CtrlSeqTag = (SBASN1Tree.TElASN1ConstrainedTag)tag.GetField(2);
                {
                    int stop = CtrlSeqTag.Count - 1;
                    for (int i = 0; i <= stop; i++) {
                        TElTaggedContentInfo AddRec = new TElTaggedContentInfo();
                        try {
                            AddRec.LoadFromTag((SBASN1Tree.TElASN1ConstrainedTag)CtrlSeqTag.GetField(i));
                            FCMSSequence.Add(AddRec);
                        }
                        catch (Exception) {
                            Object tempObj3 = AddRec;
                            SBUtils.__Global.FreeAndNil(ref tempObj3);
                            AddRec = (TElTaggedContentInfo)tempObj3;
                            throw;
                        }
                    }
                }
                // Field 3 holds the other messages.
                CtrlSeqTag = (SBASN1Tree.TElASN1ConstrainedTag)tag.GetField(3);
                {
                    int stop = CtrlSeqTag.Count - 1;
                    for (int i = 0; i <= stop; i++) {
                        TElOtherMsg AddRec = new TElOtherMsg();
                        try {
                            AddRec.LoadFromTag((SBASN1Tree.TElASN1ConstrainedTag)CtrlSeqTag.GetField(i));
                            FOtherMsgSequence.Add(AddRec);
                        }
                        catch (Exception) {
                            Object tempObj4 = AddRec;
                            SBUtils.__Global.FreeAndNil(ref tempObj4);
                            AddRec = (TElOtherMsg)tempObj4;
                            throw;
                        }
                    }
                }
            }
            finally {
                Object tempObj5 = tag;
                SBUtils.__Global.FreeAndNil(ref tempObj5);
                tag = (SBASN1Tree.TElASN1ConstrainedTag)tempObj5;
            }
        }
        
        /// <summary>
        /// Returns the live list rather than a copy, so entries a caller adds here are saved by
        /// SaveToBuffer and freed by Destroy.
        /// </summary>
        public ArrayList ControlSequence {
            get { return FControlSequence; }
        }
        
        public ArrayList ReqSequence {
            get { return FReqSequence; }
        }
        
        public ArrayList CMSSequence {
            get { return FCMSSequence; }
        }
        
        public ArrayList OtherMsgSequence {
            get { return FOtherMsgSequence; }
        }
    }
    
    /// <summary>
    /// Full PKI response: the same scheme as TElPKIData but with three sequences, namely control
    /// attributes, content infos and other messages, and no request list.
    /// </summary>
    public class TElPKIResponse : SBUtils.TSBDisposableBase {
        private ArrayList FControlSequence;
        private ArrayList FCMSSequence;
        private ArrayList FOtherMsgSequence;
        
        public TElPKIResponse()
            : base() {
            FControlSequence = new ArrayList();
            FCMSSequence = new ArrayList();
            FOtherMsgSequence = new ArrayList();
        }
        
        /// <summary>
        /// Same order as in TElPKIData: the items in each list are freed first, then the three
        /// lists, then base.Destroy.
        /// </summary>
        public override void Destroy() {
            Object o;
            {
                int stop = FControlSequence.Count - 1;
                for (int i = 0; i <= stop; i++) {
                    o = FControlSequence[i] as TElTaggedAttribute;
                    {
                        Object tempObj = o;
                        SBUtils.__Global.FreeAndNil(ref tempObj);
                        o = tempObj;
                    }
                }
            }
            {
                int stop = FCMSSequence.Count - 1;
                for (int i = 0; i <= stop; i++) {
                    o = FCMSSequence[i] as TElTaggedContentInfo;
                    {
                        Object tempObj2 = o;
                        SBUtils.__Global.FreeAndNil(ref tempObj2);
                        o = tempObj2;
                    }
                }
            }
            {
                int stop = FOtherMsgSequence.Count - 1;
                for (int i = 0; i <= stop; i++) {
                    o = FOtherMsgSequence[i] as TElOtherMsg;
                    {
                        Object tempObj3 = o;
                        SBUtils.__Global.FreeAndNil(ref tempObj3);
                        o = tempObj3;
                    }
                }
            }
            {
                Object tempObj4 = FControlSequence;
                SBUtils.__Global.FreeAndNil(ref tempObj4);
                FControlSequence = (ArrayList)tempObj4;
            }
            {
                Object tempObj5 = FCMSSequence;
                SBUtils.__Global.FreeAndNil(ref tempObj5);
                FCMSSequence = (ArrayList)tempObj5;
            }
            {
                Object tempObj6 = FOtherMsgSequence;
                SBUtils.__Global.FreeAndNil(ref tempObj6);
                FOtherMsgSequence = (ArrayList)tempObj6;
            }
            base.Destroy();
        }
        
        /// <summary>
        /// Writes an outer SEQUENCE holding three inner SEQUENCEs in the order control, content
        /// info, other message. Example: with one control attribute and the other lists empty, the
        /// inner sequences hold one, zero and zero children.
        /// </summary>
        public bool SaveToBuffer(ref byte[] Buffer, int StartIndex, ref int Size) {
            SBASN1Tree.TElASN1ConstrainedTag tag = SBASN1Tree.TElASN1ConstrainedTag.CreateInstance();
            try {
                tag.TagId = 48;
                {
                    SBASN1Tree.TElASN1CustomTag tempObj = tag.GetField(tag.AddField(true));
                    SBASN1Tree.TElASN1ConstrainedTag repTag = tempObj as SBASN1Tree.TElASN1ConstrainedTag;
                    repTag.TagId = 48;
                    {
                        int stop = FControlSequence.Count - 1;
                        for (int i = 0; i <= stop; i++) {
                            SBASN1Tree.TElASN1CustomTag fTag = repTag.GetField(repTag.AddField(true));
                            TElTaggedAttribute TaggedAttr = FControlSequence[i] as TElTaggedAttribute;
                            TaggedAttr.SaveToTag((SBASN1Tree.TElASN1ConstrainedTag)fTag);
                        }
                    }
                }
                {
                    SBASN1Tree.TElASN1CustomTag tempObj2 = tag.GetField(tag.AddField(true));
                    SBASN1Tree.TElASN1ConstrainedTag repTag2 = tempObj2 as SBASN1Tree.TElASN1ConstrainedTag;
                    repTag2.TagId = 48;
                    {
                        int stop = FCMSSequence.Count - 1;
                        for (int i = 0; i <= stop; i++) {
                            SBASN1Tree.TElASN1CustomTag fTag = repTag2.GetField(repTag2.AddField(true));
                            TElTaggedContentInfo TaggedCMS = FCMSSequence[i] as TElTaggedContentInfo;
                            TaggedCMS.SaveToTag((SBASN1Tree.TElASN1ConstrainedTag)fTag);
                        }
                    }
                }
                {
                    SBASN1Tree.TElASN1CustomTag tempObj3 = tag.GetField(tag.AddField(true));
                    SBASN1Tree.TElASN1ConstrainedTag repTag3 = tempObj3 as SBASN1Tree.TElASN1ConstrainedTag;
                    repTag3.TagId = 48;
                    {
                        int stop = FOtherMsgSequence.Count - 1;
                        for (int i = 0; i <= stop; i++) {
                            SBASN1Tree.TElASN1CustomTag fTag = repTag3.GetField(repTag3.AddField(true));
                            TElOtherMsg fOtherMsg = FOtherMsgSequence[i] as TElOtherMsg;
                            fOtherMsg.SaveToTag((SBASN1Tree.TElASN1ConstrainedTag)fTag);
                        }
                    }
                }
                // The success flag and the final Size come from the tree's SaveToBuffer, and the
                // finally block frees the tree in all cases.
                return tag.SaveToBuffer(ref Buffer, StartIndex, ref Size);
            }
            finally {
                Object tempObj4 = tag;
                SBUtils.__Global.FreeAndNil(ref tempObj4);
                tag = (SBASN1Tree.TElASN1ConstrainedTag)tempObj4;
            }
        }
        
        /// <summary>
        /// Mirrors TElPKIData.LoadFromBuffer for three sequences; decoded items are appended to the
        /// existing lists.
        /// </summary>
        public void LoadFromBuffer(byte[] Buffer, int StartIndex, int Size) {
            SBASN1Tree.TElASN1ConstrainedTag tag = SBASN1Tree.TElASN1ConstrainedTag.CreateInstance();
            try {
                if (!tag.LoadFromBuffer(Buffer, StartIndex, Size))
                    throw new SBPKCS10.EElCertificateRequestError("Invalid full PKI request data");
                if ((tag.Count == 0) || !tag.GetField(0).IsConstrained)
                    throw new SBPKCS10.EElCertificateRequestError("Invalid full PKI request data");
                tag = (SBASN1Tree.TElASN1ConstrainedTag)tag.GetField(0);
                // Exactly three SEQUENCE fields are required here, so data written by
                // TElPKIData.SaveToBuffer, which has four, is rejected.
                if (!tag.CheckType(48, true) || (tag.Count != 3) || !tag.GetField(0).CheckType(48, true) ||
                     !tag.GetField(1).CheckType(48, true) || !tag.GetField(2).CheckType(48, true))
                    throw new SBPKCS10.EElCertificateRequestError("Invalid full PKI request data");
                SBASN1Tree.TElASN1ConstrainedTag CtrlSeqTag = (SBASN1Tree.TElASN1ConstrainedTag)tag.GetField(0);
                {
                    int stop = CtrlSeqTag.Count - 1;
                    for (int i = 0; i <= stop; i++) {
                        // Partially loaded records are freed before the exception is rethrown,
                        // while records added from earlier children stay in the lists.
                        TElTaggedAttribute AddRec = new TElTaggedAttribute();
                        try {
                            AddRec.LoadFromTag((SBASN1Tree.TElASN1ConstrainedTag)CtrlSeqTag.GetField(i));
                            FControlSequence.Add(AddRec);
                        }
                        catch (Exception) {
                            Object tempObj = AddRec;
                            SBUtils.__Global.FreeAndNil(ref tempObj);
                            AddRec = (TElTaggedAttribute)tempObj;
                            throw;
                        }
                    }
                }
                CtrlSeqTag = (SBASN1Tree.TElASN1ConstrainedTag)tag.GetField(1);
                {
                    int stop = CtrlSeqTag.Count - 1;
                    for (int i = 0; i <= stop; i++) {
                        TElTaggedContentInfo AddRec = new TElTaggedContentInfo();
                        try {
                            AddRec.LoadFromTag((SBASN1Tree.TElASN1ConstrainedTag)CtrlSeqTag.GetField(i));
                            FCMSSequence.Add(AddRec);
                        }
                        catch (Exception) {
                            Object tempObj2 = AddRec;
                            SBUtils.__Global.FreeAndNil(ref tempObj2);
                            AddRec = (TElTaggedContentInfo)tempObj2;
                            throw;
                        }
                    }
                }
                CtrlSeqTag = (SBASN1Tree.TElASN1ConstrainedTag)tag.GetField(2);
                {
                    int stop = CtrlSeqTag.Count - 1;
                    for (int i = 0; i <= stop; i++) {
                        TElOtherMsg AddRec = new TElOtherMsg();
                        try {
                            AddRec.LoadFromTag((SBASN1Tree.TElASN1ConstrainedTag)CtrlSeqTag.GetField(i));
                            FOtherMsgSequence.Add(AddRec);
                        }
                        catch (Exception) {
                            Object tempObj3 = AddRec;
                            SBUtils.__Global.FreeAndNil(ref tempObj3);
                            AddRec = (TElOtherMsg)tempObj3;
                            throw;
                        }
                    }
                }
            }
            finally {
                Object tempObj4 = tag;
                SBUtils.__Global.FreeAndNil(ref tempObj4);
                tag = (SBASN1Tree.TElASN1ConstrainedTag)tempObj4;
            }
        }
        
        /// <summary>
        /// Live list shared with the caller; every entry must be a TElTaggedAttribute for saving
        /// and freeing to work.
        /// </summary>
        public ArrayList ControlSequence {
            get { return FControlSequence; }
        }
        
        public ArrayList CMSSequence {
            get { return FCMSSequence; }
        }
        
        public ArrayList OtherMsgSequence {
            get { return FOtherMsgSequence; }
        }
    }
    
    /// <summary>
    /// Typed view over one TElTaggedAttribute. Subclasses supply an OID and their own value
    /// encoding, while the base class exposes the raw attribute values.
    /// </summary>
    public class TElControlAttribute : SBUtils.TSBDisposableBase {
        /// <summary>
        /// Borrowed reference set by LoadFromTagged. Destroy only clears it and does not free it,
        /// so the caller that owns the tagged attribute must keep it alive while this object uses
        /// it.
        /// </summary>
        private TElTaggedAttribute FTaggedAttr;
        
        /// <summary>
        /// Reads the raw bytes of one attribute value; Index must be in 0 .. AttrValues.Count-1, or
        /// ArgumentOutOfRangeException is thrown.
        /// </summary>
        private byte[] GetValue(int Index) {
            if ((Index < 0) || (Index >= FTaggedAttr.AttrValues.Count))
                throw new ArgumentOutOfRangeException("Index out of range");
            return (FTaggedAttr.AttrValues[Index] as TElAttributeValue).Value;
        }
        
        /// <summary>
        /// Reports 0 before LoadFromTagged has been called, and otherwise the number of values in
        /// the tagged attribute.
        /// </summary>
        private int GetValueCount() {
            if (FTaggedAttr == null)
                return 0;
            else
                return FTaggedAttr.AttrValues.Count;
        }
        
        /// <summary>
        /// Subclasses override this to return their attribute OID; LoadFromTagged compares it with
        /// the tagged attribute's type.
        /// </summary>
        protected virtual byte[] GetOID() {
            return SBUtils.__Global.EmptyArray();
        }
        
        public TElControlAttribute()
            : base() {
            FTaggedAttr = null;
        }

        public override void Destroy() {
            FTaggedAttr = null;
            base.Destroy();
        }

        /// <summary>
        /// Delegates to the MetaClass singleton, which chooses the concrete class from
        /// Tagged.AttrType. The returned object has not yet read Tagged; LoadFromTagged does that.
        /// </summary>
        public static TElControlAttribute CreateInstance(TElTaggedAttribute Tagged) {
            return TElControlAttribute.MetaClass.fInstance.CreateInstance(Tagged);
        }
        
        /// <summary>
        /// Always keeps a reference to Tagged, but parses only when the attribute has exactly one
        /// value and its type matches GetOID. Example: an attribute with two values, or with
        /// another OID, is kept without being parsed, and its raw values stay reachable through the
        /// Values indexer.
        /// </summary>
        public virtual void LoadFromTagged(TElTaggedAttribute Tagged) {
            FTaggedAttr = Tagged;
            if ((Tagged.AttrValues.Count == 1) && (SBUtils.__Global.CompareMem(Tagged.AttrType, GetOID()))) {
                TElAttributeValue AttrValue = Tagged.AttrValues[0] as TElAttributeValue;
                {
                    TElControlAttribute tempObj = this;
                    byte[] tempObj2 = AttrValue.Value;
                    int tempObj3 = 0;
                    byte[] tempObj4 = AttrValue.Value;
                    // The whole value array is parsed from index 0, and a null value is passed
                    // with length 0.
                    tempObj.LoadFromBuffer(tempObj2, tempObj3, (tempObj4 != null) ? tempObj4.Length : 0);
                }
            }
        }
        
        /// <summary>
        /// The base class throws EElCertificateRequestError here; subclasses such as
        /// TElIdentificationAttribute override both SaveToBuffer and LoadFromBuffer with their own
        /// encoding.
        /// </summary>
        public virtual bool SaveToBuffer(ref byte[] Buffer, int StartIndex, ref int Size) {
            throw new SBPKCS10.EElCertificateRequestError("Not implemented");
        }
        
        public virtual void LoadFromBuffer(byte[] Buffer, int StartIndex, int Size) {
            throw new SBPKCS10.EElCertificateRequestError("Not implemented");
        }
        
        public byte[] OID {
            get { return GetOID(); }
        }
        
        /// <summary>
        /// IndexerName makes the indexer appear as Values to languages that do not use C# indexer
        /// syntax.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("Values")]
        public byte[] this[int Index] {
            get {
                TElControlAttribute tempObj = this;
                return tempObj.GetValue(Index);
            }
        }
        
        public int ValueCount {
            get {
                TElControlAttribute tempObj = this;
                return tempObj.GetValueCount();
            }
        }
        public class MetaClass {
            internal static readonly TElControlAttribute.MetaClass fInstance;
            
            public MetaClass() {}
            
            public static TElControlAttribute.MetaClass Instance {
                get { return fInstance; }
            }
            
            public virtual Type ActualType {
                get { return typeof(TElControlAttribute); }
            }
            /// <summary>
            /// The static constructor creates the singleton before Instance or CreateInstance first
            /// reads it.
            /// </summary>
            static MetaClass() {
                fInstance = new TElControlAttribute.MetaClass();
            }
            
            public virtual Object @new() {
                return new TElControlAttribute();
            }
            /// <summary>
            /// Looks the OID up through CreateAttributeByOID and falls back to a plain
            /// TElControlAttribute when that returns null, so this method does not itself return
            /// null for an unknown OID.
            /// </summary>
            public virtual TElControlAttribute CreateInstance(TElTaggedAttribute Tagged) {
                TElControlAttribute Result = __Global.CreateAttributeByOID(Tagged.AttrType);
                if (Result == null)
                    Result = new TElControlAttribute();
                return Result;
            }
        }
        
        public virtual TElControlAttribute.MetaClass GetMetaClass() {
            return TElControlAttribute.MetaClass.fInstance;
        }
    }
    
    /// <summary>
    /// Control attribute whose single value is a UTF8String, exposed as raw bytes through Content.
    /// </summary>
    public class TElIdentificationAttribute : TElControlAttribute {
        private byte[] FContent;
        
        protected override byte[] GetOID() {
            return (byte[])SBConstants.__Global.SB_CMC_OID_IDENTIFICATION;
        }
        
        /// <summary>
        /// Returns the stored array itself, so changes a caller makes to it change this attribute's
        /// content.
        /// </summary>
        private byte[] GetContent() {
            return FContent;
        }
        
        /// <summary>
        /// The setter stores the result of CloneArray on Value rather than Value itself.
        /// </summary>
        private void SetContent(byte[] Value) {
            FContent = SBUtils.__Global.CloneArray(Value);
        }
        
        public TElIdentificationAttribute()
            : base() {
            FContent = SBUtils.__Global.EmptyArray();
        }

        public override void Destroy() {
            base.Destroy();
        }

        /// <summary>
        /// Follows a size-probe convention: if the encoded value is longer than Size, Size is set
        /// to the needed length and false is returned without writing. Otherwise the bytes are
        /// copied to Buffer at StartIndex and Size becomes the written length. Example: with a
        /// 7-byte encoding and Size 4, Size becomes 7 and the method returns false; a second call
        /// with room for 7 bytes succeeds.
        /// </summary>
        public override bool SaveToBuffer(ref byte[] Buffer, int StartIndex, ref int Size) {
            byte[] ResValue = SBASN1.__Global.WriteUTF8String(FContent);
            if ((ResValue != null ? ResValue.Length : 0) > Size) {
                Size = (ResValue != null) ? ResValue.Length : 0;
                SBUtils.__Global.ReleaseArray(ref ResValue);
                return false;
            }
            else {
                Size = (ResValue != null) ? ResValue.Length : 0;
                SBUtils.__Global.SBMove(ResValue, 0, Buffer, StartIndex, Size);
                SBUtils.__Global.ReleaseArray(ref ResValue);
                return true;
            }
        }
        
        public override void LoadFromBuffer(byte[] Buffer, int StartIndex, int Size) {
            int TT = 0;
            // TT receives the ASN.1 tag type of the parsed value; 12 is the UTF8String tag, which
            // is what SaveToBuffer writes.
            byte[] SrcData = SBASN1Tree.__Global.ASN1ReadSimpleValue(SBStrUtils.__Global.SBCopy(Buffer, StartIndex, Size), ref TT);
            // An empty content is rejected here, so Content must be non-empty for a saved
            // attribute to load back.
            if ((SrcData != null ? SrcData.Length : 0) == 0 || (TT != 12))
                throw new SBPKCS10.EElCertificateRequestError("Control attribute values is corrupted");
            // The parsed array is stored directly here, whereas the Content setter goes through
            // CloneArray.
            FContent = SrcData;
        }
        
        new public byte[] OID {
            get { return GetOID(); }
        }
        
        public byte[] Content {
            get {
                TElIdentificationAttribute tempObj = this;
                return tempObj.GetContent();
            }
            set {
                TElIdentificationAttribute tempObj = this;
                tempObj.SetContent(value);
            }
        }
        
        /// <summary>
        /// Hides the base fInstance with its own singleton. CreateInstance is inherited unchanged,
        /// so the OID lookup behaves the same through either MetaClass.
        /// </summary>
        new public class MetaClass : TElControlAttribute.MetaClass {
            new internal static readonly TElIdentificationAttribute.MetaClass fInstance;
            
            public MetaClass() {}
            
            new public static TElIdentificationAttribute.MetaClass Instance {
                get { return fInstance; }
            }
            
            public override Type ActualType {
                get { return typeof(TElIdentificationAttribute); }
            }
            static MetaClass() {
                fInstance = new TElIdentificationAttribute.MetaClass();
            }
            
            public override Object @new() {
                return new TElIdentificationAttribute();
            }
        }
        
        /// <summary>
        /// Overridden so that code holding a TElControlAttribute reference still gets this
        /// subclass's MetaClass.
        /// </summary>
        public override TElControlAttribute.MetaClass GetMetaClass() {
            return TElIdentificationAttribute.MetaClass.fInstance;
        }
    }
    
    /// <summary>
    /// Holder for a pending token and pending time. PendTime keeps the default DateTime value until
    /// it is set.
    /// </summary>
    public class TElPendInfo : SBUtils.TSBDisposableBase {
        protected internal byte[] FPendToken;
        protected internal DateTime FPendTime;
        
        /// <summary>
        /// Returns the stored array itself rather than a copy.
        /// </summary>
        private byte[] GetPendToken() {
            return FPendToken;
        }
        
        /// <summary>
        /// Stores the result of CloneArray on Value, so later changes to the caller's array do not
        /// reach this object through that array.
        /// </summary>
        private void SetPendToken(byte[] Value) {
            FPendToken = SBUtils.__Global.CloneArray(Value);
        }
        
        private DateTime GetPendTime() {
            return FPendTime;
        }
        
        private void SetPendTime(DateTime Value) {
            this.FPendTime = Value;
        }

        /// <summary>
        /// Releases the token array before base.Destroy; the DateTime field needs no release.
        /// </summary>
        public override void Destroy() {
            SBUtils.__Global.ReleaseArray(ref FPendToken);
            base.Destroy();
        }

        public byte[] PendToken {
            get {
                TElPendInfo tempObj = this;
                return tempObj.GetPendToken();
            }
            set {
                TElPendInfo tempObj = this;
                tempObj.SetPendToken(value);
            }
        }
        
        public DateTime PendTime {
            get {
                TElPendInfo tempObj = this;
                return tempObj.GetPendTime();
            }
            set {
                TElPendInfo tempObj = this;
                tempObj.SetPendTime(value);
            }
        }
    }
}
