/*
 * Builds and signs Authenticode content and handles both kinds of timestamp. Init stores the
 * parameters. CalcSignature then takes the file digest from the owner, wraps it in the
 * SpcIndirectDataContent built by AssembleAuthenticodeData, adds opus-info and statement-type
 * attributes to a new CMS signer, signs it and validates the result. The timestamp helpers build
 * the request that StartTimestamp returns and turn the server reply into a
 * TElAuthenticodeTimestamp, and the legacy path rolls back its changes to the message when loading
 * fails. Smaller helpers reset state, guard edits and find the signer's certificate by issuer and
 * serial number.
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
	using SBRDN;
	using System.IO;
	using static SBUtils.__Global;
	using static SBConstants.__Global;
	using static SBASN1.__Global;
	using static SBASN1Tree.__Global;
	using static SBEncoding.__Global;
	using static SBStreams.__Global;
	using static SBRDN.__Global;
	using static SBAuthenticode.__Global;


	public partial class TElAuthenticodeSignature
	{
        /// <summary>
        /// Encodes SpcIndirectDataContent as SEQUENCE { SEQUENCE { PE image data OID, SEQUENCE {
        /// BIT STRING flags, [0] { [2] { [0] empty } } } }, SEQUENCE { SEQUENCE { digest OID, NULL
        /// }, OCTET STRING file digest } }. Each AddField result is checked against the index the
        /// new field must get, and a mismatch returns an empty array.
        /// </summary>
        protected internal byte[] AssembleAuthenticodeData()
        {
            TElASN1ConstrainedTag LIndirectData;
            TElASN1ConstrainedTag LSequence;
            TElASN1CustomTag LPeImageData;
            TElASN1SimpleTag LTagPeImageDataFlags;
            TElASN1SimpleTag LTag;
            int LSize;
            byte[] Result = EmptyArray();

            LIndirectData = TElASN1ConstrainedTag.CreateInstance();
            try
            {
                // Tag 48 is SEQUENCE; AddField(true) adds a constructed child that is cast to a
                // constrained tag, and AddField(false) adds a primitive one.
                LIndirectData.TagId = 48;
                if (LIndirectData.AddField((bool) (true)) != 0)
                {
                    return Result;
                }
                
                // The root is the outer SEQUENCE; its field 0 is the type-and-value pair and field
                // 1, added later, is the DigestInfo.
                LSequence = (TElASN1ConstrainedTag)LIndirectData.GetField(0);
                LSequence.TagId = 48;
                if (LSequence.AddField((bool) (false)) != 0)
                {
                    return Result;
                }
                
                LTag = (TElASN1SimpleTag)LSequence.GetField(0);
                LTag.TagId = 6;
                LTag.Content = (byte[])(SB_OID_SPC_PE_IMAGE_DATA);
                if (LSequence.AddField((bool) (true)) != 1)
                {
                    return Result;
                }
                
                LPeImageData = LSequence.GetField(1);
                LPeImageData.TagId = 48;
                if (((TElASN1ConstrainedTag)LPeImageData).AddField((bool) (false)) != 0)
                {
                    return Result;
                }
                
                LTagPeImageDataFlags = (TElASN1SimpleTag)((TElASN1ConstrainedTag)LPeImageData).GetField(0);
                LTagPeImageDataFlags.TagId = 3;
                // A single zero byte, the flags value that Load accepts.
                LTagPeImageDataFlags.Content = BytesOfString("\0");
                if (((TElASN1ConstrainedTag)LPeImageData).AddField((bool) (true)) != 1)
                {
                    return Result;
                }
                
                LPeImageData = ((TElASN1ConstrainedTag)LPeImageData).GetField(1);
                LPeImageData.TagId = 160;
                if (((TElASN1ConstrainedTag)LPeImageData).AddField((bool) (true)) != 0)
                {
                    return Result;
                }
                
                LPeImageData = ((TElASN1ConstrainedTag)LPeImageData).GetField(0);
                LPeImageData.TagId = 162;
                if (((TElASN1ConstrainedTag)LPeImageData).AddField((bool) (false)) != 0)
                {
                    return Result;
                }
                
                LPeImageData = ((TElASN1ConstrainedTag)LPeImageData).GetField(0);
                // Primitive [0] with empty content, which Load accepts as an empty stamp.
                LPeImageData.TagId = 128;
                ((TElASN1SimpleTag)LPeImageData).Content = EmptyArray();
                if (LIndirectData.AddField((bool) (true)) != 1)
                {
                    return Result;
                }
                
                LSequence = (TElASN1ConstrainedTag)LIndirectData.GetField(1);
                LSequence.TagId = 48;
                if (LSequence.AddField((bool) (true)) != 0)
                {
                    return Result;
                }
                
                LPeImageData = LSequence.GetField(0);
                LPeImageData.TagId = 48;
                if (((TElASN1ConstrainedTag)LPeImageData).AddField((bool) (false)) != 0)
                {
                    return Result;
                }
                
                LTag = (TElASN1SimpleTag)((TElASN1ConstrainedTag)LPeImageData).GetField(0);
                LTag.TagId = 6;
                LTag.Content = FFileDigestOID;
                if (((TElASN1ConstrainedTag)LPeImageData).AddField((bool) (false)) != 1)
                {
                    return Result;
                }
                
                LTag = (TElASN1SimpleTag)((TElASN1ConstrainedTag)LPeImageData).GetField(1);
                // Tag 5 is NULL, used here as the algorithm parameters.
                LTag.TagId = 5;
                LTag.Content = EmptyArray();
                if (LSequence.AddField((bool) (false)) != 1)
                {
                    return Result;
                }
                
                LTag = (TElASN1SimpleTag)LSequence.GetField(1);
                LTag.TagId = 4;
                // Reads FFileDigest through the property, so CalcSignature has to set it before
                // calling this method.
                LTag.Content = this.FileDigest;
                LSize = 0;
                Result = EmptyArray();
                // The first SaveToBuffer call, on an empty buffer, only reports the needed size in
                // LSize. The second writes into a buffer of that size, and the last SetLength
                // trims the buffer to the written length.
                LIndirectData.SaveToBuffer(ref Result, ref LSize);
                SetLength(ref Result, LSize);
                if (!LIndirectData.SaveToBuffer(ref Result, ref LSize))
                {
                    return Result;
                }
                
                SetLength(ref Result, LSize);
            }
            finally
            {
                object LObject = LIndirectData;
                FreeAndNil(ref LObject);
                LIndirectData = ((TElASN1ConstrainedTag)LObject);
            }
            
            return Result;
        }

        /// <summary>
        /// Creates a new signature over the current file from the fields set by Init: algorithms,
        /// signing certificate, statement type, description, URL and signing time.
        /// </summary>
        protected internal void CalcSignature()
        {
            TElCMSSignature LSignature;
            byte[] LIndirectData;
            byte[] LAttributeValue;
            int LIndex;
            TElX509Certificate LCert;
 
            ReleaseArray(ref FFileDigest);
            ReleaseArray(ref FSignatureDigest);
            // The owner's digest becomes both the signed digest and the actual one, so a newly
            // signed file compares as unchanged.
            FFileDigest = this.FOwner.GetDigest(FFileDigestAlgorithm);
            FActualDigest = CloneArray(FFileDigest);
            
            LIndirectData = AssembleAuthenticodeData();
            try
            {
                // The message is built around the freshly encoded content, and its content type is
                // set to the one Load requires.
                FMessage.CreateNew(LIndirectData, 0, ((LIndirectData == null) ? 0 : ((System.Int32)(LIndirectData.LongLength))));
                FMessage.ContentType = CloneArray((byte[])(SB_OID_SPC_INDIRECT_DATA));
                FMessage.ContentVersion = 1;
                ReleaseArray(ref LIndirectData);
                
                // AddSignature returns the new signer's index.
                LSignature = FMessage[FMessage.AddSignature()];
                
                LSignature.AuthenticodeMode = (bool) (true);
                
                LSignature.ContentType = CloneArray((byte[])(SB_OID_SPC_INDIRECT_DATA));
                LSignature.DigestAlgorithm = FSignatureDigestAlgorithm;
                
                // An empty signing time clears option bit 2; otherwise the time is stored and the
                // bit is set. Bit 32 is always cleared.
                if (IsEmptyDateTime(FSigningTime))
                {
                    LSignature.SigningOptions = LSignature.SigningOptions & ~2;
                }
                else
                {
                    LSignature.SigningTime = FSigningTime;
                    LSignature.SigningOptions = LSignature.SigningOptions | 2;
                }
                
                LSignature.SigningOptions = LSignature.SigningOptions & ~32;
                
                // The opus-info attribute is always added, even when the description and URL are
                // empty.
                LIndex = LSignature.CustomSignedAttributes.Count;
                LSignature.CustomSignedAttributes.Count = LIndex + 1;
                LSignature.CustomSignedAttributes.set_Attributes(LIndex, (byte[])(SB_OID_SPC_SP_OPUS_INFO));
                LIndirectData = FormatOpusInfo();
                LSignature.CustomSignedAttributes.get_Values(LIndex).Add(LIndirectData);
                ReleaseArray(ref LIndirectData);
                
                if (FStatementType != TSBAuthenticodeStatementType.acsUnknown)
                {
                    LIndex = LSignature.CustomSignedAttributes.Count;
                    LSignature.CustomSignedAttributes.Count = LIndex + 1;
                    LSignature.CustomSignedAttributes.set_Attributes(LIndex, (byte[])(SB_OID_SPC_STATEMENT_TYPE));
                    // Any known type other than commercial is written as the individual purpose,
                    // and the OID is wrapped as a one-element SEQUENCE (48).
                    if (FStatementType == TSBAuthenticodeStatementType.acsCommercial)
                    {
                        LAttributeValue = FormatAttributeValue(6, (byte[])(SB_OID_SPC_COMMERCIAL_SP_KEY_PURPOSE));
                    }
                    else
                    {
                        LAttributeValue = FormatAttributeValue(6, (byte[])(SB_OID_SPC_INDIVIDUAL_SP_KEY_PURPOSE));
                    }
                    
                    LIndirectData = WritePrimitive(48, LAttributeValue);
                    ReleaseArray(ref LAttributeValue);
                    LSignature.CustomSignedAttributes.get_Values(LIndex).Add(LIndirectData);
                    ReleaseArray(ref LIndirectData);
                }
                
                LSignature.Sign(FSigningCertificate, null);
                // Certificates that the CMS layer put into the message during signing are merged
                // into FCertificates without duplicates. The signing certificate is then looked up
                // again in that storage.
                for (LIndex = 0; LIndex <= FMessage.Certificates.Count - 1; LIndex++)
                {
                    LCert = FMessage.Certificates.get_Certificates(LIndex);
                    if (FCertificates.IsPresent(LCert))
                    {
                        continue;
                    }
                    
                    FCertificates.Add(LCert, (bool) (true));
                }
                
                FSigningCertificate = FindSigningCertificate(FCertificates);
                FSignatureDigest = CloneArray(LSignature.MessageDigest);
                // Unlike Load, there is no file-digest comparison here, since both digests came
                // from the same call.
                switch (LSignature.Validate())
                {
                    case TSBCMSSignatureValidity.csvValid:FValidity = TSBAuthenticodeValidity.acvValid;
                                                       break;
                    case TSBCMSSignatureValidity.csvInvalid:FValidity = TSBAuthenticodeValidity.acvInvalid;
                                                       break;
                    case TSBCMSSignatureValidity.csvSignerNotFound:FValidity = TSBAuthenticodeValidity.acvNoSigner;
                                                       break;
                    default:			FValidity = TSBAuthenticodeValidity.acvCorrupted;
                                                       break;
                }
                
            }
            finally
            {
                ReleaseArray(ref LIndirectData);
            }
        }

        /// <summary>
        /// Guards edits: the owner's read-only check runs first, then a timestamped signature is
        /// refused until RemoveTimestamp is called.
        /// </summary>
        protected internal void CheckReadOnly()
        {
            if (this.FOwner != null)
            {
                this.FOwner.CheckReadOnly();
            }
            
            if (FTimestamp != null)
            {
                throw new EElAuthenticodeError(9226, "Cannot change a timestamped signature, remove the timestamp first");
            }
        }

        /// <summary>
        /// Resets every loaded or computed value to its empty default, frees the timestamp and the
        /// stored stream, and resets the CMS message; the certificate storage and message objects
        /// themselves are kept for reuse.
        /// </summary>
        protected internal void Clear()
        {
            object LObject;
            ReleaseArray(ref FActualDigest);
            ReleaseString(ref FDescription);
            ReleaseArray(ref FFileDigest);
            ReleaseArray(ref FFileDigestOID);
            ReleaseArray(ref FSignatureDigest);
            ReleaseArray(ref FSignatureDigestOID);
            ReleaseArray(ref FStatementOID);
            ReleaseString(ref FURL);
            FFileDigestAlgorithm = TSBAuthenticodeDigestAlgorithm.acdUnknown;
            FStatementType = TSBAuthenticodeStatementType.acsUnknown;
            FValidity = TSBAuthenticodeValidity.acvUnknown;
            FSigningCertificate = null;
            FSigningTime = EmptyDateTime();
            FCertificates.Clear();
            
            LObject = FTimestamp;
            FreeAndNil(ref LObject);
            FTimestamp = ((TElAuthenticodeTimestamp)LObject);
            
            FMessage.Reset();
            
            LObject = FMessageStream;
            FreeAndNil(ref LObject);
            FMessageStream = ((Stream)LObject);
        }

        /// <summary>
        /// Attaches a legacy timestamp from a Base64-encoded signed CMS response. The content of
        /// the response's first signer becomes a countersignature of FMessage[0]. The response's
        /// new certificates are added and tagged 13398 so that RemoveTimestamp and the rollback
        /// below can find them.
        /// </summary>
        protected internal TElAuthenticodeTimestamp CompleteLegacyTimestamp(byte[] Response)
        {
            TElSignedCMSMessage LMessage;
            MemoryStream LStream;
            int LCounterIndex;
            int LCount;
            int LIndex;
            byte[] LResponse;
            TElAuthenticodeTimestamp LTimestamp;
            TElCMSSignature LSignature;
            TElX509Certificate LCert;
            object LObject;

            // Empty input and input that Base64-decodes to nothing both get the same error.
            if (Response == null || ((System.Int32)(Response.LongLength)) == 0)
            {
                throw new EElAuthenticodeError(9228, "Invalid response from timestamp server");
            }
            
            LResponse = Base64DecodeBinary(Response);
            if (LResponse == null || ((System.Int32)(LResponse.LongLength)) == 0)
            {
                throw new EElAuthenticodeError(9228, "Invalid response from timestamp server");
            }
	    
            LSignature = FMessage[0];
            LStream = new MemoryStream();
            try
            {
                StreamWrite(LStream, LResponse);
                StreamRewind(LStream);
                ReleaseArray(ref LResponse);
                LMessage = new TElSignedCMSMessage();
                try
                {
                    // The decoded bytes are opened as signed CMS, and a response without any
                    // signer is rejected.
                    LMessage.Open(LStream, null, 0, 0);
                    
                    if (LMessage.SignatureCount == 0)
                    {
                        throw new EElAuthenticodeError(9228, "Invalid response from timestamp server");
                    }
                    
                    // The countersignature is added before the timestamp is parsed; the catch
                    // below removes it again if parsing fails.
                    LCounterIndex = LSignature.AddCountersignature(LMessage[0].Content);
                    
                    for (LIndex = 0; LIndex <= LMessage.Certificates.Count - 1; LIndex++)
                    {
                        LCert = LMessage.Certificates.get_Certificates(LIndex);
                        // Only certificates not already in the message are added and tagged, so
                        // certificates that were there before are not tagged here.
                        if (!FMessage.Certificates.IsPresent(LCert))
                        {
                            LCount = FMessage.Certificates.Count;
                            FMessage.Certificates.Add(LCert, (bool) (false));
                            LCert = FMessage.Certificates.get_Certificates(LCount);
                            LCert.Tag = 13398;
                        }
                        
                    }
                    
                    LTimestamp = new TElAuthenticodeTimestamp(this, TSBAuthenticodeTimestampType.actLegacy);
                    try
                    {
                        LTimestamp.LoadLegacy(LSignature[LCounterIndex], LSignature.EncryptedDigest);
                        LTimestamp.FData = LSignature[LCounterIndex];
                    }
                    catch (System.Exception)
                    {
                        // Rollback: frees the timestamp, removes the countersignature and every
                        // tagged certificate from the message, then rethrows.
                        LObject = LTimestamp;
                        FreeAndNil(ref LObject);
                        LTimestamp = ((TElAuthenticodeTimestamp)LObject);
                        LSignature.RemoveCountersignature(LCounterIndex);
                        
                        LIndex = 0;
                        while (LIndex < FMessage.Certificates.Count)
                        {
                            LCert = FMessage.Certificates.get_Certificates(LIndex);
                            if (object.Equals(LCert.Tag, 13398))
                            {
                                FMessage.Certificates.Remove(LIndex);
                            }
                            else
                            {
                                LIndex++;
                            }
                            
                        }
                        
                        throw;
                    }
                    
                    // FCertificates gets the same certificates only after the timestamp has
                    // loaded, so the rollback does not need to touch it.
                    for (LIndex = 0; LIndex <= LMessage.Certificates.Count - 1; LIndex++)
                    {
                        LCert = LMessage.Certificates.get_Certificates(LIndex);
                        if (!FCertificates.IsPresent(LCert))
                        {
                            LCount = FCertificates.Count;
                            FCertificates.Add(LCert, (bool) (false));
                            LCert = FCertificates.get_Certificates(LCount);
                            LCert.Tag = 13398;
                        }
                        
                    }
                    
                    // The timestamp's signer is looked up in the merged storage.
                    LTimestamp.FindSigningCertificate(FCertificates);
                }
                finally
                {
                    LObject = LMessage;
                    FreeAndNil(ref LObject);
                    LMessage = ((TElSignedCMSMessage)LObject);
                }
                
            }
            finally
            {
                LObject = LStream;
                FreeAndNil(ref LObject);
                LStream = ((MemoryStream)LObject);
            }
            
            return LTimestamp;
        }

        /// <summary>
        /// Loads an RFC 3161 response as a trusted timestamp. Only after that succeeds is the raw
        /// response stored as a value of the RFC 3161 unsigned attribute, which is created if
        /// missing, so a rejected response is never added to the message.
        /// </summary>
        protected internal TElAuthenticodeTimestamp CompleteTrustedTimestamp(byte[] Response)
        {
            TElAuthenticodeTimestamp LTimestamp;
            int LIndex;
            
            LTimestamp = new TElAuthenticodeTimestamp(this, TSBAuthenticodeTimestampType.actTrusted);
            try
            {
                LTimestamp.LoadTrusted(this.FMessage[0], Response, this.FCertificates);
            }
            catch (System.Exception)
            {
                object LObject = LTimestamp;
                FreeAndNil(ref LObject);
                LTimestamp = ((TElAuthenticodeTimestamp)LObject);
                
                throw;
            }
            
            
            LIndex = FMessage[0].CustomUnsignedAttributes.FindAttribute((byte[])(SB_OID_SPC_RFC3161_TIMESTAMP));
            if (LIndex < 0)
            {
                LIndex = FMessage[0].CustomUnsignedAttributes.Count;
                FMessage[0].CustomUnsignedAttributes.Count = FMessage[0].CustomUnsignedAttributes.Count + 1;
                FMessage[0].CustomUnsignedAttributes.set_Attributes(LIndex, (byte[])(SB_OID_SPC_RFC3161_TIMESTAMP));
            }
            
            FMessage[0].CustomUnsignedAttributes.get_Values(LIndex).Add(Response);
            return LTimestamp;
        }

        /// <summary>
        /// Builds SEQUENCE { timestamp request OID, SEQUENCE { PKCS#7 data OID, [0] { OCTET STRING
        /// encrypted digest } } }, DER-encodes it in two passes, Base64-encodes it and appends CR
        /// LF. Each early return gives an empty array, which StartTimestamp reports as a failed
        /// request.
        /// </summary>
        protected internal byte[] CreateLegacyTimestampRequest()
        {
            TElASN1ConstrainedTag LRequest;
            TElASN1ConstrainedTag LContentInfo;
            TElASN1SimpleTag LTag;
            int LSize;
            Byte[] LRevision = null;
            Byte[] Result = EmptyArray();

            LRequest = TElASN1ConstrainedTag.CreateInstance();
            try
            {
                LRequest.TagId = 48;
                if (LRequest.AddField((bool) (false)) != 0)
                {
                    return Result;
                }
                
                LTag = (TElASN1SimpleTag)LRequest.GetField(0);
                LTag.TagId = 6;
                LTag.Content = (byte[])(SB_OID_SPC_TIMESTAMP_REQUEST);
                if (LRequest.AddField((bool) (true)) != 1)
                {
                    return Result;
                }
                
                LContentInfo = (TElASN1ConstrainedTag)LRequest.GetField(1);
                LContentInfo.TagId = 48;
                if (LContentInfo.AddField((bool) (false)) != 0)
                {
                    return Result;
                }
                
                LTag = (TElASN1SimpleTag)LContentInfo.GetField(0);
                LTag.TagId = 6;
                LTag.Content = (byte[])(SB_OID_PKCS7_DATA);
                if (LContentInfo.AddField((bool) (true)) != 1)
                {
                    return Result;
                }
                
                LContentInfo = (TElASN1ConstrainedTag)LContentInfo.GetField(1);
                LContentInfo.TagId = 160;
                if (LContentInfo.AddField((bool) (false)) != 0)
                {
                    return Result;
                }
                
                LTag = (TElASN1SimpleTag)LContentInfo.GetField(0);
                LTag.TagId = 4;
                // The value to be timestamped is the first signer's encrypted digest, the same
                // bytes that LoadLegacy is later given.
                LTag.Content = FMessage[0].EncryptedDigest;
                LSize = 0;
                SetLength(ref LRevision, 0);
                LRequest.SaveToBuffer(ref LRevision, ref LSize);
                // A measured size of zero means encoding failed.
                if (LSize == 0)
                {
                    return Result;
                }
                
                SetLength(ref LRevision, LSize);
                LRequest.SaveToBuffer(ref LRevision, ref LSize);
                SetLength(ref LRevision, LSize);
            }
            finally
            {
                object LObject = LRequest;
                FreeAndNil(ref LObject);
                LRequest = ((TElASN1ConstrainedTag)LObject);
            }
            
            Result = Base64EncodeBinary(LRevision, (bool) (true));
            ReleaseArray(ref LRevision);
            
            LSize = ((Result == null) ? 0 : ((System.Int32)(Result.LongLength)));
            // CR (13) and LF (10) end the Base64 text.
            SetLength(ref Result, LSize + 2);
            Result[LSize] = 13;
            Result[LSize + 1] = 10;
            return Result;
        }

        /// <summary>
        /// Returns only the hash of the first signer's encrypted digest, computed with the
        /// signature's digest algorithm.
        /// </summary>
        protected internal byte[] CreateTrustedTimestampRequest()
        {
            return HashBuffer(FSignatureDigestAlgorithm, FMessage[0].EncryptedDigest);
        }

        /// <summary>
        /// Returns the first certificate whose issuer RDN and serial number both match the first
        /// CMS signer, or null when none matches or the storage is null or empty.
        /// </summary>
        protected internal TElX509Certificate FindSigningCertificate(TElCustomCertStorage Certificates)
        {
            int LIndex;
            if (Certificates != null && Certificates.Count != 0)
            {
                TElPKCS7Issuer LSigner = GetSigner();
                for (LIndex = 0; LIndex <= Certificates.Count - 1; LIndex++)
                {
                    TElX509Certificate LCert = Certificates.get_Certificates(LIndex);
                    if (!CompareRDN(LSigner.Issuer, LCert.IssuerRDN))
                    {
                        continue;
                    }
                    
                    if (CompareContent(LSigner.SerialNumber, LCert.SerialNumber))
                    {
                        return LCert;
                    }
                    
                }
                
            }
            
            return null;
        }

        /// <summary>
        /// Returns -1 without an owner; otherwise returns the position of this object in the
        /// owner's signature list.
        /// </summary>
        protected internal int GetIndex()
        {
            int Result = 0;
            if (this.FOwner == null)
            {
                Result = -1;
            }
            else
            {
                Result = this.FOwner.FSignatures.IndexOf(this);
            }
            
            return Result;
        }

        protected internal TElPKCS7Issuer GetSigner()
        {
            return FMessage[0].Signer;
        }

        /// <summary>
        /// Stores signing parameters for a later CalcSignature and computes nothing itself. The
        /// file digest and the CMS signature use the same algorithm: the signature OID is a copy of
        /// the file digest OID, and FSignatureDigestAlgorithm holds its integer form.
        /// </summary>
        protected internal void Init(TSBAuthenticodeDigestAlgorithm ADigestAlgorithm, TElX509Certificate ASigningCertificate, TSBAuthenticodeStatementType AStatementType, string ADescription, string AURL, bool IncludeSigningTime)
        {
            FDescription = ADescription;
            FFileDigestAlgorithm = ADigestAlgorithm;
            FFileDigestOID = GetDigestAlgorithmOID(ADigestAlgorithm);
            FSignatureDigestAlgorithm = GetDigestAlgorithm(ADigestAlgorithm);
            
            FSignatureDigestOID = CloneArray(FFileDigestOID);
  
            FSigningCertificate = ASigningCertificate;
            FStatementType = AStatementType;
            FStatementOID = GetStatementTypeOID(AStatementType);
            FURL = AURL;
            FValidity = TSBAuthenticodeValidity.acvUnknown;
            if (IncludeSigningTime)
            {
                // Current UTC time; an empty time makes CalcSignature clear the signing-time
                // option.
                FSigningTime = DateTimeUtcNow();
            }
            else
            {
                FSigningTime = EmptyDateTime();
            }
        }

        /// <summary>
        /// Without an owner the call does nothing.
        /// </summary>
        protected internal void SetIndex(int Value)
        {
            if (this.FOwner != null)
            {
                this.FOwner.MoveSignature(this, Value);
            }
        }
	}
}
