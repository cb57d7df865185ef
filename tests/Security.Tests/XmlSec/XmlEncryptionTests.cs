using System.IO;
using System.Text.RegularExpressions;
using SBXMLCore;
using SBXMLEnc;
using SBXMLSec;
using Security.Tests.Xml;
using Xunit;

namespace Security.Tests.XmlSec
{
	public class XmlEncryptionTests
	{
		const string Order = "<order id=\"7\"><item qty=\"2\">pen</item></order>";
		const string Item = "<item qty=\"2\">pen</item>";

		static TElXMLKeyInfoSymmetricData AESKey(int Bytes)
		{
			var key = new TElXMLKeyInfoSymmetricData(true);
			var k = new byte[Bytes];
			new System.Random(Bytes).NextBytes(k);
			key.Key.Key = k;
			return key;
		}

		/// The order with its item element replaced by EncryptedData: an AES-256 content key sent
		/// under KEK by key transport (RSA) or key wrap (AES).
		static string EncryptItem(TElXMLKeyInfoData KEK, short KeyEncryptionType, short Method)
		{
			var doc = XmlDomTests.Load(Order);
			var item = doc.DocumentElement.FirstChild;
			var encryptor = new TElXMLEncryptor();
			encryptor.EncryptedDataType = TSBXMLEncryptedDataType.xedtElement;
			encryptor.EncryptionMethod = TSBXMLSymEncrMethod.semAES;
			var content = new TElXMLKeyInfoSymmetricData(true);
			content.Key.Generate(256);
			content.Key.GenerateIV(128);
			encryptor.KeyData = content;
			encryptor.EncryptKey = true;
			encryptor.KeyEncryptionType = KeyEncryptionType;
			if (KeyEncryptionType == TSBXMLKeyEncrType.ketRSA)
				encryptor.KeyTransportMethod = Method;
			else
				encryptor.KeyWrapMethod = Method;
			encryptor.KeyEncryptionKeyData = KEK;
			encryptor.EncryptLicensed(item);
			doc.DocumentElement.ReplaceChild(encryptor.Save(doc), item);
			return XmlDomTests.Save(doc);
		}

		/// The decryptor's result for the EncryptedData in Xml with KEK, and the element it gives back.
		static int DecryptItem(string Xml, TElXMLKeyInfoData KEK, out string Element)
		{
			var doc = XmlDomTests.Load(Xml);
			var decryptor = new TElXMLDecryptor();
			decryptor.KeyEncryptionKeyData = KEK;
			decryptor.Load((TElXMLDOMElement)doc.DocumentElement.FirstChild);
			int result = decryptor.DecryptLicensed(doc);
			Element = result == SBXMLEnc.__Global.SB_XML_ENC_ERROR_OK ? decryptor.DecryptedNode.OuterXML : null;
			return result;
		}

		// An element encrypted with AES-256-CBC, its key sent by RSA-OAEP: xmlsec1 decrypts
		// it with the private key, and so does the decryptor
		[Fact]
		public void RSAOAEPKeyTransportDecryptsHereAndWithXmlSec1()
		{
			var key = XmlSignatureTests.RSAKey(out string pub);
			key.Update();
			string encrypted = EncryptItem(key, TSBXMLKeyEncrType.ketRSA, TSBXMLRSAKeyTransportMethod.rktmOAEP);
			Assert.DoesNotContain(">pen<", encrypted);
			Assert.Contains("rsa-oaep-mgf1p", encrypted);
			string file = Path.Combine(Path.GetDirectoryName(pub), "enc.xml");
			File.WriteAllText(file, encrypted);
			var p = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("xmlsec1", "--decrypt --enabled-key-data enc-key,key-name --privkey-pem \"" + Path.Combine(Path.GetDirectoryName(pub), "key.pem") + "\" \"" + file + "\"") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
			// the EncryptedKey's KeyInfo holds the public key value: xmlsec1 is told to take its own private key
			if (!p.WaitForExit(10000))
				p.Kill();
			Assert.Contains(Order, p.StandardOutput.ReadToEnd());
			Assert.Equal(SBXMLEnc.__Global.SB_XML_ENC_ERROR_OK, DecryptItem(encrypted, key, out string element));
			Assert.Equal(Item, element);
		}

		// RSA-OAEP key transport decrypts every time: about one round in 256 has a masked
		// seed beginning with a zero byte (a decoded block shorter than k-1), which 1200 rounds meet
		[Fact]
		public void RSAOAEPKeyTransportDecryptsEveryRound()
		{
			var key = XmlSignatureTests.RSAKey(out _, 768);
			key.Update();
			for (int i = 0; i < 1200; i++)
				Assert.Equal(SBXMLEnc.__Global.SB_XML_ENC_ERROR_OK, DecryptItem(EncryptItem(key, TSBXMLKeyEncrType.ketRSA, TSBXMLRSAKeyTransportMethod.rktmOAEP), key, out _));
		}

		// AES key wrap: the right key-encryption key gives the element back, another fails
		[Fact]
		public void AESKeyWrapDecryptsOnlyWithTheRightKey()
		{
			string encrypted = EncryptItem(AESKey(16), TSBXMLKeyEncrType.ketSymmetric, TSBXMLKeyWrapMethod.kwmAES128);
			Assert.Contains("kw-aes128", encrypted);
			Assert.Equal(SBXMLEnc.__Global.SB_XML_ENC_ERROR_OK, DecryptItem(encrypted, AESKey(16), out string element));
			Assert.Equal(Item, element);
			var other = AESKey(16);
			other.Key.Key[0] ^= 1;
			Assert.NotEqual(SBXMLEnc.__Global.SB_XML_ENC_ERROR_OK, DecryptItem(encrypted, other, out element));
		}

		// 3DES key wrap (RFC 3217): xmlsec1 decrypts ours with the key-encryption key; the
		// decryptor opens ours, and what xmlsec1 encrypts (random padding) with ours as template
		[Fact]
		public void TripleDESKeyWrapDecryptsHereAndWithXmlSec1()
		{
			var kek = AESKey(24);
			string encrypted = EncryptItem(kek, TSBXMLKeyEncrType.ketSymmetric, TSBXMLKeyWrapMethod.kwm3DES);
			Assert.Contains("kw-tripledes", encrypted);
			string dir = Security.Tests.X509.Behind.TempDir();
			File.WriteAllBytes(Path.Combine(dir, "kek.bin"), kek.Key.Key);
			File.WriteAllText(Path.Combine(dir, "enc.xml"), encrypted);
			File.WriteAllText(Path.Combine(dir, "order.xml"), Order);
			File.WriteAllText(Path.Combine(dir, "tpl.xml"), Regex.Replace(encrypted, "<CipherValue>[^<]*</CipherValue>", "<CipherValue/>"));
			Assert.Contains(Order, XmlSignatureTests.XmlSec1(dir, "--decrypt --deskey kek.bin enc.xml"));
			Assert.Equal(SBXMLEnc.__Global.SB_XML_ENC_ERROR_OK, DecryptItem(encrypted, kek, out string element));
			Assert.Equal(Item, element);
			string theirs = XmlSignatureTests.XmlSec1(dir, "--encrypt --deskey kek.bin --session-key aes-256 --xml-data order.xml --node-name item tpl.xml");
			Assert.Equal(SBXMLEnc.__Global.SB_XML_ENC_ERROR_OK, DecryptItem(theirs, kek, out element));
			Assert.Equal(Item, element);
		}

		// A DerivedKey with a PBKDF2 method (XML Encryption 1.1) gives the PBKDF2-HMAC-SHA256
		// key of "password" and "salt" in 4096 rounds (as Python's hashlib.pbkdf2_hmac gives it)
		[Fact]
		public void PBKDF2DerivedKeyIsDerived()
		{
			var key = new TElXMLKeyInfoDerivedKeyData(true);
			key.LoadFromXML(XmlDomTests.Load("<DerivedKey xmlns=\"http://www.w3.org/2009/xmlenc11#\"><KeyDerivationMethod Algorithm=\"http://www.w3.org/2009/xmlenc11#pbkdf2\"><PBKDF2-params><Salt><Specified>c2FsdA==</Specified></Salt><IterationCount>4096</IterationCount><KeyLength>32</KeyLength><PRF Algorithm=\"http://www.w3.org/2001/04/xmldsig-more#hmac-sha256\"/></PBKDF2-params></KeyDerivationMethod></DerivedKey>").DocumentElement);
			key.Derive(System.Text.Encoding.ASCII.GetBytes("password"), 32);
			Assert.Equal("C5E478D59288C841AA530DB6845C4C8D962893A001CE4E11A4963873AA98134A", System.BitConverter.ToString(key.Key.Key).Replace("-", ""));
		}

		// the licence check refuses encrypting and decrypting without a key
		[Fact]
		public void EncryptingAndDecryptingNeedTheLicence()
		{
			var doc = XmlDomTests.Load(Order);
			Assert.Throws<SBUtils.ESecureBlackboxError>(() => new TElXMLEncryptor().Encrypt(doc.DocumentElement));
			Assert.Throws<SBUtils.ESecureBlackboxError>(() => new TElXMLDecryptor().Decrypt(doc));
		}
	}
}
