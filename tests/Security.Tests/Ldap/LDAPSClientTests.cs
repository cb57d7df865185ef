using System;
using System.Reflection;
using SBLDAPSClient;
using SBLDAPSCore;
using SBUtils;
using Xunit;

namespace Security.Tests.Ldap
{
	public class LDAPSClientTests
	{
		/// <summary>
		/// What TElLDAPSClient.SendRequest does after its licence check: the message goes out
		/// through the simple-SSL client's SendData and the next message ID is taken.
		/// </summary>
		static void Send(TElLDAPSClient c, TElLDAPMessage m)
		{
			byte[] buf = null;
			int len = 0;
			m.SaveToBuffer(ref buf, 0, ref len);
			buf = new byte[len];
			m.SaveToBuffer(ref buf, 0, ref len);
			c.SendData(buf, len);
			var id = typeof(TElLDAPSClient).GetField("FCurrentMessageID", BindingFlags.NonPublic | BindingFlags.Instance);
			id.SetValue(c, (int)id.GetValue(c) + 1);
		}

		static int NextID(TElLDAPSClient c)
		{
			return (int)typeof(TElLDAPSClient).GetField("FCurrentMessageID", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(c);
		}

		static TElLDAPResponse Receive(TElLDAPSClient c)
		{
			var resp = new TElLDAPResponse();
			object[] args = { resp };
			typeof(TElLDAPSClient).GetMethod("GetResponse", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, args);
			return (TElLDAPResponse)args[0];
		}

		static int Result(TElLDAPResponse r)
		{
			Assert.Equal(1, r.Count);
			return ((TElLDAPResultMessage)r[0]).ResultCode;
		}

		[Fact]
		public void BindIsRefusedWithoutALicence()
		{
			using (var server = new Slapd())
			using (var c = new TElLDAPSClient())
			{
				c.Address = "127.0.0.1";
				c.Port = server.Port;
				c.LDAPDN = Slapd.Admin;
				c.Password = Slapd.Secret;
				Assert.Throws<EElLicenseError>(() => c.Bind());
			}
		}

		[Fact]
		public void BindAddModifySearchDeleteAgainstSlapd()
		{
			using (var server = new Slapd())
			using (var c = new TElLDAPSClient())
			{
				c.Address = "127.0.0.1";
				c.Port = server.Port;
				c.Open();
				Send(c, new TElLDAPSimpleBindMessage(NextID(c), Slapd.Admin, Slapd.Secret));
				var bind = Receive(c);
				Assert.True(((TElLDAPBindResponseMessage)bind[0]).Success);

				string dn = "cn=Ann Lee,ou=people," + Slapd.Base;
				Send(c, new TElLDAPAddMessage(NextID(c), dn, new[] {
					SBLDAPSCore.__Global.AttrFromString("objectClass", "inetOrgPerson"),
					SBLDAPSCore.__Global.AttrFromString("cn", "Ann Lee"),
					SBLDAPSCore.__Global.AttrFromString("sn", "Lee"),
					SBLDAPSCore.__Global.AttrFromString("mail", "ann@example.com") }));
				Assert.Equal(0, Result(Receive(c)));

				Send(c, new TElLDAPModifyMessage(NextID(c), dn, new[] {
					SBLDAPSCore.__Global.AttrFromString("mail", "ann.lee@example.com", TSBLDAPModifyOperation.moReplace),
					SBLDAPSCore.__Global.AttrFromString("title", "Engineer", TSBLDAPModifyOperation.moAdd) }));
				Assert.Equal(0, Result(Receive(c)));

				var filter = new TElLDAPSSearchFilter(TSBLDAPSLogicalOperator.loAnd, "objectClass", TSBLDAPSEquality.leEqual, "inetOrgPerson");
				filter.AddCondition(TSBLDAPSLogicalOperator.loAnd, "sn", TSBLDAPSEquality.leContains, "e");
				Assert.Equal("(&(objectClass=inetOrgPerson)(sn=*e*))", filter.ToString());
				Send(c, new TElLDAPSearchMessage(NextID(c), Slapd.Base, TSBLDAPScope.scSubTree, filter.ToString(), new[] { "mail", "title" }, false));
				var found = Receive(c);
				Assert.Equal(2, found.Count);
				Assert.IsType<TElLDAPSearchEntryMessage>(found[0]);
				var entry = (TElLDAPSearchEntryMessage)found[0];
				Assert.Equal(dn, entry.ObjectName);
				string types = ""; for (int i = 0; i < entry.Count; i++) types += entry[i].Type_ + ";";
				Assert.True(entry.get_ByType("mail") != null, types);
				Assert.Equal("ann.lee@example.com", entry.get_ByType("mail")[0].ToString());
				Assert.Equal("Engineer", entry.get_ByType("title")[0].ToString());
				Assert.Equal(0, ((TElLDAPResultMessage)found[1]).ResultCode);
				// A substring filter keeps its final part: "*ee" matches Lee, "*xx" nothing.
				Send(c, new TElLDAPSearchMessage(NextID(c), Slapd.Base, TSBLDAPScope.scSubTree, "(sn=*ee)", new string[0], false));
				Assert.Equal(2, Receive(c).Count);
				Send(c, new TElLDAPSearchMessage(NextID(c), Slapd.Base, TSBLDAPScope.scSubTree, "(sn=*xx)", new string[0], false));
				Assert.Equal(1, Receive(c).Count);

				Send(c, new TElLDAPModifyMessage(NextID(c), "cn=Nobody,ou=people," + Slapd.Base, new[] {
					SBLDAPSCore.__Global.AttrFromString("mail", "x", TSBLDAPModifyOperation.moReplace) }));
				Assert.Equal(32, Result(Receive(c)));

				Send(c, new TElLDAPDeleteMessage(NextID(c), dn));
				Assert.Equal(0, Result(Receive(c)));
				Send(c, new TElLDAPSearchMessage(NextID(c), Slapd.Base, TSBLDAPScope.scSubTree, "(cn=Ann Lee)", new string[0], false));
				Assert.Equal(1, Receive(c).Count);
				c.Close(false);
			}
		}

		[Fact]
		public void SearchFilterNestsOnOperatorChangeAndEscapes()
		{
			var f = new TElLDAPSSearchFilter();
			Assert.Equal("", f.ToString());
			f.AddCondition(TSBLDAPSLogicalOperator.loAnd, "cn", TSBLDAPSEquality.leEqual, "a*b");
			Assert.Equal("(cn=a\\2ab)", f.ToString());
			f.AddCondition(TSBLDAPSLogicalOperator.loAnd, "mail", TSBLDAPSEquality.leAny);
			f.AddCondition(TSBLDAPSLogicalOperator.loOr, "uid", TSBLDAPSEquality.leNotEqual, "x");
			Assert.Equal("(|(&(cn=a\\2ab)(mail=*))(!(uid=x)))", f.ToString());
			f.AddCondition(TSBLDAPSLogicalOperator.loAnd, "sn", TSBLDAPSEquality.leEqual, "y");
			Assert.Equal("(&(|(&(cn=a\\2ab)(mail=*))(!(uid=x)))(sn=y))", f.ToString());
		}

		[Fact]
		public void LDAPURLIsSplitIntoItsParts()
		{
			var u = new TElLDAPURL("ldap://127.0.0.1:3890/ou=people,dc=example,dc=com?mail,cn?sub?(sn=Lee)");
			Assert.Equal("127.0.0.1", u.Host);
			Assert.Equal(3890, u.Port);
			Assert.Equal("ou=people,dc=example,dc=com", u.DN);
			Assert.Equal(TSBLDAPScope.scSubTree, u.Scope);
			Assert.Equal("(sn=Lee)", u.Filter);
			Assert.Equal(2, u.Attributes.Count);
			Assert.Throws<EElLDAPSClientError>(() => new TElLDAPURL("ldap://h/dn?a?nowhere"));
		}
	}
}
