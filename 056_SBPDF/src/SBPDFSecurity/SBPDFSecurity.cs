/*
 * Holds values shared by the PDF security code: an OID constant, the messages used for security
 * errors, an entry point that runs the static constructors of the password and public-key security
 * handlers, and a helper that matches distinguished names entry by entry. Constants whose names
 * start with SF are format strings, and the caller fills their {0} and {1} slots.
 */
using System;
using SBConstants;
using SBASN1Tree;
using SBPDFSecurity;
using SBStrUtils;
using SBSecureMem;
using SBCustomCertStorage;
using SBPKCS7;
using SBPDFCore;
using SBSymmetricCrypto;
using SBASN1;
using SBProgress;
using SBPublicKeyCrypto;
using SBRC4;
using SBMessageDigest;
using SBTSPClient;
using SBCustomCrypto;
using SBCryptoProv;
using SBRSA;
using SBX509;
using SBUtils;
using SBDSA;
using SBRDN;
using SBPDF;
using SBPDFStore;
using SBXMLDefs;
using SBOCSPClient;
using SBConvert;
using SBOCSPCommon;
using System.Runtime.CompilerServices;

namespace SBPDFSecurity
{
public class __Global
{

	/// <summary>1.2.840.113583.1.1.8, the signed attribute holding revocation data in PDF signatures.</summary>
	public static readonly TByteArrayConst SB_OID_ADBE_REVOCATION_INFO_ARCHIVAL = new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x2F, 0x01, 0x01, 0x08 };

	internal const string SPDFNoCertificateForEncryptionFound = "No proper certificate for encryption found";

	public const string SPDFNoSigningCertificate = "No signing certificate found";

	public const string SPDFInvalidPKCS7Data = "Invalid PKCS#7 data";

	internal const string SPDFSignerCertificateNotFound = "Signer certificate not found";

	internal const string SPDFFailedToGenerateEncryptionKey = "Failed to generate encryption key";

    public const string SPDFTSPClientNotFound = "TSP client component not found";

	internal const string SPDFNotBoundToDocument = "Security handler is not bound to PDF document";

	internal const string SPDFUnexpectedCipherInfo = "Unexpected cipher info";

	internal const string SPDFUnsupportedFeature = "Unsupported feature";

	internal const string SPDFInvalidSigningCertificateChain = "Invalid signing certificate chain";

	internal const string SPDFUnsupportedHashAlgorithm = "Hash algorithm not supported";

	internal const string SPDFFailedToVerifyPermissions = "Failed to verify permissions";

	internal const string SPDFInvalidPasswordInfo = "Invalid password info";

	internal const string SPDFUnsupportedSignatureType = "Unsupported signature type";

	internal const string SFPDFUnsupportedRevision = "Unsupported revision: {0}";

	internal const string SFPDFUnsupportedAlgorithm = "Unsupported algorithm: {0}";

	internal const string SFPDFUnsupportedKeyEncryptionAlgorithm = "Unsupported key encryption algorithm: {0}";

	internal const string SFPDFEncryptionFailed = "Encryption failed (error {0})";

	internal const string SFPDFSigningFailedCodeInfo = "Signing failed (error {0} {1})";

	internal const string SFPDFInvalidPKCS7Data = "Invalid PKCS#7 data (error {0})";

	public static
	void  Initialize ()
	{
        // RunClassConstructor runs each type's static constructor at most once, so calling
        // Initialize again has no further effect; its job is to make the handlers' static setup
        // happen at a known point.
        RuntimeHelpers.RunClassConstructor(typeof(TElPDFPasswordSecurityHandler).TypeHandle);
        RuntimeHelpers.RunClassConstructor(typeof(TElPDFPublicKeySecurityHandler).TypeHandle);
	}

    /// <summary>
    /// Returns true when each of the first N entries of Name1, where N is the smaller of the two
    /// counts, has a matching entry at any position in Name2. A match needs equal OID and value
    /// bytes, and the same tag unless IgnoreTagsWhenComparingRDNs is set. An empty name on either
    /// side gives false. For example, if Name1 has three entries and Name2 has two, only Name1's
    /// first two are checked, so its third entry never affects the result.
    /// </summary>
    internal static
    bool  CompareRDNARBug (TElRelativeDistinguishedName Name1, TElRelativeDistinguishedName Name2)
    {
        Byte[] oid1 = SBUtils.__Global.EmptyArray();
        Byte[] val1 = SBUtils.__Global.EmptyArray();
        Int32 i, j, minIndex;
        bool rdnFound;
        Byte tag1;
        bool Result = false;

        minIndex = (Int32)(SBUtils.__Global.Min(Name1.Count, Name2.Count));
        if (minIndex == 0)
            return Result;

        for (i = 0; i <= minIndex - 1; i++)
        {
            oid1 = Name1.get_OIDs(i);
            val1 = Name1.get_Values(i);
            tag1 = Name1.get_Tags(i);
            rdnFound = false;

            for (j = 0; j <= Name2.Count - 1; j++)
            {
                if (SBUtils.__Global.CompareContent(Name2.get_OIDs(j), oid1) && SBUtils.__Global.CompareContent(Name2.get_Values(j), val1) && (Name2.get_Tags(j) == tag1 || SBRDN.__Global.IgnoreTagsWhenComparingRDNs))
                {
                    rdnFound = true;
                    break;
                }
            }

            // A single unmatched entry returns false without checking the rest.
            if (!rdnFound)
                return Result;
        }

        return true;
    }

}

public class Unit: __Global
{
}
}
