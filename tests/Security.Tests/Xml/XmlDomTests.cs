using System.IO;
using System.Text;
using SBXMLCore;
using SBXMLDefs;
using Xunit;

namespace Security.Tests.Xml
{
	public class XmlDomTests
	{
		internal static TElXMLDOMDocument Load(string Xml)
		{
			var doc = new TElXMLDOMDocument();
			doc.LoadFromStream(new MemoryStream(Encoding.UTF8.GetBytes(Xml)));
			return doc;
		}

		internal static string Save(TElXMLDOMDocument Doc)
		{
			var ms = new MemoryStream();
			Doc.SaveToStream(ms);
			return Encoding.UTF8.GetString(ms.ToArray());
		}

		// A document is loaded, changed and saved, and the saved text loads again
		[Fact]
		public void LoadChangeAndSave()
		{
			var doc = Load("<?xml version=\"1.0\"?>\r\n<order id='7'>\n  <item qty=\"2\">pen</item>\n  <!-- note -->\n</order>");
			var root = doc.DocumentElement;
			Assert.Equal("order", root.NodeName);
			Assert.Equal("7", root.GetAttribute("id"));
			var item = doc.CreateElement("item");
			item.SetAttribute("qty", "5");
			item.AppendChild(doc.CreateTextNode("ink"));
			root.AppendChild(item);
			root.SetAttribute("id", "8");
			string saved = Save(doc);
			Assert.Equal("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<order id='8'>\n  <item qty=\"2\">pen</item>\n  <!-- note -->\n<item qty=\"5\">ink</item></order>", saved);
			var again = Load(saved);
			Assert.Equal("8", again.DocumentElement.GetAttribute("id"));
			Assert.Equal("ink", ((TElXMLDOMElement)again.DocumentElement.LastChild).TextContent);
		}

		[Fact]
		public void NamespacesResolveAndAreDeclaredOnSave()
		{
			var doc = Load("<a:root xmlns:a=\"urn:a\" xmlns=\"urn:d\"><child a:k=\"v\"/></a:root>");
			var child = (TElXMLDOMElement)doc.DocumentElement.FirstChild;
			Assert.Equal("urn:a", doc.DocumentElement.NamespaceURI);
			Assert.Equal("urn:d", child.NamespaceURI);
			Assert.Equal("v", child.GetAttributeNS("urn:a", "k"));
			var added = doc.CreateElementNS("urn:b", "b:new");
			child.AppendChild(added);
			Assert.Equal("<b:new xmlns:b=\"urn:b\"/>", added.OuterXML);
			var fresh = new TElXMLDOMDocument();
			fresh.AppendChild(fresh.CreateElementNS("urn:x", "x:top"));
			Assert.Equal("<?xml version=\"1.0\" encoding=\"UTF-8\"?><x:top xmlns:x=\"urn:x\"/>", Save(fresh));
		}

		[Fact]
		public void TextAndAttributesAreEscapedAndEntitiesExpanded()
		{
			var doc = Load("<!DOCTYPE r [<!ENTITY co \"Acme\">]><r a='x&quot;y'>&lt;1&gt; &amp; &#65;&#x42; &co;</r>");
			var root = doc.DocumentElement;
			Assert.Equal("x\"y", root.GetAttribute("a"));
			Assert.Equal("<r a=\"x&quot;y\">&lt;1&gt; &amp; AB Acme</r>", root.GetOuterXMLCanonical(SBXMLDefs.__Global.cDOMMethodCanon));
			root.SetAttribute("b", "<&>\"");
			root.AppendChild(doc.CreateTextNode("a<b&c>d"));
			Assert.Contains(" b=\"&lt;&amp;>&quot;\"", root.OuterXML);
			Assert.EndsWith("a&lt;b&amp;c&gt;d</r>", root.OuterXML);
			var wide = Load("<r b='&#x1F600;'>&#128512;</r>").DocumentElement;
			Assert.Equal("\U0001F600\U0001F600", wide.GetAttribute("b") + wide.InnerText());
			Assert.Equal("<r b=\"\U0001F600\">\U0001F600</r>", wide.GetOuterXMLCanonical(SBXMLDefs.__Global.cDOMMethodCanon));
		}

		// Character data edits touch only their range, a new value replaces a parsed one
		// whole, and a removed attribute leaves the map
		[Fact]
		public void EditsKeepTheRest()
		{
			var root = Load("<r a='x&amp;y' b='1'/>").DocumentElement;
			var text = root.OwnerDocument.CreateTextNode("abcdef");
			text.InsertData(2, "XY");
			text.DeleteData(1, 2);
			Assert.Equal("aYcdef", text.Data);
			root.SetAttribute("a", "z");
			Assert.Equal("z", root.GetAttribute("a"));
			root.Attributes.RemoveNamedItem("b");
			Assert.Null(root.Attributes.GetNamedItem("b"));
		}

		[Fact]
		public void CanonicalFormsFollowC14N()
		{
			var doc = Load("<?xml version=\"1.0\"?>\n<r xmlns=\"urn:r\" xmlns:u=\"urn:unused\"><s:e xmlns:s=\"urn:s\" z=\"1\" a='2'><!--c--><x/></s:e></r>");
			var e = (TElXMLDOMElement)doc.DocumentElement.FirstChild;
			Assert.Equal("<s:e xmlns=\"urn:r\" xmlns:s=\"urn:s\" xmlns:u=\"urn:unused\" a=\"2\" z=\"1\"><x></x></s:e>", e.GetOuterXMLCanonical(SBXMLDefs.__Global.cDOMMethodCanon));
			Assert.Equal("<s:e xmlns=\"urn:r\" xmlns:s=\"urn:s\" xmlns:u=\"urn:unused\" a=\"2\" z=\"1\"><!--c--><x></x></s:e>", e.GetOuterXMLCanonical(SBXMLDefs.__Global.cDOMMethodCanonComments));
			Assert.Equal("<s:e xmlns:s=\"urn:s\" a=\"2\" z=\"1\"><x xmlns=\"urn:r\"></x></s:e>", e.GetOuterXMLCanonical(SBXMLDefs.__Global.cDOMMethodExclCanon));
		}

		[Fact]
		public void MalformedDocumentsAreRefused()
		{
			foreach (var bad in new[] { "<a><b></a>", "<a x='1></a>", "<a>&</a>", "<a/><b/>", "text", "" })
				Assert.ThrowsAny<EElXMLError>(() => Load(bad));
		}

		[Fact]
		public void DeclaredAndMarkedEncodingsAreRead()
		{
			var latin = new TElXMLDOMDocument();
			latin.LoadFromStream(new MemoryStream(Encoding.GetEncoding("ISO-8859-1").GetBytes("<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?><a>\u00e9t\u00e9</a>")));
			Assert.Equal("\u00e9t\u00e9", latin.DocumentElement.TextContent);
			var utf16 = new MemoryStream();
			var bytes = Encoding.Unicode.GetBytes("\ufeff<a>\u4e2d\U0001F600</a>");
			utf16.Write(bytes, 0, bytes.Length);
			utf16.Position = 0;
			var wide = new TElXMLDOMDocument();
			wide.LoadFromStream(utf16);
			Assert.Equal("\u4e2d\U0001F600", wide.DocumentElement.TextContent);
			Assert.EndsWith("<a>\u4e2d\U0001F600</a>", Save(wide));
		}
	}
}
