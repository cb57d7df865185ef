using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using SBDC;
using SBRDN;
using Security.Tests.X509.Messages;
using Xunit;

namespace Security.Tests.DC
{
	/// <summary>
	/// The DC server's own signing handlers sign a remote hash with a certificate of their
	/// storage (Sign after its licence check): PKCS#1 over the hash, and a detached PKCS#7 whose
	/// message digest is the hash, time-stamped by the tree's TSA; the signing certificate goes back
	/// in Keys.
	/// </summary>
	public class DCSignHandlersTests
	{
		static readonly byte[] Content = System.Text.Encoding.ASCII.GetBytes("signed remotely\n");

		static byte[] SigningCertificate(TElRelativeDistinguishedName Keys)
		{
			for (int i = 0; i < Keys.Count; i++)
				if (SBUtils.__Global.CompareContent(Keys.get_OIDs(i), SBDCPKIConstants.__Global.SB_OID_DC_SIGNING_CERTIFICATE))
					return Keys.get_Values(i);
			return null;
		}

		[Fact]
		public void X509AndPKCS7HandlersSignARemoteHash()
		{
			byte[] hash = SHA256.Create().ComputeHash(Content);
			byte[] sha256 = SBConstants.__Global.SB_OID_SHA256;

			var x509 = new SBDCPKI.TElDCX509SignOperationHandler { CertStorage = CmsTests.Storage(Pki.Cert("signer")) };
			var keys = new TElRelativeDistinguishedName();
			byte[] pkcs1 = x509.SignChecked(hash, sha256, TSBDCRequestedCertificatesOption.rcoSignerOnly, new TElRelativeDistinguishedName(), new TElRelativeDistinguishedName(), keys, new TElRelativeDistinguishedName());
			var cert = new X509Certificate2(SigningCertificate(keys));
			Assert.Contains("CN=Messages-signer", cert.Subject);
			Assert.True(cert.GetRSAPublicKey().VerifyHash(hash, pkcs1, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));

			// the request's parameters: a time-stamp from the tree's TSA (on loopback HTTP); the
			// certificate stays out of the message (copying it in reads it past the certificate's licence
			// check), openssl gets it with -certfile
			var pars = new SBDCDef.TElDCPKCS7SignParameters { IncludeCertsToSgnData = false, Timestamp = true };
			var input = new TElRelativeDistinguishedName();
			pars.SaveToRDN(input);
			var pkcs7 = new SBDCPKCS7.TElDCPKCS7SignOperationHandler { CertStorage = CmsTests.Storage(Pki.Cert("signer")) };
			SBTSPServer.TElFileTSPServer tsa = TspTests.Authority();
			using (var host = new LoopbackHttp(r => TspTests.Answer(tsa, r), "application/timestamp-reply"))
			{
				pkcs7.OnTSPClientNeeded += (object s, byte[] id, ref SBTSPClient.TElCustomTSPClient c, ref bool ok) => c = new CmsTests.LoopbackTSPClient { Host = host };
				File.WriteAllBytes(Pki.FileName("dc.p7s"), pkcs7.SignChecked(hash, sha256, TSBDCRequestedCertificatesOption.rcoSignerOnly, new TElRelativeDistinguishedName(), input, new TElRelativeDistinguishedName(), new TElRelativeDistinguishedName()));
			}
			File.WriteAllBytes(Pki.FileName("dc.txt"), Content);
			Assert.Contains("Verification successful", Behind.Run("openssl", "cms -verify -binary -inform DER -in dc.p7s -content dc.txt -certfile signer.pem -CAfile ca.pem -out dc.out"));
			Assert.Contains("id-smime-aa-timeStampToken", Behind.Run("openssl", "cms -cmsout -print -inform DER -in dc.p7s"));
		}

		[Fact]
		public void PKCS7HandlerSignsWithTheChosenOfTwoKeys()
		{
			// two certificates with keys; the request names the signer's
			byte[] hash = SHA256.Create().ComputeHash(Content);
			var chosen = new TElRelativeDistinguishedName();
			chosen.Count = 1;
			chosen.set_OIDs(0, SBConstants.__Global.SB_CERT_OID_COMMON_NAME);
			chosen.set_Values(0, System.Text.Encoding.ASCII.GetBytes("Messages-signer"));
			var input = new TElRelativeDistinguishedName();
			new SBDCDef.TElDCPKCS7SignParameters { IncludeCertsToSgnData = false }.SaveToRDN(input);
			var pkcs7 = new SBDCPKCS7.TElDCPKCS7SignOperationHandler { CertStorage = CmsTests.Storage(Pki.Cert("tsa"), Pki.Cert("signer")) };
			File.WriteAllBytes(Pki.FileName("dc-chosen.p7s"), pkcs7.SignChecked(hash, SBConstants.__Global.SB_OID_SHA256, TSBDCRequestedCertificatesOption.rcoSignerOnly, chosen, input, new TElRelativeDistinguishedName(), new TElRelativeDistinguishedName()));
			File.WriteAllBytes(Pki.FileName("dc.txt"), Content);
			Assert.Contains("Verification successful", Behind.Run("openssl", "cms -verify -binary -inform DER -in dc-chosen.p7s -content dc.txt -certfile signer.pem -CAfile ca.pem -out dc.out"));
		}

		[Fact]
		public void HandlersRefuseWithoutAPrivateKeyOrAStorageOrALicenceKey()
		{
			var none = new TElRelativeDistinguishedName();
			var x509 = new SBDCPKI.TElDCX509SignOperationHandler { CertStorage = CmsTests.Storage(Pki.Cert("signer", false)) };
			Assert.Contains("No signing certificate", Assert.ThrowsAny<SBDCServer.EElDCServerError>(() => x509.SignChecked(new byte[32], SBConstants.__Global.SB_OID_SHA256, TSBDCRequestedCertificatesOption.rcoSignerOnly, none, none, none, none)).Message);
			Assert.Throws<SBUtils.EElLicenseError>(() => x509.Sign(new byte[32], SBConstants.__Global.SB_OID_SHA256, TSBDCRequestedCertificatesOption.rcoSignerOnly, none, none, none, none));
			var pkcs7 = new SBDCPKCS7.TElDCPKCS7SignOperationHandler();
			Assert.Contains("No signing certificate", Assert.ThrowsAny<SBDCServer.EElDCServerError>(() => pkcs7.SignChecked(new byte[32], SBConstants.__Global.SB_OID_SHA256, TSBDCRequestedCertificatesOption.rcoSignerOnly, none, none, none, none)).Message);
		}
	}
}
