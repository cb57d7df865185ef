using System;
using System.CodeDom;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using PELSANIA.RALSAVEL.RD.Base;
using PELSANIA.RALSAVEL.RD.SIG.API.Classes;
using PELSANIA.RALSAVEL.RD.SIG.API.Enumerators;
using PELSANIA.RALSAVEL.RD.SIG.API.Exceptions;
using PELSANIA.RALSAVEL.RD.SIG.API.Schemes;

namespace PELSANIA.RALSAVEL.RD.SIG.API.AuthorizingData
{
	/// <summary>
	/// Klasa podstawowa podpisywania danymi autoryzującymi.
	/// </summary>
	public class SignerCore: SignerCoreBase
	{
		#region Konstruktory

		/// <summary>
		/// Konstruktor standardowy.
		/// </summary>
		/// <inheritdoc />
		public SignerCore(Parameters parameters, Stream streamToSign, Stream streamSigned, string attachmentFileName, ContentType contentType = ContentType.Nieznany) : base(parameters, streamToSign, streamSigned, attachmentFileName, contentType)
		{
			// Only XML can take appended authorising data; any other content type fails at
			// construction, before Sign can run.
			if (ContentType != ContentType.Xml)
			{
				throw new ArgumentException($"Nieprawidłowy typ zawartości do podpisania - {ContentType.Description()}!");

			}
		}

		/// <summary>
		/// Konstruktor alternatywny.
		/// </summary>
		/// <inheritdoc />
		public SignerCore(Parameters parameters, string fileNameToSign, string fileNameSigned = "", ContentType contentType = ContentType.Xml)
			: base(parameters, fileNameToSign, fileNameSigned, contentType)
		{
			if (ContentType != ContentType.Xml)
			{
				throw new ArgumentException($"Nieprawidłowy typ zawartości do podpisania - {ContentType.Description()}!");

			}
		}

		#endregion

		#region Abstrakcja

		/// <summary>
		/// Metoda dodająca dane autoryzujące do dokumentu XML.
		/// </summary>
		/// <returns>Zawsze true po zapisaniu dokumentu.</returns>
		public bool Sign(DataRecord dataRecord)
		{
			// DOC: https://docs.microsoft.com/pl-pl/dotnet/api/system.xml.xmlelement.appendchild
			// DOC: https://docs.microsoft.com/pl-pl/dotnet/standard/serialization/introducing-xml-serialization
			// DOC: https://docs.microsoft.com/pl-pl/dotnet/api/system.xml.xpath.xpathnavigator?view=net-6.0

			// Podpisywanie dokumentu XML na podstawie https://docs.microsoft.com/pl-pl/dotnet/api/system.xml.xpath.xpathnavigator.appendchild?view=net-7.0#system-xml-xpath-xpathnavigator-appendchild
			XmlDocument XmlDocument = new();
			// Whitespace is kept on load so the saved document keeps the original layout outside
			// the appended element.
			XmlDocument.PreserveWhitespace = true;
			XmlDocument.Load(streamToSign);

			// Create a navigator positioned on the document element.
			XPathNavigator Navigator = XmlDocument?.DocumentElement?.CreateNavigator() ?? throw new SignerException($"Dokument XML nie jest zgodny z oczekiwanym formatem!");

			// Create a writer positioned as a last child of the document element.
			using (XmlWriter writer = Navigator.AppendChild() ?? throw new SignerException($"Nie można dodać podpisu do dokumentu XML!"))
			{
				// Write the authorizing data node
				dataRecord.AppendSigature(writer);
				// Closing the writer commits the written nodes into the document before it is
				// saved below.
				writer.Close();
			}

			// Save the document
			XmlDocument.Save(streamSigned);

			// Clearing this name after a successful save stops the base class from treating any
			// file as one to delete.
			fileNameToDelete = "";

			return true;
		}

		#endregion
	}
}
