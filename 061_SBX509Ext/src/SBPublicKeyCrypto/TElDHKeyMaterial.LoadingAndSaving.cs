/*
 * Creates, loads, saves and copies Diffie-Hellman key material held in a provider key, FKey. The
 * constructor asks the provider for a DH key. The load methods store the prime, the generator and
 * the public values as key properties. SavePublic wraps Y in an ASN.1 INTEGER using a
 * query-then-fill buffer convention. Secret import, export and clearing pass straight to FKey, and
 * the read-only properties fetch key properties on each access.
 */
using System;
using SBPublicKeyCrypto;
using SBCryptoProv;
using SBUtils;
using SBCustomCrypto;
using System.Runtime.CompilerServices;
#pragma warning disable 1634, 1691
namespace SBPublicKeyCrypto
{
	using System;
	using SBCryptoProv;
    using SBUtils;
    using SBCustomCrypto;

    public partial class TElDHKeyMaterial
    {
        private const int SB_ALGORITHM_PK_DH = 29703;

        public TElDHKeyMaterial() : this((SBCryptoProv.TElCustomCryptoProvider)null)
        {
        }

        public TElDHKeyMaterial(TElCustomCryptoProvider Prov) : base(Prov)
        {
            // FProvider creates the key for the DH algorithm ID before Reset sets the raw formats,
            // so FKey exists from construction on.
            FKey = FProvider.CreateKey(SB_ALGORITHM_PK_DH, 0, (SBRDN.TElRelativeDistinguishedName)null);
            Reset();
        }

        /// <summary>
        /// Loads the domain parameters and the peer's public component.
        /// </summary>
        public void LoadPublic(byte[] P, int PStartIndex, int PSize, byte[] G, int GStartIndex, int GSize, byte[] Y, int YStartIndex, int YSize)
        {
            // Each value is the slice of its own array that starts at its StartIndex and is Size
            // bytes long. The peer's Y goes to DH_PEER_Y, not to DH_Y, which is what SavePublic
            // writes.
            FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DH_P, SBUtils.__Global.CloneBuffer(P, PStartIndex, PSize));
            FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DH_G, SBUtils.__Global.CloneBuffer(G, GStartIndex, GSize));
            FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DH_PEER_Y, SBUtils.__Global.CloneBuffer(Y, YStartIndex, YSize));
        }

        /// <summary>
        /// Loads the peer's public component.
        /// </summary>
        public void LoadPeerY(byte[] Y, int YStartIndex, int YSize)
        {
            FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DH_PEER_Y, SBUtils.__Global.CloneBuffer(Y, YStartIndex, YSize));
        }

        /// <summary>
        /// Saves the public component as an ASN.1 INTEGER.
        /// </summary>
        public override void SavePublic(ref byte[] Buffer, int Index, ref int Size)
        {
            SBASN1Tree.TElASN1SimpleTag Tag = new SBASN1Tree.TElASN1SimpleTag();
            byte[] Tmp = null;
            int Len;
            try
            {
                // Tag 2 is the ASN.1 INTEGER type.
                Tag.TagId = 2;
                Tag.Content = FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DH_Y, null);
                Len = 0;
                // This first encoding, with a null buffer and zero length, serves to get the
                // encoded size in Len.
                Tag.SaveToBuffer(ref Tmp, ref Len);

                // A Size of 0 or a null Buffer is a size query: Size receives the needed length
                // and nothing is written. Otherwise, for example, a 130-byte encoding fits a Size
                // of 256, is copied at Index, and Size becomes 130, while a Size of 128 throws.
                if ((Size == 0) || (Buffer == null))
                    Size = Len;
                else if (Len <= Size)
                {
                    Tmp = new byte[Len];
                    Tag.SaveToBuffer(ref Tmp, ref Len);
                    Array.Copy(Tmp, 0, Buffer, Index, Len);
                    Size = Len;
                }
                else
                    throw new EElPublicKeyCryptoError("Output buffer is too small");
            }
            finally
            {
                // Runs on every exit, including the too-small error, so the tag object is
                // released.
                object TagObj = Tag;
                SBUtils.__Global.FreeAndNil(ref TagObj);
            }
        }

        public override void SaveSecret(ref byte[] Buffer, int Index, ref int Size)
        {
            FKey.ExportSecret(ref Buffer, Index, ref Size, null);
        }

        public override void LoadSecret(byte[] Buffer, int Index, int Size)
        {
            FKey.ImportSecret(Buffer, Index, Size, null);
        }

        public override void Assign(TElKeyMaterial Source)
        {
            if (!(Source is TElDHKeyMaterial))
                throw new EElPublicKeyCryptoError("Invalid key material type");

            TElDHKeyMaterial Src = (TElDHKeyMaterial)Source;
            // The current key is released through this object's provider before it is replaced;
            // the copy comes from the source key's own provider.
            FProvider.ReleaseKey(ref FKey);
            FKey = Src.FKey.CryptoProvider.CloneKey(Src.FKey);
            FKeyFormat = Src.FKeyFormat;
        }

        public override TElKeyMaterial Clone()
        {
            // The new instance is built on the same provider, and then Assign swaps its freshly
            // created key for a clone of this one.
            TElKeyMaterial Result = new TElDHKeyMaterial(FProvider);
            Result.Assign(this);
            return Result;
        }

        public override void ClearSecret()
        {
            FKey.ClearSecret();
        }

        public override void ClearPublic()
        {
            FKey.ClearPublic();
        }

        public override TElPublicKeyMaterial.MetaClass GetMetaClass()
        {
            return TElDHKeyMaterial.MetaClass.Instance;
        }

        public TSBDHKeyFormat KeyFormat
        {
            get { return FKeyFormat; }
        }

        public byte[] P
        {
            get { return GetP(); }
        }

        public byte[] G
        {
            get { return GetG(); }
        }

        public byte[] X
        {
            get { return GetX(); }
        }

        public byte[] Y
        {
            get { return GetY(); }
        }

        public byte[] PeerY
        {
            get { return GetPeerY(); }
        }
    }
}
