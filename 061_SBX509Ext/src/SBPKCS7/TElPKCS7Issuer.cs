/*
 * Holds how a PKCS#7 signer's certificate is identified: by issuer name and serial number, or by
 * subject key identifier, as selected by IssuerType. The issuer name object is owned by this
 * instance and released once in Dispose, while the byte arrays are held by reference.
 */
using System;
using SBASN1;
using SBASN1Tree;
using SBCustomCertStorage;
using SBRDN;
using SBUtils;
using SBAlgorithmIdentifier;
using SBRandom;
using SBX509;
using SBCryptoProv;
using SBCRL;
using SBTSPClient;
using SBCMS;
using SBX509Ext;
using SBPKCS8;

namespace SBPKCS7Utils
{
    public partial class TElPKCS7Issuer : IDisposable
    {			// Reference: ASN.1 Description
        private SBRDN.TElRelativeDistinguishedName FIssuer;
        private byte[] FSerialNumber;
        private SBPKCS7.TSBPKCS7IssuerType FIssuerType;
        private byte[] FSubjectKeyIdentifier;
        private bool FDisposed;

        /*
         *  IssuerAndSerialNumber ::= SEQUENCE {     
         *      issuer Name,                                 
         *      serialNumber CertificateSerialNumber }      
         */

        public TElPKCS7Issuer()
        {
            FIssuer = new SBRDN.TElRelativeDistinguishedName();
            FDisposed = false;
        }

        /// <summary>
        /// The FDisposed flag makes repeated calls do nothing, so the issuer object is freed only
        /// once.
        /// </summary>
        public virtual void Dispose()
        {
            if (!FDisposed)
            {
                object _ref = FIssuer;
                SBUtils.__Global.FreeAndNil(ref _ref);
                FIssuer = _ref as SBRDN.TElRelativeDistinguishedName;
                FDisposed = true;
            }
        }

        /// <summary>
        /// Copies the issuer name into this instance's own name object, but the serial number and
        /// subject key identifier arrays become shared with Source, so changing their bytes affects
        /// both instances.
        /// </summary>
        public void Assign(TElPKCS7Issuer Source)
        {
            FSerialNumber = Source.FSerialNumber;
            FIssuer.Assign(Source.FIssuer);
            FIssuerType = Source.FIssuerType;
            FSubjectKeyIdentifier = Source.FSubjectKeyIdentifier;
        }

        /// <summary>
        /// No setter: callers edit the owned name object in place, and Assign fills that object
        /// instead of replacing it.
        /// </summary>
        public SBRDN.TElRelativeDistinguishedName Issuer
        {
            get
			{
				return FIssuer;
			}
        }

        public byte[] SerialNumber
        {
            get
			{
				return FSerialNumber;
			}
            set
			{
				FSerialNumber = value;
			}
        }

        /// <summary>
        /// Whether the signer is named by issuer and serial number or by the subject key
        /// identifier ([0] of a CMS SignerIdentifier).
        /// </summary>
        public SBPKCS7.TSBPKCS7IssuerType IssuerType
        {
            get { return FIssuerType; }
            set { FIssuerType = value; }
        }

        public byte[] SubjectKeyIdentifier
        {
            get { return FSubjectKeyIdentifier; }
            set { FSubjectKeyIdentifier = value; }
        }
    }
}
