/*
 * Holds option flags and message strings for a PDF public-key security handler, plus a call that
 * runs that handler class's static constructor ahead of first use.
 */
using System.Net.Sockets;
using System.Security;

namespace SBPAdES
{
	public class __Global
	{
		/// <summary>
		/// Each flag is a distinct power of two, so options combine with bitwise OR:
		/// poUseSigningCertificateV2 | poCreateVRIDictionaries gives 5.
		/// </summary>
		public const int poUseSigningCertificateV2 = 1;
		public const int poIncludeAllRevInfoToDSS = 2;
		public const int poCreateVRIDictionaries = 4;
		public const int poUseUndefBEREncoding = 8;
		public const int poTolerateMissingSigningCertificate = 16;
		public const int poCompressDSS = 32;

		internal const string SPDFExactlyOneSignatureIsAllowed = "Exactly one signature is allowed";
		internal const string SPDFInvalidCMSData = "Invalid CMS data";
		internal const string SPDFSignatureNotFound = "Signature not found";
		internal const string SPDFBadSigningCertificateAttribute = "Bad signing certificate attribute";
		internal const string SPDFChainValidationFailed = "Chain validation failed";
		internal const string SPDFBadSignatureType = "Bad signature type (only PKCS#7/CMS signatures are supported by this handler)";
		internal const string SPDFInvalidTSPData = "Invalid TSP data";
		internal const string SPDFBadPresignature = "Pre-signature is bad";
		/// <summary>
		/// The {0} placeholder expects string.Format to fill in the failure info.
		/// </summary>
		internal const string SFPDFTimestampingFailedCode = "Timestamping failed (failure info is {0})";

		public static void Initialize()
		{
			// The runtime runs a static constructor at most once, so repeated calls are harmless.
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElPDFAdvancedPublicKeySecurityHandler).TypeHandle);
		}
	}

	// The class that hosts various global variables, types, and helper functions.
	public class Unit : __Global
	{
	}
}
