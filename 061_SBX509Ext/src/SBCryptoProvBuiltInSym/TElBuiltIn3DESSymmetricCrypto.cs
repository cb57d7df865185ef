/*
 * Implements Triple DES as a block cipher with 8-byte blocks and a 24-byte key on top of
 * TElBuiltInSymmetricCrypto, which supplies the mode logic and calls the block hooks here. Before
 * any block is processed, InitializeEncryption or InitializeDecryption must expand FKeyMaterial
 * into the shared FKey schedule that EncryptBlock and DecryptBlock read. The nested MetaClass is a
 * singleton factory. It creates instances from a mode, an OID or a numeric ID, and reports
 * supported algorithms and default sizes. The class's static helpers forward to that singleton.
 */
using SBSymmetricCrypto;
using System;
using System.Runtime.InteropServices;
using SBCryptoProv;

namespace SBCryptoProvBuiltInSym
{
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        public class TElBuiltIn3DESSymmetricCrypto : TElBuiltInSymmetricCrypto
        {
            /// <summary>
            /// Three expanded subkey schedules of 192 uints each, one per DES stage. It is filled
            /// only by the Initialize methods.
            /// </summary>
            protected uint[][] FKey;
            /// <summary>
            /// Rejects key material before the base stores it. The IV must be null, empty or
            /// exactly 8 bytes, and the key must be exactly 24 bytes. A null key counts as length 0
            /// and fails.
            /// </summary>
            protected override void SetKeyMaterial(TElCustomCryptoKey Material)
            {
                if (((Material.IV == null) ? 0 : Material.IV.Length) != 0 && Material.IV.Length != 8)
                    throw new EElSymmetricCryptoError("Invalid key material");
                if (((Material.Value == null) ? 0 : Material.Value.Length) != 24)
                    throw new EElSymmetricCryptoError("Invalid key material");
                base.SetKeyMaterial(Material);
            }

            /// <summary>
            /// Copies the 8-byte block at Index into a scratch array, encrypts it with FKey and
            /// writes 8 bytes at OutIndex. The caller must provide a full block at each position.
            /// </summary>
            protected override void EncryptBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex)
            {
                byte[] Inp = new byte[8];
                byte[] Outp = new byte[8];
                SBUtils.__Global.Move(Buffer, Index, Inp, 0, 8);
                SB3DES.__Global.Encrypt(Inp, FKey, ref Outp);
                SBUtils.__Global.Move(Outp, 0, OutBuffer, OutIndex, 8);
            }

            /// <summary>
            /// Mirrors EncryptBlock, but runs the schedule that InitializeDecryption left in FKey.
            /// </summary>
            protected override void DecryptBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex)
            {
                byte[] Inp = new byte[8];
                byte[] Outp = new byte[8];
                SBUtils.__Global.Move(Buffer, Index, Inp, 0, 8);
                SB3DES.__Global.Decrypt(Inp, FKey, ref Outp);
                SBUtils.__Global.Move(Outp, 0, OutBuffer, OutIndex, 8);
            }

            /// <summary>
            /// Accepts only algorithm ID 28675 and throws with the rejected ID otherwise. Mode is
            /// passed through to the base unchanged.
            /// </summary>
            public TElBuiltIn3DESSymmetricCrypto(int AlgID, [System.Runtime.InteropServices.DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode) : base(Mode)
            {
                if (AlgID == 28675)
                {
                    FBlockSize = 8;
                    FKeySize = 24;
                }
                else
                    throw new EElSymmetricCryptoError(string.Format("Unsupported algorithm ({0})", AlgID));
            }

            /// <summary>
            /// The base is always built in CBC mode whatever Mode is given. Mode is only checked to
            /// be cmDefault or cmCBC, so, for example, cmCTR throws here. The OID must match
            /// SB_OID_DES_EDE3_CBC byte for byte.
            /// </summary>
            public TElBuiltIn3DESSymmetricCrypto(byte[] AlgOID, [System.Runtime.InteropServices.DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode) : base(TSBBuiltInSymmetricCryptoMode.cmCBC)
            {
                if (SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_DES_EDE3_CBC))
                {
                    if (!(Mode == TSBBuiltInSymmetricCryptoMode.cmDefault || Mode == TSBBuiltInSymmetricCryptoMode.cmCBC))
                        throw new EElSymmetricCryptoError("Invalid cipher mode of operation");
                    FOID = AlgOID;
                    FBlockSize = 8;
                    FKeySize = 24;
                }
                else
                    throw new EElSymmetricCryptoError(string.Format("Unsupported algorithm ({0})", SBStrUtils.__Global.OIDToStr(AlgOID)));
            }

            /// <summary>
            /// Delegates to the ID constructor with 28675, so it can't throw for the algorithm.
            /// </summary>
            public TElBuiltIn3DESSymmetricCrypto([System.Runtime.InteropServices.DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode) : this(28675, Mode)
            {
            }

            /// <summary>
            /// The base runs first, then the 24-byte key is expanded.
            /// </summary>
            public override void InitializeEncryption()
            {
                base.InitializeEncryption();
                byte[][,] ExpKfe = null;
                SB3DES.__Global.ExpandKeyForEncryption(FKeyMaterial.Value, ref ExpKfe);
                // FKey is allocated only when it does not already hold three arrays, so repeated
                // initialisation reuses it.
                if (((FKey == null) ? 0 : FKey.Length) != 3)
                {
                    FKey = new uint[3][];
                    for (int I = 0, loopTo = 2; I <= loopTo; I++)
                        FKey[I] = new uint[192];
                }

                // 768 bytes fill each 192-uint array exactly (192 × 4).
                for (int I = 0, loopTo1 = 2; I <= loopTo1; I++)
                    SBUtils.__Global.Move(ExpKfe[I], 0, FKey[I], 0, 768);
            }

            public override void InitializeDecryption()
            {
                base.InitializeDecryption();
                byte[][,] ExpK = null;
                if (((FKey == null) ? 0 : FKey.Length) != 3)
                {
                    FKey = new uint[3][];
                    for (int I = 0, loopTo = 2; I <= loopTo; I++)
                        FKey[I] = new uint[192];
                }

                // CTR and CFB8 decrypt by running the cipher forward to make a keystream, so they
                // need the encryption schedule. Every other mode uses the inverse schedule.
                switch (FMode)
                {
                    case TSBBuiltInSymmetricCryptoMode.cmCTR:
                    case TSBBuiltInSymmetricCryptoMode.cmCFB8:
                        {
                            SB3DES.__Global.ExpandKeyForEncryption(FKeyMaterial.Value, ref ExpK);
                            for (int I = 0, loopTo1 = 2; I <= loopTo1; I++)
                                SBUtils.__Global.Move(ExpK[I], 0, FKey[I], 0, 768);
                            break;
                        }
                    default:
                        {
                            SB3DES.__Global.ExpandKeyForDecryption(FKeyMaterial.Value, ref ExpK);
                            for (int I = 0, loopTo2 = 2; I <= loopTo2; I++)
                                SBUtils.__Global.Move(ExpK[I], 0, FKey[I], 0, 768);
                            break;
                        }
                }
            }

            [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
            public new class MetaClass : SBCryptoProvBuiltInSym.TElBuiltInSymmetricCrypto.MetaClass
            {
                protected internal MetaClass()
                {
                }

                public static MetaClass Instance
                {
                    get
                    {
                        return instance;
                    }
                }

                static MetaClass()
                {
                    instance = new MetaClass();
                }

                public override System.Type ActualType
                {
                    get
                    {
                        return typeof(TElBuiltIn3DESSymmetricCrypto);
                    }
                }

                public override object @new([System.Runtime.InteropServices.DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode)
                {
                    return new TElBuiltIn3DESSymmetricCrypto(Mode);
                }

                public override object @new(byte[] AlgOID, [System.Runtime.InteropServices.DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode)
                {
                    return new TElBuiltIn3DESSymmetricCrypto(AlgOID, Mode);
                }

                public override object @new(int AlgID, [System.Runtime.InteropServices.DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode)
                {
                    return new TElBuiltIn3DESSymmetricCrypto(AlgID, Mode);
                }

                /// <summary>
                /// Returns 24 and 8 without looking at the OID or ID.
                /// </summary>
                protected internal override void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
                {
                    KeyLen = 24;
                    BlockLen = 8;
                }

                protected internal override void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
                {
                    KeyLen = 24;
                    BlockLen = 8;
                }

                /// <summary>
                /// Byte-for-byte comparison with the one OID the constructor accepts.
                /// </summary>
                protected internal override bool IsAlgorithmSupported(byte[] AlgOID)
                {
                    return SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_DES_EDE3_CBC);
                }

                protected internal override bool IsAlgorithmSupported(int AlgID)
                {
                    if (AlgID == 28675)
                        return true;
                    else
                        return false;
                }
                internal static new readonly MetaClass instance;
            }
            public override SBCryptoProvBuiltInSym.TElBuiltInSymmetricCrypto.MetaClass GetMetaClass()
            {
                return MetaClass.Instance;
            }
            /// <summary>
            /// These static helpers let callers query the algorithm without an instance by
            /// forwarding to MetaClass.Instance.
            /// </summary>
            protected static void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
            {
                MetaClass.Instance.GetDefaultKeyAndBlockLengths(OID, ref KeyLen, ref BlockLen);
            }

            protected static void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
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
        }
}
