using System;
using System.IO;
using SBXMLAdESIntf;
using SBXMLSec;
using Security.Tests.X509;
using Xunit;

namespace Security.Tests.XmlSec
{
	public class XadesTests
	{
		/// An openssl certificate with its private key, as X.509 key data, and the certificate's PEM file.
		internal static TElXMLKeyInfoX509Data CertKey(out SBX509.TElX509Certificate Cert, out string CertPem)
		{
			string d = Behind.TempDir();
			Behind.OpenSsl(d, "req -x509 -newkey rsa:2048 -nodes -keyout k.pem -out c.pem -days 30 -subj /CN=Signer/O=Example -sha256");
			Behind.OpenSsl(d, "rsa -in k.pem -traditional -outform DER -out k.der");
			Behind.OpenSsl(d, "x509 -in c.pem -outform DER -out c.der");
			CertPem = Path.Combine(d, "c.pem");
			Cert = Behind.LoadCert(File.ReadAllBytes(Path.Combine(d, "c.der")));
			Behind.ImportKey(Cert, File.ReadAllBytes(Path.Combine(d, "k.der")));
			var key = new TElXMLKeyInfoX509Data(true);
			key.Certificate = Cert;
			return key;
		}

		// A XAdES-BES signature (v1.3.2) names its signing time and certificate in
		// signed properties; xmlsec1 checks it, and the XAdES verifier reads them back
		[Fact]
		public void XAdESBESSignatureIsMadeAndReadBack()
		{
			var key = CertKey(out var cert, out string pem);
			var storage = new SBCustomCertStorage.TElMemoryCertStorage();
			Behind.Put(storage, cert);
			var xades = new TElXAdESSigner();
			xades.XAdESVersion = SBXMLAdES.__Global.XAdES_v1_3_2;
			xades.XAdESForm = SBXMLAdES.__Global.XAdES_BES;
			xades.SigningCertificates = storage;
			var time = new DateTime(2026, 12, 1, 10, 30, 0, DateTimeKind.Utc);
			xades.SigningTime = time;
			xades.Generate();
			string signed = XmlSignatureTests.Sign(key, SBXMLSec.__Global.xmtSig, SBXMLSec.__Global.xsmRSA_SHA256, SBXMLSec.__Global.xstEnveloped, xades);
			Assert.Contains("SignedProperties", signed);
			Assert.Equal("OK", XmlSignatureTests.XmlSec1Verify(signed, pem, "--pubkey-cert-pem", "--id-attr:Id http://uri.etsi.org/01903/v1.3.2#:SignedProperties"));
			var verifier = new TElXAdESVerifier();
			Assert.True(XmlSignatureTests.Verify(signed, key, verifier));
			Assert.Equal(time, verifier.SigningTime);
			Assert.Equal(1, verifier.CertIDCount);
			Assert.False(XmlSignatureTests.Verify(signed.Replace("2026-12-01T10:30:00", "2026-12-02T10:30:00"), key, new TElXAdESVerifier()));
			// a properties reference beside the properties in the same Object is read as such
			string withReference = signed.Replace("</xades:QualifyingProperties>", "</xades:QualifyingProperties><xades:QualifyingPropertiesReference xmlns:xades=\"http://uri.etsi.org/01903/v1.3.2#\" URI=\"#other\"/>");
			Assert.NotEqual(signed, withReference);
			Assert.True(XmlSignatureTests.Verify(withReference, key, new TElXAdESVerifier()));
		}

		// XAdES-T: the signature time-stamp of the tree's TSA (loopback HTTP) is added and
		// xmlsec1 checks the signature; the verifier's reading of the time-stamp starts behind the
		// message verifier's licence check
		[Fact]
		public void XAdESTSignatureIsTimestamped()
		{
			var key = CertKey(out var cert, out string pem);
			var storage = new SBCustomCertStorage.TElMemoryCertStorage();
			Behind.Put(storage, cert);
			var tsa = X509.Messages.TspTests.Authority();
			using (var host = new X509.Messages.LoopbackHttp(r => X509.Messages.TspTests.Answer(tsa, r), "application/timestamp-reply"))
			{
				var xades = new TElXAdESSigner { XAdESVersion = SBXMLAdES.__Global.XAdES_v1_3_2, XAdESForm = SBXMLAdES.__Global.XAdES_T, SigningCertificates = storage };
				xades.TSPClient = new X509.Messages.CmsTests.LoopbackTSPClient { Host = host, HashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA256 };
				xades.Generate();
				string signed = XmlSignatureTests.Sign(key, SBXMLSec.__Global.xmtSig, SBXMLSec.__Global.xsmRSA_SHA256, SBXMLSec.__Global.xstEnveloped, xades);
				Assert.Contains("<xades:SignatureTimeStamp><ds:CanonicalizationMethod", signed);
				Assert.Contains("<xades:EncapsulatedTimeStamp", signed);
				Assert.Equal("OK", XmlSignatureTests.XmlSec1Verify(signed, pem, "--pubkey-cert-pem", "--id-attr:Id http://uri.etsi.org/01903/v1.3.2#:SignedProperties"));
				Assert.Throws<SBUtils.EElLicenseError>(() => XmlSignatureTests.Verify(signed, key, new TElXAdESVerifier()));
			}
		}

		// a time-stamp reply that can't be read (here an empty one) is not handed on as a success
		[Fact]
		public void UnreadableTimestampReplyIsReportedAsFailed()
		{
			var client = new SBXMLAdES.TElFileTSPClientExt(null);
			Assert.Equal(0x14805, client.ProcessReply(new byte[0], out int status, out int failure, out byte[] token));
			Assert.Null(token);
		}
	}
}
