using System;
using System.Xml;
using System.Xml.Serialization;

namespace PELSANIA.RALSAVEL.RD.SIG.API.Schemes.XAdES
{
	// The XAdES 1.3.2 (ETSI EN 319 132-1) qualifying-property types the signature reader reads;
	// only the members read are kept.

	/// <remarks/>
	[Serializable]
	[XmlType(Namespace = "http://uri.etsi.org/01903/v1.3.2#")]
	[XmlRoot("QualifyingProperties", Namespace = "http://uri.etsi.org/01903/v1.3.2#", IsNullable = false)]
	public class QualifyingPropertiesType
	{
		public SignedPropertiesType SignedProperties { get; set; }

		[XmlAttribute(DataType = "anyURI")]
		public string Target { get; set; }
	}

	/// <remarks/>
	[Serializable]
	[XmlType(Namespace = "http://uri.etsi.org/01903/v1.3.2#")]
	public class SignedPropertiesType
	{
		public SignedSignaturePropertiesType SignedSignatureProperties { get; set; }
	}

	/// <remarks/>
	[Serializable]
	[XmlType(Namespace = "http://uri.etsi.org/01903/v1.3.2#")]
	public class SignedSignaturePropertiesType
	{
		public DateTime SigningTime { get; set; }

		public SignerRoleType SignerRole { get; set; }
	}

	/// <remarks/>
	[Serializable]
	[XmlType(Namespace = "http://uri.etsi.org/01903/v1.3.2#")]
	public class SignerRoleType
	{
		[XmlArrayItem("ClaimedRole", IsNullable = false)]
		public AnyType[] ClaimedRoles { get; set; }
	}

	/// <remarks/>
	[Serializable]
	[XmlType(Namespace = "http://uri.etsi.org/01903/v1.3.2#")]
	public class AnyType
	{
		[XmlText]
		[XmlAnyElement]
		public XmlNode[] Any { get; set; } = new XmlNode[0];
	}
}
