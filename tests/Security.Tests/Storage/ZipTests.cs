using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using MelnoDex;
using SBZipEntities;
using SBZipUtils;
using Security.Tests.X509;
using Xunit;

namespace Security.Tests.Storage
{
	public class ZipTests
	{
		static readonly byte[] Text = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("zipped line of text\n", 4000)));

		static string Run(string File, string Args, string Dir)
		{
			ProcessStartInfo PSI = new ProcessStartInfo(File, Args) { WorkingDirectory = Dir, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
			using (Process P = Process.Start(PSI))
			{
				string Out = P.StandardOutput.ReadToEnd();
				string Err = P.StandardError.ReadToEnd();
				P.WaitForExit();
				Assert.True(P.ExitCode == 0, File + " " + Args + ": " + Out + Err);
				return Out;
			}
		}

		static string TempDir()
		{
			string Dir = Path.Combine(Path.GetTempPath(), "storage-zip-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Dir);
			return Dir;
		}

		[Theory]
		[InlineData(8u)]
		[InlineData(0u)]
		[InlineData(12u)]
		[InlineData(14u)]
		public void Writer_output_is_read_by_7zip_and_by_the_reader(uint Method)
		{
			TElZipWriter W = ZipHelpers.NewZip();
			W.CompressionAlgorithm = Method;
			W.Add(Text, 0, Text.Length, "docs/a.txt");
			W.MakeDir("empty");
			byte[] Zip = ZipHelpers.WriteZip(W);
			string Dir = TempDir();
			try
			{
				File.WriteAllBytes(Path.Combine(Dir, "t.zip"), Zip);
				Run("7zz", "t t.zip", Dir);
				Run("7zz", "x t.zip -oout", Dir);
				Assert.Equal(Text, File.ReadAllBytes(Path.Combine(Dir, "out", "docs", "a.txt")));
				TElZipReader R = ZipHelpers.OpenZip(Zip);
				Assert.Equal(Method, R.Directory.EntryWithPath("docs/a.txt").CompressionMethod);
				Assert.Equal(Text, ZipHelpers.Extract(R, "docs/a.txt"));
				Assert.True(R.Directory.EntryWithName("empty").IsDirectory);
			}
			finally
			{
				Directory.Delete(Dir, true);
			}
		}
		[Fact]
		public void Reader_extracts_what_Info_ZIP_packed_with_a_password()
		{
			string Dir = TempDir();
			try
			{
				Directory.CreateDirectory(Path.Combine(Dir, "in", "sub"));
				File.WriteAllBytes(Path.Combine(Dir, "in", "sub", "a.txt"), Text);
				File.WriteAllText(Path.Combine(Dir, "in", "b.txt"), "short");
				Run("zip", "-r -P secret ../t.zip .", Path.Combine(Dir, "in"));
				TElZipReader R = ZipHelpers.OpenZip(File.ReadAllBytes(Path.Combine(Dir, "t.zip")));
				R.Password = "secret";
				Assert.True(R.Directory.EntryWithPath("sub/a.txt").Encrypted);
				Directory.CreateDirectory(Path.Combine(Dir, "out"));
				ZipHelpers.ExtractAll(R, Path.Combine(Dir, "out"));
				Assert.Equal(Text, File.ReadAllBytes(Path.Combine(Dir, "out", "sub", "a.txt")));
				Assert.Equal("short", File.ReadAllText(Path.Combine(Dir, "out", "b.txt")));

				R = ZipHelpers.OpenZip(File.ReadAllBytes(Path.Combine(Dir, "t.zip")));
				R.Password = "wrong";
				EElZipError E = Assert.ThrowsAny<EElZipError>(() => ZipHelpers.Extract(R, "b.txt"));
				Assert.Equal("Invalid password", E.Message);
			}
			finally
			{
				Directory.Delete(Dir, true);
			}
		}

		[Theory]
		[InlineData("old", 0u)]
		[InlineData("aes", 256u)]
		[InlineData("strong", 0x6610u)]
		public void Encrypted_writer_output_opens_in_7zip_and_in_the_reader(string Kind, uint Param)
		{
			TElZipWriter W = ZipHelpers.NewZip();
			W.Encrypt = true;
			W.Password = "pa55";
			if (Kind == "aes")
			{
				W.WinZipEncryption = true;
				W.WinZipAesKeySize = Param;
			}
			if (Kind == "strong")
			{
				W.StrongEncryption = true;
				W.StrongEncryptionInfo.EncryptionAlgorithm = Param;
				W.StrongEncryptionInfo.KeyLength = 256;
			}
			W.Add(Text, 0, Text.Length, "a.txt");
			byte[] Zip = ZipHelpers.WriteZip(W);
			string Dir = TempDir();
			try
			{
				File.WriteAllBytes(Path.Combine(Dir, "t.zip"), Zip);
				Run("7zz", "x -ppa55 t.zip -oout", Dir);
				Assert.Equal(Text, File.ReadAllBytes(Path.Combine(Dir, "out", "a.txt")));
				TElZipReader R = ZipHelpers.OpenZip(Zip);
				R.Password = "pa55";
				Assert.Equal(Text, ZipHelpers.Extract(R, "a.txt"));
				R = ZipHelpers.OpenZip(Zip);
				R.Password = "other";
				Assert.Equal("Invalid password", Assert.ThrowsAny<EElZipError>(() => ZipHelpers.Extract(R, "a.txt")).Message);
			}
			finally
			{
				Directory.Delete(Dir, true);
			}
		}

		[Fact]
		public void Reader_decrypts_AES_entries_7zip_wrote()
		{
			string Dir = TempDir();
			try
			{
				File.WriteAllBytes(Path.Combine(Dir, "a.txt"), Text);
				Run("7zz", "a -tzip -mem=AES192 -pk3y t.zip a.txt", Dir);
				TElZipReader R = ZipHelpers.OpenZip(File.ReadAllBytes(Path.Combine(Dir, "t.zip")));
				R.OnPasswordNeeded += (object Sender, object Param, ref string Passphrase, ref bool Cancel) => { Passphrase = "k3y"; };
				TElZipArchiveDirectoryEntry Entry = R.Directory.EntryWithPath("a.txt");
				Assert.True(Entry.WinZipEncryption);
				Assert.Equal(192u, Entry.WinZipAesKeySize);
				Assert.Equal(Text, ZipHelpers.Extract(R, "a.txt"));
			}
			finally
			{
				Directory.Delete(Dir, true);
			}
		}
		[Fact]
		public void Writer_packs_a_folder_from_disk_and_adds_to_an_archive_it_reopens()
		{
			string Dir = TempDir();
			try
			{
				Directory.CreateDirectory(Path.Combine(Dir, "in", "sub"));
				File.WriteAllBytes(Path.Combine(Dir, "in", "sub", "a.txt"), Text);
				File.WriteAllText(Path.Combine(Dir, "in", "b.log"), "log");
				TElZipWriter W = ZipHelpers.NewZip();
				W.Add(Path.Combine(Dir, "in"));
				byte[] Zip = ZipHelpers.WriteZip(W);
				File.WriteAllBytes(Path.Combine(Dir, "t.zip"), Zip);
				string Listing = Run("unzip", "-l t.zip", Dir);
				Assert.Contains("in/sub/a.txt", Listing);
				Assert.Contains("in/b.log", Listing);

				TElZipWriter U = new TElZipWriter();
				ZipHelpers.OpenZip(Zip, U);
				U.Add(Encoding.ASCII.GetBytes("new"), 0, 3, "c.txt");
				U.Remove("in/b.log");
				byte[] Updated = ZipHelpers.WriteZip(U);
				TElZipReader R = ZipHelpers.OpenZip(Updated);
				Assert.Equal(Text, ZipHelpers.Extract(R, "in/sub/a.txt"));
				Assert.Equal("new", Encoding.ASCII.GetString(ZipHelpers.Extract(R, "c.txt")));
				Assert.Null(R.Directory.EntryWithPath("in/b.log"));

				TElZipWriter M = ZipHelpers.NewZip();
				M.Add(Path.Combine(Dir, "in", "*.log"));
				Assert.NotNull(M.Add(Path.Combine(Dir, "in", "sub", "a.txt")));
			}
			finally
			{
				Directory.Delete(Dir, true);
			}
		}

		[Fact]
		public void Compressed_and_encrypted_central_directory_hides_the_names_until_the_password_opens_it()
		{
			TElZipWriter W = ZipHelpers.NewZip();
			W.Encrypt = true;
			W.StrongEncryption = true;
			W.StrongEncryptionInfo.EncryptionAlgorithm = 0x660E;
			W.StrongEncryptionInfo.KeyLength = 128;
			W.DirectoryCompressed = true;
			W.DirectoryEncrypted = true;
			W.Password = "cd-pass";
			W.Add(Text, 0, Text.Length, "secret-name.txt");
			byte[] Zip = ZipHelpers.WriteZip(W);
			Assert.Equal(-1, Encoding.ASCII.GetString(Zip).IndexOf("secret-name", StringComparison.Ordinal));

			TElZipReader R = new TElZipReader();
			R.Password = "cd-pass";
			ZipHelpers.OpenZip(Zip, R);
			Assert.True(R.DirectoryEncrypted);
			Assert.Equal(Text, ZipHelpers.Extract(R, "secret-name.txt"));

			R = new TElZipReader();
			R.Password = "wrong";
			Assert.Equal("Invalid password", Assert.ThrowsAny<EElZipError>(() => ZipHelpers.OpenZip(Zip, R)).Message);

			// An encrypted directory stored without compression opens through the decryptor alone.
			W = ZipHelpers.NewZip();
			W.CompressionAlgorithm = 0;
			W.Encrypt = true;
			W.StrongEncryption = true;
			W.StrongEncryptionInfo.EncryptionAlgorithm = 0x660E;
			W.StrongEncryptionInfo.KeyLength = 128;
			W.DirectoryEncrypted = true;
			W.Password = "cd-pass";
			W.Add(Text, 0, Text.Length, "secret-name.txt");
			Zip = ZipHelpers.WriteZip(W);
			R = new TElZipReader();
			R.Password = "cd-pass";
			ZipHelpers.OpenZip(Zip, R);
			Assert.True(R.DirectoryEncrypted);
			Assert.False(R.DirectoryCompressed);
			Assert.Equal(Text, ZipHelpers.Extract(R, "secret-name.txt"));
			Assert.Equal("", new TElZipArchiveDirectoryEntry().FileName);
		}
		static byte[] Reversed(byte[] B)
		{
			return Enumerable.Reverse(B).ToArray();
		}

		/// <summary>A self-signed RSA certificate with its key, made by openssl in Dir.</summary>
		static SBX509.TElX509Certificate MakeCertificate(string Dir, bool WithKey)
		{
			Behind.OpenSsl(Dir, "genrsa -traditional -out k.pem 2048");
			Behind.OpenSsl(Dir, "rsa -in k.pem -traditional -outform DER -out k.der");
			Behind.OpenSsl(Dir, "req -x509 -key k.pem -subj /CN=zip-signer -days 2 -outform DER -out c.der");
			SBX509.TElX509Certificate C = Behind.LoadCert(File.ReadAllBytes(Path.Combine(Dir, "c.der")));
			if (WithKey)
				Behind.ImportKey(C, File.ReadAllBytes(Path.Combine(Dir, "k.der")));
			return C;
		}

		/// <summary>What TElMemoryCertStorage.Add keeps after its licence-checked copy of the certificate.</summary>
		static void AddCertificate(SBCustomCertStorage.TElCustomCertStorage Storage, SBX509.TElX509Certificate C)
		{
			((System.Collections.ArrayList)typeof(SBCustomCertStorage.TElMemoryCertStorage).GetField("FCertificateList", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Storage)).Add(C);
		}

		static TElZipEntitySignatureExtension SignatureOf(SBX509.TElX509Certificate C, TElZipEntityExtensionsList Extensions, uint Type)
		{
			TElZipEntitySignatureExtension Ext = (TElZipEntitySignatureExtension)Extensions.AddExtension(Type);
			Ext.HashAlgorithm = 0x800C;
			Ext.Issuer = Behind.Sized((b, n) => { C.IssuerRDN.SaveToBuffer(ref b, ref n); return n; });
			Ext.SerialNumber = C.SerialNumber;
			return Ext;
		}

		[Fact]
		public void Reader_validates_the_signatures_of_an_entry_and_of_the_central_directory()
		{
			string Dir = TempDir();
			try
			{
				SBX509.TElX509Certificate C = MakeCertificate(Dir, false);
				File.WriteAllBytes(Path.Combine(Dir, "content"), Text);
				Behind.OpenSsl(Dir, "dgst -sha256 -sign k.pem -out file.sig content");
				TElZipWriter W = ZipHelpers.NewZip();
				TElZipArchiveDirectoryEntry Entry = W.Add(Text, 0, Text.Length, "signed.txt");
				SignatureOf(C, Entry.FCentralFileHeader.Extensions, 0x0015).Signature = Reversed(File.ReadAllBytes(Path.Combine(Dir, "file.sig")));
				SignatureOf(C, Entry.FCentralFileHeader.Extensions, 0x0016);
				byte[] Zip = ZipHelpers.WriteZip(W);

				// the digital signature record goes after the central headers, inside the directory
				int End = Zip.Length - 22;
				int DirOffset = BitConverter.ToInt32(Zip, End + 16), DirSize = BitConverter.ToInt32(Zip, End + 12);
				File.WriteAllBytes(Path.Combine(Dir, "cd"), Zip.Skip(DirOffset).Take(DirSize).ToArray());
				Behind.OpenSsl(Dir, "dgst -sha256 -sign k.pem -out cd.sig cd");
				byte[] Sig = Reversed(File.ReadAllBytes(Path.Combine(Dir, "cd.sig")));
				byte[] Record = new byte[] { 0x50, 0x4B, 0x05, 0x05, (byte)Sig.Length, (byte)(Sig.Length >> 8) }.Concat(Sig).ToArray();
				byte[] EndRecord = Zip.Skip(End).ToArray();
				BitConverter.GetBytes(DirSize + Record.Length).CopyTo(EndRecord, 12);
				Zip = Zip.Take(End).Concat(Record).Concat(EndRecord).ToArray();

				TElZipReader R = ZipHelpers.OpenZip(Zip);
				AddCertificate(R.SigningCertificates, C);
				Entry = R.Directory.EntryWithPath("signed.txt");
				Assert.True(Entry.Signed);
				Assert.True(R.ValidateSignature(Entry, 0));
				Assert.True(R.ValidateDirectorySignature());

				Zip[End + Record.Length - 1] ^= 1;
				R = ZipHelpers.OpenZip(Zip);
				AddCertificate(R.SigningCertificates, C);
				Assert.False(R.ValidateDirectorySignature());
				Assert.Equal("Invalid index", Assert.Throws<EElZipError>(() => R.ValidateSignature(R.Directory.EntryWithPath("signed.txt"), 1)).Message);
				Assert.Equal("Signer certificate not found", Assert.Throws<EElZipError>(() => { TElZipReader Other = ZipHelpers.OpenZip(Zip); Other.ValidateSignature(Other.Directory.EntryWithPath("signed.txt"), 0); }).Message);
			}
			finally
			{
				Directory.Delete(Dir, true);
			}
		}

		[Fact]
		public void Reader_decrypts_a_strongly_encrypted_entry_with_the_recipient_certificate()
		{
			string Dir = TempDir();
			try
			{
				SBX509.TElX509Certificate C = MakeCertificate(Dir, false);
				TElZipWriter W = ZipHelpers.NewZip();
				W.Encrypt = true;
				W.StrongEncryption = true;
				W.StrongEncryptionInfo.EncryptionAlgorithm = 0x6610;
				W.StrongEncryptionInfo.KeyLength = 256;
				W.Password = "only-for-the-writer";
				W.Add(Text, 0, Text.Length, "for-recipient.txt");
				byte[] Zip = ZipHelpers.WriteZip(W);

				// the recipient list: the master key wrapped (RSA-OAEP) for the certificate, after RCount
				byte[] MasterKey = SBZipUtils.__Global.ZipStrongDeriveKey(SBUtils.__Global.BytesOfString("only-for-the-writer"), 32);
				byte[] Wrapped;
				using (var Rsa = (System.Security.Cryptography.RSACryptoServiceProvider)new System.Security.Cryptography.X509Certificates.X509Certificate2(File.ReadAllBytes(Path.Combine(Dir, "c.der"))).PublicKey.Key)
					Wrapped = Reversed(Rsa.Encrypt(MasterKey, true));
				byte[] Hash = C.GetZIPCertIdentifier();
				byte[] List = new byte[] { 0x04, 0x80, 20, 0, (byte)(20 + Wrapped.Length), (byte)((20 + Wrapped.Length) >> 8) }.Concat(Hash).Concat(Wrapped).ToArray();
				int Data = 30 + BitConverter.ToUInt16(Zip, 26) + BitConverter.ToUInt16(Zip, 28);
				int RCount = Data + 32 + BitConverter.ToUInt16(Zip, Data + 30);
				Zip[RCount] = 1;
				Zip[Data + 28] = 2;
				BitConverter.GetBytes(BitConverter.ToInt32(Zip, Data + 18) + List.Length).CopyTo(Zip, Data + 18);
				Zip = Zip.Take(RCount + 4).Concat(List).Concat(Zip.Skip(RCount + 4)).ToArray();
				int End = Zip.Length - 22, DirOffset = BitConverter.ToInt32(Zip, End + 16) + List.Length;
				BitConverter.GetBytes(DirOffset).CopyTo(Zip, End + 16);
				foreach (int Size in new[] { 18, DirOffset + 20 })
					BitConverter.GetBytes(BitConverter.ToInt32(Zip, Size) + List.Length).CopyTo(Zip, Size);

				TElZipReader R = ZipHelpers.OpenZip(Zip);
				AddCertificate(R.EncryptingCertificates, C);
				Assert.Equal("No certificate with a private key to decrypt the data", Assert.Throws<EElZipError>(() => ZipHelpers.Extract(R, "for-recipient.txt")).Message);
				R.OnPrivateKeyNeeded += (object Sender, object Param, SBX509.TElX509Certificate Certificate) => Behind.ImportKey(Certificate, File.ReadAllBytes(Path.Combine(Dir, "k.der")));
				Assert.Equal(Text, ZipHelpers.Extract(R, "for-recipient.txt"));
			}
			finally
			{
				Directory.Delete(Dir, true);
			}
		}
		[Fact]
		public void Public_entries_refuse_without_a_licence_key()
		{
			TElZipWriter W = ZipHelpers.NewZip();
			W.Add(Text, 0, 10, "a.txt");
			byte[] Zip = ZipHelpers.WriteZip(W);
			Assert.Throws<SBUtils.EElLicenseError>(() => new TElZipReader().Open(new MemoryStream(Zip)));
			Assert.Throws<SBUtils.EElLicenseError>(() => new TElZipWriter().CreateArchive());
			Assert.Throws<SBUtils.EElLicenseError>(() => ZipHelpers.OpenZip(Zip).ExtractContents(ZipHelpers.OpenZip(Zip).Directory.EntryWithPath("a.txt")));
		}

		[Fact]
		public void Damaged_archives_and_unsafe_names_are_refused()
		{
			TElZipWriter W = ZipHelpers.NewZip();
			W.CompressionAlgorithm = 0;
			W.Add(Text, 0, 100, "a.txt");
			byte[] Zip = ZipHelpers.WriteZip(W);
			Zip[30 + 5 + 50] ^= 0xFF;
			TElZipReader R = ZipHelpers.OpenZip(Zip);
			Assert.Equal("CRC mismatch", Assert.Throws<EElZipFatalError>(() => ZipHelpers.Extract(R, "a.txt")).Message);
			R.OnUserActionNeeded += (object Sender, int ForEvent, string Description, TElZipArchiveDirectoryEntry Param, ref int UserAction) => { UserAction = 4097; };
			Assert.Equal(100, ZipHelpers.Extract(R, "a.txt").Length);

			byte[] Cut = Zip.Take(Zip.Length - 22).ToArray();
			Assert.Equal(100ul, ZipHelpers.OpenZip(Cut).Directory.EntryWithPath("a.txt").FileSize);
			Assert.Equal("End of central directory not found", Assert.Throws<EElZipFatalError>(() => ZipHelpers.OpenZip(Cut, new TElZipReader { IgnoreArchiveErrors = false })).Message);

			W = ZipHelpers.NewZip();
			W.Add(Text, 0, 10, "x").FFileName = "../evil.txt";
			R = ZipHelpers.OpenZip(ZipHelpers.WriteZip(W));
			string Dir = TempDir();
			try
			{
				Assert.Equal("Invalid file name", Assert.Throws<EElZipFatalError>(() => ZipHelpers.ExtractAll(R, Dir)).Message);
				Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(Dir), "evil.txt")));
			}
			finally
			{
				Directory.Delete(Dir, true);
			}
		}
	}
}