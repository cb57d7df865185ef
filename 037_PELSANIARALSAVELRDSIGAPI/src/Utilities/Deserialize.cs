using System.Xml;
using System.Xml.Serialization;

namespace PELSANIA.RALSAVEL.RD.SIG.API.Utilities
{
	/// <summary>
	/// Reads an XML element into a scheme type; null when the element is not that type's root.
	/// </summary>
	public static class Deserialize
	{
		public static T Process<T>(XmlNode node) where T : class
		{
			if (node == null || node.NodeType != XmlNodeType.Element)
				return null;
			var serializer = new XmlSerializer(typeof(T));
			using (var reader = new XmlNodeReader(node))
				return serializer.CanDeserialize(reader) ? serializer.Deserialize(reader) as T : null;
		}
	}
}
