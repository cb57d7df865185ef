using System;
using System.Runtime.InteropServices;

namespace SBWinCrypt
{
	/// <summary>
	/// CryptoAPI's counted byte block (CRYPT_INTEGER_BLOB, CERT_NAME_BLOB, CRYPT_DATA_BLOB and the
	/// others share this layout): cbData bytes at pbData.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct CRYPTOAPI_BLOB
	{
		public uint cbData;
		public IntPtr pbData;
	}
}
