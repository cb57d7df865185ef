using System;
using System.Reflection;
using SBLDAPSClient;
using SBLDAPSCore;
using SBLDAPSKeyserverClient;
using SBUtils;
using Xunit;

namespace Security.Tests.Ldap
{
	/// The OpenPGP key-server client.
	public class LDAPSKeyserverClientTests
	{
		[Fact]
		public void KeyFiltersNameTheKeyserverAttributesAndSearchStopsAtTheLicenceCheck()
		{
			var f = new TElLDAPSKeyserverSearchFilter(TSBLDAPSLogicalOperator.loAnd, TSBLDAPSKeyserverAttribute.lkaUserID, TSBLDAPSEquality.leContains, "alice");
			f.AddCondition(TSBLDAPSLogicalOperator.loAnd, TSBLDAPSKeyserverAttribute.lkaRevoked, TSBLDAPSEquality.leEqual, "0");
			Assert.Equal("(&(pgpUserID=*alice*)(pgpRevoked=0))", f.ToString());
			using (var server = new Slapd())
			using (var c = new TElLDAPSKeyserverClient())
			{
				c.Address = "127.0.0.1";
				c.Port = server.Port;
				Assert.Throws<EElLicenseError>(() => c.Search("0x12345678"));
			}
		}

		[Fact]
		public void NoSuchObjectReadsTheResultCodeWhereTheLDAPClientPutsIt()
		{
			// TElLDAPSClient.Modify and Search raise error 85 with the server's result (32: noSuchObject) beside it
			var m = typeof(TElLDAPSKeyserverClient).GetMethod("NoSuchObject", BindingFlags.NonPublic | BindingFlags.Instance);
			using (var c = new TElLDAPSKeyserverClient())
			{
				Assert.True((bool)m.Invoke(c, new object[] { new EElLDAPSClientError(85, 32, "Server returned error %d", 32) }));
				Assert.False((bool)m.Invoke(c, new object[] { new EElLDAPSClientError(85, 50, "Server returned error %d", 50) }));
			}
		}
	}
}
