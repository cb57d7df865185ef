/*
 * Defines a symmetric crypto class whose constructors all hand the base class the fixed algorithm
 * ID 28682, the chosen mode and a null crypto provider. A nested metaclass singleton creates
 * instances through overloaded @new factories that mirror each constructor.
 */
namespace SBSymmetricCrypto
{
using System;

public class TElIdentitySymmetricCrypto : TElSymmetricCrypto
{
    public TElIdentitySymmetricCrypto() : base(28682, TSBSymmetricCryptoMode.cmDefault, null) { 
    }

    /// <summary>
    /// AlgID and CryptoProvider are not forwarded; only Mode reaches the base.
    /// </summary>
    public TElIdentitySymmetricCrypto(int AlgID, TSBSymmetricCryptoMode Mode = TSBSymmetricCryptoMode.cmDefault, SBCryptoProv.TElCustomCryptoProvider CryptoProvider = null) : base(28682, Mode, null) { 
    }
    
    public TElIdentitySymmetricCrypto(byte[] AlgOID, TSBSymmetricCryptoMode Mode = TSBSymmetricCryptoMode.cmDefault, SBCryptoProv.TElCustomCryptoProvider CryptoProvider = null) : base(28682, Mode, null) { 
    }

    /// <summary>
    /// A call with no arguments binds to the parameterless constructor above, not this one, because
    /// C# prefers a candidate that needs no default values.
    /// </summary>
    public TElIdentitySymmetricCrypto(TSBSymmetricCryptoMode Mode = TSBSymmetricCryptoMode.cmDefault, SBCryptoProv.TElCustomCryptoProvider CryptoProvider = null) : base(28682, Mode, null) { 
    }

    public override TElSymmetricCrypto.MetaClass GetMetaClass() => MetaClass.instance;

    public new class MetaClass : TElSymmetricCrypto.MetaClass
    {
        /// <summary>
        /// The single shared instance returned by both GetMetaClass and Instance, created when the
        /// class is first used.
        /// </summary>
        internal static readonly MetaClass instance = new MetaClass();

        protected internal MetaClass() : base() {
        }

        public static new MetaClass Instance { get => instance; }

        public override Type ActualType { get => typeof(TElIdentitySymmetricCrypto); }

        public override object @new(TSBSymmetricCryptoMode Mode = TSBSymmetricCryptoMode.cmDefault, SBCryptoProv.TElCustomCryptoProvider CryptoProvider = null) => new TElIdentitySymmetricCrypto(Mode, CryptoProvider);

        public override object @new(byte[] AlgOID, TSBSymmetricCryptoMode Mode = TSBSymmetricCryptoMode.cmDefault, SBCryptoProv.TElCustomCryptoProvider CryptoProvider = null) => new TElIdentitySymmetricCrypto(AlgOID, Mode, CryptoProvider);

        public override object @new(int AlgID, TSBSymmetricCryptoMode Mode = TSBSymmetricCryptoMode.cmDefault, SBCryptoProv.TElCustomCryptoProvider CryptoProvider = null) => new TElIdentitySymmetricCrypto(AlgID, Mode, CryptoProvider);

        public override object @new() => new TElIdentitySymmetricCrypto();
    }
}
}
