using SBSharedResource;

using System;
using System.Collections.Generic;
using SBUtils;
using SBMessages;
using SBASN1;
using SBCRL;
using SBASN1Tree;
using SBPKCS7;
using SBPKCS7Utils;
using SBCustomCertStorage;
using SBX509;
using SBCMS;
using SBCMSUtils;
using SBCRLStorage;
using SBTSPCommon;
using SBPKICommon;
using SBConstants;
using SBOCSPCommon;
using SBTSPClient;
using SBCryptoProv;
using SBRSA;
using SBDC;




#pragma warning disable 169     // Disable "is never used" warnings
#pragma warning disable 168     // Disable "is declared but never used" warnings
#pragma warning disable 649     // Disable "is never assigned and will always be default" warnings
#pragma warning disable 219     // Disable "is assigned but its value is never used" warnings
#pragma warning disable 659     // Disable "overrides Object.Equals(object o) but does not override Object.GetHashCode()" warnings
#pragma warning disable CS0414

namespace SBCMS
{
public partial class TElCMSSignature : SBUtils.TSBDisposableBase {
	
/// <summary>
/// Finishes a signature started asynchronously. It checks the state and response, then either
/// stores a PKCS#1 signature value with the signer's certificates, or swaps in a complete PKCS#7
/// message.
/// </summary>
public void CompleteAsyncSign(SBDC.TElDCAsyncState AsyncState)
{
    SBUtils.__Global.CheckLicenseKey();
    CompleteAsyncSignChecked(AsyncState);
}

/// <summary>What CompleteAsyncSign does once the licence is checked (its certificate and PKCS#7 loads' check).</summary>
internal void CompleteAsyncSignChecked(SBDC.TElDCAsyncState AsyncState)
{
    byte[] Data = null;
    byte[] Nonce = null;
    byte[] CorrelationId = null;
    byte[] Cert = null;
    byte[] UserCertificate = null;
    SBDC.TElDCOperationResponseMessage Response;
    int i, Index;
    Int32 Tmp = 0;
    SBCustomCertStorage.TElMemoryCertStorage CertStorage;
    TElSignedCMSMessage Msg;
    SBX509.TElX509Certificate TempCert, TempUserCert;
    object Obj;
    try
    {
        // If both subtypes are present, the PKCS#1 branch below wins.
        bool PKCS1 = AsyncState.SubtypePresent("pkcs1sig");
        bool PKCS7 = AsyncState.SubtypePresent("pkcs7sig");
        // Only "standard" states are accepted, compared without regard to case, and they must
        // carry a pkcs1sig or pkcs7sig subtype.
        if (SBUtils.__Global.CompareStr(SBUtils.__Global.LowerCase(AsyncState.StateType), SBUtils.__Global.LowerCase("standard")) != 0 || (!PKCS1 && !PKCS7))
            throw new EElCMSError(131073, "Bad asynchronous state");
        Response = null;
        for (i = 0; (i <= AsyncState.Messages.Count - 1); i++)
        {
            // The first response whose operation kind matches the requested subtype is taken. An
            // error message seen before a match aborts at once. An error after a match is never
            // looked at.
            if (AsyncState.Messages.get_Messages(i) is TElDCOperationResponseMessage && ((PKCS1 && (AsyncState.Messages.get_Messages(i) as TElDCOperationResponseMessage).Operation == TSBDCOperationType.Asn1) || (PKCS7 && (AsyncState.Messages.get_Messages(i) as TElDCOperationResponseMessage).Operation == TSBDCOperationType.Cms)))
            {
                Response = AsyncState.Messages.get_Messages(i) as TElDCOperationResponseMessage;
                break;
            }

            if (AsyncState.Messages.get_Messages(i) is TElDCErrorMessage)
                throw new EElCMSError(131075, (AsyncState.Messages.get_Messages(i) as TElDCErrorMessage).ErrorMessage, (AsyncState.Messages.get_Messages(i) as TElDCErrorMessage).Code);
        }

        Data = SBDCDef.__Global.DefaultDCRequestFactory().ExtractAdditionalData(AsyncState);
        // The response, its additional data and its original request must all be present before
        // any state is changed.
        if (Response == null || Data == null || Data.Length == 0)
            throw new EElCMSError(131074, "Bad asynchronous data");
        if (Response.OriginalMessage == null || !(Response.OriginalMessage is SBDC.TElDCOperationRequestMessage))
            throw new EElCMSError(131074, "Bad asynchronous data");

        DecodeAsyncData(Data, ref Nonce, ref CorrelationId);
        if (PKCS1)
        {
            Index = -1;
            for (i = 0; (i <= FPKCS7Signer.UnauthenticatedAttributes.Count - 1); i++)
            {
                if (SBUtils.__Global.CompareContent(FPKCS7Signer.UnauthenticatedAttributes.get_Attributes(i), __Global.SB_OID_MIVAZO_PKI_CMS_ASYNCID))
                {
                    UserCertificate = SBUtils.__Global.CloneArray((byte[])FPKCS7Signer.UnauthenticatedAttributes.get_Values(i)[0]);
                    Index = i;
                    break;
                }
            }

            // The stored attribute value is unwrapped before comparison. A missing attribute
            // leaves UserCertificate null here, and the check below then throws before Remove is
            // ever reached with Index -1.
            UserCertificate = SBASN1Tree.__Global.UnformatAttributeValue(UserCertificate, out Tmp);
            // The nonce decoded from the service's additional data must match the one saved in the
            // async-ID attribute. This ties the response to this signature.
            if (UserCertificate == null || UserCertificate.Length == 0 || !SBUtils.__Global.CompareContent(Nonce, UserCertificate))
                throw new EElCMSError(131074, "Bad asynchronous data");
            
            // The async-ID marker is removed from the signer and from the custom unsigned
            // attributes. Otherwise a later save would put it back into the final signature.
            FPKCS7Signer.UnauthenticatedAttributes.Remove(Index);
            for (i = 0; (i <= FCustomUnsignedAttributes.Count - 1); i++)
            {
                if (SBUtils.__Global.CompareContent(FCustomUnsignedAttributes.get_Attributes(i), __Global.SB_OID_MIVAZO_PKI_CMS_ASYNCID))
                {
                    FCustomUnsignedAttributes.Remove(i);
                    break;
                }
            }

            // The remote service's PKCS#1 result becomes the signer's encrypted digest as is. The
            // certificates below only complete the message around it.
            FPKCS7Signer.EncryptedDigest = Response.OperationResult;
            CertStorage = new SBCustomCertStorage.TElMemoryCertStorage((System.ComponentModel.Component)null);
            try
            {
                TempCert = null;
                TempUserCert = new SBX509.TElX509Certificate(null);
                try
                {
                    for (i = 0; (i <= Response.KeysRDN.Count - 1); i++)
                    {
                        Cert = Response.KeysRDN.get_Values(i);
                        // Only the first signing-certificate entry is loaded. If bit 16 of
                        // SigningOptions is clear, the loop stops there, so no other certificates
                        // are collected.
                        if (TempCert == null && SBUtils.__Global.CompareContent(Response.KeysRDN.get_OIDs(i), SBDCPKIConstants.__Global.SB_OID_DC_SIGNING_CERTIFICATE))
                        {
                            TempCert = new SBX509.TElX509Certificate(null);
                            TempCert.LoadFromBufferChecked(Cert, 0, Cert != null ? Cert.Length : 0);
                            // When bit 16 of SigningOptions is set, the signing certificate also
                            // goes into CertStorage so that it is added to the message.
                            if ((FSigningOptions & 16) == 16)
                                CertStorage.AddChecked(TempCert, false);
                            else
                                break;
                        }
                        else 
                        if (((FSigningOptions & 16) == 16) && SBUtils.__Global.CompareContent(Response.KeysRDN.get_OIDs(i), SBDCPKIConstants.__Global.SB_OID_DC_CERTIFICATE))
                        {
                            // The same TempUserCert instance is reloaded for every entry. Each one
                            // is added to CertStorage with the flag false.
                            TempUserCert.LoadFromBufferChecked(Cert, 0, Cert != null ? Cert.Length : 0);
                            CertStorage.AddChecked(TempUserCert, false);
                        }
                    }

                    // A response without a signing-certificate entry cannot fill in the issuer
                    // fields, so completion stops here.
                    if (TempCert == null)
                        throw new EElCMSError(9252, "No signing certificate available");
                    
                    // The issuer fields are taken from the signing certificate returned by the
                    // service.
                    AdjustIssuerFields(TempCert);
                    Msg = GetMessage();
                    for (i = 0; (i <= CertStorage.Count - 1); i++)
                    {
                        // Certificates already in the message are skipped, so completing twice or
                        // getting repeated entries adds no duplicates.
                        if (Msg.Certificates.IndexOfChecked(CertStorage.get_Certificates(i)) < 0)
                            Msg.Certificates.AddChecked(CertStorage.get_Certificates(i), false);
                    }
                }
                finally
                {
                    // The temporary certificates are freed whatever happens. Those added to
                    // CertStorage were added with the flag false.
                    Obj = TempUserCert;
                    SBUtils.__Global.FreeAndNil(ref Obj);
                    TempUserCert = null;
                    if (TempCert != null)
                    {
                        Obj = TempCert;
                        SBUtils.__Global.FreeAndNil(ref Obj);
                        TempCert = null;
                    }
                }
            }
            finally
            {
                Obj = CertStorage;
                SBUtils.__Global.FreeAndNil(ref Obj);
                CertStorage = null;
            }

        }
        else 
        if (PKCS7)
        {
            // For PKCS#7, the service returns a whole signed message, and it replaces the base
            // message.
            SBPKCS7.TElPKCS7Message BaseMsg;
            BaseMsg = new SBPKCS7.TElPKCS7Message();
            try
            {
                if (BaseMsg.LoadFromBufferChecked(Response.OperationResult) != 0)
                    throw new EElCMSError(131074, "Bad asynchronous data");
                GetMessage().SwitchBaseMessage(BaseMsg);
            }

            catch (System.Exception)
            {
                Obj = BaseMsg;
                SBUtils.__Global.FreeAndNil(ref Obj);
                BaseMsg = null;
                throw;
            }
        }

    }
    finally
    {
        // Sensitive buffers are wiped on every exit path, including the exceptions thrown above.
        SBUtils.__Global.ReleaseArrays(ref Cert, ref Nonce, ref UserCertificate);
    }

}

/// <summary>
/// Returns only the correlation part of the additional data stored in the state. The nonce is
/// decoded and then wiped.
/// </summary>
public static byte[] ExtractAdditionalDataFromAsyncState(SBDC.TElDCAsyncState State)
{
    byte[] Result, Data = default;
    byte[] Nonce = null, Res = default;
    Result = SBDCDef.__Global.DefaultDCRequestFactory().ExtractAdditionalData(State);
    DecodeAsyncData(Result, ref Nonce, ref Res);
    Data = SBUtils.__Global.CloneArray(Res);
    SBUtils.__Global.ReleaseArray(ref Nonce);
    SBUtils.__Global.ReleaseArray(ref Res);
    return Data;
}

/// <include file='TypeDocs.xml' path='ElDocs/TElCMSSignature/UpdateCMS'/>
public void UpdateCMS()
{
    // Saving prepares the message, which also refreshes this signature's encoded data.
    GetSignedCMSMessage().BeforeSave();
}

#if KEPT_OUT_REPEAT // member also in 042_SBCMS/src/SBCMS/TElCMSSignature.cs, built there
/// <summary>
/// Used to access signed or signed/enveloped message contents.
/// </summary>
public byte[] Content
{
    get
    {
        return GetContent();
    }

}

/// <summary>
/// Used to access information on the issuer of the digital signature.
/// </summary>
public SBPKCS7Utils.TElPKCS7Issuer Signer
{
    get
    {
        return GetSigner();
    }

}

/// <summary>
/// Used to get or set the message digest algorithm already used in creating the digital signature.
/// </summary>
public int DigestAlgorithm
{
    get
    {
        return GetDigestAlgorithm();
    }

    set
    {
        SetDigestAlgorithm(value);
    }

}

/// <summary>
/// Used to access the encrypted message digest of the digital signature.
/// </summary>
public byte[] EncryptedDigest
{
    get
    {
        return GetEncryptedDigest();
    }

}

public int PublicKeyAlgorithm
{
    get
    {
        return FPublicKeyAlgorithm;
    }

    set
    {
        FPublicKeyAlgorithm = value;
    }

}

public int FingerprintAlgorithm
{
    get
    {
        return FFingerprintAlgorithm;
    }

    set
    {
        FFingerprintAlgorithm = value;
    }

}

/// <summary>
/// Used to get access to known signed custom attributes.
/// </summary>
public SBPKCS7Utils.TElPKCS7Attributes CustomSignedAttributes
{
    get
    {
        return FCustomSignedAttributes;
    }

}

/// <summary>
/// Used to get access to known unsigned custom attributes.
/// </summary>
public SBPKCS7Utils.TElPKCS7Attributes CustomUnsignedAttributes
{
    get
    {
        return FCustomUnsignedAttributes;
    }

}
#endif

/// <summary>
/// Returns True if the signature contains any signed attributes.
/// </summary>
public bool SignedAttributesPresent
{
    get
    {
        return GetSignedAttributesPresent();
    }

}

#if KEPT_OUT_REPEAT // member also in 042_SBCMS/src/SBCMS/TElCMSSignature.cs, built there
/// <summary>
/// Returns the signature algorithm known from the PKCS#1 signature tag or from encrypted digest OID.
/// </summary>
public int SignatureAlgorithm
{
    get
    {
        return GetSignatureAlgorithm();
    }

}


/// <summary>
/// Used to get access to signature countersignatures.
/// </summary>
/// <seealso cref="AddCountersignature"/>
/// <seealso cref="InsertCountersignature"/>
/// <seealso cref="RemoveCountersignature"/>
[System.Runtime.CompilerServices.IndexerName("Countersignatures")]
public TElCMSSignature this[int Index]
{
    get
    {
        return GetCountersignature(Index);
    }

}
/// <summary>
/// Used to access signature timestamps.
/// </summary>
[System.Runtime.CompilerServices.SpecialName]
public TElCMSTimestamp get_Timestamps(int Index)
{
    return GetTimestamp(Index);
}
#endif

/// <summary>
/// Used to access signature content timestamp present in a CAdES content timestamp attribute. 
/// </summary>
[System.Runtime.CompilerServices.SpecialName]
public TElCMSTimestamp get_ContentTimestamps(int Index)
{
    return GetContentTimestamp(Index);
}

#if KEPT_OUT_REPEAT // member also in 042_SBCMS/src/SBCMS/TElCMSSignature.cs, built there
/// <summary>
/// Used to access signature validation timestamps.
/// </summary>
[System.Runtime.CompilerServices.SpecialName]
public TElCMSTimestamp get_ValidationTimestamps(int Index)
{
    return GetValidationTimestamp(Index);
}

/// <summary>
/// Returns the number of countersignatures present in the digital signature.
/// </summary>
public int CountersignatureCount
{
    get
    {
        return GetCountersignatureCount();
    }

}

/// <summary>
/// Returns the number of timestamps present in the digital signature.
/// </summary>
public int TimestampCount
{
    get
    {
        return GetTimestampCount();
    }

}
#endif

/// <summary>
/// Returns the number of content timestamps present in the digital signature.
/// </summary>
public int ContentTimestampCount
{
    get
    {
        return GetContentTimestampCount();
    }

}

#if KEPT_OUT_REPEAT // member also in 042_SBCMS/src/SBCMS/TElCMSSignature.cs, built there
/// <summary>
/// Returns the validity code of the last certificate validation.
/// </summary>
/// <remarks>
/// This property contains the value of the comprehensive validation
/// result returned during the last invocation of the VerifySignatureAndChain
/// method.
/// </remarks>
/// <seealso cref="LastValidatorReason"/>
public SBPKICommon.TSBCMSAdvancedSignatureValidity LastValidationResult
{
    get
    {
        return FLastValidationResult;
    }
}
#endif

/// <summary>
/// Returns the validity code of the last certificate validation.
/// </summary>
public SBX509.TSBCertificateValidity LastValidatorValidity
{
    get
    {
        return FValLastValidity;
    }
}

/// <summary>
/// Returns the reason code of the last certificate validation.
/// </summary>
/// <seealso cref="LastValidatorValidity"/>
public int LastValidatorReason
{
    get
    {
        return FValLastReason;
    }
}

#if KEPT_OUT_REPEAT // member also in 042_SBCMS/src/SBCMS/TElCMSSignature.cs, built there
/// <summary>
/// CMSAttributeContentType.
/// </summary>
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
/// <summary>
/// CMSAttributeSigningTime.
/// </summary>
public System.DateTime SigningTime
{
    get
    {
        return FSigningTime;
    }

    set
    {
        FSigningTime = value;
    }
}
/// <summary>
/// CMSAttributeSignaturePolicy.
/// </summary>
public TElCMSSignaturePolicy SignaturePolicy
{
    get
    {
        return FSignaturePolicy;
    }
}
/// <summary>
/// CMSAttributeContentHints.
/// </summary>
public TElCMSContentHints ContentHints
{
    get
    {
        return FContentHints;
    }
}
/// <summary>
/// CMSAttributeContentIdentifier.
/// </summary>
public byte[] ContentIdentifier
{
    get
    {
        return FContentIdentifier;
    }

    set
    {
        SetContentIdentifier(value);
    }
}
/// <summary>
/// CMSAttributeContentReference.
/// </summary>
public TElCMSContentReference ContentReference
{
    get
    {
        return FContentReference;
    }
}
/// <summary>
/// CMSAttributeCommitmentTypeIndication.
/// </summary>
public TElCMSCommitmentTypeIndication CommitmentTypeIndication
{
    get
    {
        return FCommitmentTypeIndication;
    }

    set
    {
        FCommitmentTypeIndication = value;
    }
}
/// <summary>
/// CMSAttributeSignerLocation.
/// </summary>
public TElCMSSignerLocation SignerLocation
{
    get
    {
        return FSignerLocation;
    }
}
/// <summary>
/// CMSAttributeSigningCertificate.
/// </summary>
public TElCMSSigningCertificate SigningCertificate
{
	get
	{
		return FSigningCertificate;
	}
}
/// <summary>
/// CMSAttributeMessageDigest - message digest value which was sent by the user.
/// </summary>
public byte[] MessageDigest
{
	get
	{
		return FMessageDigest;
	}
}
#endif
public string MimeType
{
	get
	{
		return FMimeType;
	}
	set
	{
		FMimeType = value;
	}
}
#if KEPT_OUT_REPEAT // member also in 042_SBCMS/src/SBCMS/TElCMSSignature.cs, built there
/// <summary>
/// Certificate references. Used for storing references to the certificates chains.
/// </summary>
public TElCMSCertificateRefs CertificateRefs
{
    get
    {
        return FCertificateRefs;
    }
}
/// <summary>
/// Certificate values. Used for storing actual certificates.
/// </summary>
public TElCustomCertStorage CertificateValues
{
    get
    {
        return FCertificateValues;
    }
}
/// <summary>
/// Revocation references. Used for storing references to OCSP responses and CRLs.
/// </summary>
public TElCMSRevocationRefs RevocationRefs
{
    get
    {
        return FRevocationRefs;
    }
}
/// <summary>
/// Revocation values. Used for storing actual OCSP responses and CRLs.
/// </summary>
public TElCMSRevocationValues RevocationValues
{
    get
    {
        return FRevocationValues;
    }
}
#endif
/// <summary>
/// Signer attributes.
/// </summary>
public TElCMSSignerAttributes SignerAttributes
{
    get
    {
        return FSignerAttributes;
    }
}
/// <summary>
/// Information on signature policy for the signature.
/// </summary>
/// <remarks>
/// This property stores information about the signature policy if the
/// valating signature contains one, or holds information about the policy
/// used while creating the signature otherwise.
/// </remarks>
public TElCMSSignaturePolicyStore SignaturePolicyStore
{
    get
    {
        return FSignaturePolicyStore;
    }
}
#if KEPT_OUT_REPEAT // member also in 042_SBCMS/src/SBCMS/TElCMSSignature.cs, built there
/// <summary>
/// Returns the number of validation timestamps present in the digital signature.
/// </summary>
public int ValidationTimestampCount
{
    get
    {
        return GetValidationTimestampCount();
    }

}
/// <summary>
/// Returns the current state of the CMS signature.
/// </summary>
public TSBCMSSignatureState State
{
    get
    {
        return FState;
    }

}
/// <summary>
/// Used to specify the signing options.
/// </summary>
public int SigningOptions
{
    get
    {
        return FSigningOptions;
    }

    set
    {
        FSigningOptions = value;
    }

}


/// <summary>
/// Used to instruct the signer to use PSS scheme of signing messages.
/// </summary>
public bool UsePSS
{
    get
    {
        return FUsePSS;
    }

    set
    {
        FUsePSS = value;
    }
}


/// <summary>
/// Used to disable re-calculation of message digest when building CMS
/// message if digest(s) for signed attributes is build.
/// </summary>
public bool UseCachedDigests
{
    get
    {
        return FUseCachedDigests;
    }

    set
    {
        FUseCachedDigests = value;
    }
}
#endif


public bool LiberalMode
{
    get
    {
        return FLiberalMode;
    }

    set
    {
        FLiberalMode = value;
    }

}


#if KEPT_OUT_REPEAT // member also in 042_SBCMS/src/SBCMS/TElCMSSignature.cs, built there
/// <summary>
/// Used for applications which have to support Microsoft Authenticode
/// signatures support.
/// </summary>
public bool AuthenticodeMode
{
    get
    {
        return FAuthenticodeMode;
    }

    set
    {
        FAuthenticodeMode = value;
    }

}

/// <summary>
/// OnBeforeSign event handler.
/// </summary>
public event TSBCMSBeforeSignEvent OnBeforeSign
{
    add
    {
        FOnBeforeSign = System.Delegate.Combine(FOnBeforeSign, value) as TSBCMSBeforeSignEvent;
    }

    remove
    {
        FOnBeforeSign = System.Delegate.Remove(FOnBeforeSign, value) as TSBCMSBeforeSignEvent;
    }

}
/// <summary>
/// OnBeforeVerify event handler.
/// </summary>
public event TSBCMSBeforeVerifyEvent OnBeforeVerify
{
    add
    {
        FOnBeforeVerify = System.Delegate.Combine(FOnBeforeVerify, value) as TSBCMSBeforeVerifyEvent;
    }

    remove
    {
        FOnBeforeVerify = System.Delegate.Remove(FOnBeforeVerify, value) as TSBCMSBeforeVerifyEvent;
    }

}
/// <summary>
/// OnCertificateNeeded event handler.
/// </summary>
public event TSBCMSCertificateNeededEvent OnCertificateNeeded
{
    add
    {
        FOnCertificateNeeded = System.Delegate.Combine(FOnCertificateNeeded, value) as TSBCMSCertificateNeededEvent;
    }

    remove
    {
        FOnCertificateNeeded = System.Delegate.Remove(FOnCertificateNeeded, value) as TSBCMSCertificateNeededEvent;
    }

}
/// <summary>
/// OnIsCertificateTrusted event handler.
/// </summary>
public event TSBCMSCertificateTrustedEvent OnIsCertificateTrusted
{
    add
    {
        FOnIsCertificateTrusted = System.Delegate.Combine(FOnIsCertificateTrusted, value) as TSBCMSCertificateTrustedEvent;
    }

    remove
    {
        FOnIsCertificateTrusted = System.Delegate.Remove(FOnIsCertificateTrusted, value) as TSBCMSCertificateTrustedEvent;
    }

}
/// <summary>
/// OnCRLNeeded event handler.
/// </summary>
public event TSBCMSCRLNeededEvent OnCRLNeeded
{
    add
    {
        FOnCRLNeeded = System.Delegate.Combine(FOnCRLNeeded, value) as TSBCMSCRLNeededEvent;
    }

    remove
    {
        FOnCRLNeeded = System.Delegate.Remove(FOnCRLNeeded, value) as TSBCMSCRLNeededEvent;
    }

}
/// <summary>
/// OnOCSPResponseNeeded event handler.
/// </summary>
public event TSBCMSOCSPResponseNeededEvent OnOCSPResponseNeeded
{
    add
    {
        FOnOCSPResponseNeeded = System.Delegate.Combine(FOnOCSPResponseNeeded, value) as TSBCMSOCSPResponseNeededEvent;
    }

    remove
    {
        FOnOCSPResponseNeeded = System.Delegate.Remove(FOnOCSPResponseNeeded, value) as TSBCMSOCSPResponseNeededEvent;
    }

}
/// <summary>
/// OnItemValidated event handler.
/// </summary>
public event TSBCMSItemValidatedEvent OnItemValidated
{
    add
    {
        FOnItemValidated = System.Delegate.Combine(FOnItemValidated, value) as TSBCMSItemValidatedEvent;
    }

    remove
    {
        FOnItemValidated = System.Delegate.Remove(FOnItemValidated, value) as TSBCMSItemValidatedEvent;
    }
}
/// <summary>
/// onProgress event handler.
/// </summary>
public event TSBProgressEvent OnProgress
{
    add
    {
        FOnProgress = System.Delegate.Combine(FOnProgress, value) as TSBProgressEvent;
    }

    remove
    {
        FOnProgress = System.Delegate.Remove(FOnProgress, value) as TSBProgressEvent;
    }
}
#endif

private void SaveSignedAttribute(TElCMSProperty Attribute, byte[] OID, byte[] Value, string DumpFName = "", SBHashFunction.TElHashFunction HashFunc = null, bool IncludeInBuggyHashCalculation = true, SBHashFunction.TElHashFunction Func = null, bool CalcBuggyValue = false, SBHashFunction.TElHashFunction BuggyFunc = null)
{
    byte[] Data = null;
    SBASN1Tree.TElASN1SimpleTag Tag;

    Tag = TElASN1SimpleTag.CreateInstance();
    try
    {
        // The attribute is hashed as its OID tag followed by its SET-wrapped value, fed in as two
        // separate updates.
        if (Attribute != null)
            Tag.Content = Attribute.GetObjectID();
        else
            Tag.Content = OID;
        Tag.TagId = SBASN1.__Global.SB_ASN1_OBJECT_ID;
        int tempLocalVar = 0;
        // Saving with a zero size reports the size needed. The buffer is then sized and the tag
        // saved again. The same two-pass pattern is used throughout this file.
        Tag.SaveToBuffer(ref Data, ref tempLocalVar);

        SBUtils.__Global.SetLength(ref Data,tempLocalVar);
        Tag.SaveToBuffer(ref Data, ref tempLocalVar);

        SBUtils.__Global.SetLength(ref Data,tempLocalVar);
        // HashFunc takes precedence. When it is null, Func must be non-null, or Update will fail.
        if (HashFunc == null)
            Func.Update(Data, 0, tempLocalVar);
        else
            HashFunc.Update(Data, 0, tempLocalVar);
        if (Attribute != null)
            Tag.Content = Attribute.GetValue();
        else
            Tag.Content = SBUtils.__Global.CloneArray(Value);
        Tag.TagId = SBASN1.__Global.SB_ASN1_SET;
        int tempLocalVar2 = 0;
        Tag.SaveToBuffer(ref Data, ref tempLocalVar2);

        SBUtils.__Global.SetLength(ref Data,tempLocalVar2);
        Tag.SaveToBuffer(ref Data, ref tempLocalVar2);

        SBUtils.__Global.SetLength(ref Data,tempLocalVar2);
        if (HashFunc == null)
            Func.Update(Data, 0, tempLocalVar2);
        else
            HashFunc.Update(Data, 0, tempLocalVar2);
        // The alternative hash gets only the raw value content, without the ASN.1 header, and only
        // when both flags are set. BuggyFunc must be non-null in that case.
        if (CalcBuggyValue && IncludeInBuggyHashCalculation)
            BuggyFunc.Update(Tag.Content, 0, (Tag.Content != null ? Tag.Content.Length : 0));
    }
    finally
    {
        object Obj = Tag;
        SBUtils.__Global.FreeAndNil(ref Obj);
        Tag = null;
        SBUtils.__Global.ReleaseArray(ref Data);
    }

}

/// <summary>
/// Hashes one unsigned attribute encoded as SEQUENCE { OID, SET value }. Value must already hold
/// the SET contents.
/// </summary>
private void SaveUnauthenticatedAttribute(byte[] OID, byte[] Value, SBHashFunction.TElHashFunction Func)
{
    byte[] Data = null;
    TElASN1ConstrainedTag Tag;
    SBASN1Tree.TElASN1SimpleTag SubTag;
    Tag = TElASN1ConstrainedTag.CreateInstance();
    try
    {
        Tag.TagId = SBASN1.__Global.SB_ASN1_SEQUENCE;
        SubTag = Tag.GetField(Tag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
        SubTag.TagId = SBASN1.__Global.SB_ASN1_OBJECT_ID;
        SubTag.Content = OID;
        
        SubTag = Tag.GetField(Tag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
        SubTag.TagId = SBASN1.__Global.SB_ASN1_SET;
        SubTag.Content = Value;
        int tempLocalVar = 0;
        Tag.SaveToBuffer(ref Data, ref tempLocalVar);

        SBUtils.__Global.SetLength(ref Data,tempLocalVar);
        Tag.SaveToBuffer(ref Data, ref tempLocalVar);

        SBUtils.__Global.SetLength(ref Data,tempLocalVar);
        Func.Update(Data, 0, tempLocalVar);
    }
    finally
    {
        object Obj = Tag;
        SBUtils.__Global.FreeAndNil(ref Obj);
        Tag = null;
        SBUtils.__Global.ReleaseArray(ref Data);
    }

}

/// <summary>
/// Runs a one-shot hash over a slice of Buffer with the default provider. The hash object is always
/// freed.
/// </summary>
private byte[] CalculateHash(byte[] Buffer, int StartIndex, int Count, int Alg)
{
    SBHashFunction.TElHashFunction Func;
    Func = new SBHashFunction.TElHashFunction(Alg, (SBCryptoProv.TElCustomCryptoProvider)null);
    try
    {
        Func.Update(Buffer, StartIndex, Count);
        return Func.Finish();
    }
    finally
    {
        Func.Free();
    }

}

/// <summary>
/// Builds a SEQUENCE holding the hash algorithm identifier and then three SEQUENCEs of OCTET STRING
/// hashes: certificates, then CRLs together with OCSP responses, then unsigned attributes. Returns
/// its DER encoding. The order of fields is part of the output, so reordering changes the bytes.
/// </summary>
private byte[] SaveSignedAttributes(TElSignedCMSMessage Msg, SBPKCS7.TElPKCS7Signer Signer, int HashAlgorithm, ref SBPKCS7Utils.TElPKCS7Attributes TmpAttrs)
{
	SBASN1Tree.TElASN1ConstrainedTag Container, AttrContainer, SetOfCert, SetOfCACert, SetOfCRL;
	SBASN1Tree.TElASN1SimpleTag Tag, SubTag;
	int i;
    byte[] Temp = null; byte[] Result = default;
    object Obj;
	Container = SBASN1Tree.TElASN1ConstrainedTag.CreateInstance();
	try
	{
		Container.TagId = SBASN1.__Global.SB_ASN1_SEQUENCE;
		SetOfCert = Container.GetField(Container.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag;
		// The algorithm identifier is written with empty parameters.
		SBPKCS7Utils.__Global.SaveAlgorithmIdentifier(SetOfCert, SBConstants.__Global.GetOIDByAlgorithm(HashAlgorithm), SBUtils.__Global.EmptyArray(), 0, true);

		SetOfCert = Container.GetField(Container.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag;
		SetOfCert.TagId = SBASN1.__Global.SB_ASN1_SEQUENCE;
		for (i = 0; (i <= Msg.Certificates.Count - 1); i++)
		{
			int tempLocalVar = 0;
			Msg.Certificates[i].SaveToBuffer(ref Temp, ref tempLocalVar);
			SBUtils.__Global.SetLength(ref Temp, tempLocalVar);
			Msg.Certificates[i].SaveToBuffer(ref Temp, ref tempLocalVar);
			SBUtils.__Global.SetLength(ref Temp, tempLocalVar);
			// Each certificate is hashed over its full saved encoding with HashAlgorithm.
			Result = CalculateHash(Temp, 0, tempLocalVar, HashAlgorithm);
			SBUtils.__Global.ReleaseArray(ref Temp);
			Tag = SetOfCert.GetField(SetOfCert.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
			Tag.TagId = SBASN1.__Global.SB_ASN1_OCTETSTRING;
			Tag.Content = Result;
			SBUtils.__Global.ReleaseArray(ref Result);
		}//for

		SetOfCACert = Container.GetField(Container.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag;
		SetOfCACert.TagId = SBASN1.__Global.SB_ASN1_SEQUENCE;
        for (i = 0; (i <= Msg.CRLs.Count - 1); i++)
        {
        	int tempLocalVar2 = 0;
            Msg.CRLs[i].SaveToBuffer(ref Temp, ref tempLocalVar2);
            SBUtils.__Global.SetLength(ref Temp, tempLocalVar2);
            Msg.CRLs[i].SaveToBuffer(ref Temp, ref tempLocalVar2);
			SBUtils.__Global.SetLength(ref Temp, tempLocalVar2);
			Result = CalculateHash(Temp, 0, tempLocalVar2, HashAlgorithm);
			SBUtils.__Global.ReleaseArray(ref Temp);
			Tag = SetOfCACert.GetField(SetOfCACert.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
			Tag.TagId = SBASN1.__Global.SB_ASN1_OCTETSTRING;
			Tag.Content = Result;
			SBUtils.__Global.ReleaseArray(ref Result);
        }//for

		// Each OCSP response is wrapped in a [1] tag together with the OCSP response OID before
		// hashing. The hash covers that wrapper, not the bare response.
		SetOfCRL = new SBASN1Tree.TElASN1ConstrainedTag();
		try
		{
			SetOfCRL.TagId = SBASN1.__Global.SB_ASN1_A1;
			SubTag = SetOfCRL.GetField(SetOfCRL.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
			SubTag.TagId = SBASN1.__Global.SB_ASN1_OBJECT_ID;
			SubTag.Content = SBOCSPCommon.__Global.SB_OID_OCSP_RESPONSE;
			SubTag = SetOfCRL.GetField(SetOfCRL.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
			// The header is suppressed so the saved response bytes are embedded directly, not
			// wrapped again.
			SubTag.WriteHeader = false;
			for (i = 0; (i <= Msg.OCSPResponses.Count - 1); i++)
			{
            	int tempLocalVar3 = 0;
                Msg.OCSPResponses.get_Responses(i).Save(ref Temp, 0, ref tempLocalVar3);
                SBUtils.__Global.SetLength(ref Temp, tempLocalVar3);
                Msg.OCSPResponses.get_Responses(i).Save(ref Temp, 0, ref tempLocalVar3);
                SBUtils.__Global.SetLength(ref Temp, tempLocalVar3);
                SubTag.Content = Temp;
                SBUtils.__Global.ReleaseArray(ref Temp);
                int tempLocalVar4 = 0;
                SetOfCRL.SaveToBuffer(ref Temp, ref tempLocalVar4);
            	SBUtils.__Global.SetLength(ref Temp,tempLocalVar4);
            	SetOfCRL.SaveToBuffer(ref Temp, ref tempLocalVar4);
                SBUtils.__Global.SetLength(ref Temp, tempLocalVar4);
                Result = CalculateHash(Temp, 0, tempLocalVar4, HashAlgorithm);
                SBUtils.__Global.ReleaseArray(ref Temp);
                // OCSP hashes go into the same sequence as the CRL hashes, after them.
                Tag = SetOfCACert.GetField(SetOfCACert.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
                Tag.TagId = SBASN1.__Global.SB_ASN1_OCTETSTRING;
                Tag.Content = Result;
                SBUtils.__Global.ReleaseArray(ref Result);
            }//for
		}
		finally
		{
			Obj = SetOfCRL;
			SBUtils.__Global.FreeAndNil(ref Obj);
			SetOfCRL = null;
		}

		AttrContainer = Container.GetField(Container.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag;
		AttrContainer.TagId = SBASN1.__Global.SB_ASN1_SEQUENCE;
		TmpAttrs = new SBPKCS7Utils.TElPKCS7Attributes();
		try
		{
			// When unsigned attributes are preserved, the signer's existing ones are hashed.
			// Otherwise they are rebuilt from the current properties.
			if (!FPreserveUnsignedAttributes)
				SaveUnsignedAttributes(TmpAttrs);
			else
			    FPKCS7Signer.UnauthenticatedAttributes.Copy(TmpAttrs);
			// The raw encodings are recalculated so each hash reflects the attribute set as it
			// stands now. A null encoding hashes as empty input.
			TmpAttrs.RecalculateRawAttributeSequences();
			for (i = 0; (i <= TmpAttrs.Count - 1); i++)
			{
				Temp = TmpAttrs.get_RawAttributeSequences(i);
				Result = CalculateHash(Temp, 0, (Temp != null ? Temp.Length : 0), HashAlgorithm);
				Tag = AttrContainer.GetField(AttrContainer.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
				Tag.TagId = SBASN1.__Global.SB_ASN1_OCTETSTRING;
				Tag.Content = Result;
				SBUtils.__Global.ReleaseArray(ref Result);
			}//for 
		}
		finally
		{
			// TmpAttrs is freed and set to null here, so callers never get a usable object back
			// through the ref parameter.
			Obj = TmpAttrs;
			SBUtils.__Global.FreeAndNil(ref Obj);
			TmpAttrs = null;
		}

		int tempLocalVar5 = 0;
		Container.SaveToBuffer(ref Result, ref tempLocalVar5);
		SBUtils.__Global.SetLength(ref Result,tempLocalVar5);
		Container.SaveToBuffer(ref Result, ref tempLocalVar5);
		SBUtils.__Global.SetLength(ref Result,tempLocalVar5);
        return Result;
    }
    finally
    {
        Obj = Container;
        SBUtils.__Global.FreeAndNil(ref Obj);
        Container = null;
    }

}
}
}
