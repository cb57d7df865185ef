using System;
using System.Runtime.InteropServices;

namespace SBWinCrypt
{
	/// <summary>
	/// Windows CryptoAPI, CNG and certificate-store entry points (crypt32, advapi32, ncrypt)
	/// and the constants they take. The calls work on Windows only; elsewhere the libraries are
	/// missing and a call raises DllNotFoundException, which the callers treat as "no system
	/// store / provider".
	/// </summary>
	public static partial class __Global
	{
	}
}
