using System;
using System.IO;
using System.Reflection;
using System.Text;
using SBCustomCertStorage;
using SBMessages;
using SBPKCS7;
using SBX509;
using Xunit;

namespace Security.Tests.X509
{
	/// PKCS#7 signed data made here checked by openssl, and openssl's checked here.
	public class Pkcs7Tests
	{
		const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;

		/// TElPKCS7Message.LoadFromBuffer after its licence check.
		static TElPKCS7Message Load(byte[] der)
		{
			var m = new TElPKCS7Message();
			var tree = typeof(TElPKCS7Message).GetField("FMessage", Any).GetValue(m);
			Assert.NotEqual(-1, (int)tree.GetType().GetMethod("LoadFromBufferSingle", new[] { typeof(byte[]) }).Invoke(tree, new object[] { der }));
			Assert.Equal(0, (int)typeof(TElPKCS7Message).GetMethod("ProcessMessage", Any).Invoke(m, null));
			return m;
		}

		static TElX509Certificate MakeSigner(string d)
		{
			Behind.OpenSsl(d, "req -x509 -newkey rsa:2048 -nodes -keyout k.pem -out c.pem -days 30 -subj /CN=Signer -sha256");
			Behind.OpenSsl(d, "rsa -in k.pem -traditional -outform DER -out k.der");
			Behind.OpenSsl(d, "x509 -in c.pem -outform DER -out c.der");
			var cert = Behind.LoadCert(File.ReadAllBytes(Path.Combine(d, "c.der")));
			Behind.ImportKey(cert, File.ReadAllBytes(Path.Combine(d, "k.der")));
			return cert;
		}

		[Fact]
		public void SignedDataRoundTripsWithOpenSsl()
		{
			string d = Behind.TempDir();
			var cert = MakeSigner(d);
			var storage = new TElMemoryCertStorage();
			Behind.Put(storage, cert);
			// the certificates go without the message: including them clones them, past a licence check
			var signer = new TElMessageSigner { CertStorage = storage, IncludeCertificates = false };
			byte[] content = Encoding.ASCII.GetBytes("the signed content");
			byte[] sig = Behind.Sized((buf, size) => { int r = signer.Sign(content, ref buf, ref size, false); Assert.True(r == 0 || buf == null, r + " " + signer.ErrorInfo); return size; });
			File.WriteAllBytes(Path.Combine(d, "sig.p7"), sig);
			Assert.Contains("the signed content", Behind.OpenSsl(d, "cms -verify -inform DER -in sig.p7 -CAfile c.pem -certfile c.pem"));

			// openssl's detached signature, checked by the verifier's own code
			File.WriteAllBytes(Path.Combine(d, "data"), content);
			Behind.OpenSsl(d, "cms -sign -binary -nocerts -in data -signer c.pem -inkey k.pem -outform DER -out det.p7");
			var msg = Load(File.ReadAllBytes(Path.Combine(d, "det.p7")));
			Assert.Equal(TSBPKCS7ContentType.ctSignedData, msg.ContentType);
			Assert.Equal(1, msg.SignedData.SignerCount);
			var signerInfo = msg.SignedData[0];
			Assert.Equal(cert.SerialNumber, SBUtils.__Global.TrimParam(signerInfo.Issuer.SerialNumber));
			Assert.True(signerInfo.AuthenticatedAttributes.Count >= 3);
			// loaded again into the same message, the signer list holds that message's signer only
			Assert.Equal(0, msg.LoadFromBufferChecked(File.ReadAllBytes(Path.Combine(d, "det.p7"))));
			Assert.Equal(1, msg.SignedData.SignerCount);
			// the signature over the signed attributes, checked with the certificate's key
			var rsa = new SBPublicKeyCrypto.TElRSAPublicKeyCrypto { KeyMaterial = cert.KeyMaterial };
			byte[] plain = signerInfo.AuthenticatedAttributesPlain;
			Assert.Equal(SBPublicKeyCrypto.TSBPublicKeyVerificationResult.pkvrSuccess,
				rsa.VerifyDetached(plain, 0, plain.Length, signerInfo.EncryptedDigest, 0, signerInfo.EncryptedDigest.Length));
		}

		[Fact]
		public void DigestedDataFromOpenSslKeepsItsContentAndDigest()
		{
			string d = Behind.TempDir();
			byte[] content = Encoding.ASCII.GetBytes("the digested content");
			File.WriteAllBytes(Path.Combine(d, "data"), content);
			Behind.OpenSsl(d, "cms -digest_create -binary -md sha256 -in data -outform DER -out dig.p7");
			var msg = Load(File.ReadAllBytes(Path.Combine(d, "dig.p7")));
			Assert.Equal(TSBPKCS7ContentType.ctDigestedData, msg.ContentType);
			Assert.Equal(content, msg.DigestedData.Content);
			Assert.Equal(System.Security.Cryptography.SHA256.Create().ComputeHash(content), msg.DigestedData.Digest);
		}

		[Fact]
		public void LoadingAMessageIsRefusedWithoutALicence()
		{
			Assert.Throws<SBUtils.EElLicenseError>(() => new TElPKCS7Message().LoadFromBuffer(new byte[] { 0x30, 0x03, 0x02, 0x01, 0x01 }));
		}
	}
}
