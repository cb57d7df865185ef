using System.Diagnostics;
using System.IO;
using System.Text;
using SBOfficeCommon;
using SBOfficePackage;
using SBOfficeSecurity;
using SBXMLCore;
using Xunit;

namespace Security.Tests.Office
{
	public class OdfSignatureTests
	{
		const string SignaturesPath = "META-INF/documentsignatures.xml";

		static void Put(TElOpenOfficePackage P, string Path, string Text)
		{
			var S = P.GetStream(Path, false) ?? P.CreateStream(Path, 0);
			byte[] B = Encoding.UTF8.GetBytes(Text);
			S.Position = 0;
			S.Write(B, 0, B.Length);
			S.SetLength(B.Length);
		}

		static string Get(TElOpenOfficePackage P, string Path)
		{
			var S = P.GetStream(Path, true);
			var R = new StreamReader(S).ReadToEnd();
			P.CloseStream(S);
			return R;
		}

		/// What the ODF document does when it reads a signature: the Signature element of
		/// META-INF/documentsignatures.xml handed to a new handler.
		static TElOpenOfficeSignatureHandler Load(TElOpenOfficePackage P)
		{
			var Doc = new TElXMLDOMDocument();
			Doc.LoadFromStream(new MemoryStream(Encoding.UTF8.GetBytes(Get(P, SignaturesPath))));
			var H = new TElOpenOfficeSignatureHandler();
			H.LoadFromXML(SBXMLSec.__Global.FindElementByName(Doc.DocumentElement, "Signature", "http://www.w3.org/2000/09/xmldsig#"), P, SignaturesPath);
			return H;
		}

		// An ODF text document (package made here) is signed into
		// META-INF/documentsignatures.xml over its entries, xmlsec1 verifies that signature
		// against the entries, the handler verifies it back, and a changed entry fails its digest
		// (the certificate is named, not embedded: loading an embedded one refuses without a key)
		[Fact]
		public void OdfIsSignedAndVerifiedAndTamperingFails()
		{
			XmlSec.XadesTests.CertKey(out var Cert, out string Pem);
			var P = new TElOpenOfficePackage();
			P.CreateNew(new MemoryStream(), false);
			P.MimeType = "application/vnd.oasis.opendocument.text";
			Put(P, "content.xml", "<office:document-content xmlns:office=\"urn:oasis:names:tc:opendocument:xmlns:office:1.0\">Hello ODF</office:document-content>");
			Put(P, "styles.xml", "<office:document-styles xmlns:office=\"urn:oasis:names:tc:opendocument:xmlns:office:1.0\"/>");
			P.Manifest.Add("/", "application/vnd.oasis.opendocument.text");
			P.Manifest.Add("content.xml", "text/xml");
			P.Manifest.Add("styles.xml", "text/xml");

			var H = new TElOpenOfficeSignatureHandler();
			H.FPackage = P;
			H.AddDocument();
			Assert.Equal(3, H.SignedEntryCount);
			Assert.Throws<SBUtils.EElLicenseError>(() => H.Sign(Cert));
			H.SignLicensed(Cert, TSBOfficeOpenXMLEmbedCertificate.None);

			string Dir = X509.Behind.TempDir();
			Directory.CreateDirectory(Path.Combine(Dir, "META-INF"));
			foreach (var Entry in new[] { "content.xml", "styles.xml", "META-INF/manifest.xml" })
				File.WriteAllText(Path.Combine(Dir, Entry), Get(P, Entry));
			File.WriteAllText(Path.Combine(Dir, "signatures.xml"), Get(P, SignaturesPath));
			var X = Process.Start(new ProcessStartInfo("xmlsec1", "--verify --enabled-reference-uris remote --pubkey-cert-pem " + Pem + " signatures.xml")
				{ WorkingDirectory = Dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
			Assert.True(X.WaitForExit(20000), "xmlsec1 did not end");
			string Out = X.StandardOutput.ReadToEnd() + X.StandardError.ReadToEnd();
			Assert.True(X.ExitCode == 0, Out);

			var V = Load(P);
			Assert.Throws<SBUtils.EElLicenseError>(() => V.Validate(Cert));
			Assert.Equal(TSBOfficeOpenXMLSignatureValidationStatus.Valid, V.ValidateLicensed(Cert));

			Put(P, "content.xml", "<office:document-content xmlns:office=\"urn:oasis:names:tc:opendocument:xmlns:office:1.0\">Hallo ODF</office:document-content>");
			V = Load(P);
			Assert.Equal(TSBOfficeOpenXMLSignatureValidationStatus.ValidButNotParts, V.ValidateLicensed(Cert));
			Assert.Equal(TSBOpenOfficeEntryValidationStatus.InvalidDigest, V.GetSignedEntryByPath("content.xml").ValidationStatus);
			Assert.Equal(TSBOpenOfficeEntryValidationStatus.Valid, V.GetSignedEntryByPath("styles.xml").ValidationStatus);
		}
	}
}
