using System;
using System.Diagnostics;
using System.IO;
using SBPDF;
using SBPDFCore;
using SBPDFSecurity;

namespace Security.Tests.Pdf
{
	/// <summary>
	/// Helpers for the signing tests: a key pair and certificate from openssl, a document opened
	/// and closed behind the licence checks of Open and Close, the public-key handler's own
	/// signing from behind SignHash's check, and one whose signature value is a detached CMS that
	/// openssl makes over the byte ranges the document hands it (for the tests of parts that sign
	/// with their own keys).
	/// </summary>
	static class PdfSigning
	{
		public static string Run(string Dir, string File, string Args, bool Check = true)
		{
			var p = Process.Start(new ProcessStartInfo(File, Args) { WorkingDirectory = Dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
			var output = p.StandardOutput.ReadToEndAsync();
			var error = p.StandardError.ReadToEndAsync();
			if (!p.WaitForExit(30000))
			{
				p.Kill();
				throw new TimeoutException(File + " " + Args);
			}
			p.WaitForExit();
			string text = output.Result + error.Result;
			if (Check && p.ExitCode != 0)
				throw new InvalidOperationException(File + " " + Args + ": " + text);
			return text;
		}

		public static string KeyPair()
		{
			string d = Path.Combine(Path.GetTempPath(), "pdf-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(d);
			Run(d, "openssl", "req -x509 -newkey rsa:2048 -nodes -keyout k.pem -out c.pem -days 30 -subj /CN=Signer/O=Example -sha256");
			return d;
		}

		public static TElPDFDocument Open(Stream S)
		{
			SBPDFSecurity.__Global.Initialize();
			var doc = new TElPDFDocument();
			doc.OpenDocument(S);
			return doc;
		}

		/// <summary>OnePage signed once (invisible, approval) in Dir; the signed bytes.</summary>
		public static byte[] SignOnce(string Dir, byte[] Original)
		{
			var stream = PdfSamples.Writable(Original);
			var doc = Open(stream);
			var sig = doc.get_Signatures(doc.AddSignature());
			sig.Handler = new OwnHandler();
			sig.AuthorName = "Signer";
			doc.CloseDocument(true);
			return stream.ToArray();
		}

		/// <summary>The text of the first page's content stream.</summary>
		public static string PageText(TElPDFDocument Doc)
		{
			var root = (Doc.FPDFFile.Trailer.GetItemByName("Root") as TElPDFRef).Obj.Obj as TElPDFDictionary;
			var pages = SBPDFCore.__Global.GetDictionaryObjectFromDictionary(root, "Pages", true);
			var page = (SBPDFCore.__Global.GetArrayObjectFromDictionary(pages, "Kids", true)[0] as TElPDFRef).Obj.Obj as TElPDFDictionary;
			var content = (page.GetItemByName("Contents") as TElPDFRef).Obj.Obj as TElPDFStream;
			return System.Text.Encoding.GetEncoding(28591).GetString(content.DecompressedStream);
		}

		/// <summary>
		/// The public-key handler as the document calls it, from behind SignHash's licence check:
		/// a detached PKCS#7 over SHA-256 by the test PKI's signer.
		/// </summary>
		public class OwnHandler : TElPDFPublicKeySecurityHandler
		{
			public OwnHandler()
			{
				SignatureType = TSBPDFPublicKeySignatureType.pstPKCS7SHA1;
				HashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA256;
				CertStorage = X509.Messages.CmsTests.Storage(X509.Messages.Pki.Cert("signer"));
			}

			protected internal override byte[] SignHash(byte[] Hash, int StartIndex, int Count)
			{
				return SignHashChecked(Hash, StartIndex, Count);
			}
		}

		public class OpenSslHandler : TElPDFPublicKeySecurityHandler
		{
			public string Dir;
			public byte[] Signed;

			protected internal override void InitializeSigning(TElPDFFile F)
			{
				base.InitializeSigning(F);
				FCalcHash = false;
			}

			protected internal override int GetEstimatedSignatureSize(bool AsyncMode)
			{
				return 4096;
			}

			protected internal override byte[] SignHash(byte[] Hash, int StartIndex, int Count)
			{
				Signed = FHashInput;
				File.WriteAllBytes(Path.Combine(Dir, "ranges.bin"), FHashInput);
				Run(Dir, "openssl", "cms -sign -binary -in ranges.bin -signer c.pem -inkey k.pem -md sha256 -outform DER -out sig.der");
				return File.ReadAllBytes(Path.Combine(Dir, "sig.der"));
			}
		}
	}
}
