/*
 * Holds one Authenticode signature of a PE image, and reads, checks, re-saves and timestamps it.
 * Load opens the CMS SignedData and walks the SpcIndirectDataContent to get the signed file digest
 * and its algorithm. It then asks the owner for the digest of the file as it is now, copies the
 * certificates, reads the opus-info and statement-type attributes, validates the first CMS signer
 * and attaches an RFC 3161 or legacy timestamp if one loads. Save writes the message back with
 * nested signatures and optional alignment padding. Timestamping takes two calls: StartTimestamp
 * builds the request and sets the pending state that CompleteTimestamp requires, and
 * RemoveTimestamp undoes the result, including the certificates it brought in.
 */
namespace SBAuthenticode
{
	using System;
	using SBUtils;
	using SBCMS;
	using SBASN1;
	using SBASN1Tree;
	using SBConstants;
	using SBCustomCertStorage;
	using SBSymmetricCrypto;
	using SBRSA;
	using SBPublicKeyCrypto;
	using SBDSA;
	using SBSHA2;
	using SBX509;
	using SBEncoding;
	using SBStreams;
	using SBStrUtils;
	using SBPKCS7Utils;
	using SBPKICommon;
	using System.IO;
	using static SBUtils.__Global;
	using static SBConstants.__Global;
	using static SBStreams.__Global;
	using static SBStrUtils.__Global;
	using static SBAuthenticode.__Global;
	
	public partial class TElAuthenticodeSignature : TSBDisposableBase
	{
		/// <summary>
		/// Digest of the file as it is now, computed by the owner with the algorithm named in the
		/// signature; Load compares it with FFileDigest to tell acvValid from acvFileChanged.
		/// </summary>
		protected internal byte[] FActualDigest;
		
		/// <summary>
		/// Working copy of the signature's certificates, including any added from a legacy
		/// timestamp response; Load fills it from the CMS message and Save copies it back into the
		/// message.
		/// </summary>
		protected internal TElMemoryCertStorage FCertificates;
		
		protected internal string FDescription;
		
		/// <summary>
		/// Code and message of the last problem reported through ProcessError; they stay 0 and
		/// empty until then.
		/// </summary>
		protected internal int FErrorCode;
		
		protected internal string FErrorMessage;
		
		/// <summary>
		/// Digest stored inside the signed content, i.e. what the signer hashed, not necessarily
		/// what the file holds now.
		/// </summary>
		protected internal byte[] FFileDigest;
		
		protected internal TSBAuthenticodeDigestAlgorithm FFileDigestAlgorithm;
		
		protected internal byte[] FFileDigestOID;
		
		/// <summary>
		/// CMS SignedData container; the signature-level steps in this class read and change only
		/// its first signer, FMessage[0].
		/// </summary>
		protected internal TElSignedCMSMessage FMessage;
		
		/// <summary>
		/// Stream the signature was loaded from; Clear frees it, so once Load stores it this object
		/// disposes of it.
		/// </summary>
		protected internal Stream FMessageStream;
		
		/// <summary>
		/// Manager holding this signature; it supplies file digests and the read-only check, and is
		/// set to null by Destroy.
		/// </summary>
		protected internal TElAuthenticodeManager FOwner;
		
		protected internal byte[] FSignatureDigest;
		
		/// <summary>
		/// Hash algorithm of the CMS signature as an integer constant, kept apart from the
		/// Authenticode enum in FFileDigestAlgorithm.
		/// </summary>
		protected internal int FSignatureDigestAlgorithm;
		
		protected internal byte[] FSignatureDigestOID;
		
		protected internal TElX509Certificate FSigningCertificate;
		
		protected internal System.DateTime FSigningTime;
		
		protected internal byte[] FStatementOID;
		
		protected internal TSBAuthenticodeStatementType FStatementType;
		
		protected internal TElAuthenticodeTimestamp FTimestamp;
		
		/// <summary>
		/// Set by StartTimestamp once a request was built, and cleared by a successful
		/// CompleteTimestamp or by CancelTimestamp; FTimestampPendingType records which kind of
		/// reply is expected.
		/// </summary>
		protected internal bool FTimestampPending;
		
		protected internal TSBAuthenticodeTimestampType FTimestampPendingType;
		
		protected internal string FURL;

        /// <summary>
        /// Outcome of the last load or signing; ProcessError forces acvCorrupted for non-critical
        /// faults.
        /// </summary>
        protected internal TSBAuthenticodeValidity FValidity;

        /// <summary>
        /// Parses an Authenticode signature from Stream into this object. With IsRoot true any
        /// structural fault throws EElAuthenticodeError; with IsRoot false ProcessError only
        /// records it, marks the signature corrupted and lets parsing go on.
        /// </summary>
        protected internal void Load(Stream Stream, bool IsRoot)
        {
            byte[] LContent = null;
            TElASN1ConstrainedTag LTag;
            TElASN1ConstrainedTag LContents;
            TElASN1CustomTag LField;
            TElASN1CustomTag LPeImageData;
            TElASN1SimpleTag LTagPeImageDataFlags;
            TElCMSSignature LSignature;
            TElCMSSignature LCounterSignature;
            int LIndex;
            object LObject;

            // Wipes the previous state, including the old timestamp and stream, so a reload starts
            // from empty defaults.
            Clear();
            
            FMessage.Open(Stream, null, 0, 0);
            // The CMS content type must be SpcIndirectDataContent; anything else is reported
            // before the content is read.
            if (!CompareContent(FMessage.ContentType, SB_OID_SPC_INDIRECT_DATA))
            {
                ProcessError(9223, "Invalid authenticode content type", IsRoot);
            }
            
            // The whole encapsulated content is read into memory; its size is narrowed to int for
            // the buffer.
            SetLength(ref LContent, ((System.Int32)(FMessage.Content.Size)));
            FMessage.Content.Read(ref LContent, 0, ((LContent == null) ? 0 : LContent.Length), 0);
            LTag = TElASN1ConstrainedTag.CreateInstance();
            try
            {
                try
                {
                    if (!LTag.LoadFromBuffer(LContent))
                    {
                        ProcessError(9223, "Invalid authenticode signed data", IsRoot);
                    }
                    
                    ReleaseArray(ref LContent);
                }
                catch (EElAuthenticodeError)
                {
                    // Errors raised by ProcessError pass through with their own code and message.
                    throw;
                }
                catch (Exception E)
                {
                    // Other parse exceptions become the generic signed-data error unless
                    // DefaultExceptionHandler asks for a rethrow.
                    if (DefaultExceptionHandler(E))
                        throw;
                    
                    ProcessError(9223, "Invalid authenticode signed data", IsRoot);
                }
                
                // An empty tag list means the buffer held no ASN.1 element at all.
                if (LTag.Count == 0)
                {
                    ProcessError(9223, "Invalid authenticode signed data", IsRoot);
                }
                
                // The first element is SpcIndirectDataContent, a SEQUENCE of the data (type and
                // value) and the digest info; both are needed, hence the minimum count of two.
                LField = LTag.GetField(0);
                if (LField == null || !LField.IsConstrained)
                {
                    ProcessError(9223, "Invalid authenticode signed data structure", IsRoot);
                }
                
                LTag = (TElASN1ConstrainedTag)LField;
                if (LTag.Count < 2)
                {
                    ProcessError(9223, "Invalid authenticode signed data structure", IsRoot);
                }
                
                // Field 0 is the type-and-value pair: an OBJECT IDENTIFIER (tag 6) that must be
                // the PE image data OID, followed by its value.
                LField = LTag.GetField(0);
                if (LField == null || !LField.IsConstrained)
                {
                    ProcessError(9223, "Invalid authenticode signed data structure", IsRoot);
                }
                
                LContents = (TElASN1ConstrainedTag)LField;
                if (LContents.Count < 2)
                {
                    ProcessError(9223, "Invalid authenticode signed data structure", IsRoot);
                }
                
                LField = LContents.GetField(0);
                if (LField == null || LField.TagId != 6)
                {
                    ProcessError(9223, "Invalid authenticode signed data structure", IsRoot);
                }
                
                if (!CompareContent(((TElASN1SimpleTag)LField).Content, SB_OID_SPC_PE_IMAGE_DATA))
                {
                    ProcessError(9223, "Invalid PE image data OID", IsRoot);
                }
                
                // The value must be a SEQUENCE of exactly two elements: a primitive BIT STRING
                // (tag 3) of flags and a context [0] wrapper.
                LField = LContents.GetField(1);
                if (LField == null || !LField.IsConstrained || ((TElASN1ConstrainedTag)LField).Count != 2)
                {
                    ProcessError(9223, "Invalid PE image data structure", IsRoot);
                }
                
                LPeImageData = ((TElASN1ConstrainedTag)LField).GetField(0);
                if (LPeImageData == null || LPeImageData.IsConstrained || LPeImageData.TagId != 3)
                {
                    ProcessError(9223, "Invalid PE image data structure", IsRoot);
                }
                
                LTagPeImageDataFlags = (TElASN1SimpleTag)LPeImageData;
                // The flags are accepted when empty or when their first byte is zero;
                // AssembleAuthenticodeData writes a single zero byte. Anything else gets its own
                // error code.
                if (LTagPeImageDataFlags.Content != null && LTagPeImageDataFlags.Content.Length != 0 && LTagPeImageDataFlags.Content[0] != 0)
                {
                    ProcessError(9230, "PE image data flags are not supported", IsRoot);
                }
                
                LField = ((TElASN1ConstrainedTag)LField).GetField(1);
                // Tag 160 is context-specific constructed [0], and it must hold exactly one choice
                // element.
                if (LField == null || !LField.IsConstrained || LField.TagId != 160 || ((TElASN1ConstrainedTag)LField).Count != 1)
                {
                    ProcessError(9223, "Invalid PE image data structure", IsRoot);
                }
                
                LField = ((TElASN1ConstrainedTag)LField).GetField(0);
                if (LField == null || !LField.IsConstrained)
                {
                    ProcessError(9223, "Invalid PE image data structure", IsRoot);
                }
                
                // Choice of the file link: [0] (160) is accepted as is, [1] (161) must have two
                // children, and [2] (162) must wrap a primitive [0] or [1] whose content is empty
                // or equal to the Unicode or ASCII stamp constant. Other tags pass without checks.
                switch (LField.TagId)
                {
                    case 160:
                        break;
                    case 161:
                        if (((TElASN1ConstrainedTag)LField).Count != 2)
                        {
                            ProcessError(9223, "Invalid PE image data structure", IsRoot);
                        }
                        
                        break;
                    case 162:
                        LField = ((TElASN1ConstrainedTag)LField).GetField(0);
                        if (LField == null || LField.IsConstrained)
                        {
                            ProcessError(9223, "Invalid PE image data structure", IsRoot);
                        }
                        
                        switch (LField.TagId)
                        {
                            case 128:
                                if (((TElASN1SimpleTag)LField).Content != null && ((TElASN1SimpleTag)LField).Content.Length != 0 && !CompareContent(((TElASN1SimpleTag)LField).Content, SB_AUTHENTICODE_PE_IMAGE_DATA_UNICODE_STAMP))
                                {
                                    ProcessError(9223, "Invalid PE image stamp", IsRoot);
                                }
                                
                                break;
                            case 129:
                                if (((TElASN1SimpleTag)LField).Content != null && ((TElASN1SimpleTag)LField).Content.Length != 0 && !CompareContent(((TElASN1SimpleTag)LField).Content, SB_AUTHENTICODE_PE_IMAGE_DATA_ASCII_STAMP))
                                {
                                    ProcessError(9223, "Invalid PE image stamp", IsRoot);
                                }
                                
                                break;
                            default:
                                ProcessError(9223, "Invalid PE image data structure", IsRoot);
                                break;
                        }
                        
                        break;
                }
                
                // Field 1 of SpcIndirectDataContent is the DigestInfo: an AlgorithmIdentifier
                // SEQUENCE of exactly two elements, then the digest.
                LField = LTag.GetField(1);
                if (LField == null || !LField.IsConstrained)
                {
                    ProcessError(9223, "Invalid authenticode signed data structure", IsRoot);
                }
                
                LContents = (TElASN1ConstrainedTag)LField;
                if (LContents.Count < 2)
                {
                    ProcessError(9223, "Invalid authenticode signed data structure", IsRoot);
                }
                
                LField = LContents.GetField(0);
                if (LField == null || !LField.IsConstrained)
                {
                    ProcessError(9223, "Invalid authenticode signed data structure", IsRoot);
                }
                
                if (((TElASN1ConstrainedTag)LField).Count != 2)
                {
                    ProcessError(9223, "Invalid authenticode signed data structure", IsRoot);
                }
                
                // Only the algorithm OID is read; the second element, the parameters, is not
                // inspected.
                LField = ((TElASN1ConstrainedTag)LField).GetField(0);
                if (LField == null || LField.TagId != 6)
                {
                    ProcessError(9223, "Cannot get signed digest", IsRoot);
                }
                
                FFileDigestOID = CloneArray(((TElASN1SimpleTag)LField).Content);
                // The OID is mapped to the Authenticode enum, which also picks the algorithm the
                // owner uses for the fresh file digest below.
                FFileDigestAlgorithm = GetAuthenticodeDigestAlgorithm(FFileDigestOID);
                LField = LContents.GetField(1);
                // Tag 4 is OCTET STRING, holding the digest the signer committed to.
                if (LField == null || LField.TagId != 4)
                {
                    ProcessError(9223, "Cannot get signed digest", IsRoot);
                }
                
                FFileDigest = CloneArray(((TElASN1SimpleTag)LField).Content);
                // The owner recomputes the file digest with the same algorithm, so the two arrays
                // can be compared after signature validation.
                FActualDigest = this.FOwner.GetDigest(FFileDigestAlgorithm);
            }
            finally
            {
                LObject = LTag;
                FreeAndNil(ref LObject);
                LTag = (TElASN1ConstrainedTag)LObject;
            }
            // Certificates are copied out of the message so they can be changed on their own; Save
            // copies them back.
            FCertificates.Clear();
            CopyCertificates(FMessage.Certificates, FCertificates);
            
            // All later steps use the first signer, FMessage[0]; further CMS signers are not read.
            if (FMessage.SignatureCount == 0)
            {
                ProcessError(9222, "No authenticode signature", IsRoot);
            }
            
            LSignature = FMessage[0];
            FSignatureDigestAlgorithm = LSignature.DigestAlgorithm;
            FSignatureDigestOID = GetOIDByHashAlgorithm(FSignatureDigestAlgorithm);
            FSignatureDigest = CloneArray(LSignature.MessageDigest);
            FSigningTime = LSignature.SigningTime;
            // The signing certificate is matched by issuer and serial number among the copied
            // certificates, and stays null when none matches.
            FSigningCertificate = FindSigningCertificate(FCertificates);
            
            // Opus info and statement type are optional signed attributes; only the first value of
            // each is parsed, and if one is absent the defaults set by Clear stay in place.
            if (LSignature.SignedAttributesPresent)
            {
                LIndex = LSignature.CustomSignedAttributes.FindAttribute((byte[])(SB_OID_SPC_SP_OPUS_INFO));
                if ((LIndex >= 0) && LSignature.CustomSignedAttributes.get_Values(LIndex) != null && LSignature.CustomSignedAttributes.get_Values(LIndex).Count > 0)
                {
                    LoadOpusInfo((byte[])LSignature.CustomSignedAttributes.get_Values(LIndex)[0]);
                }
                
                LIndex = LSignature.CustomSignedAttributes.FindAttribute((byte[])(SB_OID_SPC_STATEMENT_TYPE));
                if ((LIndex >= 0) && LSignature.CustomSignedAttributes.get_Values(LIndex) != null && LSignature.CustomSignedAttributes.get_Values(LIndex).Count > 0)
                {
                    LoadStatementType((byte[])LSignature.CustomSignedAttributes.get_Values(LIndex)[0]);
                }
            }
            
            LSignature.AuthenticodeMode = (bool) (true);
            // Maps CMS validity to Authenticode validity. A cryptographically valid signature
            // still yields acvFileChanged when the owner's digest differs from the signed one, for
            // example after bytes of the image were edited. Any result other than valid, invalid
            // or signer-not-found becomes acvCorrupted.
            switch (LSignature.Validate())
            {
                case TSBCMSSignatureValidity.csvValid:
                    if (CompareMem(FActualDigest, FFileDigest))
                    {
                        FValidity = TSBAuthenticodeValidity.acvValid;
                    }
                    else
                    {
                        FValidity = TSBAuthenticodeValidity.acvFileChanged;
                    }
                    
                    break;
                case TSBCMSSignatureValidity.csvInvalid:
                    FValidity = TSBAuthenticodeValidity.acvInvalid;
                    break;
                case TSBCMSSignatureValidity.csvSignerNotFound:
                    FValidity = TSBAuthenticodeValidity.acvNoSigner;
                    break;
                default:
                    FValidity = TSBAuthenticodeValidity.acvCorrupted;
                    break;
            }
            
            // An RFC 3161 timestamp in the unsigned attributes is tried first. If it fails to load
            // and DefaultExceptionHandler does not rethrow, FTimestamp is null again and the
            // legacy countersignatures below are tried instead.
            LIndex = LSignature.CustomUnsignedAttributes.FindAttribute((byte[])(SB_OID_SPC_RFC3161_TIMESTAMP));
            if (LIndex >= 0)
            {
                FTimestamp = new TElAuthenticodeTimestamp(this, TSBAuthenticodeTimestampType.actTrusted);
                try
                {
                    FTimestamp.LoadTrusted(LSignature, (byte[])LSignature.CustomUnsignedAttributes.get_Values(LIndex)[0], FCertificates);
                }
                catch (Exception E)
                {
                    LObject = FTimestamp;
                    FreeAndNil(ref LObject);
                    FTimestamp = (TElAuthenticodeTimestamp)LObject;
                    
                    if (DefaultExceptionHandler(E))
                        throw;
                }
            }
            
            // Legacy timestamps are countersignatures. Those without a signing time are skipped,
            // and the first one that loads is kept; a failure moves on to the next.
            if (FTimestamp == null && LSignature.CountersignatureCount != 0)
            {
                for (LIndex = 0; LIndex <= LSignature.CountersignatureCount - 1; LIndex++)
                {
                    LCounterSignature = LSignature[LIndex];
                    if (IsEmptyDateTime(LCounterSignature.SigningTime))
                    {
                        continue;
                    }
                    
                    FTimestamp = new TElAuthenticodeTimestamp(this, TSBAuthenticodeTimestampType.actLegacy);
                    try
                    {
                        // The countersignature is checked against the main signature's encrypted
                        // digest, and FData keeps the CMS object so RemoveTimestamp can find it by
                        // reference.
                        FTimestamp.LoadLegacy(LCounterSignature, LSignature.EncryptedDigest);
                        FTimestamp.FData = LCounterSignature;
                        FTimestamp.FindSigningCertificate(FCertificates);
                        break;
                    }
                    catch (Exception E)
                    {
                        LObject = FTimestamp;
                        FreeAndNil(ref LObject);
                        FTimestamp = (TElAuthenticodeTimestamp)LObject;
                        
                        if (DefaultExceptionHandler(E))
                            throw;
                    }
                }
            }
            
            // The stream is stored only after parsing succeeded; Clear frees it on the next load
            // or on Destroy.
            FMessageStream = Stream;
        }

        /// <summary>The SpcSpOpusInfo value of this signature's description and URL.</summary>
        protected internal byte[] FormatOpusInfo()
        {
            return __Global.FormatSignatureInfo(FDescription, FURL);
        }

        /// <summary>
        /// Reads the SpcSpOpusInfo attribute value into FDescription and FURL. A malformed or
        /// missing part ends parsing without an error and keeps whatever was read so far.
        /// </summary>
        protected internal void LoadOpusInfo(byte[] Buffer)
        {
            byte[] LData;
            if (Buffer == null || ((System.Int32)(Buffer.LongLength)) == 0)
            {
                return;
            }
            
            TElASN1ConstrainedTag LInfo = TElASN1ConstrainedTag.CreateInstance();
            try
            {
                if (!LInfo.LoadFromBuffer(Buffer) || LInfo.Count == 0)
                {
                    return;
                }
                
                TElASN1CustomTag LSeq = LInfo.GetField(0);
                // The value must be a constructed SEQUENCE (tag 48).
                if (LSeq.IsConstrained == (bool) (false) || LSeq.TagId != ((System.Byte)(48)))
                {
                    return;
                }
                
                System.Int32 LIndex = 0;
                TElASN1CustomTag LField = ((TElASN1ConstrainedTag)LSeq).GetField(LIndex);
                if (LField == null || LField.IsConstrained == (bool) (false))
                {
                    return;
                }
                
                // [0] (160) holds the program name, and LIndex moves on so that the next field is
                // checked for [1]. Without [0], the first field itself is checked for [1].
                if (LField.TagId == ((System.Byte)(160)))
                {
                    LIndex++;
                    LField = ((TElASN1ConstrainedTag)LField).GetField(0);
                    if (!(LField is TElASN1SimpleTag))
                    {
                        return;
                    }
                    
                    // The content bytes go through SwapBigEndianWords before Encoding.Unicode,
                    // which reads little-endian UTF-16, decodes them.
                    LData = ((TElASN1SimpleTag)LField).Content;
                    SwapBigEndianWords(ref LData);
                    FDescription = System.Text.Encoding.Unicode.GetString(LData, 0, LData.Length);
                }
                
                LField = ((TElASN1ConstrainedTag)LSeq).GetField(LIndex);
                if (LField == null || LField.IsConstrained == (bool) (false))
                {
                    return;
                }
                
                // [1] (161) holds the more-info link; the raw content bytes of its first child
                // become the URL as they are.
                if (LField.TagId == ((System.Byte)(161)))
                {
                    LField = ((TElASN1ConstrainedTag)LField).GetField(0);
                    if (!(LField is TElASN1SimpleTag))
                    {
                        return;
                    }
                    
                    FURL = StringOfBytes(((TElASN1SimpleTag)LField).Content);
                }
            }
            finally
            {
                object LObject = LInfo;
                FreeAndNil(ref LObject);
                LInfo = ((TElASN1ConstrainedTag)LObject);
            }
        }

        /// <summary>
        /// Reads the first element of the SpcStatementType SEQUENCE. The raw OID is stored whenever
        /// that element is primitive, but the enum is set only for the individual or commercial
        /// purpose, so any other OID keeps the acsUnknown set by Clear.
        /// </summary>
        protected internal void LoadStatementType(byte[] Buffer)
        {
            if (Buffer == null || ((System.Int32)(Buffer.LongLength)) == 0)
            {
                return;
            }
            
            TElASN1ConstrainedTag LInfo = TElASN1ConstrainedTag.CreateInstance();
            try
            {
                if (!LInfo.LoadFromBuffer(Buffer) || LInfo.Count == 0)
                {
                    return;
                }
                
                TElASN1CustomTag LSeq = LInfo.GetField(0);
                if (!LSeq.IsConstrained || LSeq.TagId != ((System.Byte)(48)))
                {
                    return;
                }
                
                TElASN1CustomTag LField = ((TElASN1ConstrainedTag)LSeq).GetField(0);
                if (!(LField is TElASN1SimpleTag))
                {
                    return;
                }
                
                FStatementOID = CloneArray(((TElASN1SimpleTag)LField).Content);
                if (CompareContent(FStatementOID, SB_OID_SPC_INDIVIDUAL_SP_KEY_PURPOSE))
                {
                    FStatementType = TSBAuthenticodeStatementType.acsIndividual;
                }
                else
                {
                    if (CompareContent(FStatementOID, SB_OID_SPC_COMMERCIAL_SP_KEY_PURPOSE))
                    {
                        FStatementType = TSBAuthenticodeStatementType.acsCommercial;
                    }
                }
                
            }
            finally
            {
                object LObject = LInfo;
                FreeAndNil(ref LObject);
                LInfo = ((TElASN1ConstrainedTag)LObject);
            }
        }

        /// <summary>
        /// Records the error, then either throws (Critical) or downgrades validity to acvCorrupted
        /// and returns so the caller keeps parsing.
        /// </summary>
        protected internal void ProcessError(int ErrCode, string ErrMessage, bool Critical)
        {
            FErrorCode = ErrCode;
            FErrorMessage = ErrMessage;
            
            if (Critical)
            {
                throw new EElAuthenticodeError(ErrCode, ErrMessage);
            }
            else
            {
                FValidity = TSBAuthenticodeValidity.acvCorrupted;
            }
        }

        /// <summary>
        /// Serializes the CMS message with the current certificates and the given nested signatures
        /// and returns the bytes. An earlier nested-signature attribute is removed first, so
        /// calling Save again replaces it instead of adding a second one; a null or empty list
        /// leaves none.
        /// </summary>
        protected internal byte[] Save(TElByteArrayList NestedSignatures, bool AddPadding)
        {
            MemoryStream LStream;
            Byte[] LPadding = null;
            int LIndex;
            
            LStream = new MemoryStream();
            try
            {
                LIndex = FMessage[0].CustomUnsignedAttributes.FindAttribute((byte[])(SB_OID_SPC_NESTED_SIGNATURE));
                if (LIndex >= 0)
                {
                    FMessage[0].CustomUnsignedAttributes.Remove(LIndex);
                }
                
                if (NestedSignatures != null && NestedSignatures.Count != 0)
                {
                    LIndex = FMessage[0].CustomUnsignedAttributes.Count;
                    // Raising Count by one appends an attribute slot; every nested signature
                    // becomes one value of that single attribute.
                    FMessage[0].CustomUnsignedAttributes.Count = (LIndex + 1);
                    FMessage[0].CustomUnsignedAttributes.set_Attributes(LIndex, (byte[])(SB_OID_SPC_NESTED_SIGNATURE));
                    for (int k = 0; k < NestedSignatures.Count; k++) FMessage[0].CustomUnsignedAttributes.get_Values(LIndex).Add(NestedSignatures[k]);
                }
                
                FMessage.Certificates.Clear();
                CopyCertificates(FCertificates, FMessage.Certificates);
                // The content is embedded in the message and written with definite lengths.
                FMessage.UseImplicitContent = (bool) (true);
                FMessage.UseUndefSize = (bool) (false);
                FMessage.Save(LStream);
                
                if (AddPadding)
                {
                    // The padding length is 8 - (size + 8) % 8, which always lies between 1 and 8.
                    // A 1001-byte message gets 7 bytes (total 1008), and a 1000-byte message gets
                    // a full 8 (also total 1008).
                    SetLength(ref LPadding, ((System.Int32)(8 - (StreamSize(LStream) + 8) % 8)));
                    if (LPadding != null && ((System.Int32)(LPadding.LongLength)) != 0)
                    {
                        FillChar(LPadding, 0, ((System.Byte)(LPadding.Length)), 0);
                    }
                    
                    StreamWrite(LStream, LPadding);
                }
                
                // The stream is rewound so the read starts at the first byte written.
                StreamRewind(LStream);
                return StreamReadAll(LStream);
            }
            finally
            {
                object LObject = LStream;
                FreeAndNil(ref LObject);
                LStream = ((MemoryStream)LObject);
            }
        }
		
		/// <summary>
		/// Starts with empty arrays and strings instead of nulls, and with unknown algorithm,
		/// statement and validity; the message and certificate storage created here are freed in
		/// Destroy.
		/// </summary>
		public TElAuthenticodeSignature(TElAuthenticodeManager AOwner) : base()
		{
			FOwner = AOwner;
			FActualDigest = EmptyArray();
			FCertificates = new TElMemoryCertStorage(null);
			FDescription = EmptyString;
			FErrorCode = 0;
			FErrorMessage = EmptyString;
			FFileDigest = EmptyArray();
			FFileDigestAlgorithm = TSBAuthenticodeDigestAlgorithm.acdUnknown;
			FFileDigestOID = EmptyArray();
			FMessage = new TElSignedCMSMessage();
			FMessageStream = null;
			FSignatureDigest = EmptyArray();
			FSignatureDigestAlgorithm = 0;
			FSignatureDigestOID = EmptyArray();
			FSigningCertificate = null;
			FSigningTime = EmptyDateTime();
			FStatementOID = EmptyArray();
			FStatementType = TSBAuthenticodeStatementType.acsUnknown;
			FTimestamp = null;
			FTimestampPending = (bool) (false);
			// Has no meaning until FTimestampPending is set.
			FTimestampPendingType = TSBAuthenticodeTimestampType.actLegacy;
			FURL = EmptyString;
			FValidity = TSBAuthenticodeValidity.acvUnknown;
		}
		
		/// <summary>
		/// Clear runs first because it resets FMessage and empties FCertificates, and both are
		/// freed right after.
		/// </summary>
		public override void Destroy()
		{
			Clear();
			
			object LObject = FMessage;
			FreeAndNil(ref LObject);
			FMessage = ((TElSignedCMSMessage)LObject);
			
			LObject = FCertificates;
			FreeAndNil(ref LObject);
			FCertificates = ((TElMemoryCertStorage)LObject);
			
			FOwner = null;
			
			base.Destroy();
		}
		
		/// <summary>
		/// The owner holds the list of signatures and does the reordering.
		/// </summary>
		public void Move(int NewIndex)
		{
			this.FOwner.MoveSignature(this, NewIndex);
		}
		
		/// <summary>
		/// A signature without an owner ignores the call.
		/// </summary>
		public void Remove()
		{
			if (FOwner != null)
			{
				FOwner.RemoveSignature(this);
			}
		}

        /// <summary>
        /// First half of timestamping: returns the request bytes for a timestamp server and marks
        /// the signature as waiting for the reply, which goes to CompleteTimestamp. A legacy
        /// request is Base64 text; a trusted one is the hash of the signature value.
        /// </summary>
        public byte[] StartTimestamp(TSBAuthenticodeTimestampType TimestampType)
        {
            Byte[] LRequest;

            if (FTimestamp != null)
            {
                throw new EElAuthenticodeError(9226, "Cannot change a timestamped signature, remove the timestamp first");
            }
            // Cleared up front, so a failed request leaves no pending state from an earlier call.
            FTimestampPending = false;
            switch (TimestampType)
            {
                case TSBAuthenticodeTimestampType.actLegacy:LRequest = CreateLegacyTimestampRequest();
                    break;
                case TSBAuthenticodeTimestampType.actTrusted:LRequest = CreateTrustedTimestampRequest();
                    break;
                default:throw new EElAuthenticodeError(9217, "Invalid argument value");
            }


            // The request builders return an empty array when ASN.1 encoding fails, and that is
            // reported here instead of being handed to the caller.
            if (LRequest == null || ((System.Int32)(LRequest.LongLength)) == 0)
            {
                throw new EElAuthenticodeError(9227, "Failed to generate a timestamp request");
            }
            
            FTimestampPending = (bool) (true);
            FTimestampPendingType = TimestampType;
            return LRequest;
        }

        /// <summary>
        /// Second half: turns the server response into a timestamp attached to the signature. If
        /// the helper throws, FTimestampPending stays set, so another response can be passed
        /// without a new request.
        /// </summary>
        public void CompleteTimestamp(byte[] TimestampResponse)
        {
            if (FTimestamp != null)
            {
                throw new EElAuthenticodeError(9226, "Cannot change a timestamped signature, remove the timestamp first");
            }
            
            if (!FTimestampPending)
            {
                throw new EElAuthenticodeError(9229, "No pending timestamp; call StartTimestamp method first");
            }
            
            switch (FTimestampPendingType)
            {
                case TSBAuthenticodeTimestampType.actLegacy:FTimestamp = CompleteLegacyTimestamp(TimestampResponse);
                    break;
                case TSBAuthenticodeTimestampType.actTrusted:FTimestamp = CompleteTrustedTimestamp(TimestampResponse);
                    break;
                default:break;
            }
            
            FTimestampPending = (bool) (false);
        }

        /// <summary>
        /// Only the flag is reset, because StartTimestamp changed nothing else on the message.
        /// </summary>
        public void CancelTimestamp()
        {
            FTimestampPending = (bool) (false);
        }

        /// <summary>
        /// Detaches the current timestamp from the first CMS signer and frees it; a signature with
        /// no timestamp is left unchanged.
        /// </summary>
        public void RemoveTimestamp()
        {
            if (FTimestamp == null)
            {
                return;
            }
            
            System.Int32 LIndex;
            TElX509Certificate LCert;
            switch (FTimestamp.TimestampType)
            {
                case TSBAuthenticodeTimestampType.actLegacy:for (LIndex = 0; LIndex <= FMessage[0].CountersignatureCount - 1; LIndex++)
                                     {
                                         // Countersignatures are matched by reference to the
                                         // object kept in FData.
                                         if (FMessage[0][LIndex] == FTimestamp.FData)
                                         {
                                             FMessage[0].RemoveCountersignature(LIndex);
                                             break;
                                         }
                                         
                                     }
                                     
                                    break;
                case TSBAuthenticodeTimestampType.actTrusted:LIndex = FMessage[0].CustomUnsignedAttributes.FindAttribute((byte[])(SB_OID_SPC_RFC3161_TIMESTAMP));
                                     if (LIndex >= 0)
                                     {
                                         FMessage[0].CustomUnsignedAttributes.Remove(LIndex);
                                     }
                                     
                                    break;
            }
            
            object LObject = FTimestamp;
            FreeAndNil(ref LObject);
            FTimestamp = ((TElAuthenticodeTimestamp)LObject);
            LIndex = 0;
            // Certificates tagged 13398 are the ones CompleteLegacyTimestamp added from a
            // response. The index advances only when nothing was removed, so the item that slides
            // into the freed slot is still checked. Only FCertificates is cleaned here; Save later
            // overwrites the message's list from it.
            while (LIndex < FCertificates.Count)
            {
                LCert = FCertificates.get_Certificates(LIndex);
                if (object.Equals(LCert.Tag, 13398))
                {
                    FCertificates.Remove(LIndex);
                }
                else
                {
                    LIndex++;
                }
            }
        }

        /// <summary>
        /// Empty until Load or CalcSignature fills it.
        /// </summary>
        public byte[] ActualDigest
        {
            get
            {
                byte[] Result = null;
                Result = FActualDigest;
                return Result;
            }
        }

        public TElMemoryCertStorage Certificates
        {
            get
            {
                TElMemoryCertStorage Result = null;
                Result = FCertificates;
                return Result;
            }
        }

        public string Description
        {
            get
            {
                string Result = null;
                Result = FDescription;
                return Result;
            }
        }

        public int ErrorCode
        {
            get
            {
                int Result = 0;
                Result = FErrorCode;
                return Result;
            }
        }

        public string ErrorMessage
        {
            get
            {
                string Result = null;
                Result = FErrorMessage;
                return Result;
            }
        }

        public byte[] FileDigest
        {
            get
            {
                byte[] Result = null;
                Result = FFileDigest;
                return Result;
            }
        }

        public TSBAuthenticodeDigestAlgorithm FileDigestAlgorithm
        {
            get
            {
                TSBAuthenticodeDigestAlgorithm Result = TSBAuthenticodeDigestAlgorithm.acdUnknown;
                Result = FFileDigestAlgorithm;
                return Result;
            }
        }

        public byte[] FileDigestOID
        {
            get
            {
                byte[] Result = null;
                Result = FFileDigestOID;
                return Result;
            }
        }

        /// <summary>
        /// Reads -1 when the signature has no owner; setting it moves the signature within the
        /// owner's list.
        /// </summary>
        public int Index
        {
            get
            {
                int Result = 0;
                Result = this.GetIndex();
                return Result;
            }
            set
            {
                this.SetIndex(value);
            }
        }

        public byte[] SignatureDigest
        {
            get
            {
                byte[] Result = null;
                Result = FSignatureDigest;
                return Result;
            }
        }

        public int SignatureDigestAlgorithm
        {
            get
            {
                int Result = 0;
                Result = FSignatureDigestAlgorithm;
                return Result;
            }
        }

        public byte[] SignatureDigestOID
        {
            get
            {
                byte[] Result = null;
                Result = FSignatureDigestOID;
                return Result;
            }
        }

        /// <summary>
        /// Issuer and serial number of the first CMS signer, used to find the signing certificate.
        /// </summary>
        public TElPKCS7Issuer Signer
        {
            get
            {
                TElPKCS7Issuer Result = null;
                Result = this.GetSigner();
                return Result;
            }
        }

        public TElX509Certificate SigningCertificate
        {
            get
            {
                TElX509Certificate Result = null;
                Result = FSigningCertificate;
                return Result;
            }
        }

        public System.DateTime SigningTime
        {
            get
            {
                System.DateTime Result = default(System.DateTime);
                Result = FSigningTime;
                return Result;
            }
        }

        public byte[] StatementOID
        {
            get
            {
                byte[] Result = null;
                Result = FStatementOID;
                return Result;
            }
        }

        public TSBAuthenticodeStatementType StatementType
        {
            get
            {
                TSBAuthenticodeStatementType Result = TSBAuthenticodeStatementType.acsUnknown;
                Result = FStatementType;
                return Result;
            }
        }

        public TElAuthenticodeTimestamp Timestamp
        {
            get
            {
                TElAuthenticodeTimestamp Result = null;
                Result = FTimestamp;
                return Result;
            }
        }

        public string URL
        {
            get
            {
                string Result = null;
                Result = FURL;
                return Result;
            }
        }

        /// <summary>
        /// acvUnknown until a load or a signing sets it; see the mapping in Load.
        /// </summary>
        public TSBAuthenticodeValidity Validity
        {
            get
            {
                TSBAuthenticodeValidity Result = TSBAuthenticodeValidity.acvUnknown;
                Result = FValidity;
                return Result;
            }
        }
    }	
}
