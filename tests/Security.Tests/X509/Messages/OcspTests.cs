using System;
using SBCertValidator;
using SBOCSPClient;
using SBOCSPServer;
using SBX509;
using Xunit;

namespace Security.Tests.X509.Messages
{
	/// <summary>The tree's OCSP responder over a loopback HTTP host, asked by openssl and by the client.</summary>
	public class OcspTests
	{
		/// <summary>The responder, signing with the OCSP certificate: the TSA certificate is revoked, others are good.</summary>
		internal static TElOCSPServer Responder()
		{
			TElOCSPServer Server = new TElOCSPServer();
			Server.SigningCertStorage = CmsTests.Storage(Pki.Cert("ocsp"));
			byte[] Revoked = Pki.Cert("tsa", false).SerialNumber;
			Server.OnCertificateCheck += (object Sender, byte[] HashAlgOID, byte[] IssuerNameHash, byte[] IssuerKeyHash, byte[] CertificateSerial, ref short CertStatus, ref int Reason, ref DateTime RevocationTime, ref DateTime ThisUpdate, ref DateTime NextUpdate) =>
			{
				bool IsRevoked = SBUtils.__Global.CompareContent(SBUtils.__Global.TrimParam(CertificateSerial), SBUtils.__Global.TrimParam(Revoked));
				CertStatus = IsRevoked ? SBOCSPCommon.__Global.csRevoked : SBOCSPCommon.__Global.csGood;
				Reason = 2;
				RevocationTime = DateTime.UtcNow.AddDays(-1);
				ThisUpdate = DateTime.UtcNow.AddMinutes(-5);
				NextUpdate = DateTime.UtcNow.AddDays(1);
			};
			return Server;
		}

		internal static byte[] Answer(TElOCSPServer Server, byte[] Request)
		{
			byte[] Reply = null;
			Server.ProcessRequest(Request, ref Reply);
			return Reply;
		}

		[Fact]
		public void Responder_answers_openssl_with_a_signed_reply_naming_good_and_revoked_certificates()
		{
			TElOCSPServer Server = Responder();
			using (LoopbackHttp Host = new LoopbackHttp(R => Answer(Server, R), "application/ocsp-response"))
			{
				string Out = Behind.Run("openssl", "ocsp -issuer ca.pem -cert signer.pem -cert tsa.pem -url " + Host.Url + " -CAfile ca.pem");
				Assert.Contains("Response verify OK", Out);
				Assert.Contains("signer.pem: good", Out);
				Assert.Contains("tsa.pem: revoked", Out);
			}
		}

		[Fact]
		public void Client_request_and_reply_give_each_status_and_the_validator_takes_the_reply_as_revocation_data()
		{
			TElOCSPServer Server = Responder();
			// the client reads certificates that come with the reply through the licence check
			Server.IncludeCertificates = false;
			TElX509Certificate Signer = Pki.Cert("signer", false), Tsa = Pki.Cert("tsa", false), CA = Pki.Cert("ca", false);
			using (LoopbackHttp Host = new LoopbackHttp(R => Answer(Server, R), "application/ocsp-response"))
			{
				TElOCSPClient Client = new TElOCSPClient { CertStorage = CmsTests.Storage(Signer, Tsa), IssuerCertStorage = CmsTests.Storage(CA) };
				byte[] Request = null;
				Assert.Equal(0, Client.CreateRequest(ref Request));
				short ServerResult = -1;
				// ProcessReply reads the reply and then hands its certificates on (ExportTo), past a
				// licence check: what it read stands when the check refuses
				Assert.Throws<SBUtils.EElLicenseError>(() => Client.ProcessReply(Host.Post(Request, "application/ocsp-request"), ref ServerResult));
				Assert.Equal(SBOCSPCommon.__Global.csGood, Client[0]);
				Assert.Equal(SBOCSPCommon.__Global.csRevoked, Client[1]);
				Assert.Equal(2, Client.get_RevocationReason(1));

				TElX509CertificateValidator V = new TElX509CertificateValidator { CheckCRL = false, ImplicitlyTrustSelfSignedCertificates = true };
				V.AddKnownCertificates(CmsTests.Storage(CA, Pki.Cert("ocsp", false)));
				V.AddKnownOCSPResponses(Client.Response);
				TSBCertificateValidity Validity = TSBCertificateValidity.cvInvalid;
				int Reason = 0;
				V.Validate(Signer, null, false, DateTime.UtcNow, ref Validity, ref Reason);
				Assert.Equal(TSBCertificateValidity.cvOk, Validity);
				Assert.Single(V.UsedOCSPResponses);
				V.Validate(Tsa, null, false, DateTime.UtcNow, ref Validity, ref Reason);
				Assert.Equal(TSBCertificateValidity.cvInvalid, Validity);
				Assert.Equal(SBX509.__Global.vrRevoked, Reason);

				// no request without the certificates to ask about
				Assert.Equal(79873, new TElOCSPClient().CreateRequest(ref Request));
				// a reply that is no OCSP response
				Assert.Equal(79875, Client.ProcessReply(new byte[] { 0x04, 0x01 }, ref ServerResult));
				// the responder refuses what is no request, and says so in an OCSP reply
				byte[] Malformed = null;
				Assert.NotEqual(0, Server.ProcessRequest(new byte[] { 0x30, 0x03, 0x02, 0x01, 0x05 }, ref Malformed));
				Assert.Equal(0, Client.ProcessReply(Malformed, ref ServerResult));
				Assert.NotEqual(0, ServerResult);
			}
		}

		[Fact]
		public void Validator_takes_an_openssl_reply_without_nextUpdate_as_current()
		{
			// openssl's responder leaves nextUpdate out when no -ndays is given
			string Serial = Behind.Run("openssl", "x509 -in tsa.pem -noout -serial").Trim().Substring(7);
			string Now = DateTime.UtcNow.AddDays(-1).ToString("yyMMddHHmmss") + "Z";
			System.IO.File.WriteAllText(Pki.FileName("nonext.txt"), "R\t" + DateTime.UtcNow.AddDays(300).ToString("yyMMddHHmmss") + "Z\t" + Now + "\t" + Serial + "\tunknown\t/CN=Messages-tsa/O=Security-Tests\n");
			Behind.Run("openssl", "ocsp -issuer ca.pem -cert tsa.pem -no_nonce -reqout nonext.req");
			Behind.Run("openssl", "ocsp -index nonext.txt -CA ca.pem -rsigner ocsp.pem -rkey ocsp.key -resp_no_certs -reqin nonext.req -respout nonext.der");
			byte[] Reply = Pki.Bytes("nonext.der");
			TElOCSPResponse Response = new TElOCSPResponse();
			Response.Load(Reply, 0, Reply.Length);
			TElX509CertificateValidator V = new TElX509CertificateValidator { CheckCRL = false, ImplicitlyTrustSelfSignedCertificates = true };
			V.AddKnownCertificates(CmsTests.Storage(Pki.Cert("ca", false), Pki.Cert("ocsp", false)));
			V.AddKnownOCSPResponses(Response);
			TSBCertificateValidity Validity = TSBCertificateValidity.cvOk;
			int Reason = 0;
			V.Validate(Pki.Cert("tsa", false), null, false, DateTime.UtcNow, ref Validity, ref Reason);
			Assert.Equal(SBX509.__Global.vrRevoked, Reason);
		}
	}
}
