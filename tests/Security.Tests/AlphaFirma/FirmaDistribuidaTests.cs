using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using Alpha.FirmaDistribuida;
using SBPDF;
using SBPDFSecurity;
using Security.Tests.Pdf;
using Xunit;

namespace Security.Tests.AlphaFirma
{
	/// <summary>
	/// Part 001: its widget settings on a signature made past the document's licence checks
	/// (the PDF tests' helpers open, sign with openssl and close), the entries refusing without
	/// a key, and the 1-bpp bitmap helper reading from its folder setting.
	/// </summary>
	public class FirmaDistribuidaTests
	{
		static byte[] Jpeg(int Width, int Height)
		{
			using (var bmp = new Bitmap(Width, Height))
			using (var g = Graphics.FromImage(bmp))
			using (var ms = new MemoryStream())
			{
				g.Clear(Color.DarkBlue);
				bmp.Save(ms, ImageFormat.Jpeg);
				return ms.ToArray();
			}
		}

		[Fact]
		public void VisibleWidgetSignatureVerifies()
		{
			string d = PdfSigning.KeyPair();
			var stream = PdfSamples.Writable(PdfSamples.OnePage());
			var doc = PdfSigning.Open(stream);
			var sig = doc.get_Signatures(doc.AddSignature());
			var handler = new PdfSigning.OpenSslHandler { Dir = d };
			handler.SignatureType = TSBPDFPublicKeySignatureType.pstPKCS7SHA1;
			sig.Handler = handler;
			var widget = new Widget { Visible = true, X = 40, Y = 40, Width = 200, Height = 80, Page = 0, BackgroundImage = Jpeg(20, 8), Header = "Firma", Reason = new Reason("Motivo:", "Aprobado", 5, 10, 8) };
			widget.addTextData(new TextData("Firmante:", "Se\u00f1or Prueba", 5, 30, 8));
			typeof(Certificados).GetMethod("configurarFormatoFirma", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { sig, widget });
			doc.CloseDocument(true);
			File.WriteAllBytes(Path.Combine(d, "signed.pdf"), stream.ToArray());

			string report = PdfSigning.Run(d, "pdfsig", "signed.pdf", false);
			Assert.Contains("Signature Validation: Signature is Valid", report);
			Assert.Contains("Total document signed", report);
			Assert.Contains("No syntax or stream encoding errors", PdfSigning.Run(d, "qpdf", "--check signed.pdf"));
			PdfSigning.Run(d, "qpdf", "--qdf --object-streams=disable signed.pdf plain.pdf");
			string text = System.Text.Encoding.GetEncoding(28591).GetString(File.ReadAllBytes(Path.Combine(d, "plain.pdf")));
			Assert.Contains("/Subtype /Widget", text);
			// header, texts and reason are drawn in the appearance, converted to Windows-1252
			Assert.Contains("(Firma)Tj", text);
			Assert.Contains("(Firmante: Se\u00f1or Prueba)Tj", text);
			Assert.Contains("(Motivo: Aprobado)Tj", text);
		}

		/// <summary>
		/// signInitiateAsyncOperation's steps past the document's checks (Open, and the Close that
		/// InitiateAsyncOperation runs): its handler settings and widget, then the async state.
		/// </summary>
		[Fact]
		public void InitiatedSigningGivesAStateForTheServer()
		{
			var stream = PdfSamples.Writable(PdfSamples.OnePage());
			var doc = PdfSigning.Open(stream);
			var handler = new TElPDFPublicKeySecurityHandler { SignatureType = TSBPDFPublicKeySignatureType.pstPKCS7SHA1, HashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA256, CustomName = "Adobe.PPKMS" };
			TElPDFSignature sig = doc.Signatures[doc.AddSignature()];
			sig.SignatureType = 1;
			sig.Handler = handler;
			var widget = new Widget { Visible = true, X = 40, Y = 40, Width = 200, Height = 80, Header = "Firma", Reason = new Reason("Motivo:", "Aprobado", 5, 10, 8) };
			typeof(DistributeSign).GetMethod("configurarFormatoFirma", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { sig, widget });
			doc.FAsyncMode = true;
			doc.FAsyncSignMethod = SBDC.TSBDCAsyncSignMethod.asmPKCS1;
			doc.FAsyncUserData = new byte[0];
			doc.CloseDocument(true);
			SBDC.TElDCAsyncState state = doc.FAsyncState;

			var xml = new MemoryStream();
			state.SaveToStream(xml, SBDCXMLEnc.__Global.DCXMLEncoding());
			var back = new SBDC.TElDCAsyncState();
			back.LoadFromStream(new MemoryStream(xml.ToArray()), SBDCXMLEnc.__Global.DCXMLEncoding());
			// a PKCS#1 signing request that the DC server answers
			Assert.True(back.SubtypePresent("pkcs1sig"));
			// the pre-signed document keeps its place for the signature and draws the widget
			string pdf = System.Text.Encoding.GetEncoding(28591).GetString(stream.ToArray());
			Assert.Contains("/ByteRange", pdf);
			Assert.Contains("/Subtype /Widget", pdf.Replace("/Subtype/Widget", "/Subtype /Widget"));
		}

		/// <summary>
		/// Sign from its start, the library's entries called past their checks. pdfsig lists the
		/// signature but can't check adbe.x509.rsa_sha1: its Contents (a DER OCTET STRING holding the
		/// PKCS#1 signature over the SHA-256 of the signed ranges) is checked with BouncyCastle.
		/// </summary>
		[Fact]
		public void SignPastTheLicenceChecksWritesASignedCopy()
		{
			string d = PdfSigning.KeyPair();
			PdfSigning.Run(d, "openssl", "rsa -in k.pem -traditional -outform DER -out k.der");
			var cert = X509.Behind.LoadCert(new System.Security.Cryptography.X509Certificates.X509Certificate2(Path.Combine(d, "c.pem")).RawData);
			X509.Behind.ImportKey(cert, File.ReadAllBytes(Path.Combine(d, "k.der")));
			File.WriteAllBytes(Path.Combine(d, "in.pdf"), PdfSamples.OnePage());
			var widget = new Widget { Visible = true, X = 40, Y = 40, Width = 200, Height = 80, Reason = new Reason("Motivo:", "Aprobado", 5, 10, 8) };
			Assert.True(Certificados.signChecked(cert, Path.Combine(d, "in.pdf"), Path.Combine(d, "out.pdf"), widget));
			Assert.Contains("Signature Field Name: Signature1", PdfSigning.Run(d, "pdfsig", "out.pdf", false));
			byte[] pdf = File.ReadAllBytes(Path.Combine(d, "out.pdf"));
			var range = System.Text.RegularExpressions.Regex.Match(System.Text.Encoding.ASCII.GetString(pdf), @"/ByteRange\s*\[\s*0\s+(\d+)\s+(\d+)").Groups;
			int end = int.Parse(range[1].Value), start = int.Parse(range[2].Value);
			var value = (Org.BouncyCastle.Asn1.Asn1OctetString)new Org.BouncyCastle.Asn1.Asn1InputStream(Org.BouncyCastle.Utilities.Encoders.Hex.Decode(System.Text.Encoding.ASCII.GetString(pdf, end + 1, start - end - 2))).ReadObject();
			var verifier = Org.BouncyCastle.Security.SignerUtilities.GetSigner("SHA256withRSA");
			verifier.Init(false, new Org.BouncyCastle.X509.X509CertificateParser().ReadCertificate(File.ReadAllBytes(Path.Combine(d, "c.pem"))).GetPublicKey());
			verifier.BlockUpdate(pdf, 0, end);
			verifier.BlockUpdate(pdf, start, pdf.Length - start);
			Assert.True(verifier.VerifySignature(value.GetOctets()));
			// the certificate without its key: the signing at close fails, so no copy comes out
			var bare = X509.Behind.LoadCert(new System.Security.Cryptography.X509Certificates.X509Certificate2(Path.Combine(d, "c.pem")).RawData);
			Assert.Equal("Error al firmar el pdf.", Assert.Throws<Exception>(() => Certificados.signChecked(bare, Path.Combine(d, "in.pdf"), Path.Combine(d, "bare.pdf"), widget)).Message);
			Assert.False(File.Exists(Path.Combine(d, "bare.pdf")));
		}

		[Fact]
		public void EntriesRefuseWithoutALicenceKey()
		{
			string d = PdfSigning.KeyPair();
			string pdf = Path.Combine(d, "in.pdf");
			File.WriteAllBytes(pdf, PdfSamples.OnePage());
			var widget = new Widget { Reason = new Reason() };
			Assert.Equal("Error al firmar el pdf.", Assert.Throws<Exception>(() => Certificados.sign(new SBX509.TElX509Certificate(), pdf, Path.Combine(d, "out.pdf"), widget)).Message);
			Assert.False(File.Exists(Path.Combine(d, "out.pdf")));
			Assert.Throws<SBUtils.EElLicenseError>(() => DistributeSign.signInitiateAsyncOperation(new MemoryStream(PdfSamples.OnePage()), widget));
			Assert.Throws<SBUtils.EElLicenseError>(() => Certificados.signServerAsyncOperation(new SBX509.TElX509Certificate(), "<SecureBlackboxAsyncState/>"));
			PdfSigning.Run(d, "openssl", "x509 -in c.pem -outform DER -out c.der");
			// the format is told by loading the file, which the check refuses
			Assert.Equal("Unknown certificate file format", Assert.Throws<Exception>(() => Certificados.loadCertificado(Path.Combine(d, "c.der"), "")).Message);
		}

		[Fact]
		public void BitmapTo1BppReadsFromTheFolderSetting()
		{
			string d = PdfSigning.KeyPair();
			using (var bmp = new Bitmap(12, 2))
			{
				for (int x = 0; x < 12; x++)
					for (int y = 0; y < 2; y++)
						bmp.SetPixel(x, y, x % 3 == 0 ? Color.White : Color.Black);
				bmp.Save(Path.Combine(d, "firma1.bmp"), ImageFormat.Bmp);
			}
			Certificados.CarpetaFirma = d;
			// the last row, one bit a pixel, bright pixels set
			Assert.Equal(new byte[] { 0x92, 0x40 }, Certificados.BitmapTo1Bpp());
			using (var written = new Bitmap(Path.Combine(d, "0.bmp")))
				Assert.Equal(PixelFormat.Format1bppIndexed, written.PixelFormat);
		}
	}
}
