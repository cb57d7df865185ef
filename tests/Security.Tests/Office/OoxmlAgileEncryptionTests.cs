using System.Diagnostics;
using System.IO;
using SBCompoundFile;
using SBOfficeBinaryCore;
using SBOfficeCommon;
using SBOfficeSecurity;
using Xunit;

namespace Security.Tests.Office
{
	public class OoxmlAgileEncryptionTests
	{
		/// What TElOfficeOpenXMLDocument.EncryptTo writes after its licence check: the package
		/// encrypted into EncryptedPackage, then the handler's version and EncryptionInfo body.
		static byte[] EncryptTo(TElOfficeOpenXMLAgileEncryptionHandler H, byte[] Package)
		{
			var Ms = new MemoryStream();
			var CF = new TElCompoundFileStorage();
			CF.CreateNew(Ms, 3);
			using (var S = CF.RootEntry.CreateStream("EncryptedPackage").Stream)
				H.EncryptStream(new MemoryStream(Package), S);
			using (var S = CF.RootEntry.CreateStream("EncryptionInfo").Stream)
			{
				var Info = new TElOfficeEncryptionInfo { EncryptionVersionInfo = H.GetEncryptionVersionInfo() };
				Info.SaveToStream(S);
				H.SaveToStream(S);
			}
			CF.Close();
			return Ms.ToArray();
		}

		static byte[] Read(TElCompoundFileStorage CF, string Name)
		{
			for (var E = CF.RootEntry.GetFirstChild(); E != null; E = CF.RootEntry.GetNextEntry(E))
				if (E.Name == Name)
					using (var S = (E as TElCompoundFileStreamEntry).Stream)
					{
						var Ms = new MemoryStream();
						S.CopyTo(Ms);
						return Ms.ToArray();
					}
			return null;
		}

		// OOXML agile encryption: a package is encrypted by password (AES-256, SHA-512,
		// 4096-byte segments, HMAC), msoffcrypto-tool decrypts it and checks its integrity, and a
		// handler loaded from EncryptionInfo decrypts it back; a wrong password is refused
		[Fact]
		public void AgileEncryptionRoundTripAndMsoffcrypto()
		{
			var Zip = new MemoryStream();
			using (var A = new System.IO.Compression.ZipArchive(Zip, System.IO.Compression.ZipArchiveMode.Create, true))
			using (var W = new StreamWriter(A.CreateEntry("word/document.xml", System.IO.Compression.CompressionLevel.NoCompression).Open()))
				W.Write("<w:document>" + new string('x', 9000) + "</w:document>");
			byte[] Plain = Zip.ToArray();
			var H = new TElOfficeOpenXMLAgileEncryptionHandler { Password = "Pässword" };
			byte[] File = EncryptTo(H, Plain);

			string Dir = X509.Behind.TempDir(), In = Path.Combine(Dir, "enc.docx"), Out = Path.Combine(Dir, "dec.bin");
			System.IO.File.WriteAllBytes(In, File);
			var P = Process.Start(new ProcessStartInfo("/usr/bin/python3", "-c \"import msoffcrypto,sys; f=msoffcrypto.OfficeFile(open(sys.argv[1],'rb')); f.load_key(password='P\\u00e4ssword', verify_password=True); f.decrypt(open(sys.argv[2],'wb'), verify_integrity=True)\" " + In + " " + Out)
				{ UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
			Assert.True(P.WaitForExit(30000), "msoffcrypto-tool did not end");
			Assert.True(P.ExitCode == 0, P.StandardError.ReadToEnd());
			Assert.Equal(Plain, System.IO.File.ReadAllBytes(Out));

			var CF = new TElCompoundFileStorage();
			CF.Open(new MemoryStream(File));
			var Info = new MemoryStream(Read(CF, "EncryptionInfo"));
			var Version = new TElOfficeEncryptionInfo();
			Version.LoadFromStream(Info);
			var H2 = new TElOfficeOpenXMLAgileEncryptionHandler();
			Assert.True(H2.IsEncryptionVersionSupported(Version.EncryptionVersionInfo, TSBOfficeDocumentFormat.OpenXML));
			long At = Info.Position;
			H2.LoadFromStream(Info);
			H2.Password = "Pässword";
			var Dec = new MemoryStream();
			H2.DecryptStream(new MemoryStream(Read(CF, "EncryptedPackage")), Dec);
			Assert.Equal(Plain, Dec.ToArray());

			var H3 = new TElOfficeOpenXMLAgileEncryptionHandler();
			Info.Position = At;
			H3.LoadFromStream(Info);
			H3.Password = "wrong";
			Assert.False(H3.IsPasswordValid());
			Assert.Throws<EElOfficeSecurityError>(() => H3.DecryptStream(new MemoryStream(Read(CF, "EncryptedPackage")), new MemoryStream()));
		}
	}
}
