/*
 * Turns a TElCertificateExtensions object into DER bytes for an X.509 extensions block.
 * WriteExtensions tests bits of the Included mask and calls one writer per selected extension. It
 * then appends the caller-defined extensions and wraps everything in a SEQUENCE, with an optional
 * 0xA3-plus-length prefix. Each writer reads the shared FCertificateExtensions object, builds the
 * extension value, and passes an OID, a criticality flag and that value to WriteExtension. Many
 * writers change an element's tag by overwriting its first encoded byte. Writers that serialize
 * ASN.1 tag trees run SaveToBuffer twice, sizing the buffer between the calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;

using SBUtils;
using SBConstants;
using SBASN1Tree;
using SBStringList;

namespace SBX509Ext
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public partial class TElExtensionWriter
    {
        /// <summary>
        /// Extensions object that every writer reads. It is set once by the constructor and exposed
        /// read-only through Extensions.
        /// </summary>
        private TElCertificateExtensions FCertificateExtensions;
        /// <summary>
        /// When true, WriteExtensions puts a 0xA3 byte and a length in front of the outer SEQUENCE.
        /// The constructor sets it, and UseA3Prefix can change it before a later WriteExtensions
        /// call.
        /// </summary>
        private bool FUseA3Prefix;

        // OIDs written by this class (RFC 5280 and the Netscape certificate extensions)
        static readonly byte[] OIDNetscapeCertType = { 0x60, 0x86, 0x48, 0x01, 0x86, 0xF8, 0x42, 0x01, 0x01 };
        static readonly byte[] OIDNetscapeBaseURL = { 0x60, 0x86, 0x48, 0x01, 0x86, 0xF8, 0x42, 0x01, 0x02 };
        static readonly byte[] OIDNetscapeRevokeURL = { 0x60, 0x86, 0x48, 0x01, 0x86, 0xF8, 0x42, 0x01, 0x03 };
        static readonly byte[] OIDNetscapeCARevokeURL = { 0x60, 0x86, 0x48, 0x01, 0x86, 0xF8, 0x42, 0x01, 0x04 };
        static readonly byte[] OIDNetscapeRenewalURL = { 0x60, 0x86, 0x48, 0x01, 0x86, 0xF8, 0x42, 0x01, 0x07 };
        static readonly byte[] OIDNetscapeCAPolicy = { 0x60, 0x86, 0x48, 0x01, 0x86, 0xF8, 0x42, 0x01, 0x08 };
        static readonly byte[] OIDNetscapeServerName = { 0x60, 0x86, 0x48, 0x01, 0x86, 0xF8, 0x42, 0x01, 0x0C };
        static readonly byte[] OIDNetscapeComment = { 0x60, 0x86, 0x48, 0x01, 0x86, 0xF8, 0x42, 0x01, 0x0D };
        /// <summary>
        /// Purposes that WriteExtensionExtendedKeyUsage writes for the matching ExtendedKeyUsage
        /// flags, ahead of any custom usages.
        /// </summary>
        static readonly byte[] OIDServerAuth = { 0x2B, 0x06, 0x01, 0x05, 0x05, 0x07, 0x03, 0x01 };
        static readonly byte[] OIDClientAuth = { 0x2B, 0x06, 0x01, 0x05, 0x05, 0x07, 0x03, 0x02 };
        static readonly byte[] OIDCodeSigning = { 0x2B, 0x06, 0x01, 0x05, 0x05, 0x07, 0x03, 0x03 };
        static readonly byte[] OIDEmailProtection = { 0x2B, 0x06, 0x01, 0x05, 0x05, 0x07, 0x03, 0x04 };
        static readonly byte[] OIDTimeStampingProtection = { 0x2B, 0x06, 0x01, 0x05, 0x05, 0x07, 0x03, 0x08 };
        static readonly byte[] OIDOCSPSigningProtection = { 0x2B, 0x06, 0x01, 0x05, 0x05, 0x07, 0x03, 0x09 };
        /// <summary>
        /// Passed straight to WriteExtension as the extension OID by
        /// WriteExtensionAuthorityInformationAccess, instead of an inline byte array.
        /// </summary>
        static readonly byte[] OIDAuthorityInformationAccess = { 0x2B, 0x06, 0x01, 0x05, 0x05, 0x07, 0x01, 0x01 };
        /// <summary>
        /// Qualifier identifiers used by WritePolicyInformation: the first for the CPS URI
        /// qualifier, the next for the user notice qualifier.
        /// </summary>
        static readonly byte[] OIDCPS = { 0x2B, 0x06, 0x01, 0x05, 0x05, 0x07, 0x02, 0x01 };
        static readonly byte[] OIDUserNotice = { 0x2B, 0x06, 0x01, 0x05, 0x05, 0x07, 0x02, 0x02 };

        /// <summary>
        /// CertExtensions only sets the initial value of FUseA3Prefix. Exts is stored as given and
        /// read on each write call.
        /// </summary>
        public TElExtensionWriter(TElCertificateExtensions Exts, [System.Runtime.InteropServices.DefaultParameterValue(true)] bool CertExtensions) 
        {

            FCertificateExtensions = Exts;
            FUseA3Prefix = CertExtensions;
        }


        /// <summary>
        /// Builds the complete extensions encoding. Output order follows the order of the checks
        /// below, not the numeric order of the mask bits: 256 (basic constraints) is written third,
        /// after bits 1 and 2. Returns the SEQUENCE, or the 0xA3-prefixed form when FUseA3Prefix is
        /// set.
        /// </summary>
        public byte[] WriteExtensions() 
        {
            byte[] result = null;
            // Collects one encoded extension per selected bit. WriteSequence concatenates them in
            // the order they were added.
            ArrayList OIDs = new ArrayList();
            try
            {


                // Each test needs the exact bit set in Included. For example, Included = 259 (1 +
                // 2 + 256) writes authority key id, subject key id and basic constraints, in that
                // order.
                if ((1 & FCertificateExtensions.Included) == 1)
                    OIDs.Add(WriteExtensionAuthorityKeyIdentifier());

                if ((2 & FCertificateExtensions.Included) == 2)
                    OIDs.Add(WriteExtensionSubjectKeyIdentifier());

                if ((256 & FCertificateExtensions.Included) == 256)
                    OIDs.Add(WriteExtensionBasicConstraints());

                if ((4 & FCertificateExtensions.Included) == 4)
                    OIDs.Add(WriteExtensionKeyUsage());

                if ((8 & FCertificateExtensions.Included) == 8)
                    OIDs.Add(WriteExtensionPrivateKeyUsagePeriod());

                if ((16 & FCertificateExtensions.Included) == 16)
                    OIDs.Add(WriteExtensionCertificatePolicies());

                if ((32 & FCertificateExtensions.Included) == 32)
                    OIDs.Add(WriteExtensionPolicyMappings());

                if ((64 & FCertificateExtensions.Included) == 64)
                    OIDs.Add(WriteExtensionSubjectAltName());

                if ((128 & FCertificateExtensions.Included) == 128)
                    OIDs.Add(WriteExtensionIssuerAltName());

                if ((512 & FCertificateExtensions.Included) == 512)
                    OIDs.Add(WriteExtensionNameConstraints());

                if ((1024 & FCertificateExtensions.Included) == 1024)
                    OIDs.Add(WriteExtensionPolicyConstraints());

                if ((2048 & FCertificateExtensions.Included) == 2048)
                    OIDs.Add(WriteExtensionExtendedKeyUsage());

                if ((4096 & FCertificateExtensions.Included) == 4096)
                    OIDs.Add(WriteExtensionCRLDistributionPoints());

                if ((8192 & FCertificateExtensions.Included) == 8192)
                    OIDs.Add(WriteExtensionAuthorityInformationAccess());

                if ((FCertificateExtensions.Included & 16384) == 16384)
                    OIDs.Add(WriteExtensionNetscapeCertType());

                // The Netscape string extensions share one writer. Each passes its own OID and the
                // UTF-8 bytes of the matching Content, and each is written as non-critical.
                if ((FCertificateExtensions.Included & 32768) == 32768)
                    OIDs.Add(WriteExtensionNetscapeString(OIDNetscapeBaseURL, SBStrUtils.__Global.StrToUTF8(FCertificateExtensions.NetscapeBaseURL.Content)));

                if ((FCertificateExtensions.Included & 65536) == 65536)
                    OIDs.Add(WriteExtensionNetscapeString(OIDNetscapeRevokeURL, SBStrUtils.__Global.StrToUTF8(FCertificateExtensions.NetscapeRevokeURL.Content)));

                if ((FCertificateExtensions.Included & 131072) == 131072)
                    OIDs.Add(WriteExtensionNetscapeString(OIDNetscapeCARevokeURL, SBStrUtils.__Global.StrToUTF8(FCertificateExtensions.NetscapeCARevokeURL.Content)));

                if ((FCertificateExtensions.Included & 262144) == 262144)
                    OIDs.Add(WriteExtensionNetscapeString(OIDNetscapeRenewalURL, SBStrUtils.__Global.StrToUTF8(FCertificateExtensions.NetscapeRenewalURL.Content)));

                if ((FCertificateExtensions.Included & 524288) == 524288)
                    OIDs.Add(WriteExtensionNetscapeString(OIDNetscapeCAPolicy, SBStrUtils.__Global.StrToUTF8(FCertificateExtensions.NetscapeCAPolicy.Content)));

                if ((FCertificateExtensions.Included & 1048576) == 1048576)
                    OIDs.Add(WriteExtensionNetscapeString(OIDNetscapeServerName, SBStrUtils.__Global.StrToUTF8(FCertificateExtensions.NetscapeServerName.Content)));

                if ((FCertificateExtensions.Included & 2097152) == 2097152)
                    OIDs.Add(WriteExtensionNetscapeString(OIDNetscapeComment, SBStrUtils.__Global.StrToUTF8(FCertificateExtensions.NetscapeComment.Content)));

                // Bit 4194304 writes the common name as a non-critical extension: an inline OID
                // with a printable string value.
                if ((FCertificateExtensions.Included & 4194304) == 4194304)
                    OIDs.Add(WriteExtension(new byte[] { 0x55, 0x04, 0x03 }, false, SBASN1.__Global.WritePrintableString(SBStrUtils.__Global.StrToUTF8(FCertificateExtensions.CommonName.Content))));

                // Needs both the mask bit and at least one attribute. With the bit set but no
                // attributes, nothing is written for this extension.
                if ((FCertificateExtensions.Included & 8388608) == 8388608)
                    if (FCertificateExtensions.SubjectDirectoryAttributes.Attributes.Count > 0)
                        OIDs.Add(WriteExtensionSubjectDirectoryAttributes());


                // Caller-defined extensions, held by index, come after all the built-in ones. Each
                // keeps its own OID, criticality and raw value bytes.
                for (int i = 0; i <= FCertificateExtensions.OtherCount - 1; i++)
                    OIDs.Add(WriteExtension(FCertificateExtensions[i].OID, FCertificateExtensions[i].Critical, FCertificateExtensions[i].Value));

                result = SBASN1.__Global.WriteSequence(OIDs);
                if (FUseA3Prefix)
                {
                    // A null result counts as length 0, so the prefix is still written, with an
                    // empty body.
                    int Len = (result != null) ? result.Length : 0;
                    byte[] SizeBytes = SBASN1.__Global.WriteSize((uint)Len);
                    // Total size is the tag byte plus the length bytes plus the body. For example,
                    // if WriteSize returns 2 bytes for a 200-byte SEQUENCE, Prefixed is 203 bytes.
                    byte[] Prefixed = new byte[1 + SizeBytes.Length + Len];
                    Prefixed[0] = 0xA3;
                    Array.Copy(SizeBytes, 0, Prefixed, 1, SizeBytes.Length);
                    if (Len > 0)
                        Array.Copy(result, 0, Prefixed, 1 + SizeBytes.Length, Len);
                    result = Prefixed;
                }

        }
            finally
            {
                // Runs whether or not a writer throws, so the list is passed to FreeAndNil on
                // every path.
                object Obj = OIDs;
                SBUtils.__Global.FreeAndNil(ref Obj);
            }
            return result;
        }

        // a certain extension (OID is 'OID'), its criticality and a buffer
        public byte[] WriteExtension(byte[] OID, bool Critical, byte[] Value)
        {
            // Always three elements in this order: OID, BOOLEAN criticality, then Value wrapped in
            // an OCTET STRING. The criticality BOOLEAN is written even when it is false.
            byte[][] Values = new byte[0][]; SBUtils.__Global.SetLength(ref Values, 3);
            Values[0] = SBASN1.__Global.WriteOID(OID);
            Values[1] = SBASN1.__Global.WriteBoolean(Critical);
            Values[2] = SBASN1.__Global.WriteOctetString(Value);
            return SBASN1.__Global.WriteSequence(Values);
        }

        // basic constraints
        public byte[] WriteExtensionBasicConstraints() 
        {
            // Starts with the CA flag only. A path length is added as a second element only when
            // PathLenConstraint is zero or more, so a negative value means the field is omitted.
            byte[][] V1 = new byte[0][]; SBUtils.__Global.SetLength(ref V1, 1);
            V1[0] = SBASN1.__Global.WriteBoolean(FCertificateExtensions.BasicConstraints.CA);
            if (FCertificateExtensions.BasicConstraints.PathLenConstraint >= 0)
            {
                int V2 = FCertificateExtensions.BasicConstraints.PathLenConstraint;
                SBUtils.__Global.SetLength(ref V1, 2);
                V1[1] = SBASN1.__Global.WriteInteger(SBUtils.__Global.SwapSomeInt(V2), 2);
            }
            return WriteExtension(new byte[] { 0x55, 0x1D, 0x13 }, FCertificateExtensions.BasicConstraints.Critical, SBASN1.__Global.WriteSequence(V1));
        }

        public byte[] WriteExtensionKeyUsage() 
        {
            // b1 holds the first eight usage bits, from most significant down. DecipherOnly is the
            // only flag that goes into b2.
            byte b1 = 0;
            byte b2 = 0;
            // For example, DigitalSignature plus KeyCertSign gives b1 = 128 | 4 = 0x84 and b2 = 0.
            if (FCertificateExtensions.KeyUsage.DigitalSignature)
                b1 = (byte)(b1 | 128);
            if (FCertificateExtensions.KeyUsage.NonRepudiation)
                b1 = (byte)(b1 | 64);
            if (FCertificateExtensions.KeyUsage.KeyEncipherment)
                b1 = (byte)(b1 | 32);
            if (FCertificateExtensions.KeyUsage.DataEncipherment)
                b1 = (byte)(b1 | 16);
            if (FCertificateExtensions.KeyUsage.KeyAgreement)
                b1 = (byte)(b1 | 8);
            if (FCertificateExtensions.KeyUsage.KeyCertSign)
                b1 = (byte)(b1 | 4);
            if (FCertificateExtensions.KeyUsage.CRLSign)
                b1 = (byte)(b1 | 2);
            if (FCertificateExtensions.KeyUsage.EncipherOnly)
                b1 = (byte)(b1 | 1);
            if (FCertificateExtensions.KeyUsage.DecipherOnly)
                b2 = (byte)(b2 | 128);

            // The bit string always carries two bytes, even when b2 is zero.
            byte[] V1 = new byte[0]; SBUtils.__Global.SetLength(ref V1, 2);
            V1[0] = b1;
            V1[1] = b2;
            return WriteExtension(new byte[] { 0x55, 0x1D, 0x0F }, FCertificateExtensions.KeyUsage.Critical, SBASN1.__Global.WriteBitString(V1));
        }

        public byte[] WriteExtensionPrivateKeyUsagePeriod() 
        {
            byte[][] V1 = new byte[0][]; SBUtils.__Global.SetLength(ref V1, 2);
            // Overwriting the first byte turns the GeneralizedTime into context tag [0] (0x80) and
            // [1] (0x81) below. The length and content bytes stay unchanged. NotBefore and
            // NotAfter are both always written.
            byte[] V2 = SBASN1.__Global.WriteGeneralizedTime(FCertificateExtensions.PrivateKeyUsagePeriod.NotBefore);
            V2[0] = 0x80;
            V1[0] = V2;

            V2 = SBASN1.__Global.WriteGeneralizedTime(FCertificateExtensions.PrivateKeyUsagePeriod.NotAfter);
            V2[0] = 0x81;
            V1[1] = V2;

            return WriteExtension(new byte[] { 0x55, 0x1D, 0x10 }, FCertificateExtensions.PrivateKeyUsagePeriod.Critical, SBASN1.__Global.WriteSequence(V1));
        }

        /// <summary>
        /// Serializes the alternative-name content into a tag tree and writes its bytes, which
        /// become the extension value as they are.
        /// </summary>
        public byte[] WriteExtensionSubjectAltName() 
        {
            byte[] V1 = null;
            TElASN1ConstrainedTag Tag = new TElASN1ConstrainedTag();
            try {
            FCertificateExtensions.SubjectAlternativeName.Content.SaveToTag(Tag);
            int Offset = 0;
            // First call, with a null buffer, leaves in Offset the size used to allocate V1. The
            // second call fills the buffer, and the final SetLength trims it to the Offset that
            // call leaves.
            Tag.SaveToBuffer(ref V1, ref Offset);
            SBUtils.__Global.SetLength(ref V1, Offset);
            Tag.SaveToBuffer(ref V1, ref Offset);
            SBUtils.__Global.SetLength(ref V1, Offset);
            } finally {
                object Obj = Tag;
                SBUtils.__Global.FreeAndNil(ref Obj);
            }
            return WriteExtension(new byte[] { 0x55, 0x1D, 0x11 }, FCertificateExtensions.SubjectAlternativeName.Critical, V1);
        }

        /// <summary>
        /// Same two-pass tag serialization as WriteExtensionSubjectAltName, applied to
        /// IssuerAlternativeName.
        /// </summary>
        public byte[] WriteExtensionIssuerAltName() 
        {
            byte[] V1 = null;
            int Offset;
            TElASN1ConstrainedTag Tag = new TElASN1ConstrainedTag();
            try {
                FCertificateExtensions.IssuerAlternativeName.Content.SaveToTag(Tag);
                Offset = 0;
                Tag.SaveToBuffer(ref V1, ref Offset);
                SBUtils.__Global.SetLength(ref V1, Offset);
                Tag.SaveToBuffer(ref V1, ref Offset);
                SBUtils.__Global.SetLength(ref V1, Offset);
            } finally {
                object Obj = Tag;
                SBUtils.__Global.FreeAndNil(ref Obj);
            }
            return WriteExtension(new byte[] { 0x55, 0x1D, 0x12 }, FCertificateExtensions.IssuerAlternativeName.Critical, V1);
        }

        /// <summary>
        /// Known purposes are written first, in fixed order, followed by the custom OIDs by index.
        /// With no flags and no custom usages, the value is an empty SEQUENCE.
        /// </summary>
        public byte[] WriteExtensionExtendedKeyUsage() 
        {
            ArrayList OIDs = new ArrayList();

            if (FCertificateExtensions.ExtendedKeyUsage.ServerAuthentication)
                OIDs.Add(SBASN1.__Global.WriteOID(OIDServerAuth));
            if (FCertificateExtensions.ExtendedKeyUsage.ClientAuthentication)
                OIDs.Add(SBASN1.__Global.WriteOID(OIDClientAuth));
            if (FCertificateExtensions.ExtendedKeyUsage.CodeSigning)
                OIDs.Add(SBASN1.__Global.WriteOID(OIDCodeSigning));
            if (FCertificateExtensions.ExtendedKeyUsage.EmailProtection)
                OIDs.Add(SBASN1.__Global.WriteOID(OIDEmailProtection));
            if (FCertificateExtensions.ExtendedKeyUsage.TimeStamping)
                OIDs.Add(SBASN1.__Global.WriteOID(OIDTimeStampingProtection));
            if (FCertificateExtensions.ExtendedKeyUsage.OCSPSigning)
                OIDs.Add(SBASN1.__Global.WriteOID(OIDOCSPSigningProtection));
            for (int i = 0; i <= FCertificateExtensions.ExtendedKeyUsage.CustomUsageCount - 1; i++)
                OIDs.Add(SBASN1.__Global.WriteOID(FCertificateExtensions.ExtendedKeyUsage[i]));

            return WriteExtension(new byte[] { 0x55, 0x1D, 0x25 }, FCertificateExtensions.ExtendedKeyUsage.Critical, SBASN1.__Global.WriteSequence(OIDs));
        }

        public byte[] WriteExtensionPolicyMappings() 
        {
            // Values has one slot per mapping. PolValues is reused for every pair, which works
            // because WriteSequence produces new bytes from its current contents each time.
            byte[][] Values = new byte[0][]; SBUtils.__Global.SetLength(ref Values, FCertificateExtensions.PolicyMappings.Count);
            byte[][] PolValues = new byte[0][]; SBUtils.__Global.SetLength(ref PolValues, 2);
            for (int i = 0; i <= FCertificateExtensions.PolicyMappings.Count - 1; i++)
            {
                // Each mapping becomes SEQUENCE { issuer-domain OID, subject-domain OID }. An
                // empty mapping list gives an empty outer SEQUENCE.
                PolValues[0] = SBASN1.__Global.WriteOID(FCertificateExtensions.PolicyMappings[i].IssuerDomainPolicy);
                PolValues[1] = SBASN1.__Global.WriteOID(FCertificateExtensions.PolicyMappings[i].SubjectDomainPolicy);
                { var withBlock2 = Values; withBlock2[i] = SBASN1.__Global.WriteSequence(PolValues); }
            }

            return WriteExtension(new byte[] { 0x55, 0x1D, 0x21 }, FCertificateExtensions.PolicyMappings.Critical, SBASN1.__Global.WriteSequence(Values));
        }

        /// <summary>
        /// Builds the permitted subtrees under tag [0] (0xA0) and the excluded subtrees under tag
        /// [1] (0xA1). Both parts are always written, even when their counts are zero. Values holds
        /// base, minimum and maximum for the subtree being encoded and is reused every iteration.
        /// </summary>
        public byte[] WriteExtensionNameConstraints() 
        {
            byte[][] Values = new byte[0][]; SBUtils.__Global.SetLength(ref Values, 3);
            byte[][] PermValues = new byte[0][];
            SBUtils.__Global.SetLength(ref PermValues, FCertificateExtensions.NameConstraints.PermittedCount);

            byte[][] ConstrValues = new byte[0][]; SBUtils.__Global.SetLength(ref ConstrValues, 2);
            byte[] V1 = null;
            for (int i = 0; i <= FCertificateExtensions.NameConstraints.PermittedCount - 1; i++)
            {
                // The indexer on NameConstraints returns permitted subtrees. Excluded ones come
                // from get_ExcludedSubtrees in the second loop.
                TElGeneralName br = FCertificateExtensions.NameConstraints[i].Base;
                TElASN1SimpleTag Tag = new TElASN1SimpleTag();
                br.SaveToTag(Tag);
                int Offset = 0;
                Tag.SaveToBuffer(ref V1, ref Offset);
                SBUtils.__Global.SetLength(ref V1, Offset);
                Tag.SaveToBuffer(ref V1, ref Offset);
                SBUtils.__Global.SetLength(ref V1, Offset);
                Values[0] = V1;

                // The INTEGER tag is overwritten with context tags [0] (0x80) and [1] (0x81) for
                // minimum and maximum. Both are always written.
                V1 = SBASN1.__Global.WriteInteger(FCertificateExtensions.NameConstraints[i].Minimum, 2);
                V1[0] = 0x80;
                Values[1] = V1;

                V1 = SBASN1.__Global.WriteInteger(FCertificateExtensions.NameConstraints[i].Maximum, 2);
                V1[0] = 0x81;
                Values[2] = V1;

                PermValues[i] = SBASN1.__Global.WriteSequence(Values);
            }

            // The SEQUENCE tag of the permitted list is replaced by 0xA0.
            ConstrValues[0] = SBASN1.__Global.WriteSequence(PermValues);
            ConstrValues[0][0] = 0xA0;
            // PermValues is resized and reused for the excluded subtrees. The loop fills every
            // index from 0 to ExcludedCount - 1.
            SBUtils.__Global.SetLength(ref PermValues, FCertificateExtensions.NameConstraints.ExcludedCount);
            for (int i = 0; i <= FCertificateExtensions.NameConstraints.ExcludedCount - 1; i++)
            {
                TElGeneralName br = FCertificateExtensions.NameConstraints.get_ExcludedSubtrees(i).Base;
                TElASN1SimpleTag Tag = new TElASN1SimpleTag();
                br.SaveToTag(Tag);
                int Offset = 0;
                Tag.SaveToBuffer(ref V1, ref Offset);
                SBUtils.__Global.SetLength(ref V1, Offset);
                Tag.SaveToBuffer(ref V1, ref Offset);
                SBUtils.__Global.SetLength(ref V1, Offset);
                Values[0] = V1;
                V1 = SBASN1.__Global.WriteInteger(FCertificateExtensions.NameConstraints.get_ExcludedSubtrees(i).Minimum, 2);
                V1[0] = 0x80;
                Values[1] = V1;
                V1 = SBASN1.__Global.WriteInteger(FCertificateExtensions.NameConstraints.get_ExcludedSubtrees(i).Maximum, 2);
                V1[0] = 0x81;
                Values[2] = V1;
                PermValues[i] = SBASN1.__Global.WriteSequence(Values);
            }

            ConstrValues[1] = SBASN1.__Global.WriteSequence(PermValues);
            // The excluded list's SEQUENCE tag becomes 0xA1. The two tagged lists are then wrapped
            // in one SEQUENCE as the extension value.
            ConstrValues[1][0] = 0xA1;
            return WriteExtension(new byte[] { 0x55, 0x1D, 0x1E }, FCertificateExtensions.NameConstraints.Critical, SBASN1.__Global.WriteSequence(ConstrValues));
        }

        public byte[] WriteExtensionPolicyConstraints() 
        {
            byte[][] Values = new byte[0][]; SBUtils.__Global.SetLength(ref Values, 2);

            // Both integers are always written, and their first bytes are then changed to 0x80 and
            // 0x81 to give context tags [0] and [1].
            Values[0] = SBASN1.__Global.WriteInteger(FCertificateExtensions.PolicyConstraints.RequireExplicitPolicy, 2);
            Values[1] = SBASN1.__Global.WriteInteger(FCertificateExtensions.PolicyConstraints.InhibitPolicyMapping, 2);
            { var withBlock1 = Values; var withBlock2 = withBlock1[0]; withBlock2[0] = 0x80; }
            { var withBlock3 = Values; var withBlock4 = withBlock3[1]; withBlock4[0] = 0x81; }

            return WriteExtension(new byte[] { 0x55, 0x1D, 0x24 }, FCertificateExtensions.PolicyConstraints.Critical, SBASN1.__Global.WriteSequence(Values));
        }

        /// <summary>
        /// Each policy is encoded by WritePolicyInformation and kept in index order. With Count = 0
        /// the value is an empty SEQUENCE.
        /// </summary>
        public byte[] WriteExtensionCertificatePolicies() 
        {
            byte[][] Values = new byte[0][]; SBUtils.__Global.SetLength(ref Values, FCertificateExtensions.CertificatePolicies.Count);
            for (int i = 0; i <= FCertificateExtensions.CertificatePolicies.Count - 1; i++)
            {
                byte[] V1 = WritePolicyInformation(FCertificateExtensions.CertificatePolicies[i]);
                { var withBlock1 = Values; withBlock1[i] = V1; }
            }

            return WriteExtension(new byte[] { 0x55, 0x1D, 0x20 }, FCertificateExtensions.CertificatePolicies.Critical, SBASN1.__Global.WriteSequence(Values));
        }

        public byte[] WriteExtensionAuthorityKeyIdentifier() 
        {
            ArrayList Values = new ArrayList();

            // The key identifier is always written, under tag [0] (0x80), even when it is empty or
            // null.
            byte[] V1 = SBASN1.__Global.WriteOctetString(FCertificateExtensions.AuthorityKeyIdentifier.KeyIdentifier);
            V1[0] = 0x80;
            Values.Add(V1);

            // The issuer names are added only when there is at least one. The constrained tag's
            // first byte is then replaced by 0xA1.
            if (FCertificateExtensions.AuthorityKeyIdentifier.AuthorityCertIssuer.Count > 0)
            {
                int Offset = 0;
                TElASN1ConstrainedTag Tag = new TElASN1ConstrainedTag();
                try {
                    FCertificateExtensions.AuthorityKeyIdentifier.AuthorityCertIssuer.SaveToTag(Tag);
                    Offset = 0;
                    Tag.SaveToBuffer(ref V1, ref Offset);
                    SBUtils.__Global.SetLength(ref V1, Offset);
                    Tag.SaveToBuffer(ref V1, ref Offset);
                    SBUtils.__Global.SetLength(ref V1, Offset);
                } finally {
                    object Obj = Tag;
                    SBUtils.__Global.FreeAndNil(ref Obj);
                }
                V1[0] = 0xA1;
                Values.Add(V1);
            }

            // The serial goes in as a primitive with tag 0x82, and only when it has at least one
            // byte.
            V1 = FCertificateExtensions.AuthorityKeyIdentifier.AuthorityCertSerial;
            if ((V1 != null ? V1.Length : 0) != 0)
                Values.Add(SBASN1.__Global.WritePrimitive(0x82, V1));

            return WriteExtension(new byte[] { 0x55, 0x1D, 0x23 }, FCertificateExtensions.AuthorityKeyIdentifier.Critical, SBASN1.__Global.WriteSequence(Values));
        }

        public byte[] WriteExtensionCRLDistributionPoints() 
        {
            byte[][] Values = new byte[0][]; SBUtils.__Global.SetLength(ref Values, FCertificateExtensions.CRLDistributionPoints.Count);
            for (int i = 0; i <= FCertificateExtensions.CRLDistributionPoints.Count - 1; i++)
            {
                byte[] V1 = WriteDistributionPoint(FCertificateExtensions.CRLDistributionPoints[i]);
                { var withBlock1 = Values; withBlock1[i] = V1; }
            }
            return WriteExtension(new byte[] { 0x55, 0x1D, 0x1F }, FCertificateExtensions.CRLDistributionPoints.Critical, SBASN1.__Global.WriteSequence(Values));
        }

        public byte[] WriteExtensionAuthorityInformationAccess() 
        {
            // AccessDescription is reused for every entry. Each entry becomes SEQUENCE { method
            // OID, serialized location } before the next one overwrites the two slots.
            byte[][] Values = new byte[0][]; SBUtils.__Global.SetLength(ref Values, FCertificateExtensions.AuthorityInformationAccess.Count);
            byte[][] AccessDescription = new byte[0][]; SBUtils.__Global.SetLength(ref AccessDescription, 2);
            for (int i = 0; i <= FCertificateExtensions.AuthorityInformationAccess.Count - 1; i++)
            {
                TElAccessDescription D = FCertificateExtensions.AuthorityInformationAccess[i];
                AccessDescription[0] = SBASN1.__Global.WriteOID(D.AccessMethod);
                byte[] V1 = null;
                TElASN1SimpleTag Tag = new TElASN1SimpleTag();
                try {
                    // The location is serialized through a simple tag with the same two-pass
                    // sizing, and the resulting bytes become the second element.
                    D.AccessLocation.SaveToTag(Tag);
                    int Offset = 0;
                    Tag.SaveToBuffer(ref V1, ref Offset);
                    SBUtils.__Global.SetLength(ref V1, Offset);
                    Tag.SaveToBuffer(ref V1, ref Offset);
                    SBUtils.__Global.SetLength(ref V1, Offset);
                } finally {
                    object Obj = Tag;
                    SBUtils.__Global.FreeAndNil(ref Obj);
                }
                AccessDescription[1] = V1;
                Values[i] = SBASN1.__Global.WriteSequence(AccessDescription);
            }

            return WriteExtension(OIDAuthorityInformationAccess, FCertificateExtensions.AuthorityInformationAccess.Critical, SBASN1.__Global.WriteSequence(Values));
        }

        /// <summary>
        /// Maps CertType flags into one bit-string byte. Flags 1, 2, 4 and 8 go to bits 128, 64, 32
        /// and 16. Flags 16, 32 and 64 go to bits 4, 2 and 1, so byte bit 8 is never set. For
        /// example, CertType = 3 gives b = 0xC0.
        /// </summary>
        public byte[] WriteExtensionNetscapeCertType() 
        {
            byte[] V1 = null;
            byte b = 0;
            if ((FCertificateExtensions.NetscapeCertType.CertType & 1) == 1)
                b = (byte)(b | 128);
            if ((FCertificateExtensions.NetscapeCertType.CertType & 2) == 2)
                b = (byte)(b | 64);
            if ((FCertificateExtensions.NetscapeCertType.CertType & 4) == 4)
                b = (byte)(b | 32);
            if ((FCertificateExtensions.NetscapeCertType.CertType & 8) == 8)
                b = (byte)(b | 16);
            if ((FCertificateExtensions.NetscapeCertType.CertType & 16) == 16)
                b = (byte)(b | 4);
            if ((FCertificateExtensions.NetscapeCertType.CertType & 32) == 32)
                b = (byte)(b | 2);
            if ((FCertificateExtensions.NetscapeCertType.CertType & 64) == 64)
                b = (byte)(b | 1);
            SBUtils.__Global.SetLength(ref V1, 1);
            V1[0] = b;
            // Always written as non-critical, whatever flags are set.
            return WriteExtension(OIDNetscapeCertType, false, SBASN1.__Global.WriteBitString(V1));
        }

        /// <summary>
        /// Wraps the given bytes in a primitive with tag 0x16 and writes the result as a
        /// non-critical extension under AOID.
        /// </summary>
        public byte[] WriteExtensionNetscapeString(byte[] AOID, byte[] ANetStr) 
        {
            return WriteExtension(AOID, false, SBASN1.__Global.WritePrimitive(0x16, ANetStr));
        }

        public byte[] WriteExtensionSubjectKeyIdentifier() 
        {
            // The identifier is wrapped in an OCTET STRING, which WriteExtension then wraps in a
            // second OCTET STRING as the extension value.
            byte[] V1 = SBASN1.__Global.WriteOctetString(FCertificateExtensions.SubjectKeyIdentifier.KeyIdentifier);
            return WriteExtension(new byte[] { 0x55, 0x1D, 0x0E }, FCertificateExtensions.SubjectKeyIdentifier.Critical, V1);
        }

        // writePolicyInformation
        public byte[] WritePolicyInformation(TElSinglePolicyInformation P) 
        {
            ArrayList Values = new ArrayList();
            ArrayList Values2 = new ArrayList();
            ArrayList Values3 = new ArrayList();

            Values.Add(SBASN1.__Global.WriteOID(P.PolicyIdentifier));
            if (!String.IsNullOrEmpty(P.CPSURI))
            {
                Values2.Add(SBASN1.__Global.WriteOID(OIDCPS));
                Values2.Add(SBASN1.__Global.WriteStringPrimitive(0x16, P.CPSURI));
            }
            // Values2 is cleared after its contents are wrapped, so it can be reused for the
            // user-notice qualifier.
            Values3.Add(SBASN1.__Global.WriteSequence(Values2));
            Values2.Clear();

            ArrayList V1 = new TElStringList();
            ArrayList V2_ = new TElStringList();
            ArrayList V3_ = new TElStringList();

            Values2.Add(SBASN1.__Global.WriteOID(OIDUserNotice));
            // The notice reference is built as SEQUENCE { organization string, SEQUENCE of notice
            // numbers }. An empty list of notice numbers still writes an empty inner SEQUENCE.
            V2_.Add(SBASN1.__Global.WriteStringPrimitive(0x16, P.UserNotice.Organization));

            for (int i = 0; i <= P.UserNotice.NoticeNumbersCount - 1; i++)
                V3_.Add(SBASN1.__Global.WriteInteger(P.UserNotice[i], 2));
            V2_.Add(SBASN1.__Global.WriteSequence(V3_));
            V1.Add(SBASN1.__Global.WriteSequence(V2_));

            // The explicit text follows the notice reference inside the same SEQUENCE, and both
            // are always written.
            V1.Add(SBASN1.__Global.WriteVisibleString(P.UserNotice.ExplicitText));
            Values2.Add(SBASN1.__Global.WriteSequence(V1));

            // The three temporary lists are passed to FreeAndNil only after their encodings have
            // been taken.
            object Obj = V1;
            SBUtils.__Global.FreeAndNil(ref Obj);
            Obj = V2_;
            SBUtils.__Global.FreeAndNil(ref Obj);
            Obj = V3_;
            SBUtils.__Global.FreeAndNil(ref Obj);

            // Values3 now holds the CPS and user-notice qualifiers, in that order.
            Values3.Add(SBASN1.__Global.WriteSequence(Values2));
            Values.Add(SBASN1.__Global.WriteSequence(Values3));
            return SBASN1.__Global.WriteSequence(Values);
        }

        /// <summary>
        /// Writes one distribution point as a SEQUENCE of up to three parts, in this order: name,
        /// reasons, CRL issuer. Bits 1, 4 and 2 of P.Included select them. With none selected, the
        /// result is an empty SEQUENCE.
        /// </summary>
        public byte[] WriteDistributionPoint(TElDistributionPoint P) 
        {
            byte[][] V1 = new byte[0][]; SBUtils.__Global.SetLength(ref V1, 0);
            byte[] V2 = null;
            // The name needs both the Included bit and at least one entry.
            if ((P.Name.Count > 0) && ((1 & P.Included) == 1))
            {
                TElASN1ConstrainedTag TaggedValue = new TElASN1ConstrainedTag();
                try {
                    P.Name.SaveToTag(TaggedValue);
                    int Offset = 0;
                    TaggedValue.SaveToBuffer(ref V2, ref Offset);
                    SBUtils.__Global.SetLength(ref V2, Offset);
                    TaggedValue.SaveToBuffer(ref V2, ref Offset);
                    SBUtils.__Global.SetLength(ref V2, Offset);
                    // The serialized name's first byte becomes 0xA0. WritePrimitive then wraps it
                    // again under 0xA0, so the name sits inside two [0]-tagged layers.
                    V2[0] = 0xA0;
                }
                finally {
                    object Obj = TaggedValue;
                    SBUtils.__Global.FreeAndNil(ref Obj);
                }
                SBUtils.__Global.SetLength(ref V1, 1);
                V1[0] = SBASN1.__Global.WritePrimitive(0xA0, V2);
            }
            if ((4 & P.Included) == 4)
            {
                // Flags 128 to 1024 keep their values. Flags 1 to 64 keep 1 but move 2 to 64, 4 to
                // 32, and so on up to 64 to 2. For example, ReasonFlags = 2 | 128 gives W = 64 |
                // 128 = 192.
                ushort W = 0;
                if ((1024 & P.ReasonFlags) == 1024)
                    W = (ushort)(W | 1024);
                if ((512 & P.ReasonFlags) == 512)
                    W = (ushort)(W | 512);
                if ((256 & P.ReasonFlags) == 256)
                    W = (ushort)(W | 256);
                if ((128 & P.ReasonFlags) == 128)
                    W = (ushort)(W | 128);
                if ((1 & P.ReasonFlags) == 1)
                    W = (ushort)(W | 1);
                if ((2 & P.ReasonFlags) == 2)
                    W = (ushort)(W | 64);
                if ((4 & P.ReasonFlags) == 4)
                    W = (ushort)(W | 32);
                if ((8 & P.ReasonFlags) == 8)
                    W = (ushort)(W | 16);
                if ((16 & P.ReasonFlags) == 16)
                    W = (ushort)(W | 8);
                if ((32 & P.ReasonFlags) == 32)
                    W = (ushort)(W | 4);
                if ((64 & P.ReasonFlags) == 64)
                    W = (ushort)(W | 2);

                V2 = SBASN1.__Global.WriteBitString(SBUtils.__Global.GetByteArrayFromWord(W));
                // The bit string's tag is replaced by 0x81, and the result is appended after any
                // name part.
                V2[0] = 0x81;
                SBUtils.__Global.SetLength(ref V1, (V1 != null ? V1.Length : 0) + 1);
                V1[(V1 != null ? V1.Length : 0) - 1] = V2;
            }
            // The CRL issuer needs both Included bit 2 and at least one name. Its serialized tag's
            // first byte becomes 0xA2, and it is appended last.
            if ((P.CRLIssuer.Count > 0) && ((2 & P.Included) == 2))
            {
                TElASN1ConstrainedTag TaggedValue = new TElASN1ConstrainedTag();
                try {
                    P.CRLIssuer.SaveToTag(TaggedValue);
                    int Offset = 0;
                    TaggedValue.SaveToBuffer(ref V2, ref Offset);
                    SBUtils.__Global.SetLength(ref V2, Offset);
                    TaggedValue.SaveToBuffer(ref V2, ref Offset);
                    SBUtils.__Global.SetLength(ref V2, Offset);
                    V2[0] = 0xA2;
                }
                finally {
                    object Obj = TaggedValue;
                    SBUtils.__Global.FreeAndNil(ref Obj);
                }
                SBUtils.__Global.SetLength(ref V1, (V1 != null ? V1.Length : 0) + 1);
                V1[(V1 != null ? V1.Length : 0) - 1] = V2;
            }

            return SBASN1.__Global.WriteSequence(V1);
        }

        /// <summary>
        /// Serializes the attribute list through SaveAttributes into a constrained tag, with the
        /// same two-pass buffer sizing. The extension is always written as non-critical.
        /// </summary>
        public byte[] WriteExtensionSubjectDirectoryAttributes() 
        {
            byte[] Val = null;
            TElASN1ConstrainedTag V1 = new TElASN1ConstrainedTag();
            try {
                SBPKCS7Utils.__Global.SaveAttributes(V1, FCertificateExtensions.SubjectDirectoryAttributes.Attributes, 48);
                int Offset = 0;
                V1.SaveToBuffer(ref Val, ref Offset);
                SBUtils.__Global.SetLength(ref Val, Offset);
                V1.SaveToBuffer(ref Val, ref Offset);
                SBUtils.__Global.SetLength(ref Val, Offset);
            } finally {
                object Obj = V1;
                SBUtils.__Global.FreeAndNil(ref Obj);
            }
            return WriteExtension(new byte[] { 0x55, 0x1D, 0x09 }, false, Val);
        }

        /// <summary>
        /// Read by WriteExtensions only at the end, so changing it affects the next call, not one
        /// already finished.
        /// </summary>
        public bool UseA3Prefix 
        {
            get { return FUseA3Prefix; }
            set { FUseA3Prefix = value; }
        }

        public TElCertificateExtensions Extensions 
        { 
            // Returns the object given to the constructor. There is no setter, so the writer stays
            // bound to that one object.
            get { return FCertificateExtensions; } 
        }
    }
}
