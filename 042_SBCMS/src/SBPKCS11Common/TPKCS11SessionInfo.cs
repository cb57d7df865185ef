/*
 * Packed, fixed-layout record of a PKCS#11 session's slot, state, flags and device error.
 */
using System.Runtime.InteropServices;

namespace SBPKCS11Common
{
#pragma warning disable
	[StructLayoutAttribute(LayoutKind.Sequential, Pack=1)]
	public struct TPKCS11SessionInfo {
		public uint slotID;
		public uint state;
		public uint flags;
		public uint ulDeviceError;
	}
}
