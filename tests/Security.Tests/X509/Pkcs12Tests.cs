using System.IO;
using System.Text;
using SBPKCS12;
using SBX509;
using Xunit;

namespace Security.Tests.X509
{
	/// A PFX written here opens in openssl with its key; a wrong password is
	/// reported as such.
	public class Pkcs12Tests
	{
		[Fact]
		public void PfxWithKeyOpensInOpenSslAndRefusesAWrongPassword()
		{
			var cert = new TElX509Certificate(null);
			cert.SubjectRDN.Add(new byte[] { 0x55, 0x04, 0x03 }, Encoding.UTF8.GetBytes("Pfx Owner"), 12);
			cert.GenerateCertificate(8, 32);
			var pfx = new TElPKCS12Message { Password = "s3cret" };
			Behind.Put(pfx.Certificates, cert);
			byte[] data = Behind.Sized((buf, size) => { pfx.SaveToBuffer(ref buf, ref size); return size; });
			string d = Behind.TempDir();
			File.WriteAllBytes(Path.Combine(d, "a.pfx"), data);
			string text = Behind.OpenSsl(d, "pkcs12 -in a.pfx -passin pass:s3cret -nodes -legacy");
			Assert.Contains("BEGIN PRIVATE KEY", text);
			Assert.Contains("CN = Pfx Owner", text);

			var other = new TElPKCS12Message { Password = "wrong" };
			Assert.Equal(SBPKCS12.__Global.SB_PKCS12_ERROR_INVALID_PASSWORD, other.LoadFromBuffer(data));
			Assert.Equal(SBPKCS12.__Global.SB_PKCS12_ERROR_INVALID_DATA, other.LoadFromBuffer(new byte[] { 1, 2, 3 }));
		}
	}
}
