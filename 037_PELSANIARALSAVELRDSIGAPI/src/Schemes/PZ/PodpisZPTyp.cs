using System;
using System.Xml.Serialization;

namespace PELSANIA.RALSAVEL.RD.SIG.API.Schemes.PZ
{
	// The trusted-profile signature (PodpisZP) element that a signer role carries, with the
	// person's data read from it.

	/// <remarks/>
	[Serializable]
	[XmlType(Namespace = "http://crd.gov.pl/xml/schematy/ppzp/")]
	[XmlRoot("PodpisZP", Namespace = "http://crd.gov.pl/xml/schematy/ppzp/", IsNullable = false)]
	public class PodpisZPTyp
	{
		public DaneZPTyp DaneZP { get; set; }
	}

	/// <remarks/>
	[Serializable]
	[XmlType(Namespace = "http://crd.gov.pl/xml/schematy/ppzp/")]
	public class DaneZPTyp
	{
		public DaneZPOsobyFizycznejTyp DaneZPOsobyFizycznej { get; set; }
	}

	/// <remarks/>
	[Serializable]
	[XmlType(Namespace = "http://crd.gov.pl/xml/schematy/ppzp/")]
	public class DaneZPOsobyFizycznejTyp
	{
		[XmlElement(Namespace = "http://crd.gov.pl/xml/schematy/osoba/2009/03/06/")]
		public string Imie { get; set; }

		[XmlElement(Namespace = "http://crd.gov.pl/xml/schematy/osoba/2009/03/06/")]
		public NazwiskoTyp Nazwisko { get; set; }

		[XmlElement("NumerPESEL", Namespace = "http://crd.gov.pl/xml/schematy/osoba/2009/03/06/")]
		public string PESEL { get; set; }
	}

	/// <remarks/>
	[Serializable]
	[XmlType(Namespace = "http://crd.gov.pl/xml/schematy/osoba/2009/03/06/")]
	public class NazwiskoTyp
	{
		[XmlAttribute]
		public rodzajCzlonuTyp rodzajCzlonu { get; set; }

		[XmlText]
		public string Value { get; set; }
	}
}
