using System;
using System.IO;
using PELSANIA.RALSAVEL.RD.SIG.API.AuthorizingData;
using PELSANIA.RALSAVEL.RD.SIG.API.Classes;
using PELSANIA.RALSAVEL.RD.SIG.API.Enumerators;
using PELSANIA.RALSAVEL.RD.SIG.API.Schemes;
using Xunit;

namespace Security.Tests.SigApi
{
	/// <summary>
	/// Part 037: authorizing data appended to a tax declaration (file form: the output sits
	/// beside the input), then read back as the document's signature.
	/// </summary>
	public class AuthorizingDataTests
	{
		[Fact]
		public void AuthorizingDataIsAppendedAndReadBack()
		{
			string d = Path.Combine(Path.GetTempPath(), "sigapi-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(d);
			string input = Path.Combine(d, "PIT-11.xml");
			File.WriteAllText(input, "<Deklaracja xmlns=\"urn:example:tax\"><Pozycja>1</Pozycja></Deklaracja>");
			var record = new DataRecord { Identyfikator = "440-514-01-359".Replace("-", ""), PierwszeImie = "Jan", Nazwisko = "Kowalski", DataUrodzenia = new DateTime(1944, 5, 14), Kwota = 1234.56m };
			record.Validate();
			Assert.Equal(PELSANIA.RALSAVEL.RD.SIG.API.AuthorizingData.Schemes.ItemChoiceType.PESEL, record.TypIndentyfikatora);
			using (var signer = new SignerCore(new Parameters(), input))
			{
				Assert.Equal(ContentType.Xml, signer.ContentType);
				Assert.True(signer.Sign(record));
			}
			string output = Path.Combine(d, "PIT-11.signed.xml");
			string signed = File.ReadAllText(output);
			Assert.Contains("<Pozycja>1</Pozycja>", signed);
			Assert.Contains("1234.56", signed);
			using (var reader = new SignaturesReader(File.OpenRead(output), ContentType.Xml))
			{
				var signature = Assert.Single(reader.Signatures);
				Assert.Equal(SignType.DaneAutoryzujace, signature.Type);
				Assert.Equal("Jan Kowalski", signature.Subject, ignoreCase: true);
				Assert.Equal("44051401359", signature.SubjectId.Id);
			}

			Assert.Throws<ArgumentException>(() => new SignerCore(new Parameters(), new MemoryStream(new byte[] { 0x25, 0x50, 0x44, 0x46 }), new MemoryStream(), "a.pdf"));
			Assert.Throws<Exception>(() => new DataRecord { Identyfikator = "44051401358", PierwszeImie = "Jan", Nazwisko = "Kowalski" }.Validate());
		}
	}
}
