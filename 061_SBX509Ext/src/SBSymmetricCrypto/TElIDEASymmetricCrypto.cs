/*
 * Provides the IDEA cipher class on top of TElSymmetricCrypto, adding only constructors and a
 * singleton metaclass. The int and OID constructors pass straight to the base class. The mode-only
 * constructor first asks the chosen provider whether it supports the fixed algorithm id 28692 and
 * throws if not. The nested metaclass lets generic code create instances through its @new
 * overloads without naming the type.
 */
using SBSymmetricCrypto;

namespace SBSymmetricCrypto
{
    /// <summary>
    ///   Symmetric IDEA cipher
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto,
        CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public class TElIDEASymmetricCrypto : TElSymmetricCrypto
    {
        /// <summary>
        /// The parameterless constructor goes through the int constructor with id 28692, the
        /// default mode and no explicit provider.
        /// </summary>
        public TElIDEASymmetricCrypto() : this(28692, TSBSymmetricCryptoMode.cmDefault, null) { }

        public TElIDEASymmetricCrypto(int AlgID,
                                      TSBSymmetricCryptoMode Mode = TSBSymmetricCryptoMode.cmDefault,
                                      SBCryptoProv.TElCustomCryptoProvider CryptoProvider = null)
            : base(AlgID, Mode, CryptoProvider) { }

        public TElIDEASymmetricCrypto(byte[] AlgOID,
                                      TSBSymmetricCryptoMode Mode = TSBSymmetricCryptoMode.cmDefault,
                                      SBCryptoProv.TElCustomCryptoProvider CryptoProvider = null)
            : base(AlgOID, Mode, CryptoProvider) { }

        /// <summary>
        /// Unlike the int and OID constructors, this one picks the algorithm itself, so it must
        /// check support and set FAlgID itself.
        /// </summary>
        public TElIDEASymmetricCrypto(TSBSymmetricCryptoMode Mode = TSBSymmetricCryptoMode.cmDefault,
                                      SBCryptoProv.TElCustomCryptoProvider CryptoProvider = null)
            : base(Mode, CryptoProvider)
        {
            // Support is checked for the fixed id together with the requested mode, converted by
            // ConvertSymmetricCryptoMode. An unsupported pair throws EElSymmetricCryptoError
            // before FAlgID is assigned.
            if (!GetSuitableCryptoProvider().IsAlgorithmSupported(28692, __Global.ConvertSymmetricCryptoMode(Mode)))
                throw new EElSymmetricCryptoError(string.Format("Unsupported algorithm {0}", AlgID));

            FAlgID = 28692;
        }

        // ---- Meta stuff ----
        public override TElSymmetricCrypto.MetaClass GetMetaClass() => MetaClass.Instance;

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto,
            CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public class MetaClass : TElSymmetricCrypto.MetaClass
        {
            /// <summary>
            /// One shared metaclass instance, created in the static initializer. The constructor is
            /// protected internal, so outside code uses Instance.
            /// </summary>
            internal static readonly MetaClass instance = new MetaClass();
            protected internal MetaClass() { }
            public static MetaClass Instance => instance;

            /// <summary>
            /// Reports the concrete type this metaclass builds, so generic code can inspect it
            /// without creating an object.
            /// </summary>
            public override System.Type ActualType => typeof(TElIDEASymmetricCrypto);

            public override object @new(TSBSymmetricCryptoMode Mode = TSBSymmetricCryptoMode.cmDefault,
                                        SBCryptoProv.TElCustomCryptoProvider CryptoProvider = null) =>
                new TElIDEASymmetricCrypto(Mode, CryptoProvider);

            public override object @new(byte[] AlgOID,
                                        TSBSymmetricCryptoMode Mode = TSBSymmetricCryptoMode.cmDefault,
                                        SBCryptoProv.TElCustomCryptoProvider CryptoProvider = null) =>
                new TElIDEASymmetricCrypto(AlgOID, Mode, CryptoProvider);

            public override object @new(int AlgID,
                                        TSBSymmetricCryptoMode Mode = TSBSymmetricCryptoMode.cmDefault,
                                        SBCryptoProv.TElCustomCryptoProvider CryptoProvider = null) =>
                new TElIDEASymmetricCrypto(AlgID, Mode, CryptoProvider);

            public override object @new() => new TElIDEASymmetricCrypto();
        }
    }
}
