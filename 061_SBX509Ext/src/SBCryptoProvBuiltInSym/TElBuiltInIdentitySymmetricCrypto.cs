/*
 * Implements a pass-through symmetric cipher: encrypting and decrypting a block both copy Size
 * bytes from input to output unchanged. Every constructor sets a block size of 1 and a key size of
 * 0, and the MetaClass reports the algorithm as a stream cipher. The static helpers forward to the
 * MetaClass singleton, which also decides which OID or numeric ID selects this class.
 */
using System;
using SBConstants;
using SBCryptoProv;
using SBUtils;

namespace SBCryptoProvBuiltInSym
{
    public class TElBuiltInIdentitySymmetricCrypto : TElBuiltInSymmetricCrypto
    {
        /// <summary>
        /// Stores the key object without checking it; the block methods never read it.
        /// </summary>
        protected override void SetKeyMaterial(TElCustomCryptoKey Material)
        {
            FKeyMaterial = Material;
        }

        protected override void EncryptBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex, int Size)
        {
            // Bytes are copied unchanged, so the output equals the input for any Size.
            SBUtils.__Global.Move(Buffer, Index, OutBuffer, OutIndex, Size);
        }

        protected override void DecryptBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex, int Size)
        {
            // Same copy as EncryptBlock, which makes decryption the exact inverse of encryption.
            SBUtils.__Global.Move(Buffer, Index, OutBuffer, OutIndex, Size);
        }

        public TElBuiltInIdentitySymmetricCrypto(int AlgID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
            : base(Mode)
        {
            // Zero key size and one-byte blocks; the AlgID argument does not change these values.
            FKeySize = 0;
            FBlockSize = 1;
        }

        public TElBuiltInIdentitySymmetricCrypto(byte[] AlgOID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
            : base(Mode)
        {
            FKeySize = 0;
            FBlockSize = 1;
        }

        public TElBuiltInIdentitySymmetricCrypto(TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
            : base(Mode)
        {
            FKeySize = 0;
            FBlockSize = 1;
        }

        /// <summary>
        /// Nothing to set up, because no key schedule or running state is used.
        /// </summary>
        public override void InitializeEncryption()
        {
        }

        public override void InitializeDecryption()
        {
        }

        public override TElBuiltInSymmetricCrypto.MetaClass GetMetaClass()
        {
            return TElBuiltInIdentitySymmetricCrypto.MetaClass.instance;
        }

        /// <summary>
        /// These static helpers forward to the MetaClass singleton, so callers without an instance
        /// get the same answers.
        /// </summary>
        protected static void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
        {
            TElBuiltInIdentitySymmetricCrypto.MetaClass.instance.GetDefaultKeyAndBlockLengths(OID, ref KeyLen, ref BlockLen);
        }

        protected static void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
        {
            TElBuiltInIdentitySymmetricCrypto.MetaClass.instance.GetDefaultKeyAndBlockLengths(AlgID, ref KeyLen, ref BlockLen);
        }

        protected static bool IsAlgorithmSupported(byte[] AlgOID)
        {
            return TElBuiltInIdentitySymmetricCrypto.MetaClass.instance.IsAlgorithmSupported(AlgOID);
        }

        protected static bool IsAlgorithmSupported(int AlgID)
        {
            return TElBuiltInIdentitySymmetricCrypto.MetaClass.instance.IsAlgorithmSupported(AlgID);
        }

        protected static bool GetIsStreamCipher()
        {
            return TElBuiltInIdentitySymmetricCrypto.MetaClass.instance.GetIsStreamCipher();
        }

        public new class MetaClass : TElBuiltInSymmetricCrypto.MetaClass
        {
            internal static readonly MetaClass instance = new MetaClass();

            protected internal MetaClass()
                : base()
            {
            }

            public static MetaClass Instance
            {
                get
                {
                    return instance;
                }
            }

            public override Type ActualType
            {
                get
                {
                    return typeof(TElBuiltInIdentitySymmetricCrypto);
                }
            }

            public override object @new(TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
            {
                return new TElBuiltInIdentitySymmetricCrypto(Mode);
            }

            public override object @new(byte[] AlgOID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
            {
                return new TElBuiltInIdentitySymmetricCrypto(AlgOID, Mode);
            }

            public override object @new(int AlgID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
            {
                return new TElBuiltInIdentitySymmetricCrypto(AlgID, Mode);
            }

            protected internal override void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
            {
                // Reports zero for both lengths, whatever OID is passed.
                KeyLen = 0;
                BlockLen = 0;
            }

            protected internal override void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
            {
                KeyLen = 0;
                BlockLen = 0;
            }

            protected internal override bool IsAlgorithmSupported(byte[] AlgOID)
            {
                // Matches by byte content against the identity OID constant.
                return SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_IDENTITY);
            }

            protected internal override bool IsAlgorithmSupported(int AlgID)
            {
                // Fixed numeric algorithm ID accepted for this class; any other value is rejected.
                return AlgID == 28682;
            }

            protected internal override bool GetIsStreamCipher()
            {
                // Always reports a stream cipher, in line with the one-byte block size.
                return true;
            }
        }
    }
}
