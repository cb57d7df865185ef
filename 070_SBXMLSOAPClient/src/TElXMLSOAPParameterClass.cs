/*
 * Holds one shared, settable parameter metaclass reference for this assembly.
 */
namespace SBXMLSOAPClient
{

	internal static class TElXMLSOAPParameterClass
	{
		public static TElXMLSOAPCustomParameter.MetaClass ParamClass;
	}
}
