/*
 * Static holders for transform code: two short codes, a DOM node array and a transform metaclass,
 * each in one shared Value field.
 */
namespace SBXMLTransform
{
    internal static class TSBTransformedDataType { public static short Value; }

    internal static class TElXMLNodeArray { public static SBXMLCore.TElXMLDOMNode[] Value; }

    internal static class TElXMLTransformClass { public static TElXMLTransform.MetaClass Value; }

    internal static class TSBXPathFilterOperation { public static short Value; }
}
