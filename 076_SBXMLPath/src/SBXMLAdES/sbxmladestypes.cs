/*
 * Declares static holder classes for the XAdES code, each with one public static Value field: five
 * hold a short, and the rest hold a generic timestamp or timestamp list, an int array, or one of
 * two list types.
 */
namespace SBXMLAdES
{
    /// <summary>
    /// Because each Value is static, every caller reads and overwrites the same single value.
    /// </summary>
    internal static class TSBXAdESVersion { public static short Value; }

    internal static class TSBXAdESForm { public static short Value; }

    internal static class TSBXAdESQualifierType { public static short Value; }

    internal static class TSBXAdESEncodingMethod { public static short Value; }

    internal static class TSBXAdESResponderIDType { public static short Value; }

    internal static class TElXMLAdESTimestamp { public static TElXMLGenericTimestamp Value; }

    internal static class TElXMLAdESTimestampList { public static TElXMLGenericTimestampList Value; }

    internal static class TSBXMLIntegerList { public static int[] Value; }

    internal static class TElXMLSigPolicyQualifierList { public static TElXMLAnyTypeList Value; }

    internal static class TElXMLCommitmentTypeQualifierList { public static TElXMLAnyTypeList Value; }

    /// <summary>
    /// This holder and the CRL and OCSP value holders share the encapsulated PKI data list type,
    /// while five others use the any-type list.
    /// </summary>
    internal static class TElXMLCertifiedRolesList { public static TElXMLEncapsulatedPKIDataList Value; }

    internal static class TElXMLOtherCertStatusRefs { public static TElXMLAnyTypeList Value; }

    internal static class TElXMLCRLValues { public static TElXMLEncapsulatedPKIDataList Value; }

    internal static class TElXMLOCSPValues { public static TElXMLEncapsulatedPKIDataList Value; }

    internal static class TElXMLOtherCertStatusValues { public static TElXMLAnyTypeList Value; }

    internal static class TElXMLUnsignedDataObjectProperties { public static TElXMLAnyTypeList Value; }
}
