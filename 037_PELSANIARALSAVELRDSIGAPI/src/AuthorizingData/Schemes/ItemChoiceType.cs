#pragma warning disable 1591

namespace PELSANIA.RALSAVEL.RD.SIG.API.AuthorizingData.Schemes
{
	using System.Xml.Serialization;

	/// <remarks/>
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://e-deklaracje.mf.gov.pl/Repozytorium/Definicje/Podpis/", IncludeInSchema = false)]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
	public enum ItemChoiceType
	{
		/// <remarks/>
		NIP,

		/// <remarks/>
		PESEL
	}
}

#pragma warning restore 1591
