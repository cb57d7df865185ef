using SBXMLCore;
using Xunit;

namespace Security.Tests.Xml
{
	public class XPathTests
	{
		const string Catalog = "<c:catalog xmlns:c=\"urn:cat\"><c:book id=\"b1\" price=\"12\"><c:title>Alpha</c:title></c:book><c:book id=\"b2\" price=\"30\"><c:title>Beta</c:title></c:book><c:book id=\"b3\" price=\"7\"><c:title>Gamma</c:title></c:book></c:catalog>";

		static string Ids(TElXMLNodeSet Set)
		{
			string res = "";
			for (int i = 0; i < Set.Count; i++)
				res += (res.Length > 0 ? "," : "") + ((TElXMLDOMElement)Set[i]).GetAttribute("id");
			return res;
		}

		// A loaded document queried by XPath through SelectNodes
		[Fact]
		public void SelectNodesWithNamespacesAndPredicates()
		{
			var doc = XmlDomTests.Load(Catalog);
			var map = new TElXMLNamespaceMap();
			map.AddNamespace("k", "urn:cat");
			var root = doc.DocumentElement;
			Assert.Equal("b1,b2,b3", Ids(root.SelectNodes("/k:catalog/k:book", map)));
			Assert.Equal("b2", Ids(root.SelectNodes("//k:book[@id='b2']", map)));
			Assert.Equal("b3", Ids(root.SelectNodes("k:book[k:title = 'Gamma']", map)));
			Assert.Equal("b1,b3", Ids(root.SelectNodes("k:book[@price < 20]", map)));
			Assert.Equal("b2,b3", Ids(root.SelectNodes("k:book[@price >= 7 and @id != 'b1']", map)));
			Assert.Equal("b2", Ids(root.SelectNodes("k:book[2]", map)));
			Assert.Equal("b2", Ids(root.SelectNodes("(//k:book)[2]/k:title/..", map)));
			Assert.Equal("b3", Ids(root.SelectNodes("(//k:book)[@price < 20][2]/k:title/..", map)));
			Assert.Equal("b1,b3", Ids(root.SelectNodes("//k:book[position() mod 2 = 1]", map)));
			Assert.Equal("b3", Ids(root.SelectNodes("//k:book[last() - position() = 0]", map)));
			// inside a comparison passed on as a value, and inside a string function's argument
			Assert.Equal("b3", Ids(root.SelectNodes("k:book[concat(position() = last(), '') = 'true']", map)));
			Assert.Equal("b2", Ids(root.SelectNodes("k:book[substring('xyz', position(), 1) = 'y']", map)));
			Assert.Equal(0, root.SelectNodes("book", map).Count);
			// a text() step over a text node already grouped by an earlier text() step keeps it
			Assert.Equal(3, root.SelectNodes("//k:title/text()/self::text()", map).Count);
		}

		// A variable reference ($name, $prefix:name) takes its value from the variable map
		[Fact]
		public void VariablesTakeTheirValues()
		{
			var map = new TElXMLNamespaceMap();
			map.AddNamespace("k", "urn:cat");
			var vars = new SBXMLPath.TElXMLVarMap();
			vars.Add("id", new SBXMLPath.TElString { m_sValue = "b2", m_bIsNaN = false });
			vars.Add("k:title", new SBXMLPath.TElString { m_sValue = "Gamma", m_bIsNaN = false });
			var found = new TElXMLNodeSet(false);
			new SBXMLPath.TElXPath().ProcessQuery("k:book[@id = $id] | k:book[k:title = $k:title]", found, XmlDomTests.Load(Catalog).DocumentElement, map, vars);
			Assert.Equal("b2,b3", Ids(found));
		}

		// Variables of each type reach the string, number, boolean and node-set conversions
		[Fact]
		public void VariablesReachEveryConversion()
		{
			var map = new TElXMLNamespaceMap();
			map.AddNamespace("k", "urn:cat");
			var root = XmlDomTests.Load(Catalog).DocumentElement;
			var vars = new SBXMLPath.TElXMLVarMap();
			vars.Add("w", new SBXMLPath.TElString { m_sValue = "et", m_bIsNaN = false });
			vars.Add("max", new SBXMLPath.TElNumber { m_sInt = "20", m_bIsNaN = false });
			vars.Add("on", new SBXMLPath.TElBoolean { m_bValue = false, m_bIsNaN = false });
			var s = new TElXMLNodeSet(false);
			s.Add(root);
			vars.Add("s", s);
			System.Func<string, TElXMLNodeSet> Query = q =>
			{
				var found = new TElXMLNodeSet(false);
				new SBXMLPath.TElXPath().ProcessQuery(q, found, root, map, vars);
				return found;
			};
			Assert.Equal("b2", Ids(Query("k:book[contains(k:title, $w)]")));
			Assert.Equal("b2", Ids(Query("k:book[k:title = concat('B', $w, 'a')]")));
			Assert.Equal("b1,b3", Ids(Query("k:book[@price < floor($max)]")));
			Assert.Equal("b2", Ids(Query("k:book[@price > -$max + 45]")));
			Assert.Equal("b1,b2,b3", Ids(Query("k:book[not($on)]")));
			Assert.Equal(1, Query("$s").Count);
			Assert.Equal("b2", Ids(Query("$s/k:book[2]")));
			Assert.Equal("b1,b2,b3", Ids(Query("$s[1]/k:book")));
			Assert.Equal("b1,b2,b3", Ids(Query("k:book[count($s) = 1]")));
			Assert.Equal("b1", Ids(Query("k:book[@id = $s/k:book[1]/@id]")));
			Assert.Equal("b2", Ids(Query("k:book[k:title = string($s/k:book[2]/k:title)]")));
		}

		[Fact]
		public void ComparisonsFollowXPathConversions()
		{
			var doc = XmlDomTests.Load(Catalog);
			var map = new TElXMLNamespaceMap();
			map.AddNamespace("k", "urn:cat");
			var root = doc.DocumentElement;
			// a node set equals a value when any of its nodes does
			Assert.Equal(1, root.SelectNodes("self::node()[k:book/@price = 30]", map).Count);
			// both sides become numbers for an ordering, and text that is no number never compares
			Assert.Equal(0, root.SelectNodes("k:book[k:title > 1]", map).Count);
			// a node set converts to the string-value of its first node, and then to a number
			Assert.Equal("b2", Ids(root.SelectNodes("k:book[contains(k:title, 'et')]", map)));
			Assert.Equal("b3", Ids(root.SelectNodes("k:book[@price + 3 = 10]", map)));
			Assert.Equal("b1", Ids(root.SelectNodes("k:book[string(.) = 'Alpha']", map)));
			// a boolean operand makes the comparison boolean
			Assert.Equal("b1,b2,b3", Ids(root.SelectNodes("k:book[(@price > 100) = false()]", map)));
			// an operand named "and" at the end, a quotient with a long fraction, a modulus below 1
			Assert.Equal("b2", Ids(root.SelectNodes("k:book[@id = 'b2' or @id = and]", map)));
			Assert.Equal("b3", Ids(root.SelectNodes("k:book[@price div 3 < 3]", map)));
			Assert.Equal(0, root.SelectNodes("k:book[@price mod 0.5]", map).Count);
			// a prefixed wildcard on the attribute axis keeps the attributes of that namespace
			Assert.Equal(1, XmlDomTests.Load("<c:a xmlns:c=\"urn:cat\" c:x=\"1\" y=\"2\"/>").DocumentElement.SelectNodes("@k:*", map).Count);
		}
	}
}
