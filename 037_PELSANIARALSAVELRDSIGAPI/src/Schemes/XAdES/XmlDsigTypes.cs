using System;
using System.Xml;
using System.Xml.Serialization;

namespace PELSANIA.RALSAVEL.RD.SIG.API.Schemes.XAdES
{
	// The XML-Signature (xmldsig-core-schema) types the signature reader reads, as xsd.exe lays
	// them out; only the members read are kept.

	/// <remarks/>
	[Serializable]
	[XmlType(Namespace = "http://www.w3.org/2000/09/xmldsig#")]
	[XmlRoot("Signature", Namespace = "http://www.w3.org/2000/09/xmldsig#", IsNullable = false)]
	public class SignatureType
	{
		public KeyInfoType KeyInfo { get; set; }

		[XmlElement("Object")]
		public ObjectType[] Object { get; set; } = new ObjectType[0];

		[XmlAttribute(DataType = "ID")]
		public string Id { get; set; }
	}

	/// <remarks/>
	[Serializable]
	[XmlType(Namespace = "http://www.w3.org/2000/09/xmldsig#")]
	public class ObjectType
	{
		[XmlText]
		[XmlAnyElement]
		public XmlNode[] Any { get; set; } = new XmlNode[0];
	}

	/// <remarks/>
	[Serializable]
	[XmlType(Namespace = "http://www.w3.org/2000/09/xmldsig#")]
	public class KeyInfoType
	{
		[XmlAnyElement]
		[XmlElement("KeyName", typeof(string))]
		[XmlElement("MgmtData", typeof(string))]
		[XmlElement("X509Data", typeof(X509DataType))]
		[XmlChoiceIdentifier("ItemsElementName")]
		public object[] Items { get; set; } = new object[0];

		[XmlElement("ItemsElementName")]
		[XmlIgnore]
		public ItemsChoiceType2[] ItemsElementName { get; set; } = new ItemsChoiceType2[0];
	}

	/// <remarks/>
	[Serializable]
	[XmlType(Namespace = "http://www.w3.org/2000/09/xmldsig#")]
	public class X509DataType
	{
		[XmlAnyElement]
		[XmlElement("X509CRL", typeof(byte[]), DataType = "base64Binary")]
		[XmlElement("X509Certificate", typeof(byte[]), DataType = "base64Binary")]
		[XmlElement("X509SKI", typeof(byte[]), DataType = "base64Binary")]
		[XmlElement("X509SubjectName", typeof(string))]
		[XmlChoiceIdentifier("ItemsElementName")]
		public object[] Items { get; set; } = new object[0];

		[XmlElement("ItemsElementName")]
		[XmlIgnore]
		public ItemsChoiceType[] ItemsElementName { get; set; } = new ItemsChoiceType[0];
	}
}
