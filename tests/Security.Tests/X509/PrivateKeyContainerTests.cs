using System.IO;
using System.Linq;
using System.Text;
using SBPKCS8;
using Xunit;

namespace Security.Tests.X509
{
	/// Encrypted PKCS#8 (PBES2) both ways with openssl, behind the licence check that
	/// the public entry keeps; an MS private-key blob read and written as openssl writes it; a JKS
	/// key entry's save going on to the PKCS#8 writer (which stops at its licence check), and a JKS
	/// integrity digest over a non-ASCII password.
	public class PrivateKeyContainerTests
	{
		static byte[] RsaKey(string d)
		{
			Behind.OpenSsl(d, "genrsa -out k.pem 1024");
			Behind.OpenSsl(d, "rsa -in k.pem -traditional -outform DER -out k1.der");
			return File.ReadAllBytes(Path.Combine(d, "k1.der"));
		}

		[Fact]
		public void EncryptedPkcs8DecryptsWithItsPasswordAndOursOpensInOpenSsl()
		{
			string d = Behind.TempDir();
			byte[] rsa = RsaKey(d);
			Behind.OpenSsl(d, "pkcs8 -topk8 -v2 des3 -v2prf hmacWithSHA1 -in k.pem -passout pass:pw -outform DER -out k8.der");
			byte[] enc = File.ReadAllBytes(Path.Combine(d, "k8.der"));
			Assert.Throws<SBUtils.EElLicenseError>(() => new TElPKCS8PrivateKey().LoadFromBuffer(enc, 0, enc.Length, "pw"));

			Assert.NotEqual(0, new TElPKCS8PrivateKey().LoadFromBufferChecked(enc, 0, enc.Length, "wrong"));
			var key = new TElPKCS8PrivateKey();
			Assert.Equal(0, key.LoadFromBufferChecked(enc, 0, enc.Length, "pw"));
			Assert.Equal(rsa, key.KeyMaterial);

			byte[] ours = Behind.Sized((b, size) => { key.SaveToBufferChecked(b, 0, ref size, "pw2", true); return size; });
			File.WriteAllBytes(Path.Combine(d, "ours.pem"), ours);
			Behind.OpenSsl(d, "rsa -in ours.pem -passin pass:pw2 -traditional -outform DER -out back.der");
			Assert.Equal(rsa, File.ReadAllBytes(Path.Combine(d, "back.der")));
		}

		[Fact]
		public void MsPrivateKeyBlobRoundTripsWithOpenSsl()
		{
			string d = Behind.TempDir();
			byte[] rsa = RsaKey(d);
			Behind.OpenSsl(d, "rsa -in k.pem -outform MSBLOB -out k.blob");
			byte[] blob = File.ReadAllBytes(Path.Combine(d, "k.blob"));

			byte[] parsed = null;
			int size = 0, type;
			SBMSKeyBlob.__Global.ParseMSKeyBlob(blob, ref parsed, ref size, out type);
			parsed = new byte[size];
			Assert.Equal(0, SBMSKeyBlob.__Global.ParseMSKeyBlob(blob, ref parsed, ref size, out type));
			System.Array.Resize(ref parsed, size);
			Assert.Equal(rsa, parsed);

			byte[] written = null;
			size = -1;
			Assert.True(SBMSKeyBlob.__Global.WriteMSKeyBlob(rsa, ref written, ref size, SBMSKeyBlob.__Global.SB_KEY_BLOB_RSA));
			System.Array.Resize(ref written, size);
			Assert.Equal(blob, written);
		}

		[Fact]
		public void JksKeyEntrySaveGoesOnToThePkcs8WriterAndItsCheck()
		{
			var jks = new SBJKS.TElJKS();
			jks.AddPrivateKey("pw", new byte[] { 1, 2, 3, 4, 5 });
			Assert.Throws<SBUtils.EElLicenseError>(() => jks.GetSaveBufferSize());
		}

		[Fact]
		public void JksIntegrityDigestTakesANonAsciiPasswordAsSixteenBitUnits()
		{
			string pw = "p\u00e4ss\u20ac";
			byte[] body = { 0xFE, 0xED, 0xFE, 0xED, 0, 0, 0, 2, 0, 0, 0, 0 };
			byte[] hashed = Encoding.BigEndianUnicode.GetBytes(pw).Concat(Encoding.ASCII.GetBytes("Mighty Aphrodite")).Concat(body).ToArray();
			byte[] jks = body.Concat(System.Security.Cryptography.SHA1.Create().ComputeHash(hashed)).ToArray();
			int pos = 0;
			Assert.Equal(0, new SBJKS.TElJKS().LoadFromBuffer(jks, jks.Length, ref pos, pw));
		}
	}
}
