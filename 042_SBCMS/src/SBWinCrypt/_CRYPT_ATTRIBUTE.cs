using System;
using System.Runtime.InteropServices;

namespace SBWinCrypt
{
	/// <summary>
	/// CryptoAPI's CRYPT_ATTRIBUTE: an object identifier and cValue encoded values (an array of
	/// CRYPTOAPI_BLOB at rgValue).
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct _CRYPT_ATTRIBUTE
	{
		[MarshalAs(UnmanagedType.LPStr)]
		public string pszObjId;
		public uint cValue;
		public IntPtr rgValue;
	}
}
