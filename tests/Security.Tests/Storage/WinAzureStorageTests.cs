using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using SBDataStorage;
using SBHTTPSClient;
using SBStringList;
using SBWinAzureDataStorage;
using Xunit;

namespace Security.Tests.Storage
{
	/// <summary>J044.6: the blob store against its stand-in (stubs/blobstore), behind the licence check.</summary>
	public class WinAzureStorageTests
	{
		const string Account = "devstoreaccount1";
		static readonly string Key = Convert.ToBase64String(Encoding.ASCII.GetBytes("blob store test key"));

		static Process StartStub(out int Port)
		{
			string Stub = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/blobstore/blobstore.py"));
			Process P = Process.Start(new ProcessStartInfo("python3", "\"" + Stub + "\" " + Account + " " + Key) { UseShellExecute = false, RedirectStandardOutput = true });
			Task<string> Line = P.StandardOutput.ReadLineAsync();
			if (!Line.Wait(10000) || Line.Result == null)
			{
				P.Kill();
				throw new Exception("blob store stand-in did not start");
			}
			Port = int.Parse(Line.Result);
			return P;
		}

		static TElWinAzureDataStorage Store(int Port, string AccountKey)
		{
			return new TElWinAzureDataStorage { DevMode = true, DevModeHost = "127.0.0.1:" + Port, AccountName = Account, AccountKey = AccountKey, HTTPClient = new TElHTTPSClient() };
		}

		// What the store's requests do after PrepareHTTPRequest's licence check
		static int Send(TElWinAzureDataStorage S, string Verb, string Container, string Name, TElStringList Query, TElStringList Headers, byte[] Body, Stream Output = null)
		{
			S.IntPrepareHTTPRequest(Verb, Account, Container, Name, Query, Body != null ? "text/plain" : "", "", Body != null ? Body.Length : 0, Headers, "", "", Output);
			string Url = S.GetHTTPPrefix() + S.GetResourceURL(true, Account, Container, Name, Query, "", false);
			try
			{
				return Verb == "PUT" ? S.HTTPClient.Put(Url, Body) : S.HTTPClient.Get(Url);
			}
			finally
			{
				S.FinalizeHTTPRequest();
			}
		}

		[Fact]
		public void Signed_requests_create_a_container_upload_list_and_download_a_blob()
		{
			int Port;
			Process P = StartStub(out Port);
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
				P.Kill();
				P.WaitForExit(5000);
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
