/*
 * Converts two CMC control attributes between in-memory objects and their DER-encoded ASN.1 form:
 * the CMCStatusInfoV2 attribute and the AddExtensions attribute. Each class builds or parses a
 * TElASN1ConstrainedTag tree. SaveToBuffer builds a temporary SEQUENCE, writes it into the
 * caller's buffer and always frees the tree in a finally block. LoadFromBuffer first checks the
 * outer shape and throws EElCertificateRequestError on any mismatch, then fills the fields. Each
 * class owns the objects it holds and releases them in Destroy, and each exposes a singleton
 * MetaClass so code can create instances through virtual "static" calls.
 */
using System;

using SBUtils;

using SBASN1Tree;

using SBASN1;
using Element = SBASN1Tree.TElASN1SimpleTag;

#region Begin

namespace SBCMC
{
				using System.Collections;


				using SBCustomCertStorage;
				using SBPKCS10;


				using SBUtils;
				using SBASN1;



				/// <summary>
				/// A generic class derived from <see cref="TElControlAttribute">TElControlAttribute</see>. This class implements <b>CMCStatusInfoV2</b> attribute
				/// </summary>
    public class TElCMCStatusInfoV2Attribute : TElControlAttribute
    {
        
        /// <summary>
        /// Request status, written as the first INTEGER of the SEQUENCE and read back from that
        /// position.
        /// </summary>
        int FCMCStatus;
        /// <summary>
        /// Holds TElBodyPartID or TElBodyPartPath objects, and nulls if SetBodyListCount grew it.
        /// Destroy frees every entry, so entries added here belong to the attribute.
        /// </summary>
        ArrayList FBodyList;
        /// <summary>
        /// Optional text; SaveToBuffer emits it only when it is non-null and non-empty.
        /// </summary>
        String FStatusString;

        /// <summary>
        /// The three flags can be set independently through the properties. SaveToBuffer writes at
        /// most one of the three in the order fail, pend, extended, and each loader sets exactly
        /// one of them and clears the other two.
        /// </summary>
        bool FHasFailInfo;
        bool FHasPendInfo;
        bool FHasExtendedFailInfo;

        /// <summary>
        /// Integer failure code, written only when FHasFailInfo is set.
        /// </summary>
        int FFailInfo;
        /// <summary>
        /// Owned pending data; Destroy frees it, and a failed load leaves it null.
        /// </summary>
        TElPendInfo FPendInfo;
        /// <summary>
        /// Owned extended failure data: an OID plus the complete encoded value bytes.
        /// </summary>
        TElExtendedFailInfo FExtendedFailInfo;
        /// <summary>
        /// Supplies the CMCStatusInfoV2 OID used by the base control attribute and by the OID
        /// property.
        /// </summary>
        protected override byte[] GetOID()
        {
            return ((byte[])(SBConstants.__Global.SB_CMC_OID_STATUS_INFO_V2));
        }

        int GetCMCStatus()
        {
            return FCMCStatus;
        }
        /// <summary>
        /// Backs the CMCStatus property setter.
        /// </summary>
        void SetCMSStatus(int Value)
        {
            FCMCStatus = Value;
        }

        /// <summary>
        /// Rejects indexes outside 0..Count-1 with ArgumentOutOfRangeException, and returns null
        /// for entries that are not TElBodyPartReference objects.
        /// </summary>
        TElBodyPartReference GetBodyList(int Index)
        {
            if (((Index < 0) || (Index >= FBodyList.Count)))
                throw new ArgumentOutOfRangeException("Index out of range");
            return (FBodyList[Index] as TElBodyPartReference);
        }
        int GetBodyListCount()
        {
            return FBodyList.Count;
        }
        /// <summary>
        /// Resizes the list to Value by appending nulls or removing entries from the end. Example:
        /// with 3 entries, Value 5 adds 2 nulls, and Value 1 removes the last 2. Removed entries
        /// are not freed here.
        /// </summary>
        void SetBodyListCount(int Value)
        {
            int I;
            int _tmp = 0;
            if (Value > FBodyList.Count)
            {
                _tmp = Value - FBodyList.Count;
                I = 0;
                while (I < (_tmp))
                {
                    FBodyList.Add(null);
                    I++;
                }
            }
            else
            {
                _tmp = FBodyList.Count - Value;
                I = 0;
                while (I < (_tmp))
                {
                    FBodyList.RemoveAt(FBodyList.Count - 1);
                    I++;
                }
            }
        }

        String GetStatusString()
        {
            return FStatusString;
        }
        void SetStatusString(String Value)
        {
            FStatusString = Value;
        }

        bool GetHasPendInfo()
        {
            return FHasPendInfo;
        }
        void SetHasPendInfo(bool Value)
        {
            FHasPendInfo = Value;
        }

        bool GetHasFailInfo()
        {
            return FHasFailInfo;
        }
        void SetHasFailInfo(bool Value)
        {
            FHasFailInfo = Value;
        }

        bool GetHasExtendedFailInfo()
        {
            return FHasExtendedFailInfo;
        }
        void SetHasExtendedFailInfo(bool Value)
        {
            FHasExtendedFailInfo = Value;
        }

        int GetFailInfo()
        {
            return FFailInfo;
        }
        void SetFailInfo(int Value)
        {
            FFailInfo = Value;
        }

        TElPendInfo GetPendInfo()
        {
            return FPendInfo;
        }

        void SetPendInfo(TElPendInfo Value)
        {
            FPendInfo = Value;
        }

        TElExtendedFailInfo GetExtendedFailInfo()
        {
            return FExtendedFailInfo;
        }
        void SetExtendedFailInfo(TElExtendedFailInfo Value)
        {
            FExtendedFailInfo = Value;
        }

        /// <summary>
        /// Starts with status 0, an empty body list, an empty string and no extra status data; at
        /// least one body reference must be added before SaveToBuffer will succeed.
        /// </summary>
        public TElCMCStatusInfoV2Attribute() : base()
        {
			FCMCStatus = 0;
            FBodyList = new ArrayList();
            FStatusString = "";

            FHasFailInfo = false;
            FHasPendInfo = false;
            FHasExtendedFailInfo = false;

            FFailInfo = 0;
            FPendInfo = null;
            FExtendedFailInfo = null;
        }

        /// <summary>
        /// Frees each body reference, then the list itself, then any pending and extended failure
        /// objects, and finally calls the base destructor.
        /// </summary>
        public override void Destroy()
        {
            int I;
            int _tmp = 0;
            TElBodyPartReference ref_;
            object Obj;

            // Count - 1 is the last valid index; with an empty list it is -1 and the loop does not
            // run.
            _tmp = FBodyList.Count - 1;
            I = 0;
            while (I <= (_tmp))
            {
                ref_ = (FBodyList[I] as TElBodyPartReference);
                Obj = ref_;
                SBUtils.__Global.FreeAndNil(ref Obj);
                I++;
            }

            Obj = FBodyList;
            SBUtils.__Global.FreeAndNil(ref Obj);
            FBodyList = null;

            if (FPendInfo != null)
            {
                Obj = FPendInfo;
                SBUtils.__Global.FreeAndNil(ref Obj);
                FPendInfo = null;
            }

            if (FExtendedFailInfo != null)
            {
                Obj = FExtendedFailInfo;
                SBUtils.__Global.FreeAndNil(ref Obj);
                FExtendedFailInfo = null;
            }
            base.Destroy();
        }

        /// <summary>
        /// Builds SEQUENCE { INTEGER status, SEQUENCE of body references, [UTF8String text], [one
        /// of fail INTEGER, pending SEQUENCE or extended-fail SEQUENCE] } and writes it at
        /// StartIndex, with Size carried through to ASN1Struct.SaveToBuffer.
        /// </summary>
        public override bool SaveToBuffer(ref byte[] Buffer, int StartIndex, ref int Size)
        {
            TElASN1ConstrainedTag ASN1Struct;
            TElASN1ConstrainedTag Body;
            TElASN1SimpleTag ASN1Simple;
			TElASN1ConstrainedTag ConTag;
            Object TestObj;
            int I;
            bool Result = false;
			
            ASN1Struct = TElASN1ConstrainedTag.CreateInstance();
            try
            {
                ASN1Struct.TagId = SBASN1Tree.__Global.SB_ASN1_SEQUENCE;
                // AddField(false) adds a primitive tag and AddField(true) adds a constructed one,
                // and GetField fetches it back by the returned index so it can be filled in.
                ASN1Simple = (SBASN1Tree.TElASN1SimpleTag)ASN1Struct.GetField(ASN1Struct.AddField(false));
                SBASN1Tree.__Global.ASN1WriteInteger(ASN1Simple, FCMCStatus);

                // The status INTEGER is already in the tree when this throws; the finally block
                // still frees the tree.
                if (FBodyList.Count == 0)
                {
                    throw new EElCertificateRequestError("BodyList property should contain at least one value");
                }

                Body = (SBASN1Tree.TElASN1ConstrainedTag)ASN1Struct.GetField(ASN1Struct.AddField(true));
                Body.TagId = SBASN1Tree.__Global.SB_ASN1_SEQUENCE;

                // An entry that is neither a TElBodyPartID nor a TElBodyPartPath, such as a null
                // slot, is skipped and produces no element.
                for (I = 0; I < FBodyList.Count; I++)
                {
                    TestObj = FBodyList[I];
                    if (TestObj is TElBodyPartID)
                    {
                        ASN1Simple = (SBASN1Tree.TElASN1SimpleTag)Body.GetField(Body.AddField(false));
                        (TestObj as TElBodyPartID).SaveToTag(ASN1Simple);
                    }
                    else if (TestObj is TElBodyPartPath)
                    {
                        ConTag = (SBASN1Tree.TElASN1ConstrainedTag)Body.GetField(Body.AddField(true));
                        (TestObj as TElBodyPartPath).SaveToTag(ConTag);
                    }
                }

                if (FStatusString != null && FStatusString.Length > 0)
                {
                    ASN1Simple = (SBASN1Tree.TElASN1SimpleTag)ASN1Struct.GetField(ASN1Struct.AddField(false));
                    // With WriteHeader off, the output of WriteUTF8String is emitted as the field
                    // as it stands, and the tag adds no header of its own.
                    ASN1Simple.WriteHeader = false;
                    ASN1Simple.Content = SBASN1.__Global.WriteUTF8String(FStatusString);
                }

                // The else-if chain means that when several flags are set, only the first one in
                // the order fail, pend, extended is encoded.
                if (FHasFailInfo)
                {
                    ASN1Simple = (SBASN1Tree.TElASN1SimpleTag)ASN1Struct.GetField(ASN1Struct.AddField(false));
                    SBASN1Tree.__Global.ASN1WriteInteger(ASN1Simple, FFailInfo);
                }
                else if (FHasPendInfo)
                {
                    // The pending data becomes a nested SEQUENCE { OCTET STRING token,
                    // GeneralizedTime time }, the same two-field shape the loader expects.
                    Body = (SBASN1Tree.TElASN1ConstrainedTag)ASN1Struct.GetField(ASN1Struct.AddField(true));
                    Body.TagId = SBASN1Tree.__Global.SB_ASN1_SEQUENCE;

                    ASN1Simple = (SBASN1Tree.TElASN1SimpleTag)Body.GetField(Body.AddField(false));
                    ASN1Simple.WriteHeader = false;
                    ASN1Simple.Content = SBASN1.__Global.WriteOctetString(FPendInfo.PendToken);

                    ASN1Simple = (SBASN1Tree.TElASN1SimpleTag)Body.GetField(Body.AddField(false));
                    ASN1Simple.WriteHeader = false;
                    ASN1Simple.Content = SBASN1.__Global.WriteGeneralizedTime(FPendInfo.PendTime);
                }
                else if (FHasExtendedFailInfo)
                {
                    // The extended failure becomes SEQUENCE { OBJECT IDENTIFIER, value }.
                    Body = (SBASN1Tree.TElASN1ConstrainedTag)ASN1Struct.GetField(ASN1Struct.AddField(true));
                    Body.TagId = SBASN1Tree.__Global.SB_ASN1_SEQUENCE;

                    ASN1Simple = (SBASN1Tree.TElASN1SimpleTag)Body.GetField(Body.AddField(false));
                    // The OID bytes go in as the content of an OBJECT tag, so they must be the
                    // encoded OID body without tag or length.
                    ASN1Simple.TagId = SBASN1Tree.__Global.SB_ASN1_OBJECT;
                    ASN1Simple.Content = FExtendedFailInfo.FailInfoOID;

                    ASN1Simple = (SBASN1Tree.TElASN1SimpleTag)Body.GetField(Body.AddField(false));
                    // The value is written header-less because the loader stores the whole encoded
                    // element, tag and length included, in FailInfoValue, so a value that was
                    // loaded saves back unchanged.
                    ASN1Simple.WriteHeader = false;
                    ASN1Simple.Content = FExtendedFailInfo.FailInfoValue;
                }

                // The result and Size come directly from the tree's own SaveToBuffer.
                Result = ASN1Struct.SaveToBuffer(ref Buffer, StartIndex, ref Size);
            }
            finally
            {
                object Obj = ASN1Struct;
                SBUtils.__Global.FreeAndNil(ref Obj);
            }
            return Result;
        }

        /// <summary>
        /// Parses a single outer SEQUENCE of 2 to 4 fields: INTEGER status, SEQUENCE of body
        /// references, then up to two optional fields. Any structural mismatch throws
        /// EElCertificateRequestError.
        /// </summary>
        public override void LoadFromBuffer(byte[] Buffer, int StartIndex, int Size)
        {
            TElASN1ConstrainedTag ASN1Struct;
            TElASN1ConstrainedTag Body;
            TElASN1ConstrainedTag Tag;
            TElASN1SimpleTag ASN1Simple;
			TElASN1CustomTag ASN1Choice;			
            ASN1Struct = TElASN1ConstrainedTag.CreateInstance();
            try
            {
                // The buffer must decode to exactly one top-level element: a constructed SEQUENCE
                // (0x30) with 2 to 4 children whose first child is a primitive INTEGER (0x02).
                if (
                    (!ASN1Struct.LoadFromBuffer(Buffer, StartIndex, Size))
                    || (ASN1Struct.Count != 1)
                    || (!ASN1Struct.GetField(0).IsConstrained)
                    || (!((ASN1Struct.GetField(0) as TElASN1ConstrainedTag)).CheckType(0x30, true))
                    || ((ASN1Struct.GetField(0) as TElASN1ConstrainedTag)).Count < 2
                    || ((ASN1Struct.GetField(0) as TElASN1ConstrainedTag)).Count > 4
                    || (((ASN1Struct.GetField(0) as TElASN1ConstrainedTag)).GetField(0).IsConstrained)
                    || (!((((ASN1Struct.GetField(0) as TElASN1ConstrainedTag)).GetField(0) as TElASN1SimpleTag)).CheckType(0x02, false)))
                    throw new EElCertificateRequestError("Control attribute values is corrupted");

                Tag = (ASN1Struct.GetField(0) as TElASN1ConstrainedTag);
                ASN1Simple = (Tag.GetField(0) as TElASN1SimpleTag);
                FCMCStatus = SBASN1Tree.__Global.ASN1ReadInteger(ASN1Simple);
                // The second field must be constructed and then a SEQUENCE; both checks throw the
                // same error.
                if (!((Tag.GetField(1) as TElASN1CustomTag)).IsConstrained)
                    throw new EElCertificateRequestError("Control attribute values is corrupted");

                Body = (Tag.GetField(1) as TElASN1ConstrainedTag);
                if (!(Body.CheckType(0x30, true)))
                    throw new EElCertificateRequestError("Control attribute values is corrupted");

                // Previously held references are dropped from the list, so the loaded set replaces
                // them rather than adding to them.
                FBodyList.Clear();
                int _tmp = 0;
                _tmp = Body.Count - 1;
                int i = 0;
                ASN1Choice = null;
                bool str = false;
                while (i <= (_tmp))
                {
                    // A primitive INTEGER child is a body part ID; a constructed SEQUENCE child is
                    // a body part path.
                    if (Body.GetField(i).CheckType(0x02, false))
                    {
                        ASN1Simple = (Body.GetField(i) as TElASN1SimpleTag);
                        TElBodyPartReference bpr = new TElBodyPartID();
                        (bpr as TElBodyPartID).LoadFromTag(ASN1Simple);
                        FBodyList.Add(bpr);
                    }
                    else if (Body.GetField(i).CheckType(0x30, true))
                    {
                        TElASN1ConstrainedTag tag = (Body.GetField(i) as TElASN1ConstrainedTag);
                        TElBodyPartReference bpr = new TElBodyPartPath();
                        (bpr as TElBodyPartPath).LoadFromTag(tag);
                        FBodyList.Add(bpr);
                    }
                    else
                    {
                        // Any other child type, such as an OCTET STRING, aborts the whole load.
                        throw new EElCertificateRequestError("Control attribute values is corrupted");
                    }
                    i++;
                }

                // A third field is either a UTF8String (0x0C) status text or the other-info
                // choice. The other-info choice is handled by
                // ReadStatusInformationV2OtherStatusValue.
                if (Tag.Count > 2) // optional
                {
                    ASN1Choice = Tag.GetField(2);

                    if (ASN1Choice.CheckType(0x0C, false))
                    {
                        str = true;

                        ASN1Simple = (ASN1Choice as TElASN1SimpleTag);
                        FStatusString = SBStrUtils.__Global.UTF8ToStr(ASN1Simple.Content);
                    }
                    else
                    {
                        str = false;
                        ReadStatusInformationV2OtherStatusValue(ASN1Choice);
                    }

                    // A fourth field is read only when the third one was the text. Example: with 4
                    // fields where the third is an INTEGER fail code, the fourth field is never
                    // examined.
                    if (str && Tag.Count == 4)
                    {
                        ReadStatusInformationV2OtherStatusValue(Tag.GetField(3));
                    }
                }				
            }
            finally
            {
                object Obj = ASN1Struct;
                SBUtils.__Global.FreeAndNil(ref Obj);
            }
        }

        /// <summary>
        /// The method adds reference to list, resposible for such references. Use this method to add additional reference to the attribute. It generally should point to
        /// certifcate, CRL or request to which given control relates to.
        /// </summary>
        /// <param name="Ref">Reference to add</param>
        /// <returns>An index in reference list to which reference was added</returns>
        public int AddBodyPartReference(TElBodyPartReference Ref)
        {
            // Returns the index assigned by ArrayList.Add. The reference then belongs to the
            // attribute, which frees it in Destroy.
            return FBodyList.Add(Ref);
        }

        /// <summary>
        /// The method removes given reference from list of references for attribute
        /// </summary>
        /// <param name="Idx">An index of reference to remove</param>
        public void RemoveBodyPartReferece(int Idx)
        {
            // Removes only the list slot and does not free the object, so the removed reference
            // stays with the caller.
            if (Idx < 0 || Idx >= FBodyList.Count)
                throw new ArgumentOutOfRangeException("Index out of range");

            FBodyList.RemoveAt(Idx);
        }

        /// <summary>
        /// An OID of stored control attribute.
        /// </summary>
        public byte[] OID
        {
            get
            {
                return GetOID();
            }
        }

        /// <summary>
        /// A status of request.
        /// </summary>
        public int CMCStatus
        {
            get
            {
                return GetCMCStatus();
            }
            set
            {
                SetCMSStatus(value);
            }
        }

        /// <summary>
        /// Array of references to requests or certificates
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("BodyList")]
        public TElBodyPartReference this[int Index]
        {
            get
            {
                // Delegates to GetBodyList, so an index outside 0..BodyListCount-1 throws
                // ArgumentOutOfRangeException.
                return GetBodyList(Index);
            }
        }
        /// <summary>
        /// Count of rederences list
        /// </summary>
        public int BodyListCount
        {
            get
            {
                return GetBodyListCount();
            }
        }

        /// <summary>
        /// Optional status text.
        /// </summary>
        public String StatusString
        {
            get
            {
                return GetStatusString();
            }
            set
            {
                SetStatusString(value);
            }
        }

        /// <summary>
        /// True if request is pending
        /// </summary>
        public bool HasPendInfo
        {
            get
            {
                return GetHasPendInfo();
            }
            // Setting one flag does not clear the others; when encoding, SaveToBuffer honours the
            // first set flag in the order fail, pend, extended.
            set
            {
                SetHasPendInfo(value);
            }
        }

        /// <summary>
        /// True if request is failed
        /// </summary>
        public bool HasFailInfo
        {
            get
            {
                return GetHasFailInfo();
            }
            set
            {
                SetHasFailInfo(value);
            }
        }

        /// <summary>
        /// True if request is failed for custom reason
        /// </summary>
        public bool HasExtendedFailInfo
        {
            get
            {
                return GetHasExtendedFailInfo();
            }
            set
            {
                SetHasExtendedFailInfo(value);
            }
        }

        /// <summary>
        /// Failure information if HasFailInfo is true
        /// </summary>
        public int FailInfo
        {
            get
            {
                return GetFailInfo();
            }
            set
            {
                SetFailInfo(value);
            }
        }

        /// <summary>
        /// Pending information if HasPendInfo is true
        /// </summary>
        public TElPendInfo PendInfo
        {
            get
            {
                return GetPendInfo();
            }
            // The object is stored as given and freed by Destroy; setting HasPendInfo is separate
            // and is needed for it to be saved.
            set
            {
                SetPendInfo(value);
            }
        }

        /// <summary>
        /// Extended failure information if HasExtendedFailInfo is true
        /// </summary>
        public TElExtendedFailInfo ExtendedFailInfo
        {
            get
            {
                return GetExtendedFailInfo();
            }
            set
            {
                SetExtendedFailInfo(value);
            }
        }				
		
        public override TElControlAttribute.MetaClass GetMetaClass()
        {

		
			// Returns the single shared metaclass instance rather than creating a new one.
			return SBCMC.TElCMCStatusInfoV2Attribute.MetaClass.fInstance;



        }

        /// <summary>
        /// Dispatches the other-info choice by tag. A primitive INTEGER is a fail code. A two-field
        /// SEQUENCE is pending info if its first field is an OCTET STRING (0x04), or extended
        /// failure info if that field is an OID (0x06). A tag that is neither INTEGER nor SEQUENCE
        /// is passed over without error.
        /// </summary>
        void ReadStatusInformationV2OtherStatusValue(TElASN1CustomTag Tag)
        {
            TElASN1ConstrainedTag Constrained;

            if (Tag.CheckType(0x02, false))
            { // this is fail info
                ReadStatusInformationV2OtherFailInfo((Tag as TElASN1SimpleTag));
            }
            else if (Tag.CheckType(0x30, true))
            {
                Constrained = (Tag as TElASN1ConstrainedTag);
                // Both SEQUENCE alternatives have exactly two fields, so any other count is
                // treated as corrupt.
                if (Constrained.Count != 2)
                    throw new EElCertificateRequestError("Control attribute values is corrupted");
                if (((Constrained.GetField(0) as TElASN1SimpleTag)).CheckType(0x04, false))
                { // this is pend info
                    ReadStatusInformationV2PendInfo(Constrained);
                }
                else if (((Constrained.GetField(0) as TElASN1SimpleTag)).CheckType(0x06, false))
                { // this is extended fail
                    ReadStatusInformationV2ExtendedFail(Constrained);
                }
                else
                {
                    throw new EElCertificateRequestError("Control attribute values is corrupted");
                }
            }
        }

        /// <summary>
        /// Reads the fail code and makes fail info the only active alternative.
        /// </summary>
        private void ReadStatusInformationV2OtherFailInfo(TElASN1SimpleTag Tag)
        {
            FFailInfo = SBASN1Tree.__Global.ASN1ReadInteger(Tag);
            FHasPendInfo = false;
            FHasFailInfo = true;
            FHasExtendedFailInfo = false;
        }

        private void ReadStatusInformationV2PendInfo(TElASN1ConstrainedTag Tag)
        {
            TElASN1SimpleTag Simple;

            // A fresh TElPendInfo is filled in place; the catch below frees it if any check fails.
            FPendInfo = new TElPendInfo();
            try
            {
                Simple = (Tag.GetField(0) as TElASN1SimpleTag);
                if (!(Simple.CheckType(0x04, false)))
                    throw new EElCertificateRequestError("Control attribute values is corrupted");
                // The second field must be GeneralizedTime (0x18). Its content bytes are turned
                // into a string and then converted to a DateTime.
                FPendInfo.FPendToken = Simple.Content;

                Simple = (Tag.GetField(1) as TElASN1SimpleTag);
                if (!(Simple.CheckType(0x18, false)))
                    throw new EElCertificateRequestError("Control attribute values is corrupted");
                FPendInfo.FPendTime = SBUtils.__Global.GeneralizedTimeToDateTime(SBUtils.__Global.StringOfBytes(Simple.Content));

				FHasPendInfo = true;
				FHasFailInfo = false;
				FHasExtendedFailInfo = false;

            }
            catch (Exception)
            {
                // Any failure frees the partial object, leaves FPendInfo null and rethrows the
                // original exception.
                object Obj = FPendInfo;
                SBUtils.__Global.FreeAndNil(ref Obj);
                FPendInfo = null;
                throw;
            }
        }
        /// <summary>
        /// Stores the OID content bytes and the complete re-encoded second field. This mirrors
        /// SaveToBuffer, which writes that value back without adding a header.
        /// </summary>
        private void ReadStatusInformationV2ExtendedFail(TElASN1ConstrainedTag Tag)
        {
            TElASN1SimpleTag Simple;
            TElASN1CustomTag Other;
			byte[] tmpArray = null;

            FExtendedFailInfo = new TElExtendedFailInfo();
            try
            {
                Simple = (Tag.GetField(0) as TElASN1SimpleTag);
                if (!(Simple.CheckType(0x06, false)))
                    throw new EElCertificateRequestError("Control attribute values is corrupted");
                FExtendedFailInfo.FailInfoOID = Simple.Content;

                Other = Tag.GetField(1);
				
				// Serializes the second field twice. The first call, with an empty array and
				// tmpInt at 0, is relied on to report the needed length in tmpInt. The array is
				// then sized to that length and filled, then trimmed to the final written length.
				SBUtils.__Global.SetLength(ref tmpArray, 0);
				
				int tmpInt = 0;
				Other.SaveToBuffer(ref tmpArray, 0, ref tmpInt);
				SBUtils.__Global.SetLength(ref tmpArray, tmpInt);
				Other.SaveToBuffer(ref tmpArray, 0, ref tmpInt);
				SBUtils.__Global.SetLength(ref tmpArray, tmpInt);
				
				// The encoded bytes are assigned to FailInfoValue before the local array reference
				// is released.
				FExtendedFailInfo.FailInfoValue = tmpArray;
				SBUtils.__Global.ReleaseArray(ref tmpArray);

				FHasPendInfo = false;
				FHasFailInfo = false;
				FHasExtendedFailInfo = true;
            }
            catch (Exception)
            {
                // On failure the partial object is freed and set to null before the exception is
                // rethrown.
                object Obj = FExtendedFailInfo;
                SBUtils.__Global.FreeAndNil(ref Obj);
                FExtendedFailInfo = null;
                throw;
            }
        }

        
        /// <summary>
        /// A class used to represent metainforamtion for <see cref="TElCMCStatusInfoV2Attribute">TElCMCStatusInfoV2Attribute</see>. Use it in cases when virtual static methods
        /// are needed.
        /// </summary>
        public class MetaClass : TElControlAttribute.MetaClass
        {
            /// <summary>
            /// One shared metaclass instance, created when the class is first initialized and
            /// returned by both Instance and GetMetaClass.
            /// </summary>
            internal static readonly MetaClass fInstance = new MetaClass();

			public MetaClass() : base() {}


            /// <summary>
            /// A <see cref="MetaClass">MetaClass</see> object representing the singleton instance of corresponding attribute metaclass.
            /// </summary>
            public static MetaClass Instance
            {
                get
                {
                    return MetaClass.fInstance;
                }//get
            }//Instance

            public override Type ActualType
            {
                get
                {
                    return typeof(TElCMCStatusInfoV2Attribute);
                }//get
            }//ActualType
            


            /// <summary>
            /// Creates a new, empty attribute, which lets callers instantiate the type through its
            /// metaclass.
            /// </summary>
            public override object @new()
            {
                return new TElCMCStatusInfoV2Attribute();
			}
			
		}

	}


    /// <summary>
    /// AddExtensions control attribute: a PKIData reference, a list of certificate reference
    /// integers and a set of X.509 extensions, encoded as a three-field SEQUENCE.
    /// </summary>
    public class TElAddExtensionsAttribute : TElControlAttribute
    {
        /// <summary>
        /// Written as the first INTEGER of the SEQUENCE.
        /// </summary>
        int FPKIDataReference;
        /// <summary>
        /// Each element becomes one INTEGER in the second SEQUENCE; a null array is encoded as an
        /// empty SEQUENCE.
        /// </summary>
        int[] FCertReferences;

        /// <summary>
        /// Created in the constructor and freed in Destroy; the Extensions property exposes it for
        /// in-place editing and has no setter.
        /// </summary>
        SBX509Ext.TElCertificateExtensions FExtensions;

        protected override byte[] GetOID()
        {
            return ((byte[])(SBConstants.__Global.SB_CMC_OID_ADD_EXTENSIONS));
        }

        int GetPKIDataReference()
        {
            return FPKIDataReference;
        }
        void SetPKIDataReference(int Value)
        {
            FPKIDataReference = Value;
        }

        int[] GetCertReferences()
        {
            return FCertReferences;
        }
        /// <summary>
        /// Stores the result of CloneArray rather than the caller's array reference.
        /// </summary>
        void SetCertReferences(int[] Value)
        {
            FCertReferences = (int[])SBUtils.__Global.CloneArray(Value);
        }

        SBX509Ext.TElCertificateExtensions GetCertificateExtensions()
        {
			return FExtensions;
        }

        /// <summary>
        /// Starts with reference 0, a zero-length reference array and an empty extensions
        /// collection.
        /// </summary>
        public TElAddExtensionsAttribute()
            : base()
        {
			FPKIDataReference = 0;
            SBUtils.__Global.SetLength(ref FCertReferences, 0);
            FExtensions = new SBX509Ext.TElCertificateExtensions();
        }

        /// <summary>
        /// Frees the owned extensions collection before calling the base destructor.
        /// </summary>
        public override void Destroy()
        {
            object Obj = FExtensions;
            SBUtils.__Global.FreeAndNil(ref Obj);
            FExtensions = null;
            base.Destroy();
        }
        /// <summary>
        /// Encodes the extensions first, then builds SEQUENCE { INTEGER PKIData reference, SEQUENCE
        /// of INTEGER cert references, extensions } and writes it into Buffer.
        /// </summary>
        public override bool SaveToBuffer(ref byte[] Buffer, int StartIndex, ref int Size)
        {
            SBASN1Tree.TElASN1ConstrainedTag ASN1Struct;
            SBASN1Tree.TElASN1ConstrainedTag Body;
            SBASN1Tree.TElASN1SimpleTag ASN1Simple;
            SBX509Ext.TElExtensionWriter extWriter;
			int I = 0;
            bool result = false;
            byte[] arrExtensions = null;
            object Obj;

            // The writer is used only to produce the extensions bytes and is freed right
            // afterwards, even if WriteExtensions throws.
            extWriter = new SBX509Ext.TElExtensionWriter(FExtensions, false);
            try
            {
                arrExtensions = extWriter.WriteExtensions();
            }
            finally
            {
                Obj = extWriter;
                SBUtils.__Global.FreeAndNil(ref Obj);
            }

            ASN1Struct = SBASN1Tree.TElASN1ConstrainedTag.CreateInstance();
            try
            {
                ASN1Struct.TagId = SBASN1Tree.__Global.SB_ASN1_SEQUENCE;
                ASN1Simple = (SBASN1Tree.TElASN1SimpleTag)ASN1Struct.GetField(ASN1Struct.AddField(false));
                SBASN1Tree.__Global.ASN1WriteInteger(ASN1Simple, FPKIDataReference);

                Body = (SBASN1Tree.TElASN1ConstrainedTag)ASN1Struct.GetField(ASN1Struct.AddField(true));
                Body.TagId = SBASN1Tree.__Global.SB_ASN1_SEQUENCE;
				
                // Last index to write, or -1 for a null or empty array. Example: with 2 references
                // _tmp is 1, so the loop writes indexes 0 and 1.
                int _tmp = ((FCertReferences != null) ? ((int)FCertReferences.Length) : 0) - 1;

                for (I = 0; I <= _tmp; I++)
                {
                    ASN1Simple = (SBASN1Tree.TElASN1SimpleTag)Body.GetField(Body.AddField(false));
                    SBASN1Tree.__Global.ASN1WriteInteger(ASN1Simple, FCertReferences[I]);
                }

                ASN1Simple = (SBASN1Tree.TElASN1SimpleTag)ASN1Struct.GetField(ASN1Struct.AddField(false));
                // The extensions bytes from the writer are emitted as they stand, because the
                // header is turned off for this field.
                ASN1Simple.WriteHeader = false;
                ASN1Simple.Content = arrExtensions;

                // The local array reference is released after being assigned to the tag's Content
                // and before the tree is serialized.
                SBUtils.__Global.ReleaseArray(ref arrExtensions);
                result = ASN1Struct.SaveToBuffer(ref Buffer, StartIndex, ref Size);
            }
            finally
            {
                Obj = ASN1Struct;
                SBUtils.__Global.FreeAndNil(ref Obj);
            }
            return result;
        }

        /// <summary>
        /// Parses SEQUENCE { INTEGER, SEQUENCE of INTEGER, SEQUENCE of extensions }. It replaces
        /// the reference array and clears and refills the extensions collection, and any shape
        /// mismatch throws EElCertificateRequestError.
        /// </summary>
        public override void LoadFromBuffer(byte[] Buffer, int StartIndex, int Size)
        {
            SBASN1Tree.TElASN1ConstrainedTag ASN1Struct;
            SBASN1Tree.TElASN1ConstrainedTag ConstrainedReq;
            SBASN1Tree.TElASN1ConstrainedTag ContainerList;
            SBASN1Tree.TElASN1ConstrainedTag Tag;
            SBASN1Tree.TElASN1SimpleTag ASN1Simple;
            SBX509Ext.TElExtensionReader extReader;
            byte[] arrOID = null;
            bool flag = false;
			byte[] arrValue = null;
            int fix;
            int I;
            int FieldIndex;
            object Obj;

            ASN1Struct = SBASN1Tree.TElASN1ConstrainedTag.CreateInstance();
            try
            {
                // The first decoded element must be a constructed SEQUENCE with exactly 3
                // children, and its first child must be a primitive INTEGER.
                if ((!ASN1Struct.LoadFromBuffer(Buffer, StartIndex, Size))
                    || (!ASN1Struct.GetField(0).IsConstrained)
                    || (!((ASN1Struct.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag)).CheckType(0x30, true))
                    || ((ASN1Struct.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag)).Count != 3
                    || (((ASN1Struct.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag)).GetField(0).IsConstrained)
                    || (!((((ASN1Struct.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag)).GetField(0) as TElASN1SimpleTag)).CheckType(0x02, false)))
                    throw new EElCertificateRequestError("Control attribute values is corrupted");

                ConstrainedReq = (ASN1Struct.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag);
                ASN1Simple = (ConstrainedReq.GetField(0) as TElASN1SimpleTag);
                FPKIDataReference = SBASN1Tree.__Global.ASN1ReadInteger(ASN1Simple);

                if (!ConstrainedReq.GetField(1).IsConstrained)
                    throw new EElCertificateRequestError("Control attribute values is corrupted");
                ContainerList = (ConstrainedReq.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag);
                if (!((ContainerList.CheckType(0x30, true))))
                    throw new EElCertificateRequestError("Control attribute values is corrupted");
                // The array is resized to the number of children before filling, so its length
                // always matches the encoded list; each child must be a primitive INTEGER.
                SBUtils.__Global.SetLength(ref FCertReferences, ContainerList.Count);
                fix = ContainerList.Count - 1;
                for (I = 0; I <= fix; ++I)
                {
                    ASN1Simple = (ContainerList.GetField(I) as TElASN1SimpleTag);
                    if (!((ASN1Simple.CheckType(0x02, false))))
                        throw new EElCertificateRequestError("Control attribute values is corrupted");
                    FCertReferences[I] = SBASN1Tree.__Global.ASN1ReadInteger(ASN1Simple);
                }

                if (!ConstrainedReq.GetField(2).IsConstrained)
                    throw new EElCertificateRequestError("Control attribute values is corrupted");
                ContainerList = (ConstrainedReq.GetField(2) as SBASN1Tree.TElASN1ConstrainedTag);
                if (!((ContainerList.CheckType(0x30, true))))
                    throw new EElCertificateRequestError("Control attribute values is corrupted");
                // Existing extensions are cleared so that the loaded ones replace them rather than
                // merging with them.
                FExtensions.ClearExtensions();

                // The reader adds each parsed extension to FExtensions and is freed in the finally
                // block below, whether parsing succeeds or fails.
                extReader = new SBX509Ext.TElExtensionReader(FExtensions, false);
                try
                {
                    fix = ContainerList.Count - 1;
                    for (I = 0; I <= fix; ++I)
                    {
                        if (!ContainerList.GetField(I).IsConstrained)
                            throw new EElCertificateRequestError("Control attribute values is corrupted");
                        Tag = (ContainerList.GetField(I) as TElASN1ConstrainedTag);
                        if (!(Tag.CheckType(0x30, true)))
                            throw new EElCertificateRequestError("Control attribute values is corrupted");
                        if (Tag.GetField(0).IsConstrained)
                            throw new EElCertificateRequestError("Control attribute values is corrupted");
                        ASN1Simple = (Tag.GetField(0) as TElASN1SimpleTag);
                        if (!(ASN1Simple.CheckType(0x06, false)))
                            throw new EElCertificateRequestError("Control attribute values is corrupted");
                        arrOID = ASN1Simple.Content;
                        try
                        {
                            // Each extension is SEQUENCE { OID, optional BOOLEAN critical, OCTET
                            // STRING value }. FieldIndex moves past the BOOLEAN when it is
                            // present. Example: {OID, BOOLEAN, OCTET} reads the value at index 2,
                            // while {OID, OCTET} reads it at index 1 with critical set to false.
                            FieldIndex = 1;
                            if (Tag.GetField(FieldIndex).IsConstrained)
                                throw new EElCertificateRequestError("Control attribute values is corrupted");
                            ASN1Simple = (Tag.GetField(FieldIndex) as TElASN1SimpleTag);
                            if ((ASN1Simple.CheckType(0x01, false)))
                            {
                                flag = SBASN1Tree.__Global.ASN1ReadBoolean(ASN1Simple);
                                FieldIndex++;
                            }
                            else
                            {
                                // An absent critical flag means false.
                                flag = false;
                            }

                            if (Tag.GetField(FieldIndex).IsConstrained)
                                throw new EElCertificateRequestError("Control attribute values is corrupted");
                            ASN1Simple = (Tag.GetField(FieldIndex) as TElASN1SimpleTag);
                            if (!(ASN1Simple.CheckType(0x04, false)))
                                throw new EElCertificateRequestError("Control attribute values is corrupted");
                            arrValue = ASN1Simple.Content;
                            try
                            {
                                // Passes OID, critical flag and value content to the reader, which
                                // adds the extension to FExtensions.
                                extReader.ParseExtension(arrOID, flag, arrValue);
                            }
                            finally
                            {
                                SBUtils.__Global.ReleaseArray(ref arrValue);
                            }
                        }
                        finally
                        {
                            // The OID bytes are released on every path once this extension has
                            // been handled.
                            SBUtils.__Global.ReleaseArray(ref arrOID);
						}
						
                    }
                }
                finally
                {
                    Obj = extReader;
                    SBUtils.__Global.FreeAndNil(ref Obj);
                }
            }
            finally
            {
                Obj = ASN1Struct;
                SBUtils.__Global.FreeAndNil(ref Obj);
            }

        }
      
       

        /// <summary>
        /// An OID of stored control attribute.
        /// </summary>
        public byte[] OID
        {
            get
            {
                return GetOID();
			}
		}
		
        /// <summary>
        /// Reference to control attribute where PKIData request is stored.
        /// </summary>
        public int PKIDataReference
        {
            get
            {
                return GetPKIDataReference();
            }
            set
            {
                SetPKIDataReference(value);
            }
        }

        /// <summary>
        /// Array of certificate references.
        /// </summary>
        public int[] CertReferences
        {
            get
            {
                return GetCertReferences();
            }
            set
            {
                SetCertReferences(value);
            }
        }

        /// <summary>
        /// Array of extensions.
        /// </summary>
        public SBX509Ext.TElCertificateExtensions Extensions
        {
            // Returns the owned collection itself, so changes made through it are what
            // SaveToBuffer encodes.
            get
            {
                return GetCertificateExtensions();
            }
        }

        /// <summary>
        /// Returns attribute metaclass.
        /// </summary>
        public override TElControlAttribute.MetaClass GetMetaClass()
        {
			// Returns the shared metaclass singleton of this attribute type.
			return TElAddExtensionsAttribute.MetaClass.fInstance;
		}
		
		#region embedded types
        /// <summary>
        /// A class used to represent metainforamtion for <see cref="TElAddExtensionsAttribute">TElAddExtensionsAttribute</see>. Use it in cases when virtual static methods
        /// are needed.
        /// </summary>
        public class MetaClass : TElControlAttribute.MetaClass
        {
            /// <summary>
            /// One shared metaclass instance, returned by both Instance and GetMetaClass.
            /// </summary>
            internal static readonly MetaClass fInstance = new MetaClass();

			public MetaClass() : base() {}


            /// <summary>
            /// A <see cref="MetaClass">MetaClass</see> object representing the singleton instance of corresponding attribute metaclass.
            /// </summary>
            public static MetaClass Instance
            {
                get
                {
                    return MetaClass.fInstance;
                }//get
            }//Instance

            public override Type ActualType
            {
                get
                {
                    return typeof(TElAddExtensionsAttribute);
                }//get
            }//ActualType
            


            /// <summary>
            /// Creates a new attribute with an empty extensions collection.
            /// </summary>
            public override object @new()
            {
                return new TElAddExtensionsAttribute();
            }

        }
        #endregion
    }
	
}

#endregion
