using System;

using SBUtils;
using SBConstants;
using SBASN1Tree;

namespace SBCMS
{	
	/// <summary>
	/// Used to specify a commitment type indication, i.e. a reason for CMS Commitment Type Indication.
	/// </summary>
	
	public class TElCMSCommitmentTypeIndication: TElCMSProperty
	{	
		protected internal bool FProofOfOrigin;
		protected internal bool FProofOfReceipt;
		protected internal bool FProofOfDelivery;
		protected internal bool FProofOfSender;
		protected internal bool FProofOfApproval;
		protected internal bool FProofOfCreation;
		protected internal SBUtils.TElByteArrayList FCustomIdentifiers;
		
        protected internal override byte [] GetObjectID()
        {
            return SBConstants.__Global.SB_OID_COMMITMENT_TYPE;
        }
        
        /// <summary>
        /// This attribute holds several values, so the single-value accessors always throw. Callers
        /// must use GetValues and SetValues.
        /// </summary>
        protected internal override byte [] GetValue()
        {
            throw new EElCMSError("This method is not implemented. Use GetValues instead.");
        }
        
        protected internal override void SetValue(byte [] Value)
        {
            throw new EElCMSError("This method is not implemented. Use SetValues instead.");
        }
        
        /// <summary>
        /// Appends one encoded value per set flag and per custom identifier to Values, without
        /// clearing it first. If nothing is set, nothing is added.
        /// </summary>
        protected internal void GetValues(System.Collections.ArrayList Values)
        {
            if (FProofOfOrigin) 
                Values.Add(FormatCmsCommitmentTypeID(SBConstants.__Global.SB_OID_CTI_PROOF_OF_ORIGIN));
            if (FProofOfReceipt) 
                Values.Add(FormatCmsCommitmentTypeID(SBConstants.__Global.SB_OID_CTI_PROOF_OF_RECEIPT));
            if (FProofOfDelivery) 
                Values.Add(FormatCmsCommitmentTypeID(SBConstants.__Global.SB_OID_CTI_PROOF_OF_DELIVERY));
            if (FProofOfSender) 
                Values.Add(FormatCmsCommitmentTypeID(SBConstants.__Global.SB_OID_CTI_PROOF_OF_SENDER));
            if (FProofOfApproval) 
                Values.Add(FormatCmsCommitmentTypeID(SBConstants.__Global.SB_OID_CTI_PROOF_OF_APPROVAL));
            if (FProofOfCreation) 
                Values.Add(FormatCmsCommitmentTypeID(SBConstants.__Global.SB_OID_CTI_PROOF_OF_CREATION));
            // Custom identifiers are written after the known types, in list order. A round trip
            // through GetValues and SetValues therefore preserves this order, but not the order of
            // the original input.
            for (int I = 0; I <= FCustomIdentifiers.Count - 1; I++)
                Values.Add(FormatCmsCommitmentTypeID(FCustomIdentifiers[I]));
        }
        
        protected internal void SetValues(System.Collections.ArrayList Values)
        {
            // Clear runs first, so SetValues replaces all earlier state instead of merging into
            // it. Duplicate known OIDs collapse into one flag, while duplicate custom OIDs are
            // each added again.
            Clear();
            for (int I = 0; I <= Values.Count - 1; I++) 
            {
                byte[] DER = ExtractCmsCommitmentTypeID((byte[])Values[I]);
                
                // A value that fails to parse or holds no OID comes back empty or null. Such a
                // value is dropped without an error rather than stored as a custom identifier.
                int FSize = DER != null ? DER.Length : 0;
                if ((FSize == 0))
                    continue;
			
                if (SBUtils.__Global.CompareContent(DER, SBConstants.__Global.SB_OID_CTI_PROOF_OF_ORIGIN)) 
                    FProofOfOrigin = true;
                else if (SBUtils.__Global.CompareContent(DER, SBConstants.__Global.SB_OID_CTI_PROOF_OF_RECEIPT)) 
                    FProofOfReceipt = true;
                else if (SBUtils.__Global.CompareContent(DER, SBConstants.__Global.SB_OID_CTI_PROOF_OF_DELIVERY)) 
                    FProofOfDelivery = true;
                else if (SBUtils.__Global.CompareContent(DER, SBConstants.__Global.SB_OID_CTI_PROOF_OF_SENDER)) 
                    FProofOfSender = true;
                else if (SBUtils.__Global.CompareContent(DER, SBConstants.__Global.SB_OID_CTI_PROOF_OF_APPROVAL)) 
                    FProofOfApproval = true;
                else if (SBUtils.__Global.CompareContent(DER, SBConstants.__Global.SB_OID_CTI_PROOF_OF_CREATION)) 
                    FProofOfCreation = true;
                else 
                    FCustomIdentifiers.Add(SBUtils.__Global.CloneArray(DER));
			
                SBUtils.__Global.ReleaseArray(ref DER);
            }
        }
		
		protected internal void SetProofOfOrigin(bool Value)
		{
			FProofOfOrigin = Value;
			// Every setter marks the property so that its encoded value is rebuilt on the next
			// use.
			FRecalculateValue = true;
		}
		
		protected internal void SetProofOfReceipt(bool Value)
		{
			FProofOfReceipt = Value;
			FRecalculateValue = true;
		}
		
		protected internal void SetProofOfDelivery(bool Value)
		{
			FProofOfDelivery = Value;
			FRecalculateValue = true;
		}
		
		protected internal void SetProofOfSender(bool Value)
		{
			FProofOfSender = Value;
			FRecalculateValue = true;
		}
		
		protected internal void SetProofOfApproval(bool Value)
		{
			FProofOfApproval = Value;
			FRecalculateValue = true;
		}
		
		protected internal void SetProofOfCreation(bool Value)
		{
			FProofOfCreation = Value;
			FRecalculateValue = true;
		}
		
		public TElCMSCommitmentTypeIndication() : base()
		{
			FCustomIdentifiers = new SBUtils.TElByteArrayList();
		}
		
		/// <summary>
		/// FreeAndNil works on an object reference, so the field is passed through a temporary and
		/// read back. After this the field holds whatever FreeAndNil left in the temporary.
		/// </summary>
		public override void Destroy()
		{
			object TempObj = FCustomIdentifiers;
			SBUtils.__Global.FreeAndNil(ref TempObj);
			FCustomIdentifiers = (SBUtils.TElByteArrayList)TempObj;
			base.Destroy();
		}
		
		/// <summary>
		/// Resets every flag and empties the custom list, which leaves nothing to encode.
		/// </summary>
		public void Clear()
		{
			FCustomIdentifiers.Clear();
			FProofOfOrigin = false;
			FProofOfReceipt = false;
			FProofOfDelivery = false;
			FProofOfSender = false;
			FProofOfApproval = false;
			FProofOfCreation = false;
			FRecalculateValue = true;
		}
		
		/// <summary>
		/// If TRUE, indicates that the signer agrees with the content of data.
		///</summary>
		public bool ProofOfOrigin
		{
			get { return FProofOfOrigin; }
			set { SetProofOfOrigin(value); }
		}
		/// <summary>
		/// If TRUE, indicates that the recipient acknowledges receipt of data
		/// (not necessarily agreement with its contents).
		/// </summary>
		public bool ProofOfReceipt
		{
			get { return FProofOfReceipt; }
			set { SetProofOfReceipt(value); }
		}
		/// <summary>
		/// If TRUE, indicates that the CMS entity providing the service attests
		/// to having delivered data to the recipient.
		/// </summary>
		public bool ProofOfDelivery
		{
			get { return FProofOfDelivery; }
			set { SetProofOfDelivery(value); }
		}
		
		/// <summary>
		/// If TRUE, indicates that the sender is the only entity that has sent a message.
		/// </summary>
		public bool ProofOfSender
		{
			get { return FProofOfSender; }
			set { SetProofOfSender(value); }
		}
		
		/// <summary>
		/// If TRUE, indicates that a signer has approved the content of the data to
		/// which the signature applies. This attribute is similar
		/// to ProofOfOrigin, but indicates that the signer has a
		/// particularly strong responsibility for the content of
		/// the data to which the signature applies.
		/// </summary>
		public bool ProofOfApproval
		{
			get { return FProofOfApproval; }
			set { SetProofOfApproval(value); }
		}
		
		/// <summary>
		/// If TRUE, signer has created message content that is represented by the
		/// authenticAuthData, authentAttributes, encryptedContentInfo, signedData,
		/// or unprotectedAttrs field carrying this qualifier.
		/// </summary>
		public bool ProofOfCreation
		{
			get { return FProofOfCreation; }
			set { SetProofOfCreation(value); }
		}
		
		/// <summary>
		/// Custom commitment types (in binary format).
		/// </summary>
		public SBUtils.TElByteArrayList CustomIdentifiers
		{
			// The returned list is the live internal list. Changes made through it do not set
			// FRecalculateValue.
			get { return FCustomIdentifiers; }
		}
		
        private byte[] FormatCmsCommitmentTypeID(byte[] OID)
        {
            byte[] Result = null;

            SBASN1Tree.TElASN1ConstrainedTag Obj = SBASN1Tree.TElASN1ConstrainedTag.CreateInstance();
            try
            {
                // Tag 48 is a constructed SEQUENCE, and tag 6 below is an OBJECT IDENTIFIER. Each
                // value therefore wraps a single OID in a SEQUENCE.
                Obj.TagId = 48;

                SBASN1Tree.TElASN1SimpleTag Obj2 = (SBASN1Tree.TElASN1SimpleTag)Obj.GetField(Obj.AddField(false));
                Obj2.TagId = 6;
                Obj2.Content = OID;

                int Size = 0;
                // The first call is made with a null buffer and Size 0 only to learn the encoded
                // length in Size. The buffer is then sized and the call repeated to write the
                // bytes.
                Obj.SaveToBuffer(ref Result, ref Size);

                SBUtils.__Global.SetLength(ref Result, Size);
                Obj.SaveToBuffer(ref Result, ref Size);

                // Trims the buffer to the number of bytes the second call actually wrote.
                SBUtils.__Global.SetLength(ref Result, Size);
            }
            finally
            {
                object t = Obj;
                SBUtils.__Global.FreeAndNil(ref t);
                Obj = (SBASN1Tree.TElASN1ConstrainedTag)t;
            }
            return Result;
        }
        

        private byte[] ExtractCmsCommitmentTypeID(byte[] Value)
        {
            byte[] Result = SBUtils.__Global.EmptyArray();

            SBASN1Tree.TElASN1ConstrainedTag FObj = SBASN1Tree.TElASN1ConstrainedTag.CreateInstance();
            try
            {
                if (!FObj.LoadFromBuffer(Value))
                    return Result;
            
                // Only input holding exactly one top-level SEQUENCE is accepted. Anything else
                // yields an empty result, and SetValues skips it.
                if (FObj.Count != 1 || !FObj.GetField(0).CheckType(48, true))
                    return Result;
            
                SBASN1Tree.TElASN1ConstrainedTag CommitmentType = (SBASN1Tree.TElASN1ConstrainedTag)FObj.GetField(0);
            
                // Only the first field is read, and only when it is an OBJECT IDENTIFIER. Any
                // fields after it in the SEQUENCE are ignored and not preserved.
                if (CommitmentType.Count > 0 && CommitmentType.GetField(0).CheckType(6, false))
                    Result = ((SBASN1Tree.TElASN1SimpleTag)CommitmentType.GetField(0)).Content;
            }
            finally
            {
                object t = FObj;
                SBUtils.__Global.FreeAndNil(ref t);
                FObj = (SBASN1Tree.TElASN1ConstrainedTag)t;
            }
            return Result;
        }
        
	}
}
