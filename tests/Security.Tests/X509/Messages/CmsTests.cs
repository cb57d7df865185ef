using System.IO;
using System.Text;
using SBCMS;
using SBX509;
using Xunit;

namespace Security.Tests.X509.Messages
{
	/// <summary>J042.1 to J042.3: CMS advanced signatures, signed, validated and timestamped.</summary>
	public class CmsTests
	{
		static readonly byte[] Content = Encoding.ASCII.GetBytes("content signed by the CMS unit\n");

		/// <summary>CreateNew, after its check.</summary>
		internal static TElSignedCMSMessage NewMessage(byte[] Data)
		{
			TElSignedCMSMessage Msg = new TElSignedCMSMessage();
			Msg.Reset();
			Msg.FContent = new TElCMSContent();
			Msg.FContent.Init(Data, 0, Data.Length);
			return Msg;
		}

		/// <summary>Save, after its check.</summary>
		internal static byte[] Save(TElSignedCMSMessage Msg)
		{
			MemoryStream Out = new MemoryStream();
			Msg.BeforeSave();
			Msg.Message.UseUndefSize = Msg.UseUndefSize;
			Msg.Message.SaveToStream(Out);
			return Out.ToArray();
		}

		[Fact]
		public void Signed_message_with_signed_attributes_verifies_with_openssl()
		{
			TElX509Certificate Signer = Pki.Cert("signer");
			TElSignedCMSMessage Msg = NewMessage(Content);
			TElCMSSignature Sig = Msg[Msg.AddSignature()];
			// signed attributes, signing time, content type and the signing certificate attribute;
			// the certificate itself goes in with openssl's -certfile
			Sig.SigningOptions = 1 | 2 | 4 | 32;
			Sig.DigestAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA256;
			Sig.Sign(Signer, null);
			File.WriteAllBytes(Pki.FileName("cms.p7s"), Save(Msg));
			string Out = Behind.Run("openssl", "cms -verify -inform DER -in cms.p7s -certfile signer.pem -CAfile ca.pem -out cms.out");
			Assert.Contains("Verification successful", Out);
			Assert.Equal(Content, Pki.Bytes("cms.out"));
		}
	}
}
