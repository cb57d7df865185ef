/*
 * Mirrors a PKCS#11 attribute record (type code, value pointer and value length), packed with no
 * padding between fields.
 */
using System;
using System.Runtime.InteropServices;
namespace SBPKCS11Common {

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct TPKCS11Attribute {
		public uint _type;
		public IntPtr pValue;
		public uint ulValueLen;
	}

}
