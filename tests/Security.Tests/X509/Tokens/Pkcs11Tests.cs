using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using SBCryptoProv;
using SBCryptoProvPKCS11;
using SBPKCS11Base;
using SBPKCS11CertStorage;
using SBPKCS11Manager;
using SBStringList;
using SBUtils;
using Xunit;
using static SBUtils.__Global;

namespace Security.Tests.X509.Tokens
{
	/// <summary>
	/// PKCS#11 through SoftHSM: the module list and slots, the manager's objects, logins, the
	/// crypto provider's key container signing on the token, and the certificate store.
	/// </summary>
	public class Pkcs11Tests
	{
		static TElPKCS11Module Load() { return SBPKCS11Base.__Global.ModuleList.LoadModule(SoftHsmToken.Module); }

		static void Unload(TElPKCS11Module Module) { SBPKCS11Base.__Global.ModuleList.UnloadModule(Module); }

		[Fact]
		public void ModuleListLoadsTheModuleOnceAndReadsItsToken()
		{
			int before = SBPKCS11Base.__Global.ModuleList.ModuleCount;
			TElPKCS11Module m = Load();
			TElPKCS11Module again = Load();
			try
			{
				Assert.Same(m, again);
				Assert.Equal(1, SBPKCS11Base.__Global.ModuleList.ModuleCount);
				TElPKCS11SlotInfo slot = m.get_Slot(SoftHsmToken.SlotIndex(m));
				Assert.Equal("SoftHSM v2", slot.TokenModel);
				Assert.StartsWith("SoftHSM slot", slot.SlotDescription);
				Assert.True(slot.PinNeeded());
				Assert.Equal(16, slot.TokenSerial.Length);
			}
			finally
			{
				Unload(again);
				Unload(m);
			}
			Assert.Equal(before, SBPKCS11Base.__Global.ModuleList.ModuleCount);
			Assert.Throws<EElPKCS11ModuleError>(() => SBPKCS11Base.__Global.ModuleList.LoadModule("/nonexistent/libpkcs11.so"));
		}

		[Fact]
		public void ManagerOpenIsRefusedWithoutALicence()
		{
			var mgr = new TElPKCS11Manager();
			mgr.DLLName = SoftHsmToken.Module;
			Assert.Throws<EElLicenseError>(() => mgr.Open());
		}

		[Fact]
		public void ManagerClosesWithoutASession()
		{
			int before = SBPKCS11Base.__Global.ModuleList.ModuleCount;
			var mgr = new TElPKCS11Manager();
			// What Open does after its licence check; no session is opened.
			mgr.FModule = SBPKCS11Base.__Global.ModuleList.LoadModule(SoftHsmToken.Module, true);
			mgr.FOpened = true;
			mgr.Close();
			Assert.False(mgr.FOpened);
			Assert.Equal(before, SBPKCS11Base.__Global.ModuleList.ModuleCount);
		}

		[Fact]
		public void ManagerAddsListsAndRemovesDataObjects()
		{
			var mgr = new TElPKCS11Manager();
			// What Open does after its licence check.
			mgr.FModule = SBPKCS11Base.__Global.ModuleList.LoadModule(SoftHsmToken.Module, true);
			mgr.FOpened = true;
			try
			{
				TElPKCS11SessionInfo s = mgr.OpenSession(SoftHsmToken.SlotIndex(mgr.FModule), false);
				s.Login(1, SoftHsmToken.Pin);
				var data = new TElPKCS11DataObject(mgr) { Label_ = "note", Application = "tests", Value = new byte[] { 1, 2, 3 } };
				Assert.True(mgr.AddObject(data));
				mgr.RefreshObjects();
				TElPKCS11DataObject found = null;
				for (int i = 0; i < mgr.Count; i++)
					if (mgr[i].Handle == data.Handle)
						found = mgr[i] as TElPKCS11DataObject;
				Assert.NotNull(found);
				Assert.Equal("note", found.Label_);
				Assert.Equal("tests", found.Application);
				Assert.Equal(new byte[] { 1, 2, 3 }, found.Value);
				Assert.Contains(typeof(TElPKCS11PrivateKeyObject), Enumerable.Range(0, mgr.Count).Select(i => mgr[i].GetType()));
				mgr.RemoveObject(data);
				mgr.RefreshObjects();
				Assert.Equal(-1, mgr.IndexOfObject(data.Handle));
				s.Logout();
			}
			finally
			{
				mgr.Close();
			}
		}

		[Fact]
		public void WrongPinIsRefusedAndPrivateObjectsShowAfterLogin()
		{
			TElPKCS11Module m = Load();
			TElPKCS11SessionInfo s = m.OpenSessionEx(SoftHsmToken.SlotIndex(m), true, null, false);
			try
			{
				s.RefreshObjectList();
				Assert.NotNull(s.GetObjectBySubjectOrID(TSBPKCS11ObjectType.otPublicKey, null, new byte[] { 1 }, false, true));
				Assert.Null(s.GetObjectBySubjectOrID(TSBPKCS11ObjectType.otPrivateKey, null, new byte[] { 1 }, false, true));
				var e = Assert.Throws<EElPKCS11ModuleError>(() => s.Login(1, "0000"));
				Assert.Equal(0xA0, e.ErrorCode); // CKR_PIN_INCORRECT
				s.Login(1, SoftHsmToken.Pin);
				s.RefreshObjectList();
				var key = s.GetObjectBySubjectOrID(TSBPKCS11ObjectType.otPrivateKey, null, new byte[] { 1 }, false, true) as TElPKCS11PrivateKeyObject;
				Assert.NotNull(key);
				Assert.Equal(0u, key.KeyType); // CKK_RSA
				Assert.Equal("key1", key.ObjectLabel);
				s.Logout();
			}
			finally
			{
				m.CloseSession(s);
				Unload(m);
			}
		}

		[Fact]
		public void KeyObjectReadsItsStartAndEndDatesAsTheTokenKeepsThem()
		{
			TElPKCS11Module m = Load();
			TElPKCS11SessionInfo s = m.OpenSessionEx(SoftHsmToken.SlotIndex(m), false, null, false);
			TElPKCS11Object key = null;
			try
			{
				s.Login(1, SoftHsmToken.Pin);
				var attrs = new TElPKCS11AttributeList(m.PlatformAlignment, m.PlatformPointerSize, m.PlatformLongIntSize);
				attrs.Add(SBPKCS11Base.__Global.CKA_KEY_TYPE, 0x10u); // CKK_GENERIC_SECRET
				attrs.Add(SBPKCS11Base.__Global.CKA_VALUE, new byte[16]);
				// CK_DATE: the year, month and day as ASCII digits
				attrs.Add(SBPKCS11Base.__Global.CKA_START_DATE, Encoding.ASCII.GetBytes("20240131"));
				attrs.Add(SBPKCS11Base.__Global.CKA_END_DATE, Encoding.ASCII.GetBytes("20251201"));
				s.AddObject(TSBPKCS11ObjectType.otSecretKey, false, false, false, attrs, ref key);
				var secret = Assert.IsType<TElPKCS11SecretKeyObject>(key);
				Assert.Equal(new DateTime(2024, 1, 31), secret.ValidFrom);
				Assert.Equal(new DateTime(2025, 12, 1), secret.ValidTo);
			}
			finally
			{
				if (key != null)
					s.RemoveObject(key);
				s.Logout();
				m.CloseSession(s);
				Unload(m);
			}
		}

		[Fact]
		public void KeyContainerKeepsObjectsAndSignsWithTheTokensKey()
		{
			var prov = new TElPKCS11CryptoProvider();
			prov.SetProviderProp(SBCryptoProv.__Global.SB_PROVPROP_DLL_PATH, BytesOfString(SoftHsmToken.Module));
			TElPKCS11Module m = prov.FModule;
			TElPKCS11SessionInfo s = m.OpenSessionEx(SoftHsmToken.SlotIndex(m), false, null, false);
			try
			{
				s.Login(1, SoftHsmToken.Pin);
				prov.SetProviderProp(SBCryptoProv.__Global.SB_PROVPROP_SESSION_HANDLE, SBCryptoProvUtils.__Global.GetBufferFromInt64(s.Handle));
				TElCustomCryptoKeyContainer kc = prov.OpenKeyContainer("", TSBKeyContainerAccessMode.acOpenExisting, false);

				string h = kc.AddObject(SBCryptoProv.__Global.SB_OBJTYPE_DATA, new byte[] { 5, 6, 7 }, 0, 3);
				TElCustomCryptoObject obj = kc.AcquireObject(h);
				Assert.Equal(new byte[] { 5, 6, 7 }, obj.GetData());
				kc.ReleaseObject(ref obj);
				kc.RemoveObject(h);
				var objs = new TElStringList();
				kc.ListObjects(objs, SBCryptoProv.__Global.SB_OBJTYPE_DATA, "");
				Assert.DoesNotContain(h, Enumerable.Range(0, objs.Count).Select(i => objs[i]));

				var keys = new TElStringList();
				Assert.Equal(2, kc.ListKeys(keys, ""));
				TElCustomCryptoKey key = null;
				for (int i = 0; (i < keys.Count) && ((key == null) || !key.IsSecret); i++)
				{
					if (key != null)
						kc.ReleaseKey(ref key);
					key = kc.AcquireKey(keys[i]);
				}
				Assert.True(key.IsSecret);
				Assert.Equal(2048, key.Bits);

				byte[] data = Encoding.ASCII.GetBytes("signed on the token");
				var pars = new SBRDN.TElRelativeDistinguishedName();
				pars.Add(SBCryptoProv.__Global.SB_CTXPROP_HASH_ALGORITHM, SBConstants.__Global.SB_OID_SHA256);
				TElCustomCryptoContext ctx = prov.SignInit(29697, key, true, pars);
				byte[] none = new byte[1];
				int noneSize = 1;
				prov.SignUpdate(ctx, data, 0, data.Length, ref none, 0, ref noneSize);
				byte[] sig = new byte[512];
				int sigSize = sig.Length;
				prov.SignFinal(ctx, ref sig, 0, ref sigSize);
				prov.ReleaseCryptoContext(ref ctx);

				using (RSA rsa = RSA.Create())
				{
					rsa.ImportParameters(new RSAParameters { Modulus = key.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_RSA_M), Exponent = key.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_RSA_E) });
					Assert.True(rsa.VerifyData(data, CloneArray(sig, 0, sigSize), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
				}
				kc.ReleaseKey(ref key);
				s.Logout();
			}
			finally
			{
				m.CloseSession(s);
				prov.Free();
			}
		}

		[Fact]
		public void CertStorageFindsTokenCertificatesBehindTheLicenceCheck()
		{
			TElPKCS11Module m = Load();
			TElPKCS11SessionInfo s = m.OpenSessionEx(SoftHsmToken.SlotIndex(m), false, null, false);
			var st = new TElPKCS11CertStorage();
			TElPKCS11Object cert = null;
			try
			{
				st.DLLName = SoftHsmToken.Module;
				st.Open();
				Assert.Equal(0, st.Count);
				s.Login(1, SoftHsmToken.Pin);
				var attrs = new TElPKCS11AttributeList(m.PlatformAlignment, m.PlatformPointerSize, m.PlatformLongIntSize);
				attrs.Add(SBPKCS11Base.__Global.CKA_VALUE, SoftHsmToken.CertDer);
				attrs.Add(SBPKCS11Base.__Global.CKA_ID, new byte[] { 1 });
				attrs.Add(SBPKCS11Base.__Global.CKA_SUBJECT, new System.Security.Cryptography.X509Certificates.X509Certificate2(SoftHsmToken.CertDer).SubjectName.RawData);
				s.AddObject(TSBPKCS11ObjectType.otX509Certificate, true, false, false, attrs, ref cert);
				Assert.IsType<TElPKCS11X509CertificateObject>(cert);
				Assert.Equal(SoftHsmToken.CertDer, (cert as TElPKCS11X509CertificateObject).Value);
				// Reading the certificate is TElX509Certificate's work, which stays behind its check.
				Assert.Throws<EElLicenseError>(() => st.OpenSession(SoftHsmToken.SlotIndex(m), true));
			}
			finally
			{
				if (cert != null)
					s.RemoveObject(cert);
				s.Logout();
				st.Close();
				m.CloseSession(s);
				Unload(m);
			}
		}
	}
}
