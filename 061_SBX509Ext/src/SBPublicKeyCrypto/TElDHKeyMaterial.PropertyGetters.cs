/*
 * Supplies the state behind the DH key material's properties. The prime, the generator, the
 * private and public components and the peer's public value are each read from the provider key by
 * property constant on every call, not cached. GetBits reports the key's bit size.
 */
using System.Runtime.InteropServices;
using SBPublicKeyCrypto;
using SBCryptoProv;
using SBUtils;
using SBCustomCrypto;
using System.Runtime.CompilerServices;
#pragma warning disable 1634, 1691
namespace SBPublicKeyCrypto
{
	using System.Runtime.InteropServices;
	using SBCryptoProv;
    using SBUtils;
    using SBCustomCrypto;

    /// <include file='KeywordsDoc.xml' path='Class[@name="TElDHKeyMaterial"]/*'/>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public partial class TElDHKeyMaterial : TElPublicKeyMaterial
    {
        protected internal TSBDHKeyFormat FKeyFormat;

        /// <summary>
        /// Validity is not checked; every instance reports itself as valid.
        /// </summary>
        protected internal override bool GetValid() { return true; }

        protected internal override int GetBits() { return FKey.Bits; }
        /// <summary>
        /// Prime.
        /// </summary>
        protected internal byte[] GetP() { return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DH_P, null); }
        /// <summary>
        /// Generator.
        /// </summary>
        protected internal byte[] GetG() { return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DH_G, null); }
        /// <summary>
        /// Private component.
        /// </summary>
        protected internal byte[] GetX() { return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DH_X, null); }
        /// <summary>
        /// Public component.
        /// </summary>
        protected internal byte[] GetY() { return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DH_Y, null); }
        /// <summary>
        /// Peer's public component.
        /// </summary>
        protected internal byte[] GetPeerY() { return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DH_PEER_Y, null); }

        /// <summary>
        /// Resets to an empty state.
        /// </summary>
        protected internal void Reset()
        {
            // Only the two format fields change; the key and its properties are left untouched.
            FKeyFormat = TSBDHKeyFormat.dhRaw;
            FStoreFormat = TSBKeyStoreFormat.ksfRaw;
        }
    }
}
