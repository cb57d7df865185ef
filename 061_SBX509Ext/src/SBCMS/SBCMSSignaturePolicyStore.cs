/*
 * Encodes and decodes a CMS signature-policy-store attribute as an ASN.1 SEQUENCE of two primitive
 * elements: a document specification (an OID, or else a URI string) and the policy itself (raw
 * encoded document bytes, or else a local URI). Setters and properties change the fields and raise
 * FRecalculateValue. GetValue then rebuilds the DER bytes and caches a copy in FValue. SetValue
 * goes the other way, resetting every field to its default and filling them from the parsed bytes.
 * It also clears the flag, so later GetValue calls return copies of the cached bytes without
 * re-encoding.
 */
using SBCMS;
using SBUtils;
using SBConstants;
using SBASN1;
using SBASN1Tree;
using SBX509;

namespace SBCMS
{
	public class
	TElCMSSignaturePolicyStore : TElCMSProperty
	{
		/// <summary>
		/// Universal ASN.1 tag bytes: 0x30 is a constructed SEQUENCE, while 0x06, 0x16 and 0x04 are
		/// the primitive OBJECT IDENTIFIER, IA5String and OCTET STRING tags.
		/// </summary>
		private const byte SB_ASN1_SEQUENCE = 0x30;
		private const byte SB_ASN1_OBJECT = 0x06;
		private const byte SB_ASN1_IA5STRING = 0x16;
		private const byte SB_ASN1_OCTETSTRING = 0x04;

		/// <summary>
		/// Takes precedence over FDocSpecURI when encoding, whenever it holds at least one byte.
		/// </summary>
		protected internal byte[] FDocSpecOID;
		protected internal string FDocSpecURI;
		protected internal byte[] FEncodedPolicyDocument;
		protected internal string FPolicyLocalURI;
		/// <summary>
		/// Selects which of FEncodedPolicyDocument or FPolicyLocalURI becomes the second SEQUENCE
		/// element. The unselected value is kept but not encoded.
		/// </summary>
		protected internal TSBCMSSignaturePolicyStoreType FPolicyStoreType;

		protected internal override byte[] GetObjectID()
		{
			return (byte[])SBConstants.__Global.SB_OID_SIGNATURE_POLICY_STORE;
		}

		/// <summary>
		/// Returns a fresh copy in both branches, so callers cannot alter the cached FValue through
		/// the result.
		/// </summary>
		protected internal override byte[] GetValue()
		{
			byte[] Result = null;
			TElASN1ConstrainedTag Seq = null;
			TElASN1SimpleTag TmpTag = null;

			if (FRecalculateValue)
			{
                Seq = TElASN1ConstrainedTag.CreateInstance();
                try
                {
                    Seq.TagId = SB_ASN1_SEQUENCE;

                    // Each AddField(false) appends a primitive child, so the SEQUENCE's element
                    // order is the order of these two calls.
                    TmpTag = (TElASN1SimpleTag)Seq.GetField(Seq.AddField(false));

                    if (FDocSpecOID != null && FDocSpecOID.Length > 0)
                    {
                        TmpTag.TagId = SB_ASN1_OBJECT;
                        TmpTag.Content = FDocSpecOID;
                    }
                    else
                    {
                        // A null or empty OID falls back to the URI. The URI text is written as
                        // UTF-8 bytes under the IA5String tag.
                        TmpTag.TagId = SB_ASN1_IA5STRING;
                        TmpTag.Content = SBStrUtils.__Global.StrToUTF8(FDocSpecURI);
                    }

                    TmpTag = (TElASN1SimpleTag)Seq.GetField(Seq.AddField(false));

                    // Only pstDocument produces an OCTET STRING. Every other store type encodes
                    // the local URI instead.
                    if (FPolicyStoreType == TSBCMSSignaturePolicyStoreType.pstDocument)
                    {
                        TmpTag.TagId = SB_ASN1_OCTETSTRING;
                        TmpTag.Content = FEncodedPolicyDocument;
                    }
                    else
                    {
                        TmpTag.TagId = SB_ASN1_IA5STRING;
                        TmpTag.Content = SBStrUtils.__Global.StrToUTF8(FPolicyLocalURI);
                    }

                    // The first SaveToBuffer runs with a null buffer and a zero length, and
                    // SetLength sizes Result from the i it reports. The second call writes into
                    // that buffer, and the final SetLength trims Result to the written length.
                    int i = 0;
                    Seq.SaveToBuffer(ref Result, ref i);
                    SBUtils.__Global.SetLength(ref Result, i);
                    Seq.SaveToBuffer(ref Result, ref i);
                    SBUtils.__Global.SetLength(ref Result, i);
                }
                finally
                {
                    object SeqObj = Seq;
                    SBUtils.__Global.FreeAndNil(ref SeqObj);
                    Seq = SeqObj as TElASN1ConstrainedTag;
                }

				FValue = SBUtils.__Global.CloneArray(Result);
			}
			else
			{
				Result = SBUtils.__Global.CloneArray(FValue);
			}

			return Result;
		}

		protected internal override void SetValue(byte[] Value)
		{
			// All fields are reset before parsing, so anything the input does not supply ends up
			// at its constructor default.
			FPolicyStoreType = TSBCMSSignaturePolicyStoreType.pstDocument;
			FDocSpecURI = "";
			FPolicyLocalURI = "";
			FDocSpecOID = SBUtils.__Global.EmptyArray();
			FEncodedPolicyDocument = SBUtils.__Global.EmptyArray();

			base.SetValue(Value);

			TElASN1ConstrainedTag Tag = TElASN1ConstrainedTag.CreateInstance();
            try
            {
                // If LoadFromBuffer reports failure, no error is raised and the fields stay at the
                // defaults set above.
                if (Tag.LoadFromBuffer(Value))
                {
                    // The input must hold exactly one top-level element, and that element must be
                    // a constructed SEQUENCE.
                    if (Tag.Count != 1 || !Tag.GetField(0).CheckType(SB_ASN1_SEQUENCE, true))
                    {
                        throw new EElCMSError(9290, "Invalid Signature Policy Store");
                    }

                    TElASN1ConstrainedTag Seq = (TElASN1ConstrainedTag)Tag.GetField(0);

                    bool Parsed = false;

                    // Exactly two primitive children are required. Any other count, or a
                    // constructed child, reaches the error below.
                    if ((Seq.Count == 2) && !Seq.GetField(0).IsConstrained && !Seq.GetField(1).IsConstrained)
                    {
                        // A first element that is neither an OID nor an IA5String is accepted, but
                        // leaves both doc-spec fields empty.
                        if (Seq.GetField(0).CheckType(SB_ASN1_OBJECT, false))
                        {
                            FDocSpecOID = SBUtils.__Global.CloneArray(((TElASN1SimpleTag)Seq.GetField(0)).Content);
                        }
                        else if (Seq.GetField(0).CheckType(SB_ASN1_IA5STRING, false))
                        {
                            FDocSpecURI = SBStrUtils.__Global.UTF8ToStr(((TElASN1SimpleTag)Seq.GetField(0)).Content);
                        }

                        // Any primitive second element other than an OCTET STRING is read as a
                        // UTF-8 local URI, even when its tag is not IA5String.
                        if (Seq.GetField(1).CheckType(SB_ASN1_OCTETSTRING, false))
                        {
                            FPolicyStoreType = TSBCMSSignaturePolicyStoreType.pstDocument;
                            FEncodedPolicyDocument = SBUtils.__Global.CloneArray(((TElASN1SimpleTag)Seq.GetField(1)).Content);
                        }
                        else
                        {
                            FPolicyStoreType = TSBCMSSignaturePolicyStoreType.pstURI;
                            FPolicyLocalURI = SBStrUtils.__Global.UTF8ToStr(((TElASN1SimpleTag)Seq.GetField(1)).Content);
                        }

                        Parsed = true;
                    }

                    if (!Parsed)
                    {
                        throw new EElCMSError(9290, "Invalid Signature Policy Store");
                    }
                }
            }
            finally
            {
                object TagObj = Tag;
                SBUtils.__Global.FreeAndNil(ref TagObj);
                Tag = TagObj as TElASN1ConstrainedTag;
            }

			// Clearing the flag makes GetValue return a copy of FValue instead of re-encoding the
			// fields just parsed.
			FRecalculateValue = false;
		}

		/// <summary>
		/// Stores a copy of the caller's array, so later changes to that array do not reach this
		/// object.
		/// </summary>
		protected internal void SetDocSpecOID(byte[] Value)
		{
			FDocSpecOID = SBUtils.__Global.CloneArray(Value);
			FRecalculateValue = true;
		}

		protected internal void SetDocSpecURI(string Value)
		{
			FDocSpecURI = Value;
			FRecalculateValue = true;
		}

		protected internal void SetEncodedPolicyDocument(byte[] Value)
		{
			FEncodedPolicyDocument = SBUtils.__Global.CloneArray(Value);
			FRecalculateValue = true;
		}

		protected internal void SetPolicyLocalURI(string Value)
		{
			FPolicyLocalURI = Value;
			FRecalculateValue = true;
		}

		public TElCMSSignaturePolicyStore() : base()
		{
			FPolicyStoreType = TSBCMSSignaturePolicyStoreType.pstDocument;
			FDocSpecURI = "";
			FPolicyLocalURI = "";
			FDocSpecOID = SBUtils.__Global.EmptyArray();
			FEncodedPolicyDocument = SBUtils.__Global.EmptyArray();
		}

		public override void Destroy()
		{
			SBUtils.__Global.ReleaseString(ref FDocSpecURI);
			SBUtils.__Global.ReleaseString(ref FPolicyLocalURI);
			SBUtils.__Global.ReleaseArray(ref FDocSpecOID);
			SBUtils.__Global.ReleaseArray(ref FEncodedPolicyDocument);

			base.Destroy();
		}

		/// <summary>
		/// Restores the constructor defaults. Unlike SetValue, it sets FRecalculateValue, so the
		/// next GetValue encodes these defaults.
		/// </summary>
		public void Clear()
		{
			FPolicyStoreType = TSBCMSSignaturePolicyStoreType.pstDocument;
			FDocSpecURI = "";
			FPolicyLocalURI = "";
			FDocSpecOID = SBUtils.__Global.EmptyArray();
			FEncodedPolicyDocument = SBUtils.__Global.EmptyArray();
			FRecalculateValue = true;
		}
		/// <summary>
		/// The getter returns the stored array itself. Changes made through it do not set
		/// FRecalculateValue, so they only reach the encoding once some setter raises the flag.
		/// </summary>
		public byte[] DocSpecOID
		{
			get {
				return FDocSpecOID;
			}
			set {
				SetDocSpecOID(value);
			}
		}

		public string DocSpecURI
		{
			get {
				return FDocSpecURI;
			}
			set {
				SetDocSpecURI(value);
			}
		}

		public byte[] EncodedPolicyDocument
		{
			get {
				return FEncodedPolicyDocument;
			}
			set {
				SetEncodedPolicyDocument(value);
			}
		}

		public string PolicyLocalURI
		{
			get {
				return FPolicyLocalURI;
			}
			set {
				SetPolicyLocalURI(value);
			}
		}

		public TSBCMSSignaturePolicyStoreType PolicyStoreType
		{
			get {
				return FPolicyStoreType;
			}
			// Changing the type only switches which stored value is encoded. The document bytes
			// and the local URI are both left intact.
			set {
				FPolicyStoreType = value;
				FRecalculateValue = true;
			}
		}
	}

}
