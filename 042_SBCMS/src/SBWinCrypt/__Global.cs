using System;
using System.Runtime.InteropServices;

namespace SBWinCrypt
{
	/// <summary>
	/// Windows CryptoAPI, CNG and certificate-store entry points (crypt32, advapi32, ncrypt)
	/// and the constants they take. The calls work on Windows only; elsewhere the libraries are
	/// missing and a call raises DllNotFoundException, which the callers treat as "no system
	/// store / provider". Provider and key handles are 32-bit values, as the callers hold them.
	/// </summary>
	public static partial class __Global
	{
		public const uint KP_BLOCKLEN = 8;

		[DllImport("crypt32.dll", EntryPoint = "CertOpenStore", SetLastError = true)]
		public static extern IntPtr CertOpenStore([MarshalAs(UnmanagedType.LPStr)] string lpszStoreProvider, uint dwEncodingType, uint hCryptProv, uint dwFlags, IntPtr pvPara);

		/// <summary>
		/// CertOpenStore with a predefined store provider (CERT_STORE_PROV_REG, ...) given as its
		/// numeric value.
		/// </summary>
		[DllImport("crypt32.dll", EntryPoint = "CertOpenStore", SetLastError = true)]
		public static extern IntPtr CertOpenStore2(IntPtr lpszStoreProvider, uint dwEncodingType, uint hCryptProv, uint dwFlags, IntPtr pvPara);

		[DllImport("crypt32.dll", EntryPoint = "CertOpenSystemStoreW", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern IntPtr CertOpenSystemStore(uint hProv, string szSubsystemProtocol);

		[DllImport("crypt32.dll", SetLastError = true)]
		public static extern uint CertCloseStore(IntPtr hCertStore, uint dwFlags);

		[DllImport("crypt32.dll", SetLastError = true)]
		public static extern IntPtr CertEnumCertificatesInStore(IntPtr hCertStore, IntPtr pPrevCertContext);

		[DllImport("crypt32.dll", SetLastError = true)]
		public static extern uint CertFreeCertificateContext(IntPtr pCertContext);

		[DllImport("crypt32.dll", SetLastError = true)]
		public static extern IntPtr CertDuplicateCertificateContext(IntPtr pCertContext);

		[DllImport("crypt32.dll", SetLastError = true)]
		public static extern uint CertGetCertificateContextProperty(IntPtr pCertContext, uint dwPropId, IntPtr pvData, ref uint pcbData);

		[DllImport("crypt32.dll", SetLastError = true)]
		public static extern uint CertSetCertificateContextProperty(IntPtr pCertContext, uint dwPropId, uint dwFlags, IntPtr pvData);

		[DllImport("crypt32.dll", SetLastError = true)]
		public static extern uint CertDeleteCertificateFromStore(IntPtr pCertContext);

		[DllImport("crypt32.dll", SetLastError = true)]
		public static extern uint CertAddEncodedCertificateToStore(IntPtr hCertStore, uint dwCertEncodingType, IntPtr pbCertEncoded, uint cbCertEncoded, uint dwAddDisposition, ref IntPtr ppCertContext);

		[DllImport("crypt32.dll", SetLastError = true)]
		public static extern uint CertEnumSystemStore(uint dwFlags, IntPtr pvSystemStoreLocationPara, IntPtr pvArg, PFN_CERT_ENUM_SYSTEM_STORE pfnEnum);

		[DllImport("crypt32.dll", SetLastError = true)]
		public static extern uint CertEnumPhysicalStore(IntPtr pvSystemStore, uint dwFlags, IntPtr pvArg, PFN_CERT_ENUM_PHYSICAL_STORE pfnEnum);

		[DllImport("crypt32.dll", CharSet = CharSet.Unicode)]
		public static extern IntPtr CryptFindLocalizedName(string pwszCryptName);

		[DllImport("advapi32.dll", EntryPoint = "CryptAcquireContextW", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern uint CryptAcquireContext(ref uint phProv, string szContainer, string szProvider, uint dwProvType, uint dwFlags);

		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern uint CryptReleaseContext(uint hProv, uint dwFlags);

		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern uint CryptGetUserKey(uint hProv, uint dwKeySpec, ref uint phUserKey);

		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern uint CryptDestroyKey(uint hKey);

		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern uint CryptExportKey(uint hKey, uint hExpKey, uint dwBlobType, uint dwFlags, IntPtr pbData, ref uint pdwDataLen);

		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern uint CryptImportKey(uint hProv, IntPtr pbData, uint dwDataLen, uint hPubKey, uint dwFlags, ref uint phKey);

		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern uint CryptGetProvParam(uint hProv, uint dwParam, IntPtr pbData, ref uint pdwDataLen, uint dwFlags);

		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern uint CryptGetKeyParam(uint hKey, uint dwParam, IntPtr pbData, ref uint pdwDataLen, uint dwFlags);

		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern uint CryptSetKeyParam(uint hKey, uint dwParam, IntPtr pbData, uint dwFlags);

		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern uint CryptDecrypt(uint hKey, uint hHash, uint Final, uint dwFlags, IntPtr pbData, ref uint pdwDataLen);

		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern uint CryptCreateHash(uint hProv, uint Algid, uint hKey, uint dwFlags, ref uint phHash);

		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern uint CryptSetHashParam(uint hHash, uint dwParam, byte[] pbData, uint dwFlags);

		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern uint CryptSignHash(uint hHash, uint dwKeySpec, IntPtr szDescription, uint dwFlags, byte[] pbSignature, ref uint pdwSigLen);

		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern uint CryptDestroyHash(uint hHash);

		[DllImport("advapi32.dll", EntryPoint = "RegOpenKeyExW", CharSet = CharSet.Unicode)]
		public static extern int RegOpenKeyEx(uint hKey, string lpSubKey, uint ulOptions, uint samDesired, ref uint phkResult);

		[DllImport("advapi32.dll")]
		public static extern int RegCloseKey(uint hKey);

		[DllImport("ole32.dll", EntryPoint = "CoCreateGuid")]
		static extern int CoCreateGuid(out Guid pguid);

		/// <summary>
		/// A new GUID from ole32's CoCreateGuid.
		/// </summary>
		public static Guid CoCreateGuid()
		{
			Guid Result;
			Marshal.ThrowExceptionForHR(CoCreateGuid(out Result));
			return Result;
		}
	}
}
