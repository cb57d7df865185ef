/*
 * Builds OCSP requests for the certificates in CertStorage and parses and checks the server's
 * replies. CreateRequest assembles the request body: WriteRequestorName, WriteRequestList (which
 * finds each certificate's issuer in IssuerCertStorage), an optional nonce, and an optional
 * signature from DoSignRequest and CalculateSignature. ProcessReply undoes any Base64 encoding and
 * unwraps the outer response. It hands the re-encoded response data to ParseResponseData, which
 * fills per-certificate status arrays, and then to ValidateResponseSignature. The status arrays
 * are matched by position: reply entry i must describe CertStorage[i]. So CertStorage must keep
 * the same contents and order between CreateRequest and ProcessReply.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;
using SBUtils;
using SBASN1;
using SBASN1Tree;
using SBCryptoProv;
using SBX509;
using SBPublicKeyCrypto;
using SBPKCS7;
using SBRDN;
using SBCustomCertStorage;
using SBOCSPCommon;
using System;
using static SBUtils.__Global;
using static SBASN1.__Global;
using static SBASN1Tree.__Global;
using static SBOCSPCommon.__Global;
using static SBPEM.__Global;
using static SBEncoding.__Global;
using static SBConstants.__Global;

namespace SBOCSPClient {

[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[System.ComponentModel.ToolboxItem(false)]public partial class TElOCSPClient : TElOCSPClass
    {
    /// <summary>
    /// Certificates whose status is asked for. Their order sets the order of requests and the index
    /// used for every per-certificate result.
    /// </summary>
    protected TElCustomCertStorage FCertStorage;
    /// <summary>
    /// Searched by subject name for the issuer of each CertStorage entry. The issuer's public key
    /// hash goes into the request.
    /// </summary>
    protected TElCustomCertStorage FIssuerCertStorage;
    /// <summary>
    /// Owned by this client and freed in Dispose. It is cleared on every ProcessReply and then
    /// filled with the certificates embedded in the reply.
    /// </summary>
    protected TElCustomCertStorage FReplyCertificates;
    protected DateTime FReplyProducedAt;
    /// <summary>
    /// The per-certificate result arrays are reallocated by ProcessReply to CertStorage.Count
    /// entries, so index i always refers to CertStorage[i].
    /// </summary>
    protected DateTime[] FThisUpdate;
    protected DateTime[] FNextUpdate;
    protected DateTime[] FRevocationTime;
    protected Int32[] FRevocationReason;
    protected Int16[] FCertStatus;
    /// <summary>
    /// Sent as a nonce request extension only when it is non-empty. The server's echoed nonce lands
    /// in FReplyNonce instead.
    /// </summary>
    protected byte[] FNonce;
    protected byte[] FReplyNonce;
    /// <summary>
    /// Filled when the responder identifies itself by name. It is owned and freed in Dispose.
    /// </summary>
    protected TElRelativeDistinguishedName FServerName;
    /// <summary>
    /// Holds the raw key hash when the responder identifies itself by key. It is set to an empty
    /// buffer when the responder is identified by name.
    /// </summary>
    protected byte[] FServerCertKeyHash;
    protected Int32 FNesting;
    protected Int32 FParseState;
    protected Int32 FParseState2;
    protected Int32 FParseCert;
    /// <summary>
    /// The first content byte of the reply's responseStatus. ProcessReply presets it to 2 so that
    /// an early parse failure leaves that value.
    /// </summary>
    protected Int16 FRespStatus;
    protected TElASN1Parser FASN1Parser;
    protected bool FIncludeSignature;

    /// <summary>
    /// Owned object that ProcessReply loads from the basic response bytes. It is freed in Dispose.
    /// </summary>
    protected TElOCSPResponse FResponse;

    /// <summary>
    /// Returns the status decoded by ParseResponseData: 0 good, 1 revoked, 2 unknown. Any index
    /// outside the array, or a call before any reply, yields 2. For example, with 3 certificates,
    /// Index 3 returns 2.
    /// </summary>
    protected Int16 GetCertStatus(Int32 Index)
    {
        if ((Index < 0) || (Index >= ((FCertStatus == null) ? 0 : FCertStatus.Length)))
            return 2;
        return FCertStatus[Index];
    }

    /// <summary>
    /// Out-of-range indexes or a missing array give a zero-tick DateTime rather than throwing. A
    /// zero-tick value also remains when the reply carried no time for that entry.
    /// </summary>
    protected DateTime GetThisUpdate(Int32 Index)
    {
        if ((Index < 0) || (Index >= ((FThisUpdate == null) ? 0 : FThisUpdate.Length)))
        {
            DateTime dtmp = (DateTime) DateTime.MinValue;
            dtmp = new DateTime(0);
	        return dtmp;
        }
        return FThisUpdate[Index];
    }

    /// <summary>
    /// nextUpdate is optional in a reply, so a zero-tick DateTime can mean either an out-of-range
    /// index or no value sent.
    /// </summary>
    protected DateTime GetNextUpdate(Int32 Index)
    {
        if ((Index < 0) || (Index >= ((FNextUpdate == null) ? 0 : FNextUpdate.Length)))
        {
            DateTime dtmp = (DateTime) DateTime.MinValue;
            dtmp = new DateTime(0);
	        return dtmp;
        }
        return FNextUpdate[Index];
    }

    /// <summary>
    /// Only set for revoked entries that carry a GeneralizedTime; otherwise the zero-tick value
    /// from the reset in ParseResponseData remains.
    /// </summary>
    protected DateTime GetRevocationTime(Int32 Index)
    {
        if ((Index < 0) || (Index >= ((FRevocationTime == null) ? 0 : FRevocationTime.Length)))
        {
            DateTime dtmp = (DateTime) DateTime.MinValue;
            dtmp = new DateTime(0);
	        return dtmp;
        }
        return FRevocationTime[Index];
    }

    /// <summary>
    /// The stored reason is returned only for entries whose status is revoked. Every other case,
    /// including out-of-range indexes, returns 1. GetCertStatus runs first, so the array access
    /// here is always within bounds.
    /// </summary>
    protected Int32 GetRevocationReason(Int32 Index)
    {
        if (GetCertStatus(Index) == 1)
            return FRevocationReason[Index];

        return 1;
    }

    /// <summary>
    /// Only the reference is stored; the client never frees this storage.
    /// </summary>
    protected void SetCertStorage(TElCustomCertStorage Value)
    {
        FCertStorage = Value;
    }

    protected void SetIssuerCertStorage(TElCustomCertStorage Value)
    {
        FIssuerCertStorage = Value;
    }

    /// <summary>
    /// Parses the DER ResponseData that ProcessReply re-encoded. It records the responder identity,
    /// producedAt, per-certificate status and the reply nonce. It also looks up the signer
    /// certificate in Certificates and stores it in SignCert. Any structural mismatch returns
    /// false, leaving the arrays partly filled.
    /// </summary>
    protected bool ParseResponseData(byte[] Data, TElCustomCertStorage Certificates, ref TElX509Certificate SignCert)
    {
    	bool result = false;
        TMessageDigest160 Hash = default(TMessageDigest160);
        byte[] oidstr = null, oidstr2 = null;
        TElASN1ConstrainedTag Sequence, Seq2, Element, Element2, Element3, Element4;
        TElASN1SimpleTag Simple;
        TElASN1CustomTag Tag;
        Int32 i, ci2, cs, cstart;
	    TElCertificateLookup Lookup;

        Sequence = new TElASN1ConstrainedTag();
        try
        {
            // A parse failure or exception from malformed input is treated as a failed reply
            // rather than propagated.
            if (!Sequence.LoadFromBuffer(Data))
                return result;
        }
        catch 
        {
            return result;
        }
        
        if (Sequence.Count == 0)
            return result;

        // The loaded root holds the ResponseData SEQUENCE as its first child. cstart walks its
        // optional and mandatory fields in order.
        Seq2 = Sequence.GetField(0) as TElASN1ConstrainedTag;
        if (Seq2.Count < 1)
            return result;
        cstart = 0;

        //version handling
        if ((Seq2.GetField(cstart).CheckType(0xA0, true)))
        {
            Element = Seq2.GetField(cstart) as TElASN1ConstrainedTag;
            if (!((Element.Count == 1) && (Element.GetField(0).CheckType(0x02, false)) &&
                (ASN1ReadInteger(Element.GetField(0) as TElASN1SimpleTag) == 0)))
                return result;
            cstart++;
        }

        if (Seq2.Count <= cstart)
            return result;

        //responder ID handling
        Element = Seq2.GetField(cstart) as TElASN1ConstrainedTag;
        if (Element.Count < 1)
            return result;

        // The responder ID is an explicit tag wrapping either a Name (constructed) or an OCTET
        // STRING key hash (primitive). The branch is chosen by whether the inner tag is
        // constructed.
        Tag = Element.GetField(0);
        if (Tag.IsConstrained)
        {
            FServerCertKeyHash = SBUtils.__Global.EmptyBuffer;
            Element = Tag as TElASN1ConstrainedTag;
            if ((Element == null) || (!Element.IsConstrained))
	            return result;

            // The responder name is loaded into FServerName and then used as the subject criterion
            // to find the signing certificate among the reply certificates.
            FServerName.LoadFromTag(Element, false);

            Lookup = new TElCertificateLookup(null);
            Lookup.Options = 2;
            Lookup.SubjectRDN.Assign(FServerName);
            Lookup.Criteria = 2;
            Lookup.Options = 3;
            // When no certificate matches, SignCert keeps its incoming value.
            // ValidateResponseSignature can then ask for one through its event.
            i = Certificates.FindFirst(Lookup);
            if (i != -1)
                SignCert = Certificates[i];
        }
        else
        {
            Simple = Tag as TElASN1SimpleTag;
            // The key hash is kept as a copy and also converted to a 160-bit digest to search the
            // reply certificates by SHA-1.
            FServerCertKeyHash = CloneBuffer(Simple.Content);
            BinaryToDigest(Simple.Content, ref Hash);
            i = Certificates.FindByHashSHA1(Hash);
            if (i != -1)
                SignCert = Certificates[i];

        }
        cstart++;

        // producedAt must directly follow the responder ID and be a GeneralizedTime (0x18);
        // otherwise parsing fails.
        if ((Seq2.Count <= cstart) || (!Seq2.GetField(cstart).CheckType(0x18, false)))
            return result;

        Simple = Seq2.GetField(cstart) as TElASN1SimpleTag;
        FReplyProducedAt = GeneralizedTimeToDateTime(StringOfBytes(Simple.Content));
        cstart++;

        if ((Seq2.Count <= cstart) || (!Seq2.GetField(cstart).CheckType(0x30, 
	        true)))
            return result;

        // The responses SEQUENCE is walked entry by entry. An empty SEQUENCE makes ci2 equal -1
        // and skips the loop.
        Element = Seq2.GetField(cstart) as TElASN1ConstrainedTag;
        ci2 = (Element.Count - 1);
        i = 0;
        if (i <= ci2)
        {
            do
            {
                // Each slot is reset before parsing, so a value from an earlier reply never
                // survives into this one, even on an early return.
                FThisUpdate[i] = new DateTime(0);
                FNextUpdate[i] = new DateTime(0);
                FRevocationTime[i] = new DateTime(0);
                FRevocationReason[i] = 0;

				FCertStatus[i] = 0;
            
                Element4 = Element.GetField(i) as TElASN1ConstrainedTag;
                if ((Element4 == null) || (!Element4.IsConstrained))
	                return result;
                if (Element4.Count < 3)
                    return result;

                // The CertID must have four fields. The hash algorithm OID must be SHA-1, and the
                // serial and issuer name hash must match CertStorage[i]. Otherwise the reply is
                // rejected, which enforces positional matching.
                Element2 = Element4.GetField(0) as TElASN1ConstrainedTag;
	            if ((Element2 == null) || (!Element2.IsConstrained) || (Element2.Count < 4))
		        	return result;

                Element3 = Element2.GetField(0) as TElASN1ConstrainedTag;
                if ((Element3 == null) || (!Element3.IsConstrained) || (Element3.Count < 1))
                    return result;

                Simple = Element3.GetField(0) as TElASN1SimpleTag;
                oidstr = Simple.Content;
                if (!CompareMem(oidstr, SBConstants.__Global.SB_OID_SHA1.Data)) 
            		return result;
                
                Simple = Element2.GetField(3) as TElASN1SimpleTag;
                if (!CompareMem(Simple.Content, FCertStorage[i].SerialNumber))
                    return result;

                Simple = Element2.GetField(1) as TElASN1SimpleTag;
                if (!CompareMem(Simple.Content, __Global.issuerNameHash(FCertStorage[i])))
                    return result;

                Tag = Element4.GetField(1);
                // Context tags [0], [1] and [2] map to good, revoked and unknown. Both primitive
                // and constructed encodings are accepted for revoked and unknown. Any other tag
                // leaves the reset status of 0.
                switch (Tag.TagId)
                {
                    case 0x80:
                        FCertStatus[i] = 0;
                        break;
                    case 0x81:
                    case 0xA1:
                        FCertStatus[i] = 1;
                        // RevokedInfo holds a GeneralizedTime and an optional explicit [0]
                        // ENUMERATED reason. The reason is converted by EnumToReasonFlag before
                        // storing, and an empty ENUMERATED is ignored.
                        if (Tag.IsConstrained)
                        {
                            Element2 = Tag as TElASN1ConstrainedTag;
                            Simple = Element2.GetField(0) as TElASN1SimpleTag;
                            if ((Simple != null) && (Simple.TagId == 0x18))
                                FRevocationTime[i] = GeneralizedTimeToDateTime(StringOfBytes(Simple.Content));
                            if (Element2.Count >= 2)
                                if ((Element2.GetField(1).CheckType(0xA0, 
                                    true)) && (((Element2.GetField(1) as TElASN1ConstrainedTag)).Count == 1) &&
                                    (((Element2.GetField(1) as TElASN1ConstrainedTag)).GetField(0).CheckType(
                                    0x0A, false)))
                            {
                                Simple = ((Element2.GetField(1) as TElASN1ConstrainedTag)).GetField(0) as TElASN1SimpleTag;
                                if (((Simple != null) && (((Simple.Content == null) ? 0 : ((Simple.Content).Length)) > 0)))
                                    FRevocationReason[i] = EnumToReasonFlag(ASN1ReadInteger(Simple));
                            }
                        }
                        break;
                    case 0x82:
                    case 0xA2:
                        FCertStatus[i] = 2;
                        break;
                }

                // thisUpdate is mandatory as the third field of each entry and must be a
                // GeneralizedTime.
                Simple = Element4.GetField(2) as TElASN1SimpleTag;
                if ((Simple == null) || (Simple.TagId != 0x18))
                    return result;
                FThisUpdate[i] = GeneralizedTimeToDateTime(StringOfBytes(Simple.Content));

                // nextUpdate is read only when the fourth field is an explicit [0] wrapping
                // exactly one GeneralizedTime. Other optional fields in that slot are passed over.
                if (Element4.Count > 3)
                {
                    Tag = Element4.GetField(3);
                    if ((Tag.CheckType(0xA0, true)) && ((Tag as TElASN1ConstrainedTag).Count == 1))
                    {
                        Tag = ((Tag as TElASN1ConstrainedTag)).GetField(0);
                        if (Tag.CheckType(0x18, false))
                        {
                            Simple = Tag as TElASN1SimpleTag;
                            FNextUpdate[i] = GeneralizedTimeToDateTime(StringOfBytes(Simple.Content));
                        }
                    }
                }

                i++;
            }
            while (i <= ci2);
        }
        cstart++;

        // Response extensions are optional under explicit [1]. When present they must wrap exactly
        // one SEQUENCE, or the reply is rejected.
        if ((Seq2.Count > cstart) && (Seq2.GetField(cstart).CheckType(0xA1, true)))
        {
            Element = Seq2.GetField(cstart) as TElASN1ConstrainedTag;
            if ((Element.Count != 1) || (!Element.GetField(0).CheckType(0x30, true)))
                return result;

            Element = Element.GetField(0) as TElASN1ConstrainedTag;
            ci2 = Element.Count - 1;
            i = 0;
            if (i <= ci2)
            {
                do
                {
                    if (Element.GetField(i).CheckType(0x30, true))
                    {
                        Element2 = Element.GetField(i) as TElASN1ConstrainedTag;

                        // Each extension is read as OID, optional BOOLEAN critical flag, then
                        // OCTET STRING value. cs advances only past the fields that are present.
                        cs = 0;
                        if ((Element2.Count > cs) && (Element2.GetField(cs).CheckType(0x06, false)))
                        {
                            oidstr = (Element2.GetField(cs) as TElASN1SimpleTag).Content;
                            cs++;
                        }

                        if ((Element2.Count > cs) && (Element2.GetField(cs).CheckType(0x01, false)))
                            cs++;

                        if ((Element2.Count > cs) && (Element2.GetField(cs).CheckType(0x04, false)))
                        {
                            oidstr2 = (Element2.GetField(cs) as TElASN1SimpleTag).Content;
                        }

                        // Only the nonce extension is kept. Its OCTET STRING content is copied
                        // into FReplyNonce.
                        if (CompareContent(oidstr, SB_OCSP_OID_NONCE))
                            FReplyNonce = CloneBuffer(oidstr2);
                    }
                    i++;
                }
                while (i <= ci2);
            }
        }

        return true;
    }

    /// <summary>
    /// Virtual transport hook. This class returns 0 with an empty Reply and leaves ServerResult
    /// unchanged.
    /// </summary>
    protected virtual Int32 PerformRequest(ref Int16 ServerResult, ref byte[] Reply)
    {
        SetLength(ref Reply, 0);
        return 0;
    }

    /// <summary>
    /// Verifies the signature over ReplyBuf, the DER encoding of ResponseData. Only SHA-1 with RSA
    /// is handled; any other algorithm OID returns false.
    /// </summary>
    protected bool ValidateResponseSignature(byte[] ReplyBuf, byte[] SignatureAlg, byte[] SignatureBody, TElX509Certificate SignCertificate)
    {
        TElRSAPublicKeyCrypto PubKey;
        TElRSAKeyMaterial RSAKeyMaterial;
        bool result = false;
        if (CompareMem(SignatureAlg, SBConstants.__Global.SB_OID_SHA1_RSAENCRYPTION.Data))
        {
            // When no signer was found in the reply, the OnCertificateNeeded handler can supply
            // one. Without a certificate the check fails.
            if ((SignCertificate == null) && (FOnCertificateNeeded != null))
                FOnCertificateNeeded(this, ref SignCertificate);

            if (SignCertificate == null)
	            return result;

			PubKey = new TElRSAPublicKeyCrypto();
            RSAKeyMaterial = new TElRSAKeyMaterial();
            // The signer's key material is copied into a fresh RSA key object. PKCS#1 with
            // algorithm prefix means the digest is expected inside a DigestInfo structure.
            RSAKeyMaterial.Assign(SignCertificate.KeyMaterial);
            PubKey.KeyMaterial = RSAKeyMaterial;
            PubKey.CryptoType = TSBRSAPublicKeyCryptoType.rsapktPKCS1;
            PubKey.UseAlgorithmPrefix = true;
            if (PubKey.VerifyDetached(ReplyBuf, 0, (ReplyBuf == null) ? 0 : ((ReplyBuf).Length), 
                SignatureBody, 0, (SignatureBody == null) ? 0 : ((SignatureBody).Length)) == TSBPublicKeyVerificationResult.pkvrSuccess)
                result = true;
        }
        return result;
    }

    /// <summary>
    /// Builds the requestList SEQUENCE with one Request per CertStorage entry, each wrapping a
    /// CertID. For example, two certificates give SEQUENCE{ SEQUENCE{CertID1}, SEQUENCE{CertID2} }.
    /// Returns 0 on success.
    /// </summary>
    protected Int32 WriteRequestList(ref byte[] List)
    {
        byte[][] reqs = null;
        byte[][] req1 = null;
        SetLength(ref reqs, FCertStorage.Count);

        Int32 retVal = 0;
    	// Issuers are matched by subject name against each certificate's IssuerRDN. The lookup
    	// object is reused and only its SubjectRDN changes per iteration.
    	TElCertificateLookup lookup = new TElCertificateLookup(null);
        lookup.Criteria = 2;
        lookup.Options = 3;
        for (int i = 0; i < FCertStorage.Count; i++)
        {
            SetLength(ref req1, 4);
            req1[0] = __Global.WriteHashAlgorithm();
            req1[1] = WriteOctetString(__Global.issuerNameHash(FCertStorage[i]));
            lookup.SubjectRDN.Assign(FCertStorage[i].IssuerRDN);
            int lookupIndex = FIssuerCertStorage.FindFirst(lookup);
            // A certificate whose issuer is missing from FIssuerCertStorage stops the build with
            // 79874, and List is left unassigned.
            if (lookupIndex == -1)
            {
                retVal = 79874;
                return retVal;
            }
            TElX509Certificate Cert = FIssuerCertStorage[lookupIndex];
            // The issuer key hash is computed from the found issuer certificate, while the name
            // hash comes from the certificate being checked.
            req1[2] = WriteOctetString(__Global.publicKeyHash(Cert));
            if (((FCertStorage[i].SerialNumber == null) ? 0 : ((FCertStorage[i].SerialNumber).Length)) > 0)
			{
				req1[3] = FCertStorage[i].WriteSerialNumber();
			}
            // The CertID SEQUENCE is built first. req1 is then shrunk to one slot to wrap it in
            // the outer Request SEQUENCE.
            byte[] innerSeq = WriteSequence(req1);
            SetLength(ref req1, 1);
            req1[0] = innerSeq;
            reqs[i] = WriteSequence(req1);
        }
        List = WriteSequence(reqs);
        return retVal;
    }

    /// <summary>
    /// Encodes FRequestorName and places it under context tag 0xA1, the requestorName slot of the
    /// request body.
    /// </summary>
    protected byte[] WriteRequestorName()
    {
    	byte[] result;
        TElASN1SimpleTag tag = new TElASN1SimpleTag();
        FRequestorName.SaveToTag(tag);
        Int32 i = 0;
        byte[] buf = null;
        // SaveToBuffer is called first with an empty buffer to learn the needed size in i. It is
        // then called again into a buffer of that size, and trimmed if the final length differs.
        SetLength(ref buf, i);
        tag.SaveToBuffer(ref buf, ref i);
        SetLength(ref buf, i);
        tag.SaveToBuffer(ref buf, ref i);
        if (((buf == null) ? 0 : ((buf).Length)) != i)
            SetLength(ref buf, i);
        result = WritePrimitive(0xA1, buf);
        return result;
    }

    /// <summary>
    /// Frees only the objects this client created. CertStorage, IssuerCertStorage and the signing
    /// storage are left to their owners. The base Dispose always runs through the finally block.
    /// </summary>
    protected override void Dispose(bool Disposing)
    {
        if (!FDisposed)
        {
            try
            {
                if (Disposing)
                {
                    object tmpObject = FReplyCertificates;
                    SBUtils.__Global.FreeAndNil(ref tmpObject);
                    FReplyCertificates = tmpObject as TElCustomCertStorage;
                    tmpObject = FServerName;
                    SBUtils.__Global.FreeAndNil(ref tmpObject);
                    FServerName = tmpObject as TElRelativeDistinguishedName;
                    tmpObject = FResponse;
                    SBUtils.__Global.FreeAndNil(ref tmpObject);
                    FResponse = tmpObject as TElOCSPResponse;
                }
            }
            finally
            {
                base.Dispose(Disposing);
            }
        }
    }

    /// <summary>
    /// Signs r with SHA-1/RSA using Cert's key material. The first SignDetached call with a null
    /// buffer and size 0 reports the required size, and the second call writes the signature.
    /// </summary>
    protected byte[] CalculateSignature(byte[] r, TElX509Certificate Cert)
    {
        byte[] result = null;

        TElRSAPublicKeyCrypto PubKey = new TElRSAPublicKeyCrypto((byte[])SBConstants.__Global.SB_OID_SHA1_RSAENCRYPTION, null);
        TElRSAKeyMaterial RSAKeyMaterial = new TElRSAKeyMaterial();
        RSAKeyMaterial.Assign(Cert.KeyMaterial);
        PubKey.KeyMaterial = RSAKeyMaterial;
        PubKey.CryptoType = TSBRSAPublicKeyCryptoType.rsapktPKCS1;
        PubKey.UseAlgorithmPrefix = true;

        Int32 sizeOfBuffer = 0;
        PubKey.SignDetached(r, 0, (r == null) ? 0 : ((r).Length), ref result, 0, ref sizeOfBuffer);
        SetLength(ref result, sizeOfBuffer);

        PubKey.SignDetached(r, 0, (r == null) ? 0 : ((r).Length), ref result, 0, ref sizeOfBuffer);
        return result;
    }

    /// <summary>
    /// Produces the explicit [0] optionalSignature for a request body. It signs with the first
    /// certificate in SigningCertStorage that has a private key. With no such certificate it
    /// returns an empty buffer, and CreateRequest then leaves out the signature.
    /// </summary>
    protected byte[] DoSignRequest(byte[] TBS)
    {
        byte[] result = null;

        TElX509Certificate SignCert = null;
        for (int i = 0; i < (int) SigningCertStorage.Count; i++)
        {
            if (SigningCertStorage[i].PrivateKeyExists)
            {
                SignCert = SigningCertStorage[i];
                break;
            }
        }
        if (SignCert == null)
            return SBUtils.__Global.EmptyBuffer;
        
        TElASN1ConstrainedTag Seq = new TElASN1ConstrainedTag();
        try
        {
            Seq.TagId = 0xA0;
            TElASN1ConstrainedTag Seq2 = Seq.GetField(Seq.AddField(true)) as TElASN1ConstrainedTag;
                Seq2.TagId = 0x30;
                TElASN1ConstrainedTag Seq3 = Seq2.GetField(Seq2.AddField(true)) as TElASN1ConstrainedTag;
                    SBPKCS7.__Global.SaveAlgorithmIdentifier(Seq3, (byte[])SBConstants.__Global.SB_OID_SHA1_RSAENCRYPTION, 
                        SBUtils.__Global.EmptyBuffer, 0);
                // The signature goes into a BIT STRING, whose first content byte is the count of
                // unused bits. For example, a 256-byte signature becomes 257 bytes starting with
                // 0.
                TElASN1SimpleTag Simple = Seq2.GetField(Seq2.AddField(false)) as TElASN1SimpleTag;
                Simple.TagId = 0x03;
                byte[] sig = CalculateSignature(TBS, SignCert);
                byte[] sigBits = new byte[((sig == null) ? 0 : sig.Length) + 1];
                if (sig != null)
                    System.Buffer.BlockCopy(sig, 0, sigBits, 1, sig.Length);
                sig = sigBits;
                Simple.Content = sig;
                // When IncludeCertificates is set, every certificate in SigningCertStorage is
                // embedded under explicit [0]. Each tag has WriteHeader off so that the
                // certificate's complete DER is written as is.
                if (IncludeCertificates)
                {
                    Seq3 = Seq2.GetField(Seq2.AddField(true)) as TElASN1ConstrainedTag;
                    Seq3.TagId = 0xA0;
                    Seq3 = Seq3.GetField(Seq3.AddField(true)) as TElASN1ConstrainedTag;
                    Seq3.TagId = 0x30;
                    for (int i = 0; i < (int) SigningCertStorage.Count; i++)
                    {
                        TElX509Certificate Cert = SigningCertStorage[i];
                        TElASN1SimpleTag Tag = Seq3.GetField(Seq3.AddField(false)) as TElASN1SimpleTag;
                        Tag.WriteHeader = false;
                        Int32 i2 = 0;
                        byte[] apos = null;
                        Cert.SaveToBuffer(ref apos, ref i2);
                        SetLength(ref apos, i2);
                        Cert.SaveToBuffer(ref apos, ref i2);
                        SetLength(ref apos, i2);
                        Tag.Content = apos;
                    }
                }

                // The same two-pass sizing is used: the first save reports the length, and the
                // second fills the allocated buffer.
                Int32 i3 = 0;
                Seq.SaveToBuffer(ref result, ref i3);
                SetLength(ref result, i3);
                Seq.SaveToBuffer(ref result, ref i3);
                SetLength(ref result, i3);
        }
        finally
        {
            object tmpObject = Seq;
            SBUtils.__Global.FreeAndNil(ref tmpObject);
            Seq = tmpObject as TElASN1ConstrainedTag;
        }
        return result;
    }


	/// <summary>
	/// Creates the objects this client owns and later frees in Dispose. Signing is off and
	/// certificate inclusion is on by default.
	/// </summary>
	public TElOCSPClient(Component Owner) : base()
    {
        FServerName = new TElRelativeDistinguishedName();
        FReplyCertificates = new TElMemoryCertStorage(null);
        FIncludeSignature = false;
        FIncludeCertificates = true;
        FResponse = new TElOCSPResponse();
    }


    public TElOCSPClient() : this(null)
    {
    }

    /// <summary>
    /// Builds the complete DER request into Request and returns 0, or an error code. It fails with
    /// 79873 and an empty Request when there is nothing to check, no issuers, or signing is
    /// requested without signing certificates.
    /// </summary>
    public Int32 CreateRequest(ref byte[] Request)
    {
        byte[][] list = null;
        byte[] req = null;
        Int32 cnt;
        Int32 result;
        if ((((CertStorage != null) ? CertStorage.Count == 0 : true) || (IssuerCertStorage == null)) || ((IssuerCertStorage).Count == 0) || (IncludeSignature && (((SigningCertStorage != null) ? SigningCertStorage.Count == 0 : true))))
        {	
            Request = new byte[0];
            result = 79873;
        }
        else
        {
            // The request body has requestorName and requestList, plus the nonce slot when a nonce
            // is set. For example, a 16-byte nonce gives cnt 3.
            cnt = 2;
            if ((FNonce == null ? 0 : FNonce.Length) > 0)
                cnt++;
            SetLength(ref list, cnt);
            list[0] = WriteRequestorName();
            Int32 r = WriteRequestList(ref req);
            if (r == 0)
                list[1] = req;
            else
            {
                // On a missing issuer the code from WriteRequestList is returned as is, and
                // Request is left untouched.
                result = r;
                return result;
            }

            if ((FNonce == null ? 0 : FNonce.Length) > 0)
            	list[2] = WritePrimitive(0xA2, __Global.WriteNonce(FNonce));

            req = WriteSequence(list);
            
            // The outer request is SEQUENCE{ body, optional signature }. The signature is computed
            // over the encoded body produced just above.
            cnt = 1;
            if ((IncludeSignature) && (SigningCertStorage != null))
                cnt++;

            SetLength(ref list, cnt);
            list[0] = req;

            if ((IncludeSignature) && (SigningCertStorage != null))
            {
                req = DoSignRequest(req);
                if ((req == null ? 0 : ((req).Length)) > 0)
					list[1] = req;
            }

            Request = WriteSequence(list);
            result = 0;
        }
        return result;
    }

    /// <summary>
    /// Decodes Reply and fills the status arrays, reply certificates, responder data and FResponse.
    /// Returns 0 when the signature verifies, 79879 when parsing succeeds but verification fails,
    /// and another nonzero code on earlier failures. ServerResult is set only after a successful
    /// parse, or for a non-successful status without a response body.
    /// </summary>
    public Int32 ProcessReply(byte[] Reply, ref Int16 ServerResult)
    {
        byte[] data = null;
        Int32 SeqLen;
        TElASN1ConstrainedTag Seq1, Seq2, Seq3, Seq4;
        TElASN1SimpleTag Simple;
        Int32 ct, i;
        TElMemoryCertStorage _Certificates;
        byte[] Buf2 = null, Signature = null, SignatureAlg = null, CertBuf = null;

        Int32 result = 0;
        Int32 iBufSize = (Reply == null) ? 0 : (Reply).Length;
        // Base64 input, in Unicode or plain form, is decoded first. iBufSize starts at the input
        // length and receives the decoded length.
        if (IsBase64UnicodeSequence(Reply))
        {
            SetLength(ref data, (Reply == null) ? 0 : (Reply).Length);
            Base64UnicodeDecode(Reply, ref data, ref iBufSize);
            SetLength(ref data, iBufSize);
        }
        else
        if (IsBase64Sequence(Reply))
        {
            SetLength(ref data, (Reply == null) ? 0 : (Reply).Length);
            Base64Decode(Reply, ref data, ref iBufSize);
            SetLength(ref data, iBufSize);
        }
        else
            data = Reply;

        result = 79875;

        if (((data == null) ? 0 : ((data).Length)) == 0)
            return result;

        // An empty CertStorage does not stop parsing. It makes the failure code 79873 and sizes
        // the result arrays to zero.
        if ((CertStorage == null) || (CertStorage.Count == 0))
        {
            result = 79873;
            ct = 0;
        }
        else
            ct = CertStorage.Count;

        // All results from an earlier reply are discarded here, before any parsing. A failed call
        // therefore leaves empty or default values.
        FReplyCertificates.Clear();
        FThisUpdate = new DateTime[ct];
        FNextUpdate = new DateTime[ct];
        FRevocationTime = new DateTime[ct];
        FRevocationReason = new Int32[ct];
        FCertStatus = new Int16[ct];

        FRespStatus = 2;

        Seq1 = new TElASN1ConstrainedTag();
	    try
        {
            if (!Seq1.LoadFromBuffer(data))
            	return result;
        }
        catch
        {
            return result;
        }

	    if (Seq1.Count == 0)
    	    return result;

        Seq2 = Seq1.GetField(0) as TElASN1ConstrainedTag;
        if ((Seq2 == null) || (Seq2.Count < 1))
            return result;

    	//Getting ResponseStatus word
        Simple = Seq2.GetField(0) as TElASN1SimpleTag;
	    if ((Simple == null) || (Simple.Content == null) || (((Simple.Content == null) ? 0 : ((Simple.Content).Length)) == 0))
    	    return result;

    	// responseStatus is read from its first content byte. For example, content 0x00 gives 0,
    	// the successful status.
    	FRespStatus = Simple.Content[0];

    	Seq3 = Seq2.GetField(1) as TElASN1ConstrainedTag;
    	if ((Seq3 == null) || (Seq3.Count < 1))
        {
    	    // Without responseBytes, a non-successful status is reported as a completed call: it
    	    // returns 0 with ServerResult set. A status of 0 with no body returns the failure
    	    // code.
    	    if (FRespStatus != 0)
            {
                result = 0;
                ServerResult = FRespStatus;
            }
    	    return result;
        }

        Seq2 = Seq3.GetField(0) as TElASN1ConstrainedTag;
	    if ((Seq2 == null) || (Seq2.Count < 1))
    	    return result;

        Simple = Seq2.GetField(0) as TElASN1SimpleTag;
	    if ((Simple == null) || (Simple.Content == null) || (((Simple.Content == null) ? 0 : ((Simple.Content).Length)) == 0))
    	    return result;

	    // Only the basic response type is accepted. Its OCTET STRING content is copied into Buf2
	    // and parsed as BasicOCSPResponse.
	    if (!CompareMem(Simple.Content, SB_OCSP_OID_BASIC_RESPONSE.Data))
    	    return result;

    	Simple = Seq2.GetField(1) as TElASN1SimpleTag;
        if ((Simple == null) || (Simple.Content == null) || (((Simple.Content == null) ? 0 : ((Simple.Content).Length)) == 0))
    	    return result;

        SetLength(ref Buf2, (Simple.Content == null) ? 0 : ((Simple.Content).Length));
        System.Buffer.BlockCopy(Simple.Content as System.Array, 0, Buf2 as System.Array, 0, (Simple.Content == null) ? 0 : ((Simple.Content).Length));

	    _Certificates = new TElMemoryCertStorage(null);

	    Seq1 = new TElASN1ConstrainedTag();
	    try
        {
            if (!Seq1.LoadFromBuffer(Buf2))
            	return result;
        }
        catch
        {
            return result;
        }

        FResponse.Load(Buf2, 0, (Buf2 == null) ? 0 : ((Buf2).Length));

	    if (Seq1.Count == 0)
    	    return result;

    	Seq3 = Seq1.GetField(0) as TElASN1ConstrainedTag;
    	if ((Seq3 == null) || (Seq3.Count < 1))
    	    return result;

        Seq4 = Seq3.GetField(0) as TElASN1ConstrainedTag;
        if (Seq4 == null)
            return result;

        // ResponseData is re-encoded into Buf2 using two-pass sizing. These exact bytes are both
        // parsed and checked against the signature.
        SeqLen = 0;
        SetLength(ref Buf2, SeqLen);
        Seq4.SaveToBuffer(ref Buf2, ref SeqLen);
        SetLength(ref Buf2, SeqLen);
        Seq4.SaveToBuffer(ref Buf2, ref SeqLen);

        Seq2 = Seq3.GetField(1) as TElASN1ConstrainedTag;
    	if ((Seq2 == null) || (Seq2.Count < 1))
    	    return result;

        Simple = Seq2.GetField(0) as TElASN1SimpleTag;
	    if ((Simple == null) || (Simple.Content == null) || (((Simple.Content == null) ? 0 : ((Simple.Content).Length)) == 0))
    	    return result;

    	SetLength(ref SignatureAlg, (Simple.Content == null) ? 0 : ((Simple.Content).Length));
        System.Buffer.BlockCopy(Simple.Content as System.Array, 0, SignatureAlg as System.Array, 0, (Simple.Content == null) ? 0 : ((Simple.Content).Length));

        // The signature BIT STRING is copied without its leading unused-bits byte.
        Simple = Seq3.GetField(2) as TElASN1SimpleTag;
	    if ((Simple == null) || (Simple.Content == null) || (((Simple.Content == null) ? 0 : ((Simple.Content).Length)) == 0))
    	    return result;

    	SetLength(ref Signature, (Simple.Content == null) ? 0 : ((Simple.Content).Length) - 1);
        System.Buffer.BlockCopy(Simple.Content as System.Array, 1, Signature as System.Array, 0, ((Simple.Content == null) ? 0 : ((Simple.Content).Length)) - 1);

    	// Embedded certificates are optional under explicit [0]. Each one is re-encoded to DER and
    	// loaded, then added to a temporary storage that ParseResponseData searches for the
    	// signer.
    	if (Seq3.Count > 3)
        {
            Seq2 = Seq3.GetField(3) as TElASN1ConstrainedTag;
	        if ((Seq2 == null) || (Seq2.Count < 1))
    	        return result;

            Seq4 = Seq2.GetField(0) as TElASN1ConstrainedTag;
            if ((Seq4 == null) || (Seq4.Count < 1))
                return result;

            TElX509Certificate Cert = new TElX509Certificate(null);
            for (i = 0; i < (int) Seq4.Count; i++)
            {
                TElASN1CustomTag Tag = Seq4.GetField(i);
                SeqLen = 0;
                SetLength(ref CertBuf, SeqLen);
                Tag.SaveToBuffer(ref CertBuf, ref SeqLen);
                SetLength(ref CertBuf, SeqLen);
                Tag.SaveToBuffer(ref CertBuf, ref SeqLen);
                Cert.LoadFromBuffer(CertBuf, 0, SeqLen);
                _Certificates.Add(Cert, true);
            }
        }

        TElX509Certificate Certificate = null;

        if (!ParseResponseData(Buf2, _Certificates, ref Certificate))
            return result;

        // Reply certificates are exported before the signature check, so they stay available even
        // when verification fails.
        _Certificates.ExportTo(FReplyCertificates);
        ServerResult = FRespStatus;

        // Certificate comes from ParseResponseData and may be null. ValidateResponseSignature then
        // tries OnCertificateNeeded.
        if (!ValidateResponseSignature(Buf2, SignatureAlg, Signature, Certificate))
            result = 79879;
        else
            result = 0;

        return result;
    }

    public DateTime ReplyProducedAt
    {
        get { return FReplyProducedAt; }
    }

    public byte[] ReplyNonce
    {
        get { return FReplyNonce; }
    }

    public TElCustomCertStorage ReplyCertificates
    {
        get { return FReplyCertificates; }
    }

    public TElRelativeDistinguishedName ServerName
    {
        get { return FServerName; }
    }

    public byte[] ServerCertKeyHash
    {
        // Set from the responder ID by ProcessReply. The setter lets callers overwrite it, and the
        // next reply replaces it again.
        get { return FServerCertKeyHash; }
        set { FServerCertKeyHash = value; }
    }

    /// <summary>
    /// Exposes GetCertStatus under the name CertStatus. Out-of-range indexes return 2 instead of
    /// throwing.
    /// </summary>
    [System.Runtime.CompilerServices.IndexerName("CertStatus")]
    public Int16 this [Int32 Index] 
	{ 
		get { return GetCertStatus(Index); } 
	}

    [System.Runtime.CompilerServices.SpecialName]
	public DateTime get_RevocationTime(Int32 Index)
    {
        return GetRevocationTime(Index);
    }

    [System.Runtime.CompilerServices.SpecialName]
    public int get_RevocationReason(Int32 Index)
    {
        return GetRevocationReason(Index);
    }

    [System.Runtime.CompilerServices.SpecialName]
    public DateTime get_ThisUpdate(Int32 Index)
    {
        return GetThisUpdate(Index);
    }

    [System.Runtime.CompilerServices.SpecialName]
    public DateTime get_NextUpdate(Int32 Index)
    {
        return GetNextUpdate(Index);
    }

    public TElOCSPResponse Response {
        get
        {
             return FResponse;
        } 
    }
	
    /// <summary>
    /// Assigning a new storage between CreateRequest and ProcessReply changes which certificates
    /// the reply entries are matched against.
    /// </summary>
    public TElCustomCertStorage CertStorage
    {
        get { return FCertStorage; }
        set { SetCertStorage(value); }
    }

    public TElCustomCertStorage IssuerCertStorage
    {
        get { return FIssuerCertStorage; }
        set { SetIssuerCertStorage(value); }
    }

    public byte[] Nonce
    {
        get { return FNonce; }
        set { FNonce = value; }
    }

    /// <summary>
    /// Signing takes effect in CreateRequest only when SigningCertStorage is non-empty; otherwise
    /// CreateRequest fails with 79873.
    /// </summary>
    public bool IncludeSignature
    {
        get { return FIncludeSignature; }
        set { FIncludeSignature = value; }
    }
}
}
