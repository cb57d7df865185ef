/*
 * Collects OCSP constants: response status codes, certificate status codes, responder identifier
 * kinds, object identifiers stored as byte arrays, two helpers that convert reason values between
 * single-bit flags and small indexes, and numeric error codes. Each error code is built by adding
 * a shared facility base, a protocol flag and a small ordinal.
 */
using System.Runtime;
using System.Runtime.InteropServices;
using SBUtils;

namespace SBOCSPCommon
{
  [StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
  public class __Global
  {

    /// <summary>
    /// Response status values run from 0 to 6 without gaps; oseUnused1 occupies 4 so that
    /// oseSigRequired and oseUnauthorized keep the values 5 and 6.
    /// </summary>
    public const short oseSuccessful = 0;
    public const short oseMalformedRequest = 1;
    public const short oseInternalError = 2;
    public const short oseTryLater = 3;
    public const short oseUnused1 = 4;
    public const short oseSigRequired = 5;
    public const short oseUnauthorized = 6;
    public const short csGood = 0;
    public const short csRevoked = 1;
    public const short csUnknown = 2;
    public const short ritName = 0;
    public const short ritKeyHash = 1;

	public static readonly TBufferTypeConst SB_OCSP_OID_BASIC_RESPONSE  = new byte[] { 0x2B, 0x06, 0x01, 0x05, 0x05, 0x07, 0x30, 0x01, 0x01 };
	public static readonly TBufferTypeConst SB_OCSP_OID_NONCE  = new byte[] { 0x2B, 0x06, 0x01, 0x05, 0x05, 0x07, 0x30, 0x01, 0x02 };
	// id-ri-ocsp-response (RFC 5940): an OCSP response among the revocation data of a CMS message
	public static readonly TBufferTypeConst SB_OID_OCSP_RESPONSE  = new byte[] { 0x2B, 0x06, 0x01, 0x05, 0x05, 0x07, 0x10, 0x02 };

    /// <summary>
    /// Maps a single-bit reason flag to an index by matching exact values, for example 8 returns 3
    /// and 512 returns 9. Any input without a case, such as 0 or a combination like 3, falls to the
    /// default and returns 0, so the index 0 cannot tell a flag of 1 from an unrecognised input.
    /// </summary>
    internal static int ReasonFlagToEnum(int Value)
    {
        switch (Value)
        {
            case 1: return 0;
            case 2: return 1;
            case 4: return 2;
            case 8: return 3;
            case 16: return 4;
            case 32: return 5;
            case 64: return 6;
            case 128: return 0;
            case 256: return 8;
            case 512: return 9;
            case 1024: return 10;
            default: return 0;
        }
    }

    /// <summary>
    /// Maps an index back to its flag. For 1 to 6 and 8 to 10 it reverses ReasonFlagToEnum, e.g. 5
    /// gives 32 and 32 gives back 5. Index 7, 0 and any other unlisted value all return 1.
    /// </summary>
    internal static int EnumToReasonFlag(int Value)
    {
        switch (Value)
        {
            case 1: return 2;
            case 2: return 4;
            case 3: return 8;
            case 4: return 16;
            case 5: return 32;
            case 6: return 64;
            case 7: return 1;
            case 8: return 256;
            case 9: return 512;
            case 10: return 1024;
            default: return 1;
        }
    }

	/// <summary>
	/// Each code below is 0x13000 + 0x800 + n, so SB_OCSP_ERROR_NO_CERTIFICATES is 0x13801 and
	/// SB_OCSP_ERROR_UNSUPPORTED_ALGORITHM is 0x13808.
	/// </summary>
	public const int ERROR_FACILITY_OCSP = 0x13000 + 0;
	public const int ERROR_OCSP_PROTOCOL_ERROR_FLAG = 0x800;
	public const int SB_OCSP_ERROR_NO_CERTIFICATES = ERROR_OCSP_PROTOCOL_ERROR_FLAG + ERROR_FACILITY_OCSP + 1;
	public const int SB_OCSP_ERROR_NO_ISSUER_CERTIFICATES = ERROR_OCSP_PROTOCOL_ERROR_FLAG + ERROR_FACILITY_OCSP + 2;
	public const int SB_OCSP_ERROR_WRONG_DATA = ERROR_OCSP_PROTOCOL_ERROR_FLAG + ERROR_FACILITY_OCSP + 3;
	public const int SB_OCSP_ERROR_NO_EVENT_HANDLER = ERROR_OCSP_PROTOCOL_ERROR_FLAG + ERROR_FACILITY_OCSP + 4;
	public const int SB_OCSP_ERROR_NO_PARAMETERS = ERROR_OCSP_PROTOCOL_ERROR_FLAG + ERROR_FACILITY_OCSP + 5;
	public const int SB_OCSP_ERROR_NO_REPLY = ERROR_OCSP_PROTOCOL_ERROR_FLAG + ERROR_FACILITY_OCSP + 6;
	public const int SB_OCSP_ERROR_WRONG_SIGNATURE = ERROR_OCSP_PROTOCOL_ERROR_FLAG + ERROR_FACILITY_OCSP + 7;
	public const int SB_OCSP_ERROR_UNSUPPORTED_ALGORITHM = ERROR_OCSP_PROTOCOL_ERROR_FLAG + ERROR_FACILITY_OCSP + 8;
}
}
