/*
 * Holds time-stamp details. The serial number, time and accuracy in seconds, milliseconds and
 * microseconds can be set, while the nonce, hash algorithm and TSA name are exposed read-only from
 * fields. A nested MetaClass singleton, built once in its static constructor, reports
 * TElServerTSPInfo as its actual type and creates new instances. GetMetaClass returns that
 * singleton.
 */
namespace SBTSPServer {
	using System;
	using System.ComponentModel;
	using System.Runtime.InteropServices;
	using SBUtils;
	
	using SBCustomCertStorage;
	using SBPublicKeyCrypto;
	using SBSharedResource;
	using SBCAdES;
	using SBX509Ext;
	using SBX509;
	using SBTSPCommon;

    [ToolboxItem(false)]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public partial class TElServerTSPInfo : TElTSPInfo {
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        public new class MetaClass : TElTSPInfo.MetaClass
        {
            /// <summary>
            /// Set once by the static constructor and returned by both Instance and GetMetaClass.
            /// </summary>
            internal static readonly TElServerTSPInfo.MetaClass instance;

            protected internal MetaClass() : base() { }

            public new static TElServerTSPInfo.MetaClass Instance
            {
                get
                {
                    return MetaClass.instance;
                }
            }

            static MetaClass()
            {
                MetaClass.instance = new TElServerTSPInfo.MetaClass();
            }

            public override Type ActualType
            {
                get
                {
                    return typeof(TElServerTSPInfo);
                }
            }

            public override object @new()
            {
                return new TElServerTSPInfo();
            }
        }

        public override TElTSPInfo.MetaClass GetMetaClass() { return TElServerTSPInfo.MetaClass.instance; }

        /// <summary>
        /// Exposed only through the read-only HashAlgorithm property.
        /// </summary>
        protected internal int FHashAlgorithm;

        public TElServerTSPInfo() : base()
        {
        }

        /// <summary>
        /// Nonce and TSAName are overridden with getters only, so this class offers no setter for
        /// them.
        /// </summary>
        public override byte[] Nonce { get { return FNonce; } }

        public int HashAlgorithm { get { return FHashAlgorithm; } }

        /// <summary>
        /// The serial number the next token carries (RFC 3161, 2.4.2: unique among the tokens of
        /// this authority).
        /// </summary>
        public new byte[] SerialNumber
        {
            get { return FSerialNumber; }
            // Unlike the other setters, this one passes the value through CloneArray before
            // storing it. Because new hides the base SerialNumber, code that holds the object as
            // TElTSPInfo reaches the base member instead.
            set { FSerialNumber = SBUtils.__Global.CloneArray(value); }
        }

        public DateTime Time
        {
            get
            {
                return FTime;
            }
            set
            {
                FTime = value;
            }
        }

        /// <summary>
        /// Accuracy is held as three separate integers, and each setter stores its value as given.
        /// </summary>
        public int AccuracySec
        {
            get
            {
                return FAccuracySec;
            }
            set
            {
                FAccuracySec = value;
            }
        }

        public int AccuracyMilli
        {
            get
            {
                return FAccuracyMilli;
            }
            set
            {
                FAccuracyMilli = value;
            }
        }

        public int AccuracyMicro
        {
            get
            {
                return FAccuracyMicro;
            }
            set
            {
                FAccuracyMicro = value;
            }
        }

        public override TElGeneralName TSAName { get { return FTSAName; } }
    }
}
