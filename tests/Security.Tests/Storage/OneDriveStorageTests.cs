using System;
using System.IO;
using SBDataStorage;
using SBOneDriveDataStorage;
using Xunit;

namespace Security.Tests.Storage
{
	/// <summary>
	/// The drive store (044's TElOneDriveDataStorage) against the stand-in of the drive REST API and
	/// its sign-in host (stubs/driveapi/driveapi.py) on 127.0.0.1, its ServiceURL pointing there.
	/// </summary>
	public class OneDriveStorageTests : IDisposable
	{
		readonly string Root = Path.Combine(Path.GetTempPath(), "storage-drive-" + Guid.NewGuid().ToString("N"));
		readonly StandIn Server;
		readonly string URL;

		public OneDriveStorageTests()
		{
			Directory.CreateDirectory(Root);
			Server = new StandIn("driveapi/driveapi.py", "{port} \"" + Root + "\" the-code");
			URL = Server.URL;
		}

		public void Dispose()
		{
			Server.Dispose();
			Directory.Delete(Root, true);
		}

		TElOneDriveDataStorage Store()
		{
			return new TElOneDriveDataStorage { HTTPClient = new SBHTTPSClient.TElHTTPSClient(), ServiceURL = URL, ClientID = "app" };
		}

		// Sign in with the code, list drives, browse, chunked upload, download
		[Fact]
		public void Signs_in_browses_and_moves_files_in_chunks()
		{
			Directory.CreateDirectory(Path.Combine(Root, "docs"));
			File.WriteAllText(Path.Combine(Root, "docs", "a.txt"), "kept on the drive");
			TElOneDriveDataStorage S = Store();
			Assert.StartsWith(URL + "/common/oauth2/v2.0/authorize?", S.StartAuthorization());
			S.CompleteAuthorization("the-code");
			Assert.Equal(1, S.DriveCount);
			Assert.Equal(TSBOneDriveDriveType.odtPersonal, S.DefaultDrive.DriveType);
			Assert.Equal(17, S.DefaultDrive.QuotaUsed);

			TElDataStorageObjectList L = new TElDataStorageObjectList();
			S.DefaultDrive.Root.List(L);
			Assert.Equal(1, L.Count);
			TElOneDriveFolder Docs = Assert.IsType<TElOneDriveFolder>(L[0]);
			Assert.Equal("docs", Docs.Name);

			S.ChunkedUploadThreshold = 0;
			byte[] Data = new byte[700000];
			new Random(7).NextBytes(Data);
			TElOneDriveFile F = Docs.CreateObject("big.bin");
			F.Write(new MemoryStream(Data));
			Assert.Equal(Data, File.ReadAllBytes(Path.Combine(Root, "docs", "big.bin")));
			Assert.Equal(Data.Length, F.Size);
			Assert.Equal(-1L, S.HTTPClient.RequestParameters.ContentRangeStart);

			MemoryStream Got = new MemoryStream();
			Assert.IsType<TElOneDriveFile>(Docs.AcquireObject("a.txt")).Read(Got);
			Assert.Equal("kept on the drive", System.Text.Encoding.ASCII.GetString(Got.ToArray()));
			Got.SetLength(0);
			F.Read(Got);
			Assert.Equal(Data, Got.ToArray());
		}

		// A stored refresh token signs in without the browser step; a refused one is dropped for it; a wrong code is refused
		[Fact]
		public void Refresh_token_signs_in_and_refused_grants_fall_back_or_fail()
		{
			TElOneDriveDataStorage S = Store();
			S.StartAuthorization();
			Assert.Throws<SBOAuth2.EElOAuth2ServerError>(() => S.CompleteAuthorization("other-code"));
			S.StartAuthorization();
			S.CompleteAuthorization("the-code");

			TElOneDriveDataStorage Again = Store();
			Again.RefreshToken = S.RefreshToken;
			Assert.Equal("", Again.StartAuthorization());
			Assert.NotEqual("", Again.AccessToken);
			Assert.Equal(1, Again.DriveCount);

			TElOneDriveDataStorage Stale = Store();
			Stale.RefreshToken = "stale";
			Assert.StartsWith(URL + "/common/oauth2/v2.0/authorize?", Stale.StartAuthorization());
			Assert.Equal("", Stale.RefreshToken ?? "");
		}
	}
}
