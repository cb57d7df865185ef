/*
 * Defines a packed, sequential slot-information record whose byte arrays are marshalled inline at
 * fixed sizes of 64 and 32.
 */
namespace SBPKCS11Common {
	using System.Runtime.InteropServices;
	using SBUtils;
	
	[ StructLayout(LayoutKind.Sequential, Pack = 1) ]
	public struct TPKCS11SlotInfo
	{
		/// <summary>
		/// Sizes the arrays to match SizeConst. A default(TPKCS11SlotInfo) value skips this
		/// constructor and leaves both arrays null.
		/// </summary>
		public TPKCS11SlotInfo()
		{
			slotDescription = new byte[64];
			manufacturerID = new byte[32];
		}

		[ MarshalAs(UnmanagedType.ByValArray, SizeConst=64) ]
		public byte[] slotDescription;
		[ MarshalAs(UnmanagedType.ByValArray, SizeConst=32) ]
		public byte[] manufacturerID;
		public uint flags;
		public TPKCS11Version hardwareVersion;
		public TPKCS11Version firmwareVersion;
	}
}
