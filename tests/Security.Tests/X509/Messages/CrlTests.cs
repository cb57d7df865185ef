using System;
using System.IO;
using SBCRL;
using SBX509;
using Xunit;

namespace Security.Tests.X509.Messages
{
	/// <summary>Revocation lists created, signed, read and checked (each entry starts behind its licence check).</summary>
	public class CrlTests
	{
		[Fact]
		public void List_signed_by_the_CA_is_read_by_openssl_and_read_back_with_its_entry()
		{
			TElX509Certificate CA = Pki.Cert("ca"), Tsa = Pki.Cert("tsa", false), Signer = Pki.Cert("signer", false);
			TElCertificateRevocationList Crl = new TElCertificateRevocationList();
			Assert.True(Crl.Add(Tsa.SerialNumber) >= 0);
			Assert.Equal(-1, Crl.Add(Tsa.SerialNumber));
			Crl.ThisUpdate = DateTime.UtcNow;
			Crl.NextUpdate = DateTime.UtcNow.AddDays(7);
			byte[] Der = null;
			int Size = 0;
			Crl.SaveSignedCRL(ref Der, ref Size, CA);
			Der = new byte[Size];
			Assert.Equal(0, Crl.SaveSignedCRL(ref Der, ref Size, CA));
			File.WriteAllBytes(Pki.FileName("own.crl"), SBUtils.__Global.CloneBuffer(Der, 0, Size));
			string Text = Behind.Run("openssl", "crl -inform DER -in own.crl -CAfile ca.pem -noout -text");
			Assert.Contains("verify OK", Text);
			Assert.Contains(BitConverter.ToString(SBUtils.__Global.TrimParam(Tsa.SerialNumber)).Replace("-", ""), Text.Replace(":", "").ToUpperInvariant());

			TElCertificateRevocationList Read = new TElCertificateRevocationList();
			Assert.Equal(0, Read.LoadCRL(Pki.Bytes("own.crl")));
			Assert.Equal(0, Read.ValidateCRL(CA));
			Assert.True(Read.FindItem(Tsa) >= 0);
			Assert.True(Read.FindItem(Signer) < 0);
			Assert.NotEqual(0, Read.ValidateCRL(Tsa));
		}

		[Fact]
		public void List_signed_with_an_RSA_key_names_SHA256_and_checks_out()
		{
			TElX509Certificate CA = Pki.Cert("ca");
			TElCertificateRevocationList Crl = new TElCertificateRevocationList();
			Crl.ThisUpdate = DateTime.UtcNow;
			byte[] Der = null;
			int Size = -1;
			Assert.Equal(0, Crl.SaveSignedCRL(ref Der, ref Size, CA));
			File.WriteAllBytes(Pki.FileName("sha256.crl"), SBUtils.__Global.CloneBuffer(Der, 0, Size));
			string Text = Behind.Run("openssl", "crl -inform DER -in sha256.crl -CAfile ca.pem -noout -text");
			Assert.Contains("verify OK", Text);
			Assert.Contains("sha256WithRSAEncryption", Text);
			TElCertificateRevocationList Read = new TElCertificateRevocationList();
			Assert.Equal(0, Read.LoadCRL(Pki.Bytes("sha256.crl")));
			Assert.Equal(0, Read.ValidateCRL(Pki.Cert("ca", false)));
		}

		[Fact]
		public void List_made_by_openssl_is_read_and_its_signature_and_entries_checked()
		{
			File.WriteAllText(Pki.FileName("ca.cnf"), "[ca]\ndefault_ca=CA_default\n[CA_default]\ndatabase=index.txt\ncrlnumber=crlnumber\ndefault_md=sha256\ndefault_crl_days=7\n");
			File.WriteAllText(Pki.FileName("index.txt"), "");
			File.WriteAllText(Pki.FileName("crlnumber"), "01\n");
			Behind.Run("openssl", "ca -config ca.cnf -revoke tsa.pem -keyfile ca.key -cert ca.pem");
			Behind.Run("openssl", "ca -config ca.cnf -gencrl -keyfile ca.key -cert ca.pem -out ossl.crl");
			Behind.Run("openssl", "crl -in ossl.crl -outform DER -out ossl.der");
			TElCertificateRevocationList Crl = new TElCertificateRevocationList();
			Assert.Equal(0, Crl.LoadCRL(Pki.Bytes("ossl.der")));
			Assert.Equal(0, Crl.ValidateCRL(Pki.Cert("ca", false)));
			Assert.True(Crl.FindItem(Pki.Cert("tsa", false)) >= 0);
			Assert.Equal(1, Crl.Count);
			Assert.True(Crl.NextUpdate > Crl.ThisUpdate);
			byte[] Changed = Pki.Bytes("ossl.der");
			Changed[Changed.Length - 10] ^= 1;
			Assert.Equal(0, Crl.LoadCRL(Changed));
			Assert.NotEqual(0, Crl.ValidateCRL(Pki.Cert("ca", false)));
			Assert.Throws<SBUtils.EElLicenseError>(() => new TElCertificateRevocationList().LoadFromBuffer(Pki.Bytes("ossl.der")));
		}
	}
}
