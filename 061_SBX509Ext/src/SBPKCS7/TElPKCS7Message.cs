/*
 * Reads a PKCS#7/CMS message from a buffer or stream into one of several content objects, and
 * writes those objects back out. A load clears the old state and parses the bytes into the ASN.1
 * tree FMessage. ProcessMessage then takes the content-type OID, or the preset ContentType when
 * NoOuterContentInfo is set, and hands the content tag to one Process* method. That method checks
 * field order and tags, fills the matching part object, and returns zero or a numeric error code.
 * Saving runs the other way: SaveMessage clears FMessage, writes the outer ContentInfo, and calls
 * the Save* method for ContentType; the tree is then serialised. The part objects are created by
 * the constructor, stay for the message's lifetime and are freed by Dispose.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.IO;
using SBASN1Tree;
using SBCustomCertStorage;
using SBX509;
using SBPKCS7Utils;
using SBUtils;
using System.ComponentModel;

namespace SBPKCS7 {
/// <summary>
/// Holds one message at a time. FMessage is the tree of the latest load or save, and FContentType
/// says which part object carries the content. The part objects are exposed read-only, so callers
/// fill or read their members and set ContentType before saving.
/// </summary>
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public class TElPKCS7Message : IDisposable
{
    /// <summary>
    /// Root of the ASN.1 tree. Loads and saves both rebuild it, so it reflects only the latest
    /// operation.
    /// </summary>
    private TElASN1ConstrainedTag
        FMessage;

    /// <summary>
    /// Set by ProcessMessage after a load and read by SaveMessage to pick the writer. When no OID
    /// precedes the content, ProcessMessage also reads it as the type to assume.
    /// </summary>
    private TSBPKCS7ContentType
        FContentType;
    /// <summary>
    /// Starts as an empty array, not null. It is filled from the OID tag only for ctCustom, and
    /// SaveMessage writes a copy of it back as the OID.
    /// </summary>
    protected byte[] FCustomContentType = new byte[0];

    /// <summary>
    /// Content octets of ctData and ctCustom messages. ProcessData sets it to zero length when the
    /// ContentInfo has no content field.
    /// </summary>
    private byte[]
        FData;

    /// <summary>
    /// Read only by SaveSignedData. It chooses between a primitive tag numbered 160 that holds the
    /// content and a constructed [0] that wraps an OCTET STRING.
    /// </summary>
    private bool
        FUseImplicitContent;

    /// <summary>
    /// Copied to UndefSize on the outer sequence and on most sequences and [0] wrappers the Save
    /// methods build. Recipient infos, digest algorithm sets and attribute fields don't get it. The
    /// constructor sets it to true.
    /// </summary>
    private bool
        FUseUndefSize;

    private TElPKCS7EnvelopedData
        FEnvelopedData;

    private TElPKCS7SignedData
        FSignedData;

    private TElPKCS7DigestedData
        FDigestedData;

    private TElPKCS7EncryptedData
        FEncryptedData;

    private TElPKCS7SignedAndEnvelopedData
        FSignedAndEnvelopedData;

    private TElPKCS7AuthenticatedData
        FAuthenticatedData;

    /// <summary>
    /// When true, ProcessMessage takes the first field of FMessage as the content itself and gets
    /// its type from FContentType. SaveMessage does not read this flag and always writes the outer
    /// ContentInfo.
    /// </summary>
    private bool
        FNoOuterContentInfo;

    /// <summary>
    /// Lets Dispose free the part objects only once.
    /// </summary>
    private bool
        FDisposed;

    /// <summary>
    /// Checks the outer ContentInfo in FMessage, finds the content type and the content tag, and
    /// dispatches. It returns what the chosen Process* method returned, or 7682 for an empty tree
    /// or 7683 for a malformed ContentInfo. It needs FMessage already loaded, which both load paths
    /// do just before calling it.
    /// </summary>
    protected internal int ProcessMessage()
    {
        TElASN1CustomTag
            Tag;

        TElASN1CustomTag
            ContentTati = default(TElASN1CustomTag);

        TElASN1CustomTag
            ContentInfo = default(TElASN1CustomTag);

        int
            ret;

        if (FMessage.Count < 1)
        {
            ret = 7682;

            return ret;
        }

        // With an outer ContentInfo, the first field only has to be constructed; its tag id is not
        // checked. Its first child must be a primitive OID (tag 6).
        if (!FNoOuterContentInfo)
        {
            Tag = FMessage.GetField(0);

            if (!Tag.IsConstrained)
            {
                ret = 7683;

                return ret;
            }

            if ((Tag as TElASN1ConstrainedTag).Count < 1)
            {
                ret = 7683;

                return ret;
            }

            ContentTati = (Tag as TElASN1ConstrainedTag).GetField(0);

            if ((ContentTati.IsConstrained) || (ContentTati.TagId != 6))
            {
                ret = 7683;

                return ret;
            }

            // The second field is the explicit content wrapper. Only its being constructed and
            // non-empty is checked, not its tag number, and its first child is the content passed
            // on. A ContentInfo holding only the OID leaves ContentInfo null: ProcessData takes
            // that as empty data, and every other Process* method rejects it.
            if ((Tag as TElASN1ConstrainedTag).Count >= 2)
            {
                ContentInfo = (Tag as TElASN1ConstrainedTag).GetField(1);

                if (!ContentInfo.IsConstrained)
                {
                    ret = 7683;

                    return ret;
                }

                if ((ContentInfo as TElASN1ConstrainedTag).Count < 1)
                {
                    ret = 7683;

                    return ret;
                }

                ContentInfo = (ContentInfo as TElASN1ConstrainedTag).GetField(0);
            }
            else
                ContentInfo = null;
        }
        else
        {
            // With no outer ContentInfo, ContentTati stays null and the branches below fall back
            // on FContentType. Callers must therefore set ContentType and NoOuterContentInfo
            // before loading. Example: with ContentType ctSignedData, FMessage field 0 is read as
            // the SignedData sequence.
            ContentInfo = FMessage.GetField(0);

            ContentTati = null;
        }

        // Each branch matches either the OID against a known one or, when there is no OID, the
        // preset FContentType. It then records the type and passes the content tag to that type's
        // processor. The first match wins.
        if (((ContentTati != null) && (SBUtils.__Global.CompareContent((ContentTati as TElASN1SimpleTag).Content,
            __Global.SB_OID_PKCS7_DATA))) || ((ContentTati == null) &&
            (FContentType == TSBPKCS7ContentType.ctData)))
        {
            FContentType = TSBPKCS7ContentType.ctData;

            ret = ProcessData(ContentInfo);
        }
        else if (((ContentTati != null) && (SBUtils.__Global.CompareContent((ContentTati as TElASN1SimpleTag).Content,
            __Global.SB_OID_PKCS7_SIGNED_DATA))) || ((ContentTati == null) &&
            (FContentType == TSBPKCS7ContentType.ctSignedData)))
        {
            FContentType = TSBPKCS7ContentType.ctSignedData;

            ret = ProcessSignedData(ContentInfo);
        }
        else if (((ContentTati != null) && (SBUtils.__Global.CompareContent((ContentTati as TElASN1SimpleTag).Content,
            __Global.SB_OID_PKCS7_ENVELOPED_DATA))) || ((ContentTati == null) &&
            (FContentType == TSBPKCS7ContentType.ctEnvelopedData)))
        {
            FContentType = TSBPKCS7ContentType.ctEnvelopedData;

            ret = ProcessEnvelopedData(ContentInfo);
        }
        else if (((ContentTati != null) && (SBUtils.__Global.CompareContent((ContentTati as TElASN1SimpleTag).Content,
            __Global.SB_OID_PKCS7_SIGNED_AND_ENVELOPED_DATA))) || ((ContentTati == null) &&
            (FContentType == TSBPKCS7ContentType.ctSignedAndEnvelopedData)))
        {
            FContentType = TSBPKCS7ContentType.ctSignedAndEnvelopedData;

            ret = ProcessSignedEnvelopedData(ContentInfo);
        }
        else if (((ContentTati != null) && (SBUtils.__Global.CompareContent((ContentTati as TElASN1SimpleTag).Content,
            __Global.SB_OID_PKCS7_DIGESTED_DATA))) || ((ContentTati == null) &&
            (FContentType == TSBPKCS7ContentType.ctDigestedData)))
        {
            FContentType = TSBPKCS7ContentType.ctDigestedData;

            ret = ProcessDigestData(ContentInfo);
        }
        else if (((ContentTati != null) && (SBUtils.__Global.CompareContent((ContentTati as TElASN1SimpleTag).Content,
            __Global.SB_OID_PKCS7_ENCRYPTED_DATA))) || ((ContentTati == null) &&
            (FContentType == TSBPKCS7ContentType.ctEncryptedData)))
        {
            FContentType = TSBPKCS7ContentType.ctEncryptedData;

            ret = ProcessEncryptedData(ContentInfo);
        }
        else if (((ContentTati != null) && (SBUtils.__Global.CompareContent((ContentTati as TElASN1SimpleTag).Content,
            __Global.SB_OID_PKCS7_AUTHENTICATED_DATA))) || ((ContentTati == null) &&
            (FContentType == TSBPKCS7ContentType.ctAuthenticatedData)))
        {
            FContentType = TSBPKCS7ContentType.ctAuthenticatedData;

            ret = ProcessAuthenticatedData(ContentInfo);
        }
        else if (ContentTati != null)
        {
            // any other type is custom content, its octets kept as Data
            FContentType = TSBPKCS7ContentType.ctCustom;
            FCustomContentType = (ContentTati as TElASN1SimpleTag).Content;
            // The content still has to pass ProcessData, so custom content that is not tag number
            // 4 gives 7685. The OID bytes are stored unchanged, and SaveMessage writes them back.
            ret = ProcessData(ContentInfo);
        }
        else
            ret = 7684;

        // The code 7684 arises only when ContentTati is null and FContentType is ctCustom or
        // another value none of the branches names.
        return ret;
    }

    /// <summary>
    /// Fills FData from the content tag. A null tag gives zero-length data and success, and any tag
    /// number other than 4 gives 7685. Both a primitive and a constructed tag numbered 4 get past
    /// the check, because TagNum is compared, not TagId.
    /// </summary>
    protected internal virtual int ProcessData(TElASN1CustomTag Tag)
    {
        int i;
        int result;
        if (Tag == null) {
            SBUtils.__Global.SetLength(ref FData, 0);
            result = 0;
            return result;
        }
        if (Tag.TagNum != 4) {
            result = 7685;
            return result;
        }

        // For the constructed form, SaveContentToBuffer gathers the children's content in two
        // calls. The first, with i at zero, leaves the needed length in i. FData is resized to
        // that length, the second call writes into it, and FData is trimmed to the final length.
        if (Tag.IsConstrained) {
            i = 0;
            (Tag as TElASN1ConstrainedTag).SaveContentToBuffer(ref FData, ref i);
            SBUtils.__Global.SetLength(ref FData, i);
            (Tag as TElASN1ConstrainedTag).SaveContentToBuffer(ref FData, ref i);
            SBUtils.__Global.SetLength(ref FData, i);
        } else {
            // The primitive content array is taken as it is, not copied here.
            FData = (Tag as TElASN1SimpleTag).Content;
        }

        return 0;
    }

    /// <summary>
    /// Expects a SEQUENCE of version, digestAlgorithms SET, encapsulated ContentInfo, optional [0]
    /// certificates, optional [1] CRLs and a signerInfos SET, in that order, with at least four
    /// fields. It returns 7695 for shape errors, 7696 for a bad version, and otherwise the result
    /// of ProcessSignerInfos.
    /// </summary>
    protected internal virtual int ProcessSignedData(TElASN1CustomTag Tag)
    {
        byte[] oid = null;
        TElASN1SimpleTag tag;
        int result;
        if ((Tag == null) || !(Tag.IsConstrained && Tag.TagId == 48)) {
            result = 7695;
            return result;
        }

        if ((Tag as TElASN1ConstrainedTag).Count < 4) {
            result = 7695;
            return result;
        }

        if (((Tag as TElASN1ConstrainedTag).GetField(0).IsConstrained) ||
            ((Tag as TElASN1ConstrainedTag).GetField(0).TagId != 2)) 
        {
            result = 7695;
            return result;
        }

        tag = (Tag as TElASN1ConstrainedTag).GetField(0) as TElASN1SimpleTag;
        // Only the last byte of the INTEGER content is looked at, and it must be 1 to 3. Content
        // 01 gives version 1, content 00 03 gives 3, and content 04 or empty content gives 7696.
        if( (tag.Content == null) || (tag.Content.Length < 1) || (tag.Content[tag.Content.Length - 1] < 1) || (tag.Content[tag.Content.Length - 1] > 3) )
        {
            result = 7696;
            return result;
        }

        FSignedData.FVersion = (byte)tag.Content[tag.Content.Length - 1];
        // The digestAlgorithms set is checked for shape only and never read. SaveSignedData
        // rebuilds it from the signers.
        if (!((Tag as TElASN1ConstrainedTag).GetField(1).IsConstrained && (Tag as TElASN1ConstrainedTag).GetField(1).TagId == 49)) 
        {
            result = 7695;
            return result;
        }

        if (!((Tag as TElASN1ConstrainedTag).GetField(2).IsConstrained && (Tag as TElASN1ConstrainedTag).GetField(2).TagId == 48)) 
        {
            result = 7695;
            return result;
        }

        // Content parts and CRLs are cleared first, so a second load into the same message does
        // not add to the first. FCertStorage is emptied only when a [0] field is present and
        // ProcessCertificates runs. The signer list is emptied in ProcessSignerInfos.
        SignedData.ClearContentParts();
        FSignedData.FCRLs.Clear();
        // ProcessContentInfo fills the content parts of SignedData and returns the inner
        // content-type OID through oid, which is stored just below. A false return gives 7695.
        if (!__Global.ProcessContentInfo(((Tag as TElASN1ConstrainedTag).GetField(2) as TElASN1ConstrainedTag), SignedData, ref oid)) 
        {
            result = 7695;
            return result;
        }

        SignedData.ContentType = oid;
        // Tag 160 at index 3 is the constructed [0] certificates field. Requiring more than four
        // fields leaves room for signerInfos after it. Worked case: version, digests, content,
        // [0], [1], SET gives count 6, with certificates at 3, CRLs at 4 and signers at 5.
        if (((((Tag as TElASN1ConstrainedTag).GetField(3).IsConstrained) && ((Tag as
            TElASN1ConstrainedTag).GetField(3).TagId == Convert.ToByte(160))) && ((Tag
            as TElASN1ConstrainedTag).Count > 4)) == true)
        {
            ProcessCertificates(((Tag as TElASN1ConstrainedTag).GetField(3) as
                TElASN1ConstrainedTag), FSignedData.FCertStorage);
            // Inside the certificate branch, a [1] at index 4 with more than five fields puts
            // signerInfos at 5. Otherwise index 4 must itself be the signerInfos SET.
            if (((((Tag as TElASN1ConstrainedTag).GetField(4).IsConstrained) && ((Tag as
                TElASN1ConstrainedTag).GetField(4).TagId == Convert.ToByte(161))) && ((Tag
                as TElASN1ConstrainedTag).Count > 5)) == true)
            {
                ProcessCRLs(((Tag as TElASN1ConstrainedTag).GetField(4) as TElASN1ConstrainedTag), FSignedData.FCRLs);
                if (((Tag as TElASN1ConstrainedTag).GetField(5).IsConstrained) && ((Tag as
                    TElASN1ConstrainedTag).GetField(5).TagId == Convert.ToByte(49)))
                    result = ProcessSignerInfos((Tag as TElASN1ConstrainedTag).GetField(5), SignedData.FSignerList);
                else {
                    result = 7695;
                    return result;
                }
            }
            else
            {
                if (((Tag as TElASN1ConstrainedTag).GetField(4).IsConstrained) && ((Tag as
                    TElASN1ConstrainedTag).GetField(4).TagId == Convert.ToByte(49)))
                    result = ProcessSignerInfos((Tag as TElASN1ConstrainedTag).GetField(4), SignedData.FSignerList);
                else {
                    result = 7695;
                    return result;
                }
            }
        }
        else
        {
            // With no certificates, a [1] CRL field shifts signerInfos to index 4.
            if (((((Tag as TElASN1ConstrainedTag).GetField(3).IsConstrained)
                && ((Tag as TElASN1ConstrainedTag).GetField(3).TagId == Convert.ToByte(161))
                ) && ((Tag as TElASN1ConstrainedTag).Count > 4)) == true)
            {
                ProcessCRLs(((Tag as TElASN1ConstrainedTag).GetField(3) as TElASN1ConstrainedTag), FSignedData.FCRLs);
                if (((Tag as TElASN1ConstrainedTag).GetField(4).IsConstrained) && ((Tag as
                    TElASN1ConstrainedTag).GetField(4).TagId == Convert.ToByte(49)))
                    result = ProcessSignerInfos((Tag as TElASN1ConstrainedTag).GetField(4), SignedData.FSignerList);
                else {
                    result = 7695;
                    return result;
                }
            }
            else
            {
                // With neither [0] nor [1] at index 3, the minimal four-field form puts
                // signerInfos at index 3. ProcessCertificates and ProcessCRLs return nothing, so
                // only the signer result reaches the caller.
                if (((Tag as TElASN1ConstrainedTag).GetField(3).IsConstrained) && ((Tag as
                    TElASN1ConstrainedTag).GetField(3).TagId == Convert.ToByte(49)))
                    result = ProcessSignerInfos((Tag as TElASN1ConstrainedTag).GetField(3), SignedData.FSignerList);
                else {
                    result = 7695;
                    return result;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Expects exactly three fields: a version whose last byte is 0, a recipientInfos SET and an
    /// encryptedContentInfo SEQUENCE. It returns 7686 for shape errors, 7687 for a version such as
    /// 02, and otherwise the helpers' codes, for instance 7689 from ProcessRecipientInfos when
    /// index 1 is not a SET.
    /// </summary>
    protected internal virtual int ProcessEnvelopedData(TElASN1CustomTag Tag)
    {
        TElASN1SimpleTag tag;
        int result;
        if ((Tag == null) || !(Tag.IsConstrained && Tag.TagId == 48)) {
            result = 7686;
            return result;
        }

        if ((Tag as TElASN1ConstrainedTag).Count != 3) {
            result = 7686;
            return result;
        }

        if (((Tag as TElASN1ConstrainedTag).GetField(0).IsConstrained) ||
            ((Tag as TElASN1ConstrainedTag).GetField(0).TagId != 2))
        {
            result = 7686;
            return result;
        }

        tag = (Tag as TElASN1ConstrainedTag).GetField(0) as TElASN1SimpleTag;
        if ((tag.Content == null) || (tag.Content.Length < 1) || (tag.Content[tag.Content.Length - 1] != 0)) {
            result = 7687;
            return result;
        }

        // Recipients are parsed before index 2 is checked, so a message that fails there still
        // leaves its recipients in FRecipientList.
        result = ProcessRecipientInfos((Tag as TElASN1ConstrainedTag).GetField(1),
            FEnvelopedData.FRecipientList);
        if (result != 0)
            return result;
        if ((!(Tag as TElASN1ConstrainedTag).GetField(2).IsConstrained) ||
            ((Tag as TElASN1ConstrainedTag).GetField(2).TagId != 48))
        {
            result = 7686;
            return result;
        }
        return ProcessEncryptedContentInfo((Tag as TElASN1ConstrainedTag).GetField(2) as
            TElASN1ConstrainedTag, FEnvelopedData.EncryptedContent);
    }

    /// <summary>
    /// Expects at least five fields: version, recipientInfos SET at 1, index 2 (where
    /// SaveSignedAndEnvelopedData writes the digest algorithm set) left unread,
    /// encryptedContentInfo at 3, then optional [0] certificates, optional [1] CRLs and
    /// signerInfos. It returns 7706 for shape errors and 7707 for the version.
    /// </summary>
    protected internal virtual int ProcessSignedEnvelopedData(TElASN1CustomTag Tag)
    {
        int result;
        if ((Tag == null) || !(Tag.IsConstrained && (Tag.TagId == 48))) {
            result = 7706;
            return result;
        }

        if ((Tag as TElASN1ConstrainedTag).Count < 5) {
            result = 7706;
            return result;
        }

        if (((Tag as TElASN1ConstrainedTag).GetField(0).IsConstrained) ||
            ((Tag as TElASN1ConstrainedTag).GetField(0).TagId != 2))
        {
            result = 7706;
            return result;
        }

        // The version content goes to CompareContent against the one-byte value 1, unlike the
        // last-byte check in ProcessSignedData.
        if (!SBUtils.__Global.CompareContent((((Tag as TElASN1ConstrainedTag).GetField(0) as
            TElASN1SimpleTag).Content), (SBUtils.TBufferTypeConst)'\u0001')) {
            result = 7707;
            return result;
        }

        if ((!(Tag as TElASN1ConstrainedTag).GetField(1).IsConstrained) ||
            ((Tag as TElASN1ConstrainedTag).GetField(1).TagId != 49))
        {
            result = 7706;
            return result;
        }

        result = ProcessRecipientInfos((Tag as TElASN1ConstrainedTag).GetField(1),
            FSignedAndEnvelopedData.FRecipientList);
        if (result != 0)
            return result;
        if (!(Tag as TElASN1ConstrainedTag).GetField(3).IsConstrained) {
            result = 7706;
            return result;
        }

        result = ProcessEncryptedContentInfo(((Tag as TElASN1ConstrainedTag).GetField(3)
            as TElASN1ConstrainedTag), FSignedAndEnvelopedData.FEncryptedContent);
        if (result != 0)
            return result;
        if (!(Tag as TElASN1ConstrainedTag).GetField(4).IsConstrained) {
            result = 7706;
            return result;
        }

        // The CRL list is cleared before the optional fields, so a message without [1] ends with
        // no CRLs. FCertStorage is emptied only when [0] is present.
        FSignedAndEnvelopedData.FCRLs.Clear();
        // Tag 160 at index 4 with more than five fields means certificates at 4. Index 5 is then
        // either [1] CRLs, which with more than six fields puts signerInfos at 6, or the
        // signerInfos SET itself. Worked case: seven fields give certificates at 4, CRLs at 5 and
        // signers at 6.
        if (((Tag as TElASN1ConstrainedTag).GetField(4).TagId == Convert.ToByte(160)) &&
            ((Tag as TElASN1ConstrainedTag).Count > 5))
        {
            ProcessCertificates(((Tag as TElASN1ConstrainedTag).GetField(4) as
                TElASN1ConstrainedTag), FSignedAndEnvelopedData.FCertStorage);
            if (((Tag as TElASN1ConstrainedTag).GetField(5).TagId == Convert.ToByte(161)) &&
                ((Tag as TElASN1ConstrainedTag).Count > 6))
            {
                // A primitive [1] is passed over without reading any CRLs, but signerInfos is
                // still taken from index 6.
                if ((Tag as TElASN1ConstrainedTag).GetField(5).IsConstrained)
                    ProcessCRLs(((Tag as TElASN1ConstrainedTag).GetField(5) as TElASN1ConstrainedTag), FSignedAndEnvelopedData.FCRLs);
                result = ProcessSignerInfos((Tag as TElASN1ConstrainedTag).GetField(6),
                    FSignedAndEnvelopedData.FSignerList);
            }
            else if ((Tag as TElASN1ConstrainedTag).GetField(5).TagId == Convert.ToByte(49))
                result = ProcessSignerInfos((Tag as TElASN1ConstrainedTag).GetField(5),
                    FSignedAndEnvelopedData.FSignerList);
            else {
                result = 7706;
                return result;
            }
        }
        else
        {
            // Without certificates, a [1] at index 4 needs more than five fields and a constructed
            // SET at index 5. Otherwise index 4 must carry tag 49; its being constructed was
            // already checked above.
            if (((Tag as TElASN1ConstrainedTag).GetField(4).TagId == Convert.ToByte(161))
                && ((Tag as TElASN1ConstrainedTag).Count > 5)) {
                if (!((Tag as TElASN1ConstrainedTag).GetField(5).IsConstrained) ||
                    ((Tag as TElASN1ConstrainedTag).GetField(5).TagId != 49)) 
                {
                    result = 7706;
                    return result;
                }
                ProcessCRLs(((Tag as TElASN1ConstrainedTag).GetField(4) as TElASN1ConstrainedTag), FSignedAndEnvelopedData.FCRLs);
                result = ProcessSignerInfos((Tag as TElASN1ConstrainedTag).GetField(5),
                    FSignedAndEnvelopedData.FSignerList);
            } else if ((Tag as TElASN1ConstrainedTag).GetField(4).TagId == Convert.ToByte(49))
                result = ProcessSignerInfos((Tag as TElASN1ConstrainedTag).GetField(4),
                    FSignedAndEnvelopedData.FSignerList);
            else {
                result = 7706;
                return result;
            }
        }
        return result;
    }

    /// <summary>
    /// Expects exactly four fields: a version whose content is 0, the digest algorithm, a
    /// constructed encapsulated ContentInfo and the digest as a primitive OCTET STRING. It returns
    /// 7702 for shape errors and 7703 for the version. On success the content bytes go to FContent
    /// and the digest to FDigest.
    /// </summary>
    protected internal virtual int ProcessDigestData(TElASN1CustomTag Tag)
    {
        byte[] oid = null;

        byte[] Data = null;
        
        int length;
        int result;
        if ((Tag == null) || !(Tag.IsConstrained && Tag.TagId == 48)) {
            result = 7702;
            return result;
        }

        if ((Tag as TElASN1ConstrainedTag).Count != 4) {
            result = 7702;
            return result;
        }

        if (((Tag as TElASN1ConstrainedTag).GetField(0).TagId != 2) ||
            ((Tag as TElASN1ConstrainedTag).GetField(0).IsConstrained))
        {
            result = 7702;
            return result;
        }

        if (!SBUtils.__Global.CompareContent((((Tag as TElASN1ConstrainedTag).GetField(0) as
            TElASN1SimpleTag).Content), (SBUtils.TBufferTypeConst)'\0')) {
            result = 7703;
            return result;
        }

        __Global.ProcessAlgorithmIdentifier((Tag as TElASN1ConstrainedTag).GetField(1),
            ref FDigestedData.FDigestAlgorithm, ref FDigestedData.FDigestAlgorithmParams, false);
        if (!(Tag as TElASN1ConstrainedTag).GetField(2).IsConstrained) {
            result = 7702;
            return result;
        }

        // ProcessContentInfo is called twice. The first call, with length zero and empty Data,
        // reports the length; Data is resized and the second call fills it. The inner OID returned
        // in oid is not stored.
        length = 0;
        SBUtils.__Global.SetLength(ref Data, length);
        __Global.ProcessContentInfo(((Tag as TElASN1ConstrainedTag).GetField(2) as
            TElASN1ConstrainedTag), ref Data, ref length, ref oid);
        SBUtils.__Global.SetLength(ref Data, length);
        __Global.ProcessContentInfo(((Tag as TElASN1ConstrainedTag).GetField(2) as
            TElASN1ConstrainedTag), ref Data, ref length, ref oid);
        // FContent and FDigest are set only after this last check passes, but the digest algorithm
        // has already been written into FDigestedData by then.
        if (((Tag as TElASN1ConstrainedTag).GetField(3).IsConstrained) || ((Tag as
            TElASN1ConstrainedTag).GetField(3).TagId != Convert.ToByte(4)))
        {
            result = 7702;
            return result;
        }

        FDigestedData.FContent = Data;
        FDigestedData.FDigest = ((Tag as TElASN1ConstrainedTag).GetField(3) as TElASN1SimpleTag).Content;
        return 0;
    }

    /// <summary>
    /// Expects exactly two fields: a version whose content is 0, and a constructed
    /// encryptedContentInfo. It returns 7704 for shape errors, 7705 for the version, and otherwise
    /// the result of ProcessEncryptedContentInfo.
    /// </summary>
    protected internal virtual int ProcessEncryptedData(TElASN1CustomTag Tag)
    {
        int result;
        if ((Tag == null) || !(Tag.IsConstrained && Tag.TagId == 48)) {
            result = 7704;
            return result;
        }

        if ((Tag as TElASN1ConstrainedTag).Count != 2) {
            result = 7704;
            return result;
        }

        if (((Tag as TElASN1ConstrainedTag).GetField(0).IsConstrained) ||
            ((Tag as TElASN1ConstrainedTag).GetField(0).TagId != 2))
        {
            result = 7704;
            return result;
        }

        if (!SBUtils.__Global.CompareContent((((Tag as TElASN1ConstrainedTag).GetField(0)
            as TElASN1SimpleTag).Content), (SBUtils.TBufferTypeConst)'\0')) {
            result = 7705;
            return result;
        }

        if (!(Tag as TElASN1ConstrainedTag).GetField(1).IsConstrained) {
            result = 7704;
            return result;
        }

        return ProcessEncryptedContentInfo(((Tag as TElASN1ConstrainedTag).GetField(1) as
            TElASN1ConstrainedTag), FEncryptedData.FEncryptedContent);
    }

    /// <summary>
    /// Walks the fields with the cursor i because several of them are optional. The order is:
    /// version 0, optional [0] passed over, recipientInfos, MAC algorithm, optional [1] digest
    /// algorithm, constructed content, optional constructed [2] authenticated attributes, MAC OCTET
    /// STRING, optional constructed [3] unauthenticated attributes. A minimal message has five
    /// fields (indices 0 to 4); a full one has nine.
    /// </summary>
    protected internal virtual int ProcessAuthenticatedData(TElASN1CustomTag Tag)
    {
        int i;
        int result;
        if ((Tag == null) || !(Tag.IsConstrained && Tag.TagId == 48)) {
            result = 7704;
            return result;
        }

        i = 0;
        if (!(i < (Tag as TElASN1ConstrainedTag).Count) || ((Tag as
            TElASN1ConstrainedTag).GetField(i).IsConstrained) || ((Tag as
            TElASN1ConstrainedTag).GetField(i).TagId != 2)) 
        {
            result = 7708;
            return result;
        }

        if (!SBUtils.__Global.CompareContent((((Tag as TElASN1ConstrainedTag).GetField(i) as
            TElASN1SimpleTag).Content), (SBUtils.TBufferTypeConst)'\0')) {
            result = 7709;
            return result;
        }

        // Each step checks the cursor against Count before GetField, so a truncated sequence gives
        // 7708 rather than reading past the end.
        i++;
        if (i >= (Tag as TElASN1ConstrainedTag).Count) {
            result = 7708;
            return result;
        }

        // Only the tag id of a [0] at index 1 is tested, so it is passed over whether or not it is
        // constructed. With it, recipientInfos moves from index 1 to index 2.
        if ((Tag as TElASN1ConstrainedTag).GetField(i).TagId == Convert.ToByte(160))
            i++;
        if (i >= (Tag as TElASN1ConstrainedTag).Count) {
            result = 7708;
            return result;
        }

        result = ProcessRecipientInfos((Tag as TElASN1ConstrainedTag).GetField(i),
            FAuthenticatedData.FRecipientList);
        if (result != 0)
            return result;
        i++;
        if (i >= (Tag as TElASN1ConstrainedTag).Count) {
            result = 7708;
            return result;
        }

        result = __Global.ProcessAlgorithmIdentifier((Tag as TElASN1ConstrainedTag).GetField(i),
            ref FAuthenticatedData.FMacAlgorithm, ref FAuthenticatedData.FMacAlgorithmParams, false);
        if (result != 0)
            return result;
        i++;
        if (i >= (Tag as TElASN1ConstrainedTag).Count) {
            result = 7708;
            return result;
        }

        if ((Tag as TElASN1ConstrainedTag).GetField(i).TagId == Convert.ToByte(161))
        {
            // The [1] identifier is read with true as the last argument, where the untagged
            // identifiers in this file pass false.
            result = __Global.ProcessAlgorithmIdentifier((Tag as TElASN1ConstrainedTag).GetField(i),
                ref FAuthenticatedData.FDigestAlgorithm, ref FAuthenticatedData.FDigestAlgorithmParams, true);
            if (result != 0)
                return result;
            i++;
        }
        if ((i >= (Tag as TElASN1ConstrainedTag).Count) || (!(Tag as TElASN1ConstrainedTag).GetField(i).IsConstrained)) {
            result = 7708;
            return result;
        }

        // Content parts are cleared before ProcessContentInfo fills them, and the inner
        // content-type OID lands in the content object's own FContentType.
        FAuthenticatedData.ClearContentParts();
        if (!__Global.ProcessContentInfo(((Tag as TElASN1ConstrainedTag).GetField(i) as
            TElASN1ConstrainedTag), FAuthenticatedData, ref FAuthenticatedData.FContentType)) {
            result = 7708;
            return result;
        }

        // Content must be followed by at least the MAC field.
        i++;
        if (i >= (Tag as TElASN1ConstrainedTag).Count) {
            result = 7708;
            return result;
        }

        if (((Tag as TElASN1ConstrainedTag).GetField(i).TagId == Convert.ToByte(162)) &&
            (Tag as TElASN1ConstrainedTag).GetField(i).IsConstrained)
        {
            result = __Global.ProcessAttributes((Tag as TElASN1ConstrainedTag).GetField(i),
                FAuthenticatedData.FAuthenticatedAttributes);
            if (result != 0)
                return result;
            i++;
        }
        if ((i >= (Tag as TElASN1ConstrainedTag).Count) || ((Tag as TElASN1ConstrainedTag).GetField(i).TagId != Convert.ToByte(4)) || ((Tag as TElASN1ConstrainedTag).GetField(i).IsConstrained)) {
            result = 7708;
            return result;
        }

        FAuthenticatedData.FMac = ((Tag as TElASN1ConstrainedTag).GetField(i) as TElASN1SimpleTag).Content;
        i++;
        // After the MAC, a further field must be a constructed [3], otherwise the result is 7708.
        // Fields after it are not read.
        if (i < (Tag as TElASN1ConstrainedTag).Count)
        {
            if ((!(Tag as TElASN1ConstrainedTag).GetField(i).IsConstrained) ||
                ((Tag as TElASN1ConstrainedTag).GetField(i).TagId != 163))
            {
                result = 7708;
                return result;
            }
            result = __Global.ProcessAttributes((Tag as TElASN1ConstrainedTag).GetField(i),
                FAuthenticatedData.FUnauthenticatedAttributes);
        }

        // Every earlier nonzero result has already returned, so result is zero here unless
        // ProcessAttributes on the [3] field gave a code.
        return result;
    }

    /// <summary>
    /// Requires a constructed SET (tag 49), otherwise it returns 7689. It clears RecipientList and
    /// parses each child into a new recipient. Each recipient is added before it is parsed, so on
    /// failure the list ends with the partly filled one and that code is returned. An empty SET
    /// gives an empty list and 0.
    /// </summary>
    protected internal int ProcessRecipientInfos(TElASN1CustomTag Tag, ArrayList RecipientList)
    {
        int i;
        TElPKCS7Recipient Recipient;
        int result;
        if (!(Tag.IsConstrained && (Tag.TagId == 49))) {
            result = 7689;
            return result;
        }

        RecipientList.Clear();
        // Counted loop used throughout: _stop starts at Count-1, is raised by one, and the
        // do-while runs until i reaches it. The body runs Count times and is skipped when Count is
        // zero. For Count 3, _stop goes 2 to 3 and i takes 0, 1 and 2.
        int _stop = (Tag as TElASN1ConstrainedTag).Count - 1;
        i = 0;
        if (i <= _stop)
        {
            _stop++;
            do
            {
                Recipient = new TElPKCS7Recipient();
                RecipientList.Add(Recipient);
                result = ProcessRecipientInfo(((Tag as TElASN1ConstrainedTag).GetField(i)),
                    Recipient);
                if (result != 0)
                    return result;
                i++;
            } while (i != _stop);
        }
        return 0;
    }

    /// <summary>
    /// Requires at least four fields, in order: an INTEGER version whose last byte is 0 (else
    /// 7691), issuerAndSerialNumber read into Recipient.Issuer, the key-encryption algorithm, and
    /// the encrypted key as a primitive OCTET STRING (else 7692). Shape errors give 7690, and
    /// fields past the fourth are not read.
    /// </summary>
    protected internal virtual int ProcessRecipientInfo(TElASN1CustomTag Tag, TElPKCS7Recipient Recipient)
    {
        TElASN1SimpleTag tag;
        int result;
        if (!(Tag.IsConstrained && (Tag.TagId == 48))) {
            result = 7690;
            return result;
        }

        if ((Tag as TElASN1ConstrainedTag).Count < 4) {
            result = 7690;
            return result;
        }

        if (((Tag as TElASN1ConstrainedTag).GetField(0).IsConstrained) ||
            ((Tag as TElASN1ConstrainedTag).GetField(0).TagId != 2))
        {
            result = 7690;
            return result;
        }

        tag = (Tag as TElASN1ConstrainedTag).GetField(0) as TElASN1SimpleTag;
        if ((tag.Content == null) || (tag.Content.Length < 1) || (tag.Content[tag.Content.Length - 1] != 0)) {
            result = 7691;
            return result;
        }

        result = __Global.ProcessIssuerAndSerialNumber((Tag as
            TElASN1ConstrainedTag).GetField(1), Recipient.Issuer);
        if (result != 0)
            return result;
        result = __Global.ProcessAlgorithmIdentifier((Tag as TElASN1ConstrainedTag).GetField(2),
            ref Recipient.FKeyEncryptionAlgorithm, ref Recipient.FKeyEncryptionAlgorithmParams, false);
        if (result != 0)
            return result;
        if (((Tag as TElASN1ConstrainedTag).GetField(3).IsConstrained) || ((Tag as
            TElASN1ConstrainedTag).GetField(3).TagId != Convert.ToByte(4)))
        {
            result = 7692;
            return result;
        }

        Recipient.FEncryptedKey = ((Tag as TElASN1ConstrainedTag).GetField(3) as TElASN1SimpleTag).Content;
        return 0;
    }

    /// <summary>
    /// Requires at least three fields: the content-type OID, stored raw; the content-encryption
    /// algorithm; and the encrypted content. The content is either a constructed [0] (160) of OCTET
    /// STRING chunks or a primitive [0] (128). Each chunk's DataSource is added as a content part
    /// in order, and a constructed [0] with no children gives no parts. Shape errors give 7688.
    /// </summary>
    protected internal int ProcessEncryptedContentInfo(TElASN1ConstrainedTag Tag, TElPKCS7EncryptedContent EncryptedContent)
    {
        TElASN1CustomTag Cont;
        int i;
        int result;
        if (!(Tag.IsConstrained && (Tag.TagId == 48))) {
            result = 7688;
            return result;
        }

        if (Tag.Count < 3) {
            result = 7688;
            return result;
        }

        if ((Tag.GetField(0).IsConstrained) || (Tag.GetField(0).TagId != Convert.ToByte(6)))
        {
            result = 7688;
            return result;
        }

        EncryptedContent.FContentType = (Tag.GetField(0) as TElASN1SimpleTag).Content;
        result = __Global.ProcessAlgorithmIdentifier(Tag.GetField(1), ref EncryptedContent.
            FContentEncryptionAlgorithm, ref EncryptedContent.FContentEncryptionAlgorithmParams, false);
        if (result != 0)
            return result;
        // Parts are cleared only after the algorithm parsed, so an algorithm failure leaves the
        // previous parts in place. Clearing before AddContentPart keeps parts of an earlier load
        // from preceding the new ones.
        EncryptedContent.ClearContentParts();
        Cont = Tag.GetField(2);
        if (((Cont.IsConstrained) && (Cont.TagId != Convert.ToByte(160))) || ((!Cont.IsConstrained) && (Cont.TagId != Convert.ToByte(128)))) {
            result = 7688;
            return result;
        }

        if (Cont.IsConstrained)
        {
            int _stop = (Cont as TElASN1ConstrainedTag).Count - 1;
            i = 0;
            if (i <= _stop)
            {
                _stop++;
                do
                {
                    if (((Cont as TElASN1ConstrainedTag).GetField(i).IsConstrained) || ((Cont as TElASN1ConstrainedTag).GetField(i).TagId != Convert.ToByte(4))) {
                        result = 7688;
                        return result;
                    }

                    EncryptedContent.AddContentPart(((Cont as TElASN1ConstrainedTag).GetField(i)
                        as TElASN1SimpleTag).DataSource);
                    i++;
                } while (i != _stop);
            }
        }
        else {
            EncryptedContent.AddContentPart((Cont as TElASN1SimpleTag).DataSource);
        }

        return 0;
    }

    /// <summary>
    /// Empties Storage by removing index 0 until none remain. For each child it writes the child's
    /// full encoding, header included, into certValue with the two-call sizing pattern. It loads
    /// that into one certificate object reused for every child and passes the object to AddChecked,
    /// then frees it at the end.
    /// </summary>
    protected internal void ProcessCertificates(TElASN1ConstrainedTag Tag, TElCustomCertStorage Storage)
    {
        int i;
        int size;
        TElX509Certificate cert;
        byte[] @certValue = null;
        object obj2 = null;
        while (true) {
            if (Storage.Count <= 0) {
                break;
            }

            Storage.Remove(0);
        }

        cert = new TElX509Certificate((Component)null);
        int _stop = Tag.Count - 1;
        i = 0;
        if (i <= _stop)
        {
            _stop++;
            do
            {
                size = 0;
                SBUtils.__Global.SetLength(ref certValue, size);
                Tag.GetField(i).SaveToBuffer(ref certValue, ref size);
                SBUtils.__Global.SetLength(ref certValue, size);
                Tag.GetField(i).SaveToBuffer(ref certValue, ref size);
                cert.LoadFromBufferChecked(certValue, 0, size);
                Storage.AddChecked(cert, true);
                i++;
            } while (i != _stop);
        }

        // FreeAndNil takes an object variable by reference, hence the copy through obj2 and the
        // cast back; cert ends null.
        obj2 = cert; SBUtils.__Global.FreeAndNil(ref obj2); cert = obj2 as TElX509Certificate;
    }

    /// <summary>
    /// Reads the CRLs of a [1] crls field into Storage (what the load does past its licence check);
    /// an entry that is no CRL is skipped.
    /// </summary>
    protected internal void ProcessCRLs(TElASN1ConstrainedTag Tag, SBCRLStorage.TElMemoryCRLStorage Storage)
    {
        int size;
        byte[] crlValue = null;
        SBCRL.TElCertificateRevocationList crl;
        for (int i = 0; i < Tag.Count; i++)
        {
            // Setting size to zero makes the first call report the needed length whatever crlValue
            // still holds from the last entry. The buffer is then resized and the second call
            // fills it.
            size = 0;
            Tag.GetField(i).SaveToBuffer(ref crlValue, ref size);
            SBUtils.__Global.SetLength(ref crlValue, size);
            Tag.GetField(i).SaveToBuffer(ref crlValue, ref size);
            // A new CRL object is made for every entry, unlike the single certificate object
            // ProcessCertificates reuses.
            crl = new SBCRL.TElCertificateRevocationList((Component)null);
            if (crl.LoadFromBufferChecked(crlValue, 0, size) == 0)
                Storage.AddChecked(crl);
        }
    }

    /// <summary>
    /// Accepts any constructed tag, since its tag id is not checked, unlike recipient infos. It
    /// returns 7697 for a primitive tag and 7700 for a null list. Each signer is added before it is
    /// parsed, and the loop stops at the first nonzero code. That leaves the failed signer last in
    /// the list and later entries unread. An empty set gives an empty list and 0.
    /// </summary>
    protected internal int ProcessSignerInfos(TElASN1CustomTag Tag, ArrayList SignerList)
    {
        int i;
        TElPKCS7Signer Signer;
        int result;
        if (!Tag.IsConstrained) {
            result = 7697;
            return result;
        }

        if (SignerList == null) {
            result = 7700;
            return result;
        }

        result = 0;
        SignerList.Clear();
        int _stop = (Tag as TElASN1ConstrainedTag).Count - 1;
        i = 0;
        if (i <= _stop)
        {
            _stop++;
            do
            {
                Signer = new TElPKCS7Signer();
                SignerList.Add(Signer);
                result = __Global.ProcessSignerInfo(((Tag as TElASN1ConstrainedTag).GetField(i)),
                    Signer);
                if (result != 0)
                    break;
                i++;
            } while (i != _stop);
        }
        return result;
    }

    /// <summary>
    /// Empties only FData. FMessage and the part objects are untouched, so Reset and the load
    /// methods clear FMessage separately.
    /// </summary>
    protected internal void Clear()
    {
        SBUtils.__Global.SetLength(ref FData, 0);
    }

    /// <summary>
    /// Appends a SEQUENCE under the [0] wrapper holding version, recipient infos and encrypted
    /// content info. The version is always written as 0, the only value ProcessEnvelopedData
    /// accepts.
    /// </summary>
    protected internal void SaveEnvelopedData(TElASN1ConstrainedTag Tag)
    {
        TElASN1ConstrainedTag c;
        TElASN1SimpleTag i;
        c = (Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag);
        c.TagId = 48;
        c.UndefSize = FUseUndefSize;
        i = (c.GetField(c.AddField(false)) as TElASN1SimpleTag);
        i.TagId = 2;
        i.Content = SBUtils.__Global.GetByteArrayFromByte(Convert.ToByte(0));
        SaveRecipientInfos((c.GetField(c.AddField(true)) as TElASN1ConstrainedTag), FEnvelopedData.FRecipientList);
        SaveEncryptedContentInfo((c.GetField(c.AddField(true)) as TElASN1ConstrainedTag), FEnvelopedData.FEncryptedContent);
    }

    /// <summary>
    /// Marks Tag as a SET and adds one SEQUENCE child per recipient, in list order.
    /// </summary>
    protected internal void SaveRecipientInfos(TElASN1ConstrainedTag Tag, ArrayList RecipientList)
    {
        int i;
        TElASN1ConstrainedTag c;
        Tag.TagId = 49;
        int _stop = RecipientList.Count - 1;
        i = 0;
        if (i <= _stop)
        {
            _stop++;
            do
            {
                c = (Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag);
                SaveRecipientInfo(c, RecipientList[i] as TElPKCS7Recipient);
                i++;
            } while (i != _stop);
        }
    }

    /// <summary>
    /// Writes the four fields ProcessRecipientInfo reads, in the same order: version 0, issuer and
    /// serial number, the key-encryption algorithm and a copy of the encrypted key. It passes 0 as
    /// the last argument, as every untagged identifier in this file does.
    /// </summary>
    protected internal void SaveRecipientInfo(TElASN1ConstrainedTag Tag, TElPKCS7Recipient Recipient)
    {
        TElASN1ConstrainedTag c;
        TElASN1SimpleTag i;
        Tag.TagId = 48;
        i = (Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag);
        i.TagId = 2;
        i.Content = SBUtils.__Global.GetByteArrayFromByte(Convert.ToByte(0));
        c = (Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag);
        __Global.SaveIssuerAndSerialNumber(c, Recipient.FIssuer);
        c = (Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag);
        __Global.SaveAlgorithmIdentifier(c, Recipient.FKeyEncryptionAlgorithm, Recipient.FKeyEncryptionAlgorithmParams, 0);
        i = (Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag);
        i.TagId = 4;
        i.Content = SBUtils.__Global.CloneBuffer(Recipient.FEncryptedKey);
    }

    /// <summary>
    /// Writes a copy of the content-type OID and the algorithm SEQUENCE, then the encrypted bytes
    /// in one of two forms. By default that is a constructed [0] holding one OCTET STRING; with
    /// FUseImplicitContentEncoding it is a primitive [0] (128). Either way a single tag carries all
    /// the data, taken from DataSource when one is set and otherwise copied from EncryptedContent.
    /// ProcessEncryptedContentInfo reads both forms.
    /// </summary>
    protected internal void SaveEncryptedContentInfo(TElASN1ConstrainedTag Tag, TElPKCS7EncryptedContent EncryptedContent)
    {
        TElASN1SimpleTag tag;
        TElASN1ConstrainedTag tag2;
        Tag.TagId = 48;
        Tag.UndefSize = FUseUndefSize;
        tag = (Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag);
        tag.TagId = 6;
        tag.Content = SBUtils.__Global.CloneBuffer(EncryptedContent.FContentType);
        tag2 = (Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag);
        tag2.TagId = 48;
        __Global.SaveAlgorithmIdentifier(tag2, EncryptedContent.FContentEncryptionAlgorithm,
            EncryptedContent.FContentEncryptionAlgorithmParams, 0);
        if (!EncryptedContent.FUseImplicitContentEncoding) {
            tag2 = (Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag);
            tag2.TagId = 160;
            tag2.UndefSize = FUseUndefSize;
            tag = (tag2.GetField(tag2.AddField(false)) as TElASN1SimpleTag);
            tag.TagId = 4;
        } else {
            tag = (Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag);
            tag.TagId = 128;
        }

        if (EncryptedContent.DataSource == null)
            tag.Content = SBUtils.__Global.CloneBuffer(EncryptedContent.EncryptedContent);
        else
            EncryptedContent.DataSource.Clone(tag.DataSource);
    }

    /// <summary>
    /// Builds the SEQUENCE inside the [0] wrapper: version, the de-duplicated digest algorithm SET,
    /// encapsulated content, [0] certificates when any exist, [1] CRLs when any exist, and the
    /// signer SET. This is the order ProcessSignedData walks.
    /// </summary>
    protected internal void SaveSignedData(TElASN1ConstrainedTag Tag)
    {
        TElASN1SimpleTag tag;
        TElASN1ConstrainedTag tag2;
        TElASN1ConstrainedTag content;
        int i;
        bool matched;
        byte[] buffer = null;
        int j;
        Tag = (Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag);
        Tag.TagId = 48;
        Tag.UndefSize = FUseUndefSize;
        tag = (Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag);
        tag.TagId = 2;
        tag.Content = SBUtils.__Global.GetByteArrayFromByte((byte)FSignedData.Version);
        tag2 = (Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag);
        tag2.TagId = 49;
        // Digest algorithm OIDs are collected once each by byte comparison, in first-seen order.
        // Signers using A, B and A give the set [A, B], and no signers give an empty SET.
        ArrayList DigestAlgorithms = new ArrayList();
        int _stop = FSignedData.SignerCount - 1;
        i = 0;
        int _stop1, _stop2;
        if (i <= _stop)
        {
            _stop++;
            do
            {
                matched = false;
                _stop1 = DigestAlgorithms.Count - 1;
                j = 0;
                if (j <= _stop1)
                {
                    _stop1++;
                    do
                    {
                        if (SBUtils.__Global.CompareMem(DigestAlgorithms[j] as byte[], FSignedData[i].FDigestAlgorithm))
                        {
                            matched = true;
                            break;
                        }
                        j++;
                    } while (j != _stop1);
                }
                if (!matched) {
                    DigestAlgorithms.Add(FSignedData[i].FDigestAlgorithm);
                }
                i++;
            } while (i != _stop);
        }
        _stop2 = DigestAlgorithms.Count - 1;
        i = 0;
        if (i <= _stop2)
        {
            _stop2++;
            do
            {
                content = (tag2.GetField(tag2.AddField(true)) as TElASN1ConstrainedTag);
                SBUtils.__Global.SetLength(ref buffer, 0);
                // Each identifier is written with an empty parameter buffer;
                // SaveSignedAndEnvelopedData passes null instead.
                __Global.SaveAlgorithmIdentifier(content, (DigestAlgorithms[i] as byte[]), buffer, 0);
                i++;
            } while (i != _stop2);
        }
        content = (Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag);
        content.TagId = 48;
        tag = (content.GetField(content.AddField(false)) as TElASN1SimpleTag);
        tag.TagId = 6;
        // A null or empty content type falls back to the data OID.
        if ((FSignedData.FContentType != null) && (FSignedData.FContentType.Length > 0))
            tag.Content = SBUtils.__Global.CloneBuffer(FSignedData.FContentType);
        else
            tag.Content = (byte[])__Global.SB_OID_PKCS7_DATA;
        // When there is content, UseImplicitContent puts the bytes directly in a primitive tag
        // numbered 160; otherwise a constructed [0] wraps an OCTET STRING. With an empty
        // DataSource no content field is written, so the sequence holds only the OID and gets
        // UndefSize.
        if (FSignedData.DataSource.Size > 0) {
            if (FUseImplicitContent) {
                tag = (content.GetField(content.AddField(false)) as TElASN1SimpleTag);
                tag.TagId = 160;
                FSignedData.DataSource.Clone(tag.DataSource);
            } else {
                tag2 = (content.GetField(content.AddField(true)) as TElASN1ConstrainedTag);
                tag2.TagId = 160;
                tag = (tag2.GetField(tag2.AddField(false)) as TElASN1SimpleTag);
                tag.TagId = 4;
                FSignedData.DataSource.Clone(tag.DataSource);
            }
        } else {
            content.UndefSize = FUseUndefSize;
        }

        if (FSignedData.FCertStorage.Count > 0)
        {
            tag2 = (Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag);
            SaveCertificates(FSignedData.FCertStorage, tag2);
            // The tag id is set after SaveCertificates has filled the children, and 160 is the
            // value written out.
            tag2.TagId = 160;
        }
        if (FSignedData.FCRLs.Count > 0)
        {
            tag2 = (Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag);
            SaveCRLs(FSignedData.FCRLs, tag2);
            tag2.TagId = 161;
        }
        tag2 = (Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag);
        SaveSignerInfos(tag2, FSignedData.FSignerList);
    }

    /// <summary>
    /// Makes each certificate a simple tag with WriteHeader off, whose content is a copy of the
    /// certificate's whole binary encoding, so those bytes are emitted as they are.
    /// ProcessCertificates reads them back by saving each child's full encoding.
    /// </summary>
    protected internal void SaveCertificates(TElCustomCertStorage Storage, TElASN1ConstrainedTag Tag)
    {
        int i;
        TElASN1SimpleTag tag;
        byte[] value = null;
        int _stop = Storage.Count - 1;
        i = 0;
        if (i <= _stop)
        {
            _stop++;
            do
            {
                tag = (Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag);
                tag.WriteHeader = false;
                SBUtils.__Global.SetLength(ref value, Storage[i].CertificateSize);
                // The copy length is value.Length, which SetLength just made equal to
                // CertificateSize.
                SBUtils.__Global.Move((Storage[i].CertificateBinary as Array), 0, (value as Array), 0, value == null ? 0 : value.Length);
                tag.Content = value;
                i++;
            } while (i != _stop);
        }
    }

    /// <summary>
    /// Writes each CRL of Storage as its complete encoding, as SaveCertificates writes certificates.
    /// </summary>
    protected internal void SaveCRLs(SBCRLStorage.TElMemoryCRLStorage Storage, TElASN1ConstrainedTag Tag)
    {
        TElASN1SimpleTag tag;
        byte[] value;
        for (int i = 0; i < Storage.Count; i++)
        {
            tag = (Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag);
            tag.WriteHeader = false;
            Storage[i].SaveToBuffer(out value);
            tag.Content = value;
        }
    }

    /// <summary>
    /// Marks Tag as a SET and adds one SEQUENCE per signer, in list order, filled by
    /// SaveSignerInfo.
    /// </summary>
    protected internal void SaveSignerInfos(TElASN1ConstrainedTag Tag, ArrayList SignerList)
    {
        int i;
        Tag.TagId = 49;
        int _stop = SignerList.Count - 1;
        i = 0;
        if (i <= _stop)
        {
            _stop++;
            do
            {
                __Global.SaveSignerInfo((Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag),
                    SignerList[i] as TElPKCS7Signer);
                i++;
            } while (i != _stop);
        }
    }

    /// <summary>
    /// Writes the four fields ProcessDigestData requires: version from FVersion, the digest
    /// algorithm, an encapsulated ContentInfo always typed as data with a [0]-wrapped OCTET STRING
    /// copy of FContent, and the digest as an OCTET STRING. The inner [0] wrapper does not get
    /// UndefSize.
    /// </summary>
    protected internal void SaveDigestedData(TElASN1ConstrainedTag Tag)
    {
        TElASN1SimpleTag tag;
        TElASN1ConstrainedTag c;
        Tag = (Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag);
        Tag.TagId = 48;
        Tag.UndefSize = FUseUndefSize;
        tag = (Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag);
        tag.TagId = 2;
        tag.Content = SBUtils.__Global.GetByteArrayFromByte((byte)FDigestedData.FVersion);
        c = (Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag);
        __Global.SaveAlgorithmIdentifier(c, FDigestedData.FDigestAlgorithm, FDigestedData.FDigestAlgorithmParams, 0);
        c = (Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag);
        c.TagId = 48;
        tag = (c.GetField(c.AddField(false)) as TElASN1SimpleTag);
        tag.TagId = 6;
        tag.Content = (byte[])__Global.SB_OID_PKCS7_DATA;
        c = (c.GetField(c.AddField(true)) as TElASN1ConstrainedTag);
        c.TagId = 160;
        tag = (c.GetField(c.AddField(false)) as TElASN1SimpleTag);
        tag.TagId = 4;
        tag.Content = SBUtils.__Global.CloneBuffer(FDigestedData.FContent);
        tag = (Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag);
        tag.TagId = 4;
        tag.Content = SBUtils.__Global.CloneBuffer(FDigestedData.FDigest);
    }

    /// <summary>
    /// Writes the two fields ProcessEncryptedData reads: version from FVersion and the encrypted
    /// content info.
    /// </summary>
    protected internal void SaveEncryptedData(TElASN1ConstrainedTag Tag)
    {
        TElASN1SimpleTag tag;
        Tag = (Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag);
        Tag.TagId = 48;
        Tag.UndefSize = FUseUndefSize;
        tag = (Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag);
        tag.TagId = 2;
        tag.Content = SBUtils.__Global.GetByteArrayFromByte((byte)FEncryptedData.FVersion);
        SaveEncryptedContentInfo((Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag),
            FEncryptedData.FEncryptedContent);
    }

    /// <summary>
    /// Writes version, recipient SET, digest algorithm SET, encrypted content info, optional [0]
    /// certificates, optional [1] CRLs and the signer SET. The digest set is de-duplicated as in
    /// SaveSignedData but written with null parameters, and it sits at index 2, the field
    /// ProcessSignedEnvelopedData does not read.
    /// </summary>
    protected internal void SaveSignedAndEnvelopedData(TElASN1ConstrainedTag Tag)
    {
        TElASN1SimpleTag tag2;
        TElASN1ConstrainedTag tag3;
        int i;
        bool matched;
        int j;
        TElASN1ConstrainedTag tag;
        Tag = (Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag);
        Tag.TagId = 48;
        Tag.UndefSize = FUseUndefSize;
        tag2 = (Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag);
        tag2.TagId = 2;
        tag2.Content = SBUtils.__Global.GetByteArrayFromByte((byte)FSignedAndEnvelopedData.FVersion);
        tag3 = (Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag);
        SaveRecipientInfos(tag3, FSignedAndEnvelopedData.FRecipientList);
        tag3 = (Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag);
        tag3.TagId = 49;
        ArrayList DigestAlgorithms = new ArrayList();
        int _stop = FSignedAndEnvelopedData.SignerCount - 1;
        i = 0;
        int _stop1, _stop2;
        if (i <= _stop)
        {
            _stop++;
            do
            {
                matched = false;
                _stop1 = DigestAlgorithms.Count - 1;
                j = 0;
                if (j <= _stop1)
                {
                    _stop1++;
                    do
                    {
                        if (SBUtils.__Global.CompareMem(DigestAlgorithms[j] as byte[], FSignedAndEnvelopedData.get_Signers(i).FDigestAlgorithm))
                        {
                            matched = true;
                            break;
                        }
                        j++;
                    } while (j != _stop1);
                }
                if (!matched) {
                    DigestAlgorithms.Add(FSignedAndEnvelopedData.get_Signers(i).FDigestAlgorithm);
                }
                i++;
            } while (i != _stop);
        }
        _stop2 = DigestAlgorithms.Count - 1;
        i = 0;
        if (i <= _stop2)
        {
            _stop2++;
            do
            {
                tag = (tag3.GetField(tag3.AddField(true)) as TElASN1ConstrainedTag);
                __Global.SaveAlgorithmIdentifier(tag, (DigestAlgorithms[i] as byte[]), null, 0);
                i++;
            } while (i != _stop2);
        }
        tag3 = (Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag);
        SaveEncryptedContentInfo(tag3, FSignedAndEnvelopedData.FEncryptedContent);
        if (FSignedAndEnvelopedData.FCertStorage.Count > 0)
        {
            tag3 = (Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag);
            tag3.TagId = 160;
            SaveCertificates(FSignedAndEnvelopedData.FCertStorage, tag3);
        }
        if (FSignedAndEnvelopedData.FCRLs.Count > 0)
        {
            tag3 = (Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag);
            SaveCRLs(FSignedAndEnvelopedData.FCRLs, tag3);
            tag3.TagId = 161;
        }
        tag3 = (Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag);
        SaveSignerInfos(tag3, FSignedAndEnvelopedData.FSignerList);
    }

    /// <summary>
    /// Writes version, recipients and the MAC algorithm, then the [1] digest algorithm only when
    /// there are authenticated attributes. Then come the content info, [2] attributes when present,
    /// the MAC OCTET STRING and [3] unauthenticated attributes when present, the order
    /// ProcessAuthenticatedData walks. No [0] field is written.
    /// </summary>
    protected internal void SaveAuthenticatedData(TElASN1ConstrainedTag Tag)
    {
        TElASN1SimpleTag tag;
        TElASN1ConstrainedTag tag2;
        int i;
        Tag = (Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag);
        Tag.TagId = 48;
        Tag.UndefSize = FUseUndefSize;
        tag = (Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag);
        tag.TagId = 2;
        tag.Content = SBUtils.__Global.GetByteArrayFromByte((byte)FAuthenticatedData.FVersion);
        tag2 = (Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag);
        SaveRecipientInfos(tag2, FAuthenticatedData.FRecipientList);
        tag2 = (Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag);
        __Global.SaveAlgorithmIdentifier(tag2, FAuthenticatedData.FMacAlgorithm, null, 0);
        if (FAuthenticatedData.FAuthenticatedAttributes.Count > 0)
        {
            tag2 = (Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag);
            // The value 161 passed last makes the identifier's tag [1].
            __Global.SaveAlgorithmIdentifier(tag2, FAuthenticatedData.FDigestAlgorithm, null,
                161);
        }
        tag2 = (Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag);
        tag2.TagId = 48;
        tag = (tag2.GetField(tag2.AddField(false)) as TElASN1SimpleTag);
        tag.TagId = 6;
        tag.Content = FAuthenticatedData.FContentType;
        tag2 = (tag2.GetField(tag2.AddField(true)) as TElASN1ConstrainedTag);
        tag2.TagId = 160;
        // With zero or one part, a single OCTET STRING is cloned from DataSource. With more parts,
        // a constructed OCTET STRING (tag 36, universal 4 with the constructed bit) gets one
        // primitive OCTET STRING per part, in order; three parts give three children.
        if (FAuthenticatedData.ContentPartCount <= 1)
        {
            tag = (tag2.GetField(tag2.AddField(false)) as TElASN1SimpleTag);
            tag.TagId = 4;
            FAuthenticatedData.DataSource.Clone(tag.DataSource);
        }
        else
        {
            TElASN1ConstrainedTag tag3 = (tag2.GetField(tag2.AddField(true)) as
                TElASN1ConstrainedTag);
            tag3.TagId = 36;
            int _stop = FAuthenticatedData.ContentPartCount - 1;
            i = 0;
            if (i <= _stop)
            {
                _stop++;
                do
                {
                    tag = (tag3.GetField(tag3.AddField(false)) as TElASN1SimpleTag);
                    tag.TagId = 4;
                    FAuthenticatedData.get_ContentParts(i).Clone(tag.DataSource);
                    i++;
                } while (i != _stop);
            }
        }
        if (FAuthenticatedData.FAuthenticatedAttributes.Count > 0)
        {
            tag2 = (Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag);
            // Attributes are saved as a SET (49), then the tag is replaced by [2] (162). The
            // unauthenticated set below gets [3] (163) the same way.
            SBPKCS7Utils.__Global.SaveAttributes(tag2, FAuthenticatedData.FAuthenticatedAttributes, 49);
            tag2.TagId = 162;
        }
        tag = (Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag);
        tag.TagId = 4;
        tag.Content = FAuthenticatedData.FMac;
        if (FAuthenticatedData.FUnauthenticatedAttributes.Count > 0)
        {
            tag2 = (Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag);
            SBPKCS7Utils.__Global.SaveAttributes(tag2, FAuthenticatedData.FUnauthenticatedAttributes, 49);
            tag2.TagId = 163;
        }
    }

    /// <summary>
    /// Clears FMessage and builds SEQUENCE { OID, [0] content } for FContentType, replacing any
    /// loaded tree. ctData and ctCustom both write a copy of FData as an OCTET STRING, and ctCustom
    /// takes its OID from FCustomContentType.
    /// </summary>
    protected internal void SaveMessage()
    {
        TElASN1SimpleTag tag;
        TElASN1ConstrainedTag content;
        FMessage.Clear();
        FMessage.TagId = 48;
        FMessage.UndefSize = FUseUndefSize;
        tag = (FMessage.GetField(FMessage.AddField(false)) as TElASN1SimpleTag);
        tag.TagId = 6;
        content = (FMessage.GetField(FMessage.AddField(true)) as TElASN1ConstrainedTag);
        content.TagId = 160;
        content.UndefSize = FUseUndefSize;
        // The OID tag is added before the type is examined, and each branch fills in its content.
        if (FContentType == TSBPKCS7ContentType.ctEnvelopedData)
        {
            (tag as TElASN1SimpleTag).Content = (byte[])__Global.SB_OID_PKCS7_ENVELOPED_DATA;
            SaveEnvelopedData(content);
        }
        else if (FContentType == TSBPKCS7ContentType.ctSignedData)
        {
            (tag as TElASN1SimpleTag).Content = (byte[])__Global.SB_OID_PKCS7_SIGNED_DATA;
            SaveSignedData(content);
        }
        else if (FContentType == TSBPKCS7ContentType.ctDigestedData)
        {
            (tag as TElASN1SimpleTag).Content = (byte[])__Global.SB_OID_PKCS7_DIGESTED_DATA;
            SaveDigestedData(content);
        }
        else if (FContentType == TSBPKCS7ContentType.ctEncryptedData)
        {
            (tag as TElASN1SimpleTag).Content = (byte[])__Global.SB_OID_PKCS7_ENCRYPTED_DATA;
            SaveEncryptedData(content);
        }
        else if (FContentType == TSBPKCS7ContentType.ctData)
        {
            (tag as TElASN1SimpleTag).Content = (byte[])__Global.SB_OID_PKCS7_DATA;
            tag = (content.GetField(content.AddField(false)) as TElASN1SimpleTag);
            tag.TagId = 4;
            tag.Content = SBUtils.__Global.CloneBuffer(FData);
        }
        else if (FContentType == TSBPKCS7ContentType.ctSignedAndEnvelopedData)
        {
            (tag as TElASN1SimpleTag).Content = (byte[])__Global.SB_OID_PKCS7_SIGNED_AND_ENVELOPED_DATA;
            SaveSignedAndEnvelopedData(content);
        }
        else if (FContentType == TSBPKCS7ContentType.ctAuthenticatedData)
        {
            (tag as TElASN1SimpleTag).Content = (byte[])__Global.SB_OID_PKCS7_AUTHENTICATED_DATA;
            SaveAuthenticatedData(content);
        }
        else if (FContentType == TSBPKCS7ContentType.ctCustom)
        {
            (tag as TElASN1SimpleTag).Content = SBUtils.__Global.CloneBuffer(FCustomContentType);
            tag = (content.GetField(content.AddField(false)) as TElASN1SimpleTag);
            tag.TagId = 4;
            tag.Content = SBUtils.__Global.CloneBuffer(FData);
        }
    }

    /// <summary>
    /// Creates all part objects up front, with defaults of explicit [0] content, indefinite lengths
    /// and an outer ContentInfo expected on load.
    /// </summary>
    public TElPKCS7Message()
    {
        FMessage = new TElASN1ConstrainedTag();
        FEnvelopedData = new TElPKCS7EnvelopedData();
        FSignedData = new TElPKCS7SignedData();
        // Only SignedData is given a back reference to this message.
        FSignedData.FOwner = this;
        FDigestedData = new TElPKCS7DigestedData();
        FEncryptedData = new TElPKCS7EncryptedData();
        FSignedAndEnvelopedData = new TElPKCS7SignedAndEnvelopedData();
        FAuthenticatedData = new TElPKCS7AuthenticatedData();
        FUseImplicitContent = false;
        FUseUndefSize = true;
        FNoOuterContentInfo = false;
        FDisposed = false;
    }

    /// <summary>
    /// Frees FMessage and the six part objects with FreeAndNil, leaving each field null, so other
    /// members called afterwards reach null fields. A second call does nothing.
    /// </summary>
    public virtual void Dispose()
    {
        if (!FDisposed) {
            object obj2 = FMessage;
            SBUtils.__Global.FreeAndNil(ref obj2);
            FMessage = obj2 as TElASN1ConstrainedTag;
            obj2 = FEnvelopedData;
            SBUtils.__Global.FreeAndNil(ref obj2);
            FEnvelopedData = obj2 as TElPKCS7EnvelopedData;
            obj2 = FSignedData;
            SBUtils.__Global.FreeAndNil(ref obj2);
            FSignedData = obj2 as TElPKCS7SignedData;
            obj2 = FDigestedData;
            SBUtils.__Global.FreeAndNil(ref obj2);
            FDigestedData = obj2 as TElPKCS7DigestedData;
            obj2 = FEncryptedData;
            SBUtils.__Global.FreeAndNil(ref obj2);
            FEncryptedData = obj2 as TElPKCS7EncryptedData;
            obj2 = FSignedAndEnvelopedData;
            SBUtils.__Global.FreeAndNil(ref obj2);
            FSignedAndEnvelopedData = obj2 as TElPKCS7SignedAndEnvelopedData;
            obj2 = FAuthenticatedData;
            SBUtils.__Global.FreeAndNil(ref obj2);
            FAuthenticatedData = obj2 as TElPKCS7AuthenticatedData;
            FDisposed = true;
        }
    }

    /// <summary>
    /// Empties FData and the tree; the part objects, ContentType and the flags keep their values.
    /// </summary>
    public void Reset()
    {
        Clear();
        FMessage.Clear();
    }

    /// <summary>
    /// Returns 0 on success, 7681 when LoadFromBufferSingle returns -1, and otherwise the code from
    /// ProcessMessage.
    /// </summary>
    public int LoadFromBuffer(byte[] Buffer)
    {
        SBUtils.__Global.CheckLicenseKey();
        return LoadFromBufferChecked(Buffer);
    }

    /// <summary>What LoadFromBuffer does once the licence is checked.</summary>
    internal int LoadFromBufferChecked(byte[] Buffer)
    {
        // The tree and FData are cleared before parsing, and the tree again on failure, so a
        // failed parse leaves no partial tree. Part objects are not cleared here; each Process*
        // method clears the lists it fills.
        FMessage.Clear();
        Clear();
        if (FMessage.LoadFromBufferSingle(Buffer) == -1) {
            int result = 7681;
            FMessage.Clear();
            return result;
        }

        return ProcessMessage();
    }

    /// <summary>
    /// SaveMessage rebuilds the tree from the part objects on every call, so calling twice to size
    /// a buffer builds it twice. The return value is FMessage.SaveToBuffer's.
    /// </summary>
    public bool SaveToBuffer(ref byte[] Buffer, ref int Size)
    {
        SaveMessage();
        return FMessage.SaveToBuffer(ref Buffer, ref Size);
    }

    /// <summary>
    /// Count goes unchanged to LoadFromStreamSingle; a false result gives 7681, and otherwise
    /// ProcessMessage's code is returned.
    /// </summary>
    public int LoadFromStream(Stream Stream, [DefaultParameterValue(0)]int Count)
    {
        SBUtils.__Global.CheckLicenseKey();
        return LoadFromStreamChecked(Stream, Count);
    }

    /// <summary>What LoadFromStream does once the licence is checked.</summary>
    internal int LoadFromStreamChecked(Stream Stream, int Count)
    {
        FMessage.Clear();
        Clear();
        // This limit is set on FMessage before the stream parse; the buffer path does not set it.
        FMessage.MaxSimpleTagLength = 8192;
        if (!FMessage.LoadFromStreamSingle(Stream, Count)) {
            int result = 7681;
            FMessage.Clear();
            return result;
        }

        return ProcessMessage();
    }

    public void SaveToStream(Stream Stream)
    {
        SaveMessage();
        FMessage.SaveToStream(Stream);
    }

    /// <summary>
    /// Chooses the writer SaveMessage uses. When NoOuterContentInfo is set, it is also the type
    /// ProcessMessage assumes on load.
    /// </summary>
    public TSBPKCS7ContentType ContentType
    {
        get { return FContentType; }
        set { FContentType = value; }
    }

    /// <summary>The content type OID of a ctCustom message, whose content is kept as Data.</summary>
    public byte[] CustomContentType
    {
        get { return FCustomContentType; }
        set { FCustomContentType = value; }
    }

    /// <summary>
    /// Gets and sets the array reference itself, so later changes to that array show through. After
    /// a load it holds what ProcessData stored.
    /// </summary>
    public byte[] Data
    {
        get { return FData; }
        set { FData = value; }
    }

    public TElPKCS7EnvelopedData EnvelopedData
    {
        get { return FEnvelopedData; }
    }

    public TElPKCS7SignedData SignedData
    {
        get { return FSignedData; }
    }

    public TElPKCS7DigestedData DigestedData
    {
        get { return FDigestedData; }
    }

    public TElPKCS7EncryptedData EncryptedData
    {
        get { return FEncryptedData; }
    }

    public TElPKCS7SignedAndEnvelopedData SignedAndEnvelopedData
    {
        get { return FSignedAndEnvelopedData; }
    }

    public TElPKCS7AuthenticatedData AuthenticatedData
    {
        get { return FAuthenticatedData; }
    }

    public bool UseImplicitContent
    {
        get { return FUseImplicitContent; }
        set { FUseImplicitContent = value; }
    }

    public bool UseUndefSize
    {
        get { return FUseUndefSize; }
        set { FUseUndefSize = value; }
    }

    /// <summary>
    /// Must be set before LoadFromBuffer or LoadFromStream to take effect, together with
    /// ContentType.
    /// </summary>
    public bool NoOuterContentInfo
    {
        get { return FNoOuterContentInfo; }
        set { FNoOuterContentInfo = value; }
    }
}
}
