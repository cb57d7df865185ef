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
			byte[] signed = PdfSigning.SignOnce(d, original);
			File.WriteAllBytes(Path.Combine(d, "signed.pdf"), signed);
			string report = PdfSigning.Run(d, "pdfsig", "signed.pdf", false);
			Assert.Contains("Signature Validation: Signature is Valid", report);
			Assert.Contains("Total document signed", report);
			Assert.Contains("Common Name: Signer", report);
			Assert.Contains("adbe.pkcs7.detached", report);
			Assert.Contains("No syntax or stream encoding errors", PdfSigning.Run(d, "qpdf", "--check signed.pdf"));
			// appended as an incremental update: the original bytes stay as they were
			Assert.Equal(original, new System.ArraySegment<byte>(signed, 0, original.Length));
		}
	

		[Fact]
		public void OpenedDocumentListsPagesAttachmentsAndEncryption()
		{
			string d = PdfSigning.KeyPair();
			File.WriteAllBytes(Path.Combine(d, "a.txt"), System.Text.Encoding.ASCII.GetBytes("attached text"));
			File.WriteAllBytes(Path.Combine(d, "in.pdf"), PdfSamples.OnePage());
			PdfSigning.Run(d, "qpdf", "in.pdf --add-attachment a.txt --description=notes -- att.pdf");
			var doc = PdfSigning.Open(new MemoryStream(File.ReadAllBytes(Path.Combine(d, "att.pdf"))));
			Assert.Equal(0, doc.SignatureCount);
			Assert.Equal(1, doc.PageInfoCount);
			Assert.False(doc.Encrypted);
			Assert.Equal(1, doc.AttachedFileCount);
			Assert.Equal("a.txt", doc.get_AttachedFiles(0).ObjectName);
			PdfSigning.Run(d, "qpdf", "--encrypt user owner 128 --use-aes=y -- in.pdf enc.pdf");
			doc = PdfSigning.Open(new MemoryStream(File.ReadAllBytes(Path.Combine(d, "enc.pdf"))));
			Assert.True(doc.Encrypted);
			Assert.IsType<TElPDFPasswordSecurityHandler>(doc.EncryptionHandler);
		}
	}
}
