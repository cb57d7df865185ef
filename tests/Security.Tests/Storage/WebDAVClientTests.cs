using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using SBWebDAVClient;
using SBWebDAVCommon;
using SBHTTPSWebDAVClient;
using Xunit;

namespace Security.Tests.Storage
{
	/// <summary>
	/// The WebDAV client against lighttpd's mod_webdav (Debian's lighttpd-mod-webdav) on
	/// 127.0.0.1, serving a temporary folder; properties and locks go to its sqlite file.
	/// </summary>
	public class WebDAVClientTests : IDisposable
	{
		readonly string Dir = Path.Combine(Path.GetTempPath(), "storage-dav-" + Guid.NewGuid().ToString("N"));
		readonly string Root;
		readonly Process Server;
		readonly string Base;

		public WebDAVClientTests()
		{
			Root = Path.Combine(Dir, "root");
			Directory.CreateDirectory(Root);
			TcpListener L = new TcpListener(IPAddress.Loopback, 0);
			L.Start();
			int Port = ((IPEndPoint)L.LocalEndpoint).Port;
			L.Stop();
			File.WriteAllText(Path.Combine(Dir, "lighttpd.conf"),
				"server.modules = (\"mod_webdav\")\n" +
				"server.document-root = \"" + Root + "\"\n" +
				"server.bind = \"127.0.0.1\"\nserver.port = " + Port + "\n" +
				"server.errorlog = \"" + Path.Combine(Dir, "error.log") + "\"\n" +
				"webdav.activate = \"enable\"\nwebdav.is-readonly = \"disable\"\n" +
				"webdav.sqlite-db-name = \"" + Path.Combine(Dir, "props.db") + "\"\n");
			Server = Process.Start(new ProcessStartInfo("/usr/sbin/lighttpd", "-D -f " + Path.Combine(Dir, "lighttpd.conf")) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
			Base = "http://127.0.0.1:" + Port + "/";
			for (int i = 0; i < 100; i++)
			{
				try { using (new TcpClient("127.0.0.1", Port)) return; }
				catch (SocketException) { System.Threading.Thread.Sleep(50); }
			}
			Dispose();
			throw new Exception("lighttpd did not start");
		}

		public void Dispose()
		{
			try { Server.Kill(); } catch (InvalidOperationException) { }
			Server.WaitForExit(5000);
			Directory.Delete(Dir, true);
		}

		TElWebDAVClient Client()
		{
			TElHTTPSWebDAVClient Http = new TElHTTPSWebDAVClient();
			return new TElWebDAVClient { HTTPSWebDAVClient = Http, BaseURL = Base };
		}

		// J045: the current user's privileges, one privilege element each, as servers (047 too) write them
		// (mended: only the first privilege element was read)
		[Fact]
		public void Privilege_set_reads_every_privilege_element()
		{
			SBXMLCore.TElXMLDOMDocument Doc = new SBXMLCore.TElXMLDOMDocument();
			Doc.LoadFromStream(new MemoryStream(Encoding.UTF8.GetBytes("<D:current-user-privilege-set xmlns:D=\"DAV:\"><D:privilege><D:read/></D:privilege><D:privilege><D:write-content/></D:privilege></D:current-user-privilege-set>")));
			TElWebDAVPrivilegeSet Set = new TElWebDAVPrivilegeSet();
			Set.LoadFromXML(Doc.DocumentElement);
			Assert.Equal(SBWebDAVCommon.__Global.wdpcRead | SBWebDAVCommon.__Global.wdpcWriteContent, Set.Value);
		}

		// Make a collection, list it, copy, move and rename in it, set and read a dead property, delete
		[Fact]
		public void Client_browses_and_manages_a_collection()
		{
			TElWebDAVClient C = Client();
			C.CreateCollection(Base + "docs/");
			Assert.True(Directory.Exists(Path.Combine(Root, "docs")));
			File.WriteAllText(Path.Combine(Root, "docs", "a.txt"), "alpha");

			C.CopyObject(Base + "docs/a.txt", Base + "docs/b.txt");
			C.MoveObject(Base + "docs/b.txt", Base + "docs/c.txt");
			C.Rename(Base + "docs/c.txt", "d.txt");
			Assert.Equal("alpha", File.ReadAllText(Path.Combine(Root, "docs", "d.txt")));
			Assert.False(File.Exists(Path.Combine(Root, "docs", "b.txt")));

			TElWebDAVObjectList Objects = new TElWebDAVObjectList();
			C.List(Base + "docs/", Objects);
			string Names = "";
			for (int i = 0; i < Objects.Count; i++)
				if (!Objects[i].Collection)
					Names += Objects[i].DisplayName + "=" + Objects[i].ContentLength + ";";
			Assert.Contains("a.txt=5;", Names);
			Assert.Contains("d.txt=5;", Names);
			Assert.Equal(5, C.GetFileSize(Base + "docs/a.txt"));
			C.UseOptionsForExistenceCheck = true;
			Assert.True(C.DirectoryExists(Base + "docs/"));
			Assert.False(C.DirectoryExists(Base + "docs/a.txt"));

			C.SetProperty(Base + "docs/a.txt", new TElWebDAVPropertyInfo("urn:test", "colour", "blue"));
			TElWebDAVPropertyInfoList Props = new TElWebDAVPropertyInfoList();
			Props.Add(new TElWebDAVPropertyInfo("urn:test", "colour", ""));
			C.ReadProperties(Base + "docs/a.txt", Props);
			Assert.Equal("blue", Props[0].Value);
			Assert.Equal("5", C.ReadProperty(Base + "docs/a.txt", "getcontentlength").Value);

			C.DeleteObject(Base + "docs/d.txt");
			Assert.False(File.Exists(Path.Combine(Root, "docs", "d.txt")));
			Assert.Throws<EElWebDAVClientError>(() => C.CopyObject(Base + "missing.txt", Base + "x.txt"));
		}

		// A locked resource refuses a write without its token; the token's holder refreshes and unlocks it
		[Fact]
		public void Locked_resource_takes_writes_only_with_its_token()
		{
			TElWebDAVClient C = Client();
			File.WriteAllText(Path.Combine(Root, "l.txt"), "x");
			TElWebDAVLock Lock = C.Lock(Base + "l.txt", "tester", TSBWebDAVLockScope.wlsExclusive, TSBWebDAVDepth.wddZero, 300);
			Assert.StartsWith("<urn:uuid:", Lock.Token);
			Assert.Throws<EElWebDAVClientError>(() => C.DeleteObject(Base + "l.txt"));
			C.RefreshLock(Base + "l.txt", Lock);
			C.Unlock(Base + "l.txt", Lock);
			C.DeleteObject(Base + "l.txt");
			Assert.False(File.Exists(Path.Combine(Root, "l.txt")));
		}

		// Upload and Download start behind the licence check; the transfer they make goes through the client's HTTP transport
		[Fact]
		public void Transfers_refuse_without_a_licence_key_and_move_data_through_the_transport()
		{
			TElWebDAVClient C = Client();
			Assert.Throws<SBUtils.EElLicenseError>(() => C.Upload(new MemoryStream(new byte[] { 1 }), Base + "u.bin"));
			Assert.Throws<SBUtils.EElLicenseError>(() => C.Download(Base + "u.bin", new MemoryStream(), 0));

			byte[] Data = Encoding.ASCII.GetBytes("uploaded through the WebDAV transport");
			Assert.InRange(C.HTTPSWebDAVClient.Put(Base + "u.bin", Data), 200, 299);
			MemoryStream Got = new MemoryStream();
			C.HTTPSWebDAVClient.OutputStream = Got;
			Assert.Equal(200, C.HTTPSWebDAVClient.Get(Base + "u.bin"));
			Assert.Equal(Data, Got.ToArray());
		}
	}
}
