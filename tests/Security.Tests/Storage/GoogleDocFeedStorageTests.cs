using System;
using System.IO;
using System.Text;
using SBDataStorage;
using SBGoogleDataStorage;
using Xunit;

namespace Security.Tests.Storage
{
	/// <summary>
	/// Document feed: 044's TElGoogleDataStorageObject through the store written for it
	/// (TElGoogleDataStorage), against the stand-in of the feed API (stubs/docfeed/feedapi.py).
	/// </summary>
	public class GoogleDocFeedStorageTests : IDisposable
	{
		readonly StandIn Server;
		readonly TElGoogleDataStorage S;

		public GoogleDocFeedStorageTests()
		{
			Server = new StandIn("docfeed/feedapi.py", "secret-token docs");
			S = new TElGoogleDataStorage { HTTPClient = new SBHTTPSClient.TElHTTPSClient(), ServiceURL = Server.URL, AccessToken = "secret-token" };
		}

		public void Dispose()
		{
			Server.Dispose();
		}

		static byte[] Read(TElGoogleDataStorageObject O, TSBGoogleDataStorageEncoding Encoding = TSBGoogleDataStorageEncoding.gdeNone)
		{
			MemoryStream M = new MemoryStream();
			O.Read(M, Encoding);
			return M.ToArray();
		}

		// The object class writes, reads, appends, lists, copies, moves and deletes
		[Fact]
		public void Objects_write_read_list_copy_move_and_delete_documents()
		{
			TElGoogleDataStorageObject Root = (TElGoogleDataStorageObject)S.AcquireObject();
			Assert.True(Root.Folder);
			TElGoogleDataStorageObject A = Root.AcquireObject("a.txt");
			Assert.False(A.Exists());
			A.Write(new MemoryStream(Encoding.ASCII.GetBytes("first")), false, false, "text/plain", TSBGoogleDataStorageEncoding.gdeNone, null);
			Assert.True(A.Exists());
			Assert.Equal("file", A.ResourceType);
			A.Write(new MemoryStream(Encoding.ASCII.GetBytes(" second")), false, true, "text/plain", TSBGoogleDataStorageEncoding.gdeNone, null);
			Assert.Equal("first second", Encoding.ASCII.GetString(Read(A)));

			byte[] Bin = { 0, 1, 2, 250, 251, 252 };
			TElGoogleDataStorageObject B = Root.AcquireObject("b.bin");
			B.Write(new MemoryStream(Bin), false, false, "text/plain", TSBGoogleDataStorageEncoding.gdeBase64, null);
			Assert.Equal(Bin, Read(B, TSBGoogleDataStorageEncoding.gdeBase64));
			Assert.Equal("AAEC+vv8\r\n", Encoding.ASCII.GetString(Read(B)));

			TElDataStorageObjectList Objects = new TElDataStorageObjectList();
			Root.List(Objects);
			Assert.Equal(3, Objects.Count);
			TElGoogleDataStorageObject Docs = Root.AcquireObject("docs");
			Assert.True(Docs.Folder);

			TElGoogleDataStorageObject C = (TElGoogleDataStorageObject)Root.CopyObject("a.txt", "c.txt");
			Assert.Equal("first second", Encoding.ASCII.GetString(Read(C)));
			A.Move(Docs);
			Assert.True(Docs.ObjectExists("a.txt"));
			Assert.False(Root.ObjectExists("a.txt"));
			Assert.Equal("docs", A.GetFolder().Title);

			Root.DeleteObject("c.txt", false);
			Assert.False(Root.ObjectExists("c.txt"));
		}

		// A write from a stale copy is refused unless it overwrites changes; files are not folders
		[Fact]
		public void Stale_write_is_refused_unless_overwriting()
		{
			TElGoogleDataStorageObject Root = (TElGoogleDataStorageObject)S.AcquireObject();
			TElGoogleDataStorageObject A = Root.AcquireObject("a.txt");
			A.Write(new MemoryStream(new byte[] { 1 }), false, false, "", TSBGoogleDataStorageEncoding.gdeNone, null);
			TElGoogleDataStorageObject Old = (TElGoogleDataStorageObject)A.Clone();
			A.Write(new MemoryStream(new byte[] { 2 }), false, false, "", TSBGoogleDataStorageEncoding.gdeNone, null);
			Exception E = Assert.ThrowsAny<SBUtils.ESecureBlackboxError>(() => Old.Write(new MemoryStream(new byte[] { 3 }), false, false, "", TSBGoogleDataStorageEncoding.gdeNone, null));
			Assert.Contains("412", E.Message);
			Old.Write(new MemoryStream(new byte[] { 3 }), true, false, "", TSBGoogleDataStorageEncoding.gdeNone, null);
			Assert.Equal(new byte[] { 3 }, Read(A));
			Assert.ThrowsAny<SBUtils.ESecureBlackboxError>(() => A.List(new TElDataStorageObjectList()));
		}
	}
}
