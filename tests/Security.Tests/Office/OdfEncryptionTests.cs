using System;
using System.IO;
using System.Text;
using SBOfficeSecurity;
using SBOfficeXMLCore;
using Xunit;

namespace Security.Tests.Office
{
	public class OdfEncryptionTests
	{
		const int AES256 = 28679, SHA256 = 28932;

		static TElOpenOfficeEncryptionHandler Handler(string Password)
		{
			var h = new TElOpenOfficeEncryptionHandler();
			h.EncryptionAlgorithm = AES256;
			h.StartKeyGenerationAlgorithm = SHA256;
			h.Password = Password;
			return h;
		}

		// ODF: a part is encrypted as a manifest entry describes it (deflate, PBKDF2,
		// AES-256-CBC, SHA-256 1K checksum) and decrypted back; a wrong password is refused
		[Fact]
		public void EncryptDecryptPartByPassword()
		{
			var text = new StringBuilder("<office:document-content>");
			for (int i = 0; i < 300; i++)
				text.Append("<text:p>line ").Append(i).Append("</text:p>");
			byte[] plain = Encoding.UTF8.GetBytes(text.Append("</office:document-content>").ToString());

			var entry = new TElOpenOfficeXMLManifestFileEntry();
			entry.FullPath = "content.xml";
			entry.MediaType = "text/xml";
			var enc = new MemoryStream();
			Handler("secret").EncryptStream(new MemoryStream(plain), enc, entry);
			Assert.True(entry.IsEncrypted);
			Assert.Equal("http://www.w3.org/2001/04/xmlenc#aes256-cbc", entry.EncryptionData.Algorithm.AlgorithmName);
			Assert.True(enc.Length < plain.Length);

			var dec = new MemoryStream();
			enc.Position = 0;
			Handler("secret").DecryptStream(enc, dec, entry);
			Assert.Equal(plain, dec.ToArray());

			enc.Position = 0;
			Assert.ThrowsAny<Exception>(() => Handler("wrong").DecryptStream(enc, new MemoryStream(), entry));
		}
	}
}
