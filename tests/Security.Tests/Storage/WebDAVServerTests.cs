using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SBHTTPSServer;
using SBWebDAVClient;
using SBWebDAVCommon;
using SBWebDAVServer;
using SBHTTPSWebDAVClient;
using Xunit;

namespace Security.Tests.Storage
{
	/// <summary>
	/// The WebDAV server (047) serving a temporary folder through the disk adapter, its locks in
	/// the memory lock list, on a loopback socket (the host's part: one connection after another),
	/// with the WebDAV client (045) as its peer.
	/// </summary>
	public class WebDAVServerTests : IDisposable
	{
		readonly string Root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "storage-davsrv-" + Guid.NewGuid().ToString("N"));
		readonly TElWebDAVMemoryLockList Locks = new TElWebDAVMemoryLockList();
		readonly TcpListener Listener = new TcpListener(IPAddress.Loopback, 0);
		readonly string Base;
		Exception Failure;
		/// <summary>The host's settings for each connection's server, before Open and after it (Open registers the standard properties).</summary>
		Action<TElWebDAVServer> Setup = S => { }, Started = S => { };

		public WebDAVServerTests()
		{
			Directory.CreateDirectory(Root);
			Listener.Start();
			Base = "http://127.0.0.1:" + ((IPEndPoint)Listener.LocalEndpoint).Port + "/";
		}

		public void Dispose()
		{
			Listener.Stop();
			Directory.Delete(Root, true);
			File.Delete(Root + ".txt");
		}

		/// <summary>
		/// Serves each connection with a new server on the shared folder and lock list; PastLicence
		/// starts each request behind the licence check, as IntProcessHeaders goes on after it.
		/// </summary>
		void Serve(bool PastLicence)
		{
			new Thread(() =>
			{
				for (int n = 0; n < 50; n++)
				{
					Socket Sock;
					try { Sock = Listener.AcceptSocket(); } catch (Exception) { return; }
					new Thread(() => Connection(Sock, PastLicence)) { IsBackground = true }.Start();
				}
			}) { IsBackground = true }.Start();
		}

		void Connection(Socket Sock, bool PastLicence)
		{
			var S = new TElWebDAVServer();
			S.FileSystemAdapter = new SBDiskFSAdapter.TElDiskFileSystemAdapter { BasePath = Root };
			S.GlobalLockList = Locks;
			S.OnSend += (o, b) => { try { Sock.Send(b); } catch (SocketException) { } };
			S.OnReceive += (object o, ref byte[] b, int m, out int w) => { try { w = Sock.Receive(b, 0, m, SocketFlags.None); } catch (SocketException) { w = 0; } };
			if (PastLicence)
			{
				S.FHTTPSServer.OnRequestHeadersReceived -= S.DoRequestHeadersReceived;
				S.FHTTPSServer.OnRequestHeadersReceived += (object o, TElHTTPServerRequestParams r, ref bool a) => S.IntProcessLicensedHeaders(r, true, ref a);
			}
			try
			{
				Setup(S);
				S.Open();
				Started(S);
				while (Sock.Poll(5000000, SelectMode.SelectRead) && Sock.Available > 0)
					S.DataAvailable();
			}
			catch (Exception E)
			{
				Failure = E;
			}
			Sock.Close();
		}

		TElWebDAVClient Client()
		{
			return new TElWebDAVClient { HTTPSWebDAVClient = new TElHTTPSWebDAVClient(), BaseURL = Base };
		}

		// MKCOL, PUT, PROPFIND (the client's List, DirectoryExists, FileExists), GET, COPY, DELETE of a folder served over WebDAV
		[Fact]
		public void Server_serves_a_folder_to_the_WebDAV_client()
		{
			Serve(true);
			TElWebDAVClient C = Client();
			C.CreateCollection(Base + "docs/");
			Assert.True(Directory.Exists(Path.Combine(Root, "docs")));
			byte[] Data = Encoding.ASCII.GetBytes("served by the WebDAV server");
			Assert.Equal(201, C.HTTPSWebDAVClient.Put(Base + "docs/a.txt", Data));
			Assert.Equal(Data, File.ReadAllBytes(Path.Combine(Root, "docs", "a.txt")));
			// A full PUT whose If-Match is the file's ETag replaces all of it (mended: the old trailing bytes stayed)
			Assert.Equal(201, C.HTTPSWebDAVClient.Put(Base + "docs/m.txt", Data));
			TElHTTPSWebDAVClient Conditional = new TElHTTPSWebDAVClient();
			Conditional.RequestParameters.IfMatch = "\"" + C.ReadProperty(Base + "docs/m.txt", "getetag").Value + "\"";
			Conditional.Put(Base + "docs/m.txt", Encoding.ASCII.GetBytes("short"));
			Assert.Equal("short", File.ReadAllText(Path.Combine(Root, "docs", "m.txt")));

			TElWebDAVObjectList Objects = new TElWebDAVObjectList();
			C.List(Base + "docs/", Objects);
			string Names = "";
			for (int i = 0; i < Objects.Count; i++)
				Names += Objects[i].DisplayName + "=" + (Objects[i].Collection ? "dir" : Objects[i].ContentLength.ToString()) + ";";
			Assert.Contains("a.txt=" + Data.Length + ";", Names);
			C.UseOptionsForExistenceCheck = true;
			Assert.True(C.DirectoryExists(Base + "docs/"));
			Assert.False(C.DirectoryExists(Base + "none/"));
			Assert.False(C.FileExists(Base + "docs/none.txt"));
			// Names that need escaping are found as any other, by OPTIONS and by HEAD (which 047 answers on a folder with 405)
			C.CreateCollection(Base + "docs/my docs/");
			Assert.Equal(201, C.HTTPSWebDAVClient.Put(Base + "docs/my%20notes.txt", Data));
			Assert.True(C.DirectoryExists(Base + "docs/my docs/"));
			Assert.True(C.FileExists(Base + "docs/my notes.txt"));
			C.UseOptionsForExistenceCheck = false;
			Assert.True(C.FileExists(Base + "docs/my notes.txt"));
			// A copy keeps the source's tags (its ETag among them), as a move does
			C.CopyObject(Base + "docs/a.txt", Base + "docs/b.txt");
			Assert.Equal(C.ReadProperty(Base + "docs/a.txt", "getetag").Value, C.ReadProperty(Base + "docs/b.txt", "getetag").Value);

			MemoryStream Got = new MemoryStream();
			C.HTTPSWebDAVClient.OutputStream = Got;
			Assert.Equal(200, C.HTTPSWebDAVClient.Get(Base + "docs/a.txt"));
			Assert.Equal(Data, Got.ToArray());
			Assert.Equal(404, C.HTTPSWebDAVClient.Get(Base + "docs/none.txt"));
			// No request path, nor a COPY's Destination, reaches the file beside the served folder
			File.WriteAllText(Root + ".txt", "beside");
			string Up = Base + "../" + Path.GetFileName(Root) + ".txt";
			Assert.Equal(404, C.HTTPSWebDAVClient.Get(Up));
			Assert.Equal(404, C.HTTPSWebDAVClient.Get(Up.Replace("..", "%2e%2e")));
			Assert.Equal(201, C.HTTPSWebDAVClient.Put(Up, Data));
			Assert.Equal(204, C.HTTPSWebDAVClient.Copy(Base + "docs/a.txt", Up, TSBWebDAVDepth.wddZero, true));
			Assert.Equal("beside", File.ReadAllText(Root + ".txt"));
			C.DeleteObject(Base + "docs/");
			Assert.False(Directory.Exists(Path.Combine(Root, "docs")));
			Assert.Null(Failure);
		}

		// A lock in the memory lock list refuses a delete without its token until the holder unlocks
		[Fact]
		public void Lock_keeps_others_out_until_unlocked()
		{
			Serve(true);
			File.WriteAllText(Path.Combine(Root, "l.txt"), "x");
			TElWebDAVClient C = Client();
			TElWebDAVLock Lock = C.Lock(Base + "l.txt", "tester", TSBWebDAVLockScope.wlsExclusive, TSBWebDAVDepth.wddZero, 300);
			Assert.StartsWith("<opaquelocktoken:", Lock.Token);
			Assert.NotNull(Locks.Find(Lock.Token.Trim('<', '>')));
			// Refused as a 207 multistatus that reports 423 Locked for the resource
			TElHTTPSWebDAVClient Other = new TElHTTPSWebDAVClient { OutputStream = new MemoryStream() };
			Assert.Equal(207, Other.Delete(Base + "l.txt"));
			Assert.Contains("423 Locked", Encoding.UTF8.GetString(((MemoryStream)Other.OutputStream).ToArray()));
			Assert.True(File.Exists(Path.Combine(Root, "l.txt")));
			C.Unlock(Base + "l.txt", Lock);
			Assert.Null(Locks.Find(Lock.Token.Trim('<', '>')));
			Client().DeleteObject(Base + "l.txt");
			Assert.False(File.Exists(Path.Combine(Root, "l.txt")));
			Assert.Null(Failure);
		}

		// Principals of the in-memory backend listed by the client, an ACL set and read back
		// through the host's handlers, a custom dead property set and read, a custom live one read
		[Fact]
		public void ACL_principals_and_custom_properties()
		{
			var Backend = new TElWebDAVPrincipalMemoryBackend();
			Backend.AddPrincipal(new TElWebDAVInMemoryPrincipal { Username = "alice" });
			Backend.AddPrincipal(new TElWebDAVInMemoryPrincipal { Username = "bob" });
			var Acls = new Dictionary<string, TElWebDAVACE>();
			Setup = S =>
			{
				S.ACLOptions.UseACL = true;
				S.ACLOptions.PrincipalBackend = Backend;
				S.ACLOptions.OnSetACL += (object o, string URL, SBWebDAVServer.TElWebDAVPrincipal P, ArrayList L, ref TSBWebDAVACLError E, ref int Code) =>
				{
					var A = (TElWebDAVACE)L[0];
					lock (Acls) Acls[URL] = new TElWebDAVACE { PrincipalType = A.PrincipalType, Value = A.Value, Grant = A.Grant };
				};
				S.ACLOptions.OnGetACL += (object o, string URL, SBWebDAVServer.TElWebDAVPrincipal P, ArrayList L, ref bool Own) =>
				{
					lock (Acls) if (Acls.ContainsKey(URL)) L.Add(Acls[URL]);
				};
			};
			Started = S =>
			{
				S.AddProperty(new TElWebDAVProperty(S, "urn:example:props", "color", false, false, false, false, false, false, false, true));
				var Live = new TElWebDAVProperty(null, "urn:example:props", "served-by", true, true, false, false, false, false, false, false);
				Live.OnReadValue += (object o, string URL, string NS, string Name, ref string Value, SBXMLCore.TElXMLDOMElement E, ref bool Ok) => { Value = "host:" + URL; Ok = true; };
				S.AddProperty(Live);
			};
			Serve(true);
			Directory.CreateDirectory(Path.Combine(Root, "docs"));
			TElWebDAVClient C = Client();

			var Principals = new SBWebDAVClient.TElWebDAVPrincipalList();
			C.ListPrincipals(Base + "users/", Principals, TSBWebDAVDepth.wddOne);
			string Names = "";
			for (int i = 0; i < Principals.Count; i++)
				Names += Principals[i].DisplayName + "=" + Principals[i].URL + ";";
			Assert.Contains("alice=/users/alice/;", Names);
			Assert.Contains("bob=/users/bob/;", Names);

			var Acl = new TElWebDAVACL();
			Acl.Add(new TElWebDAVACE { PrincipalType = TSBPrincipalType.wptHref, Value = "/users/alice/", Grant = (short)SBWebDAVCommon.__Global.wdpcRead });
			C.SetAcl(Base + "docs/", Acl);
			var Got = new TElWebDAVACL();
			C.GetAcl(Base + "docs/", Got);
			Assert.Equal(1, Got.Count);
			Assert.Equal("/users/alice/", Got[0].Value);
			Assert.Equal(SBWebDAVCommon.__Global.wdpcRead, Got[0].Grant);
			C.SetProperty(Base + "docs/", new TElWebDAVPropertyInfo("urn:example:props", "color", "blue"));
			var Props = new TElWebDAVPropertyInfoList();
			Props.Add(new TElWebDAVPropertyInfo("urn:example:props", "color", ""));
			Props.Add(new TElWebDAVPropertyInfo("urn:example:props", "served-by", ""));
			C.ReadProperties(Base + "docs/", Props);
			Assert.Equal("blue", Props[0].Value);
			Assert.Equal("host:/docs/", Props[1].Value);
			// PROPPATCH of a property no handler serves answers 404 for it, of a protected live one 403
			string Patch(string Name)
			{
				var L = new TElWebDAVPropertyInfoList();
				L.Add(new TElWebDAVPropertyInfo("urn:example:props", Name, "x"));
				C.HTTPSWebDAVClient.OutputStream = new MemoryStream();
				Assert.Equal(207, C.HTTPSWebDAVClient.PropPatch(Base + "docs/", L, null));
				return Encoding.UTF8.GetString(((MemoryStream)C.HTTPSWebDAVClient.OutputStream).ToArray());
			}
			Assert.Contains("404 Not Found", Patch("shape"));
			Assert.Contains("403 Forbidden", Patch("served-by"));
			Assert.Null(Failure);
		}

		// An address book made by the client's extended MKCOL (the server's CreateAddressBook), a
		// vCard uploaded and found by an addressbook-query REPORT; a calendar made by the host's
		// CreateCalendar, an event put and found by a calendar-query REPORT, and a free-busy-query
		// answered by the host's handler
		[Fact]
		public void CardDAV_and_CalDAV_collections_and_reports()
		{
			var Books = new List<string>();
			var Calendars = new List<string>();
			Setup = S =>
			{
				S.CardDAVOptions.UseCardDAV = true;
				S.CardDAVOptions.OnSetAsAddressBook += (object o, string URL, SBWebDAVServer.TElWebDAVPrincipal P, ref bool Ok) => { lock (Books) Books.Add(URL.TrimEnd('/')); Ok = true; };
				S.CardDAVOptions.OnCheckIfAddressBook += (object o, string URL, ref bool Ok) => { lock (Books) Ok = Books.Contains(URL.TrimEnd('/')); };
				S.CalDAVOptions.UseCalDAV = true;
				S.CalDAVOptions.OnSetAsCalendar += (object o, string URL, SBWebDAVServer.TElWebDAVPrincipal P, ref bool Ok) => { lock (Calendars) Calendars.Add(URL.TrimEnd('/')); Ok = true; };
				S.CalDAVOptions.OnCheckIfCalendar += (object o, string URL, ref bool Ok) => { lock (Calendars) Ok = Calendars.Contains(URL.TrimEnd('/')); };
				S.CalDAVOptions.OnCalculateFreeBusy += (o, URL, Start, End) =>
				{
					var Busy = new SBVCard.TElVCalendar();
					Busy.LoadFromString("BEGIN:VCALENDAR\r\nVERSION:2.0\r\nBEGIN:VFREEBUSY\r\nFREEBUSY:20270105T090000Z/20270105T100000Z\r\nEND:VFREEBUSY\r\nEND:VCALENDAR\r\n");
					return Busy;
				};
			};
			Serve(true);
			var Host = new TElWebDAVServer { FileSystemAdapter = new SBDiskFSAdapter.TElDiskFileSystemAdapter { BasePath = Root } };
			Setup(Host);
			Host.Open();
			Host.CreateCalendar("/work/", "Work", null);
			Assert.Contains("/work", Calendars);

			TElWebDAVClient C = Client();
			C.CreateAddressBook(Base + "contacts/", "Contacts", "Friends");
			Assert.Contains("/contacts", Books);
			string ETag = "";
			C.UploadVCard(Base + "contacts/bob.vcf", new MemoryStream(Encoding.UTF8.GetBytes("BEGIN:VCARD\r\nVERSION:3.0\r\nFN:Bob Builder\r\nN:Builder;Bob;;;\r\nEND:VCARD\r\n")), ref ETag);
			C.UploadVCard(Base + "contacts/eve.vcf", new MemoryStream(Encoding.UTF8.GetBytes("BEGIN:VCARD\r\nVERSION:3.0\r\nFN:Eve Adams\r\nN:Adams;Eve;;;\r\nEND:VCARD\r\n")), ref ETag);
			var Filter = new TElCardDavFilter();
			Filter.LoadFromXML(Xml("<C:filter xmlns:C=\"urn:ietf:params:xml:ns:carddav\"><C:prop-filter name=\"FN\"><C:text-match match-type=\"starts-with\">Bob</C:text-match></C:prop-filter></C:filter>"));
			var Props = new TElWebDAVPropertyInfoList();
			Props.Add(new TElWebDAVPropertyInfo("DAV:", "getetag", ""));
			object Ctx = null;
			Assert.True(C.AddressBookQueryFirst(ref Ctx, Base + "contacts/", Props, new SBStringList.TElStringList(), Filter, 10));
			string Found = Props.Find("urn:ietf:params:xml:ns:carddav", "address-data").Value;
			Assert.False(C.AddressBookQueryNext(Ctx, Props));
			C.AddressBookQueryClose(Ctx);
			Assert.Contains("FN:Bob Builder", Found);

			var H = new TElHTTPSWebDAVClient { OutputStream = new MemoryStream() };
			Assert.Equal(201, H.Put(Base + "work/meeting.ics", "BEGIN:VCALENDAR\r\nVERSION:2.0\r\nBEGIN:VEVENT\r\nUID:m1\r\nDTSTART:20270105T090000Z\r\nDTEND:20270105T100000Z\r\nSUMMARY:Planning\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n"));
			// An event given a DURATION with a time part instead of DTEND (mended: such a duration was refused)
			Assert.Equal(201, H.Put(Base + "work/standup.ics", "BEGIN:VCALENDAR\r\nVERSION:2.0\r\nBEGIN:VEVENT\r\nUID:s1\r\nDTSTART:20270301T090000Z\r\nDURATION:PT1H\r\nSUMMARY:Standup\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n"));
			string Report(string Body, int Status = 207)
			{
				H.OutputStream = new MemoryStream();
				H.RequestParameters.CustomHeaders.Clear();
				H.RequestParameters.CustomHeaders.Add("Depth: 1");
				Assert.Equal(Status, H.CustomRequest(Base + "work/", "REPORT", new MemoryStream(Encoding.UTF8.GetBytes(Body)), false));
				return Encoding.UTF8.GetString(((MemoryStream)H.OutputStream).ToArray());
			}
			string Range(string From, string To) { return "<C:time-range start=\"" + From + "\" end=\"" + To + "\"/>"; }
			string Query(string From, string To) { return Report("<C:calendar-query xmlns:D=\"DAV:\" xmlns:C=\"urn:ietf:params:xml:ns:caldav\"><D:prop><D:getetag/><C:calendar-data/></D:prop><C:filter><C:comp-filter name=\"VCALENDAR\"><C:comp-filter name=\"VEVENT\">" + Range(From, To) + "</C:comp-filter></C:comp-filter></C:filter></C:calendar-query>"); }
			Assert.Contains("SUMMARY:Planning", Query("20270101T000000Z", "20270201T000000Z"));
			Assert.DoesNotContain("meeting.ics", Query("20270201T000000Z", "20270301T000000Z"));
			Assert.Contains("SUMMARY:Standup", Query("20270301T093000Z", "20270301T120000Z"));
			// A calendar-query with neither prop, propname nor allprop is refused
			Report("<C:calendar-query xmlns:C=\"urn:ietf:params:xml:ns:caldav\"><C:filter><C:comp-filter name=\"VCALENDAR\"/></C:filter></C:calendar-query>", 400);
			Assert.Contains("FREEBUSY:20270105T090000Z/20270105T100000Z", Report("<C:free-busy-query xmlns:C=\"urn:ietf:params:xml:ns:caldav\">" + Range("20270101T000000Z", "20270201T000000Z") + "</C:free-busy-query>", 200));
			Assert.Null(Failure);
		}

		static SBXMLCore.TElXMLDOMElement Xml(string Text)
		{
			var Doc = new SBXMLCore.TElXMLDOMDocument();
			Doc.LoadFromStream(new MemoryStream(Encoding.UTF8.GetBytes(Text)));
			return Doc.DocumentElement;
		}

		// Every request passes the licence check first: with no licence key the server refuses it
		[Fact]
		public void Server_refuses_requests_without_a_licence_key()
		{
			Serve(false);
			Assert.ThrowsAny<Exception>(() => Client().CreateCollection(Base + "docs/"));
			Assert.IsType<SBUtils.EElLicenseError>(Failure);
			Assert.False(Directory.Exists(Path.Combine(Root, "docs")));
		}
	}
}
