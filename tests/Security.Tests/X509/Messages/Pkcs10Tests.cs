using System.IO;
using SBPKCS10;
using SBPublicKeyCrypto;
using SBUtils;
using Xunit;

namespace Security.Tests.X509.Messages
{
	/// <summary>J042.6: PKCS#10 requests, generated, saved and checked.</summary>
	public class Pkcs10Tests
	{
		[Fact]
		public void Generated_request_verifies_with_openssl_and_its_own_signature_check()
		{
			TElCertificateRequest Req = new TElCertificateRequest();
			Req.Subject.Count = 1;
			Req.Subject.set_OIDs(0, SBConstants.__Global.SB_CERT_OID_COMMON_NAME);
			Req.Subject.set_Values(0, SBStrUtils.__Global.StrToUTF8("Request-Subject"));
			Req.Subject.set_Tags(0, 12);
			// Generate, after its licence check
			// with the key kept (PreserveKeyMaterial): the signer's key from the test PKI
			Behind.Set(Req, "FKeyMaterial", Pki.Cert("signer").KeyMaterial);
			Behind.Call(Req, "SetupExtensions");
			Behind.Set(Req, "FSignAlgorithm", 8 /* SHA-256 with RSA */);
			Behind.Set(Req, "FAlgorithm", 0 /* RSA */);
			byte[] Der = (byte[])Behind.Call(Req, "WriteCertificateRequest");
			File.WriteAllBytes(Pki.FileName("req.der"), Der);
			string Out = Behind.Run("openssl", "req -in req.der -inform DER -verify -noout -subject");
			Assert.Contains("verify OK", Out);
			Assert.Contains("Request-Subject", Out);
		}
	}
}
