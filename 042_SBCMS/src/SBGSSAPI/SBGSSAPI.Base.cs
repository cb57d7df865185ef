/*
 * Declares kernel32 imports for loading a native library, resolving its exports by name and
 * unloading it, used in that order, plus two read-only GSS-API name-type OID constants.
 */
using System;

namespace SBGSSAPI
{
public static class __Global
{
[System.Runtime.InteropServices.DllImport("kernel32", EntryPoint="LoadLibrary", CharSet=System.Runtime.InteropServices.CharSet.Auto, SetLastError=true)]
[System.Security.SecurityCritical]
public static extern IntPtr LoadLibrary(string dllname);
[System.Runtime.InteropServices.DllImport("kernel32", EntryPoint="FreeLibrary", CharSet=System.Runtime.InteropServices.CharSet.Auto, SetLastError=true)]
[System.Security.SecurityCritical]
public static extern bool FreeLibrary(IntPtr hModule);
/// <summary>
/// Passes the name as ANSI with best-fit mapping off, since GetProcAddress accepts only ANSI export
/// names; SetLastError lets callers read the Win32 error after a zero return.
/// </summary>
[System.Runtime.InteropServices.DllImport("kernel32", EntryPoint="GetProcAddress", CharSet=System.Runtime.InteropServices.CharSet.Ansi, SetLastError=true, BestFitMapping=false)]
[System.Security.SecurityCritical]
public static extern IntPtr GetProcAddress(IntPtr hModule, string procname);
public static readonly SBConstants.TByteArrayConst
GSS_C_NT_HOSTBASED_SERVICE_OID = (SBConstants.TByteArrayConst)"";
public static readonly SBConstants.TByteArrayConst
GSS_KRB5_NT_PRINCIPAL_NAME_OID = (SBConstants.TByteArrayConst)"";
}
}
