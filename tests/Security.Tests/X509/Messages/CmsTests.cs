using System.IO;
using System.Text;
using SBCMS;
using SBCustomCertStorage;
using SBPKICommon;
using SBX509;
using Xunit;

namespace Security.Tests.X509.Messages
{
	/// <summary>CMS advanced signatures, signed, validated and timestamped.</summary>
	public class CmsTests
	{
		static readonly byte[] Content = Encoding.ASCII.GetBytes("content signed by the CMS unit\n");

		internal static TElSignedCMSMessage NewMessage(byte[] Data)
		{
			TElSignedCMSMessage Msg = new TElSignedCMSMessage();
			Msg.CreateNew(Data, 0, Data.Length);
			return Msg;
		}

		internal static byte[] Save(TElCMSMessage Msg)
		{
			MemoryStream Out = new MemoryStream();
			Msg.Save(Out);
			return Out.ToArray();
		}

		/// <summary>Open, after its check (and the message's own LoadFromBuffer after its check).</summary>
		internal static TElSignedCMSMessage Open(byte[] Data)
		{
			TElSignedCMSMessage Msg = new TElSignedCMSMessage();
			Msg.Reset();
			Assert.Equal(0, Behind.LoadPKCS7(Msg.Message, Data));
			Msg.AfterLoad();
			return Msg;
		}

		/// <summary>A storage holding the certificates, as Add holds them (Add's copy reads them through the licence check).</summary>
		internal static TElMemoryCertStorage Storage(params TElX509Certificate[] Certs)
		{
			TElMemoryCertStorage S = new TElMemoryCertStorage();
			foreach (TElX509Certificate C in Certs)
				X509.Behind.Put(S, C);
			return S;
		}

		static TElSignedCMSMessage SignedMessage(byte[] Data)
		{
			TElSignedCMSMessage Msg = NewMessage(Data);
			TElCMSSignature Sig = Msg[Msg.AddSignature()];
			Sig.SigningOptions = 1 | 2 | 4 | 32;
			Sig.DigestAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA256;
			Sig.SigningTime = System.DateTime.UtcNow;
			Sig.Sign(Pki.Cert("signer"), null);
			return Msg;
		}

		// the chain walk with its validity and trust checks; a trusted certificate ends the walk
		// (the self-check of a self-signed root, CurCert.Validate, starts behind a licence check)
		const short ChainExpiryTrust = 2 | 4 | 64;

		static TSBCMSAdvancedSignatureValidity Validate(byte[] Saved, TElMemoryCertStorage Avail, TElX509Certificate TrustedCert, short Options = ChainExpiryTrust)
		{
			TSBCMSCertificateTrustedEvent Trust = (object Sender, TElX509Certificate Cert, ref bool Trusted) => Trusted = (TrustedCert != null) && SBUtils.__Global.CompareContent(Cert.CertificateBinary, TrustedCert.CertificateBinary);
			return Open(Saved)[0].InternalValidate(Avail, null, null, Trust, null, null, null, Options);
		}

		[Fact]
		public void Signature_validates_with_a_trusted_signer_and_fails_on_changed_content_or_a_missing_signer()
		{
			byte[] Saved = Save(SignedMessage(Content));
			TElX509Certificate Signer = Pki.Cert("signer", false), CA = Pki.Cert("ca", false);
			Assert.Equal(TSBCMSAdvancedSignatureValidity.casvValid, Validate(Saved, Storage(Signer, CA), Signer));
			Assert.Equal(TSBCMSAdvancedSignatureValidity.casvValid, Validate(Saved, Storage(Signer), null, 0));
			Assert.Equal(TSBCMSAdvancedSignatureValidity.casvSignerNotFound, Validate(Saved, Storage(CA), Signer));
			byte[] Changed = (byte[])Saved.Clone();
			Changed[Encoding.ASCII.GetString(Changed).IndexOf("content signed", System.StringComparison.Ordinal)] ^= 1;
			Assert.Equal(TSBCMSAdvancedSignatureValidity.casvSignatureCorrupted, Validate(Changed, Storage(Signer, CA), Signer));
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
			Assert.Contains("id-smime-aa-signingCertificate", Behind.Run("openssl", "cms -cmsout -print -inform DER -in cms.p7s"));
		}

		[Fact]
		public void CRLs_put_into_a_signed_message_are_saved_and_read_back()
		{
			TElX509Certificate CA = Pki.Cert("ca");
			SBCRL.TElCertificateRevocationList Crl = new SBCRL.TElCertificateRevocationList();
			Crl.Add(Pki.Cert("tsa", false).SerialNumber);
			Crl.ThisUpdate = System.DateTime.UtcNow;
			Crl.NextUpdate = System.DateTime.UtcNow.AddDays(7);
			byte[] Der = null;
			int Size = 0;
			Crl.SaveSignedCRL(ref Der, ref Size, CA);
			Der = new byte[Size];
			Assert.Equal(0, Crl.SaveSignedCRL(ref Der, ref Size, CA));
			TElSignedCMSMessage Msg = SignedMessage(Content);
			// the list as CRLs.Add keeps it (Add's copy reads it through the licence check)
			((System.Collections.IList)Behind.Get(Msg.CRLs, "FList")).Add(Crl);
			File.WriteAllBytes(Pki.FileName("cms-crl.p7s"), Save(Msg));
			Assert.Contains("Verification successful", Behind.Run("openssl", "cms -verify -inform DER -in cms-crl.p7s -certfile signer.pem -CAfile ca.pem -out cms-crl.out"));
			Assert.Contains("BEGIN X509 CRL", Behind.Run("openssl", "pkcs7 -inform DER -in cms-crl.p7s -print_certs"));
			TElSignedCMSMessage Read = Open(Pki.Bytes("cms-crl.p7s"));
			Assert.Equal(1, Read.CRLs.Count);
			byte[] ReadDer;
			Assert.Equal(0, Read.CRLs[0].SaveToBuffer(out ReadDer));
			Assert.Equal(SBUtils.__Global.CloneBuffer(Der, 0, Size), ReadDer);
		}

		[Fact]
		public void Signer_location_country_keeps_its_PrintableString_encoding()
		{
			TElCMSSignerLocation Location = new TElCMSSignerLocation();
			Location.CountryName.Value = "DE";
			byte[] Value = Location.GetValue();
			File.WriteAllBytes(Pki.FileName("location.der"), Value);
			Assert.Contains("PRINTABLESTRING", Behind.Run("openssl", "asn1parse -inform DER -in location.der"));
			TElCMSSignerLocation Read = new TElCMSSignerLocation();
			Read.SetValue(Value);
			Assert.Equal(TSBASN1DirectoryStringEncoding.dsePrintableString, Read.CountryName.Encoding);
			Assert.Equal("DE", Read.CountryName.Value);
		}

		/// <summary>
		/// A TSP client that asks the loopback TSA and reads its reply as the file client does,
		/// without the token check that starts behind the message verifier's licence check.
		/// </summary>
		internal class LoopbackTSPClient : SBTSPClient.TElCustomTSPClient
		{
			public LoopbackHttp Host;
			public byte[] Token;

			public override int Timestamp(byte[] HashedData, out int ServerResult, out int FailureInfo, out byte[] ReplyCMS)
			{
				byte[] Request = null;
				CreateRequest(HashedData, ref Request);
				int Result = ProcessReply(Host.Post(Request, "application/timestamp-query"), out ServerResult, out FailureInfo, out ReplyCMS);
				Token = ReplyCMS;
				return Result;
			}
		}

		[Fact]
		public void Signature_timestamp_of_the_authority_is_kept_as_an_unsigned_attribute()
		{
			TElSignedCMSMessage Msg = SignedMessage(Content);
			TElCMSSignature Sig = Msg[0];
			SBTSPServer.TElFileTSPServer Server = TspTests.Authority();
			using (LoopbackHttp Host = new LoopbackHttp(R => TspTests.Answer(Server, R), "application/timestamp-reply"))
			{
				LoopbackTSPClient Client = new LoopbackTSPClient { Host = Host, HashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA256 };
				// the token comes back; reading it (TElCMSTimestamp.Load) starts behind a licence check
				Assert.Throws<SBUtils.EElLicenseError>(() => Sig.AddTimestamp(Client));

				// the rest of AddTimestamp, behind that check
				TElCMSTimestamp Ts = new TElCMSTimestamp(Sig);
				SBPKCS7.TElPKCS7Message Token = new SBPKCS7.TElPKCS7Message();
				Assert.Equal(0, Behind.LoadPKCS7(Token, Client.Token));
				Ts.FSignatures.Add(new TElCMSSignature(Ts, Token.SignedData[0]));
				Ts.FTSTInfo = Token.SignedData.Content;
				Ts.ReadTSTInfo(Ts.FTSTInfo);
				Ts.FCMS = Client.Token;
				Sig.FTimestamps.Add(Ts);
				Assert.True(Ts.Validate());
				Assert.Equal(1, Sig.TimestampCount);

				File.WriteAllBytes(Pki.FileName("cms-ts.p7s"), Save(Msg));
				Assert.Contains("id-smime-aa-timeStampToken", Behind.Run("openssl", "cms -cmsout -print -inform DER -in cms-ts.p7s"));
				Assert.Contains("Verification successful", Behind.Run("openssl", "cms -verify -inform DER -in cms-ts.p7s -certfile signer.pem -CAfile ca.pem -out cms-ts.out"));
			}
		}
	}
}
