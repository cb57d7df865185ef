using System;
using System.IO;
using System.Text;
using SBBoxDataStorage;
using SBDataStorage;
using Xunit;

namespace Security.Tests.Storage
{
	/// <summary>
	/// The REST cloud store (044's TElBoxDataStorage) against the stand-in of its API v2.0
	/// (stubs/boxapi/boxapi.py) on 127.0.0.1, its ServiceURL pointing there and signed in with a
	/// stored refresh token.
	/// </summary>
	public class BoxStorageTests : IDisposable
	{
		readonly StandIn Server;
		readonly string URL;

		public BoxStorageTests()
		{
			Server = new StandIn("boxapi/boxapi.py", "{port} refresh-1");
			URL = Server.URL;
		}

		public void Dispose()
		{
			Server.Dispose();
		}

		TElBoxDataStorage Store(string RefreshToken)
		{
			return new TElBoxDataStorage { HTTPClient = new SBHTTPSClient.TElHTTPSClient(), ServiceURL = URL, ClientID = "app", ClientSecret = "app-secret", RefreshToken = RefreshToken, RedirectURL = "http://127.0.0.1/done" };
		}

		static byte[] Read(TElBoxDataStorage S, TElCustomDataStorageObject Obj)
		{
			MemoryStream Got = new MemoryStream();
			S.ReadObject(Obj, Got);
			return Got.ToArray();
		}

		// Sign in by refresh token, folder create, upload, list, download, delete to the
		// trash, restore, delete again and purge
		[Fact]
		public void Store_keeps_files_and_folders_through_the_trash()
		{
			TElBoxDataStorage S = Store("refresh-1");
			Assert.Equal("", S.StartAuthorization());
			Assert.NotEqual("refresh-1", S.RefreshToken);
			Assert.Equal("user@example.org", S.GetAccountInfo().Login);

			TElBoxFolder Docs = S.AcquireFolder("0").CreateFolder("docs");
			byte[] Data = Encoding.ASCII.GetBytes("kept in the REST cloud store");
			TElBoxFile F = Docs.WriteObject("a.txt", new MemoryStream(Data), null);
			Assert.Equal("a.txt", F.Name);

			TElDataStorageObjectList Objects = new TElDataStorageObjectList();
			Docs.List(Objects);
			Assert.Equal(1, Objects.Count);
			TElBoxFile Listed = Assert.IsType<TElBoxFile>(Objects[0]);
			Assert.Equal(F.ID, Listed.ID);
			Assert.Equal(Data.Length, Listed.RawSize);
			Assert.Equal(Data, Read(S, Listed));

			TElCustomDataStorageObject Gone = S.AcquireFile(F.ID);
			S.DeleteObject(ref Gone);
			Assert.Throws<EElBoxServerError>(() => S.AcquireFile(F.ID));
			Objects = new TElDataStorageObjectList();
			S.ListTrashed(Objects);
			TElBoxDataStorageObject Trashed = Assert.IsType<TElBoxFile>(Objects[0]);
			Assert.Equal(TSBBoxObjectStatus.bosTrashed, Trashed.Status);

			S.RestoreObject(Trashed);
			Assert.Equal(TSBBoxObjectStatus.bosActive, Trashed.Status);
			Assert.Equal(Data, Read(S, S.AcquireFile(F.ID)));

			Gone = S.AcquireFile(F.ID);
			S.DeleteObject(ref Gone);
			TElBoxDataStorageObject Purged = S.AcquireTrashedFile(F.ID);
			S.PurgeObject(ref Purged);
			Objects = new TElDataStorageObjectList();
			S.ListTrashed(Objects);
			Assert.Equal(0, Objects.Count);
		}

		// Sharing and accounts: a user created (with an e-mail alias), listed and deleted; a
		// group with the user as member; the folder shared with both and listed back; a file's
		// shared link created and read back; a comment and its reply
		[Fact]
		public void Store_shares_folders_with_users_and_groups()
		{
			TElBoxDataStorage S = Store("refresh-1");
			S.StartAuthorization();
			TElBoxUser Ann = S.Users.Add("ann@example.org", "Ann");
			S.Users.Refresh();
			Assert.Equal(2, S.Users.Count);
			Assert.Same(Ann, S.Users[S.Users.IndexOf(Ann.ID)]);
			Ann.EmailAliases.Add("ann.b@example.org");
			Assert.Equal("ann.b@example.org", Ann.EmailAliases[0].Email);

			TElBoxGroup Team = S.Groups.Add("team");
			Team.Members.Add(Ann);
			Team.Members.Refresh();
			Assert.Equal(1, Team.Members.Count);
			Assert.Equal("ann@example.org", Team.Members[0].UserLogin);
			Assert.Equal(Team.ID, Ann.Memberships[0].GroupID);

			TElBoxFolder Docs = S.AcquireFolder("0").CreateFolder("docs");
			Docs.Collaborations.Add(Ann, TSBBoxCollaborationRole.bcrEditor, false);
			Docs.Collaborations.Add(Team, TSBBoxCollaborationRole.bcrViewer, false);
			TElBoxCollaborations Shared = S.AcquireFolder(Docs.ID).Collaborations;
			Assert.Equal(2, Shared.Count);
			Assert.Equal("ann@example.org", Shared[0].User.Login);
			Assert.Equal(TSBBoxCollaborationRole.bcrEditor, Shared[0].Role);
			Assert.Equal("team", Shared[1].Group.Name);

			TElBoxFile F = Docs.WriteObject("a.txt", new MemoryStream(new byte[] { 1 }), null);
			string Link = F.CreateSharedLink(TSBBoxSharedLinkAccess.bslOpen).URL;
			Assert.StartsWith(URL + "/s/", Link);
			TElBoxFile Again = S.AcquireFile(F.ID);
			Assert.Equal(Link, Again.SharedLink.URL);
			Assert.Equal(TSBBoxSharedLinkAccess.bslOpen, Again.SharedLink.Access);

			F.Comments.Add("looks good").Reply("thanks");
			Again = S.AcquireFile(F.ID);
			Assert.Equal(2, Again.Comments.Count);
			Assert.Equal("looks good", Again.Comments[0].Message);
			Assert.True(Again.Comments[1].IsReply);

			Ann.Delete();
			S.Users.Refresh();
			Assert.Equal(-1, S.Users.IndexOf(Ann.ID));
			Team.Members.Refresh();
			Assert.Equal(0, Team.Members.Count);
		}

		// With UseETags a write sends the file's ETag as If-Match: a copy made stale by another
		// version is refused, and the server's error body comes back in EElBoxServerError
		[Fact]
		public void Stale_copy_is_refused_with_the_servers_error()
		{
			TElBoxDataStorage S = Store("refresh-1");
			S.StartAuthorization();
			TElBoxFile F = S.AcquireFolder("0").WriteObject("a.txt", new MemoryStream(new byte[] { 1 }), null);
			TElBoxFile Stale = S.AcquireFile(F.ID);
			S.WriteObject(F, new MemoryStream(new byte[] { 2, 2 }), null);
			Assert.NotEqual(Stale.ETag, F.ETag);
			EElBoxServerError E = Assert.Throws<EElBoxServerError>(() => S.WriteObject(Stale, new MemoryStream(new byte[] { 3 }), null));
			Assert.Equal("precondition_failed", E.Code);
			Assert.Equal(412, E.Status);
			Assert.Equal(new byte[] { 2, 2 }, Read(S, F));
		}

		// A refresh token the service refuses is dropped, and authorization goes on to the browser step
		[Fact]
		public void Refused_refresh_token_leads_to_the_browser_step()
		{
			TElBoxDataStorage S = Store("stale-token");
			Assert.StartsWith("https://www.box.com/api/oauth2/authorize", S.StartAuthorization());
			Assert.Equal("", S.RefreshToken ?? "");
		}
	}
}
