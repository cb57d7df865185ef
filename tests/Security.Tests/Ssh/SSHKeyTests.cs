using System.IO;
using SBSSHKeyStorage;
using Xunit;

namespace Security.Tests.Ssh
{
	/// <summary>
	/// TElSSHKey (073) against OpenSSH's ssh-keygen: key files in and out, fingerprints.
	/// </summary>
	public class SSHKeyTests
	{
		static string KeyGen(string Dir, string Name, string Args)
		{
			Sshd.Run("ssh-keygen", "-q " + Args + " -C cmt -f " + Dir + "/" + Name);
			return Dir + "/" + Name;
		}

		[Fact]
		public void GenerateIsRefusedWithoutLicence()
		{
			Assert.Throws<SBUtils.EElLicenseError>(() => new TElSSHKey().Generate(0, 1024));
		}

		/// The key of a key file, its public blob and its fingerprints as ssh-keygen
		/// prints them.
		[Theory]
		[InlineData("-t rsa -b 2048 -N \"\"")]
		[InlineData("-t ecdsa -b 384 -N \"\"")]
		public void FingerprintsMatchSshKeygen(string Args)
		{
			string D = Sshd.Temp("fp");
			string F = KeyGen(D, "k", Args);
			var K = new TElSSHKey();
			Assert.Equal(0, K.LoadPublicKey(F + ".pub"));
			Assert.Contains("SHA256:" + K.FingerprintSHA256String + " ", Sshd.Run("ssh-keygen", "-l -E sha256 -f " + F + ".pub"));
			Assert.Contains("MD5:" + K.FingerprintMD5String + " ", Sshd.Run("ssh-keygen", "-l -E md5 -f " + F + ".pub"));
			Assert.Equal("cmt", K.Comment);
			string Alg = "";
			int Size = 0;
			Assert.Equal(3335, K.SavePublicKeyToBlob(ref Alg, null, 0, ref Size));
			byte[] Blob = new byte[Size];
			Assert.Equal(0, K.SavePublicKeyToBlob(ref Alg, Blob, 0, ref Size));
			var Back = new TElSSHKey();
			Assert.Equal(0, Back.LoadPublicKeyFromBlob(Alg, Blob, 0, Size));
			Assert.Equal(K.FingerprintSHA256String, Back.FingerprintSHA256String);
			Assert.Equal(K.Bits, Back.Bits);
		}

		/// Ssh-keygen's passphrase-protected key (openssh-key-v1, bcrypt and aes256-ctr)
		/// read; saved again in every format under a passphrase and read back; OpenSSH reads the
		/// OpenSSH and IETF ones.
		[Theory]
		[InlineData("-t rsa -b 2048", TSBSSHKeyFormat.kfOpenSSH)]
		[InlineData("-t rsa -b 2048 -m PEM", TSBSSHKeyFormat.kfIETF)]
		[InlineData("-t ecdsa -b 256", TSBSSHKeyFormat.kfPuTTY)]
		public void PrivateKeyFilesWithPassphrase(string Args, TSBSSHKeyFormat Format)
		{
			string D = Sshd.Temp("priv");
			string F = KeyGen(D, "k", Args + " -N secret1");
			var K = new TElSSHKey();
			Assert.Equal(3337, K.LoadPrivateKey(F, "wrong"));
			K = new TElSSHKey();
			Assert.Equal(0, K.LoadPrivateKey(F, "secret1"));
			Assert.True(K.IsPrivate);
			string Expected = File.ReadAllText(F + ".pub").Split(' ')[1];
			K.KeyFormat = Format;
			Assert.Equal(0, K.SavePrivateKey(D + "/saved", "other1"));
			Assert.Equal(0, K.SavePublicKey(D + "/saved.pub"));
			var Back = new TElSSHKey();
			Assert.Equal(3337, Back.LoadPrivateKey(D + "/saved", "wrong"));
			Back = new TElSSHKey();
			Assert.Equal(0, Back.LoadPrivateKey(D + "/saved", "other1"));
			Assert.Equal(K.FingerprintSHA256String, Back.FingerprintSHA256String);
			Assert.Equal(Format, Back.KeyFormat);
			Sshd.Run("chmod", "600 " + D + "/saved");
			if (Format == TSBSSHKeyFormat.kfOpenSSH)
				Assert.Contains(Expected, Sshd.Run("ssh-keygen", "-y -P other1 -f " + D + "/saved"));
			if (Format == TSBSSHKeyFormat.kfIETF)
				Assert.Contains(Expected, Sshd.Run("ssh-keygen", "-i -f " + D + "/saved.pub"));
		}

		[Fact]
		public void ErrorCodes()
		{
			var K = new TElSSHKey();
			byte[] Junk = System.Text.Encoding.ASCII.GetBytes("ssh-rsa not-base64!");
			Assert.Equal(3329, K.LoadPublicKey(Junk, Junk.Length));
			Assert.Equal(3330, K.LoadPrivateKey(Junk, Junk.Length, ""));
			string D = Sshd.Temp("err");
			string F = KeyGen(D, "k", "-t ecdsa -N \"\"");
			Assert.Equal(0, K.LoadPublicKey(F + ".pub"));
			byte[] Buf = null;
			int Size = 0;
			Assert.Equal(3336, K.SavePrivateKey(ref Buf, ref Size, ""));
			Assert.Equal(3335, K.SavePublicKey(ref Buf, ref Size, SBUtils.TSBEOLMarker.emNone));
			Buf = new byte[Size];
			Assert.Equal(0, K.SavePublicKey(ref Buf, ref Size, SBUtils.TSBEOLMarker.emNone));
			Assert.Equal(File.ReadAllText(F + ".pub"), System.Text.Encoding.ASCII.GetString(Buf, 0, Size));
		}
	}
}
