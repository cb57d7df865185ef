using System;
using System.Runtime.InteropServices;

namespace SBWinCrypt
{
	/// <summary>
	/// crypt32's CERT_CONTEXT: the encoding type, the encoded certificate (cbCertEncoded bytes at
	/// pbCertEncoded), its decoded CERT_INFO and the store it belongs to. A class, so that
	/// Marshal.PtrToStructure can fill an instance read from a context pointer.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public class CERT_CONTEXT
	{
		public uint dwCertEncodingType;
		public IntPtr pbCertEncoded;
		public uint cbCertEncoded;
		public IntPtr pCertInfo;
		public IntPtr hCertStore;
	}
}
