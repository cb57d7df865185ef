/*
 * Declares shared constants for CRL handling: numeric error codes, bit flags for CRL-level and
 * per-entry extensions, extension identifier byte strings held as TBufferTypeConst, a date value
 * and an error message.
 */
using System.Runtime.InteropServices;
using SBTypes;
using SBConstants;
using SBCRL;
using SBUtils;
using SBX509;
using SBStringList;
using SBASN1;
namespace SBCRL
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public partial class __Global
	{
		/// <summary>
		/// Error codes form one run from 8705 to 8719, one value per failure kind, so a new code
		/// added after 8719 keeps the run unbroken.
		/// </summary>
		public const int SB_CRL_ERROR_INVALID_FORMAT = 8705;
		public const int SB_CRL_ERROR_BAD_SIGNATURE_ALGORITHM = 8706;
		public const int SB_CRL_ERROR_INVALID_ISSUER = 8707;
		public const int SB_CRL_ERROR_INVALID_SIGNATURE = 8708;
		public const int SB_CRL_ERROR_UNSUPPORTED_VERSION = 8709;
		public const int SB_CRL_ERROR_UNSUPPORTED_ALGORITHM = 8710;
		public const int SB_CRL_ERROR_INVALID_CERTIFICATE = 8711;
		public const int SB_CRL_ERROR_ALREADY_EXISTS = 8712;
		public const int SB_CRL_ERROR_NOT_FOUND = 8713;
		public const int SB_CRL_ERROR_PRIVATE_KEY_NOT_FOUND = 8714;
		public const int SB_CRL_ERROR_UNSUPPORTED_CERTIFICATE = 8715;
		public const int SB_CRL_ERROR_INTERNAL_ERROR = 8716;
		public const int SB_CRL_ERROR_BUFFER_TOO_SMALL = 8717;
		public const int SB_CRL_ERROR_NOTHING_TO_VERIFY = 8718;
		public const int SB_CRL_ERROR_NO_SIGNED_CRL_FOUND = 8719;
		/// <summary>
		/// The CRL-level extension flags are distinct powers of two (1, 2, 4, 8), so any
		/// combination can be stored in one short with bitwise OR and tested with AND.
		/// </summary>
		public const short crlAuthorityKeyIdentifier = 1;
		public const short crlIssuerAlternativeName = 2;
		public const short crlCRLNumber = 4;
		public const short crlDeltaCRLIndicator = 8;
		/// <summary>
		/// The per-entry flags reuse the values 1 to 8 from the CRL-level set, so a flag value only
		/// has meaning next to the set it is checked against; for example, 1 is crlReasonCode here
		/// but crlAuthorityKeyIdentifier above.
		/// </summary>
		public const short crlReasonCode = 1;
		public const short crlHoldInstructionCode = 2;
		public const short crlInvalidityDate = 4;
		public const short crlCertificateIssuer = 8;
		/// <summary>
		/// These are static fields, not const, because each needs a cast to TBufferTypeConst; code
		/// should treat them as read-only.
		/// </summary>
		internal static TBufferTypeConst SB_OID_EXT_AUTHORITYKEYIDENTIFIER = (TBufferTypeConst)"U\u001D#";
		internal static TBufferTypeConst SB_OID_EXT_ISSUERALTERNATIVENAME = (TBufferTypeConst)"U\u001D\u0012";
		internal static TBufferTypeConst SB_OID_EXT_CRLNUMBER = (TBufferTypeConst)"U\u001D\u0014";
		internal static TBufferTypeConst SB_OID_EXT_DELTACRLINDICATOR = (TBufferTypeConst)"U\u001D\u001B";
		internal static TBufferTypeConst SB_OID_EXT_ISSUINGDISTRIBUTIONPOINT = (TBufferTypeConst)"U\u001D\u001C";
		internal static TBufferTypeConst SB_OID_EXT_REASONCODE = (TBufferTypeConst)"U\u001D\u0015";
		internal static TBufferTypeConst SB_OID_EXT_HOLDINSTRUCTIONCODE = (TBufferTypeConst)"U\u001D\u0017";
		internal static TBufferTypeConst SB_OID_EXT_INVALIDITYDATE = (TBufferTypeConst)"U\u001D\u0018";
		internal static TBufferTypeConst SB_OID_EXT_CERTIFICATEISSUER = (TBufferTypeConst)"U\u001D\u001D";
		/// <summary>
		/// The three hold-instruction values differ only in their last byte.
		/// </summary>
		internal static TBufferTypeConst SB_OID_EXT_HIC_NONE = (TBufferTypeConst)"\u002A\u0086\u0048\u00CE\u0038\u0002\u0001";
		internal static TBufferTypeConst SB_OID_EXT_HIC_CALLISSUER = (TBufferTypeConst)"\u002A\u0086\u0048\u00CE\u0038\u0002\u0002";
		internal static TBufferTypeConst SB_OID_EXT_HIC_REJECT = (TBufferTypeConst)"\u002A\u0086\u0048\u00CE\u0038\u0002\u0003";
		internal const double YEAR2050 = 54789.0;
		internal const string SInvalidCRL = "Invalid CRL";
	}
}
