using System;
using System.IO;
using System.Linq;
using System.Text;
using SBDataStorage;
using SBFileDataStorage;
using Security.Tests.X509;
using Xunit;

namespace Security.Tests.Storage
{
	public class DataStorageTests
	{
		static readonly byte[] Text = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("stored object line\n", 500)));

		static string TempDir()
		{
			string Dir = Path.Combine(Path.GetTempPath(), "storage-ds-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Dir);
			return Dir;
		}

		static byte[] Read(TElFileDataStorage S, string Name, byte[] ETag = null)
		{
			MemoryStream M = new MemoryStream();
			S.ReadObject(Name, M, ETag ?? new byte[0]);
			return M.ToArray();
		}

		// A folder store keeps objects in files, with ETags guarding writes and reads
		[Fact]
		public void File_store_writes_reads_lists_copies_and_deletes_under_ETag_preconditions()
		{
			string Dir = TempDir();
			try
			{
				TElFileDataStorage S = new TElFileDataStorage { Directory = Dir };
				byte[] ETag = null;
				S.WriteObject("docs/a", new MemoryStream(Text), new byte[0], null, ref ETag);
				Assert.True(File.Exists(Path.Combine(Dir, "docs", "a.d")));
				Assert.Equal(Text, Read(S, "docs/a", ETag));
				TElFileDataStorageObject Obj = S.AcquireObject("docs/a");
				Assert.Equal(Text.Length, Obj.Size);
				Assert.Equal(ETag, Obj.ETag);
				Assert.False(Obj.Secured);

				Assert.Equal("Object already exists", Assert.Throws<EElFileDataStorageError>(() => S.WriteObject("docs/a", new MemoryStream(Text), null)).Message);
				S.Overwrite = true;
				Assert.Throws<EElPreconditionFailedFileDataStorageError>(() => S.WriteObject("docs/a", new MemoryStream(Text), new byte[16], null));
				Assert.Throws<EElPreconditionFailedFileDataStorageError>(() => Read(S, "docs/a", new byte[16]));
				Assert.Equal("Invalid object name", Assert.Throws<EElFileDataStorageError>(() => S.WriteObject("../escape", new MemoryStream(Text), null)).Message);

				S.WriteObject("b", "short", null);
				S.CopyObject("b", "c", null);
				Assert.Equal("short", Encoding.ASCII.GetString(Read(S, "c")));
				long Written = 0;
				S.WriteBlock("b", new MemoryStream(Encoding.ASCII.GetBytes("HO")), null, 1, ref Written);
				Assert.Equal((2, "sHOrt"), (Written, Encoding.ASCII.GetString(Read(S, "b"))));
				TElDataStorageObjectList List = new TElDataStorageObjectList();
				S.DSList(null, List);
				Assert.Equal(new[] { "b", "c" }, Enumerable.Range(0, List.Count).Select(i => List[i].Name).OrderBy(n => n));
				S.DeleteObject("c");
				Assert.False(S.ObjectExists("c"));
			}
			finally
			{
				Directory.Delete(Dir, true);
			}
		}
		// An object written through the default security handler is protected on write
		// (security info, per-block digests) and checked on read; the identity data cipher and
		// plain key protection stand in for the certificate and key ciphers, which sit behind licence checks
		[Theory]
		[InlineData(TSBDSDigestLocation.dlEmbedded)]
		[InlineData(TSBDSDigestLocation.dlAppended)]
		[InlineData(TSBDSDigestLocation.dlLocal)]
		public void Security_handler_protects_on_write_and_verifies_on_read(TSBDSDigestLocation Location)
		{
			string Dir = TempDir();
			try
			{
				TElDefaultDataStorageSecurityHandler H = new TElDefaultDataStorageSecurityHandler();
				H.DataEncryptionAlgorithm = 0x700A;
				H.AuthInfoType = TSBDSDataAuthInfoType.aitExtended;
				H.AuthDigestLocation = Location;
				TElFileDataStorage S = new TElFileDataStorage { Directory = Dir, Overwrite = true };
				S.WriteObject("p", new MemoryStream(Text), H);
				// written again through the same handler: the security info keeps only this write's digests
				S.WriteObject("p", new MemoryStream(Text), H);
				Assert.True(S.AcquireObject("p").Secured);

				// the security info is read as Load reads it after TElPKCS7Message.LoadFromBuffer's licence check
				TElFileDataStorage R = new TElFileDataStorage { Directory = Dir };
				byte[] Meta = null;
				Assert.True(R.DSGetSecMetadata(null, new TElFileDataStorageParams("p"), ref Meta));
				Assert.Throws<SBUtils.EElLicenseError>(() => Read(R, "p"));
				SBPKCS7.TElPKCS7Message Msg = new SBPKCS7.TElPKCS7Message();
				Assert.Equal(0, X509.Messages.Behind.LoadPKCS7(Msg, Meta));
				R.OnSecurityHandlerNeeded += (object Sender, TElCustomDataStorageObject Obj, object Data, ref TElCustomDataStorageSecurityHandler Handler) =>
				{
					Handler = new TElDefaultDataStorageSecurityHandler();
					Handler.ProcessSecContent(Msg.CustomContentType, Msg.Data);
				};
				Assert.Equal(Text, Read(R, "p"));

				byte[] Stored = File.ReadAllBytes(Path.Combine(Dir, "p.d"));
				Stored[5] ^= 1;
				File.WriteAllBytes(Path.Combine(Dir, "p.d"), Stored);
				Assert.Equal("Data authentication failed", Assert.Throws<EElDataStorageSecurityHandlerError>(() => Read(R, "p")).Message);
			}
			finally
			{
				Directory.Delete(Dir, true);
			}
		}
	}
}
