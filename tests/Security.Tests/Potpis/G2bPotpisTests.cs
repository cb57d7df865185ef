using System.IO;
using System.Reflection;
using _cyrilio.PotpisivanjeDEV;
using SBPKCS11Base;
using SBPKCS11CertStorage;
using Security.Tests.X509;
using Security.Tests.X509.Tokens;
using Xunit;

namespace Security.Tests.Potpis
{
	/// <summary>
	/// Part 032 as its scripting caller drives it, on the certificate tests' SoftHSM token: module, slots,
	/// session, PIN and login, the certificate list; reading a token certificate and signing stay
	/// behind the library's licence checks.
	/// </summary>
	public class G2bPotpisTests
	{
		static TElPKCS11CertStorage Storage(g2bpotpis P)
		{
			return (TElPKCS11CertStorage)typeof(g2bpotpis).GetField("_PKCS11CertStorage", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(P);
		}

		[Fact]
		public void OpensTheTokenLogsInAndListsCertificates()
		{
			var p = new g2bpotpis();
			Assert.True(p.SetPKCS11Dll(SoftHsmToken.Module));
			Assert.True(p.OpenPKCS11Storage());
			try
			{
				int slot = SoftHsmToken.SlotIndex(Storage(p).Module);
				string[] slots = p.GetSlots().Split('\n');
				Assert.Equal(Storage(p).Module.SlotCount, slots.Length);
				Assert.EndsWith(" (token present)", slots[slot]);
				Assert.True(p.SetActiveSlot(slot + 1));
				Assert.True(p.IsPinNeeded());
				Assert.True(p.OpenSession());
				p.SetPin("0000");
				Assert.False(p.Login());
				p.SetPin(SoftHsmToken.Pin);
				Assert.True(p.Login());
				// the token holds a key pair and no certificate
				Assert.Equal("", p.GetCertificates());
			}
			finally
			{
				// the token's login is the process's: end it, so later token tests start logged out
				((TElPKCS11SessionInfo)typeof(g2bpotpis).GetField("_Session", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(p))?.Logout();
				p.SetPKCS11Dll("");
			}
		}

		[Fact]
		public void TokenCertificatesAndSigningAreRefusedWithoutALicenceKey()
		{
			TElPKCS11Module m = SBPKCS11Base.__Global.ModuleList.LoadModule(SoftHsmToken.Module);
			TElPKCS11SessionInfo s = m.OpenSessionEx(SoftHsmToken.SlotIndex(m), false, null, false);
			TElPKCS11Object cert = null;
			var p = new g2bpotpis();
			try
			{
				s.Login(1, SoftHsmToken.Pin);
				var attrs = new TElPKCS11AttributeList(m.PlatformAlignment, m.PlatformPointerSize, m.PlatformLongIntSize);
				attrs.Add(SBPKCS11Base.__Global.CKA_VALUE, SoftHsmToken.CertDer);
				attrs.Add(SBPKCS11Base.__Global.CKA_ID, new byte[] { 1 });
				attrs.Add(SBPKCS11Base.__Global.CKA_SUBJECT, new System.Security.Cryptography.X509Certificates.X509Certificate2(SoftHsmToken.CertDer).SubjectName.RawData);
				s.AddObject(TSBPKCS11ObjectType.otX509Certificate, true, false, false, attrs, ref cert);
				p.SetPKCS11Dll(SoftHsmToken.Module);
				p.OpenPKCS11Storage();
				p.SetActiveSlot(SoftHsmToken.SlotIndex(m) + 1);
				// the storage reads the token's certificate, which TElX509Certificate's check refuses
				Assert.Throws<SBUtils.EElLicenseError>(() => p.OpenSession());
			}
			finally
			{
				p.SetPKCS11Dll("");
				if (cert != null)
					s.RemoveObject(cert);
				s.Logout();
				m.CloseSession(s);
				SBPKCS11Base.__Global.ModuleList.UnloadModule(m);
			}

			string d = Behind.TempDir();
			File.WriteAllText(Path.Combine(d, "in.xml"), "<b2g:B2GMessage xmlns:b2g=\"http://www.carina.hr/b2g/v1.0.0#\"><b2g:RequestHeader Id=\"RequestHeaderId\">h</b2g:RequestHeader><b2g:Content Id=\"ContentId\">c</b2g:Content></b2g:B2GMessage>");
			typeof(g2bpotpis).GetField("signingcert", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(p, Behind.LoadCert(SoftHsmToken.CertDer));
			Assert.ThrowsAny<SBUtils.ESecureBlackboxError>(() => p.Potpisig2bDokumentFile(Path.Combine(d, "in.xml"), Path.Combine(d, "out.xml")));
			Assert.False(File.Exists(Path.Combine(d, "out.xml")));
		}
	}
}
