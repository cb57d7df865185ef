/*
 * Declares sequential-layout structs that match the CNG padding structures BCrypt calls take for
 * PSS signatures and OAEP encryption.
 */
using System;
using System.Runtime.InteropServices;

namespace SBWinCrypt 
{
  [StructLayout(LayoutKind.Sequential)]
    public struct BCRYPT_PSS_PADDING_INFO
    {
	public nint pszAlgId;
	public uint cbSalt;
    }

  [StructLayout(LayoutKind.Sequential)]
    public struct BCRYPT_OAEP_PADDING_INFO
    {
	public nint pszAlgId;
	public nint pbLabel;
	public uint cbLabel;
    }
}
