using System;
using System.IO;
using System.Text;
using SBMIME;
using SBPGPKeys;
using SBPGPMIME;
using Xunit;

namespace Security.Tests.Pgp
{
	public class PGPMIMETests
	{
		static TElPGPKeyring Keys(params string[] Armoured)
		{
			TElPGPKeyring Ring = new TElPGPKeyring();
			Ring.Load(GpgKeys.Stream(string.Concat(Armoured)), null, false);
			return Ring;
		}

		static TElSimplePGPMIMEMessage Message(string To)
		{
			TElSimplePGPMIMEMessage M = new TElSimplePGPMIMEMessage();
			M.From = GpgKeys.RsaUser;
			M.To = To;
			M.Subject = "Quarterly figures";
			M.Text = "Numbers are up.\nRegards";
			M.SigningKeys = Keys(GpgKeys.RsaSecret, GpgKeys.DsaSecret);
			M.EncryptingKeys = Keys(GpgKeys.RsaPublic, GpgKeys.DsaPublic);
			return M;
		}

		static string Assemble(TElSimplePGPMIMEMessage M)
		{
			MemoryStream Out = new MemoryStream();
			M.AssembleMessage(Out);
			return Encoding.ASCII.GetString(Out.ToArray());
		}

		static string Armoured(string Text, string Kind)
		{
			int Start = Text.IndexOf("-----BEGIN PGP " + Kind);
			int End = Text.IndexOf("-----END PGP " + Kind);
			Assert.True(Start >= 0 && End > Start, Kind + " block missing");
			return Text.Substring(Start, Text.IndexOf('\n', End) + 1 - Start);
		}

		[Fact]
		public void SignedEncryptedCompressedMessageIsReadByGpg()
		{
			TElSimplePGPMIMEMessage M = Message("Alice <alice@example.org>");
			M.PGPMIMEOptions.SignMessage = true;
			M.PGPMIMEOptions.EncryptMessage = true;
			M.PGPMIMEOptions.CompressMessage = true;
			int Asked = 0;
			M.OnKeyPassphrase = (object Sender, TElPGPCustomSecretKey Key, ref string Passphrase, ref bool Cancel) => { Asked++; Passphrase = GpgKeys.Passphrase; };
			string Text = Assemble(M);
			Assert.Contains("Subject: Quarterly figures\r\n", Text);
			Assert.Contains("Content-Type: multipart/encrypted; protocol=\"application/pgp-encrypted\"", Text);
			Assert.DoesNotContain("Numbers are up", Text);
			Assert.Equal(1, Asked);
			string Plain = GpgKeys.Gpg(GpgKeys.Home, Armoured(Text, "MESSAGE"), "--passphrase", GpgKeys.Passphrase, "--status-fd", "1", "--decrypt");
			Assert.Contains("[GNUPG:] GOODSIG", Plain);
			Assert.Contains("[GNUPG:] DECRYPTION_OKAY", Plain);
			Assert.Contains("Content-Type: text/plain; charset=\"utf-8\"", Plain);
			Assert.Contains("Numbers are up.\r\nRegards", Plain);
		}

		[Fact]
		public void SignedMessageIsVerifiedByGpgOverTheFirstPart()
		{
			TElSimplePGPMIMEMessage M = Message("Bob <bob@example.org>");
			M.From = GpgKeys.DsaUser;
			M.PGPMIMEOptions.SignMessage = true;
			string Text = Assemble(M);
			Assert.Contains("micalg=pgp-sha256; protocol=\"application/pgp-signature\"", Text);
			// read it back: the signed content is the first part's header and body, as they stand
			TElMessage Parsed = new TElMessage();
			MemoryStream Source = new MemoryStream(Encoding.ASCII.GetBytes(Text));
			Assert.Equal(0, Parsed.ParseMessage(Source, "", "", 0, false, false, false));
			Assert.Equal(2, Parsed.MainPart.PartsCount);
			TElMessagePart Content = Parsed.MainPart.GetPart(0);
			string Signed = Text.Substring(Content.Header.StreamPosBegin, Content.Header.BodyLen + Content.BodyLen);
			Assert.Equal("Numbers are up.\r\nRegards", Encoding.UTF8.GetString(Content.Data));
			string Dir = Path.Combine(GpgKeys.Home, Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Dir);
			File.WriteAllText(Path.Combine(Dir, "data"), Signed);
			File.WriteAllBytes(Path.Combine(Dir, "sig"), Parsed.MainPart.GetPart(1).Data);
			Assert.Contains("[GNUPG:] GOODSIG", GpgKeys.Gpg(GpgKeys.Home, null, "--status-fd", "1", "--verify", Path.Combine(Dir, "sig"), Path.Combine(Dir, "data")));
			File.WriteAllText(Path.Combine(Dir, "data"), Signed.Replace("up", "down"));
			Assert.Throws<InvalidOperationException>(() => GpgKeys.Gpg(GpgKeys.Home, null, "--verify", Path.Combine(Dir, "sig"), Path.Combine(Dir, "data")));
		}

		[Fact]
		public void AddressesWithoutKeysAndLockedKeysAreRefused()
		{
			TElSimplePGPMIMEMessage M = Message("Alice <alice@example.org>, carol@example.org");
			M.PGPMIMEOptions.EncryptMessage = true;
			Assert.Throws<SBUtils.ESecureBlackboxError>(() => Assemble(M));
			// dropping the address without a key lets the message go to the others
			string Dropped = null;
			M.OnEncryptingKeyNotFound = (object Sender, TElMailAddress Address, ref bool Exclude) => { Dropped = Address.Address; Exclude = true; };
			Assert.Contains("-----BEGIN PGP MESSAGE-----", Assemble(M));
			Assert.Equal("carol@example.org", Dropped);
			// a signing key whose passphrase nobody gives
			M.PGPMIMEOptions.SignMessage = true;
			Assert.Throws<SBPGPExceptions.EElPGPError>(() => Assemble(M));
			// neither signing nor encrypting
			TElMessagePartHandlerPGPMime H = new TElMessagePartHandlerPGPMime(null);
			TElMessage Plain = new TElMessage();
			Plain.MainPart.SetText("x", "text/plain");
			Plain.MainPart.MessagePartHandler = H;
			Assert.Equal(9, Plain.AssembleMessage(new MemoryStream()));
			Assert.Equal(" Neither signing nor encryption selected.", H.ErrorText);
		}

		[Fact]
		public void PublicKeysPartIsWrittenAndReadBack()
		{
			SBPGPMIME.__Global.Initialize();
			TElMessage M = new TElMessage();
			M.MainPart.Header.SetField("Content-Type", "multipart/mixed", 0, false);
			TElMessagePart Text = new TElMessagePart();
			Text.SetText("My keys are attached.", "text/plain");
			M.MainPart.AddPart(Text);
			TElMessagePart KeysPart = new TElMessagePart();
			TElMessagePartHandlerPGPKeys Handler = new TElMessagePartHandlerPGPKeys(null);
			Handler.Keys.Load(GpgKeys.Stream(GpgKeys.RsaPublic + GpgKeys.DsaPublic), null, true);
			KeysPart.MessagePartHandler = Handler;
			M.MainPart.AddPart(KeysPart);
			MemoryStream Out = new MemoryStream();
			Assert.Equal(0, M.AssembleMessage(Out));
			string Written = Encoding.ASCII.GetString(Out.ToArray());
			Assert.Contains("Content-Type: application/pgp-keys\r\n", Written);
			Assert.Contains("-----BEGIN PGP PUBLIC KEY BLOCK-----", Written);

			TElMessage Parsed = new TElMessage();
			Out.Position = 0;
			Assert.Equal(0, Parsed.ParseMessage(Out, "", "", 0, false, false, true));
			TElMessagePartHandlerPGPKeys Read = (TElMessagePartHandlerPGPKeys)Parsed.MainPart.GetPart(1).MessagePartHandler;
			Assert.Equal(2, Read.Keys.PublicCount);
			Assert.Equal(GpgKeys.DsaUser, Read.Keys.get_PublicKeys(1).get_UserIDs(0).Name);
			Assert.Same(Parsed.MainPart.GetPart(1), Read.DecodedPart);

			// a keys part with no keys can't be written
			TElMessagePart Empty = new TElMessagePart();
			Empty.MessagePartHandler = new TElMessagePartHandlerPGPKeys(null);
			Assert.Equal(9, Empty.Assemble(new SBMIMEStream.TAnsiStringMIMEStream(), "utf-8", TElHeaderEncoding.heBase64, "base64", "base64"));
			Assert.Equal(" No public keys.", Empty.MessagePartHandler.ErrorText);
		}
	}
}
