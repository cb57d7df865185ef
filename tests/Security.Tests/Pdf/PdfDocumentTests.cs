using System.Linq;
using System.IO;
using SBPDF;
using SBPDFSecurity;
using Security.Tests.X509.Messages;
using Xunit;

namespace Security.Tests.Pdf
{
	public class PdfDocumentTests
	{
		/// <summary>
		/// The handler's own PKCS#7 (SignHash after its licence check), time-stamped by the
		/// tree's TSA and carrying the tree's CRL and OCSP answer; read back by its
		/// validation (ValidateHash after its check).
		/// </summary>
		[Fact]
		public void SignedDocumentVerifiesWithPoppler()
		{
			Assert.Throws<SBUtils.EElLicenseError>(() => new TElPDFPublicKeySecurityHandler().SignHash(new byte[32], 0, 32));
			string d = PdfSigning.KeyPair();
			byte[] original = PdfSamples.OnePage();
			var stream = PdfSamples.Writable(original);
			var doc = PdfSigning.Open(stream);
			var sig = doc.get_Signatures(doc.AddSignature());
			var handler = new PdfSigning.OwnHandler();
			var crl = (SBCRL.TElCertificateRevocationList)handler.RevocationInfo[handler.RevocationInfo.AddCRL()];
			crl.Add(Pki.Cert("tsa", false).SerialNumber);
			crl.ThisUpdate = System.DateTime.UtcNow;
			crl.NextUpdate = System.DateTime.UtcNow.AddDays(7);
			byte[] der = null;
			int size = 0;
			crl.SaveSignedCRL(ref der, ref size, Pki.Cert("ca"));
			der = new byte[size];
			Assert.Equal(0, crl.SaveSignedCRL(ref der, ref size, Pki.Cert("ca")));
			handler.RevocationInfo.set_OCSPResponses(handler.RevocationInfo.AddOCSPResponse(), PAdESTests.Full(PAdESTests.OcspAboutSigner()));
			sig.Handler = handler;
			sig.AuthorName = "Signer";
			SBTSPServer.TElFileTSPServer tsa = TspTests.Authority();
			using (var host = new LoopbackHttp(r => TspTests.Answer(tsa, r), "application/timestamp-reply"))
			{
				handler.TSPClient = new CmsTests.LoopbackTSPClient { Host = host, HashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA256 };
				doc.CloseDocument(true);
			}
			byte[] signed = stream.ToArray();
			File.WriteAllBytes(Path.Combine(d, "signed.pdf"), signed);
			string report = PdfSigning.Run(d, "pdfsig", "signed.pdf", false);
			Assert.Contains("Signature Validation: Signature is Valid", report);
			Assert.Contains("Total document signed", report);
			Assert.Contains("Common Name: Messages-signer", report);
			Assert.Contains("adbe.pkcs7.detached", report);
			Assert.Contains("No syntax or stream encoding errors", PdfSigning.Run(d, "qpdf", "--check signed.pdf"));
			File.WriteAllBytes(Pki.FileName("signed.pdf"), signed);
			string cms = PAdESTests.Cms("signed.pdf");
			Assert.Contains("id-smime-aa-timeStampToken", cms);
			Assert.Contains("1.2.840.113583.1.1.8", cms);
			// appended as an incremental update: the original bytes stay as they were
			Assert.Equal(original, new System.ArraySegment<byte>(signed, 0, original.Length));
			// ValidateHash's body checks the detached PKCS#7 over the SHA-256 of the signed
			// ranges and reads the time-stamp and the revocation info back; a changed byte fails
			Assert.Throws<SBUtils.EElLicenseError>(() => new TElPDFPublicKeySecurityHandler().ValidateHash(new byte[32], 0, 32));
			der = PAdESTests.Contents(signed, out byte[] ranges);
			foreach (bool tamper in new[] { false, true })
			{
				ranges[0] ^= (byte)(tamper ? 1 : 0);
				byte[] hash = System.Security.Cryptography.SHA256.Create().ComputeHash(ranges);
				var v = new TElPDFPublicKeySecurityHandler { FSignature = der };
				Assert.Equal(!tamper, v.ValidateHashPKCS7Detached(hash, 0, hash.Length, true));
				Assert.Equal(1, v.TimestampCount);
				Assert.Equal(1, v.RevocationInfo.CRLCount);
				Assert.Equal(1, v.RevocationInfo.OCSPResponseCount);
				if (!tamper) // the token read back stamps the signature value (openssl checks it against the CA)
				{
					// its time and serial, read once its signature checks out with the TSA certificate it carries
					Assert.True(System.Math.Abs((v.get_Timestamps(0).Time - System.DateTime.UtcNow).TotalMinutes) < 5);
					Assert.NotEmpty(v.get_Timestamps(0).SerialNumber);
					var msg = new SBPKCS7.TElPKCS7Message();
					Assert.Equal(0, Behind.LoadPKCS7(msg, der));
					File.WriteAllBytes(Pki.FileName("token.der"), v.get_Timestamps(0).CMS);
					string imprint = System.BitConverter.ToString(System.Security.Cryptography.SHA256.Create().ComputeHash(msg.SignedData[0].EncryptedDigest)).Replace("-", "");
					Assert.Contains("Verification: OK", PdfSigning.Run(Pki.Dir, "openssl", "ts -verify -token_in -in token.der -digest " + imprint + " -CAfile ca.pem -untrusted tsa.pem"));
				}
			}
		}
	

		[Fact]
		public void OpenedDocumentListsPagesAttachmentsAndEncryption()
		{
			Assert.Throws<SBUtils.EElLicenseError>(() => new TElPDFDocument().Open(PdfSamples.Writable(PdfSamples.OnePage())));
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
			// A signed document: its signature is listed with the PKCS#7's certificate and digest
			doc = PdfSigning.Open(new MemoryStream(PdfSigning.SignOnce(d, PdfSamples.OnePage())));
			Assert.Equal(1, doc.SignatureCount);
			Assert.Equal("Signer", doc.get_Signatures(0).AuthorName);
			var handler = (TElPDFPublicKeySecurityHandler)doc.get_Signatures(0).Handler;
			Assert.Equal(TSBPDFPublicKeySignatureType.pstPKCS7SHA1, handler.SignatureType);
			Assert.Equal(SBConstants.__Global.SB_ALGORITHM_DGST_SHA256, handler.HashAlgorithm);
			Assert.Equal(1, handler.Certificates.Count);
		}
	

		/// <summary>A filter that passes its input through and adds "!" when it ends.</summary>
		class TailFilter : TElPDFEncodingHandler
		{
			class Meta : MetaClass { public override object @new() { return new TailFilter(); } }
			public override MetaClass GetMetaClass() { return new Meta(); }
			public override string GetName() { return "TailFilter"; }
			protected internal override bool DecodeBlock(byte[] InBuffer, int InStartIndex, int InCount, ref byte[] OutBuffer, int OutStartIndex, ref int OutCount)
			{
				OutCount = InCount;
				if (OutBuffer.Length < OutStartIndex + InCount)
					return false;
				System.Array.Copy(InBuffer, InStartIndex, OutBuffer, OutStartIndex, InCount);
				return true;
			}
			protected internal override bool EndDecode(ref byte[] OutBuffer, int OutStartIndex, ref int OutCount)
			{
				OutCount = 1;
				if (OutBuffer.Length < OutStartIndex + 1)
					return false;
				OutBuffer[OutStartIndex] = (byte)'!';
				return true;
			}
		}

		[Fact]
		public void FilterStackKeepsTheBodyBeforeWhatTheEndStepAdds()
		{
			var doc = new TElPDFDocument();
			var s = SBPDFCore.__Global.CreateStream(doc.FPDFFile);
			s.Stream = System.Text.Encoding.ASCII.GetBytes("body");
			var filters = new SBStringList.TElStringList();
			filters.Add("TailFilter");
			filters.Add("TailFilter");
			SBPDF.__Global.KnownEncodingHandlers.Add(new TailFilter());
			try
			{
				doc.DecodeFilterStack(filters, s);
			}
			finally
			{
				SBPDF.__Global.KnownEncodingHandlers.RemoveAt(SBPDF.__Global.KnownEncodingHandlers.Count - 1);
			}
			Assert.Equal("body!!", System.Text.Encoding.ASCII.GetString(s.Stream));
		}

		/// <summary>A field whose Kids begin with an entry that is no dictionary still lists the kid after it.</summary>
		[Fact]
		public void FieldKidsAfterASkippedEntryAreListed()
		{
			var doc = PdfSigning.Open(new MemoryStream(PdfSamples.Build("",
				"<< /Type /Catalog /Pages 2 0 R /AcroForm << /Fields [4 0 R] >> >>",
				"<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
				"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 200 200] >>",
				"<< /T (f) /Kids [null 5 0 R] >>",
				"<< /FT /Sig /T (s) /Parent 4 0 R /Rect [0 0 0 0] >>")));
			Assert.Equal(1, doc.EmptySignatureFieldCount);
			var field = SBPDFCore.__Global.GetArrayObjectFromDictionary((SBPDFCore.TElPDFDictionary)doc.DocumentCatalog.GetItemByName("AcroForm"), "Fields", true)[0];
			Assert.Equal(2, doc.ExpandKids(field).Count);
		}
	

		/// <summary>The public-key handler whose encryption setup runs from behind its licence check.</summary>
		class RecipientHandler : TElPDFPublicKeySecurityHandler
		{
			protected internal override void InitializeEncryption(SBPDFCore.TElPDFFile F)
			{
				InitializeEncryptionChecked(F);
			}
		}

		/// <summary>
		/// Password encryption against qpdf, and encryption for a certificate recipient: the
		/// key's seed goes in a PKCS#7 envelope for the recipient, which openssl opens with the
		/// recipient's key, and the document decrypts with that key (both after their licence checks).
		/// </summary>
		[Fact]
		public void PasswordAndRecipientEncryptionInteroperate()
		{
			string d = PdfSigning.KeyPair();
			var stream = PdfSamples.Writable(PdfSamples.OnePage("Secret text"));
			var doc = PdfSigning.Open(stream);
			var h = new TElPDFPasswordSecurityHandler { UserPassword = "user", OwnerPassword = "owner" };
			h.StreamEncryptionAlgorithm = h.StringEncryptionAlgorithm = SBConstants.__Global.SB_ALGORITHM_CNT_AES128;
			doc.EncryptionHandler = h;
			doc.Encrypt();
			doc.CloseDocument(true);
			File.WriteAllBytes(Path.Combine(d, "ours.pdf"), stream.ToArray());
			Assert.DoesNotContain("Secret text", System.Text.Encoding.GetEncoding(28591).GetString(stream.ToArray()));
			Assert.Contains("Incorrect password", PdfSigning.Run(d, "qpdf", "--password=wrong --show-encryption ours.pdf", false));
			PdfSigning.Run(d, "qpdf", "--password=user --decrypt --qdf ours.pdf plain.pdf");
			Assert.Contains("(Secret text) Tj", File.ReadAllText(Path.Combine(d, "plain.pdf")));

			File.WriteAllBytes(Path.Combine(d, "in.pdf"), PdfSamples.OnePage("Secret text"));
			PdfSigning.Run(d, "qpdf", "--encrypt user owner 256 -- in.pdf theirs.pdf");
			doc = PdfSigning.Open(new MemoryStream(File.ReadAllBytes(Path.Combine(d, "theirs.pdf"))));
			((TElPDFPasswordSecurityHandler)doc.EncryptionHandler).UserPassword = "wrong";
			Assert.Equal(721189, Assert.Throws<EElPDFSecurityHandlerError>(() => doc.Decrypt()).ErrorCode);
			foreach (string bits in new[] { "128", "256" }) // RC4 (revision 3) and AES-256 (revision 6)
			{
				PdfSigning.Run(d, "qpdf", "--allow-weak-crypto --encrypt user owner " + bits + " -- in.pdf theirs.pdf");
				doc = PdfSigning.Open(new MemoryStream(File.ReadAllBytes(Path.Combine(d, "theirs.pdf"))));
				((TElPDFPasswordSecurityHandler)doc.EncryptionHandler).UserPassword = "user";
				doc.Decrypt();
				Assert.Contains("(Secret text) Tj", PdfSigning.PageText(doc));
			}

			stream = PdfSamples.Writable(PdfSamples.OnePage("Secret text"));
			doc = PdfSigning.Open(stream);
			var pk = new RecipientHandler();
			pk.StreamEncryptionAlgorithm = pk.StringEncryptionAlgorithm = SBConstants.__Global.SB_ALGORITHM_CNT_AES128;
			pk[pk.AddRecipientGroup()].FRecipientCerts.Add(Pki.Cert("signer", false)); // AddRecipient after Clone's check
			doc.EncryptionHandler = pk;
			doc.Encrypt();
			doc.CloseDocument(true);
			File.WriteAllBytes(Pki.FileName("recipient.pdf"), stream.ToArray());
			string text = System.Text.Encoding.GetEncoding(28591).GetString(stream.ToArray());
			Assert.DoesNotContain("Secret text", text);
			Assert.Contains("/adbe.pkcs7.s5", text);
			doc = PdfSigning.Open(new MemoryStream(stream.ToArray()));
			var reader = (TElPDFPublicKeySecurityHandler)doc.EncryptionHandler;
			// the recipient's envelope as read from the file
			File.WriteAllBytes(Pki.FileName("recipient.der"), reader.FRecipientBlob);
			File.WriteAllText(Pki.FileName("recipient.sh"), "openssl cms -decrypt -inform DER -in recipient.der -inkey signer.key -recip signer.pem | wc -c");
			Assert.Equal("24", PdfSigning.Run(Pki.Dir, "sh", "recipient.sh").Trim()); // the 20-byte seed and the 4 bytes of permissions
			reader.CertStorage = CmsTests.Storage(Pki.Cert("tsa"));
			Assert.Throws<SBUtils.EElLicenseError>(() => doc.Decrypt());
			Assert.Equal(721210, Assert.Throws<EElPDFPublicKeySecurityHandlerError>(() => reader.DecryptSessionKeyChecked()).ErrorCode);
			reader.CertStorage = CmsTests.Storage(Pki.Cert("signer"));
			reader.DecryptSessionKeyChecked();
			doc.Decrypt();
			Assert.Contains("(Secret text) Tj", PdfSigning.PageText(doc));
		}
	

		[Fact]
		public void CertifiedAndApprovalSignaturesWithAppearancesVerify()
		{
			string d = PdfSigning.KeyPair();
			var stream = PdfSamples.Writable(PdfSamples.OnePage());
			var doc = PdfSigning.Open(stream);
			// a visible signature after a certification one is refused in Adobe 8 compatibility mode
			doc.Adobe8Compatibility = false;
			foreach (int type in new[] { TSBPDFSignatureType.spDocMDP, TSBPDFSignatureType.spApprovalSignature })
			{
				var sig = doc.get_Signatures(doc.AddSignature());
				sig.Handler = new PdfSigning.OwnHandler();
				if (type == TSBPDFSignatureType.spApprovalSignature)
				{
					// adbe.pkcs7.sha1: the SHA-1 of the signed ranges is the signed content
					((TElPDFPublicKeySecurityHandler)sig.Handler).Detached = false;
					((TElPDFPublicKeySecurityHandler)sig.Handler).HashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA1;
				}
				sig.SignatureType = type;
				sig.AuthorName = "Signer";
				sig.Invisible = false;
				sig.WidgetProps.Header = "Signed by";
			}
			doc.CloseDocument(true);
			File.WriteAllBytes(Path.Combine(d, "signed.pdf"), stream.ToArray());
			string report = PdfSigning.Run(d, "pdfsig", "signed.pdf", false);
			Assert.Contains("Signature #2", report);
			Assert.DoesNotContain("Signature is Invalid", report);
			Assert.Equal(2, report.Split(new[] { "Signature is Valid" }, System.StringSplitOptions.None).Length - 1);
			Assert.Contains("adbe.pkcs7.sha1", report);
			Assert.Contains("No syntax or stream encoding errors", PdfSigning.Run(d, "qpdf", "--check signed.pdf"));
			// The embedded branch (ValidateHash's body): the content must be the ranges' digest
			byte[] der = PAdESTests.Contents(stream.ToArray(), out byte[] ranges);
			byte[] hash = System.Security.Cryptography.SHA1.Create().ComputeHash(ranges);
			Assert.True(new TElPDFPublicKeySecurityHandler { FSignature = der }.ValidateHashPKCS7Detached(hash, 0, hash.Length, false));
			hash[0] ^= 1;
			Assert.False(new TElPDFPublicKeySecurityHandler { FSignature = der }.ValidateHashPKCS7Detached(hash, 0, hash.Length, false));
		}

		/// <summary>
		/// The first step of two-step signing (InitiateAsyncOperation's body, behind Close's check):
		/// a pre-signature whose message digest is the hash of the signed byte ranges, and a PKCS#1
		/// request for the DC server; then the second step (CompleteAsyncOperation's body) with the DC
		/// server's answer, which pdfsig verifies.
		/// </summary>
		[Fact]
		public void AsyncSigningLeavesAPreSignatureOverTheDocumentAndARequestForItsHash()
		{
			string d = PdfSigning.KeyPair();
			var stream = PdfSamples.Writable(PdfSamples.OnePage());
			var doc = PdfSigning.Open(stream);
			var sig = doc.get_Signatures(doc.AddSignature());
			var handler = new TElPDFPublicKeySecurityHandler();
			handler.SignatureType = TSBPDFPublicKeySignatureType.pstPKCS7SHA1;
			handler.HashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA256;
			sig.Handler = handler;
			sig.ExtraSpace = 8192;
			// InitiateAsyncOperation(UserData) with Close's body in place of Close
			doc.FAsyncMode = true;
			doc.FAsyncSignMethod = SBDC.TSBDCAsyncSignMethod.asmPKCS1;
			doc.FAsyncUserData = new byte[] { 5, 6 };
			doc.CloseDocument(true);
			var state = doc.FAsyncState;

			Assert.True(state.SubtypePresent("pkcs1sig"));
			var request = (SBDC.TElDCOperationRequestMessage)state.Messages.get_Messages(0);
			Assert.Equal(32, request.Source.Length);
			Assert.Equal(new byte[] { 5, 6 }, TElPDFDocument.ExtractAdditionalDataFromAsyncState(handler, state));

			// the pre-signature sits in the reserved place; its message digest is the hash of the
			// signed byte ranges
			byte[] file = stream.ToArray();
			string text = System.Text.Encoding.GetEncoding(28591).GetString(file);
			var m = System.Text.RegularExpressions.Regex.Match(text, @"/ByteRange \[0 (\d+) (\d+) (\d+)");
			int a = int.Parse(m.Groups[1].Value), b = int.Parse(m.Groups[2].Value), c = int.Parse(m.Groups[3].Value);
			Assert.Equal(file.Length, b + c);
			var sha = System.Security.Cryptography.SHA256.Create();
			sha.TransformBlock(file, 0, a, null, 0);
			sha.TransformFinalBlock(file, b, c);
			// the DER value's own length tells where the zero padding of the reserved place begins
			byte[] presig = SBUtils.__Global.StringToBinary(text.Substring(a + 1, b - a - 2));
			int n = presig[1] & 0x7f, len = 0;
			for (int i = 0; i < n; i++)
				len = (len << 8) | presig[2 + i];
			presig = presig.Take(presig[1] < 0x80 ? 2 + presig[1] : 2 + n + len).ToArray();
			File.WriteAllBytes(Path.Combine(d, "presig.der"), presig);
			string parsed = PdfSigning.Run(d, "openssl", "asn1parse -inform DER -in presig.der");
			Assert.Contains("messageDigest", parsed);
			Assert.Contains(System.BitConverter.ToString(sha.Hash).Replace("-", ""), parsed);

			// The second step from behind the check: the DC server signs the request's hash;
			// CompleteAsyncOperation's body writes the completed PKCS#7 into the reserved place
			var xml = new MemoryStream();
			state.SaveToStream(xml, SBDCXMLEnc.__Global.DCXMLEncoding());
			var server = new SBDCServer.TElDCStandardServer();
			server.AddOperationHandler(new PAdESTests.X509Signer { CertStorage = X509.Messages.CmsTests.Storage(X509.Messages.Pki.Cert("signer")) });
			var answer = new SBDC.TElDCAsyncState();
			answer.LoadFromStream(new MemoryStream(DC.DCServerTests.Process(server, xml.ToArray())), SBDCXMLEnc.__Global.DCXMLEncoding());
			var second = new TElPDFPublicKeySecurityHandler { SignatureType = handler.SignatureType, HashAlgorithm = handler.HashAlgorithm };
			Assert.Throws<SBUtils.EElLicenseError>(() => new TElPDFDocument().CompleteAsyncOperation(new MemoryStream(file), answer, second));
			stream.Position = 0;
			new TElPDFDocument().CompleteAsyncOperationChecked(stream, answer, second);
			File.WriteAllBytes(Path.Combine(d, "completed.pdf"), stream.ToArray());
			Assert.Contains("Signature is Valid", PdfSigning.Run(d, "pdfsig", "completed.pdf", false));
		}
	}
}
