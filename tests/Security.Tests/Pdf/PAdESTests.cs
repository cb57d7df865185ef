using System.IO;
using SBPAdES;
using SBPDF;
using Security.Tests.X509.Messages;
using Xunit;

namespace Security.Tests.Pdf
{
	/// <summary>
	/// PAdES signatures made by the advanced handler (its SignHash and ValidateHash
	/// after their licence checks), over the certificate tests' PKI (signer, TSA and OCSP responder).
	/// </summary>
	public class PAdESTests
	{
		/// <summary>The handler as the document calls it, from behind SignHash's checks.</summary>
		public class Handler : TElPDFAdvancedPublicKeySecurityHandler
		{
			protected internal override byte[] SignHash(byte[] Hash, int StartIndex, int Count)
			{
				return InternalSignHash(Hash, StartIndex, Count, false);
			}
		}

		/// <summary>
		/// A message's certificate list as IndexOf and Add run after their licence checks (the CMS
		/// signer looks its chain up there and copies it in).
		/// </summary>
		public class Certificates : SBCustomCertStorage.TElMemoryCertStorage
		{
			public override int IndexOf(SBX509.TElX509Certificate Certificate)
			{
				for (int i = 0; i < Count; i++)
					if (SBUtils.__Global.CompareMem(this[i].CertificateBinary, Certificate.CertificateBinary))
						return i;
				return -1;
			}

			public override void Add(SBX509.TElX509Certificate Certificate, bool CopyPrivateKey = true)
			{
				X509.Behind.Put(this, Certificate);
			}

			public override void ExportTo(SBCustomCertStorage.TElCustomCertStorage Storage)
			{
				for (int i = 0; i < Count; i++)
					X509.Behind.Put((SBCustomCertStorage.TElMemoryCertStorage)Storage, this[i]);
			}
		}

		/// <summary>A handler whose message and collected revocation info keep their certificates in such lists.</summary>
		static Handler NewHandler()
		{
			var h = new Handler { CertStorage = CmsTests.Storage(Pki.Cert("signer"), Pki.Cert("ca", false)) };
			Behind.Set(h.CMS.Message.SignedData, "FCertStorage", new Certificates());
			Behind.Set(h.CMS[0], "FCertificateValues", new Certificates());
			Behind.Set(h.FCollectedRevocationInfo, "FCertificates", new Certificates());
			return h;
		}

		/// <summary>The document's last signature value (its reserved space, padding included) and the bytes its byte range covers.</summary>
		internal static byte[] Contents(byte[] Pdf, out byte[] Signed)
		{
			string text = System.Text.Encoding.GetEncoding(28591).GetString(Pdf);
			int at = text.LastIndexOf("/ByteRange", System.StringComparison.Ordinal);
			string[] range = text.Substring(at + 10, text.IndexOf(']', at) - at - 10).Trim(' ', '[').Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
			int a = int.Parse(range[0]), b = int.Parse(range[1]), c = int.Parse(range[2]), d = int.Parse(range[3]);
			Signed = new byte[b + d];
			System.Array.Copy(Pdf, a, Signed, 0, b);
			System.Array.Copy(Pdf, c, Signed, b, d);
			at = text.LastIndexOf("/Contents", System.StringComparison.Ordinal);
			at = text.IndexOf('<', at) + 1;
			string hex = text.Substring(at, text.IndexOf('>', at) - at);
			byte[] der = new byte[hex.Length / 2];
			for (int i = 0; i < der.Length; i++)
				der[i] = System.Convert.ToByte(hex.Substring(2 * i, 2), 16);
			return der;
		}

		/// <summary>The printed CMS of the document's last signature.</summary>
		internal static string Cms(string Pdf)
		{
			byte[] der = Contents(Pki.Bytes(Pdf), out byte[] signed);
			var tag = SBASN1Tree.TElASN1ConstrainedTag.CreateInstance();
			File.WriteAllBytes(Pki.FileName("contents.der"), SBUtils.__Global.CloneArray(der, 0, tag.LoadFromBufferSingle(der)));
			return Behind.Run("openssl", "cms -cmsout -print -inform DER -in contents.der");
		}

		/// <summary>
		/// The document's last signature (or Cms in its place) validated by a fresh handler as
		/// the document's validation calls it (ValidateHash after its licence check), over the
		/// SHA-1 of the signed ranges (the handler's default digest).
		/// </summary>
		static TElPDFAdvancedPublicKeySecurityHandler Validated(byte[] Pdf, byte[] Cms, bool Tamper)
		{
			byte[] der = Contents(Pdf, out byte[] signed);
			if (Tamper)
				signed[signed.Length / 2] ^= 1;
			byte[] hash = System.Security.Cryptography.SHA1.Create().ComputeHash(signed);
			var v = new TElPDFAdvancedPublicKeySecurityHandler();
			v.FSignature = Cms ?? der;
			v.FDeepValidation = false;
			Assert.Equal(!Tamper, v.ValidateHashChecked(hash, 0, hash.Length));
			return v;
		}

		[Fact]
		public void TimestampedEnhancedSignatureVerifiesWithPoppler()
		{
			Assert.Throws<SBUtils.EElLicenseError>(() => new TElPDFAdvancedPublicKeySecurityHandler().SignHash(new byte[20], 0, 20));
			var stream = PdfSamples.Writable(PdfSamples.OnePage());
			var doc = PdfSigning.Open(stream);
			var sig = doc.get_Signatures(doc.AddSignature());
			var h = NewHandler();
			h.AutoCollectRevocationInfo = false;
			h.SignatureSizeEstimationStrategy = TSBPAdESSignatureSizeEstimationStrategy.psesSimple;
			SBTSPServer.TElFileTSPServer tsa = TspTests.Authority();
			using (var host = new LoopbackHttp(r => TspTests.Answer(tsa, r), "application/timestamp-reply"))
			{
				// the signature time-stamp of the tree's TSA, as AddTimestamp adds it after reading
				// the token (the reading from behind the PKCS#7 loading check)
				h.OnAfterSign += (object s, SBCMS.TElSignedCMSMessage cms) =>
				{
					var client = new CmsTests.LoopbackTSPClient { Host = host, HashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA256 };
					int status, info;
					byte[] token;
					Assert.Equal(0, client.Timestamp(System.Security.Cryptography.SHA256.Create().ComputeHash(cms[0].FPKCS7Signer.EncryptedDigest), out status, out info, out token));
					var ts = new SBCMS.TElCMSTimestamp(cms[0]);
					Assert.Throws<SBUtils.EElLicenseError>(() => ts.Load(token));
					ts.LoadChecked(token);
					Assert.Equal(1, ts.FSignatures.Count);
					ts.FCMS = token;
					cms[0].FTimestamps.Add(ts);
				};
				sig.Handler = h;
				doc.CloseDocument(true);
			}
			File.WriteAllBytes(Pki.FileName("pades.pdf"), stream.ToArray());
			string report = PdfSigning.Run(Pki.Dir, "pdfsig", "pades.pdf", false);
			Assert.Contains("ETSI.CAdES.detached", report);
			Assert.Contains("Signature is Valid", report);
			Assert.Contains("Common Name: Messages-signer", report);
			Assert.Contains("id-smime-aa-timeStampToken", Cms("pades.pdf"));
		}

		[Fact]
		public void DocumentTimestampCoversTheDigestFromItsStartIndex()
		{
			// the document's SHA-1 digest (the handler's default) behind five other bytes
			byte[] digest = System.Security.Cryptography.SHA1.Create().ComputeHash(System.Text.Encoding.ASCII.GetBytes("document"));
			byte[] buffer = new byte[5 + digest.Length];
			System.Array.Copy(digest, 0, buffer, 5, digest.Length);
			SBTSPServer.TElFileTSPServer tsa = TspTests.Authority();
			using (var host = new LoopbackHttp(r => TspTests.Answer(tsa, r), "application/timestamp-reply"))
			{
				var h = new Handler { PAdESSignatureType = TSBPAdESSignatureType.pastDocumentTimestamp, TSPClient = new CmsTests.LoopbackTSPClient { Host = host } };
				File.WriteAllBytes(Pki.FileName("doc-ts.der"), h.SignHash(buffer, 5, digest.Length));
			}
			string imprint = System.BitConverter.ToString(digest).Replace("-", "");
			Assert.Contains("Verification: OK", Behind.Run("openssl", "ts -verify -token_in -in doc-ts.der -digest " + imprint + " -CAfile ca.pem -untrusted tsa.pem"));
		}

		/// <summary>The tree's OCSP responder's answer about the signer, read as the client reads it (ProcessReply up to its licence check).</summary>
		internal static SBOCSPClient.TElOCSPResponse OcspAboutSigner()
		{
			SBOCSPServer.TElOCSPServer server = OcspTests.Responder();
			server.IncludeCertificates = false;
			using (var host = new LoopbackHttp(r => OcspTests.Answer(server, r), "application/ocsp-response"))
			{
				var client = new SBOCSPClient.TElOCSPClient { CertStorage = CmsTests.Storage(Pki.Cert("signer", false)), IssuerCertStorage = CmsTests.Storage(Pki.Cert("ca", false)) };
				byte[] request = null;
				short result = -1;
				Assert.Equal(0, client.CreateRequest(ref request));
				Assert.Throws<SBUtils.EElLicenseError>(() => client.ProcessReply(host.Post(request, "application/ocsp-request"), ref result));
				return client.Response;
			}
		}

		/// <summary>The answer in its full OCSPResponse form, as PDF revocation data keeps it.</summary>
		internal static byte[] Full(SBOCSPClient.TElOCSPResponse Ocsp)
		{
			byte[] full = null;
			int size = 0;
			Ocsp.SaveFull(ref full, 0, ref size);
			full = new byte[size];
			Ocsp.SaveFull(ref full, 0, ref size);
			return full;
		}

		[Fact]
		public void SignatureCarriesTheResponderAnswerAndTheDocumentGetsADSS()
		{
			var stream = PdfSamples.Writable(PdfSamples.OnePage());
			var doc = PdfSigning.Open(stream);
			var sig = doc.get_Signatures(doc.AddSignature());
			SBOCSPClient.TElOCSPResponse ocsp = OcspAboutSigner();
			var h = NewHandler();
			h.SignatureSizeEstimationStrategy = TSBPAdESSignatureSizeEstimationStrategy.psesPredefined;
			h.PredefinedSignatureSize = 32768;
			h.OnCertValidatorPrepared += (object s, ref SBCertValidator.TElX509CertificateValidator v, SBX509.TElX509Certificate c) =>
			{
				v.CheckCRL = false;
				v.UseSystemStorages = false;
				v.ImplicitlyTrustSelfSignedCertificates = true;
				v.AddKnownCertificates(CmsTests.Storage(Pki.Cert("ca", false), Pki.Cert("ocsp", false)));
				v.AddKnownOCSPResponses(ocsp);
			};
			sig.Handler = h;
			// the responder's answer and the CA also go to the document's security store
			var dss = new TElPDFPublicKeyRevocationInfo();
			Behind.Set(dss, "FCertificates", new Certificates());
			X509.Behind.Put(dss.Certificates, Pki.Cert("ca", false));
			byte[] full = Full(ocsp);
			dss.set_OCSPResponses(dss.AddOCSPResponse(), full);
			h.FPDFFile = doc.PDFFile; // as UpdateSignature binds it
			Assert.True(h.AppendRevocationInfoToDSS(dss, dss));
			doc.CloseDocument(true);
			File.WriteAllBytes(Pki.FileName("pades-lt.pdf"), stream.ToArray());
			string report = PdfSigning.Run(Pki.Dir, "pdfsig", "pades-lt.pdf", false);
			Assert.Contains("Signature is Valid", report);
			Assert.Equal(1, h.FCollectedRevocationInfo.OCSPResponseCount);
			string cms = Cms("pades-lt.pdf");
			Assert.Contains("id-smime-aa-ets-revocationValues", cms);
			Assert.Contains("1.2.840.113583.1.1.8", cms);
			// the store: the CA and the responder's answer, which openssl reads as a good status
			PdfSigning.Run(Pki.Dir, "qpdf", "--qdf --object-streams=disable pades-lt.pdf pades-lt-qdf.pdf");
			var dssText = System.Text.RegularExpressions.Regex.Match(File.ReadAllText(Pki.FileName("pades-lt-qdf.pdf")), @"/Certs \[\s*\d+ 0 R\s*\]\s*/OCSPs \[\s*(\d+) 0 R");
			Assert.True(dssText.Success);
			File.WriteAllText(Pki.FileName("dss-ocsp.sh"), "qpdf --show-object=" + dssText.Groups[1].Value + " --filtered-stream-data pades-lt-qdf.pdf > dss-ocsp.der");
			PdfSigning.Run(Pki.Dir, "sh", "dss-ocsp.sh");
			Assert.Contains("Cert Status: good", PdfSigning.Run(Pki.Dir, "openssl", "ocsp -respin dss-ocsp.der -resp_text -noverify"));
			// Open's body (behind its check) reads the store back: the CA and the responder's answer
			var opened = PdfSigning.Open(new MemoryStream(stream.ToArray()));
			Assert.Equal(1, opened.DSSRevocationInfo.Certificates.Count);
			Assert.Equal(full, opened.DSSRevocationInfo.get_OCSPResponses(0));
			Assert.IsType<TElPDFAdvancedPublicKeySecurityHandler>(opened.get_Signatures(0).Handler);
			// validating reads the signature's CMS, past the PKCS#7 loading check; from behind it
			// the signature and its revocation values are read back
			Assert.Throws<SBUtils.EElLicenseError>(() => new TElPDFAdvancedPublicKeySecurityHandler().ValidateHash(new byte[20], 0, 20));
			var v = Validated(stream.ToArray(), null, false);
			Assert.Equal(SBPKICommon.TSBCMSAdvancedSignatureValidity.casvValid, v.FValidationDetails);
			Assert.Equal(2, v.FRevocationInfo.OCSPResponseCount); // from revocationValues and from the Adobe attribute
			Assert.Equal(SBPKICommon.TSBCMSAdvancedSignatureValidity.casvSignatureCorrupted, Validated(stream.ToArray(), null, true).FValidationDetails);
		}
	
		[Fact]
		public void RemoteAndTwoStepSignaturesVerify()
		{
			// remote: the handler hands the signed attributes' hash to OnRemoteSign, whose signer
			// (openssl with the key the handler never sees) gives the PKCS#1 value back
			var stream = PdfSamples.Writable(PdfSamples.OnePage());
			var doc = PdfSigning.Open(stream);
			var sig = doc.get_Signatures(doc.AddSignature());
			var h = NewHandler();
			h.CertStorage = CmsTests.Storage(Pki.Cert("signer", false));
			h.AutoCollectRevocationInfo = false;
			h.SignatureSizeEstimationStrategy = TSBPAdESSignatureSizeEstimationStrategy.psesSimple;
			h.RemoteSigningMode = true;
			h.RemoteSigningCertIndex = 0;
			h.OnRemoteSign += (object s, byte[] hash, ref byte[] signed) =>
			{
				File.WriteAllBytes(Pki.FileName("remote.hash"), hash);
				Behind.Run("openssl", "pkeyutl -sign -inkey signer.key -pkeyopt digest:sha1 -in remote.hash -out remote.sig");
				signed = Pki.Bytes("remote.sig");
			};
			sig.Handler = h;
			doc.CloseDocument(true);
			File.WriteAllBytes(Pki.FileName("pades-remote.pdf"), stream.ToArray());
			Assert.Contains("Signature is Valid", PdfSigning.Run(Pki.Dir, "pdfsig", "pades-remote.pdf", false));

			// two steps: the pre-signature and the DC request for its hash are made (InitiateAsyncSign
			// has no check); completing reopens the pre-signature through the PKCS#7 loading check
			stream = PdfSamples.Writable(PdfSamples.OnePage());
			doc = PdfSigning.Open(stream);
			sig = doc.get_Signatures(doc.AddSignature());
			h = NewHandler();
			h.AutoCollectRevocationInfo = false;
			h.SignatureSizeEstimationStrategy = TSBPAdESSignatureSizeEstimationStrategy.psesSimple;
			sig.Handler = h;
			doc.FAsyncMode = true;
			doc.FAsyncSignMethod = SBDC.TSBDCAsyncSignMethod.asmPKCS1;
			doc.CloseDocument(true);
			Assert.True(doc.FAsyncState.SubtypePresent("pkcs1sig"));
			Assert.Throws<SBUtils.EElLicenseError>(() => h.CompleteAsyncSign(h.CMS.SaveToBuffer(), doc.FAsyncState));
			// the DC server signs the request's hash with the signer's key; completing (from behind
			// the PKCS#7 loading check) gives a CMS that validates over the pre-signed document
			var request = new MemoryStream();
			doc.FAsyncState.SaveToStream(request, SBDCXMLEnc.__Global.DCXMLEncoding());
			var server = new SBDCServer.TElDCStandardServer();
			server.AddOperationHandler(new X509Signer { CertStorage = CmsTests.Storage(Pki.Cert("signer")) });
			var answer = new SBDC.TElDCAsyncState();
			answer.LoadFromStream(new MemoryStream(DC.DCServerTests.Process(server, request.ToArray())), SBDCXMLEnc.__Global.DCXMLEncoding());
			Validated(stream.ToArray(), h.CompleteAsyncSignChecked(h.CMS.SaveToBuffer(), answer), false);
		}

		/// <summary>The DC server's PKCS#1 signing handler after its licence check.</summary>
		internal class X509Signer : SBDCPKI.TElDCX509SignOperationHandler
		{
			protected internal override byte[] Sign(byte[] Data, byte[] HashAlg, SBDC.TSBDCRequestedCertificatesOption RequestedCertificates, SBRDN.TElRelativeDistinguishedName SigningCertInfo,
				SBRDN.TElRelativeDistinguishedName InputPars, SBRDN.TElRelativeDistinguishedName Keys, SBRDN.TElRelativeDistinguishedName OutputPars)
			{
				return SignChecked(Data, HashAlg, RequestedCertificates, SigningCertInfo, InputPars, Keys, OutputPars);
			}
		}
	}
}
