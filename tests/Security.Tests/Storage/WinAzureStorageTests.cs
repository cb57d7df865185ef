using System;
using System.IO;
using System.Text;
using SBDataStorage;
using SBHTTPSClient;
using SBStringList;
using SBWinAzureDataStorage;
using Xunit;

namespace Security.Tests.Storage
{
	/// <summary>The blob store against its stand-in (stubs/blobstore), behind the licence check.</summary>
	public class WinAzureStorageTests
	{
		const string Account = "devstoreaccount1";
		static readonly string Key = Convert.ToBase64String(Encoding.ASCII.GetBytes("blob store test key"));

		static TElWinAzureDataStorage Store(int Port, string AccountKey)
		{
			return new TElWinAzureDataStorage { DevMode = true, DevModeHost = "127.0.0.1:" + Port, AccountName = Account, AccountKey = AccountKey, HTTPClient = new TElHTTPSClient() };
		}

		// What the store's requests do after PrepareHTTPRequest's licence check
		static int Send(TElWinAzureDataStorage S, string Verb, string Container, string Name, TElStringList Query, TElStringList Headers, byte[] Body, Stream Output = null, string Sas = "")
		{
			S.IntPrepareHTTPRequest(Verb, Account, Container, Name, Query, Body != null ? "text/plain" : "", "", Body != null ? Body.Length : 0, Headers, Sas, "", Output);
			string Url = S.GetHTTPPrefix() + S.GetResourceURL(true, Account, Container, Name, Query, Sas, false);
			try
			{
				return Verb == "PUT" ? S.HTTPClient.Put(Url, Body) : Verb == "DELETE" ? S.HTTPClient.Delete(Url) : S.HTTPClient.Get(Url);
			}
			finally
			{
				S.FinalizeHTTPRequest();
			}
		}

		[Fact]
		public void Signed_requests_create_a_container_upload_list_and_download_a_blob()
		{
			var P = new StandIn("blobstore/blobstore.py", Account + " " + Key);
			int Port = P.Port;
			try
			{
				TElWinAzureDataStorage S = Store(Port, Key);
				Assert.Equal(201, Send(S, "PUT", "docs", "", TElWinAzureDataStorage.ContainerQuery(null), null, new byte[0]));
				byte[] Text = Encoding.UTF8.GetBytes("blob content\n");
				TElStringList H = new TElStringList();
				H.Add("x-ms-blob-type: BlockBlob");
				H.Add("x-ms-meta-owner: tests");
				Assert.Equal(201, Send(S, "PUT", "docs", "a b.txt", null, H, Text));

				Assert.Equal(200, Send(S, "GET", "docs", "", TElWinAzureDataStorage.ContainerQuery("list"), null, null));
				TElDataStorageObjectList List = new TElDataStorageObjectList();
				string Marker = "";
				int Count = 0;
				S.ProcessBlobList("docs", S.FOutputStream, List, null, ref Marker, ref Count);
				Assert.Equal(1, Count);
				TElWinAzureDataStorageObject O = (TElWinAzureDataStorageObject)List[0];
				Assert.Equal("a b.txt", O.Name);
				Assert.Equal(Text.Length, O.Size);

				MemoryStream M = new MemoryStream();
				Assert.Equal(200, Send(S, "GET", "docs", "a b.txt", null, null, null, M));
				Assert.Equal(Text, M.ToArray());

				// the stand-in checks the SharedKey signature: another key is refused
				Assert.Equal(403, Send(Store(Port, Convert.ToBase64String(new byte[16])), "GET", "docs", "a b.txt", null, null, null, new MemoryStream()));
			}
			finally
			{
				P.Dispose();
			}
		}

		static TElStringList Lines(params string[] Items)
		{
			TElStringList L = new TElStringList();
			foreach (string Item in Items)
				L.Add(Item);
			return L;
		}

		static TElWinAzureDataStorageContainerList ListContainers(TElWinAzureDataStorage S)
		{
			Assert.Equal(200, Send(S, "GET", "", "", Lines("comp=list"), null, null));
			TElWinAzureDataStorageContainerList List = new TElWinAzureDataStorageContainerList(S);
			string Marker = "";
			int Count = 0;
			S.ProcessContainerList(S.FOutputStream, List, ref Marker, ref Count);
			return List;
		}

		static TElWinAzureSingleAccessPolicy Policy(double FromHours, double ToHours, string Permissions)
		{
			return new TElWinAzureSingleAccessPolicy { StartTime = DateTime.UtcNow.AddHours(FromHours), ExpiryTime = DateTime.UtcNow.AddHours(ToHours), Permissions = Permissions };
		}

		[Fact]
		public void Containers_are_listed_ACLs_kept_SAS_honoured_a_blob_copied_and_a_container_deleted()
		{
			var P = new StandIn("blobstore/blobstore.py", Account + " " + Key);
			int Port = P.Port;
			try
			{
				TElWinAzureDataStorage S = Store(Port, Key);
				Assert.Equal(201, Send(S, "PUT", "docs", "", TElWinAzureDataStorage.ContainerQuery(null), null, new byte[0]));
				Assert.Equal(201, Send(S, "PUT", "logs", "", TElWinAzureDataStorage.ContainerQuery(null), null, new byte[0]));
				byte[] Text = Encoding.UTF8.GetBytes("blob content\n");
				Assert.Equal(201, Send(S, "PUT", "docs", "a b.txt", null, Lines("x-ms-blob-type: BlockBlob"), Text));

				TElWinAzureDataStorageContainerList Containers = ListContainers(S);
				Assert.Equal(2, Containers.Count);
				TElWinAzureDataStorageContainer Docs = Containers.get_Containers(0);
				Assert.Equal("docs", Docs.Name);

				// SetContainerACL then GetContainerACL: a stored policy with no start, as SaveToXml writes it
				TElWinAzureAccessPolicy Acl = new TElWinAzureAccessPolicy();
				TElWinAzureSingleAccessPolicy Readers = Acl[Acl.AddPolicy()];
				Readers.ExpiryTime = DateTime.UtcNow.AddHours(1);
				Readers.Permissions = "rl";
				byte[] Xml = SBStrUtils.__Global.StrToUTF8(Acl.SaveToXml());
				Assert.Equal(200, Send(S, "PUT", "docs", "", TElWinAzureDataStorage.ContainerQuery("acl"), Lines("x-ms-blob-public-access: blob"), Xml));
				Assert.Equal(200, Send(S, "GET", "docs", "", TElWinAzureDataStorage.ContainerQuery("acl"), null, null));
				TElWinAzureAccessPolicy Back = new TElWinAzureAccessPolicy();
				Back.LoadFromXml(S.FOutputStream);
				Assert.Equal(1, Back.Count);
				Assert.Equal(Readers.ID, Back[0].ID);
				Assert.Equal("rl", Back[0].Permissions);
				Assert.Equal(DateTime.FromOADate(0), Back[0].StartTime);

				// a blob SAS with its own times, and a container SAS naming the stored policy
				MemoryStream M = new MemoryStream();
				string BlobSas = S.CreateSharedAccessSignature(new TElWinAzureDataStorageObject(S, "docs", "a b.txt"), Policy(-1, 1, "r"));
				Assert.Equal(200, Send(S, "GET", "docs", "a b.txt", null, null, null, M, BlobSas));
				Assert.Equal(Text, M.ToArray());
				string ContainerSas = S.CreateSharedAccessSignature(Docs, new TElWinAzureSingleAccessPolicy { ID = Readers.ID });
				Assert.Equal(200, Send(S, "GET", "docs", "", TElWinAzureDataStorage.ContainerQuery("list"), null, null, null, ContainerSas));
				TElDataStorageObjectList Blobs = new TElDataStorageObjectList();
				string Marker = "";
				int Count = 0;
				S.ProcessBlobList("docs", S.FOutputStream, Blobs, null, ref Marker, ref Count);
				Assert.Equal("a b.txt", Blobs[0].Name);

				// CopyObject: the copy source header DSRawCopyObject sends
				Assert.Equal(202, Send(S, "PUT", "logs", "copy.txt", null, Lines("x-ms-copy-source: " + S.GetHTTPPrefix() + S.GetResourceURL(true, Account, "docs", "a b.txt", null, "", false)), new byte[0]));
				M = new MemoryStream();
				Assert.Equal(200, Send(S, "GET", "logs", "copy.txt", null, null, null, M));
				Assert.Equal(Text, M.ToArray());

				Assert.Equal(202, Send(S, "DELETE", "docs", "", TElWinAzureDataStorage.ContainerQuery(null), null, null));
				Containers = ListContainers(S);
				Assert.Equal(1, Containers.Count);
				Assert.Equal("logs", Containers.get_Containers(0).Name);
			}
			finally
			{
				P.Dispose();
			}
		}

		[Fact]
		public void SAS_with_a_wrong_signature_or_past_its_expiry_is_refused()
		{
			var P = new StandIn("blobstore/blobstore.py", Account + " " + Key);
			int Port = P.Port;
			try
			{
				TElWinAzureDataStorage S = Store(Port, Key);
				Assert.Equal(201, Send(S, "PUT", "docs", "", TElWinAzureDataStorage.ContainerQuery(null), null, new byte[0]));
				Assert.Equal(201, Send(S, "PUT", "docs", "a.txt", null, Lines("x-ms-blob-type: BlockBlob"), new byte[] { 1 }));
				TElWinAzureDataStorageObject O = new TElWinAzureDataStorageObject(S, "docs", "a.txt");
				string Wrong = Store(Port, Convert.ToBase64String(new byte[16])).CreateSharedAccessSignature(O, Policy(-1, 1, "r"));
				Assert.Equal(403, Send(S, "GET", "docs", "a.txt", null, null, null, new MemoryStream(), Wrong));
				Assert.Equal(403, Send(S, "GET", "docs", "a.txt", null, null, null, new MemoryStream(), S.CreateSharedAccessSignature(O, Policy(-2, -1, "r"))));
			}
			finally
			{
				P.Dispose();
			}
		}

		[Fact]
		public void Store_checks_container_names_then_refuses_without_a_licence()
		{
			TElWinAzureDataStorage S = Store(1, Key);
			Assert.Throws<EElWinAzureDataStorageError>(() => S.CreateContainer("Bad--name"));
			Assert.Throws<SBUtils.EElLicenseError>(() => S.CreateContainer("docs"));
			Assert.Throws<SBUtils.EElLicenseError>(() => S.ReadObject("docs", "a.txt", new MemoryStream()));
		}
	}
}
