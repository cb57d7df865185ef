// Stand-in for the host's core-types filter model (Evritra.Modern.CoreTypes.Models.Filter): one
// applicability filter of a package subscription, kept whole (attributes, child elements, text)
// so that it reads and writes back unchanged.
using System.Xml;
using System.Xml.Serialization;

namespace Evritra.Modern.CoreTypes.Models
{
	public class Filter
	{
		[XmlAnyAttribute]
		public XmlAttribute[] Attributes { get; set; }

		[XmlAnyElement]
		public XmlElement[] Elements { get; set; }

		[XmlText]
		public string Value { get; set; }
	}
}
