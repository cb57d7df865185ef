using System.Collections;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using MelnoDex;
using SBASiCContainer;
using Security.Tests.Storage;
using Security.Tests.XmlSec;
using Xunit;

namespace Security.Tests.ASiC
{
	public class ASiCContainerTests
	{
		static readonly byte[] Doc = Encoding.ASCII.GetBytes("contract text\n");
		static readonly byte[] Img = Encoding.ASCII.GetBytes("second data file");

		/// CreateNew after the archive's check.
		static TElASiCContainer NewContainer(TSBASiCContainerType Type)
		{
			TElASiCContainer C = new TElASiCContainer();
			C.Archive.FNewArchive = true;
			C.Archive.FOpened = true;
			C.InitNew(Type);
			return C;
		}

		/// Open after the archive's checks: each file's contents handed to Load.
		static Hashtable Contents(byte[] Zip)
		{
			TElZipReader R = ZipHelpers.OpenZip(Zip);
			Hashtable Result = new Hashtable();
			Collect(R, R.Directory, Result);
			return Result;
		}

		static void Collect(TElZipReader R, TElZipArchiveDirectoryEntry Dir, Hashtable Result)
		{
			for (int i = 0; i < Dir.EntriesCount; i++)
				if (Dir[i].IsDirectory)
					Collect(R, Dir[i], Result);
				else
					Result[Dir[i].Path] = ZipHelpers.Extract(R, Dir[i].Path);
		}

		/// SigningCertificate, whose copy into the XAdES signer's storage reads it through the certificate licence check.
		static void SetCert(TElASiCXAdESSignatureEntry Entry, SBX509.TElX509Certificate Cert)
		{
			X509.Behind.Put((SBCustomCertStorage.TElMemoryCertStorage)((SBXMLAdESIntf.TElXAdESSigner)Entry.XAdESProcessor).SigningCertificates, Cert);
			Entry.FSigningCertificate = Cert;
		}

		/// Load, and the signer's certificate given beside its signature: the verifier's read of the
		/// certificate in KeyInfo (unsigned) starts behind the certificate licence check.
		static TElASiCContainer Load(Hashtable Contents, SBX509.TElX509Certificate Cert)
		{
			Hashtable Files = (Hashtable)Contents.Clone();
			foreach (string Name in Contents.Keys)
				if (Name.StartsWith("META-INF/signatures"))
					Files[Name] = Encoding.UTF8.GetBytes(Regex.Replace(Encoding.UTF8.GetString((byte[])Contents[Name]), "<ds:KeyInfo>.*?</ds:KeyInfo>", "", RegexOptions.Singleline));
			TElASiCContainer C = new TElASiCContainer();
			C.Load(Files);
			TElASiCSignature Sig = C.get_Signatures(0);
			Sig.get_XAdESSignatures(Sig.AddXAdESSignature()).FSigningCertificate = Cert;
			return C;
		}

		// An ASiC-E container with two data files and a XAdES signature is written, read
		// back and verified; a changed data file or signing time breaks its reference
		[Fact]
		public void XAdES_ASiCE_container_is_signed_opened_and_verified()
		{
			XadesTests.CertKey(out var Cert, out _);
			TElASiCContainer C = NewContainer(TSBASiCContainerType.actASiCE);
			C.AddFile("doc.txt", Doc, "text/plain");
			C.AddFile("data/img.bin", Img, "application/octet-stream");
			TElASiCSignature Sig = new TElASiCSignature(TSBASiCSignatureType.astXAdES);
			SetCert(Sig.get_XAdESSignatures(Sig.AddXAdESSignature()), Cert);
			C.AddSignature(Sig);
			C.SignLicensed();
			Assert.Equal("META-INF/signatures001.xml", Sig.FileName);
			byte[] Zip = ZipHelpers.WriteZip(C.Archive);
			// the stored media type is the first local entry
			Assert.Equal("mimetypeapplication/vnd.etsi.asic-e+zip", Encoding.ASCII.GetString(Zip, 30, 39));

			Hashtable Files = Contents(Zip);
			TElASiCContainer Opened = Load(Files, Cert);
			Assert.Equal(TSBASiCContainerType.actASiCE, Opened.ContainerType);
			Assert.Equal(2, Opened.FileCount);
			Assert.True(Opened.VerifyLicensed());
			TElASiCXAdESSignatureEntry Entry = Opened.get_Signatures(0).get_XAdESSignatures(0);
			Assert.Equal(2, Entry.ReferenceCount);
			Assert.True(Entry[0].HashValid && Entry[1].HashValid);
			Assert.Equal("text/plain", Opened.FMediaTypes[Opened.Archive.Directory.EntryWithPath("doc.txt")]);

			// a signing time changed after signing breaks the SignedProperties reference
			Hashtable Retimed = (Hashtable)Files.Clone();
			Retimed["META-INF/signatures001.xml"] = Encoding.UTF8.GetBytes(Regex.Replace(Encoding.UTF8.GetString((byte[])Files["META-INF/signatures001.xml"]), "SigningTime>\\d{4}", "SigningTime>1999"));
			Assert.False(Load(Retimed, Cert).VerifyLicensed());

			Files["data/img.bin"] = Encoding.ASCII.GetBytes("second data filE");
			TElASiCContainer Changed = Load(Files, Cert);
			Assert.False(Changed.VerifyLicensed());
			Assert.Equal(TSBASiCSignatureValidity.asvReferenceCorrupted, Changed.get_Signatures(0).Validity);
		}

		// An ASiC-E container with a CAdES signature: signature001.p7s signs ASiCManifest001.xml
		// (the data files' digests) and openssl verifies it; its verification starts behind the CMS
		// message's licence check
		[Fact]
		public void CAdES_ASiCE_container_is_signed_and_openssl_verifies_it()
		{
			XadesTests.CertKey(out var Cert, out string Pem);
			TElASiCContainer C = NewContainer(TSBASiCContainerType.actASiCE);
			C.AddFile("doc.txt", Doc, "text/plain");
			TElASiCSignature Sig = new TElASiCSignature(TSBASiCSignatureType.astCAdES);
			Sig.get_CAdESSignatures(Sig.AddCAdESSignature()).SigningCertificate = Cert;
			C.AddSignature(Sig);
			C.SignLicensed();
			Hashtable Files = Contents(ZipHelpers.WriteZip(C.Archive));
			string Dir = Path.GetDirectoryName(Pem);
			File.WriteAllBytes(Path.Combine(Dir, "sig.p7s"), (byte[])Files["META-INF/signature001.p7s"]);
			File.WriteAllBytes(Path.Combine(Dir, "manifest.xml"), (byte[])Files["META-INF/ASiCManifest001.xml"]);
			Assert.Contains("URI=\"doc.txt\"", Encoding.UTF8.GetString((byte[])Files["META-INF/ASiCManifest001.xml"]));
			Assert.Contains("Verification successful", X509.Behind.OpenSsl(Dir, "cms -verify -inform DER -in sig.p7s -content manifest.xml -binary -certfile c.pem -CAfile c.pem -purpose any -out /dev/null"));
			TElASiCContainer Opened = new TElASiCContainer();
			Opened.Load(Files);
			Assert.Throws<SBUtils.EElLicenseError>(() => Opened.VerifyLicensed());
		}

		// ASiC-S holds one data file, signed in META-INF/signatures.xml; a container without the
		// media type entry is refused, and signing starts behind the licence check
		[Fact]
		public void ASiCS_holds_one_file_and_checks_refuse()
		{
			XadesTests.CertKey(out var Cert, out _);
			TElASiCContainer C = NewContainer(TSBASiCContainerType.actASiCS);
			C.AddFile("doc.txt", Doc);
			Assert.Throws<EElASiCError>(() => C.AddFile("more.txt", Img));
			TElASiCSignature Sig = new TElASiCSignature(TSBASiCSignatureType.astXAdES);
			SetCert(Sig.get_XAdESSignatures(Sig.AddXAdESSignature()), Cert);
			C.AddSignature(Sig);
			Assert.Throws<SBUtils.ESecureBlackboxError>(() => C.Sign());
			C.SignLicensed();
			Hashtable Files = Contents(ZipHelpers.WriteZip(C.Archive));
			Assert.Contains("<ds:X509Certificate>", Encoding.UTF8.GetString((byte[])Files["META-INF/signatures.xml"]));
			Assert.True(Load(Files, Cert).VerifyLicensed());
			Files.Remove("mimetype");
			Assert.Throws<EElASiCError>(() => new TElASiCContainer().Load(Files));
		}
	}
}
