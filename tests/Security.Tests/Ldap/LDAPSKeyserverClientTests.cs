using System;
using SBLDAPSClient;
using SBLDAPSKeyserverClient;
using SBUtils;
using Xunit;

namespace Security.Tests.Ldap
{
	/// J057.1: the OpenPGP key-server client.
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
	}
}
