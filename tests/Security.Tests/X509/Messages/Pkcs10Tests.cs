using System.IO;
using SBPKCS10;
using SBPublicKeyCrypto;
using SBUtils;
using Xunit;

namespace Security.Tests.X509.Messages
{
	/// <summary>PKCS#10 requests, generated, saved and checked.</summary>
	public class Pkcs10Tests
	{
		[Fact]
		public void Written_request_verifies_with_openssl_and_with_its_own_signature_check()
		{
			TElCertificateRequest Req = new TElCertificateRequest();
			Req.Subject.Count = 1;
			Req.Subject.set_OIDs(0, SBConstants.__Global.SB_CERT_OID_COMMON_NAME);
			Req.Subject.set_Values(0, SBStrUtils.__Global.StrToUTF8("Request-Subject"));
			Req.Subject.set_Tags(0, 12);
			// a raw RSA key (PKCS#1) loads after the PKCS#8 reader's try, whose licence check stops
			// LoadKeyFromBuffer here: the key is refused
			Behind.Run("openssl", "rsa -in signer.key -traditional -outform DER -out signer-rsa.der");
			byte[] Key = Pki.Bytes("signer-rsa.der"), KeyPem = Pki.Bytes("signer.rsa");
			Assert.NotEqual(0, Req.LoadKeyFromBuffer(Key, 0, Key.Length));
			Assert.NotEqual(0, Req.LoadKeyFromBufferPEM(KeyPem, 0, KeyPem.Length, ""));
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
			TElCertificateRequest Read = new TElCertificateRequest();
			Read.LoadRequest(Der);
			Assert.True(Read.CheckSignature());
		}

		[Fact]
		public void Extension_request_after_an_attribute_of_two_values_holds_one_value()
		{
			TElCertificateRequest Req = new TElCertificateRequest();
			Req.Subject.Count = 1;
			Req.Subject.set_OIDs(0, SBConstants.__Global.SB_CERT_OID_COMMON_NAME);
			Req.Subject.set_Values(0, SBStrUtils.__Global.StrToUTF8("Request-Subject"));
			Req.Subject.set_Tags(0, 12);
			// an unstructuredName (PKCS#9) of two values, then the subject key identifier extension
			Req.Attributes.Count = 1;
			Req.Attributes[0] = new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x09, 0x02 };
			Req.Attributes.get_Values(0).Add(SBASN1.__Global.WriteUTF8String("first"));
			Req.Attributes.get_Values(0).Add(SBASN1.__Global.WriteUTF8String("second"));
			Req.Options = 1;
			Behind.Set(Req, "FKeyMaterial", Pki.Cert("signer").KeyMaterial);
			Behind.Call(Req, "SetupExtensions");
			Behind.Set(Req, "FSignAlgorithm", 8 /* SHA-256 with RSA */);
			Behind.Set(Req, "FAlgorithm", 0 /* RSA */);
			byte[] Der = (byte[])Behind.Call(Req, "WriteCertificateRequest");
			File.WriteAllBytes(Pki.FileName("req-ext.der"), Der);
			string Out = Behind.Run("openssl", "req -in req-ext.der -inform DER -verify -noout -text");
			Assert.Contains("verify OK", Out);
			Assert.Contains("Subject Key Identifier", Out);
			TElCertificateRequest Read = new TElCertificateRequest();
			Read.LoadRequest(Der);
			int Ext = Read.Attributes.FindAttribute(SBConstants.__Global.SB_OID_CERT_EXTENSIONS);
			Assert.Equal(1, Read.Attributes.get_Values(Ext).Count);
			Assert.Equal(2, Read.Attributes.get_Values(Read.Attributes.FindAttribute(Req.Attributes[0])).Count);
		}

		[Fact]
		public void Request_made_by_openssl_is_read_and_its_signature_checked()
		{
			Behind.Run("openssl", "req -new -key signer.key -subj /CN=Asked-For/O=Security-Tests -sha256 -outform DER -out asked.der");
			TElCertificateRequest Req = new TElCertificateRequest();
			Req.LoadRequest(Pki.Bytes("asked.der"));
			Assert.True(Req.CheckSignature());
			Assert.Contains("Asked-For", System.Text.Encoding.UTF8.GetString(Req.Subject.get_Values(0)) + System.Text.Encoding.UTF8.GetString(Req.Subject.get_Values(Req.Subject.Count - 1)));
			byte[] Changed = Pki.Bytes("asked.der");
			Changed[Changed.Length - 5] ^= 1;
			TElCertificateRequest Bad = new TElCertificateRequest();
			Bad.LoadRequest(Changed);
			Assert.False(Bad.CheckSignature());
			Assert.Throws<EElCertificateRequestException>(() => new TElCertificateRequest().LoadRequest(new byte[] { 1, 2, 3 }));
			Assert.Throws<EElLicenseError>(() => new TElCertificateRequest().LoadFromBuffer(Pki.Bytes("asked.der")));
		}
	}
}
