using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using SBArcBZip2;
using SBArcGZip;
using SBArcTar;
using SBTarUtils;
using SBUtils;
using Xunit;

namespace Security.Tests.Storage
{
	public class ArchiveTests
	{
		static readonly byte[] Text = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("archive line\n", 300)));

		static string Run(string File, string Args, string Dir)
		{
			ProcessStartInfo PSI = new ProcessStartInfo(File, Args) { WorkingDirectory = Dir, RedirectStandardOutput = true, UseShellExecute = false };
			using (Process P = Process.Start(PSI))
			{
				string Out = P.StandardOutput.ReadToEnd();
				P.WaitForExit();
				Assert.Equal(0, P.ExitCode);
				return Out;
			}
		}

		[Fact]
		public void Tar_written_by_the_writer_is_read_by_GNU_tar_and_by_the_reader()
		{
			TElTarWriter W = ArchiveHelpers.NewTar();
			W.Add(Text, 0, Text.Length, "docs/a.txt", 420);
			W.MakeDir("empty");
			TElTarArchiveDirectoryEntry Private = W.MakeDir("private");
			Private.Attributes.Mode = 448;
			Private.Attributes.ModifyTime = new DateTime(2020, 5, 1, 12, 0, 0);
			W.MakeDir("private/sub");
			byte[] Tar = ArchiveHelpers.WriteTar(W);
			Assert.Equal(0, Tar.Length % 512);

			string Dir = Path.Combine(Path.GetTempPath(), "storage-tar-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Dir);
			try
			{
				File.WriteAllBytes(Path.Combine(Dir, "t.tar"), Tar);
				Assert.Equal(Encoding.ASCII.GetString(Text), Run("tar", "xOf t.tar docs/a.txt", Dir));
				string Listed = Run("tar", "tvf t.tar empty", Dir);
				Assert.StartsWith("drwxr-xr-x", Listed);
				Assert.DoesNotContain("1970-01-01", Listed);
				Assert.Matches(@"^drwx------ .* 2020-05-01 .* private/\ndrwxr-xr-x .* private/sub/\n$", Run("tar", "tvf t.tar private", Dir));

				TElTarReader R = ArchiveHelpers.OpenTar(Tar);
				TElTarArchiveDirectoryEntry Entry = R.Directory.EntryWithPath("docs/a.txt");
				Assert.NotNull(Entry);
				Assert.Equal((ulong)Text.Length, Entry.FileSize);
				Assert.Equal(420u, Entry.Attributes.Mode);
				Assert.Equal(Text, ArchiveHelpers.ExtractTar(R, Entry));
				Assert.True(R.Directory.EntryWithName("empty").IsDirectory);
			}
			finally
			{
				Directory.Delete(Dir, true);
			}
		}

		[Fact]
		public void Tar_made_by_GNU_tar_lists_nested_entries()
		{
			string Dir = Path.Combine(Path.GetTempPath(), "storage-tar-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(Dir, "d", "sub"));
			try
			{
				File.WriteAllBytes(Path.Combine(Dir, "d", "sub", "f.bin"), Text);
				Run("tar", "--format=ustar -cf t.tar d", Dir);
				TElTarReader R = ArchiveHelpers.OpenTar(File.ReadAllBytes(Path.Combine(Dir, "t.tar")));
				TElTarArchiveDirectoryEntry Entry = R.Directory.EntryWithPath("d/sub/f.bin");
				Assert.NotNull(Entry);
				Assert.True(Entry.Attributes.HasUStar);
				Assert.Equal(Text, ArchiveHelpers.ExtractTar(R, Entry));
				Assert.True(R.Directory.EntryWithName("d").IsDirectory);
			}
			finally
			{
				Directory.Delete(Dir, true);
			}
		}

		[Fact]
		public void Tar_header_with_a_wrong_checksum_is_refused()
		{
			TElTarWriter W = ArchiveHelpers.NewTar();
			W.Add(Text, 0, 10, "a.txt", 420);
			byte[] Tar = ArchiveHelpers.WriteTar(W);
			Tar[0] ^= 0x20;
			Assert.Throws<EElTarFatalError>(() => ArchiveHelpers.OpenTar(Tar, false));
			Assert.Equal("A.txt", ArchiveHelpers.OpenTar(Tar, true).Directory[0].FileName);
			Assert.Equal("", new TElTarArchiveDirectoryEntry().FileName);
		}

		[Fact]
		public void GZip_member_round_trips_through_the_system_gzip_format()
		{
			byte[] Gz = ArchiveHelpers.WriteGZip(Text, "dir/notes.txt");
			using (GZipStream Z = new GZipStream(new MemoryStream(Gz), CompressionMode.Decompress))
			{
				MemoryStream Plain = new MemoryStream();
				Z.CopyTo(Plain);
				Assert.Equal(Text, Plain.ToArray());
			}
			using (GZipStream Z = new GZipStream(new MemoryStream(ArchiveHelpers.WriteGZip(Text, "a.txt", true)), CompressionMode.Decompress))
				Z.CopyTo(new MemoryStream());

			MemoryStream Sys = new MemoryStream();
			using (GZipStream Z = new GZipStream(Sys, CompressionMode.Compress, true))
				Z.Write(Text, 0, Text.Length);
			TElGZipReader R = ArchiveHelpers.OpenGZip(Sys.ToArray());
			MemoryStream Out = new MemoryStream();
			R.FExtractionStream = Out;
			R.InternalExtract();
			Assert.Equal(Text, Out.ToArray());

			TElGZipReader Named = ArchiveHelpers.OpenGZip(Gz);
			Assert.Equal("notes.txt", Named.Attributes.FileName);
			Assert.Equal(Text.Length, Named.Attributes.FileSize);
		}

		[Fact]
		public void GZip_with_a_damaged_trailer_fails_the_CRC_check()
		{
			byte[] Gz = ArchiveHelpers.WriteGZip(Text, "a.txt");
			Gz[Gz.Length - 8] ^= 0xFF;
			TElGZipReader R = ArchiveHelpers.OpenGZip(Gz);
			R.FExtractionStream = new MemoryStream();
			Assert.Throws<EElGZipFatalError>(() => R.InternalExtract());
			// Retrying after the CRC mismatch, then ignoring it, leaves the output written once.
			TElGZipReader Retried = ArchiveHelpers.OpenGZip(Gz);
			MemoryStream Once = new MemoryStream();
			Retried.OnExtractionStreamNeeded += (object Sender, ref Stream S) => { S = Once; };
			int Asked = 0;
			Retried.OnUserActionNeeded += (object Sender, int ForEvent, string Description, ref int UserAction) => { UserAction = Asked++ == 0 ? 4099 : 4097; };
			Retried.InternalExtract();
			Assert.Equal(2, Asked);
			Assert.Equal(Text, Once.ToArray());
			TElGZipReader Check = ArchiveHelpers.OpenGZip(Gz);
			Check.FCheckingArchive = true;
			Check.FDiscardOutput = true;
			Check.InternalExtract();
			Assert.True(Check.FArchiveCheckFailed);
		}

		/// <summary>A memory stream whose first write keeps half of the data and then fails.</summary>
		class FailingOnceStream : MemoryStream
		{
			public bool Failed;

			public override void Write(byte[] Buffer, int Offset, int Count)
			{
				if (Failed)
				{
					base.Write(Buffer, Offset, Count);
					return;
				}
				Failed = true;
				base.Write(Buffer, Offset, Count / 2);
				throw new IOException("Disk full");
			}
		}

		[Fact]
		public void BZip2_stream_round_trips()
		{
			byte[] Bz = ArchiveHelpers.WriteBZip2(Text);
			Assert.Equal("BZh", Encoding.ASCII.GetString(Bz, 0, 3));
			TElBZip2Reader R = new TElBZip2Reader();
			R.FWorkStream = new MemoryStream(Bz);
			R.FCompressedSize = Bz.Length;
			R.FOpened = true;
			MemoryStream Out = new MemoryStream();
			R.FExtractionStream = Out;
			R.InternalExtract();
			Assert.Equal(Text, Out.ToArray());

			// A write that fails midway, then a retry, rewrites the caller's stream from where it
			// began.
			FailingOnceStream Failing = new FailingOnceStream();
			Failing.WriteByte(42);
			R.FExtractionStream = Failing;
			R.OnUserActionNeeded += (object Sender, int ForEvent, string Description, ref int UserAction) => { UserAction = 4099; };
			R.InternalExtract();
			Assert.True(Failing.Failed);
			Assert.Equal(new byte[] { 42 }.Concat(Text).ToArray(), Failing.ToArray());
		}

		[Fact]
		public void Opening_an_archive_without_a_licence_key_is_refused()
		{
			Assert.Throws<EElLicenseError>(() => new TElTarReader().Open(new MemoryStream(new byte[1024])));
			TElTarWriter W = ArchiveHelpers.NewTar();
			Assert.Throws<EElLicenseError>(() => W.BeginCompression(new MemoryStream()));
			Assert.Throws<EElLicenseError>(() => W.BeginCompression(new MemoryStream()));
		}
	}
}
