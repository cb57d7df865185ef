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

		// J044.2: a folder store keeps objects in files, with ETags guarding writes and reads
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
	}
}
