using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace PELSANIA.RALSAVEL.RD.SIG.API.Schemes.XAdES
{
	/// <remarks/>
	[Serializable]
	[GeneratedCode("xsd", "4.8.3928.0")]
	[XmlType(Namespace = "http://www.w3.org/2000/09/xmldsig#", IncludeInSchema = false)]
	public enum ItemsChoiceType
	{
		/// <remarks/>
		[XmlEnum("##any:")]
		Item,

		/// <remarks/>
		X509CRL,

		/// <remarks/>
		X509Certificate,

		/// <remarks/>
		X509IssuerSerial,

		/// <remarks/>
		X509SKI,

		/// <remarks/>
		X509SubjectName,
	}

	/// <remarks/>
	[Serializable]
	[GeneratedCode("xsd", "4.8.3928.0")]
	[XmlType(Namespace = "http://www.w3.org/2000/09/xmldsig#", IncludeInSchema = false)]
	public enum ItemsChoiceType1
	{
		/// <remarks/>
		[XmlEnum("##any:")]
		Item,

		/// <remarks/>
		PGPKeyID,

		/// <remarks/>
		PGPKeyPacket,
	}

	/// <remarks/>
	[Serializable]
	[GeneratedCode("xsd", "4.8.3928.0")]
	[XmlType(Namespace = "http://www.w3.org/2000/09/xmldsig#", IncludeInSchema = false)]
	public enum ItemsChoiceType2
	{
		/// <remarks/>
		[XmlEnum("##any:")]
		Item,

		/// <remarks/>
		KeyName,

		/// <remarks/>
		KeyValue,

		/// <remarks/>
		MgmtData,

		/// <remarks/>
		PGPData,

		/// <remarks/>
		RetrievalMethod,

		/// <remarks/>
		SPKIData,

		/// <remarks/>
		X509Data,
	}
}

namespace PELSANIA.RALSAVEL.RD.SIG.API.Schemes.XAdES
{
	/// <remarks/>
	[Serializable]
	[GeneratedCode("xsd", "4.8.3928.0")]
	[XmlType(Namespace = "http://uri.etsi.org/01903/v1.3.2#")]
	public enum QualifierType
	{
		/// <remarks/>
		OIDAsURI,

		/// <remarks/>
		OIDAsURN,
	}

	/// <remarks/>
	[Serializable]
	[GeneratedCode("xsd", "4.8.3928.0")]
	[XmlType(Namespace = "http://uri.etsi.org/01903/v1.3.2#", IncludeInSchema = false)]
	public enum ItemsChoiceType3
	{
		/// <remarks/>
		[XmlEnum("##any:")]
		Item,

		/// <remarks/>
		ArchiveTimeStamp,

		/// <remarks/>
		AttrAuthoritiesCertValues,

		/// <remarks/>
		AttributeCertificateRefs,

		/// <remarks/>
		AttributeRevocationRefs,

		/// <remarks/>
		AttributeRevocationValues,

		/// <remarks/>
		CertificateValues,

		/// <remarks/>
		CompleteCertificateRefs,

		/// <remarks/>
		CompleteRevocationRefs,

		/// <remarks/>
		CounterSignature,

		/// <remarks/>
		RefsOnlyTimeStamp,

		/// <remarks/>
		RevocationValues,

		/// <remarks/>
		SigAndRefsTimeStamp,

		/// <remarks/>
		SignatureTimeStamp,
	}
}

namespace PELSANIA.RALSAVEL.RD.SIG.API.Schemes
{
	/// <remarks/>
	[Serializable]
	[GeneratedCode("xsd", "4.8.3928.0")]
	[XmlType(Namespace = "https://schemes.example/e-Podpis/Schemes")]
	public enum PDFBaseEncoding
	{
		MacRomanEncoding,

		MacExpertEncoding,

		WinAnsiEncoding
	}

	/// <remarks/>
	[Serializable]
	[GeneratedCode("xsd", "4.8.3928.0")]
	[XmlType(Namespace = "https://schemes.example/e-Podpis/Schemes")]
	public enum PDFColorSpaceType
	{
		None,

		Gray,

		RGB,

		CMYK
	}

	/// <remarks/>
	[Serializable]
	[GeneratedCode("xsd", "4.8.3928.0")]
	[XmlType(Namespace = "https://schemes.example/e-Podpis/Schemes")]
	public enum PDFFontStretch
	{
		UltraCondensed,

		ExtraCondensed,

		Condensed,

		SemiCondensed,

		Normal,

		SemiExpanded,

		Expanded,

		ExtraExpanded,

		UltraExpanded
	}

	/// <remarks/>
	[Serializable]
	[GeneratedCode("xsd", "4.8.3928.0")]
	[XmlType(Namespace = "https://schemes.example/e-Podpis/Schemes")]
	public enum PDFFontSubtype
	{
		Type1,

		TrueType,

		OpenType
	}

	/// <remarks/>
	[Serializable]
	[GeneratedCode("xsd", "4.8.3928.0")]
	[XmlType(Namespace = "https://schemes.example/e-Podpis/Schemes")]
	public enum PDFImageType
	{
		JPEG2000,

		JPEG,

		Mask,

		MaskInverted,

		Custom
	}

	/// <remarks/>
	[Serializable]
	[GeneratedCode("xsd", "4.8.3928.0")]
	[XmlType(Namespace = "https://schemes.example/e-Podpis/Schemes")]
	public enum PDFWidgetBackgroudStyle
	{
		Default,

		NoBackground,

		Custom
	}

	/// <remarks/>
	[Serializable]
	[GeneratedCode("xsd", "4.8.3928.0")]
	[XmlType(Namespace = "https://schemes.example/e-Podpis/Schemes")]
	public enum XAdESSignatureFormat
	{
		Enveloped,

		Enveloping
	}
}
