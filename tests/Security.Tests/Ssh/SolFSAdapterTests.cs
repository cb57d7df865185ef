using System;
using System.IO;
using System.Text;
using CBFS_Storage;
using SBCustomFSAdapter;
using SBSolFSAdapter;
using Xunit;

namespace Security.Tests.Ssh
{
	/// <summary>
	/// The container-file adapter that the FTPS, SFTP and WebDAV servers serve files through, over
	/// the folder-backed stand-in of the storage library.
	/// </summary>
	public class SolFSAdapterTests : IDisposable
	{
		readonly string Root = Path.Combine(Path.GetTempPath(), "solfs-" + Guid.NewGuid());
		readonly TElSolidFileSystemAdapter A = new TElSolidFileSystemAdapter();

		public SolFSAdapterTests()
		{
			A.Storage = new SolFSStorage(Root);
		}

		public void Dispose() => Directory.Delete(Root, true);

		int Write(string Name, string Text)
		{
			Stream S = null;
			int R = A.GetFileStream(Name, (uint)TSBFileOpenMode.foCreate, TSBFileShareMode.fsmNone, ref S);
			if (R == 0)
			{
				byte[] B = Encoding.ASCII.GetBytes(Text);
				S.Write(B, 0, B.Length);
				S.Close();
			}
			return R;
		}

		[Fact]
		public void FilesFoldersListingsAndTagsGoThroughTheStorage()
		{
			Assert.Equal(0, A.DirectoryMake("/docs/2024"));
			Assert.Equal(0, Write("/docs/2024/a.txt", "alpha"));
			Assert.Equal(0, Write("/docs/b.log", "beta"));
			Assert.True(A.DirectoryExists("/docs/2024"));
			Assert.Equal(0, A.FileMove("/docs/b.log", "/docs/2024/b.log"));
			Assert.Equal(0, A.EnumDirectoryEntries("/docs", "*.txt", true, out TElVFSEntryInformationList L));
			Assert.Equal(1, L.Count);
			var Info = new TElVFSEntryInformation();
			Assert.Equal(0, A.GetEntryInformation("/docs/2024/a.txt", Info));
			Assert.Equal(5, Info.Size);
			Assert.Equal(0, A.WriteFileTag("/docs/2024/a.txt", "owner name", "me"));
			string Tag = null;
			Assert.Equal(0, A.ReadFileTag("/docs/2024/a.txt", "owner name", ref Tag));
			Assert.Equal("me", Tag);
			Assert.Equal(0, A.FileDelete("/docs/2024/b.log"));
			Assert.False(A.FileExists("/docs/2024/b.log"));
		}

		[Fact]
		public void StreamOverStoredFileReadsSeeksAndAppends()
		{
			Write("/f.bin", "0123456789");
			Stream S = null;
			Assert.Equal(0, A.GetFileStream("/f.bin", (uint)(TSBFileOpenMode.foRead | TSBFileOpenMode.foWrite), TSBFileShareMode.fsmNone, ref S));
			Assert.IsType<TElSolFSFileStream>(S);
			S.Seek(4, SeekOrigin.Begin);
			var B = new byte[3];
			Assert.Equal(3, S.Read(B, 0, 3));
			Assert.Equal("456", Encoding.ASCII.GetString(B));
			S.Seek(0, SeekOrigin.End);
			S.Write(B, 0, 3);
			Assert.Equal(13, S.Length);
			S.Close();
		}

		[Fact]
		public void MissingEntriesAndAClosedStorageGiveAdapterErrors()
		{
			Stream S = null;
			Assert.Equal(103426, A.GetFileStream("/none.txt", (uint)TSBFileOpenMode.foRead, TSBFileShareMode.fsmNone, ref S));
			Assert.Equal(103427, A.GetFileStream("/nodir/x.txt", (uint)TSBFileOpenMode.foCreate, TSBFileShareMode.fsmNone, ref S));
			Write("/x.txt", "x");
			Assert.Equal(103443, A.FileMove("/x.txt", "/x.txt"));
			A.Storage.Active = false;
			Assert.False(A.FileExists("/x.txt"));
			Assert.Equal(104536, A.DirectoryMake("/y"));
		}
	}
}
