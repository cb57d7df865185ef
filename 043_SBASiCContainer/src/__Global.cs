using SBXMLCore;
#pragma warning disable 1591
namespace SBASiCContainer
{
	public static class __Global
	{
		public const string ASiCNamespace = "http://uri.etsi.org/02918/v1.2.1#";
		public const string ManifestNamespace = "urn:oasis:names:tc:opendocument:xmlns:manifest:1.0";

		/// <summary>An attribute of an OpenDocument manifest element, in the manifest namespace or unqualified.</summary>
		public static string GetManifestAttribute(TElXMLDOMElement Element, string Name)
		{
			string result = Element.GetAttributeNS(ManifestNamespace, Name);
			if ((result == null) || (result.Length == 0))
				result = Element.GetAttribute(Name);
			return result ?? "";
		}
	}
}
