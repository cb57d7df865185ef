/*
 * Defines the PKCS#8 error codes, 0 for success and 8961 upward for failures, with their message
 * texts, and RaisePKCS8Error, which returns for success and otherwise throws EPKCS8Error. Unit
 * derives from __Global so the same static members are also reachable through the name Unit.
 */
using System;
using System.Runtime.InteropServices;

using SBUtils;
using SBAlgorithmIdentifier;
using SBPKCS7Utils;
using SBASN1;
using SBASN1Tree;
using SBConstants;
using SBPublicKeyCrypto;
using SBSymmetricCrypto;
using SBRDN;
using SBX509;

namespace SBPKCS8
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class __Global //All Unit-scoped constants,types,variables and routines go here
	{
		
		public const int SB_PKCS8_ERROR_OK = 0;
		/// <summary>
		/// Consecutive codes: 8961 invalid ASN data, 8962 invalid format, 8963 unsupported
		/// algorithm, 8964 invalid password, 8965 invalid version, 8966 invalid parameter, 8967
		/// unknown, 8968 buffer too small.
		/// </summary>
		public const int SB_PKCS8_ERROR_INVALID_ASN_DATA = 8961;
		public const int SB_PKCS8_ERROR_INVALID_FORMAT = SB_PKCS8_ERROR_INVALID_ASN_DATA + 1;
		public const int SB_PKCS8_ERROR_UNSUPPORTED_ALGORITHM = SB_PKCS8_ERROR_INVALID_FORMAT + 1;
		public const int SB_PKCS8_ERROR_INVALID_PASSWORD = SB_PKCS8_ERROR_UNSUPPORTED_ALGORITHM + 1;
		public const int SB_PKCS8_ERROR_INVALID_VERSION = SB_PKCS8_ERROR_INVALID_PASSWORD + 1;
		public const int SB_PKCS8_ERROR_INVALID_PARAMETER = SB_PKCS8_ERROR_INVALID_VERSION + 1;
		public const int SB_PKCS8_ERROR_UNKNOWN = SB_PKCS8_ERROR_INVALID_PARAMETER + 1;
		public const int SB_PKCS8_ERROR_BUFFER_TOO_SMALL = SB_PKCS8_ERROR_UNKNOWN + 1;

		internal const string sInvalidASNData = "Invalid ASN.1 sequence";
		internal const string sInvalidFormat = "Invalid format";
		internal const string sInvalidVersion = "Invalid version";
		internal const string sUnsupportedAlgorithm = "Unsupported algorithm";
		internal const string sInvalidPassword = "Invalid password";
		internal const string sBufferTooSmall = "Buffer too small";
		internal const string sPKCS8Error = "PKCS8 error";
		internal const string sInvalidParameter = "Invalid internal parameters";
		internal const string sUnknown = "Unknown error";

		/// <summary>
		/// Only SB_PKCS8_ERROR_OK returns; each listed code throws with its message, and any other
		/// code such as 42 throws "PKCS8 error#42".
		/// </summary>
		public static void RaisePKCS8Error(int ErrorCode)
		{
			switch (ErrorCode)
			{
				case SB_PKCS8_ERROR_INVALID_ASN_DATA:
					throw new EPKCS8Error(sInvalidASNData);
				case SB_PKCS8_ERROR_INVALID_VERSION:
					throw new EPKCS8Error(sInvalidVersion);
				case SB_PKCS8_ERROR_INVALID_PASSWORD:
					throw new EPKCS8Error(sInvalidPassword);
				case SB_PKCS8_ERROR_BUFFER_TOO_SMALL:
					throw new EPKCS8Error(sBufferTooSmall);
				case SB_PKCS8_ERROR_UNSUPPORTED_ALGORITHM:
					throw new EPKCS8Error(sUnsupportedAlgorithm);
				case SB_PKCS8_ERROR_INVALID_FORMAT:
					throw new EPKCS8Error(sInvalidFormat);
				case SB_PKCS8_ERROR_INVALID_PARAMETER:
					throw new EPKCS8Error(sInvalidParameter);
				case SB_PKCS8_ERROR_UNKNOWN:
					throw new EPKCS8Error(sUnknown);
				default :
					throw new EPKCS8Error(sPKCS8Error + '#' + ErrorCode.ToString());
				case SB_PKCS8_ERROR_OK :
					return;
			}
		}
	}
	
	/// <summary>
	/// Adds no members; everything comes from __Global by inheritance.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class Unit : __Global
	{
	}
	
}
