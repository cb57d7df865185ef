using System;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using SBPublicKeyCrypto;
using SBU2FCommon;
using SBU2FServer;
using SBUtils;
using Xunit;

namespace Security.Tests.X509.Tokens
{
	/// <summary>
	/// The U2F server against a security key simulated with P-256 keys: authentication, its
	/// counter and challenge rules, and registration.
	/// </summary>
	public class U2fTests
	{
		const string App = "https://example.org";

		static AsymmetricCipherKeyPair NewKey()
		{
			var ec = SecNamedCurves.GetByName("secp256r1");
			var gen = new ECKeyPairGenerator();
			gen.Init(new ECKeyGenerationParameters(new ECNamedDomainParameters(SecObjectIdentifiers.SecP256r1, ec), new SecureRandom()));
			return gen.GenerateKeyPair();
		}

		static byte[] Point(AsymmetricCipherKeyPair Key) { return ((ECPublicKeyParameters)Key.Public).Q.GetEncoded(false); }

		static byte[] Sign(AsymmetricCipherKeyPair Key, params byte[][] Parts)
		{
			ISigner s = SignerUtilities.GetSigner("SHA256withECDSA");
			s.Init(true, Key.Private);
			foreach (byte[] p in Parts)
				s.BlockUpdate(p, 0, p.Length);
			return s.GenerateSignature();
		}

		static byte[] Sha256(string Text) { using (var h = SHA256.Create()) return h.ComputeHash(Encoding.UTF8.GetBytes(Text)); }

		static string ClientData(string Typ, string Challenge, string Origin)
		{
			return "{\"typ\":\"" + Typ + "\",\"challenge\":\"" + Challenge + "\",\"origin\":\"" + Origin + "\"}";
		}

		/// What the key answers to an authentication request: presence flag, counter, signature.
		static byte[] AuthData(AsymmetricCipherKeyPair Key, string ClientData, uint Counter)
		{
			byte[] ctr = { (byte)(Counter >> 24), (byte)(Counter >> 16), (byte)(Counter >> 8), (byte)Counter };
			byte[] sig = Sign(Key, Sha256(App), new byte[] { 1 }, ctr, Sha256(ClientData));
			return SBUtils.__Global.SBConcatArrays(new byte[] { 1 }, ctr, sig);
		}

		[Fact]
		public void ServerVerifiesAuthenticationsAndRefusesReplaysAndForgeries()
		{
			var server = new TElU2FServer { ApplicationID = App };
			var user = new TElU2FUser("alice");
			AsymmetricCipherKeyPair key = NewKey();
			TElU2FUserKey k = user.Keys.Add();
			k.KeyHandle = new byte[] { 1, 2, 3, 4 };
			k.PublicKey = Point(key);
			Assert.Contains("\"appId\":\"" + App + "\"", server.GenerateAuthChallenge(user).Replace("appID", "appId"));
			string cd = ClientData("navigator.id.getAssertion", user.Challenge, App);

			Assert.Equal(0, server.VerifyAuthResponse(user, cd, AuthData(key, cd, 5), k.KeyHandle));
			Assert.Equal(5u, k.Counter);
			Assert.Equal(141578, server.VerifyAuthResponse(user, cd, AuthData(key, cd, 5), k.KeyHandle)); // counter not advanced
			Assert.Equal(141577, server.VerifyAuthResponse(user, cd, AuthData(key, cd, 6), new byte[] { 9 })); // unknown key
			Assert.Equal(141573, server.VerifyAuthResponse(user, cd, AuthData(NewKey(), cd, 6), k.KeyHandle)); // other key signed
			string stale = ClientData("navigator.id.getAssertion", "c3RhbGU", App);
			Assert.Equal(141571, server.VerifyAuthResponse(user, stale, AuthData(key, stale, 7), k.KeyHandle));
			string other = ClientData("navigator.id.getAssertion", user.Challenge, "https://evil.example");
			Assert.Equal(141572, server.VerifyAuthResponse(user, other, AuthData(key, other, 8), k.KeyHandle));
			Assert.Equal(5u, k.Counter);
		}

		[Fact]
		public void RegistrationIsCheckedAgainstTheAttestationCertificate()
		{
			var server = new TElU2FServer { ApplicationID = App };
			var user = new TElU2FUser("bob");
			Assert.Contains("\"version\":\"U2F_V2\"", server.GenerateRegisterRequest(user));
			string cd = ClientData("navigator.id.finishEnrollment", user.Challenge, App);

			AsymmetricCipherKeyPair att = NewKey(), userKey = NewKey();
			var gen = new X509V3CertificateGenerator();
			gen.SetSerialNumber(BigInteger.One);
			gen.SetIssuerDN(new X509Name("CN=Attestation"));
			gen.SetSubjectDN(new X509Name("CN=Attestation"));
			gen.SetNotBefore(DateTime.UtcNow.AddDays(-1));
			gen.SetNotAfter(DateTime.UtcNow.AddDays(1));
			gen.SetPublicKey(att.Public);
			byte[] certDer = gen.Generate(new Asn1SignatureFactory("SHA256WITHECDSA", att.Private)).GetEncoded();
			byte[] kh = { 7, 7, 7 };
			byte[] sig = Sign(att, new byte[] { 0 }, Sha256(App), Sha256(cd), kh, Point(userKey));
			byte[] reg = SBUtils.__Global.SBConcatArrays(SBUtils.__Global.SBConcatArrays(new byte[] { 5 }, Point(userKey), new byte[] { (byte)kh.Length }), SBUtils.__Global.SBConcatArrays(kh, certDer, sig));

			// The attestation certificate is read by TElX509Certificate, behind its licence check.
			Assert.Throws<EElLicenseError>(() => server.VerifyRegistrationResponse(user, "U2F_V2", cd, reg));

			// What the server does after reading it.
			byte[] pub = null, handle = null, cert = null, signature = null;
			SBU2FCommon.__Global.U2FParseRegistrationResponseMessage(reg, reg.Length, ref pub, ref handle, ref cert, ref signature);
			Assert.Equal(kh, handle);
			Assert.Equal(certDer, cert);
			var c = Behind.LoadCert(cert);
			Assert.Equal(TSBPublicKeyVerificationResult.pkvrSuccess, SBU2FCommon.__Global.U2FVerifyRegistrationSignature(Encoding.UTF8.GetBytes(cd), Encoding.UTF8.GetBytes(App), handle, pub, signature, c));
			Assert.Equal(TSBPublicKeyVerificationResult.pkvrInvalidSignature, SBU2FCommon.__Global.U2FVerifyRegistrationSignature(Encoding.UTF8.GetBytes(cd), Encoding.UTF8.GetBytes("https://evil.example"), handle, pub, signature, c));
		}
	}
}
