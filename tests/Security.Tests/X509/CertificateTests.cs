using System;
using System.IO;
using System.Text;
using SBPublicKeyCrypto;
using SBUtils;
using SBX509;
using Xunit;

namespace Security.Tests.X509
{
	/// Certificates made by openssl read, checked and used for signing, and a
	/// certificate generated here that openssl accepts.
	public class CertificateTests
	{
		static byte[] Pem2Der(string path, string label)
		{
			string t = File.ReadAllText(path);
			int b = t.IndexOf("-----BEGIN " + label + "-----") + 16 + label.Length;
			return Convert.FromBase64String(t.Substring(b, t.IndexOf("-----END " + label) - b));
		}

		static byte[] SignDetached(TElPublicKeyCrypto c, byte[] data)
		{
			return Behind.Sized((buf, size) => { c.SignDetached(data, 0, data.Length, ref buf, 0, ref size); return size; });
		}

		[Fact]
		public void LoadingACertificateIsRefusedWithoutALicence()
		{
			var c = new TElX509Certificate(null);
			Assert.Throws<EElLicenseError>(() => c.LoadFromBuffer(new byte[] { 0x30, 0x03, 0x02, 0x01, 0x01 }));
		}

		[Fact]
		public void RsaCertificateFromOpenSslIsReadValidatedAndSignsWithItsKey()
		{
			string d = Behind.TempDir();
			Behind.OpenSsl(d, "req -x509 -newkey rsa:2048 -nodes -keyout k.pem -out c.pem -days 30 -subj /CN=Alice/O=Example -sha256");
			Behind.OpenSsl(d, "rsa -in k.pem -traditional -outform DER -out k.der");
			byte[] der = Pem2Der(Path.Combine(d, "c.pem"), "CERTIFICATE");
			var cert = Behind.LoadCert(der);
			Assert.Equal("Alice", cert.SubjectName.CommonName);
			Assert.Equal(0, cert.PublicKeyAlgorithm);
			Assert.Equal(8, cert.SignatureAlgorithm);
			Assert.Equal(2048, cert.GetPublicKeySize());
			Assert.True(cert.ValidateWithCA(cert));
			der[der.Length - 5] ^= 1;
			Assert.False(Behind.LoadCert(der).ValidateWithCA(cert));

			Behind.ImportKey(cert, File.ReadAllBytes(Path.Combine(d, "k.der")));
			Assert.True(cert.PrivateKeyExists);
			var rsa = new TElRSAPublicKeyCrypto();
			rsa.KeyMaterial = cert.KeyMaterial;
			rsa.HashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA256;
			byte[] data = Encoding.ASCII.GetBytes("signed by us");
			byte[] sig = SignDetached(rsa, data);
			File.WriteAllBytes(Path.Combine(d, "data"), data);
			File.WriteAllBytes(Path.Combine(d, "sig"), sig);
			Behind.OpenSsl(d, "x509 -in c.pem -pubkey -noout -out pub.pem");
			Assert.Contains("Verified OK", Behind.OpenSsl(d, "dgst -sha256 -verify pub.pem -signature sig data"));
			Assert.Equal(TSBPublicKeyVerificationResult.pkvrSuccess, rsa.VerifyDetached(data, 0, data.Length, sig, 0, sig.Length));
			// RSA-PSS with the same key, checked by openssl
			var pss = new TElRSAPublicKeyCrypto(SBConstants.__Global.SB_OID_RSAPSS) { KeyMaterial = cert.KeyMaterial, HashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA256 };
			File.WriteAllBytes(Path.Combine(d, "pss"), SignDetached(pss, data));
			Assert.Contains("Verified OK", Behind.OpenSsl(d, "dgst -sha256 -sigopt rsa_padding_mode:pss -sigopt rsa_pss_saltlen:32 -verify pub.pem -signature pss data"));
			data[0] ^= 1;
			Assert.Equal(TSBPublicKeyVerificationResult.pkvrInvalidSignature, rsa.VerifyDetached(data, 0, data.Length, sig, 0, sig.Length));
		}

		[Fact]
		public void EcCertificateAndEcdsaSignaturesInteroperateWithOpenSsl()
		{
			string d = Behind.TempDir();
			Behind.OpenSsl(d, "req -x509 -newkey ec -pkeyopt ec_paramgen_curve:P-384 -nodes -keyout k.pem -out c.pem -days 30 -subj /CN=Bob -sha384");
			Behind.OpenSsl(d, "ec -in k.pem -outform DER -out k.der");
			var cert = Behind.LoadCert(Pem2Der(Path.Combine(d, "c.pem"), "CERTIFICATE"));
			Assert.Equal(21, cert.PublicKeyAlgorithm);
			Assert.Equal(25102, ((TElECKeyMaterial)cert.KeyMaterial).Curve);
			Assert.True(cert.ValidateWithCA(cert));

			File.WriteAllBytes(Path.Combine(d, "data"), Encoding.ASCII.GetBytes("from openssl"));
			Behind.OpenSsl(d, "dgst -sha384 -sign k.pem -out sig data");
			var ecdsa = new TElECDSAPublicKeyCrypto(18, null);
			ecdsa.KeyMaterial = cert.KeyMaterial;
			byte[] data = File.ReadAllBytes(Path.Combine(d, "data"));
			byte[] theirs = File.ReadAllBytes(Path.Combine(d, "sig"));
			Assert.Equal(TSBPublicKeyVerificationResult.pkvrSuccess, ecdsa.VerifyDetached(data, 0, data.Length, theirs, 0, theirs.Length));

			Behind.ImportKey(cert, File.ReadAllBytes(Path.Combine(d, "k.der")));
			Assert.True(cert.KeyMaterial.Valid);
			File.WriteAllBytes(Path.Combine(d, "sig2"), SignDetached(ecdsa, data));
			Behind.OpenSsl(d, "x509 -in c.pem -pubkey -noout -out pub.pem");
			Assert.Contains("Verified OK", Behind.OpenSsl(d, "dgst -sha384 -verify pub.pem -signature sig2 data"));
		}

		[Fact]
		public void GeneratedSelfSignedCertificateIsAcceptedByOpenSsl()
		{
			var cert = new TElX509Certificate(null);
			cert.SubjectRDN.Add(new byte[] { 0x55, 0x04, 0x03 }, Encoding.UTF8.GetBytes("Generated"), 12);
			cert.ValidFrom = DateTime.UtcNow.AddDays(-1);
			cert.ValidTo = DateTime.UtcNow.AddDays(10);
			cert.GenerateCertificate(8, 32);
			Assert.True(cert.PrivateKeyExists);
			Assert.True(cert.SelfSigned);
			Assert.True(cert.ValidateWithCA(cert));
			Assert.True(cert.SaveToBufferPEM(out byte[] pem, ""));
			string d = Behind.TempDir();
			File.WriteAllBytes(Path.Combine(d, "c.pem"), pem);
			Assert.Contains("c.pem: OK", Behind.OpenSsl(d, "verify -CAfile c.pem c.pem"));
			Assert.Contains("CN = Generated", Behind.OpenSsl(d, "x509 -in c.pem -noout -subject -nameopt oneline"));
			// openssl's Base64 of the DER loads back (LoadFromBuffer after its check)
			Behind.OpenSsl(d, "x509 -in c.pem -outform DER -out c.der");
			Behind.OpenSsl(d, "base64 -in c.der -out c.b64");
			byte[] b64 = File.ReadAllBytes(Path.Combine(d, "c.b64"));
			var back = new TElX509Certificate(null);
			back.LoadFromBufferChecked(b64, 0, b64.Length);
			Assert.Equal(File.ReadAllBytes(Path.Combine(d, "c.der")), back.CertificateBinary);
		}

		[Fact]
		public void GenerationRefusesAlgorithmsItCannotSignWith()
		{
			var cert = new TElX509Certificate(null);
			Assert.ThrowsAny<Exception>(() => cert.GenerateCertificate(99, 32));
			// a DH key can't sign its own certificate
			Assert.ThrowsAny<Exception>(() => cert.GenerateCertificate(6, 16));
		}
	}
}
