using System.Text;
using SBOfficeCommon;
using SBOfficeSecurity;
using Xunit;

namespace Security.Tests.Office
{
	public class OoxmlSignatureTests
	{
		/// What TElOfficeOpenXMLPackage.AddSignature does after its licence check: the origin part,
		/// its package relationship, and the handler bound to both.
		static TElOfficeOpenXMLSignatureHandler Attach(MemoryPackage Pkg)
		{
			return Bind(Pkg, new TElOfficeOpenXMLSignatureHandler());
		}

		internal static TElOfficeOpenXMLSignatureHandler Bind(MemoryPackage Pkg, TElOfficeOpenXMLSignatureHandler H)
		{
			var Origin = Pkg.CreatePart("/_xmlsignatures/origin.sigs", "application/vnd.openxmlformats-package.digital-signature-origin");
			Pkg.Relationships.Add(SBOfficeXMLCore.__Global.GenerateUniqueIdForRelationship(Pkg.Relationships), "_xmlsignatures/origin.sigs",
				"http://schemas.openxmlformats.org/package/2006/relationships/digital-signature/origin");
			H.FPackage = Pkg;
			H.FOriginPart = Origin;
			return H;
		}

		internal static TElOfficeOpenXMLSignatureHandler Reopen(MemoryPackage Pkg, out MemoryPackage Again)
		{
			Again = new MemoryPackage();
			foreach (var F in Pkg.Files)
				Again.Files[F.Key] = F.Value;
			Again.Load(true);
			var H = new TElOfficeOpenXMLSignatureHandler();
			H.LoadFromPart(Again.GetPart("/_xmlsignatures/sig1.xml"));
			return H;
		}

		// A .docx is signed (document parts, their relationships, core properties) with an
		// OOXML XML-DSig signature and verified back; a changed part fails its digest
		[Fact]
		public void DocxIsSignedAndVerifiedAndTamperingFails()
		{
			XmlSec.XadesTests.CertKey(out var Cert, out _);
			var Pkg = OfficePackageTests.MakeDocx();
			Pkg.Load(false);
			var H = Attach(Pkg);
			H.AddDocument();
			Assert.Throws<SBUtils.EElLicenseError>(() => H.Sign(Cert, TSBOfficeOpenXMLEmbedCertificate.None));
			H.SignLicensed(Cert, TSBOfficeOpenXMLEmbedCertificate.None);
			Pkg.Flush();
			string Sig = Encoding.UTF8.GetString(Pkg.Files["_xmlsignatures/sig1.xml"]);
			Assert.Contains("/word/document.xml?ContentType=application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml", Sig);
			Assert.Contains("RelationshipTransform", Sig);

			var V = Reopen(Pkg, out var Again);
			Assert.True(V.IsDocumentSigned());
			Assert.Equal(TSBOfficeOpenXMLSignatureValidationStatus.Valid, V.ValidateLicensed(Cert));
			Assert.Throws<SBUtils.EElLicenseError>(() => V.Validate(Cert));

			Pkg.Files["word/document.xml"] = Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(Pkg.Files["word/document.xml"]).Replace("Hello", "Hallo"));
			V = Reopen(Pkg, out Again);
			Assert.Equal(TSBOfficeOpenXMLSignatureValidationStatus.ValidButNotParts, V.ValidateLicensed(Cert));
			Assert.Equal(TSBOfficeOpenXMLPartValidationStatus.InvalidDigest, V.GetSignedPartByURI("/word/document.xml").ValidationStatus);
		}
	}
}
