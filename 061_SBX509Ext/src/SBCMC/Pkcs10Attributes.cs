/*
 * Encodes and decodes a CMC status-info control attribute through the SBASN1Tree tag tree, and
 * defines small body-part reference types. TElCMCStatusInfoAttribute writes a SEQUENCE holding a
 * status INTEGER, a SEQUENCE of body-part INTEGERs, an optional UTF8 status string, and then
 * either a fail-info INTEGER or a pending SEQUENCE. LoadFromBuffer reads the same shape and sends
 * the trailing choice through ReadCommonCMCStatusBody to the invalid or pending reader, which set
 * the HasFailInfo/HasPendInfo flags. TElBodyPartID and TElBodyPartPath fill, or read, a tag the
 * caller supplies, as one INTEGER or a SEQUENCE of INTEGERs. TElExtendedFailInfo only holds two
 * byte arrays.
 */
using System;
using SBConstants;
using SBUtils;
using SBASN1;
using SBASN1Tree;
using SBPKCS10;

namespace SBCMC
{
	/// <summary>
	/// Control attribute whose value is the status-info SEQUENCE. Fill the properties and then call
	/// SaveToBuffer, or call LoadFromBuffer and then read the properties.
	/// </summary>
	public class TElCMCStatusInfoAttribute : TElControlAttribute
	{
		public class MetaClass : TElControlAttribute.MetaClass {
			internal static readonly TElCMCStatusInfoAttribute.MetaClass fInstance;
			public MetaClass() {}
			public static TElCMCStatusInfoAttribute.MetaClass Instance { get { return fInstance; } }
			public override System.Type ActualType { get { return typeof(TElCMCStatusInfoAttribute); } }
			
			static MetaClass() {
				fInstance = new TElCMCStatusInfoAttribute.MetaClass();
			}
			public override System.Object @new() {
				return new TElCMCStatusInfoAttribute();
			}
		}
		
		/// <summary>
		/// Universal ASN.1 tag bytes. The SEQUENCE value 0x30 already includes the constructed bit,
		/// which is why CheckType is called with true for it and with false for the others.
		/// </summary>
		private const byte SB_ASN1_INTEGER = 0x02;
		private const byte SB_ASN1_OCTETSTRING = 0x04;
		private const byte SB_ASN1_UTF8_STRING = 0x0C;
		private const byte SB_ASN1_GENERALIZEDTIME = 0x18;
		private const byte SB_ASN1_SEQUENCE = 0x30;
	
		private int FCMCStatus;
        private int[] FBodyList;
        private string FStatusString;

        /// <summary>
        /// Each loader sets one flag and clears the other. Only the public setters can make both
        /// true, and then SaveToBuffer writes fail info and drops the pending data.
        /// </summary>
        private bool FHasFailInfo;
        private bool FHasPendInfo;

        private int FFailInfo;
        /// <summary>
        /// Owned by the attribute: Destroy frees whatever object is held here, including one that
        /// was assigned through the PendInfo setter.
        /// </summary>
        private TElPendInfo FPendInfo;

        protected override byte[] GetOID()
        {
            return (byte[])SBConstants.__Global.SB_CMC_OID_STATUS_INFO;
        }

        private int GetCMCStatus()
        {
            return FCMCStatus;
        }

        private void SetCMSStatus(int Value)
        {
            FCMCStatus = Value;
        }

        private int[] GetBodyList()
        {
            return FBodyList;
        }

        private void SetBodyList(int[] Value)
        {
            FBodyList = SBUtils.__Global.CloneArray(Value);
        }

        private string GetStatusString()
        {
            return FStatusString;
        }

        private void SetStatusString(string Value)
        {
            FStatusString = Value;
        }

        private bool GetHasPendInfo()
        {
            return FHasPendInfo;
        }

        private void SetHasPendInfo(bool Value)
        {
            FHasPendInfo = Value;
        }

        private bool GetHasFailInfo()
        {
            return FHasFailInfo;
        }

        private void SetHasFailInfo(bool Value)
        {
            FHasFailInfo = Value;
        }

        private int GetFailInfo()
        {
            return FFailInfo;
        }

        private void SetFailInfo(int Value)
        {
            FFailInfo = Value;
        }

        private TElPendInfo GetPendInfo()
        {
            return FPendInfo;
        }

        private void SetPendInfo(TElPendInfo Value)
        {
            FPendInfo = Value;
        }

        /// <summary>
        /// The body list starts empty, so SaveToBuffer throws until BodyList is given at least one
        /// value.
        /// </summary>
        public TElCMCStatusInfoAttribute()
        {
            FCMCStatus = 0;
            SBUtils.__Global.SetLength(ref FBodyList, 0);
            FStatusString = "";
            FHasFailInfo = false;
            FHasPendInfo = false;
            FFailInfo = 0;
            FPendInfo = null;
        }

        /// <summary>
        /// Frees the owned pending info before base teardown. FreeAndNil leaves the field null, so
        /// a second Destroy skips the free.
        /// </summary>
        public override void Destroy()
        {
            if (FPendInfo != null)
            {
                object PendInfoObj = FPendInfo;
                SBUtils.__Global.FreeAndNil(ref PendInfoObj);
                FPendInfo = (TElPendInfo)PendInfoObj;
            }
            base.Destroy();
        }

        /// <summary>
        /// Builds the whole tag tree in memory and serializes it only at the end, returning
        /// whatever Tag.SaveToBuffer reports. The finally block frees the tree on both success and
        /// exception.
        /// </summary>
        public override bool SaveToBuffer(ref byte[] Buffer, int StartIndex, ref int Size)
        {
            TElASN1ConstrainedTag Tag;
            TElASN1ConstrainedTag SubTag;
            TElASN1SimpleTag SubSubTag;
            bool result = false;
            Tag = TElASN1ConstrainedTag.CreateInstance();
            try
            {
                Tag.TagId = SB_ASN1_SEQUENCE;
                // Field 0 is the status INTEGER. LoadFromBuffer requires it to be the first,
                // primitive element.
                SubSubTag = TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(false)));
                SBASN1Tree.__Global.ASN1WriteInteger(SubSubTag, FCMCStatus);

                // This check runs after the status field has been added, so the partly built tree
                // is still freed by the finally block when it throws.
                if ((FBodyList == null ? 0 : FBodyList.Length) == 0)
                    throw new EElCertificateRequestError("BodyList property should contain at least one value");

                SubTag = TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(true)));
                SubTag.TagId = SB_ASN1_SEQUENCE;

                // One INTEGER per entry, in order. For example, BodyList {1, 4} becomes SEQUENCE {
                // INTEGER 1, INTEGER 4 } as field 1.
                for (int i = 0; i <= (FBodyList == null ? 0 : FBodyList.Length) - 1; i++)
                {
                    SubSubTag = TElASN1CustomTag.op_Implicit(SubTag.GetField(SubTag.AddField(false)));
                    SBASN1Tree.__Global.ASN1WriteInteger(SubSubTag, FBodyList[i]);
                }

                // A null or empty string leaves the field out entirely. LoadFromBuffer then sees
                // the fail or pending body at position 2 instead of 3.
                if ((FStatusString == null ? 0 : FStatusString.Length) > 0)
                {
                    SubSubTag = TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(false)));
                    // Header writing is switched off and Content is taken from WriteUTF8String.
                    // The octet string and time of the pending branch below use the same pattern.
                    SubSubTag.WriteHeader = false;
                    SubSubTag.Content = SBASN1.__Global.WriteUTF8String(FStatusString);
                }

                // Fail info takes priority over pending info. When neither flag is set, nothing
                // follows the body list or status string.
                if (FHasFailInfo)
                {
                    SubSubTag = TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(false)));
                    SBASN1Tree.__Global.ASN1WriteInteger(SubSubTag, FFailInfo);
                }
                else if (FHasPendInfo)
                {
                    // Pending body: a SEQUENCE of the token as an OCTET STRING and the time as a
                    // GeneralizedTime. FPendInfo must be non-null whenever only HasPendInfo is
                    // set.
                    SubTag = TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(true)));
                    SubTag.TagId = SB_ASN1_SEQUENCE;
                    SubSubTag = TElASN1CustomTag.op_Implicit(SubTag.GetField(SubTag.AddField(false)));
                    SubSubTag.WriteHeader = false;
                    SubSubTag.Content = SBASN1.__Global.WriteOctetString(FPendInfo.PendToken);
                    SubSubTag = TElASN1CustomTag.op_Implicit(SubTag.GetField(SubTag.AddField(false)));
                    SubSubTag.WriteHeader = false;
                    SubSubTag.Content = SBASN1.__Global.WriteGeneralizedTime(FPendInfo.PendTime);
                }

                result = Tag.SaveToBuffer(ref Buffer, StartIndex, ref Size);
            }
            finally
            {
                object TagObj = Tag;
                SBUtils.__Global.FreeAndNil(ref TagObj);
                Tag = (TElASN1ConstrainedTag)TagObj;
            }
            return result;
        }

        /// <summary>
        /// Reads the structure written by SaveToBuffer. Any mismatch in shape raises
        /// EElCertificateRequestError, and the parse container is freed in finally. Fields whose
        /// elements are absent in the input, such as the status string or the fail/pend flags, keep
        /// their earlier values.
        /// </summary>
        public override void LoadFromBuffer(byte[] Buffer, int StartIndex, int Size)
        {
            TElASN1ConstrainedTag Tag = TElASN1ConstrainedTag.CreateInstance();

            try
            {
                if (!Tag.LoadFromBuffer(Buffer, StartIndex, Size))
                    throw new SBPKCS10.EElCertificateRequestError("Control attribute values is corrupted");

                // The loaded container must hold exactly one constructed element, the outer
                // status-info SEQUENCE.
                if (Tag.Count != 1 || !Tag.GetField(0).IsConstrained)
                    throw new SBPKCS10.EElCertificateRequestError("Control attribute values is corrupted");

                TElASN1ConstrainedTag SubTag = TElASN1CustomTag.op_Implicit(Tag.GetField(0));
                // At least the status and the body list must be present, with the status primitive
                // and the body list constructed.
                if (SubTag.Count < 2 || SubTag.GetField(0).IsConstrained || !SubTag.GetField(1).IsConstrained)
                    throw new SBPKCS10.EElCertificateRequestError("Control attribute values is corrupted");

                TElASN1SimpleTag SubSubTag = TElASN1CustomTag.op_Implicit(SubTag.GetField(0));
                if (!SubSubTag.CheckType(SB_ASN1_INTEGER, false))
                    throw new SBPKCS10.EElCertificateRequestError("Control attribute values is corrupted");
                FCMCStatus = SBASN1Tree.__Global.ASN1ReadInteger(SubSubTag);

                TElASN1ConstrainedTag ConstrSubTag = TElASN1CustomTag.op_Implicit(SubTag.GetField(1));
                if (!ConstrSubTag.CheckType(SB_ASN1_SEQUENCE, true))
                    throw new SBPKCS10.EElCertificateRequestError("Control attribute values is corrupted");

                // The array is sized to the element count. Constructed elements are skipped and
                // leave 0 at their index, so INTEGER 3, SEQUENCE {...}, INTEGER 5 yields [3, 0,
                // 5].
                SBUtils.__Global.SetLength(ref FBodyList, ConstrSubTag.Count);
                for (int i = 0; i <= ConstrSubTag.Count - 1; i++)
                {
                    if (ConstrSubTag.GetField(i).IsConstrained)
                        continue;
                    SubSubTag = TElASN1CustomTag.op_Implicit(ConstrSubTag.GetField(i));
                    FBodyList[i] = SBASN1Tree.__Global.ASN1ReadInteger(SubSubTag);
                }

                // Position 2 is either the status string or the fail/pend body. Anything other
                // than a UTF8 string is passed to ReadCommonCMCStatusBody.
                if (SubTag.Count > 2)
                {
                    TElASN1CustomTag ValueTag = SubTag.GetField(2);
                    if (ValueTag.CheckType(SB_ASN1_UTF8_STRING, false))
                    {
                        SubSubTag = TElASN1CustomTag.op_Implicit(ValueTag);
                        FStatusString = SBStrUtils.__Global.UTF8ToStr(SubSubTag.Content);
                    }
                    else
                        ReadCommonCMCStatusBody(ValueTag);

                    // A fourth element is read only when position 2 held the string. With four
                    // elements and a non-string at position 2, element 3 is ignored. Elements
                    // beyond index 3 are never read.
                    if (ValueTag.CheckType(SB_ASN1_UTF8_STRING,
                       false) && SubTag.Count == 4)
                    {
                        ReadCommonCMCStatusBody(SubTag.GetField(3));
                    }
                }
            }
            finally
            {
                object TagObj = Tag;
                SBUtils.__Global.FreeAndNil(ref TagObj);
                Tag = (TElASN1ConstrainedTag)TagObj;
            }
        }

        /// <summary>
        /// Fail branch: stores the INTEGER and makes fail info the active choice.
        /// </summary>
        private void ReadCMCStatusInvalid(SBASN1Tree.TElASN1SimpleTag Tag)
        {
            FFailInfo = SBASN1Tree.__Global.ASN1ReadInteger(Tag);
            FHasPendInfo = false;
            FHasFailInfo = true;
        }

        /// <summary>
        /// Allocates a new TElPendInfo, replacing the field, and fills its token from element 0 and
        /// its time from element 1. On any exception the new object is freed, the field is left
        /// null and the error is rethrown, so the flags change only on success.
        /// </summary>
        private void ReadCMCStatusPending(SBASN1Tree.TElASN1ConstrainedTag Tag)
        {
            FPendInfo = new TElPendInfo();
            try
            {
                SBASN1Tree.TElASN1SimpleTag SimpleTag = TElASN1CustomTag.op_Implicit(Tag.GetField(0));
                if (!SimpleTag.CheckType(SB_ASN1_OCTETSTRING, false))
                    throw new SBPKCS10.EElCertificateRequestError("Control attribute values is corrupted");
                FPendInfo.FPendToken = SimpleTag.Content;

                SimpleTag = TElASN1CustomTag.op_Implicit(Tag.GetField(1));
                if (!SimpleTag.CheckType(SB_ASN1_GENERALIZEDTIME, false))
                    throw new SBPKCS10.EElCertificateRequestError("Control attribute values is corrupted");
                // The GeneralizedTime content bytes are turned into a string first, because the
                // converter parses text.
                FPendInfo.FPendTime = SBUtils.__Global.GeneralizedTimeToDateTime(SBUtils.__Global.StringOfBytes(SimpleTag.Content));

                FHasPendInfo = true;
                FHasFailInfo = false;
            }
            catch (Exception)
            {
                object PendInfoObj = FPendInfo;
                SBUtils.__Global.FreeAndNil(ref PendInfoObj);
                FPendInfo = (TElPendInfo)PendInfoObj;
                throw;
            }
        }

        /// <summary>
        /// Routes the trailing choice. An INTEGER means fail info, and a SEQUENCE of exactly two
        /// elements whose first is an OCTET STRING means pending info. Any other tag type falls
        /// through without an error and leaves both flags as they were.
        /// </summary>
        private void ReadCommonCMCStatusBody(SBASN1Tree.TElASN1CustomTag Tag)
        {
            if (Tag.CheckType(SB_ASN1_INTEGER, false))
            {
                ReadCMCStatusInvalid(TElASN1CustomTag.op_Implicit(Tag));
            }
            else if (Tag.CheckType(SB_ASN1_SEQUENCE, true))
            {
                SBASN1Tree.TElASN1ConstrainedTag ConstrTag = TElASN1CustomTag.op_Implicit(Tag);
                if (ConstrTag.Count != 2)
                    throw new EElCertificateRequestError("Control attribute values is corrupted");
                if (ConstrTag.GetField(0).CheckType(SB_ASN1_OCTETSTRING, false))
                    ReadCMCStatusPending(ConstrTag);
                else
                    throw new EElCertificateRequestError("Control attribute values is corrupted");
            }
        }

        // properties
        public byte[] OID
        {
            get { return GetOID(); }
        }
        
        public int CMCStatus
        {
            set { SetCMSStatus(value);  }
            get { return GetCMCStatus(); }
        }
        
        public int[] BodyList
        {
            set { SetBodyList(value);  }
            get { return GetBodyList(); }
        }
        
        public string StatusString
        {
            set { SetStatusString(value);  }
            get { return GetStatusString(); }
        }
        
        /// <summary>
        /// Setting one flag here does not clear the other, unlike the loaders.
        /// </summary>
        public bool HasPendInfo
        {
            set { SetHasPendInfo(value);  }
            get { return GetHasPendInfo(); }
        }
        
        public bool HasFailInfo
        {
            set { SetHasFailInfo(value);  }
            get { return GetHasFailInfo(); }
        }
        
        public int FailInfo
        {
            set { SetFailInfo(value);  }
            get { return GetFailInfo(); }
        }
        
        /// <summary>
        /// Stores the given reference as is. The attribute's Destroy will later free it.
        /// </summary>
        public TElPendInfo PendInfo
        {
            set { SetPendInfo(value);  }
            get { return GetPendInfo(); }
        }
    
        /// <summary>
        /// Returns the same singleton that MetaClass.Instance exposes.
        /// </summary>
        public override TElControlAttribute.MetaClass GetMetaClass()
        {
            return SBCMC.TElCMCStatusInfoAttribute.MetaClass.fInstance;
        }
        
    }

    /// <summary>
    /// Common base for body-part references. The base SaveToTag and LoadFromTag throw, so only
    /// subclasses that override them can read or write a tag.
    /// </summary>
    public class TElBodyPartReference : SBUtils.TSBDisposableBase
    {
        protected internal virtual void SaveToTag(SBASN1Tree.TElASN1CustomTag Tag)
        {
            throw new EElCertificateRequestError("Not implemented");
        }

        protected internal virtual void LoadFromTag(SBASN1Tree.TElASN1CustomTag Tag)
        {
            throw new EElCertificateRequestError("Not implemented");
        }
    }

    public class TElBodyPartID : TElBodyPartReference
    {
        private int FBodyPartID;

        private int GetBodyPartID()
        {
            return FBodyPartID;
        }

        private void SetBodyPartID(int Value)
        {
            FBodyPartID = Value;
        }

        /// <summary>
        /// Writes the ID as an INTEGER into the caller's tag. A constructed tag is rejected with
        /// "Wrong ASN.1 tag type" and is not changed.
        /// </summary>
        protected internal override void SaveToTag(SBASN1Tree.TElASN1CustomTag Tag)
        {
            if (Tag is SBASN1Tree.TElASN1SimpleTag)
            {
                SBASN1Tree.__Global.ASN1WriteInteger(TElASN1CustomTag.op_Implicit(Tag), FBodyPartID);
            }
            else
            {
                throw new EElCertificateRequestError("Wrong ASN.1 tag type");
            }
        }

        /// <summary>
        /// Reverse of SaveToTag: the tag must be primitive, and its integer content becomes the ID.
        /// </summary>
        protected internal override void LoadFromTag(TElASN1CustomTag Tag)
        {
            if (Tag is TElASN1SimpleTag)
            {
                FBodyPartID = SBASN1Tree.__Global.ASN1ReadInteger(TElASN1CustomTag.op_Implicit(Tag));
            }
            else
            {
                throw new EElCertificateRequestError("Wrong ASN.1 tag type");
            }
        }

        public TElBodyPartID()
        {
            FBodyPartID = 0;
        }

        public TElBodyPartID(int Value)
        {
            FBodyPartID = Value;
        }

        public override void Destroy()
        {
            base.Destroy();
        }

        public int BodyPartID
        {
            set { SetBodyPartID(value);  }
            get { return GetBodyPartID(); }
        }
    }

    public class TElBodyPartPath : TElBodyPartReference
    {
        private const byte SB_ASN1_SEQUENCE = 0x30;

        private int[] FBodyPartPath;

        private int[] GetBodyPartPath()
        {
            return FBodyPartPath;
        }

        private void SetBodyPartPath(int[] Value)
        {
            FBodyPartPath = SBUtils.__Global.CloneArray(Value);
        }

        /// <summary>
        /// The empty-path check comes before the tag-type check, so an empty path throws even for a
        /// wrong tag. The caller's constructed tag is retagged as SEQUENCE and gets one INTEGER per
        /// entry appended, so {1, 2} becomes SEQUENCE { INTEGER 1, INTEGER 2 }.
        /// </summary>
        protected internal override void SaveToTag(TElASN1CustomTag Tag)
        {
            if ((FBodyPartPath == null ? 0 : FBodyPartPath.Length) == 0)
                throw new EElCertificateRequestError("BodyPartPath property should contain at least one value");

            if (Tag is TElASN1ConstrainedTag)
            {
                SBASN1Tree.TElASN1ConstrainedTag ConstrTag = TElASN1CustomTag.op_Implicit(Tag);
                ConstrTag.TagId = SB_ASN1_SEQUENCE;
                for (int i = 0; i <= (FBodyPartPath == null ? 0 : FBodyPartPath.Length) - 1; i++)
                {
                    TElASN1SimpleTag SubTag = TElASN1CustomTag.op_Implicit(ConstrTag.GetField(ConstrTag.AddField(false)));
                    SBASN1Tree.__Global.ASN1WriteInteger(SubTag, FBodyPartPath[i]);
                }
            }
            else
            {
                throw new EElCertificateRequestError("Wrong ASN.1 tag type");
            }
        }

        /// <summary>
        /// Resizes the path to the tag's element count and reads every element as an INTEGER in
        /// order. An empty SEQUENCE gives an empty path, which SaveToTag would then refuse.
        /// </summary>
        protected internal override void LoadFromTag(TElASN1CustomTag Tag)
        {
            if (Tag is TElASN1ConstrainedTag)
            {
                TElASN1ConstrainedTag ConstrTag = TElASN1CustomTag.op_Implicit(Tag);
                SBUtils.__Global.SetLength(ref FBodyPartPath, ConstrTag.Count);
                for (int i = 0; i <= ConstrTag.Count - 1; i++)
                {
                    TElASN1SimpleTag SubTag = TElASN1CustomTag.op_Implicit(ConstrTag.GetField(i));
                    FBodyPartPath[i] = SBASN1Tree.__Global.ASN1ReadInteger(SubTag);
                }
            }
            else
            {
                throw new EElCertificateRequestError("Wrong ASN.1 tag type");
            }
        }

        public TElBodyPartPath()
        {
            SBUtils.__Global.SetLength(ref FBodyPartPath, 0);
        }

        /// <summary>
        /// Stores the caller's array reference directly, while the BodyPartPath setter goes through
        /// CloneArray instead.
        /// </summary>
        public TElBodyPartPath(int[] Value)
        {
            FBodyPartPath = Value;
        }

        /// <summary>
        /// Releases the path array before base teardown.
        /// </summary>
        public override void Destroy()
        {
            SBUtils.__Global.ReleaseArray(ref FBodyPartPath);
            base.Destroy();
        }

        public int[] BodyPartPath
        {
            set { SetBodyPartPath(value); }
            get { return GetBodyPartPath(); }
        }
    }

    /// <summary>
    /// Holds a fail-info OID and value as raw bytes. It does not override SaveToTag or LoadFromTag,
    /// so it uses the base versions, which throw.
    /// </summary>
    public class TElExtendedFailInfo : TElBodyPartReference
    {
        private byte[] FFailInfoOID;
        private byte[] FFailInfoValue;

        private byte[] GetFailInfoOID()
        {
            return FFailInfoOID;
        }

        /// <summary>
        /// Both setters pass the value through CloneArray before storing it.
        /// </summary>
        private void SetFailInfoOID(byte[] Value)
        {
            FFailInfoOID = SBUtils.__Global.CloneArray(Value);
        }

        private byte[] GetFailInfoValue()
        {
            return FFailInfoValue;
        }

        private void SetFailInfoValue(byte[] Value)
        {
            FFailInfoValue = SBUtils.__Global.CloneArray(Value);
        }

        /// <summary>
        /// Releases both byte arrays in one call before base teardown.
        /// </summary>
        public override void Destroy()
        {
            SBUtils.__Global.ReleaseArrays(ref FFailInfoOID, ref FFailInfoValue);
            base.Destroy();
        }

        public byte[] FailInfoOID
        {
            set { SetFailInfoOID(value);  }
            get { return GetFailInfoOID(); }
        }
        
        public byte[] FailInfoValue
        {
            set { SetFailInfoValue(value);  }
            get { return GetFailInfoValue(); }
        }
        
    }
}
