using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace PELSANIA.RALSAVEL.RD.SIG.API.Schemes.PZ
{
	/// <remarks/>
	[Serializable]
	[GeneratedCode("xsd", "4.8.3928.0")]
	[XmlType(Namespace = "http://crd.gov.pl/xml/schematy/osoba/2009/03/06/")]
	[XmlRoot("Plec", Namespace = "http://crd.gov.pl/xml/schematy/osoba/2009/03/06/", IsNullable = false)]
	public enum PlecTyp
	{
		/// <remarks/>
		K,

		/// <remarks/>
		M,
	}

	/// <remarks/>
	[Serializable]
	[GeneratedCode("xsd", "4.8.3928.0")]
	[XmlType(Namespace = "http://crd.gov.pl/xml/schematy/osoba/2009/03/06/")]
	[XmlRoot("RodzajDowoduTozsamosci", Namespace = "http://crd.gov.pl/xml/schematy/osoba/2009/03/06/", IsNullable = false)]
	public enum RodzajDowoduTozsamosciTyp
	{
		[XmlEnum("dowód osobisty")]
		dowódosobisty,

		/// <remarks/>
		paszport,

		[XmlEnum("prawo jazdy")]
		prawojazdy,
	}

	/// <remarks/>
	[Serializable]
	[GeneratedCode("xsd", "4.8.3928.0")]
	[XmlType(Namespace = "http://crd.gov.pl/xml/schematy/osoba/2009/03/06/")]
	[XmlRoot("StanCywilny", Namespace = "http://crd.gov.pl/xml/schematy/osoba/2009/03/06/", IsNullable = false)]
	public enum StanCywilnyTyp
	{
		[XmlEnum("kawaler/panna")]
		kawalerpanna,

		[XmlEnum("żonaty/zamężna")]
		żonatyzamężna,

		[XmlEnum("wdowiec/wdowa")]
		wdowiecwdowa,

		[XmlEnum("rozwiedziony/rozwiedziona")]
		rozwiedzionyrozwiedziona,

		[XmlEnum("wolny/wolna")]
		wolnywolna,

		[XmlEnum("separowany/separowana")]
		separowanyseparowana,
	}

	/// <remarks/>
	[Serializable]
	[GeneratedCode("xsd", "4.8.3928.0")]
	[XmlType(Namespace = "http://crd.gov.pl/xml/schematy/osoba/2009/03/06/")]
	[XmlRoot("WyksztalceniePoziom", Namespace = "http://crd.gov.pl/xml/schematy/osoba/2009/03/06/", IsNullable = false)]
	public enum WyksztalceniePoziomTyp
	{
		/// <remarks/>
		wyższe,

		/// <remarks/>
		policealne,

		/// <remarks/>
		średnie,

		[XmlEnum("zasadnicze zawodowe")]
		zasadniczezawodowe,

		/// <remarks/>
		gimnazjalne,

		/// <remarks/>
		podstawowe,

		[XmlEnum("niepełne podstawowe")]
		niepełnepodstawowe,

		[XmlEnum("nie podlega obowiązkowi szkolnemu")]
		niepodlegaobowiązkowiszkolnemu,
	}

	/// <remarks/>
	[Serializable]
	[GeneratedCode("xsd", "4.8.3928.0")]
	[XmlType(Namespace = "http://crd.gov.pl/xml/schematy/osoba/2009/03/06/")]
	public enum rodzajCzlonuTyp
	{
		/// <remarks/>
		pierwszy,

		/// <remarks/>
		drugi,

		/// <remarks/>
		trzeci,
	}
}

namespace PELSANIA.RALSAVEL.RD.SIG.API.Schemes.PZ
{
	/// <remarks/>
	[Serializable]
	[GeneratedCode("xsd", "4.8.3928.0")]
	[XmlType(Namespace = "http://crd.gov.pl/xml/schematy/adres/2009/03/06/")]
	public enum rodzajUlicyTyp
	{
		/// <remarks/>
		ulica,

		/// <remarks/>
		plac,

		/// <remarks/>
		rondo,

		/// <remarks/>
		aleja,

		/// <remarks/>
		skwer,

		/// <remarks/>
		inna,
	}
}

namespace PELSANIA.RALSAVEL.RD.SIG.API.Schemes.PZ
{
	/// <remarks/>
	[Serializable]
	[GeneratedCode("xsd", "4.8.3928.0")]
	[XmlType(Namespace = "http://crd.gov.pl/xml/schematy/adres/2009/03/06/", IncludeInSchema = false)]
	public enum ItemsChoiceType
	{
		/// <remarks/>
		Email,

		/// <remarks/>
		Faks,

		/// <remarks/>
		InnyKontakt,

		/// <remarks/>
		Telefon,

		/// <remarks/>
		URIKontakt,
	}
}
