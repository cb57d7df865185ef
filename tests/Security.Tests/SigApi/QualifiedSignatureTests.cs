using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using PELSANIA.RALSAVEL.RD.SIG.API.Enumerators;
using PELSANIA.RALSAVEL.RD.SIG.API.Exceptions;
using PELSANIA.RALSAVEL.RD.SIG.API.Schemes;
using Security.Tests.X509;
using Xunit;

namespace Security.Tests.SigApi
{
	/// <summary>
	/// Part 037: XAdES signing of an XML document and PAdES signing of a PDF with a .NET
	/// certificate and its key. The certificate's loading, the XML signer and the PDF document and
	/// handler sit behind the library's licence checks, which no key passes here: the signer runs
	/// up to them and reports the refusal as a SigningException.
	/// </summary>
	public class QualifiedSignatureTests
	{
		[Fact]
		public void XmlSigningRunsUpToTheLicenceCheck()
		{
			string d = Behind.TempDir();
			Behind.OpenSsl(d, "req -x509 -newkey rsa:2048 -nodes -keyout k.pem -out c.pem -days 30 -subj /CN=Jan -sha256");
			Behind.OpenSsl(d, "pkcs12 -export -in c.pem -inkey k.pem -out c.pfx -passout pass: -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1");
			var cert = new X509Certificate2(Path.Combine(d, "c.pfx"), "", X509KeyStorageFlags.Exportable);
			var input = new MemoryStream(System.Text.Encoding.UTF8.GetBytes("<Dokument><Pozycja>1</Pozycja></Dokument>"));
			var output = new MemoryStream();
			var parameters = new Parameters();
			parameters.XAdES.Signature = new XAdESSignature { Format = XAdESSignatureFormat.Enveloped };
			using (var signer = new PELSANIA.RALSAVEL.RD.SIG.API.QualifiedSignature.SignerCore(parameters, input, output, "a.xml"))
			{
				Assert.Equal(ContentType.Xml, signer.ContentType);
				var e = Assert.Throws<SigningException>(() => signer.Sign(cert));
				Assert.True(e.InnerException.ToString().IndexOf("licen", StringComparison.OrdinalIgnoreCase) >= 0, e.InnerException.ToString());
			}
			Assert.Equal(0, output.Length);
		}

		[Fact]
		public void WidgetMaskRowsStartOnAByte()
		{
			using (var bitmap = new System.Drawing.Bitmap(10, 2))
			{
				// the first pixel of the second row is the transparent one
				bitmap.SetPixel(0, 1, System.Drawing.Color.White);
				var mask = PELSANIA.RALSAVEL.RD.SIG.API.Classes.PDFWidgetBuilder.CreateImageMask(bitmap, false, System.Drawing.Color.White);
				Assert.Equal(new byte[] { 0, 0, 0x80, 0 }, mask.Data);
			}
		}

		// A bitmap and a filled frame become packed RGB samples of 8 bits a component
		[Fact]
		public void WidgetImageSamplesAreEightBitsAComponent()
		{
			using (var bitmap = new System.Drawing.Bitmap(3, 2))
			{
				var image = new SBPDF.TElPDFImage();
				var frame = new SBPDF.TElPDFImage { Width = 3, Height = 2 };
				PELSANIA.RALSAVEL.RD.SIG.API.Extensions.SecureBlackBoxExtension.Assign(image, bitmap);
				PELSANIA.RALSAVEL.RD.SIG.API.Extensions.SecureBlackBoxExtension.Fill(frame, System.Drawing.Color.Black, System.Drawing.Color.White);
				Assert.Equal(3 * 2 * 3 * image.BitsPerComponent, image.Data.Length * 8);
				Assert.Equal(3 * 2 * 3 * frame.BitsPerComponent, frame.Data.Length * 8);
			}
		}

		// Signing past the licence checks: the enveloped XAdES-BES signature that SignerCore makes
		// is accepted by xmlsec1 and read back by 037's reader (signer, signing time); a changed
		// document fails. The PAdES signature of a PDF, with its widget, is verified by pdfsig
		[Fact]
		public void XmlAndPdfAreSignedPastTheLicenceChecks()
		{
			string d = Behind.TempDir(), pem = Path.Combine(d, "c.pem");
			Behind.OpenSsl(d, "req -x509 -newkey rsa:2048 -nodes -keyout k.pem -out c.pem -days 30 -sha256 -subj \"/CN=Jan Kowalski/serialNumber=PNOPL-44051401359\"");
			Behind.OpenSsl(d, "rsa -in k.pem -traditional -outform DER -out k.der");
			var cert = new X509Certificate2(pem);
			var loaded = Behind.LoadCert(cert.RawData);
			Behind.ImportKey(loaded, File.ReadAllBytes(Path.Combine(d, "k.der")));
			var output = new MemoryStream();
			var parameters = new Parameters();
			parameters.XAdES.Signature = new XAdESSignature { Format = XAdESSignatureFormat.Enveloped };
			var before = DateTime.UtcNow.AddSeconds(-1);
			using (var signer = new PELSANIA.RALSAVEL.RD.SIG.API.QualifiedSignature.SignerCore(parameters, new MemoryStream(System.Text.Encoding.UTF8.GetBytes("<Dokument><Pozycja>1</Pozycja></Dokument>")), output, "a.xml"))
				Assert.True(signer.SignChecked(cert, loaded));
			string signed = System.Text.Encoding.UTF8.GetString(output.ToArray());
			string id = "--id-attr:Id http://uri.etsi.org/01903/v1.3.2#:SignedProperties";
			Assert.Equal("OK", Security.Tests.XmlSec.XmlSignatureTests.XmlSec1Verify(signed, pem, "--pubkey-cert-pem", id));
			Assert.NotEqual("OK", Security.Tests.XmlSec.XmlSignatureTests.XmlSec1Verify(signed.Replace("<Pozycja>1<", "<Pozycja>2<"), pem, "--pubkey-cert-pem", id));
			using (var reader = new PELSANIA.RALSAVEL.RD.SIG.API.Classes.SignaturesReader(new MemoryStream(output.ToArray()), ContentType.Xml))
			{
				var signature = Assert.Single(reader.Signatures);
				Assert.Equal("Jan Kowalski", signature.Subject);
				Assert.InRange(signature.SigningTime.Value.ToUniversalTime(), before, DateTime.UtcNow.AddSeconds(1));
			}

			// the PDF: 037's settings and visible widget, signed through the public-key handler's
			// SignHashChecked; pdfsig verifies it and 037's reader lists the signer
			output = new MemoryStream();
			parameters.PAdES.Signature = new PDFSignature { Reason = "Akceptacja", Location = "Warszawa", Page = -1 };
			parameters.PAdES.Widget = new PDFWidget { Header = "Podpis", OffsetX = 20, OffsetY = 20, Width = 160, Height = 60 };
			using (var signer = new PELSANIA.RALSAVEL.RD.SIG.API.QualifiedSignature.SignerCore(parameters, new MemoryStream(Security.Tests.Pdf.PdfSamples.OnePage()), output, "a.pdf"))
				Assert.True(signer.SignChecked(cert, loaded));
			File.WriteAllBytes(Path.Combine(d, "signed.pdf"), output.ToArray());
			string report = Security.Tests.Pdf.PdfSigning.Run(d, "pdfsig", "signed.pdf", false);
			Assert.Contains("Signature Validation: Signature is Valid", report);
			Assert.Contains("Signer Certificate Common Name: Jan Kowalski", report);
			Assert.Contains("Total document signed", report);
			// the widget's appearance draws 037's captions (stored uncompressed by its default)
			Assert.Contains("(Algorytm:)Tj", System.Text.Encoding.GetEncoding(28591).GetString(output.ToArray()));
			using (var reader = new PELSANIA.RALSAVEL.RD.SIG.API.Classes.SignaturesReader(new MemoryStream(output.ToArray()), ContentType.Pdf, true))
			{
				var signature = Assert.Single(reader.Signatures);
				Assert.Equal("Jan Kowalski", signature.Subject);
				Assert.InRange(signature.SigningTime.Value.ToUniversalTime(), before, DateTime.UtcNow.AddSeconds(1));
			}

			// CMS branch: the PDF re-signed as ETSI.CAdES.detached by openssl with another
			// certificate; the reader takes signer and certificate from the PAdES handler's CMS
			var latin = System.Text.Encoding.GetEncoding(28591);
			string text = latin.GetString(output.ToArray()).Replace("/SubFilter /adbe.pkcs7.detached", "/SubFilter /ETSI.CAdES.detached");
			text = System.Text.RegularExpressions.Regex.Replace(text, @"/Filter\s*/MivaZo\.SecureBlackbox\b", m => "/Filter /Adobe.PPKLite".PadRight(m.Length));
			Security.Tests.Pdf.PAdESTests.Contents(latin.GetBytes(text), out byte[] range);
			File.WriteAllBytes(Path.Combine(d, "range.bin"), range);
			Behind.OpenSsl(d, "req -x509 -newkey rsa:2048 -nodes -keyout k2.pem -out c2.pem -days 30 -sha256 -subj \"/CN=Anna Nowak/serialNumber=PNOPL-02070803628\"");
			Behind.OpenSsl(d, "cms -sign -binary -outform DER -in range.bin -signer c2.pem -inkey k2.pem -out cms.der");
			string hex = BitConverter.ToString(File.ReadAllBytes(Path.Combine(d, "cms.der"))).Replace("-", "");
			int from = text.IndexOf('<', text.LastIndexOf("/Contents", StringComparison.Ordinal)) + 1, to = text.IndexOf('>', from);
			text = text.Substring(0, from) + hex.PadRight(to - from, '0') + text.Substring(to);
			using (var reader = new PELSANIA.RALSAVEL.RD.SIG.API.Classes.SignaturesReader(new MemoryStream(latin.GetBytes(text)), ContentType.Pdf, true))
			{
				var signature = Assert.Single(reader.Signatures);
				Assert.Equal("Anna Nowak", signature.Subject);
				Assert.Equal("02070803628", signature.SubjectId.Id);
				Assert.InRange(signature.SigningTime.Value.ToUniversalTime(), before, DateTime.UtcNow.AddSeconds(1));
				Assert.Equal(new X509Certificate2(Path.Combine(d, "c2.pem")), Assert.Single(signature.Certificates));
			}
		}
	}
}
