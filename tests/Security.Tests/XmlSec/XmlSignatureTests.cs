using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Security.Tests.X509;
using SBXMLCore;
using SBXMLSec;
using SBXMLSig;
using SBXMLTransform;
using Security.Tests.Xml;
using Xunit;

namespace Security.Tests.XmlSec
{
	public class XmlSignatureTests
	{
		const string Order = "<order id=\"7\"><item qty=\"2\">pen</item></order>";

		static TElXMLKeyInfoHMACData HMACKey(string Secret)
		{
			var key = new TElXMLKeyInfoHMACData(true);
			key.Key.Key = Encoding.ASCII.GetBytes(Secret);
			return key;
		}

		/// An enveloped signature over the whole document (or an enveloping one over the order element,
		/// referenced by its Id), signed with KeyData, as the signer saves it.
		internal static string Sign(TElXMLKeyInfoData KeyData, short MethodType, short Method, short SignatureType = SBXMLSec.__Global.xstEnveloped, SBXMLAdESIntf.TElXAdESSigner XAdES = null)
		{
			bool enveloped = SignatureType == SBXMLSec.__Global.xstEnveloped;
			var doc = XmlDomTests.Load(enveloped ? Order : Order.Replace("<order ", "<order Id=\"data\" "));
			var signer = new TElXMLSigner();
			signer.SignatureType = SignatureType;
			signer.SignatureMethodType = MethodType;
			if (MethodType == SBXMLSec.__Global.xmtMAC)
				signer.MACMethod = Method;
			else
				signer.SignatureMethod = Method;
			var reference = new TElXMLReference();
			reference.DigestMethod = SBXMLSec.__Global.xdmSHA256;
			reference.URI = enveloped ? "" : "#data";
			reference.URINode = doc.DocumentElement;
			if (enveloped)
				reference.TransformChain.Add(new TElXMLEnvelopedSignatureTransform());
			signer.References = new TElXMLReferenceList();
			signer.References.Add(reference);
			signer.KeyData = KeyData;
			signer.XAdESProcessor = XAdES;
			// X.509 key info clones the certificate, whose load is behind the certificate licence check
			signer.IncludeKey = !(KeyData is TElXMLKeyInfoX509Data);
			signer.UpdateReferencesDigest();
			signer.SignLicensed();
			TElXMLDOMNode node = doc.DocumentElement;
			signer.Save(ref node);
			return XmlDomTests.Save(doc);
		}

		/// What a verifier reports for the signature in Xml with KeyData: signature, then references.
		internal static bool Verify(string Xml, TElXMLKeyInfoData KeyData, SBXMLAdESIntf.TElXAdESVerifier XAdES = null)
		{
			var doc = XmlDomTests.Load(Xml);
			var verifier = new TElXMLVerifier();
			verifier.XAdESProcessor = XAdES;
			if (KeyData is TElXMLKeyInfoHMACData)
				verifier.HMACKey = (TElXMLKeyInfoHMACData)KeyData;
			else if (KeyData != null)
				verifier.KeyData = KeyData;
			var sig = doc.DocumentElement.LocalName == "Signature" ? doc.DocumentElement : (TElXMLDOMElement)doc.DocumentElement.GetElementsByTagName("Signature").get_Item(0);
			verifier.Load(sig);
			if (!verifier.ValidateSignatureLicensed())
				return false;
			for (int i = 0; i < verifier.References.Count; i++)
			{
				// the caller hands the document to a same-document reference (URI "")
				if (verifier.References[i].URI == "")
					verifier.References[i].URINode = doc.DocumentElement;
				if (!verifier.ValidateReferenceLicensed(verifier.References[i]))
					return false;
			}
			return true;
		}

		/// A fresh RSA key pair from openssl (PKCS#1) loaded into RSA key data, and its public PEM file.
		internal static TElXMLKeyInfoRSAData RSAKey(out string PublicPem, int Bits = 2048)
		{
			string dir = Behind.TempDir();
			Behind.OpenSsl(dir, "genrsa -traditional -out key.pem " + Bits);
			Behind.OpenSsl(dir, "rsa -in key.pem -pubout -out pub.pem");
			Behind.OpenSsl(dir, "rsa -in key.pem -traditional -outform DER -out key.der");
			PublicPem = Path.Combine(dir, "pub.pem");
			byte[] der = File.ReadAllBytes(Path.Combine(dir, "key.der"));
			var key = new TElXMLKeyInfoRSAData(true);
			// the raw PKCS#1 import that LoadSecret reaches past the PKCS#8 reader's licence check
			key.RSAKeyMaterial.FKey.ImportSecret(der, 0, der.Length, null);
			return key;
		}

		/// xmlsec1's verdict on a signed document, checked with the given PEM public key.
		internal static string XmlSec1Verify(string Xml, string PublicPem, string KeyOption = "--pubkey-pem", string IdOption = "--id-attr:Id order")
		{
			string file = Path.Combine(Path.GetDirectoryName(PublicPem), "signed.xml");
			File.WriteAllText(file, Xml);
			var p = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("xmlsec1", "--verify " + IdOption + " " + KeyOption + " \"" + PublicPem + "\" \"" + file + "\"") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
			if (!p.WaitForExit(10000))
			{
				p.Kill();
				return "xmlsec1 did not end";
			}
			return p.ExitCode == 0 ? "OK" : p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
		}

		// An enveloped RSA-SHA256 signature with the key value in KeyInfo: xmlsec1 accepts
		// it, and the verifier checks it with the key it reads from KeyInfo
		[Fact]
		public void RSAEnvelopedSignatureVerifiesHereAndWithXmlSec1()
		{
			var key = RSAKey(out string pub);
			key.Update();
			string signed = Sign(key, SBXMLSec.__Global.xmtSig, SBXMLSec.__Global.xsmRSA_SHA256);
			Assert.Contains("RSAKeyValue", signed);
			Assert.Equal("OK", XmlSec1Verify(signed, pub));
			Assert.True(Verify(signed, null));
			Assert.False(Verify(signed.Replace(">pen<", ">ink<"), null));
			// RSA-RIPEMD160 names its method as RFC 4051 does
			signed = Sign(key, SBXMLSec.__Global.xmtSig, SBXMLSec.__Global.xsmRSA_RIPEMD160);
			Assert.Equal("OK", XmlSec1Verify(signed, pub));
			Assert.True(Verify(signed, null));
		}

		/// xmlsec1 run in Dir with Args: what it writes, or "failed: " and its errors.
		internal static string XmlSec1(string Dir, string Args)
		{
			var p = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("xmlsec1", Args) { WorkingDirectory = Dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
			string output = p.StandardOutput.ReadToEnd(), errors = p.StandardError.ReadToEnd();
			p.WaitForExit();
			return p.ExitCode == 0 ? output : "failed: " + errors;
		}

		// An enveloped DSA-SHA1 signature: xmlsec1 accepts it and the verifier checks it;
		// the verifier accepts xmlsec1's signature with the same key too
		[Fact]
		public void DSAEnvelopedSignatureVerifiesHereAndWithXmlSec1()
		{
			string dir = Behind.TempDir();
			Behind.OpenSsl(dir, "genpkey -genparam -algorithm DSA -pkeyopt dsa_paramgen_bits:1024 -pkeyopt dsa_paramgen_q_bits:160 -out p.pem");
			Behind.OpenSsl(dir, "genpkey -paramfile p.pem -out key.pem");
			Behind.OpenSsl(dir, "dsa -in key.pem -pubout -out pub.pem");
			Behind.OpenSsl(dir, "dsa -in key.pem -outform DER -out key.der");
			byte[] der = File.ReadAllBytes(Path.Combine(dir, "key.der"));
			var key = new TElXMLKeyInfoDSAData(true);
			key.DSAKeyMaterial.FKey.ImportSecret(der, 0, der.Length, null);
			key.Update();
			string signed = Sign(key, SBXMLSec.__Global.xmtSig, SBXMLSec.__Global.xsmDSS);
			Assert.Equal("OK", XmlSec1Verify(signed, Path.Combine(dir, "pub.pem")));
			Assert.True(Verify(signed, null));
			Assert.False(Verify(signed.Replace(">pen<", ">ink<"), null));
			// our signature made a template again: xmlsec1 fills in its value and the key
			File.WriteAllText(Path.Combine(dir, "tpl.xml"), Regex.Replace(signed, "<ds:SignatureValue>.*</ds:KeyInfo>", "<ds:SignatureValue/><ds:KeyInfo><ds:KeyValue/></ds:KeyInfo>"));
			string theirs = XmlSec1(dir, "--sign --privkey-pem key.pem tpl.xml");
			Assert.StartsWith("<?xml", theirs);
			Assert.True(Verify(theirs, null));
		}

		// An enveloping RSA-SHA256 signature holds the order in its Object: xmlsec1 and the
		// verifier accept it; a changed order inside the signature fails
		[Fact]
		public void RSAEnvelopingSignatureVerifiesHereAndWithXmlSec1()
		{
			var key = RSAKey(out string pub);
			key.Update();
			string signed = Sign(key, SBXMLSec.__Global.xmtSig, SBXMLSec.__Global.xsmRSA_SHA256, SBXMLSec.__Global.xstEnveloping);
			Assert.StartsWith("<ds:Signature", signed);
			Assert.Contains("<ds:Object><order Id=\"data\"", signed);
			Assert.Equal("OK", XmlSec1Verify(signed, pub));
			Assert.True(Verify(signed, null));
			Assert.False(Verify(signed.Replace(">pen<", ">ink<"), null));
			// its reference, loaded and written again, keeps its URI
			var doc = XmlDomTests.Load(signed);
			var reference = new TElXMLReference();
			reference.LoadFromXML(SBXMLSec.__Global.FindChildElementSig(SBXMLSec.__Global.FindChildElementSig(doc.DocumentElement, "SignedInfo"), "Reference"));
			Assert.Equal("#data", reference.SaveToXML(doc, null).get_AttribStrings("URI"));
		}

		// An enveloped HMAC-SHA256 signature is made and checked; a changed document or key fails
		[Fact]
		public void HMACEnvelopedSignatureVerifies()
		{
			string signed = Sign(HMACKey("secret"), SBXMLSec.__Global.xmtMAC, 3);
			Assert.Contains("hmac-sha256", signed);
			Assert.True(Verify(signed, HMACKey("secret")));
			Assert.False(Verify(signed, HMACKey("other")));
			Assert.False(Verify(signed.Replace(">pen<", ">ink<"), HMACKey("secret")));
		}

		// a reference whose data can't be found fails the save instead of signing without its digest
		[Fact]
		public void SaveReportsAReferenceItCannotDigest()
		{
			var signer = new TElXMLSigner { SignatureType = SBXMLSec.__Global.xstEnveloped, SignatureMethodType = SBXMLSec.__Global.xmtMAC, MACMethod = 3, KeyData = HMACKey("secret") };
			signer.References = new TElXMLReferenceList();
			signer.References.Add(new TElXMLReference { URI = "#missing" });
			signer.SignLicensed();
			TElXMLDOMNode node = XmlDomTests.Load(Order).DocumentElement;
			Assert.Throws<SBXMLDefs.EElXMLSecurityError>(() => signer.Save(ref node));
		}

		// C14N#WithComments after C14N keeps no comments, as the first step removed them
		[Fact]
		public void CanonicalizationStepsMergeWithoutTheRemovedComments()
		{
			var chain = new TElXMLTransformChain();
			chain.AddCanonicalizationTransform(1);
			chain.AddCanonicalizationTransform(2);
			Assert.Equal("<a><b>x</b></a>", Encoding.UTF8.GetString(chain.TransformData(XmlDomTests.Load("<a><!--note--><b>x</b></a>").DocumentElement)));
			// a transform run on its own keeps its algorithm and its properties
			var enveloped = new TElXMLEnvelopedSignatureTransform();
			enveloped.TransformData(XmlDomTests.Load("<a><b>x</b></a>").DocumentElement, null);
			Assert.Equal("http://www.w3.org/2000/09/xmldsig#enveloped-signature", enveloped.SaveToXML(new TElXMLDOMDocument(), null).get_AttribStrings("Algorithm"));
			Assert.True(SBUtils.TElSet.op_In((object)(short)2, enveloped.FTransformProperties));
		}

		// RSA-PSS parameters leave out a SaltLength equal to the digest size, and read that size back
		[Fact]
		public void RSAPSSParametersKeepTheirSaltLength()
		{
			var pss = new TElXMLRSAPSSParameters { DigestMethod = SBXMLSec.__Global.xdmSHA512, SaltLength = 64 };
			var element = pss.SaveToXML(new TElXMLDOMDocument(), null);
			Assert.Null(SBXMLUtils.__Global.FindChildElement(element, "SaltLength", "http://www.w3.org/2007/05/xmldsig-more#", "pss"));
			var read = new TElXMLRSAPSSParameters();
			read.LoadFromXML(element);
			Assert.Equal(64, read.SaltLength);
		}

		// the licence check refuses signing and verifying without a key
		[Fact]
		public void SigningAndVerifyingNeedTheLicence()
		{
			Assert.Throws<SBUtils.ESecureBlackboxError>(() => new TElXMLSigner().Sign());
			Assert.Throws<SBUtils.ESecureBlackboxError>(() => new TElXMLVerifier().ValidateSignature());
		}
	}
}
