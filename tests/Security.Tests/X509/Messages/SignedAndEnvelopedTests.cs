using System;
using System.IO;
using System.Text;
using SBCMS;
using SBPKCS7;
using SBPKICommon;
using Xunit;

namespace Security.Tests.X509.Messages
{
	/// <summary>Signed-and-enveloped CMS messages (PKCS#7 section 11): signed and enveloped, then decrypted and verified.</summary>
	public class SignedAndEnvelopedTests
	{
		static readonly byte[] Secret = Encoding.ASCII.GetBytes("signed and enveloped for the signer\n");

		static byte[] SignAndEnvelope(int Algorithm, bool OAEP)
		{
			TElSignedAndEnvelopedCMSMessage Msg = new TElSignedAndEnvelopedCMSMessage { Algorithm = Algorithm, UseOAEP = OAEP };
			Msg.CreateNew(Secret, 0, Secret.Length);
			Msg.Recipients = CmsTests.Storage(Pki.Cert("signer", false));
			TElCMSSignature Sig = Msg[Msg.AddSignature()];
			Sig.SigningOptions = 1 | 2 | 4;
			Sig.DigestAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA256;
			Sig.Sign(Pki.Cert("signer"), null);
			return CmsTests.Save(Msg);
		}

		/// <summary>Open, after the PKCS#7 loading check, with the recipient certificates given.</summary>
		static TElSignedAndEnvelopedCMSMessage Open(byte[] Data, params SBX509.TElX509Certificate[] Recipients)
		{
			TElSignedAndEnvelopedCMSMessage Msg = new TElSignedAndEnvelopedCMSMessage();
			Msg.Recipients = CmsTests.Storage(Recipients);
			Msg.Reset();
			Assert.Equal(0, Behind.LoadPKCS7(Msg.Message, Data));
			Msg.AfterLoad();
			return Msg;
		}

		[Fact]
		public void Signed_and_enveloped_message_is_decrypted_and_its_signature_verified()
		{
			foreach (bool OAEP in new[] { false, true })
			{
				byte[] Saved = SignAndEnvelope(SBConstants.__Global.SB_ALGORITHM_CNT_AES256, OAEP);
				Assert.DoesNotContain("signed and enveloped", Encoding.ASCII.GetString(Saved));
				TElSignedAndEnvelopedCMSMessage Msg = Open(Saved, Pki.Cert("tsa"), Pki.Cert("signer"));
				Assert.Equal(Secret, Msg.Content.ReadAll());
				Assert.Equal(1, Msg.SignatureCount);
				Assert.Equal(TSBCMSAdvancedSignatureValidity.casvValid, Msg[0].InternalValidate(CmsTests.Storage(Pki.Cert("signer", false)), null, null, null, null, null, null, 0));
			}
			// changed ciphertext decrypts to other content, which the signature doesn't cover
			byte[] Changed = SignAndEnvelope(SBConstants.__Global.SB_ALGORITHM_CNT_AES256, false);
			TElPKCS7Message Parsed = new TElPKCS7Message();
			Assert.Equal(0, Behind.LoadPKCS7(Parsed, Changed));
			string Hex = BitConverter.ToString(Changed), Cipher = BitConverter.ToString(Parsed.SignedAndEnvelopedData.EncryptedContent.EncryptedContent);
			Changed[Hex.IndexOf(Cipher, StringComparison.Ordinal) / 3] ^= 1;
			TElSignedAndEnvelopedCMSMessage Bad = Open(Changed, Pki.Cert("signer"));
			Assert.NotEqual(Secret, Bad.Content.ReadAll());
			Assert.Equal(TSBCMSAdvancedSignatureValidity.casvSignatureCorrupted, Bad[0].InternalValidate(CmsTests.Storage(Pki.Cert("signer", false)), null, null, null, null, null, null, 0));
			// a certificate that isn't a recipient doesn't open it
			EElCMSError E = Assert.Throws<EElCMSError>(() => Open(SignAndEnvelope(SBConstants.__Global.SB_ALGORITHM_CNT_3DES, false), Pki.Cert("tsa")));
			Assert.Equal(9253, E.ErrorCode);
		}

		[Fact]
		public void Openssl_reads_the_structure_and_recovers_the_content_with_the_recipient_key()
		{
			byte[] Saved = SignAndEnvelope(SBConstants.__Global.SB_ALGORITHM_CNT_3DES, false);
			File.WriteAllBytes(Pki.FileName("sae.p7"), Saved);
			Assert.Contains("pkcs7-signedAndEnvelopedData", Behind.Run("openssl", "pkcs7 -inform DER -in sae.p7 -print"));
			TElPKCS7Message Msg = new TElPKCS7Message();
			Assert.Equal(0, Behind.LoadPKCS7(Msg, Saved));
			TElPKCS7EncryptedContent Enc = Msg.SignedAndEnvelopedData.EncryptedContent;
			File.WriteAllBytes(Pki.FileName("sae.key"), Msg.SignedAndEnvelopedData[0].EncryptedKey);
			File.WriteAllBytes(Pki.FileName("sae.enc"), Enc.EncryptedContent);
			Behind.Run("openssl", "pkeyutl -decrypt -inkey signer.key -in sae.key -out sae.cek");
			byte[] IV = SBUtils.__Global.CloneBuffer(Enc.ContentEncryptionAlgorithmParams, 2, 8);
			Behind.Run("openssl", "enc -d -des-ede3-cbc -K " + BitConverter.ToString(Pki.Bytes("sae.cek")).Replace("-", "") + " -iv " + BitConverter.ToString(IV).Replace("-", "") + " -in sae.enc -out sae.out");
			Assert.Equal(Secret, Pki.Bytes("sae.out"));
		}
	}
}
