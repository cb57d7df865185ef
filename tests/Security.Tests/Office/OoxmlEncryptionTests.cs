using System.IO;
using System.Text;
using SBOfficeSecurity;
using Xunit;

namespace Security.Tests.Office
{
	public class OoxmlEncryptionTests
	{
		// OOXML standard encryption: the package bytes are encrypted, the EncryptionInfo
		// body is written and read back by another handler, which decrypts with the password;
		// a wrong password is refused
		[Fact]
		public void EncryptDecryptPackageByPassword()
		{
			byte[] plain = Encoding.ASCII.GetBytes(new string('p', 5000) + "end");
			var h = new TElOfficeOpenXMLStandardEncryptionHandler();
			h.EncryptionAlgorithm = 28677;
			h.Password = "secret";
			var enc = new MemoryStream();
			h.EncryptStream(new MemoryStream(plain), enc);
			var info = new MemoryStream();
			h.SaveToStream(info);

			var h2 = new TElOfficeOpenXMLStandardEncryptionHandler();
			info.Position = 0;
			h2.LoadFromStream(info);
			h2.Password = "secret";
			Assert.True(h2.IsPasswordValid());
			var dec = new MemoryStream();
			enc.Position = 0;
			h2.DecryptStream(enc, dec);
			Assert.Equal(plain, dec.ToArray());

			var h3 = new TElOfficeOpenXMLStandardEncryptionHandler();
			info.Position = 0;
			h3.LoadFromStream(info);
			h3.Password = "wrong";
			Assert.False(h3.IsPasswordValid());
			enc.Position = 0;
			Assert.Throws<SBOfficeCommon.EElOfficeSecurityError>(() => h3.DecryptStream(enc, new MemoryStream()));
		}
	}
}
