/*
 * Holds three internal static classes, each with one shared short Value field.
 */
namespace SBXMLSAMLProtocol
{
	internal static class TSBSAMLAuthnContextComparisonType
	{
		public static short Value;
	}

	internal static class TSBSAMLAuthnContextRefType
	{
		public static short Value;
	}

	internal static class TSBSAMLConsent
	{
		public static short Value;
	}
}
