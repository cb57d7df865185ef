/*
 * Singleton metaclass for the DH key material class. ActualType reports TElDHKeyMaterial, and the
 * two @new overloads build instances either with no provider or with a given one. This lets code
 * that holds only a TElPublicKeyMaterial.MetaClass create this type.
 */
using System;
using System.Runtime.InteropServices;
using SBPublicKeyCrypto;
using SBCryptoProv;
using System.Runtime.CompilerServices;
#pragma warning disable 1634, 1691
namespace SBPublicKeyCrypto
{
	using System;
	using System.Runtime.InteropServices;

	using SBCryptoProv;

    public partial class TElDHKeyMaterial
    {
        /// <summary>
        /// Metaclass for the <c>TElDHKeyMaterial</c> class.
        /// </summary>
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        public class MetaClass : SBPublicKeyCrypto.TElPublicKeyMaterial.MetaClass
        {
            /// <summary>
            /// Created once during type initialisation; Instance and TElDHKeyMaterial.GetMetaClass
            /// both return it.
            /// </summary>
            internal static readonly TElDHKeyMaterial.MetaClass instance = new TElDHKeyMaterial.MetaClass();

            protected internal MetaClass(): base()
            {
            }

            public static TElDHKeyMaterial.MetaClass Instance {
                get { return instance; }
            }

            /// <summary>
			/// Returns the actual type of instances relative to the metaclass.
			/// </summary>
			public override Type ActualType {
                get { return typeof(TElDHKeyMaterial); }
            }

            public override object @new()
            {
                return new TElDHKeyMaterial();
            }

            public override object @new(TElCustomCryptoProvider Prov)
            {
                return new TElDHKeyMaterial(Prov);
            }
        }
    }
}
