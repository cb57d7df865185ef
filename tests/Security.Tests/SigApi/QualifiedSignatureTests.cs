using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using PELSANIA.RALSAVEL.RD.SIG.API.Enumerators;
using PELSANIA.RALSAVEL.RD.SIG.API.Exceptions;
using PELSANIA.RALSAVEL.RD.SIG.API.Schemes;
using Security.Tests.X509;
using Xunit;

namespace Security.Tests.SigApi
{
	/// <summary>
	/// Part 037, J037.1: XAdES signing of an XML document with a .NET certificate and its key. The
	/// certificate's loading and the XML signer sit behind the library's licence checks, which no
	/// key passes here: the signer runs up to them and reports the refusal as a SigningException.
	/// </summary>
	public class QualifiedSignatureTests
	{
		[Fact]
		public void XmlSigningRunsUpToTheLicenceCheck()
		{
			string d = Behind.TempDir();
			Behind.OpenSsl(d, "req -x509 -newkey rsa:2048 -nodes -keyout k.pem -out c.pem -days 30 -subj /CN=Jan -sha256");
			Behind.OpenSsl(d, "pkcs12 -export -in c.pem -inkey k.pem -out c.pfx -passout pass: -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1");
			var cert = new X509Certificate2(Path.Combine(d, "c.pfx"), "", X509KeyStorageFlags.Exportable);
			var input = new MemoryStream(System.Text.Encoding.UTF8.GetBytes("<Dokument><Pozycja>1</Pozycja></Dokument>"));
			var output = new MemoryStream();
			var parameters = new Parameters();
			parameters.XAdES.Signature = new XAdESSignature { Format = XAdESSignatureFormat.Enveloped };
			using (var signer = new PELSANIA.RALSAVEL.RD.SIG.API.QualifiedSignature.SignerCore(parameters, input, output, "a.xml"))
			{
				Assert.Equal(ContentType.Xml, signer.ContentType);
				var e = Assert.Throws<SigningException>(() => signer.Sign(cert));
				Assert.True(e.InnerException.ToString().IndexOf("licen", StringComparison.OrdinalIgnoreCase) >= 0, e.InnerException.ToString());
			}
			Assert.Equal(0, output.Length);
		}
	}
}
