using System;
using System.IO;
using System.Text;
using SBDataStorage;
using SBGoogleDriveDataStorage;
using Xunit;

namespace Security.Tests.Storage
{
	/// <summary>
	/// The drive v2 store (044's TElGoogleDriveDataStorage and its objects) against the stand-in
	/// of its REST API (stubs/gdrive/driveapi.py) on 127.0.0.1, its ServiceURL pointing there.
	/// </summary>
	public class GoogleDriveStorageTests : IDisposable
	{
		readonly StandIn Server;
		readonly string URL;

		public GoogleDriveStorageTests()
		{
			Server = new StandIn("gdrive/driveapi.py", "secret-token");
			URL = Server.URL;
		}

		public void Dispose()
		{
			Server.Dispose();
		}

		TElGoogleDriveDataStorage Store(string Token)
		{
			return new TElGoogleDriveDataStorage { HTTPClient = new SBHTTPSClient.TElHTTPSClient(), ServiceURL = URL, AccessToken = Token };
		}

		static int Count(Action<TElDataStorageObjectList> List)
		{
			TElDataStorageObjectList Objects = new TElDataStorageObjectList();
			List(Objects);
			return Objects.Count;
		}

		// Folders and files through the objects, content up and down, trash, permissions
		[Fact]
		public void Objects_create_write_read_trash_and_share_files()
		{
			TElGoogleDriveDataStorage S = Store("secret-token");
			TElGoogleDriveFolder Root = Assert.IsType<TElGoogleDriveFolder>(S.AcquireObject());
			TElGoogleDriveFolder Docs = Root.CreateFolder("docs", "papers");
			Assert.Equal(Root.ID, Docs.Parent);
			TElGoogleDriveFile F = Assert.IsType<TElGoogleDriveFile>(Docs.CreateObject("a.txt", "", "text/plain", false, false, false, null));
			byte[] Data = Encoding.ASCII.GetBytes("kept in the drive");
			F.Write(new MemoryStream(Data), null);
			Assert.Equal(Data.Length, F.FileSize);

			TElDataStorageObjectList Objects = new TElDataStorageObjectList();
			Docs.List(Objects);
			Assert.Equal(1, Objects.Count);
			TElGoogleDriveFile Listed = Assert.IsType<TElGoogleDriveFile>(Objects[0]);
			Assert.Equal("a.txt", Listed.Name);
			MemoryStream Got = new MemoryStream();
			Listed.Read(Got);
			Assert.Equal(Data, Got.ToArray());
			Assert.Equal(1, Count(Root.ListFolders));

			F.Permissions.Refresh();
			Assert.Equal(1, F.Permissions.Count);
			Assert.Equal(TSBGoogleDriveUserRole.gdurOwner, F.Permissions[0].Role);
			int i = F.Permissions.Add(TSBGoogleDriveUserRole.gdurReader, TSBGoogleDrivePermissionScope.gdpsUser, "bob@example.org", true, false, false, "");
			TElGoogleDrivePermission Bob = F.Permissions[i];
			Assert.Equal("bob@example.org", Bob.Value);
			Assert.True(Bob.Commenter);
			Bob.Role = TSBGoogleDriveUserRole.gdurWriter;
			Assert.Equal(TSBGoogleDriveUserRole.gdurWriter, Bob.Role);
			Bob.Delete();
			F.Permissions.Refresh();
			Assert.Equal(1, F.Permissions.Count);

			F.Trash();
			Assert.True(F.Trashed);
			Assert.Equal(0, Count(Docs.List));
			Assert.Equal(1, Count(Docs.ListTrashed));
			F.Untrash();
			Assert.Equal(1, Count(Docs.List));
		}

		// A write from an object whose ETag is stale is refused, and the service's error is read
		[Fact]
		public void Stale_object_and_refused_token_raise_the_service_errors()
		{
			TElGoogleDriveDataStorage S = Store("secret-token");
			TElGoogleDriveFolder Root = (TElGoogleDriveFolder)S.AcquireObject();
			TElGoogleDriveFolder Docs = Root.CreateFolder("docs");
			TElGoogleDriveFolder Old = (TElGoogleDriveFolder)Docs.Clone();
			Docs.Rename("papers");
			EElGoogleDriveServerError E = Assert.Throws<EElGoogleDriveServerError>(() => Old.Trash());
			Assert.Equal("conditionNotMet", E.Code);
			Assert.Throws<EElGoogleDriveDataStorageError>(() => Docs.GetStorage().ReadObject(Docs, new MemoryStream()));

			E = Assert.Throws<EElGoogleDriveServerError>(() => Store("stale-token").AcquireObject());
			Assert.Equal("authError", E.Code);
		}
	}
}
