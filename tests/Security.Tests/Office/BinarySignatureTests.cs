using System.Diagnostics;
using System.IO;
using System.Text;
using SBCompoundFile;
using SBOfficeBinaryCore;
using SBOfficeCommon;
using SBOfficeSecurity;
using Xunit;

namespace Security.Tests.Office
{
	public class BinarySignatureTests
	{
		static void Put(TElCompoundFileStorageEntry Parent, string Name, byte[] Data)
		{
			using (var S = Parent.CreateStream(Name).Stream)
				S.Write(Data, 0, Data.Length);
		}

		static TElCompoundFileStreamEntry Find(TElCompoundFileStorageEntry Parent, string Name)
		{
			for (var E = Parent.GetFirstChild(); E != null; E = Parent.GetNextEntry(E))
				if (E.Name == Name)
					return E as TElCompoundFileStreamEntry;
			return null;
		}

		/// What the binary document does with a handler: binds it to the storage, signs (Sign(Cert)
		/// refuses at the certificate's licensed copy; the test hands the certificate in behind it),
		/// and writes the signer record into the "_signatures" stream.
		static byte[] SignDocument(byte[] File, SBX509.TElX509Certificate Cert)
		{
			var Ms = new MemoryStream();
			Ms.Write(File, 0, File.Length);
			var Storage = new TElCompoundFileStorage();
			Storage.Open(Ms);
			var H = new TElOfficeBinaryCryptoAPISignatureHandler();
			H.FStorage = Storage;
			Assert.Throws<SBUtils.EElLicenseError>(() => H.Sign(Cert));
			X509.Messages.Behind.Set(H, "FCertificate", Cert);
			H.Sign();
			var Sig = new TElOfficeCryptoAPIDigitalSignature();
			Sig.AddCertificateInfo(H.CreateCertificateInfo());
			using (var S = Storage.RootEntry.CreateStream("_signatures").Stream)
				Sig.SaveToStream(S);
			Storage.Close();
			return Ms.ToArray();
		}

		/// The handler a reader makes from the "_signatures" stream of a document (the signer's
		/// certificate, whose public load refuses, is read behind the check).
		static TElOfficeBinaryCryptoAPISignatureHandler Load(byte[] File)
		{
			var Storage = new TElCompoundFileStorage();
			Storage.Open(new MemoryStream(File));
			var Entry = Find(Storage.RootEntry, "_signatures");
			var Sig = new TElOfficeCryptoAPIDigitalSignature();
			using (var S = Entry.Stream)
				Sig.LoadFromStream(S);
			var H = new TElOfficeBinaryCryptoAPISignatureHandler();
			byte[] Encoded = Sig[0].EncodedCertificate;
			Assert.Throws<SBUtils.EElLicenseError>(() => H.LoadFromCertificateInfo(Sig[0], Entry));
			Sig[0].EncodedCertificate = new byte[0];
			H.LoadFromCertificateInfo(Sig[0], Entry);
			X509.Messages.Behind.Set(H, "FCertificate", X509.Behind.LoadCert(Encoded));
			return H;
		}

		static byte[] MakeDocument(string Main, byte[] MainData)
		{
			var Ms = new MemoryStream();
			var Storage = new TElCompoundFileStorage();
			Storage.CreateNew(Ms, 3);
			Put(Storage.RootEntry, Main, MainData);
			Put(Storage.RootEntry, "\u0005SummaryInformation", new byte[] { 0xFE, 0xFF, 0, 0, 5, 1, 2, 0 });
			Put(Storage.RootEntry.CreateSubStorage("ObjectPool"), "\u0001Ole", Encoding.ASCII.GetBytes("embedded"));
			Storage.Close();
			return Ms.ToArray();
		}

		static byte[] Patch(byte[] File, string Stream, int Offset, byte Value)
		{
			var Ms = new MemoryStream();
			Ms.Write(File, 0, File.Length);
			var Storage = new TElCompoundFileStorage();
			Storage.Open(Ms);
			using (var S = Find(Storage.RootEntry, Stream).Stream)
			{
				S.Position = Offset;
				S.WriteByte(Value);
			}
			Storage.Close();
			return Ms.ToArray();
		}

		// A .doc-style compound file is signed (CryptoAPI, RSA over SHA-1 of every stream
		// and storage), the signature read back verifies, olefile reads the signed file, and a
		// changed stream fails
		[Fact]
		public void CompoundFileIsSignedAndVerifiedAndTamperingFails()
		{
			XmlSec.XadesTests.CertKey(out var Cert, out _);
			byte[] Signed = SignDocument(MakeDocument("WordDocument", Encoding.ASCII.GetBytes("Hello binary document")), Cert);

			string Path = System.IO.Path.Combine(X509.Behind.TempDir(), "signed.doc");
			File.WriteAllBytes(Path, Signed);
			var P = Process.Start(new ProcessStartInfo("/usr/bin/python3", "-c \"import olefile,sys; o=olefile.OleFileIO(sys.argv[1]); print(sorted('/'.join(e) for e in o.listdir()), o.get_size('_signatures'))\" " + Path)
				{ UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
			Assert.True(P.WaitForExit(20000), "olefile did not end");
			string Listed = P.StandardOutput.ReadToEnd() + P.StandardError.ReadToEnd();
			Assert.Contains("'WordDocument', '_signatures']", Listed);
			Assert.Contains("'ObjectPool/\\x01Ole'", Listed);

			var V = Load(Signed);
			Assert.Equal("Signer", V.Certificate.SubjectName.CommonName);
			Assert.Throws<SBUtils.EElLicenseError>(() => V.Validate());
			Assert.Equal(TSBOfficeBinarySignatureValidationStatus.Valid, V.ValidateLicensed());

			Assert.Equal(TSBOfficeBinarySignatureValidationStatus.InvalidSignature, Load(Patch(Signed, "WordDocument", 0, (byte)'J')).ValidateLicensed());
		}

		// The Workbook stream is hashed record by record without each sheet's stream offset
		// (BoundSheet8.lbPlyPos), which a save may move; any other byte still counts
		[Fact]
		public void WorkbookSheetOffsetIsLeftOutOfTheDigest()
		{
			XmlSec.XadesTests.CertKey(out var Cert, out _);
			byte[] Workbook = { 0x09, 0x08, 2, 0, 0, 6, /* BoundSheet8 */ 0x85, 0, 8, 0, 0x40, 0, 0, 0, 0, 0, 1, (byte)'S', /* EOF */ 0x0A, 0, 0, 0 };
			byte[] Signed = SignDocument(MakeDocument("Workbook", Workbook), Cert);
			Assert.Equal(TSBOfficeBinarySignatureValidationStatus.Valid, Load(Patch(Signed, "Workbook", 10, 0x80)).ValidateLicensed());
			Assert.Equal(TSBOfficeBinarySignatureValidationStatus.InvalidSignature, Load(Patch(Signed, "Workbook", 17, (byte)'T')).ValidateLicensed());
		}
	}
}
