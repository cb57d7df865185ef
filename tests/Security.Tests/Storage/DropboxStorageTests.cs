using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SBDataStorage;
using SBDropboxDataStorage;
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
		readonly Process Server;
		readonly string URL;

		public DropboxStorageTests()
		{
			Directory.CreateDirectory(Root);
			TcpListener L = new TcpListener(IPAddress.Loopback, 0);
			L.Start();
			int Port = ((IPEndPoint)L.LocalEndpoint).Port;
			L.Stop();
			string Stub = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/filesync/fileapi.py"));
			Server = Process.Start(new ProcessStartInfo("python3", "\"" + Stub + "\" " + Port + " \"" + Root + "\" secret-token") { UseShellExecute = false, RedirectStandardError = true });
			URL = "http://127.0.0.1:" + Port;
			for (int i = 0; i < 100; i++)
			{
				try { using (new TcpClient("127.0.0.1", Port)) return; }
				catch (SocketException) { Thread.Sleep(50); }
			}
			Dispose();
			throw new Exception("the file-sync stand-in did not start");
		}

		public void Dispose()
		{
			try { Server.Kill(); } catch (InvalidOperationException) { }
			Server.WaitForExit(5000);
			Directory.Delete(Root, true);
		}

		TElDropboxDataStorage Store(string Token)
		{
			return new TElDropboxDataStorage { HTTPClient = new SBHTTPSClient.TElHTTPSClient(), ServiceURL = URL, AccessToken = Token };
		}

		// J044.3, J044.4: a stored token is taken without the browser step; upload, list, download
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
