using System;
using System.Linq;
using System.Security.Cryptography;
using SBCryptoProv;
using SBCryptoProvCard;
using SBCryptoProvCardPIV;
using System.Threading;
using SBCardManager;
using SBUtils;
using Xunit;

namespace Security.Tests.X509.Tokens
{
	/// <summary>
	/// The smart-card units against a PIV card in a PC/SC reader (VirtualPivCard: pcscd, vpcd and
	/// an in-test card).
	/// </summary>
	public class PivCardTests : IClassFixture<PivCardTests.Card>
	{
		public sealed class Card : IDisposable
		{
			public readonly VirtualPivCard Piv = new VirtualPivCard();
			public void Dispose() { Piv.Dispose(); }
		}

		readonly VirtualPivCard FCard;

		public PivCardTests(Card Card)
		{
			FCard = Card.Piv;
		}

		/// Refreshes until the reader reports the card (pcscd polls the reader), for up to 5 s.
		static TElCryptoCardManager Manager()
		{
			var mgr = new TElCryptoCardManager();
			for (int i = 0; (i < 50) && (mgr.Count == 0); i++)
			{
				mgr.Refresh();
				if (mgr.Count == 0)
					Thread.Sleep(100);
			}
			return mgr;
		}

		[Fact]
		public void ManagerFindsThePivCardInItsReader()
		{
			TElCryptoCardManager mgr = Manager();
			try
			{
				Assert.Equal(1, mgr.Count);
				TElCryptoCardReader reader = mgr[0];
				Assert.StartsWith("Virtual PCD", reader.Name);
				Assert.Equal(SBCardCommon.TSBCryptoCardType.ctPIV, reader.CardType);
				Assert.Equal(SBUtils.__Global.BinaryToString(VirtualPivCard.Guid), reader.CardID);
				// A second pass keeps the same reader object for the same card.
				mgr.Refresh();
				Assert.Same(reader, mgr[0]);
			}
			finally
			{
				mgr.Destroy();
			}
		}

		[Fact]
		public void CardProviderSignsWithTheSlotKeyAfterThePin()
		{
			TElCryptoCardManager mgr = Manager();
			var prov = new TElPIVCardCryptoProvider();
			try
			{
				IntPtr card = mgr[0].FCardHandle;
				prov.SetProviderProp(SBCryptoProv.__Global.SB_PROVPROP_SC_HANDLE, SBCryptoProvUtils.__Global.GetBufferFromInt64((long)card));
				// The key of slot 9A as the key container makes it, with its certificate read behind
				// the licence check.
				var key = (TElPIVCardCryptoKey)prov.CreateKey(0x7401, 0, null);
				key.FX509CertObj = Behind.LoadCert(FCard.CertDer);
				key.SetKeyProp(SBCryptoProv.__Global.SB_OBJPROP_SC_KEY_HANDLE, SBCryptoProvUtils.__Global.GetBufferFromInt64(0x9A));
				Assert.Equal(2048, key.Bits);
				var pars = new TElCPParameters();
				pars.Add(SBCryptoProv.__Global.SB_CTXPROP_HASH_ALGORITHM, SBConstants.__Global.SB_OID_SHA256);
				byte[] data = System.Text.Encoding.ASCII.GetBytes("signed on the card");
				byte[] sig = null;
				int size = 0;
				// No PIN: the card refuses the key.
				Assert.Throws<EElSmartCardCryptoProviderError>(() => prov.Sign(0x7401, key, true, data, 0, data.Length, ref sig, 0, ref size, pars));
				byte tries = 0;
				Assert.Equal(0x63C2u, SBPIVKey.__Global.PivVerifyCardApp(card, "000000"));
				Assert.True(SBPIVKey.__Global.PivIsVerifyNeeded(card, ref tries));
				Assert.Equal(2, tries);
				// With the PIN in the options the provider verifies it first; the 256-byte block goes
				// out in two chained commands and the signature comes back in two parts (61xx).
				((TElPIVCardCryptoProviderOptions)prov.Options).OperationPIN = VirtualPivCard.Pin;
				size = 0;
				sig = null;
				prov.Sign(0x7401, key, true, data, 0, data.Length, ref sig, 0, ref size, pars);
				sig = new byte[size];
				prov.Sign(0x7401, key, true, data, 0, data.Length, ref sig, 0, ref size, pars);
				using (var rsa = new RSACryptoServiceProvider())
				{
					rsa.ImportParameters(new RSAParameters { Modulus = FCard.Key.Modulus, Exponent = FCard.Key.Exponent });
					Assert.True(rsa.VerifyData(data, "SHA256", sig.Take(size).ToArray()));
				}
			}
			finally
			{
				mgr.Destroy();
			}
		}

		[Fact]
		public void KeyContainerRefusesASlotWithoutACertificate()
		{
			TElCryptoCardManager mgr = Manager();
			var prov = new TElPIVCardCryptoProvider();
			try
			{
				prov.SetProviderProp(SBCryptoProv.__Global.SB_PROVPROP_SC_HANDLE, SBCryptoProvUtils.__Global.GetBufferFromInt64((long)mgr[0].FCardHandle));
				TElCustomCryptoKeyContainer kc = prov.OpenKeyContainer("", TSBKeyContainerAccessMode.acOpenExisting, false);
				// This card holds a certificate in slot 9A only; slot 9C has none.
				Assert.Equal(88119, Assert.Throws<EElSmartCardCryptoProviderError>(() => kc.AcquireKey(SBCryptoProvUtils.__Global.GetStringFromInt64(0x9C))).ErrorCode);
			}
			finally
			{
				mgr.Destroy();
			}
		}

		[Fact]
		public void CardCertificatesAreRefusedWithoutALicence()
		{
			TElCryptoCardManager mgr = Manager();
			try
			{
				// The PIV card provider lists slot 9A's certificate; reading it is TElX509Certificate's
				// work, which stays behind its licence check.
				Assert.Throws<EElLicenseError>(() => mgr[0].GetCertStorage());
			}
			finally
			{
				mgr.Destroy();
			}
		}
	}
}
