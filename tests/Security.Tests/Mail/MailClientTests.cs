using System;
using System.IO;
using System.Linq;
using System.Reflection.Emit;
using System.Text;
using System.Threading;
using SBIMAPClient;
using SBPOP3Client;
using SBSimpleSSL;
using SBUtils;
using Xunit;

namespace Security.Tests.Mail
{
	public class MailClientTests
	{
		const string Letter = "From: bob@example.com\r\nTo: alice@example.com\r\nSubject: Tea\r\n\r\nTea at five?\r\nBob\r\n";

		/// <summary>Connects as TElCustomSimpleSSLClient.Open, the step that the clients' Open takes after its licence check.</summary>
		static void Connect(TElCustomSimpleSSLClient c, int Port)
		{
			c.Address = "127.0.0.1";
			c.Port = Port;
			c.SocketTimeout = 5000;
			var m = new DynamicMethod("BaseOpen", null, new[] { typeof(TElCustomSimpleSSLClient) }, typeof(MailClientTests).Module, true);
			var il = m.GetILGenerator();
			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Call, typeof(TElCustomSimpleSSLClient).GetMethod("Open", Type.EmptyTypes));
			il.Emit(OpCodes.Ret);
			((Action<TElCustomSimpleSSLClient>)m.CreateDelegate(typeof(Action<TElCustomSimpleSSLClient>)))(c);
		}

		static void Login(TElIMAPClient c, int Port)
		{
			Connect(c, Port);
			// The rest of TElIMAPClient.Open: the greeting, then CAPABILITY.
			c.FState = TSBIMAPState.imapNotAuthenticated;
			c.ReceiveLine();
			c.FTagCounter = 1;
			c.InternalGetCapabilities();
			c.Username = Dovecot.User;
			c.Password = Dovecot.Password;
			c.Login();
		}

		[Fact]
		public void OpenIsRefusedWithoutALicence()
		{
			using (var server = new Dovecot())
			using (var imap = new TElIMAPClient())
			using (var pop3 = new TElPOP3Client())
			{
				imap.Address = pop3.Address = "127.0.0.1";
				imap.Port = server.ImapPort;
				pop3.Port = server.Pop3Port;
				Assert.Throws<EElLicenseError>(() => imap.Open());
				Assert.Throws<EElLicenseError>(() => pop3.Open());
			}
		}

		[Fact]
		public void ImapLoginAppendSelectFetchStoreIdleAgainstDovecot()
		{
			using (var server = new Dovecot())
			using (var c = new TElIMAPClient())
			{
				Login(c, server.ImapPort);
				Assert.Equal(TSBIMAPState.imapAuthenticated, c.FState);

				// Mailbox names go in IMAP's modified UTF-7 and come back decoded.
				c.CreateBox("Tea & Café");
				var boxes = new TElIMAPMailBoxesList();
				c.List("", "*", boxes);
				Assert.Contains("Tea & Café", Enumerable.Range(0, boxes.Count).Select(i => boxes.Get(i).Name));

				c.Append("INBOX", 0, new MemoryStream(Encoding.ASCII.GetBytes(Letter)));
				Assert.Equal(1, c.SelectBox("INBOX").TotalMessages);
				Assert.Equal("INBOX", c.MailBox);
				var body = c.Fetch(1, 1, false, "BODY[]");
				Assert.Equal(Letter, body[0]["BODY[]"].Value);

				c.Store(1, 1, false, TSBIMAPStoreFlagsOperation.imapAddFlags, SBIMAPClient.__Global.imapFlaggedFlag, false, null);
				var flags = c.Fetch(1, 1, false, "FLAGS");
				Assert.Equal(SBIMAPClient.__Global.imapFlaggedFlag, (short)(flags[0]["FLAGS"].Flags & SBIMAPClient.__Global.imapFlaggedFlag));

				// IDLE: a handler starts it; another session's append comes in as EXISTS.
				var got = new ManualResetEvent(false);
				c.OnIdle += (s, u) => { if (u.MailBoxState.TotalMessages == 2) got.Set(); };
				using (var other = new TElIMAPClient())
				{
					Login(other, server.ImapPort);
					other.Append("INBOX", 0, new MemoryStream(Encoding.ASCII.GetBytes(Letter)));
					other.Close();
				}
				Assert.True(got.WaitOne(5000));
				Assert.Equal(2, c.Fetch(1, 2, false, "FLAGS").Count);
				// a letter with no body comes as the empty literal {0}, beside its FLAGS
				c.Append("INBOX", 0, new MemoryStream(Encoding.ASCII.GetBytes("Subject: Empty\r\n\r\n")));
				var empty = c.Fetch(3, 3, false, "BODY[TEXT]")[0];
				Assert.Equal("", empty["BODY[TEXT]"].Value);
				Assert.Equal(SBIMAPClient.__Global.imapSeenFlag, (short)(empty["FLAGS"].Flags & SBIMAPClient.__Global.imapSeenFlag));
				c.Close();
			}
		}

		// Quoted values and literals are unescaped once; a FETCH list with literals inside gives its items
		[Fact]
		public void FetchValuesKeepBackslashesAndQuotes()
		{
			const string Escaped = "From: \"Bob \\\"B\\\"\" <bob@example.com>\r\nSubject: He said \"hi\" in C:\\temp\\new\r\n\r\nPath C:\\temp\\new\r\n";
			using (var server = new Dovecot(Escaped))
			using (var c = new TElIMAPClient())
			{
				Login(c, server.ImapPort);
				c.SelectBox("INBOX");
				var r = c.Fetch(1, 1, false, "RFC822.SIZE BODY[] BODY[TEXT] BODY[HEADER.FIELDS (SUBJECT)] ENVELOPE")[0];
				Assert.Equal(Escaped, r["BODY[]"].Value);
				Assert.Equal("Path C:\\temp\\new\r\n", r["BODY[TEXT]"].RawValue);
				Assert.StartsWith("Subject: He said \"hi\" in C:\\temp\\new", r["BODY[HEADER.FIELDS (SUBJECT)]"].Value);
				Assert.Equal(Escaped.Length, r["RFC822.SIZE"].Number);
				// the envelope (date, subject, from...) came with the subject and each name as a literal
				var envelope = new SBIMAPUtils.TElIMAPParser(r["ENVELOPE"].Value);
				Assert.Equal("", envelope.NextToken());
				Assert.Equal("He said \"hi\" in C:\\temp\\new", envelope.NextToken());
				var from = new SBIMAPUtils.TElIMAPParser(new SBIMAPUtils.TElIMAPParser(envelope.NextToken()).NextToken());
				Assert.Equal("Bob \"B\"", from.NextToken());
				var whole = new MemoryStream();
				c.FetchMessage(1, false, whole);
				Assert.Equal(Escaped, Encoding.ASCII.GetString(whole.ToArray()));
				c.Close();
			}
		}

		[Fact]
		public void Pop3LoginListUidlRetrieveTopDeleteAgainstDovecot()
		{
			using (var server = new Dovecot(Letter))
			{
				using (var c = new TElPOP3Client())
				{
					Connect(c, server.Pop3Port);
					c.ReceiveLine();
					c.InternalGetCapabilities(false);
					c.Username = Dovecot.User;
					c.Password = Dovecot.Password;
					c.Login();
					var list = c.GetMessageList();
					Assert.Single(list);
					Assert.Equal(1, list[0].Index);
					Assert.Single(c.GetMessageIDList());

					var whole = new MemoryStream();
					c.ReceiveMessage(1, whole);
					Assert.Contains("Tea at five?\r\nBob", Encoding.ASCII.GetString(whole.ToArray()));
					Assert.Equal(list[0].Size, whole.Length);
					var top = new MemoryStream();
					c.ReceiveMessageLines(1, 0, top);
					string head = Encoding.ASCII.GetString(top.ToArray());
					Assert.Contains("Subject: Tea", head);
					Assert.DoesNotContain("Tea at five?", head);

					c.DeleteMessage(1);
					c.Close();
				}
				using (var c = new TElPOP3Client())
				{
					Connect(c, server.Pop3Port);
					c.ReceiveLine();
					c.Username = Dovecot.User;
					c.Password = Dovecot.Password;
					c.Login();
					Assert.Equal(0, c.GetMessageCount());
					c.Close();
					// SASL PLAIN enabled once serves a login after a reconnect too
					c.set_Authorization((short)TSBPOP3AuthorizationKind.Authorization_SASL, true);
					c["PLAIN"] = true;
					for (int i = 0; i < 2; i++)
					{
						Connect(c, server.Pop3Port);
						c.ReceiveLine();
						c.InternalGetCapabilities(false);
						c.Login();
						Assert.Equal(0, c.GetMessageCount());
						c.Close();
					}
				}
			}
		}
	}
}
