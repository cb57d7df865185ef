/*
 * Mirrors the PKCS #11 library information record for native interop, marshaling fields in
 * declared order with no padding.
 */
using System;
using System.Runtime;
using System.Runtime.InteropServices;
using SBUtils;

namespace SBPKCS11Common {
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct TPKCS11Info {
		public TPKCS11Version cryptokiVersion;
		[MarshalAs(UnmanagedType.ByValArray,SizeConst=32)]
		public Byte[] manufacturerID;
		public uint flags;
		[MarshalAs(UnmanagedType.ByValArray,SizeConst=32)]
		public Byte[] libraryDescription;
		public TPKCS11Version libraryVersion;

		/// <summary>
		/// Sizes both arrays to 32 bytes; default(TPKCS11Info) skips this and leaves them null.
		/// </summary>
		public TPKCS11Info() {
			manufacturerID = new Byte[32];
			libraryDescription = new Byte[32];
		}
	}
}
