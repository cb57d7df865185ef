using System;
using System.Runtime.InteropServices;

namespace SBWinCrypt
{
	/// <summary>
	/// crypt32's CRYPT_KEY_PROV_INFO (certificate property 2): where the certificate's private
	/// key lives, as container and provider names (UTF-16 strings), provider type, flags and key
	/// spec. A class with blittable fields, so it can be pinned and read from a pointer.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public class _CRYPT_KEY_PROV_INFO
	{
		public IntPtr pwszContainerName;
		public IntPtr pwszProvName;
		public uint dwProvType;
		public uint dwFlags;
		public uint cProvParam;
		public IntPtr rgProvParam;
		public uint dwKeySpec;
	}
}
