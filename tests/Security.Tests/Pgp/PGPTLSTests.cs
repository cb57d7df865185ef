using SBPGPKeys;
using SBPGPTLS;
using SBCustomCrypto;
using SBPGPStreams;
using SBPublicKeyCrypto;
using SBSSLCommon;
using SBSSLConstants;
using SBSSLClient;
using SBSSLServer;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;
using static Security.Tests.Tls.TlsPeers;

namespace Security.Tests.Pgp
{
	/// <summary>
	/// OpenPGP in TLS as far as the handlers go: the server's OpenPGP certificate-type handler picks the
	/// key for the suite's key exchange and sends it (or its fingerprint); the client's handler
	/// validates what came and hands on its key material, which matches the server's secret key;
	/// the TLS engine's client and server agree on the OpenPGP certificate type (RFC 6091) and
	/// authenticate each other with these handlers.
	/// </summary>
	public class PGPTLSTests
	{
		static TElPGPKeyring Ring(bool Secret)
		{
			TElPGPKeyring R = new TElPGPKeyring();
			R.Load(GpgKeys.Stream(GpgKeys.RsaPublic + GpgKeys.DsaPublic), Secret ? GpgKeys.Stream(GpgKeys.RsaSecret + GpgKeys.DsaSecret) : null, true);
			return R;
		}

		[Fact]
		public void ServerKeyIsChosenByKeyExchangeSentAndValidatedByTheClient()
		{
			TElSSLServerPGPCertificateTypeHandler Server = new TElSSLServerPGPCertificateTypeHandler { Keyring = Ring(true) };
			Server.Keyring.SecretKeys[0].Passphrase = GpgKeys.Passphrase;
			Assert.Equal(TElSSLCertificateType.ctOpenPGPCertificate, Server.GetCertificateType());
			byte[] Data = null;
			// a DSS suite takes the DSA key, an RSA one the RSA key, whose public key is sent
			Assert.Equal(1, Server.GetDataForRemote(0, TSBKeyExchangeAlgorithm.DHE_DSS, ref Data, 0));
			Assert.Equal(0, Server.GetDataForRemote(0, TSBKeyExchangeAlgorithm.DHE_RSA, ref Data, 0));
			Assert.Equal(256, Server.GetPublicKeySize());
			// the server's own key material: the RSA private key loads behind the licence check
			Assert.Throws<SBUtils.EElLicenseError>(() => Server.GetKeyMaterial());
			TElRSAKeyMaterial Own = (TElRSAKeyMaterial)Server.Keyring.SecretKeys[0].ExportKeyMaterial(true);

			TElSSLClientPGPCertificateTypeHandler Client = new TElSSLClientPGPCertificateTypeHandler { Keyring = new TElPGPKeyring() };
			// with no OnKeyValidate nothing is trusted
			Assert.False(Client.ValidateRemoteCert(Data, 1));
			TElPGPPublicKey Seen = null;
			Client.OnKeyValidate += (object Sender, TElPGPPublicKey Key, ref TSBPGPSignatureValidity Validity) => { Seen = Key; Validity = TSBPGPSignatureValidity.svValid; };
			Assert.True(Client.ValidateRemoteCert(Data, 1));
			Assert.Equal(Server.Keyring.PublicKeys[0].KeyFP(), Seen.KeyFP());
			int PKType = 0, KeyAlgorithm = 0;
			TElKeyMaterial Remote = null;
			Client.GetRemoteKeyMaterial(Data, 1, ref PKType, ref KeyAlgorithm, ref Remote);
			Assert.Equal(29697, PKType); // SB_ALGORITHM_PK_RSA
			Assert.Equal(1, KeyAlgorithm);
			Assert.Equal(Own.PublicModulus, ((TElRSAKeyMaterial)Remote).PublicModulus);
			// data that is no key: not valid, and no key material
			Assert.False(Client.ValidateRemoteCert(new byte[] { 1, 2, 3 }, 1));
			Client.GetRemoteKeyMaterial(new byte[] { 1, 2, 3 }, 1, ref PKType, ref KeyAlgorithm, ref Remote);
			Assert.Equal(-1, PKType);
			Assert.Null(Remote);
		}

		[Fact]
		public void FingerprintIsSentWhenAskedAndLookedUpInTheClientsKeyring()
		{
			TElSSLServerPGPCertificateTypeHandler Server = new TElSSLServerPGPCertificateTypeHandler { Keyring = Ring(false) };
			byte[] FP = null;
			Assert.Equal(1, Server.GetDataForRemote(0, TSBKeyExchangeAlgorithm.DHE_DSS, ref FP, 1));
			Assert.Equal(Server.Keyring.PublicKeys[1].KeyFP(), FP);
			// an exchange the OpenPGP suites don't have: no key
			Assert.Equal(-1, Server.GetDataForRemote(0, TSBKeyExchangeAlgorithm.kaECDHE, ref FP, 1));
			Assert.Null(Server.GetKeyMaterial());
			Assert.Equal(0, Server.GetPublicKeySize());

			TElSSLClientPGPCertificateTypeHandler Client = new TElSSLClientPGPCertificateTypeHandler { Keyring = Ring(false) };
			Client.OnKeyValidate += (object Sender, TElPGPPublicKey Key, ref TSBPGPSignatureValidity Validity) => Validity = TSBPGPSignatureValidity.svValid;
			Assert.True(Client.ValidateRemoteCert(Server.Keyring.PublicKeys[1].KeyFP(), 0));
			int PKType = 0, KeyAlgorithm = 0;
			TElKeyMaterial Remote = null;
			Client.GetRemoteKeyMaterial(Server.Keyring.PublicKeys[1].KeyFP(), 0, ref PKType, ref KeyAlgorithm, ref Remote);
			Assert.Equal(29698, PKType); // SB_ALGORITHM_PK_DSA
			Assert.IsType<TElDSAKeyMaterial>(Remote);
			// a fingerprint the keyring lacks is looked for through OnKeyFind, else refused
			byte[] Unknown = new byte[20];
			Assert.False(Client.ValidateRemoteCert(Unknown, 0));
			Client.OnKeyFind += (object Sender, byte[] KeyFP, ref TElPGPPublicKey Key) => Key = Server.Keyring.PublicKeys[0];
			Assert.True(Client.ValidateRemoteCert(Unknown, 0));
			// with the keyring taken away: no keys and no index, a fingerprint only through OnKeyFind
			Client.Keyring = null;
			Assert.Equal(0, Client.KeyCount);
			Assert.Equal(0, Client.GetPublicKeyAlgorithm());
			Assert.True(Client.ValidateRemoteCert(Unknown, 0));
			Client.GetRemoteKeyMaterial(Server.Keyring.PublicKeys[1].KeyFP(), 0, ref PKType, ref KeyAlgorithm, ref Remote);
			Assert.Equal(-1, PKType);
			Assert.Null(Remote);
		}
		/// <summary>
		/// The handlers with their own key as GetKeyMaterial gives it after the licence check (the
		/// private key's PKCS#8 reader holds it): the RSA key imported as a raw PKCS#1 key.
		/// </summary>
		class ServerBehind : TElSSLServerPGPCertificateTypeHandler
		{
			public override TElKeyMaterial GetKeyMaterial() { return Own(Keyring, FKeyIndex); }
		}

		class ClientBehind : TElSSLClientPGPCertificateTypeHandler
		{
			public override TElKeyMaterial GetKeyMaterial() { return Own(Keyring, FKeyIndex); }
		}

		static TElKeyMaterial Own(TElPGPKeyring Ring, int Index)
		{
			TElPGPSecretKey Secret = Ring.SecretKeys[Index];
			Secret.Passphrase = GpgKeys.Passphrase;
			TElRSAKeyMaterial M = (TElRSAKeyMaterial)Secret.ExportKeyMaterial(true);
			byte[] Der = Org.BouncyCastle.Pkcs.PrivateKeyInfoFactory.CreatePrivateKeyInfo(Secret.GetPrivateKey().Key).ParsePrivateKey().GetDerEncoded();
			var Key = (SBCryptoProv.TElCustomCryptoKey)typeof(TElPublicKeyMaterial).GetField("FKey", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(M);
			Key.ImportSecret(Der, 0, Der.Length, null);
			return M;
		}

		static TElPGPKeyring RsaRing()
		{
			TElPGPKeyring R = new TElPGPKeyring();
			R.Load(GpgKeys.Stream(GpgKeys.RsaPublic), GpgKeys.Stream(GpgKeys.RsaSecret), true);
			return R;
		}

		/// <summary>Client and server with OpenPGP handlers; the client asks for the OpenPGP type and trusts the key Trusted.</summary>
		static void Peers(out TElSSLClient C, out TElSSLServer S, byte[] Trusted)
		{
			short DHE_RSA_AES128_SHA = (short)SBSSLConstants.__Global.TLS1SuiteByCode(0, 0x33);
			C = new TElSSLClient();
			S = new TElSSLServer();
			Only(C, DHE_RSA_AES128_SHA);
			Only(S, DHE_RSA_AES128_SHA);
			C.Extensions.ServerCertificateType.AddCertType(TElSSLCertificateType.ctOpenPGPCertificate);
			C.Extensions.ServerCertificateType.Enabled = true;
			var Ch = new ClientBehind { Keyring = RsaRing() };
			var Sh = new ServerBehind { Keyring = RsaRing() };
			TElPGPSSLKeyValidateEvent Validate = (object Sender, TElPGPPublicKey Key, ref TSBPGPSignatureValidity Validity) =>
				Validity = SBUtils.__Global.CompareMem(Key.KeyFP(), Trusted) ? TSBPGPSignatureValidity.svValid : TSBPGPSignatureValidity.svCorrupted;
			Ch.OnKeyValidate += Validate;
			Sh.OnKeyValidate += Validate;
			C.AddCertTypeHandler(Ch);
			S.AddCertTypeHandler(Sh);
			S.ClientAuthentication = true;
			S.AuthenticationLevel = TSBAuthenticationLevel.alRequireCert;
		}

		[Fact]
		public void ClientAndServerAuthenticateEachOtherWithOpenPGPKeysOverLoopback()
		{
			TElSSLClient C;
			TElSSLServer S;
			Peers(out C, out S, RsaRing().PublicKeys[0].KeyFP());
			int Port = Security.Tests.Http.Loopback.FreePort();
			var L = new TcpListener(IPAddress.Loopback, Port);
			L.Start();
			Socket Cs = Connect(Port), Ss = L.AcceptSocket();
			L.Stop();
			Cs.ReceiveTimeout = Ss.ReceiveTimeout = 10000;
			Attach(C, Cs);
			Attach(S, Ss);
			string AtServer = "", AtClient = "";
			S.OnData += (o, b) => { AtServer += Encoding.ASCII.GetString(b); S.SendText("pong"); };
			C.OnData += (o, b) => AtClient += Encoding.ASCII.GetString(b);
			var T = new Thread(() => { S.Open(); Run(S, Ss, () => AtServer.Length > 0, 10); });
			T.Start();
			C.Open();
			Run(C, Cs, () => C.Active, 10);
			Assert.True(C.Active);
			C.SendText("ping");
			Run(C, Cs, () => AtClient.Length > 0, 10);
			Assert.True(T.Join(10000));
			Cs.Close();
			Ss.Close();
			Assert.Equal("ping", AtServer);
			Assert.Equal("pong", AtClient);
			Assert.Equal(TElSSLCertificateType.ctOpenPGPCertificate, C.PeerExtensions.ServerCertificateType.CertType);
		}

		[Fact]
		public void AnOpenPGPKeyTheClientDoesNotTrustEndsTheHandshake()
		{
			TElSSLClient C;
			TElSSLServer S;
			Peers(out C, out S, new byte[20]);
			var AB = new Queue<byte>();
			var BA = new Queue<byte>();
			Join(C, S, AB, BA);
			int Error = 0;
			C.OnError += (o, Code, Fatal, Remote) => Error = Code;
			S.Open();
			C.Open();
			Pump(C, S, AB, BA);
			Assert.False(C.Active);
			Assert.False(S.Active);
			Assert.Equal(SBSSLCommon.__Global.ConvertAlertDescriptionToErrorCode(TSBAlertDescription.adBadCertificate), Error);
		}
	}
}
