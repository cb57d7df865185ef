/*
 * Wraps the RC2 block cipher as a built-in symmetric crypto engine with a fixed 8-byte block. Key
 * material is checked in SetKeyMaterial. InitializeEncryption or InitializeDecryption then expands
 * the key into FKey. After that, the base class calls EncryptBlock or DecryptBlock once per block,
 * and both read that expanded key. A nested MetaClass singleton acts as the factory and reports
 * supported algorithms and default lengths. The static helpers on the outer class forward to that
 * singleton.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using SBTypes;
using SBConstants;
using SBASN1Tree;
using SBSymmetricCrypto;
using SBUtils;
using SBRC2;
using SBCryptoProv;
using static SBUtils.__Global;
using static SBConstants.__Global;
using static SBStrUtils.__Global;

namespace SBCryptoProvBuiltInSym
{
// IMPLEMENTATION: TElBuiltInRC2SymmetricCrypto

    /// <summary>
    ///   <para>The symmetric cipher engine working in software.</para>
    /// </summary>
    /// <remarks>
    ///   <para>The <b>TElBuiltInRC2SymmetricCrypto</b> uses the built-in RC2 cipher engine to 
    /// encrypt and decrypt data.</para>
    /// </remarks>
    public class TElBuiltInRC2SymmetricCrypto : TElBuiltInSymmetricCrypto {
        /// <summary>
        /// Expanded RC2 key schedule of 64 16-bit words. It is filled by ExpandKey during
        /// initialization and must be set before any block is processed.
        /// </summary>
        protected UInt16[] FKey;

        /// <summary>
        /// Accepts either no IV or an IV of exactly one 8-byte block, and a key of 1 to 16 bytes.
        /// For example, a 17-byte key or a 16-byte IV throws before the base class stores the
        /// material.
        /// </summary>
        protected override void SetKeyMaterial(TElCustomCryptoKey Material)
        {
          int BufLen = Material.IV == null ? 0 : Material.IV.Length;
          if (!((BufLen == 0) || ((BufLen == 8))))
              throw new EElSymmetricCryptoError("Invalid key material");

          int KeyLen = Material.Value == null ? 0 : Material.Value.Length;
          if ((KeyLen < 1) || (KeyLen > 16))
              throw new EElSymmetricCryptoError("Invalid key material");

          base.SetKeyMaterial(Material);
        }


        /// <summary>
        /// Processes exactly one 8-byte block starting at Index. It copies the block into a scratch
        /// buffer, encrypts it with FKey, and copies the 8 result bytes to OutBuffer at OutIndex.
        /// </summary>
        protected override void EncryptBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex)
        {
            byte[] InBuf = new byte[8];
            byte[] DestBuf = new byte[8];
            Move(Buffer, Index, InBuf, 0, 8);
            SBRC2.__Global.Encrypt(InBuf, FKey, ref DestBuf);
            Move(DestBuf, 0, OutBuffer, OutIndex, 8);
        }


        /// <summary>
        /// Mirror of EncryptBlock that runs the RC2 decryption routine on one 8-byte block, using
        /// the same key schedule.
        /// </summary>
        protected override void DecryptBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex)
        {
            byte[] InBuf = new byte[8];
            byte[] DestBuf = new byte[8];
            Move(Buffer, Index, InBuf, 0, 8);
            SBRC2.__Global.Decrypt(InBuf, FKey, ref DestBuf);
            Move(DestBuf, 0, OutBuffer, OutIndex, 8);
        }


        /// <summary>
        /// Only the RC2 algorithm ID is accepted. Any other ID throws after the base constructor
        /// has already run.
        /// </summary>
        public TElBuiltInRC2SymmetricCrypto(int AlgID, [DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)]TSBBuiltInSymmetricCryptoMode Mode)
            : base(Mode)
        {
            if (AlgID == SB_ALGORITHM_CNT_RC2)
               FBlockSize = 8;
            else
               throw new EElSymmetricCryptoError(String.Format("Unsupported algorithm ({0})", AlgID)); 
        }


        /// <summary>
        /// Only the RC2-CBC OID is accepted, and only with the default or CBC mode. Any other mode
        /// or OID throws.
        /// </summary>
        public TElBuiltInRC2SymmetricCrypto(byte[] AlgOID, [DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)]TSBBuiltInSymmetricCryptoMode Mode)
            : base(AlgOID, Mode)
        {
            if (CompareContent(AlgOID, SBConstants.__Global.SB_OID_RC2_CBC))
              {
                switch (Mode)
                {
                    case TSBBuiltInSymmetricCryptoMode.cmDefault:
                    case TSBBuiltInSymmetricCryptoMode.cmCBC:
                        break;
                    default:
                        throw new EElSymmetricCryptoError("Invalid cipher mode of operation");
                }

                FOID = AlgOID;
                FBlockSize = 8;
            }
            else
                throw new EElSymmetricCryptoError(String.Format("Unsupported algorithm ({0})", OIDToStr(AlgOID))); 
        }


        /// <summary>
        /// Parameterless-algorithm form that delegates to the algorithm-ID constructor with the RC2
        /// ID.
        /// </summary>
        public TElBuiltInRC2SymmetricCrypto([DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)]TSBBuiltInSymmetricCryptoMode Mode)
            : this(SB_ALGORITHM_CNT_RC2, Mode)
        { }


        /// <summary>
        /// Runs the base initialization first. It then reuses the existing 64-word schedule array
        /// when the length is right, allocating only when the array is missing or a different size.
        /// Finally it expands the current key material into it.
        /// </summary>
        public override void InitializeEncryption()
        {
            base.InitializeEncryption();

            if (FKey == null || (FKey.Length != 64))
                FKey = new UInt16[64];

            SBRC2.__Global.ExpandKey(FKeyMaterial.Value, ref FKey);
        }


        /// <summary>
        /// Same key-schedule preparation as InitializeEncryption. The schedule itself does not
        /// depend on the direction.
        /// </summary>
        public override void InitializeDecryption()
        {
            base.InitializeDecryption();

            if (FKey == null || (FKey.Length != 64))
                FKey = new UInt16[64];

            SBRC2.__Global.ExpandKey(FKeyMaterial.Value, ref FKey);
        }


        /// <summary>
        /// Factory and capability descriptor for this engine. One instance is created by the static
        /// constructor and exposed through Instance.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public new class MetaClass : TElBuiltInSymmetricCrypto.MetaClass
        {
            protected internal MetaClass()
                : base()
            { }


            private static MetaClass _instance = null;

            public static MetaClass Instance
            {
                [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
                get { return _instance; }
            }


            static MetaClass()
            {
                _instance = new MetaClass();
            }


            public override Type ActualType
            {
                [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
                get { return typeof(TElBuiltInRC2SymmetricCrypto); }
            }


            public override object @new([DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)]TSBBuiltInSymmetricCryptoMode Mode)
            {
                return new TElBuiltInRC2SymmetricCrypto(Mode);
            }


            public override object @new(byte[] AlgOID, [DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)]TSBBuiltInSymmetricCryptoMode Mode)
            {
                return new TElBuiltInRC2SymmetricCrypto(AlgOID, Mode);
            }


            public override object @new(int AlgID, [DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)]TSBBuiltInSymmetricCryptoMode Mode)
            {
                return new TElBuiltInRC2SymmetricCrypto(AlgID, Mode);
            }


            /// <summary>
            /// Always reports a 16-byte key and an 8-byte block, whatever OID is passed.
            /// </summary>
            protected internal override void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, 
                ref int BlockLen)
            {
                KeyLen = 16;
                BlockLen = 8;
            }


            protected internal override void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, 
                ref int BlockLen)
            {
                KeyLen = 16;
                BlockLen = 8;
            }


            /// <summary>
            /// True only for content equal to the RC2-CBC OID.
            /// </summary>
            protected internal override bool IsAlgorithmSupported(byte[] AlgOID)
            {
                if (CompareContent(AlgOID, SBConstants.__Global.SB_OID_RC2_CBC)) 
                    return true;

                return false;
            }


            protected internal override bool IsAlgorithmSupported(int AlgID)
            {
                if (AlgID == SB_ALGORITHM_CNT_RC2) 
                    return true;

                return false;
            }
        }


        /// <summary>
        /// Static forwarders to the MetaClass singleton, so callers can query defaults and support
        /// without an instance.
        /// </summary>
        protected static void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, 
            ref int BlockLen)
        {
            MetaClass.Instance.GetDefaultKeyAndBlockLengths(OID, ref KeyLen, 
                ref BlockLen);
        }


        protected static void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, 
            ref int BlockLen)
        {
            MetaClass.Instance.GetDefaultKeyAndBlockLengths(AlgID, ref KeyLen, ref BlockLen);
        }


        protected static bool IsAlgorithmSupported(byte[] AlgOID)
        {
            return MetaClass.Instance.IsAlgorithmSupported(AlgOID);
        }


        protected static bool IsAlgorithmSupported(int AlgID)
        {
            return MetaClass.Instance.IsAlgorithmSupported(AlgID);
        }


        public override TElBuiltInSymmetricCrypto.MetaClass GetMetaClass()
        {
            return TElBuiltInRC2SymmetricCrypto.MetaClass.Instance; 
        }
    }
}
