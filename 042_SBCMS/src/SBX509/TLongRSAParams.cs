/*
 * Three big integers for RSA, kept in declared order by sequential layout.
 */
using System.Runtime.InteropServices;
namespace SBX509 {
	[StructLayout (LayoutKind.Sequential)]
	public struct TLongRSAParams {
		public SBMath.TLInt PrivateExponent;
		public SBMath.TLInt PublicKey;
		public SBMath.TLInt Modulus;
	}
}
