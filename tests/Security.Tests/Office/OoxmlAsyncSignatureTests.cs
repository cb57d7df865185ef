using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using SBDC;
using SBDCEnc;
using SBDCServer;
using SBOfficeCommon;
using SBOfficeSecurity;
using SBRDN;
using Security.Tests.X509;
using Xunit;

namespace Security.Tests.Office
{
	public class OoxmlAsyncSignatureTests
	{
		/// InitiateAsyncSign(Certificate) after the Sign licence check.
		class Handler : TElOfficeOpenXMLSignatureHandler
		{
			public TElDCAsyncState Initiate(SBX509.TElX509Certificate Cert)
			{
				BeginAsyncOperation(null, SBUtils.__Global.EmptyArray());
				SignLicensed(Cert, TSBOfficeOpenXMLEmbedCertificate.None);
				return EndAsyncOperation();
			}

			/// InitiateAsyncSign as it ends when its Sign throws.
			public void InitiateAndFail()
			{
				BeginAsyncOperation(null, SBUtils.__Global.EmptyArray());
				try { SignLicensed((SBX509.TElX509Certificate)null, TSBOfficeOpenXMLEmbedCertificate.None); }
				finally { EndAsyncOperation(); }
			}
		}

		class RsaSignHandler : TElDCSignOperationHandler
		{
			public RSA Key;
			protected internal override byte[] Sign(byte[] Data, byte[] HashAlg, TSBDCRequestedCertificatesOption RequestedCertificates, TElRelativeDistinguishedName SigningCertInfo,
				TElRelativeDistinguishedName InputPars, TElRelativeDistinguishedName Keys, TElRelativeDistinguishedName OutputPars)
			{
				return Key.SignHash(Data, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
			}
		}

		// The signature is prepared here, its SignedInfo hash signed by a DC server (015),
		// and the answer completes the signature, which then verifies
		[Fact]
		public void DocxSignatureIsCompletedFromDCServerAnswer()
		{
			string d = Behind.TempDir();
			Behind.OpenSsl(d, "req -x509 -newkey rsa:2048 -nodes -keyout k.pem -out c.pem -days 30 -subj /CN=Remote -sha256");
			Behind.OpenSsl(d, "pkcs12 -export -in c.pem -inkey k.pem -out k.p12 -passout pass:p -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1");
			var X = new X509Certificate2(Path.Combine(d, "k.p12"), "p", X509KeyStorageFlags.Exportable);
			var Cert = Behind.LoadCert(X.RawData);
			var Pkg = OfficePackageTests.MakeDocx();
			Pkg.Load(false);
			var H = new Handler();
			OoxmlSignatureTests.Bind(Pkg, H);
			H.AddDocument();
			TElDCAsyncState State = H.Initiate(Cert);
			Pkg.Flush();

			var Server = new TElDCStandardServer();
			Server.AddOperationHandler(new RsaSignHandler { Key = X.GetRSAPrivateKey() });
			var Enc = SBDCXMLEnc.__Global.DCXMLEncoding();
			var Request = new MemoryStream();
			State.SaveToStream(Request, Enc);
			var Node = new TElDCNode();
			Node.LoadFromStream(new MemoryStream(Request.ToArray()), 0, Enc);
			var Req = new TElDCServerRequest(Server, Node);
			Req.BeginProcess();
			var Output = new MemoryStream();
			Server.EndProcess(Req, Output, Enc);
			var Answer = new TElDCAsyncState();
			Answer.LoadFromStream(new MemoryStream(Output.ToArray()), Enc);

			var V = OoxmlSignatureTests.Reopen(Pkg, out var Again);
			Assert.NotEqual(TSBOfficeOpenXMLSignatureValidationStatus.Valid, V.ValidateLicensed(Cert));
			V = OoxmlSignatureTests.Reopen(Pkg, out Again);
			V.CompleteAsyncSign(Answer, Cert, TSBOfficeOpenXMLEmbedCertificate.None);
			V = OoxmlSignatureTests.Reopen(Again, out _);
			Assert.Equal(TSBOfficeOpenXMLSignatureValidationStatus.Valid, V.ValidateLicensed(Cert));
		}

		// an async start that fails (nothing added yet) leaves the handler signing normally after
		[Fact]
		public void SignAfterAFailedAsyncStartMakesARealSignature()
		{
			XmlSec.XadesTests.CertKey(out var Cert, out _);
			var Pkg = OfficePackageTests.MakeDocx();
			Pkg.Load(false);
			var H = new Handler();
			OoxmlSignatureTests.Bind(Pkg, H);
			Assert.Throws<EElOfficeSecurityError>(() => H.InitiateAndFail());
			H.AddDocument();
			H.SignLicensed(Cert, TSBOfficeOpenXMLEmbedCertificate.None);
			Pkg.Flush();
			var V = OoxmlSignatureTests.Reopen(Pkg, out _);
			Assert.Equal(TSBOfficeOpenXMLSignatureValidationStatus.Valid, V.ValidateLicensed(Cert));
		}
	}
}
