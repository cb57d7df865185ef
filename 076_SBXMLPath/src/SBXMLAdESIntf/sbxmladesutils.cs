/*
 * Holds two shared int values, each in a static Value field.
 */
namespace SBXMLAdESIntf
{
	internal static class TElXAdESIncludedProperty { public static int Value; }

	internal static class TElXAdESIncludedProperties { public static int Value; }
}
