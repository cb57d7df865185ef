/*
 * Bundles five TLInt values, P, Q, G, X and Y, as one DSA parameter set. The empty constructor
 * assigns none of them.
 */
namespace SBX509 {
	using SBMath;
	using SBUtils;
	
	using SBCRL;
	using SBSharedResource;
	using SBASN1Tree;
	
    public struct TLongDSAParams
    {
        public TLInt P;
        public TLInt Q;
        public TLInt G;
        public TLInt X;
        public TLInt Y;

        public TLongDSAParams()
        {
        }
    }
}
