/*
 * Describes the built-in AES class to code that holds only a metaclass. The three @new overloads
 * are virtual constructors that forward a mode, an OID or an integer algorithm ID to the matching
 * TElBuiltInAESSymmetricCrypto constructor. The query methods report which identifiers are
 * accepted and their default key and block lengths. One instance is created in a static readonly
 * field and exposed through Instance, and both GetMetaClass and the outer class's static helpers
 * route to it.
 */
using System;
using System.Runtime.InteropServices;
using SBSymmetricCrypto;
using SBAES;
using SBCryptoProv;
using SBConstants;
using System.Runtime.CompilerServices;
#pragma warning disable 1634, 1691
namespace SBCryptoProvBuiltInSym
{
	using System;
	using System.Runtime.InteropServices;

	using SBCryptoProv;
	using SBSymmetricCrypto;
	using SBSerpent;
	using SBAES;
	using SBConstants;

    public partial class TElBuiltInAESSymmetricCrypto
    {
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        public class MetaClass : SBCryptoProvBuiltInSym.TElBuiltInSymmetricCrypto.MetaClass
        {
            /// <summary>
			/// Provides virtual constructor support for the <c>TElBuiltInAESSymmetricCrypto</c> class.
			/// </summary>
			internal static readonly MetaClass instance = new MetaClass();

            protected internal MetaClass()
                : base()
            {
            }

			public static MetaClass Instance { get { return instance; } }

			/// <summary>
			/// Returns the actual type of instances relative to the metaclass.
			/// </summary>
			public override Type ActualType { get { return typeof(TElBuiltInAESSymmetricCrypto); } }

            public override object @new([DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode)
            {
                return new TElBuiltInAESSymmetricCrypto(Mode);
            }

            public override object @new(byte[] AlgOID, [DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode)
            {
                return new TElBuiltInAESSymmetricCrypto(AlgOID, Mode);
            }

            public override object @new(int AlgID, [DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)]  TSBBuiltInSymmetricCryptoMode Mode)
            {
                return new TElBuiltInAESSymmetricCrypto(AlgID, Mode);
            }

			/// <summary>
			/// Maps each of the three AES OIDs to its key length, with a 16-byte block for all of
			/// them; for example, the AES-192 OID gives KeyLen 24 and BlockLen 16. Any other OID
			/// sets both outputs to 0 rather than leaving them unchanged.
			/// </summary>
			protected internal override void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
			{
                if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_AES128_CBC))
                {
                    KeyLen = 16;
                    BlockLen = 16;
                }
                else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_AES192_CBC))
                {
                    KeyLen = 24;
                    BlockLen = 16;
                }
                else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_AES256_CBC))
                {
                    KeyLen = 32;
                    BlockLen = 16;
                }
                else
                {
                    KeyLen = 0;
                    BlockLen = 0;
                }
            }

			/// <summary>
			/// Same mapping for the integer IDs declared in the outer class; an unknown ID also
			/// yields 0 and 0.
			/// </summary>
			protected internal override void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
			{
            switch (AlgID)
            {
                case SB_ALGORITHM_CNT_AES128: KeyLen = 16; BlockLen = 16; break;
                case SB_ALGORITHM_CNT_AES192: KeyLen = 24; BlockLen = 16; break;
                case SB_ALGORITHM_CNT_AES256: KeyLen = 32; BlockLen = 16; break;
                default: KeyLen = 0; BlockLen = 0; break;
            }
            }

			/// <summary>
			/// True only for the three AES OID constants, which are the same ones the OID
			/// constructor branches on, so an OID accepted here is not rejected there as unknown.
			/// </summary>
			protected internal override bool IsAlgorithmSupported(byte[] AlgOID)
			{
			    if (SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_AES128_CBC) ||
                    SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_AES192_CBC) || 
                    SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_AES256_CBC))
                    return true; 
                else
                    return false;
            }

			/// <summary>
			/// Accepts exactly the IDs the AlgID constructor handles; any other value makes that
			/// constructor throw.
			/// </summary>
			protected internal override bool IsAlgorithmSupported(int AlgID)
			{
			    if ((AlgID == SB_ALGORITHM_CNT_AES128) ||
                    (AlgID == SB_ALGORITHM_CNT_AES192) ||
                    (AlgID == SB_ALGORITHM_CNT_AES256))
                    return true;
                else
                    return false;
            }
        }
    }
}
