using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using SBXMLSAMLCore;
using Security.Tests.XmlSec;
using Xunit;

namespace Security.Tests.Saml
{
	/// <summary>
	/// Assertions signed and verified by TElSAMLSignatureHandler, encrypted and decrypted by
	/// TElSAMLEncryptionHandler, as the elements call them on save and load, past the XML signer's,
	/// verifier's, encryptor's and decryptor's licence checks.
	/// </summary>
	public class SamlSecurityTests
	{
		internal static TElSAMLAssertionElement Assertion(string Subject)
		{
			var assertion = new TElSAMLAssertionElement { ID = "_a1", Version = "2.0", IssueInstant = DateTime.UtcNow };
			assertion.Issuer = new TElSAMLIssuerElement { Value = "http://idp.test" };
			assertion.Subject = new TElSAMLSubjectElement { ID = new TElSAMLNameIDElement { Value = Subject } };
			return assertion;
		}

		internal static string Save(TElSAMLElement Element)
		{
			var doc = new SBXMLCore.TElXMLDOMDocument();
			doc.AppendChild(Element.SaveToXML(doc, null));
			var ms = new MemoryStream();
			doc.SaveToStream(ms);
			return Encoding.UTF8.GetString(ms.ToArray());
		}

		internal static SBXMLCore.TElXMLDOMDocument Load(string Xml)
		{
			var doc = new SBXMLCore.TElXMLDOMDocument();
			doc.LoadFromStream(new MemoryStream(Encoding.UTF8.GetBytes(Xml)));
			return doc;
		}

		/// The assertion signed by the IdP's key, its certificate left out of KeyInfo (read by the
		/// verifier behind the certificate licence check; the SP has it as the IdP's certificate).
		internal static string Signed(TElSAMLAssertionElement Assertion, SBX509.TElX509Certificate Cert)
		{
			Assertion.Handler = new TElSAMLSignatureHandler { Certificate = Cert, FLicensed = true };
			Assertion.Signed = true;
			return Unkeyed(Save(Assertion));
		}

		internal static string Unkeyed(string Xml)
		{
			return Regex.Replace(Xml, "<ds:KeyInfo>.*?</ds:KeyInfo>", "", RegexOptions.Singleline);
		}

		// The IdP's signature over an assertion (enveloped, exclusive c14n, RSA-SHA1) is
		// accepted by xmlsec1 and by the handler on load; a changed subject fails the load; an
		// assertion encrypted for a certificate (AES-256, key sent by RSA) decrypts to the same
		// subject; without a key the XML signer refuses
		[Fact]
		public void AssertionIsSignedVerifiedEncryptedAndDecrypted()
		{
			XadesTests.CertKey(out var cert, out string pem);
			string signed = Signed(Assertion("alice"), cert);
			Assert.Equal("OK", XmlSignatureTests.XmlSec1Verify(signed, pem, "--pubkey-cert-pem", "--id-attr:ID urn:oasis:names:tc:SAML:2.0:assertion:Assertion"));
			var read = new TElSAMLAssertionElement { Handler = new TElSAMLSignatureHandler { Certificate = cert, FLicensed = true } };
			read.LoadFromXML(Load(signed).DocumentElement);
			Assert.True(read.Signed);
			Assert.Equal("alice", ((TElSAMLNameIDElement)read.Subject.ID).Value);
			var forged = new TElSAMLAssertionElement { Handler = new TElSAMLSignatureHandler { Certificate = cert, FLicensed = true } };
			Assert.Throws<EElSAMLError>(() => forged.LoadFromXML(Load(signed.Replace(">alice<", ">mallory<")).DocumentElement));

			var encrypted = new TElSAMLEncryptedAssertionElement { ID = "_a2", Version = "2.0", IssueInstant = DateTime.UtcNow };
			encrypted.Issuer = new TElSAMLIssuerElement { Value = "http://idp.test" };
			encrypted.Subject = new TElSAMLSubjectElement { ID = new TElSAMLNameIDElement { Value = "bob" } };
			encrypted.Handler = new TElSAMLEncryptionHandler { Certificate = cert, FLicensed = true };
			string xml = Save(encrypted);
			Assert.Contains("EncryptedData", xml);
			Assert.DoesNotContain("bob", xml);
			// the recipient's certificate named in the key's KeyInfo is read behind the certificate
			// licence check; the recipient's handler holds it
			var opened = new TElSAMLEncryptedAssertionElement();
			opened.LoadFromXML(Load(Regex.Replace(xml, "<ds:X509Data>.*?</ds:X509Data>", "", RegexOptions.Singleline)).DocumentElement);
			opened.Handler = new TElSAMLEncryptionHandler { Certificate = cert, FLicensed = true };
			opened.Decrypt();
			Assert.True(opened.Decrypted);
			Assert.Equal("bob", ((TElSAMLNameIDElement)opened.Subject.ID).Value);

			var unlicensed = Assertion("carol");
			unlicensed.Handler = new TElSAMLSignatureHandler { Certificate = cert };
			unlicensed.Signed = true;
			Assert.Throws<SBUtils.ESecureBlackboxError>(() => Save(unlicensed));
		}

		// With ValidateCertificate the handler also checks the certificate it verifies
		// with: a self-signed one that nothing trusts is refused, and taken once it is trusted
		[Fact]
		public void CertificateIsValidatedWhenAsked()
		{
			XadesTests.CertKey(out var cert, out _);
			string signed = Signed(Assertion("alice"), cert);
			var handler = new TElSAMLSignatureHandler { Certificate = cert, ValidateCertificate = true, FLicensed = true };
			Assert.Throws<EElSAMLError>(() => new TElSAMLAssertionElement { Handler = handler }.LoadFromXML(Load(signed).DocumentElement));
			handler.OnValidatorPrepared += (object s, ref SBCertValidator.TElX509CertificateValidator v, SBX509.TElX509Certificate c) => v.ImplicitlyTrustSelfSignedCertificates = true;
			new TElSAMLAssertionElement { Handler = handler }.LoadFromXML(Load(signed).DocumentElement);
		}

		// With no certificate set, a signature made with the key that the message carries in
		// its KeyInfo (a key value, no certificate to trust) is not taken
		[Fact]
		public void MessagesOwnKeyIsNotTakenWithoutACertificate()
		{
			var key = XmlSignatureTests.RSAKey(out _);
			key.Update();
			var signer = new TElSAMLSignatureHandler { FLicensed = true };
			signer.OnSignerPrepared += (object s, ref SBXMLSig.TElXMLSigner Signer) => Signer.KeyData = key;
			var assertion = Assertion("alice");
			assertion.Handler = signer;
			assertion.Signed = true;
			string signed = Save(assertion);
			Assert.Contains("RSAKeyValue", signed);
			Assert.Throws<EElSAMLError>(() => new TElSAMLAssertionElement { Handler = new TElSAMLSignatureHandler { FLicensed = true } }.LoadFromXML(Load(signed).DocumentElement));
		}
	}
}
