using System;
using System.Collections;
using System.IO;
using System.Text;
using SBDataStorage;
using SBDropboxDataStorage;
using SBStringList;
using Xunit;

namespace Security.Tests.Storage
{
	/// <summary>
	/// The file-sync store (044's TElDropboxDataStorage) against the stand-in of its JSON API
	/// (stubs/filesync/fileapi.py) on 127.0.0.1, its ServiceURL pointing there.
	/// </summary>
	public class DropboxStorageTests : IDisposable
	{
		readonly string Root = Path.Combine(Path.GetTempPath(), "storage-filesync-" + Guid.NewGuid().ToString("N"));
		readonly StandIn Server;
		readonly string URL;

		public DropboxStorageTests()
		{
			Directory.CreateDirectory(Root);
			Server = new StandIn("filesync/fileapi.py", "{port} \"" + Root + "\" secret-token");
			URL = Server.URL;
		}

		public void Dispose()
		{
			Server.Dispose();
			Directory.Delete(Root, true);
		}

		TElDropboxDataStorage Store(string Token)
		{
			return new TElDropboxDataStorage { HTTPClient = new SBHTTPSClient.TElHTTPSClient(), ServiceURL = URL, AccessToken = Token };
		}

		// A stored token is taken without the browser step; upload, list, search, download,
		// folders, batch copy, rename, delete (then found among deleted names) and restore by revision
		[Fact]
		public void Store_uploads_lists_and_downloads_through_the_service()
		{
			TElDropboxDataStorage S = Store("secret-token");
			Assert.Equal("", S.StartAuthorization());
			byte[] Data = Encoding.ASCII.GetBytes("kept in the file-sync cloud");
			S.WriteObject("/docs/a.txt", new MemoryStream(Data), null);
			Assert.Equal(Data, File.ReadAllBytes(Path.Combine(Root, "docs", "a.txt")));

			TElDataStorageObjectList Objects = new TElDataStorageObjectList();
			S.List("/docs", Objects);
			Assert.Equal(1, Objects.Count);
			TElDropboxDataStorageFile F = Assert.IsType<TElDropboxDataStorageFile>(Objects[0]);
			Assert.Equal("a.txt", F.Name);

			MemoryStream Got = new MemoryStream();
			S.ReadObject("/docs/a.txt", Got);
			Assert.Equal(Data, Got.ToArray());
			Assert.Throws<EElDropboxServerError>(() => S.ReadObject("/docs/none.txt", new MemoryStream()));

			TElDataStorageObjectList Found = new TElDataStorageObjectList();
			S.Search("/", "A.TX", Found);
			Assert.Equal(1, Found.Count);
			Assert.Equal("/docs/a.txt", Assert.IsType<TElDropboxDataStorageFile>(Found[0]).PathLower);

			Assert.Equal("/backup", S.CreateFolder("/backup").PathDisplay);
			TElStringList From = new TElStringList(), To = new TElStringList();
			From.Add("/docs/a.txt");
			To.Add("/backup/a.txt");
			string Job = null;
			S.CopyObjects(From, To, ref Job);
			Assert.True(S.CopyObjectsCompleted(Job));
			S.RenameObject("/backup/a.txt", "/backup/b.txt");
			Assert.Equal(Data, File.ReadAllBytes(Path.Combine(Root, "backup", "b.txt")));
			Assert.False(File.Exists(Path.Combine(Root, "backup", "a.txt")));

			S.DeleteObject("/docs/a.txt");
			Assert.False(File.Exists(Path.Combine(Root, "docs", "a.txt")));
			Found = new TElDataStorageObjectList();
			S.Search("/docs", "a.txt", true, Found);
			Assert.Equal(1, Found.Count);
			Assert.IsType<TElDropboxDataStorageDeletedObject>(Found[0]);
			S.RestoreObject("/docs/a.txt", F.Revision);
			Assert.Equal(Data, File.ReadAllBytes(Path.Combine(Root, "docs", "a.txt")));
		}

		// A file object read at another revision than the one it holds gives that revision's content
		[Fact]
		public void File_is_read_at_the_requested_revision()
		{
			TElDropboxDataStorage S = Store("secret-token");
			S.StartAuthorization();
			S.WriteObject("/r.txt", new MemoryStream(Encoding.ASCII.GetBytes("first")), null);
			TElDataStorageObjectList Objects = new TElDataStorageObjectList();
			S.List("/", Objects);
			string First = Assert.IsType<TElDropboxDataStorageFile>(Objects[0]).Revision;
			File.WriteAllText(Path.Combine(Root, "r.txt"), "second");
			S.List("/", Objects);
			MemoryStream Got = new MemoryStream();
			S.ReadObject(Assert.IsType<TElDropboxDataStorageFile>(Objects[0]), First, Got);
			Assert.Equal("first", Encoding.ASCII.GetString(Got.ToArray()));
		}

		// A folder shared (the forced-async job polled), a member invited and listed beside the owner,
		// a shared link made for a file in it
		[Fact]
		public void Folder_is_shared_with_a_member_and_a_link()
		{
			TElDropboxDataStorage S = Store("secret-token");
			S.StartAuthorization();
			S.CreateFolder("/team");
			S.WriteObject("/team/plan.txt", new MemoryStream(Encoding.ASCII.GetBytes("plan")), null);
			string ID = null;
			S.ShareFolder("/team", TSBDropboxObjectUserPolicy.oupAnyone, TSBDropboxACLUpdatePolicy.aupEditors, TSBDropboxSharedLinkPolicy.slpAnyone, ref ID);
			Assert.False(string.IsNullOrEmpty(ID));

			TElStringList Users = new TElStringList();
			Users.Add("bob@example.com");
			S.InviteFolderUsers(ID, Users, TSBDropboxObjectAccessLevel.alEditor, "", true);
			ArrayList Members = new ArrayList();
			S.ListSharedFolderUsers(ID, Members);
			Assert.Equal(2, Members.Count);
			Assert.Equal(TSBDropboxObjectAccessLevel.alOwner, Assert.IsType<TElDropboxUserMembershipInfo>(Members[0]).AccessLevel);
			TElDropboxInviteeMembershipInfo Bob = Assert.IsType<TElDropboxInviteeMembershipInfo>(Members[1]);
			Assert.Equal(("bob@example.com", TSBDropboxObjectAccessLevel.alEditor), (Bob.InviteeEmail, Bob.AccessLevel));

			Assert.StartsWith(URL + "/s/", S.CreateSharedLink("/team/plan.txt"));
		}

		// Rules checked before any request: batch lists paired by index, link visibilities the call can ask for
		[Fact]
		public void Unpaired_batch_and_unsupported_link_visibility_are_refused()
		{
			TElDropboxDataStorage S = Store("secret-token");
			TElStringList From = new TElStringList();
			From.Add("/a.txt");
			string Job = null;
			Assert.Equal(129030, Assert.Throws<EElDropboxDataStorageError>(() => S.CopyObjects(From, new TElStringList(), ref Job)).ErrorCode);
			Assert.Equal(129030, Assert.Throws<EElDropboxDataStorageError>(() => S.CreateSharedLink("/a.txt", TSBDropboxSharedObjectVisibility.sovSharedFolderOnly, "", DateTime.MinValue)).ErrorCode);
		}

		// A token the service refuses is dropped, and authorization goes on to the browser step
		[Fact]
		public void Refused_token_leads_to_the_browser_step()
		{
			TElDropboxDataStorage S = Store("stale-token");
			string BrowserURL = S.StartAuthorization();
			Assert.StartsWith("https://www.dropbox.com/oauth2/authorize", BrowserURL);
			Assert.Equal("", S.AccessToken ?? "");
		}
	}
}
