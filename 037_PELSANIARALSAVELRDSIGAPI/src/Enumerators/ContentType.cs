using System.ComponentModel;
using PELSANIA.RALSAVEL.RD.SIG.API.Attributes;

namespace PELSANIA.RALSAVEL.RD.SIG.API.Enumerators
{
	/// <summary>
	/// Typ zawartości podpisanej wiadomości.
	/// </summary>
	public enum ContentType
	{
		/// <summary>
		/// Nieznany typ zawartości.
		/// </summary>
		[Description("Nieznany typ zawartości")]
		Nieznany = 0,

		/// <summary>
		/// Dokument XML.
		/// </summary>
		[AssignedFileExtension(".xsd")]
		[AssignedFileExtension(".pptx")]
		[Description("Dokument XML")]
		[AssignedFileExtension(".XAdES")]
		[AssignedFileExtension(".xsl")]
		[AssignedFileExtension(".docx")]
		[AssignedFileExtension(".xml")]
		[AssignedFileExtension(".xslt")]
		[AssignedFileExtension(".xlsx")]
		Xml = 1,

		/// <summary>
		/// Dokument PDF.
		/// </summary>
		[Description("Dokument PDF")]
		[AssignedFileExtension(".PAdES")]
		[AssignedFileExtension(".pdf")]
		Pdf = 2
	}
}
