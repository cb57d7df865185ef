/*
 * Holds the message texts for storage errors and two native callbacks that collect store names.
 * Each callback treats its last argument as a GCHandle to a TElStringList, turns a UTF-16 name
 * pointer into a string and appends it. The caller therefore allocates that handle before passing
 * it and frees it afterwards.
 */
using System;
using SBUtils;
using SBX509;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using SBStringList;
using SBSHA2;

namespace SBWinCertStorage
{
    public static class __Global
    {

        internal const string SCertificateAlreadyExists = "Certificate already exists";
        internal const string SFailedToGetPrivateKey = "Failed to retrieve certificate private key";
        internal const string SWin32Error = "Win32 error";
        internal const string SInvalidPrivateKey = "Invalid private key";
        /// <summary>
        /// The %d placeholder stands for the numeric error code.
        /// </summary>
        internal const string SFailedToAddCertificate = "Failed to add certificate to Windows storage due to error %d";
        internal const string SIndexOutOfBounds = "Index out of bounds";
        internal const string SUnableToDeleteCertificate = "Unable to delete certificate";
        internal const string SFailedToOpenStore = "Failed to open storage";
        internal const string SNoStoresSpecified = "No system store names specified in SystemStores property";
        internal const string SUnsupportedAlgorithm = "Unsupported algorithm";
        internal const string SMatchingPrivKeyNotFound = "Matching private key not found";
        internal const string SComponentRequiresElevatedPermissions = "The component requires elevated permissions";

        [SecurityCritical]
        internal static uint CBF(IntPtr pvSystemStore, uint dwFlags, IntPtr pStoreInfo, IntPtr pvReserved, IntPtr pvArg)
        {
            // pvArg must wrap a TElStringList, because the as cast yields null for any other
            // target.
            GCHandle gch = (GCHandle) pvArg;
            if (gch.IsAllocated)
            {
                (gch.Target as TElStringList).Add(Marshal.PtrToStringUni(pvSystemStore));
            }
            // Returns 1 for every name, so this callback never asks for enumeration to stop.
            return 1u;
        }

        [SecurityCritical]
        internal static uint CBFPhysical(IntPtr pvSystemStore, uint dwFlags, IntPtr pwszStoreName, IntPtr pStoreInfo, 
            IntPtr pvReserved, IntPtr pvArg)
        {
            // Same contract as CBF, but the added name comes from pwszStoreName instead of
            // pvSystemStore.
            GCHandle gch = (GCHandle) pvArg;
            if (gch.IsAllocated)
            {
                (gch.Target as TElStringList).Add(Marshal.PtrToStringUni(pwszStoreName));
            }
            return 1u;
        }
    }
}
