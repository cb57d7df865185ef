/*
 * Declares two families of short constants, ct-prefixed from 0 to 3 and kt-prefixed from 0 to 4,
 * plus a version prefix string; Unit derives from __Global, so each constant is reachable through
 * either class name.
 */
namespace SBPGPKeys
{
    public class __Global 
    {
        public const short ctGeneric = (short) 0x0000;

        public const short ctPersona = (short) 0x0001;

        public const short ctCasual = (short) 0x0002;

        public const short ctPositive = (short) 0x0003;

        public const short ktUndefined = (short) 0x0000;

        public const short ktNone = (short) 0x0001;

        public const short ktMarginal = (short) 0x0002;

        public const short ktTrusted = (short) 0x0003;

        public const short ktImplicit = (short) 0x0004;

        internal const string SB_PGP_VERSION = "SecureBlackbox ";
    }

    public class Unit : __Global
    {
    }
}
