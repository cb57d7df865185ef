// Stand-in for iText 7's XMP toolkit (iText.Kernel.XMP), which no registry here serves: an XMP
// packet (x:xmpmeta / rdf:RDF / rdf:Description, ISO 16684-1) held as an XML document, with
// only what part 040 calls: create or parse a packet, set simple and language-alternative
// properties, name the object (rdf:about), and serialize with xpacket wrapper and padding.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using iText.Kernel.XMP.Options;

namespace iText.Kernel.XMP
{
	public class XMPException : Exception
	{
		public XMPException(string message, Exception inner = null) : base(message, inner) { }
	}

	public static class XMPConst
	{
		public const string NS_RDF = "http://www.w3.org/1999/02/22-rdf-syntax-ns#";
		public const string NS_X = "adobe:ns:meta/";
		public const string NS_DC = "http://purl.org/dc/elements/1.1/";
		public const string NS_PDF = "http://ns.adobe.com/pdf/1.3/";
		public const string NS_XMP = "http://ns.adobe.com/xap/1.0/";
		public const string NS_PDFA_ID = "http://www.aiim.org/pdfa/ns/id/";
		public const string CREATOR_TOOL = "CreatorTool";
		public const string CREATE_DATE = "CreateDate";
		public const string MODIFY_DATE = "ModifyDate";
	}

	public static class DublinCoreProperties
	{
		public const string FORMAT = "format";
		public const string TITLE = "title";
		public const string DESCRIPTION = "description";
	}

	public static class AdobePDFProperties
	{
		public const string PRODUCER = "Producer";
		public const string KEYWORDS = "Keywords";
		public const string TRAPPED = "Trapped";
	}

	public interface XMPMeta
	{
		void SetObjectName(string name);
		void SetProperty(string schemaNS, string propName, object propValue);
		void SetLocalizedText(string schemaNS, string altTextName, string genericLang, string specificLang, string itemValue);
	}

	public static class XMPMetaFactory
	{
		public static XMPMeta Create()
		{
			var d = new XmlDocument();
			d.LoadXml("<x:xmpmeta xmlns:x=\"" + XMPConst.NS_X + "\"><rdf:RDF xmlns:rdf=\"" + XMPConst.NS_RDF + "\"/></x:xmpmeta>");
			return new XmpPacket(d);
		}

		/// <summary>A packet (with or without its xpacket and x:xmpmeta wrappers) that holds an rdf:RDF.</summary>
		public static XMPMeta ParseFromBuffer(byte[] buffer)
		{
			var d = new XmlDocument();
			try
			{
				using (var r = new MemoryStream(buffer))
					d.Load(r);
			}
			catch (XmlException e)
			{
				throw new XMPException(e.Message, e);
			}
			if (d.GetElementsByTagName("RDF", XMPConst.NS_RDF).Count == 0)
				throw new XMPException("The XMP packet holds no rdf:RDF.");
			return new XmpPacket(d);
		}

		public static byte[] SerializeToBuffer(XMPMeta xmp, SerializeOptions options)
		{
			return ((XmpPacket)xmp).Serialize(options ?? new SerializeOptions());
		}
	}

	class XmpPacket : XMPMeta
	{
		static readonly Dictionary<string, string> Prefixes = new Dictionary<string, string> {
			{ XMPConst.NS_DC, "dc" }, { XMPConst.NS_PDF, "pdf" }, { XMPConst.NS_XMP, "xmp" }, { XMPConst.NS_PDFA_ID, "pdfaid" } };
		readonly XmlDocument doc;
		readonly XmlElement rdf;
		string about = "";

		public XmpPacket(XmlDocument doc)
		{
			this.doc = doc;
			rdf = (XmlElement)doc.GetElementsByTagName("RDF", XMPConst.NS_RDF)[0];
			foreach (XmlElement e in rdf.GetElementsByTagName("Description", XMPConst.NS_RDF))
				if (e.HasAttribute("about", XMPConst.NS_RDF))
					about = e.GetAttribute("about", XMPConst.NS_RDF);
		}

		public void SetObjectName(string name)
		{
			about = name ?? "";
		}

		/// <summary>The property's element, found in any rdf:Description (an attribute form becomes an element), else added.</summary>
		XmlElement Property(string ns, string name)
		{
			foreach (XmlElement desc in rdf.GetElementsByTagName("Description", XMPConst.NS_RDF))
			{
				if (desc.HasAttribute(name, ns))
				{
					var e = doc.CreateElement(desc.GetPrefixOfNamespace(ns), name, ns);
					e.InnerText = desc.GetAttribute(name, ns);
					desc.RemoveAttribute(name, ns);
					return (XmlElement)desc.AppendChild(e);
				}
				foreach (XmlNode n in desc.ChildNodes)
					if (n is XmlElement c && c.LocalName == name && c.NamespaceURI == ns)
						return c;
			}
			XmlElement target = null;
			foreach (XmlElement desc in rdf.GetElementsByTagName("Description", XMPConst.NS_RDF))
				target = target ?? desc;
			if (target == null)
				target = (XmlElement)rdf.AppendChild(doc.CreateElement("rdf", "Description", XMPConst.NS_RDF));
			string prefix = target.GetPrefixOfNamespace(ns);
			if (string.IsNullOrEmpty(prefix) && !Prefixes.TryGetValue(ns, out prefix))
				prefix = "ns" + (rdf.GetElementsByTagName("*").Count + 1);
			return (XmlElement)target.AppendChild(doc.CreateElement(prefix, name, ns));
		}

		public void SetProperty(string schemaNS, string propName, object propValue)
		{
			if (string.IsNullOrEmpty(schemaNS) || string.IsNullOrEmpty(propName))
				throw new XMPException("Empty schema namespace or property name.");
			Property(schemaNS, propName).InnerText = Convert.ToString(propValue, System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>An rdf:Alt of rdf:li items with xml:lang; the item of specificLang is set (x-default when none is given).</summary>
		public void SetLocalizedText(string schemaNS, string altTextName, string genericLang, string specificLang, string itemValue)
		{
			string lang = string.IsNullOrEmpty(specificLang) ? "x-default" : specificLang;
			var p = Property(schemaNS, altTextName);
			var alt = p["Alt", XMPConst.NS_RDF];
			if (alt == null)
			{
				p.InnerText = "";
				alt = (XmlElement)p.AppendChild(doc.CreateElement("rdf", "Alt", XMPConst.NS_RDF));
			}
			XmlElement li = null;
			foreach (XmlElement c in alt.GetElementsByTagName("li", XMPConst.NS_RDF))
				if (c.GetAttribute("xml:lang") == lang)
					li = c;
			if (li == null)
			{
				li = (XmlElement)alt.AppendChild(doc.CreateElement("rdf", "li", XMPConst.NS_RDF));
				li.SetAttribute("lang", "http://www.w3.org/XML/1998/namespace", lang);
			}
			li.InnerText = itemValue;
		}

		public byte[] Serialize(SerializeOptions options)
		{
			foreach (XmlElement desc in rdf.GetElementsByTagName("Description", XMPConst.NS_RDF))
				desc.SetAttribute("about", XMPConst.NS_RDF, about);
			var root = doc.DocumentElement.NamespaceURI == XMPConst.NS_X ? (XmlNode)doc.DocumentElement : rdf;
			var sb = new StringBuilder("<?xpacket begin=\"\uFEFF\" id=\"W5M0MpCehiHzreSzNTczkc9d\"?>\n");
			using (var w = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true, Indent = true, ConformanceLevel = ConformanceLevel.Fragment }))
			{
				if (root == rdf)
				{
					w.WriteStartElement("x", "xmpmeta", XMPConst.NS_X);
					rdf.WriteTo(w);
					w.WriteEndElement();
				}
				else
					root.WriteTo(w);
			}
			sb.Append('\n');
			for (int i = 0; i < options.GetPadding(); i++)
				sb.Append(i % 100 == 99 ? '\n' : ' ');
			sb.Append("\n<?xpacket end=\"w\"?>");
			return new UTF8Encoding(false).GetBytes(sb.ToString());
		}
	}
}

namespace iText.Kernel.XMP.Options
{
	public class PropertyOptions
	{
	}

	public class SerializeOptions
	{
		int padding = 2048;
		public void SetPadding(int padding) { this.padding = padding; }
		public int GetPadding() { return padding; }
	}
}

namespace iText.Kernel.XMP.Properties
{
	public interface XMPPropertyInfo
	{
		string GetNamespace();
		string GetPath();
		string GetValue();
		string GetLanguage();
		iText.Kernel.XMP.Options.PropertyOptions GetOptions();
	}
}
