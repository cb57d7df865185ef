using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using SBDC;
using SBDCAuth;
using SBDCEnc;
using SBDCSec;
using SBDCServer;
using SBRDN;
using SBStringList;
using SBUtils;
using Security.Tests.X509;
using Xunit;

namespace Security.Tests.DC
{
	/// <summary>
	/// A DC server processing a signed PKCS#1 sign request, as a host runs it: its own signing
	/// handler and client request signer plugged in, the tree's PKCS#1 request signature
	/// validator checking the request, the state travelling as XML.
	/// </summary>
	public class DCServerTests
	{
		class Keys
		{
			public RSA Key;
			public byte[] CertDer;

			public Keys()
			{
				string d = Behind.TempDir();
				Behind.OpenSsl(d, "req -x509 -newkey rsa:2048 -nodes -keyout k.pem -out c.pem -days 30 -subj /CN=DCSigner -sha256");
				Behind.OpenSsl(d, "pkcs12 -export -in c.pem -inkey k.pem -out k.p12 -passout pass:p -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1");
				var cert = new X509Certificate2(Path.Combine(d, "k.p12"), "p", X509KeyStorageFlags.Exportable);
				Key = cert.GetRSAPrivateKey();
				CertDer = cert.RawData;
			}
		}

		class RsaSignHandler : TElDCSignOperationHandler
		{
			public Keys K;
			public bool IncludeCertificate = true;

			protected internal override byte[] Sign(byte[] Data, byte[] HashAlg, TSBDCRequestedCertificatesOption RequestedCertificates, TElRelativeDistinguishedName SigningCertInfo,
				TElRelativeDistinguishedName InputPars, TElRelativeDistinguishedName Keys, TElRelativeDistinguishedName OutputPars)
			{
				if (IncludeCertificate)
					Keys.Add(SBDCPKIConstants.__Global.SB_OID_DC_SIGNING_CERTIFICATE, K.CertDer);
				return K.Key.SignHash(Data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
			}
		}

		class RequestSigner : TElDCClientRequestSignatureHandler
		{
			public Keys K;
			public override byte[] SignHash(byte[] Hash, TElDCParameters Pars, TElStringList SigParams) { return K.Key.SignHash(Hash, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1); }
			public override string GetName() { return "pkcs1"; }
		}

		/// <summary>TElDCStandardServer.Process after its licence check: BeginProcess's body, then EndProcess.</summary>
		internal static byte[] Process(TElDCStandardServer Server, byte[] Request)
		{
			var enc = SBDCXMLEnc.__Global.DCXMLEncoding();
			var nd = new TElDCNode();
			nd.LoadFromStream(new MemoryStream(Request), 0, enc);
			var req = new TElDCServerRequest(Server, nd);
			req.BeginProcess();
			var output = new MemoryStream();
			Server.EndProcess(req, output, enc);
			return output.ToArray();
		}

		static TElDCStandardServer NewServer(Keys Signer, Keys Client)
		{
			var server = new TElDCStandardServer();
			server.AddOperationHandler(new RsaSignHandler { K = Signer });
			var validator = new TElDCServerPKCS1RequestSignatureHandler();
			validator.OnCertificateNeeded += (object s, object id, ref SBX509.TElX509Certificate c, ref bool free) => { c = Behind.LoadCert(Client.CertDer); free = true; };
			validator.OnCertificateValidate += (object s, SBX509.TElX509Certificate c, SBCustomCertStorage.TElMemoryCertStorage other, ref bool valid) => { valid = true; };
			server.AddRequestSignatureHandler(validator);
			server.SecurityParameters.RequireSignature = true;
			return server;
		}

		static byte[] Request(Keys Client, byte[] Hash, out string ID)
		{
			var pars = new TElDCParameters();
			pars.SecurityParameters.RequestSignatureHandler = new RequestSigner { K = Client };
			pars.SecurityParameters.HashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA256;
			ID = "";
			var state = SBDCDef.__Global.DefaultDCRequestFactory().CreatePKCS1SignRequest("", Hash, SBConstants.__Global.SB_ALGORITHM_DGST_SHA256, true, new byte[] { 7, 8 }, pars, ref ID);
			var ms = new MemoryStream();
			state.SaveToStream(ms, SBDCXMLEnc.__Global.DCXMLEncoding());
			return ms.ToArray();
		}

		[Fact]
		public void ServerSignsARemoteHashForASignedRequest()
		{
			Keys signer = new Keys(), client = new Keys();
			byte[] hash = SHA256.Create().ComputeHash(new byte[] { 1, 2, 3 });
			byte[] answer = Process(NewServer(signer, client), Request(client, hash, out string id));

			var state = new TElDCAsyncState();
			state.LoadFromStream(new MemoryStream(answer), SBDCXMLEnc.__Global.DCXMLEncoding());
			byte[] signedHash = null, signature = null, data = null;
			int alg = 0;
			var certs = new TElByteArrayList();
			SBDCDef.__Global.DefaultDCRequestFactory().ProcessPKCS1SignResponse(state, ref signedHash, ref alg, ref signature, ref data, new TElByteArrayList(), certs);
			Assert.Equal(hash, signedHash);
			Assert.Equal(SBConstants.__Global.SB_ALGORITHM_DGST_SHA256, alg);
			Assert.Equal(new byte[] { 7, 8 }, data);
			Assert.Equal(signer.CertDer, certs[0]);
			Assert.True(new X509Certificate2(certs[0]).GetRSAPublicKey().VerifyHash(hash, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
		}

		[Fact]
		public void RequestsSignedByAnotherKeyOrUnsignedAreRefused()
		{
			Keys signer = new Keys(), client = new Keys(), stranger = new Keys();
			byte[] hash = new byte[32];
			var server = NewServer(signer, client);
			var e = Assert.Throws<EElDCServerError>(() => Process(server, Request(stranger, hash, out string id)));
			Assert.Contains("Invalid originator's signature", e.Message);

			var ms = new MemoryStream();
			string opId = "";
			SBDCDef.__Global.DefaultDCRequestFactory().CreatePKCS1SignRequest("", hash, SBConstants.__Global.SB_ALGORITHM_DGST_SHA256, true, null, null, ref opId).SaveToStream(ms, SBDCXMLEnc.__Global.DCXMLEncoding());
			Assert.Contains("Unsigned request", Assert.Throws<EElDCServerError>(() => Process(server, ms.ToArray())).Message);
		}

		[Fact]
		public void ServerRefusesWithoutALicenceKey()
		{
			var server = new TElDCStandardServer();
			Assert.Throws<EElLicenseError>(() => server.Process(new MemoryStream(), new MemoryStream()));
		}
	

		[Fact]
		public void AuthenticatorIssuesATokenForAFreshSignedChallenge()
		{
			Keys user = new Keys(), other = new Keys();
			var auth = new TElBasicDCAuthenticator();
			auth.HashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA256;
			auth.OnSigningCertNeeded += (object s, byte[] data, System.DateTime t, ref SBX509.TElX509Certificate c) => { c = Behind.LoadCert(user.CertDer); };
			auth.OnAuthStart += (object s, byte[] data, System.DateTime t, ref bool go) => { go = (System.DateTime.UtcNow - t).TotalMinutes < 5; };
			foreach (Keys signer in new[] { user, other })
			{
				var challenge = new MemoryStream();
				auth.StartAuthentication(new byte[] { 1, 2, 3 }).SaveToStream(challenge, SBDCXMLEnc.__Global.DCXMLEncoding());
				var server = new TElDCStandardServer();
				server.AddOperationHandler(new RsaSignHandler { K = signer, IncludeCertificate = false });
				var answer = new TElDCAsyncState();
				answer.LoadFromStream(new MemoryStream(Process(server, challenge.ToArray())), SBDCXMLEnc.__Global.DCXMLEncoding());
				TElDCAsyncState next = null;
				TElDCAuthToken token = null;
				var result = auth.ContinueAuthentication(answer, ref next, ref token);
				if (signer == other)
				{
					Assert.Equal(TSBAuthResult.arFailure, result);
					Assert.Null(token);
					continue;
				}
				Assert.Equal(TSBAuthResult.arSuccess, result);
				var saved = new MemoryStream();
				token.SaveToStream(saved);
				var again = new TElBasicDCAuthToken();
				again.LoadFromStream(new MemoryStream(saved.ToArray()));
				var resaved = new MemoryStream();
				again.SaveToStream(resaved);
				Assert.Equal(saved.ToArray(), resaved.ToArray());
				// the token keeps the signed challenge and the user's signature over it
				Assert.True(user.Key.VerifyData(again.FTBS, again.FSignature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
			}
		}
	}
}
