using System;
using System.Runtime.InteropServices;

using SBUtils;
using SBX509;
using SBStrUtils;
using SBCRL;
using SBASN1;
using SBASN1Tree;
using SBRandom;
using SBPublicKeyCrypto;
using SBRSA;
using SBDSA;
using SBSymmetricCrypto;
using SBConstants;
using SBOCSPClient;
using SBOCSPCommon;
using SBWinCrypt;
using SBMIME;
using SBCryptoProv;

namespace SBCMS {
    public enum TSBCMSItemType {  citCertificate, citCRL, citOCSPResponse, citTimestamp }

    public enum TSBCMSSignatureState {  cssSigned, cssUnsigned }

    public enum TSBCMSSignerIdentifierType {  sitESSCertID, sitOtherCertID }

    public enum TSBCMSSigningCertificateType {  sctESSSigningCertificate, sctOtherSigningCertificate }

    public enum TSBCMSTimestampType {  cvtGeneric, cvtESC, cvtCertsAndCRLs, cvtArchive }

    public delegate void TSBCMSBeforeSignEvent(System.Object Sender, TElPublicKeyCrypto Crypto);

    public delegate void TSBCMSBeforeVerifyEvent(System.Object Sender, TElPublicKeyCrypto Crypto);

    public delegate void TSBCMSCRLNeededEvent(System.Object Sender, TElCMSCRLValidatedID ID, TElX509Certificate Cert, ref TElCertificateRevocationList Crl);

    public delegate void TSBCMSCertificateTrustedEvent(System.Object Sender, TElX509Certificate Cert, ref bool Trusted);

    public delegate void TSBCMSItemValidatedEvent(System.Object Sender, TSBCMSItemType ItemType, object Item, ref bool Valid);

    public delegate void TSBCMSOCSPResponseNeededEvent(System.Object Sender, TElCMSOCSPResponsesID ID, TElX509Certificate Cert, ref TElOCSPResponse Ocsp);

    public enum TSBASN1DirectoryStringEncoding {  dseTeletexString, dsePrintableString, dseUniversalString, dseUTF8String, dseBMPString }

    public enum TSBSigPolicyQualifierType {  spqtURI, spqtUserNotice, spqtCustom }

#if KEPT_OUT_REPEAT // repeat of SBCMS.TElCMSContentHash; the copy built is in 061_SBX509Ext/src/SBCMS/SBCommonCMSUtils.cs
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElCMSContentHash {
        private int[] FHashAlgorithms;
        private byte[][] FHashValues;
        
        public TElCMSContentHash() : base() {
            Clear();
        }
        
        
        public void Clear() {
            SBUtils.__Global.SetLength(ref FHashAlgorithms, 0);
            SBUtils.__Global.SetLength(ref FHashValues, 0);
        }
        
        /// <summary>
        /// Returns an empty buffer when no hash has been set for the algorithm.
        /// </summary>
        public byte[] GetHash(int Alg) {
            int i;
            byte[] result = SBUtils.__Global.EmptyBuffer;
            for (i = 0; i <= (FHashAlgorithms == null ? 0 : FHashAlgorithms.Length) - 1; i++) {
                if (FHashAlgorithms[i] == Alg) {
                    // The stored array itself is returned, not a copy, so changing it changes the
                    // stored hash.
                    result = FHashValues[i];
                    break;
                }
            }
            return result;
        }
        
        /// <summary>
        /// Replaces the hash of an algorithm already present; otherwise grows both arrays by one
        /// and appends. The value is cloned, so later changes to the caller's buffer have no
        /// effect.
        /// </summary>
        public void SetHash(int Alg, byte[] Value) {
            int i;
            for (i = 0; i <= (FHashAlgorithms == null ? 0 : FHashAlgorithms.Length) - 1; i++) {
                if (FHashAlgorithms[i] == Alg) {
                    FHashValues[i] = SBUtils.__Global.CloneBuffer(Value);
                    return;
                }
            }
            var tmp = (FHashAlgorithms == null ? 0 : FHashAlgorithms.Length);
            // Both arrays must grow together to keep the index of an algorithm matching the index
            // of its hash; for example with 2 entries the new one goes at index 2 and both lengths
            // become 3.
            SBUtils.__Global.SetLength(ref FHashAlgorithms, tmp + 1);
            SBUtils.__Global.SetLength(ref FHashValues, tmp + 1);
            FHashAlgorithms[tmp] = Alg;
            FHashValues[tmp] = SBUtils.__Global.CloneBuffer(Value);
        }
    }
#endif
}
