/*
 * Holds the outcome of checking one Authenticode timestamp attached to a signature. A timestamp is
 * filled by one of two loaders: LoadLegacy reads a CMS countersignature, and LoadTrusted parses a
 * TSP timestamp token. Both loaders record the digest the timestamp claims and its hash algorithm.
 * They then hash the given signature bytes into FActualDigest and mark the timestamp corrupted on
 * any mismatch, before any signature check runs. LoadTrusted can also add the token's certificates
 * to a caller's storage, then call FindSigningCertificate to pick the certificate whose issuer and
 * serial match the signer. Validity stays acvUnknown until a loader has run.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using SBAuthenticode;
using SBCMS;
using SBConstants;
using SBCustomCertStorage;
using SBUtils;
using SBPKICommon;
using SBPKCS7Utils;
using SBRDN;
using SBTSPCommon;
using SBX509;

namespace SBAuthenticode
{
    public class TElAuthenticodeTimestamp : TSBDisposableBase
    {
        /// <summary>
        /// Hash computed here over the timestamped signature bytes. It must equal FSignatureDigest
        /// for the timestamp to count as uncorrupted.
        /// </summary>
        protected internal byte[] FActualDigest;
        protected internal object FData;
        /// <summary>
        /// Remove delegates to this owner. It may be null.
        /// </summary>
        protected internal TElAuthenticodeSignature FOwner;
        protected internal byte[] FSignatureDigest;
        protected internal int FSignatureDigestAlgorithm;
        protected internal byte[] FSignatureDigestOID;
        /// <summary>
        /// Owned copy of the timestamp's signer, freed in Destroy. It stays null if LoadTrusted
        /// finds no signer.
        /// </summary>
        protected internal TElPKCS7Issuer FSigner;
        /// <summary>
        /// Not freed in Destroy. It refers to an entry of a certificate storage.
        /// </summary>
        protected internal TElX509Certificate FSigningCertificate;
        protected internal DateTime FSigningTime;
        protected internal TSBAuthenticodeTimestampType FType;
        protected internal TSBAuthenticodeValidity FValidity;

        /// <summary>
        /// Does nothing if a certificate is already set or there is no signer; otherwise it scans
        /// linearly and keeps the first certificate whose issuer RDN and serial number both match.
        /// It leaves the field null when nothing matches, and Certificates must be non-null because
        /// Count is read.
        /// </summary>
        protected internal void FindSigningCertificate(TElCustomCertStorage Certificates)
        {
            if (FSigningCertificate != null || FSigner == null)
            {
                return;
            }

            int Index = 0;
            // An empty storage gives LastIndex -1, so the loop is skipped.
            int LastIndex = Certificates.Count - 1;
            if (Index <= LastIndex)
            {
                for (;;)
                {
                    TElX509Certificate Certificate = Certificates.get_Certificates(Index);
                    if (SBRDN.__Global.CompareRDN(Certificate.IssuerRDN, FSigner.Issuer) && SBUtils.__Global.CompareContent(Certificate.SerialNumber, FSigner.SerialNumber))
                    {
                        FSigningCertificate = Certificate;
                        break;
                    }

                    if (Index == LastIndex)
                        break;
                    Index++;
                }
            }
        }

        /// <summary>
        /// ASignatureDigest holds the signed bytes the countersignature covers. Hashing them with
        /// the countersignature's algorithm must reproduce its MessageDigest.
        /// </summary>
        protected internal void LoadLegacy(TElCMSSignature ACountersignature, byte[] ASignatureDigest)
        {
            FSignatureDigest = SBUtils.__Global.CloneArray(ACountersignature.MessageDigest);
            FSignatureDigestAlgorithm = ACountersignature.DigestAlgorithm;
            FSignatureDigestOID = SBConstants.__Global.GetOIDByHashAlgorithm(FSignatureDigestAlgorithm);
            FSigningTime = ACountersignature.SigningTime;
            FSigner = new TElPKCS7Issuer();
            FSigner.Assign(ACountersignature.Signer);
            FActualDigest = __Global.HashBuffer(FSignatureDigestAlgorithm, ASignatureDigest);
            // On a mismatch the method returns as corrupted and never validates the signature.
            if (!SBUtils.__Global.CompareContent(FActualDigest, FSignatureDigest))
            {
                FValidity = TSBAuthenticodeValidity.acvCorrupted;
                return;
            }

            // Validation is tried first with AuthenticodeMode off. Any non-valid result triggers a
            // retry with it on, and the flag stays on afterward. An exception in the first attempt
            // becomes csvGeneralFailure unless the default handler asks to rethrow, while
            // exceptions in the retry propagate.
            ACountersignature.AuthenticodeMode = false;
            TSBCMSSignatureValidity SignatureValidity;
            try
            {
                SignatureValidity = ACountersignature.Validate();
            }
            catch (Exception E)
            {
                if (SBUtils.__Global.DefaultExceptionHandler(E))
                    throw;
                SignatureValidity = TSBCMSSignatureValidity.csvGeneralFailure;
            }

            if (SignatureValidity != TSBCMSSignatureValidity.csvValid)
            {
                ACountersignature.AuthenticodeMode = true;
                SignatureValidity = ACountersignature.Validate();
            }

            switch (SignatureValidity)
            {
                case TSBCMSSignatureValidity.csvValid:
                    FValidity = TSBAuthenticodeValidity.acvValid;
                    break;
                case TSBCMSSignatureValidity.csvInvalid:
                    FValidity = TSBAuthenticodeValidity.acvInvalid;
                    break;
                case TSBCMSSignatureValidity.csvSignerNotFound:
                    FValidity = TSBAuthenticodeValidity.acvNoSigner;
                    break;
                // Every other result, including csvGeneralFailure, is reported as corrupted.
                default:
                    FValidity = TSBAuthenticodeValidity.acvCorrupted;
                    break;
            }
        }

        /// <summary>
        /// Data is parsed as the timestamp token for Signature. The token's hashed data must equal
        /// the hash of Signature.EncryptedDigest.
        /// </summary>
        protected internal void LoadTrusted(TElCMSSignature Signature, byte[] Data, TElCustomCertStorage LocalCertificates)
        {
            TElAuthenticodeTimestamp Self = this;
            TElCMSTimestamp Timestamp = default(TElCMSTimestamp);
            try
            {
                Timestamp = new TElCMSTimestamp(Signature, Data);
            }
            catch (Exception)
            {
                object TimestampObject = Timestamp;
                SBUtils.__Global.FreeAndNil(ref TimestampObject);
                Timestamp = (TElCMSTimestamp)TimestampObject;
                throw;
            }

            try
            {
                this.FSignatureDigest = SBUtils.__Global.CloneArray(Timestamp.Info.HashedData);
                this.FSignatureDigestAlgorithm = Timestamp.Info.HashAlgorithm;
                this.FSignatureDigestOID = SBConstants.__Global.GetOIDByHashAlgorithm(this.FSignatureDigestAlgorithm);
                this.FSigningTime = ((TElTSPInfo)Timestamp.Info).Time;
                // Only the first signer is copied. A token with no signers leaves FSigner null, so
                // no signing certificate can be matched.
                if (Timestamp.SignatureCount != 0)
                {
                    this.FSigner = new TElPKCS7Issuer();
                    this.FSigner.Assign(Timestamp[0].Signer);
                }

                this.FActualDigest = __Global.HashBuffer(this.FSignatureDigestAlgorithm, Signature.EncryptedDigest);
                if (!SBUtils.__Global.CompareContent(FActualDigest, FSignatureDigest))
                {
                    FValidity = TSBAuthenticodeValidity.acvCorrupted;
                    // Returning here still runs the finally block. No certificates are added to
                    // LocalCertificates in this case.
                    return;
                }

                if (Timestamp.Validate())
                {
                    this.FValidity = TSBAuthenticodeValidity.acvValid;
                }
                else
                {
                    this.FValidity = TSBAuthenticodeValidity.acvInvalid;
                }

                // Only certificates not yet present are added. After each Add, the entry at the
                // former Count is read back, relying on Add appending, so that the tag and
                // FSigningCertificate refer to the entry the storage holds.
                if (LocalCertificates != null)
                {
                    int LastIndex = Timestamp.Certificates.Count - 1;
                    int Index = 0;
                    if (Index <= LastIndex)
                    {
                        for (;;)
                        {
                            TElX509Certificate Certificate = Timestamp.Certificates.get_Certificates(Index);
                            if (!LocalCertificates.IsPresent(Certificate))
                            {
                                int NewCertIndex = LocalCertificates.Count;
                                LocalCertificates.Add(Certificate, false);
                                Certificate = LocalCertificates.get_Certificates(NewCertIndex);
                                // This tag is set only on certificates this loop adds.
                                Certificate.Tag = 13398;
                                if (this.FSigningCertificate == null && this.FSigner != null && SBRDN.__Global.CompareRDN(Certificate.IssuerRDN, this.FSigner.Issuer) && SBUtils.__Global.CompareContent(Certificate.SerialNumber, this.FSigner.SerialNumber))
                                {
                                    this.FSigningCertificate = Certificate;
                                }
                            }

                            if (Index == LastIndex)
                                break;
                            Index++;
                        }
                    }

                    // This call also covers certificates that were already in the storage, which
                    // the loop skipped. It returns at once if the loop already found a match.
                    Self.FindSigningCertificate(LocalCertificates);
                }
            }
            finally
            {
                object TimestampObject = (TElCMSTimestamp)Timestamp;
                SBUtils.__Global.FreeAndNil(ref TimestampObject);
                Timestamp = (TElCMSTimestamp)TimestampObject;
            }
        }

        /// <summary>
        /// Digests and the OID start empty and the algorithm starts at 0, so the properties are
        /// usable before any loader runs.
        /// </summary>
        public TElAuthenticodeTimestamp(TElAuthenticodeSignature AOwner, TSBAuthenticodeTimestampType AType)
        {
            this.FOwner = AOwner;
            FActualDigest = SBUtils.__Global.EmptyArray();
            FSignatureDigest = SBUtils.__Global.EmptyArray();
            FSignatureDigestAlgorithm = 0;
            FSignatureDigestOID = SBUtils.__Global.EmptyArray();
            FSigner = null;
            FSigningCertificate = null;
            FSigningTime = SBUtils.__Global.EmptyDateTime();
            FType = AType;
            FValidity = TSBAuthenticodeValidity.acvUnknown;
        }

        /// <summary>
        /// Frees the arrays and the signer copy. FSigningCertificate and FOwner are not freed,
        /// since they belong elsewhere.
        /// </summary>
        public override void Destroy()
        {
            SBUtils.__Global.ReleaseArray(ref FActualDigest);

            SBUtils.__Global.ReleaseArray(ref FSignatureDigest);

            SBUtils.__Global.ReleaseArray(ref FSignatureDigestOID);

            object SignerObject = FSigner;
            SBUtils.__Global.FreeAndNil(ref SignerObject);
            FSigner = (TElPKCS7Issuer)SignerObject;

            base.Destroy();
        }

        /// <summary>
        /// Removal is handled by the owning signature. With no owner this is a no-op.
        /// </summary>
        public void Remove()
        {
            if (FOwner != null)
                FOwner.RemoveTimestamp();
        }

        public byte[] ActualDigest
        {
            get { return FActualDigest; }
        }

        public TElPKCS7Issuer Signer
        {
            get { return FSigner; }
        }

        public byte[] SignatureDigest
        {
            get { return FSignatureDigest; }
        }

        public int SignatureDigestAlgorithm
        {
            get { return FSignatureDigestAlgorithm; }
        }

        public byte[] SignatureDigestOID
        {
            get { return FSignatureDigestOID; }
        }

        public TElX509Certificate SigningCertificate
        {
            get { return FSigningCertificate; }
        }

        public DateTime SigningTime
        {
            get { return FSigningTime; }
        }

        public TSBAuthenticodeTimestampType TimestampType
        {
            get { return FType; }
        }

        public TSBAuthenticodeValidity Validity
        {
            get { return FValidity; }
        }
    }
}
