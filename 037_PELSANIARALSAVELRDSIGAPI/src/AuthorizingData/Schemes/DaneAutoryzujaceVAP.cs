using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace PELSANIA.RALSAVEL.RD.SIG.API.AuthorizingData.Schemes
{
	// 
	// Ten kod źródłowy został automatycznie wygenerowany przez xsd, Version=4.8.3928.0.
	// 

	/// <remarks/>
	[GeneratedCode("xsd", "4.8.3928.0")]
	[Serializable]
	[DebuggerStepThrough]
	[DesignerCategory("code")]
	[XmlType(AnonymousType = true, Namespace = "http://e-deklaracje.mf.gov.pl/Repozytorium/Definicje/Podpis/")]
	[XmlRoot(Namespace = "http://e-deklaracje.mf.gov.pl/Repozytorium/Definicje/Podpis/", IsNullable = false)]
	public class DaneAutoryzujaceVAP
	{
		private string numerIdentyfikacyjnyField;

		private string podstawaObliczeniaPodatkuField;

		private string kwotaPodatkuField;

		/// <remarks/>
		public string NumerIdentyfikacyjny
		{
			get
			{
				return this.numerIdentyfikacyjnyField;
			}
			set
			{
				this.numerIdentyfikacyjnyField = value;
			}
		}

		/// <remarks/>
		[XmlElement(DataType = "integer")]
		public string PodstawaObliczeniaPodatku
		{
			get
			{
				return this.podstawaObliczeniaPodatkuField;
			}
			set
			{
				this.podstawaObliczeniaPodatkuField = value;
			}
		}

		/// <remarks/>
		[XmlElement(DataType = "integer")]
		public string KwotaPodatku
		{
			get
			{
				return this.kwotaPodatkuField;
			}
			set
			{
				this.kwotaPodatkuField = value;
			}
		}
	}
}
