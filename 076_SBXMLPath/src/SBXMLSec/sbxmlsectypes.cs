/*
 * Declares an RDN compatibility mode enum, two formatting callbacks, and static holder classes
 * that each keep one shared short value.
 */
namespace SBXMLSec
{
	/// <summary>
	/// Members take the implicit values RFC = 0, DotNET = 1 and Custom = 2, so reordering them
	/// changes what a stored number means.
	/// </summary>
	public enum TElXMLRDNCompatibilityMode
	{
		RFC,
		DotNET,
		Custom
	}

	/// <summary>
	/// A handler can replace the whitespace written before the start tag and the end tag by
	/// assigning the ref strings; Level and Path are passed by value.
	/// </summary>
	public delegate void TSBXMLFormatElementEvent(object Sender, SBXMLCore.TElXMLDOMElement Element, int Level, string Path, ref string StartTagWhitespace, ref string EndTagWhitespace);

	/// <summary>
	/// Text is passed by reference so a handler can rewrite it; TextType is a short code passed
	/// alongside.
	/// </summary>
	public delegate void TSBXMLFormatTextEvent(object Sender, ref string Text, short TextType, int Level, string Path);

    internal static class TElXMLSignatureType { public static short Value; }

    internal static class TElXMLSignatureTypes { public static short Value; }

    internal static class TElXMLSignatureCompliance { public static short Value; }

    internal static class TElXMLSigMethodType { public static short Value; }

    internal static class TElXMLDigestMethod { public static short Value; }

    internal static class TElXMLSignatureMethod { public static short Value; }

    internal static class TElXMLMACMethod { public static short Value; }

    internal static class TElXMLKeyInfoX509DataParam { public static short Value; }

    internal static class TElXMLKeyInfoX509DataParams { public static short Value; }

    internal static class TElXMLKeyInfoPGPDataParam { public static short Value; }

    internal static class TElXMLEncryptedDataType { public static short Value; }

    internal static class TElXMLEncryptionMethod { public static short Value; }

    internal static class TElXMLKeyEncryptionType { public static short Value; }

    internal static class TElXMLKeyTransportMethod { public static short Value; }

    internal static class TElXMLKeyWrapMethod { public static short Value; }
}
