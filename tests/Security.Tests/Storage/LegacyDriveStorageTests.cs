using System;
using System.IO;
using System.Text;
using SBDataStorage;
using SBSkyDriveDataStorage;
using Xunit;

namespace Security.Tests.Storage
{
	/// <summary>
	/// The legacy drive unit's objects through its storage (TElSkyDriveDataStorage) against the
	/// stand-in of the v5.0 API (stubs/legacydrive/liveapi.py) on 127.0.0.1, ServiceURL pointing there.
	/// </summary>
	public class LegacyDriveStorageTests : IDisposable
	{
		readonly string Root = Path.Combine(Path.GetTempPath(), "storage-legacydrive-" + Guid.NewGuid().ToString("N"));
		readonly StandIn Server;
		readonly string URL;

		public LegacyDriveStorageTests()
		{
			Directory.CreateDirectory(Path.Combine(Root, "docs"));
			Server = new StandIn("legacydrive/liveapi.py", "{port} \"" + Root + "\" the-token");
			URL = Server.URL;
		}

		public void Dispose()
		{
			Server.Dispose();
			Directory.Delete(Root, true);
		}

		// List the root, create a folder and a file, write, read, comment, rename, describe, delete through the objects
		[Fact]
		public void Objects_list_write_read_comment_and_delete_through_the_service()
		{
			TElSkyDriveDataStorage S = new TElSkyDriveDataStorage { HTTPClient = new SBHTTPSClient.TElHTTPSClient(), ServiceURL = URL, AccessToken = "the-token" };
			TElDataStorageObjectList L = new TElDataStorageObjectList();
			S.List(L);
			TElSkyDriveFolder Docs = Assert.IsType<TElSkyDriveFolder>(L[0]);
			Assert.Equal("docs", Docs.Name);

			TElSkyDriveFolder Sub = Docs.CreateFolder("sub", "");
			TElSkyDriveFile F = Sub.CreateObject("a.txt", false);
			byte[] Data = Encoding.ASCII.GetBytes("kept on the legacy drive");
			F.Write(new MemoryStream(Data));
			Assert.Equal(Data, File.ReadAllBytes(Path.Combine(Root, "docs", "sub", "a.txt")));
			Assert.Equal(Data.Length, F.Size);
			MemoryStream Got = new MemoryStream();
			F.Read(Got);
			Assert.Equal(Data, Got.ToArray());
			Assert.Throws<EElSkyDriveServerError>(() => Sub.CreateObject("a.txt", false));

			F.Comments.Add("looks right");
			F.Comments.Refresh();
			Assert.Equal("looks right", F.Comments[0].Message);
			F.Rename("b.txt");
			Assert.Equal("b.txt", F.Name);
			string ID = F.ID;
			F.Description = "notes";
			Assert.Equal("notes", F.Description);
			Assert.Equal(ID, F.ID);
			F.Delete();
			Assert.Empty(Directory.GetFiles(Path.Combine(Root, "docs", "sub")));
		}
	}
}
