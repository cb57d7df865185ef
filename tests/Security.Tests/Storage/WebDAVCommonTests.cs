using System.IO;
using System.Text;
using SBWebDAVCommon;
using SBXMLCore;
using Xunit;

namespace Security.Tests.Storage
{
	public class WebDAVCommonTests
	{
		static TElXMLDOMDocument Load(string Xml)
		{
			TElXMLDOMDocument Doc = new TElXMLDOMDocument();
			Doc.LoadFromStream(new MemoryStream(Encoding.UTF8.GetBytes(Xml)));
			return Doc;
		}

		// A lock kept as XML the way the server's lock list keeps it comes back whole
		[Fact]
		public void Lock_saved_as_XML_loads_back_with_its_scope_depth_owner_and_token()
		{
			TElWebDAVLock Lock = new TElWebDAVLock("/dav/my docs/a.txt", "mailto:me@example.org", TSBWebDAVLockScope.wlsExclusive, TSBWebDAVDepth.wddInfinity, 600, "opaquelocktoken:e71d4fae-5dec");
			TElXMLDOMDocument Doc = Load("<locks><lock/></locks>");
			TElXMLDOMElement Node = (TElXMLDOMElement)Doc.DocumentElement.FirstChild;
			Node.InnerXML = Lock.ToXML(true, "", true, false);

			TElWebDAVLock Loaded = TElWebDAVLock.LoadFromXML(Node);
			Assert.Equal("/dav/my%20docs/a.txt", Loaded.URL);
			Assert.Equal("mailto:me@example.org", Loaded.Owner);
			Assert.Equal("opaquelocktoken:e71d4fae-5dec", Loaded.Token);
			Assert.Equal(TSBWebDAVLockScope.wlsExclusive, Loaded.Scope);
			Assert.Equal(TSBWebDAVDepth.wddInfinity, Loaded.Depth);
			Assert.InRange(Loaded.TTL, 590, 600);
			Assert.True(Loaded.LocksURL("/dav/my%20docs/a.txt/inner"));
			Assert.True(new TElWebDAVLock("/dav/my%20docs/a.txt/inner", "", TSBWebDAVLockScope.wlsShared, TSBWebDAVDepth.wddZero, 60, "t2").ConflictsWith(Loaded));
			Assert.Equal("<opaquelocktoken:e71d4fae-5dec>", Loaded.ToIfHeader.Trim('(', ')'));

			Node.InnerXML = "<activelock><lockroot><href>/a</href></lockroot></activelock>";
			Assert.Equal(178178, Assert.Throws<EElWebDAVError>(() => TElWebDAVLock.LoadFromXML(Node)).ErrorCode);
			Assert.Equal(178691, Assert.Throws<EElWebDAVError>(() => TElWebDAVLock.StringToTimeout("Second-x")).ErrorCode);
		}

		// An inverted ACE and ACL restrictions with a required href load back from their own XML
		// (mended: the principal was looked for under invert, the hrefs beside required-principal)
		[Fact]
		public void ACE_and_ACL_restrictions_load_back_from_their_own_XML()
		{
			TElWebDAVACE Ace = new TElWebDAVACE { PrincipalType = TSBPrincipalType.wptHref, Value = "/users/bob/", Invert = true, Grant = (short)SBWebDAVCommon.__Global.wdpcRead };
			TElXMLDOMDocument Doc = Load("<D:ace xmlns:D=\"DAV:\"/>");
			Ace.SaveToXML(Doc.DocumentElement);
			TElWebDAVACE Again = new TElWebDAVACE();
			Again.LoadFromXML(Load(Doc.DocumentElement.OuterXML).DocumentElement);
			Assert.True(Again.Invert);
			Assert.Equal(TSBPrincipalType.wptHref, Again.PrincipalType);
			Assert.Equal("/users/bob/", Again.Value);

			TElWebDAVACLRestrictions R = new TElWebDAVACLRestrictions { RequiredPrincipal = TSBPrincipalType.wptHref };
			R.Hrefs.Add("/users/alice/");
			Doc = Load("<D:acl-restrictions xmlns:D=\"DAV:\"/>");
			R.SaveToXML(Doc.DocumentElement);
			TElWebDAVACLRestrictions Loaded = new TElWebDAVACLRestrictions();
			Loaded.LoadFromXML(Load(Doc.DocumentElement.OuterXML).DocumentElement);
			Assert.Equal(TSBPrincipalType.wptHref, Loaded.RequiredPrincipal);
			Assert.Equal("/users/alice/", Loaded.Hrefs[0]);
		}

		[Fact]
		public void CardDAV_filter_reads_and_writes_its_XML()
		{
			TElXMLDOMDocument Doc = Load("<C:filter xmlns:C=\"urn:ietf:params:xml:ns:carddav\" test=\"allof\"><C:prop-filter name=\"FN\"><C:text-match collation=\"i;unicode-casemap\" match-type=\"starts-with\">Dab</C:text-match></C:prop-filter><C:prop-filter name=\"EMAIL\"><C:is-not-defined/></C:prop-filter></C:filter>");
			TElCardDavFilter Filter = new TElCardDavFilter();
			Assert.True(Filter.LoadFromXML(Doc.DocumentElement));
			Assert.Equal(TSBWebDAVFilterTest.wdftAllOf, Filter.Test);
			Assert.Equal(2, Filter.PropFilterCount);

			TElXMLDOMDocument Out = Load("<C:filter xmlns:C=\"urn:ietf:params:xml:ns:carddav\"/>");
			Filter.SaveToXML(Out.DocumentElement);
			TElCardDavFilter Again = new TElCardDavFilter();
			Assert.True(Again.LoadFromXML(Out.DocumentElement));
			Assert.Equal(TSBWebDAVFilterTest.wdftAllOf, Again.Test);
			Assert.Equal(2, Again.PropFilterCount);

			Assert.False(new TElCardDavFilter().LoadFromXML(Load("<C:filter xmlns:C=\"urn:ietf:params:xml:ns:carddav\"><C:comp-filter/></C:filter>").DocumentElement));
			Assert.Equal(178692, Assert.Throws<EElWebDAVError>(() => new TElCardDavFilter().LoadFromXML(Load("<C:filter xmlns:C=\"urn:ietf:params:xml:ns:carddav\"><C:prop-filter name=\"FN\"><C:text-match collation=\"x\">a</C:text-match></C:prop-filter></C:filter>").DocumentElement)).ErrorCode);
		}
	}
}
