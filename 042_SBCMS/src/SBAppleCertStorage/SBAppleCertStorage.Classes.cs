/*
 * Runs an Apple Security Framework trust evaluation of one certificate on a worker thread and
 * reports the verdict as text. Execute builds a basic X.509 policy and a trust object for the
 * certificate, sets an empty custom anchor list while keeping the system anchors, and evaluates.
 * It then turns the outcome into a message and passes the message and the raw result to the
 * ShowResult callback. Finally it releases the native policy and trust handles and tells the
 * owning storage that the thread has finished. A nested MetaClass offers one shared instance that
 * can construct the thread.
 */
using System;
using SBTypes;
using SBRDN;
using SBPKCS7;
using SBPKCS12;
using SBX509;
using SBX509Ext;
using SBPublicKeyCrypto;
using SBEncoding;
using SBCustomCertStorage;
using SBUtils;
using SBConstants;
using SBStrUtils;
using SBOCSPCommon;
using SBWinCertStorage;
using SBAppleCertStorage;
using SBOCSPClient;
using SBBlowfish;
using SBTSPCommon;
using SBMessages;
using SBTSPClient;
using SBASN1Tree;
using SBSymmetricCrypto;
using SBAlgorithmIdentifier;
using SBRandom;
using SBPEM;
using SBHashFunction;

namespace SBAppleCertStorage
{
    #region TElEvaluateThread

    internal class TElEvaluateThread: SBThreading.TElThread
    {
        /// <summary>
        /// Starts every message built from a failed native call, so these read differently from the
        /// trust verdicts that ResToStr sets.
        /// </summary>
        private const string AppleErrorPrefix = "Failed to validate certificate due to Apple Security Framework error: ";

        private TElAppleCertStorage FOwner;
        private IntPtr FCert;
        /// <summary>
        /// Native handles created in Execute and set back to zero each time they are released.
        /// </summary>
        private IntPtr FTrust;
        private IntPtr FPolicy;
        private SBAppleCommon.SB_SecTrustResultType FRes;
        private string FResStr;
        private TElEvaluationResultEvent FShowResult;

        public TElEvaluateThread(TElAppleCertStorage owner, IntPtr cert) : base(true)
        {
            FOwner = owner;
            FCert = cert;
            FTrust = IntPtr.Zero;
            FPolicy = IntPtr.Zero;
            FResStr = "";
        }

        public TElEvaluationResultEvent ShowResult
        {
            get { return FShowResult; }
            set { FShowResult = value; }
        }

        /// <summary>
        /// For a nonzero status such as -50, the text is the prefix, then "-50", a space, and the
        /// platform's description of that status.
        /// </summary>
        private string StatusErrorText(int status)
        {
            return AppleErrorPrefix + SBStrUtils.__Global.IntToStr(status) + " " + SBAppleCommon.__Global.GetOSStatusString(status);
        }

        /// <summary>
        /// Writes the text for FRes into FResStr. kSecTrustResultConfirm and any unlisted value
        /// leave FResStr unchanged. On the success path nothing else has set it, so it stays the
        /// empty string from the constructor.
        /// </summary>
        private void ResToStr()
        {
            switch (FRes)
            {
                case SBAppleCommon.SB_SecTrustResultType.kSecTrustResultInvalid:
                    FResStr = "Invalid settings or result";
                    break;
                case SBAppleCommon.SB_SecTrustResultType.kSecTrustResultProceed:
                    FResStr = "Valid (implicitly or excplicitly by user)";
                    break;
                case SBAppleCommon.SB_SecTrustResultType.kSecTrustResultConfirm:
                    break;
                case SBAppleCommon.SB_SecTrustResultType.kSecTrustResultDeny:
                    FResStr = "Not valid (implicitly or excplicitly by user)";
                    break;
                case SBAppleCommon.SB_SecTrustResultType.kSecTrustResultUnspecified:
                    FResStr = "Implicitly valid (user intent wasnot explicitly specified)";
                    break;
                case SBAppleCommon.SB_SecTrustResultType.kSecTrustResultRecoverableTrustFailure:
                    FResStr = "Not valid (trust policy failure; user could set as trusted explicitly)";
                    break;
                case SBAppleCommon.SB_SecTrustResultType.kSecTrustResultFatalTrustFailure:
                    FResStr = "Not valid (trust failure; user could not set as trusted explicitly)";
                    break;
                case SBAppleCommon.SB_SecTrustResultType.kSecTrustResultOtherError:
                    FResStr = "Not trust evaluation error";
                    break;
            }
        }

        protected override void Execute()
        {
            FPolicy = SBAppleCommon.__Global.SB_SecPolicyCreateBasicX509();
            // FTrust is filled through the ref argument. A zero status with a zero handle is still
            // treated as a failure below.
            int status = SBAppleCommon.__Global.SB_SecTrustCreateWithCertificates(FCert, FPolicy, ref FTrust);
            if (status != 0 || FTrust == IntPtr.Zero)
            {
                if (status != 0)
                    FResStr = StatusErrorText(status);
                else
                    FResStr = AppleErrorPrefix + "No result objects from Apple Security Framework API";
            }
            else
            {
                IntPtr callBacks = SBAppleCommon.__Global.SB_kCFTypeArrayCallBacks();
                // An empty anchor array, combined with AnchorCertificatesOnly set to false below,
                // means evaluation uses the system's own trusted roots.
                IntPtr anchors = SBAppleCommon.__Global.SB_CFArrayCreate(SBAppleCommon.__Global.SB_kCFAllocatorDefault(), IntPtr.Zero, 0, callBacks);
                status = SBAppleCommon.__Global.SB_SecTrustSetAnchorCertificates(FTrust, anchors);
                // Each later call runs only while status is still zero, so the status reported is
                // the one from the first call that failed.
                if (status == 0)
                    status = SBAppleCommon.__Global.SB_SecTrustSetAnchorCertificatesOnly(FTrust, false);
                if (status == 0)
                    status = SBAppleCommon.__Global.SB_SecTrustEvaluate(FTrust, ref FRes);

                if (status != 0)
                    FResStr = StatusErrorText(status);
                else
                    ResToStr();
            }

            // The callback runs on this worker thread, before the native handles are freed.
            if (FShowResult != null)
                DoShowResult();

            SBAppleCommon.__Global.FreeCF(FPolicy);
            FPolicy = IntPtr.Zero;
            SBAppleCommon.__Global.FreeCF(FTrust);
            FTrust = IntPtr.Zero;
            // The owner is notified last, after the native handles are released.
            FOwner.OnThreadTerminate(this);
        }

        protected void DoShowResult()
        {
            if (FShowResult != null)
                FShowResult(this, FResStr, FRes);
        }

        /// <summary>
        /// Releases the same handles and notifies the owner, as the end of Execute does. After
        /// Execute has finished, both handles are already zero at this point.
        /// </summary>
        public void Destroy()
        {
            SBAppleCommon.__Global.FreeCF(FPolicy);
            FPolicy = IntPtr.Zero;
            SBAppleCommon.__Global.FreeCF(FTrust);
            FTrust = IntPtr.Zero;
            FOwner.OnThreadTerminate(this);
        }

        public override SBThreading.TElThread.MetaClass GetMetaClass()
        {
            return MetaClass.fInstance;
        }

        public class MetaClass : SBThreading.TElThread.MetaClass
        {
            /// <summary>
            /// The single shared instance, created once by the static constructor.
            /// </summary>
            internal static readonly MetaClass fInstance;

            public MetaClass() { }

            public static MetaClass Instance { get { return fInstance; } }

            public override Type ActualType { get { return typeof(TElEvaluateThread); } }

            static MetaClass() { fInstance = new MetaClass(); }

            /// <summary>
            /// Builds a thread for the given owner and native certificate handle, exactly as the
            /// constructor does.
            /// </summary>
            public object @new(TElAppleCertStorage owner, IntPtr cert)
            {
                return new TElEvaluateThread(owner, cert);
            }

        }

    }

    #endregion
}
