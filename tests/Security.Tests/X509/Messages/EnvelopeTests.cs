using System.IO;
using System.Text;
using SBMessages;
using SBPKCS7;
using SBX509;
using Xunit;

namespace Security.Tests.X509.Messages
{
	/// <summary>Enveloped PKCS#7 messages, written by the encryptor and read by the decryptor's own steps, against openssl.</summary>
	public class EnvelopeTests
	{
		static readonly byte[] Secret = Encoding.ASCII.GetBytes("enveloped for the signer only\n");

		[Fact]
		public void Encryptor_envelope_is_opened_by_openssl_with_the_recipient_key()
		{
			foreach (bool OAEP in new[] { false, true })
			{
				TElMessageEncryptor Enc = new TElMessageEncryptor { CertStorage = CmsTests.Storage(Pki.Cert("signer", false)), Algorithm = SBConstants.__Global.SB_ALGORITHM_CNT_AES256, EncryptionOptions = 1 };
				Behind.Set(Enc, "FUseOAEP", OAEP);
				byte[] Out = null;
				int Size = 0;
				Enc.EncryptBuffer(Secret, ref Out, ref Size);
				Out = new byte[Size];
				Assert.Equal(0, Enc.EncryptBuffer(Secret, ref Out, ref Size));
				File.WriteAllBytes(Pki.FileName("env.p7m"), SBUtils.__Global.CloneBuffer(Out, 0, Size));
				Behind.Run("openssl", "cms -decrypt -inform DER -in env.p7m -recip signer.pem -inkey signer.key -out env.out");
				Assert.Equal(Secret, Pki.Bytes("env.out"));
			}
			// no recipient, no envelope
			byte[] None = null;
			int NoneSize = 0;
			Assert.NotEqual(0, new TElMessageEncryptor().EncryptBuffer(Secret, ref None, ref NoneSize));
		}

		[Fact]
		public void Openssl_envelope_is_opened_with_the_recipient_certificate_and_key()
		{
			File.WriteAllBytes(Pki.FileName("plain.txt"), Secret);
			Behind.Run("openssl", "cms -encrypt -binary -aes256 -in plain.txt -outform DER -out ossl.p7m signer.pem");
			TElMessageDecryptor Dec = new TElMessageDecryptor { CertStorage = CmsTests.Storage(Pki.Cert("tsa"), Pki.Cert("signer")) };
			// Decrypt, after its check and the message's own LoadFromBuffer check
			TElPKCS7Message Msg = new TElPKCS7Message();
			Assert.Equal(0, Behind.LoadPKCS7(Msg, Pki.Bytes("ossl.p7m")));
			Assert.Equal(TSBPKCS7ContentType.ctEnvelopedData, Msg.ContentType);
			object[] Find = { Msg, null, -1 };
			TElX509Certificate Cert = (TElX509Certificate)Behind.Call(Dec, "FindRecipientCertificate", Find);
			Assert.Equal("Messages-signer", Encoding.UTF8.GetString(Cert.SubjectRDN.get_Values(0)));
			object[] Key = { Cert, Find[1], null };
			Assert.True((bool)Behind.Call(Dec, "DecryptKey", Key));
			object[] Content = { Msg.EnvelopedData.EncryptedContent, Key[2], null, new byte[Msg.EnvelopedData.EncryptedContent.EncryptedContent.Length], 0, null };
			Content[4] = ((byte[])Content[3]).Length;
			Assert.True((bool)Behind.Call(Dec, "DecryptContent", Content));
			Assert.Equal(Secret, SBUtils.__Global.CloneBuffer((byte[])Content[3], 0, (int)Content[4]));
			// the other recipient's key doesn't open it
			object[] Wrong = { Pki.Cert("tsa"), Find[1], null };
			Assert.False((bool)Behind.Call(Dec, "DecryptKey", Wrong));
		}

		[Fact]
		public void Encrypting_stream_takes_only_its_count_from_the_source()
		{
			byte[] Source = new byte[100], Key = new byte[16], IV = new byte[16];
			for (int i = 0; i < Source.Length; i++)
				Source[i] = (byte)i;
			TElChunkedEncryptingStream S = new TElChunkedEncryptingStream(new MemoryStream(Source), SBConstants.__Global.SB_ALGORITHM_CNT_AES128, Key, IV, 20);
			MemoryStream Out = new MemoryStream();
			S.CopyTo(Out);
			Assert.Equal(S.Length, Out.Length);
			using (System.Security.Cryptography.Aes Aes = System.Security.Cryptography.Aes.Create())
				Assert.Equal(SBUtils.__Global.CloneBuffer(Source, 0, 20), Aes.CreateDecryptor(Key, IV).TransformFinalBlock(Out.ToArray(), 0, (int)Out.Length));
		}
	}
}
