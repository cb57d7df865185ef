using System;
using System.IO;
using System.Text;
using SBCMS;
using SBMIME;
using SBSMIMECore;
using SBX509;
using Security.Tests.X509.Messages;
using Xunit;

namespace Security.Tests.Smime
{
	/// <summary>
	/// S/MIME messages of TElSimpleSMIMEMessage and its part handler, on the test PKI of
	/// the CMS tests (a CA and a signer made by openssl), read back by openssl.
	/// </summary>
	public class SmimeTests
	{
		internal static TElSimpleSMIMEMessage Message()
		{
			return new TElSimpleSMIMEMessage { From = "Alice <alice@example.org>", To = "bob@example.org", Subject = "Report", Text = "Signed text,\nsecond line.\n" };
		}

		/// <summary>
		/// What OnAssemble does for a signed message, from CreateNew's check on: the handler's inner
		/// entity, its signature added to a message made as CreateNew makes it and signed (the
		/// signer's certificate put in the message first, as Sign puts it past the storage's check),
		/// saved as Save saves it, and the handler's MIME entity around it.
		/// </summary>
		internal static byte[] SignedBehind(TElMessagePartHandlerSMime Handler, TElMessage Msg, TElX509Certificate Signer, bool WithCertificate = true)
		{
			Msg.MainPart.MessagePartHandler = Handler;
			int Result = 0;
			byte[] Entity = Handler.InnerEntity("utf-8", TElHeaderEncoding.heBase64, "base64", "base64", false, ref Result);
			TElSignedCMSMessage Cms = CmsTests.NewMessage(Entity);
			Cms.Detached = Handler.EncoderSignOnlyClearFormat;
			if (WithCertificate)
				X509.Behind.Put(Cms.Certificates, Signer);
			TElCMSSignature Signature = Handler.NewSignature(Cms, Handler.MicalgAlgorithm());
			Signature.SigningOptions &= ~16; // the certificate is in the message already
			Signature.Sign(Signer, null);
			MemoryStream Out = new MemoryStream();
			foreach (TElMessageHeaderField F in Msg.MainPart.Header.FFields)
				if (!F.Name.StartsWith("Content-"))
					TElMessagePart.Write(Out, TElMessageHeader.FieldLine(F));
			TElMessagePart.Write(Out, Handler.SignedEntity(Entity, CmsTests.Save(Cms), "utf-8"));
			return Out.ToArray();
		}

		internal static TElMessagePartHandlerSMime Handler(bool Clear)
		{
			return new TElMessagePartHandlerSMime(null) { EncoderSigned = true, EncoderSignOnlyClearFormat = Clear, EncoderMicalg = "sha256", EncoderIgnoreCertAddress = true };
		}

		[Fact]
		public void SignedMessageIsRefusedByTheLicenceCheckAndVerifiedByOpensslBehindIt()
		{
			TElSimpleSMIMEMessage M = Message();
			M.SignCertStorage = CmsTests.Storage(Pki.Cert("signer"));
			M.SMIMEOptions.SignMessage = true;
			M.SMIMEOptions.IgnoreCertAddress = true;
			Assert.Throws<SBUtils.EElLicenseError>(() => M.AssembleMessage(new MemoryStream()));

			foreach (bool Clear in new[] { true, false })
			{
				TElMessage Msg = M.GetMessage();
				File.WriteAllBytes(Pki.FileName("smime.eml"), SignedBehind(Handler(Clear), Msg, Pki.Cert("signer")));
				string Out = Behind.Run("openssl", "smime -verify -in smime.eml -CAfile ca.pem -out smime.out");
				Assert.Contains("Verification successful", Out);
				Assert.Equal("Content-Type: text/plain; charset=\"utf-8\"\r\n\r\nSigned text,\r\nsecond line.\r\n", File.ReadAllText(Pki.FileName("smime.out")));
				M.FMessage = null;
			}
		}
	}
}
