using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SBAppleCommon
{
	/// <summary>
	/// The macOS CoreFoundation and Security framework functions the keychain storage calls, and
	/// the framework constants it reads (CFString keys, callback tables), found with dlsym.
	/// </summary>
	public static class __Global
	{
		const string CF = "/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation";
		const string Sec = "/System/Library/Frameworks/Security.framework/Security";
		const string Foundation = "/System/Library/Frameworks/Foundation.framework/Foundation";
		const string LibSystem = "/usr/lib/libSystem.dylib";

		public static IntPtr _libSecHandle;
		public static IntPtr _libCFHandle;

		[DllImport(LibSystem, EntryPoint = "dlopen")] static extern IntPtr dlopen(string Path, int Mode);
		[DllImport(LibSystem, EntryPoint = "dlsym")] static extern IntPtr dlsym(IntPtr Handle, string Name);
		[DllImport(LibSystem, EntryPoint = "dlclose")] public static extern int dlclose(IntPtr Handle);

		static IntPtr Symbol(bool Security, string Name)
		{
			lock (typeof(__Global))
			{
				if (_libSecHandle == IntPtr.Zero)
					_libSecHandle = dlopen(Sec, 1);
				if (_libCFHandle == IntPtr.Zero)
					_libCFHandle = dlopen(CF, 1);
			}
			return dlsym(Security ? _libSecHandle : _libCFHandle, Name);
		}

		/// The value of an exported constant (a CFStringRef or CFBooleanRef).
		static IntPtr Constant(bool Security, string Name)
		{
			IntPtr p = Symbol(Security, Name);
			return (p == IntPtr.Zero) ? IntPtr.Zero : Marshal.ReadIntPtr(p);
		}

		public static IntPtr SB_kCFAllocatorDefault() { return IntPtr.Zero; }
		public static IntPtr SB_kCFTypeArrayCallBacks() { return Symbol(false, "kCFTypeArrayCallBacks"); }
		public static IntPtr SB_kCFTypeDictionaryKeyCallBacks() { return Symbol(false, "kCFTypeDictionaryKeyCallBacks"); }
		public static IntPtr SB_kCFTypeDictionaryValueCallBacks() { return Symbol(false, "kCFTypeDictionaryValueCallBacks"); }
		public static IntPtr SB_kCFBooleanTrue() { return Constant(false, "kCFBooleanTrue"); }
		public static IntPtr SB_kSecClass() { return Constant(true, "kSecClass"); }
		public static IntPtr SB_kSecClassCertificate() { return Constant(true, "kSecClassCertificate"); }
		public static IntPtr SB_kSecClassIdentity() { return Constant(true, "kSecClassIdentity"); }
		public static IntPtr SB_kSecClassKey() { return Constant(true, "kSecClassKey"); }
		public static IntPtr SB_kSecMatchSearchList() { return Constant(true, "kSecMatchSearchList"); }
		public static IntPtr SB_kSecReturnRef() { return Constant(true, "kSecReturnRef"); }
		public static IntPtr SB_kSecMatchLimit() { return Constant(true, "kSecMatchLimit"); }
		public static IntPtr SB_kSecMatchLimitAll() { return Constant(true, "kSecMatchLimitAll"); }
		public static IntPtr SB_kSecValueRef() { return Constant(true, "kSecValueRef"); }
		public static IntPtr SB_kSecImportItemIdentity() { return Constant(true, "kSecImportItemIdentity"); }
		public static IntPtr SB_kSecImportItemCertChain() { return Constant(true, "kSecImportItemCertChain"); }
		public static IntPtr SB_kSecImportExportPassphrase() { return Constant(true, "kSecImportExportPassphrase"); }
		public static IntPtr SB_kSecImportExportKeychain() { return Constant(true, "kSecImportExportKeychain"); }
		public static IntPtr SB_kSecImportExportAccess() { return Constant(true, "kSecImportExportAccess"); }

		[DllImport(CF, EntryPoint = "CFRelease")] static extern void CFRelease(IntPtr Ref);
		[DllImport(CF, EntryPoint = "CFRetain")] public static extern IntPtr SB_CFRetain(IntPtr Ref);
		[DllImport(CF, EntryPoint = "CFArrayCreate")] public static extern IntPtr SB_CFArrayCreate(IntPtr Allocator, IntPtr Values, long Count, IntPtr CallBacks);
		[DllImport(CF, EntryPoint = "CFArrayCreateMutable")] public static extern IntPtr SB_CFArrayCreateMutable(IntPtr Allocator, long Capacity, IntPtr CallBacks);
		[DllImport(CF, EntryPoint = "CFArrayCreateMutableCopy")] public static extern IntPtr SB_CFArrayCreateMutableCopy(IntPtr Allocator, long Capacity, IntPtr Array);
		[DllImport(CF, EntryPoint = "CFArrayAppendValue")] public static extern void SB_CFArrayAppendValue(IntPtr Array, IntPtr Value);
		[DllImport(CF, EntryPoint = "CFArrayGetCount")] public static extern int SB_CFArrayGetCount(IntPtr Array);
		[DllImport(CF, EntryPoint = "CFArrayGetValueAtIndex")] public static extern IntPtr SB_CFArrayGetValueAtIndex(IntPtr Array, long Index);
		[DllImport(CF, EntryPoint = "CFArrayRemoveValueAtIndex")] public static extern void SB_CFArrayRemoveValueAtIndex(IntPtr Array, long Index);
		[DllImport(CF, EntryPoint = "CFDataCreate")] public static extern IntPtr SB_CFDataCreate(IntPtr Allocator, byte[] Bytes, long Length);
		[DllImport(CF, EntryPoint = "CFDataCreate")] public static extern IntPtr SB_CFDataCreate(IntPtr Allocator, IntPtr Bytes, long Length);
		[DllImport(CF, EntryPoint = "CFDataGetBytePtr")] public static extern IntPtr SB_CFDataGetBytePtr(IntPtr Data);
		[DllImport(CF, EntryPoint = "CFDataGetLength")] public static extern int SB_CFDataGetLength(IntPtr Data);
		[DllImport(CF, EntryPoint = "CFDictionaryCreateMutable")] public static extern IntPtr SB_CFDictionaryCreateMutable(IntPtr Allocator, long Capacity, IntPtr KeyCallBacks, IntPtr ValueCallBacks);
		[DllImport(CF, EntryPoint = "CFDictionaryAddValue")] public static extern void SB_CFDictionaryAddValue(IntPtr Dict, IntPtr Key, IntPtr Value);
		[DllImport(CF, EntryPoint = "CFDictionaryReplaceValue")] public static extern void SB_CFDictionaryReplaceValue(IntPtr Dict, IntPtr Key, IntPtr Value);
		[DllImport(CF, EntryPoint = "CFDictionaryGetValueIfPresent")] [return: MarshalAs(UnmanagedType.I1)] public static extern bool SB_CFDictionaryGetValueIfPresent(IntPtr Dict, IntPtr Key, ref IntPtr Value);
		[DllImport(CF, EntryPoint = "CFStringCreateWithCharacters")] static extern IntPtr CFStringCreateWithCharacters(IntPtr Allocator, [MarshalAs(UnmanagedType.LPWStr)] string Chars, long Count);
		[DllImport(CF, EntryPoint = "CFStringGetLength")] static extern long CFStringGetLength(IntPtr Str);
		[DllImport(CF, EntryPoint = "CFStringGetCharacters")] static extern void CFStringGetCharacters(IntPtr Str, long Location, long Length, char[] Buffer);
		[DllImport(CF, EntryPoint = "CFStringCompare")] public static extern SB_CFComparisionResult SB_CFStringCompare(IntPtr Str1, IntPtr Str2, ulong Flags);
		[DllImport(Foundation, EntryPoint = "NSHomeDirectory")] public static extern IntPtr SB_NSHomeDirectory();

		[DllImport(Sec, EntryPoint = "SecKeychainOpen")] public static extern int SB_SecKeychainOpen(byte[] PathName, ref IntPtr Keychain);
		[DllImport(Sec, EntryPoint = "SecKeychainOpen")] public static extern int SB_SecKeychainOpen(IntPtr PathName, ref IntPtr Keychain);
		[DllImport(Sec, EntryPoint = "SecKeychainGetStatus")] public static extern int SB_SecKeychainGetStatus(IntPtr Keychain, ref IntPtr Status);
		[DllImport(Sec, EntryPoint = "SecKeychainGetPath")] public static extern int SB_SecKeychainGetPath(IntPtr Keychain, ref uint Length, byte[] PathName);
		[DllImport(Sec, EntryPoint = "SecKeychainGetPath")] public static extern int SB_SecKeychainGetPath(IntPtr Keychain, ref uint Length, IntPtr PathName);
		[DllImport(Sec, EntryPoint = "SecKeychainCopySearchList")] public static extern int SB_SecKeychainCopySearchList(ref IntPtr SearchList);
		[DllImport(Sec, EntryPoint = "SecKeychainSetSearchList")] public static extern int SB_SecKeychainSetSearchList(IntPtr SearchList);
		[DllImport(Sec, EntryPoint = "SecKeychainCreate")] public static extern int SB_SecKeychainCreate(byte[] PathName, uint PasswordLength, IntPtr Password, [MarshalAs(UnmanagedType.I1)] bool PromptUser, IntPtr InitialAccess, ref IntPtr Keychain);
		[DllImport(Sec, EntryPoint = "SecKeychainCreate")] public static extern int SB_SecKeychainCreate(byte[] PathName, uint PasswordLength, byte[] Password, [MarshalAs(UnmanagedType.I1)] bool PromptUser, IntPtr InitialAccess, ref IntPtr Keychain);
		[DllImport(Sec, EntryPoint = "SecKeychainCreate")] public static extern int SB_SecKeychainCreate(IntPtr PathName, uint PasswordLength, IntPtr Password, [MarshalAs(UnmanagedType.I1)] bool PromptUser, IntPtr InitialAccess, ref IntPtr Keychain);
		[DllImport(Sec, EntryPoint = "SecKeychainUnlock")] public static extern int SB_SecKeychainUnlock(IntPtr Keychain, uint PasswordLength, IntPtr Password, [MarshalAs(UnmanagedType.I1)] bool UsePassword);
		[DllImport(Sec, EntryPoint = "SecKeychainDelete")] public static extern int SB_SecKeychainDelete(IntPtr Keychain);
		[DllImport(Sec, EntryPoint = "SecKeychainUnlock")] public static extern int SB_SecKeychainUnlock(IntPtr Keychain, uint PasswordLength, byte[] Password, [MarshalAs(UnmanagedType.I1)] bool UsePassword);
		[DllImport(Sec, EntryPoint = "SecKeychainSetUserInteractionAllowed")] public static extern int SB_SecKeychainSetUserInteractionAllowed([MarshalAs(UnmanagedType.I1)] bool State);
		[DllImport(Sec, EntryPoint = "SecAccessCreate")] public static extern int SB_SecAccessCreate(IntPtr Descriptor, IntPtr TrustedList, ref IntPtr Access);
		[DllImport(Sec, EntryPoint = "SecCertificateCreateWithData")] public static extern IntPtr SB_SecCertificateCreateWithData(IntPtr Allocator, IntPtr Data);
		[DllImport(Sec, EntryPoint = "SecCertificateAddToKeychain")] public static extern int SB_SecCertificateAddToKeychain(IntPtr Certificate, IntPtr Keychain);
		[DllImport(Sec, EntryPoint = "SecCertificateCopyData")] public static extern IntPtr SB_SecCertificateCopyData(IntPtr Certificate);
		[DllImport(Sec, EntryPoint = "SecCertificateCopySubjectSummary")] public static extern IntPtr SB_SecCertificateCopySubjectSummary(IntPtr Certificate);
		[DllImport(Sec, EntryPoint = "SecIdentityCreateWithCertificate")] public static extern int SB_SecIdentityCreateWithCertificate(IntPtr KeychainOrArray, IntPtr Certificate, ref IntPtr Identity);
		[DllImport(Sec, EntryPoint = "SecIdentityCopyCertificate")] public static extern int SB_SecIdentityCopyCertificate(IntPtr Identity, ref IntPtr Certificate);
		[DllImport(Sec, EntryPoint = "SecItemCopyMatching")] public static extern int SB_SecItemCopyMatching(IntPtr Query, ref IntPtr Result);
		[DllImport(Sec, EntryPoint = "SecItemDelete")] public static extern int SB_SecItemDelete(IntPtr Query);
		[DllImport(Sec, EntryPoint = "SecItemExport")] public static extern int SB_SecItemExport(IntPtr Items, SB_SecExternalFormat Format, uint Flags, IntPtr KeyParams, ref IntPtr ExportedData);
		[DllImport(Sec, EntryPoint = "SecPKCS12Import")] public static extern int SB_SecPKCS12Import(IntPtr Data, IntPtr Options, ref IntPtr Items);
		[DllImport(Sec, EntryPoint = "SecPolicyCreateBasicX509")] public static extern IntPtr SB_SecPolicyCreateBasicX509();
		[DllImport(Sec, EntryPoint = "SecTrustCreateWithCertificates")] public static extern int SB_SecTrustCreateWithCertificates(IntPtr Certificates, IntPtr Policies, ref IntPtr Trust);
		[DllImport(Sec, EntryPoint = "SecTrustEvaluate")] public static extern int SB_SecTrustEvaluate(IntPtr Trust, ref SB_SecTrustResultType Result);
		[DllImport(Sec, EntryPoint = "SecTrustSetAnchorCertificates")] public static extern int SB_SecTrustSetAnchorCertificates(IntPtr Trust, IntPtr AnchorCertificates);
		[DllImport(Sec, EntryPoint = "SecTrustSetAnchorCertificatesOnly")] public static extern int SB_SecTrustSetAnchorCertificatesOnly(IntPtr Trust, [MarshalAs(UnmanagedType.I1)] bool AnchorCertificatesOnly);
		[DllImport(Sec, EntryPoint = "SecTrustSettingsSetTrustSettings")] public static extern int SB_SecTrustSettingsSetTrustSettings(IntPtr Certificate, SB_SecTrustSettingsDomain Domain, IntPtr TrustSettingsDictOrArray);
		[DllImport(Sec, EntryPoint = "SecCopyErrorMessageString")] static extern IntPtr SecCopyErrorMessageString(int Status, IntPtr Reserved);

		/// <summary>
		/// Releases a CoreFoundation object; a null reference is skipped.
		/// </summary>
		public static void FreeCF(IntPtr Ref)
		{
			if (Ref != IntPtr.Zero)
				CFRelease(Ref);
		}

		public static IntPtr SB_CFSTR(string Value)
		{
			Value = Value ?? "";
			return CFStringCreateWithCharacters(IntPtr.Zero, Value, Value.Length);
		}

		public static string CFStringToString(IntPtr Str)
		{
			if (Str == IntPtr.Zero)
				return "";
			char[] buf = new char[CFStringGetLength(Str)];
			CFStringGetCharacters(Str, 0, buf.Length, buf);
			return new string(buf);
		}

		/// <summary>
		/// A path or password as the keychain functions take it: UTF-8, zero-terminated.
		/// </summary>
		public static byte[] ConvertToSecString(string Value)
		{
			return Encoding.UTF8.GetBytes((Value ?? "") + "\0");
		}

		/// <summary>
		/// The system's text for an OSStatus code.
		/// </summary>
		public static string GetOSStatusString(int Status)
		{
			IntPtr s = SecCopyErrorMessageString(Status, IntPtr.Zero);
			try
			{
				return (s == IntPtr.Zero) ? Status.ToString() : CFStringToString(s);
			}
			finally
			{
				FreeCF(s);
			}
		}
	}
}
