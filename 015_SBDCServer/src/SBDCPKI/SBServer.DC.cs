/*
 * Signs a hash on the server side with an RSA certificate taken from CertStorage. Sign checks the
 * licence and then hands off to SignChecked. SignChecked lets PrepareCertificates pick the signing
 * certificate and any extra certificates, based on the requested-certificates option and the
 * signing certificate description. The hash is signed with PKCS#1, the signing certificate is
 * attached to Keys unless no certificates were requested, every extra certificate is attached as
 * well, and the signature bytes are returned.
 */
using System;
using SBDCServer;
using SBDC;
using SBRDN;
using SBUtils;
using SBCustomCertStorage;
using SBX509;
using SBConstants;
using SBDCSec;
using SBDCPKIConstants;
using SBPublicKeyCrypto;

namespace SBDCPKI {
    /// <summary>
    /// CertStorage must be set before signing; the handler keeps only a reference to it and never
    /// frees it.
    /// </summary>
    public class TElDCX509SignOperationHandler : TElDCSignOperationHandler
    {
        /// <summary>
        /// Source of the signing and extra certificates; when null, every signing attempt fails
        /// with an error.
        /// </summary>
        protected internal TElCustomCertStorage FCertStorage;
        /// <summary>
        /// Throws a licence error before any signing when the licence check does not enable the
        /// needed package; otherwise it returns exactly what SignChecked returns.
        /// </summary>
        protected internal override byte[] Sign(byte[] Data, byte[] HashAlg, TSBDCRequestedCertificatesOption RequestedCertificates, TElRelativeDistinguishedName SigningCertInfo, TElRelativeDistinguishedName InputPars, TElRelativeDistinguishedName Keys, TElRelativeDistinguishedName OutputPars)
        {
            SBUtils.__Global.CheckLicenseKey(4);
            if (!SBUtils.__Global.SwSPackageIncluded(26)) {
                throw new SBUtils.EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
            }
            return SignChecked(Data, HashAlg, RequestedCertificates, SigningCertInfo, InputPars, Keys, OutputPars);
        }

        /// <summary>What Sign does once the licence is checked.</summary>
        internal byte[] SignChecked(byte[] Data, byte[] HashAlg, TSBDCRequestedCertificatesOption RequestedCertificates, TElRelativeDistinguishedName SigningCertInfo, TElRelativeDistinguishedName InputPars, TElRelativeDistinguishedName Keys, TElRelativeDistinguishedName OutputPars)
        {
            // Checked first, so PrepareCertificates is never handed a null storage.
            if (FCertStorage == null)
                throw new EElDCX509SignOperationHandlerError("No signing certificate");

            int i;
            TElX509Certificate SignCert = null;
            // Receives the additional certificates chosen by PrepareCertificates; owned here and
            // freed in the finally block.
            TElMemoryCertStorage Extra = new TElMemoryCertStorage(null);
            byte[] Signature = null;
            try
            {
                // PrepareCertificates sets SignCert to the chosen signing certificate, or leaves
                // it null when none fits.
                PrepareCertificates(RequestedCertificates, SigningCertInfo, FCertStorage, ref SignCert, Extra);
                if (SignCert == null)
                    throw new EElDCX509SignOperationHandlerError("No signing certificate");


                // Both the certificate's public-key algorithm value (it must be 0) and its key
                // material type (it must be RSA) are checked; anything else is refused before a
                // crypto engine is created.
                if ((SignCert.PublicKeyAlgorithm != 0) || (!(SignCert.KeyMaterial is TElRSAKeyMaterial)))
                    throw new EElDCX509SignOperationHandlerError("Only RSA certificates are supported");


                TElRSAKeyMaterial KeyMaterial = SignCert.KeyMaterial as TElRSAKeyMaterial;
                TElRSAPublicKeyCrypto Engine = new TElRSAPublicKeyCrypto();
                try
                {
                    // Data is treated as an already computed hash (InputIsHash), and the algorithm
                    // prefix built from the HashAlg OID is included. HashAlgorithm is derived from
                    // the same OID, so the two settings agree.
                    Engine.KeyMaterial = KeyMaterial;
                    Engine.CryptoType = TSBRSAPublicKeyCryptoType.rsapktPKCS1;
                    Engine.UseAlgorithmPrefix = true;
                    Engine.HashFuncOID = HashAlg;
                    Engine.InputIsHash = true;
                    Engine.HashAlgorithm = SBConstants.__Global.GetHashAlgorithmByOID(HashAlg);

                    // Two-pass signing: the first call, with size 0, only reports the signature
                    // length in i. The buffer is then sized, the second call signs into it, and
                    // the final SetLength trims to the bytes written.
                    i = 0;
                    Engine.SignDetached(Data, 0, (Data != null ? Data.Length : 0), ref Signature, 0, ref i);

                    SBUtils.__Global.SetLength(ref Signature, i);
                    Engine.SignDetached(Data, 0, (Data != null ? Data.Length : 0), ref Signature, 0, ref i);
                    SBUtils.__Global.SetLength(ref Signature, i);
                }
                finally
                {
                    object Tmp = Engine;
                    SBUtils.__Global.FreeAndNil(ref Tmp);
                    Engine = null;
                }

                // The signing certificate is attached under the signing-certificate OID unless the
                // caller asked for no certificates.
                if (RequestedCertificates != TSBDCRequestedCertificatesOption.scoNone)
                    AddCertToRDN(SignCert, Keys, SBDCPKIConstants.__Global.SB_OID_DC_SIGNING_CERTIFICATE);

                // Adds each certificate in Extra in index order under the plain certificate OID.
                // Example: with two extra certificates k starts at 1 and becomes 2, so indexes 0
                // and 1 are added; with none, k is -1 and the loop is skipped.
                int k = Extra.Count - 1;
                i = 0;
                if (i <= k)
                {
                    k++;
                    do
                    {
                        AddCertToRDN(Extra.get_Certificates(i), Keys, SBDCPKIConstants.__Global.SB_OID_DC_CERTIFICATE);
                        i++;
                    }
                    while (i != k);
                }
            }
            finally
            {
                // Only Extra is freed here; SignCert is not freed.
                object Tmp = Extra;
                SBUtils.__Global.FreeAndNil(ref Tmp);
                Extra = null;
            }

            return Signature;
        }
        #region Class TElDCX509SignOperationHandler

        public TElDCX509SignOperationHandler()
        {

            FCertStorage = null;
        }

        /// <summary>
        /// Only clears the reference; the storage itself is left to its owner.
        /// </summary>
        public override void Destroy()
        {
            FCertStorage = null;
            base.Destroy();
        }
        #endregion

        #region Properties

        public TElCustomCertStorage CertStorage
        {
            get
            {
                return FCertStorage;
            }
            set
            {
                FCertStorage = value;
            }
        }
        #endregion
    }

    /// <summary>
    /// Raised by SignChecked when no storage or signing certificate is available or the certificate
    /// is not RSA; every constructor forwards to the server error base.
    /// </summary>
    internal class EElDCX509SignOperationHandlerError : EElDCServerError
    {
        public EElDCX509SignOperationHandlerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {}

        public EElDCX509SignOperationHandlerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {}

        public EElDCX509SignOperationHandlerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {}

        public EElDCX509SignOperationHandlerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) {}

        public EElDCX509SignOperationHandlerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) {}

        public EElDCX509SignOperationHandlerError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4) {}

        public EElDCX509SignOperationHandlerError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3) {}

        public EElDCX509SignOperationHandlerError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3) {}

        public EElDCX509SignOperationHandlerError(int AErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {}

        public EElDCX509SignOperationHandlerError(int AErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {}

        public EElDCX509SignOperationHandlerError(int AErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {}

        public EElDCX509SignOperationHandlerError(int AErrorCode, string AMessageFormat, string Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {}

        public EElDCX509SignOperationHandlerError(int AErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, AMessageFormat, Param1) {}

        public EElDCX509SignOperationHandlerError(int AErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, AMessageFormat, Param1) {}

        public EElDCX509SignOperationHandlerError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage) {}

        public EElDCX509SignOperationHandlerError(int AErrorCode, string AMessage, Exception InnerException) : base(AErrorCode, AMessage, InnerException) {}

        public EElDCX509SignOperationHandlerError(int AErrorCode, int ASupplErrorCode, string AMessage) : base(AErrorCode, ASupplErrorCode, AMessage) {}

        public EElDCX509SignOperationHandlerError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage) {}

        public EElDCX509SignOperationHandlerError(string AMessage) : base(AMessage) {}
    }

}
