using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Xml;
using OblaTec.PDF.SBB;
using OblaTec.PDF.SBB.PdfA;
using OblaTec.Signer.OblaTecService;
using Org.BouncyCastle.Crypto;
using SBPDF;
using SBPDFSecurity;
using Security.Tests.Pdf;
using OblaTecService;
using Xunit;

namespace Security.Tests.OblaTecPdf
{
	/// <summary>
	/// Part 040 (PDF documents, merger, encrypter, signer) on the library's PDF engine. Every entry
	/// opens its document through TElPDFDocument.Open, whose licence check refuses; the other tests
	/// begin behind it: a PdfDocument is opened and saved the way its constructor and Save do once
	/// the check has passed (OpenDocument / CloseDocument).
	/// </summary>
	public class OblaTecPdfTests : IDisposable
	{
		readonly System.Collections.Generic.List<PdfDocument> FOpened = new System.Collections.Generic.List<PdfDocument>();

		/// <summary>Closed unsaved here: PdfDocument's finalizer would close through the licence check.</summary>
		public void Dispose()
		{
			foreach (var doc in FOpened)
			{
				doc.CloseDocument(false);
				GC.SuppressFinalize(doc);
			}
		}

		PdfDocument Opened(byte[] Pdf)
		{
			var doc = (PdfDocument)FormatterServices.GetUninitializedObject(typeof(PdfDocument));
			typeof(TElPDFDocument).GetConstructor(Type.EmptyTypes).Invoke(doc, null);
			var stream = PdfSamples.Writable(Pdf);
			typeof(PdfDocument).GetField("stream", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(doc, stream);
			SBPDF.__Global.Initialize();
			FOpened.Add(doc);
			doc.OpenDocument(stream);
			return doc;
		}

		static byte[] Saved(PdfDocument Doc)
		{
			Doc.CloseDocument(true);
			return ((MemoryStream)typeof(PdfDocument).GetField("stream", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Doc)).ToArray();
		}

		/// <summary>The document as qpdf rewrites it with every stream uncompressed.</summary>
		static string Plain(string Dir, byte[] Pdf)
		{
			File.WriteAllBytes(Path.Combine(Dir, "out.pdf"), Pdf);
			PdfSigning.Run(Dir, "qpdf", "--qdf --object-streams=disable out.pdf plain.pdf");
			return File.ReadAllText(Path.Combine(Dir, "plain.pdf"), Encoding.GetEncoding(28591));
		}

		static string Xmp(string Plain)
		{
			int start = Plain.IndexOf("<?xpacket begin"), end = Plain.IndexOf("<?xpacket end=\"w\"?>");
			return Encoding.UTF8.GetString(Encoding.GetEncoding(28591).GetBytes(Plain.Substring(start, end - start + 19)));
		}

		[Fact]
		public void LicenceCheckRefusesEveryEntry()
		{
			byte[] pdf = PdfSamples.OnePage();
			Assert.Throws<SBUtils.EElLicenseError>(() => new PdfDocument(pdf));
			Assert.Throws<SBUtils.EElLicenseError>(() => new PdfMerger(pdf));
			Assert.Throws<SBUtils.EElLicenseError>(() => new PdfEncrypter(PdfEncrypter.EncryptAlgorithm.ALGORITHM_AES256).Encrypt(pdf, "user"));
		}

		[Fact]
		public void PdfA3GetsAttachmentOutputIntentAndXmp()
		{
			string d = PdfSigning.KeyPair();
			// a document whose trailer has no /Info: SetCreator makes it
			var doc = Opened(Encoding.GetEncoding(28591).GetBytes(Encoding.GetEncoding(28591).GetString(PdfSamples.OnePage()).Replace("/Info << /Producer (test) >>", "")));
			doc.SetCreator("Invoicing", true);
			doc.MakePdfA3WithAttachment(Encoding.UTF8.GetBytes("<invoice id=\"42\"/>"), "invoice.xml", "Invoice data", PdfAConformanceLevel.PDF_A_3B);
			// a second file joins the catalog's one AF array, and its name is sorted into the EmbeddedFiles tree
			doc.AddAttachedFile(new MemoryStream(Encoding.UTF8.GetBytes("a;b")), "data.csv", "Dane faktury");
			byte[] output = Saved(doc);

			string plain = Plain(d, output);
			Assert.DoesNotContain("WARNING", PdfSigning.Run(d, "qpdf", "--check out.pdf", false));
			Assert.Matches(@"/AF \[\s*\d+ 0 R\s+\d+ 0 R\s*\]", plain);
			Assert.Equal(2, plain.Split(new[] { "/AFRelationship /Alternative" }, StringSplitOptions.None).Length - 1);
			Assert.Equal("Invoicing", PdfSigning.Run(d, "pdfinfo", "out.pdf").Split('\n').Single(l => l.StartsWith("Creator:")).Substring(8).Trim());
			Assert.Contains("/S /GTS_PDFA1", plain);
			Assert.Contains("/OutputConditionIdentifier (sRGB IEC61966-2.1)", plain);
			Assert.Contains("/Alternate /DeviceRGB", plain);
			Assert.Contains("/N 3", plain);
			var xmp = new XmlDocument();
			xmp.LoadXml(Xmp(plain).Replace("<?xpacket end=\"w\"?>", "").Substring(Xmp(plain).IndexOf("?>") + 2));
			var ns = new XmlNamespaceManager(xmp.NameTable);
			ns.AddNamespace("rdf", "http://www.w3.org/1999/02/22-rdf-syntax-ns#");
			ns.AddNamespace("pdfaid", "http://www.aiim.org/pdfa/ns/id/");
			ns.AddNamespace("pdf", "http://ns.adobe.com/pdf/1.3/");
			ns.AddNamespace("xmp", "http://ns.adobe.com/xap/1.0/");
			ns.AddNamespace("dc", "http://purl.org/dc/elements/1.1/");
			Assert.Equal("3", xmp.SelectSingleNode("//pdfaid:part", ns).InnerText);
			Assert.Equal("B", xmp.SelectSingleNode("//pdfaid:conformance", ns).InnerText);
			Assert.Equal("Invoicing", xmp.SelectSingleNode("//pdf:Producer", ns).InnerText);
			Assert.Equal("Invoicing", xmp.SelectSingleNode("//xmp:CreatorTool", ns).InnerText);
			Assert.Equal("application/pdf", xmp.SelectSingleNode("//dc:format", ns).InnerText);

			var reread = PdfSigning.Open(new MemoryStream(output));
			Assert.Equal(2, reread.AttachedFileCount);
			Assert.Equal("data.csv", reread.get_AttachedFiles(0).Filename);
			Assert.Equal("<invoice id=\"42\"/>", PdfSigning.Run(d, "qpdf", "\"--show-attachment=Invoice data\" out.pdf"));
			Assert.Equal("a;b", PdfSigning.Run(d, "qpdf", "\"--show-attachment=Dane faktury\" out.pdf"));
		}

		[Fact]
		public void PdfA3WithoutInfoKeepsTheFilesOfAnIndirectAF()
		{
			string d = PdfSigning.KeyPair();
			// no /Info and no SetProducer; the catalog's /AF is an indirect array holding one file
			var doc = Opened(PdfSamples.Build("",
				"<< /Type /Catalog /Pages 2 0 R /AF 4 0 R /Names << /EmbeddedFiles << /Names [(Umowa) 5 0 R] >> >> >>",
				"<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
				"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 200 200] >>",
				"[5 0 R]",
				"<< /Type /Filespec /F (umowa.txt) /UF (umowa.txt) /Desc (Umowa) /AFRelationship /Alternative /EF << /F 6 0 R >> >>",
				"<< /Type /EmbeddedFile /Length 5 >>\nstream\numowa\nendstream"));
			doc.MakePdfA3WithAttachment(Encoding.UTF8.GetBytes("aneks"), "aneks.txt", "Aneks", PdfAConformanceLevel.PDF_A_3B);
			File.WriteAllBytes(Path.Combine(d, "out.pdf"), Saved(doc));
			Assert.DoesNotContain("WARNING", PdfSigning.Run(d, "qpdf", "--check out.pdf", false));
			Assert.Contains("/AF 4 0 R", PdfSigning.Run(d, "qpdf", "--show-object=1 out.pdf"));
			Assert.Matches(@"^\[ 5 0 R \d+ 0 R \]", PdfSigning.Run(d, "qpdf", "--show-object=4 out.pdf"));
			Assert.Equal("umowa", PdfSigning.Run(d, "qpdf", "--show-attachment=Umowa out.pdf"));
			Assert.Equal("aneks", PdfSigning.Run(d, "qpdf", "--show-attachment=Aneks out.pdf"));
		}

		[Fact]
		public void CustomXmpTemplateIsRequiredAndKeepsItsProperties()
		{
			var doc = Opened(PdfSamples.OnePage());
			Assert.Throws<InvalidOperationException>(() => doc.MakePdfA3WithAttachment(new byte[] { 1 }, "a.bin", "a", PdfAConformanceLevel.NONE, XmpTemplate.Custom));
			doc = Opened(PdfSamples.OnePage());
			doc.SetCustomXmpTemplate(Encoding.UTF8.GetBytes(
				"<x:xmpmeta xmlns:x=\"adobe:ns:meta/\"><rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\">" +
				"<rdf:Description rdf:about=\"\" xmlns:inv=\"urn:example:invoice\" inv:Kind=\"draft\"><inv:Issuer>Example</inv:Issuer></rdf:Description></rdf:RDF></x:xmpmeta>"),
				new CustomXmpProperty("urn:example:invoice", "Kind", "final"), new CustomXmpProperty("urn:example:invoice", "Number", "7"));
			doc.MakePdfA3WithAttachment(new byte[] { 1 }, "a.bin", "a", PdfAConformanceLevel.NONE, XmpTemplate.Custom);
			string xmp = Xmp(Plain(PdfSigning.KeyPair(), Saved(doc)));
			Assert.Contains("<inv:Issuer>Example</inv:Issuer>", xmp);
			Assert.Contains("<inv:Kind>final</inv:Kind>", xmp);
			Assert.Contains("<inv:Number>7</inv:Number>", xmp);
			Assert.DoesNotContain("pdfaid", xmp);
		}

		[Fact]
		public void MergedDocumentHoldsThePagesOfBoth()
		{
			string d = PdfSigning.KeyPair();
			var doc = Opened(PdfSamples.OnePage("First page"));
			// What PdfMerger.Merges does with each source once Open's licence check has passed.
			var source = PdfSigning.Open(new MemoryStream(PdfSamples.ObjectStreams()));
			for (int k = 0; k < source.PageInfoCount; k++)
				doc.AddPage(source.GetPageInfo(k), new System.Collections.Generic.Dictionary<int, int>());
			byte[] merged = Saved(doc);
			File.WriteAllBytes(Path.Combine(d, "merged.pdf"), merged);
			Assert.Equal("2", PdfSigning.Run(d, "qpdf", "--show-npages merged.pdf").Trim());
			string plain = Plain(d, merged);
			Assert.Contains("(First page) Tj", plain);
			Assert.Contains("(Hello PDF) Tj", plain);
		}

		[Fact]
		public void MergedPageWhoseAnnotationPointsBackToItIsCopied()
		{
			string d = PdfSigning.KeyPair();
			var doc = Opened(PdfSamples.OnePage("First page"));
			string content = "BT /F1 12 Tf 20 100 Td (Noted page) Tj ET";
			var source = PdfSigning.Open(new MemoryStream(PdfSamples.Build("",
				"<< /Type /Catalog /Pages 2 0 R >>",
				"<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
				"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 200 200] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> /Annots [6 0 R] >>",
				"<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream",
				"<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
				"<< /Type /Annot /Subtype /Text /Rect [10 10 30 30] /Contents (Note) /P 3 0 R >>")));
			doc.AddPage(source.GetPageInfo(0), new System.Collections.Generic.Dictionary<int, int>());
			File.WriteAllBytes(Path.Combine(d, "merged.pdf"), Saved(doc));
			Assert.Equal("2", PdfSigning.Run(d, "qpdf", "--show-npages merged.pdf").Trim());
			Assert.Contains("(Noted page) Tj", Plain(d, File.ReadAllBytes(Path.Combine(d, "merged.pdf"))));
		}

		static SigningService Service(string Dir)
		{
			var service = new SigningService();
			object key;
			using (var reader = new StreamReader(Path.Combine(Dir, "k.pem")))
				key = new Org.BouncyCastle.OpenSsl.PemReader(reader).ReadObject();
			byte[] der = new X509Certificate2(Path.Combine(Dir, "c.pem")).RawData;
			service.Keys["3/Signer One"] = Tuple.Create(der, (AsymmetricKeyParameter)key);
			service.Certificates["11"] = new Certificate { CertificateId = 11, PartitionNo = 3, CertificateLabel = "Signer One", DefaultSignatureAppearanceId = 5 };
			service.Appearances["5"] = new SignatureAppearance { FontName = "DejaVuSans", FontSize = 9, PageDisplays = new System.Collections.Generic.List<PageDisplay> {
				new PageDisplay { Page = 1, PosX = 50, PosY = 40, Width = 250, Height = 100, DisplayTextFormat = "Signed by {subject}\\r\\n{timestamp:[yyyy-MM-dd](en-US)}" } } };
			return service;
		}

		[Fact]
		public void RemoteSigningGetsCertificateAppearanceAndSignatureFromTheService()
		{
			string d = PdfSigning.KeyPair();
			using (var service = Service(d))
			{
				var signer = new PdfSigner(serviceEndpoint: service.BaseURL);
				var flags = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
				Certificate cert = signer.GetCertificate(11);
				// GetSigningCertificate loads these bytes into the engine, behind TElX509Certificate's licence check.
				Assert.Equal(new X509Certificate2(Path.Combine(d, "c.pem")).RawData, signer.GetCertificateBinary(cert.PartitionNo, cert.CertificateLabel));
				Assert.Throws<SBUtils.EElLicenseError>(() => signer.Sign(PdfSamples.OnePage(), cert, null, 0));

				// The visible widget the appearance asks for, on a signature of a document behind Open's check.
				SbbSignatureExtensions.FontLocation = "/usr/share/fonts/truetype/dejavu/";
				var doc = Opened(PdfSamples.OnePage());
				var sig = doc.get_Signatures(doc.AddSignature());
				sig.AuthorName = "Signer";
				typeof(PdfSigner).GetMethod("ApplyAppearance", flags).Invoke(null, new object[] { sig, signer.GetSignatureAppearance(cert.DefaultSignatureAppearanceId.Value) });
				Assert.False(sig.Invisible);
				Assert.Equal(200, sig.WidgetProps.Width);
				Assert.Equal(2, sig.WidgetProps.CustomText.Count);
				Assert.Equal(DateTime.UtcNow.ToString("yyyy-MM-dd"), sig.WidgetProps.CustomText[0].Text);
				Assert.Equal("Signed by Signer", sig.WidgetProps.CustomText[1].Text);
				byte[] subset = SbbSignatureExtensions.GlyphCaches.Value.Single(f => f.Key.StartsWith("DejaVuSans|")).Value;
				Assert.Contains("glyf", Encoding.ASCII.GetString(subset, 12, 16 * subset[5]));
				Assert.True(subset.Length < new FileInfo("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf").Length / 4);
				// The text is shown by Unicode value (the CID), which ToUnicode maps back to the character.
				Assert.Contains("<0053><0053><0053>", Encoding.ASCII.GetString(((TElPDFCompositeFont)sig.WidgetProps.FFontList[0]).ToUnicode));

				// What the remote-sign callback sends: the SHA-512 DigestInfo, whose RSA signature from the service verifies.
				byte[] hash = SHA512.Create().ComputeHash(Encoding.ASCII.GetBytes("byte ranges"));
				byte[] digestInfo = (byte[])typeof(PdfSigner).GetMethod("CreateDigestInfo", flags).Invoke(signer, new object[] { hash, "2.16.840.1.101.3.4.2.3" });
				byte[] signature = signer.SignHashAsync(cert.PartitionNo, cert.CertificateLabel, digestInfo).Result;
				var digest = Org.BouncyCastle.Asn1.X509.DigestInfo.GetInstance(digestInfo);
				Assert.Equal("2.16.840.1.101.3.4.2.3", digest.AlgorithmID.Algorithm.Id);
				Assert.Equal(hash, digest.GetDigest());
				// PKCS#1's DigestInfo for SHA-512, NULL parameters included (RFC 8017, 9.2).
				Assert.Equal("3051300d060960864801650304020305000440", BitConverter.ToString(digestInfo, 0, 19).Replace("-", "").ToLowerInvariant());
				var rsa = new Org.BouncyCastle.Crypto.Encodings.Pkcs1Encoding(new Org.BouncyCastle.Crypto.Engines.RsaEngine());
				rsa.Init(false, new Org.BouncyCastle.X509.X509CertificateParser().ReadCertificate(File.ReadAllBytes(Path.Combine(d, "c.pem"))).GetPublicKey());
				Assert.Equal(digestInfo, rsa.ProcessBlock(signature, 0, signature.Length));
				Assert.Throws<AggregateException>(() => signer.SignHashAsync(9, "unknown", digestInfo).Result);
			}
		}

		[Fact]
		public void CrlRetrieversFetchHttpLocationsOnly()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/ca.crl";
			probe.Stop();
			int requests = 0;
			using (var listener = new HttpListener())
			{
				listener.Prefixes.Add(url.Substring(0, url.LastIndexOf('/') + 1));
				listener.Start();
				var server = new Thread(() =>
				{
					try
					{
						while (listener.IsListening)
						{
							var c = listener.GetContext();
							Interlocked.Increment(ref requests);
							byte[] body = Encoding.ASCII.GetBytes(c.Request.Url.AbsolutePath);
							c.Response.OutputStream.Write(body, 0, body.Length);
							c.Response.Close();
						}
					}
					catch (Exception) { }
				}) { IsBackground = true };
				server.Start();
				foreach (SBCRLStorage.TElCustomCRLRetriever retriever in new SBCRLStorage.TElCustomCRLRetriever[] { SolrabexCrlRetriever.Instance, new SBHTTPCRL.TElHTTPCRLRetriever() })
				{
					Assert.True(retriever.Supports(SBX509Ext.TSBGeneralName.gnUniformResourceIdentifier, url));
					Assert.False(retriever.Supports(SBX509Ext.TSBGeneralName.gnRFC822Name, "ca@example.com"));
					// The downloaded list is handed to TElCertificateRevocationList.LoadFromBuffer, behind its licence check.
					Assert.Throws<SBUtils.EElLicenseError>(() => retriever.GetCRL(null, null, SBX509Ext.TSBGeneralName.gnUniformResourceIdentifier, url));
				}
				Assert.Equal(2, requests);
				Assert.Equal(0, ((SBCRL.TElCertificateRevocationList)SolrabexCrlRetriever.Instance.GetCRL(null, null, SBX509Ext.TSBGeneralName.gnDirectoryName, "CN=Other CA")).Count);
				Assert.Equal(2, requests);
				listener.Stop();
				server.Join(5000);
			}
		}
	}
}
