/*
 * Binds Triple DES to the generic TElSymmetricCrypto. The constructors pass the algorithm ID or
 * OID, the mode and the provider to the base, and the default constructors use 28675 as the
 * algorithm ID. The MetaClass lets factory code create instances through its overridden @new
 * methods without naming the type.
 */
namespace SBSymmetricCrypto {
using SBUtils;
using System;

/// <summary>
/// Triple DES symmetric cipher.
/// </summary>
public partial class TEl3DESSymmetricCrypto : TElSymmetricCrypto {
    /// <summary>
    /// The parameterless form uses ID 28675, cmDefault and a null provider, leaving the choice of
    /// provider to the base.
    /// </summary>
    public TEl3DESSymmetricCrypto():this(28675, TSBSymmetricCryptoMode.cmDefault, null) {
    }

    /// <summary>
    /// The AlgID is forwarded unchecked, so any ID the base accepts is used.
    /// </summary>
    public TEl3DESSymmetricCrypto(int AlgID, TSBSymmetricCryptoMode Mode = TSBSymmetricCryptoMode.cmDefault, SBCryptoProv.TElCustomCryptoProvider CryptoProvider = null):base(AlgID, Mode, CryptoProvider) {
    }

    public TEl3DESSymmetricCrypto(byte[] AlgOID, TSBSymmetricCryptoMode Mode = TSBSymmetricCryptoMode.cmDefault, SBCryptoProv.TElCustomCryptoProvider CryptoProvider = null):base(AlgOID, Mode, CryptoProvider) {
    }

    /// <summary>
    /// FAlgID is assigned only after the base constructor returns. A call with no arguments picks
    /// the parameterless constructor instead, since C# prefers the overload that needs no default
    /// values filled in.
    /// </summary>
    public TEl3DESSymmetricCrypto(TSBSymmetricCryptoMode Mode = TSBSymmetricCryptoMode.cmDefault, SBCryptoProv.TElCustomCryptoProvider CryptoProvider = null):base(Mode, CryptoProvider) {
        FAlgID = 28675;
    }

    public override TElSymmetricCrypto.MetaClass GetMetaClass() {
        return MetaClass.instance;
    }
    public class MetaClass : TElSymmetricCrypto.MetaClass {
        internal static readonly MetaClass instance = new MetaClass();
        protected internal MetaClass() {
        }
        public new static MetaClass Instance {
            get { return instance ; }
        }
        public override Type ActualType {
            get { return typeof(TEl3DESSymmetricCrypto) ; }
        }
        /// <summary>
        /// Forwards to the mode-and-provider constructor, which sets FAlgID to 28675.
        /// </summary>
        public override object @new(TSBSymmetricCryptoMode Mode = TSBSymmetricCryptoMode.cmDefault, SBCryptoProv.TElCustomCryptoProvider CryptoProvider = null) {
            return new TEl3DESSymmetricCrypto(Mode, CryptoProvider) ;
        }
        public override object @new(byte[] AlgOID, TSBSymmetricCryptoMode Mode = TSBSymmetricCryptoMode.cmDefault, SBCryptoProv.TElCustomCryptoProvider CryptoProvider = null) {
            return new TEl3DESSymmetricCrypto(AlgOID, Mode, CryptoProvider) ;
        }
        public override object @new(int AlgID, TSBSymmetricCryptoMode Mode = TSBSymmetricCryptoMode.cmDefault, SBCryptoProv.TElCustomCryptoProvider CryptoProvider = null) {
            return new TEl3DESSymmetricCrypto(AlgID, Mode, CryptoProvider) ;
        }
        public override object @new() {
            return new TEl3DESSymmetricCrypto() ;
        }
    }
}
}
