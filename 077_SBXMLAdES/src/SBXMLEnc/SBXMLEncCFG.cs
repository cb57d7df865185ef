/*
 * Holds the shared constants of the XML encryption code: public integer error codes, internal
 * message texts, and two eight-byte initial vectors for key wrapping. __Global carries them all as
 * constants and static fields. Unit derives from __Global, so the same members can be reached
 * through either class. Neither class keeps any instance state, and nothing here needs a call
 * before the constants can be read.
 */
namespace SBXMLEnc
{

public partial class __Global
{
	/// <summary>
	/// Zero means success. Every failure code is positive, and SB_XML_ENC_ERROR_UNKNOWN is the
	/// largest value in the set, so a caller can test a result against OK without knowing the
	/// individual codes.
	/// </summary>
	public const int SB_XML_ENC_ERROR_OK                         = 0;
	public const int SB_XML_ENC_ERROR_NO_ENCRYPTEDDATA           = 34049;
	public const int SB_XML_ENC_ERROR_BAD_DECRYPTED_DATA         = 34050;
	public const int SB_XML_ENC_ERROR_UNSUPPORTED_HASH_ALGORITHM = 34053;
	public const int SB_XML_ENC_ERROR_BAD_KEYSIZE                = 34054;
	public const int SB_XML_ENC_ERROR_BAD_KEY_LENGTH             = 34055;
	public const int SB_XML_ENC_ERROR_NO_DOCUMENT                = 34056;
	public const int SB_XML_ENC_ERROR_INVALID_KEY                = 34096;
	public const int SB_XML_ENC_ERROR_NO_KEY_DATA                = 34098;
	public const int SB_XML_ENC_ERROR_INVALID_KEY_DATA           = 34099;
	public const int SB_XML_ENC_ERROR_INVALID_KEK                = 34128;
	public const int SB_XML_ENC_ERROR_KEK_NO_KEY_DATA            = 34130;
	public const int SB_XML_ENC_ERROR_KEK_INVALID_KEY_DATA       = 34131;
	public const int SB_XML_ENC_ERROR_UNKNOWN                    = 34303;

	/// <summary>
	/// These two are composite format strings. {0:x} renders the integer argument in lowercase
	/// hexadecimal after the literal 0x, so an argument of 255 prints as 0xff.
	/// </summary>
	internal const string SFXMLDecryptTransformFailed = "Decryption transform failed. Error code: 0x{0:x}";
	internal const string SFXMLBinDecryptTransformFailed = "Binary decryption transform failed. Error code: 0x{0:x}";
	/// <summary>
	/// The remaining texts take no format arguments. Sizes quoted inside them are only part of the
	/// wording; nothing in this class checks a length against them.
	/// </summary>
	internal const string SXMLBadAESKeyLength = "The length of AES key is either 128, 192 or 256 bits.";
	internal const string SXMLBadCamelliaKeyLength = "The length of Camellia key is either 128, 192 or 256 bits.";
	internal const string SXMLBadEncryptedData = "The encrypted data is corrupted or Key is incorrect.";
	internal const string SXMLBadEncryptedWrappedKey = "The encrypted data in Key Wrap is corrupted or Key Encryption Key (KEK) is incorrect.";
	internal const string SXMLBadAESWrappedKeyLength = "The length of the data in Key Wrap must be 8, 16, 24 and etc. bytes.";
	internal const string SXMLBadAESEncryptedWrappedKeyLength = "The length of the encrypted data in Key Wrap must be 16, 24, 32 and etc. bytes.";
	internal const string SXMLIncorrectKeyWrapMethod = "The Key Wrap method is incorrect for the current Key Encryption Key (KEK).";
	internal const string SXMLBadTripleDESWrappedKeyLength = "The length of the data in Wrapped Key is either 16, 24 or 32 bytes.";
	internal const string SXMLBadTripleDESEncryptedWrappedKeyLength = "The length of the data in Encrypted Wrapped Key is either 32, 40 or 48 bytes.";
	internal const string SXMLBadEncryptionMethod = "The encryption method is incorrect.";
	internal const string SXMLBadKeyWrapMethod = "The Key Wrap method is incorrect.";
	internal const string SXMLNotSupportedAlgorithm = "Unsupported algorithm";
	internal const string SXMLNotSupportedKEKAlgorithm = "Unsupported Key Encryption Key (KEK) algorithm";
	internal const string SXMLNotSupportedHashAlgorithm = "Unsupported hash algorithm";
	internal const string SXMLNoCipherValue = "CipherValue is missing";
	internal const string SXMLEncryptedDataNotLoaded = "EncryptedData not loaded";
	internal const string SXMLNoKeyDataAvailable = "No key data available.";
	internal const string SXMLInvalidKeyData = "Invalid key data.";
	internal const string SXMLNoKEKDataAvailable = "No Key Encryption Key (KEK) data available.";
	internal const string SXMLInvalidKEKData = "Invalid Key Encryption Key (KEK) data.";
	internal const string SXMLCannotEncryptAttribute = "Cann't encrypt attribute.";
	internal const string SXMLNodeEncBadExternalMode = "xedtExternal mode not allowed for Node encryption";
	internal const string SXMLNodeListEncBadElementMode = "xedtElement mode not allowed for Node list encryption";
	internal const string SXMLNodeListEncBadExternalMode = "xedtExternal mode not allowed for Node list encryption";
	internal const string SXMLBinaryEncBadElementMode = "xedtElement mode not allowed for Binary encryption";
	internal const string SXMLBinaryEncBadContentMode = "xedtContent mode not allowed for Binary encryption";
	internal const string SXMLInvalidDecryptionTransformResult = "Decryption transform returned binary data";

	/// <summary>
	/// Fixed eight-byte initial vectors for key wrapping, one per cipher family as the names say.
	/// As static readonly fields they are built once, when the type is initialized, and the fields
	/// cannot be reassigned.
	/// </summary>
	public static readonly byte[] KeyWrap_TripleDES_IV = new byte[] { 74, 221, 162, 44, 121, 232, 33, 5 };
	public static readonly byte[] KeyWrap_AES_IV = new byte[] { 166, 166, 166, 166, 166, 166, 166, 166 };

	/// <summary>
	/// The body is empty, so calling Initialize has no effect, and it may be called any number of
	/// times.
	/// </summary>
	public static void Initialize()
{
	}

	public __Global()
{
	}
}

/// <summary>
/// Unit declares no members of its own; the constants and static fields it exposes all come from
/// __Global.
/// </summary>
public class Unit : __Global
{
	public Unit()
{
	}
}

}
