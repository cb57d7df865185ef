/*
 * Groups the big-integer values P, G, X and Ys in one plain struct.
 */
using SBMath;

namespace SBX509
{
    public struct TLongDHParams
    {
        public TLInt P;

        public TLInt G;

        public TLInt X;

        public TLInt Ys;
    }
}
