/*
 * Holds the fixed English message texts that the XML signature code reports for problems such as
 * missing or mismatched key data, unsupported methods, misplaced QualifyingProperties and bad
 * asynchronous state, plus a public integer table named HMACOutputLengthes. All of these are
 * constants or a static readonly field on the partial __Global class, so they need no setup and no
 * call order. Unit derives from __Global and adds nothing, so the same members can also be reached
 * through the name Unit.
 */
namespace SBXMLSig
{
	public partial class __Global
	{
		internal const string SXMLNoKeyDataAvailable = "No key data available.";
		
		internal const string SXMLHMACKeyDataExpected = "HMAC key data expected.";
		
		internal const string SXMLDSAKeyDataExpected = "DSA key data expected.";
		
		internal const string SXMLRSAKeyDataExpected = "RSA key data expected.";
		
		internal const string SXMLGOST94KeyDataExpected = "GOST R 34.10-94 key data expected.";
		
		internal const string SXMLGOST2001KeyDataExpected = "GOST R 34.10-2001 key data expected.";
		
		internal const string SXMLECDSAKeyDataExpected = "ECDSA key data expected";
		
		internal const string SXMLRSAPSSParametersExpected = "RSA-PSS parameters expected";
		
		internal const string SXMLUnsupportedHMACMethod = "HMAC method not supported.";
		
		internal const string SXMLUnsupportedSignMethod = "Signature method not supported.";
		
		internal const string SXMLUnsupportedSignatureAlgorithm = "Unsupported signature algorithm.";
		
		internal const string SXMLSignatureNotLoaded = "Signature not loaded or already removed.";
		
		internal const string SXMLNoCanon = "No canonicalization method used.";
		
		internal const string SXMLCertUnsupportedSignMethod = "Signature method not supported for this type of the certificate.";
		
		internal const string SXMLTooManyQualifyingProperties = "Too many QualifyingProperties elements.";
		
		internal const string SXMLTooManySignatureProperties = "SignatureProperties element exist in more than one QualifyingProperties.";
		
		internal const string SXMLNoSignatureProperties = "SignatureProperties element doesn't exist in QualifyingProperties.";
		
		internal const string SXMLInternalError = "Internal error";
		
		internal const string SXMLBadAsyncState = "Bad asynchronous operation state";
		
		internal const string SXMLAsyncSignatureNotFound = "Pre-signed Signature element not found";
		
		internal const string SXMLAsyncModeNotSupported = "Async mode is not supported for this signature method type.";
		
		/// <summary>
		/// This is the only message here with a {0} placeholder, so it must be passed through a
		/// formatting call that supplies one argument.
		/// </summary>
		internal const string SFXMLTimestampFailed = "Timestamp failed ({0}).";
		
		/// <summary>
		/// Readonly fixes only the array reference; the seven elements can still be reassigned, and
		/// any change is seen by every reader. The value 160 appears twice, at index 1 and at index
		/// 6.
		/// </summary>
		public static readonly int[] HMACOutputLengthes = new int[]{128, 160, 224, 256, 384, 512, 160};
	}
}

namespace SBXMLSig
{
	public class Unit : __Global
	{}
}
