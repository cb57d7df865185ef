/*
 * Reads and writes the tagged parts of a full PKI request as ASN.1 trees: attributes,
 * certification requests in three forms, content info and other messages. Each class keeps its
 * fields in memory. LoadFromTag checks the shape of a constrained tag, throwing
 * EElCertificateRequestError on a mismatch, and then fills the fields from it. SaveToTag rebuilds
 * a tag by setting its id and adding child fields in the order LoadFromTag checks. Nested elements
 * are kept as their complete encoded bytes, captured with a two-call SaveToBuffer sizing pattern
 * and written back by loading them into a header-less child. TElTaggedRequest uses the outer tag
 * id to choose which request form to load, and TElTaggedContentInfo passes its inner sequence to
 * TElContentInfo.
 */
namespace SBCMC
{
    /// <summary>
    /// Holds a body part id, an attribute type OID and a list of encoded attribute values.
    /// AttrValues returns the live list, and SaveToTag and Destroy cast every entry to
    /// TElAttributeValue, so any other object added to it raises InvalidCastException there.
    /// </summary>
    public class TElTaggedAttribute : SBUtils.TSBDisposableBase
    {
        private uint FBodyPartId;
        private byte[] FAttrType;
        /// <summary>
        /// Each entry's Value holds the complete encoding of one member of the SET, header
        /// included. Destroy frees each entry and then the list.
        /// </summary>
        private System.Collections.ArrayList FAttrValues;

        /// <summary>
        /// Expects a constrained tag with exactly three fields: an INTEGER (tag 2), an OBJECT
        /// IDENTIFIER (tag 6) and a constrained SET (tag 49). A mismatch throws before any field
        /// changes. Values are appended to what FAttrValues already holds, so loading twice into
        /// one object lists every value twice.
        /// </summary>
        protected internal void LoadFromTag(SBASN1Tree.TElASN1ConstrainedTag Tag)
        {
            SBASN1Tree.TElASN1ConstrainedTag LTag;
            TElAttributeValue LV;
            byte[] LBuf = null;
            if 
            (
                (!((SBASN1Tree.TElASN1CustomTag) Tag).IsConstrained) || 
                (Tag.Count != 3) || 
                (!Tag.GetField(0).CheckType((byte) 2, false)) || 
                (!Tag.GetField(1).CheckType((byte) 6, false)) || 
                (!Tag.GetField(2).CheckType((byte) 49, true)) 
            ) throw new SBPKCS10.EElCertificateRequestError("Invalid full PKI request data");
            // The integer is cast to uint, so a negative encoded id wraps around, for example -1
            // becomes 4294967295.
            FBodyPartId = (uint) SBASN1Tree.__Global.ASN1ReadInteger(SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(0)));
            FAttrType = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(1)).Content;
            LTag = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(2));
            int I;
            int _0_ = LTag.Count - 1;
            I = 0;
            if (I <= _0_) do
            {
                SBUtils.__Global.SetLength(ref LBuf, 0);
                try
                {
                    int LBufSize = 0;
                    // The first call gets an empty buffer and reports the needed size in LBufSize.
                    // The buffer is resized to that size, and the second call writes the element's
                    // full encoding into it.
                    LTag.GetField(I).SaveToBuffer(ref LBuf, 0, ref LBufSize);
                    SBUtils.__Global.SetLength(ref LBuf, LBufSize);
                    LTag.GetField(I).SaveToBuffer(ref LBuf, 0, ref LBufSize);
                    SBUtils.__Global.SetLength(ref LBuf, LBufSize);

                    LV = new TElAttributeValue();
                    LV.Value = LBuf;
                    FAttrValues.Add(LV);
                }
                finally
                {
                    SBUtils.__Global.ReleaseArray(ref LBuf);
                }
            } while (I++ != _0_);
        }

        /// <summary>
        /// Turns Tag into a SEQUENCE (48) and appends, in this order, the INTEGER id, the OID and a
        /// SET (49) with one child per value. This is the shape LoadFromTag checks, so a saved tag
        /// can be loaded back.
        /// </summary>
        protected internal void SaveToTag(SBASN1Tree.TElASN1ConstrainedTag Tag)
        {
            ((SBASN1Tree.TElASN1CustomTag) Tag).TagId = (byte) 48;
            SBASN1Tree.TElASN1SimpleTag LTag = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(false)));
            // FBodyPartId is cast to int, so ids above int.MaxValue are written as negative
            // numbers, for example 3000000000 becomes -1294967296.
            SBASN1Tree.__Global.ASN1WriteInteger(LTag, (int) FBodyPartId);
            LTag = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(false)));
            ((SBASN1Tree.TElASN1CustomTag) LTag).TagId = (byte) 6;
            LTag.Content = FAttrType;
            SBASN1Tree.TElASN1ConstrainedTag LValuesTag;
            SBASN1Tree.TElASN1ConstrainedTag LValueTag;
            LValuesTag = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(true)));
            ((SBASN1Tree.TElASN1CustomTag) LValuesTag).TagId = (byte) 49;
            TElAttributeValue LV;
            int I;
            int _1_ = FAttrValues.Count - 1;

            I = 0;
            // Same inclusive-bound loop as in LoadFromTag; an empty list produces an empty SET.
            if (I <= _1_) do
            {
                LV = (TElAttributeValue) FAttrValues[I];
                // Header writing is turned off on each new child before the stored bytes are
                // loaded into it, because those bytes already carry their own tag and length from
                // loading. A null Value passes length 0, and a false result from LoadFromBuffer
                // throws.
                LValueTag = SBASN1Tree.TElASN1CustomTag.op_Implicit(LValuesTag.GetField(LValuesTag.AddField(true)));
                ((SBASN1Tree.TElASN1CustomTag) LValueTag).WriteHeader = false;
                if (!((SBASN1Tree.TElASN1CustomTag) LValueTag).LoadFromBuffer(LV.Value, 0, ((LV.Value != null) ? ((System.Array) LV.Value).Length 
                        : 0))) throw new SBPKCS10.EElCertificateRequestError("Wrong parameters set");
            } while (I++ != _1_);
        }

        /// <summary>
        /// The AttrType setter stores V through CloneArray, while LoadFromTag assigns the tag's
        /// Content directly.
        /// </summary>
        protected internal void SetAttrType(byte[] V)
        {
            FAttrType = SBUtils.__Global.CloneArray(V);
        }

        /// <summary>
        /// Starts with id 0, an empty type and an empty list, so SaveToTag on a fresh object writes
        /// an INTEGER 0, an OID with empty content and an empty SET.
        /// </summary>
        public TElTaggedAttribute() : base()
        {
            FBodyPartId = 0U;
            FAttrType = SBUtils.__Global.EmptyArray();
            FAttrValues = new System.Collections.ArrayList();
        }

        /// <summary>
        /// Frees every value object, then the list itself, before the base teardown. FreeAndNil
        /// works on an object-typed temporary, so each result is cast back to its field type.
        /// </summary>
        public override void Destroy()
        {
            TElAttributeValue LAttrValue;
            int I;
            int _2_ = FAttrValues.Count - 1;

            I = 0;
            if (I <= _2_) do
            {
                LAttrValue = (TElAttributeValue) FAttrValues[I];
                System.Object TempObj = LAttrValue;
                SBUtils.__Global.FreeAndNil(ref TempObj);
                LAttrValue = ((TElAttributeValue) TempObj);
            } while (I++ != _2_);
            System.Object TempObj1 = FAttrValues;
            SBUtils.__Global.FreeAndNil(ref TempObj1);
            FAttrValues = ((System.Collections.ArrayList) TempObj1);
            base.Destroy();
        }

        public uint BodyPartId
        {
            get
            {
             	 return FBodyPartId;
            }
            set
            {
                FBodyPartId = value;
            }
        }

        public byte[] AttrType
        {
            get
            {
                return FAttrType;
            }
            set
            {
                SetAttrType(value);
            }
        }

        public System.Collections.ArrayList AttrValues
        {
            get
            {
                return FAttrValues;
            }
        }
    }

    /// <summary>
    /// Pairs a body part id with a PKCS#10 certification request object, which it creates in its
    /// constructor and frees in Destroy. The CertificationRequest setter only replaces the
    /// reference.
    /// </summary>
    public class TElTaggedCertificationRequest : SBUtils.TSBDisposableBase
    {
        private uint FBodyPartId;
        private SBPKCS10.TElCertificateRequest FCertificationRequest;

        private uint GetBodyPartId()
        {
         	return FBodyPartId;
        }

        private void SetBodyPartId(uint Value)
        {
            FBodyPartId = Value;
        }

        private SBPKCS10.TElCertificateRequest GetCertificationRequest()
        {
         	return FCertificationRequest;
        }

        private void SetCertificationRequest(SBPKCS10.TElCertificateRequest Value)
        {
            FCertificationRequest = Value;
        }
        /// <summary>
        /// Requires a constrained tag holding exactly an INTEGER and a constrained SEQUENCE (48).
        /// The outer tag id is not checked here because TElTaggedRequest chooses this class by that
        /// id. The SEQUENCE is re-encoded to bytes and handed to the request object's
        /// LoadFromBuffer, which parses the nested request.
        /// </summary>
        protected internal void LoadFromTag(SBASN1Tree.TElASN1ConstrainedTag Tag)
        {
            SBASN1Tree.TElASN1ConstrainedTag LRequest;
            byte[] LBuf = null;
            if ((!((SBASN1Tree.TElASN1CustomTag) Tag).IsConstrained) || 
                (Tag.Count != 2) || 
                        (!Tag.GetField(0).CheckType((byte) 2, false)) || 
                (!Tag.GetField(1).CheckType((byte) 48, true))) 
                throw new SBPKCS10.EElCertificateRequestError
                ("Invalid full PKI request data");

            try {
                FBodyPartId = (uint) SBASN1Tree.__Global.ASN1ReadInteger(SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(0)));
                LRequest = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(1));
                SBUtils.__Global.SetLength(ref LBuf, 0);
                int LBufSize = 0;
                // Same two-call sizing as elsewhere: the first call reports the size of the
                // SEQUENCE encoding, and the second fills the resized buffer.
                LRequest.SaveToBuffer(ref LBuf, 0, ref LBufSize);
                SBUtils.__Global.SetLength(ref LBuf, LBufSize);
                LRequest.SaveToBuffer(ref LBuf, 0, ref LBufSize);
                SBUtils.__Global.SetLength(ref LBuf, LBufSize);
                FCertificationRequest.LoadFromBuffer(LBuf);
            } finally
            {
                SBUtils.__Global.ReleaseArray(ref LBuf);
            }
        }

        /// <summary>
        /// Writes the outer tag as constructed [0] (160), the id TElTaggedRequest.LoadFromTag maps
        /// to this class. It then adds the INTEGER id and the request's own encoding, which is
        /// produced with the same two-call sizing as the loaders.
        /// </summary>
        protected internal void SaveToTag(SBASN1Tree.TElASN1ConstrainedTag Tag)
        {
            ((SBASN1Tree.TElASN1CustomTag) Tag).TagId = (byte) 160;
            SBASN1Tree.TElASN1ConstrainedTag LTag;
            SBASN1Tree.TElASN1SimpleTag LNextTag = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(false)));
            SBASN1Tree.__Global.ASN1WriteInteger(LNextTag, (int) FBodyPartId);
            byte[] LBuf = null;
            SBUtils.__Global.SetLength(ref LBuf, 0);
            int LBufSize = 0;
            FCertificationRequest.SaveToBuffer(ref LBuf, ref LBufSize);
            SBUtils.__Global.SetLength(ref LBuf, LBufSize);
            FCertificationRequest.SaveToBuffer(ref LBuf, ref LBufSize);
            SBUtils.__Global.SetLength(ref LBuf, LBufSize);
            try
            {
                // A constrained child with header writing off receives the request bytes, which
                // hold the request's complete encoding.
                LTag = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(true)));
                ((SBASN1Tree.TElASN1CustomTag) LTag).WriteHeader = false;
                if (!((SBASN1Tree.TElASN1CustomTag) LTag).LoadFromBuffer(LBuf, 0, ((LBuf != null) ? ((System.Array) LBuf).Length 
                    : 0))) throw new SBPKCS10.EElCertificateRequestError("Wrong parameters set");
            } finally {
                SBUtils.__Global.ReleaseArray(ref LBuf);
            }
        }

        /// <summary>
        /// The request object is created here, so CertificationRequest is non-null until Destroy or
        /// a caller replaces it.
        /// </summary>
        public TElTaggedCertificationRequest() : base()
        {
            FBodyPartId = 0U;
            FCertificationRequest = new SBPKCS10.TElCertificateRequest();
        }

        public override void Destroy()
        {
            System.Object TempObj = FCertificationRequest;
            SBUtils.__Global.FreeAndNil(ref TempObj);
            FCertificationRequest = ((SBPKCS10.TElCertificateRequest) TempObj);
            base.Destroy();
        }

        public uint BodyPartId
        {
            get
            {
                return GetBodyPartId();
            }
            set
            {
                SetBodyPartId(value);
            }
        }

        public SBPKCS10.TElCertificateRequest CertificationRequest
        {
            get
            {
                return GetCertificationRequest();
            }
            set
            {
                SetCertificationRequest(value);
            }
        }
    }

    /// <summary>
    /// Holds a body part id, a message type OID and the encoded bytes of an externally defined
    /// request. The third element is kept without any check on its type.
    /// </summary>
    public class TElExternallyDefinedCertificationRequest : SBUtils.TSBDisposableBase
    {
        private uint FBodyPartId;
        private byte[] FMessageType;
        private byte[] FMessageValue;

        private uint GetBodyPartId()
        {
         	return FBodyPartId;
        }

        private void SetBodyPartId(uint Value)
        {
            FBodyPartId = Value;
        }

        private byte[] GetMessageType()
        {
         	return FMessageType;
        }

        /// <summary>
        /// The MessageType and MessageValue setters store their argument through CloneArray.
        /// </summary>
        private void SetMessageType(byte[] Value)
        {
            FMessageType = SBUtils.__Global.CloneArray(Value);
        }

        private byte[] GetMessageValue()
        {
         	return FMessageValue;
        }

        private void SetMessageValue(byte[] Value)
        {
            FMessageValue = SBUtils.__Global.CloneArray(Value);
        }

        /// <summary>
        /// Requires exactly three fields, with an INTEGER and an OID first. The third field may be
        /// of any type. Its full encoding replaces whatever FMessageValue held before.
        /// </summary>
        protected internal void LoadFromTag(SBASN1Tree.TElASN1ConstrainedTag Tag)
        {
            if ((!((SBASN1Tree.TElASN1CustomTag) Tag).IsConstrained) || 
                (Tag.Count != 3) || 
                (!Tag.GetField(0).CheckType((byte) 2, false)) || 
                (!Tag.GetField(1).CheckType((byte) 6, false))) 
                throw new SBPKCS10.EElCertificateRequestError("Invalid full PKI request data");

            FBodyPartId = (uint) SBASN1Tree.__Global.ASN1ReadInteger(SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(0)));
            FMessageType = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(1)).Content;
            SBASN1Tree.TElASN1CustomTag LMessageValueTag = Tag.GetField(2);
            SBUtils.__Global.SetLength(ref FMessageValue, 0);
            int LMessageValueSize = 0;
            LMessageValueTag.SaveToBuffer(ref FMessageValue, 0, ref LMessageValueSize);
            SBUtils.__Global.SetLength(ref FMessageValue, LMessageValueSize);
            LMessageValueTag.SaveToBuffer(ref FMessageValue, 0, ref LMessageValueSize);
            SBUtils.__Global.SetLength(ref FMessageValue, LMessageValueSize);
        }

        /// <summary>
        /// Uses outer id 162, the constructed [2] tag that TElTaggedRequest maps to this class. It
        /// then writes the id, the OID and the stored value bytes in a header-less child. An empty
        /// or null FMessageValue passes length 0, and a false result from LoadFromBuffer throws.
        /// </summary>
        protected internal void SaveToTag(SBASN1Tree.TElASN1ConstrainedTag Tag)
        {
            ((SBASN1Tree.TElASN1CustomTag) Tag).TagId = (byte) 162;
            SBASN1Tree.TElASN1ConstrainedTag LTag;
            SBASN1Tree.TElASN1SimpleTag LNextTag = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(false)));
            SBASN1Tree.__Global.ASN1WriteInteger(LNextTag, (int) FBodyPartId);
            LNextTag = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(false)));
            ((SBASN1Tree.TElASN1CustomTag) LNextTag).TagId = (byte) 6;
            LNextTag.Content = FMessageType;
            LTag = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(true)));
            ((SBASN1Tree.TElASN1CustomTag) LTag).WriteHeader = false;
            if (!((SBASN1Tree.TElASN1CustomTag) LTag).LoadFromBuffer(FMessageValue, 0, ((FMessageValue != null) 
                ? ((System.Array) FMessageValue).Length : 0))) throw new SBPKCS10.EElCertificateRequestError("Wrong parameters set");
        }

        public TElExternallyDefinedCertificationRequest() : base()
        {
            FBodyPartId = 0U;
            FMessageType = SBUtils.__Global.EmptyArray();
            FMessageValue = SBUtils.__Global.EmptyArray();
        }

        public override void Destroy()
        {
            base.Destroy();
        }
        public uint BodyPartId
        {
            get
            {
                return GetBodyPartId();
            }
            set
            {
                SetBodyPartId(value);
            }
        }

        public byte[] MessageType
        {
            get
            {
                return GetMessageType();
            }
            set
            {
                SetMessageType(value);
            }
        }

        public byte[] MessageValue
        {
            get
            {
                return GetMessageValue();
            }
            set
            {
                SetMessageValue(value);
            }
        }
    }

    /// <summary>
    /// Holds one of three request forms: a PKCS#10 wrapper, raw CRMF bytes in FCertReqMsg, or an
    /// externally defined request. Several can be set at once. GetType and SaveToTag both use the
    /// first one present in that order and ignore the rest.
    /// </summary>
    public class TElTaggedRequest : SBUtils.TSBDisposableBase
    {
        private TElTaggedCertificationRequest FTaggedCertificationRequest;
        private byte[] FCertReqMsg;
        private TElExternallyDefinedCertificationRequest FExternallyDefinedCertificationRequest;

        /// <summary>
        /// The order of the checks decides the type: a non-null PKCS#10 wrapper wins even if
        /// CertReqMsg is non-empty, and a null or empty CertReqMsg counts as absent. The method has
        /// the same signature as object.GetType, so GetType() calls inside this class reach it;
        /// outside callers use RequestType.
        /// </summary>
        private TSBTaggedRequestType GetType()
        {
            if (FTaggedCertificationRequest != null) return TSBTaggedRequestType.trtPKCS10;
            else if (((FCertReqMsg != null) ? ((System.Array) FCertReqMsg).Length : 0) > 0) return TSBTaggedRequestType.trtCRMF;
            else if (ExternallyDefinedCertificationRequest != null) return TSBTaggedRequestType.trtExternal;
            else return TSBTaggedRequestType.trtUnknown;
        }

        private TElTaggedCertificationRequest GetTaggedCertificationRequest()
        {
            return FTaggedCertificationRequest;
        }

        private void SetTaggedCertificationRequest(TElTaggedCertificationRequest Value)
        {
            FTaggedCertificationRequest = Value;
        }

        private byte[] GetCertReqMsg()
        {
            return FCertReqMsg;
        }

        private void SetCertReqMsg(byte[] Value)
        {
            FCertReqMsg = SBUtils.__Global.CloneArray(Value);
        }

        private TElExternallyDefinedCertificationRequest GetExternallyDefinedCertificationRequest()
        {
         	return FExternallyDefinedCertificationRequest;
        }

        private void SetExternallyDefinedCertificationRequest(TElExternallyDefinedCertificationRequest Value)
        {
            FExternallyDefinedCertificationRequest = Value;
        }

        /// <summary>
        /// Chooses the form by the outer tag id. Constructed [0] (160) builds a new PKCS#10
        /// wrapper, [1] (161) keeps the whole encoded tag as CRMF bytes, and [2] (162) loads into
        /// the existing external request or a new one. Only the chosen field is set. If a PKCS#10
        /// wrapper was set earlier, it still takes precedence in GetType after a later CRMF load.
        /// </summary>
        protected internal void LoadFromTag(SBASN1Tree.TElASN1ConstrainedTag Tag)
        {
            if (((SBASN1Tree.TElASN1CustomTag) Tag).CheckType((byte) 160, true)) 
            {
                FTaggedCertificationRequest = new TElTaggedCertificationRequest();
                FTaggedCertificationRequest.LoadFromTag(Tag);
            }
            else if (((SBASN1Tree.TElASN1CustomTag) Tag).CheckType((byte) 161, true)) 
            {
                SBUtils.__Global.SetLength(ref FCertReqMsg, 0);
                int LCertReqMsgSize = 0;
                // The two-call sizing captures Tag itself, header included, so the bytes can later
                // be parsed straight back into a tag.
                Tag.SaveToBuffer(ref FCertReqMsg, 0, ref LCertReqMsgSize);
                SBUtils.__Global.SetLength(ref FCertReqMsg, LCertReqMsgSize);
                Tag.SaveToBuffer(ref FCertReqMsg, 0, ref LCertReqMsgSize);
                SBUtils.__Global.SetLength(ref FCertReqMsg, LCertReqMsgSize);
            }
            else if (((SBASN1Tree.TElASN1CustomTag) Tag).CheckType((byte) 162, true)) 
            {
                if (FExternallyDefinedCertificationRequest == null)
                    FExternallyDefinedCertificationRequest = new TElExternallyDefinedCertificationRequest();
                FExternallyDefinedCertificationRequest.LoadFromTag(Tag);
            }
            else throw new SBPKCS10.EElCertificateRequestError("Invalid full PKI request data");
        }

        /// <summary>
        /// Writes the same form GetType would report, using the same priority order, and throws
        /// when no form is set.
        /// </summary>
        protected internal void SaveToTag(SBASN1Tree.TElASN1ConstrainedTag Tag)
        {
            if (FTaggedCertificationRequest != null) 
            {
                FTaggedCertificationRequest.SaveToTag(Tag);
            }
            else if ((((FCertReqMsg != null) ? ((System.Array) FCertReqMsg).Length : 0) > 0)) 
            {
                // The CRMF bytes are parsed directly into Tag, replacing its contents. The id is
                // then set to 161 so that LoadFromTag recognises the result as the CRMF form.
                if (!((SBASN1Tree.TElASN1CustomTag) Tag).LoadFromBuffer(FCertReqMsg, 0, ((FCertReqMsg != null) 
                        ? ((System.Array) FCertReqMsg).Length : 0))) throw new SBPKCS10.EElCertificateRequestError("Wrong parameters set");

                ((SBASN1Tree.TElASN1CustomTag) Tag).TagId = (byte) 161;
            }
            else if (FExternallyDefinedCertificationRequest != null) 
            {
                FExternallyDefinedCertificationRequest.SaveToTag(Tag);
            }
            else throw new SBPKCS10.EElCertificateRequestError("Wrong parameters set");
        }

        /// <summary>
        /// Starts with no form set, so RequestType is trtUnknown and SaveToTag throws until a form
        /// is assigned.
        /// </summary>
        public TElTaggedRequest() : base()
        {
            FTaggedCertificationRequest = null;
            FCertReqMsg = SBUtils.__Global.EmptyArray();
            FExternallyDefinedCertificationRequest = null;
        }

        /// <summary>
        /// Frees only the two object fields, each only when non-null; CertReqMsg is left as it is.
        /// </summary>
        public override void Destroy()
        {
            System.Object TempObj;
            if (FTaggedCertificationRequest != null) {
                TempObj = FTaggedCertificationRequest;
                SBUtils.__Global.FreeAndNil(ref TempObj);
                FTaggedCertificationRequest = ((TElTaggedCertificationRequest) TempObj);
            }
            if (FExternallyDefinedCertificationRequest != null) {
                TempObj = FExternallyDefinedCertificationRequest;
                SBUtils.__Global.FreeAndNil(ref TempObj);
                FExternallyDefinedCertificationRequest = ((TElExternallyDefinedCertificationRequest) TempObj);
            }
            base.Destroy();
        }

        public TSBTaggedRequestType RequestType
        {
            get
            {
                return GetType();
            }
        }

        public TElTaggedCertificationRequest TaggedCertificationRequest
        {
            get
            {
                return GetTaggedCertificationRequest();
            }
            set
            {
                SetTaggedCertificationRequest(value);
            }
        }

        public byte[] CertReqMsg
        {
            get
            {
                return GetCertReqMsg();
            }
            set
            {
                SetCertReqMsg(value);
            }
        }

        public TElExternallyDefinedCertificationRequest ExternallyDefinedCertificationRequest
        {
            get
            {
                return GetExternallyDefinedCertificationRequest();
            }
            set
            {
                SetExternallyDefinedCertificationRequest(value);
            }
        }
    }

    /// <summary>
    /// Holds a content type OID and the complete encoding of the single element wrapped in its [0]
    /// field.
    /// </summary>
    public class TElContentInfo : SBUtils.TSBDisposableBase
    {
        private byte[] FContentType;
        private byte[] FContent;

        /// <summary>
        /// Requires a constrained tag with an OID and a constrained [0] (160), and the [0] must
        /// hold exactly one element. That element is stored with its own header, so Content is an
        /// encoded element rather than bare value bytes.
        /// </summary>
        protected internal void LoadFromTag(SBASN1Tree.TElASN1ConstrainedTag Tag)
        {
            if ((!((SBASN1Tree.TElASN1CustomTag) Tag).IsConstrained) || 
                (Tag.Count != 2) || 
                (!Tag.GetField(0).CheckType((byte) 6, false)) || 
                (!Tag.GetField(1).CheckType((byte) 160, true))) 
                    throw new SBPKCS10.EElCertificateRequestError
                        ("Invalid full PKI request data");

            FContentType = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(0)).Content;
            SBASN1Tree.TElASN1ConstrainedTag LTag = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(1));
            if (LTag.Count != 1) throw new SBPKCS10.EElCertificateRequestError("Invalid full PKI request data");
            SBASN1Tree.TElASN1CustomTag LContentTag = LTag.GetField(0);
            SBUtils.__Global.SetLength(ref FContent, 0);
            int LContentSize = 0;
            LContentTag.SaveToBuffer(ref FContent, 0, ref LContentSize);
            SBUtils.__Global.SetLength(ref FContent, LContentSize);
            LContentTag.SaveToBuffer(ref FContent, 0, ref LContentSize);
            SBUtils.__Global.SetLength(ref FContent, LContentSize);
        }

        /// <summary>
        /// Rebuilds SEQUENCE (48), OID and [0] (160). The content goes into a simple child with
        /// header writing off, whose Content is set to the stored bytes, so those bytes must
        /// already be a complete encoding, as LoadFromTag leaves them.
        /// </summary>
        protected internal void SaveToTag(SBASN1Tree.TElASN1ConstrainedTag Tag)
        {
            ((SBASN1Tree.TElASN1CustomTag) Tag).TagId = (byte) 48;
            SBASN1Tree.TElASN1ConstrainedTag LTag;
            SBASN1Tree.TElASN1SimpleTag LNextTag = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(false)));
            ((SBASN1Tree.TElASN1CustomTag) LNextTag).TagId = (byte) 6;
            LNextTag.Content = FContentType;
            LTag = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(true)));
            ((SBASN1Tree.TElASN1CustomTag) LTag).TagId = (byte) 160;
            LNextTag = SBASN1Tree.TElASN1CustomTag.op_Implicit(LTag.GetField(LTag.AddField(false)));
            ((SBASN1Tree.TElASN1CustomTag) LNextTag).WriteHeader = false;
            LNextTag.Content = FContent;
        }
        /// <summary>
        /// SetContentType and SetContent store their argument through CloneArray; LoadFromTag fills
        /// the same fields without it.
        /// </summary>
        protected internal void SetContentType(byte[] V)
        {
            FContentType = SBUtils.__Global.CloneArray(V);
        }

        protected internal void SetContent(byte[] V)
        {
            FContent = SBUtils.__Global.CloneArray(V);
        }

        /// <summary>
        /// Starts with an empty type and empty content.
        /// </summary>
        public TElContentInfo() : base()
        {
            FContentType = SBUtils.__Global.EmptyArray();
            FContent = SBUtils.__Global.EmptyArray();
        }

        public override void Destroy()
        {
            base.Destroy();
        }
        public byte[] ContentType
        {
            get
            {
                return FContentType;
            }
            set
            {
                SetContentType(value);
            }
        }

        public byte[] Content
        {
            get
            {
                return FContent;
            }
            set
            {
                SetContent(value);
            }
        }
    }

    /// <summary>
    /// Pairs a body part id with a TElContentInfo, which it creates in its constructor and frees in
    /// Destroy. The ContentInfo setter only swaps the reference.
    /// </summary>
    public class TElTaggedContentInfo : SBUtils.TSBDisposableBase
    {
        private uint FBodyPartId;
        private TElContentInfo FContentInfo;

        public TElTaggedContentInfo() : base()
        {
            FBodyPartId = 0U;
            FContentInfo = new TElContentInfo();
        }

        public override void Destroy()
        {
            System.Object TempObj = FContentInfo;
            SBUtils.__Global.FreeAndNil(ref TempObj);
            FContentInfo = ((TElContentInfo) TempObj);
            base.Destroy();
        }

        /// <summary>
        /// Needs exactly an INTEGER and a constrained SEQUENCE (48). The SEQUENCE goes to
        /// TElContentInfo.LoadFromTag, which runs its own shape checks and can throw the same error
        /// after FBodyPartId is already set.
        /// </summary>
        public void LoadFromTag(SBASN1Tree.TElASN1ConstrainedTag Tag)
        {
            if ((!((SBASN1Tree.TElASN1CustomTag) Tag).IsConstrained) || 
                (Tag.Count != 2) || 
                (!Tag.GetField(0).CheckType((byte) 2, false)) || 
                (!Tag.GetField(1).CheckType((byte) 48, true))) 
                throw new SBPKCS10.EElCertificateRequestError("Invalid full PKI request data");
            FBodyPartId = (uint) SBASN1Tree.__Global.ASN1ReadInteger(SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(0)));
            SBASN1Tree.TElASN1ConstrainedTag LTag = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(1));
            FContentInfo.LoadFromTag(LTag);
        }

        /// <summary>
        /// Writes the SEQUENCE and the INTEGER id, then adds a new constrained child that
        /// TElContentInfo.SaveToTag turns into its own SEQUENCE.
        /// </summary>
        public void SaveToTag(SBASN1Tree.TElASN1ConstrainedTag Tag)
        {
            ((SBASN1Tree.TElASN1CustomTag) Tag).TagId = (byte) 48;
            SBASN1Tree.TElASN1ConstrainedTag LTag;
            SBASN1Tree.TElASN1SimpleTag LNextTag;
            LNextTag = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(false)));
            SBASN1Tree.__Global.ASN1WriteInteger(LNextTag, (int) FBodyPartId);
            LTag = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(true)));
            FContentInfo.SaveToTag(LTag);
        }

        public uint BodyPartId
        {
            get
            {
                return FBodyPartId;
            }
            set
            {
                FBodyPartId = value;
            }
        }

        public TElContentInfo ContentInfo
        {
            get
            {
                return FContentInfo;
            }
            set
            {
                FContentInfo = value;
            }
        }
    }

    /// <summary>
    /// Holds a body part id, a message type OID and the encoded bytes of a constructed message
    /// value.
    /// </summary>
    public class TElOtherMsg : SBUtils.TSBDisposableBase
    {
        private uint FBodyPartId;
        private byte[] FMsgType;
        private byte[] FMsgValue;

        /// <summary>
        /// Uses the same three-field shape as the external request, but the third field must be
        /// constrained. That check runs after the id and type are assigned, so a failure there
        /// leaves those two fields already updated.
        /// </summary>
        protected internal void LoadFromTag(SBASN1Tree.TElASN1ConstrainedTag Tag)
        {
            if ((!((SBASN1Tree.TElASN1CustomTag) Tag).IsConstrained) || 
                (Tag.Count != 3) || 
                (!Tag.GetField(0).CheckType((byte) 2, false)) || 
                (!Tag.GetField(1).CheckType((byte) 6, false))) 
            throw new SBPKCS10.EElCertificateRequestError("Invalid full PKI request data");

            FBodyPartId = (uint) SBASN1Tree.__Global.ASN1ReadInteger(SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(0)));
            FMsgType = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(1)).Content;

            if (!Tag.GetField(2).IsConstrained) throw new SBPKCS10.EElCertificateRequestError
                    ("Invalid full PKI request data");

            SBASN1Tree.TElASN1ConstrainedTag LMsgValueTag = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(2));
            SBUtils.__Global.SetLength(ref FMsgValue, 0);
            int LMsgValueSize = 0;
            // The two-call sizing captures the value's full encoding, replacing what FMsgValue
            // held before.
            LMsgValueTag.SaveToBuffer(ref FMsgValue, 0, ref LMsgValueSize);
            SBUtils.__Global.SetLength(ref FMsgValue, LMsgValueSize);
            LMsgValueTag.SaveToBuffer(ref FMsgValue, 0, ref LMsgValueSize);
            SBUtils.__Global.SetLength(ref FMsgValue, LMsgValueSize);
        }

        /// <summary>
        /// Writes SEQUENCE, INTEGER and OID, then the stored value bytes in a header-less
        /// constrained child. Empty or null bytes pass length 0, and a false result from
        /// LoadFromBuffer throws.
        /// </summary>
        protected internal void SaveToTag(SBASN1Tree.TElASN1ConstrainedTag Tag)
        {
            ((SBASN1Tree.TElASN1CustomTag) Tag).TagId = (byte) 48;
            SBASN1Tree.TElASN1SimpleTag LTag = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(false)));
            SBASN1Tree.__Global.ASN1WriteInteger(LTag, (int) FBodyPartId);
            LTag = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(false)));
            ((SBASN1Tree.TElASN1CustomTag) LTag).TagId = (byte) 6;
            LTag.Content = FMsgType;
            SBASN1Tree.TElASN1ConstrainedTag LMsgValueTag = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(true)));
            ((SBASN1Tree.TElASN1CustomTag) LMsgValueTag).WriteHeader = false;
            if (!((SBASN1Tree.TElASN1CustomTag) LMsgValueTag).LoadFromBuffer(FMsgValue, 0, ((FMsgValue != null) 
                ? ((System.Array) FMsgValue).Length : 0))) throw new SBPKCS10.EElCertificateRequestError("Wrong parameters set");
        }

        protected internal void SetMsgType(byte[] V)
        {
            FMsgType = SBUtils.__Global.CloneArray(V);
        }

        protected internal void SetMsgValue(byte[] V)
        {
            FMsgValue = SBUtils.__Global.CloneArray(V);
        }

        public TElOtherMsg() : base()
        {
            FBodyPartId = 0U;
            FMsgType = SBUtils.__Global.EmptyArray();
            FMsgValue = SBUtils.__Global.EmptyArray();
        }

        /// <summary>
        /// Releases both byte arrays through ReleaseArrays before the base teardown.
        /// </summary>
        public override void Destroy()
        {
            SBUtils.__Global.ReleaseArrays(ref FMsgType, ref FMsgValue);
            base.Destroy();
        }
        /// <summary>
        /// Unlike the other classes, BodyPartId here is reachable only within the assembly and from
        /// subclasses.
        /// </summary>
        protected internal uint BodyPartId
        {
            get
            {
                return FBodyPartId;
            }
            set
            {
                FBodyPartId = value;
            }
        }

        public byte[] MsgType
        {
            get
            {
                return FMsgType;
            }
            set
            {
                SetMsgType(value);
            }
        }

        public byte[] MsgValue
        {
            get
            {
                return FMsgValue;
            }
            set
            {
                SetMsgValue(value);
            }
        }
    }
}
