/*
 * Fills in and reads back parts of the PKCS#7 signer record that FPKCS7Signer holds for this CMS
 * signature. SetDigestEncryptionAlgorithm picks the signature OID and any PSS parameters from the
 * key's crypto object, or from Alg when there is none, and stores the encrypted digest. The Add
 * helpers append authenticated attributes to the same record. FindSignerCertificate looks in a
 * storage for the certificate the signer's issuer reference names. Content timestamps are read
 * from the signed attributes once and cached in FContentTimestamps.
 */
using System;
using System.Linq;
using SBCustomCertStorage;
using SBUtils;
using SBX509;
using SBConstants;
using SBASN1;
using SBPKCS7;
using SBPublicKeyCrypto;

namespace SBCMS
{
	public partial class TElCMSSignature : SBUtils.TSBDisposableBase
	{
        /// <summary>
        /// The hash-with-RSA signature OID for a digest algorithm.
        /// </summary>
        private byte[] GetRSASignatureOID(int HashAlgorithm)
        {
            return SBConstants.__Global.GetOIDBySigAlgorithm(SBConstants.__Global.GetSigAlgorithmByHashAlgorithm(0, HashAlgorithm));
        }

        private void SetDigestEncryptionAlgorithm(int Alg, SBPublicKeyCrypto.TElPublicKeyCrypto Crypto, bool ForcePSS, SBX509.TElX509Certificate Cert, byte[] EncDigest)
		{
            // Parameters are cleared first, so only the PSS branch leaves any behind. If no branch
            // matches, the algorithm OID keeps its previous value.
            FPKCS7Signer.DigestEncryptionAlgorithmParams = SBUtils.__Global.EmptyArray();
            // Alg chooses the branch only when Crypto is null. A crypto object decides by its
            // type.
            int AlgNorm = SBConstants.__Global.NormalizeAlgorithmConstant(Alg);
            if ((Crypto is SBPublicKeyCrypto.TElRSAPublicKeyCrypto) || ((Crypto == null) && AlgNorm == 29697))
			{
				if (ForcePSS)
				{
                    FPKCS7Signer.DigestEncryptionAlgorithm = SBConstants.__Global.SB_OID_RSAPSS;
                    if (Crypto != null)
					{
                        // The PSS parameters come from the crypto object's salt size, MGF and
                        // trailer field, with the digest algorithm of this signature.
                        FPKCS7Signer.DigestEncryptionAlgorithmParams = SBPublicKeyCrypto.TElRSAKeyMaterial.MetaClass.Instance.WritePSSParams(this.DigestAlgorithm, (Crypto as SBPublicKeyCrypto.TElRSAPublicKeyCrypto).SaltSize, (Crypto as SBPublicKeyCrypto.TElRSAPublicKeyCrypto).MGFAlgorithm, (Crypto as SBPublicKeyCrypto.TElRSAPublicKeyCrypto).TrailerField);
					}
					else
					{
                        // With no crypto object, the same PSS settings are taken from the
                        // certificate's RSA key material.
                        FPKCS7Signer.DigestEncryptionAlgorithmParams = SBPublicKeyCrypto.TElRSAKeyMaterial.MetaClass.Instance.WritePSSParams(this.DigestAlgorithm, (Cert.KeyMaterial as SBPublicKeyCrypto.TElRSAKeyMaterial).SaltSize, (Cert.KeyMaterial as SBPublicKeyCrypto.TElRSAKeyMaterial).MGFAlgorithm, (Cert.KeyMaterial as SBPublicKeyCrypto.TElRSAKeyMaterial).TrailerField);
					}
				}
				else
				{
                    // When this option bit is set, the plain RSA encryption OID is written in
                    // place of a hash-specific signature OID.
                    if ((8192 & this.SigningOptions) == 8192)
                        FPKCS7Signer.DigestEncryptionAlgorithm = SBConstants.__Global.SB_OID_RSAENCRYPTION;
					else
                        FPKCS7Signer.DigestEncryptionAlgorithm = GetRSASignatureOID(this.DigestAlgorithm);
				}
			}
			else if ((Crypto is SBPublicKeyCrypto.TElDSAPublicKeyCrypto) || ((Crypto == null) && AlgNorm == 29698))
                FPKCS7Signer.DigestEncryptionAlgorithm = SBConstants.__Global.SB_OID_DSA;
			else if ((Crypto is SBPublicKeyCrypto.TElECDSAPublicKeyCrypto) || ((Crypto == null) && (AlgNorm == 29702 || AlgNorm == 29701)))
                FPKCS7Signer.DigestEncryptionAlgorithm = SBConstants.__Global.GetOIDBySigAlgorithm(SBConstants.__Global.GetSigAlgorithmByHashAlgorithm(21, SBConstants.__Global.GetHashAlgorithmByOID(FPKCS7Signer.DigestAlgorithm)));
            // Set in every case, whichever algorithm branch ran.
            FPKCS7Signer.EncryptedDigest = EncDigest;
		}

        /// <summary>
        /// OldCount returns the index of the new attribute. For example, with 3 attributes it
        /// becomes 3, the count rises to 4, and the OID and value go into slot 3.
        /// </summary>
        private void AddAuthenticatedAttribute(byte[] OID, byte[] Value, ref int OldCount)
		{
            OldCount = FPKCS7Signer.AuthenticatedAttributes.Count;
            FPKCS7Signer.AuthenticatedAttributes.Count = OldCount + 1;
            FPKCS7Signer.AuthenticatedAttributes[OldCount] = OID;
            FPKCS7Signer.AuthenticatedAttributes.get_Values(OldCount).Add(Value);
		}

        /// <summary>
        /// An attribute is added even when Values is empty. It then has an OID and no values.
        /// </summary>
        private void AddAuthenticatedAttributeValues(byte[] OID, SBUtils.TElByteArrayList Values, ref int OldCount)
		{
            OldCount = FPKCS7Signer.AuthenticatedAttributes.Count;
            FPKCS7Signer.AuthenticatedAttributes.Count = OldCount + 1;
            FPKCS7Signer.AuthenticatedAttributes[OldCount] = OID;
            int Index;
            Index = 0;
            int LastIndex = Values.Count - 1;
            if (Index <= LastIndex)
            {
                do
                {
                    // Values are copied in list order.
                    FPKCS7Signer.AuthenticatedAttributes.get_Values(OldCount).Add(Values[Index]);
                    Index++;
                } while (Index != LastIndex + 1);
            }
		}

        private void AddContentTypeAttribute(ref int OldCount)
		{
            if ((SBCMS.__Global.csoInsertContentType & this.SigningOptions) == SBCMS.__Global.csoInsertContentType)
			{
                // A null content type is treated as empty. The content type attribute then falls
                // back to the PKCS#7 data OID.
                byte[] b = FContentType != null ? FContentType : new byte[0];
                byte[] ContVal = b.Length > 0 ? SBASN1.__Global.WriteOID(FContentType) : SBASN1.__Global.WriteOID(SBPKCS7.__Global.SB_OID_PKCS7_DATA);
                this.AddAuthenticatedAttribute(SBConstants.__Global.SB_OID_CONTENT_TYPE, ContVal, ref OldCount);
			}
		}

        private SBX509.TElX509Certificate FindSignerCertificate(SBCustomCertStorage.TElCustomCertStorage St)
		{
			SBX509.TElX509Certificate Result;

			Result = null;
            // Without a storage, the result is null.
            if (St == null)
				return Result;
            var Lookup = new SBCustomCertStorage.TElCertificateLookup(null);
            try
            {
                Lookup.Options = SBCustomCertStorage.__Global.loMatchAll;
                // This option bit makes issuer names compare as strings.
                if ((1024 & this.FSigningOptions) == 1024)
                    Lookup.Options |= SBCustomCertStorage.TElCertificateLookup.loCompareRDNAsStrings;
                // The issuer reference decides the search. It is either issuer name plus serial
                // number, or the subject key identifier.
                if (FPKCS7Signer.Issuer.IssuerType == SBPKCS7.TSBPKCS7IssuerType.itIssuerAndSerialNumber)
                {
                    Lookup.IssuerRDN.Assign(FPKCS7Signer.Issuer.Issuer);
                    Lookup.SerialNumber = FPKCS7Signer.Issuer.SerialNumber;
                    Lookup.Criteria = 1025;
                }
                else
                {
                    Lookup.Criteria = SBCustomCertStorage.__Global.lcSubjectKeyIdentifier;
                    Lookup.SubjectKeyIdentifier = FPKCS7Signer.Issuer.SubjectKeyIdentifier;
                }
                // Only the first match is used. When no certificate matches, the result stays
                // null.
                int Index = St.FindFirst(Lookup);
                if (Index >= 0)
                    Result = St[Index];
            }
            finally
            {
                // The lookup is disposed even if FindFirst throws.
                Lookup.Dispose();
            }
			return Result;
		}

        // Settings and results of the newer properties (MIME type, liberal parsing, signer
        // attributes, policy store, last validator outcome)
        protected internal string FMimeType = "";
        protected internal bool FLiberalMode;
        protected internal bool FPreserveUnsignedAttributes;
        protected internal TElCMSSignerAttributes FSignerAttributes = new TElCMSSignerAttributes();
        protected internal TElCMSSignaturePolicyStore FSignaturePolicyStore = new TElCMSSignaturePolicyStore();
        protected internal SBX509.TSBCertificateValidity FValLastValidity;
        protected internal int FValLastReason;
        /// <summary>
        /// Stays null until ContentTimestampList first fills it.
        /// </summary>
        protected internal System.Collections.ArrayList FContentTimestamps;

        // id-aa-ets-contentTimestamp (RFC 5126): a timestamp over the content, among the signed
        // attributes
        static readonly byte[] SB_OID_CONTENT_TIMESTAMP = { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x09, 0x10, 0x02, 0x14 };

        /// <summary>
        /// The message this signature belongs to, through the countersignatures above it.
        /// </summary>
        protected internal TElSignedCMSMessage GetSignedCMSMessage()
        {
            // The loop climbs through countersignatures whose subject is another signature. If the
            // top subject is not a signed message, the result is null.
            object S = FSubject;
            while (S is TElCMSSignature)
                S = (S as TElCMSSignature).FSubject;
            return S as TElSignedCMSMessage;
        }

        protected internal bool GetSignedAttributesPresent()
        {
            // A signer counts as having signed attributes when there is at least one authenticated
            // attribute.
            return FPKCS7Signer.AuthenticatedAttributes.Count > 0;
        }

        /// <summary>
        /// The content timestamps among the signed attributes, read on first use.
        /// </summary>
        System.Collections.ArrayList ContentTimestampList()
        {
            // The list is built only while the field is null, so later calls return the same list
            // object.
            if (FContentTimestamps == null)
            {
                FContentTimestamps = new System.Collections.ArrayList();
                // The search covers every authenticated attribute with the content timestamp OID.
                // Each value of such an attribute becomes one timestamp.
                for (int i = 0; i < FPKCS7Signer.AuthenticatedAttributes.Count; i++)
                    if (SBUtils.__Global.CompareContent(FPKCS7Signer.AuthenticatedAttributes[i], SB_OID_CONTENT_TIMESTAMP))
                        foreach (object V in FPKCS7Signer.AuthenticatedAttributes.get_Values(i))
                            FContentTimestamps.Add(new TElCMSTimestamp(this, V as byte[]));
            }
            return FContentTimestamps;
        }

        protected internal TElCMSTimestamp GetContentTimestamp(int Index)
        {
            // Index is not range-checked here, so it must lie below GetContentTimestampCount().
            return ContentTimestampList()[Index] as TElCMSTimestamp;
        }

        protected internal int GetContentTimestampCount()
        {
            return ContentTimestampList().Count;
        }

        /// <summary>
        /// The unsigned attributes as the current properties make them, copied into Attrs.
        /// </summary>
        protected internal void SaveUnsignedAttributes(SBPKCS7Utils.TElPKCS7Attributes Attrs)
        {
            // AdjustAttributes runs before the copy, so Attrs gets the attributes after the
            // adjustment.
            AdjustAttributes();
            FPKCS7Signer.UnauthenticatedAttributes.Copy(Attrs);
        }
    }
}
