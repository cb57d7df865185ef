using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using PELSANIA.RALSAVEL.RD.SIG.API.Classes;
using PELSANIA.RALSAVEL.RD.SIG.API.Enumerators;
using Security.Tests.Pdf;
using Xunit;

namespace Security.Tests.SigApi
{
	/// <summary>
	/// Part 037: the signatures of an XML document are read into SignatureInfo: the signer
	/// from the certificate in KeyInfo (name and PESEL from its serial number), the signing time
	/// from the XAdES qualifying properties.
	/// </summary>
	public class SignaturesReaderTests
	{
		[Fact]
		public void XadesSignatureGivesSignerIdentifierAndTime()
		{
			string d = Path.Combine(Path.GetTempPath(), "sigapi-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(d);
			PdfSigning.Run(d, "openssl", "req -x509 -newkey rsa:2048 -nodes -keyout k.pem -out c.pem -days 30 -sha256 -subj \"/CN=Jan Kowalski/serialNumber=PNOPL-44051401359\"");
			string cert = Convert.ToBase64String(new X509Certificate2(Path.Combine(d, "c.pem")).RawData);
			string xml = "<Deklaracja xmlns=\"urn:example:tax\"><Pozycja>1</Pozycja>" +
				"<ds:Signature xmlns:ds=\"http://www.w3.org/2000/09/xmldsig#\" Id=\"S1\"><ds:SignedInfo/><ds:SignatureValue>AA==</ds:SignatureValue>" +
				"<ds:KeyInfo><ds:X509Data><ds:X509Certificate>" + cert + "</ds:X509Certificate></ds:X509Data></ds:KeyInfo>" +
				"<ds:Object><xades:QualifyingProperties xmlns:xades=\"http://uri.etsi.org/01903/v1.3.2#\" Target=\"#S1\"><xades:SignedProperties>" +
				"<xades:SignedSignatureProperties><xades:SigningTime>2026-03-01T10:15:00Z</xades:SigningTime></xades:SignedSignatureProperties>" +
				"</xades:SignedProperties></xades:QualifyingProperties></ds:Object></ds:Signature></Deklaracja>";

			using (var reader = new SignaturesReader(new MemoryStream(Encoding.UTF8.GetBytes(xml)), ContentType.Xml))
			{
				var signature = Assert.Single(reader.Signatures);
				Assert.Equal("Jan Kowalski", signature.Subject);
				Assert.Equal(SignType.PodpisKwalifikowany, signature.Type);
				Assert.Equal(SubjectIdType.PESEL, signature.SubjectId.Type);
				Assert.Equal("44051401359", signature.SubjectId.Id);
				Assert.Equal(new DateTime(2026, 3, 1, 10, 15, 0, DateTimeKind.Utc), signature.SigningTime.Value.ToUniversalTime());
				Assert.Single(signature.Certificates);
			}
			// a signer named by X509SubjectName alone: its serial number is read as the certificate's is
			string named = xml.Replace("<ds:X509Certificate>" + cert + "</ds:X509Certificate>", "<ds:X509SubjectName>CN=Jan Kowalski,SERIALNUMBER=PNOPL-44051401359</ds:X509SubjectName>");
			using (var reader = new SignaturesReader(new MemoryStream(Encoding.UTF8.GetBytes(named)), ContentType.Xml))
			{
				var signature = Assert.Single(reader.Signatures);
				Assert.Equal("Jan Kowalski", signature.Subject);
				Assert.Equal(SubjectIdType.PESEL, signature.SubjectId.Type);
				Assert.Equal("PL:44051401359", signature.IdFull);
			}
			// a plain XML signature, with no Object elements
			string plain = xml.Substring(0, xml.IndexOf("<ds:Object>")) + "</ds:Signature></Deklaracja>";
			using (var reader = new SignaturesReader(new MemoryStream(Encoding.UTF8.GetBytes(plain)), ContentType.Xml))
				Assert.Equal("Jan Kowalski", Assert.Single(reader.Signatures).Subject);
			Assert.Empty(new SignaturesReader(new MemoryStream(Encoding.UTF8.GetBytes("<a><b/></a>")), ContentType.Xml).Signatures);
		}
	}
}
