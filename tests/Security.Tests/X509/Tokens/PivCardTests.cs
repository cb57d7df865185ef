using System;
using System.Linq;
using System.Numerics;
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
		public void CardSignsWithTheSlotKeyOnlyAfterTheRightPin()
		{
			TElCryptoCardManager mgr = Manager();
			try
			{
				IntPtr card = mgr[0].FCardHandle;
				byte tries = 0;
				// A PKCS#1 type 1 block: 00 01 FF.. 00 and 56 bytes of data.
				byte[] block = new byte[256];
				new Random(4).NextBytes(block);
				block[0] = 0;
				block[1] = 1;
				for (int i = 2; i < 199; i++)
					block[i] = 0xFF;
				block[199] = 0;
				byte[] sig = null;
				Assert.Equal(0x6982u, SBPIVKey.__Global.PivSign(card, 0x07, 0x9A, block, ref sig));
				Assert.True(SBPIVKey.__Global.PivIsVerifyNeeded(card, ref tries));
				Assert.Equal(3, tries);
				Assert.Equal(0x63C2u, SBPIVKey.__Global.PivVerifyCardApp(card, "000000"));
				Assert.Equal(0u, SBPIVKey.__Global.PivVerifyCardApp(card, VirtualPivCard.Pin));
				Assert.False(SBPIVKey.__Global.PivIsVerifyNeeded(card, ref tries));
				// The 256-byte block goes out in two chained commands, the signature comes back in
				// two parts (61xx, GET RESPONSE).
				Assert.Equal(0u, SBPIVKey.__Global.PivSign(card, 0x07, 0x9A, block, ref sig));
				Assert.Equal(256, sig.Length);
				BigInteger m = BigInteger.ModPow(VirtualPivCard.Big(sig), VirtualPivCard.Big(FCard.Key.Exponent), VirtualPivCard.Big(FCard.Key.Modulus));
				Assert.Equal(VirtualPivCard.Big(block), m);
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
