using SBPGPKeys;
using SBPGPTLS;
using SBCustomCrypto;
using SBPGPStreams;
using SBPublicKeyCrypto;
using SBSSLCommon;
using SBSSLConstants;
using Xunit;

namespace Security.Tests.Pgp
{
	/// <summary>
	/// J060.1 as far as the handlers go: the server's OpenPGP certificate-type handler picks the
	/// key for the suite's key exchange and sends it (or its fingerprint); the client's handler
	/// validates what came and hands on its key material, which matches the server's secret key.
	/// The TLS engine (issue 10) holds these handlers but its handshake doesn't ask them yet.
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
		}
	}
}
