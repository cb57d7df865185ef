using System;
using System.Runtime.InteropServices;

namespace SBAppleCommon
{
	/// <summary>
	/// SecKeychainStatus bits.
	/// </summary>
	[Flags]
	public enum SB_SecKeychainStatus : uint
	{
		SB_kSecUnlockStateStatus = 1,
		SB_kSecReadPermStatus = 2,
		SB_kSecWritePermStatus = 4
	}

	/// <summary>
	/// CFComparisonResult.
	/// </summary>
	public enum SB_CFComparisionResult : long
	{
		kCFCompareLessThan = -1,
		kCFCompareEqualTo = 0,
		kCFCompareGreaterThan = 1
	}

	public enum SB_SecTrustSettingsDomain : uint
	{
		SB_kSecTrustSettingsDomainUser = 0,
		SB_kSecTrustSettingsDomainAdmin = 1,
		SB_kSecTrustSettingsDomainSystem = 2
	}

	public enum SB_SecTrustResultType : uint
	{
		kSecTrustResultInvalid = 0,
		kSecTrustResultProceed = 1,
		kSecTrustResultConfirm = 2,
		kSecTrustResultDeny = 3,
		kSecTrustResultUnspecified = 4,
		kSecTrustResultRecoverableTrustFailure = 5,
		kSecTrustResultFatalTrustFailure = 6,
		kSecTrustResultOtherError = 7
	}

	public enum SB_SecExternalFormat : uint
	{
		SB_kSecFormatUnknown = 0,
		SB_kSecFormatX509Cert = 9,
		SB_kSecFormatPKCS7 = 11,
		SB_kSecFormatPKCS12 = 12
	}

	/// <summary>
	/// SecItemImportExportKeyParameters: the passphrase and access of an export.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct SB_SecItemImportExportKeyParameters
	{
		public uint version;
		public uint flags;
		public IntPtr passphrase;
		public IntPtr alertTitle;
		public IntPtr alertPrompt;
		public IntPtr accessRef;
		public IntPtr keyUsage;
		public IntPtr keyAttrs;
	}
}
