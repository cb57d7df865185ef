using SBCryptoProv;
using SBCryptoProvPKCS11;
using SBPKCS11Base;
using SBStringList;
using SBUniversalCertStorageEx;
using SBX509Ex;
using Xunit;
using Security.Tests.X509.Tokens;

namespace Security.Tests.X509
{
	/// <summary>SBUniversalCertStorageEx: certificates over keys made in a provider's key container (SoftHSM).</summary>
	public class UniversalStorageTests
	{
		[Fact]
		public void Certificate_creation_asks_the_token_for_a_key_pair_and_refuses_unknown_algorithm_pairs()
		{
			var tpl = new TElX509CertificateEx();
			// no certificate algorithm signs with ElGamal: refused before any key is made
			var none = new TElUniversalCertStorageEx();
			Assert.Equal(152069, Assert.Throws<SBUniversalKeyStorage.EElUniversalCertStorageError>(() => none.CreateCertificate(tpl, 29699, 28932, 1024, new byte[] { 0x42 })).ErrorCode);

			var prov = new TElPKCS11CryptoProvider();
			prov.SetProviderProp(SBCryptoProv.__Global.SB_PROVPROP_DLL_PATH, SBUtils.__Global.BytesOfString(SoftHsmToken.Module));
			TElPKCS11Module m = prov.FModule;
			TElPKCS11SessionInfo s = m.OpenSessionEx(SoftHsmToken.SlotIndex(m), false, null, false);
			var st = new TElUniversalCertStorageEx();
			try
			{
				s.Login(1, SoftHsmToken.Pin);
				prov.SetProviderProp(SBCryptoProv.__Global.SB_PROVPROP_SESSION_HANDLE, SBCryptoProvUtils.__Global.GetBufferFromInt64(s.Handle));
				// the CryptoProvider setter reads the token's certificates, past LoadFromBuffer's licence check
				st.FCryptoProvider = prov;
				var keys = new TElStringList();
				int before = st.Container.ListKeys(keys, "");
				// the key pair is asked of the token's key container; this tree's PKCS#11 keys are not generated
				Assert.Equal("Feature not available", Assert.Throws<EElPKCS11CryptoProviderError>(() => st.CreateCertificate(tpl, 29697, 28932, 1024, new byte[] { 0x42 })).Message);
				Assert.Equal(before, st.Container.ListKeys(keys, ""));
				Assert.Equal(0, st.KeyCount);
				s.Logout();
			}
			finally
			{
				st.Destroy();
				m.CloseSession(s);
				prov.Free();
			}
		}
	}
}
