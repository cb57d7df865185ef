/*
 * Runs a signature-based authentication handshake. CreateFirstState builds a DER request holding a
 * zero version, the current UTC time, an 8-byte random value and optional caller data, hashes it,
 * and wraps it in a PKCS#1 signing request for the other side. ProcessState takes the answered
 * state, unpacks the returned signature, request bytes and certificates, and rechecks the request
 * layout with ProcessTBSRequest. OnAuthStart may then veto the round. A verifying certificate is
 * chosen, in this order, from the response (only if CertStorage already holds it), from
 * CertStorage at SigningCertIndex, or from OnSigningCertNeeded. The signature over the raw request
 * bytes is checked with RSA or ECDSA, and on success an auth token is composed from the request,
 * hash algorithm and signature.
 */
using System;
using SBASN1Tree;
using SBHashFunction;
using SBCustomCertStorage;
using SBDC;
using SBUtils;
using SBDCDef;
using SBDCSec;
using SBConstants;
using SBASN1;
using SBStrUtils;
using SBRDN;
using SBRandom;
using SBX509;
using SBPublicKeyCrypto;

namespace SBDCAuth
{
    /// <summary>
    /// Overrides the two state hooks of TElCustomAuthenticator: CreateFirstState starts a round and
    /// ProcessState finishes it, and the fields below configure both.
    /// </summary>
    public class TElBasicDCAuthenticator : TElCustomAuthenticator
    {
        /// <summary>
        /// Hash algorithm used to hash the request in CreateFirstState and sent along with it.
        /// ProcessState verifies with the algorithm reported in the response, not with this field.
        /// </summary>
        protected int FHashAlgorithm;
        /// <summary>
        /// Certificates accepted for verification. When null, a certificate sent in the response is
        /// never used, and only OnSigningCertNeeded can supply one.
        /// </summary>
        protected TElCustomCertStorage FCertStorage;
        /// <summary>
        /// Index into FCertStorage of the fallback verifying certificate; a negative or
        /// out-of-range value skips this fallback.
        /// </summary>
        protected int FSigningCertIndex;
        /// <summary>
        /// Optional handler called before any certificate work; setting its flag to false aborts
        /// the round with an error.
        /// </summary>
        protected TSBDCAuthStartEvent FOnAuthStart;
        /// <summary>
        /// Optional handler that supplies a certificate when neither the response nor the storage
        /// yields one; ProcessState does not free the certificate it returns.
        /// </summary>
        protected TSBDCAuthSigningCertNeededEvent FOnSigningCertNeeded;
        /// <summary>
        /// Stamps the request with the current UTC time and Data, hashes the whole DER encoding
        /// with FHashAlgorithm, and asks the default factory for a PKCS#1 sign request carrying
        /// both the hash and the raw request bytes, so the response can return the exact bytes that
        /// were signed. Output is only passed to satisfy the ref parameter and is not read
        /// afterwards.
        /// </summary>
        protected override TElDCAsyncState CreateFirstState(byte[] Data)
        {
            byte[] RequestBytes;

            string Output = null;
            RequestBytes = CreateTBSRequest(SBUtils.__Global.UTCNow(), Data);
            byte[] Hash = TElHashFunction.Hash(FHashAlgorithm, RequestBytes, 0, (RequestBytes != null ? RequestBytes.Length : 0));
            return SBDCDef.__Global.DefaultDCRequestFactory().CreatePKCS1SignRequest("", Hash, FHashAlgorithm, true, RequestBytes, null, ref Output);
        }

        /// <summary>
        /// Starts with NextState and AuthToken cleared and result set to arFailure, so one call
        /// either succeeds or fails and never asks for a further state. A response the factory
        /// cannot parse (EElDCProcessingError) yields arFailure quietly. A malformed request or a
        /// veto from OnAuthStart raises EElAuthenticatorError. Other exceptions propagate after the
        /// finally block has freed the lists.
        /// </summary>
        protected override TSBAuthResult ProcessState(TElDCAsyncState State, ref TElDCAsyncState NextState, ref TElDCAuthToken AuthToken)
        {
            TSBAuthResult result = TSBAuthResult.arFailure;
            NextState = null;
            AuthToken = null;
            // True only while SignCert is a certificate this method loaded from the response bytes
            // and so must free; certificates from the storage or the event are left to their
            // owners.
            bool cleanUpCert = false;

            // Both lists are filled by the response parser and freed in the finally block whatever
            // the outcome.
            TElByteArrayList MTICert = new TElByteArrayList();
            TElByteArrayList Certs = new TElByteArrayList();
            TElX509Certificate SignCert = null;
            try
            {
                byte[] AuthName = null;
                byte[] AuthSignature = null;
                byte[] Request = null;
                int HashAlgorithm = 0;
                try
                {
                    // Extracts from the answered state the signer name, the hash algorithm
                    // actually used, the signature, the signed request bytes and any certificates
                    // sent along.
                    SBDCDef.__Global.DefaultDCRequestFactory().ProcessPKCS1SignResponse(State, ref AuthName, ref HashAlgorithm, ref AuthSignature, ref Request, MTICert, Certs);
                }
                catch (EElDCProcessingError)
                {
                    return result;
                }

                DateTime requestTime = new DateTime();
                byte[] requestData = null;
                // Rejects the round if the returned request is not the structure CreateTBSRequest
                // builds; the recovered time and data are then passed to both events.
                if (!ProcessTBSRequest(Request, ref requestTime, ref requestData))
                    throw new EElAuthenticatorError(4356, "Bad async state");

                // OnAuthStart sees the time and caller data recovered from the signed request
                // before any certificate is loaded.
                if (!DoAuthStart(requestData, requestTime))
                    throw new EElAuthenticatorError(4357, "Cancelled by user");

                // Only the first returned certificate is considered; any further ones are ignored.
                if (Certs.Count > 0)
                {
                    byte[] CertBytes = Certs[0];
                    SignCert = new TElX509Certificate(null);
                    try
                    {
                        SignCert.LoadFromBuffer(CertBytes, 0, (CertBytes != null ? CertBytes.Length : 0));
                        cleanUpCert = true;
                    }
                    catch (Exception ex)
                    {
                        // A certificate that fails to load is freed. Unless the global exception
                        // handler asks for a rethrow, SignCert stays null and the search falls
                        // through to the storage and event fallbacks.
                        object Tmp = SignCert;
                        SBUtils.__Global.FreeAndNil(ref Tmp);
                        SignCert = null;
                        if (SBUtils.__Global.DefaultExceptionHandler(ex))
                            throw;

                    }

                    // A certificate sent by the other side is kept only if CertStorage already
                    // contains it. Otherwise it is freed and cleanUpCert is reset, so a fallback
                    // certificate assigned below is not freed by the finally block.
                    if ((SignCert != null) && ((FCertStorage == null) || (FCertStorage.IndexOf(SignCert) < 0)))
                    {
                        object Tmp = SignCert;
                        SBUtils.__Global.FreeAndNil(ref Tmp);
                        SignCert = null;
                        cleanUpCert = false;
                    }
                }
                // Fallback is the storage certificate at SigningCertIndex, which stays owned by
                // the storage. Example: with the default index 0 and a storage of two
                // certificates, the first one is used; with index 2 the fallback is skipped.
                if ((SignCert == null) && (FCertStorage != null) && (FSigningCertIndex >= 0) && (FSigningCertIndex < FCertStorage.Count))
                    SignCert = FCertStorage.get_Certificates(FSigningCertIndex);

                // Last resort: the application supplies a certificate through OnSigningCertNeeded.
                if (SignCert == null)
                    SignCert = DoSigningCertNeeded(requestData, requestTime);

                // Having no certificate from any source ends the round as arFailure without an
                // exception.
                if (SignCert == null)
                    return result;

                // Verification runs over the raw request bytes with the hash algorithm from the
                // response.
                if (!ValidateAuthSignature(SignCert, Request, HashAlgorithm, AuthName, AuthSignature))
                    return result;

                // The token keeps the signed request, its hash algorithm and the signature, all
                // taken from the response.
                AuthToken = new TElBasicDCAuthToken();
                ((TElBasicDCAuthToken)AuthToken).Compose(Request, HashAlgorithm, AuthSignature);
                result = TSBAuthResult.arSuccess;
            }
            finally
            {
                // Runs on every exit path, including the early returns and throws above; SignCert
                // is freed only when cleanUpCert marks it as loaded here.
                object Tmp = MTICert;
                SBUtils.__Global.FreeAndNil(ref Tmp);
                MTICert = null;
                Tmp = Certs;
                SBUtils.__Global.FreeAndNil(ref Tmp);
                Certs = null;
                if (cleanUpCert)
                {
                    Tmp = SignCert;
                    SBUtils.__Global.FreeAndNil(ref Tmp);
                    SignCert = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Encodes a DER SEQUENCE of INTEGER 0, a GeneralizedTime for Time, an 8-byte random OCTET
        /// STRING and, only when Data is non-empty, Data as a fourth OCTET STRING. The random value
        /// makes two requests with the same time and data encode differently. ProcessTBSRequest
        /// accepts exactly this layout.
        /// </summary>
        protected byte[] CreateTBSRequest(DateTime Time, byte[] Data)
        {
            byte[] randomData = null;
            SBUtils.__Global.SetLength(ref randomData, 8);
            SBRandom.__Global.SBRndGenerate(randomData, 0, (randomData != null ? randomData.Length : 0));

            TElASN1ConstrainedTag obj = TElASN1ConstrainedTag.CreateInstance();
            try
            {
                obj.TagId = 0x30;

                TElASN1SimpleTag field = TElASN1CustomTag.op_Implicit(obj.GetField(obj.AddField(false)));
                // 0x02 is INTEGER; its single content byte 0 is the version value that
                // ProcessTBSRequest requires.
                field.TagId = 0x02;
                field.Content = SBUtils.__Global.GetByteArrayFromByte(0);
                field = TElASN1CustomTag.op_Implicit(obj.GetField(obj.AddField(false)));
                // 0x18 is GeneralizedTime, filled from Time.
                field.TagId = 0x18;
                field.Content = SBASN1.__Global.WriteGeneralizedTime(Time);
                field.WriteHeader = false;
                field = TElASN1CustomTag.op_Implicit(obj.GetField(obj.AddField(false)));
                // 0x04 is OCTET STRING, here holding the random bytes.
                field.TagId = 0x04;
                field.Content = randomData;
                // Null or empty Data leaves the fourth field out, and ProcessTBSRequest turns a
                // three-field request back into an empty array.
                if ((Data != null ? Data.Length : 0) > 0)
                {
                    field = TElASN1CustomTag.op_Implicit(obj.GetField(obj.AddField(false)));
                    field.TagId = 0x04;
                    field.Content = SBUtils.__Global.CloneArray(Data);
                }

                // SaveToBuffer is called twice. The first call, with no buffer, only reports the
                // needed size in len; the buffer is then sized, the second call writes the bytes,
                // and the final SetLength trims to the length actually written.
                int len = 0;
                byte[] result = null;
                obj.SaveToBuffer(ref result, 0, ref len);
                SBUtils.__Global.SetLength(ref result, len);
                obj.SaveToBuffer(ref result, 0, ref len);
                SBUtils.__Global.SetLength(ref result, len);
                return result;
            }
            finally
            {
                // The tag tree is freed on every exit, including an exception while encoding.
                object Tmp = obj;
                SBUtils.__Global.FreeAndNil(ref Tmp);
                obj = null;
            }
        }

        /// <summary>
        /// Returns false rather than throwing for any layout other than the one CreateTBSRequest
        /// writes. Time and Data are assigned only after all checks pass. The random field is
        /// type-checked but not returned.
        /// </summary>
        protected bool ProcessTBSRequest(byte[] Request, ref DateTime Time, ref byte[] Data)
        {
            bool result = false;
            TElASN1ConstrainedTag seq = TElASN1ConstrainedTag.CreateInstance();
            try
            {
                // seq acts as a container: loading one encoded SEQUENCE leaves it with exactly one
                // child, which must be a SEQUENCE (0x30).
                if (!seq.LoadFromBuffer(Request, 0, (Request != null ? Request.Length : 0)))
                    return result;

                if ((seq.Count != 1) || (!seq.GetField(0).CheckType(0x30, true)))
                    return result;

                TElASN1ConstrainedTag data = TElASN1CustomTag.op_Implicit(seq.GetField(0));
                // Requires three or four fields: INTEGER, GeneralizedTime, OCTET STRING and an
                // optional second OCTET STRING. Example: a request built from empty Data has three
                // fields and passes, while five fields, or a missing time, fail.
                if ((data.Count < 3) || (data.Count > 4) || (!data.GetField(0).CheckType(0x02, false)) || (!data.GetField(1).CheckType(0x18, false)) || (!data.GetField(2).CheckType(0x04, false)) || ((data.Count == 4) && (!data.GetField(3).CheckType(0x04, false))))
                    return result;

                // The version must read as 0, matching CreateTBSRequest.
                if (SBASN1Tree.__Global.ASN1ReadInteger(TElASN1CustomTag.op_Implicit(data.GetField(0))) != 0)
                    return result;

                // The GeneralizedTime text is read from the tag content as UTF-8 and converted to
                // a DateTime.
                Time = SBUtils.__Global.GeneralizedTimeToDateTime(SBStrUtils.__Global.UTF8ToStr(TElASN1CustomTag.op_Implicit(data.GetField(1)).Content));
                // A fourth field carries the caller data; without it, Data becomes an empty array
                // rather than null.
                if (data.Count == 4)
                {
                    Data = SBUtils.__Global.CloneArray(TElASN1CustomTag.op_Implicit(data.GetField(3)).Content);
                }
                else
                {
                    Data = SBUtils.__Global.EmptyArray();
                }

                result = true;
            }
            finally
            {
                object Tmp = seq;
                SBUtils.__Global.FreeAndNil(ref Tmp);
                seq = null;
            }

            return result;
        }

        /// <summary>
        /// Returns true when no OnAuthStart handler is attached; a handler vetoes by setting
        /// allowAuth to false.
        /// </summary>
        protected bool DoAuthStart(byte[] Data, DateTime StartTime)
        {
            bool allowAuth = true;

            if (FOnAuthStart != null)
                FOnAuthStart(this, Data, StartTime, ref allowAuth);

            return allowAuth;
        }

        /// <summary>
        /// Returns null when no handler is attached or the handler leaves cert unset, which
        /// ProcessState treats as failure.
        /// </summary>
        protected TElX509Certificate DoSigningCertNeeded(byte[] Data, DateTime StartTime)
        {
            TElX509Certificate cert = null;
            if (FOnSigningCertNeeded != null)
                FOnSigningCertNeeded(this, Data, StartTime, ref cert);

            return cert;
        }

        /// <summary>
        /// Verifies a PKCS#1 signature over the whole TBS buffer; with InputIsHash false, the
        /// engine hashes TBS itself using HashAlgorithm. A VerifyDetached result of 0 counts as
        /// valid. Any other code, or an exception the global handler does not rethrow, yields
        /// false.
        /// </summary>
        protected bool ValidateAuthSignatureRSA(TElX509Certificate Cert, byte[] TBS, int HashAlgorithm, byte[] Hash, byte[] Signature)
        {
            bool result = false;

            try
            {
                TElRSAPublicKeyCrypto Crypto = new TElRSAPublicKeyCrypto();
                try
                {
                    Crypto.KeyMaterial = Cert.KeyMaterial;
                    Crypto.CryptoType = TSBRSAPublicKeyCryptoType.rsapktPKCS1;
                    Crypto.HashAlgorithm = HashAlgorithm;
                    Crypto.InputIsHash = false;

                    result = (Crypto.VerifyDetached(TBS, 0, (TBS != null ? TBS.Length : 0), Signature, 0, (Signature != null ? Signature.Length : 0)) == 0);
                }
                finally
                {
                    object Tmp = Crypto;
                    SBUtils.__Global.FreeAndNil(ref Tmp);
                    Crypto = null;
                }
            }
            catch (Exception ex)
            {
                if (SBUtils.__Global.DefaultExceptionHandler(ex))
                    throw;

            }

            return result;
        }

        /// <summary>
        /// Same contract as the RSA check, with the engine hashing TBS by HashAlgorithm. The
        /// certificate key is first assigned into a separate EC key object that this method creates
        /// and frees, and that object is given to the engine.
        /// </summary>
        protected bool ValidateAuthSignatureECDSA(TElX509Certificate Cert, byte[] TBS, int HashAlgorithm, byte[] Hash, byte[] Signature)
        {
            bool result = false;

            try
            {
                TElECDSAPublicKeyCrypto Crypto = new TElECDSAPublicKeyCrypto();
                try
                {
                    TElECKeyMaterial KeyMaterial = new TElECKeyMaterial();
                    try
                    {
                        KeyMaterial.Assign(Cert.KeyMaterial);
                        Crypto.InputIsHash = false;
                        Crypto.KeyMaterial = KeyMaterial;
                        Crypto.HashAlgorithm = HashAlgorithm;

                        result = (Crypto.VerifyDetached(TBS, 0, (TBS != null ? TBS.Length : 0), Signature, 0, (Signature != null ? Signature.Length : 0)) == 0);
                    }
                    finally
                    {
                        object Tmp = KeyMaterial;
                        SBUtils.__Global.FreeAndNil(ref Tmp);
                        KeyMaterial = null;
                    }
                }
                finally
                {
                    object Tmp = Crypto;
                    SBUtils.__Global.FreeAndNil(ref Tmp);
                    Crypto = null;
                }
            }
            catch (Exception ex)
            {
                if (SBUtils.__Global.DefaultExceptionHandler(ex))
                    throw;

            }

            return result;
        }

        /// <summary>
        /// Chooses the verifier by the certificate's key type; a key that is neither RSA nor EC, or
        /// no key material at all, fails verification.
        /// </summary>
        protected bool ValidateAuthSignature(TElX509Certificate Cert, byte[] TBS, int HashAlgorithm, byte[] Hash, byte[] Signature)
        {
            if (Cert.KeyMaterial is TElRSAKeyMaterial)
                return ValidateAuthSignatureRSA(Cert, TBS, HashAlgorithm, Hash, Signature);
            else
                if (Cert.KeyMaterial is TElECKeyMaterial)
                return ValidateAuthSignatureECDSA(Cert, TBS, HashAlgorithm, Hash, Signature);
            else
                return false;
        }
        #region Class TElBasicDCAuthenticator

        /// <summary>
        /// Defaults are the hash algorithm constant used by CreateFirstState and index 0, so the
        /// first certificate of CertStorage becomes the fallback verifier once a storage is set.
        /// </summary>
        public TElBasicDCAuthenticator()
        {
            FHashAlgorithm = 28932;

            FSigningCertIndex = 0;
        }

        /// <summary>
        /// Adds nothing to the base cleanup; CertStorage and the certificates it holds are not
        /// freed here.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Affects only requests created after it is set; responses are verified with the algorithm
        /// they report.
        /// </summary>
        public int HashAlgorithm
        {
            get
            {
                return FHashAlgorithm;
            }
            set
            {
                FHashAlgorithm = value;
            }
        }

        /// <summary>
        /// This class never frees the storage. Setting it to null disables both storage-based ways
        /// of finding a certificate.
        /// </summary>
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

        public int SigningCertIndex
        {
            get
            {
                return FSigningCertIndex;
            }
            set
            {
                FSigningCertIndex = value;
            }
        }

        public TSBDCAuthStartEvent OnAuthStart
        {
            get
            {
                return FOnAuthStart;
            }
            set
            {
                FOnAuthStart = value;
            }
        }

        public TSBDCAuthSigningCertNeededEvent OnSigningCertNeeded
        {
            get
            {
                return FOnSigningCertNeeded;
            }
            set
            {
                FOnSigningCertNeeded = value;
            }
        }
        #endregion
    }

    /// <summary>
    /// Raised by ProcessState for a malformed signed request or a veto from OnAuthStart; every
    /// constructor forwards its arguments unchanged to the base error type.
    /// </summary>
    internal class EElAuthenticatorError : ESecureBlackboxError
    {
        public EElAuthenticatorError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {}

        public EElAuthenticatorError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {}

        public EElAuthenticatorError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {}

        public EElAuthenticatorError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) {}

        public EElAuthenticatorError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) {}

        public EElAuthenticatorError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4) {}

        public EElAuthenticatorError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3) {}

        public EElAuthenticatorError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3) {}

        public EElAuthenticatorError(int AErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {}

        public EElAuthenticatorError(int AErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {}

        public EElAuthenticatorError(int AErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {}

        public EElAuthenticatorError(int AErrorCode, string AMessageFormat, string Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {}

        public EElAuthenticatorError(int AErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, AMessageFormat, Param1) {}

        public EElAuthenticatorError(int AErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, AMessageFormat, Param1) {}

        public EElAuthenticatorError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage) {}

        public EElAuthenticatorError(int AErrorCode, string AMessage, Exception InnerException) : base(AErrorCode, AMessage, InnerException) {}

        public EElAuthenticatorError(int AErrorCode, int ASupplErrorCode, string AMessage) : base(AErrorCode, ASupplErrorCode, AMessage) {}

        public EElAuthenticatorError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage) {}

        public EElAuthenticatorError(string AMessage) : base(AMessage) {}
    }


    /// <summary>
    /// Every constructor forwards its arguments unchanged to the base error type.
    /// </summary>
    internal class EElDCAuthTokenError : ESecureBlackboxError
    {
        public EElDCAuthTokenError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {}

        public EElDCAuthTokenError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {}

        public EElDCAuthTokenError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {}

        public EElDCAuthTokenError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) {}

        public EElDCAuthTokenError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) {}

        public EElDCAuthTokenError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4) {}

        public EElDCAuthTokenError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3) {}

        public EElDCAuthTokenError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3) {}

        public EElDCAuthTokenError(int AErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {}

        public EElDCAuthTokenError(int AErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {}

        public EElDCAuthTokenError(int AErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {}

        public EElDCAuthTokenError(int AErrorCode, string AMessageFormat, string Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {}

        public EElDCAuthTokenError(int AErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, AMessageFormat, Param1) {}

        public EElDCAuthTokenError(int AErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, AMessageFormat, Param1) {}

        public EElDCAuthTokenError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage) {}

        public EElDCAuthTokenError(int AErrorCode, string AMessage, Exception InnerException) : base(AErrorCode, AMessage, InnerException) {}

        public EElDCAuthTokenError(int AErrorCode, int ASupplErrorCode, string AMessage) : base(AErrorCode, ASupplErrorCode, AMessage) {}

        public EElDCAuthTokenError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage) {}

        public EElDCAuthTokenError(string AMessage) : base(AMessage) {}
    }

}
