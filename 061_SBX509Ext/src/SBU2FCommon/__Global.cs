/*
 * Provides the shared U2F plumbing: error codes and constants, command framing, building and
 * parsing the raw binary registration and authentication messages, the JSON client-data and JS API
 * request/response messages, and ECDSA signature checks. The binary request builders hash the
 * challenge and application parameters with SHA-256 and place the digests in fixed 32-byte slots.
 * The reply parsers split device output by fixed offsets and embedded length bytes. The public
 * JSON Load methods report the JS API version they detected (1 for v1.0, 2 for v1.1), and the Save
 * methods take that value back as JSAPIVersion to choose between the two layouts, delegating
 * per-item work to the internal helpers at the end. Hashers, JSON objects and lists created for
 * temporary use are released in finally blocks through FreeAndNil.
 */
using System;
using System.Linq;
using SBHashFunction;

namespace SBU2FCommon
{
    /// <summary>
    /// Static-only container whose constants and helper methods are reached as __Global members.
    /// </summary>
    public class __Global
	{

	/// <summary>
	/// Error codes are ERROR_FACILITY_U2F plus a group flag plus a small index. The groups are
	/// 0x800 for message-format errors, 0x900 for server errors, 0x930 for client JS API errors
	/// relayed to the server, and 0xA00 for client and device errors. The two *_OK values are plain
	/// 0 and not facility-based.
	/// </summary>
	public const int
	  ERROR_FACILITY_U2F	                                = 0x22000,
	  ERROR_U2F_ERROR_FLAG                                  = 0x800,	  
      ERROR_U2F_SERVER_ERROR_FLAG                           = 0x900,
      ERROR_U2F_SERVER_ERROR_CLIENT_JSAPI_ERROR_FLAG        = 0x930,
      ERROR_U2F_CLIENT_ERROR_FLAG                           = 0xA00,

      SB_U2F_ERROR_INDEX_OUT_OF_BOUNDS				        = ERROR_FACILITY_U2F + ERROR_U2F_ERROR_FLAG + 1,        // 141313 / 0x22801
      SB_U2F_ERROR_INVALID_REGISTRATION_RESPONSE_DATA       = ERROR_FACILITY_U2F + ERROR_U2F_ERROR_FLAG + 2,        // 141314 / 0x22802
      SB_U2F_ERROR_REGISTRATION_RESPONSE_DATA_TOO_SMALL     = ERROR_FACILITY_U2F + ERROR_U2F_ERROR_FLAG + 3,        // 141315 / 0x22803
      SB_U2F_ERROR_AUTH_RESPONSE_DATA_TOO_SMALL             = ERROR_FACILITY_U2F + ERROR_U2F_ERROR_FLAG + 4,        // 141316 / 0x22804
      SB_U2F_ERROR_ATTESTATION_CERTIFICATE_PARSE_FAILED     = ERROR_FACILITY_U2F + ERROR_U2F_ERROR_FLAG + 5,        // 141317 / 0x22805
      SB_U2F_ERROR_INVALID_ATTESTATION_CERTIFICATE_TYPE     = ERROR_FACILITY_U2F + ERROR_U2F_ERROR_FLAG + 6,        // 141318 / 0x22806
      SB_U2F_ERROR_INVALID_USER_PUBLIC_KEY                  = ERROR_FACILITY_U2F + ERROR_U2F_ERROR_FLAG + 7,        // 141319 / 0x22807
      SB_U2F_ERROR_NO_RESPONSE_DATA                         = ERROR_FACILITY_U2F + ERROR_U2F_ERROR_FLAG + 8,        // 141320 / 0x22808

      SB_U2F_ERROR_INVALID_U2F_REGISTER_REQUEST_TYPE        = ERROR_FACILITY_U2F + ERROR_U2F_ERROR_FLAG + 9,        // 141321 / 0x22809
      SB_U2F_ERROR_INVALID_U2F_REGISTER_RESPONSE_TYPE       = ERROR_FACILITY_U2F + ERROR_U2F_ERROR_FLAG + 10,       // 141322 / 0x2280A
      SB_U2F_ERROR_INVALID_U2F_AUTH_REQUEST_TYPE            = ERROR_FACILITY_U2F + ERROR_U2F_ERROR_FLAG + 11,       // 141323 / 0x2280B
      SB_U2F_ERROR_INVALID_U2F_AUTH_RESPONSE_TYPE           = ERROR_FACILITY_U2F + ERROR_U2F_ERROR_FLAG + 12,       // 141324 / 0x2280C
      SB_U2F_ERROR_INVALID_USER_CLASS                       = ERROR_FACILITY_U2F + ERROR_U2F_ERROR_FLAG + 12,       // 141324 / 0x2280C

      SB_U2F_SERVER_ERROR_OK                                = 0,
      SB_U2F_SERVER_ERROR_NO_USERINFO                       = ERROR_FACILITY_U2F + ERROR_U2F_SERVER_ERROR_FLAG + 1, // 141569 / 0x22901
      SB_U2F_SERVER_ERROR_WRONG_CLIENT_DATATYPE             = ERROR_FACILITY_U2F + ERROR_U2F_SERVER_ERROR_FLAG + 2, // 141570 / 0x22902
	  SB_U2F_SERVER_ERROR_UNKNOWN_CHALLENGE                 = ERROR_FACILITY_U2F + ERROR_U2F_SERVER_ERROR_FLAG + 3, // 141571 / 0x22903
	  SB_U2F_SERVER_ERROR_WRONG_APPID                       = ERROR_FACILITY_U2F + ERROR_U2F_SERVER_ERROR_FLAG + 4, // 141572 / 0x22904
	  SB_U2F_SERVER_ERROR_INVALID_SIGNATURE                 = ERROR_FACILITY_U2F + ERROR_U2F_SERVER_ERROR_FLAG + 5, // 141573 / 0x22905
	  SB_U2F_SERVER_ERROR_ATTESTATION_CERT_NOT_VALID        = ERROR_FACILITY_U2F + ERROR_U2F_SERVER_ERROR_FLAG + 6, // 141574 / 0x22906
	  SB_U2F_SERVER_ERROR_ATTESTATION_CERT_NOT_ACCEPTED     = ERROR_FACILITY_U2F + ERROR_U2F_SERVER_ERROR_FLAG + 7, // 141575 / 0x22907
	  SB_U2F_SERVER_ERROR_KEY_ALREADY_REGISTERED            = ERROR_FACILITY_U2F + ERROR_U2F_SERVER_ERROR_FLAG + 8, // 141576 / 0x22908
	  SB_U2F_SERVER_ERROR_UNKNOWN_KEY                       = ERROR_FACILITY_U2F + ERROR_U2F_SERVER_ERROR_FLAG + 9, // 141577 / 0x22909
	  SB_U2F_SERVER_ERROR_AUTH_REPLAY_DETECTED              = ERROR_FACILITY_U2F + ERROR_U2F_SERVER_ERROR_FLAG +10, // 141578 / 0x2290A
      SB_U2F_SERVER_ERROR_BAD_RESPONSE                      = ERROR_FACILITY_U2F + ERROR_U2F_SERVER_ERROR_FLAG +11, // 141579 / 0x2290B
      SB_U2F_SERVER_ERROR_BAD_CLIENT_DATA                   = ERROR_FACILITY_U2F + ERROR_U2F_SERVER_ERROR_FLAG +12, // 141580 / 0x2290C
      SB_U2F_SERVER_ERROR_BAD_SIGNATURE                     = ERROR_FACILITY_U2F + ERROR_U2F_SERVER_ERROR_FLAG +13, // 141581 / 0x2290D
      SB_U2F_SERVER_ERROR_BAD_REGISTRATION_DATA             = ERROR_FACILITY_U2F + ERROR_U2F_SERVER_ERROR_FLAG +14, // 141582 / 0x2290E
      SB_U2F_SERVER_ERROR_BAD_SIGNATURE_DATA                = ERROR_FACILITY_U2F + ERROR_U2F_SERVER_ERROR_FLAG +15, // 141583 / 0x2290F

      SB_U2F_JSAPI_ERROR_OK                                 = 0,
      SB_U2F_JSAPI_ERROR_OTHER_ERROR                        = 1,
      SB_U2F_JSAPI_ERROR_BAD_REQUEST                        = 2,
      SB_U2F_JSAPI_ERROR_CONFIGURATION_UNSUPPORTED          = 3,
      SB_U2F_JSAPI_ERROR_DEVICE_INELIGIBLE                  = 4,
      SB_U2F_JSAPI_ERROR_TIMEOUT                            = 5,

      SB_U2F_SERVER_ERROR_CLIENT_OTHER_ERROR                = ERROR_FACILITY_U2F + ERROR_U2F_SERVER_ERROR_CLIENT_JSAPI_ERROR_FLAG + SB_U2F_JSAPI_ERROR_OTHER_ERROR,            
      SB_U2F_SERVER_ERROR_CLIENT_BAD_REQUEST                = ERROR_FACILITY_U2F + ERROR_U2F_SERVER_ERROR_CLIENT_JSAPI_ERROR_FLAG + SB_U2F_JSAPI_ERROR_BAD_REQUEST,          
      SB_U2F_SERVER_ERROR_CLIENT_CONFIGURATION_UNSUPPORTED  = ERROR_FACILITY_U2F + ERROR_U2F_SERVER_ERROR_CLIENT_JSAPI_ERROR_FLAG + SB_U2F_JSAPI_ERROR_CONFIGURATION_UNSUPPORTED,
      SB_U2F_SERVER_ERROR_CLIENT_DEVICE_INELIGIBLE          = ERROR_FACILITY_U2F + ERROR_U2F_SERVER_ERROR_CLIENT_JSAPI_ERROR_FLAG + SB_U2F_JSAPI_ERROR_DEVICE_INELIGIBLE,    
      SB_U2F_SERVER_ERROR_CLIENT_TIMEOUT                    = ERROR_FACILITY_U2F + ERROR_U2F_SERVER_ERROR_CLIENT_JSAPI_ERROR_FLAG + SB_U2F_JSAPI_ERROR_TIMEOUT,                

	  SB_U2F_CLIENT_ERROR_DEVICE_NOT_OPEN                   = ERROR_FACILITY_U2F + ERROR_U2F_CLIENT_ERROR_FLAG +  1,  // 141825 / 0x22A01
	  SB_U2F_CLIENT_ERROR_WINK_NOT_SUPPORTED                = ERROR_FACILITY_U2F + ERROR_U2F_CLIENT_ERROR_FLAG +  2,  // 141826 / 0x22A02
	  SB_U2F_CLIENT_ERROR_INVALID_DEVICE_LOCK_TIME          = ERROR_FACILITY_U2F + ERROR_U2F_CLIENT_ERROR_FLAG +  3,  // 141827 / 0x22A03
	  SB_U2F_CLIENT_ERROR_DEVICE_REPORTED_ERROR             = ERROR_FACILITY_U2F + ERROR_U2F_CLIENT_ERROR_FLAG +  4,  // 141828 / 0x22A04
	  SB_U2F_CLIENT_ERROR_NO_REGISTERED_DEVICE_FOUND	    = ERROR_FACILITY_U2F + ERROR_U2F_CLIENT_ERROR_FLAG +  5,  // 141829 / 0x22A05
	  SB_U2F_CLIENT_ERROR_NO_U2F_DEVICES                    = ERROR_FACILITY_U2F + ERROR_U2F_CLIENT_ERROR_FLAG +  6,  // 141830 / 0x22A06
	  SB_U2F_CLIENT_ERROR_U2F_DEVICE_NOT_CHOSEN	            = ERROR_FACILITY_U2F + ERROR_U2F_CLIENT_ERROR_FLAG +  7,  // 141831 / 0x22A07
      SB_U2F_CLIENT_ERROR_UNSUPPORTED_PROTOCOL_VERSION      = ERROR_FACILITY_U2F + ERROR_U2F_CLIENT_ERROR_FLAG +  8,  // 141832 / 0x22A08

      MAX_U2F_DEVICE_LOCK_TIME                              = 30000, // Wink can never lock the device for more than 30 seconds

	  U2F_CMD_REGISTER			                            = 0x01,
	  U2F_CMD_AUTHENTICATE		                            = 0x02,
	  U2F_CMD_VERSION			                            = 0x03,
      U2F_CMD_CHECK_REGISTER		                        = 0x04,
      U2F_CMD_AUTHENTICATE_BATCH		                    = 0x05,
      U2F_CMD_VENDOR_FIRST		                            = 0xc0,
      U2F_CMD_VENDOR_LAST		                            = 0xff,

	// Version flag selection byte used in some APDUs
      U2F_REGISTER_ID		                                = 0x05,
      U2F_REGISTER_HASH_ID	                                = 0x00,	// Version 2
	
	// Authentication control byte
      U2F_AUTH_ENFORCE		                                = 0x03,	// Enforce user presence and sign
      U2F_AUTH_CHECK_ONLY	                                = 0x07,	// Check only
	
	// Bit mask for user presence verified
      U2F_AUTH_FLAG_TUP		                                = 0x01,

	// U2F response status word
      U2F_SW_NO_ERROR		                                = 0x9000,
      U2F_SW_WRONG_DATA		                                = 0x6a80,
      U2F_SW_CONDITIONS_NOT_SATISFIED	                    = 0x6985,
      U2F_SW_COMMAND_NOT_ALLOWED	                        = 0x6986,
      U2F_SW_INS_NOT_SUPPORTED	                            = 0x6d00;

    // Registration data section sizes and offsets
    internal const int
      U2F_EC_KEY_SIZE			                            = 32,
      U2F_EC_POINT_SIZE		                                = ((1*2*U2F_EC_KEY_SIZE)+1),
      U2F_MAX_KH_SIZE			                            = 128,
      U2F_MAX_ATT_CERT_SIZE		                            = 2048,
	  U2F_MAX_EC_SIG_SIZE		                            = 72,	// Maximum size of DER encoded EC signature
      U2F_CTR_SIZE			                                = 4,
	  U2F_APPID_SIZE		                                = 32,
      U2F_CHAL_SIZE			                                = 32;	// Challenge and application parameter (nonce) size

    /// <summary>
    /// Candidate values for the client data typ member; U2FJSONFormatClientData writes whatever
    /// DataType the caller passes.
    /// </summary>
    public const string
      U2F_REGISTER_TYPE                                     = "navigator.id.finishEnrollment",
      U2F_AUTHENTICATE_TYPE                                 = "navigator.id.getAssertion";

    /// <summary>
    /// First byte of an uncompressed EC point; U2FVerifyAuthenticationSignature rejects user keys
    /// that do not start with it.
    /// </summary>
    internal const int
      U2F_POINT_UNCOMPRESSED                                = 0x04;

    /// <summary>
    /// Protocol version string; the JSON helpers here copy version strings through without
    /// comparing them to this value.
    /// </summary>
    public const string
      U2F_VERSION                                           = "U2F_V2";

    /// <summary>
    /// Transport flags are single bits combined into TElU2FUserKey.Transports. The two JS API
    /// version values are what the Load methods return and what the Save methods accept as
    /// JSAPIVersion.
    /// </summary>
    public const short
      uftBT                                                 = 1,
      uftBLE                                                = 2,
      uftNFC                                                = 4,
      uftUSB                                                = 8,

      U2F_JSAPI_v1_0                                        = 1,
      U2F_JSAPI_v1_1                                        = 2;

    /// <summary>
    /// Names starting with SF are format strings with a {0} placeholder; SU2FStatusCode is a prefix
    /// to which U2FStatusCodeToMessage appends the number.
    /// </summary>
    public const string
      SFU2FIndexOutOfBounds                                 = "Index out of bounds ({0}).",
      SFU2FUnsupportedProtocolVersion                       = "Unsupported U2F protocol version: {0}",
      SU2FDeviceNotOpened                                   = "Device not opened",
      SU2FClientWinkNotSupported                            = "Wink command not supported by the device",
      SU2FInvalidLockTime                                   = "Invalid lock time",
      SU2FKeyOwnerDeviceNotFound                            = "No devices, registered on the server, have been found",
      SU2FNoU2FDevices                                      = "No U2F devices detected",
      SU2FDeviceNotChosen                                   = "U2F device not specified",
      SU2FInvalidRegistrationResponseData                   = "Invalid registration response data",
      SU2FRegistrationResponseDataTooSmall                  = "Registration response data is too small",
      SU2FAuthResponseDataTooSmall                          = "Authentication response data is too small",
      SU2FAttestationCertificateParseFailed                 = "Failed to parse attestation certificate in registration response",
      SU2FInvalidAttestationCertificateType                 = "Invalid attestation certificate type",
      SU2FInvalidUserPublicKey                              = "Invalid user public key",
      SU2FMissingResponseData                               = "Response data is missing",
      SU2FInvalidU2FRegisterRequestMessageType              = "Invalid U2F register request message type",
      SU2FInvalidU2FRegisterResponseMessageType             = "Invalid U2F register response message type",
      SU2FInvalidU2FSignRequestMessageType                  = "Invalid U2F sign request message type",
      SU2FInvalidU2FSignResponseMessageType                 = "Invalid U2F sign response message type",
      SU2FStatusWrongData                                   = "The request was rejected due to an invalid key handle",
      SU2FStatusConditionsNotSatisfied                      = "The request was rejected due to test-of-user-presence being required",
      SU2FStatusCommandNotAllowed                           = "Command not allowed",
      SU2FStatusINSNotSupported                             = "INS value not supported",
      SU2FStatusCode                                        = "U2F error, status code: ";

        /// <summary>
        /// Builds a command frame: a 7-byte header (CLA 0, instruction, P1, P2 and a three-byte
        /// big-endian data length) followed by Count bytes copied from RequestData starting at
        /// StartIndex. For Count = 64 the length bytes are 00 00 40 and the frame is 71 bytes long.
        /// </summary>
        public static byte[] U2FFormatRequestMessageFrame(byte Cmd, byte P1, byte P2, byte[] RequestData, int StartIndex, int Count)
        {
            byte[] result = new byte[0];

            // The array is sized to header plus payload, so every byte from index 7 on is filled
            // by the SBMove below.
            SBUtils.__Global.SetLength(ref result, Count + 7);

            result[0] = 0; // CLA
            result[1] = Cmd; // Code Instruction
            result[2] = P1; // Param 1
            result[3] = P2; // Param 2  
            // Only the low 24 bits of Count are encoded, most significant byte first in bytes
            // 4..6.
            result[4] = (byte)((Count >> 16) & 0xFF); // L1/hi
            result[5] = (byte)((Count >> 8) & 0xFF); // L1/lo
            result[6] = (byte)(Count & 0xFF); // L2

            SBUtils.__Global.SBMove(RequestData, StartIndex, result, 7, Count);

            return result;
        }

        /// <summary>
        /// Returns the status word held in the last two bytes of the region, read big-endian; a
        /// reply ending in 90 00 gives 0x9000, U2F_SW_NO_ERROR. StartIndex + Count marks the end of
        /// the region, so bytes of ResponseData past it are ignored.
        /// </summary>
        public static UInt16 U2FGetStatusCodeFromResponseMessageFrame(byte[] ResponseData, int StartIndex, int Count)
        {
            UInt16 result;

            // A region shorter than two bytes cannot carry a status word, so it is reported as
            // U2F_SW_WRONG_DATA instead of being read out of range.
            if (Count < 2)
            {
                result = __Global.U2F_SW_WRONG_DATA;
            }
            else
            {
                // (StartIndex + Count) - 2 is the first of the last two bytes; for StartIndex 0
                // and Count 5, bytes 3 and 4 are read.
                result = SBUtils.__Global.GetWordBEFromByteArray(ResponseData, (StartIndex + Count) - 2);
            }
            return result;
        }

        /// <summary>
        /// Maps the four known failure status words to fixed messages. Any other value,
        /// U2F_SW_NO_ERROR included, falls through to the generic text with the number appended.
        /// </summary>
        public static string U2FStatusCodeToMessage(UInt16 StatusCode)
        {
            string result;

            switch (StatusCode)
            {
                case __Global.U2F_SW_WRONG_DATA:
                    result = __Global.SU2FStatusWrongData;
                    break;
                case __Global.U2F_SW_CONDITIONS_NOT_SATISFIED:
                    result = __Global.SU2FStatusConditionsNotSatisfied;
                    break;
                case __Global.U2F_SW_COMMAND_NOT_ALLOWED:
                    result = __Global.SU2FStatusCommandNotAllowed;
                    break;
                case __Global.U2F_SW_INS_NOT_SUPPORTED:
                    result = __Global.SU2FStatusINSNotSupported;
                    break;
                default:
                    // The UInt16 is widened to Int32 before formatting, so values above 0x7FFF
                    // stay positive.
                    result = __Global.SU2FStatusCode + SBStrUtils.__Global.IntToStr((Int32)StatusCode);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Builds the 64-byte registration request payload: SHA-256 of ChallengeParameter in bytes
        /// 0..31 and SHA-256 of ApplicationParameter in bytes 32..63. Both inputs are hashed here,
        /// so callers pass the raw challenge and application values, not digests.
        /// </summary>
        public static byte[] U2FFormatRegistrationRequestMessage(byte[] ChallengeParameter, byte[] ApplicationParameter)
        {
            TElHashFunction h = null;
            byte[] Hash = new byte[0];
            byte[] result = new byte[0];
   
            // 2*U2F_CHAL_SIZE = 64 gives two back-to-back 32-byte slots, each exactly the size of
            // a SHA-256 digest.
            SBUtils.__Global.SetLength(ref result, 2*U2F_CHAL_SIZE);

            h = new TElHashFunction(SBConstants.__Global.SB_ALGORITHM_DGST_SHA256);	
            
            try
            {
                h.Update(ChallengeParameter);
                Hash = h.Finish();
                // Only U2F_CHAL_SIZE bytes of the digest are copied; with SHA-256 that is the
                // whole digest.
                SBUtils.__Global.SBMove(Hash, 0, result, 0, U2F_CHAL_SIZE);

                // Reset returns the hasher to its initial state, so the application digest is not
                // mixed with the challenge input.
                h.Reset();
                h.Update(ApplicationParameter);
                Hash = h.Finish();
                SBUtils.__Global.SBMove(Hash, 0, result, U2F_CHAL_SIZE, U2F_CHAL_SIZE);
            }
            finally
            {
                // FreeAndNil takes a ref object, so the hasher passes through an object variable
                // and the nulled value is copied back.
                object temp = h;
                SBUtils.__Global.FreeAndNil(ref temp);
                h = (TElHashFunction)temp;
                // The intermediate digest buffer is released along with the hasher; result holds
                // its own copy of the bytes.
                SBUtils.__Global.ReleaseArray(ref Hash);
            }
            return result;
        }

        /// <summary>
        /// Splits a raw registration reply by offset. Byte 0 is U2F_REGISTER_ID, bytes 1..65 are
        /// the user public key, byte 66 is the key-handle length L, then come L key-handle bytes,
        /// then a DER attestation certificate sized by its own ASN.1 header; every byte after that
        /// up to Count is the signature. Count bounds the message, so a trailing status word must
        /// be left out of Count by the caller.
        /// </summary>
        public static void U2FParseRegistrationResponseMessage(byte[] Msg, int Count, ref byte[] UserPublicKey, ref byte[] KeyHandle, 
            ref byte[] AttestationCertificate, ref byte[] Signature)
        {
            // This check runs before any length test, so a reply whose first byte is not 0x05 is
            // reported as invalid rather than as too small.
            if (Msg[0] != U2F_REGISTER_ID)
            {
                throw new EElU2FError(SB_U2F_ERROR_INVALID_REGISTRATION_RESPONSE_DATA, SU2FInvalidRegistrationResponseData);
            }

            // The minimum is 1+65+1+32+1 = 100 bytes; smaller replies are rejected before any
            // field is copied.
            if (Count < 1 + U2F_EC_POINT_SIZE + 1 + U2F_EC_KEY_SIZE + 1)
            {
                throw new EElU2FError(SB_U2F_ERROR_REGISTRATION_RESPONSE_DATA_TOO_SMALL, SU2FRegistrationResponseDataTooSmall);
            }

            // Parsing user public key

            SBUtils.__Global.SetLength(ref UserPublicKey, U2F_EC_POINT_SIZE);
            // The key is copied as-is, format byte included. Its length and leading 0x04 are
            // checked later by U2FVerifyAuthenticationSignature, not here.
            SBUtils.__Global.SBMove(Msg, 1, UserPublicKey, 0, U2F_EC_POINT_SIZE);

            // Parsing key handle
            
            int KeyHandleLength = Msg[1 + U2F_EC_POINT_SIZE];

            // Makes sure the declared handle fits inside Count. With L = 64 the handle ends at
            // offset 130, so Count must be at least 131.
            if (1 + U2F_EC_POINT_SIZE + 1 + KeyHandleLength > Count)
            {
                throw new EElU2FError(SB_U2F_ERROR_REGISTRATION_RESPONSE_DATA_TOO_SMALL, SU2FRegistrationResponseDataTooSmall);
            }

            SBUtils.__Global.SetLength(ref KeyHandle, KeyHandleLength);            
            // The handle starts at offset 67, immediately after its length byte.
            SBUtils.__Global.SBMove(Msg, 1 + U2F_EC_POINT_SIZE + 1, KeyHandle, 0, KeyHandle.Length);

            // Parsing attestation certificate

            int CertPos = 1 + U2F_EC_POINT_SIZE + 1 + KeyHandle.Length;

            {
                // The temporary ASN.1 tag only measures the certificate. LoadFromBufferSingle
                // parses one element starting at CertPos within the bytes left before Count.
                var Tag = SBASN1Tree.TElASN1ConstrainedTag.CreateInstance();
                try
                {
                    int CertLength = Tag.LoadFromBufferSingle(Msg, CertPos, Count - CertPos);

                    // -1 is treated as a certificate parse failure; any other value is taken as
                    // the byte length of the certificate's DER element.
                    if (CertLength == -1)
                    {
                        throw new EElU2FError(SB_U2F_ERROR_ATTESTATION_CERTIFICATE_PARSE_FAILED, SU2FAttestationCertificateParseFailed);
                    }

                    SBUtils.__Global.SetLength(ref AttestationCertificate, CertLength);
                    SBUtils.__Global.SBMove(Msg, CertPos, AttestationCertificate, 0, AttestationCertificate.Length);
                    // With L = 64 the certificate starts at offset 131; a 500-byte certificate
                    // moves CertPos to 631, and with Count = 700 the signature below gets the
                    // remaining 69 bytes.
                    CertPos = CertPos + AttestationCertificate.Length;
                }
                finally
                {
                    // The tag was needed only for measuring, so it is freed whether or not parsing
                    // succeeded.
                    object temp = Tag;
                    SBUtils.__Global.FreeAndNil(ref temp);
                    Tag = (SBASN1Tree.TElASN1ConstrainedTag)temp;
                }
            }

            // Rest is the signature

            SBUtils.__Global.SetLength(ref Signature, Count - CertPos);
            // Signature takes every byte from the end of the certificate up to Count.
            SBUtils.__Global.SBMove(Msg, CertPos, Signature, 0, Signature.Length);
        }

        /// <summary>
        /// Builds the authentication request payload: SHA-256 of the challenge in bytes 0..31,
        /// SHA-256 of the application in bytes 32..63, the key-handle length at byte 64 and the
        /// handle from byte 65. A 64-byte handle gives 129 bytes; a null handle gives 65 bytes with
        /// a length byte of 0. The control byte, such as U2F_AUTH_ENFORCE, is not part of this
        /// payload.
        /// </summary>
        public static byte[] U2FFormatAuthRequestMessage(byte[] ChallengeParameter, byte[] ApplicationParameter, byte[] KeyHandle)
        {
            TElHashFunction Hs = null;
            byte[] Hash = new byte[0];
            byte[] result = new byte[0];
    
            // U2F_EC_POINT_SIZE (65) serves here as 64 digest bytes plus the one length byte; it
            // is not used as a point size.
            SBUtils.__Global.SetLength(ref result, U2F_EC_POINT_SIZE + ((KeyHandle != null) ? KeyHandle.Length : 0));

            Hs = new TElHashFunction(SBConstants.__Global.SB_ALGORITHM_DGST_SHA256);
	
            try
            {
                Hs.Update(ChallengeParameter);
                Hash = Hs.Finish();
                SBUtils.__Global.SBMove(Hash, 0, result, 0, U2F_CHAL_SIZE);

                // Reset before hashing the application parameter, as in
                // U2FFormatRegistrationRequestMessage.
                Hs.Reset();
                Hs.Update(ApplicationParameter);
                Hash = Hs.Finish();
                SBUtils.__Global.SBMove(Hash, 0, result, U2F_CHAL_SIZE, U2F_CHAL_SIZE);
            }
            finally
            {
                object temp = Hs;
                SBUtils.__Global.FreeAndNil(ref temp);
                Hs = (TElHashFunction)temp;
                SBUtils.__Global.ReleaseArray(ref Hash);
            }

            // The length is written as a single byte at offset 64, directly after the two digests,
            // so its value is in the range 0..255.
            result[2 * U2F_CHAL_SIZE] = (byte)((KeyHandle != null) ? KeyHandle.Length : 0);
            SBUtils.__Global.SBMove(KeyHandle, 0, result, U2F_EC_POINT_SIZE, (KeyHandle != null) ? KeyHandle.Length : 0);

            return result;
        }

        /// <summary>
        /// Parses a raw authentication reply. Byte 0 holds the user-presence flags, which can be
        /// tested with U2F_AUTH_FLAG_TUP; bytes 1..4 are the big-endian counter; the rest up to
        /// Count is the signature. Bytes 00 00 00 2A at offset 1 give Counter = 42.
        /// </summary>
        public static void U2FParseAuthResponseMessage(byte[] Msg, int Count, ref byte UserPresence, ref uint Counter, ref byte[] Signature)
        {
            // Replies shorter than 10 bytes are rejected; at exactly 10 bytes the signature part
            // is 5 bytes.
            if (Count < 10)
            {
                throw new EElU2FError(SB_U2F_ERROR_AUTH_RESPONSE_DATA_TOO_SMALL, SU2FAuthResponseDataTooSmall);
            }

            UserPresence = Msg[0];
            Counter = SBUtils.__Global.GetDWordBEFromByteArray(Msg, 1);
            // The signature length is Count - 5; Count = 75 gives a 70-byte signature copied from
            // offset 5.
            SBUtils.__Global.SetLength(ref Signature, Count - 1 - U2F_CTR_SIZE);
            SBUtils.__Global.SBMove(Msg, 1 + U2F_CTR_SIZE, Signature, 0, Signature.Length);
        }

        /// <summary>
        /// Serializes client data as a JSON object with typ, challenge, cid_pubkey and origin
        /// members; in this overload cid_pubkey is a plain string.
        /// </summary>
        public static string U2FJSONFormatClientData(string DataType, string Challenge, string Origin, string CIDPubkey)
        {
            SBJSON.TElJsonObject jo = new SBJSON.TElJsonObject();

            try
            {
                jo.SetStringValue("typ", DataType);
                jo.SetStringValue("challenge", Challenge);
                jo.SetStringValue("cid_pubkey", CIDPubkey);
                jo.SetStringValue("origin", Origin);

                // The text is taken before the finally block frees the object, so the returned
                // string outlives it.
                return jo.Text;
            }
            finally
            {
                object temp = jo;
                SBUtils.__Global.FreeAndNil(ref temp);
                jo = (SBJSON.TElJsonObject)temp;
            }
        }

        /// <summary>
        /// This overload writes cid_pubkey as a nested JWK object whose kty, crv, x and y members
        /// are the base64url forms of the matching byte arrays of CIDPubkey.
        /// </summary>
        public static string U2FJSONFormatClientData(string DataType, string Challenge, string Origin, TElU2FJwkKey CIDPubkey)
        {
            SBJSON.TElJsonObject jo = new SBJSON.TElJsonObject();

            try
            {
                jo.SetStringValue("typ", DataType);
                jo.SetStringValue("challenge", Challenge);
                
                {
                    SBJSON.TElJsonObject oJwk = new SBJSON.TElJsonObject();
                    // oJwk is not freed here. It is attached to jo first and then filled through
                    // its own reference.
                    jo.SetObject("cid_pubkey", oJwk);
                    oJwk.SetStringValue("kty", U2FBase64UrlEncodeBytes(CIDPubkey.KTY));
                    oJwk.SetStringValue("crv", U2FBase64UrlEncodeBytes(CIDPubkey.CRV));
                    oJwk.SetStringValue("x", U2FBase64UrlEncodeBytes(CIDPubkey.X));
                    oJwk.SetStringValue("y", U2FBase64UrlEncodeBytes(CIDPubkey.Y));
                }

                jo.SetStringValue("origin", Origin);

                return jo.Text;
            }
            finally
            {
                object temp = jo;
                SBUtils.__Global.FreeAndNil(ref temp);
                jo = (SBJSON.TElJsonObject)temp;
            }
        }

        /// <summary>
        /// Reads the client-data fields back. typ, challenge and origin are read with no default,
        /// while cid_pubkey defaults to an empty string and is read as a string, matching the first
        /// U2FJSONFormatClientData overload.
        /// </summary>
        public static void U2FJSONParseClientData(string ClientData, ref string DataType,
			ref string Challenge, ref string Origin, ref string CIDPubkey)
        {
            SBJSON.TElJsonObject jo = new SBJSON.TElJsonObject();
            
            try
            {
                jo.Text = ClientData;
                DataType = jo.GetStringValue("typ");
                Challenge = jo.GetStringValue("challenge");
                Origin = jo.GetStringValue("origin");
                CIDPubkey = jo.GetStringValue("cid_pubkey", "");
            }
            finally
            {
                object temp = jo;
                SBUtils.__Global.FreeAndNil(ref temp);
                jo = (SBJSON.TElJsonObject)temp;
            }
        }

        /// <summary>
        /// Writes challenge, appID and version members; the authentication variant below writes the
        /// same three members.
        /// </summary>
        public static string U2FJSONFormatRegistrationChallenge(string Challenge, string AppID, string Version)
        {
            SBJSON.TElJsonObject jo;
            string result = "";

            jo = new SBJSON.TElJsonObject();

            try
            {
                jo.SetStringValue("challenge", Challenge);
                jo.SetStringValue("appID", AppID);
                jo.SetStringValue("version", Version);
                result = jo.Text;
            }
            finally
            {
                object temp = jo;
                SBUtils.__Global.FreeAndNil(ref temp);
                jo = (SBJSON.TElJsonObject)temp;
            }

            return result;
        }

        /// <summary>
        /// Reads the members written by U2FJSONFormatRegistrationChallenge; none of them is given a
        /// default.
        /// </summary>
        public static void U2FJSONParseRegistrationChallenge(string RegChallenge, ref string Challenge,
            ref string AppID, ref string Version)
        {
            SBJSON.TElJsonObject jo = new SBJSON.TElJsonObject();

            try
            {
                jo.Text = RegChallenge;

                Challenge = jo.GetStringValue("challenge");
                AppID = jo.GetStringValue("appID");
                Version = jo.GetStringValue("version");
            }
            finally
            {
                object temp = jo;
                SBUtils.__Global.FreeAndNil(ref temp);
                jo = (SBJSON.TElJsonObject)temp;
            }
        }

        /// <summary>
        /// The layout matches the registration challenge, so the content alone does not tell the
        /// two apart.
        /// </summary>
        public static string U2FJSONFormatAuthenticationChallenge(string Challenge, string AppID, string Version)
        {
            SBJSON.TElJsonObject jo;
            string result = "";

            jo = new SBJSON.TElJsonObject();

            try
            {
                jo.SetStringValue("challenge", Challenge);
                jo.SetStringValue("appID", AppID);
                jo.SetStringValue("version", Version);
                result = jo.Text;
            }
            finally
            {
                object temp = jo;
                SBUtils.__Global.FreeAndNil(ref temp);
                jo = (SBJSON.TElJsonObject)temp;
            }

            return result;
        }

        public static void U2FJSONParseAuthenticationChallenge(string AuthChallenge, ref string Challenge, ref string AppID, ref string Version)
        {
            SBJSON.TElJsonObject jo = new SBJSON.TElJsonObject();

            try
            {
                jo.Text = AuthChallenge;

                Challenge = jo.GetStringValue("challenge");
                AppID = jo.GetStringValue("appID");
                Version = jo.GetStringValue("version");
            }
            finally
            {
                object temp = jo;
                SBUtils.__Global.FreeAndNil(ref temp);
                jo = (SBJSON.TElJsonObject)temp;
            }
        }

        /// <summary>
        /// Loads a u2f_register_request and returns the JS API version it detected. The guess is 2
        /// (v1.1) when appID is non-empty, otherwise 1 (v1.0). A signRequests array then forces
        /// v1.0 and, failing that, a registeredKeys array forces v1.1. RegisterRequests is cleared
        /// first, but UserKeys and AppIDs are only appended to, so callers must empty them to avoid
        /// mixing in lists from earlier calls.
        /// </summary>
        public static Int16 U2FJSONLoadU2FRegisterRequest(string U2FRegisterRequest, ref string AppId, 
            TElU2FJSRegisterRequests RegisterRequests,
			TElU2FUserKeys UserKeys, SBStringList.TElStringList AppIDs, ref int TimeoutSeconds, 
			ref int RequestID)
        {
            short result;
            SBJSON.TElJsonObject jo = null;
            SBStringList.TElStringList Challenges = null;

            // Out values are reset before parsing, so they hold defaults if the type check throws.
            AppId = SBStrUtils.__Global.EmptyString;
            TimeoutSeconds = 0;
            RequestID = 0;

            RegisterRequests.Clear();
            jo = new SBJSON.TElJsonObject();
            // Challenges receives the per-key challenges of a signRequests list. It is local and
            // freed below, so only the keys and application IDs from that list reach the caller.
            Challenges = new SBStringList.TElStringList();

            try
            {
                jo.Text = U2FRegisterRequest;

                // A missing type member reads as empty and fails this check just as a wrong value
                // does.
                if (jo.GetStringValue("type", "") != "u2f_register_request")
                {
                    throw new EElU2FJSAPIError(SB_U2F_ERROR_INVALID_U2F_REGISTER_REQUEST_TYPE, SU2FInvalidU2FRegisterRequestMessageType);
                }

                AppId = jo.GetStringValue("appID", "");
                result = !string.IsNullOrEmpty(AppId) ? (short)U2F_JSAPI_v1_1 : (short)U2F_JSAPI_v1_0;

                // A missing timeoutSeconds or requestId reads as 0, which is also the value the
                // Save methods leave out.
                TimeoutSeconds = (Int32)jo.GetIntegerValue("timeoutSeconds", 0);
                RequestID = (Int32)jo.GetIntegerValue("requestId", 0);

                U2FJSONLoadRegisterRequests(jo.GetArrayIfExists("registerRequests"), RegisterRequests);

                // signRequests is checked before registeredKeys, so if both are present only
                // signRequests is loaded.
                if (jo.GetArrayIfExists("signRequests") != null)
                {
                    result = U2F_JSAPI_v1_0;
                    U2FJSONLoadSignRequests(jo.GetArrayIfExists("signRequests"), Challenges, AppIDs, UserKeys);
                }
                else
                {
                    if (jo.GetArrayIfExists("registeredKeys") != null)
                    {
                        result = U2F_JSAPI_v1_1;
                        U2FJSONLoadRegisteredKeys(jo.GetArrayIfExists("registeredKeys"), AppIDs, UserKeys);
                    }
                }
            }
            finally
            {
                object tempChallenges = Challenges;
                SBUtils.__Global.FreeAndNil(ref tempChallenges);
                Challenges = (SBStringList.TElStringList)tempChallenges;

                object tempJo = jo;
                SBUtils.__Global.FreeAndNil(ref tempJo);
                jo = (SBJSON.TElJsonObject)tempJo;
            }

            return result;
        }

        /// <summary>
        /// Writes a u2f_register_request in the layout chosen by JSAPIVersion. For v1.0 there is no
        /// top-level appID; the application ID goes into each registerRequests entry and into each
        /// signRequests entry. For any other version appID is top-level and the existing keys go to
        /// registeredKeys without a per-key appID.
        /// </summary>
        public static string U2FJSONSaveU2FRegisterRequest(string AppID, TElU2FJSRegisterRequests RegisterRequests,
            TElU2FUserKeys UserKeys, int TimeoutSeconds, int RequestID, short JSAPIVersion)
        {
            SBJSON.TElJsonObject jo = new SBJSON.TElJsonObject();

            try
            {
                jo.SetStringValue("type", "u2f_register_request");

                if (JSAPIVersion != U2F_JSAPI_v1_0)
                {
                    jo.SetStringValue("appID", AppID);
                }
                
                jo.SetArray("registerRequests", U2FJSONSaveRegisterRequests(RegisterRequests, JSAPIVersion));

                if (JSAPIVersion == U2F_JSAPI_v1_0)
                {
                    // Each sign entry gets an empty challenge and the request's AppID.
                    jo.SetArray("signRequests", U2FJSONSaveSignRequests("", AppID, UserKeys));
                }
                else
                {
                    // Passing an empty AppID makes U2FJSONSaveRegisteredKey omit the per-key appID
                    // member.
                    jo.SetArray("registeredKeys", U2FJSONSaveRegisteredKeys("", UserKeys));
                }

                // Zero or negative timeouts are left out instead of written.
                if (TimeoutSeconds > 0)
                {
                    jo.SetIntegerValue("timeoutSeconds", TimeoutSeconds);
                }

                if (RequestID != 0)
                {
                    jo.SetIntegerValue("requestId", RequestID);
                }

                return jo.Text;
            }
            finally
            {
                object temp = jo;
                SBUtils.__Global.FreeAndNil(ref temp);
                jo = (SBJSON.TElJsonObject)temp;
            }
        }

        /// <summary>
        /// Loads a u2f_register_response after resetting all out values. If responseData has an
        /// errorCode member, only ErrorCode and ErrorMessage are filled and the result is 2.
        /// Otherwise version, clientData and registrationData are decoded, and the result is 1 when
        /// version is empty and 2 when it is not. requestId is read in both cases.
        /// </summary>
        public static Int16 U2FJSONLoadU2FRegisterResponse(string U2FRegisterResponse, ref string Version,
            ref string ClientData, ref byte[] RegistrationData, ref int ErrorCode, ref string ErrorMessage, ref int RequestID)
        {
            Int16 result;
            SBJSON.TElJsonObject jo;
            SBJSON.TElJsonObject jmsg;

            Version = SBStrUtils.__Global.EmptyString;
            ClientData = SBStrUtils.__Global.EmptyString;
            RegistrationData = SBUtils.__Global.EmptyArray();
            ErrorCode = 0;
            ErrorMessage = SBStrUtils.__Global.EmptyString;
            RequestID = 0;

            jo = new SBJSON.TElJsonObject();

            try
            {
                jo.Text = U2FRegisterResponse;

                if (jo.GetStringValue("type", "") != "u2f_register_response")
                {
                    throw new EElU2FJSAPIError(SB_U2F_ERROR_INVALID_U2F_REGISTER_RESPONSE_TYPE, SU2FInvalidU2FRegisterResponseMessageType);
                }
                
                // A missing responseData object throws, whereas an error response is returned
                // normally through ErrorCode.
                jmsg = jo.GetObjectIfExists("responseData");

                if (jmsg == null)
                {
                    throw new EElU2FJSAPIError(SB_U2F_ERROR_NO_RESPONSE_DATA, SU2FMissingResponseData);
                }
                             
                // Error handling

                if (jmsg.GetValueIfExists("errorCode") != null)
                {
                    // The presence of errorCode, not its value, selects this branch, so errorCode
                    // 0 is still handled as an error response.
                    result = U2FJSONLoadError(jmsg, ref ErrorCode, ref ErrorMessage);
                }
                else // U2F card response
                {
                    result = U2FJSONLoadRegisterResponse(jmsg, ref Version, ref ClientData, ref RegistrationData);
                }

                RequestID = (Int32)jo.GetIntegerValue("requestId", 0);
            }
            finally
            {
                object temp = jo;
                SBUtils.__Global.FreeAndNil(ref temp);
                jo = (SBJSON.TElJsonObject)temp;
            }

            return result;
        }

        /// <summary>
        /// Success form of the register response; JSAPIVersion only decides whether a version
        /// member appears inside responseData.
        /// </summary>
        public static string U2FJSONSaveU2FRegisterResponse(string Version, string ClientData, byte[] RegistrationData, int RequestID, short JSAPIVersion)
        {
            SBJSON.TElJsonObject jo = new SBJSON.TElJsonObject();

            try
            {
                jo.SetStringValue("type", "u2f_register_response");
                jo.SetObject("responseData", U2FJSONSaveRegisterResponse(Version, ClientData, RegistrationData, JSAPIVersion));

                if (RequestID != 0)
                {
                    jo.SetIntegerValue("requestId", RequestID);
                }

                return jo.Text;
            }
            finally
            {
                object temp = jo;
                SBUtils.__Global.FreeAndNil(ref temp);
                jo = (SBJSON.TElJsonObject)temp;
            }
        }

        /// <summary>
        /// Error form of the register response: the same envelope, with responseData holding
        /// errorCode and, when non-empty, errorMessage.
        /// </summary>
        public static string U2FJSONSaveU2FRegisterResponseError(int ErrorCode, string ErrorMessage, int RequestID, short JSAPIVersion)
        {
            SBJSON.TElJsonObject jo = new SBJSON.TElJsonObject();

            try
            {
                jo.SetStringValue("type", "u2f_register_response");
                jo.SetObject("responseData", U2FJSONSaveError(ErrorCode, ErrorMessage, JSAPIVersion));

                if (RequestID != 0)
                {
                    jo.SetIntegerValue("requestId", RequestID);
                }

                return jo.Text;
            }
            finally
            {
                object temp = jo;
                SBUtils.__Global.FreeAndNil(ref temp);
                jo = (SBJSON.TElJsonObject)temp;
            }
        }
        
        /// <summary>
        /// Loads a u2f_sign_request. The guess is v1.1 when a top-level appID or challenge is
        /// non-empty, otherwise v1.0; it is then overridden by the key list present, as in
        /// U2FJSONLoadU2FRegisterRequest. For v1.0 the per-key challenges go into Challenges,
        /// aligned with AppIDs and the keys added to UserKeys; none of these lists is cleared
        /// first.
        /// </summary>
        public static Int16 U2FJSONLoadU2FSignRequest(string U2FSignRequest, ref string Challenge, ref string AppId,
            TElU2FUserKeys UserKeys, SBStringList.TElStringList Challenges,
			SBStringList.TElStringList AppIDs, ref int TimeoutSeconds, ref int RequestID)
        {
            short result = U2F_JSAPI_v1_1;
            SBJSON.TElJsonObject jo = null;

            AppId = SBStrUtils.__Global.EmptyString;
            Challenge = SBStrUtils.__Global.EmptyString;
            TimeoutSeconds = 0;
            RequestID = 0;

            jo = new SBJSON.TElJsonObject();
            try
            {
                jo.Text = U2FSignRequest;

                if (jo.GetStringValue("type", "") != "u2f_sign_request")
                {
                    throw new EElU2FJSAPIError(SB_U2F_ERROR_INVALID_U2F_AUTH_REQUEST_TYPE, SU2FInvalidU2FSignRequestMessageType);
                }

                AppId = jo.GetStringValue("appID", "");
                Challenge = jo.GetStringValue("challenge", "");

                result = ((!string.IsNullOrEmpty(AppId)) || (!string.IsNullOrEmpty(Challenge))) ? (short)U2F_JSAPI_v1_1 : (short)U2F_JSAPI_v1_0;

                TimeoutSeconds = (Int32)jo.GetIntegerValue("timeoutSeconds", 0);
                RequestID = (Int32)jo.GetIntegerValue("requestId", 0);

                if (jo.GetArrayIfExists("signRequests") != null)
                {
                    result = U2F_JSAPI_v1_0;
                    U2FJSONLoadSignRequests(jo.GetArrayIfExists("signRequests"), Challenges, AppIDs, UserKeys);
                }
                else
                {
                    if (jo.GetArrayIfExists("registeredKeys") != null)
                    {
                        result = U2F_JSAPI_v1_1;
                        U2FJSONLoadRegisteredKeys(jo.GetArrayIfExists("registeredKeys"), AppIDs, UserKeys);
                    }
                }
            }
            finally
            {
                object temp = jo;
                SBUtils.__Global.FreeAndNil(ref temp);
                jo = (SBJSON.TElJsonObject)temp;
            }

            return result;
        }

        /// <summary>
        /// Writes a u2f_sign_request. For v1.0 the challenge and application ID are repeated inside
        /// each signRequests entry; otherwise they appear once at top level and the keys go to
        /// registeredKeys without a per-key appID.
        /// </summary>
        public static string U2FJSONSaveU2FSignRequest(string Challenge, string AppID, TElU2FUserKeys UserKeys,
            int TimeoutSeconds, int RequestID, short JSAPIVersion)
        {
            SBJSON.TElJsonObject jo = new SBJSON.TElJsonObject();

            try
            {
                jo.SetStringValue("type", "u2f_sign_request");

                if (JSAPIVersion != U2F_JSAPI_v1_0)
                {
                    jo.SetStringValue("appID", AppID);
                    jo.SetStringValue("challenge", Challenge);
                }

                if (JSAPIVersion == U2F_JSAPI_v1_0)
                {
                    jo.SetArray("signRequests", U2FJSONSaveSignRequests(Challenge, AppID, UserKeys));
                }
                else
                {
                    jo.SetArray("registeredKeys", U2FJSONSaveRegisteredKeys("", UserKeys));
                }

                if (TimeoutSeconds > 0)
                {
                    jo.SetIntegerValue("timeoutSeconds", TimeoutSeconds);
                }

                if (RequestID != 0)
                {
                    jo.SetIntegerValue("requestId", RequestID);
                }

                return jo.Text;
            }
            finally
            {
                object temp = jo;
                SBUtils.__Global.FreeAndNil(ref temp);
                jo = (SBJSON.TElJsonObject)temp;
            }
        }

        /// <summary>
        /// Loads a u2f_sign_response with the same envelope checks and error branch as
        /// U2FJSONLoadU2FRegisterResponse. Both branches return 2, since neither the error loader
        /// nor U2FJSONLoadSignResponse reports another value.
        /// </summary>
        public static Int16 U2FJSONLoadU2FSignResponse(string U2FSignResponse, ref byte[] KeyHandle, ref byte[] SignatureData, 
			ref string ClientData, ref int ErrorCode, ref string ErrorMessage, ref int RequestID)
        {
            // 2 equals U2F_JSAPI_v1_1; each path that returns normally overwrites it.
            short result = 2;
            SBJSON.TElJsonObject jo, jmsg;

            KeyHandle = SBUtils.__Global.EmptyArray();
            SignatureData = SBUtils.__Global.EmptyArray();
            ClientData = SBStrUtils.__Global.EmptyString;
            ErrorCode = 0;
            ErrorMessage = SBStrUtils.__Global.EmptyString;
            RequestID = 0;

            jo = new SBJSON.TElJsonObject();

            try
            {
                jo.Text = U2FSignResponse;

                if (jo.GetStringValue("type", "") != "u2f_sign_response")
                {
                    throw new EElU2FJSAPIError(SB_U2F_ERROR_INVALID_U2F_AUTH_RESPONSE_TYPE, SU2FInvalidU2FSignResponseMessageType);
                }
                
                jmsg = jo.GetObjectIfExists("responseData");

                if (jmsg == null)
                {
                    throw new EElU2FJSAPIError(SB_U2F_ERROR_NO_RESPONSE_DATA, SU2FMissingResponseData);
                }

                // Error handling

                if (jmsg.GetValueIfExists("errorCode") != null)
                {
                    result = U2FJSONLoadError(jmsg, ref ErrorCode, ref ErrorMessage);
                }
                else // U2F card response
                {
                    result = U2FJSONLoadSignResponse(jmsg, ref KeyHandle, ref SignatureData, ref ClientData);
                }

                RequestID = (Int32)jo.GetIntegerValue("requestId", 0);
            }
            finally
            {
                object temp = jo;
                SBUtils.__Global.FreeAndNil(ref temp);
                jo = (SBJSON.TElJsonObject)temp;
            }

            return result;
        }

        /// <summary>
        /// Success form of the sign response; clientData is UTF-8 encoded and then base64url
        /// encoded inside responseData.
        /// </summary>
        public static string U2FJSONSaveU2FSignResponse(byte[] KeyHandle, byte[] SignatureData, string ClientData, int RequestID, short JSAPIVersion)
        {
            SBJSON.TElJsonObject jo = new SBJSON.TElJsonObject();

            try
            {
                jo.SetStringValue("type", "u2f_sign_response");
                jo.SetObject("responseData", U2FJSONSaveSignResponse(KeyHandle, SignatureData, ClientData, JSAPIVersion));

                if (RequestID != 0)
                {
                    jo.SetIntegerValue("requestId", RequestID);
                }

                return jo.Text;
            }
            finally
            {
                object temp = jo;
                SBUtils.__Global.FreeAndNil(ref temp);
                jo = (SBJSON.TElJsonObject)temp;
            }
        }

        /// <summary>
        /// Error form of the sign response, built like U2FJSONSaveU2FRegisterResponseError but with
        /// the u2f_sign_response type.
        /// </summary>
        public static string U2FJSONSaveU2FSignResponseError(int ErrorCode, string ErrorMessage, int RequestID, short JSAPIVersion)
        {
            SBJSON.TElJsonObject jo = new SBJSON.TElJsonObject();

            try
            {
                jo.SetStringValue("type", "u2f_sign_response");
                jo.SetObject("responseData", U2FJSONSaveError(ErrorCode, ErrorMessage, JSAPIVersion));
                        
                if (RequestID != 0)
                {
                    jo.SetIntegerValue("requestId", RequestID);
                }

                return jo.Text;
            }
            finally
            {
                object temp = jo;
                SBUtils.__Global.FreeAndNil(ref temp);
                jo = (SBJSON.TElJsonObject)temp;
            }
        }

        /// <summary>
        /// Moves a JS API error code into the server range by adding ERROR_FACILITY_U2F + 0x930, so
        /// timeout 5 becomes 0x22935. 0 maps to SB_U2F_SERVER_ERROR_OK, and any code outside 0..5
        /// becomes SB_U2F_SERVER_ERROR_CLIENT_OTHER_ERROR.
        /// </summary>
        public static Int32 U2FJSAPIErrorToServerError(Int32 ErrorCode)
        {
            int result;
            switch (ErrorCode)
            {
                case SB_U2F_JSAPI_ERROR_OK:
                    result = SB_U2F_SERVER_ERROR_OK;						
                    break;
                case SB_U2F_JSAPI_ERROR_OTHER_ERROR:
                    result = SB_U2F_SERVER_ERROR_CLIENT_OTHER_ERROR;	
                    break;
                case SB_U2F_JSAPI_ERROR_BAD_REQUEST:
                    result = SB_U2F_SERVER_ERROR_CLIENT_BAD_REQUEST;					
                    break;
                case SB_U2F_JSAPI_ERROR_CONFIGURATION_UNSUPPORTED:
                    result = SB_U2F_SERVER_ERROR_CLIENT_CONFIGURATION_UNSUPPORTED;		
                    break;
                case SB_U2F_JSAPI_ERROR_DEVICE_INELIGIBLE:
                    result = SB_U2F_SERVER_ERROR_CLIENT_DEVICE_INELIGIBLE;				
                    break;
                case SB_U2F_JSAPI_ERROR_TIMEOUT:
                    result = SB_U2F_SERVER_ERROR_CLIENT_TIMEOUT;						
                    break;
                default:
                    result = SB_U2F_SERVER_ERROR_CLIENT_OTHER_ERROR;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Encodes to standard Base64 and then converts it to the URL-safe form. The JSON helpers
        /// use it for key handles, registration and signature data, client data and JWK members.
        /// </summary>
        public static string U2FBase64UrlEncodeBytes(byte[] Value)
		{
			return SBEncoding.__Global.Base64ToBase64Url(SBEncoding.__Global.Base64EncodeArray(Value, false));
		}

        /// <summary>
        /// Reverse of U2FBase64UrlEncodeBytes: converts the URL-safe text back to standard Base64
        /// before decoding.
        /// </summary>
        public static byte[] U2FBase64UrlDecodeBytes(string Value)
		{
			return SBEncoding.__Global.Base64DecodeArray(SBEncoding.__Global.Base64UrlToBase64(Value));
		}

        /// <summary>
        /// Checks the registration signature with the attestation certificate's EC public key. The
        /// signed digest is SHA-256 over 0x00, SHA-256(ApplicationParameter),
        /// SHA-256(ChallengeParameter), KeyHandle and UserPublicKey, in that order; the application
        /// digest comes before the challenge digest, the reverse of the request payload. Both
        /// parameters are hashed here, so callers pass raw values.
        /// </summary>
        public static SBPublicKeyCrypto.TSBPublicKeyVerificationResult U2FVerifyRegistrationSignature (byte[] ChallengeParameter, byte[] ApplicationParameter, 
            byte[] KeyHandle, byte[] UserPublicKey, byte[] Signature, SBX509.TElX509Certificate AttestationCertificate)
        {
            SBPublicKeyCrypto.TSBPublicKeyVerificationResult result;
            SBPublicKeyCrypto.TElECKeyMaterial km = null;
            SBPublicKeyCrypto.TElECDSAPublicKeyCrypto crypto = null;
            TElHashFunction h1 = null, h2 = null;
            byte[] Reserved = null, App = null, Chal = null;
            byte[] Result = new byte[0];
 
            // Only EC key material can be checked with ECDSA below, so any other certificate key
            // type is rejected before hashing.
            if (!(AttestationCertificate.KeyMaterial is SBPublicKeyCrypto.TElECKeyMaterial))
            {
                throw new EElU2FError(SB_U2F_ERROR_INVALID_ATTESTATION_CERTIFICATE_TYPE, SU2FInvalidAttestationCertificateType);
            }

            // h1 accumulates the signed data, while h2 produces the two inner digests.
            h1 = new TElHashFunction(SBConstants.__Global.SB_ALGORITHM_DGST_SHA256);
            h2 = new TElHashFunction(SBConstants.__Global.SB_ALGORITHM_DGST_SHA256);
            
            try
            {
                // Reserved byte
                SBUtils.__Global.SetLength(ref Reserved, 1);
                // The leading reserved byte is always zero.
                Reserved[0] = 0;
                h1.Update(Reserved);

                h2.Update(ApplicationParameter);
                App = h2.Finish();
                h1.Update(App);

                // h2 is reset so the challenge digest does not include the application parameter.
                h2.Reset();
                h2.Update(ChallengeParameter);
                Chal = h2.Finish();
                h1.Update(Chal);

                h1.Update(KeyHandle);
                h1.Update(UserPublicKey);

                Result = h1.Finish();
            }
            finally
            {
                object tempH2 = h2;
                SBUtils.__Global.FreeAndNil(ref tempH2);
                h2 = (TElHashFunction)tempH2;

                object tempH1 = h1;
                SBUtils.__Global.FreeAndNil(ref tempH1);
                h1 = (TElHashFunction)tempH1;
            }

            // km is borrowed from the certificate and not freed here; only the crypto object is
            // freed.
            km = AttestationCertificate.KeyMaterial as SBPublicKeyCrypto.TElECKeyMaterial;   

            crypto = new SBPublicKeyCrypto.TElECDSAPublicKeyCrypto();

            try
            {
                crypto.KeyMaterial = km;
                crypto.InputEncoding = SBPublicKeyCrypto.TSBPublicKeyCryptoEncoding.pkeBinary;
                crypto.OutputEncoding = SBPublicKeyCrypto.TSBPublicKeyCryptoEncoding.pkeBinary;
                // InputIsHash marks Result as an existing SHA-256 digest, so it is not hashed
                // again; HashAlgorithm says which digest it is.
                crypto.InputIsHash = true;
                crypto.HashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA256;

                result = crypto.VerifyDetached(Result, 0, (Result != null) ? Result.Length : 0, Signature, 0, (Signature != null) ? Signature.Length : 0);
            }
            finally
            {
                object temp = crypto;
                SBUtils.__Global.FreeAndNil(ref temp);
                crypto = (SBPublicKeyCrypto.TElECDSAPublicKeyCrypto)temp;

                SBUtils.__Global.ReleaseArray(ref Result);
            }

            return result;
        }

        /// <summary>
        /// Checks an authentication signature against the user's raw public key. The digest is
        /// SHA-256 over SHA-256(ApplicationParameter), the presence byte, the 4-byte big-endian
        /// Counter and SHA-256(ChallengeParameter). UserPresence and Counter must be the values
        /// parsed from the same reply, because any change alters the digest.
        /// </summary>
        public static SBPublicKeyCrypto.TSBPublicKeyVerificationResult U2FVerifyAuthenticationSignature(byte[] ChallengeParameter, 
            byte[] ApplicationParameter, byte[] UserPublicKey, byte[] Signature, byte UserPresence, uint Counter)
        {
            // The key must be exactly 65 bytes and start with 0x04; anything else, null included,
            // throws before any hashing.
            if ((UserPublicKey == null) || (UserPublicKey.Length != U2F_EC_POINT_SIZE) ||
                (U2F_POINT_UNCOMPRESSED != UserPublicKey[0]))
            {
                throw new EElU2FError(SB_U2F_ERROR_INVALID_USER_PUBLIC_KEY, SU2FInvalidUserPublicKey);
            }

            SBPublicKeyCrypto.TElECKeyMaterial km = null;
            SBPublicKeyCrypto.TElECDSAPublicKeyCrypto crypto = null;
            TElHashFunction h1 = new TElHashFunction(SBConstants.__Global.SB_ALGORITHM_DGST_SHA256);
            TElHashFunction h2 = new TElHashFunction(SBConstants.__Global.SB_ALGORITHM_DGST_SHA256);
            byte[] Result = new byte[0];

            try
            {               
                h2.Update(ApplicationParameter);
                Result = h2.Finish();
                // Result is reused as scratch space: first the application digest, then the 5-byte
                // presence-and-counter block, then the challenge digest, and finally the signed
                // digest.
                h1.Update(Result);

                // The buffer is resized to 5 bytes and fully overwritten; presence 0x01 with
                // Counter 42 gives 01 00 00 00 2A.
                SBUtils.__Global.SetLength(ref Result, 1 + U2F_CTR_SIZE);
                Result[0] = UserPresence;
                SBUtils.__Global.GetByteArrayFromDWordBE(Counter, Result, 1);
                h1.Update(Result);

                h2.Reset();
                h2.Update(ChallengeParameter);
                Result = h2.Finish();
                h1.Update(Result);

                Result = h1.Finish();
            }
            finally
            {

                object tempH2 = h2;
                SBUtils.__Global.FreeAndNil(ref tempH2);
                h2 = (TElHashFunction)tempH2;

                object tempH1 = h1;
                SBUtils.__Global.FreeAndNil(ref tempH1);
                h1 = (TElHashFunction)tempH1;
            }

            km = new SBPublicKeyCrypto.TElECKeyMaterial();
            crypto = new SBPublicKeyCrypto.TElECDSAPublicKeyCrypto();

            try
            {
                // The curve is fixed to secp256r1, whose coordinates are 32 bytes each, matching
                // U2F_EC_KEY_SIZE.
                km.Curve = SBConstants.__Global.SB_EC_SECP256R1;
                // X comes from bytes 1..32 and Y from bytes 33..64, skipping the 0x04 format byte.
                km.ImportPublicKey(UserPublicKey, 1, U2F_EC_KEY_SIZE, UserPublicKey, U2F_EC_KEY_SIZE + 1, U2F_EC_KEY_SIZE);

                crypto.KeyMaterial = km;
                crypto.InputEncoding = SBPublicKeyCrypto.TSBPublicKeyCryptoEncoding.pkeBinary;
                crypto.OutputEncoding = SBPublicKeyCrypto.TSBPublicKeyCryptoEncoding.pkeBinary;
                crypto.InputIsHash = true;
                crypto.HashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA256;

                // The value is returned from inside try; the finally block still frees crypto and
                // km and releases Result afterwards.
                return crypto.VerifyDetached(Result, 0, (Result != null) ? Result.Length : 0, Signature, 0, (Signature != null) ? Signature.Length : 0);
            }
            finally
            {
                object tempCrypto = crypto;
                SBUtils.__Global.FreeAndNil(ref tempCrypto);
                crypto = (SBPublicKeyCrypto.TElECDSAPublicKeyCrypto)tempCrypto;

                object tempKm = km;
                SBUtils.__Global.FreeAndNil(ref tempKm);
                km = (SBPublicKeyCrypto.TElECKeyMaterial)tempKm;

                SBUtils.__Global.ReleaseArray(ref Result);
            }
        }

        // ------ JSON serialization internals ------

		internal static void U2FJSONLoadRegisteredKey(SBJSON.TElJsonObject Obj, ref string AppID, TElU2FUserKey UserKey)
		{
			// Fills UserKey from one registeredKeys entry and returns its appID. A null entry
			// leaves UserKey untouched and returns an empty AppID.
			AppID = SBStrUtils.__Global.EmptyString;

			if (Obj == null)
			{
				return;
			}

			UserKey.Version = Obj.GetStringValue("version", "");
			UserKey.KeyHandle = U2FBase64UrlDecodeBytes(Obj.GetStringValue("keyHandle", ""));
			// Transports is rebuilt from zero as a bit set (bt=1, ble=2, nfc=4, usb=8), so
			// ["bt","usb"] gives 9; unrecognized names are ignored.
			UserKey.Transports = 0;

			{
				SBJSON.TElJsonArray T = Obj.GetArrayIfExists("transports");

				if (T != null)
				{
					for(int i = 0; i < T.Length; i++)
					{
						string Tr = T.GetStringValue(i, "");

						if (Tr == "bt")
						{
							UserKey.Transports += uftBT;
						}
						else if (Tr == "ble")
						{
							UserKey.Transports += uftBLE;
						}
						else if (Tr == "nfc")
						{
							UserKey.Transports += uftNFC;
						}
						else if (Tr == "usb")
						{
							UserKey.Transports += uftUSB;
						}
					}
				}
			}

			// appID is optional per key; when absent it reads as empty.
			AppID = Obj.GetStringValue("appID", "");
    	}

        /// <summary>
        /// Inverse of U2FJSONLoadRegisteredKey; the new object is returned to the caller, who
        /// appends it to an array.
        /// </summary>
        internal static SBJSON.TElJsonObject U2FJSONSaveRegisteredKey(string AppID, TElU2FUserKey UserKey)
		{
			SBJSON.TElJsonObject o = new SBJSON.TElJsonObject();

			o.SetStringValue("version", UserKey.Version);
			o.SetStringValue("keyHandle", U2FBase64UrlEncodeBytes(UserKey.KeyHandle));

			// The transports member is written only when some flag is set; Transports = 9 yields
			// ["bt","usb"]. Flags are tested in fixed order, so the output order is always bt,
			// ble, nfc, usb.
			if (UserKey.Transports != 0)
			{
				SBStringList.TElStringList Tr = new SBStringList.TElStringList();

				try
				{
					if ((uftBT & UserKey.Transports) == uftBT) Tr.Add("bt");
					if ((uftBLE & UserKey.Transports) == uftBLE) Tr.Add("ble");
					if ((uftNFC & UserKey.Transports) == uftNFC) Tr.Add("nfc");
					if ((uftUSB & UserKey.Transports) == uftUSB) Tr.Add("usb");
					// The string list only stages values for the array constructor and is freed in
					// the finally block.
					o.SetArray("transports", new SBJSON.TElJsonArray(Tr));
				}
				finally
				{
					object temp = Tr;
					SBUtils.__Global.FreeAndNil(ref temp);
					Tr = (SBStringList.TElStringList)temp;
				}
			}

			// An empty AppID leaves the member out, which is how the v1.1 save paths omit per-key
			// appID.
			if (!string.IsNullOrEmpty(AppID))
			{
				o.SetStringValue("appID", AppID);
			}

			return o;
		}

        /// <summary>
        /// Adds one user key and one AppIDs entry per array element, so both grow by the same count
        /// and stay index-aligned; a null array adds nothing.
        /// </summary>
        internal static void U2FJSONLoadRegisteredKeys(SBJSON.TElJsonArray Arr, SBStringList.TElStringList AppIDs, TElU2FUserKeys UserKeys)
		{
			if (Arr == null)
			{
				return;
			}

			TElU2FUserKey UserKey;
            string Appid = null;

			for (int i = 0; i <= Arr.Length - 1; i++)
			{
				UserKey = UserKeys.Add();
				// If the element yields no object, the new key keeps its initial state and an
				// empty application ID is still added, which keeps the lists aligned.
				U2FJSONLoadRegisteredKey(Arr.GetObjectIfExists(i), ref Appid, UserKey);
				AppIDs.Add(Appid);
			}
		}

		/// <summary>
		/// Writes one registeredKeys entry per user key, each with the same AppID argument.
		/// </summary>
		internal static SBJSON.TElJsonArray U2FJSONSaveRegisteredKeys(string AppID, TElU2FUserKeys UserKeys)
		{
			SBJSON.TElJsonArray Arr = new SBJSON.TElJsonArray();

			for (int i = 0; i <= UserKeys.Count - 1; i++)
			{
				Arr.Append(U2FJSONSaveRegisteredKey(AppID, UserKeys[i]));
			}

			return Arr;
		}

		/// <summary>
		/// Reads one v1.0 signRequests entry: version and keyHandle go into UserKey, and challenge
		/// and appID are returned. Outputs are reset first, so a null entry yields empty strings
		/// and an untouched UserKey.
		/// </summary>
		internal static void U2FJSONLoadSignRequest(SBJSON.TElJsonObject Obj, ref string Challenge,  ref string AppID, TElU2FUserKey UserKey)
		{	
			Challenge = SBStrUtils.__Global.EmptyString;	
			AppID = SBStrUtils.__Global.EmptyString;
			
			if (Obj == null)
			{
				return;
			}

			UserKey.Version = Obj.GetStringValue("version", "");
			Challenge = Obj.GetStringValue("challenge", "");
			UserKey.KeyHandle = U2FBase64UrlDecodeBytes(Obj.GetStringValue("keyHandle", ""));			
			AppID = Obj.GetStringValue("appID", "");
		}

		/// <summary>
		/// Every member is written even when empty, unlike U2FJSONSaveRegisteredKey, which omits an
		/// empty appID.
		/// </summary>
		internal static SBJSON.TElJsonObject U2FJSONSaveSignRequest(string Challenge, string AppID, TElU2FUserKey UserKey)
		{
			SBJSON.TElJsonObject Obj = new SBJSON.TElJsonObject();

			Obj.SetStringValue("version", UserKey.Version);
			Obj.SetStringValue("challenge", Challenge);
			Obj.SetStringValue("keyHandle", U2FBase64UrlEncodeBytes(UserKey.KeyHandle));			
			Obj.SetStringValue("appID", AppID);

			return Obj;
		}

        /// <summary>
        /// Keeps Challenges, AppIDs and UserKeys index-aligned: element i supplies challenge i,
        /// application ID i and the key appended to UserKeys.
        /// </summary>
        internal static void U2FJSONLoadSignRequests(SBJSON.TElJsonArray Arr, SBStringList.TElStringList Challenges, SBStringList.TElStringList AppIDs, TElU2FUserKeys UserKeys)
		{
			if (Arr == null)
			{
				return;
			}

			TElU2FUserKey UserKey;
			string Chal = null;
			string Appid = null;

			for (int i = 0; i <= Arr.Length - 1; i++)
			{
				UserKey = UserKeys.Add();
				U2FJSONLoadSignRequest(Arr.GetObjectIfExists(i), ref Chal, ref Appid, UserKey);
				Challenges.Add(Chal);
				AppIDs.Add(Appid);
			}
		}

		internal static SBJSON.TElJsonArray U2FJSONSaveSignRequests(string Challenge, string AppID, TElU2FUserKeys UserKeys)
		{
			SBJSON.TElJsonArray Arr = new SBJSON.TElJsonArray();

			for (int i = 0; i <= UserKeys.Count - 1; i++)
			{
				Arr.Append(U2FJSONSaveSignRequest(Challenge, AppID, UserKeys[i]));
			}

			return Arr;
		}

		/// <summary>
		/// Reads version, challenge and appID of one registerRequests entry, each defaulting to an
		/// empty string.
		/// </summary>
		internal static void U2FJSONLoadRegisterRequest(SBJSON.TElJsonObject Obj, TElU2FJSRegisterRequest Req)
		{
			Req.Version = Obj.GetStringValue("version", "");
			Req.Challenge = Obj.GetStringValue("challenge", "");
			Req.ApplicationID = Obj.GetStringValue("appID", "");
		}

		/// <summary>
		/// appID is written per request only for v1.0; in other versions it appears once at the top
		/// of the message.
		/// </summary>
		internal static SBJSON.TElJsonObject U2FJSONSaveRegisterRequest(TElU2FJSRegisterRequest Req, short JSAPIVersion)
		{
			SBJSON.TElJsonObject Obj = new SBJSON.TElJsonObject();

			Obj.SetStringValue("version", Req.Version);
			Obj.SetStringValue("challenge", Req.Challenge);
            if (JSAPIVersion == U2F_JSAPI_v1_0)
            {
                Obj.SetStringValue("appID", Req.ApplicationID);
            }

			return Obj;
		}

		/// <summary>
		/// Each element is loaded into a new request object before it is added to RegisterRequests,
		/// so a partly read entry is never added.
		/// </summary>
		internal static void U2FJSONLoadRegisterRequests(SBJSON.TElJsonArray Arr, TElU2FJSRegisterRequests RegisterRequests)
		{
			if (Arr == null)
			{
				return;
			}

			TElU2FJSRegisterRequest R;

			for (int i = 0; i <= Arr.Length - 1; i++)
			{
				R = new TElU2FJSRegisterRequest();

				try
				{
					U2FJSONLoadRegisterRequest(Arr.GetObjectIfExists(i), R);
					RegisterRequests.Add(R);
				}
				catch (System.Exception)
				{
					// If loading or adding throws, the request that is not yet owned by the
					// collection is freed and the exception passes on; entries added earlier stay
					// in RegisterRequests.
					object temp = R;
					SBUtils.__Global.FreeAndNil(ref temp);
					R = (TElU2FJSRegisterRequest)temp;

					throw;
					
				}
			}
		}

		/// <summary>
		/// One entry per request, in collection order.
		/// </summary>
		internal static SBJSON.TElJsonArray U2FJSONSaveRegisterRequests(TElU2FJSRegisterRequests RegisterRequests, short JSAPIVersion)
		{
			SBJSON.TElJsonArray Arr = new SBJSON.TElJsonArray();

			for (int i = 0; i <= RegisterRequests.Count - 1; i++)
			{
				Arr.Append(U2FJSONSaveRegisterRequest(RegisterRequests[i], JSAPIVersion));
			}

			return Arr;
		}

        /// <summary>
        /// Reads errorCode and errorMessage, defaulting to 0 and empty, and a null object yields
        /// the same defaults. The result is always 2, whatever the content.
        /// </summary>
        internal static Int16 U2FJSONLoadError(SBJSON.TElJsonObject Obj, ref int ErrorCode,
			ref string ErrorMessage)
		{
			Int16 result = U2F_JSAPI_v1_1;

			if (Obj == null)
			{
				ErrorCode = 0;
				ErrorMessage = SBStrUtils.__Global.EmptyString;
				return result;
			}

			ErrorCode = (Int32)Obj.GetIntegerValue("errorCode", 0);
			ErrorMessage = Obj.GetStringValue("errorMessage", "");

			return result;
		}

        /// <summary>
        /// errorCode is always written, and errorMessage only when non-empty, so Load reads a
        /// missing or empty message back as empty.
        /// </summary>
        internal static SBJSON.TElJsonObject U2FJSONSaveError(int ErrorCode, string ErrorMessage, short JSAPIVersion)
		{
			SBJSON.TElJsonObject Obj = new SBJSON.TElJsonObject();

			Obj.SetIntegerValue("errorCode", ErrorCode);

            if (!string.IsNullOrEmpty(ErrorMessage))
			{
				Obj.SetStringValue("errorMessage", ErrorMessage);
			}

			return Obj;
		}

        /// <summary>
        /// Decodes a success responseData: registrationData is base64url-decoded to raw bytes, and
        /// clientData is base64url-decoded and then read as UTF-8 text. An empty or missing version
        /// gives 1 (v1.0), otherwise 2. A null object resets all outputs and returns 2.
        /// </summary>
        internal static Int16 U2FJSONLoadRegisterResponse(SBJSON.TElJsonObject Obj, ref string Version, ref string ClientData, ref byte[] RegistrationData)
		{
			Int16 result = U2F_JSAPI_v1_1;

			if (Obj == null)
			{
				Version = SBStrUtils.__Global.EmptyString;
				ClientData = SBStrUtils.__Global.EmptyString;
				RegistrationData = SBUtils.__Global.EmptyArray();
				return result;
			}
			
			Version = Obj.GetStringValue("version", "");

			if (string.IsNullOrEmpty(Version))
			{
				result = U2F_JSAPI_v1_0;
			}

			RegistrationData = U2FBase64UrlDecodeBytes(Obj.GetStringValue("registrationData", ""));
			ClientData = SBStrUtils.__Global.UTF8ToStr(U2FBase64UrlDecodeBytes(Obj.GetStringValue("clientData", "")));

		    return result;
		}

		/// <summary>
		/// Mirrors U2FJSONLoadRegisterResponse: version is omitted for v1.0, which lets Load detect
		/// v1.0 by its absence.
		/// </summary>
		internal static SBJSON.TElJsonObject U2FJSONSaveRegisterResponse(string Version, string ClientData, byte[] RegistrationData, short JSAPIVersion)
		{
			SBJSON.TElJsonObject Obj = new SBJSON.TElJsonObject();

			if (JSAPIVersion != U2F_JSAPI_v1_0)
			{
				Obj.SetStringValue("version", Version);
			}

			Obj.SetStringValue("registrationData", U2FBase64UrlEncodeBytes(RegistrationData));
			Obj.SetStringValue("clientData", U2FBase64UrlEncodeBytes(SBStrUtils.__Global.StrToUTF8(ClientData)));
			return Obj;
		}

        /// <summary>
        /// Decodes keyHandle, signatureData and clientData the same way as the register response;
        /// none of them carries version information, so the result is always 2.
        /// </summary>
        internal static Int16 U2FJSONLoadSignResponse(SBJSON.TElJsonObject Obj, ref byte[] KeyHandle, ref byte[] SignatureData, ref string ClientData)
		{
			Int16 result = U2F_JSAPI_v1_1;

			KeyHandle = U2FBase64UrlDecodeBytes(Obj.GetStringValue("keyHandle", ""));
			SignatureData = U2FBase64UrlDecodeBytes(Obj.GetStringValue("signatureData", ""));
			ClientData = SBStrUtils.__Global.UTF8ToStr(U2FBase64UrlDecodeBytes(Obj.GetStringValue("clientData", "")));

			return result;
		}

        /// <summary>
        /// Inverse of U2FJSONLoadSignResponse; the client data is converted to UTF-8 bytes before
        /// base64url encoding.
        /// </summary>
        internal static SBJSON.TElJsonObject U2FJSONSaveSignResponse(byte[] KeyHandle, byte[] SignatureData, string ClientData, short JSAPIVersion)
		{
			SBJSON.TElJsonObject Obj = new SBJSON.TElJsonObject();

			Obj.SetStringValue("keyHandle", U2FBase64UrlEncodeBytes(KeyHandle));
			Obj.SetStringValue("signatureData", U2FBase64UrlEncodeBytes(SignatureData));
			Obj.SetStringValue("clientData", U2FBase64UrlEncodeBytes(SBStrUtils.__Global.StrToUTF8(ClientData)));

			return Obj;
		}
    }
}
