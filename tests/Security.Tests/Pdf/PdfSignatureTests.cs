using System.IO;
using SBPDF;
using SBPDFSecurity;
using Xunit;

namespace Security.Tests.Pdf
{
	public class PdfSignatureTests
	{
		[Fact]
		public void SignedDocumentVerifiesWithPoppler()
		{
			string d = PdfSigning.KeyPair();
			byte[] original = PdfSamples.OnePage();
			var stream = PdfSamples.Writable(original);
			var doc = PdfSigning.Open(stream);
			var sig = doc.get_Signatures(doc.AddSignature());
			var handler = new PdfSigning.OpenSslHandler { Dir = d };
			handler.SignatureType = TSBPDFPublicKeySignatureType.pstPKCS7SHA1;
			sig.Handler = handler;
			sig.AuthorName = "Signer";
			sig.Reason = "Approved";
			doc.CloseDocument(true);
			File.WriteAllBytes(Path.Combine(d, "signed.pdf"), stream.ToArray());
			string report = PdfSigning.Run(d, "pdfsig", "signed.pdf", false);
			Assert.Contains("Signature Validation: Signature is Valid", report);
			Assert.Contains("Total document signed", report);
			Assert.Contains("Common Name: Signer", report);
			Assert.Contains("adbe.pkcs7.detached", report);
			Assert.Contains("No syntax or stream encoding errors", PdfSigning.Run(d, "qpdf", "--check signed.pdf"));
			// appended as an incremental update: the original bytes stay as they were
			Assert.Equal(original, new System.ArraySegment<byte>(stream.ToArray(), 0, original.Length));
		}
	}
}
