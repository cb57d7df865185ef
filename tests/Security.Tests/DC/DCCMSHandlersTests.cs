using System.IO;
using System.Security.Cryptography;
using SBDC;
using SBDCCMS;
using SBDCCMSClient;
using SBRDN;
using Security.Tests.Pdf;
using Security.Tests.X509.Messages;
using Xunit;

namespace Security.Tests.DC
{
	/// <summary>
	/// The CMS handlers of distributed signing (the server's Sign after its
	/// licence check; the client's SignHash, which has none), over the certificate tests' PKI. The
	/// messages keep their certificates in lists whose IndexOf and Add run after their checks.
	/// </summary>
	public class DCCMSHandlersTests
	{
		static readonly byte[] Content = System.Text.Encoding.ASCII.GetBytes("signed through the CMS handlers\n");

		static void BehindChecks(SBCMS.TElSignedCMSMessage Msg)
		{
			Behind.Set(Msg.Message.SignedData, "FCertStorage", new PAdESTests.Certificates());
		}

		[Fact]
		public void ServerHandlerSignsARemoteHashAsDetachedCMS()
		{
			byte[] hash = SHA256.Create().ComputeHash(Content);
			var none = new TElRelativeDistinguishedName();
			var handler = new TElDCCMSSignOperationHandler { CertStorage = CmsTests.Storage(Pki.Cert("signer")) };
			Assert.Throws<SBUtils.EElLicenseError>(() => handler.Sign(hash, SBConstants.__Global.SB_OID_SHA256, TSBDCRequestedCertificatesOption.rcoSignerOnly, none, none, none, none));
			handler.OnCMSPrepared += (object s, SBCMS.TElSignedCMSMessage m) => BehindChecks(m);
			var input = new TElRelativeDistinguishedName();
			new SBDCDef.TElDCPKCS7SignParameters { IncludeCertsToSgnData = true, Timestamp = true }.SaveToRDN(input);
			var keys = new TElRelativeDistinguishedName();
			// the optional time-stamp, from the tree's TSA on loopback HTTP (AddTimestamp's token
			// read from behind the handler's check)
			SBTSPServer.TElFileTSPServer tsa = TspTests.Authority();
			using (var host = new LoopbackHttp(r => TspTests.Answer(tsa, r), "application/timestamp-reply"))
			{
				handler.OnTSPClientNeeded += (object s, byte[] id, ref SBTSPClient.TElCustomTSPClient c, ref bool ok) => c = new CmsTests.LoopbackTSPClient { Host = host };
				File.WriteAllBytes(Pki.FileName("dccms.p7s"), handler.SignChecked(hash, SBConstants.__Global.SB_OID_SHA256, TSBDCRequestedCertificatesOption.rcoSignerOnly, none, input, keys, none));
			}
			File.WriteAllBytes(Pki.FileName("dccms.txt"), Content);
			Assert.Contains("Verification successful", Behind.Run("openssl", "cms -verify -binary -inform DER -in dccms.p7s -content dccms.txt -CAfile ca.pem -out dccms.out"));
			Assert.Contains("id-smime-aa-timeStampToken", Behind.Run("openssl", "cms -cmsout -print -inform DER -in dccms.p7s"));
			Assert.Equal(1, keys.Count);
		}

		[Fact]
		public void ClientSignsItsRequestHashAndTheServerReadsItPastThePKCS7Check()
		{
			byte[] hash = SHA256.Create().ComputeHash(Content);
			var pars = new SBDCSec.TElDCParameters();
			pars.SecurityParameters.CertStorage = CmsTests.Storage(Pki.Cert("signer"));
			pars.SecurityParameters.HashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA256;
			var client = new TElDCClientCMSRequestSignatureHandler();
			client.OnBeforeSign += (object s, SBCMS.TElCMSSignature sig) => Behind.Set(sig.GetSignedData(), "FCertStorage", new PAdESTests.Certificates());
			byte[] signature = client.SignHash(hash, pars, new SBStringList.TElStringList());
			File.WriteAllBytes(Pki.FileName("dcreq.p7s"), signature);
			File.WriteAllBytes(Pki.FileName("dcreq.bin"), hash);
			Assert.Contains("Verification successful", Behind.Run("openssl", "cms -verify -binary -inform DER -in dcreq.p7s -content dcreq.bin -CAfile ca.pem -out dcreq.out"));

			// the server's validator opens the CMS, which reads it through the PKCS#7 loading check
			var validator = new TElDCServerCMSRequestSignatureHandler();
			Assert.Throws<SBUtils.EElLicenseError>(() => validator.ValidateSignature(signature, hash, SBConstants.__Global.SB_ALGORITHM_DGST_SHA256, new SBStringList.TElStringList()));
			// From behind that check, the signature checks out over the hash, not over another
			validator.OnCertificateValidate += (object s, SBX509.TElX509Certificate c, SBCustomCertStorage.TElMemoryCertStorage other, ref bool valid) => { valid = other.Count == 1; };
			validator.ValidateSignatureChecked(signature, hash, SBConstants.__Global.SB_ALGORITHM_DGST_SHA256, new SBStringList.TElStringList());
			hash[0] ^= 1;
			Assert.Contains("Invalid signature", Assert.Throws<SBDCServer.EElDCServerError>(() => validator.ValidateSignatureChecked(signature, hash, SBConstants.__Global.SB_ALGORITHM_DGST_SHA256, new SBStringList.TElStringList())).Message);
		}
	}
}
