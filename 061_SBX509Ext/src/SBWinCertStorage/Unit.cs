/*
 * Holds the certificate-storage error resource keys and two native callbacks that collect store
 * names into a TElStringList. The caller passes a GCHandle to that list as pvArg. Each callback
 * reads a UTF-16 name from an unmanaged pointer and appends it to the list. The static constructor
 * forces the initializers of the storage, string list, X.509, Win32 crypt and key blob units, and
 * then runs the empty hook.
 */
using System.Runtime.InteropServices;
using SecureBlackbox.System;

namespace SBWinCertStorage;

public class Unit
{
	[TResourceKeyString]
	public const string SCertificateAlreadyExists = "SBWinCertStorage:SCertificateAlreadyExists";

	[TResourceKeyString]
	public const string SFailedToGetPrivateKey = "SBWinCertStorage:SFailedToGetPrivateKey";

	[TResourceKeyString]
	public const string SWin32Error = "SBWinCertStorage:SWin32Error";

	[TResourceKeyString]
	public const string SInvalidPrivateKey = "SBWinCertStorage:SInvalidPrivateKey";

	[TResourceKeyString]
	public const string SFailedToAddCertificate = "SBWinCertStorage:SFailedToAddCertificate";

	[TResourceKeyString]
	public const string SIndexOutOfBounds = "SBWinCertStorage:SIndexOutOfBounds";

	[TResourceKeyString]
	public const string SUnableToDeleteCertificate = "SBWinCertStorage:SUnableToDeleteCertificate";

	static Unit()
	{
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SecureBlackbox.System.Unit).TypeHandle);
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBCustomCertStorage.Unit).TypeHandle);
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBStringList.Unit).TypeHandle );
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBX509.Unit).TypeHandle );
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBWinCrypt.__Global).TypeHandle );
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBUtils.Unit).TypeHandle );
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBSharedResource.Unit).TypeHandle );
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBMSKeyBlob.Unit).TypeHandle );
		SBWinCertStorage();
	}

	/// <summary>
	/// Adds the name at pvSystemStore to the list. pvArg must be the IntPtr form of a GCHandle
	/// whose target is a TElStringList, and the handle must stay allocated while the callbacks run.
	/// </summary>
	internal static LongBool CBF(nint pvSystemStore, uint dwFlags, nint pStoreInfo, nint pvReserved, nint pvArg)
	{
		GCHandle handle = (GCHandle)pvArg;
		if (handle.IsAllocated)
		{
			(handle.Target as SBStringList.TElStringList).Add(Marshal.PtrToStringUni(pvSystemStore));
		}
		// Returns -1, a nonzero value, which a Win32 BOOL callback result reads as TRUE.
		return unchecked((LongBool)(-1));
	}

	/// <summary>
	/// Works like CBF, but takes the name from pwszStoreName, the argument after dwFlags, instead
	/// of from pvSystemStore.
	/// </summary>
	internal static LongBool CBFPhysical(nint pvSystemStore, uint dwFlags, nint pwszStoreName, nint pStoreInfo, nint pvReserved, nint pvArg)
	{
		GCHandle handle = (GCHandle)pvArg;
		if (handle.IsAllocated)
		{
			(handle.Target as SBStringList.TElStringList).Add(Marshal.PtrToStringUni(pwszStoreName));
		}
		return unchecked((LongBool)(-1));
	}

	public static void SBWinCertStorage()
	{
	}
}
