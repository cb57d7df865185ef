using System.Runtime.InteropServices;
using System;
using SBASN1Tree;
using SBSharedResource;
using SBUtils;
#if !CLR11
#endif
using SBTypes;
using SBConstants;
using SBASN1;
using SBX509;
using SBWinCrypt;
using SBStringList;
using SBPublicKeyCrypto;
using SBPKCS7;
using SBPKCS8;
using SBRDN;
namespace SBWinCertStorage
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public sealed class __Global
	{
		private __Global()
		{
		}

        internal const string SCertificateAlreadyExists = "Certificate already exists";
        internal const string SFailedToGetPrivateKey = "Failed to retrieve certificate private key";
        internal const string SWin32Error = "Win32 error";
        internal const string SInvalidPrivateKey = "Invalid private key";
        internal const string SFailedToAddCertificate = "Failed to add certificate to Windows storage due to error ";
        internal const string SIndexOutOfBounds = "Index out of bounds";
        internal const string SUnableToDeleteCertificate = "Unable to delete certificate";
        internal const string SFailedToOpenStore = "Failed to open storage";
        internal static uint CBF(IntPtr pvSystemStore, uint dwFlags,
            IntPtr pStoreInfo, IntPtr pvReserved, IntPtr pvArg)
        {
            GCHandle h = (GCHandle)pvArg;
            if (h.IsAllocated)
            {
                (h.Target as SBStringList.TElStringList).Add(Marshal.PtrToStringUni(pvSystemStore));
            }
            return (uint)1;
        }

        internal static uint CBFPhysical(IntPtr pvSystemStore, uint dwFlags, IntPtr pwszStoreName, 
            IntPtr pStoreInfo, IntPtr pvReserved, IntPtr pvArg)
        {
            GCHandle h = (GCHandle)pvArg;
            if (h.IsAllocated)
            {
                (h.Target as SBStringList.TElStringList).Add(Marshal.PtrToStringUni(pwszStoreName));
            }
            return (uint)1;
        }
	}
}
