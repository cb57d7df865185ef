using System;
using System.IO;
using System.Text;
using SBCAdES;
using SBCMS;
using SBMIME;
using SBOCSPClient;
using SBOCSPServer;
using SBSMIMECAdES;
using SBSMIMECore;
using SBX509;
using Security.Tests.X509.Messages;
using Xunit;

namespace Security.Tests.Smime
{
	/// <summary>
	/// CAdES signatures of the S/MIME CAdES handler, checked by openssl and by
	/// the handler, with revocation data from the tree's OCSP responder on loopback.
	/// </summary>
	public class CAdESTests
	{
		static readonly byte[] Entity = Encoding.ASCII.GetBytes("Content-Type: text/plain\r\n\r\nCAdES signed text.\r\n");

		/// <summary>The user's OnSign: the certificate goes into the message first (past the storage's check), then the processor signs.</summary>
		static TElMessagePartHandlerSMimeCAdES Handler(TElX509Certificate Signer)
		{
			TElMessagePartHandlerSMimeCAdES H = new TElMessagePartHandlerSMimeCAdES(null) { UseCAdES = true };
			H.OnSign += (object Sender, TElCAdESSignatureProcessor P) =>
			{
				X509.Behind.Put(((TElSignedCMSMessage)P.Signature.FSubject).Certificates, Signer);
				P.Signature.SigningOptions &= ~16;
				P.Sign(Signer, null);
			};
			return H;
		}

		[Fact]
		public void CAdESSignatureIsMadeThroughOnSignAndVerifiedByOpenssl()
		{
			TElX509Certificate Signer = Pki.Cert("signer");
			TElMessagePartHandlerSMimeCAdES H = Handler(Signer);
			MemoryStream Signed = new MemoryStream();
			H.Sign(new MemoryStream(Entity), Signed, CmsTests.Storage(Signer), SBConstants.__Global.SB_ALGORITHM_DGST_SHA256, false, true);
			// no certificate with a private key: refused before any message is made
			SBSMIMECore.ElSMimeException E = Assert.Throws<SBSMIMECore.ElSMimeException>(() => H.Sign(new MemoryStream(Entity), new MemoryStream(), CmsTests.Storage(Pki.Cert("signer", false)), 0, false, true));
			Assert.Equal(81922, E.ErrorCode);

			File.WriteAllBytes(Pki.FileName("cades.p7s"), Signed.ToArray());
			File.WriteAllBytes(Pki.FileName("cades.txt"), Entity);
			Assert.Contains("Verification successful", Behind.Run("openssl", "cms -verify -inform DER -in cades.p7s -content cades.txt -binary -CAfile ca.pem -out cades.out"));
			// the signing-certificate attribute of a basic CAdES signature
			Assert.Contains("id-smime-aa-signingCertificate", Behind.Run("openssl", "cms -cmsout -print -inform DER -in cades.p7s"));
		}

		/// <summary>The tree's OCSP responder: the TSA certificate is revoked, the others good.</summary>
		static byte[] OcspAnswer(byte[] Request)
		{
			TElOCSPServer Server = new TElOCSPServer { SigningCertStorage = CmsTests.Storage(Pki.Cert("ocsp")), IncludeCertificates = false };
			byte[] Revoked = Pki.Cert("tsa", false).SerialNumber;
			Server.OnCertificateCheck += (object Sender, byte[] HashAlgOID, byte[] IssuerNameHash, byte[] IssuerKeyHash, byte[] CertificateSerial, ref short CertStatus, ref int Reason, ref DateTime RevocationTime, ref DateTime ThisUpdate, ref DateTime NextUpdate) =>
			{
				CertStatus = SBUtils.__Global.CompareContent(SBUtils.__Global.TrimParam(CertificateSerial), SBUtils.__Global.TrimParam(Revoked)) ? SBOCSPCommon.__Global.csRevoked : SBOCSPCommon.__Global.csGood;
				RevocationTime = DateTime.UtcNow.AddDays(-1);
				ThisUpdate = DateTime.UtcNow.AddMinutes(-5);
				NextUpdate = DateTime.UtcNow.AddDays(1);
			};
			byte[] Reply = null;
			Server.ProcessRequest(Request, ref Reply);
			return Reply;
		}

		/// <summary>The user's OnValidate: the signer's OCSP response, asked for over HTTP, and the CA trusted.</summary>
		static void HandValidationData(object Sender, TElCAdESSignatureProcessor P, LoopbackHttp Host, TElX509Certificate Signer)
		{
			TElOCSPClient Client = new TElOCSPClient { CertStorage = CmsTests.Storage(Signer), IssuerCertStorage = CmsTests.Storage(Pki.Cert("ca", false)) };
			byte[] Request = null;
			Client.CreateRequest(ref Request);
			short ServerResult = 0;
			// ProcessReply hands the reply's certificates on past a licence check, after reading it
			Assert.Throws<SBUtils.EElLicenseError>(() => Client.ProcessReply(Host.Post(Request, "application/ocsp-request"), ref ServerResult));
			P.CustomRevocationInfo.AddOCSPResponse(Client.Response);
			X509.Behind.Put(P.CustomRevocationInfo.Certificates, Pki.Cert("ca", false));
			X509.Behind.Put(P.CustomRevocationInfo.Certificates, Pki.Cert("ocsp", false));
			P.OnCertValidatorPrepared += (object S, ref SBCertValidator.TElX509CertificateValidator V, TElX509Certificate C) => V.ImplicitlyTrustSelfSignedCertificates = true;
		}

		/// <summary>
		/// CheckSignature's steps from Open's check on, as the handler reads a clear-signed part:
		/// the signed first part with its header, the signature from the last part (its signer's
		/// certificate put in as Open reads it past the certificate's check).
		/// </summary>
		static TSBCAdESSignatureValidity CheckBehind(TElMessagePartHandlerSMimeCAdES H, TElMessagePart Part, byte[] Raw, TElX509Certificate Signer)
		{
			TElMessagePart Content = Part.GetPart(0);
			byte[] Signed = SBUtils.__Global.CloneArray(Raw, Content.Header.StreamPosBegin, Content.Header.BodyLen + Content.BodyLen);
			TElSignedCMSMessage Cms = CmsTests.Open(Part.GetPart(Part.PartsCount - 1).Data);
			X509.Behind.Put(Cms.Certificates, Signer);
			Cms.FContent = new TElCMSContent();
			Cms.FContent.Init(Signed, 0, Signed.Length);
			TElCAdESSignatureProcessor P = new TElCAdESSignatureProcessor(Cms.get_Signatures(0));
			P.OnCertValidatorFinished += H.HandleCertValidatorFinished;
			H.DoBeforeValidateSign(P);
			return P.Validate();
		}

		[Fact]
		public void ClearSignedMessageIsCheckedWithTheOCSPResponderOnLoopback()
		{
			SBSMIMECAdES.__Global.Initialize();
			using (LoopbackHttp Host = new LoopbackHttp(OcspAnswer, "application/ocsp-response"))
				foreach (string Name in new[] { "signer", "tsa" })
				{
					TElX509Certificate Signer = Pki.Cert(Name);
					TElSimpleSMIMEMessage M = SmimeTests.Message();
					TElMessagePartHandlerSMime Encoder = SmimeTests.Handler(true);
					byte[] Raw = SmimeTests.SignedBehind(Encoder, M.GetMessage(), Signer, false);

					TElMessage Parsed = new TElMessage();
					// the handler opens the signature behind the licence check, once the parts are read
					Assert.Throws<SBUtils.EElLicenseError>(() => Parsed.ParseMessage(new MemoryStream(Raw), "utf-8", "utf-8", 0, false, false, true));
					TElMessagePartHandlerSMimeCAdES H = Assert.IsType<TElMessagePartHandlerSMimeCAdES>(Parsed.MainPart.MessagePartHandler);
					Assert.Equal(TElSMimeBoolState.Invalid, H.DecoderSignIsCorrectly);

					H.OnValidate += (object Sender, TElCAdESSignatureProcessor P) => HandValidationData(Sender, P, Host, Signer);
					Assert.Equal(TSBCAdESSignatureValidity.cadesSigValid, CheckBehind(H, Parsed.MainPart, Raw, Signer));
					Assert.Equal(Name == "signer" ? TSBCertificateValidity.cvOk : TSBCertificateValidity.cvInvalid, H.CAdESCertValidity);
					Assert.Equal(Name == "signer" ? 0 : SBX509.__Global.vrRevoked, H.CAdESReason);
					// a changed body no longer matches the signature
					Raw[Encoding.ASCII.GetString(Raw).IndexOf("Signed text", StringComparison.Ordinal)] ^= 1;
					Assert.Equal(TSBCAdESSignatureValidity.cadesSigCorrupted, CheckBehind(H, Parsed.MainPart, Raw, Signer));
				}
		}
	}
}
