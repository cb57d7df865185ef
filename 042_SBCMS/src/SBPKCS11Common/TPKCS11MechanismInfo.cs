/*
 * Byte-packed record of a mechanism's minimum and maximum key size and its flags, in field order.
 */
using System;
using System.Runtime.InteropServices;

namespace SBPKCS11Common
{
	[StructLayout(LayoutKind.Sequential, Pack=1)]	
	public struct TPKCS11MechanismInfo 
	{
		public UInt32 ulMinKeySize;
		public UInt32 ulMaxKeySize;
		public UInt32 flags;
	}
}
