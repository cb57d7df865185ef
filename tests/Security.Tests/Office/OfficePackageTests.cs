using System.Collections.Generic;
using System.IO;
using System.Text;
using SBOfficePackage;
using SBOfficeXMLCore;
using Xunit;

namespace Security.Tests.Office
{
	/// <summary>
	/// Package storage in memory (path to bytes). The ZIP storage reads and writes through the
	/// archive engine, whose own licence checks a test cannot pass; this one lets the package
	/// model (parts, relationships, content types) run behind the package's check.
	/// </summary>
	class MemoryPackage : TElOfficePackage
	{
		public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
		readonly Dictionary<Stream, string> Open = new Dictionary<Stream, string>();

		/// <summary>What ExtractPackageInfo does after its licence check.</summary>
		public void Load(bool ReadOnly)
		{
			FIsReadOnly = ReadOnly;
			FOpened = true;
			ReadRelationships("/", Relationships);
			ReadContentTypes();
			ReadParts();
			ReadCoreProperties();
		}

		protected internal override Stream CreateStream(string Path, ulong ExpectedStreamSize)
		{
			Files[Path] = new byte[0];
			return GetStream(Path, false);
		}

		protected internal override Stream GetStream(string Path, bool ReadOnly)
		{
			if (!Files.ContainsKey(Path))
				return null;
			var S = new MemoryStream();
			S.Write(Files[Path], 0, Files[Path].Length);
			S.Position = 0;
			Open[S] = Path;
			return S;
		}

		protected internal override void CloseStream(Stream Stream)
		{
			Files[Open[Stream]] = ((MemoryStream)Stream).ToArray();
			Open.Remove(Stream);
		}

		protected internal override void CloseStream(string Path)
		{
			foreach (var S in new List<Stream>(Open.Keys))
				if (Open[S] == Path)
					CloseStream(S);
		}
		protected internal override void DeleteStream(string Path) { Files.Remove(Path); }
		protected internal override string GetPathFromURI(string URI) { return URI.Substring(1); }

		protected internal override string GetRelationshipsPath(string PartPath)
		{
			return SBOfficeXMLCore.__Global.GetRelationshipURI("/" + PartPath).Substring(1);
		}

		protected internal override void ReadParts()
		{
			foreach (var Path in Files.Keys)
			{
				string URI = "/" + Path, Type = GetContentType(URI);
				if (Path[0] != '[' && Type != "application/vnd.openxmlformats-package.relationships+xml")
					FParts.Add(new TElOfficePackagePart(this, Path, URI, Type, 0));
			}
		}

		public override void Flush()
		{
			FlushRelationships();
			FlushPackageRelationships();
			FlushContentTypes();
		}

		public override Stream GetZipPackageStream() { return null; }
		public override void CloseZipPackageStream() { }
	}

	public class OfficePackageTests
	{
		const string DocumentType = "application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml";
		const string OfficeDocumentRel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument";
		const string CustomXmlRel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/customXml";

		/// <summary>The streams of a minimal .docx: content types, package relationships and the main part.</summary>
		internal static MemoryPackage MakeDocx()
		{
			var pkg = new MemoryPackage();
			pkg.Files["[Content_Types].xml"] = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\"?><Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">" +
				"<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/>" +
				"<Override PartName=\"/word/document.xml\" ContentType=\"" + DocumentType + "\"/></Types>");
			pkg.Files["_rels/.rels"] = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" +
				"<Relationship Id=\"rId1\" Type=\"" + OfficeDocumentRel + "\" Target=\"word/document.xml\"/></Relationships>");
			pkg.Files["word/document.xml"] = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\"?><w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"><w:body><w:p><w:r><w:t>Hello</w:t></w:r></w:p></w:body></w:document>");
			return pkg;
		}

		[Fact]
		public void OpenRefusedWithoutLicence()
		{
			Assert.Throws<SBUtils.EElLicenseError>(() => new TElOfficeZipPackage().Open(new MemoryStream(new byte[22]), false, true));
		}

		// A package is read, a part and a relationship to it are added, and both are read back
		[Fact]
		public void ReadAddPartAndRelationshipReadBack()
		{
			var pkg = MakeDocx();
			pkg.Load(false);
			Assert.Equal(1, pkg.PartCount);
			var doc = pkg.GetPackageRelatedPartByType(OfficeDocumentRel);
			Assert.Equal("/word/document.xml", doc.URI);
			Assert.Equal(DocumentType, doc.ContentType);

			var item = pkg.CreatePart("/customXml/item1.bin", "application/octet-stream");
			var s = item.GetStream(false);
			s.Write(new byte[] { 4, 2 }, 0, 2);
			pkg.CloseStream(s);
			doc.Relationships.Add(SBOfficeXMLCore.__Global.GenerateUniqueIdForRelationship(doc.Relationships),
				SBOfficeXMLCore.__Global.GetRelativePartURI(item.URI, SBOfficeXMLCore.__Global.GetPartURIPath(doc.URI)), CustomXmlRel);
			Assert.Throws<SBOfficeCommon.EElOfficePackageError>(() => pkg.CreatePart("/customXml", "application/xml"));
			pkg.Flush();

			var again = new MemoryPackage();
			foreach (var f in pkg.Files)
				again.Files[f.Key] = f.Value;
			again.Load(true);
			Assert.Equal(2, again.PartCount);
			var doc2 = again.GetPart("/WORD/document.xml");
			Assert.Equal("../customXml/item1.bin", doc2.Relationships.GetRelationshipByType(CustomXmlRel).Target);
			var item2 = again.GetRelatedPartByType(doc2, CustomXmlRel);
			Assert.Equal("application/octet-stream", item2.ContentType);
			Assert.Equal(new byte[] { 4, 2 }, again.Files["customXml/item1.bin"]);
			Assert.Throws<SBOfficeCommon.EElOfficePackageError>(() => again.CreatePart("/x.xml", "application/xml"));
		}
	}
}
