using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using MelnoDex;
using SBZipUtils;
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
	}
}